
/*
 * Product sync class with no members beyond inherited Base.BaseProduct.
 */
namespace Raldalin.Business.SyncDo.Software.QPQX.QP_3S_V31
{
    public class Product:Base.BaseProduct
    {
    }
}
