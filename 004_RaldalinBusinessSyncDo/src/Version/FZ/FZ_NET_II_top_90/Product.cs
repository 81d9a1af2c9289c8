
namespace Raldalin.Business.SyncDo.Version.FZ.FZ_NET_II_top_90
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Product : Software.FZ.FZ_NET_II_Top_83.Product
    {
        
    }
}
