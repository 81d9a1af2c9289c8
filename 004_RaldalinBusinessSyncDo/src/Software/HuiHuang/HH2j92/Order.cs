
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j92
{
    /// <summary>
    /// 惠煌ERP
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
