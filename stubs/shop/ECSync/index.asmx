<%@ WebService Language="C#" Class="ECSyncServer" %>
// Stands in for the web shop's SOAP interface {shopurl}/ECSync/index.asmx (operation RouterRest).
// It checks app_key and sign (rule of CommonDo.CreateSign) against the key/secret in ../Web.config, appends every call
// with its params to App_Data/<method>.log (uploads and write-backs), and answers with the file App_Data/<method>.xml
// that a tester put there. Without that file it answers an empty result (RetCount, RowCount, PageCount 0). GetUserCount never grants a licence.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services;
using System.Xml.Serialization;

[XmlType("DictionaryEntry")]
public class ParamEntry
{
    public string Key;
    public string Value;
}

[WebService(Namespace = "http://tempuri.org/")]
public class ECSyncServer : WebService
{
    [WebMethod]
    public string RouterRest(string method, ParamEntry[] @params)
    {
        var dic = new Dictionary<string, string>();
        foreach (var p in @params ?? new ParamEntry[0]) if (p != null && p.Key != null) dic[p.Key] = p.Value;
        string dir = Server.MapPath("~/App_Data");
        Directory.CreateDirectory(dir);
        method = Path.GetFileName(method ?? "");
        var log = new StringBuilder("<call time=\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\">");
        foreach (var kv in dic) log.Append("<param key=\"" + kv.Key + "\">" + System.Security.SecurityElement.Escape(kv.Value) + "</param>");
        lock (typeof(ECSyncServer)) File.AppendAllText(Path.Combine(dir, method + ".log"), log.Append("</call>\n").ToString());

        string key, sign;
        if (!dic.TryGetValue("app_key", out key) || key != ConfigurationManager.AppSettings["ShopAppKey"])
            return "<Result><ErrorCode>101</ErrorCode><ErrorMsg>fail: unknown app_key</ErrorMsg></Result>";
        if (!dic.TryGetValue("sign", out sign) || sign != CreateSign(dic, ConfigurationManager.AppSettings["ShopAppSecret"]))
            return "<Result><ErrorCode>102</ErrorCode><ErrorMsg>fail: wrong sign</ErrorMsg></Result>";
        if (method == "GetUserCount") // no licence from here: Status 0, no dealerLimit
            return "<UserCounts><UserCount><totalUser></totalUser><existingUser>0</existingUser><Status>0</Status></UserCount></UserCounts>";
        string answer = Path.Combine(dir, method + ".xml");
        return File.Exists(answer) ? File.ReadAllText(answer) : "<Result><RetCount>0</RetCount><RowCount>0</RowCount><PageCount>0</PageCount></Result>";
    }

    // MD5 over secret + sorted key+value pairs (empty values skipped) + secret, upper-case hex, as CommonDo.CreateSign.
    static string CreateSign(Dictionary<string, string> parameters, string secret)
    {
        var query = new StringBuilder(secret);
        foreach (var kv in new SortedDictionary<string, string>(parameters))
            if (kv.Key != "sign" && !String.IsNullOrEmpty(kv.Key) && !String.IsNullOrEmpty(kv.Value)) query.Append(kv.Key).Append(kv.Value);
        query.Append(secret);
        var result = new StringBuilder();
        foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(query.ToString()))) result.Append(b.ToString("X2"));
        return result.ToString();
    }
}
