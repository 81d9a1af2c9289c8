/*
 * Turns downloaded shop orders into bill headers and line rows in the accounting database, and
 * reports one status per order back as an XML string. ImportOrder chooses the target tables from
 * the shop's softordertype. With "1", an order becomes an OrderIndex header with OrderBill lines;
 * otherwise InsertOrderChuKuDan_HH writes BillIndex headers with SaleBill lines. In both paths,
 * orders whose OrderType is "rede" go to InsertOrderZengSongDan_HH, which writes BillIndex with
 * GiveBill lines under type "139". Each order is first checked against existing bill codes, then
 * written in its own transaction on the shared IDataBase; that transaction is committed only if
 * the header, its read-back id and its lines all succeed. GetDownloadOrders and
 * GetDownloadOrdersCKD page through imported headers for display, and GetFinishOrders lists
 * checked bills together with generated SQL text for the caller to run against the sync tracking
 * tables.
 */
using System;
using System.Data;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Collections.Generic;
using System.Text;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HHNETV40
{
    /// <summary>
    /// Overrides the base order hooks for this accounting target. It declares no fields, so every
    /// method works only through the IDataBase it is given, or the one DatabaseContext.GetSoftDB
    /// returns when that argument is null.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// Returns an XML document with one &lt;Order&gt; entry per order in the list that
        /// InterruptOrders hands back. Status is left at "1" when the order was written or already
        /// existed. It is set to "2" when any line fails, "5" when the header insert or its id
        /// read-back fails or an exception is caught, and "6" when the order has no lines. Only
        /// shops whose softordertype is "1" are handled here; every other shop is passed to
        /// InsertOrderChuKuDan_HH, whose XML is returned as it stands.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> orders, ShopInfo si, string source)
        {
            // Every query, parameter and transaction call for the whole batch goes through this
            // one object, including those made inside InsertOrderZengSongDan_HH, which receives it
            // as an argument.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            // The comparison is an exact string match. Null, empty, or any text other than "1"
            // sends the batch to the BillIndex/SaleBill path in the else branch.
            if (si.softordertype == "1")
            {
                int isOk = 0; //标记当前订单是否下载成功
                string OrderIDs = "";
                // The outer template wraps the fragments gathered in sb. For OrderID "1001" and
                // status "2", the inner one yields
                // <Order><OrderId>1001</OrderId><Status>2</Status></Order>, and the fragments are
                // joined without separators.
                string strXML = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string strXMLSub = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder sb = new StringBuilder();
                // The bill type is fetched once per batch. It is used both for the duplicate
                // lookup and as the header's billtype, so the lookup always searches under the
                // same type that a new header is written with.
                string vchtype = ECSyncFactory.GetConfig().GetVchType(si);

                // The list returned by the base class's InterruptOrders replaces the argument, and
                // only that list is iterated and reported.
                orders = InterruptOrders(orders);
                foreach (OrderInfo subchild in orders)
                {
                    // The default stays in place for an order that already exists, so a skipped
                    // duplicate is reported the same way as a freshly imported one.
                    string status = "1";
                    // Set only while this order's transaction is open. The catch block therefore
                    // rolls back only a transaction it knows was begun and not yet committed or
                    // rolled back.
                    bool inTrans = false;
                    try
                    {
                        // The give-away path does its own duplicate check, transaction and error
                        // handling, and returns a complete <Order> fragment. The continue skips
                        // the AppendFormat at the end of the loop, so the order still appears
                        // exactly once in the result. If OrderType is null, ToString throws, and
                        // the catch reports the order as "5".
                        if (subchild.OrderType.ToString() == "rede")
                        {
                            sb.Append(InsertOrderZengSongDan_HH(db, subchild, si, source));
                            continue;
                        }

                        // Counts, for this order only, the lines whose product is unknown, whose
                        // insert fails, or whose success record cannot be written. Any non-zero
                        // count rolls back the whole order.
                        int isErr = 0;//标记出现的错误个数

                        // The bill code is source followed directly by OrderID; for example,
                        // source "S_" and OrderID "1001" give "S_1001". The same concatenation is
                        // used for the header insert, the id read-back and the success records, so
                        // all of them must stay identical.
                        db.AddInParam("Number", source + subchild.OrderID);
                        db.AddInParam("billtype", vchtype);
                        DataTable queryDT = db.GetDataTable("select billcode from OrderIndex where billcode=@Number and billtype=@billtype");

                        // A null table is treated like an empty one, so a failed lookup lets the
                        // order be imported rather than skipped.
                        if (queryDT == null || queryDT.Rows.Count == 0)
                        {
                            // True here means the transaction must be rolled back. Each failure
                            // below sets it, and the single commit-or-rollback decision at the end
                            // of this block reads it.
                            bool tradesucc = false;
                            // The transaction is opened before the period and code lookups. Those
                            // reads, the header insert, the id read-back, the line inserts and the
                            // total update therefore all run inside it on the same db.
                            db.BeginTransaction();
                            inTrans = true;
                            // The accounting period is read fresh for each order, inside that
                            // order's transaction, and is stored in the header's Period column.
                            string csqperiod = ECSyncFactory.GetConfig().GetPeriod(db);

                            #region ---基础数据赋值----

                            // The shop's default BtypeID is used both when the order carries no
                            // MemberCode and when no record matches the code it carries. An
                            // unknown member code therefore does not fail the order.
                            string csqbtypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(subchild.MemberCode.ToString()))
                            {
                                csqbtypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo subcustomer = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, subchild.MemberCode.ToString());
                                if (null == subcustomer)
                                {
                                    csqbtypeid = si.BtypeID;
                                }
                                else
                                {
                                    csqbtypeid = subcustomer.BtypeID;
                                }
                            }

                            // Same fallback rule as the BtypeID above: an empty Employee code or
                            // one that matches no record gives the shop's EtypeID.
                            string csqetypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(subchild.Employee.ToString()))
                            {
                                csqetypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo subemployee = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, subchild.Employee.ToString());
                                if (null == subemployee)
                                {
                                    csqetypeid = si.EtypeID;
                                }
                                else
                                {
                                    csqetypeid = subemployee.EtypeID;
                                }
                            }
                            // Same fallback rule for the KUserCode: empty or unmatched codes give
                            // the shop's KtypeID.
                            string csqktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(subchild.KUserCode.ToString()))
                            {
                                csqktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo subktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, subchild.KUserCode.ToString());
                                if (null == subktype)
                                {
                                    csqktypeid = si.KtypeID;
                                }
                                else
                                {
                                    csqktypeid = subktype.KtypeID;
                                }
                            }

                            #endregion

                            #region ---购买人信息

                            // The comment starts from the fixed prefix and appends one labelled,
                            // space-terminated segment for each shop flag equal to "1", in the
                            // order written here. For example, with only orderno and shouhuoren
                            // set, OrderID "1001" and AddName "A" give "366ec:订单号：1001 收货人：A ".
                            // GetFinishOrders later matches bills whose code or comment contains
                            // this prefix.
                            string csqcomment = "366ec:";
                            if (si.orderno == "1")
                            {
                                csqcomment += "订单号：" + subchild.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                csqcomment += "收货人：" + subchild.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                csqcomment += "手机：" + subchild.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                csqcomment += "电话：" + subchild.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                csqcomment += "收货地址：" + subchild.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                // DlyName and DeliveryTime are joined with no separator between
                                // them.
                                csqcomment += "配送方式：" + subchild.DlyName + subchild.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                csqcomment += "物流配送费：" + subchild.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                // This segment comes from the shop record rather than the order,
                                // so every order from the same shop gets the same text.
                                csqcomment += "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                csqcomment += "经手人：" + subchild.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                csqcomment += "运单号：" + subchild.TravelNo + " ";
                            }
                            if (si.payname == "1")
                            {
                                csqcomment += "付款方式：" + subchild.PayName + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(csqcomment))
                            {
                                csqcomment = "网店销售订货单:给【" + subchild.AddName + "】,【电话：" + subchild.AddMobile + " " + subchild.AddTel + "】,配送方式：" + subchild.DlyName + ",物流配送费：" + subchild.DlyFee;
                            }

                            // The length limit is applied before the points-exchange marker is
                            // added, so the marker appended below is not cut by it.
                            csqcomment = SubOrderCommentLength(csqcomment, 250);

                            // When the buyer memo contains the points-exchange phrase, a bracketed
                            // marker goes at the end of the comment. A null BuyerMemo throws here,
                            // and the order ends in the catch block with a rollback and status
                            // "5".
                            if (subchild.BuyerMemo.Contains("积分换购"))
                            {
                                csqcomment += "【积分换购】";
                            }

                            #endregion
                            #region ---订单参数整理---

                            // Only the calendar date of CreateTime is kept, as yyyy-MM-dd text;
                            // the time of day is dropped.
                            db.AddInParam("BillDate", subchild.CreateTime.ToString("yyyy-MM-dd"));
                            // The value must equal the code used in the duplicate lookup, because
                            // the id read-back after the insert searches by this code and type.
                            db.AddInParam("Billcode", source + subchild.OrderID);

                            db.AddInParam("billType", vchtype);
                            // The buyer memo goes into explain under the same 250 limit as the
                            // comment, while the comment holds the assembled buyer and delivery
                            // details.
                            db.AddInParam("explain", SubOrderCommentLength(subchild.BuyerMemo, 250));

                            db.AddInParam("Comment", csqcomment);

                            db.AddInParam("btypeid", csqbtypeid);
                            db.AddInParam("etypeid", csqetypeid);
                            db.AddInParam("ktypeid", csqktypeid);

                            // FinalFee is only the starting value. If every line succeeds,
                            // totalmoney is overwritten afterwards with the sum of the lines'
                            // tax-inclusive totals.
                            db.AddInParam("totalmoney", subchild.FinalFee);
                            db.AddInParam("totalqty", subchild.ItemsQty);
                            db.AddInParam("Period", csqperiod);
                            // The status and audit columns start at zero. GetDownloadOrders later
                            // reads IfAudit and shows 0 under the unprocessed label.
                            db.AddInParam("checked", 0);
                            db.AddInParam("redWord", 0);
                            db.AddInParam("BillOver", 0);
                            db.AddInParam("checke", "");
                            db.AddInParam("Tax", 0);
                            db.AddInParam("BillStatus", 0);
                            // In this path the payment name becomes WayMode and DlyNo becomes
                            // WayBillCode; the BillIndex paths take waybillcode from TravelNo
                            // instead.
                            db.AddInParam("WayMode", subchild.PayName);
                            db.AddInParam("WayBillCode", subchild.DlyNo);
                            db.AddInParam("GoodsNumber", subchild.ItemsQty);
                            db.AddInParam("Tel", subchild.AddTel);
                            db.AddInParam("ifAudit", 0);
                            db.AddInParam("CanAlert", 1);
                            db.AddInParam("OrderState", 0);
                            string cszb = @"INSERT INTO [OrderIndex]
                                                           ([btypeid]
                                                           ,[etypeid]
                                                           ,[ktypeid]
                                                           ,[BillDate]
                                                           ,[Billcode]
                                                           ,[billtype]
                                                           ,[totalmoney]
                                                           ,[totalqty]
                                                           ,[period]
                                                           ,[checked]
                                                           ,[redWord]
                                                           ,[BillOver]
                                                           ,[comment]
                                                           ,[explain]
                                                           ,[Checke]
                                                           ,[Tax]
                                                           ,[BillStatus]
                                                           ,[WayMode]
                                                           ,[WayBillCode]
                                                           ,[GoodsNumber]
                                                           ,[TEL]
                                                           ,[IfAudit]
                                                           ,[CanAlert]
                                                           ,[OrderState])
                                                    VALUES 
	                                                    (	 
	                                                     @btypeid
                                                        ,@etypeid
                                                        ,@ktypeid
                                                        ,@BillDate
                                                        ,@Billcode
                                                        ,@billtype
                                                        ,@totalmoney
                                                        ,@totalqty
                                                        ,@period
                                                        ,@checked
                                                        ,@redWord
                                                        ,@BillOver
                                                        ,@comment
                                                        ,@explain
                                                        ,@Checke
                                                        ,@Tax
                                                        ,@BillStatus
                                                        ,@WayMode
                                                        ,@WayBillCode
                                                        ,@GoodsNumber
                                                        ,@TEL
                                                        ,@IfAudit
                                                        ,@CanAlert
                                                        ,@OrderState
                                                    )";
                            // ExecSQL reports success as a bool rather than throwing on every
                            // failure, so a false result has to be turned into a rollback by hand
                            // just below.
                            bool csqsucc = db.ExecSQL(cszb);
                            #endregion
                            // A failed header insert leaves nothing to attach lines to. The order
                            // is marked for rollback and reported as "5".
                            if (!csqsucc) { status = "5"; tradesucc = true; }//如果失败 回滚
                            else
                            {
                                string checkstr = "";
                                // Reads back the id of the header that was just inserted. The
                                // duplicate check found no row with this code and type, so inside
                                // the transaction the highest billNumberId for the pair is the new
                                // row. checkstr carries that id as text into every line row and
                                // into the final total update.
                                db.AddInParam("Billcode", source + subchild.OrderID);
                                db.AddInParam("billtype", vchtype);
                                DataTable DTindex = db.GetDataTable("select top 1 billNumberId from orderindex where Billcode=@Billcode and billtype=@billtype order by billNumberId desc");
                                // An empty read-back marks the order for rollback with status "5".
                                if (DTindex == null || DTindex.Rows.Count == 0) { status = "5"; tradesucc = true; } else { checkstr = DTindex.Rows[0]["billNumberId"].ToString(); }

                                #region ---子表---
                                // An order with a null or empty item list is rolled back and
                                // reported as "6", so no header without lines is kept.
                                List<OrderItemInfo> OrderItems = subchild.OrderItems;
                                if (null == OrderItems || OrderItems.Count == 0)
                                {
                                    tradesucc = true;
                                    status = "6";
                                }
                                else
                                {
                                    // Only lines that were actually inserted add their
                                    // tax-inclusive total. Lines skipped for an unknown product
                                    // add nothing.
                                    decimal alltotal = 0;
                                    // Collects the product numbers that have no match, joined by
                                    // commas, so they can be reported together after the loop.
                                    string notExistProductNoExampleChild="";
                                    foreach (OrderItemInfo ec in OrderItems)
                                    {

                                        // A null memo becomes a single space. In this path the
                                        // line comment below is therefore " " rather than empty;
                                        // the two BillIndex paths leave null memos as "".
                                        ec.ItemMemo = ec.ItemMemo == null ? " " : ec.ItemMemo;
                                        string csqptypeid = "";
                                        #region 商品信息
                                        // The shop-side ProductNo must match a product known to
                                        // the accounting database. Its ProductID becomes the
                                        // line's PtypeId.
                                        ProductInfo ptypeInfo = ECSyncFactory.GetProduct().GetProductInfo(db, ec.Goods.ProductNo);

                                        // An unknown product counts as an error and the line is
                                        // skipped, but the loop goes on so that every missing code
                                        // is collected. The first code is stored bare and later
                                        // ones get a leading comma, giving "P1" and then "P1,P2".
                                        if (null == ptypeInfo) { isErr++; notExistProductNoExampleChild += notExistProductNoExampleChild.Trim().Length == 0 ? ec.Goods.ProductNo : "," + ec.Goods.ProductNo; continue; }
                                        else { csqptypeid = ptypeInfo.ProductID.ToString(); }
                                        #endregion
                                        #region ---订单明细参数整理---

                                        // billNumberID links the line to the header id read back
                                        // above.
                                        db.AddInParam("billNumberID", checkstr);
                                        db.AddInParam("PtypeId", csqptypeid);
                                        db.AddInParam("Qty", ec.Qty);
                                        db.AddInParam("Price", ec.Price);
                                        db.AddInParam("total", ec.Total);
                                        db.AddInParam("ReachQty", 0);
                                        db.AddInParam("Checked", 0);//是否审核过 
                                        db.AddInParam("PassQty", 0);
                                        db.AddInParam("IsUnit2", 0);
                                        // A discount of 1 with DiscountPrice equal to Price stores
                                        // the line as undiscounted.
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", ec.Price);
                                        decimal taxprice = 0; decimal taxtotal = 0;
                                        // The item's own tax rate is taken first. Empty, "0" or
                                        // "0.00" falls back to the shop's importordertax; if that
                                        // is also empty or "0", the rate becomes "0".
                                        string taxsv = ec.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(taxsv) || taxsv == "0" || taxsv == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                taxsv = "0";
                                            }
                                            else
                                            {
                                                taxsv = si.importordertax;
                                            }
                                        }

                                        // Any rate other than those zero spellings is treated as a
                                        // percentage. Price 100, Total 200 and rate "13" give
                                        // TaxPrice 100 + 13 = 113 and TaxTotal 200 + 26 = 226. A
                                        // spelling such as "0.0" is parsed and yields the untaxed
                                        // numbers. Text that decimal.Parse rejects throws, and the
                                        // order is rolled back in the catch block with status "5".
                                        if (ValidationHelper.IsNullOrEmpty(taxsv) || taxsv == "0" || taxsv == "0.00")
                                        {
                                            taxprice = ec.Price;
                                            taxtotal = ec.Total;
                                        }
                                        else
                                        {
                                            taxprice = ec.Price + ec.Price * decimal.Parse(taxsv) / 100;
                                            taxtotal = ec.Total + ec.Total * decimal.Parse(taxsv) / 100;
                                        }
                                        db.AddInParam("TaxPrice", taxprice);
                                        db.AddInParam("TaxTotal", taxtotal);
                                        // The line comment keeps at most the first 100 characters
                                        // of ItemMemo.
                                        db.AddInParam("Comment", ec.ItemMemo == null ? "" : (ec.ItemMemo.Length > 100 ? ec.ItemMemo.Substring(0, 100) : ec.ItemMemo));

                                        string childsql = @"INSERT INTO [OrderBill]
                                                                           ([billNumberID]
                                                                           ,[ptypeid]
                                                                           ,[qty]
                                                                           ,[price]
                                                                           ,[total]
                                                                           ,[ReachQty]
                                                                           ,[comment]
                                                                           ,[Checked] 
                                                                           ,[PassQty]
                                                                           ,[IsUnit2]
                                                                           ,[Discount]
                                                                           ,[DiscountPrice]
                                                                           ,[TaxPrice]
                                                                           ,[TaxTotal]) 
                                                                        VALUES 
	                                                                        ( @billNumberID
                                                                               ,@ptypeid
                                                                               ,@qty
                                                                               ,@price
                                                                               ,@total
                                                                               ,@ReachQty
                                                                               ,@comment
                                                                               ,@Checked 
                                                                               ,@PassQty
                                                                               ,@IsUnit2
                                                                               ,@Discount
                                                                               ,@DiscountPrice
                                                                               ,@TaxPrice
                                                                               ,@TaxTotal
                                                                        )";
                                        #endregion
                                        // A failed line insert only raises the error count. The
                                        // remaining lines are still tried, and the order is rolled
                                        // back after the loop.
                                        bool ifchecksucc = db.ExecSQL(childsql);
                                        if (!ifchecksucc)
                                        {
                                            isErr++;
                                        }
                                        else
                                        {
                                            // Only an inserted line adds to the running total and
                                            // is recorded through InsertIntoSucOrders. That call
                                            // gets the composite bill code, the goods and product
                                            // ids and the shop's AppKey, and if it returns false
                                            // the line counts as an error as well.
                                            alltotal += taxtotal;
                                            if (new RaldalinTableLogic().InsertIntoSucOrders(db, (source + subchild.OrderID), ec.Goods.GoodsID.ToString(), ec.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (isErr <= 0)
                                                {
                                                    isOk++;
                                                }
                                            }
                                            else { isErr++; }
                                        }
                                    }

                                    // One error anywhere rolls back the whole order, including the
                                    // header and any lines that were inserted, and the order is
                                    // reported as "2".
                                    if (isErr > 0)
                                    {
                                        status = "2";
                                        tradesucc = true;
                                        // Missing product codes are recorded under the bare
                                        // OrderID, without the source prefix, and the creation
                                        // time as text. The call takes no db argument and is made
                                        // before the rollback at the end of this block.
                                        if (notExistProductNoExampleChild.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(subchild.OrderID, "", "", si.AppKey, "商品编码为：" + notExistProductNoExampleChild + "的商品在管家婆软件里不存在", subchild.CreateTime.ToString());
                                    }
                                    else
                                    {
                                        // When all lines succeed, the header total is replaced by
                                        // the sum of the tax-inclusive line totals; lines of 113
                                        // and 226 make totalmoney 339 in place of FinalFee. A
                                        // false result from this update does not stop the commit
                                        // below.
                                        db.AddInParam("_alltotal", alltotal);
                                        db.AddInParam("billNumberId", checkstr);
                                        db.ExecSQL("update orderindex set totalmoney=@_alltotal where billNumberId=@billNumberId");
                                    }
                                }
                                #endregion
                            }
                            // This is the only commit-or-rollback point for an order whose
                            // transaction was opened. Any failure flag raised above leads to a
                            // rollback here.
                            if (tradesucc) { db.RollbackTransaction(); }
                            else { db.CommitTransaction(); }
                            // Cleared right after the transaction ends, so an exception thrown
                            // later in this iteration does not trigger a second rollback.
                            inTrans = false;
                            OrderIDs = OrderIDs + subchild.OrderID + ",";
                        }
                        else
                        {
                            OrderIDs = OrderIDs + subchild.OrderID + ",";
                        }
                    }
                    catch (Exception exception)
                    {
                        // An exception before BeginTransaction leaves nothing to roll back;
                        // inTrans tells the two cases apart.
                        if (inTrans) { db.RollbackTransaction(); }
                        ILog logger = LogHelper.GetLogger();
                        // Only the exception message is logged, not its stack trace, and the batch
                        // moves on to the next order.
                        logger.Content.AppendNewLine(exception.Message);
                        logger.WriteLog(LogType.Error);
                        status = "5";
                    }
                    // Every order that does not take the give-away path adds exactly one fragment
                    // here, including duplicates and failed orders.
                    sb.AppendFormat(strXMLSub, subchild.OrderID, status);
                }
                return string.Format(strXML, sb.ToString());
            }
            else
            {
                // Shops whose softordertype is not "1" get their whole batch written as
                // BillIndex/SaleBill bills.
                return InsertOrderChuKuDan_HH(db, orders, si, source);
            }
        }

        /// <summary>
        /// Writes each order as a BillIndex header with SaleBill lines, following the same
        /// order-by-order flow and transaction handling as ImportOrder. Give-away orders are again
        /// handed to InsertOrderZengSongDan_HH. Status is "1" for orders written or already present
        /// and "5" when an exception is caught. Every other rollback is reported as "2", because
        /// the commit decision overwrites any "5" or "6" set earlier.
        /// </summary>
        protected string InsertOrderChuKuDan_HH(IDataBase db, List<OrderInfo> orders, ShopInfo si, string source)
        {
            // All orders in the batch, including the give-away ones handed on, share this db
            // object and its transaction calls.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            int isOk = 0; //标记当前订单是否下载成功
            string strXML = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string strXMLSub = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder sb = new StringBuilder();
            string vchtype = ECSyncFactory.GetConfig().GetVchType(si);

            // As in ImportOrder, the list returned by InterruptOrders is the one iterated and
            // reported.
            orders = InterruptOrders(orders);
            foreach (OrderInfo subchild in orders)
            {
                string status = "1";
                bool inTrans = false;
                try
                {
                    // The give-away fragment replaces the one the end of the loop would add, so
                    // the continue keeps each order to a single entry.
                    if (subchild.OrderType.ToString() == "rede")
                    {
                        sb.Append(InsertOrderZengSongDan_HH(db, subchild, si, source));
                        continue;
                    }
                    int isErr = 0;//标记出现的错误个数

                    // The duplicate check runs against BillIndex under the configured bill type.
                    // An existing code skips the order with status "1" and opens no transaction.
                    db.AddInParam("BillCode", source + subchild.OrderID);
                    db.AddInParam("BillType", vchtype);
                    DataTable queryDT = db.GetDataTable("select BillCode from BillIndex where BillCode=@BillCode and BillType=@BillType");

                    if (queryDT == null || queryDT.Rows.Count == 0)
                    {
                        bool tradesucc = false;
                        // Opened before the period and code lookups, so every read and write for
                        // this order shares one transaction.
                        db.BeginTransaction();
                        inTrans = true;
                        string csqperiod = ECSyncFactory.GetConfig().GetPeriod(db);

                        #region ---基础数据赋值----

                        // The same fallbacks apply as in ImportOrder: an empty or unmatched
                        // MemberCode, Employee or KUserCode gives the shop's BtypeID, EtypeID or
                        // KtypeID.
                        string csqbtypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(subchild.MemberCode.ToString()))
                        {
                            csqbtypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo subcustomer = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, subchild.MemberCode.ToString());
                            if (null == subcustomer)
                            {
                                csqbtypeid = si.BtypeID;
                            }
                            else
                            {
                                csqbtypeid = subcustomer.BtypeID;
                            }
                        }

                        string csqetypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(subchild.Employee.ToString()))
                        {
                            csqetypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo subemployee = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, subchild.Employee.ToString());
                            if (null == subemployee)
                            {
                                csqetypeid = si.EtypeID;
                            }
                            else
                            {
                                csqetypeid = subemployee.EtypeID;
                            }
                        }
                        string csqktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(subchild.KUserCode.ToString()))
                        {
                            csqktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo subktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, subchild.KUserCode.ToString());
                            if (null == subktype)
                            {
                                csqktypeid = si.KtypeID;
                            }
                            else
                            {
                                csqktypeid = subktype.KtypeID;
                            }
                        }

                        #endregion

                        #region ---购买人信息

                        // Built the same way as the OrderIndex comment, from the fixed prefix plus
                        // the segments the shop flags enable. GetFinishOrders also matches bills
                        // whose comment contains this prefix.
                        string csqcomment = "366ec:";
                        if (si.orderno == "1")
                        {
                            csqcomment += "订单号：" + subchild.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            csqcomment += "收货人：" + subchild.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            csqcomment += "手机：" + subchild.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            csqcomment += "电话：" + subchild.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            csqcomment += "收货地址：" + subchild.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            csqcomment += "配送方式：" + subchild.DlyName + subchild.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            csqcomment += "物流配送费：" + subchild.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            csqcomment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            csqcomment += "经手人：" + subchild.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            csqcomment += "运单号：" + subchild.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            csqcomment += "付款方式：" + subchild.PayName + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(csqcomment))
                        {
                            csqcomment = "网店销售订货单:给【" + subchild.AddName + "】,【电话：" + subchild.AddMobile + " " + subchild.AddTel + "】,配送方式：" + subchild.DlyName + ",物流配送费：" + subchild.DlyFee;
                        }

                        csqcomment = SubOrderCommentLength(csqcomment, 250);
                        // A null BuyerMemo throws here, which ends the order in the catch block
                        // with a rollback and status "5".
                        if (subchild.BuyerMemo.Contains("积分换购"))
                        {
                            csqcomment += "【积分换购】";
                        }

                        #endregion
                        #region ---订单参数整理---

                        // The header is written with ifcheck "f", draft 1 and ID 0.
                        // GetFinishOrders reports only BillIndex rows whose ifcheck is 't', so a
                        // bill written here appears there only after that column holds 't'.
                        db.AddInParam("Comment", csqcomment);
                        db.AddInParam("BillDate", subchild.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillCode", source + subchild.OrderID);
                        db.AddInParam("BillType", vchtype);
                        db.AddInParam("explain", SubOrderCommentLength(subchild.BuyerMemo, 250));
                        db.AddInParam("btypeid", csqbtypeid);
                        db.AddInParam("etypeid", csqetypeid);
                        db.AddInParam("ktypeid", csqktypeid);
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("checke", "");
                        // FinalFee is replaced by the summed line totals only when every line
                        // succeeds.
                        db.AddInParam("totalmoney", subchild.FinalFee);
                        db.AddInParam("totalqty", subchild.ItemsQty);
                        db.AddInParam("Period", csqperiod);
                        db.AddInParam("draft", 1);
                        db.AddInParam("goodsnumber", 0);
                        db.AddInParam("redword", 0);
                        // In this path waybillcode comes from TravelNo, while OrderIndex takes
                        // WayBillCode from DlyNo.
                        db.AddInParam("waybillcode", subchild.TravelNo);
                        db.AddInParam("TEL", subchild.AddTel);
                        db.AddInParam("Uploaded", 0);
                        db.AddInParam("ID", 0);
                        string cszb = @"INSERT INTO [BillIndex] 
	                                                     (
                                                            Comment,
                                                            BillDate,
                                                            BillCode,
                                                            BillType,
                                                            explain,
                                                            btypeid,
                                                            etypeid,
                                                            ktypeid,
                                                            ktypeid2,
                                                            ifcheck,
                                                            checke,
                                                            totalmoney,
                                                            totalqty,
                                                            Period,
                                                            draft,
                                                            goodsnumber,
                                                            redword,
                                                            waybillcode,
                                                            TEL,
                                                            Uploaded,
                                                            ID
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                    @Comment,
                                                        @BillDate,
                                                        @BillCode,
                                                        @BillType,
                                                        @explain,
                                                        @btypeid,
                                                        @etypeid,
                                                        @ktypeid,
                                                        @ktypeid2,
                                                        @ifcheck,
                                                        @checke,
                                                        @totalmoney,
                                                        @totalqty,
                                                        @Period,
                                                        @draft,
                                                        @goodsnumber,
                                                        @redword,
                                                        @waybillcode,
                                                        @TEL,
                                                        @Uploaded,
                                                        @ID
                                                    )";
                        // A false result marks the order for rollback. The status set alongside it
                        // is then overwritten with "2" at the commit decision.
                        bool csqsucc = db.ExecSQL(cszb);
                        #endregion
                        if (!csqsucc) { status = "5"; tradesucc = true; }//如果失败 回滚
                        else
                        {
                            string checkstr = "";
                            db.AddInParam("billcode", source + subchild.OrderID);
                            db.AddInParam("BillType", vchtype);
                            // The highest BillNumberId for this code and type is the row just
                            // inserted, because the duplicate check found none before the
                            // transaction began.
                            DataTable DTindex = db.GetDataTable("select top 1 BillNumberId from BillIndex where BillCode=@BillCode and BillType=@BillType order by BillNumberId desc");
                            // An empty read-back marks the order for rollback, and the commit
                            // decision then reports it as "2".
                            if (DTindex == null || DTindex.Rows.Count == 0) { status = "5"; tradesucc = true; } else { checkstr = DTindex.Rows[0]["BillNumberId"].ToString(); }
                            #region ---子表---
                            List<OrderItemInfo> OrderItems = subchild.OrderItems;
                            // Status "6" is set here, but the rollback decision replaces it with
                            // "2", so in this path an order without lines is reported as "2".
                            if (null == OrderItems || OrderItems.Count == 0)
                            {
                                status = "6";
                                tradesucc = true;
                            }
                            else
                            {
                                decimal alltotal = 0;
                                // Unknown product numbers are gathered comma-separated, as in
                                // ImportOrder, and reported in one record after the loop.
                                string notExistProductNoExampleChild="";
                                foreach (OrderItemInfo ec in OrderItems)
                                {
                                    string csqptypeid = "";
                                    #region 商品信息
                                    // A ProductNo with no matching product counts as an error and
                                    // its line is skipped, while the remaining lines are still
                                    // attempted.
                                    ProductInfo ptypeInfo = ECSyncFactory.GetProduct().GetProductInfo(db, ec.Goods.ProductNo);

                                    if (null == ptypeInfo) { isErr++; notExistProductNoExampleChild += notExistProductNoExampleChild.Trim().Length == 0 ? ec.Goods.ProductNo : "," + ec.Goods.ProductNo; continue; }
                                    else { csqptypeid = ptypeInfo.ProductID.ToString(); }
                                    #endregion
                                    #region ---订单明细参数整理---

                                    // A SaleBill line stores the shop price as both SalePrice and
                                    // DiscountPrice with discount 1, and zero for CostPrice,
                                    // goodsno and InputCostPrice.
                                    db.AddInParam("BillNumberId", checkstr);
                                    db.AddInParam("PtypeId", csqptypeid);
                                    db.AddInParam("Qty", ec.Qty);
                                    db.AddInParam("SalePrice", ec.Price);
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("DiscountPrice", ec.Price);
                                    db.AddInParam("CostPrice", 0);
                                    db.AddInParam("goodsno", 0);
                                    db.AddInParam("total", ec.Total);
                                    db.AddInParam("IsUnit2", 0);
                                    db.AddInParam("InputCostPrice", 0);
                                    decimal taxprice = 0; decimal taxtotal = 0;
                                    // Uses the same fallback as ImportOrder: an empty or zero item
                                    // rate takes the shop's importordertax, and a non-zero rate r
                                    // gives Price + Price × r / 100 and Total + Total × r / 100. A
                                    // rate of "13" turns a total of 200 into 226.
                                    string taxsv = ec.Tax;
                                    if (ValidationHelper.IsNullOrEmpty(taxsv) || taxsv == "0" || taxsv == "0.00")
                                    {
                                        if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                        {
                                            taxsv = "0";
                                        }
                                        else
                                        {
                                            taxsv = si.importordertax;
                                        }
                                    }

                                    if (ValidationHelper.IsNullOrEmpty(taxsv) || taxsv == "0" || taxsv == "0.00")
                                    {
                                        taxprice = ec.Price;
                                        taxtotal = ec.Total;
                                    }
                                    else
                                    {
                                        taxprice = ec.Price + ec.Price * decimal.Parse(taxsv) / 100;
                                        taxtotal = ec.Total + ec.Total * decimal.Parse(taxsv) / 100;
                                    }
                                    db.AddInParam("TaxPrice", taxprice);
                                    db.AddInParam("TaxTotal", taxtotal);
                                    // ItemMemo is not normalised in this path, so a null memo
                                    // gives an empty comment, and longer memos keep their first
                                    // 100 characters.
                                    db.AddInParam("Comment", ec.ItemMemo == null ? "" : (ec.ItemMemo.Length > 100 ? ec.ItemMemo.Substring(0, 100) : ec.ItemMemo));
                                    string childsql = @"
                                                            INSERT  INTO SaleBill
                                                                    ( BillNumberId ,
                                                                      PtypeId ,
                                                                      Qty ,
                                                                      SalePrice ,
                                                                      discount ,
                                                                      DiscountPrice ,
                                                                      costprice ,
                                                                      goodsno ,
                                                                      total ,
                                                                      TaxPrice ,
                                                                      TaxTotal ,
                                                                      comment ,
                                                                      IsUnit2 ,
                                                                      InputCostPrice
                                                                    )
                                                            VALUES  ( @BillNumberId ,
                                                                      @PtypeId ,
                                                                      @Qty ,
                                                                      @SalePrice ,
                                                                      @discount ,
                                                                      @DiscountPrice ,
                                                                      @costprice ,
                                                                      @goodsno ,
                                                                      @total ,
                                                                      @TaxPrice ,
                                                                      @TaxTotal ,
                                                                      @comment ,
                                                                      @IsUnit2 ,
                                                                      @InputCostPrice
                                                                    )";
                                    #endregion
                                    // A failed insert counts as an error. A successful one adds
                                    // its tax-inclusive total and writes a success record; if that
                                    // record fails, it too counts as an error.
                                    bool ifchecksucc = db.ExecSQL(childsql);
                                    if (!ifchecksucc) { isErr++; } else
                                    {
                                        alltotal += taxtotal;
                                        if (new RaldalinTableLogic().InsertIntoSucOrders(db, (source + subchild.OrderID), ec.Goods.GoodsID.ToString(), ec.Goods.ProductID.ToString(), si.AppKey))
                                        {
                                            if (isErr <= 0)
                                            {
                                                isOk++;
                                            }
                                        }
                                        else { isErr++; }
                                    }
                                }

                                // Any error rolls back the whole order. The missing product codes
                                // are recorded before that rollback, under the bare OrderID.
                                if (isErr > 0)
                                {
                                    tradesucc = true;

                                    if (notExistProductNoExampleChild.Trim().Length > 0)
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(subchild.OrderID, "", "", si.AppKey, "商品编码为：" + notExistProductNoExampleChild + "的商品在管家婆软件里不存在", subchild.CreateTime.ToString());

                                }
                                else
                                {
                                    // All lines succeeded, so the header total becomes the sum of
                                    // the taxed line totals in place of FinalFee.
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", checkstr);
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal  where billNumberId=@billNumberId");
                                }

                            }
                            #endregion
                        }
                        // Every rolled-back order ends with status "2" here, whatever value was
                        // set before. Only exceptions, handled in the catch block, leave "5".
                        if (tradesucc) { status = "2"; db.RollbackTransaction(); } else { db.CommitTransaction(); }
                        // Cleared as soon as the transaction ends, so a later exception does not
                        // cause a second rollback.
                        inTrans = false;
                    }
                }
                catch (Exception exception)
                {
                    // Rolls back only when this order opened a transaction that is still active.
                    if (inTrans) { db.RollbackTransaction(); }
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(exception.Message);
                    logger.WriteLog(LogType.Error);
                    status = "5";
                }
                // Duplicates, successes and failures each add one fragment here; give-away orders
                // have already added theirs.
                sb.AppendFormat(strXMLSub, subchild.OrderID, status);
            }
            return string.Format(strXML, sb.ToString());
        }


        /// <summary>
        /// 导入赠送单数据(出库单)
        /// </summary>
        /// <param name="orderindex"></param>
        /// <returns></returns>
        protected string InsertOrderZengSongDan_HH(IDataBase db, OrderInfo orderindex, ShopInfo si, string source)
        {
            // Handles one give-away order and returns only its <Order> fragment, without the XML
            // declaration or <Orders> wrapper, so the caller can append it to its own batch. The
            // header goes to BillIndex under the fixed type "139" and the lines to GiveBill, which
            // carry quantities but no prices or tax. totalmoney keeps FinalFee because no total
            // update follows the lines. Status is "1" for written or already present orders, "2"
            // for line errors, "5" for header failures or exceptions, and "6" for an order without
            // lines.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            int isOk = 0; //标记当前订单是否下载成功
            string strXMLSub = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            // Holds a single fragment, since only one order is processed per call.
            StringBuilder sb = new StringBuilder();
            // The fixed type is used for the duplicate check and the header. GetFinishOrders
            // selects give-away bills by billtype 139.
            string vchtype = "139";
            // The status stays "1" when a bill with this code and type already exists, so re-sent
            // give-away orders report success without writing anything.
            string status = "1";
            // Tracks whether this call's own transaction is open, so the catch block rolls back
            // only that transaction.
            bool inTrans = false;
            try
            {
                int isErr = 0;//标记出现的错误个数

                // The code is the same source-plus-OrderID concatenation as in the other paths.
                // Uniqueness is checked together with type "139", so a sale bill with the same
                // code does not block the give-away bill.
                db.AddInParam("BillCode", source + orderindex.OrderID);
                db.AddInParam("BillType", vchtype);
                DataTable queryDT = db.GetDataTable("select BillCode from BillIndex where BillCode=@BillCode and BillType=@BillType");

                if (queryDT == null || queryDT.Rows.Count == 0)
                {
                    bool tradesucc = false;
                    // The transaction is begun on the db passed in by the batch method, after the
                    // batch method's own duplicate check and with no transaction open there for
                    // this order.
                    db.BeginTransaction();
                    inTrans = true;
                    string csqperiod = ECSyncFactory.GetConfig().GetPeriod(db);

                    #region ---基础数据赋值----

                    // The same fallbacks apply as in the sale paths: an empty or unmatched
                    // MemberCode, Employee or KUserCode takes the shop's default id.
                    string csqbtypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                    {
                        csqbtypeid = si.BtypeID;
                    }
                    else
                    {
                        BtypeInfo subcustomer = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                        if (null == subcustomer)
                        {
                            csqbtypeid = si.BtypeID;
                        }
                        else
                        {
                            csqbtypeid = subcustomer.BtypeID;
                        }
                    }

                    string csqetypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                    {
                        csqetypeid = si.EtypeID;
                    }
                    else
                    {
                        EmployeeInfo subemployee = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                        if (null == subemployee)
                        {
                            csqetypeid = si.EtypeID;
                        }
                        else
                        {
                            csqetypeid = subemployee.EtypeID;
                        }
                    }
                    string csqktypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                    {
                        csqktypeid = si.KtypeID;
                    }
                    else
                    {
                        KtypeInfo subktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                        if (null == subktype)
                        {
                            csqktypeid = si.KtypeID;
                        }
                        else
                        {
                            csqktypeid = subktype.KtypeID;
                        }
                    }

                    #endregion

                    #region ---购买人信息

                    // The comment is assembled from the same prefix and shop flags as the sale
                    // bills, so a give-away bill's comment also contains the text GetFinishOrders
                    // matches on.
                    string csqcomment = "366ec:";
                    if (si.orderno == "1")
                    {
                        csqcomment += "订单号：" + orderindex.OrderID + " ";
                    }
                    if (si.shouhuoren == "1")
                    {
                        csqcomment += "收货人：" + orderindex.AddName + " ";
                    }
                    if (si.shouhuorenmobile == "1")
                    {
                        csqcomment += "手机：" + orderindex.AddMobile + " ";
                    }
                    if (si.shouhuorentel == "1")
                    {
                        csqcomment += "电话：" + orderindex.AddTel + " ";
                    }
                    if (si.shouhuorenaddress == "1")
                    {
                        csqcomment += "收货地址：" + orderindex.AddAddr + " ";
                    }
                    if (si.peisong == "1")
                    {
                        csqcomment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                    }
                    if (si.wuliufee == "1")
                    {
                        csqcomment += "物流配送费：" + orderindex.DlyFee + " ";
                    }
                    if (si.whichshop == "1")
                    {
                        csqcomment += "来源店铺：" + si.ShopName + " ";
                    }
                    if (si.jingshouren == "1")
                    {
                        csqcomment += "经手人：" + orderindex.Employee + " ";
                    }
                    if (si.yundanhao == "1")
                    {
                        csqcomment += "运单号：" + orderindex.TravelNo + " ";
                    }
                    if (si.payname == "1")
                    {
                        csqcomment += "付款方式：" + orderindex.PayName + " ";
                    }
                    if (ValidationHelper.IsNullOrEmpty(csqcomment))
                    {
                        csqcomment = "网店销售订货单:给【" + orderindex.AddName + "】,【电话：" + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式：" + orderindex.DlyName + ",物流配送费：" + orderindex.DlyFee;
                    }

                    csqcomment = SubOrderCommentLength(csqcomment, 250);
                    // A null BuyerMemo throws here, and the catch block rolls back and reports
                    // "5".
                    if (orderindex.BuyerMemo.Contains("积分换购"))
                    {
                        csqcomment += "【积分换购】";
                    }

                    #endregion
                    #region ---订单参数整理---

                    db.AddInParam("Comment", csqcomment);
                    db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                    db.AddInParam("BillCode", source + orderindex.OrderID);
                    db.AddInParam("BillType", vchtype);
                    db.AddInParam("explain", SubOrderCommentLength(orderindex.BuyerMemo, 250));
                    db.AddInParam("btypeid", csqbtypeid);
                    db.AddInParam("etypeid", csqetypeid);
                    db.AddInParam("ktypeid", csqktypeid);
                    db.AddInParam("ktypeid2", "");
                    db.AddInParam("ifcheck", "f");
                    db.AddInParam("checke", "");
                    // No step after the lines rewrites this value, so the header total stays
                    // FinalFee even when all lines succeed.
                    db.AddInParam("totalmoney", orderindex.FinalFee);
                    db.AddInParam("totalqty", orderindex.ItemsQty);
                    db.AddInParam("Period", csqperiod);
                    // Written with ifcheck "f" and draft 1. GetFinishOrders picks the bill up only
                    // once its ifcheck is 't'.
                    db.AddInParam("draft", 1);
                    db.AddInParam("goodsnumber", 0);
                    db.AddInParam("redword", 0);
                    db.AddInParam("waybillcode", orderindex.TravelNo);
                    db.AddInParam("TEL", orderindex.AddTel);
                    db.AddInParam("Uploaded", 0);
                    db.AddInParam("ID", 0);
                    string cszb = @"INSERT INTO [BillIndex] 
	                                                     (
                                                            Comment,
                                                            BillDate,
                                                            BillCode,
                                                            BillType,
                                                            explain,
                                                            btypeid,
                                                            etypeid,
                                                            ktypeid,
                                                            ktypeid2,
                                                            ifcheck,
                                                            checke,
                                                            totalmoney,
                                                            totalqty,
                                                            Period,
                                                            draft,
                                                            goodsnumber,
                                                            redword,
                                                            waybillcode,
                                                            TEL,
                                                            Uploaded,
                                                            ID
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                    @Comment,
                                                        @BillDate,
                                                        @BillCode,
                                                        @BillType,
                                                        @explain,
                                                        @btypeid,
                                                        @etypeid,
                                                        @ktypeid,
                                                        @ktypeid2,
                                                        @ifcheck,
                                                        @checke,
                                                        @totalmoney,
                                                        @totalqty,
                                                        @Period,
                                                        @draft,
                                                        @goodsnumber,
                                                        @redword,
                                                        @waybillcode,
                                                        @TEL,
                                                        @Uploaded,
                                                        @ID
                                                    )";
                    bool csqsucc = db.ExecSQL(cszb);
                    #endregion
                    // A failed header insert rolls back and reports "5"; unlike
                    // InsertOrderChuKuDan_HH, that status is not overwritten later.
                    if (!csqsucc) { status = "5"; tradesucc = true; }//如果失败 回滚
                    else
                    {
                        string checkstr = "";
                        db.AddInParam("billcode", source + orderindex.OrderID);
                        db.AddInParam("BillType", vchtype);
                        // Reads back the id of the bill just inserted, as the highest BillNumberId
                        // for this code and type inside the open transaction.
                        DataTable DTindex = db.GetDataTable("select top 1 BillNumberId from BillIndex where BillCode=@BillCode and BillType=@BillType order by BillNumberId desc");
                        if (DTindex == null || DTindex.Rows.Count == 0) { status = "5"; tradesucc = true; } else { checkstr = DTindex.Rows[0]["BillNumberId"].ToString(); }
                        #region ---子表---
                        List<OrderItemInfo> OrderItems = orderindex.OrderItems;
                        // An order without lines is rolled back and reported as "6".
                        if (null == OrderItems || OrderItems.Count == 0)
                        {
                            status = "6";
                            tradesucc = true;
                        }
                        else
                        {
                            string notExistProductNoExampleChild="";
                            foreach (OrderItemInfo ec in OrderItems)
                            {
                                string csqptypeid = "";
                                #region 商品信息
                                ProductInfo ptypeInfo = ECSyncFactory.GetProduct().GetProductInfo(db, ec.Goods.ProductNo);

                                // An unknown ProductNo raises the error count and is added to the
                                // comma-separated list, and the loop moves on to the next line.
                                if (null == ptypeInfo) { isErr++; notExistProductNoExampleChild += notExistProductNoExampleChild.Trim().Length == 0 ? ec.Goods.ProductNo : "," + ec.Goods.ProductNo; continue; }
                                else { csqptypeid = ptypeInfo.ProductID.ToString(); }
                                #endregion
                                #region ---订单明细参数整理---

                                // A GiveBill line stores only the product, the quantity, zero
                                // goodsno and InputCostPrice, and the memo limited to 100
                                // characters.
                                db.AddInParam("BillNumberId", checkstr);
                                db.AddInParam("PtypeId", csqptypeid);
                                db.AddInParam("Qty", ec.Qty);
                                db.AddInParam("goodsno", 0);
                                db.AddInParam("IsUnit2", 0);
                                db.AddInParam("InputCostPrice", 0);

                                db.AddInParam("Comment", ec.ItemMemo == null ? "" : (ec.ItemMemo.Length > 100 ? ec.ItemMemo.Substring(0, 100) : ec.ItemMemo));
                                string childsql = @"
                                                            INSERT  INTO GiveBill
                                                                    ( BillNumberId ,
                                                                      PtypeId ,
                                                                      Qty , 
                                                                      goodsno ,
                                                                      IsUnit2 ,
                                                                      InputCostPrice ,
                                                                      Comment
                                                                    )
                                                            VALUES  ( @BillNumberId ,
                                                                      @PtypeId ,
                                                                      @Qty , 
                                                                      @goodsno ,
                                                                      @IsUnit2 ,
                                                                      @InputCostPrice ,
                                                                      @Comment 
                                                                    )";
                                #endregion
                                // Each inserted line is recorded through InsertIntoSucOrders under
                                // the composite code. A false result from either the insert or
                                // that record counts as an error.
                                bool ifchecksucc = db.ExecSQL(childsql);
                                if (!ifchecksucc) { isErr++; } else
                                {
                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db, (source + orderindex.OrderID), ec.Goods.GoodsID.ToString(), ec.Goods.ProductID.ToString(), si.AppKey))
                                    {
                                        if (isErr <= 0)
                                        {
                                            isOk++;
                                        }
                                    }
                                    else { isErr++; }
                                }
                            }

                            // Any error rolls back the whole give-away bill and reports "2".
                            // Missing product codes are recorded first, under the bare OrderID.
                            if (isErr > 0)
                            {
                                status = "2";
                                tradesucc = true;

                                if (notExistProductNoExampleChild.Trim().Length > 0)
                                    new RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "", si.AppKey, "商品编码为：" + notExistProductNoExampleChild + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());

                            }

                        }
                        #endregion
                    }
                    // The single commit-or-rollback point for this bill; no failure flag means
                    // every line and success record went through.
                    if (tradesucc) { db.RollbackTransaction(); } else { db.CommitTransaction(); }
                    // Cleared after the transaction ends, so the catch block does not roll back
                    // twice.
                    inTrans = false;
                }
            }
            catch (Exception exception)
            {
                // Exceptions end in this catch block rather than propagating, so the calling batch
                // loop still appends this order's fragment and continues.
                if (inTrans) { db.RollbackTransaction(); }
                ILog logger = LogHelper.GetLogger();
                logger.Content.AppendNewLine(exception.Message);
                logger.WriteLog(LogType.Error);
                status = "5";
            }
            // The fragment uses the bare OrderID and is the whole return value; the caller wraps
            // it together with the other orders' entries.
            sb.AppendFormat(strXMLSub, orderindex.OrderID, status);
            return sb.ToString();
        }
        /// <summary>
        /// Returns one page of imported OrderIndex headers with display columns, or null when the
        /// page is empty. rowCount and pageCount come from the paged query runner.
        /// </summary>
        public override DataTable GetDownloadOrders(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // The page size is set on the shared db before the query is built, so GetResultToTable
            // returns at most 20 rows per page.
            db.PageSize = 20;
            db.AddSelect("OrderIndex a",
                "a.Billcode");
            // In SQL LIKE, an underscore matches any single character. '%366ec_%' therefore
            // matches any code containing "366ec" followed by at least one more character, and
            // '%taobao_%' works the same way.
            db.AddFilter("( a.billcode LIKE '%366ec_%' OR a.billcode LIKE '%taobao_%')");
            // The IfAudit CASE maps 1 to the completed label and 0, or any other value including
            // NULL, to the unprocessed label. The other aliases label the code, total, date,
            // quantity and comment.
            db.ColumnNames = @"a.billcode AS 订单编号 ,
                                    a.totalmoney AS 总金额 ,
                                    a.BillDate AS 订单日期 ,
                                    a.totalqty AS 数量 ,
                                    CASE WHEN a.IfAudit = 0 THEN '未处理'
                                         WHEN a.IfAudit = 1 THEN '已完成'
                                         ELSE '未处理'
                                    END AS 订单状态 ,
                                    a.Comment AS 订单摘要";
            // The text typed into the search box narrows the list to codes containing it through
            // AddWhereByTextBox.
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.Contains);
            // Newest bill dates come first, so page 1 holds the most recent imports.
            db.SortColumnNames = "a.BillDate desc";
            DataTable downDT = db.GetResultToTable(current_page, out rowCount, out pageCount);
            // Callers must check for null; an empty result is never returned as an empty table.
            if (downDT == null || downDT.Rows.Count == 0) { return null; } else { return downDT; }
        }

        /// <summary>
        /// The same paged listing as GetDownloadOrders, run over BillIndex, which
        /// InsertOrderChuKuDan_HH and InsertOrderZengSongDan_HH write to. It uses the same code
        /// patterns, search and sort.
        /// </summary>
        public override DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // The page size is set on the shared db before GetResultToTable runs, giving at most
            // 20 rows per page.
            db.PageSize = 20;
            db.AddSelect("BillIndex a ",
                "a.Billcode");
            // The underscore is a single-character wildcard here too, so any code containing
            // "366ec" or "taobao" followed by one more character matches.
            db.AddFilter("( a.billcode LIKE '%366ec_%' OR a.billcode LIKE '%taobao_%')");
            db.ColumnNames = @"a.billcode AS 订单编号 ,
                                    a.totalmoney AS 总金额 ,
                                    a.BillDate AS 订单日期 ,
                                    a.totalqty AS 数量 ,
                                    CASE WHEN a.IfAudit = 0 THEN '未处理'
                                         WHEN a.IfAudit = 1 THEN '已完成'
                                         ELSE '未处理'
                                    END AS 订单状态 ,
                                    a.Comment AS 订单摘要";
            // Search text narrows the list through AddWhereByTextBox with a contains match on the
            // bill code.
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.Contains);
            db.SortColumnNames = "a.BillDate desc";
            DataTable downDT = db.GetResultToTable(current_page, out rowCount, out pageCount);
            // Returns null, not an empty table, when the page has no rows.
            if (downDT == null || downDT.Rows.Count == 0) { return null; } else { return downDT; }
        }
        /// <summary>
        /// 获取已审核订单内容
        /// </summary>
        /// <returns></returns>
        public override DataTable GetFinishOrders(IDataBase db, ShopInfo si)
        {
            // Lists checked bills whose codes are tracked in EcShopSyncOrder and whose code pair
            // is not yet in EcShopSyncOrderTemp. Each row carries a tempSQL string that either
            // records the pair in EcShopSyncOrderTemp or deletes the order's tracking rows from
            // both tables. The shop's softordertype chooses between two queries that mirror the
            // two import paths. The result is null when no row qualifies; otherwise it gets an
            // extra OrderStatusSQL column.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }


            // Both queries return dlyname (taken from TEL), TotalMoney, dlyno (the WayBillCode),
            // Number, kusercode and pusercode (the first usercode found in stock and ptype for the
            // bill's ktypeid and line ptypeid), qty and tempSQL. A left join yields one row per
            // bill line, and a bill without lines still gives one row with null pusercode and qty.
            string sqlstr = "";
            // For softordertype "1", the first half reports checked give-away bills (billtype
            // 139). TotalMoney is fixed at zero and Number has "ZS_" removed, so "366ec_ZS_1001"
            // is reported as "366ec_1001". If an OrderIndex row under that code has OrderState
            // '1', tempSQL deletes the tracking rows for both codes; otherwise it inserts the pair
            // ("366ec_ZS_1001", "366ec_1001"), and the NOT IN on the concatenated pair keeps such
            // rows from being listed again.
            if (si.softordertype == "1")
            {
                // The second half of the "1" query follows checked sale bills back through
                // SaleBill, OrderBill and OrderIndex headers of billtype 300, and reports the
                // OrderIndex code. Deletes are generated when that order's OrderState is 1 and its
                // "366ec_ZS_" give-away bill is either checked or absent. Otherwise the order code
                // and sale bill code are recorded together, and the left join on
                // EcShopSyncOrderTemp skips pairs already recorded. Doubling single quotes keeps
                // each embedded code a single literal inside the generated statements.
                sqlstr = @"
declare @zeromoney decimal(18,4) = 0.0000
SELECT  a1.TEL AS dlyname ,
        @zeromoney AS TotalMoney ,
        a1.WayBillCode AS dlyno ,
        REPLACE(a1.billcode, 'ZS_', '') AS Number ,
        ( SELECT TOP 1
                    usercode
          FROM      stock
          WHERE     typeid = a1.ktypeid
        ) AS kusercode ,
        ( SELECT TOP 1
                    usercode
          FROM      ptype
          WHERE     typeid = b1.ptypeid
        ) AS pusercode ,
        b1.qty AS qty ,
        CASE WHEN EXISTS ( SELECT TOP 1
                                    1
                           FROM     dbo.OrderIndex
                           WHERE    Billcode = REPLACE(a1.Billcode,
                                                       '366ec_ZS_', '366ec_')
                                    AND OrderState = '1' )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + REPLACE(a1.billcode, '''', '''''') + ''' or orderid=''' + REPLACE(REPLACE(a1.billcode,
                                                              '366ec_ZS_',
                                                              '366ec_'), '''', '''''')
                  + ''' or billnumid=''' + REPLACE(a1.billcode, '''', '''''') + ''';
delete from [EcShopSyncOrder] where orderid=''' + REPLACE(a1.billcode, '''', '''''')
                  + ''' or orderid=''' + REPLACE(REPLACE(a1.billcode, '366ec_ZS_',
                                                 '366ec_'), '''', '''''') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + REPLACE(a1.billcode, '''', '''''') + ''',''' + REPLACE(REPLACE(a1.billcode, 'ZS_', ''), '''', '''''')
                  + ''');'
        END AS tempSQL
FROM    dbo.BillIndex a1
        LEFT JOIN dbo.GiveBill b1 ON a1.billnumberid = b1.billnumberid
WHERE   a1.ifcheck = 't'
        AND a1.ktypeid IS NOT NULL
        AND a1.billtype = 139
        AND a1.billcode IN ( SELECT DISTINCT
                                    orderid
                             FROM   [EcShopSyncOrder] )
        AND a1.billcode + REPLACE(a1.billcode, 'ZS_', '') NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp )
        AND ( a1.billcode LIKE '%366ec_%'
              OR a1.Comment LIKE '%366ec_%'
            )
UNION
SELECT  a1.TEL AS dlyname ,
        a1.TotalMoney AS TotalMoney ,
        a1.WayBillCode AS dlyno ,
        d1.billcode AS Number ,
        ( SELECT TOP 1  usercode
          FROM      stock
          WHERE     typeid = a1.ktypeid
        ) AS kusercode ,
        ( SELECT TOP 1 usercode
          FROM      ptype
          WHERE     typeid = b1.ptypeid
        ) AS pusercode ,
        b1.qty AS qty ,
        CASE WHEN ( d1.OrderState = 1
                    AND ( EXISTS ( SELECT   1
                                   FROM     dbo.BillIndex
                                   WHERE    BillCode = REPLACE(d1.BillCode, '366ec_',
                                                              '366ec_ZS_')
                                            AND ifcheck = 't'
                                            AND BillType = 139 )
                          OR NOT EXISTS ( SELECT    1
                                          FROM      dbo.BillIndex
                                          WHERE     BillCode =REPLACE(d1.BillCode, '366ec_',
                                                              '366ec_ZS_')
                                                    AND BillType = 139 )
                        )
                  )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + REPLACE(d1.billcode, '''', '''''') + ''' or billnumid=''' + REPLACE(d1.billcode, '''', '''''') + ''';
delete from [EcShopSyncOrder] where orderid=''' + REPLACE(d1.billcode, '''', '''''')
                  + ''' or orderid=''' + REPLACE(REPLACE(d1.billcode, '366ec_',
                                                 '366ec_ZS_'), '''', '''''') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + REPLACE(d1.billcode, '''', '''''') + ''',''' + REPLACE(a1.BillCode, '''', '''''') + ''');'
        END AS tempSQL
FROM    billindex a1
        LEFT JOIN salebill b1 ON a1.billnumberid = b1.billnumberid
        LEFT JOIN orderbill c1 ON b1.orderid = c1.orderid
        LEFT JOIN OrderIndex d1 ON c1.billNumberID = d1.billNumberId
        left join EcShopSyncOrderTemp e1 on e1.orderid=d1.billcode and e1.billnumid=a1.BillCode
WHERE   a1.ifcheck = 't'
        AND a1.ktypeid IS NOT NULL
        AND d1.billtype = 300
        AND d1.billcode IN ( SELECT DISTINCT
                                    orderid
                             FROM   [EcShopSyncOrder] )
        AND e1.orderid is null
        AND ( d1.billcode LIKE '%366ec_%'
              OR d1.Comment LIKE '%366ec_%'
            )
";
            }
            else
            {
                // For other shops, the give-away half is the same, except that deletion depends on
                // a checked BillIndex sale bill of type 11 under the code without "ZS_". The sale
                // half reads checked type 11 bills directly and reports their own code and
                // TotalMoney. Deletion requires the matching give-away bill to be checked or
                // missing; otherwise it records the code with BillNumberId cast to text, and the
                // join on that same pair excludes recorded ones.
                sqlstr = @"
declare @zeromoney decimal(18,4) = 0.0000
SELECT  a1.TEL AS dlyname ,
        @zeromoney AS TotalMoney ,
        a1.WayBillCode AS dlyno ,
        REPLACE(a1.billcode, 'ZS_', '') AS Number ,
        ( SELECT TOP 1
                    usercode
          FROM      stock
          WHERE     typeid = a1.ktypeid
        ) AS kusercode ,
        ( SELECT TOP 1
                    usercode
          FROM      ptype
          WHERE     typeid = b1.ptypeid
        ) AS pusercode ,
        b1.qty AS qty ,
        CASE WHEN EXISTS ( SELECT TOP 1
                                    1
                           FROM     dbo.BillIndex
                           WHERE    Billcode = REPLACE(a1.Billcode,
                                                       '366ec_ZS_', '366ec_')
                                    AND ifcheck = 't'
                                    AND BillType = '11' )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + REPLACE(a1.billcode, '''', '''''') + ''' or orderid=''' + REPLACE(REPLACE(a1.billcode,
                                                              '366ec_ZS_',
                                                              '366ec_'), '''', '''''')
                  + ''' or billnumid=''' + REPLACE(a1.billcode, '''', '''''') + ''';
delete from [EcShopSyncOrder] where orderid=''' + REPLACE(a1.billcode, '''', '''''')
                  + ''' or orderid=''' + REPLACE(REPLACE(a1.billcode, '366ec_ZS_',
                                                 '366ec_'), '''', '''''') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + REPLACE(a1.billcode, '''', '''''') + ''',''' + REPLACE(REPLACE(a1.billcode, 'ZS_', ''), '''', '''''')
                  + ''');'
        END AS tempSQL
FROM    dbo.BillIndex a1
        LEFT JOIN dbo.GiveBill b1 ON a1.billnumberid = b1.billnumberid
WHERE   a1.ifcheck = 't'
        AND a1.ktypeid IS NOT NULL
        AND a1.billtype = 139
        AND a1.billcode IN ( SELECT DISTINCT
                                    orderid
                             FROM   [EcShopSyncOrder] )
        AND a1.billcode + REPLACE(a1.billcode, 'ZS_', '') NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp )
        AND ( a1.billcode LIKE '%366ec_%'
              OR a1.Comment LIKE '%366ec_%'
            )
