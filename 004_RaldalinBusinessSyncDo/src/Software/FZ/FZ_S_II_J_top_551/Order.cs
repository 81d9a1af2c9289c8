namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_551
{
    /// <summary>
    /// 商品质量检测系统标准版（111重新发布）订单同步
    /// </summary>
    public class Order : Software.FZ.FZ_S_II_J_top_55.Order
    {
    }
}
