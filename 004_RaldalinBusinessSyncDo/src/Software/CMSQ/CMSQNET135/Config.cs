
/*
 * Reuses the CMSQ130 Config unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET135
{
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ130.Config
    {
    }
}
