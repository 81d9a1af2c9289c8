using Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_82;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model.Orders;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Emums;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_83
{
    /// <summary>
    /// No overrides; inherits the Top_82 deposit import and bill listing.
    /// </summary>
    public class Order : FZ_NET_II_Top_82.Order
    {
    }
}
