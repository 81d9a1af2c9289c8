/*
 * Product for Top_83, inheriting every member from FZ_NET_II_Top_82.Product unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_83
{
   public class Product: FZ_NET_II_Top_82.Product
    {
    }
}
