
/*
 * Inherits every behavior of BaseOrder unchanged; the constructor only calls the base constructor.
 */
namespace Raldalin.Business.SyncDo.Software.GongMao.GM_T8_Top111
{
    public class Order : Software.BaseOrder
    {
        public Order()
            : base()
        {
        }
    }
}
