namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET130
{
    /// <summary>
    /// Settings are read exactly as in CMSQ130, like CMSQNET135.
    /// </summary>
    public class Config : CMSQ130.Config
    {
    }
}
