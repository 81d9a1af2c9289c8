
namespace Raldalin.Business.SyncDo.Software.QPQX.QP_3S_V31
{
    /// <summary>
    /// 订单信息类
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
