
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_81
{
    /// <summary>
    /// ERP订单相关动作
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
