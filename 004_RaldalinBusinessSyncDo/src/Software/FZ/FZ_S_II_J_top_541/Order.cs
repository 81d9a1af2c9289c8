namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_541
{
    /// <summary>
    /// 订单 ok
    /// </summary>
	public class Order : FZ_S_II_J_top_54.Order
    {
    }

}
