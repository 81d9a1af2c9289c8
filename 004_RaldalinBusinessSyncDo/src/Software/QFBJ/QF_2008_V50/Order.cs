using Raldalin.Business.SyncDo.Software.QFBJ.Base;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.QFBJ.QF_2008_V50
{
    /// <summary>
    /// Adds nothing to BaseOrder, so orders for this version go through the base behaviour
    /// unchanged.
    /// </summary>
    public class Order : BaseOrder
    {
    }
}
