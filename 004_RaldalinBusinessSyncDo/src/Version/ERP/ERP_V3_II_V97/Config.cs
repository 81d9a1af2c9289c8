

/*
 * Adds nothing to the inherited ERP_A8_V97 configuration beyond a parameterless constructor.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V97
{
    /// <summary>
    /// A8贴牌ERP
    /// </summary>
    public class Config : ERP_A8_V97.Config
    {
        public Config()
        { }
    }
}
