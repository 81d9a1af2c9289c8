namespace Raldalin.Business.SyncDo.Version.FZ.FZ_S_II_Top85
{
    /// <summary>
    /// 商品质量检测系统标准版 配置同步
    /// </summary>
	public class Config : Software.FZ.FZ_S_II_J_top_55.Config
	{
	}
}
