/*
 * Answers posted requests for the product pages. ProcessRequest picks an action from the posted
 * type value, calls the matching method and writes its string result, or an empty body for an
 * unknown type. The class and stock-branch methods build one of two things: HTML list columns for
 * a drill-down picker, or a nested JavaScript tree literal whose checked nodes come from the
 * current shop's saved ids. Two set actions keep the chosen ids in session state, which is why the
 * handler asks for session access. The product and type methods query the local store or the shop
 * service through EcsServices and return JSON text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Models.Model;
using System.Text;
using Raldalin.Business.Sync.BsCode;
using System.Linq;
using System.Web.Script.Serialization;

namespace ECSyncBS.UI.Product
{
    /// <summary>
    /// productclass 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class productclass : IHttpHandler, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            // The action name is read from the posted form only. The arguments below use
            // context.Request, which also searches the query string, cookies and server variables.
            string method = context.Request.Form["type"];

            string result = string.Empty;
            // A missing or unknown type matches no case, so result stays empty and an empty body
            // is written.
            switch (method)
            {
                case "getallproductclass":
                    result = GetAllProductClass(context);
                    break;

                case "setselectproductids":
                    result = SetSelectProductClassIds(context.Request["ids"], context);
                    break;

                case "getchildclass":
                    result = GetChildProductClass(context.Request["cid"]);
                    break;

                case "getallproductstock":
                    result = GetAllProductStock(context);
                    break;

                case "getchildstock":
                    result = GetChildProductStock(context.Request["cid"]);
                    break;

                case "setstockids":
                    result = SetStockIds(context.Request["ids"], context);
                    break;

                case "getshopproducts":
                    result = GetEcsProducts(context.Request["currentpage"], context.Request["productname"], context.Request["productno"]);
                    break;

                case "geterpproducts":
                    result = GetErpProducts(context.Request["currentpage"], context.Request["productname"], context.Request["productno"], context.Request["proclass"]);
                    break;
                case "getshopproducttype":
                    result = GetEcsProductTypes();
                    break;
                case "getspecsgoods":
                    result = GetSpecsGoodsByProductType(context.Request["pid"], context.Request["tid"]);
                    break;
                case "loadproductspecs":
                    result = UploadProductSpecs(context.Request["productspecs"]);
                    break;
                case "CancelProductIsOrder":
                    result = CancelProductIsOrder(context.Request["PtypeID"]);
                    break;
                case "delshops":
                    result = DelShops(context.Request["appkey"]);
                    break;

            }
            context.Response.Write(result);
        }

        public string GetChildProductClass(string cid)
        {
            // Returns an empty string when cid has no children. Otherwise it returns one td cell
            // holding a ul of the direct children, labelled with "cid_" and the HTML-encoded
            // parent id.
            StringBuilder sb = new StringBuilder();

            IDataBase conn = DatabaseContext.GetSoftDB();
            IProduct iproduct = ECSyncFactory.GetProduct();

            List<ProductClassInfo> childList = iproduct.GetSoftChildProductClassByID(conn, cid);

            if (childList.Count > 0)
            {
                sb.Append("<td cliss='cid_"+HttpUtility.HtmlEncode(cid)+"'><ul class='select'>");

                // Same rule as the first column: more than 15 children adds a search input.
                if (childList.Count > 15)
                    sb.AppendFormat("<li><span class='shadow'><input onkeyup='javascript:Ecshop.SelectClass.SearchProductClass($(this));'></span></li>");

                foreach (ProductClassInfo item in childList)
                {
                    // One extra child query per item decides whether it is a branch, so a class
                    // with n children costs n+1 database calls.
                    List<ProductClassInfo> childListcheck = iproduct.GetSoftChildProductClassByID(conn, item.ClassID.ToString());

                    bool isparent = childListcheck.Count > 0;
                    // Branches get the isparent class and pass true, while leaves pass false. For
                    // example, id 12 with children renders class='option isparent' cat_id='12' and
                    // SelectProductClass($(this),true).
                    sb.AppendFormat("<li class='option " + (isparent ? "isparent" : "") + "' cat_id='" + item.ClassID.ToString() + "' onclick=\"javascript:Ecshop.SelectClass.SelectProductClass($(this)," + (isparent ? "true" : "false") + ");\">" + HttpUtility.HtmlEncode(item.ClassName) + "</li>");
                }
                sb.Append("</ul></td>");
            }
            else
            { }
            return sb.ToString();
        }

        public string GetChildProductStock(string cid)
        {
            // Works like GetChildProductClass but for stock branches. It uses the branch-stock
            // queries and the Ecshop.StockBranch.SelectStock script, and it also returns an empty
            // string when there are no children.
            StringBuilder sb = new StringBuilder();

            IDataBase conn = DatabaseContext.GetSoftDB();
            IProduct iproduct = ECSyncFactory.GetProduct();

            List<ProductClassInfo> childList = iproduct.GetSoftChildProductBranchStockByID(conn, cid);

            if (childList.Count > 0)
            {
                sb.Append("<td cliss='cid_" + HttpUtility.HtmlEncode(cid) + "'><ul class='select'>");

                if (childList.Count > 15)
                    sb.AppendFormat("<li><span class='shadow'><input onkeyup='javascript:Ecshop.StockBranch.SelectStock($(this));'></span></li>");

                foreach (ProductClassInfo item in childList)
                {
                    List<ProductClassInfo> childListcheck = iproduct.GetSoftChildProductBranchStockByID(conn, item.ClassID.ToString());

                    bool isparent = childListcheck.Count > 0;
                    sb.AppendFormat("<li class='option " + (isparent ? "isparent" : "") + "' cat_id='" + item.ClassID.ToString() + "' onclick=\"javascript:Ecshop.StockBranch.SelectStock($(this)," + (isparent ? "true" : "false") + ");\">" + HttpUtility.HtmlEncode(item.ClassName) + "</li>");
                }
                sb.Append("</ul></td>");
            }
            return sb.ToString();
        }

        public string GetAllProductStock(HttpContext context)
        {
            IDataBase conn = DatabaseContext.GetSoftDB();
            // The shop is looked up with a null id, as in the other shop-based methods here. Its
            // StockBranchIDs supplies the ids to mark as checked.
            ShopInfo currentShopInfo = new RaldalinSqlDo().GetShopInfo(conn, null);
            string stockBranchIds = string.Empty;
            // A missing shop or a null StockBranchIDs leaves an empty string. That string splits
            // into a single empty entry, which becomes "_" below.
            if (currentShopInfo != null && currentShopInfo.StockBranchIDs != null)
            {
                stockBranchIds = currentShopInfo.StockBranchIDs;
            }
            string[] selectedClassIds = stockBranchIds.Split(',');

            // Each saved id gets a trailing "_" before matching, so "3,7" becomes "3_" and "7_". A
            // branch is checked only when its ClassID is exactly equal to one of these suffixed
            // values.
            for (int i = 0; i < selectedClassIds.Length; i++)
            {
                selectedClassIds[i] = selectedClassIds[i] + "_";
            }

            IProduct iproduct = ECSyncFactory.GetProduct();

            List<ProductClassInfo> productStockBranchList = iproduct.GetSoftAllProductStockBranch(conn);

            return GetProductClassString(productStockBranchList, selectedClassIds);
        }

        public string SetStockIds(string ids, HttpContext context)
        {
            // Every "_" is removed before the ids are stored under stocktypeids, so "3_,7_"
            // becomes "3,7". The method always returns "1", and a null ids value throws here.
            ids = ids.Replace("_", "");
            context.Session["stocktypeids"] = ids;
            return "1";
        }

        #region 获取所有的产品类别---商品上架
        /// <summary>
        /// 获取所有的产品类别----商品上架
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string GetAllProductClass(HttpContext context)
        {
            IDataBase conn = DatabaseContext.GetSoftDB();
            ShopInfo currentShopInfo = new RaldalinSqlDo().GetShopInfo(conn, null);
            string selectedClassId = string.Empty;
            // An absent shop leaves an empty string. It splits into one empty id, which matches no
            // class with a non-empty ClassID.
            if (currentShopInfo != null)
            {
                selectedClassId = currentShopInfo.productclassids;
            }
            string[] selectedClassIds = selectedClassId.Split(',');

            IProduct iproduct = ECSyncFactory.GetProduct();

            List<ProductClassInfo> productClassList = iproduct.GetSoftAllProductClass(conn);

            return GetProductClassString(productClassList, selectedClassIds);
        }
        #endregion

        #region 分配类别id
        /// <summary>
        /// 分配类别id
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public string SetSelectProductClassIds(string ids, HttpContext context)
        {
            // The raw ids string is stored unchanged under the keycode session key. The method
            // always returns "1".
            context.Session["keycode"] = ids;
            return "1";
        }
        #endregion

        #region ztree使用的数据

        public string GetProductClassString(List<ProductClassInfo> productClassList, string[] selectedClassIds)
        {
            // Builds a JavaScript literal, not strict JSON, since the keys are unquoted. It has a
            // single root with id "-1" whose children are the top-level classes, each expanded
            // recursively through GetProductChildClassString.
            StringBuilder sb = new StringBuilder("");
            bool ischecked = false;
            if (productClassList.Count > 0)
            {
                // Top-level classes are those whose Parid is "00000". Other classes appear only
                // nested under their parents, so any class not linked back to a top-level one is
                // left out.
                List<ProductClassInfo> firstClassids = productClassList.FindAll(x => x.Parid == "00000");

                foreach (ProductClassInfo item in firstClassids)
                {
                    string classname = item.ClassName;
                    string IparentId = item.Parid;
                    string classId = item.ClassID;

                    bool isparent = false;
                    bool isselectedId = false;

                    // A class is a branch when any class in the list names it as Parid. The whole
                    // list is scanned once per item.
                    isparent = productClassList.Count(x => x.Parid == classId) > 0;
                    isselectedId = selectedClassIds != null && selectedClassIds.Contains(classId);

                    // Top-level nodes also carry tId and point to the root through pid "-1".
                    sb.Append("{ id:\"" + classId + "\", tId:\"" + classId + "\", pid:\"-1\", name: \"" + classname + "\", open: false,isParent:" + isparent.ToString().ToLower());

                    // A selected top-level branch gets checked:true, and an unselected one gets no
                    // checked key at all. A top-level leaf always gets either checked:true or
                    // checked:false.
                    if (isparent)
                    {
                        sb.Append(",children:[" + GetProductChildClassString(productClassList, classId, selectedClassIds) + "]");

                        if (isselectedId)
                        {
                            sb.Append(",checked:true");
                            // Any selected top-level node, branch or leaf, marks the root as
                            // checked. Selections deeper in the tree do not affect the root.
                            ischecked = true;
                        }
                    }
                    else
                    {
                        if (isselectedId)
                        {
                            ischecked = true;
                            sb.Append(",checked:true");
                        }
                        else
                        {
                            sb.Append(",checked:false");
                        }
                    }
                    // Every node ends with a comma; the last one is cut off below.
                    sb.Append("},");
                }
            }

            string str = "[{ id:\"-1\", pid:\"0\", name: \"所有目录\", open: true,isParent:true,"+(ischecked?"checked:true,":"checked:false,")+"children:[";
            string json = string.Empty;
            // With no top-level classes, the root is written alone as a leaf with checked:false.
            if (sb.ToString().Length == 0)
            {
                json = "[{ id:\"-1\", pid:\"0\", name: \"所有目录\", open: true,isParent:false,"+(ischecked?"checked:true":"checked:false,")+"}]";
            }
            else
            {
                // Substring drops the final comma. For example, one selected leaf class 5 named A
                // gives [{ id:"-1", pid:"0", name: ..., open:
                // true,isParent:true,checked:true,children:[{ id:"5", tId:"5", pid:"-1", name:
                // "A", open: false,isParent:false,checked:true}]}].
                json = str + sb.ToString().Substring(0, sb.Length - 1) + "]}]";
            }
            return json;
        }

        /// <summary>
        /// 返回子类别数据
        /// </summary>
        /// <param name="productClassList"></param>
        /// <param name="parentid"></param>
        /// <param name="selectedClassIds"></param>
        /// <returns></returns>
        public string GetProductChildClassString(List<ProductClassInfo> productClassList, string parentid, string[] selectedClassIds)
        {
            // Writes the direct children of parentid with pid set to parentid and recurses into
            // each branch. It returns them comma-joined, or an empty string when there are none.
            // Parid links must not loop back, because each branch calls this method again for its
            // own children.
            StringBuilder sb = new StringBuilder();

            if (productClassList.Count > 0)
            {
                List<ProductClassInfo> childClassList = productClassList.FindAll(x => x.Parid == parentid).ToList();

                foreach (ProductClassInfo item in childClassList)
                {
                    string classname = item.ClassName;
                    string classId = item.ClassID;

                    bool isparent = productClassList.Count(x => x.Parid == classId) > 0;

                    bool isselectedId = selectedClassIds != null && selectedClassIds.Contains(classId);

                    sb.Append("{ id:\"" + classId + "\", pid:\"" + parentid + "\", name: \"" + classname + "\", open: false,isParent:" + isparent.ToString().ToLower());

                    // Below the top level, a branch always gets checked true or false, and its
                    // selection never changes the root flag.
                    if (isparent)
                    {
                        sb.Append(",children:[" + GetProductChildClassString(productClassList, classId, selectedClassIds) + "]");

                        if (isselectedId)
                            sb.Append(",checked:true");
                        else
                            sb.Append(",checked:false");
                    }
                    else
                    {
                        if (isselectedId)
                            sb.Append(",checked:true");
                        else
                            sb.Append(",checked:false");
                    }
                    sb.Append("},");
                }
            }

            // Trim(',') removes the trailing comma left after the last child.
            return sb.ToString().Trim(',');
        }
        #endregion

        #region 获取网店平台商品
        /// <summary>
        /// 获取商品平台商品
        /// </summary>
        /// <param name="currentPage"></param>
        /// <returns></returns>
        public string GetEcsProducts(string currentPage, string productName, string productNo)
        {
            // A missing page means page 1. The page size sent to the shop service is fixed at 10.
            currentPage = string.IsNullOrEmpty(currentPage) ? "1" : currentPage;

            IDataBase conn = DatabaseContext.GetSoftDB();
            ShopInfo currentShopInfo = new RaldalinSqlDo().GetShopInfo(conn, null);

            IEcsServices ecs = new EcsServices(currentShopInfo);
            string[] result = ecs.GetProductsByNameNo(productName, productNo, 10, Convert.ToInt32(currentPage));

            // The service array holds the row count, the page count and the product JSON text.
            // That text is inserted unquoted, so ["40","4","[...]"] gives
            // [{"RowCount":"40","PageCount":"4","Products":[...]}].
            return "[{\"RowCount\":\"" + result[0] + "\",\"PageCount\":\"" + result[1] + "\",\"Products\":" + result[2] + "}]";

        }
        #endregion

        #region 获取ERP商品
        /// <summary>
        /// 获取Erp商品
        /// </summary>
        /// <param name="currentPage"></param>
        /// <returns></returns>
        public string GetErpProducts(string currentPage, string productName, string productNo, string proclass)
        {
            // A missing page means page 1. int.Parse below throws on any text that is not an
            // integer.
            currentPage = string.IsNullOrEmpty(currentPage) ? "1" : currentPage;

            int PageCount, RowCount;

            IDataBase conn = DatabaseContext.GetSoftDB();
            ProductQueryInfo productQueryInfo = new ProductQueryInfo();
            productQueryInfo.Productname = productName;
            productQueryInfo.ProductNo = productNo;
            productQueryInfo.ProductClass = proclass;

            // GetSoftProducts applies its own page size and returns the counts as out values.
            List<GoodsInfo> productList = ECSyncFactory.GetProduct().GetSoftProducts(conn, productQueryInfo, int.Parse(currentPage), out RowCount, out PageCount);
            // Only ProductID, ProductNo and ProductName are sent to the client.
            var result = productList.Select(x => new { ProductID = x.ProductID, ProductNo = x.ProductNo, ProductName = x.ProductName}).ToList();

            JavaScriptSerializer js = new JavaScriptSerializer();
            string Jsonresult = js.Serialize(result);
            // Uses the same wrapper shape as GetEcsProducts: the counts are quoted strings and
            // Products is a raw array.
            return "[{\"RowCount\":\"" + RowCount + "\",\"PageCount\":\"" + PageCount + "\",\"Products\":" + Jsonresult + "}]";

        }
        #endregion

        #region 获取网店商品类型
        /// <summary>
        /// 获取网店商品类别
        /// </summary>
        /// <returns></returns>
        public string GetEcsProductTypes()
        {
            IDataBase conn = DatabaseContext.GetSoftDB();
            ShopInfo currentShopInfo = new RaldalinSqlDo().GetShopInfo(conn, null);
            IEcsServices ecs = new EcsServices(currentShopInfo);
            // Passes the shop service reply through unchanged.
            string result = ecs.GetProductTypes();

            return result;
        }
        /// <summary>
        /// 获取商品类型下的商品规格
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="tid"></param>
        /// <returns></returns>
        public string GetSpecsGoodsByProductType(string pid, string tid)
        {
            IDataBase conn = DatabaseContext.GetSoftDB();
            ShopInfo currentShopInfo = new RaldalinSqlDo().GetShopInfo(conn, null);
            IEcsServices ecs = new EcsServices(currentShopInfo);
            // pid and tid must be integer text. int.Parse throws on null or any other input, and
            // nothing in this handler catches it.
            return ecs.GetSpecsGoodsByProductType(int.Parse(pid), int.Parse(tid));
        }
        /// <summary>
        /// 上传商品规格
        /// </summary>
        /// <param name="productJson"></param>
        /// <returns></returns>
        private string UploadProductSpecs(string productJson)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            object JsonObject = js.DeserializeObject(productJson);
            // The posted text must deserialize to a JSON object. An array or a plain value returns
            // the error text instead of an upload.
            if (JsonObject is Dictionary<string, object>)
            {
                IDataBase conn = DatabaseContext.GetSoftDB();
                ShopInfo currentShopInfo = new RaldalinSqlDo().GetShopInfo(conn, null);
                IEcsServices ecs = new EcsServices(currentShopInfo);
                string result = ecs.UploadGoodsToProduct((Dictionary<string, object>)JsonObject);

                return result;
            }
            else
            {
                return "序列化数据异常";
            }
        }
        private string CancelProductIsOrder(string PtypeIDJson)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            // Expects a JSON object with a checkPtypeID member, such as {"checkPtypeID":"1,2,"}.
            // Its text goes to the shop service after StringHelper.LostStr with ",".
            object JsonObject = js.DeserializeObject(PtypeIDJson);
            if (JsonObject is Dictionary<string, object>)
            {
                Dictionary<string, object> checkPtypeID = (JsonObject as Dictionary<string, object>);
                object ProtypeID;
                // TryGetValue leaves ProtypeID null when the key is absent or holds null, and the
                // next check turns that into the error reply.
                checkPtypeID.TryGetValue("checkPtypeID", out ProtypeID);
                if (ProtypeID != null)
                {
                    IDataBase conn = DatabaseContext.GetSoftDB();
                    ShopInfo currentShopInfo = new RaldalinSqlDo().GetShopInfo(conn, null);
                    IEcsServices ecs = new EcsServices(currentShopInfo);
                    string result = ecs.CancelProductIsOrder(Raldalin.Infrastructure.Utilities.StringHelper.LostStr(ProtypeID.ToString(), ","));
                    return result;
                }
                else
                {
                    return "序列化数据异常";
                }
            }
            else
            {
                return "序列化数据异常";
            }
        }
        #endregion

        public bool IsReusable
        {
            // Returning false means ASP.NET does not reuse an instance of this handler for another
            // request.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 网店设置---删除网店连接
        /// </summary>
        /// <returns></returns>
        private string DelShops(string appkey)
        {
            // The appkey comes from context.Request and is passed straight to
            // RaldalinSqlDo.DelShops, whose text becomes the reply.
            IDataBase conn = DatabaseContext.GetSoftDB();
            string result = new RaldalinSqlDo().DelShops(conn, appkey);

            return result;
        }

    }
}
