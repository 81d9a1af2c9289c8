/*
 * Declares a product class for this namespace that adds nothing to Base.BaseProduct.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_51 {
    public class Product:Base.BaseProduct {
        public Product() {
        }
    }
}
