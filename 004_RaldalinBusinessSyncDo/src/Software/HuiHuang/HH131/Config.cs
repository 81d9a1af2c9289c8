namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH131
{
    /// <summary>
    /// Settings are read exactly as in HH2128; HH132 builds on this class.
    /// </summary>
    public class Config : Version.HuiHuang.HH2128.Config
    {
    }
}
