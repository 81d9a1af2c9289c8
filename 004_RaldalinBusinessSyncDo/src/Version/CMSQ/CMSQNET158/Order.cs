
/*
 * Reuses the CMSQNET148 Order unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Version.CMSQ.CMSQNET158
{
    public class Order : Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET148.Order
    {
    }
}
