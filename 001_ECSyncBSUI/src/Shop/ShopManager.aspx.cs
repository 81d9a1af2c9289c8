/*
 * Lists the shops already added and offers a button that leads to ShopAdd. The list is loaded
 * once, on the first request, into Repeater1.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Business.Sync.BsCode;

namespace ECSyncBS.UI.Shop
{
    public partial class ShopManager : PageBase
    {
        #region event
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack) return;
            // Postbacks skip the reload, so the repeater relies on its own view state.
            LoadShops();
        }
        #endregion

        #region events
        /// <summary>
        /// 加载已添加的网店
        /// </summary>
        protected void LoadShops()
        {
            try
            {
                DataTable dt = new RaldalinSqlDo().GetEcShops();
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Finding at least one shop also writes IsShopSetting = "1" into the app
                    // settings. With a null or empty table, the repeater stays unbound and the
                    // setting is untouched.
                    WebConfigHelper.SetAppSetting("IsShopSetting", "1");
                    Repeater1.DataSource = dt;
                    Repeater1.DataBind();
                }
            }
            catch (Exception ex)
            {
                // A failed load is only logged, and the page shows an empty list.
                ILog log = LogHelper.GetLogger();
                log.Caption = "Shopmanager.aspx";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
            }
        }
        /// <summary>
        /// 新增添加
        /// </summary>
        protected void add_Click(object sender, EventArgs e)
        {
            // Passing false avoids aborting the current thread during the redirect.
            Response.Redirect("~/UI/Shop/ShopAdd.aspx", false);
        }
        #endregion
    }
}
