using Raldalin.Infrastructure.Utilities.Helpers;
using Raldalin.Models.Model.Model;
using Raldalin.Business.SyncDo.Config;
using Raldalin.Business.SyncDo.Software.GRASP.Base;

namespace Raldalin.Business.SyncDo.Software.GRASP.GRASPV41
{
    /// <summary>
    /// Inherits all product handling from BaseProduct; this release needs no product-specific
    /// overrides.
    /// </summary>
    public class Product : BaseProduct
    {
        #region Public Methods
        public Product()
            : base()
        {
        }
        #endregion
    }
}
