/*
 * Product sync for Top_82, inheriting every member from FZ_NET_II_Top_81.Product unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_82
{
    public class Product : FZ_NET_II_Top_81.Product
    {

    }
}
