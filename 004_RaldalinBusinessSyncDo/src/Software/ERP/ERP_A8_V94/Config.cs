/*
 * Inherits the V93 Config unchanged, adding or overriding nothing.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V94
{
    public class Config : Business.SyncDo.Software.ERP.ERP_A8_V93.Config
    {

    }
}
