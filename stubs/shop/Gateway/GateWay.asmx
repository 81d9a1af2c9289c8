<%@ WebService Language="C#" Class="GateWay" %>
// Stands in for the licence server (CrmGateWayUrl): UserLogin and CheckAppkey always refuse.
// The answer is what the callers decrypt and read as refusal: {"result":"fail",...}, encrypted with the product's own
// Raldalin.DESEncrypt.dll from the site's bin when that is built; otherwise plain "fail", which the callers can't decrypt either.
using System;
using System.Reflection;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class GateWay : WebService
{
    [WebMethod]
    public string UserLogin(string uname, string upwd)
    {
        return Refuse("用户名或密码错误");
    }

    [WebMethod]
    public string CheckAppkey(string appkey, string appsecret, string RaldalinURL, string SoftVersion, string softVersionName,
        string softServerIP, string softServerDB, string softServerUID, string softServerPWD)
    {
        return Refuse("授权key或密钥不正确");
    }

    string Refuse(string msg)
    {
        string json = "{\"result\":\"fail\",\"msg\":\"" + msg + "\"}";
        try
        {
            var asm = Assembly.LoadFrom(System.IO.Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "../../001_ECSyncBSUI/bin/Raldalin.DESEncrypt.dll"));
            return (string)asm.GetType("Raldalin.DESEncrypt.DESEncrypt").GetMethod("Encrypt", new[] { typeof(string) }).Invoke(null, new object[] { json });
        }
        catch (Exception)
        {
            return "fail";
        }
    }
}
