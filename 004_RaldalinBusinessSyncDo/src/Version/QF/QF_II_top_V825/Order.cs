
/*
 * Sits between the V823 and V93 orders in the inheritance chain, adding nothing.
 */
namespace Raldalin.Business.SyncDo.Version.QF.QF_II_top_V825
{
    public class Order : Raldalin.Business.SyncDo.Version.QF.QF_II_top_V823.Order
    {
        public Order()
            : base()
        {
        }
    }
}
