
/*
 * Reuses the CMSQ135 Order unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET140
{
    public class Order : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ135.Order
    {
     
    }
}
