using Raldalin.Models.Model.Common;

namespace Raldalin.Business.SyncDo.Software.GongMao.GM_T9_Top111
{
    /// <summary>
    /// Adds nothing to BaseOrder; the top158 Order under Version derives from this class.
    /// </summary>
    public class Order : Software.GongMao.Base.BaseOrder
    {
        public Order()
            : base()
        {
        }
    }
}
