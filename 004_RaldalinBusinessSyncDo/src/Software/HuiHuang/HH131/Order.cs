/*
 * Imports web-shop orders into an accounting database and returns one XML status report for the
 * whole batch. ImportOrder checks the shop's softordertype: when it is "1", each order becomes a
 * header row in DlyNdxOrder with one bakdlyorder row per item; otherwise the batch goes to
 * InsertOrderChuKuDan_HH, which writes Dlyndx and bakdly rows instead. Both paths take the same
 * steps per order: skip orders whose number already exists, open a transaction, resolve the
 * customer, employee and warehouse ids, insert the header, fetch its Vchcode, insert the item
 * rows, then commit or roll back. Each order adds an Order element with its id and a status code
 * to the returned Orders document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH131
{
    /// <summary>
    /// Overrides the order import of the HH2128 Order class and reuses its inherited helper
    /// SubOrderCommentLength, so a change to how that helper trims text also changes the Summary
    /// and Comment values written here.
    /// </summary>
    public class Order : Version.HuiHuang.HH2128.Order
    {
        //订单函数
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {

            // A null handle is replaced by the connection from DatabaseContext.GetSoftDB, so every
            // query, parameter and transaction below runs on this one db object for the whole
            // batch.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }

            // Only the exact string "1" selects the order-table path below; any other value,
            // including null or empty, hands the whole batch to InsertOrderChuKuDan_HH and returns
            // its report unchanged.
            if (si.softordertype == "1")
            {
                int i = 0;
                string xml = "";
                // xmlStr wraps the joined Order elements, and itemStr is filled once per input
                // order, so the report always holds as many Order elements as pq holds orders, in
                // the same order.
                string xmlStr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string itemStr = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                System.Text.StringBuilder orderStatus = new System.Text.StringBuilder();
                // The voucher type is read once per batch from the shop settings; it is written to
                // both the header and the item rows and used with the number to find existing and
                // newly inserted headers.
                string VchType = ECSyncFactory.GetConfig().GetVchType(si);
                // Orders are handled one at a time with a try block each, so a failure in one
                // order is written to the report and the loop goes on with the next order.
                foreach (OrderInfo order in pq)
                {
                    // Status starts as "1" and stays so for an order that is imported and
                    // committed, or whose number already exists. The steps below set "5" when the
                    // header insert, the Vchcode lookup or any step that throws fails, "6" when
                    // the order has no items, and "2" when any item row fails.
                    string Status = "1";
                    // tranOpen is true only between BeginTransaction and the commit or rollback,
                    // so the catch block rolls back only a transaction that this order opened and
                    // has not yet ended.
                    bool tranOpen = false;
                    try
                    {
                        int dCount = 0;
                        // The stored number is the source prefix joined to the shop order id; with
                        // source "A" and OrderID "123" it is "A123". If a header with that number
                        // and voucher type exists, the order is not written again and keeps status
                        // "1".
                        db.AddInParam("Number", source + order.OrderID);
                        db.AddInParam("VchType", VchType);
                        DataTable or = db.GetDataTable("select Number from DlyNdxOrder where Number=@Number and VchType=@VchType");
                        if (or == null || or.Rows.Count == 0)
                        {
                            bool self = false;
                            #region 必填字段

                            // The transaction opens only after the duplicate check, so orders that
                            // already exist never start one, and every write for a new order,
                            // header and items alike, is committed or rolled back together.
                            db.BeginTransaction();
                            tranOpen = true;



                            // The accounting period is read through the same db after the
                            // transaction has begun, and the same value goes to the header's
                            // period column and to every item row.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);


                            // The customer id comes from the member code when it matches a record
                            // through GetBtypeInfoByUserCode; an empty code or one with no match
                            // falls back to the shop's default BtypeID.
                            string btypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());

                                if (bi == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = bi.BtypeID;
                                }
                            }


                            // The employee id is resolved the same way from order.Employee,
                            // falling back to the shop's EtypeID; the result also fills the
                            // header's inputno column.
                            string etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo ei = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                                if (ei == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = ei.EtypeID;
                                }
                            }



                            // The warehouse id is resolved from KUserCode through
                            // GetKtypeInfoByUserCode, falling back to the shop's KtypeID, and is
                            // copied to every item row of this order.
                            string ktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo ki = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                                if (ki == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {

                                    ktypeid = ki.KtypeID;

                                }
                            }

                            // A null department id from the shop settings becomes an empty string,
                            // and that value goes to the header and to every item row.
                            string DtypeID = string.IsNullOrEmpty(si.DtypeID) ? "" : si.DtypeID;

                            // The business date is the day the order was created, formatted as
                            // year-month-day, while the later szGatheringDate parameter uses
                            // today's date instead.
                            db.AddInParam("Date", order.CreateTime.ToString("yyyy-MM-dd"));

                            db.AddInParam("Number", source + order.OrderID);
                            db.AddInParam("VchType", VchType);

                            // Number and VchType are added again here because the insert below
                            // names them; each statement in this method gets its own parameters
                            // added just before it runs.
                            db.AddInParam("Summary", SubOrderCommentLength(order.BuyerMemo, 250));
                            // The comment always starts with the fixed prefix, and each shop flag
                            // equal to "1" appends one labelled field followed by a space: order
                            // number, recipient, mobile, phone, address, delivery method and time,
                            // delivery fee, shop name, employee, waybill number and payment
                            // method, in that order.
                            string Comment = "366ec:";
                            if (si.orderno == "1")
                            {
                                Comment = Comment + "订单号：" + order.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                Comment = Comment + "收货人：" + order.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                Comment = Comment + "手机：" + order.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                Comment = Comment + "电话：" + order.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                Comment = Comment + "收货地址：" + order.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                Comment = Comment + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                Comment = Comment + "物流配送费：" + order.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                Comment = Comment + "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                Comment = Comment + "经手人：" + order.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                Comment = Comment + "运单号：" + order.TravelNo + " ";
                            }
                            if (si.payname == "1")
                            {
                                Comment = Comment + "付款方式：" + order.PayName + " ";
                            }


                            if (ValidationHelper.IsNullOrEmpty(Comment))
                            {
                                Comment = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                            }

                            // The built comment is cut to 250 by the inherited helper before the
                            // points-redemption marker is added, so the final text can be longer
                            // than 250 by the length of that marker.
                            Comment = SubOrderCommentLength(Comment, 250);

                            // When the buyer memo contains the points-redemption phrase, a marker
                            // is appended to the header comment. A null BuyerMemo would have
                            // failed earlier in SubOrderCommentLength or here and been caught as
                            // status "5".
                            if (order.BuyerMemo.Contains("积分换购"))
                            {
                                Comment += "【积分换购】";//新增积分换购标志
                            }
                            db.AddInParam("Comment", Comment);
                            //详细信息
                            db.AddInParam("btypeid", btypeid);

                            //详细信息
                            db.AddInParam("etypeid", etypeid);

                            //详细信息
                            db.AddInParam("ktypeid", ktypeid);
                            // The second warehouse, check, checker and accountant fields are
                            // always empty strings for imported orders.
                            db.AddInParam("ktypeid2", "");

                            db.AddInParam("ifcheck", "");
                            db.AddInParam("checke", "");
                            db.AddInParam("Period", period);
                            db.AddInParam("accounte", "");

                            //详细信息
                            db.AddInParam("inputno", etypeid);
                            // Headers are written as drafts with default discount 0 and redword
                            // "F"; every item row below also writes redword "F", as a literal in
                            // its SQL.
                            db.AddInParam("draft", 1);
                            db.AddInParam("DefDiscount", 0);
                            db.AddInParam("redword", "F");

                            // szGatheringDate holds the import date and fills the ToDate column,
                            // and nTotal starts as the order's FinalFee; when every item row
                            // succeeds, Total is later replaced by the sum of the item
                            // tax-inclusive totals.
                            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("nTotal", order.FinalFee);

                            db.AddInParam("nYearPeriod", 1);

                            // The header insert uses the parameter names nTotal, nYearPeriod and
                            // szGatheringDate for the Total, YearPeriod and ToDate columns; these
                            // names must match the VALUES list below.
                            db.AddInParam("DeptID", DtypeID);
                            #endregion

                            string sql = @"INSERT INTO [DlyNdxOrder] 
	                                                     (	 
	                                                     [Date],
	                                                     [number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [DefDiscount],
	                                                     [redword],
	                                                     [ToDate],
	                                                     [Total],
	                                                     [YearPeriod],
	                                                     [DeptID]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
	                                                     @number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @Comment,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @checke,
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @nTotal,
	                                                     @nYearPeriod,
	                                                     @DeptID
                                                    )";
                            // When ExecSQL reports failure the order gets status "5" and self is
                            // set, so the header is rolled back and no item rows are tried.
                            bool isSuccess = db.ExecSQL(sql);
                            if (!isSuccess)
                            {
                                Status = "5";
                                self = true;
                            }
                            else
                            {
                                // The new header's Vchcode is read back by number and voucher
                                // type, taking the highest value. Because the duplicate check
                                // found no such header before the insert, the row found is the one
                                // just inserted in this transaction.
                                string BillNoID = "";
                                db.AddInParam("Number", source + order.OrderID);
                                db.AddInParam("VchType", VchType);

                                // If no row comes back, BillNoID stays empty and the order is
                                // marked "5" for rollback. The item loop below still runs in that
                                // case, so its rows are built with an empty vchcode before the
                                // rollback.
                                DataTable dtBillNumberId = db.GetDataTable("select top 1 Vchcode from DlyNdxOrder where Number=@Number and VchType=@VchType order by Vchcode desc");
                                if (dtBillNumberId == null || dtBillNumberId.Rows.Count == 0)
                                {
                                    Status = "5";
                                    self = true;
                                }
                                else
                                {
                                    BillNoID = dtBillNumberId.Rows[0]["Vchcode"].ToString();
                                }

                                #region msg订单详细信息

                                // An order with a null or empty item list gets status "6" and is
                                // rolled back, so no header is kept without item rows.
                                System.Collections.Generic.List<OrderItemInfo> li = order.OrderItems;
                                if (li == null || li.Count == 0)
                                {

                                    self = true;
                                    Status = "6";
                                }
                                else
                                {
                                    // total sums the tax-inclusive totals of the item rows
                                    // written, and failShopID gathers the product numbers that
                                    // could not be found, for the failure log.
                                    decimal total = 0;
                                    string failShopID = "";
                                    foreach (OrderItemInfo ii in li)
                                    {
                                        // A null item memo is replaced by a single space before
                                        // the row is built, so its item comment is written as " "
                                        // rather than empty.
                                        ii.ItemMemo = ii.ItemMemo == null ? " " : ii.ItemMemo;
                                        string PtypeId = "";
                                        //erp软件里该商品不存在
                                        ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, ii.Goods.ProductNo);

                                        // An item whose product number finds no product record
                                        // adds to dCount and is skipped, and the rest of the items
                                        // are still tried; any such miss makes the whole order
                                        // roll back with status "2".
                                        if (pi == null)
                                        {
                                            dCount++;
                                            // Missing product numbers are joined with commas: with
                                            // misses on "P1" and then "P2", failShopID becomes
                                            // "P1,P2".
                                            failShopID += failShopID.Trim().Length == 0 ? ii.Goods.ProductNo : "," + ii.Goods.ProductNo;
                                        }
                                        else
                                        {
                                            PtypeId = pi.ProductID.ToString();

                                            // Each item row is linked to the header through
                                            // BillNoID and gets the header's customer, employee,
                                            // warehouse and department ids, with a fixed atypeid,
                                            // discount 1 and a discount price equal to the item
                                            // price.
                                            db.AddInParam("vchcode", BillNoID);
                                            db.AddInParam("atypeid", "0000100001");
                                            db.AddInParam("btypeid", btypeid);
                                            db.AddInParam("etypeid", etypeid);
                                            db.AddInParam("ktypeid", ktypeid);

                                            db.AddInParam("ktypeid2", "");
                                            db.AddInParam("PtypeId", PtypeId);
                                            db.AddInParam("Qty", ii.Qty);


                                            db.AddInParam("discount", 1);
                                            db.AddInParam("DiscountPrice", ii.Price);
                                            db.AddInParam("CostTotal", 0);
                                            db.AddInParam("CostPrice", 0);
                                            db.AddInParam("Blockno", "");
                                            db.AddInParam("Price", ii.Price);

                                            db.AddInParam("total", ii.Total);
                                            db.AddInParam("Prodate", "");
                                            db.AddInParam("DeptID", DtypeID);
                                            #region 判断是否含税现价
                                            // The tax rate is taken from the item first. When the
                                            // item's rate is empty, "0" or "0.00", the shop's
                                            // importordertax is used instead, or "0" when that is
                                            // also empty or "0".
                                            decimal ecPrice = 0;
                                            decimal ecTotal = 0;
                                            string tax = ii.Tax;
                                            if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                            {
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    tax = "0";
                                                }
                                                else
                                                {
                                                    tax = si.importordertax;
                                                }
                                            }
                                            // A zero rate leaves price and total as they are; any
                                            // other rate is a percentage added on top.
                                            if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                            {
                                                ecPrice = ii.Price;
                                                ecTotal = ii.Total;
                                            }
                                            else
                                            {
                                                // With a rate of "13", price 100 and total 200, the
                                                // tax-inclusive price is 100 + 100 × 13 / 100 = 113
                                                // and the total is 200 + 26 = 226. A rate that is
                                                // not a decimal number throws here, and the order is
                                                // caught as status "5".
                                                ecPrice = ii.Price + ii.Price * decimal.Parse(tax) / 100;
                                                ecTotal = ii.Total + ii.Total * decimal.Parse(tax) / 100;
                                            }


                                            // The stored tax is the rate as a fraction with two
                                            // decimals, so "13" is written as "0.13" and "0" as
                                            // "0.00".
                                            db.AddInParam("tax", (decimal.Parse(tax) / 100).ToString("0.00"));
                                            db.AddInParam("TaxPrice", ecPrice);
                                            db.AddInParam("TaxTotal", ecTotal);
                                            db.AddInParam("Tax_total", ecTotal);



                                            #endregion

                                            // The item comment keeps at most the first 100
                                            // characters of the memo; after the earlier null
                                            // check, a missing memo reaches this line as " ".
                                            db.AddInParam("Comment", ii.ItemMemo != null && ii.ItemMemo.Length > 100 ? ii.ItemMemo.Substring(0, 100) : ii.ItemMemo == null ? "" : ii.ItemMemo);

                                            //业务日期
                                            db.AddInParam("date", order.CreateTime.ToString("yyyy-MM-dd"));

                                            //THIS IS 1
                                            db.AddInParam("usedtype", 1);

                                            //会计日期
                                            db.AddInParam("period", period);

                                            //详细信息
                                            db.AddInParam("discounttotal", ii.Total);
                                            db.AddInParam("dAssQty", ii.Qty);
                                            db.AddInParam("dAssPrice", ii.Price);
                                            //算法有点变化
                                            db.AddInParam("dAssDiscountPrice", ii.Price);
                                            //算法有点变化
                                            db.AddInParam("dAssTaxPrice", ii.Price);

                                            // Each row uses unit rate 1, so the assisting quantity
                                            // and prices equal the main ones; in this path
                                            // dAssTaxPrice is the plain item price, not the
                                            // tax-inclusive one.
                                            db.AddInParam("dUnitRate", 1);
                                            db.AddInParam("vchtype", VchType);
                                            db.AddInParam("nCostMode", 0);
                                            string Version = WebConfigHelper.GetVersion();



                                            db.AddInParam("unit", 0);

                                            // Pstutas is 1 for an item priced at 0 and 0 for any
                                            // other price, so free items such as gifts are marked
                                            // on their row.
                                            db.AddInParam("nPstatus", ii.Price == 0 ? 1 : 0);
                                            db.AddInParam("nYearPeriod", 1);
                                            db.AddInParam("SideQty", 0);

                                            db.AddInParam("pgholqty", 0);
                                            db.AddInParam("dpgholInqty", 0);
                                            // The item insert lists each column with a matching
                                            // parameter, except redword, which is the literal 'F';
                                            // any column added here needs a parameter added above
                                            // under the same name.
                                            string sql1 = @"INSERT INTO  [bakdlyorder] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty,
	                                                                         DeptID
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty,	
	                                                                         @DeptID
                                                                        )";
                                            // A failed item insert counts as an item failure, so
                                            // the order rolls back with status "2" but no product
                                            // number is added to the failure log for it.
                                            bool sp = db.ExecSQL(sql1);
                                            if (!sp)
                                            {
                                                dCount++;
                                            }
                                            else
                                            {
                                                // Only rows that were written add their
                                                // tax-inclusive total to the header sum used in the
                                                // final update.
                                                total += ecTotal;
                                                // After each written row, the order number, goods id
                                                // and product id are recorded through
                                                // RaldalinTableLogic with the same db while the
                                                // transaction is open; a false result also counts as
                                                // an item failure.
                                                bool insSucOrder = new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, ii.Goods.GoodsID.ToString(), ii.Goods.ProductID.ToString(), si.AppKey);

                                                if (insSucOrder)
                                                {
                                                    if (dCount <= 0) i = i + 1;
                                                }
                                                else { dCount++; }
                                            }
                                        }
                                    }

                                    // Any item failure gives status "2" and a rollback, and a
                                    // not-imported record is written only when product numbers
                                    // were missing. That call is not given db, unlike the success
                                    // record.
                                    if (dCount > 0)
                                    {
                                        Status = "2";
                                        self = true;
                                        if (failShopID.Trim().Length > 0)
                                        {
                                            // The not-imported record stores the bare shop order
                                            // id without the source prefix, the shop AppKey, a
                                            // message listing the missing product numbers and the
                                            // order's creation time.
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + failShopID + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                        }
                                    }
                                    else
                                    {
                                        // When every item succeeded, the header Total set from
                                        // FinalFee is replaced by the summed tax-inclusive totals;
                                        // with totals 226 and 113 it becomes 339. The result of
                                        // this update is not checked.
                                        db.AddInParam("_alltotal", total);
                                        db.AddInParam("billNumberId", BillNoID);
                                        db.ExecSQL("update DlyNdxOrder set Total=@_alltotal where Vchcode=@billNumberId");
                                    }
                                }

                                #endregion
                            }
                            // self decides the outcome: any failure flagged above rolls back every
                            // row of this order, and otherwise all of it is committed together.
                            if (self)
                            {

                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();

                                xml = xml + order.OrderID + ",";
                            }
                            tranOpen = false;
                        }
                        else
                        {
                            // Orders found as duplicates take this branch, write nothing and are
                            // reported with status "1".
                            xml = xml + order.OrderID + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including tax parsing failures, is logged with its
                        // message, and the order is reported as "5". An open transaction is
                        // rolled back in this handler.
                        Raldalin.Infrastructure.Utilities.ILog logger = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Error);
                        if (tranOpen) db.RollbackTransaction();
                        Status = "5";
                    }
                    // Each order adds exactly one element, whether it was imported, skipped as a
                    // duplicate or failed. For order "123" with missing products the element is
                    // <Order><OrderId>123</OrderId><Status>2</Status></Order>.
                    orderStatus.AppendFormat(itemStr, order.OrderID, Status);
                }
                // The final report joins all Order elements inside the Orders root after the
                // declaration; an empty pq gives an Orders element with no children.
                return string.Format(xmlStr, orderStatus.ToString());
            }
            else
            {
                // This path returns the Dlyndx/bakdly import result for the same arguments, and
                // the db already resolved above is passed on.
                return this.InsertOrderChuKuDan_HH(db, pq, si, source);
            }
        }


        ///<summary>
        ///返回新建出库单xml HH2002
        ///</summary>
        ///<param name="db">管家婆数据库连接</param>
        ///<param name="pq">查询订单</param>
        ///<param name="si">管家婆软件数据库信息</param>
        ///<param name="source">源</param>
        protected override string InsertOrderChuKuDan_HH(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {

            // Like ImportOrder, this path falls back to the GetSoftDB connection and uses that one
            // handle for every statement and transaction in the batch.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            // The report layout, status codes and per-order try block match ImportOrder, so
            // callers read both results the same way.
            int i = 0;
            string xml = "";
            string xmlStr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string itemStr = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            System.Text.StringBuilder orderStatus = new System.Text.StringBuilder();
            // The voucher type from the shop settings is used for the duplicate check, the header,
            // the item rows, the discount row and the extra-field row.
            string VchType = ECSyncFactory.GetConfig().GetVchType(si);
            foreach (OrderInfo order in pq)
            {
                string Status = "1";
                bool tranOpen = false;
                try
                {
                    int dCount = 0;
                    db.AddInParam("Number", source + order.OrderID);
                    db.AddInParam("VchType", VchType);
                    // The duplicate check looks in Dlyndx instead of DlyNdxOrder; a header with
                    // the same prefixed number and voucher type leaves the order untouched with
                    // status "1".
                    DataTable or = db.GetDataTable("select Number from Dlyndx where Number=@Number and VchType=@VchType");
                    if (or == null || or.Rows.Count == 0)
                    {
                        bool self = false;
                        #region 必填字段

                        // The transaction begins only for new orders and covers the header, the
                        // optional extra-field row, the item rows, the discount row, the
                        // delivery-fee row and any product record created for delivery.
                        db.BeginTransaction();
                        tranOpen = true;



                        string period = ECSyncFactory.GetConfig().GetPeriod(db);


                        // Customer, employee and warehouse ids are resolved by code with the shop
                        // defaults as fallback, in the same way as in ImportOrder.
                        string btypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());

                            if (bi == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = bi.BtypeID;
                            }
                        }


                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo ei = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                            if (ei == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = ei.EtypeID;
                            }
                        }



                        string ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ki = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                            if (ki == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {

                                ktypeid = ki.KtypeID;

                            }
                        }

                        string DtypeID = string.IsNullOrEmpty(si.DtypeID) ? "" : si.DtypeID;

                        // The header parameters match ImportOrder except that the total and year
                        // period go in as Total and YearPeriod; the import date again goes in as
                        // szGatheringDate.
                        db.AddInParam("Date", order.CreateTime.ToString("yyyy-MM-dd"));

                        db.AddInParam("Number", source + order.OrderID);
                        db.AddInParam("VchType", VchType);

                        db.AddInParam("Summary", SubOrderCommentLength(order.BuyerMemo, 250));
                        // The header comment is built from the same shop flags, with the same
                        // 250-character trim and the points-redemption marker appended after it.
                        string Comment = "366ec:";
                        if (si.orderno == "1")
                        {
                            Comment = Comment + "订单号：" + order.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            Comment = Comment + "收货人：" + order.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            Comment = Comment + "手机：" + order.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            Comment = Comment + "电话：" + order.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            Comment = Comment + "收货地址：" + order.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            Comment = Comment + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            Comment = Comment + "物流配送费：" + order.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            Comment = Comment + "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            Comment = Comment + "经手人：" + order.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            Comment = Comment + "运单号：" + order.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            Comment = Comment + "付款方式：" + order.PayName + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(Comment))
                        {
                            Comment = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                        }

                        Comment = SubOrderCommentLength(Comment, 250);

                        if (order.BuyerMemo.Contains("积分换购"))
                        {
                            Comment += "【积分换购】";//新增积分换购标志
                        }
                        db.AddInParam("Comment", Comment);
                        //详细信息
                        db.AddInParam("btypeid", btypeid);

                        //详细信息
                        db.AddInParam("etypeid", etypeid);

                        //详细信息
                        db.AddInParam("ktypeid", ktypeid);
                        db.AddInParam("ktypeid2", "");

                        db.AddInParam("ifcheck", "");
                        db.AddInParam("checke", "");
                        db.AddInParam("Period", period);
                        db.AddInParam("accounte", "");

                        //详细信息
                        db.AddInParam("inputno", etypeid);
                        db.AddInParam("draft", 1);
                        db.AddInParam("DefDiscount", 0);
                        db.AddInParam("redword", "F");

                        db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        // The header Total here is the order's FinalFee and is not changed after
                        // the item rows are written.
                        db.AddInParam("Total", order.FinalFee);

                        db.AddInParam("YearPeriod", 1);

                        db.AddInParam("DeptID", DtypeID);
                        #endregion

                        // The header insert targets Dlyndx, and today's date fills the
                        // GatheringDate column.
                        string sql = @"INSERT INTO [Dlyndx] 
	                                                     (	 
	                                                     [Date],
	                                                     [number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [DefDiscount],
	                                                     [redword],
	                                                     [GatheringDate],
	                                                     [Total],
	                                                     [YearPeriod],
	                                                     [DeptID]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
	                                                     @number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @Comment,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @checke,
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @Total,
	                                                     @YearPeriod,
	                                                     @DeptID
                                                    )";
                        // A failed header insert gives status "5" and a rollback, and none of the
                        // later inserts for this order are tried.
                        bool isSuccess = db.ExecSQL(sql);
                        if (!isSuccess)
                        {
                            Status = "5";
                            self = true;
                        }
                        else
                        {
                            string BillNoID = "";
                            db.AddInParam("Number", source + order.OrderID);
                            db.AddInParam("VchType", VchType);

                            // As in ImportOrder, the highest Vchcode for this number and voucher
                            // type is taken as the new header; if none is found the order is
                            // marked "5" but the later steps still run before the rollback.
                            DataTable dtBillNumberId = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@Number and VchType=@VchType order by Vchcode desc");
                            if (dtBillNumberId == null || dtBillNumberId.Rows.Count == 0)
                            {
                                Status = "5";
                                self = true;
                            }
                            else
                            {
                                BillNoID = dtBillNumberId.Rows[0]["Vchcode"].ToString();
                            }

                            //供公司的特殊制作
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                // For one configured AppKey and AppSecret pair, the order id,
                                // recipient name, mobile, address and delivery name are stored in
                                // a Xw_ndxVsf row linked by Vchcode and voucher type; a failed
                                // insert rolls the order back, but its status is left as it was.
                                db.AddInParam("d1", order.OrderID);
                                db.AddInParam("d2", order.AddName);
                                db.AddInParam("d3", order.AddMobile);
                                db.AddInParam("d4", order.AddAddr);
                                db.AddInParam("d5", order.DlyName);
                                db.AddInParam("Vchcode", BillNoID);
                                db.AddInParam("vchtype", VchType);
                                bool spe = db.ExecSQL("insert into Xw_ndxVsf(Vchcode,vchtype,Xw_Vsf1,Xw_Vsf2,Xw_Vsf3,Xw_Vsf4,Xw_Vsf5)values(@Vchcode,@vchtype,@d1,@d2,@d3,@d4,@d5)");

                                if (!spe)
                                {
                                    self = true;
                                }
                            }

                            #region msg订单详细信息

                            // An order with no items is marked "6" and rolled back, as in
                            // ImportOrder.
                            System.Collections.Generic.List<OrderItemInfo> li = order.OrderItems;
                            if (li == null || li.Count == 0)
                            {

                                self = true;
                                Status = "6";
                            }
                            else
                            {
                                decimal total = 0;
                                string failShopID = "";
                                // Unlike ImportOrder, null item memos are not replaced here, so
                                // the comment expression below writes them as an empty string.
                                foreach (OrderItemInfo ii in li)
                                {
                                    string PtypeId = "";
                                    //erp软件里该商品不存在
                                    ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, ii.Goods.ProductNo);

                                    // Missing products add to dCount and to the comma-joined
                                    // failShopID list used for the failure record.
                                    if (pi == null)
                                    {
                                        dCount++;
                                        // With misses on "P1" and then "P2", the failure message
                                        // lists "P1,P2".
                                        failShopID += failShopID.Trim().Length == 0 ? ii.Goods.ProductNo : "," + ii.Goods.ProductNo;
                                    }
                                    else
                                    {
                                        PtypeId = pi.ProductID.ToString();

                                        db.AddInParam("vchcode", BillNoID);
                                        db.AddInParam("atypeid", "0000100001");
                                        db.AddInParam("btypeid", btypeid);
                                        db.AddInParam("etypeid", etypeid);
                                        db.AddInParam("ktypeid", ktypeid);

                                        db.AddInParam("ktypeid2", "");
                                        db.AddInParam("PtypeId", PtypeId);
                                        db.AddInParam("Qty", ii.Qty);


                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", ii.Price);
                                        db.AddInParam("CostTotal", 0);
                                        db.AddInParam("CostPrice", 0);
                                        db.AddInParam("Blockno", "");
                                        db.AddInParam("Price", ii.Price);

                                        db.AddInParam("total", ii.Total);
                                        db.AddInParam("Prodate", "");
                                        db.AddInParam("DeptID", DtypeID);
                                        #region 判断是否含税现价
                                        decimal ecPrice = 0;
                                        decimal ecTotal = 0;
                                        // The item's tax rate falls back to the shop's
                                        // importordertax and then to "0", as in ImportOrder.
                                        string tax = ii.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                tax = "0";
                                            }
                                            else
                                            {
                                                tax = si.importordertax;
                                            }
                                        }
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            ecPrice = ii.Price;
                                            ecTotal = ii.Total;
                                        }
                                        else
                                        {
                                            // With rate "13" and price 100 the tax-inclusive price
                                            // is 113; a rate that is not a decimal number throws
                                            // and the order is caught as status "5".
                                            ecPrice = ii.Price + ii.Price * decimal.Parse(tax) / 100;
                                            ecTotal = ii.Total + ii.Total * decimal.Parse(tax) / 100;
                                        }

                                        db.AddInParam("TaxPrice", ecPrice);
                                        db.AddInParam("TaxTotal", ecTotal);
                                        db.AddInParam("Tax_total", ecTotal);
                                        // The stored tax is the rate as a fraction with two
                                        // decimals, so "13" becomes "0.13".
                                        db.AddInParam("tax", (decimal.Parse(tax) / 100).ToString("0.00"));



                                        #endregion

                                        db.AddInParam("Comment", ii.ItemMemo != null && ii.ItemMemo.Length > 100 ? ii.ItemMemo.Substring(0, 100) : ii.ItemMemo == null ? "" : ii.ItemMemo);

                                        //业务日期
                                        db.AddInParam("date", order.CreateTime.ToString("yyyy-MM-dd"));

                                        //THIS IS 1
                                        db.AddInParam("usedtype", 1);

                                        //会计日期
                                        db.AddInParam("period", period);

                                        //详细信息
                                        db.AddInParam("discounttotal", ii.Total);
                                        db.AddInParam("dAssQty", ii.Qty);
                                        db.AddInParam("dAssPrice", ii.Price);
                                        //算法有点变化
                                        db.AddInParam("dAssDiscountPrice", ii.Price);
                                        //算法有点变化
                                        db.AddInParam("dAssTaxPrice", ecPrice);

                                        db.AddInParam("dUnitRate", 1);
                                        db.AddInParam("vchtype", VchType);
                                        db.AddInParam("nCostMode", 0);

                                        // The version string from configuration chooses the unit
                                        // value: the five listed values write unit 1 and any other
                                        // value writes 0.
                                        string Version = WebConfigHelper.GetVersion();


                                        //超市和超市王要求为1
                                        if (Version == "HH2++92" || Version == "HH2++1001" || Version == "HH2+92" || Version == "HH2+101" || Version == "HH2Top1001")
                                        {
                                            db.AddInParam("unit", 1);
                                        }
                                        else
                                        {
                                            db.AddInParam("unit", 0);
                                        }

                                        db.AddInParam("nPstatus", ii.Price == 0 ? 1 : 0);
                                        db.AddInParam("nYearPeriod", 1);
                                        db.AddInParam("SideQty", 0);

                                        db.AddInParam("pgholqty", 0);
                                        db.AddInParam("dpgholInqty", 0);
                                        // The row insert matches the bakdlyorder insert in
                                        // ImportOrder but targets bakdly, with redword fixed to
                                        // 'F'; here dAssTaxPrice holds the tax-inclusive price.
                                        string sql1 = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty,
	                                                                         DeptID
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty,	
	                                                                         @DeptID
                                                                        )";
                                        // A failed row insert counts as an item failure, and the
                                        // order later rolls back with status "2".
                                        bool sp = db.ExecSQL(sql1);
                                        if (!sp)
                                        {
                                            dCount++;
                                        }
                                        else
                                        {
                                            // Written rows add their tax-inclusive total and
                                            // record a success entry through RaldalinTableLogic
                                            // with the same db; a false result counts as a
                                            // failure.
                                            total += ecTotal;
                                            bool insSucOrder = new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, ii.Goods.GoodsID.ToString(), ii.Goods.ProductID.ToString(), si.AppKey);

                                            if (insSucOrder)
                                            {
                                                if (dCount <= 0) i = i + 1;
                                            }
                                            else { dCount++; }
                                        }
                                    }
                                }
                                // The promotion discount and the coupon value are added and
                                // written as one extra bakdly row only when no item failed and
                                // their sum is above zero; with PmtFee 5 and CouponFaceValue 10
                                // the row total is 15.
                                if (dCount <= 0 && (order.PmtFee + order.CouponFaceValue) > 0)
                                {
                                    db.AddInParam("vchcode", BillNoID);
                                    // The discount row uses its own fixed atypeid, usedtype 2,
                                    // discount 0 and unit 0, and fills only the columns named in
                                    // feeSql.
                                    db.AddInParam("atypeid", "000040000390000");
                                    db.AddInParam("btypeid", btypeid);
                                    db.AddInParam("etypeid", etypeid);
                                    db.AddInParam("ktypeid", ktypeid);
                                    db.AddInParam("total", order.PmtFee + order.CouponFaceValue);
                                    db.AddInParam("date", order.CreateTime.ToString("yyyy-MM-dd"));
                                    db.AddInParam("usedtype", 2);
                                    db.AddInParam("vchtype", VchType);
                                    db.AddInParam("dUnitRate", 1);
                                    db.AddInParam("discount", 0);
                                    db.AddInParam("unit", 0);

                                    string feeSql = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [total],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [vchtype],
                                                                             [UnitRate],discount,unit
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit)";

                                    // A failed discount insert adds to dCount, so the whole order
                                    // rolls back with status "2" and no product is named in the
                                    // failure record.
                                    bool prom = db.ExecSQL(feeSql);

                                    if (!prom)
                                    {
                                        dCount++;
                                    }
                                }

                                //供公司的特殊制作
                                if (dCount <= 0 && si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET" && order.DlyFee > 0)
                                {
                                    // For the same configured AppKey and AppSecret pair and a
                                    // positive delivery fee, the fee is written as an item row,
                                    // but only when nothing has failed so far.
                                    string ptypeid = "";
                                    db.AddInParam("fullname", order.DlyName);
                                    db.AddInParam("ptypeid", order.OrderID);
                                    // The delivery product is found by full name equal to the
                                    // order's delivery name, so every order with the same delivery
                                    // name reuses the first matching product record.
                                    DataTable pt = db.GetDataTable("select ptypeid,pfullname from ptype where pfullname=@fullname ");
                                    if (pt == null || pt.Rows.Count == 0)
                                    {
                                        // When no product has that name, one is created inside the
                                        // order's transaction with the order id as its id and user
                                        // code, together with price and unit rows; a rollback
                                        // removes it with the rest of the order.
                                        db.AddInParam("ptypeid", order.OrderID);
                                        db.AddInParam("fullname", order.DlyName);
                                        db.AddInParam("keyid", "{" + Guid.NewGuid().ToString().ToUpper() + "}");
                                        db.ExecSQL("insert into ptype(ptypeid,parid,leveal,psonnum,soncount,pusercode,pfullname,deleted,isStop,ParRec)values(@ptypeid,'00000',1,0,0,@ptypeid,@fullname,0,0,1);insert into xw_P_PtypePrice(PTypeId,UnitID,PRTypeId,Price)values(@ptypeid,0,'0001',1);insert into xw_PtypeUnit(PTypeId,URate,IsBase,Ordid,keyid)values(@ptypeid,1,1,0,@keyid)");

                                        ptypeid = order.OrderID;
                                    }
                                    else
                                    {
                                        // An existing delivery product supplies its own ptypeid,
                                        // and the order id is not used in that case.
                                        ptypeid = pt.Rows[0]["ptypeid"].ToString();
                                    }

                                    // The delivery row takes the same header links and ids as a
                                    // normal item row.
                                    db.AddInParam("vchcode", BillNoID);
                                    db.AddInParam("atypeid", "0000100001");
                                    db.AddInParam("btypeid", btypeid);
                                    db.AddInParam("etypeid", etypeid);
                                    db.AddInParam("ktypeid", ktypeid);

                                    db.AddInParam("ktypeid2", "");
                                    db.AddInParam("PtypeId", ptypeid);
                                    // The fee is written as quantity at price 1, so a delivery fee
                                    // of 8 gives quantity 8, price 1 and total 8, with tax 0.
                                    db.AddInParam("Qty", order.DlyFee);


                                    db.AddInParam("discount", 1);
                                    db.AddInParam("DiscountPrice", 1);
                                    db.AddInParam("CostTotal", 0);
                                    db.AddInParam("CostPrice", 0);
                                    db.AddInParam("Blockno", "");
                                    // All discount, tax and assisting prices on this row are fixed
                                    // at 1, so its totals always equal the fee.
                                    db.AddInParam("Price", 1);

                                    db.AddInParam("total", order.DlyFee);
                                    db.AddInParam("Prodate", "");

                                    db.AddInParam("TaxPrice", 1);
                                    db.AddInParam("TaxTotal", order.DlyFee);
                                    db.AddInParam("Tax_total", order.DlyFee);
                                    db.AddInParam("tax", 0);

                                    db.AddInParam("Comment", "");

                                    //业务日期
                                    db.AddInParam("date", order.CreateTime.ToString("yyyy-MM-dd"));

                                    //THIS IS 1
                                    db.AddInParam("usedtype", 1);

                                    //会计日期
                                    db.AddInParam("period", period);

                                    //详细信息
                                    db.AddInParam("discounttotal", order.DlyFee);
                                    db.AddInParam("dAssQty", order.DlyFee);
                                    db.AddInParam("dAssPrice", 1);
                                    //算法有点变化
                                    db.AddInParam("dAssDiscountPrice", 1);
                                    //算法有点变化
                                    db.AddInParam("dAssTaxPrice", 1);

                                    db.AddInParam("dUnitRate", 1);
                                    db.AddInParam("vchtype", VchType);
                                    db.AddInParam("nCostMode", 0);

                                    string Version = WebConfigHelper.GetVersion();

                                    db.AddInParam("unit", 0);

                                    db.AddInParam("nPstatus", 0);
                                    db.AddInParam("nYearPeriod", 1);
                                    db.AddInParam("SideQty", 0);

                                    db.AddInParam("pgholqty", 0);
                                    db.AddInParam("dpgholInqty", 0);
                                    // This insert lists the same columns as the item insert except
                                    // DeptID, so the delivery row gets no department.
                                    string sql1 = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty
                                                                        )";
                                    // A failed delivery row counts as a failure and rolls the
                                    // order back; a written row adds the fee to total.
                                    bool sf = db.ExecSQL(sql1);
                                    if (!sf)
                                    {
                                        dCount++;
                                    }
                                    else
                                    {
                                        total += order.DlyFee;
                                    }

                                }

                                // Any failure from items, the discount row or the delivery row
                                // gives status "2" and a rollback; the failure record is written
                                // only when product numbers were missing.
                                if (dCount > 0)
                                {
                                    Status = "2";
                                    self = true;
                                    if (failShopID.Trim().Length > 0)
                                    {
                                        // The failure record uses the bare order id, the shop
                                        // AppKey and the creation time, and is not given db.
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + failShopID + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                    }
                                }
                            }

                            #endregion
                        }
                        // self decides between rollback and commit for every row written for this
                        // order, including the Xw_ndxVsf row and any delivery product created.
                        if (self)
                        {

                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        // The transaction has ended on both branches, so tranOpen is cleared
                        // before anything else can throw and reach the catch block.
                        tranOpen = false;
                        xml = xml + order.OrderID + ",";
                    }
                    else
                    {
                        xml = xml + order.OrderID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged with only its message at error level, the open
                    // transaction is rolled back, and the order is reported as "5".
                    Raldalin.Infrastructure.Utilities.ILog logger = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Error);
                    if (tranOpen) db.RollbackTransaction();
                    Status = "5";
                }
                // Each order adds exactly one Order element with its id and final status, in input
                // order.
                orderStatus.AppendFormat(itemStr, order.OrderID, Status);
            }
            // The report has the same layout as in ImportOrder; an empty pq gives an Orders
            // element with no children.
            return string.Format(xmlStr, orderStatus.ToString());
        }

    }
}
