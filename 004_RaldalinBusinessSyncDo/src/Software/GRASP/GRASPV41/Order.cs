using Raldalin.Infrastructure.Utilities.Helpers;
using Raldalin.Models.Model.Model;
using Raldalin.Business.SyncDo.Config;
using Raldalin.Business.SyncDo.Software.GRASP.Base;
namespace Raldalin.Business.SyncDo.Software.GRASP.GRASPV41
{
    /// <summary>
    /// Order handling for this release is inherited unchanged from BaseOrder; no members are
    /// overridden.
    /// </summary>
    public class Order : BaseOrder
    {
        public Order()
            : base()
        { 
        }
    }
}
