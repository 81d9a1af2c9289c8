namespace Raldalin.Business.SyncDo.Version.FZ.FZ_S_II_Top85
{
    /// <summary>
    /// 商品质量检测系统标准版 商品同步
    /// </summary>
	public class Product : Software.FZ.FZ_S_II_J_top_55.Product
	{
    }
}
