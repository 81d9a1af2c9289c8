/*
 * Writes web-shop orders into the accounting database, with one database transaction for each
 * order. ImportTuiHuodanOrder writes returns as BillIndex headers with saleBackBill lines and
 * returns the list of committed RIDs. ImportOrder uses the shop's softordertype to choose the
 * target. It writes either OrderIndex headers with OrderBill lines itself, or hands the list to
 * InsertOrderChuKuDan_V360, which writes BillIndex headers with SaleBill lines; both return an XML
 * document with a status for each order. Every path follows the same steps: check for an existing
 * bill with the same code and type, begin a transaction, resolve ids, insert the header, read back
 * its billNumberId, then insert the lines. A failure on any line rolls back the whole order.
 * Parameters are staged on the shared db object with AddInParam just before the statement that
 * reads them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_60
{
    /// <summary>
    /// Order importer built on BaseOrder. It relies on the base class for SubOrderCommentLength,
    /// InterruptOrders, GetOrderitemsComment and InsertOrderZengSongDan_ERP, and on ECSyncFactory
    /// for period, id and product lookups against the same db object.
    /// </summary>
    public class Order : Base.BaseOrder
    {

        /// <summary>
        /// Accepts the charge log list and returns an empty string without reading the list, the
        /// shop or the database.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            return "";
        }

        /// <summary>
        /// Imports return orders as bills of type 45 into BillIndex with lines in saleBackBill, one
        /// transaction per order. It returns the RIDs that were committed, comma-separated with the
        /// trailing comma removed, and this includes orders skipped as already imported. An order
        /// that is rolled back, or whose processing throws, is left out of the result.
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> li, ShopInfo si)
        {
            // A null db is replaced with the database from DatabaseContext.GetSoftDB before the
            // loop. Every duplicate check, insert, lookup and transaction call below then goes
            // through that one object.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int backs = 0;
            string retStr = "";
            // The type code is used three times: in the duplicate check, in the header insert and
            // in the billNumberId lookup. All three must agree, or already-imported returns stop
            // being detected and the lookup after the insert finds nothing.
            string billTypeNum = "45";
            foreach (OrderInfo order in li)
            {
                // tranOpen turns true only after BeginTransaction, so the catch block rolls back
                // only when a transaction was actually started. If an exception is thrown during
                // the duplicate check, there is nothing to undo; the order is logged and left out
                // of the result.
                bool tranOpen = false;
                try
                {
                    int updateIndexStep = 0;

                    // The bill code is built as "galleliaTH_" + OrderID + "_" + RID, so order 1001
                    // with RID 7 becomes "galleliaTH_1001_7". The same expression is rebuilt
                    // further down for the header insert, the billNumberId lookup and the success
                    // record, and all of these must stay identical.
                    db.AddInParam("billcode", "galleliaTH_" + order.OrderID + "_" + order.RID);
                    db.AddInParam("BillType", billTypeNum);
                    // The duplicate check runs before the transaction opens. A matching BillIndex
                    // row appends the RID and skips the order. A batch that is sent again
                    // therefore reports its returns as done without writing a second bill.
                    DataTable dtOrder = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dtOrder != null && dtOrder.Rows.Count != 0)
                    {
                        retStr += order.RID + ",";
                        continue;
                    }

                    // bolRollBack collects failures from the header insert, the id lookup and the
                    // line loop. The choice between commit and rollback is made once at the end,
                    // so a failure on any line also undoes the header that was already inserted.
                    bool bolRollBack = false;
                    db.BeginTransaction();
                    tranOpen = true;

                    // The accounting period is read through db after BeginTransaction, so the
                    // lookup runs on the object that now holds the open transaction.
                    string period = ECSyncFactory.GetConfig().GetPeriod(db);
                    string dtypeid = si.DtypeID;
                    string stypeid = si.StypeID;

                    // The unit id comes from the member code and falls back to the shop default
                    // twice. For example, an empty MemberCode gives si.BtypeID; a code such as
                    // "M001" with a matching record gives that record's BtypeID; a code with no
                    // matching record gives si.BtypeID again.
                    string btypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                    {
                        btypeid = si.BtypeID;
                    }
                    else
                    {
                        BtypeInfo binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                        if (binfo == null)
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            btypeid = binfo.BtypeID;
                        }
                    }
                    // The employee id follows the same two-step fallback, using the order's
                    // Employee code and si.EtypeID. An unknown employee code therefore does not
                    // stop the import.
                    string etypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                    {
                        etypeid = si.EtypeID;
                    }
                    else
                    {
                        EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                        if (einfo == null)
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            etypeid = einfo.EtypeID;
                        }
                    }
                    // The store id follows the same pattern, using KUserCode and si.KtypeID. The
                    // result goes to the header Ktypeid column; the item lines carry no store id
                    // of their own.
                    string ktypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                    {
                        ktypeid = si.KtypeID;
                    }
                    else
                    {
                        KtypeInfo kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                        if (kinfo == null)
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            ktypeid = kinfo.KtypeID;
                        }
                    }


                    db.AddInParam("BillCode", "galleliaTH_" + order.OrderID + "_" + order.RID);
                    db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                    db.AddInParam("BillType", billTypeNum);
                    // The buyer memo goes to the Explain column, cut to 250 characters by
                    // SubOrderCommentLength. It is kept apart from the configurable comment text
                    // built next.
                    db.AddInParam("Explain", SubOrderCommentLength(order.BuyerMemo, 250));
                    // The header comment always starts with "gallelia:". Each shop flag equal to
                    // "1" appends one labelled field followed by a space. The result is cut to 250
                    // characters when it is bound.
                    string ttmpstr = "gallelia:";
                    if (si.payname == "1")//付款方式
                    {
                        ttmpstr += "付款方式：" + order.PayName + " ";
                    }
                    if (si.orderno == "1")//订单号
                    {
                        ttmpstr += "订单号：" + order.OrderID + " ";
                    }
                    if (si.shouhuoren == "1")//收货人
                    {
                        ttmpstr += "收货人：" + order.AddName + " ";
                    }
                    if (si.shouhuorenmobile == "1")
                    {
                        ttmpstr += "手机：" + order.AddMobile + " ";
                    }
                    if (si.shouhuorentel == "1")
                    {
                        ttmpstr += "电话：" + order.AddTel + " ";
                    }
                    if (si.shouhuorenaddress == "1")
                    {
                        ttmpstr += "收货地址：" + order.AddAddr + " ";
                    }

                    if (si.peisong == "1")//配送方式
                    {
                        // The delivery name and the delivery time are joined with no separator.
                        // For example, "Express" and "14:00" give "配送方式：Express14:00 " in the
                        // comment.
                        ttmpstr += "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                    }
                    if (si.wuliufee == "1")
                    {
                        ttmpstr += "物流配送费：" + order.DlyFee + " ";
                    }
                    if (si.whichshop == "1")
                    {
                        ttmpstr += "来源店铺：" + si.ShopName + " ";
                    }

                    if (si.jingshouren == "1")
                    {
                        ttmpstr += "经手人：" + order.Employee + " ";
                    }
                    if (si.yundanhao == "1")
                    {
                        ttmpstr += "运单号：" + order.TravelNo + " ";
                    }
                    if (ValidationHelper.IsNullOrEmpty(ttmpstr))
                        ttmpstr = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                    db.AddInParam("Comment", SubOrderCommentLength(ttmpstr, 250));
                    db.AddInParam("BtypeId", btypeid);
                    db.AddInParam("EtypeId", etypeid);
                    db.AddInParam("Ktypeid", ktypeid);
                    // The values from here to atypeid are fixed for every return header: checker
                    // "00001", RedWord "0", draft true, ifcheck "f", OrderId 0 and zero inflow and
                    // member-charge amounts. Only the ids, date, codes, comment, totals and tax
                    // come from the order or the shop.
                    db.AddInParam("Checke", "00001");
                    db.AddInParam("Period", period);
                    db.AddInParam("RedWord", "0");
                    db.AddInParam("DtypeId", dtypeid);
                    db.AddInParam("draft", true);
                    // The TEL column receives the delivery method name from order.DlyName, not a
                    // phone number. Whatever reads this column will therefore see names such as
                    // the carrier.
                    db.AddInParam("TEL", order.DlyName);
                    db.AddInParam("PackWay", "");
                    // The header tax is the shop's importordertax, or "0" when that setting is
                    // null or empty. Each line works out its own rate below and may differ from
                    // this value.
                    db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                    db.AddInParam("OrderId", 0);
                    db.AddInParam("waybillcode", order.TravelNo);
                    // totalmoney starts as the order's FinalFee. If every line succeeds, the
                    // update after the loop replaces it with the sum of the lines' tax-inclusive
                    // totals, so the header finally reflects the lines that were written.
                    db.AddInParam("totalmoney", order.FinalFee);
                    db.AddInParam("totalinmoney", 0);
                    db.AddInParam("totalqty", order.ItemsQty);
                    db.AddInParam("ifcheck", "f");
                    db.AddInParam("ptypeid", "");
                    db.AddInParam("ktypeid2", "");
                    db.AddInParam("ktypeid3", "");
                    db.AddInParam("vipCZMoney", 0);
                    db.AddInParam("IfAudit", "");
                    db.AddInParam("Assessor", "");
                    db.AddInParam("Audit_explain", "");
                    db.AddInParam("atypeid", "0000100001");


                    // The header insert binds most columns by parameter but writes alertday as the
                    // literal 3. The column list and the parameter list must stay in the same
                    // order, since they are matched by position.
                    string strUpdate = @"INSERT INTO [BillIndex] 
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
                                                          [waybillcode],
                                                          [TEL],
                                                          [DtypeId],                                                      ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,IfAudit,Assessor,Audit_explain,draft,atypeid,alertday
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
                                                          @WayBillCode,
                                                          @TEL,
                                                          @DtypeId,                                          @ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@IfAudit,@Assessor,@Audit_explain,@draft,@atypeid,3
                                                        )";
                    // ExecSQL reports failure as false rather than by throwing. In that case the
                    // rollback flag is set and the else branch with all the line work is skipped.
                    bool updateret = db.ExecSQL(strUpdate);
                    if (!updateret)
                    {
                        bolRollBack = true;
                    }
                    else
                    {
                        string billnumberid = "";
                        db.AddInParam("billcode", "galleliaTH_" + order.OrderID + "_" + order.RID);
                        db.AddInParam("BillType", billTypeNum);
                        // Because the duplicate check found no row with this code and type, the
                        // largest billNumberId that matches is expected to be the header just
                        // inserted. The lines are linked to the header through this id.
                        DataTable dtBillNumberId = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                        // A missing id sets the rollback flag but does not stop the code. The item
                        // checks and inserts below still run with an empty billNumberID, and the
                        // transaction is rolled back at the end whatever their outcome.
                        if (dtBillNumberId == null || dtBillNumberId.Rows.Count == 0)
                        {
                            bolRollBack = true;
                        }
                        else
                        {
                            billnumberid = dtBillNumberId.Rows[0]["billNumberId"].ToString();
                        }

                        List<OrderItemInfo> orderitems = order.OrderItems;
                        // A return with a null or empty item list is always rolled back, so a
                        // header without lines is never committed.
                        if (orderitems == null || orderitems.Count == 0)
                        {
                            bolRollBack = true;
                        }
                        else
                        {
                            // _alltotal adds up TaxTotal only for lines that were inserted. It is
                            // written back to the header only when no line failed.
                            decimal _alltotal = 0;
                            foreach (OrderItemInfo oi in orderitems)
                            {
                                string ptypeid = "";
                                // The product is looked up by the web ProductNo. Its ProductID
                                // becomes the line's ptypeid, so a product missing from the
                                // accounting side cannot be written as a line.
                                ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                if (pinfo == null)
                                {
                                    // A missing product adds one failure and writes a not-success
                                    // record that names the product code and carries the date as
                                    // yyyy-MM-dd. The loop then goes on, so every missing product
                                    // in the return gets its own record before the order is rolled
                                    // back.
                                    updateIndexStep++;
                                    new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + oi.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", order.CreateTime.ToString("yyyy-MM-dd"));
                                    continue;
                                }
                                else
                                {
                                    ptypeid = pinfo.ProductID.ToString();
                                }

                                // Each line is written undiscounted: discount 1 and DiscountPrice
                                // equal to Price. Cost price and goods number are 0, and
                                // billNumberID ties the line to the header found above.
                                db.AddInParam("billNumberID", billnumberid);
                                db.AddInParam("ptypeid", ptypeid);
                                db.AddInParam("qty", oi.Qty);
                                db.AddInParam("SalePrice", oi.Price);
                                db.AddInParam("discount", 1);
                                db.AddInParam("DiscountPrice", oi.Price);
                                db.AddInParam("costprice", 0);
                                db.AddInParam("goodsno", 0);
                                db.AddInParam("total", oi.Total);
                                decimal taxprice = 0;
                                decimal tetal = 0;
                                // The line tax rate is chosen in two steps. An item rate that is
                                // null, empty, "0" or "0.00" is replaced by the shop's
                                // importordertax, unless that is also "0" or empty, which gives
                                // "0". For example, an item rate of "" with shop "13" becomes
                                // "13", while an item rate of "6" is kept whatever the shop
                                // setting.
                                string _ordertax = oi.Tax;
                                if (ValidationHelper.IsNullOrEmpty(_ordertax) || _ordertax == "0" || _ordertax == "0.00")
                                {
                                    if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                    {
                                        _ordertax = "0";
                                    }
                                    else
                                    {
                                        _ordertax = si.importordertax;
                                    }
                                }
                                // The rate is a percentage added on top of the amounts. For Price
                                // 10, Total 20 and rate "13", TaxPrice is 10 + 10*13/100 = 11.3
                                // and TaxTotal is 20 + 20*13/100 = 22.6. A rate that decimal.Parse
                                // cannot read throws, and the catch rolls back the whole order.
                                if (ValidationHelper.IsNullOrEmpty(_ordertax) || _ordertax == "0" || _ordertax == "0.00")
                                {
                                    taxprice = oi.Price;
                                    tetal = oi.Total;
                                }
                                else
                                {
                                    taxprice = oi.Price + oi.Price * decimal.Parse(_ordertax) / 100;
                                    tetal = oi.Total + oi.Total * decimal.Parse(_ordertax) / 100;
                                }
                                db.AddInParam("TaxPrice", taxprice);
                                db.AddInParam("TaxTotal", tetal);
                                // The line comment reuses the header comment text built from the
                                // shop flags, again cut to 250 characters. Every line of the
                                // return carries the same text.
                                db.AddInParam("Comment", SubOrderCommentLength(ttmpstr, 250));
                                db.AddInParam("IsUnit2", 0);
                                db.AddInParam("InputCostPrice", 0);
                                db.AddInParam("GoodsOrder", -1);
                                db.AddInParam("GoodsCostPrice", -1);
                                db.AddInParam("GoodsCostTotal", 0);
                                // SaleTotal holds the total before tax and TaxTotal the total with
                                // tax. The difference between the two is the tax amount for the
                                // line.
                                db.AddInParam("SaleTotal", oi.Total);
                                db.AddInParam("Tax", _ordertax);

                                bool istming = db.ExecSQL(@"insert into saleBackBill(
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
                                                              
                                                                IsUnit2,
                                                                InputCostPrice,
                                                                GoodsOrder,
                                                             
                                                                GoodsCostPrice,
                                                                GoodsCostTotal,
                                                                SaleTotal,
                                                                Tax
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
                                                               
                                                                @IsUnit2,
                                                                @InputCostPrice,
                                                                @GoodsOrder,
                                                              
                                                                @GoodsCostPrice,
                                                                @GoodsCostTotal,
                                                                @SaleTotal,
                                                                @Tax
                                                                )");
                                // A failed line insert counts as a failure but does not stop the
                                // loop. The remaining lines are still tried, inside the
                                // transaction that will be rolled back.
                                if (!istming)
                                {
                                    updateIndexStep++;
                                }
                                else
                                {
                                    // The line's TaxTotal is added before its success record is
                                    // written. If that record then fails, the failure count rises
                                    // and the order is rolled back, so the extra amount is never
                                    // written.
                                    _alltotal += tetal;
                                    // The success record is keyed by the same galleliaTH bill code
                                    // plus goods id, product id, AppKey and RID, and it is given
                                    // the same db object. A false return counts as a failure for
                                    // this order.
                                    if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + order.OrderID + "_" + order.RID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey, order.RID))
                                    {
                                        if (updateIndexStep == 0)
                                        {
                                            backs++;
                                        }
                                    }
                                    else
                                    {
                                        updateIndexStep++;
                                    }
                                }
                            }
                            // Any counted failure (a missing product, a failed line insert or a
                            // failed success record) rolls back the whole return. Otherwise the
                            // header total is rewritten. For example, lines with TaxTotal 22.6 and
                            // 11.3 change totalmoney from FinalFee to 33.9.
                            if (updateIndexStep > 0)
                            {
                                bolRollBack = true;
                            }
                            else
                            {
                                db.AddInParam("_alltotal", _alltotal);
                                db.AddInParam("billNumberId", billnumberid);
                                db.ExecSQL(@"update BillIndex set totalmoney=@_alltotal where billNumberId=@billNumberId");
                            }
                        }
                    }
                    // Commit or rollback happens exactly once per order that reached
                    // BeginTransaction. Lines and success records are undone together with the
                    // header.
                    if (bolRollBack)
                    {
                        db.RollbackTransaction();
                    }
                    else
                    {
                        db.CommitTransaction();
                        // The RID is appended only when the transaction was committed.
                        retStr += order.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // An exception rolls back the open transaction, if there is one, and logs only
                    // the message to the sync log. The order is left out of the result, and the
                    // loop carries on with the next order.
                    if (tranOpen) db.RollbackTransaction();
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.SyncLog);
                }
            }

            retStr = StringHelper.LostStr(retStr, ",");
            return retStr;
        }


        #region 单据插入

        /// <summary>
        /// 插入管家婆订单信息
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            // As in the return import, a null db is replaced by the database from GetSoftDB.
            // InsertOrderChuKuDan_V360 has no such fallback of its own and relies on this line.
            if (db == null) db = DatabaseContext.GetSoftDB();

            // softordertype "1" writes sales orders to OrderIndex and OrderBill in this method.
            // Any other value, including null, sends the whole list to InsertOrderChuKuDan_V360,
            // which writes sale bills to BillIndex and SaleBill.
            if (si.softordertype == "1")
            {
                int backs = 0;
                string retStr = "";
                // Each order adds one Order element, so the result looks like
                // <Orders><Order><OrderId>1001</OrderId><Status>1</Status></Order>…</Orders>. The
                // returned string is built only from zzstr.
                string xmlFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string tmpstr = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder zzstr = new StringBuilder();
                // The bill type comes from the shop through GetVchType. The same value feeds the
                // duplicate check, the header insert and the billNumberId lookup, which must all
                // agree.
                string billTypeNum = ECSyncFactory.GetConfig().GetVchType(si);

                // The list is replaced by what InterruptOrders returns before any order is
                // written. Only the orders in that returned list are imported and reported.
                li = InterruptOrders(li);
                foreach (OrderInfo order in li)
                {
                    // Orders of type "rede" are handed whole to InsertOrderZengSongDan_ERP. Its
                    // returned text is appended as is, in place of a status element built here,
                    // and none of the steps below run for them.
                    if (order.OrderType.ToString() == "rede")
                    {
                        zzstr.Append(this.InsertOrderZengSongDan_ERP(db, order, si, source));
                        continue;
                    }
                    // The status starts at "1" and keeps that value for an order that was
                    // committed or already present. "5" marks a failed header insert, a failed id
                    // lookup or an exception; "6" marks no items; "2" marks a failed line. A later
                    // check can overwrite an earlier code.
                    string orderStatus = "1";
                    bool tranOpen = false;
                    try
                    {
                        int updateIndexStep = 0;

                        // The bill code is the source prefix plus the order id. For example,
                        // source "tb" and order "1001" give "tb1001". The duplicate check, the
                        // header, the id lookup and the success records all use this same string.
                        db.AddInParam("billcode", source + order.OrderID);
                        db.AddInParam("BillType", billTypeNum);
                        // A matching OrderIndex row reports status "1" and skips the order. A
                        // resent order therefore looks the same in the result as one imported for
                        // the first time.
                        DataTable dtOrder = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                        if (dtOrder != null && dtOrder.Rows.Count != 0)
                        {
                            retStr += order.OrderID + ",";
                            zzstr.AppendFormat(tmpstr, order.OrderID, orderStatus);
                            continue;
                        }

                        bool bolRollBack = false;
                        db.BeginTransaction();
                        tranOpen = true;

                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;

                        // Unit, employee and store ids are resolved with the same fallback to the
                        // shop defaults as in the return import. An unknown code still produces a
                        // header.
                        string btypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                            if (binfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = binfo.BtypeID;
                            }
                        }
                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                            if (einfo == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = einfo.EtypeID;
                            }
                        }
                        string ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                            if (kinfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = kinfo.KtypeID;
                            }
                        }


                        db.AddInParam("BillCode", source + order.OrderID);
                        db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", billTypeNum);
                        db.AddInParam("Explain", SubOrderCommentLength(order.BuyerMemo, 250));
                        string ttmpstr = "gallelia:";
                        if (si.payname == "1")//付款方式
                        {
                            ttmpstr += "付款方式：" + order.PayName + " ";
                        }
                        if (si.orderno == "1")//订单号
                        {
                            ttmpstr += "订单号：" + order.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")//收货人
                        {
                            ttmpstr += "收货人：" + order.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            ttmpstr += "手机：" + order.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            ttmpstr += "电话：" + order.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            ttmpstr += "收货地址：" + order.AddAddr + " ";
                        }

                        if (si.peisong == "1")//配送方式
                        {
                            ttmpstr += "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            ttmpstr += "物流配送费：" + order.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            ttmpstr += "来源店铺：" + si.ShopName + " ";
                        }

                        if (si.jingshouren == "1")
                        {
                            ttmpstr += "经手人：" + order.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            ttmpstr += "运单号：" + order.TravelNo + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(ttmpstr))
                            ttmpstr = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;

                        // The comment is cut to 250 characters first, and the points-exchange
                        // marker is added after the cut. A comment already at the limit therefore
                        // ends up 256 characters long.
                        ttmpstr = SubOrderCommentLength(ttmpstr, 250);
                        // Contains is called directly on BuyerMemo. A null memo throws here, and
                        // the catch records the order with status "5".
                        if (order.BuyerMemo.Contains("积分换购"))
                        {
                            ttmpstr += "【积分换购】";
                        }
                        db.AddInParam("Comment", ttmpstr);

                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("KtypeId", ktypeid);
                        // Checked is "0" and BillStatus is 0. The Checke column gets the resolved
                        // employee id, and ReachDate is the current date at import time, not the
                        // order's CreateTime.
                        db.AddInParam("Checked", "0");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("TEL", order.DlyName);
                        db.AddInParam("Checke", etypeid);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("BillStatus", 0);
                        db.AddInParam("GoodsNumber", "");
                        db.AddInParam("etypeid2", "");
                        db.AddInParam("WayMode", "");
                        db.AddInParam("WayBillCode", order.TravelNo);
                        // TotalMoney starts as FinalFee. Just as for returns, it is rewritten with
                        // the sum of the line TaxTotal values when every line succeeds.
                        db.AddInParam("TotalMoney", order.FinalFee);
                        db.AddInParam("TotalQty", order.ItemsQty);

                        string strUpdate = @"INSERT INTO [OrderIndex] 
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
                                                          [Checke],
                                                          [Tax],
                                                          [BillStatus],
                                                          [etypeid2],
                                                          [WayMode],
                                                          [WayBillCode],
                                                          [GoodsNumber],
                                                          [PackWay],
                                                          [TEL],
                                                          [DtypeId]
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
                                                          @Checke,
                                                          @Tax,
                                                          @BillStatus,
                                                          @etypeid2,
                                                          @WayMode,
                                                          @WayBillCode,
                                                          @GoodsNumber,
                                                          @PackWay,
                                                          @TEL,
                                                          @DtypeId
                                                        )";
                        // A failed header insert skips all line work. The else branch below marks
                        // the order with status "5" and rolls it back.
                        bool updateret = db.ExecSQL(strUpdate);
                        if (updateret)
                        {
                            string billnumberid = "";
                            db.AddInParam("billcode", source + order.OrderID);
                            db.AddInParam("BillType", billTypeNum);
                            // The newest billNumberId with this code and type is taken as the
                            // header just inserted. If none is found, the status is "5", but the
                            // item checks below still run and may change the status to "6" or "2".
                            DataTable dtBillNumberId = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dtBillNumberId == null || dtBillNumberId.Rows.Count == 0)
                            {
                                bolRollBack = true;
                                orderStatus = "5";
                            }
                            else
                            {
                                billnumberid = dtBillNumberId.Rows[0]["billNumberId"].ToString();
                            }

                            List<OrderItemInfo> orderitems = order.OrderItems;
                            // An empty or null item list gives status "6" and a rollback. This can
                            // overwrite a "5" set by a failed id lookup just above.
                            if (orderitems == null || orderitems.Count == 0)
                            {
                                bolRollBack = true;
                                orderStatus = "6";
                            }
                            else
                            {
                                decimal _alltotal = 0;
                                // err_ptypeid collects every missing product code, joined by
                                // commas. For example, missing "A1" and then "B2" give "A1,B2",
                                // which is written as one not-success record after the loop.
                                string err_ptypeid = "";
                                foreach (OrderItemInfo oi in orderitems)
                                {
                                    string ptypeid = "";
                                    ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                    if (pinfo == null)
                                    {
                                        updateIndexStep++;
                                        err_ptypeid += err_ptypeid.Trim().Length == 0 ? oi.Goods.ProductNo : "," + oi.Goods.ProductNo;
                                        continue;
                                    }
                                    else
                                    {
                                        ptypeid = pinfo.ProductID.ToString();
                                    }

                                    db.AddInParam("billNumberID", billnumberid);
                                    db.AddInParam("ptypeid", ptypeid);
                                    db.AddInParam("qty", oi.Qty);
                                    db.AddInParam("price", oi.Price);
                                    db.AddInParam("total", oi.Total);
                                    db.AddInParam("ReachQty", 0);
                                    // The item memo is cut to its first 100 characters, and a null
                                    // memo becomes "". A 130-character memo is stored as its first
                                    // 100 characters.
                                    db.AddInParam("Comment", oi.ItemMemo != null && oi.ItemMemo.Length > 100 ? oi.ItemMemo.Substring(0, 100) : oi.ItemMemo == null ? "" : oi.ItemMemo);
                                    db.AddInParam("Checked", 0);
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("PassQty", 0);
                                    db.AddInParam("IsUnit2", 0);
                                    // Lines are written undiscounted, with DiscountPrice equal to
                                    // Price. ReachQty and PassQty start at 0, and Checked is 0.
                                    db.AddInParam("Discount", 1);
                                    db.AddInParam("DiscountPrice", oi.Price);
                                    decimal taxprice = 0;
                                    decimal tetal = 0;
                                    // The same two-step rate choice applies. For example, an item
                                    // rate of "0.00" with shop rate "17" becomes "17", so Price
                                    // 100 gives TaxPrice 117 and Total 200 gives TaxTotal 234.
                                    string _ordertax = oi.Tax;
                                    if (ValidationHelper.IsNullOrEmpty(_ordertax) || _ordertax == "0" || _ordertax == "0.00")
                                    {
                                        if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                        {
                                            _ordertax = "0";
                                        }
                                        else
                                        {
                                            _ordertax = si.importordertax;
                                        }
                                    }
                                    if (ValidationHelper.IsNullOrEmpty(_ordertax) || _ordertax == "0" || _ordertax == "0.00")
                                    {
                                        taxprice = oi.Price;
                                        tetal = oi.Total;
                                    }
                                    else
                                    {
                                        taxprice = oi.Price + oi.Price * decimal.Parse(_ordertax) / 100;
                                        tetal = oi.Total + oi.Total * decimal.Parse(_ordertax) / 100;
                                    }
                                    db.AddInParam("TaxPrice", taxprice);
                                    db.AddInParam("TaxTotal", tetal);
                                    // SaleTotal keeps the total before tax next to the TaxTotal
                                    // with tax, so both amounts are stored on the OrderBill line.
                                    db.AddInParam("SaleTotal", oi.Total);
                                    db.AddInParam("Tax", _ordertax);
                                    bool istming = db.ExecSQL(@"insert into OrderBill(
                                                                billNumberID,
                                                                ptypeid,
                                                                qty,
                                                                price,
                                                                total,
                                                                ReachQty,
                                                                Comment,
                                                                Checked,
                                                                TeamNO1,
                                                                PassQty,
                                                                IsUnit2,
                                                                Discount,
                                                                DiscountPrice,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                SaleTotal,
                                                                Tax
                                                                )
                                                                values(
                                                                @billNumberID,
                                                                @ptypeid,
                                                                @qty,
                                                                @price,
                                                                @total,
                                                                @ReachQty,
                                                                @Comment,
                                                                @Checked,
                                                                @TeamNO1,
                                                                @PassQty,
                                                                @IsUnit2,
                                                                @Discount,
                                                                @DiscountPrice,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @SaleTotal,
                                                                @Tax
                                                                )");
                                    if (!istming)
                                    {
                                        updateIndexStep++;
                                    }
                                    else
                                    {
                                        _alltotal += tetal;
                                        // The success record here is keyed by the plain bill code
                                        // plus goods id, product id and AppKey, with no RID. A
                                        // false return counts as a failure and rolls back the
                                        // order.
                                        if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey))
                                        {
                                            if (updateIndexStep == 0)
                                            {
                                                backs++;
                                            }
                                        }
                                        else
                                        {
                                            updateIndexStep++;
                                        }
                                    }
                                }
                                // Any failure gives status "2" and a rollback. The single
                                // not-success record is written only when product codes were
                                // missing, and it uses CreateTime.ToString() in the default
                                // format, not yyyy-MM-dd.
                                if (updateIndexStep > 0)
                                {
                                    orderStatus = "2";
                                    bolRollBack = true;
                                    if (err_ptypeid.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + err_ptypeid + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                }
                                else
                                {
                                    // With no failures, the OrderIndex TotalMoney is replaced by
                                    // the sum of the line tax totals before the commit below.
                                    db.AddInParam("_alltotal", _alltotal);
                                    db.AddInParam("billNumberId", billnumberid);
                                    db.ExecSQL(@"update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                }
                            }
                        }
                        else
                        {
                            orderStatus = "5";
                            bolRollBack = true;
                        }
                        if (bolRollBack)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        retStr += order.OrderID + ",";
                    }
                    catch (Exception ex)
                    {
                        // The exception message is logged first, then the open transaction is
                        // rolled back and the status is set to "5". The element appended after the
                        // catch then reports that status.
                        ILog logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog(LogType.SyncLog);
                        if (tranOpen) db.RollbackTransaction();
                        orderStatus = "5";
                    }
                    // This line runs once for every order that was neither a duplicate nor a
                    // "rede" order, whether it was committed, rolled back or ended in the catch.
                    // The result therefore has one entry per such order.
                    zzstr.AppendFormat(tmpstr, order.OrderID, orderStatus);
                }

                // The joined Order elements are wrapped in the Orders root. An empty list gives an
                // Orders element with nothing inside.
                return string.Format(xmlFormat, zzstr.ToString());
            }
            else
            {
                // The else branch passes the list exactly as received. InterruptOrders is not
                // applied, and "rede" orders are not routed separately on this path.
                return this.InsertOrderChuKuDan_V360(db, li, si, source);
            }
        }

        /// <summary>
        /// Writes each order as a BillIndex sale bill with SaleBill lines, one transaction per
        /// order. It uses the same duplicate check, status codes and XML result as the OrderIndex
        /// branch of ImportOrder. It expects a non-null db from the caller and handles every order
        /// in the list the same way, whatever its type.
        /// </summary>
        protected string InsertOrderChuKuDan_V360(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            int backs = 0;
            string retStr = "";
            string xmlFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string tmpstr = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder zzstr = new StringBuilder();
            // The bill type is resolved once per call and shared by the duplicate check, the
            // insert and the id lookup for every order in the list.
            string billTypeNum = ECSyncFactory.GetConfig().GetVchType(si);

            foreach (OrderInfo order in li)
            {
                string orderStatus = "1";
                bool tranOpen = false;
                try
                {
                    int updateIndexStep = 0;

                    db.AddInParam("billcode", source + order.OrderID);
                    db.AddInParam("BillType", billTypeNum);
                    // This duplicate check reads BillIndex, not OrderIndex. A code already written
                    // as a sales order by the other branch is therefore not treated as present
                    // here.
                    DataTable dtOrder = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dtOrder != null && dtOrder.Rows.Count != 0)
                    {
                        retStr += order.OrderID + ",";
                        zzstr.AppendFormat(tmpstr, order.OrderID, orderStatus);
                        continue;
                    }

                    bool bolRollBack = false;
                    db.BeginTransaction();
                    tranOpen = true;

                    string period = ECSyncFactory.GetConfig().GetPeriod(db);
                    string dtypeid = si.DtypeID;
                    string stypeid = si.StypeID;

                    string btypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                    {
                        btypeid = si.BtypeID;
                    }
                    else
                    {
                        BtypeInfo binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                        if (binfo == null)
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            btypeid = binfo.BtypeID;
                        }
                    }
                    string etypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                    {
                        etypeid = si.EtypeID;
                    }
                    else
                    {
                        EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                        if (einfo == null)
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            etypeid = einfo.EtypeID;
                        }
                    }
                    string ktypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                    {
                        ktypeid = si.KtypeID;
                    }
                    else
                    {
                        KtypeInfo kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                        if (kinfo == null)
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            ktypeid = kinfo.KtypeID;
                        }
                    }


                    db.AddInParam("BillCode", source + order.OrderID);
                    db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                    db.AddInParam("BillType", billTypeNum);
                    db.AddInParam("Explain", SubOrderCommentLength(order.BuyerMemo, 250));
                    string ttmpstr = "gallelia:";
                    if (si.payname == "1")//付款方式
                    {
                        ttmpstr += "付款方式：" + order.PayName + " ";
                    }
                    if (si.orderno == "1")//订单号
                    {
                        ttmpstr += "订单号：" + order.OrderID + " ";
                    }
                    if (si.shouhuoren == "1")//收货人
                    {
                        ttmpstr += "收货人：" + order.AddName + " ";
                    }
                    if (si.shouhuorenmobile == "1")
                    {
                        ttmpstr += "手机：" + order.AddMobile + " ";
                    }
                    if (si.shouhuorentel == "1")
                    {
                        ttmpstr += "电话：" + order.AddTel + " ";
                    }
                    if (si.shouhuorenaddress == "1")
                    {
                        ttmpstr += "收货地址：" + order.AddAddr + " ";
                    }

                    if (si.peisong == "1")//配送方式
                    {
                        ttmpstr += "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                    }
                    if (si.wuliufee == "1")
                    {
                        ttmpstr += "物流配送费：" + order.DlyFee + " ";
                    }
                    if (si.whichshop == "1")
                    {
                        ttmpstr += "来源店铺：" + si.ShopName + " ";
                    }

                    if (si.jingshouren == "1")
                    {
                        ttmpstr += "经手人：" + order.Employee + " ";
                    }
                    if (si.yundanhao == "1")
                    {
                        ttmpstr += "运单号：" + order.TravelNo + " ";
                    }
                    if (ValidationHelper.IsNullOrEmpty(ttmpstr))
                        ttmpstr = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;

                    ttmpstr = SubOrderCommentLength(ttmpstr, 250);
                    if (order.BuyerMemo.Contains("积分换购"))
                    {
                        ttmpstr += "【积分换购】";
                    }
                    db.AddInParam("Comment", ttmpstr);

                    db.AddInParam("BtypeId", btypeid);
                    db.AddInParam("EtypeId", etypeid);
                    db.AddInParam("Ktypeid", ktypeid);
                    db.AddInParam("Checke", "00001");
                    db.AddInParam("Period", period);
                    db.AddInParam("RedWord", "0");
                    db.AddInParam("DtypeId", dtypeid);
                    db.AddInParam("draft", true);
                    db.AddInParam("TEL", order.DlyName);
                    db.AddInParam("PackWay", "");
                    db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                    db.AddInParam("OrderId", 0);
                    db.AddInParam("waybillcode", order.TravelNo);
                    // The header total adds the discount and coupon amounts back onto FinalFee.
                    // For example, FinalFee 90, PmtFee 5 and CouponFaceValue 5 give totalmoney 100
                    // and preferencemoney 10.
                    db.AddInParam("totalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);
                    db.AddInParam("totalinmoney", 0);
                    db.AddInParam("preferencemoney", (order.PmtFee + order.CouponFaceValue));
                    db.AddInParam("NPreferenceMoney", (order.PmtFee + order.CouponFaceValue));
                    db.AddInParam("totalqty", order.ItemsQty);
                    db.AddInParam("ifcheck", "f");
                    db.AddInParam("ptypeid", "");
                    db.AddInParam("ktypeid2", "");
                    db.AddInParam("ktypeid3", "");
                    db.AddInParam("vipCZMoney", 0);
                    db.AddInParam("IfAudit", "");
                    db.AddInParam("Assessor", "");
                    db.AddInParam("Audit_explain", "");
                    // STypeId is bound as the fixed "00001" for every bill; the shop's StypeID
                    // read earlier is not passed in its place.
                    db.AddInParam("STypeId", "00001");


                    // atypeid is written as an empty literal and alertday as 9999, with draft
                    // true, so every sale bill is saved as a draft.
                    string strUpdate = @"
                            INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                       [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                       [OrderId], [waybillcode], [TEL], [DtypeId], ifcheck, ptypeid, ktypeid2, vipCZMoney, ktypeid3,
                                                       IfAudit, Assessor, Audit_explain, draft, atypeid, alertday,stypeid,preferencemoney )
                            VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                      @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @ifcheck, @ptypeid,
                                      @ktypeid2, @vipCZMoney, @ktypeid3, @IfAudit, @Assessor, @Audit_explain, @draft, '', 9999,@STypeId,@preferencemoney )";
                    bool updateret = db.ExecSQL(strUpdate);
                    if (!updateret)
                    {
                        orderStatus = "5";
                        bolRollBack = true;
                    }
                    else
                    {
                        string billnumberid = "";
                        db.AddInParam("billcode", source + order.OrderID);
                        db.AddInParam("BillType", billTypeNum);
                        // Just as in the other paths, the largest matching billNumberId is taken
                        // as the header just inserted. If none is found, the status becomes "5"
                        // and the order is rolled back.
                        DataTable dtBillNumberId = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                        if (dtBillNumberId == null || dtBillNumberId.Rows.Count == 0)
                        {
                            orderStatus = "5";
                            bolRollBack = true;
                        }
                        else
                        {
                            billnumberid = dtBillNumberId.Rows[0]["billNumberId"].ToString();
                        }

                        List<OrderItemInfo> orderitems = order.OrderItems;
                        if (orderitems == null || orderitems.Count == 0)
                        {
                            orderStatus = "6";
                            bolRollBack = true;
                        }
                        else
                        {
                            decimal _alltotal = 0;
                            string err_ptypeid = "";
                            string itemCommont;
                            foreach (OrderItemInfo oi in orderitems)
                            {
                                string ptypeid = "";
                                ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                if (pinfo == null)
                                {
                                    updateIndexStep++;
                                    err_ptypeid += err_ptypeid.Trim().Length == 0 ? oi.Goods.ProductNo : "," + oi.Goods.ProductNo;
                                    continue;
                                }
                                else
                                {
                                    ptypeid = pinfo.ProductID.ToString();
                                }

                                db.AddInParam("billNumberID", billnumberid);
                                db.AddInParam("ptypeid", ptypeid);
                                db.AddInParam("qty", oi.Qty);
                                db.AddInParam("SalePrice", oi.Price);
                                db.AddInParam("discount", 1);
                                db.AddInParam("DiscountPrice", oi.Price);
                                db.AddInParam("costprice", 0);
                                db.AddInParam("goodsno", 0);
                                db.AddInParam("total", oi.Total);

                                decimal taxprice = 0;
                                decimal tetal = 0;
                                string _ordertax = oi.Tax;
                                if (ValidationHelper.IsNullOrEmpty(_ordertax) || _ordertax == "0" || _ordertax == "0.00")
                                {
                                    if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                    {
                                        _ordertax = "0";
                                    }
                                    else
                                    {
                                        _ordertax = si.importordertax;
                                    }
                                }
                                if (ValidationHelper.IsNullOrEmpty(_ordertax) || _ordertax == "0" || _ordertax == "0.00")
                                {
                                    taxprice = oi.Price;
                                    tetal = oi.Total;
                                }
                                else
                                {
                                    taxprice = oi.Price + oi.Price * decimal.Parse(_ordertax) / 100;
                                    tetal = oi.Total + oi.Total * decimal.Parse(_ordertax) / 100;
                                }
                                db.AddInParam("TaxPrice", taxprice);
                                db.AddInParam("TaxTotal", tetal);
                                // The line comment comes from GetOrderitemsComment for each item,
                                // not from the header comment. Each SaleBill line can therefore
                                // carry its own text.
                                itemCommont = this.GetOrderitemsComment(oi);
                                db.AddInParam("Comment", itemCommont);
                                // OrderID, GoodsOrder and GoodsCostPrice are bound as -1, and
                                // BackQty, InputCostPrice and GoodsCostTotal as 0. These values
                                // are the same for every sale line.
                                db.AddInParam("OrderID", -1);
                                db.AddInParam("IsUnit2", 0);
                                db.AddInParam("InputCostPrice", 0);
                                db.AddInParam("GoodsOrder", -1);
                                db.AddInParam("BackQty", 0);
                                db.AddInParam("GoodsCostPrice", -1);
                                db.AddInParam("GoodsCostTotal", 0);
                                db.AddInParam("SaleTotal", oi.Total);
                                db.AddInParam("Tax", _ordertax);
                                bool istming = db.ExecSQL(@"insert into SaleBill(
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
                                                                OrderID,
                                                                IsUnit2,
                                                                InputCostPrice,
                                                                GoodsOrder,
                                                                BackQty,
                                                                GoodsCostPrice,
                                                                GoodsCostTotal,
                                                                SaleTotal,
                                                                Tax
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
                                                                @OrderID,
                                                                @IsUnit2,
                                                                @InputCostPrice,
                                                                @GoodsOrder,
                                                                @BackQty,
                                                                @GoodsCostPrice,
                                                                @GoodsCostTotal,
                                                                @SaleTotal,
                                                                @Tax
                                                                )");
                                if (!istming)
                                {
                                    updateIndexStep++;
                                }
                                else
                                {
                                    _alltotal += tetal;
                                    // The success record uses the plain source-plus-OrderID code
                                    // and the same db object. A false return adds a failure, and
                                    // the order is rolled back.
                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey))
                                    {
                                        if (updateIndexStep == 0)
                                        {
                                            backs++;
                                        }
                                    }
                                    else
                                    {
                                        updateIndexStep++;
                                    }
                                }
                            }
                            // Unlike the other two paths, no update of the header total follows.
                            // The BillIndex totalmoney therefore keeps the fee-based value bound
                            // at insert, even when the line tax totals add up to something else.
                            if (updateIndexStep > 0)
                            {
                                orderStatus = "2";
                                bolRollBack = true;
                                if (err_ptypeid.Trim().Length > 0)
                                    new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + err_ptypeid + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                            }
                        }
                    }
                    // The single commit or rollback for the order covers the header, all lines and
                    // the success records written through db.
                    if (bolRollBack)
                    {
                        db.RollbackTransaction();
                    }
                    else
                    {
                        db.CommitTransaction();
                    }
                    retStr += order.OrderID + ",";
                }
                catch (Exception ex)
                {
                    // The message is logged, any open transaction is rolled back and the status
                    // becomes "5". Processing then moves on to the next order in the list.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.SyncLog);
                    if (tranOpen) db.RollbackTransaction();
                    orderStatus = "5";
                }
                // Each order gets exactly one status element here, except duplicates, which
                // appended theirs before skipping.
                zzstr.AppendFormat(tmpstr, order.OrderID, orderStatus);
            }
            // The result has the same XML shape as the OrderIndex branch, so callers of
            // ImportOrder read both paths the same way.
            return string.Format(xmlFormat, zzstr.ToString());
        }

        #endregion

    }
}
