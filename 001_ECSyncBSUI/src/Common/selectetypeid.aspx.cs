/*
 * Dialog page for choosing an EmployeeInfo record by browsing its tree level by level and passing
 * the result to the opener window. The first GET lists the entries under "00000". A Select
 * postback either returns the chosen row and closes the dialog, or lists the row's children. Back
 * climbs the tree; hidparentid carries across postbacks the key it lists next.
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
    public class selectetypeid : PageBase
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

            LoadEtypes("00000");
        }
        /// <summary>
        /// Binds the employees under parid; a null or empty result leaves the repeater without a
        /// new binding.
        /// </summary>
        protected void LoadEtypes(string parid)
        {
            //数据库默认连接
            IDataBase database = DatabaseContext.GetSoftDB();
            IConfig configDb = ECSyncFactory.GetConfig();

            List<EmployeeInfo> EmployeeInfoListByParID = configDb.GetEmployeeInfoListByParID(database, parid);
            if (EmployeeInfoListByParID != null && EmployeeInfoListByParID.Count > 0)
            {
                Repeater1.DataSource = EmployeeInfoListByParID;
                Repeater1.DataBind();
            }
            
        }
        
        protected void selectok_Click(object sender, EventArgs e)
        {

            object sltitem = Request.Form["selectid"];
            if (!ValidationHelper.IsNullOrEmpty(sltitem))
            {
                // The posted "selectid" value is HTML-decoded and split on '^', and fields 0 to 3
                // are read, so at least four fields must be present.
                string[] bsIDs = Server.HtmlDecode(sltitem.ToString()).Split('^');
                // Field 1 of "0" picks the row: field 3 is written to the opener's visible box and
                // field 0 to its hidden id, JavaScript-string-encoded since they are placed inside
                // quoted literals.
                if (bsIDs[1] == "0")
                {
                    Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>parent.document.getElementById('ctl00_ContentPlaceHolder1_etypeid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[3].ToString()) + "';parent.document.getElementById('ctl00_ContentPlaceHolder1_hidetypeid').value='" + HttpUtility.JavaScriptStringEncode(bsIDs[0].ToString()) + "';window.parent.topDialog.close();</script>");
                }
                else
                {
                    string btypid = bsIDs[0].ToString();
                    LoadEtypes(btypid);
                    // Stored after the reload: field 2 is the key Back will list.
                    hidparentid.Value = bsIDs[2].ToString();
                }
            }
        }
        protected void goback_Click(object sender, EventArgs e)
        {
            if (!ValidationHelper.IsNullOrEmpty(hidparentid.Value.Trim()))
            {
                LoadEtypes(hidparentid.Value.Trim());
                // Unless already at the top key, the listed record's ParID becomes the stored key,
                // so repeated Back presses climb one level each; the lookup must find the record.
                if (hidparentid.Value.Trim() != "00000")
                {
                    IDataBase db = DatabaseContext.GetSoftDB();
                    IConfig ys = ECSyncFactory.GetConfig();
                    EmployeeInfo Etype = ys.GetEmployeeInfoByETypeID(db, hidparentid.Value.Trim());
                    string mm = Etype.ParID;
                    hidparentid.Value = mm;
                }
            }
        }
    }
}
