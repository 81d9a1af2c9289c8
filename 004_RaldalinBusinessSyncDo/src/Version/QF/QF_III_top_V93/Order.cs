
/*
 * Reuses the QF_II_top_V825 order unchanged; its constructor only runs the base constructor.
 */
namespace Raldalin.Business.SyncDo.Version.QF.QF_III_top_V93
{
    public class Order : Raldalin.Business.SyncDo.Version.QF.QF_II_top_V825.Order
    {
        public Order()
            : base()
        {
        }
    }
}
