
/*
 * Reuses the GM_T9_Top111 Order as is; the constructor only chains to it.
 */
namespace Raldalin.Business.SyncDo.Version.GongMao.GM_T9_top158
{
    public class Order : Software.GongMao.GM_T9_Top111.Order
    {
        public Order()
            : base()
        {
        }
    }
}
