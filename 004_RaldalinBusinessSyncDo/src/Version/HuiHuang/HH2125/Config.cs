namespace Raldalin.Business.SyncDo.Version.HuiHuang.HH2125
{
    /// <summary>
    /// Settings are read exactly as in HH2111.
    /// </summary>
    public class Config : HH2111.Config
    {
    }
}
