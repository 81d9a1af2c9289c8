
/*
 * Derives Order from Base.BaseOrder with no added members; the empty constructor only runs the
 * base parameterless constructor.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011R1V63
{
    public class Order : Base.BaseOrder
    {
        public Order()
        {
        }
    }
}
