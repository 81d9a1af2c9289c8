/*
 * Records the outcome of importing orders and return orders in bookkeeping tables, and loads one
 * shop's configuration row. The three insert methods share one pattern: look up the order id in
 * the target table, insert only when no row exists, and otherwise leave the table unchanged, so
 * repeating a call for the same order adds no second row. InsertIntoNotSucOrders opens its own
 * helper through DatabaseContext.GetSoftDB, while the other methods work on a db object passed in
 * by the caller. GetShopInfo maps the EcShops row column by column onto a ShopInfo and fills
 * defaults for two type ids.
 */
using System;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using System.Data;

namespace Raldalin.Business.SyncDo.BsCode
{
   public class RaldalinTableLogic
    {
       /// <summary>
       /// 将导入失败的订单插入临时表里[EcShopSyncNotSucOrder]
       /// </summary>
       /// <param name="orderid"></param>
       /// <param name="goodsid"></param>
       /// <param name="productid"></param>
       /// <param name="appkey"></param>
        /// <param name="description"></param>
       /// <returns></returns>
       public  void InsertIntoNotSucOrders(string orderid, string goodsid, string productid, string appkey,string description,string ordercreatetime)
       {
           // Gets its own database helper and does not share the caller's db object.
           IDataBase db = DatabaseContext.GetSoftDB();
           db.AddInParam("orderid", orderid);
           // The existence check uses orderid alone, so a later failure for the same order records
           // nothing new, even with a different goods id or description.
           DataTable dt = db.GetDataTable("select * from [EcShopSyncNotSucOrder] where orderid=@orderid");
           if (dt == null || dt.Rows.Count == 0)
           {
               // Descriptions longer than 2000 characters are cut to their first 2000; for
               // example, a 2500-character message keeps characters 0 to 1999. description must
               // not be null, because its Length is read.
               description = description.Length > 2000 ? description.Substring(0, 2000) : description;
               db.AddInParam("orderid", orderid);
               db.AddInParam("goodsid", goodsid);
               db.AddInParam("productid", productid);
               db.AddInParam("appkey", appkey);
               db.AddInParam("description", description);
               // createtime stores the order creation time passed in by the caller, not the time
               // the failure was recorded.
               db.AddInParam("createtime", ordercreatetime);
               db.ExecSQL("insert into [EcShopSyncNotSucOrder] (orderid,goodsid,productid,createtime,appkey,[description])values(@orderid,@goodsid,@productid,@createtime,@appkey,@description)");
           }
       }
        /// <summary>
        /// 将导入成功的订单插入临时表里[EcShopSyncOrder]
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="goodsid"></param>
        /// <param name="productid"></param>
        /// <param name="appkey"></param>
        /// <returns></returns>
        public bool InsertIntoSucOrders(IDataBase db, string orderid, string goodsid, string productid, string appkey)
        {
            // Any exception from the lookup or the insert is logged under a fixed caption and
            // turned into false.
            try
            {
                db.AddInParam("orderid", orderid);
                DataTable dt = db.GetDataTable("select * from [EcShopSyncOrder] where orderid=@orderid");
                // An order that is already recorded returns true without a write, so callers can
                // treat a repeat as success.
                if (dt == null || dt.Rows.Count == 0)
                {
                    db.AddInParam("orderid", orderid);
                    db.AddInParam("goodsid", goodsid);
                    db.AddInParam("productid", productid);
                    db.AddInParam("appkey", appkey);
                    // Here createtime is the local time of the insert, unlike the failure table,
                    // which receives the order's own time.
                    db.AddInParam("createtime", DateTime.Now);
                    // Returns ExecSQL's boolean result for the insert.
                    return db.ExecSQL("insert into [EcShopSyncOrder] (orderid,goodsid,productid,createtime,appkey)values(@orderid,@goodsid,@productid,@createtime,@appkey)");
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "将导入成功的订单插入临时表里[EcShopSyncOrder]出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                return false;
            }
        }

        /// <summary>
        /// 将导入成功的退货单插入临时表里[EcShopSyncOrder]
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="goodsid"></param>
        /// <param name="productid"></param>
        /// <param name="appkey"></param>
        /// <returns></returns>
        public bool InsertIntoSucTuiHuoOrders(IDataBase db, string orderid, string goodsid, string productid, string appkey,string rid)
        {
            try
            {
                db.AddInParam("orderid", orderid);
                // Return orders are checked and stored in EcShopSyncTuiHuoOrder.
                DataTable dt = db.GetDataTable("select * from [EcShopSyncTuiHuoOrder] where orderid=@orderid");
                if (dt == null || dt.Rows.Count == 0)
                {
                    db.AddInParam("orderid", orderid);
                    db.AddInParam("goodsid", goodsid);
                    db.AddInParam("productid", productid);
                    db.AddInParam("appkey", appkey);
                    db.AddInParam("createtime", DateTime.Now);
                    // rid is stored with the row but plays no part in the duplicate check.
                    db.AddInParam("rid", rid);
                    return db.ExecSQL("insert into [EcShopSyncTuiHuoOrder] (orderid,goodsid,productid,createtime,appkey,rid)values(@orderid,@goodsid,@productid,@createtime,@appkey,@rid)");
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "将导入成功的退货单插入临时表里[EcShopSyncTuiHuoOrder]出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                return false;
            }
        }

        #region 获取品牌订单信息实体
        /// <summary>
        /// 获取订单相关信息
        /// </summary>
        /// <param name="shopid"></param>
        /// <returns></returns>
       public  ShopInfo GetShopInfo(IDataBase db, string shopid)
        {
            ShopInfo model = new ShopInfo();
            db.AddInParam("shopid", shopid);
            System.Data.DataTable dt = null;
            // A null shopid selects the first row of EcShops instead of a specific shop;
            // model.shopid then stays null even though a row is loaded.
            if (shopid == null)
            {
                dt = db.GetDataTable("select top 1 * from EcShops");
            }
            else
            {
                dt = db.GetDataTable("select * from EcShops where shopid=@shopid");
            }
            // When no row matches, the method returns null rather than an empty ShopInfo.
            if (dt == null || dt.Rows.Count == 0)
            {
                model = null;
            }
            else
            {
                // shopid is copied from the argument, not from the row.
                model.shopid = shopid;
                DataRow dr = dt.Rows[0];
                model.AppKey = dr["appkey"].ToString();
                model.AppSecret = dr["appsecret"].ToString();
                model.BtypeID = dr["btypeid"].ToString();
                model.EtypeID = dr["etypeid"].ToString();
                model.KtypeID = dr["ktypeid"].ToString();

                // An empty stypeid falls back to "00001"; the same rule applies to dtypeid below.
                if (ValidationHelper.IsNullOrEmpty(dr["stypeid"].ToString()) || dr["stypeid"].ToString() == "")
                {
                    model.StypeID = "00001";
                }
                else
                {
                    model.StypeID = dr["stypeid"].ToString();
                }
                if (ValidationHelper.IsNullOrEmpty(dr["dtypeid"].ToString()) || dr["dtypeid"].ToString() == "")
                {
                    model.DtypeID = "00001"; ;
                }
                else
                {
                    model.DtypeID = dr["dtypeid"].ToString();
                }
                
                model.ShopCode = dr["shopcode"].ToString();
                model.ShopName = dr["shopname"].ToString();
                model.ShopUrl = dr["shopurl"].ToString();
                // The remaining fields copy columns as text, and DBNull.ToString() yields an empty
                // string, so NULL columns become "". Each named column must exist in the row, or
                // the DataRow indexer throws.
                model.downorderstatus1 = dr["downorderstatus1"].ToString();
                model.downorderstatus2 = dr["downorderstatus2"].ToString();
                model.downorderstatus3 = dr["downorderstatus3"].ToString();
                model.LastSyncTime = dr["lastsynctime"].ToString();
                model.downloadorder = dr["downloadorder"].ToString();
                model.rewriteorder = dr["rewriteorder"].ToString();
                model.softordertype = dr["softordertype"].ToString();
                model.syncstocksmount = dr["syncstocksmount"].ToString();
                model.uploadcustomer = dr["uploadcustomer"].ToString();
                model.uploadsupply = dr["uploadsupply"].ToString();
                model.uploaduser = dr["uploaduser"].ToString();
                model.jingshouren = dr["jingshouren"].ToString();
                model.orderno = dr["orderno"].ToString();
                model.peisong = dr["peisong"].ToString();
                model.shouhuoren = dr["shouhuoren"].ToString();
                model.shouhuorenaddress = dr["shouhuorenaddress"].ToString();
                model.shouhuorenmobile = dr["shouhuorenmobile"].ToString();
                model.shouhuorentel = dr["shouhuorentel"].ToString();
                model.whichshop = dr["whichshop"].ToString();
                model.wuliufee = dr["wuliufee"].ToString();
                model.yundanhao = dr["yundanhao"].ToString();
                model.uploademployee = dr["uploademployee"].ToString();
                model.uploadproduct = dr["uploadproduct"].ToString();
                model.uploadstock = dr["uploadstock"].ToString();
                model.syncpricetrack = dr["syncpricetrack"].ToString();
                model.synccuxiaoprice = dr["synccuxiaoprice"].ToString();
                model.newuser = dr["newuser"].ToString();
                model.newsupply = dr["newsupply"].ToString();
                model.newstockmount = dr["newstockmount"].ToString();
                model.newstock = dr["newstock"].ToString();
                model.newproduct = dr["newproduct"].ToString();
                model.newpricetrack = dr["newpricetrack"].ToString();
                model.newemployee = dr["newemployee"].ToString();
                model.newcuxiaoprice = dr["newcuxiaoprice"].ToString();
                model.newcustomer = dr["newcustomer"].ToString();

                model.downyushoukuandan = dr["downyushoukuandan"].ToString();
                model.downloadtuihuodan = dr["downloadtuihuodan"].ToString();
                model.rebacktuihuodan = dr["rebacktuihuodan"].ToString();
                model.downloadtuikuandan = dr["downloadtuikuandan"].ToString();
                model.rebacktuikuandan = dr["rebacktuikuandan"].ToString();
                model.downloadhuanhuodan = dr["downloadhuanhuodan"].ToString();
                model.rebackhuanhuodan = dr["rebackhuanhuodan"].ToString();

                model.productclassids = dr["productclassids"] is DBNull ? "" : dr["productclassids"].ToString();
                model.StockBranchIDs = dr["stockbranchids"] is DBNull ? "" : dr["stockbranchids"].ToString(); //仓库授权
                model.syncprice = dr["syncprice"].ToString();
                model.importordertax = dr["importordertax"].ToString();

                model.payname = dr["payname"].ToString();
                model.isUploadStype = dr["isUploadStype"].ToString();
                model.isUploadStypePrice = dr["isUploadStypePrice"].ToString();

                // CustomerName is derived from the app key and secret just read, so this line must
                // come after those two assignments.
                model.CustomerName = CustomerCast.GetEnumByAppkey(model.AppKey, model.AppSecret);
            }
            return model;
        }

     
        #endregion
    }
}
