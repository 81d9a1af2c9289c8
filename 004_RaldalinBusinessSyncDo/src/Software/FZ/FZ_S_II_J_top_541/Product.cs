
/*
 * Reuses the FZ_S_II_J_top_54 product sync unchanged via an empty subclass.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_541
{
	public class Product : FZ_S_II_J_top_54.Product
    {
    }
}
