using Raldalin.Business.SyncDo.Software.QPQX.Base;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.QPQX.QP_3S_V31
{
    /// <summary>
    /// Adds no members of its own, so all product behaviour comes from BaseProduct.
    /// </summary>
    public class Product:BaseProduct
    {
    }
}
