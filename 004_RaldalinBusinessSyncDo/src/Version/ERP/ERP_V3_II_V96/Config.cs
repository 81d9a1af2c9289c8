
/*
 * Adds nothing to the inherited ERP_A8_V96 configuration beyond a parameterless constructor.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V96
{
    /// <summary>
    /// A8V96的版本
    /// </summary>
    public class Config : ERP_A8_V96.Config
    {
        public Config()
        { }
    }
}
