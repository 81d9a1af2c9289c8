/*
 * Imports storefront orders into the accounting database and lists the resulting bills for syncing
 * back. ImportOrder picks the target tables from the shop's softordertype: "1" writes an
 * OrderIndex header with OrderBill lines, and any other value sends the whole list to
 * InsertOrderChuKuDan_QFBJ, which writes a BillIndex header with SaleBill lines. Both paths handle
 * orders one at a time, skip bill codes that already exist and give each order its own
 * transaction. Each returns an <Orders> XML document with one <Order> element and status per input
 * order. GetFinishOrders chooses its query with the same softordertype switch, and the paging
 * methods list imported bills by bill code.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;


namespace Raldalin.Business.SyncDo.Software.QFBJ.Base
{
    public partial class BaseOrder : Raldalin.Business.SyncDo.Software.BaseOrder
    {
        /// <summary>
        /// 导入充值日志
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        { return ""; }


        /// <summary>
        /// 导入退货单
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si)
        { return ""; }

        /// <summary>
        /// 导入订单
        /// </summary>
        /// <param name="source">订单及单号前缀如taobao_、ebay_等</param>
        public override string ImportOrder(IDataBase db, List<Models.Model.OrderInfo> pq, ShopInfo si, string source)
        {
            // A null db falls back to the shared software database. This choice is made once and
            // then used for every order in the list.
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region

            // Only softordertype "1" keeps the work here; every other value, null included, takes
            // the else branch.
            if (si.softordertype == "1")
            {

            #region 如果订单是出库单
            string str = ""; int sucItemCount = 0;
            // The response puts all the per-order fragments under one <Orders> root. An empty pq
            // gives that root with nothing inside.
            string response = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string format = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            System.Text.StringBuilder xmlStr = new System.Text.StringBuilder();
            // The bill type comes from the shop configuration. It is used both in the duplicate
            // check and in the insert, so the check only matches bills this path would create.
            string vchType = ECSyncFactory.GetConfig().GetVchType(si);
            string status = "1";
            foreach (OrderInfo item in pq)
            {
                // Status is reset for each order. The codes are: "1" for success or already
                // present, "5" for a header failure or an exception, "6" for no items, and "2"
                // when a line failed.
                status = "1";//如果不变则为1
                try
                {
                    int isFailItem = 0;
                    // The bill code is the source prefix joined directly to the order id;
                    // "taobao_" and "A9" give "taobao_A9".
                    db.AddInParam("billcode", source + item.OrderID);
                    db.AddInParam("BillType", vchType);
                    DataTable dt = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool transError = false;
                        // Each order has its own transaction, so a failed order does not undo the
                        // orders committed before it.
                        db.BeginTransaction();
                        // The accounting period is read inside the transaction and stored on the
                        // header.
                        string BillPeriod = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;
                        string BtypeId = "";
                        // The customer, employee and store ids each fall back to the shop default
                        // when the order gives no code or the lookup finds nothing. The matched
                        // record's _ID is used directly, with no second table lookup.
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(item.MemberCode.ToString()))
                        {
                            BtypeId = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo m = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, item.MemberCode.ToString());
                            if(m==null)
                            {
                                BtypeId = si.BtypeID;
                            }
                            else
                            {
                                BtypeId = m._ID;
                            }
                        }
                        string EtypeId = "";
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(item.Employee.ToString()))
                        {
                            EtypeId = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo em = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, item.Employee.ToString());
                            if (em==null)
                            {
                                EtypeId = si.EtypeID;
                            }
                            else
                            {
                                EtypeId = em._ID;
                            }
                        }
                        string KtypeId = "";
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(item.KUserCode.ToString()))
                        {
                            KtypeId = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, item.KUserCode.ToString());
                            if (k==null)
                            {
                                KtypeId = si.KtypeID;
                            }
                            else 
                            {
                                KtypeId = k._ID;
                                stypeid = k.StypeID;
                            }
                        }
                                                
                        db.AddInParam("BillCode", source + item.OrderID);
                        db.AddInParam("BillDate", item.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", vchType);
                        db.AddInParam("Explain", SubOrderCommentLength(item.BuyerMemo,250));
                        // The comment follows the same rules as the gift bill: the fixed prefix,
                        // then one labelled segment for each shop flag set to "1", payment method
                        // included.
                        string OrderComment = "366ec:";
                        if (si.orderno == "1")
                        {
                            OrderComment += "订单号：" + item.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            OrderComment += "收货人：" + item.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            OrderComment += "手机：" + item.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            OrderComment += "电话：" + item.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            OrderComment += "收货地址：" + item.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            OrderComment += "配送方式：" + item.DlyName + item.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            OrderComment += "物流配送费：" + item.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            OrderComment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            OrderComment += "经手人：" + item.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            OrderComment += "运单号：" + item.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            OrderComment += "付款方式：" + item.PayName + " ";
                        }

                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(OrderComment))
                        {
                            OrderComment = "网店销售订货单:给【" + item.AddName + "】,【电话：" + item.AddMobile + " " + item.AddTel + "】,配送方式：" + item.DlyName + ",物流配送费：" + item.DlyFee;
                        }
                        // Truncation to 250 characters happens before the points-exchange marker
                        // is appended, so the stored comment can be longer than 250 by the
                        // marker's length.
                        OrderComment = SubOrderCommentLength(OrderComment, 250);
                        // A null BuyerMemo adds no marker.
                        if (item.BuyerMemo != null && item.BuyerMemo.Contains("积分换购"))
                        {
                            OrderComment += "【积分换购】";
                        }
                        db.AddInParam("Comment", OrderComment);
                        db.AddInParam("BtypeId", BtypeId);
                        db.AddInParam("EtypeId", EtypeId);
                        db.AddInParam("Ktypeid", KtypeId);
                        db.AddInParam("checked", "0");
                        db.AddInParam("BillOver", "0");
                        db.AddInParam("CheckEId", "00000");
                        db.AddInParam("BillEId", "00000");
                        db.AddInParam("gspid", "-1");
                        db.AddInParam("plan_id", "0");
                        db.AddInParam("Period", BillPeriod);
                        db.AddInParam("RedWord", "0");
                        // ReachDate is the day of the import, while BillDate is the order's
                        // creation date.
                        db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax)?"0":si.importordertax);
                        
                        // TotalMoney starts as the order's final fee. After the lines are written,
                        // it is replaced with the sum of the taxed line totals, but only when
                        // every line succeeded.
                        db.AddInParam("TotalMoney", item.FinalFee);
                        db.AddInParam("TotalQty", item.ItemsQty);

                        string sqlstr = @"INSERT INTO [OrderIndex] 
                                                          ([btypeid],
                                                          [etypeid],
                                                          [ktypeid],
                                                          [BillDate],
                                                          [Billcode],
                                                          [billtype],
                                                          [totalmoney],
                                                          [totalqty],
                                                          [period],
                                                          [checked],
                                                          [redWord],
                                                          [comment],
                                                          [explain],
                                                          [reachDate],
                                                          [CheckEId],[BillEId],
                                                          [Tax],
                                                          [BillOver],
                                                          [plan_id],
                                                          [gspid] 
                                                        ) 
                                                        VALUES 
                                                         (@btypeid,
                                                          @etypeid,
                                                          @ktypeid,
                                                          @BillDate,
                                                          @Billcode,
                                                          @billtype,
                                                          @totalmoney,
                                                          @totalqty,
                                                          @period,
                                                          @checked,
                                                          @redWord,
                                                          @comment,
                                                          @explain,
                                                          @ReachDate,
                                                          @CheckEId,@BillEId,
                                                          @Tax,
                                                          @BillOver,
                                                          @plan_id,
                                                          @gspid 
                                                        )";
                        bool isSucess = db.ExecSQL(sqlstr);

                        if (!isSucess)
                        {
                            status = "5";
                            transError = true;
                        }
                        else
                        {

                            string Saleno = "";
                            db.AddInParam("billcode", source + item.OrderID);
                            db.AddInParam("BillType", vchType);
                            // Reads back the highest billNumberId for this code and type, which
                            // the OrderBill rows use to link to the header.
                            DataTable dtr = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dtr == null || dtr.Rows.Count == 0)
                            {
                                status = "5";
                                transError = true;
                            }
                            else
                            {
                                Saleno = dtr.Rows[0]["billNumberId"].ToString();
                            }
                            // The item checks run even when the read-back failed, so a status "5"
                            // can be replaced by "6" or "2".
                            if (item.OrderItems == null || item.OrderItems.Count == 0)
                            {
                                status = "6";
                                transError = true;
                            }
                            else
                            {
                                decimal alltotal = 0;
                                string failitemsstr = "";
                                foreach (OrderItemInfo ii in item.OrderItems)
                                {
                                    string itemid = "";
                                    // Products are matched by product number. Missing ones are
                                    // counted and collected into a comma list for the not-found
                                    // message.
                                    ProductInfo procut = ECSyncFactory.GetProduct().GetProductInfo(db, ii.Goods.ProductNo);
                                    if (procut==null)
                                    {
                                        isFailItem++;
                                        failitemsstr += failitemsstr.Trim().Length == 0 ? ii.Goods.ProductNo : ("," + ii.Goods.ProductNo);
                                    }
                                    else
                                    {
                                        // OrderBill stores the product's ProductID as ptypeid.
                                        itemid = procut.ProductID.ToString();

                                        db.AddInParam("billNumberID", Saleno);
                                        db.AddInParam("ptypeid", itemid);
                                        db.AddInParam("qty", ii.Qty);
                                        db.AddInParam("price", ii.Price);
                                        db.AddInParam("total", ii.Total);
                                        db.AddInParam("ReachQty", 0);
                                        // A line memo longer than 100 characters is cut to its
                                        // first 100, and a null memo is stored as an empty string.
                                        db.AddInParam("Comment", ii.ItemMemo != null && ii.ItemMemo.Length > 100 ? ii.ItemMemo.Substring(0, 100) : ii.ItemMemo == null ? "" : ii.ItemMemo);
                                        db.AddInParam("KTypeID", KtypeId);
                                        db.AddInParam("Unit", 1);
                                        db.AddInParam("SourceOrd", 0);

                                        decimal TaxPrice = 0;
                                        decimal TaxTotal = 0;

                                        // The line's own tax rate is used unless it is empty, "0"
                                        // or "0.00". In that case the shop's import tax is used,
                                        // unless that is also "0" or empty, which gives "0".
                                        string tax1 = ii.Tax;
                                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(tax1) || tax1 == "0" || tax1 == "0.00")
                                        {
                                            if (si.importordertax == "0" || Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                tax1 = "0";
                                            }
                                            else
                                            {
                                                tax1 = si.importordertax;
                                            }
                                        }
                                        // A zero rate keeps price and total as they are; any other
                                        // rate raises both by that percentage. With price 100,
                                        // total 200 and rate "13": TaxPrice = 100 + 100*13/100 =
                                        // 113 and TaxTotal = 200 + 26 = 226. A rate that is not a
                                        // number makes decimal.Parse throw, and the order ends
                                        // with status "5".
                                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(tax1) || tax1 == "0" || tax1 == "0.00")
                                        {
                                            TaxPrice = ii.Price;
                                            TaxTotal = ii.Total;
                                        }
                                        else
                                        {
                                            TaxPrice = ii.Price + ((ii.Price * decimal.Parse(tax1)) / 100);
                                            TaxTotal = ii.Total + ((ii.Total * decimal.Parse(tax1)) / 100);
                                            
                                        }
                                        db.AddInParam("Tax", tax1);

                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal);

                                        bool isok = db.ExecSQL(@"insert into OrderBill(
                                                                billNumberID,
                                                                ptypeid,
                                                                qty,
                                                                price,
                                                                total,
                                                                ReachQty,
                                                                Comment,
                                                                Unit,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                Tax,
                                                                KTypeID,SourceOrd
                                                                )
                                                                values(
                                                                @billNumberID,
                                                                @ptypeid,
                                                                @qty,
                                                                @price,
                                                                @total,
                                                                @ReachQty,
                                                                @Comment,
                                                                @Unit,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @Tax,
                                                                @KTypeID,
                                                                @SourceOrd 
                                                                )");
                                        if (!isok)
                                        {
                                            isFailItem++;
                                        }
                                        else
                                        {

                                            // Only lines written successfully add to the total.
                                            // With lines of TaxTotal 113 and 56.5, the header
                                            // total becomes 169.5.
                                            alltotal += TaxTotal;

                                            // Each stored line is recorded under the bill code,
                                            // goods id, product id and app key. A false result
                                            // counts as a failed line.
                                            if (new BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + item.OrderID, ii.Goods.GoodsID.ToString(), ii.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                // sucItemCount only counts lines stored while nothing had
                                                // failed yet. It does not feed into the returned
                                                // XML.
                                                if (isFailItem <= 0)
                                                {
                                                    sucItemCount++;
                                                }
                                            }
                                            else
                                            {
                                                isFailItem++;
                                            }
                                        }
                                    }
                                }
                                // One failure rolls back the whole order. The not-found message is
                                // written only when a product number was missing, not when an
                                // insert alone failed.
                                if (isFailItem > 0)
                                {
                                    status = "2";
                                    transError = true;
                                    if (failitemsstr.Trim().Length > 0)
                                        new BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(item.OrderID, "", "", si.AppKey, "商品编码为：" + failitemsstr + "的商品在管家婆软件里不存在", item.CreateTime.ToString());
                                }
                                else
                                {
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", Saleno);
                                    // The total update runs inside the same transaction before the
                                    // commit, and its return value does not affect the status.
                                    db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                }
                            }
                        }
                        // transError decides between rollback and commit. The only other place
                        // this transaction ends is the catch below.
                        if (transError)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        str += item.OrderID + ",";
                    }
                    else
                    {
                        str += item.OrderID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // An exception logs its message, marks the order "5" and rolls back. The loop
                    // then goes on to the next order.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(Raldalin.Infrastructure.Utilities.LogType.DB);
                    status = "5";
                    db.RollbackTransaction();
                }
                // Every order gets one <Order> element under its original OrderID, whether it was
                // imported, skipped as already present or failed.
                xmlStr.AppendFormat(format, item.OrderID, status);
            }
            return string.Format(response, xmlStr.ToString());
            #endregion
            }
            else
            { 

            // Any softordertype other than "1" hands over the whole list, and its XML result is
            // returned as is.
            return InsertOrderChuKuDan_QFBJ(db, pq, si, source);

            }
            
            #endregion

            
        }

        protected string InsertOrderChuKuDan_QFBJ(IDataBase db, List<Models.Model.OrderInfo> pq, ShopInfo si, string source)
        {
            // Imports orders as BillIndex headers with SaleBill lines, each order in its own
            // transaction. It returns the same <Orders> XML and status codes as ImportOrder.
            // Existing bills are detected in BillIndex by bill code and bill type.
            if (db == null) db = DatabaseContext.GetSoftDB();
            
            #region 如果订单是零售单

            string str = ""; int sucItemCount = 0;
            string response = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string format = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            System.Text.StringBuilder xmlStr = new System.Text.StringBuilder();
            string vchType = ECSyncFactory.GetConfig().GetVchType(si);
            string status = "1";
            foreach (OrderInfo item in pq)
            {
                status = "1";//如果不变则为1
                try
                {
                    int isFailItem = 0;
                    db.AddInParam("billcode", source + item.OrderID);
                    db.AddInParam("BillType", vchType);
                    // The duplicate check reads BillIndex, the table this path inserts into,
                    // rather than OrderIndex.
                    DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool transError = false;
                        db.BeginTransaction();
                        string BillPeriod = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;
                        string BtypeId = "";
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(item.MemberCode.ToString()))
                        {
                            BtypeId = si.BtypeID;
                        }
                        else
                        {
                            // On this path the matched records give their BtypeID, EtypeID and
                            // KtypeID, where the other paths use _ID.
                            BtypeInfo m = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, item.MemberCode.ToString());
                            if (m == null)
                            {
                                BtypeId = si.BtypeID;
                            }
                            else
                            {
                                BtypeId = m.BtypeID;
                            }
                        }
                        string EtypeId = "";
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(item.Employee.ToString()))
                        {
                            EtypeId = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo em = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, item.Employee.ToString());
                            if (em == null)
                            {
                                EtypeId = si.EtypeID;
                            }
                            else
                            {
                                EtypeId = em.EtypeID;
                            }
                        }
                        string KtypeId = "";
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(item.KUserCode.ToString()))
                        {
                            KtypeId = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, item.KUserCode.ToString());
                            if (k == null)
                            {
                                KtypeId = si.KtypeID;
                            }
                            else
                            {
                                KtypeId = k.KtypeID;
                                stypeid = k.StypeID;
                            }
                        }
                        db.AddInParam("BillCode", source + item.OrderID);
                        db.AddInParam("BillDate", item.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", vchType);
                        db.AddInParam("Explain", SubOrderCommentLength(item.BuyerMemo, 250));
                        string OrderComment = "366ec:";
                        if (si.orderno == "1")
                        {
                            OrderComment += "订单号：" + item.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            OrderComment += "收货人：" + item.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            OrderComment += "手机：" + item.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            OrderComment += "电话：" + item.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            OrderComment += "收货地址：" + item.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            OrderComment += "配送方式：" + item.DlyName + item.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            OrderComment += "物流配送费：" + item.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            OrderComment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            OrderComment += "经手人：" + item.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            OrderComment += "运单号：" + item.TravelNo + " ";
                        }
                        // This path has no payment-method segment; the payname flag is not read
                        // here.
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(OrderComment))
                        {
                            OrderComment = "网店销售订货单:给【" + item.AddName + "】,【电话：" + item.AddMobile + " " + item.AddTel + "】,配送方式：" + item.DlyName + ",物流配送费：" + item.DlyFee;
                        }
                        // As in ImportOrder, the marker is appended after truncation to 250
                        // characters.
                        OrderComment = SubOrderCommentLength(OrderComment, 250);
                        if (item.BuyerMemo != null && item.BuyerMemo.Contains("积分换购"))
                        {
                            OrderComment += "【积分换购】";
                        }
                        db.AddInParam("Comment", OrderComment);

                        db.AddInParam("BtypeId", BtypeId);
                        db.AddInParam("EtypeId", EtypeId);
                        db.AddInParam("Ktypeid", KtypeId);
                        db.AddInParam("atypeid", "0000100003");//销售类型
                        db.AddInParam("Checke", "00000");
                        db.AddInParam("Period", BillPeriod);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("draft", true);
                        db.AddInParam("BillE", "00000");
                        // A configured tax of exactly "0" is replaced by a fixed literal. Any
                        // other value, including empty, is passed through unchanged.
                        db.AddInParam("Tax", si.importordertax == "0" ? "-10" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("posid", 0);
                        db.AddInParam("area", 0);
                        db.AddInParam("CanDelete", 1);

                        // MoneyDate is the current time in the default string form of the current
                        // culture.
                        db.AddInParam("MoneyDate", System.DateTime.Now.ToString());
                        // totalmoney and JsYetotal start as the final fee, and totalinmoney starts
                        // at 0. Once every line has succeeded, totalmoney and totalinmoney are
                        // both set to the taxed line sum.
                        db.AddInParam("totalmoney", item.FinalFee);
                        db.AddInParam("totalinmoney", 0);
                        db.AddInParam("JsYetotal", item.FinalFee);
                        db.AddInParam("totalqty", item.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "0");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("SendWay", item.DlyName);
                        db.AddInParam("BillDetailCount", item.OrderItems.Count);

                        // atypeid2 is written as an empty string literal in the SQL itself, not
                        // through a parameter.
                        string sqlstr = @"INSERT INTO [BillIndex] 
                                                          ([btypeid],
                                                          [etypeid],
                                                          [ktypeid],
                                                          [BillDate],
                                                          [Billcode],
                                                          [billtype],
                                                          [totalmoney],
                                                          [totalinmoney],
                                                          [totalqty],
                                                          [period],
                                                          [Checke],
                                                          [RedWord],
                                                          [comment],
                                                          [explain],
                                                          [Tax],
                                                          [OrderId],
                                                          
                                                          [BillE],
                                                                                       ifcheck,ptypeid,ktypeid2,SendWay,atypeid,draft,atypeid2,posid,area,CanDelete,MoneyDate,BillDetailCount
                                                        ) 
                                                        VALUES 
                                                         (@btypeid,
                                                          @etypeid,
                                                          @ktypeid,
                                                          @BillDate,
                                                          @Billcode,
                                                          @billtype,
                                                          @totalmoney,
                                                          @totalinmoney,
                                                          @totalqty,
                                                          @period,
                                                          @Checke,
                                                          @RedWord,
                                                          @Comment,
                                                          @explain,
                                                          @Tax,
                                                          @OrderId,
                                                        
                                                          @BillE,
                                                                               @ifcheck,@ptypeid,@ktypeid2,@SendWay,@atypeid,@draft,'',@posid,@area,@CanDelete,@MoneyDate,@BillDetailCount
                                                        )";
                        bool isSucess = db.ExecSQL(sqlstr);

                        if (!isSucess)
                        {
                            status = "5";
                            transError = true;
                        }
                        else
                        {

                            string Saleno = "";
                            db.AddInParam("billcode", source + item.OrderID);
                            db.AddInParam("BillType", vchType);
                            // Reads back the highest billNumberId for this code and type from
                            // BillIndex, which the SaleBill rows use to link to the header.
                            DataTable dtr = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dtr == null || dtr.Rows.Count == 0)
                            {
                                status = "5";
                                transError = true;
                            }
                            else
                            {
                                Saleno = dtr.Rows[0]["billNumberId"].ToString();
                            }
                            if (item.OrderItems == null || item.OrderItems.Count == 0)
                            {
                                status = "6";
                                transError = true;
                            }
                            else
                            {
                                decimal alltotal = 0;
                                // ord numbers the written lines and grows only after a successful
                                // insert. Lines therefore stay numbered 1, 2, 3 even when a
                                // missing product is skipped between them.
                                int order = 1;

                                string failitemsstr = "";
                                foreach (OrderItemInfo ii in item.OrderItems)
                                {
                                    string itemid = "";
                                    // As in ImportOrder, a product number with no match adds to
                                    // the failure count and the comma list, and the loop goes on
                                    // to the next line.
                                    ProductInfo procut = ECSyncFactory.GetProduct().GetProductInfo(db, ii.Goods.ProductNo);
                                    if (procut == null)
                                    {
                                        isFailItem++;
                                        failitemsstr += failitemsstr.Trim().Length == 0 ? ii.Goods.ProductNo : ("," + ii.Goods.ProductNo);
                                    }
                                    else
                                    {
                                        itemid = procut.ProductID.ToString();
                                        string gtypeid = "";
                                        string stockuniqueid = "";
                                        string providerid = "";
                                        // Stock details come from the first GoodsStocks row for
                                        // this product and store. When there is no row, gtypeid is
                                        // empty, providerid is "0" and stockuniqueid takes the
                                        // string form of a default-constructed Guid.
                                        DataTable dt1 = GetGtyp(db, itemid, KtypeId);
                                        if (dt1 == null || dt1.Rows.Count == 0)
                                        {
                                            gtypeid = "";
                                            stockuniqueid = new Guid().ToString();
                                            providerid = "0";
                                        }
                                        else
                                        {
                                            gtypeid = dt1.Rows[0]["GTypeID"].ToString();
                                            stockuniqueid = dt1.Rows[0]["StockUniqueid"].ToString();
                                            providerid = dt1.Rows[0]["ProviderId"].ToString();
                                        }

                                        db.AddInParam("billNumberID", Saleno);
                                        db.AddInParam("ptypeid", itemid);
                                        db.AddInParam("qty", ii.Qty);
                                        // Sale price and discounted price are both the line price,
                                        // with a discount factor of 1. Cost and retail price come
                                        // from the product record.
                                        db.AddInParam("SalePrice", ii.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", ii.Price);

                                        db.AddInParam("costprice", procut.CostPrice);
                                        db.AddInParam("goodsno", 1);
                                        db.AddInParam("total", ii.Total);
                                        db.AddInParam("Eligible", "合格");
                                        db.AddInParam("PtypeSource", "0");
                                        db.AddInParam("ord", order);


                                        decimal TaxPrice = 0;
                                        decimal TaxTotal = 0;

                                        // The tax rate is chosen and applied as in ImportOrder:
                                        // the line rate first, then the shop import tax. With
                                        // price 100 and rate "13", TaxPrice is 113.
                                        string tax1 = ii.Tax;
                                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(tax1) || tax1 == "0" || tax1 == "0.00")
                                        {
                                            if (si.importordertax == "0" || Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                tax1 = "0";
                                            }
                                            else
                                            {
                                                tax1 = si.importordertax;
                                            }
                                        }
                                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(tax1) || tax1 == "0" || tax1 == "0.00")
                                        {
                                            TaxPrice = ii.Price;
                                            TaxTotal = ii.Total;
                                        }
                                        else
                                        {
                                            TaxPrice = ii.Price + ((ii.Price * decimal.Parse(tax1)) / 100);
                                            TaxTotal = ii.Total + ((ii.Total * decimal.Parse(tax1)) / 100);

                                        }
                                        db.AddInParam("Tax", tax1);
                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal);
                                        // As in ImportOrder, a line memo is cut to 100 characters,
                                        // and null becomes an empty string.
                                        db.AddInParam("Comment", ii.ItemMemo != null && ii.ItemMemo.Length > 100 ? ii.ItemMemo.Substring(0, 100) : ii.ItemMemo == null ? "" : ii.ItemMemo);

                                        db.AddInParam("Unit", 1);
                                        db.AddInParam("BackQty", 0);
                                        // The line's sales employee is the employee id resolved
                                        // for the header.
                                        db.AddInParam("SaleEtypeid", EtypeId);


                                        db.AddInParam("KTypeID", KtypeId);

                                        db.AddInParam("gtypeid", gtypeid);
                                        db.AddInParam("stockuniqueid", stockuniqueid);
                                        db.AddInParam("retailprice", procut.Price);
                                        db.AddInParam("goodsover", 0);
                                        db.AddInParam("providerid", providerid);


                                        db.AddInParam("operCostPrice", procut.CostPrice);

                                        bool isok = db.ExecSQL(@"insert into SaleBill(
                                                                billNumberID,
                                                                ptypeid,
                                                                qty,
                                                                SalePrice,
                                                                Discount,
                                                                DiscountPrice,
                                                                costprice,
                                                                total,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                Comment,                                                                
                                                                Unit,                                                               
                                                                BackQty,
                                                                SaleEtypeid,                                                               
                                                                Tax,
                                                                KTypeID
                                                               ,gtypeid,stockuniqueid,retailprice,providerid,goodsover,goodsno,PtypeSource,Eligible,ord
                                                                )
                                                                values(
                                                                @billNumberID,
                                                                @ptypeid,
                                                                @qty,
                                                                @SalePrice,
                                                                @Discount,
                                                                @DiscountPrice,
                                                                @costprice,
                                                                @total,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @Comment,                                                                 
                                                                @Unit,                                                                
                                                                @BackQty,
                                                                @SaleEtypeid,                                                               
                                                                @Tax,
                                                                @KTypeID,@gtypeid,@stockuniqueid,@retailprice,@providerid,@goodsover,@goodsno,@PtypeSource,@Eligible,@ord 
                                                                )");
                                        if (!isok)
                                        {
                                            isFailItem++;
                                        }
                                        else
                                        {
                                            order++;
                                            alltotal += TaxTotal;

                                            if (new BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + item.OrderID, ii.Goods.GoodsID.ToString(), ii.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (isFailItem <= 0)
                                                {
                                                    sucItemCount++;
                                                }
                                            }
                                            else
                                            {
                                                isFailItem++;
                                            }
                                        }
                                    }
                                }
                                // One failed line rolls back the whole bill. Product numbers that
                                // were not found are also sent to the not-found log.
                                if (isFailItem > 0)
                                {
                                    status = "2";
                                    transError = true;
                                    if (failitemsstr.Trim().Length > 0)
                                        new BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(item.OrderID, "", "", si.AppKey, "商品编码为：" + failitemsstr + "的商品在管家婆软件里不存在", item.CreateTime.ToString());
                                }
                                else
                                {
                                    // On full success, both header money fields are overwritten
                                    // with the taxed sum, replacing the final fee written at
                                    // insert time.
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", Saleno);
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal,totalinmoney=@_alltotal where billNumberId=@billNumberId");
                                }
                            }
                        }
                        if (transError)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        str += item.OrderID + ",";
                    }
                    else
                    {
                        str += item.OrderID + ",";
                    }
                }
                catch (Exception ex)
                {
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(Raldalin.Infrastructure.Utilities.LogType.DB);
                    status = "5";
                    // An exception logs its message, marks the order "5" and rolls back, and the
                    // loop goes on with the next order.
                    db.RollbackTransaction();
                }
                // One element is added per input order, keyed by OrderID without the source
                // prefix.
                xmlStr.AppendFormat(format, item.OrderID, status);
            }
            return string.Format(response, xmlStr.ToString());

            #endregion
        }

        
        /// <summary>
        /// Returns every GoodsStocks row for the product and store, or null when there are none, so
        /// callers only need a null check. The caller above reads only the first row. Being
        /// virtual, it can be overridden.
        /// </summary>
        public virtual DataTable GetGtyp(IDataBase db, string ptyeid, string ktypeid)
        {
            db.AddInParam("ptyeid", ptyeid);
            db.AddInParam("ktypeid", ktypeid);
            DataTable dt = db.GetDataTable("select * from GoodsStocks where ptypeid=@ptyeid and ktypeid=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }


        /// <summary>
        /// 获取已完成的订单
        /// </summary>
        public override DataTable GetFinishOrders(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the shared software database.
            if (db == null) db = DatabaseContext.GetSoftDB();
            string wherestr = "";

            // Uses the same softordertype switch as ImportOrder, so it reads the tables that path
            // wrote.
            if(si.softordertype=="1")
            {
                #region 如果是出库单
                // Selects checked sale bills linked to an OrderIndex bill of type 300 whose code
                // is still in EcShopSyncOrder and whose code-plus-bill pair is not yet in
                // EcShopSyncOrderTemp. Each row carries tempSQL text. When the order bill is over,
                // that text deletes the order from both sync tables; otherwise it inserts the pair
                // into the temp table, so the same sale bill is not returned again. In LIKE, '_'
                // matches any single character, so '%366ec_%' also matches the "366ec:" comment
                // prefix.
                wherestr = @"
SELECT  '0' AS dlyname, '' AS dlyno, d1.billcode AS Number,
        CASE WHEN d1.BillOver = 1
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + d1.billcode + ''';
delete from [EcShopSyncOrder] where orderid=''' + d1.billcode + ''';'
             ELSE '
insert into EcShopSyncOrderTemp(orderid,billnumid) values(''' + d1.billcode
                  + ''',''' + a1.billnumberid + ''');'
        END AS tempSQL, 1 AS TotalMoney,
        ( SELECT    usercode
          FROM      stock
          WHERE     typeid = b1.ktypeid ) AS kusercode,
        ( SELECT    usercode
          FROM      ptype
          WHERE     typeid = b1.ptypeid ) AS pusercode, b1.qty AS qty
FROM    billindex a1
        LEFT JOIN salebill b1 ON a1.billnumberid = b1.billnumberid
--left join  orderbill c1 on b1.orderid=c1.orderid
        LEFT JOIN OrderIndex d1 ON a1.orderid = d1.billNumberId
WHERE   a1.ifcheck = 't'
        AND d1.ktypeid IS NOT NULL
        AND d1.billtype = 300
        AND d1.billcode IN ( SELECT DISTINCT
                                    orderid
                             FROM   [EcShopSyncOrder] )
        AND d1.billcode + a1.billnumberid NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp )
        AND ( d1.billcode LIKE '%366ec_%'
              OR d1.Comment LIKE '%366ec_%'
            )
ORDER BY d1.billcode DESC";

                #endregion
            }
            else
            {
                #region 如果订单为零售单
                // Selects checked, non-draft bills of type 11 whose code is still in
                // EcShopSyncOrder and whose code or comment contains the prefix. Here tempSQL
                // deletes the order from EcShopSyncOrder. Rows come per sale line, so a bill with
                // several lines gives several rows with the same Number.
                wherestr = @"
SELECT  a1.billcode AS Number, '0' AS dlyname, '' AS dlyno,
        'delete from [EcShopSyncOrder] where orderid=''' + a1.billcode + ''';'
        AS tempSQL, 1 AS TotalMoney,
        ( SELECT    usercode
          FROM      stock
          WHERE     typeid = b1.ktypeid ) AS kusercode,
        ( SELECT    usercode
          FROM      ptype
          WHERE     typeid = b1.ptypeid ) AS pusercode, b1.qty AS qty
FROM    billindex a1
        LEFT JOIN salebill b1 ON a1.billnumberid = b1.billnumberid
WHERE   a1.ifcheck = 't'
        AND a1.draft = 0
        AND b1.ktypeid IS NOT NULL
        AND a1.billtype = 11
        AND a1.billcode IN ( SELECT DISTINCT
                                    orderid
                             FROM   [EcShopSyncOrder] )
        AND ( a1.billcode LIKE '%366ec_%'
              OR a1.Comment LIKE '%366ec_%'
            )
ORDER BY a1.billcode DESC";

                #endregion
            }
            // An empty result is returned as null, not as an empty table.
            DataTable dt = db.GetDataTable(wherestr);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }


        public override DataTable GetDownloadOrders(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Lists OrderIndex bills 20 to a page whose code contains either prefix, newest bill
            // date first, with columns renamed to the display headings. BillOver 1 shows as
            // finished and any other value as unprocessed. The given number is applied through
            // AddWhereByTextBox with an equality operator.
            db.PageSize = 20;

            db.AddSelect("OrderIndex a", "a.Billcode");
            db.AddFilter("(a.Billcode  like '%366ec_%' or a.Billcode  like '%taobao_%')");

            db.ColumnNames = "a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,case when a.BillOver=0 then '未处理' when a.BillOver=1 then '已完成' else '未处理'  end as 订单状态,a.Comment as 订单摘要";
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.Equal);
            db.SortColumnNames = "a.BillDate desc";

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            // An empty page is returned as null; rowCount and pageCount still come from
            // GetResultToTable.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }



        public override DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // The same paged listing over BillIndex, without the status column.
            db.PageSize = 20;

            db.AddSelect("BillIndex a", "a.Billcode");
            db.AddFilter("(a.Billcode  like '%366ec_%' or a.Billcode  like '%taobao_%')");

            db.ColumnNames = "a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,a.Comment as 订单摘要";
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.Equal);
            db.SortColumnNames = "a.BillDate desc";

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            // Pairs BillIndex bills of type 45 that are not drafts, with '366ecTH' followed by any
            // character in the code, with the EcShopSyncTuiHuoOrder row that has the same order id
            // and app key, returning that row's rid. Returns null when there are none.
            string wherestr = "select a.Billcode as Number,b.rid  from BillIndex a,EcShopSyncTuiHuoOrder b where a.Billcode like '%366ecTH_%' and a.BillType=45 and a.draft=0 and a.Billcode = b.orderid and b.appkey=@appkey";
            db.AddInParam("appkey", appkey);
            DataTable dt = db.GetDataTable(wherestr);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
    }
}
