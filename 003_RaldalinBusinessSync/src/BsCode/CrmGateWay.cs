/*
 * Thin wrapper over the CRM gateway service: one gateway instance is created per CrmGateWay
 * object, and each method forwards its arguments unchanged and returns the gateway's string
 * result.
 */
namespace Raldalin.Business.Sync.BsCode
{
    public class CrmGateWay
    {
        Raldalin.Services.Crm.Gataway.GateWay _gateWay = null;
        public CrmGateWay()
        {
            _gateWay = new Raldalin.Services.Crm.Gataway.GateWay();
        }

        public string Login(string uname, string upwd)
        {
            return _gateWay.UserLogin(uname, upwd);
        }
        public string CheckAppkey(string appkey, string appsecret, string RaldalinURL, string SoftVersion, string softVersionName, string softServerIP, string softServerDB, string softServerUID, string softServerPWD)
        {
            return _gateWay.CheckAppkey(appkey, appsecret, RaldalinURL, SoftVersion, softVersionName, softServerIP, softServerDB, softServerUID, softServerPWD);
        }
    }
}
