
/*
 * Reuses the CMSQNET148 Config unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Version.CMSQ.CMSQNET158
{
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET148.Config
    {
    }
}
