/*
 * Writes online-shop orders into the ERP database as bills and returns an XML report with one
 * status entry per order. ImportOrder picks the target from the shop setting softordertype. A
 * value of "1" writes an order header to OrderIndex with its lines in OrderBill. Any other value
 * hands the list to InsertOrderChuKuDan_ERPA861, which writes a draft header to BillIndex with its
 * lines in SaleBill. Both paths skip bill codes that already exist, resolve customer, employee and
 * warehouse codes with shop defaults as the fallback, and write each new order in its own
 * transaction that is rolled back when any step fails. The status values used are 1 for written or
 * already present, 2 for a failed line, 5 for a header or unexpected error, and 6 for an order
 * with no lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011V61
{
    /// <summary>
    /// Order importer for this ERP variant, derived from Base.BaseOrder. It calls InterruptOrders,
    /// SubOrderCommentLength, GetOrderitemsComment and InsertOrderZengSongDan_ERP, which are not
    /// declared in this class. Both import paths share the same per-order skeleton: duplicate
    /// check, transaction, code resolution, header insert, header id read-back, line inserts, then
    /// commit or rollback.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        #region "导入ERP"

        /// <summary>
        /// Imports the orders in pq for shop si and returns an XML document with an OrderId and
        /// Status entry for each order it handles itself. The bill code of every order is source
        /// followed by the order id, so source must be the same prefix on every call for the
        /// duplicate check to find earlier imports. Parameters are bound with db.AddInParam just
        /// before the query that uses them, so the order of AddInParam calls and queries must stay
        /// together when this code is edited.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // A null handle is replaced by the ERP database from DatabaseContext, and that one
            // handle then serves every lookup, insert and transaction for all orders in the list.
            if (db == null) db = DatabaseContext.GetSoftDB();

            // The string "1" selects the order-bill path in this block. Any other value, including
            // null or empty, goes to the sale-bill path in the else branch at the end.
            if (si.softordertype == "1")
            {
                string sucOrders = "";
                int sucNum = 0;
                // Response templates. An order 1001 written without problems adds
                // <Order><OrderId>1001</OrderId><Status>1</Status></Order>, and all entries are
                // placed inside the Orders root when the method returns.
                string respXML = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string itemXML = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                System.Text.StringBuilder sbRst = new System.Text.StringBuilder();
                // The bill type comes from configuration for this shop. The same value is used for
                // the duplicate check, the header insert and the read-back of the new header id,
                // so those three queries stay consistent only while this one value is reused.
                string orderType = ECSyncFactory.GetConfig().GetVchType(si);
                // The loop iterates over whatever list InterruptOrders returns, not over the
                // caller's list directly.
                pq = InterruptOrders(pq);
                foreach (OrderInfo od in pq) //循环每个订单，单个订单处理
                {
                    // Orders of type "rede" are handled by InsertOrderZengSongDan_ERP. Its
                    // returned text is appended unchanged into the response body, and no status
                    // entry is added for that order by this loop.
                    if (od.OrderType.ToString() == "rede")
                    {
                        sbRst.Append(InsertOrderZengSongDan_ERP(db, od, si, source));
                        continue;
                    }

                    // Defaults to "1" and keeps that value for an order that is already in
                    // OrderIndex and for one whose header and lines are all written.
                    string status = "1";//订单同步状态
                    // Records whether BeginTransaction has run for this order, so the catch block
                    // only rolls back a transaction that was actually opened. An exception from
                    // the duplicate-check query, for example, happens before any transaction
                    // exists.
                    bool inTransaction = false;
                    try
                    {
                        // Counts failed lines for this one order: unknown products, failed line
                        // inserts and failed success records. Any count above zero rolls back the
                        // whole order.
                        int failTimes = 0;
                        // Duplicate check on the composed bill code. With source "TB" and order id
                        // "1001" the lookup is for billcode "TB1001" with the configured bill
                        // type.
                        db.AddInParam("billcode", source + od.OrderID);
                        db.AddInParam("BillType", orderType);
                        DataTable dtOrderInfo = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                        // The bill is written only when no row matches. Otherwise the order is
                        // left untouched and reported with status "1".
                        if (dtOrderInfo == null || dtOrderInfo.Rows.Count == 0)
                        {
                            bool issuc = false;
                            // The transaction starts after the duplicate check. The period lookup,
                            // header insert, read-back and every line insert that follow run
                            // inside it, so a rollback removes all of them together.
                            db.BeginTransaction();
                            inTransaction = true;

                            // The accounting period is read through the same handle, inside the
                            // open transaction.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;

                            string userid = "";//客户代码
                            // Customer resolution: an empty member code uses the shop default
                            // BtypeID. A code that does not match any ERP customer also falls back
                            // to the shop default instead of failing the order.
                            if (ValidationHelper.IsNullOrEmpty(od.MemberCode.ToString()))
                            {
                                userid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo bti = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, od.MemberCode.ToString());
                                if (bti == null)
                                {
                                    userid = si.BtypeID;
                                }
                                else
                                {
                                    userid = bti.BtypeID;
                                }
                            }

                            string etypeid = "";//经手人代码
                            // Employee resolution works the same way: an empty code or a code with
                            // no matching ERP employee gives the shop default EtypeID.
                            if (ValidationHelper.IsNullOrEmpty(od.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo ei = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, od.Employee.ToString());
                                if (ei == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = ei.EtypeID;
                                }
                            }

                            string Ktypeid = "";//仓库代码
                            // Warehouse resolution also falls back to the shop default KtypeID
                            // when the order has no warehouse code or the code is not found.
                            if (ValidationHelper.IsNullOrEmpty(od.KUserCode.ToString()))
                            {
                                Ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo ki = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, od.KUserCode.ToString());
                                if (ki == null)
                                {
                                    Ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    Ktypeid = ki.KtypeID;
                                }
                            }

                            // Header parameters. BillDate is the order's creation date formatted
                            // as yyyy-MM-dd, while ReachDate further down is today's date.
                            db.AddInParam("BillCode", source + od.OrderID);
                            db.AddInParam("BillDate", od.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", orderType);
                            // The buyer memo goes to the Explain column through
                            // SubOrderCommentLength with a limit argument of 250.
                            db.AddInParam("Explain", SubOrderCommentLength(od.BuyerMemo, 250));

                            //订单主息备注信息
                            string mycom = "gallelia:";
                            // The header comment starts with a fixed prefix. Each shop flag equal
                            // to "1" then appends one labelled field followed by a space. For
                            // example, with only the payment-name and order-number flags set, the
                            // result is the prefix, then the payment label and PayName, then the
                            // order-number label and OrderID, each field ending in a space.
                            if (si.payname == "1")
                            {
                                mycom += "付款方式：" + od.PayName + " ";
                            }
                            if (si.orderno == "1")
                            {
                                mycom += "订单号：" + od.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                mycom += "收货人：" + od.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                mycom += "手机：" + od.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                mycom += "电话：" + od.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                mycom += "收货地址：" + od.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                mycom += "配送方式：" + od.DlyName + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                mycom += "物流配送费：" + od.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                mycom += "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                mycom += "经手人：" + od.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                mycom += "运单号：" + od.TravelNo + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(mycom))
                            {
                                mycom = "网店销售订货单:给【" + od.AddName + "】,"
                                             + "【电话：" + od.AddMobile + " " + od.AddTel + "】" + ",配送方式：" + od.DlyName + ",物流配送费：" + od.DlyFee;
                            }
                            // The length limit is applied first and the points-redemption tag is
                            // appended afterwards, so the tag is kept even when the limited text
                            // is already at the 250 limit.
                            mycom = SubOrderCommentLength(mycom, 250);
                            // A buyer memo that mentions points redemption (积分换购) marks the header
                            // comment with the same tag in brackets.
                            if (od.BuyerMemo.Contains("积分换购"))
                            {
                                mycom += "【积分换购】";
                            }
                            db.AddInParam("Comment", mycom);
                            db.AddInParam("BtypeId", userid);
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", Ktypeid);//仓库代码
                            db.AddInParam("STypeID", stypeid);
                            // The header is inserted unchecked (Checked "0") and not as a red-word
                            // reversal (RedWord "0"). The resolved employee is also stored as
                            // Checke.
                            db.AddInParam("Checked", "0");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dtypeid);
                            db.AddInParam("ReachDate", System.DateTime.Now.ToString("yyyy-MM-dd"));
                            // The TEL column receives the delivery method name DlyName, not a
                            // phone number.
                            db.AddInParam("TEL", od.DlyName);
                            db.AddInParam("Checke", etypeid);
                            db.AddInParam("PackWay", "");
                            // The header tax is the shop's importordertax string, or "0" when that
                            // setting is null or empty.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);

                            db.AddInParam("BillStatus", 0);
                            db.AddInParam("GoodsNumber", "");
                            db.AddInParam("etypeid2", "");
                            db.AddInParam("WayMode", "");
                            db.AddInParam("WayBillCode", od.TravelNo);
                            // TotalMoney starts as the order's FinalFee. It is replaced later by
                            // the sum of the tax-inclusive line totals, but only when every line
                            // succeeds.
                            db.AddInParam("TotalMoney", od.FinalFee);
                            db.AddInParam("TotalQty", od.ItemsQty);
                            db.AddInParam("CustomerTotal", 0);
                            string sc = "INSERT INTO [OrderIndex] \r\n                                                          ([btypeid],\r\n                                                          [etypeid],\r\n                                                          [ktypeid],\r\n                                                          [BillDate],\r\n                                                          [Billcode],\r\n                                                          [billtype],\r\n                                                          [totalmoney],\r\n                                                          [totalqty],\r\n                                                          [period],\r\n                                                          [checked],\r\n                                                          [redWord],\r\n                                                          [comment],\r\n                                                          [explain],\r\n                                                          [reachDate],\r\n                                                          [Checke],\r\n                                                          [Tax],\r\n                                                          [BillStatus],\r\n                                                          [etypeid2],\r\n                                                          [WayMode],\r\n                                                          [WayBillCode],\r\n                                                          [GoodsNumber],\r\n                                                          [PackWay],\r\n                                                          [TEL],\r\n                                                          [DtypeId],\r\n                                                          STypeID,\r\n                                                          CustomerTotal\r\n                                                        ) \r\n                                                        VALUES \r\n                                                         (@btypeid,\r\n                                                          @etypeid,\r\n                                                          @ktypeid,\r\n                                                          @BillDate,\r\n                                                          @Billcode,\r\n                                                          @billtype,\r\n                                                          @totalmoney,\r\n                                                          @totalqty,\r\n                                                          @period,\r\n                                                          @checked,\r\n                                                          @redWord,\r\n                                                          @comment,\r\n                                                          @explain,\r\n                                                          @ReachDate,\r\n                                                          @Checke,\r\n                                                          @Tax,\r\n                                                          @BillStatus,\r\n                                                          @etypeid2,\r\n                                                          @WayMode,\r\n                                                          @WayBillCode,\r\n                                                          @GoodsNumber,\r\n                                                          @PackWay,\r\n                                                          @TEL,\r\n                                                          @DtypeId,\r\n                                                          @STypeID,\r\n                                                          @CustomerTotal\r\n                                                        )";

                            // ExecSQL reports success as a bool. False marks the order with status
                            // "5" and sends it to rollback, and no lines are written for it.
                            bool oIsSuc = db.ExecSQL(sc);

                            if (!oIsSuc)
                            {
                                status = "5";
                                issuc = true;
                            }
                            else
                            {
                                // The new header's billNumberId is read back by code and type,
                                // taking the highest id. The duplicate check has already ruled out
                                // an earlier row with the same code, so the match is the row just
                                // inserted in this transaction.
                                string billNumberId = "";
                                db.AddInParam("billcode", source + od.OrderID);
                                db.AddInParam("BillType", orderType);
                                DataTable dbilnum = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                // When the read-back finds nothing, the order is marked "5" for
                                // rollback. The line loop below still runs with an empty
                                // billNumberId, and a later line failure changes the status to
                                // "2".
                                if (dbilnum == null || dbilnum.Rows.Count == 0)
                                {
                                    status = "5";
                                    issuc = true;
                                }
                                else
                                {
                                    billNumberId = dbilnum.Rows[0]["billNumberId"].ToString();
                                }
                                List<OrderItemInfo> List_Oiit = od.OrderItems;
                                // An order without lines gets status "6" and is rolled back, so
                                // the header inserted above is removed as well.
                                if (List_Oiit == null || List_Oiit.Count == 0)
                                {
                                    status = "6";
                                    issuc = true;
                                }
                                else
                                {
                                    // myalltotal sums the tax-inclusive totals of the lines that
                                    // were inserted. fail collects the product numbers not found
                                    // in the ERP as a comma-separated list, for example "A1,B2".
                                    decimal myalltotal = 0;
                                    string fail = "";
                                    foreach (OrderItemInfo oii in List_Oiit) //循环每个订单商品
                                    {
                                        string ptypeid = "";
                                        // Each line is matched to an ERP product by its ProductNo.
                                        // A product that is not found counts as a failure, adds
                                        // its number to fail and skips the insert, and the loop
                                        // continues so that every missing code is collected.
                                        ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, oii.Goods.ProductNo);

                                        if (pi == null)//商品编码在系统不存在
                                        {
                                            failTimes++;
                                            fail += fail.Trim().Length == 0 ? oii.Goods.ProductNo : "," + oii.Goods.ProductNo;
                                            continue;
                                        }

                                        ptypeid = pi.ProductID.ToString();
                                        db.AddInParam("billNumberID", billNumberId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", oii.Qty);
                                        db.AddInParam("price", oii.Price);
                                        db.AddInParam("total", oii.Total);
                                        db.AddInParam("ReachQty", 0);
                                        // The line comment is the item memo cut to its first 100
                                        // characters, and a null memo becomes an empty string.
                                        db.AddInParam("Comment", oii.ItemMemo != null && oii.ItemMemo.Length > 100 ? oii.ItemMemo.Substring(0, 100) : oii.ItemMemo == null ? "" : oii.ItemMemo);
                                        db.AddInParam("Checked", 0);
                                        db.AddInParam("TeamNO1", "");
                                        db.AddInParam("PassQty", 0);
                                        db.AddInParam("IsUnit2", 0);
                                        // Discount 1 with DiscountPrice equal to the unit price
                                        // records the line with no line-level discount.
                                        db.AddInParam("Discount", 1);
                                        db.AddInParam("DiscountPrice", oii.Price);

                                        //计算含税值
                                        decimal _taxprice = 0;
                                        decimal _taxtotal = 0;

                                        // Tax rate choice: the order line's own rate is used
                                        // first. When it is null, empty, "0" or "0.00", the shop's
                                        // importordertax is used instead, and "0" is used when
                                        // that is also zero or empty.
                                        string _taxstr = oii.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(_taxstr) || _taxstr == "0" || _taxstr == "0.00")//订单中的税率为空
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                _taxstr = "0";
                                            }
                                            else
                                            {
                                                _taxstr = si.importordertax;
                                            }
                                        }
                                        // A zero rate stores the plain price and total as the
                                        // tax-inclusive values. The zero test is a string
                                        // comparison, so a text like "0.000" goes to the taxed
                                        // branch, which then adds nothing.
                                        if (ValidationHelper.IsNullOrEmpty(_taxstr) || _taxstr == "0" || _taxstr == "0.00")//没税，取原单价，金额
                                        {
                                            _taxprice = oii.Price;
                                            _taxtotal = oii.Total;
                                        }
                                        else//有税
                                        {
                                            // The rate is read as a percentage. Price 100 with
                                            // rate "13" gives 100 + 100*13/100 = 113, and a total
                                            // of 200 gives 226. Decimal.Parse throws on a
                                            // non-numeric rate, which lands in the catch block
                                            // with status "5" and a rollback.
                                            _taxprice = oii.Price + ((oii.Price * Decimal.Parse(_taxstr)) / 100);
                                            _taxtotal = oii.Total + ((oii.Total * Decimal.Parse(_taxstr)) / 100);
                                        }

                                        db.AddInParam("Tax", _taxstr);
                                        db.AddInParam("TaxPrice", _taxprice);
                                        db.AddInParam("TaxTotal", _taxtotal);
                                        db.AddInParam("SaleTotal", oii.Total);
                                        db.AddInParam("KTypeID", Ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("FromBillNumberID", 0);
                                        db.AddInParam("FromBillID", 0);
                                        db.AddInParam("ReachTotal", 0);
                                        db.AddInParam("ReachTaxTotal", 0);

                                        // Inserts one line into OrderBill under the header id. A
                                        // false result counts as a failure and skips both the
                                        // running total and the success record for that line.
                                        bool sj = db.ExecSQL("insert into OrderBill(\r\n                                                                billNumberID,\r\n                                                                ptypeid,\r\n                                                                qty,\r\n                                                                price,\r\n                                                                total,\r\n                                                                ReachQty,\r\n                                                                Comment,\r\n                                                                Checked,\r\n                                                                TeamNO1,\r\n                                                                PassQty,\r\n                                                                IsUnit2,\r\n                                                                Discount,\r\n                                                                DiscountPrice,\r\n                                                                TaxPrice,\r\n                                                                TaxTotal,\r\n                                                                SaleTotal,\r\n                                                                Tax,\r\n                                                                KTypeID,\r\n                                                                Stypeid,\r\n                                                                FromBillNumberID,\r\n                                                                FromBillID,\r\n                                                                ReachTotal,\r\n                                                                ReachTaxTotal \r\n                                                                )\r\n                                                                values(\r\n                                                                @billNumberID,\r\n                                                                @ptypeid,\r\n                                                                @qty,\r\n                                                                @price,\r\n                                                                @total,\r\n                                                                @ReachQty,\r\n                                                                @Comment,\r\n                                                                @Checked,\r\n                                                                @TeamNO1,\r\n                                                                @PassQty,\r\n                                                                @IsUnit2,\r\n                                                                @Discount,\r\n                                                                @DiscountPrice,\r\n                                                                @TaxPrice,\r\n                                                                @TaxTotal,\r\n                                                                @SaleTotal,\r\n                                                                @Tax,\r\n                                                                @KTypeID,\r\n                                                                @Stypeid,\r\n                                                                @FromBillNumberID,\r\n                                                                @FromBillID,\r\n                                                                @ReachTotal,\r\n                                                                @ReachTaxTotal \r\n                                                                )");
                                        if (!sj)
                                        {
                                            failTimes++;
                                            continue;
                                        }
                                        else
                                        {
                                            myalltotal += _taxtotal;//累计商品金额
                                        }


                                        // Each inserted line is recorded through
                                        // InsertIntoSucOrders with the bill code, goods id,
                                        // product id and app key on the same db handle. A false
                                        // result counts as a failure. sucNum grows only while this
                                        // order has had no earlier failure.
                                        if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + od.OrderID, oii.Goods.GoodsID.ToString(), oii.Goods.ProductID.ToString(), si.AppKey))//插入成功
                                        {
                                            if (failTimes <= 0)
                                            {
                                                sucNum++;
                                            }
                                        }
                                        else
                                        {
                                            failTimes++;
                                            continue;
                                        }

                                    }

                                    // Any failed line marks the whole order "2" and rolls it back.
                                    // Missing product codes are also reported through
                                    // InsertIntoNotSucOrders with the order id, app key, a message
                                    // listing the codes and the creation time. Unlike
                                    // InsertIntoSucOrders, that call is not given db.
                                    if (failTimes > 0)
                                    {
                                        status = "2";
                                        issuc = true;
                                        if (fail.Trim().Length > 0) //商品编码不存在
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(od.OrderID, "", "", si.AppKey, "商品编码为：" + fail + "的商品在管家婆软件里不存在", od.CreateTime.ToString());

                                    }
                                    else
                                    {
                                        // With every line written, the header TotalMoney is
                                        // replaced by the tax-inclusive line sum. Two lines
                                        // totalling 100 and 50 at rate 13 store 113 + 56.5 = 169.5
                                        // instead of the order's FinalFee.
                                        db.AddInParam("_alltotal", myalltotal);
                                        db.AddInParam("billNumberId", billNumberId);
                                        db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                    }
                                }
                            }

                            // issuc is true when any step above marked the order as failed. In
                            // that case the whole transaction is rolled back. Otherwise the
                            // header, lines and success records are committed together.
                            if (issuc)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            sucOrders += od.OrderID + ",";
                        }
                        else
                        {
                            sucOrders += od.OrderID + ",";
                        }

                    }
                    catch (Exception ex)
                    {
                        // Rolls back only when this order opened a transaction. The exception
                        // message is logged as an error and the order is reported with status "5".
                        if (inTransaction)
                        {
                            db.RollbackTransaction();
                        }
                        ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);

                        status = "5";//其他错误
                    }
                    // Every order that is not of type "rede" gets exactly one entry here, whether
                    // it was written, skipped as a duplicate or failed.
                    sbRst.AppendFormat(itemXML, od.OrderID, status);
                }
                return string.Format(respXML, sbRst.ToString());
            }
            else
            {
                // Every softordertype other than "1" sends the whole list to the sale-bill path,
                // which returns its own complete XML report.
                return InsertOrderChuKuDan_ERPA861(db, pq, si, source);
            }
        }
        /// <summary>
        /// Sale-bill version of the import. Per order it checks BillIndex for the code, then writes
        /// a draft header to BillIndex and one SaleBill row per line inside a transaction, and it
        /// returns the same XML status report as ImportOrder. It differs from the order path in
        /// three ways: the header totals add promotion and coupon amounts back to FinalFee, line
        /// comments come from GetOrderitemsComment, and the header total is not rewritten after the
        /// lines are inserted.
        /// </summary>
        protected string InsertOrderChuKuDan_ERPA861(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // A null handle is replaced by the ERP database from DatabaseContext, as in
            // ImportOrder.
            if (db == null) db = DatabaseContext.GetSoftDB();

            string sucOrders = "";
            int sucNum = 0;
            string respXML = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string itemXML = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            System.Text.StringBuilder sbRst = new System.Text.StringBuilder();
            string orderType = ECSyncFactory.GetConfig().GetVchType(si);
            // As in ImportOrder, iteration runs over the list that InterruptOrders returns.
            pq = InterruptOrders(pq);
            foreach (OrderInfo od in pq) //循环每个订单，单个订单处理
            {
                // Orders of type "rede" are routed to InsertOrderZengSongDan_ERP here too, and its
                // text is appended without a separate status entry.
                if (od.OrderType.ToString() == "rede")
                {
                    sbRst.Append(InsertOrderZengSongDan_ERP(db, od, si, source));
                    continue;
                }

                string status = "1";//订单同步状态
                bool inTransaction = false;
                try
                {
                    int failTimes = 0;
                    db.AddInParam("billcode", source + od.OrderID);
                    db.AddInParam("BillType", orderType);
                    // Duplicate detection for this path looks in BillIndex, so an order already
                    // imported into OrderIndex by the other path is not treated as a duplicate
                    // here.
                    DataTable dtOrderInfo = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dtOrderInfo == null || dtOrderInfo.Rows.Count == 0)
                    {
                        bool issuc = false;
                        // The transaction wraps the period lookup, the header, every SaleBill row
                        // and the success records, so a rollback removes the order completely.
                        db.BeginTransaction();
                        inTransaction = true;

                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;

                        string userid = "";//客户代码
                        // Customer, employee and warehouse codes fall back to the shop defaults
                        // when they are empty or not found in the ERP, exactly as in ImportOrder.
                        if (ValidationHelper.IsNullOrEmpty(od.MemberCode.ToString()))
                        {
                            userid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo bti = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, od.MemberCode.ToString());
                            if (bti == null)
                            {
                                userid = si.BtypeID;
                            }
                            else
                            {
                                userid = bti.BtypeID;
                            }
                        }

                        string etypeid = "";//经手人代码
                        if (ValidationHelper.IsNullOrEmpty(od.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo ei = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, od.Employee.ToString());
                            if (ei == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = ei.EtypeID;
                            }
                        }

                        string Ktypeid = "";//仓库代码
                        if (ValidationHelper.IsNullOrEmpty(od.KUserCode.ToString()))
                        {
                            Ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ki = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, od.KUserCode.ToString());
                            if (ki == null)
                            {
                                Ktypeid = si.KtypeID;
                            }
                            else
                            {
                                Ktypeid = ki.KtypeID;
                            }
                        }

                        db.AddInParam("BillCode", source + od.OrderID);
                        db.AddInParam("BillDate", od.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", orderType);
                        db.AddInParam("Explain", SubOrderCommentLength(od.BuyerMemo, 250));

                        //订单主息备注信息
                        string mycom = "gallelia:";
                        // The header comment is built from the same shop flags and in the same
                        // order as in ImportOrder.
                        if (si.payname == "1")
                        {
                            mycom += "付款方式：" + od.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            mycom += "订单号：" + od.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            mycom += "收货人：" + od.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            mycom += "手机：" + od.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            mycom += "电话：" + od.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            mycom += "收货地址：" + od.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            mycom += "配送方式：" + od.DlyName + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            mycom += "物流配送费：" + od.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            mycom += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            mycom += "经手人：" + od.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            mycom += "运单号：" + od.TravelNo + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(mycom))
                        {
                            mycom = "网店销售订货单:给【" + od.AddName + "】,"
                                          + "【电话：" + od.AddMobile + " " + od.AddTel + "】" + ",配送方式：" + od.DlyName + ",物流配送费：" + od.DlyFee;
                        }
                        // The limit of 250 is applied before the points-redemption tag is
                        // appended, so the tag is kept.
                        mycom = SubOrderCommentLength(mycom, 250);
                        if (od.BuyerMemo.Contains("积分换购"))
                        {
                            mycom += "【积分换购】";
                        }
                        db.AddInParam("Comment", mycom);
                        db.AddInParam("BtypeId", userid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", Ktypeid);//仓库代码

                        db.AddInParam("STypeID", stypeid);
                        // Checke is a fixed literal here rather than the resolved employee used in
                        // the order path.
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);

                        // The header is inserted as a draft (draft true).
                        db.AddInParam("draft", true);
                        db.AddInParam("TEL", od.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);

                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", od.TravelNo);
                        // The header totals add the discounts back onto the paid amount. FinalFee
                        // 90 with PmtFee 5 and CouponFaceValue 5 gives totalmoney and totalinmoney
                        // 100 and preferencemoney 10.
                        db.AddInParam("totalmoney", od.FinalFee + od.PmtFee + od.CouponFaceValue);
                        db.AddInParam("totalinmoney", od.FinalFee + od.PmtFee + od.CouponFaceValue);
                        db.AddInParam("preferencemoney", od.PmtFee + od.CouponFaceValue);
                        db.AddInParam("totalqty", od.ItemsQty);

                        // Header fields with no source in the order are bound to fixed values or
                        // empty strings. The SQL below also writes alertday and atypeid as
                        // literals instead of parameters.
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        db.AddInParam("Audit_explain", "");
                        string sc = "INSERT INTO [BillIndex] \r\n                                                          ([btypeid],\r\n                                                          [etypeid],\r\n                                                          [ktypeid],\r\n                                                          [BillDate],\r\n                                                          [Billcode],\r\n                                                          [billtype],\r\n                                                          [totalmoney],\r\n                                                          [totalinmoney],\r\n                                                          [totalqty],\r\n                                                          [period],\r\n                                                          [Checke],\r\n                                                          [RedWord],\r\n                                                          [comment],\r\n                                                          [explain],\r\n                                                          [Tax],\r\n                                                          [OrderId],\r\n                                                          [waybillcode],\r\n                                                          [TEL],\r\n                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,IfAudit,Assessor,Audit_explain,alertday,atypeid,draft,preferencemoney\r\n                                                        ) \r\n                                                        VALUES \r\n                                                         (@btypeid,\r\n                                                          @etypeid,\r\n                                                          @ktypeid,\r\n                                                          @BillDate,\r\n                                                          @Billcode,\r\n                                                          @billtype,\r\n                                                          @totalmoney,\r\n                                                          @totalinmoney,\r\n                                                          @totalqty,\r\n                                                          @period,\r\n                                                          @Checke,\r\n                                                          @RedWord,\r\n                                                          @Comment,\r\n                                                          @explain,\r\n                                                          @Tax,\r\n                                                          @OrderId,\r\n                                                          @WayBillCode,\r\n                                                          @TEL,\r\n                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@IfAudit,@Assessor,@Audit_explain,9999,'',@draft,@preferencemoney\r\n                                                        )";

                        // A false result from the header insert marks the order "5" and it is
                        // rolled back without writing any lines.
                        bool oIsSuc = db.ExecSQL(sc);


                        if (!oIsSuc)
                        {
                            status = "5";
                            issuc = true;
                        }
                        else
                        {
                            string billNumberId = "";
                            db.AddInParam("billcode", source + od.OrderID);
                            db.AddInParam("BillType", orderType);
                            // Reads back the new header's id from BillIndex by code and type,
                            // taking the highest billNumberId. The lines below are tied to that
                            // value.
                            DataTable dbilnum = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dbilnum == null || dbilnum.Rows.Count == 0)
                            {
                                status = "5";
                                issuc = true;
                            }
                            else
                            {
                                billNumberId = dbilnum.Rows[0]["billNumberId"].ToString();
                            }
                            List<OrderItemInfo> List_Oiit = od.OrderItems;
                            // An order with no lines is marked "6" and rolled back, which removes
                            // its header too.
                            if (List_Oiit == null || List_Oiit.Count == 0)
                            {
                                status = "6";
                                issuc = true;
                            }
                            else
                            {
                                decimal myalltotal = 0;
                                string fail = "";
                                string oitemcomment = "";
                                foreach (OrderItemInfo oii in List_Oiit) //循环每个订单商品
                                {
                                    string ptypeid = "";
                                    //商品是否存在
                                    ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, oii.Goods.ProductNo);
                                    // An unknown product code is counted as a failure and added to
                                    // fail, and the loop moves on so that every missing code is
                                    // collected before the order is rolled back.
                                    if (pi == null)//商品编码在系统不存在
                                    {
                                        failTimes++;
                                        fail += fail.Trim().Length == 0 ? oii.Goods.ProductNo : "," + oii.Goods.ProductNo;
                                        continue;
                                    }
                                    ptypeid = pi.ProductID.ToString();
                                    db.AddInParam("billNumberID", billNumberId);
                                    db.AddInParam("ptypeid", ptypeid);
                                    db.AddInParam("qty", oii.Qty);
                                    // The unit price is stored both as SalePrice and as
                                    // DiscountPrice with discount 1, so no line-level discount is
                                    // recorded.
                                    db.AddInParam("SalePrice", oii.Price);
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("DiscountPrice", oii.Price);
                                    db.AddInParam("costprice", 0);
                                    db.AddInParam("goodsno", 0);
                                    db.AddInParam("total", oii.Total);

                                    //计算含税值
                                    decimal _taxprice = 0;
                                    decimal _taxtotal = 0;

                                    string _taxstr = oii.Tax;
                                    // The line tax rate falls back to the shop's importordertax,
                                    // then to "0", with the same string tests as in ImportOrder.
                                    if (ValidationHelper.IsNullOrEmpty(_taxstr) || _taxstr == "0" || _taxstr == "0.00")
                                    {
                                        if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                        {
                                            _taxstr = "0";
                                        }
                                        else
                                        {
                                            _taxstr = si.importordertax;
                                        }
                                    }
                                    if (ValidationHelper.IsNullOrEmpty(_taxstr) || _taxstr == "0" || _taxstr == "0.00")//没税，取原单价，金额
                                    {
                                        _taxprice = oii.Price;
                                        _taxtotal = oii.Total;
                                    }
                                    else//有税
                                    {
                                        // Percentage tax as in ImportOrder: price 50 at rate "6"
                                        // gives a TaxPrice of 53. A non-numeric rate throws, which
                                        // ends in status "5" and a rollback.
                                        _taxprice = oii.Price + ((oii.Price * Decimal.Parse(_taxstr)) / 100);
                                        _taxtotal = oii.Total + ((oii.Total * Decimal.Parse(_taxstr)) / 100);
                                    }

                                    db.AddInParam("Tax", _taxstr);
                                    db.AddInParam("TaxPrice", _taxprice);
                                    db.AddInParam("TaxTotal", _taxtotal);
                                    // The line comment comes from GetOrderitemsComment, not from
                                    // the 100-character memo cut used in the order path.
                                    oitemcomment = GetOrderitemsComment(oii);
                                    db.AddInParam("Comment", oitemcomment);
                                    // OrderID, GoodsOrder and GoodsCostPrice are bound to -1, and
                                    // the other cost fields are bound to 0.
                                    db.AddInParam("OrderID", -1);
                                    db.AddInParam("IsUnit2", 0);
                                    db.AddInParam("InputCostPrice", 0);
                                    db.AddInParam("GoodsOrder", -1);
                                    db.AddInParam("BackQty", 0);
                                    db.AddInParam("GoodsCostPrice", -1);
                                    db.AddInParam("GoodsCostTotal", 0);
                                    db.AddInParam("SaleTotal", oii.Total);
                                    db.AddInParam("KTypeID", Ktypeid);
                                    db.AddInParam("Stypeid", stypeid);
                                    // OutFactoryDate is bound as the current DateTime value, not
                                    // as a formatted date string.
                                    db.AddInParam("OutFactoryDate", System.DateTime.Now);

                                    // Inserts one SaleBill line under the header id. A false
                                    // result counts as a failure and skips the success record for
                                    // that line.
                                    bool sj = db.ExecSQL("insert into SaleBill(\r\n                                                                billNumberID,\r\n                                                                ptypeid,\r\n                                                                qty,\r\n                                                                SalePrice,\r\n                                                                Discount,\r\n                                                                DiscountPrice,\r\n                                                                costprice,\r\n                                                                total,\r\n                                                                TaxPrice,\r\n                                                                TaxTotal,\r\n                                                                Comment,\r\n                                                                OrderID,\r\n                                                                IsUnit2,\r\n                                                                InputCostPrice,\r\n                                                                GoodsOrder,\r\n                                                                BackQty,\r\n                                                                GoodsCostPrice,\r\n                                                                GoodsCostTotal,\r\n                                                                SaleTotal,\r\n                                                                Tax,\r\n                                                                KTypeID,\r\n                                                                Stypeid,\r\n                                                                OutFactoryDate\r\n                                                                )\r\n                                                                values(\r\n                                                                @billNumberID,\r\n                                                                @ptypeid,\r\n                                                                @qty,\r\n                                                                @SalePrice,\r\n                                                                @Discount,\r\n                                                                @DiscountPrice,\r\n                                                                @costprice,\r\n                                                                @total,\r\n                                                                @TaxPrice,\r\n                                                                @TaxTotal,\r\n                                                                @Comment,\r\n                                                                @OrderID,\r\n                                                                @IsUnit2,\r\n                                                                @InputCostPrice,\r\n                                                                @GoodsOrder,\r\n                                                                @BackQty,\r\n                                                                @GoodsCostPrice,\r\n                                                                @GoodsCostTotal,\r\n                                                                @SaleTotal,\r\n                                                                @Tax,\r\n                                                                @KTypeID,\r\n                                                                @Stypeid,\r\n                                                                @OutFactoryDate\r\n                                                                )");
                                    if (!sj)
                                    {
                                        failTimes++;
                                        continue;
                                    }
                                    else
                                    {
                                        myalltotal += _taxtotal;//累加商品金额
                                    }


                                    // Successful lines are recorded through InsertIntoSucOrders on
                                    // the same handle, inside the transaction. A false result
                                    // counts as a failure, and sucNum grows only while the order
                                    // has had no earlier failure.
                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + od.OrderID, oii.Goods.GoodsID.ToString(), oii.Goods.ProductID.ToString(), si.AppKey))//插入成功
                                    {
                                        if (failTimes <= 0)
                                        {
                                            sucNum++;
                                        }
                                    }
                                    else
                                    {
                                        failTimes++;
                                        continue;
                                    }

                                }

                                // Any failed line marks the order "2" and rolls it back. Unknown
                                // product codes are reported through InsertIntoNotSucOrders, which
                                // is not given db.
                                if (failTimes > 0)
                                {
                                    status = "2";
                                    issuc = true;
                                    if (fail.Trim().Length > 0) //商品编码不存在
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(od.OrderID, "", "", si.AppKey, "商品编码为：" + fail + "的商品在管家婆软件里不存在", od.CreateTime.ToString());
                                }
                            }
                        }
                        // A failure flag rolls back the header and all lines. Otherwise everything
                        // is committed together, and the header totals stay as computed from the
                        // order fees.
                        if (issuc)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        sucOrders += od.OrderID + ",";
                    }
                    else
                    {
                        sucOrders += od.OrderID + ",";
                    }

                }
                catch (Exception ex)
                {
                    // The catch block rolls back only a transaction that was opened, logs the
                    // message as an error and reports status "5".
                    if (inTransaction)
                    {
                        db.RollbackTransaction();
                    }
                    ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);

                    status = "5";//其他错误
                }
                // One status entry is written for each order that is not of type "rede", whatever
                // the outcome.
                sbRst.AppendFormat(itemXML, od.OrderID, status);
            }
            return string.Format(respXML, sbRst.ToString());
        }
        #endregion
    }
}
