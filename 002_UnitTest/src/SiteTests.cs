/*
 * Tests the running website over HTTP. Requests never follow redirects, so tests assert the
 * redirect status and Location themselves. A logged-in user is simulated with a mgr_log_name
 * cookie holding the encrypted user name, and a made-up plain cookie must be refused. WebForms
 * postbacks are rebuilt by first fetching the page and copying its hidden inputs through
 * HiddenFields. Pages lists the .aspx files under Stand.WebRoot for a data-driven test that opens
 * every page.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
namespace UnitTest
{
    /// <summary>
    /// 网站（http://127.0.0.1:8088）：登录被拒、退出、未登录转到登录页、每个页面、类别树处理程序
    /// </summary>
    [TestClass]
    public class SiteTests
    {
        const string Site = "http://127.0.0.1:8088";
        /// <summary>
        /// URL-encoded so the characters of the encrypted text survive in the Cookie header.
        /// </summary>
        static readonly string LoggedIn = "mgr_log_name=" + HttpUtility.UrlEncode(Raldalin.DESEncrypt.DESEncrypt.Encrypt("tester"));

        /// <summary>
        /// Sends a POST when form is given, otherwise a GET, with a two-minute timeout. Error
        /// statuses that carry a response are returned instead of thrown, so tests can inspect 302
        /// and 500 answers; failures with no response still throw.
        /// </summary>
        static HttpWebResponse Request(string path, string cookie, string form = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(Site + path);
            req.AllowAutoRedirect = false;
            req.Timeout = 120000;
            if (cookie != null) req.Headers[HttpRequestHeader.Cookie] = cookie;
            if (form != null)
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.UTF8.GetBytes(form);
                using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            try { return (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
        }

        static string Body(HttpWebResponse res)
        {
            // Disposes the response, so read any header or status before calling this.
            using (res) using (var r = new StreamReader(res.GetResponseStream(), Encoding.UTF8)) return r.ReadToEnd();
        }

        /// <summary>
        /// 页面里隐藏字段的表单数据（回发时带上）
        /// </summary>
        static string HiddenFields(string page)
        {
            // Only inputs with type="hidden" whose name appears before value are kept. Values are
            // HTML-decoded, then URL-encoded; for example a&amp;b becomes a%26b.
            return string.Join("&", Regex.Matches(page, "<input[^>]*type=\"hidden\"[^>]*>").Cast<Match>()
                .Select(m => Regex.Match(m.Value, "name=\"([^\"]+)\".*value=\"([^\"]*)\"")).Where(m => m.Success)
                .Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value))));
        }

        public static IEnumerable<object[]> Pages
        {
            get
            {
                // Paths are made relative to WebRoot with forward slashes. StartsWith is
                // case-sensitive, so "/ui/" does not exclude "/UI/" pages. Logout is left out
                // because it clears the login cookie and has its own test. Sorting keeps test
                // cases in a stable order.
                return Directory.GetFiles(Stand.WebRoot, "*.aspx", SearchOption.AllDirectories)
                    .Select(f => f.Substring(Stand.WebRoot.Length).Replace('\\', '/'))
                    .Where(p => !p.StartsWith("/bin/") && !p.StartsWith("/obj/") && !p.StartsWith("/ui/") && p != "/logout.aspx")
                    .OrderBy(p => p).Select(p => new object[] { p });
            }
        }

        /// <summary>
        /// 登录：授权服务拒绝，提示其消息，不发登录 cookie
        /// </summary>
        [TestMethod]
        public void LoginIsRefused()
        {
            // The GET supplies the hidden fields the login postback needs.
            string page = Body(Request("/Default.aspx", null));
            string form = HiddenFields(page) + "&UserName=admin&Password=admin&btnLogin=" + HttpUtility.UrlEncode("登录");
            HttpWebResponse res = Request("/Default.aspx", null, form);
            string cookie = res.Headers[HttpResponseHeader.SetCookie] ?? "";
            Assert.AreEqual(HttpStatusCode.OK, res.StatusCode);
            StringAssert.Contains(Body(res), "用户名或密码错误");
            // Passes when there is no login cookie or it is set empty; fails only when a non-empty
            // value is set.
            Assert.IsFalse(cookie.Contains("mgr_log_name=") && !cookie.Contains("mgr_log_name=;"), cookie);
        }

        /// <summary>
        /// 退出：清掉登录 cookie，回到登录页
        /// </summary>
        [TestMethod]
        public void LogoutClearsCookie()
        {
            HttpWebResponse res = Request("/logout.aspx", LoggedIn);
            res.Close();
            // 302 Found is visible only because Request does not follow redirects.
            Assert.AreEqual(HttpStatusCode.Found, res.StatusCode);
            StringAssert.EndsWith(res.Headers[HttpResponseHeader.Location], "/Default.aspx");
            StringAssert.Contains(res.Headers[HttpResponseHeader.SetCookie], "mgr_log_name=;");
        }

        /// <summary>
        /// 未登录打开主页转到登录页
        /// </summary>
        [TestMethod]
        public void IndexNeedsLogin()
        {
            HttpWebResponse res = Request("/UI/index.aspx", null);
            res.Close();
            Assert.AreEqual(HttpStatusCode.Found, res.StatusCode);
            StringAssert.EndsWith(res.Headers[HttpResponseHeader.Location], "/Default.aspx");
        }

        /// <summary>
        /// 登录 cookie 不是本站加密出的（随便写的用户名）：转到登录页
        /// </summary>
        [TestMethod]
        public void MadeUpCookieNeedsLogin()
        {
            // A plain, unencrypted user name must not count as logged in.
            HttpWebResponse res = Request("/UI/Common/selectktypeid.aspx", "mgr_log_name=admin");
            res.Close();
            Assert.AreEqual(HttpStatusCode.Found, res.StatusCode);
            StringAssert.EndsWith(res.Headers[HttpResponseHeader.Location], "/Default.aspx");
        }

        /// <summary>
        /// 登录后每个页面都打得开，没有服务器错误
        /// </summary>
        [DataTestMethod]
        [DynamicData(nameof(Pages))]
        public void PageOpens(string page)
        {
            HttpWebResponse res = Request(page, LoggedIn);
            // Status is read before Body disposes the response.
            HttpStatusCode status = res.StatusCode;
            string body = Body(res);
            Assert.AreEqual(HttpStatusCode.OK, status, body);
            Assert.IsFalse(body.Contains("Server Error") || body.Contains("Exception"), body);
        }

        /// <summary>
        /// 部门、分支机构选择：逐级打开到第三级，再逐级返回上级
        /// </summary>
        [DataTestMethod]
        [DataRow("/UI/Common/selectdtypeid.aspx", "仓配部", "打包组", "打包一班")]
        [DataRow("/UI/Common/selectstypeid.aspx", "分部", "华南", "广州")]
        public void PickerOpensLevelsAndGoesBack(string page, string top, string middle, string leaf)
        {
            Func<string, string, string> post = (body, field) => Body(Request(page, LoggedIn, HiddenFields(body) + "&" + field));
            // Finds the option whose value ends with "^" and the given name, e.g. value="x^仓配部",
            // and posts it with the OK button.
            Func<string, string, string> open = (body, name) => post(body, "selectok=" + HttpUtility.UrlEncode("确定") + "&selectid="
                + HttpUtility.UrlEncode(Regex.Match(body, "value=\"([^\"]*\\^" + name + ")\"").Groups[1].Value));
            string goback = "goback=" + HttpUtility.UrlEncode("返回上级");
            // Opens top, then middle; the third level must list leaf.
            string page3 = open(open(Body(Request(page, LoggedIn)), top), middle);
            StringAssert.Contains(page3, leaf);
            // Each "back to parent" post must show the parent level's entry again.
            string page2 = post(page3, goback);
            StringAssert.Contains(page2, "^" + middle);
            StringAssert.Contains(post(page2, goback), "^" + top);
        }

        /// <summary>
        /// 分页的跳转：留在地址选定的列表（未同步客户），不落到会员列表
        /// </summary>
        [TestMethod]
        public void PagerJumpKeepsTheList()
        {
            const string list = "/UI/User/FailUsers.aspx?type=customers";
            string page = Body(Request(list, LoggedIn));
            // Field names are found by their numtext and goo suffixes, because the page prefixes
            // control names.
            string jump = Regex.Match(page, "name=\"([^\"]*numtext)\"").Groups[1].Value + "=1&"
                + Regex.Match(page, "name=\"([^\"]*goo)\"").Groups[1].Value + "=" + HttpUtility.UrlEncode("跳转");
            HttpWebResponse res = Request(list, LoggedIn, HiddenFields(page) + "&" + jump);
            res.Close();
            // Location may be relative, so it is resolved against the site base before taking its
            // path and query.
            string location = new Uri(new Uri(Site), res.Headers[HttpResponseHeader.Location]).PathAndQuery;
            StringAssert.Contains(location, "type=customers");
            string listed = Body(Request(location, LoggedIn));
            StringAssert.Contains(listed, "未同步客户");
            StringAssert.Contains(listed, "KH001");
        }

        /// <summary>
        /// 预收款：按地址给的编号（o）查，只列出编号相符的记录
        /// </summary>
        [TestMethod]
        public void PayChangeListsOnlyTheGivenNo()
        {
            // Deletes first so the inserts succeed again on every run.
            string sql = @"DELETE FROM EcShopPayChange WHERE ErpPayCode IN ('ZF901', 'ZF902')
INSERT INTO EcShopPayChange (ErpPayCode, EcsPayID, EcsPayName) VALUES ('ZF901', '901', N'支付宝')
INSERT INTO EcShopPayChange (ErpPayCode, EcsPayID, EcsPayName) VALUES ('ZF902', '902', N'微信')";
            Assert.IsTrue(Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB().ExecSQL(sql), sql);
            string body = Body(Request("/UI/User/PayChange.aspx?o=ZF901", LoggedIn));
            StringAssert.Contains(body, "ZF901");
            Assert.IsFalse(body.Contains("ZF902"), body);
        }

        /// <summary>
        /// 类别树：进销存商品类别的 ztree 数据；库存分支下的仓库
        /// </summary>
        [DataTestMethod]
        [DataRow("type=getallproductclass", "id:\"00001\"", "服装")]
        [DataRow("type=getchildstock&cid=00001", "主仓库", "分仓库")]
        public void ProductClassTreeHandler(string form, string first, string second)
        {
            // Posts the form fields to the handler and checks that both expected pieces appear in
            // its output.
            string body = Body(Request("/UI/Product/productclass.ashx", LoggedIn, form));
            StringAssert.Contains(body, first);
            StringAssert.Contains(body, second);
        }
    }
}
