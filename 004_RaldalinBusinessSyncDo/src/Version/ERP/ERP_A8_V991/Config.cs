
/*
 * Configuration for ERP_A8_V991, reused unchanged from ERP_A8_V988.Config.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V991 
{
    public class Config : ERP_A8_V988.Config
    {
       
    }
}
