<%@ WebService Language="C#" Class="ECSyncServer" %>
// Stands in for the web shop's SOAP interface {shopurl}/ECSync/index.asmx (operation RouterRest).
// It checks app_key and sign (rule of CommonDo.CreateSign) against the key/secret in ../Web.config, appends every call
// with its params to App_Data/<method>.log, and answers each method the product calls in the form its caller reads,
// computed from the call and what it holds. What uploads send it keeps in App_Data/<store>.xml, one element per item
// under the item's id (Products with the shop's own goods numbers, Prices, Stock, Warehouses, Users, Employees, Stypes,
// StypePrices, PriceTracks, CXPrices, Prestores, BusinessScopes, Integrals, ...Scopes, SoftOrders: the ERP's own orders
// by OrderID, DlyName, DlyNo); an item without its id is answered as not kept. The shop's own data a tester places there
// as its customers would: Orders.xml, Returns.xml and Charges.xml (<Trade> elements as EcsServices reads them; charges of
// UserType 1 are wholesale members'), <site>Orders.xml for the orders of another sales site (site = the webSiteName
// asked, Taobao, Alibaba, YiHaoDian, JingDong, PaiPai) and ProductTypes.xml (<Type><TypeId/><TypeName/><Category id
// name><SpecValue id name/></Category></Type>). An order, return or charge written back gets synced="1" and is not
// handed out again (a site's orders by the table the write-back names: TaobaoTrade, Alibaba_Order, ...). GetUserCount
// never grants a licence.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services;
using System.Xml.Linq;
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
    // Uploads kept item by item: method, store, key fields (the first is the item's id), the Status answered for an item
    // kept / taken out / not kept, which items are taken out, and the element an item is answered in (default: itself).
    static readonly string[][] Uploads =
    {
        new[] { "UpdateStypeInfo", "Stypes", "TypeID", "10,11,0", "Status=5" },
        new[] { "UpdateStypePrice", "StypePrices", "STypeID,ProductID", "10,11,0", "Status=5" },
        new[] { "UpLoadEmployee", "Employees", "Etypeid", "1,,0", "" },
        new[] { "DeleteEmployee", "Employees", "Etypeid", ",11,0", "*" },
        new[] { "UpLoadUser", "Users", "BtypeID", "1,,0", "" },
        new[] { "DeleteSupply", "Users", "BtypeID", ",11,0", "*" },
        new[] { "DeleteCustomer", "Users", "BtypeID", ",11,0", "*" },
        new[] { "DeleteUser", "Users", "BtypeID", ",11,0", "*" },
        new[] { "UpLoadStock", "Warehouses", "KTypeID", "1,,0", "" },
        new[] { "UpdateQty", "Stock", "PTypeID,ProductNo,KTypeID", "1,,0", "" },
        new[] { "UploadProductInfo", "Products", "PTypeID", "1,,0", "" },
        new[] { "FZUploadProductInfo", "Products", "PTypeID,ProductNo", "1,,0", "" },
        new[] { "UploadProductInfo_Del", "Products", "PTypeID", ",1,0", "*" },
        new[] { "UploadProductPriceInfo", "Prices", "PTypeID,ProductNo", "1,,0", "" },
        new[] { "UpLoadPriceTrack", "PriceTracks", "PtypeID,BtypeID,Stypeid,UnitID", "0,,1", "", "RetPriceTrack" },
        new[] { "DeletePriceTrack", "PriceTracks", "PtypeID,BtypeID,Stypeid,UnitID", ",1,0", "*" },
        new[] { "UpLoadCXPrice", "CXPrices", "PtypeID,BtypeID,StartDate,EndDate", "1,,0", "", "RetCXPrice" },
        new[] { "UpLoadUserPrestoreMoney", "Prestores", "ID", "1,,2", "", "UserPrestoreMoney" },
        new[] { "UpLoadVipUserPrestoreMoney", "Prestores", "ID", "1,,2", "", "UserPrestoreMoney" },
        new[] { "UpLoadBusinessScope", "BusinessScopes", "LtypeID", "1,,0", "" },
        new[] { "UpLoadUserIntegral", "Integrals", "BtypeID", "1,,0", "" },
        new[] { "UpLoadCustomerBusinessScope", "CustomerScopes", "Rec,PtypeClassID", "1,1,0", "Record=3" },
        new[] { "UpLoadProductBusinessScope", "ProductScopes", "Rec,PtypeClassID", "1,1,0", "Record=3" },
        new[] { "UpLoadEmployeeBusinessScope", "EmployeeScopes", "Rec,PtypeClassID", "1,1,0", "Record=3" },
        new[] { "UpdateSoftOrderToWeb", "SoftOrders", "OrderID,DlyName,DlyNo", "1,,0", "" },
    };

    string dir;

    [WebMethod]
    public string RouterRest(string method, ParamEntry[] @params)
    {
        var dic = new Dictionary<string, string>();
        foreach (var p in @params ?? new ParamEntry[0]) if (p != null && p.Key != null) dic[p.Key] = p.Value;
        dir = Server.MapPath("~/App_Data");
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
        try
        {
            lock (typeof(ECSyncServer)) return Answer(method, dic.ContainsKey("xml") ? XElement.Parse(dic["xml"]) : null, dic);
        }
        catch (Exception e) // a call it can't read
        {
            return "<Result><ErrorCode>103</ErrorCode><ErrorMsg>fail: " + System.Security.SecurityElement.Escape(e.Message) + "</ErrorMsg></Result>";
        }
    }

    string Answer(string method, XElement x, Dictionary<string, string> dic)
    {
        var up = Uploads.FirstOrDefault(u => u[0] == method);
        if (up != null) return Keep(x, up);
        var products = Load("Products");
        switch (method)
        {
            case "GetOrders": return Trades("Orders", null);
            case "GetTuiHuoRequests": return Trades("Returns", null);
            case "GetOrderInfoListBySite": return Trades(dic["webSiteName"] + "Orders", null);
            case "GetWebUserCharges": return Trades("Charges", null);
            case "GetUserPrestoreMoney": return Trades("Charges", "0");
            case "GetVipUserPrestoreMoney": return Trades("Charges", "1");
            case "Update_Suc_Orders": // orders imported (Status 1) are written back; a site's (TableName TaobaoTrade, Alibaba_Order, ...) in <site>Orders
            case "UpdateSuccessSiteOrders":
                return "<Result><RetCount>" + Synced(V(x, "TableName").Replace("Trade", "").Replace("_Order", "") + "Orders", "OrderID", x.Elements("Order").Where(o => V(o, "Status") == "1").Select(o => V(o, "OrderId"))) + "</RetCount></Result>";
            case "Update_WriteBackUserPrestoreMoney":
                return "<Result><RetCount>" + Synced("Charges", "UID", x.Elements("UIDs").Where(o => V(o, "Status") == "1").Select(o => V(o, "UID"))) + "</RetCount></Result>";
            case "Update_Suc_UserChargeBanlanceLog": // the UIDs imported
                return "<Result><RetCount>" + Synced("Charges", "UID", x.Value.Split(',')) + "</RetCount></Result>";
            case "Update_Suc_ImportTuiHuodan": // the RIDs imported; the caller reads the root's text as a bool
                string[] rids = x.Value.Split(',');
                return new XElement("Result", Synced("Returns", "RID", rids) == rids.Length ? "true" : "false").ToString();
            case "DeleteShopStockCounts":
                Save("Stock", new XElement("Stock"));
                return "1";
            case "ResetProductClass":
                Save("ProductClasses", new XElement("ProductClasses", x.Value.Split(',').Select(id => new XElement("ClassID", id))));
                return "<Result><Status>1</Status></Result>";
            case "GetProductTypes": return new XElement("Types", Load("ProductTypes").Descendants("Type")).ToString();
            case "GetProducts": // the goods of the products kept
                return Paged(products.Elements().SelectMany(p => Goods(p).Select(g => GoodsX(p, g))), x, "rowCount", "pageCount");
            case "GetProductsByNameNo":
                return Paged(products.Elements().Select(p => ProductX(p)), x, "RowCount", "PageCount");
            case "GetSpecsGoodsByProductType": // the goods of product pid, else of the products of type tid, else all
                string pid = V(x, "pid"), tid = V(x, "tid");
                var ps = products.Elements().Where(p => pid != "0" ? Id(p) == pid : tid == "0" || Type(p) == tid).ToList();
                return new XElement("Result", Categories(tid), ps.Select(p => new XElement("Spec", Id(p))), ps.SelectMany(p => Goods(p).Select(g => GoodsX(p, g)))).ToString();
            case "UpdateProductNo": // each goods gets the ERP number and product; -12 when a goods is not in the shop
                foreach (var item in x.Elements("Goods"))
                {
                    var g = FindGoods(products, V(item, "GoodsID"));
                    if (g == null) return "-12";
                    g.SetElementValue("ProductNo", V(item, "ProductNo"));
                    g.SetAttributeValue("ptype", V(item, "PtypeID"));
                }
                Save("Products", products);
                return "1";
            case "UploadProductSpecs": // links each goods to the ERP product given: Status 1, or 0 for none
                var linked = new XElement("Product");
                foreach (var item in x.Descendants("Goods"))
                {
                    var g = FindGoods(products, V(item, "GoodsId"));
                    if (g != null)
                    {
                        g.SetAttributeValue("ptype", V(item, "PTypeId"));
                        g.AncestorsAndSelf("Product").First().SetAttributeValue("type", V(x, "TypeId"));
                    }
                    linked.Add(new XElement(item.Name, item.Elements(), new XElement("Status", g == null ? "货品不存在: " + V(item, "GoodsId") : V(item, "PTypeId") == "" ? "0" : "1")));
                }
                Save("Products", products);
                return linked.ToString();
            case "GetShopHaveSetPorductSpec": // the shop's goods linked to each ERP product asked for
                var all = products.Elements().SelectMany(Goods).ToList();
                return new XElement("productSpecs", x.Elements("productSpec").SelectMany(q => all.Where(g => Link(g) == V(q, "PtypeID")).Select(g => new XElement("productSpec",
                    q.Elements(), new XElement("ShopProductNo", V(g, "ProductNo")), new XElement("ShopProductName", V(g, "ProductName")), new XElement("ProductSpec", Props(g)))))).ToString();
            case "CancelShopPorductSpec": // unlinks the goods linked to the ERP products given
            case "CancelProductIsOrder": // the numbers of the goods linked to them
                var ids = x.Elements("productSpec").Select(q => V(q, "PtypeID")).ToList();
                var goods = products.Elements().SelectMany(Goods).Where(g => ids.Contains(Link(g))).ToList();
                if (method == "CancelProductIsOrder")
                    return new XElement("productNos", goods.Select(g => new XElement("productNo", new XElement("Productno", V(g, "ProductNo"))))).ToString();
                goods.ForEach(g => g.SetAttributeValue("ptype", ""));
                Save("Products", products);
                return goods.Count > 0 ? "True" : "False";
        }
        return "<Result><ErrorCode>104</ErrorCode><ErrorMsg>fail: no such method</ErrorMsg></Result>";
    }

    // Keeps each item of the call in the store under its key (the one kept before goes), or takes it out, and answers
    // each item with its Status.
    string Keep(XElement x, string[] up)
    {
        var store = Load(up[1]);
        string[] keys = up[2].Split(','), status = up[3].Split(','), take = up[4].Split('=');
        Func<XElement, string> key = e => string.Join("|", keys.Select(k => V(e, k)));
        var answer = new XElement(x.Name);
        foreach (var item in x.Elements())
        {
            bool read = V(item, keys[0]).Trim() != "", taken = take[0] == "*" || take.Length > 1 && V(item, take[0]) == take[1];
            if (read)
            {
                var old = store.Elements().Where(e => key(e) == key(item)).ToList();
                old.ForEach(e => e.Remove());
                if (!taken) store.Add(Numbered(new XElement(item), old, store));
            }
            answer.Add(Reply(item, !read ? status[2] : taken ? status[1] : status[0], up.Length > 5 ? up[5] : null));
        }
        Save(up[1], store);
        return answer.ToString();
    }

    // The shop's own numbers (id) of products and goods: one sent again keeps its number and links, a new one gets the next.
    static XElement Numbered(XElement item, List<XElement> old, XElement store)
    {
        var was = old.SelectMany(o => o.DescendantsAndSelf()).ToList();
        int next = store.Descendants().Select(e => { int n; int.TryParse(Id(e), out n); return n; }).DefaultIfEmpty(0).Max();
        foreach (var e in item.DescendantsAndSelf().Where(e => e.Name == "Product" || e.Name == "Good"))
        {
            var w = was.FirstOrDefault(o => o.Name == e.Name && V(o, "ProductNo") == V(e, "ProductNo"));
            foreach (var a in w == null ? new[] { new XAttribute("id", ++next) } : w.Attributes()) e.SetAttributeValue(a.Name, a.Value);
        }
        return item;
    }

    // An item answered with its Status: itself, or as its caller reads it (RetPriceTrack/RetCXPrice by RetPtypeID,
    // UserPrestoreMoney by BillCode = the ID sent, with the member the shop knows under its BtypeID).
    XElement Reply(XElement item, string status, string shape)
    {
        var a = new XElement(item);
        if (shape == "UserPrestoreMoney")
        {
            var user = Load("Users").Elements().FirstOrDefault(u => V(u, "BtypeID") == V(item, "BtypeID"));
            a.SetElementValue("BillCode", V(item, "ID"));
            a.Add(new XElement("UserCode", V(user, "UserCode")), new XElement("UserName", V(user, "UserName")), new XElement("FailureReasons", status == "1" ? "" : "没有 ID"));
        }
        else if (shape != null) a.Add(new XElement("RetPtypeID", V(item, "PtypeID")));
        a.Name = shape ?? a.Name.LocalName;
        a.SetElementValue("Status", status);
        return a;
    }

    // The shop's own trades in <kind>.xml not written back yet (charges: of the members of the type asked for).
    string Trades(string kind, string userType)
    {
        var list = Load(kind).Descendants("Trade").Where(t => t.Attribute("synced") == null && (userType == null || V(t, "UserType") == userType)).ToList();
        return new XElement("Result", new XElement("RetCount", list.Count), new XElement("Trades", list)).ToString();
    }

    // Marks the trades written back; answers how many there were.
    int Synced(string kind, string field, IEnumerable<string> ids)
    {
        var store = Load(kind);
        var done = store.Descendants("Trade").Where(t => ids.Contains(V(t, field))).ToList();
        done.ForEach(t => t.SetAttributeValue("synced", "1"));
        Save(kind, store);
        return done.Count;
    }

    // The items whose name and number hold the call's pname and pno, one page of them by pagesize and current_page.
    static string Paged(IEnumerable<XElement> items, XElement x, string rowCount, string pageCount)
    {
        var list = items.Where(e => V(e, "ProductName").Contains(V(x, "pname")) && V(e, "ProductNo").Contains(V(x, "pno"))).ToList();
        int size, page;
        if (!int.TryParse(V(x, "pagesize"), out size) || size < 1) size = 20;
        if (!int.TryParse(V(x, "current_page"), out page) || page < 1) page = 1;
        return new XElement("Result", new XElement(rowCount, list.Count), new XElement(pageCount, (list.Count + size - 1) / size),
            list.Skip((page - 1) * size).Take(size)).ToString();
    }

    XElement ProductX(XElement p)
    {
        var goods = Goods(p).Select(g => GoodsX(p, g)).ToList();
        string specs = string.Join(" ", goods.Select(g => V(g, "Props")));
        return new XElement("Product", new XElement("TypeId", Type(p)), new XElement("ProductId", Id(p)), new XElement("PTypeId", V(p, "PTypeID")),
            new XElement("ProductNo", V(p, "ProductNo")), new XElement("ProductName", V(p, "ProductName")), new XElement("Spec", goods.Count),
            new XElement("Pdtspec", specs), new XElement("Specdesc", specs), new XElement("AllSpecs", Categories(Type(p))), new XElement("GoodsList", goods));
    }

    // A goods as the relation page (GoodsID, ProductID) and the spec pages (GoodsId, PTypeId) read it.
    static XElement GoodsX(XElement p, XElement g)
    {
        return new XElement("Goods", new XElement("GoodsID", Id(g)), new XElement("GoodsId", Id(g)), new XElement("ProductID", Link(g)), new XElement("PTypeId", Link(g)),
            new XElement("TypeId", Type(p)), new XElement("ProductNo", V(g, "ProductNo")), new XElement("ProductName", V(g, "ProductName")),
            new XElement("Pdtdesc", V(p, "ProductName")), new XElement("Props", Props(g)));
    }

    // The spec categories of the shop's product type.
    IEnumerable<XElement> Categories(string typeId)
    {
        return Load("ProductTypes").Descendants("Type").Where(t => V(t, "TypeId") == typeId).Elements("Category");
    }

    // The shop's goods of a product: each Good sent with it, or the product itself when it has none.
    static IEnumerable<XElement> Goods(XElement p)
    {
        var goods = p.Descendants("Good").ToList();
        return goods.Count > 0 ? goods : new List<XElement> { p };
    }

    static XElement FindGoods(XElement products, string goodsId)
    {
        return products.Elements().SelectMany(Goods).FirstOrDefault(g => Id(g) == goodsId);
    }

    // The ERP product a goods is linked to: the one set for it, else the product it was uploaded as.
    static string Link(XElement g) { return (string)g.Attribute("ptype") ?? V(g, "PTypeID"); }

    static string Id(XElement e) { return (string)e.Attribute("id") ?? ""; }

    static string Type(XElement p) { return (string)p.Attribute("type") ?? "0"; }

    // Props as CommonDo.FormatGoodsProps reads them (id:name:valueid:value;...), from the colour and size sent.
    static string Props(XElement g)
    {
        string c = V(g, "ColorText").Trim(), s = V(g, "SizeText").Trim();
        return (c == "" ? "" : "1:颜色:0:" + c + ";") + (s == "" ? "" : "2:尺码:0:" + s + ";");
    }

    static string V(XElement e, string name) { return e == null ? "" : (string)e.Element(name) ?? ""; }

    XElement Load(string kind)
    {
        string file = Path.Combine(dir, kind + ".xml");
        return File.Exists(file) ? XElement.Load(file) : new XElement(kind);
    }

    void Save(string kind, XElement store) { store.Save(Path.Combine(dir, kind + ".xml")); }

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
