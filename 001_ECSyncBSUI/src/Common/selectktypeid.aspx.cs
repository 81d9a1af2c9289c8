/*
 * Dialog page for picking a KtypeInfo record by stepping through its tree one level at a time and
 * writing the result into the opener window. The first GET lists the children of "00000". Select
 * either returns the picked row and closes the dialog, or opens its children. Unlike the other
 * pickers, LoadKtypes itself writes parid into hidparentid, so the callers that want a different
 * Back key must assign it after calling LoadKtypes.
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
    public class selectktypeid : PageBase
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

            LoadKtypes("00000");
        }
        /// <summary>
        /// Binds the children of parid; with a null or empty result the repeater is not rebound.
        /// </summary>
        protected void LoadKtypes(string parid)
        {
            //数据库默认连接
            IDataBase database = DatabaseContext.GetSoftDB();
            IConfig configDb = ECSyncFactory.GetConfig();

            List<KtypeInfo> KtypeInfoListByParID = configDb.GetKtypeInfoListByParID(database, parid);
            // Overwritten afterwards by selectok with field 2, and by goback with the record's
            // ParID except at the top key, where "00000" stays.
            hidparentid.Value = parid;
            if (KtypeInfoListByParID != null && KtypeInfoListByParID.Count > 0)
            {
                Repeater1.DataSource = KtypeInfoListByParID;
                Repeater1.DataBind();
            }
        
        }
        protected void selectok_Click(object sender, EventArgs e)
        {

            object sltitem = Request.Form["selectid"];
            if (!ValidationHelper.IsNullOrEmpty(sltitem))
            {
                // The "selectid" form value is HTML-decoded and split on '^'; fields 0 to 3 are
                // indexed, so fewer than four throws.
                string[] bsIDs = Server.HtmlDecode(sltitem.ToString()).Split('^');
                // Field 1 of "0" completes the pick: field 3 goes to the opener's visible box and
                // field 0 to its hidden id, script-string-encoded because they sit in quoted
                // literals.
                if (bsIDs[1] == "0") //仓库

                {
                    Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>parent.document.getElementById('ctl00_ContentPlaceHolder1_ktypeid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[3].ToString()) + "';parent.document.getElementById('ctl00_ContentPlaceHolder1_hidktypeid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[0].ToString()) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string btypid = bsIDs[0].ToString();
                    LoadKtypes(btypid);
                    hidparentid.Value = bsIDs[2].ToString();
                }
            }
        }

        protected void goback_Click(object sender, EventArgs e)
        {
            if (!ValidationHelper.IsNullOrEmpty(hidparentid.Value.Trim()))
            {
                LoadKtypes(hidparentid.Value.Trim());
                // Below the top key, the listed record's ParID becomes the next Back key; the
                // lookup must return a record.
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase db = DatabaseContext.GetSoftDB();
                    IConfig ys = ECSyncFactory.GetConfig();
                    KtypeInfo ktype = ys.GetKtypeInfoByKTypeID(db, hidparentid.Value.Trim());
                    string mm = ktype.ParID;
                    hidparentid.Value = mm;
                }
            }
        }
    }
}
