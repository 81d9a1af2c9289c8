
namespace Raldalin.Business.SyncDo.Version.FZ.FZ_S_II_Top85
{
    /// <summary>
    /// 商品质量检测系统标准版 订单同步
    /// </summary>
	public class Order : Software.FZ.FZ_S_II_J_top_55.Order
	{
	}
}
