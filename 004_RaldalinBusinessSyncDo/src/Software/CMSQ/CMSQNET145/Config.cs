
/*
 * Reuses the CMSQ140 Config unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET145
{
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ140.Config
    {
    }
}
