/*
 * Carries the V95 ERP configuration unchanged into the V96 namespace.
 */
#region


#endregion

namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V96
{
    public class Config : Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V95.Config
    {
        
    }
}
