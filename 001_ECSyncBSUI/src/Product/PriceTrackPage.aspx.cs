/*
 * Shows price tracking records in one of two modes, synchronized or not yet synchronized, chosen
 * by the query value result. Page_Load fixes the mode, adds it to the base URL used by the pager,
 * and on the first request calls LoadData. LoadData picks the matching IProduct query and hands
 * the page of records to BindPagesData, which binds the repeater and pager. The search button
 * keeps the mode and adds the product number filter.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.SyncDo;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.Interface;

namespace ECSyncBS.UI.Product 
{
    /// <summary>
    /// 价格跟踪
    /// </summary>
    public class PriceTrackPage : System.Web.UI.Page
    {
        public string current_page = "1";

        /// <summary>
        /// 该属性名称有误，实际是强制重定向的URL基地址，之后在基地址的基础上加上参数
        /// </summary>
        private string m_baseUrl = "~/UI/Product/PriceTrackPage.aspx";
        /// <summary>
        /// 当前页面显示的项目
        /// </summary>
        public string currentTitle = string.Empty;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                bool isSuc = Request.QueryString["result"] == "success";
                // Only "success" selects synchronized mode; a missing or other value means failed
                // mode. The field is reset with each new page instance, so the suffix is added
                // once per request.
                m_baseUrl += isSuc ? "?result=success" : "?result=failed";

                current_page = Request.QueryString["Page"];
                string no = Request.QueryString["o"];
              
                if (String.IsNullOrEmpty(current_page) || current_page == "")
                {
                    current_page = "1";
                }
                if (!IsPostBack)
                {
                    // The name filter is always passed empty; only the number from key o filters
                    // results.
                    LoadData(current_page, isSuc, no, "");
                }
            }
            catch (Exception ex)
            {
                Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                log.Caption = "请确认数据库连接串正确或版本对应匹配";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Exception);

                Response.Write("请确认数据库连接串正确或版本对应匹配");
                Response.End();
                return;
            }
        }

        private void LoadData(string currentPage, bool isSuc, string no, string name)
        {
            int rowCount;
            int pageCount;
            int pageCurrent = ConvertHelper.ToInt32(current_page);

            Raldalin.Infrastructure.Utilities.DataBase.IDataBase db = DatabaseContext.GetSoftDB();
            IProduct iproduct = ECSyncFactory.GetProduct();

            if (isSuc)
            {
                currentTitle = "已同步价格跟踪";
                // The out arguments are filled in the order pageCount, then rowCount.
                List<PriceTrack> priceTrackList = iproduct.GetSoftSynchronizedPriceTrack(db, no, name, pageCurrent, out pageCount, out rowCount);

                BindPagesData(priceTrackList, no, pageCount, rowCount, pageCurrent);
            }
            else
            {
                currentTitle = "未同步价格跟踪";
                List<PriceTrack> priceTrackList = iproduct.GetSoftUnSynchronizedPriceTrack(db, no, name, pageCurrent, out pageCount, out rowCount);
                BindPagesData(priceTrackList, no, pageCount, rowCount, pageCurrent);
            }
        }

        /// <summary>
        /// On an empty or null list nothing is bound, so the repeater and pager stay empty.
        /// </summary>
        private void BindPagesData(List<PriceTrack> priceTrackList, string no, int rowCount, int pageCount, int pageCurrent)
        {
            if (priceTrackList == null || priceTrackList.Count == 0)
            {
                return;
            }

            // The mode is already in BaseURL, so links such as
            // "~/UI/Product/PriceTrackPage.aspx?result=success" followed by "&o=123" keep both
            // mode and filter.
            autopage1.Params = "&o=" + no;
            autopage1.BaseURL = m_baseUrl;
            autopage1.RowCount = rowCount;
            autopage1.PageCount = pageCount;
            autopage1.CurrentPage = pageCurrent;

            Repeater1.DataSource = priceTrackList;
            Repeater1.DataBind();
        }

        protected System.Web.UI.WebControls.TextBox kpno;
        protected System.Web.UI.WebControls.Button search;
        /// <summary>
        /// Passes result through unchanged. If it is absent the URL gets "result=" and Page_Load
        /// treats that as failed mode. No page value is sent, so results restart at page 1.
        /// </summary>
        protected void sear_Click(object sender, EventArgs e)
        {
            string str1 = kpno.Text.Trim();
            string isq = Request.QueryString["result"];
            Response.Redirect("~/UI/Product/PriceTrackPage.aspx?result=" + isq + "&o=" + str1, false);
        }
        protected System.Web.UI.WebControls.Repeater Repeater1;
        protected ECSyncBS.UI.Common.pager autopage1;
    }
}
