
/*
 * Reuses the CMSQ130 Order unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET135
{
    public class Order : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ130.Order
    {
    }
}