UNION
SELECT  a1.TEL AS dlyname ,
        a1.TotalMoney AS TotalMoney ,
        a1.WayBillCode AS dlyno ,
        a1.billcode AS Number ,
        ( SELECT TOP 1
                    usercode
          FROM      stock
          WHERE     typeid = a1.ktypeid
        ) AS kusercode ,
        ( SELECT TOP 1
                    usercode
          FROM      ptype
          WHERE     typeid = b1.ptypeid
        ) AS pusercode ,
        b1.qty AS qty ,
        CASE WHEN ( EXISTS ( SELECT 1
                             FROM   dbo.BillIndex
                             WHERE  BillCode = REPLACE(a1.BillCode, '366ec_',
                                                       '366ec_ZS_')
                                    AND ifcheck = 't'
                                    AND BillType = 139 )
                    OR NOT EXISTS ( SELECT  1
                                    FROM    dbo.BillIndex
                                    WHERE   BillCode = REPLACE(a1.BillCode,
                                                              '366ec_',
                                                              '366ec_ZS_')
                                            AND BillType = 139 )
                  )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + REPLACE(a1.billcode, '''', '''''') + ''' or billnumid=''' + REPLACE(a1.billcode, '''', '''''') + ''';
delete from [EcShopSyncOrder] where orderid=''' + REPLACE(a1.billcode, '''', '''''')
                  + ''' or orderid=''' + REPLACE(REPLACE(a1.billcode, '366ec_',
                                                 '366ec_ZS_'), '''', '''''') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + REPLACE(a1.billcode, '''', '''''') + ''',''' + CAST(a1.BillNumberId AS VARCHAR) + ''');'
        END AS tempSQL
