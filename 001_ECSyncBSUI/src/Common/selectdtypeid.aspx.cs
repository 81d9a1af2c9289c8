/*
 * Dialog page for choosing a DtypeInfo record from a tree shown one level at a time, returning the
 * choice to the opener window. A first GET lists the children of "00000". Select either sends the
 * chosen row back and closes the dialog, or opens the row's children. Back moves up, with
 * hidparentid holding across postbacks the key the next Back will list.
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
    public class selectdtypeid : PageBase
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

            LoadDtypes("00000");
        }
        /// <summary>
        /// Lists the children of parid; if the lookup gives null or nothing, the repeater keeps its
        /// previous binding.
        /// </summary>
        protected void LoadDtypes(string parid)
        {
            //数据库默认连接
            IDataBase database = DatabaseContext.GetSoftDB();
            IConfig configDb = ECSyncFactory.GetConfig();

            List<DtypeInfo> DtypeInfoListByParID = configDb.GetDtypeInfoListByParID(database, parid);
            if (DtypeInfoListByParID != null && DtypeInfoListByParID.Count > 0)
            {
                Repeater1.DataSource = DtypeInfoListByParID;
                Repeater1.DataBind();
            }

        }
        protected void selectok_Click(object sender, EventArgs e)
        {

            object sltitem = Request.Form["selectid"];
            if (!ValidationHelper.IsNullOrEmpty(sltitem))
            {
                // The "selectid" form value is HTML-decoded and split on '^'; indexes 0 to 3 are
                // used, so fewer than four fields throws.
                string[] bsIDs = Server.HtmlDecode(sltitem.ToString()).Split('^');
                // "0" in field 1 completes the choice: field 3 goes to the opener's visible box
                // and field 0 to its hidden id, script-string-encoded because they are embedded in
                // quoted literals.
                if (bsIDs[1] == "0")
                {
                    Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>parent.document.getElementById('ctl00_ContentPlaceHolder1_dtypeid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[3].ToString()) + "';parent.document.getElementById('ctl00_ContentPlaceHolder1_hiddtypeid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[0].ToString()) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string btypid = bsIDs[0].ToString();
                    LoadDtypes(btypid);
                    // Assigned after LoadDtypes so field 2 is the key the next Back lists.
                    hidparentid.Value = bsIDs[2].ToString();
                }
            }
        }
        protected void goback_Click(object sender, EventArgs e)
        {
            if (!ValidationHelper.IsNullOrEmpty(hidparentid.Value.Trim()))
            {
                LoadDtypes(hidparentid.Value.Trim());
                // Below the top key, the stored key is replaced by the listed record's ParID, so
                // each Back climbs one level; the lookup must return a record.
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase db = DatabaseContext.GetSoftDB();
                    IConfig ys = ECSyncFactory.GetConfig();
                    DtypeInfo dtype = ys.GetDtypeInfoByDTypeID(db, hidparentid.Value.Trim());
                    string mm = dtype.ParID;
                    hidparentid.Value = mm;
                }
            }
        }
    }
}
