namespace Raldalin.Business.SyncDo.Version.HuiHuang.HH2128
{
    /// <summary>
    /// Settings are read exactly as in HH2125.
    /// </summary>
    public class Config : HH2125.Config
    {
    }
}
