/*
 * Copies the version name and the database server settings from the app settings into public
 * string fields on the first request. Nothing is written back.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo;
using Raldalin.Business.Sync.BsCode;

namespace ECSyncBS.UI.Soft
{
    public partial class SoftDataBase : PageBase
    {
        #region event
       
        protected void Page_Load(object sender, EventArgs e)
        {
            // On postbacks the fields keep their empty defaults, because they are filled only on
            // the first request.
            if (IsPostBack) return;
            LoadServerInfo();
        }
        #endregion

        #region method
        public string softname = "";
        public string serverip = "";
        public string serveruid = "";
        public string serverpwd = "";
        public string serverdb = "";
        /// <summary>
        /// 加载服务器信息
        /// </summary>
        protected void LoadServerInfo()
        {
            // These are the same setting keys ShopAdd sends to the gateway when it checks a key.
            softname = WebConfigHelper.GetAppSetting("VersionName");
            serverip = WebConfigHelper.GetAppSetting("ServerIP");
            serveruid = WebConfigHelper.GetAppSetting("ServerUid");
            serverpwd = WebConfigHelper.GetAppSetting("ServerPwd");
            serverdb = WebConfigHelper.GetAppSetting("ServerDB");
        }
        #endregion

    }
}
