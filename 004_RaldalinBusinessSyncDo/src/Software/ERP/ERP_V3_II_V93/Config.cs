
/*
 * Adds nothing to the inherited ERP_A8_V93 configuration beyond a parameterless constructor.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V93
{
    /// <summary>
    /// A8贴牌ERP
    /// </summary>
    public class Config : ERP_A8_V93.Config
    {
        public Config()
        { }
    }
}
