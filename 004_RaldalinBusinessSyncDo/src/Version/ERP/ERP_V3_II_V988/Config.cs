
/*
 * Configuration for ERP_V3_II_V988, taken unchanged from ERP_A8_V988.Config.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V988 
{
    public class Config : ERP_A8_V988.Config
    {
       
    }
}
