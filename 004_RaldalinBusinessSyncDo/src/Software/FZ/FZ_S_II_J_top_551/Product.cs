namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_551
{
    /// <summary>
    /// 商品质量检测系统标准版（111重新发布） 商品同步
    /// </summary>
	public class Product:Software.FZ.FZ_S_II_J_top_55.Product
    {
    }
}
