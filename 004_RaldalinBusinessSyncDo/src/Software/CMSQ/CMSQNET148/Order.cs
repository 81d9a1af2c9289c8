
/*
 * Reuses the CMSQNET145 Order unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET148
{
    public class Order : Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET145.Order
    {
    }
}
