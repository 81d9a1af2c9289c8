namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V98
{
    /// <summary>
    /// Keeps the V97 configuration unchanged for V98.
    /// </summary>
    public class Config : ERP_A8_V97.Config
    {
    }
}
