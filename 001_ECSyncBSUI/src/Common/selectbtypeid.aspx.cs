/*
 * Dialog page for picking one BtypeInfo record by walking its tree one level at a time, then
 * handing the choice back to the page that opened it. The first GET lists the level under "00000".
 * Each Select postback either returns the picked row and closes the dialog, or drills into that
 * row. Back climbs up again, using the hidden hidparentid field to carry between postbacks the key
 * it will list next.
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
    public class selectbtypeid : PageBase
    {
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

            LoadBtypes("00000");
        }
        /// <summary>
        /// Binds the records whose parent key is parid; on a null or empty result the repeater is
        /// not rebound.
        /// </summary>
        protected void LoadBtypes(string parid)
        {
            //数据库默认连接
            IDataBase database = DatabaseContext.GetSoftDB();
            IConfig configDb = ECSyncFactory.GetConfig();

            List<BtypeInfo> BtypeInfoListByParID = configDb.GetBtypeInfoListByParID(database, parid);
            if (BtypeInfoListByParID != null && BtypeInfoListByParID.Count > 0)
            {
                Repeater1.DataSource = BtypeInfoListByParID;
                Repeater1.DataBind();
            }

        }
        protected void selectok_Click(object sender, EventArgs e)
        {
        
            object sltitem = Request.Form["selectid"];
            if (!ValidationHelper.IsNullOrEmpty(sltitem))
            {
                // The posted "selectid" value is HTML-decoded and split on '^'; fields 0 to 3 are
                // read, so a value with fewer than four fields makes the indexing throw.
                string[] bsIDs = Server.HtmlDecode(sltitem.ToString()).Split('^');
                // Field 1 equal to "0" ends the walk: field 3 fills the parent's visible box and
                // field 0 its hidden id, both JavaScript-string-encoded because they sit inside
                // quoted script literals.
                if (bsIDs[1] == "0") //客户

                {
                    Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>parent.document.getElementById('ctl00_ContentPlaceHolder1_btypeid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[3].ToString()) + "';parent.document.getElementById('ctl00_ContentPlaceHolder1_hidbtypid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[0].ToString()) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string btypid = bsIDs[0].ToString();
                    LoadBtypes(btypid);
                    // Set after the reload so field 2 becomes the key Back lists next.
                    hidparentid.Value = bsIDs[2].ToString();
                }
            }
        }
        protected void goback_Click(object sender, EventArgs e)
        {
            if (!ValidationHelper.IsNullOrEmpty(hidparentid.Value.Trim()))
            {
                LoadBtypes(hidparentid.Value.Trim());
                // Except at the top key, the listed record's ParID replaces the stored key so the
                // next Back goes one level higher; this assumes the lookup finds the record.
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase db = DatabaseContext.GetSoftDB();
                    IConfig ys = ECSyncFactory.GetConfig();
                    BtypeInfo btype = ys.GetBtypeInfoByBTypeID(db, hidparentid.Value.Trim());
                    string mm = btype.ParID;
                    hidparentid.Value = mm;
                }
            }
        }
    }
}
