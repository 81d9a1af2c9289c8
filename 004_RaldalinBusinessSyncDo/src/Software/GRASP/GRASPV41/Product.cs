
/*
 * Adds no members to Base.BaseProduct; its constructor only invokes the base constructor.
 */
namespace Raldalin.Business.SyncDo.Software.GRASP.GRASPV41
{
    public class Product : Base.BaseProduct
    {
        #region Public Methods
        public Product()
            : base()
        {
        }
        #endregion
    }
}
