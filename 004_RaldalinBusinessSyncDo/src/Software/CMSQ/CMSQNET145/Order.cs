
/*
 * Reuses the CMSQ140 Order unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET145
{
    public class Order : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ140.Order
    {
    }
}
