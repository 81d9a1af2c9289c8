
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j102
{
    /// <summary>
    /// 辉煌 2j102 订单
    /// </summary>
    public class Order : Base.BaseOrder
    {

    }
}
