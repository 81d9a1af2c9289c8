
/*
 * Bridges the Version order chain to the QFBJ V741 order, adding no members.
 */
namespace Raldalin.Business.SyncDo.Version.QF.QF_II_top_V823
{
    public class Order :Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V741.Order
    {
        public Order()
            : base()
        {
        }
    }
}
