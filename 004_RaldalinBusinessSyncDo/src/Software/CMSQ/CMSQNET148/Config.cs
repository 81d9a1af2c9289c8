
/*
 * Reuses the CMSQNET145 Config unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET148
{
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET145.Config
    {
    }
}
