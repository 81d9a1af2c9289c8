
/*
 * Reuses the CMSQNET148 Product, including its GoodsStocks-based Sync_Counts, with no members of
 * its own.
 */
namespace Raldalin.Business.SyncDo.Version.CMSQ.CMSQNET158
{
    public class Product : Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET148.Product
    {
    }
}
