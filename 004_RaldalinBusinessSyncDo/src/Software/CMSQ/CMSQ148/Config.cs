
/*
 * Declares a Config that inherits the CMSQ145 configuration unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ148
{
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ145.Config
    {
    }
}
