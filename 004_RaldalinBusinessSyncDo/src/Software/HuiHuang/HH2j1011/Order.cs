
/*
 * Order handling for this variant; it adds nothing and inherits every member from Base.BaseOrder.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1011
{
    public class Order : Base.BaseOrder
    {
        public Order()
        { 
        }
    }
}
