/*
 * Shows promotional prices, either synchronized or not depending on the result query value, a page
 * at a time and optionally filtered by o. Page_Load appends that result value to the base URL so
 * the pager's links keep the mode. On first load LoadData sets the heading and calls the matching
 * product query. The search button redirects with the current result value and the typed number,
 * so filtering restarts on page 1. Loading failures are logged and replaced by a connection-string
 * notice.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo;
using Raldalin.Models.Model;

namespace ECSyncBS.UI.Product
{
    public partial class CXPricePage : System.Web.UI.Page
    {
        public string current_page = "1";
        private string m_baseUrl = "~/UI/Product/CXPricePage.aspx";
        public string currentTitle = string.Empty;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Only the exact text "success" selects the synchronized list; a missing or
                // different value shows the unsynchronized one.
                bool isSuc = (Request.QueryString["result"] == "success" ? true : false);
                if (isSuc)
                    m_baseUrl += "?result=success";
                else
                    m_baseUrl += "?result=failed";

                current_page = Request.QueryString["Page"];
                string no = Request.QueryString["o"];

                if (string.IsNullOrEmpty(current_page) || current_page == "")
                {
                    current_page = "1";
                }

                if (this.IsPostBack) return;

                // The name filter is always empty here; only o narrows the list.
                LoadData(current_page, isSuc, no, "");
            }
            catch (Exception exp)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "请确认数据库连接串正确或版本对应匹配";
                log.Content.AppendNewLine(exp.Message);
                log.WriteLog(LogType.Info);
                Response.Write("请确认数据库连接串正确或版本对应匹配");
                Response.End();
                return;
            }

        }
        private void LoadData(string currentPage, bool isSuc, string no, string name)
        {

            // Uses the current_page field, which matches the currentPage argument when called from
            // Page_Load.
            int currentpage = ConvertHelper.ToInt32(current_page);
            IDataBase db = DatabaseContext.GetSoftDB();
            int pagecount;
            int rowcount;

            var productBll = ECSyncFactory.GetProduct();

            List<CXPrice> cxpriceList;
            if (isSuc)
            {
                // currentTitle is the public heading for the markup; it is set to match whichever
                // list is loaded.
                currentTitle = "已同步促销价格";
                cxpriceList = productBll.GetSoftSynchronizedCXPrice(db, no, name, currentpage, out pagecount, out rowcount);
            }
            else
            {
                currentTitle = "未同步促销价格";
                cxpriceList = productBll.GetSoftUnSynchronizedCXPrice(db, no, name, currentpage, out pagecount, out rowcount);
            }
            BindPagesData(cxpriceList, no, name, pagecount, rowcount, currentpage);
        }
        private void BindPagesData(List<CXPrice> CXPriceList, string no, string name, int rowCount, int pageCount, int pageCurrent)
        {

            if (CXPriceList == null || CXPriceList.Count == 0)
            {
            }
            else
            {
                // Only the number filter goes into Params, because the result value already sits
                // in BaseURL.
                autopage1.Params = "&o=" + no;
                autopage1.BaseURL = m_baseUrl;
                autopage1.RowCount = rowCount;
                autopage1.PageCount = pageCount;
                // Must come after PageCount, which the pager's CurrentPage setter clamps against.
                autopage1.CurrentPage = pageCurrent;

                Repeater1.DataSource = CXPriceList;
                Repeater1.DataBind();
            }
        }
        protected void sear_Click(object sender, EventArgs e)
        {
            string no = kpno.Text.Trim();
            string result = Request.QueryString["result"];
            // result is copied from the current query. If it is missing, the redirect carries an
            // empty result, which Page_Load treats as the unsynchronized list.
            Response.Redirect("~/UI/Product/CXPricePage.aspx?result=" + result + "&o=" + no, false);
        }
    }
}
