/*
 * Carries the V95 ERP order handling unchanged into the V96 namespace.
 */
#region


#endregion

namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V96
{
    public class Order : Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V95.Order
    {
    }
}