FROM    billindex a1
        LEFT JOIN salebill b1 ON a1.billnumberid = b1.billnumberid
        left join EcShopSyncOrderTemp e1 on e1.orderid=a1.billcode and e1.billnumid=a1.billnumberid
WHERE   a1.ifcheck = 't'
        AND a1.ktypeid IS NOT NULL
        AND a1.billtype = 11
        AND a1.billcode IN ( SELECT DISTINCT
                                    orderid
                             FROM   [EcShopSyncOrder] )
        AND e1.orderid is null
        AND ( a1.billcode LIKE '%366ec_%'
              OR a1.Comment LIKE '%366ec_%'
            )
";
            }

            // UNION removes rows that are identical across both halves, including identical lines
            // within a single bill.
            var DT = db.GetDataTable(sqlstr);
            // A null or empty result returns null, so callers test for null rather than for zero
            // rows.
            if (null == DT || DT.Rows.Count == 0) { return null; }
            else
            {
                // The added column is untyped text. Only the first row receives a value; every
                // other row keeps DBNull in it.
                DT.Columns.Add("OrderStatusSQL");
                // This fixed text is stored on the first row only and is not executed by this
                // method.
                DT.Rows[0]["OrderStatusSQL"] = "select 1 from ";
                return DT;
            }
        }
    }
}
