/*
 * Gives staff one button per data set in the local sync database to wipe that data. Each handler
 * opens the soft database and runs one or more DELETE statements. On success it registers a script
 * that shows an alert and reloads this page. Page_Load only computes the relative prefix url that
 * every reload link uses. Product clears delete products first and then the price and stock rows
 * whose PtypeID no longer matches a product, so the order of the statements matters. The stock
 * clear asks the remote shop service to clear its stock before it touches the local table.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo;
namespace ECSyncBS.UI.Shop
{
    public partial class ClearData : PageBase
    {
        /// <summary>
        /// Relative prefix put in front of "shop/ClearData.aspx" in every reload script; it is
        /// empty or "../" depending on where the page is requested from.
        /// </summary>
        public string url = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            // Looks at the path segment before the file name. For /UI/Shop/ClearData.aspx that
            // segment is "shop", not "ui", so url becomes "../" and the reload goes to
            // ../shop/ClearData.aspx. For /UI/ClearData.aspx it is "ui", so url stays empty.
            if (Request.Url.AbsolutePath.Split('/')[Request.Url.AbsolutePath.Split('/').Length - 2].Trim().ToLower() != "ui")
                url = "../";
            if (IsPostBack)
            {
                return;
            }
        }

        protected void btn_Click(object sender, EventArgs e)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            // Removes only products with IsSetRelational = 0, then the price and stock rows left
            // without a product; the last statement clears the business scope table with no
            // filter.
            string proSql = @"
                DELETE  FROM EcShopSyncUpLoadProducts WHERE IsSetRelational = 0;
                DELETE  FROM EcShopSyncUpLoadProductsPrice WHERE PtypeID NOT IN(SELECT PtypeID FROM EcShopSyncUpLoadProducts);
                DELETE  FROM EcShopSyncProductStockCounts WHERE PtypeID NOT IN(SELECT PtypeID FROM EcShopSyncUpLoadProducts);
                delete  from EcShopProductBusinessScope";
            bool proflag = db.ExecSQL(proSql);
            // When ExecSQL returns false no script is registered, so the page just re-renders
            // without a message.
            if (proflag)
            {
                // Reloading through location.href makes the next request a GET, so refreshing the
                // page afterwards does not repeat the delete.
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空商品完成');location.href='" + url+ "shop/ClearData.aspx';</script>");
            }
        }

        protected void Button5_Click(object sender, EventArgs e)
        {
            //仓库
            IDataBase db = DatabaseContext.GetSoftDB();
            bool proflag = db.ExecSQL("delete from EcShopStock; ");
            if (proflag)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空仓库完成');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            //商品库存
            IDataBase db = DatabaseContext.GetSoftDB();
            var t = new RaldalinSqlDo().GetShopInfo(db);
            // The remote shop side is cleared first. The local stock table is emptied only when
            // the service returns the string "1", so a remote failure leaves the local table
            // untouched.
            string succ = new EcsServices(t).DeleteShopStockCounts();

            if (succ == "1")
            {
                bool proflag = db.ExecSQL("delete from EcShopSyncProductStockCounts; ");
                if (proflag)
                {
                    ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空库存完成');location.href='" + url + "shop/ClearData.aspx';</script>");
                }
                else
                {
                    // Separate messages tell whether the local step or the remote step failed.
                    ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空软件库存失败,请联系系统管理员！');location.href='" + url + "shop/ClearData.aspx';</script>");
                }
            }
            else
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空商城库存失败,请联系系统管理员！');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

        protected void Button2_Click(object sender, EventArgs e)
        {
            //会员
            IDataBase db = DatabaseContext.GetSoftDB();
            bool proflag = db.ExecSQL("delete from EcShopUser; ");
            if (proflag)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空会员完成');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

        protected void Button3_Click(object sender, EventArgs e)
        {
            //客户
            IDataBase db = DatabaseContext.GetSoftDB();
            // Customers and their business scope rows are cleared in one batch.
            bool proflag = db.ExecSQL(@"delete from EcShopCustomer;
                                      delete from EcShopCustomerBusinessScope; ");
            if (proflag)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空客户完成');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

        protected void Button4_Click(object sender, EventArgs e)
        {
            //供应商
            IDataBase db = DatabaseContext.GetSoftDB();
            bool proflag = db.ExecSQL("delete from EcShopSupply; ");
            if (proflag)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空供应商完成');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

        protected void Button6_Click(object sender, EventArgs e)
        {
            //经手人
            IDataBase db = DatabaseContext.GetSoftDB();
            bool proflag = db.ExecSQL("delete from EcShopEmployee; ");
            if (proflag)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空经手人完成');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

        protected void Button7_Click(object sender, EventArgs e)
        {
            //促销价格
            IDataBase db = DatabaseContext.GetSoftDB();
            bool proflag = db.ExecSQL("delete from EcShopCXPrice; ");
            if (proflag)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空促销价格完成');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

        protected void Button8_Click(object sender, EventArgs e)
        {
            //价格跟踪
            IDataBase db = DatabaseContext.GetSoftDB();
            bool proflag = db.ExecSQL("delete from EcShopPriceTrack; ");
            if (proflag)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空价格跟踪完成');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

        protected void Button9_Click(object sender, EventArgs e)
        {
            //商品明细价格
            IDataBase db = DatabaseContext.GetSoftDB();
            bool proflag = db.ExecSQL("delete from EcShopSyncUpLoadProductsPrice; ");
            if (proflag)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空商品价格完成');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

        //清除设置了对应关系商品
        protected void Button10_Click(object sender, EventArgs e)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            // Same steps as btn_Click but for products with IsSetRelational = 1; this handler
            // leaves the business scope table alone.
            string proSql = @"
                DELETE  FROM EcShopSyncUpLoadProducts WHERE IsSetRelational = 1;
                DELETE  FROM EcShopSyncUpLoadProductsPrice WHERE PtypeID NOT IN(SELECT PtypeID FROM EcShopSyncUpLoadProducts);
                DELETE  FROM EcShopSyncProductStockCounts WHERE PtypeID NOT IN(SELECT PtypeID FROM EcShopSyncUpLoadProducts);";
            bool proflag = db.ExecSQL(proSql);
            if (proflag)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('清空设置了对应关系商品完成');location.href='" + url + "shop/ClearData.aspx';</script>");
            }
        }

    }
}
