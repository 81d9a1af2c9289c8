using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.SyncDo.Software.FZ.Base;
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_51 {
    /// <summary>
    /// Product adds nothing here, so this version uses the base product behaviour unchanged.
    /// </summary>
    public class Product:BaseProduct {
        public Product() {
        }
    }
}
