/*
 * Uses BaseProduct's behaviour unchanged, adding no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2jj98
{
    public class Product : Base.BaseProduct
    {
    }
}
