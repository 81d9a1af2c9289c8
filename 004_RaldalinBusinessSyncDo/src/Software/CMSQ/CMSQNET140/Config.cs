
/*
 * Reuses the CMSQ135 Config unchanged, declaring no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET140
{
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ135.Config
    {
        
    }
}
