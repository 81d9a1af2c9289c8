
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH21001
{
    /// <summary>
    /// 惠煌ERP
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
