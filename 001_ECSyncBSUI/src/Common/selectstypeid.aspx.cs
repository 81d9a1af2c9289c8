/*
 * Dialog page for choosing a StypeInfo record from a tree shown level by level and handing the
 * choice to the opener window. The first GET lists the children of "00000". Select either returns
 * the chosen row and closes the dialog, or drills into it. Drill-down passes a key with "|select"
 * appended, while the first load and Back pass plain keys. hidparentid holds across postbacks the
 * key Back lists next.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.Interface;

namespace ECSyncBS.UI.Common
{
    public class selectstypeid : PageBase
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected Repeater Repeater1;
        protected HtmlInputHidden hidparentid;
        protected Button selectok;
        protected Button goback;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                return;
            }

            LoadStypes("00000");
        }
        /// <summary>
        /// Binds the entries under parid; when the lookup yields null or nothing, the repeater is
        /// not rebound.
        /// </summary>
        protected void LoadStypes(string parid)
        {
            //数据库默认连接
            IDataBase database = DatabaseContext.GetSoftDB();
            IConfig configDb = ECSyncFactory.GetConfig();

            List<StypeInfo> StypeInfoListByParID = configDb.GetStypeInfoListByParID(database, parid);
            if (StypeInfoListByParID != null && StypeInfoListByParID.Count > 0)
            {
                Repeater1.DataSource = StypeInfoListByParID;
                Repeater1.DataBind();
            }

        }
        protected void selectok_Click(object sender, EventArgs e)
        {

            object sltitem = Request.Form["selectid"];
            if (!ValidationHelper.IsNullOrEmpty(sltitem))
            {
                // The posted "selectid" value is HTML-decoded and split on '^'; fields 0 to 3 are
                // read, so it needs at least four fields.
                string[] bsIDs = Server.HtmlDecode(sltitem.ToString()).Split('^');
                // Field 1 equal to "0" ends the choice: field 3 fills the opener's visible box and
                // field 0 its hidden id, both JavaScript-string-encoded for the quoted script
                // literals.
                if (bsIDs[1] == "0")
                {
                    Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>parent.document.getElementById('ctl00_ContentPlaceHolder1_stypeid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[3].ToString()) + "';parent.document.getElementById('ctl00_ContentPlaceHolder1_hidstypeid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[0].ToString()) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string btypid = bsIDs[0].ToString();
                    // The drill-down key is field 0 followed by "|select".
                    if (WebConfigHelper.GetVersion() == "ERP_A8_V37")
                    {
                        LoadStypes(btypid + "|select");
                    }
                    else
                    {
                        LoadStypes(btypid + "|select");
                    }
                    // Set after loading so field 2 is the key Back uses.
                    hidparentid.Value = bsIDs[2].ToString();
                }
            }
        }
        protected void goback_Click(object sender, EventArgs e)
        {
            if (!ValidationHelper.IsNullOrEmpty(hidparentid.Value.Trim()))
            {
                LoadStypes(hidparentid.Value.Trim());
                // Except at the top key, the stored key becomes the listed record's ParID so each
                // Back climbs one level; the lookup must find the record.
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase db = DatabaseContext.GetSoftDB();
                    IConfig ys = ECSyncFactory.GetConfig();
                    StypeInfo stype = ys.GetStypeInfoBySTypeID(db, hidparentid.Value.Trim());
                    string mm = stype.ParID;
                    hidparentid.Value = mm;
                }
            }
        }
    }
}
