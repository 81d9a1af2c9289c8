
/*
 * Product type for this namespace, inheriting everything from Base.BaseProduct unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_62
{
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// Only the implicit base constructor call runs here.
        /// </summary>
        public Product()
        {
        }
    }
}
