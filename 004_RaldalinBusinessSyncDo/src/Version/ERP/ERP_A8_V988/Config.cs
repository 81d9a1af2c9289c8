namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V988
{
    /// <summary>
    /// Keeps the V98 configuration unchanged for V98.8.
    /// </summary>
    public class Config : ERP_A8_V98.Config
    {
    }
}
