
/*
 * Makes the V711 order type available as V741, adding no state or behaviour.
 */
namespace Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V741
{
    public class Order : Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V711.Order
    {
        public Order()
            : base()
        {
        }
    }
}
