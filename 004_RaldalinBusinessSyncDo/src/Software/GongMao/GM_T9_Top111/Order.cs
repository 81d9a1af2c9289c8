
/*
 * Adds no members to BaseOrder, so its behavior matches the GM_T8_Top111 Order.
 */
namespace Raldalin.Business.SyncDo.Software.GongMao.GM_T9_Top111
{
    public class Order : Software.BaseOrder
    {
        public Order()
            : base()
        {
        }
    }
}
