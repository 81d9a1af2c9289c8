/*
 * Writes e-commerce orders and returns into the ERP database as bills, with one database
 * transaction per order. ImportOrder uses the shop setting softordertype to choose the tables: "1"
 * writes an OrderIndex header with OrderBill lines, and any other value hands the list to
 * InsertOrderChuKuDan82_ERP, which writes a BillIndex header with SaleBill lines. On both paths,
 * orders of type "rede" go to InsertOrderZengSongDan82_ERP, which writes BillIndex with GiveBill
 * lines. ImportTuiHuodanOrder writes returns as BillIndex with saleBackBill lines. Every path
 * skips a bill code that already exists, resolves customer, employee and warehouse with shop
 * defaults as fallback, inserts the header, reads back its billNumberId, inserts the item lines,
 * and then commits or rolls back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V82
{
    /// <summary>
    /// Importer for this ERP target, derived from Base.BaseOrder. The helpers InterruptOrders,
    /// SubOrderCommentLength and GetOrderitemsComment are called here but not declared in this
    /// class. All four import paths use the same IDataBase helper in the same way: parameters are
    /// added with AddInParam right before each GetDataTable, ExecSQL or HasData call. The methods
    /// do not share any instance state.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// Returns an XML document with one Order element per processed order, each holding the
        /// order id and a status code. The caller's db may be null; a helper is then created once
        /// and passed on to the gift and outbound paths, so every bill in one call goes through the
        /// same helper object.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> list, ShopInfo si, string source)
        {
            #region 初始化接口数据库帮助类
            // Lazy fallback: when no helper is passed in, the soft database context supplies one.
            // Because the local variable is reassigned, the helper created here is also the one
            // passed to InsertOrderZengSongDan82_ERP and InsertOrderChuKuDan82_ERP further down.
            if (db == null)
            {
                //初始化接口数据库帮助类
                db = DatabaseContext.GetSoftDB();
            }
            #endregion

            // softordertype "1" keeps the whole batch on the sales-order tables, OrderIndex and
            // OrderBill. Any other value, including null or empty, goes to the else branch at the
            // end, which writes BillIndex and SaleBill bills instead. This one setting decides the
            // target tables for every non-"rede" order in the list.
            if (si.softordertype == "1")
            {
                string sucorderid = "";
                int rowtag = 0;
                // Outer wrapper filled once at the end with all Order fragments. For two orders
                // the result is <Orders><Order>..A..</Order><Order>..B..</Order></Orders>,
                // preceded by the XML declaration.
                string returnxml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                // Per-order fragment: {0} is the shop-side OrderID (without the source prefix) and
                // {1} is the status string. For example, order 123 that succeeds yields
                // <Order><OrderId>123</OrderId><Status>1</Status></Order>.
                string modelxml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder content = new StringBuilder();
                // The bill type comes from the shop configuration. It is used both in the
                // duplicate lookup and in the insert, so uniqueness is checked per bill code and
                // bill type, not per bill code alone.
                string BillType = ECSyncFactory.GetConfig().GetVchType(si);
                // Of the listed codes, this method itself sets only 1, 2, 5 and 6. An order whose
                // bill already exists keeps the default 1, so it is reported the same as a fresh
                // success.
                string orderstatus = "1";//1成功，2出现失败商品，3插入订单失败，4在软件中已经存在该订单,5插入备注单失败，
                //6、该订单下没有可处理的商品

                //中断订单下载
                list = InterruptOrders(list);
                // The loop runs over the list returned by InterruptOrders, not the caller's
                // original list. Each order gets its own transaction, so a failure in one order
                // does not undo orders already committed earlier in the loop.
                foreach (OrderInfo orderindex in list)
                {
                    // The status is reset for every order so that one failed order does not carry
                    // its code into the next one.
                    orderstatus = "1";//默认成功

                    // Orders of type "rede" bypass this method's logic completely. The gift-bill
                    // method runs its own duplicate check, transaction and status handling, and
                    // returns a ready-made Order fragment that is appended as is.
                    if (orderindex.OrderType.ToString() == "rede")
                    {
                        content.Append(InsertOrderZengSongDan82_ERP(db, orderindex, si, source));
                    }
                    else
                    {
                        //防止处理过的订单再次处理
                        bool inTran = false;
                        // Any exception inside the try block, from a lookup, a tax parse or an
                        // insert, ends up as status 5 for this order, and the loop continues with
                        // the next order.
                        try
                        {
                            #region 订单逻辑
                            // j counts item-level failures: unknown product, failed line insert,
                            // or failed success-log insert. A single failure makes the whole order
                            // roll back.
                            int j = 0;
                            // The bill code is the source tag followed by the shop order id. For
                            // example, source "TB" and order "123" give "TB123". The same string
                            // is used for the insert and the billNumberId readback, and it is
                            // passed to InsertIntoSucOrders.
                            db.AddInParam("billcode", source + orderindex.OrderID);
                            db.AddInParam("BillType", BillType);
                            DataTable dt_orderindex = db.GetDataTable(@"select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            // Only a missing bill code leads to an import. If a row already
                            // exists, the order is only noted in sucorderid and reported with
                            // status 1, so running the same batch again does not create duplicate
                            // bills.
                            if (dt_orderindex == null || dt_orderindex.Rows.Count == 0)
                            {
                                // Set to true by any failure along the way. It is checked once
                                // after all inserts to choose between rollback and commit, so
                                // partial bills are not committed.
                                bool DBransaction = false;
                                // The transaction is opened before the lookups and inserts. inTran
                                // records that it is open, so the catch block rolls back only a
                                // transaction that this order actually started.
                                db.BeginTransaction();
                                inTran = true;
                                // Accounting period from the configuration, read through the same
                                // helper so that the read is inside the open transaction.
                                string period = ECSyncFactory.GetConfig().GetPeriod(db);
                                string dtypeid = si.DtypeID;
                                string stypeid = si.StypeID;
                                //获取客户ID[BtypeInfo]
                                string btypeid = "";
                                // Customer resolution: an empty member code or an unknown one both
                                // fall back to the shop's default BtypeID. Only a code found by
                                // GetBtypeInfoByUserCode gives an order-specific customer.
                                if (ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    Raldalin.Models.Model.BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                                    if (btypeinfo == null)
                                    {
                                        btypeid = si.BtypeID;
                                    }
                                    else
                                    {
                                        btypeid = btypeinfo.BtypeID;
                                    }
                                }
                                //获取管家婆责任人ID[EmployeeInfo]
                                string etypeid = "";
                                // Employee resolution follows the same rule: use the shop default
                                // EtypeID unless the order's Employee code matches a known
                                // employee.
                                if (ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    EmployeeInfo etypeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                                    if (etypeinfo == null)
                                    {
                                        etypeid = si.EtypeID;
                                    }
                                    else
                                    {
                                        etypeid = etypeinfo.EtypeID;
                                    }
                                }
                                //获取仓库ID[KtypeInfo]
                                string ktypeid = "";
                                // Warehouse resolution. The default KtypeID is used when the code
                                // is empty or unknown. When the code matches a warehouse, both the
                                // warehouse id and the stypeid are taken from it, replacing the
                                // shop's StypeID for the header and for every line.
                                if (ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                                    if (k == null)
                                    {
                                        ktypeid = si.KtypeID;
                                    }
                                    else
                                    {
                                        ktypeid = k.KtypeID;
                                        // stypeid changes only together with a matched warehouse,
                                        // so the shop's stypeid is kept whenever the shop's
                                        // warehouse is used.
                                        stypeid = k.StypeID;
                                    }
                                }

                                db.AddInParam("BillCode", source + orderindex.OrderID);
                                // Only the date part of the order's creation time is stored,
                                // formatted yyyy-MM-dd. ReachDate, set further down, is today's
                                // date instead.
                                db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", BillType);
                                // The buyer memo becomes the Explain column, cut to 250 characters
                                // by SubOrderCommentLength.
                                db.AddInParam("Explain", SubOrderCommentLength(orderindex.BuyerMemo, 250));//买家备注

                                #region 财务备注
                                // The finance comment starts with a fixed prefix. Each shop flag
                                // equal to "1" then appends one labelled "label：value " segment
                                // with a trailing space, in the fixed order shown. With only
                                // orderno on, the result is the prefix plus the order-number label
                                // and id.
                                string comment = "gallelia:";
                                if (si.orderno == "1")
                                {
                                    comment += "订单号：" + orderindex.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    comment += "收货人：" + orderindex.AddName + " ";
                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    comment += "手机：" + orderindex.AddMobile + " ";
                                }
                                if (si.shouhuorentel == "1")
                                {
                                    comment += "电话：" + orderindex.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    comment += "收货地址：" + orderindex.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    // Delivery name and delivery time are concatenated with no
                                    // separator between them.
                                    comment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                                }
                                if (si.wuliufee == "1")
                                {
                                    comment += "物流配送费：" + orderindex.DlyFee + " ";
                                }
                                if (si.whichshop == "1")
                                {
                                    comment += "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    comment += "经手人：" + orderindex.Employee + " ";
                                }
                                if (si.yundanhao == "1")
                                {
                                    comment += "运单号：" + orderindex.TravelNo + " ";
                                }
                                if (si.payname == "1")
                                {
                                    comment += "付款方式：" + orderindex.PayName + " ";
                                }
                                // The fallback text built here uses consignee, phones, delivery
                                // name and freight, and replaces the built comment only when
                                // ValidationHelper treats that comment as empty.
                                if (ValidationHelper.IsNullOrEmpty(comment))
                                {
                                    comment = "网店销售订货单:给【" + orderindex.AddName + "】,【电话："
                                             + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式：" + orderindex.DlyName
                                             + ",物流配送费：" + orderindex.DlyFee;
                                }
                                // The comment is cut to 250 characters before the redemption tag
                                // below is added.
                                comment = SubOrderCommentLength(comment, 250);//财务备注
                                #endregion
                                // When the buyer memo mentions points redemption, the tag is
                                // appended after the truncation above, so the stored comment can
                                // be up to 250 characters plus the tag.
                                if (orderindex.BuyerMemo.Contains("积分换购"))
                                {
                                    comment = comment + "【积分换购】";
                                }
                                db.AddInParam("Comment", comment);//备注

                                db.AddInParam("BtypeId", btypeid);
                                db.AddInParam("EtypeId", etypeid);
                                db.AddInParam("Ktypeid", ktypeid);
                                db.AddInParam("STypeID", stypeid);
                                // New sales orders are inserted unaudited (Checked 0) and as a
                                // normal, non-red entry (RedWord 0).
                                db.AddInParam("Checked", "0");//是否审核
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", dtypeid);
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                // The TEL column receives the delivery name, not a phone number.
                                db.AddInParam("TEL", orderindex.DlyName);
                                // Checke receives the resolved employee id, the same value as
                                // EtypeId.
                                db.AddInParam("Checke", etypeid);
                                db.AddInParam("PackWay", "");
                                // The header tax uses the shop's import tax rate, or "0" when that
                                // setting is null or empty. Line rates are resolved separately for
                                // each item below.
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);//税率
                                db.AddInParam("BillStatus", 0);
                                db.AddInParam("GoodsNumber", "");

                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", orderindex.TravelNo);
                                // Provisional total taken from the order's final fee. When every
                                // line succeeds, it is overwritten with the sum of the
                                // tax-inclusive line totals before commit.
                                db.AddInParam("TotalMoney", orderindex.FinalFee);

                                db.AddInParam("TotalQty", orderindex.ItemsQty);



                                db.AddInParam("CustomerTotal", 0);

                                // Header insert: 26 columns, each bound to a parameter of the same
                                // name. CustomerTotal is 0, and etypeid2, WayMode, GoodsNumber and
                                // PackWay are empty strings.
                                string strSQL = @"INSERT INTO [OrderIndex] 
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
                                                          [DtypeId],
                                                          STypeID,
                                                          CustomerTotal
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
                                                          @DtypeId,
                                                          @STypeID,
                                                          @CustomerTotal
                                                        )";
                                // ExecSQL reports success as a bool. A false result marks the
                                // order as status 5 and skips readback and lines, leaving only the
                                // rollback.
                                bool isInsertOrderIndex = db.ExecSQL(strSQL);
                                if (!isInsertOrderIndex)
                                {
                                    orderstatus = "5";
                                    DBransaction = true;
                                }
                                else
                                {
                                    string billnumberid = "";
                                    db.AddInParam("billcode", source + orderindex.OrderID);
                                    db.AddInParam("BillType", BillType);
                                    // Reads the new header's billNumberId by bill code and bill
                                    // type, taking the highest id. Because of the duplicate check,
                                    // the only match is normally the row just inserted in this
                                    // transaction.
                                    DataTable dt_bn = db.GetDataTable(@"select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (dt_bn == null || dt_bn.Rows.Count == 0)
                                    {
                                        // When the readback finds nothing, the order is flagged
                                        // for rollback but the item loop below still runs with an
                                        // empty billNumberId. Whatever it inserts is discarded by
                                        // the rollback, and the status then becomes 6 or 2 if
                                        // either of those later checks fires.
                                        orderstatus = "5";
                                        DBransaction = true;
                                    }
                                    else
                                    {
                                        billnumberid = dt_bn.Rows[0]["billNumberId"].ToString();
                                    }

                                    #region 获取商品信息并根据状态处理
                                    List<OrderItemInfo> items = orderindex.OrderItems;
                                    // A null or empty item list rolls back the header just
                                    // inserted, with status 6, so an order without lines leaves no
                                    // bill behind.
                                    if (items == null || items.Count == 0)
                                    {
                                        orderstatus = "6";//该订单下没有可处理的商品
                                        DBransaction = true;
                                    }
                                    else
                                    {
                                        // Running sum of the tax-inclusive line totals, counting
                                        // only lines whose insert succeeded. It becomes the header
                                        // TotalMoney when no line failed.
                                        decimal alltotal = 0;
                                        // Comma-separated list of product numbers not found in the
                                        // ERP. For example, missing "A1" and then "B2" gives
                                        // "A1,B2". It is logged once after the loop.
                                        string noproductid = "";
                                        foreach (OrderItemInfo item in items)
                                        {
                                            string productid = "";
                                            #region 查询出该商品在相应数据库中的ID
                                            // Items are matched to ERP products by the goods'
                                            // ProductNo. A null result means the product is
                                            // unknown there.
                                            ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                            if (p == null)
                                            {
                                                j++;
                                                noproductid += noproductid.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                                // An unknown product skips its line insert but does
                                                // not stop the loop, so every missing product number
                                                // of the order is collected in one pass.
                                                continue;
                                            }
                                            productid = p.ProductID.ToString();
                                            #endregion



                                            #region 插入订单明细表
                                            db.AddInParam("billNumberID", billnumberid);
                                            db.AddInParam("ptypeid", productid);
                                            db.AddInParam("qty", item.Qty);
                                            db.AddInParam("price", item.Price);
                                            db.AddInParam("total", item.Total);
                                            db.AddInParam("ReachQty", 0);
                                            // The line comment is the item memo cut to 100
                                            // characters, with a null memo stored as an empty
                                            // string.
                                            db.AddInParam("Comment", item.ItemMemo != null && item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo == null ? "" : item.ItemMemo);
                                            db.AddInParam("Checked", 0);
                                            db.AddInParam("TeamNO1", "");
                                            db.AddInParam("PassQty", 0);
                                            db.AddInParam("IsUnit2", 0);//单位转换为【0】
                                            // No discount is applied: Discount is 1 and
                                            // DiscountPrice equals the unit price.
                                            db.AddInParam("Discount", 1);
                                            db.AddInParam("DiscountPrice", item.Price);
                                            decimal taxprice = 0, taxtotal = 0;
                                            //税率优先级：商品>店铺，商品(为空，为0，未定义情况下)
                                            string thetax = item.Tax;
                                            // Rate priority: the item's own Tax is used unless it
                                            // is null, empty, "0" or "0.00". In that case the
                                            // shop's importordertax is used, and if that is also
                                            // "0" or empty, the rate is "0".
                                            if (ValidationHelper.IsNullOrEmpty(thetax) || thetax == "0" || thetax == "0.00")
                                            {
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    thetax = "0";
                                                }
                                                else
                                                {
                                                    thetax = si.importordertax;
                                                }
                                            }
                                            // A zero rate keeps price and total unchanged.
                                            // Otherwise both are raised by rate percent. For
                                            // example, price 100 with rate "13" gives 100 + 100 *
                                            // 13 / 100 = 113, and a total of 50 becomes 56.5.
                                            if (ValidationHelper.IsNullOrEmpty(thetax) || thetax == "0" || thetax == "0.00")
                                            {
                                                taxprice = item.Price;
                                                taxtotal = item.Total;
                                            }
                                            else
                                            {
                                                // decimal.Parse throws on a rate that is not
                                                // numeric. The exception reaches the catch block,
                                                // which rolls the order back with status 5.
                                                taxprice = item.Price + item.Price * decimal.Parse(thetax) / 100;
                                                taxtotal = item.Total + item.Total * decimal.Parse(thetax) / 100;
                                            }
                                            db.AddInParam("Tax", thetax);
                                            db.AddInParam("TaxPrice", taxprice);//可以不填
                                            db.AddInParam("TaxTotal", taxtotal);//可以不填


                                            // SaleTotal keeps the pre-tax line total, while
                                            // TaxTotal above holds the tax-inclusive one.
                                            db.AddInParam("SaleTotal", item.Total);
                                            db.AddInParam("KTypeID", ktypeid);
                                            db.AddInParam("Stypeid", stypeid);//仓库所属往来单位id
                                            db.AddInParam("FromBillNumberID", 0);
                                            db.AddInParam("FromBillID", 0);
                                            db.AddInParam("ReachTotal", 0);
                                            db.AddInParam("ReachTaxTotal", 0);
                                            db.AddInParam("RequestBillNumberID", 0);
                                            db.AddInParam("RequestBillID", 0);
                                            // Line insert into OrderBill, linked to the header
                                            // through billNumberID. The From/Request ids and the
                                            // Reach amounts are all 0.
                                            bool affect = db.ExecSQL(@"insert into OrderBill(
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
                                                                Tax,
                                                                KTypeID,
                                                                Stypeid,
                                                                FromBillNumberID,
                                                                FromBillID,
                                                                ReachTotal,
                                                                ReachTaxTotal,
                                                                RequestBillNumberID,
                                                                RequestBillID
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
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,
                                                                @FromBillNumberID,
                                                                @FromBillID,
                                                                @ReachTotal,
                                                                @ReachTaxTotal,
                                                                @RequestBillNumberID,
                                                                @RequestBillID
                                                                )");
                                            // A failed line insert counts as an item failure, the
                                            // same as an unknown product.
                                            if (!affect)
                                            {
                                                j++;
                                            }
                                            else
                                            {
                                                // Only lines that were actually inserted add to the
                                                // header total. This matters only when no failure
                                                // occurred, because otherwise the whole order is
                                                // rolled back anyway.
                                                alltotal += taxtotal;
                                                // Each inserted line is recorded through
                                                // InsertIntoSucOrders, using the same helper so the
                                                // record is part of the open transaction. It is
                                                // keyed by the prefixed bill code, GoodsID,
                                                // ProductID and the shop AppKey. A false result
                                                // counts as an item failure.
                                                bool sucaffect = new RaldalinTableLogic().InsertIntoSucOrders(db, source + orderindex.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey);
                                                if (sucaffect)
                                                {
                                                    // rowtag is incremented only while no failure has
                                                    // occurred in the current order. It is shared across
                                                    // the whole batch and is not reset per order.
                                                    if (j <= 0)
                                                    {
                                                        rowtag++;
                                                    }
                                                }
                                                else
                                                {
                                                    j++;
                                                }
                                            };

                                            #endregion
                                        }

                                        // Any item failure rolls back the whole order with status
                                        // 2. Partial orders are not committed.
                                        if (j > 0)
                                        {
                                            // The not-found record is written only when some
                                            // product numbers were missing. It receives no db
                                            // helper. Failures of line inserts or success records
                                            // lead to status 2 with no such record.
                                            if (noproductid.Trim().Length > 0)
                                                new RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "", si.AppKey, "商品编码为：" + noproductid + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());
                                            orderstatus = "2";
                                            DBransaction = true;
                                        }
                                        else
                                        {
                                            //更新订单总额:原因是行估清的商品需要重新统计总额
                                            db.AddInParam("_alltotal", alltotal);
                                            // Replaces the provisional FinalFee total with the sum
                                            // of the tax-inclusive line totals. For example, lines
                                            // of 100 and 50 at rate 13 give 113 + 56.5 = 169.5.
                                            db.AddInParam("billNumberId", billnumberid);
                                            db.ExecSQL(@"update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                        }
                                    }
                                    #endregion

                                }

                                //事务提交
                                if (DBransaction)
                                {
                                    // Rollback removes the header, the lines and the success
                                    // records inserted for this order in this transaction.
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    // Commit happens only when no failure flag was set along any
                                    // of the paths above.
                                    db.CommitTransaction();
                                }
                                // inTran is cleared once the transaction has been closed, so a
                                // later exception in this iteration does not try to roll back a
                                // transaction that is already finished.
                                inTran = false;
                                // Both committed and rolled-back orders are added to sucorderid
                                // here.
                                sucorderid += orderindex.OrderID + ",";
                            }
                            else
                            {
                                //记录已经下载过来的订单
                                sucorderid += orderindex.OrderID + ",";
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the exception message is logged, without the order id, then the
                            // order is finished with status 5.
                            ILog logger = LogHelper.GetLogger();
                            logger.Content.AppendNewLine(ex.Message);
                            logger.WriteLog();
                            // Rolls back only if this iteration opened a transaction that is still
                            // open. An exception in the duplicate-check query, before
                            // BeginTransaction, skips the rollback.
                            if (inTran) db.RollbackTransaction();
                            orderstatus = "5";
                        } 
                        // Every order that did not go through the gift path gets exactly one
                        // fragment, whether it was imported, skipped as existing, rolled back or
                        // failed with an exception.
                        content.AppendFormat(modelxml, orderindex.OrderID, orderstatus);
                        #endregion
                    }

                }


                // All fragments, including those from the gift path, are placed inside the single
                // Orders root element.
                return string.Format(returnxml, content.ToString());
            }
            else
            {
                // For any softordertype other than "1", the whole list, including any "rede"
                // orders, is handled by the outbound-bill method, which returns the same XML
                // shape.
                return InsertOrderChuKuDan82_ERP(db, list, si, source);
            }


        }

        /// <summary>
        /// Imports one "rede" order as a gift bill in BillIndex and GiveBill, with its own
        /// duplicate check and transaction. It returns only one Order fragment without a
        /// declaration or root element, and the callers place it inside their Orders document.
        /// </summary>
        protected string InsertOrderZengSongDan82_ERP(IDataBase db, OrderInfo orderindex, ShopInfo si, string source)
        {
            #region 初始化接口数据库帮助类
            // Lazy fallback to the soft database context. The callers in this class already pass a
            // helper, so this matters only for other callers.
            if (db == null)
            {
                //初始化接口数据库帮助类
                db = DatabaseContext.GetSoftDB();
            }
            #endregion
            string sucorderid = "";
            int rowtag = 0;
            // Only the per-order fragment template is used here. The outer document is built by
            // the caller.
            string modelxml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder content = new StringBuilder();
            // The bill type is fixed to "139" for every gift bill instead of coming from
            // GetVchType, so its duplicate check is independent of the shop's configured type.
            string BillType = "139";
            string orderstatus = "1";//1成功，2出现失败商品，3插入订单失败，4在软件中已经存在该订单,5插入备注单失败，
            //6、该订单下没有可处理的商品

            //防止处理过的订单再次处理
            bool inTran = false;
            try
            {
                #region 订单逻辑
                int j = 0;
                db.AddInParam("billcode", source + orderindex.OrderID);
                db.AddInParam("BillType", BillType);
                // Gift bills are looked up in BillIndex, not OrderIndex, so an existing sales
                // order with the same bill code does not block the gift bill.
                DataTable dt_orderindex = db.GetDataTable(@"select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                if (dt_orderindex == null || dt_orderindex.Rows.Count == 0)
                {
                    bool DBransaction = false;
                    db.BeginTransaction();
                    inTran = true;
                    // Checks inside the open transaction whether BillIndex has a DealBTypeID
                    // column. The result decides which of the two header inserts is used.
                    bool hasDealBTypeId = db.HasData("SELECT * FROM SYSCOLUMNS WHERE ID=OBJECT_ID('BillIndex') AND NAME='DealBTypeID'");
                    // GiveBill's CargoID column decides whether lines are written with a storage
                    // location and the extra itemid, iscombined, nqty and mqty columns.
                    bool hasCargoId = db.HasData("SELECT * FROM SYSCOLUMNS  WHERE  ID= OBJECT_ID('GiveBill') AND NAME= 'CargoID'");
                    // GiveBill's KTypeId column is checked only to decide whether the CargoID line
                    // insert also writes the warehouse id.
                    bool hasKTypeId = db.HasData("SELECT * FROM SYSCOLUMNS  WHERE  ID= OBJECT_ID('GiveBill') AND NAME= 'KTypeId'");
                    // The period and the customer, employee and warehouse resolution work exactly
                    // as in ImportOrder, with shop defaults for empty or unknown codes and the
                    // warehouse's stypeid when a warehouse matches.
                    string period = ECSyncFactory.GetConfig().GetPeriod(db);
                    string dtypeid = si.DtypeID;
                    string stypeid = si.StypeID;
                    //获取客户ID[BtypeInfo]
                    string btypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                    {
                        btypeid = si.BtypeID;
                    }
                    else
                    {
                        Raldalin.Models.Model.BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                        if (btypeinfo == null)
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            btypeid = btypeinfo.BtypeID;
                        }
                    }
                    //获取管家婆责任人ID[EmployeeInfo]
                    string etypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                    {
                        etypeid = si.EtypeID;
                    }
                    else
                    {
                        EmployeeInfo etypeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                        if (etypeinfo == null)
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            etypeid = etypeinfo.EtypeID;
                        }
                    }
                    //获取仓库ID[KtypeInfo]
                    string ktypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                    {
                        ktypeid = si.KtypeID;
                    }
                    else
                    {
                        KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                        if (k == null)
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            ktypeid = k.KtypeID;
                            stypeid = k.StypeID;
                        }
                    }

                    db.AddInParam("BillCode", source + orderindex.OrderID);
                    db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                    db.AddInParam("BillType", BillType);
                    db.AddInParam("Explain", SubOrderCommentLength(orderindex.BuyerMemo, 250));//买家备注

                    #region 财务备注
                    // Same flag-driven comment segments as the sales-order path, each appended as
                    // "label：value " in a fixed order.
                    string comment = "gallelia:";
                    if (si.orderno == "1")
                    {
                        comment += "订单号：" + orderindex.OrderID + " ";
                    }
                    if (si.shouhuoren == "1")
                    {
                        comment += "收货人：" + orderindex.AddName + " ";
                    }
                    if (si.shouhuorenmobile == "1")
                    {
                        comment += "手机：" + orderindex.AddMobile + " ";
                    }
                    if (si.shouhuorentel == "1")
                    {
                        comment += "电话：" + orderindex.AddTel + " ";
                    }
                    if (si.shouhuorenaddress == "1")
                    {
                        comment += "收货地址：" + orderindex.AddAddr + " ";
                    }
                    if (si.peisong == "1")
                    {
                        comment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                    }
                    if (si.wuliufee == "1")
                    {
                        comment += "物流配送费：" + orderindex.DlyFee + " ";
                    }
                    if (si.whichshop == "1")
                    {
                        comment += "来源店铺：" + si.ShopName + " ";
                    }
                    if (si.jingshouren == "1")
                    {
                        comment += "经手人：" + orderindex.Employee + " ";
                    }
                    if (si.yundanhao == "1")
                    {
                        comment += "运单号：" + orderindex.TravelNo + " ";
                    }
                    if (si.payname == "1")
                    {
                        comment += "付款方式：" + orderindex.PayName + " ";
                    }
                    if (ValidationHelper.IsNullOrEmpty(comment))
                    {
                        // The fallback wording here differs from the sales-order fallback only in
                        // its leading label.
                        comment = "积分换购|赠送单:给【" + orderindex.AddName + "】,【电话："
                                 + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式：" + orderindex.DlyName
                                 + ",物流配送费：" + orderindex.DlyFee;
                    }
                    // Here the redemption tag is placed in front of the comment and before
                    // truncation, so the 220-character limit below includes the tag.
                    if (orderindex.BuyerMemo.Contains("积分换购"))
                    {
                        comment = "【积分换购】" + comment;
                    }
                    // Gift comments are cut to 220 characters, not the 250 used on the other
                    // paths.
                    comment = SubOrderCommentLength(comment, 220);//财务备注
                    #endregion

                    db.AddInParam("Comment", comment);//备注

                    db.AddInParam("BtypeId", btypeid);
                    db.AddInParam("EtypeId", etypeid);
                    db.AddInParam("Ktypeid", ktypeid);
                    db.AddInParam("STypeID", stypeid);
                    // The auditor field is a fixed "00001", not the resolved employee id.
                    db.AddInParam("Checke", "00001");
                    db.AddInParam("Period", period);
                    db.AddInParam("RedWord", "0");
                    db.AddInParam("DtypeId", dtypeid);
                    // The bill is saved as a draft through the draft parameter "1".
                    db.AddInParam("draft", "1");
                    db.AddInParam("TEL", orderindex.DlyName);
                    db.AddInParam("PackWay", "");
                    db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);//税率
                    db.AddInParam("OrderId", 0);
                    db.AddInParam("waybillcode", orderindex.TravelNo);
                    // Gift bills carry no money: totalmoney and totalinmoney are 0, and only
                    // totalqty comes from the order.
                    db.AddInParam("totalmoney", 0);
                    db.AddInParam("totalinmoney", 0);
                    db.AddInParam("totalqty", orderindex.ItemsQty);
                    // ifcheck is "f", and checkTime is set to the current time even though the
                    // bill is a draft.
                    db.AddInParam("ifcheck", "f");
                    db.AddInParam("ptypeid", "");
                    db.AddInParam("ktypeid2", "");
                    db.AddInParam("ktypeid3", "");
                    db.AddInParam("vipCZMoney", 0);
                    db.AddInParam("checkTime", DateTime.Now);
                    db.AddInParam("IfAudit", "");
                    db.AddInParam("Assessor", "");
                    db.AddInParam("Audit_explain", "");
                    // OtherInOutType is -1 and CID is "1". CID is used only by the DealBTypeID
                    // variant of the insert.
                    db.AddInParam("OtherInOutType", "-1");
                    db.AddInParam("CID", "1");
                    //增加字段dealbtypeid存储往来单位 
                    string sqlbillindex = string.Empty;
                    // On databases with DealBTypeID, the resolved customer id is written twice, to
                    // btypeid and to DealBTypeID, together with CID and a literal Rate of 1. Both
                    // variants write alertday 9999 and an empty atypeid.
                    if (hasDealBTypeId)
                    {
                        sqlbillindex = @"INSERT INTO [BillIndex] ([btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney], [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax], [OrderId], [waybillcode], [TEL], [DtypeId], STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,DealBTypeID,CID,Rate ) VALUES (@btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period, @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@btypeid,@CID,1 )";
                    }
                    else
                    {
                        // Without DealBTypeID, the insert leaves out DealBTypeID, CID and Rate.
                        // All other columns and values match the variant above.
                        sqlbillindex = @"INSERT INTO [BillIndex] ([btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney], [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax], [OrderId], [waybillcode], [TEL], [DtypeId], STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft ) VALUES (@btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period, @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft )";
                    }
                    // A false result from the header insert gives status 5 and skips the readback
                    // and the lines.
                    bool isInsertOrderIndex = db.ExecSQL(sqlbillindex);

                    if (!isInsertOrderIndex)
                    {
                        orderstatus = "5";
                        DBransaction = true;
                    }
                    else
                    {
                        string billnumberid = "";
                        db.AddInParam("billcode", source + orderindex.OrderID);
                        db.AddInParam("BillType", BillType);
                        // Reads back the newest matching billNumberId in BillIndex for this bill
                        // code and the fixed type 139.
                        DataTable dt_bn = db.GetDataTable(@"select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                        if (dt_bn == null || dt_bn.Rows.Count == 0)
                        {
                            // As on the other paths, a missing readback only sets the rollback
                            // flag. The line loop still runs with an empty id, and the rollback
                            // then discards what it inserted.
                            orderstatus = "5";
                            DBransaction = true;
                        }
                        else
                        {
                            billnumberid = dt_bn.Rows[0]["billNumberId"].ToString();
                        }

                        #region 获取商品信息并根据状态处理
                        List<OrderItemInfo> items = orderindex.OrderItems;
                        if (items == null || items.Count == 0)
                        {
                            // A gift order without items is rolled back with status 6.
                            orderstatus = "6";//该订单下没有可处理的商品
                            DBransaction = true;
                        }
                        else
                        {
                            string noproductid = "";
                            // Each item is matched by ProductNo. Unknown products are collected
                            // into noproductid and counted in j, exactly as on the sales-order
                            // path.
                            foreach (OrderItemInfo item in items)
                            {
                                string productid = "";
                                #region 查询出该商品在相应数据库中的ID
                                ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                if (p == null)
                                {
                                    j++;
                                    noproductid += noproductid.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                    continue;
                                }
                                productid = p.ProductID.ToString();
                                #endregion
                                #region 插入订单明细表

                                db.AddInParam("billNumberID", billnumberid);
                                db.AddInParam("ptypeid", productid);
                                db.AddInParam("qty", item.Qty);
                                // goodsno is 0 and OutFactoryDate is the current time for every
                                // gift line.
                                db.AddInParam("goodsno", 0);
                                db.AddInParam("OutFactoryDate", DateTime.Now);
                                // The item memo is cut to 100 characters, and a null memo is
                                // stored as an empty string.
                                db.AddInParam("Comment", item.ItemMemo != null && item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo == null ? "" : item.ItemMemo);
                                db.AddInParam("IsUnit2", 0);//单位转换为【0】
                                db.AddInParam("InputCostPrice", 0);
                                // GoodsOrder and GoodsCostPrice are -1, while InputCostPrice and
                                // GoodsCostTotal are 0. Gift lines carry no price fields at all.
                                db.AddInParam("GoodsOrder", -1);
                                db.AddInParam("GoodsCostPrice", -1);
                                db.AddInParam("GoodsCostTotal", 0);
                                db.AddInParam("Stypeid", stypeid);
                                db.AddInParam("Ktypeid", ktypeid);

                                bool affect = false;
                                // With CargoID available, qty, nqty and mqty all receive the item
                                // quantity, itemid and iscombined are 0, and CargoID takes the
                                // first CargoType location of the resolved warehouse. ISNULL falls
                                // back to 1 when that warehouse has no location.
                                if (hasCargoId)
                                {
                                    string itemSql = @"
INSERT INTO GiveBill(itemid,iscombined,billNumberID,ptypeid,qty,nqty,mqty,goodsno,OutFactoryDate,Comment,IsUnit2,InputCostPrice,GoodsOrder,GoodsCostPrice,GoodsCostTotal,Stypeid,CargoID{0})
VALUES(0,0,@billNumberID,@ptypeid,@qty,@qty,@qty,@goodsno,@OutFactoryDate,@Comment,
@IsUnit2,@InputCostPrice,@GoodsOrder,@GoodsCostPrice,@GoodsCostTotal,@Stypeid,
    ISNULL((
        SELECT TOP 1 cargoid
        FROM   CargoType
        WHERE  KtypeID = @Ktypeid
    ),1){1})";
                                    //自动指派到默认配货区[FNS #75496]
                                    itemSql = string.Format(itemSql, hasKTypeId ? ",KTypeId" : "", hasKTypeId ? ",@Ktypeid" : "");
                                    // Placeholders {0} and {1} add the warehouse column and its
                                    // value only when GiveBill has KTypeId. With it, the text ends
                                    // in ",CargoID,KTypeId)" and "...,1),@Ktypeid)"; without it,
                                    // both placeholders are empty.
                                    affect = db.ExecSQL(itemSql);
                                }
                                else
                                {
                                    // Databases without CargoID get the shorter line insert, which
                                    // has no location, no warehouse id and no nqty or mqty
                                    // columns.
                                    affect = db.ExecSQL(@" 
INSERT INTO GiveBill(billNumberID,ptypeid,qty,goodsno,OutFactoryDate,Comment,IsUnit2,InputCostPrice,GoodsOrder,GoodsCostPrice,GoodsCostTotal,Stypeid)
VALUES(@billNumberID,@ptypeid,@qty,@goodsno,@OutFactoryDate,@Comment,@IsUnit2,@InputCostPrice,@GoodsOrder,@GoodsCostPrice,@GoodsCostTotal,@Stypeid)");
                                }
                                if (!affect)
                                {
                                    j++;
                                }
                                else
                                {
                                    // A successful gift line is recorded through
                                    // InsertIntoSucOrders under the bill code with its source
                                    // prefix. A false result counts as a failure.
                                    bool sucaffect = new RaldalinTableLogic().InsertIntoSucOrders(db, source + orderindex.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey);
                                    if (sucaffect)
                                    {
                                        if (j <= 0)
                                        {
                                            rowtag++;
                                        }
                                    }
                                    else
                                    {
                                        j++;
                                    }
                                };
                                #endregion
                            }
                            // Any item failure rolls back the gift bill with status 2. The
                            // not-found record is written only when product numbers were missing.
                            if (j > 0)
                            {
                                orderstatus = "2";
                                DBransaction = true;
                                if (noproductid.Trim().Length > 0)
                                    new RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "", si.AppKey, "商品编码为：" + noproductid + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());
                            }
                        }
                        #endregion

                    }

                    //事务提交
                    if (DBransaction)
                    {
                        // The rollback removes the gift header, its lines and the success records
                        // of this transaction.
                        db.RollbackTransaction();
                    }
                    else
                    {
                        db.CommitTransaction();
                    }
                    // inTran is cleared after commit or rollback, so the catch block does not roll
                    // back a second time.
                    inTran = false;
                    sucorderid += orderindex.OrderID + ",";
                }
                else
                {
                    //记录已经下载过来的订单
                    sucorderid += orderindex.OrderID + ",";
                }
            }
            catch (Exception ex)
            {
                // The exception message is logged, the transaction is rolled back if it is still
                // open, and the fragment reports status 5.
                ILog logger = LogHelper.GetLogger();
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog();
                if (inTran) db.RollbackTransaction();
                orderstatus = "5";
            }
            // The fragment is appended after the try/catch, so the caller receives exactly one
            // Order element per gift order on every path.
            content.AppendFormat(modelxml, orderindex.OrderID, orderstatus);
            #endregion


            // Only the fragment text is returned. Callers append it directly to their own content
            // builder.
            return content.ToString();
        }

        /// <summary>
        /// Imports non-gift orders as outbound sales bills in BillIndex and SaleBill, and sends
        /// "rede" orders to the gift method. It returns the same XML Orders document as
        /// ImportOrder. It is reached from ImportOrder when softordertype is not "1".
        /// </summary>
        protected string InsertOrderChuKuDan82_ERP(IDataBase db, List<OrderInfo> list, ShopInfo si, string source)
        {
            #region 初始化接口数据库帮助类
            // The helper may already be set by ImportOrder. The fallback applies when the method
            // is called directly with null.
            if (db == null)
            {
                //初始化接口数据库帮助类
                db = DatabaseContext.GetSoftDB();
            }
            #endregion

            string sucorderid = "";
            int rowtag = 0;
            string returnxml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string modelxml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder content = new StringBuilder();
            // The configured bill type is used for the duplicate check, the insert and the
            // readback in BillIndex.
            string BillType = ECSyncFactory.GetConfig().GetVchType(si);
            //中断订单下载
            list = InterruptOrders(list);
            foreach (OrderInfo orderindex in list)
            {
                // The status is declared inside the loop, so every order starts at "1".
                string orderstatus = "1";//1成功，2出现失败商品，3插入订单失败，4在软件中已经存在该订单,5插入备注单失败，
                //6、该订单下没有可处理的商品

                if (orderindex.OrderType.ToString() == "rede")
                {
                    // Gift orders produce their own fragment, with their own status and
                    // transaction.
                    content.Append(InsertOrderZengSongDan82_ERP(db, orderindex, si, source));
                }
                else
                {
                    //防止处理过的订单再次处理
                    bool inTran = false;
                    try
                    {
                        #region 订单逻辑
                        int j = 0;
                        db.AddInParam("billcode", source + orderindex.OrderID);
                        db.AddInParam("BillType", BillType);
                        // The duplicate check runs against BillIndex with the configured bill
                        // type. An existing row only reports status 1, and nothing is written.
                        DataTable dt_orderindex = db.GetDataTable(@"select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                        if (dt_orderindex == null || dt_orderindex.Rows.Count == 0)
                        {
                            bool DBransaction = false;
                            // One transaction per order. The customer, employee and warehouse
                            // resolution below follows the same fallback rules as in ImportOrder.
                            db.BeginTransaction();
                            inTran = true;
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;
                            //获取客户ID[BtypeInfo]
                            string btypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                Raldalin.Models.Model.BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                                if (btypeinfo == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = btypeinfo.BtypeID;
                                }
                            }
                            //获取管家婆责任人ID[EmployeeInfo]
                            string etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo etypeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                                if (etypeinfo == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = etypeinfo.EtypeID;
                                }
                            }
                            //获取仓库ID[KtypeInfo]
                            string ktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                                if (k == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = k.KtypeID;
                                    stypeid = k.StypeID;
                                }
                            }

                            db.AddInParam("BillCode", source + orderindex.OrderID);
                            db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", BillType);
                            db.AddInParam("Explain", SubOrderCommentLength(orderindex.BuyerMemo, 250));//买家备注

                            #region 财务备注
                            // The comment segments are the same as on the sales-order path, except
                            // that this builder has no payment-method segment.
                            string comment = "gallelia:";
                            if (si.orderno == "1")
                            {
                                comment += "订单号：" + orderindex.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                comment += "收货人：" + orderindex.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                comment += "手机：" + orderindex.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                comment += "电话：" + orderindex.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                comment += "收货地址：" + orderindex.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                comment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                comment += "物流配送费：" + orderindex.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                comment += "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                comment += "经手人：" + orderindex.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                comment += "运单号：" + orderindex.TravelNo + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = "网店销售订货单:给【" + orderindex.AddName + "】,【电话："
                                         + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式：" + orderindex.DlyName
                                         + ",物流配送费：" + orderindex.DlyFee;
                            }
                            // The comment is cut to 250 characters, and any redemption tag is
                            // appended afterwards, as in ImportOrder.
                            comment = SubOrderCommentLength(comment, 250);//财务备注
                            #endregion
                            if (orderindex.BuyerMemo.Contains("积分换购"))
                            {
                                comment = comment + "【积分换购】";
                            }

                            db.AddInParam("Comment", comment);//备注

                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            // The auditor is a fixed "00001", and draft is passed as a boolean
                            // true instead of the "1" used for gift bills.
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", orderindex.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);//税率
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", orderindex.TravelNo);
                            // The header total is the amount before discounts: final fee plus
                            // promotion fee plus coupon face value. For example, FinalFee 90,
                            // PmtFee 5 and coupon 5 give totalmoney 100.
                            db.AddInParam("totalmoney", orderindex.FinalFee + orderindex.PmtFee+orderindex.CouponFaceValue);
                            db.AddInParam("totalinmoney", 0); 
                            // The discount amount stored in preferencemoney is promotion fee plus
                            // coupon value, 10 in the example above, so totalmoney minus
                            // preferencemoney equals the final fee.
                            db.AddInParam("preferencemoney", orderindex.PmtFee+orderindex.CouponFaceValue);
                            db.AddInParam("totalqty", orderindex.ItemsQty);
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", "");
                            db.AddInParam("OtherInOutType", "-1");

                            // The header insert writes alertday 9999 and an empty atypeid
                            // literally, and also writes preferencemoney. Unlike ImportOrder, no
                            // later update changes this header's totalmoney.
                            string strSQL = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft,preferencemoney )
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, '', @draft,@preferencemoney )";
                            // A false result from the header insert gives status 5 and skips the
                            // lines.
                            bool isInsertOrderIndex = db.ExecSQL(strSQL);

                            if (!isInsertOrderIndex)
                            {
                                orderstatus = "5";
                                DBransaction = true;
                            }
                            else
                            {
                                string billnumberid = "";
                                db.AddInParam("billcode", source + orderindex.OrderID);
                                db.AddInParam("BillType", BillType);
                                // The billNumberId of the new BillIndex row is read back in the
                                // same way as on the other paths. A missing row sets the rollback
                                // flag but still lets the item loop run.
                                DataTable dt_bn = db.GetDataTable(@"select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                if (dt_bn == null || dt_bn.Rows.Count == 0)
                                {
                                    orderstatus = "5";
                                    DBransaction = true;
                                }
                                else
                                {
                                    billnumberid = dt_bn.Rows[0]["billNumberId"].ToString();
                                }

                                #region 获取商品信息并根据状态处理
                                List<OrderItemInfo> items = orderindex.OrderItems;
                                if (items == null || items.Count == 0)
                                {
                                    // An order without items is rolled back with status 6.
                                    orderstatus = "6";//该订单下没有可处理的商品
                                    DBransaction = true;
                                }
                                else
                                {
                                    decimal alltotal = 0;

                                    string noproductid = "";
                                    string colorLabel = "";
                                    foreach (OrderItemInfo item in items)
                                    {
                                        string productid = "";
                                        #region 查询出该商品在相应数据库中的ID
                                        // Products are matched by ProductNo. An unknown product is
                                        // counted in j, added to noproductid and skipped.
                                        ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                        if (p == null)
                                        {
                                            j++;
                                            noproductid += noproductid.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                            continue;
                                        }
                                        productid = p.ProductID.ToString();
                                        #endregion
                                        #region 插入订单明细表
                                        db.AddInParam("billNumberID", billnumberid);
                                        db.AddInParam("ptypeid", productid);
                                        db.AddInParam("qty", item.Qty);
                                        // Unit price goes to SalePrice, with discount 1 and
                                        // DiscountPrice equal to that price. costprice and goodsno
                                        // are 0.
                                        db.AddInParam("SalePrice", item.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", item.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", item.Total);
                                        decimal taxprice = 0, taxtotal = 0;
                                        //税率优先级：商品>店铺，商品(为空，为0，未定义情况下)
                                        string thetax = item.Tax;
                                        // Same rate priority as in ImportOrder: the item's rate
                                        // first, then the shop's importordertax, then "0".
                                        if (ValidationHelper.IsNullOrEmpty(thetax) || thetax == "0" || thetax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                thetax = "0";
                                            }
                                            else
                                            {
                                                thetax = si.importordertax;
                                            }
                                        }
                                        if (ValidationHelper.IsNullOrEmpty(thetax) || thetax == "0" || thetax == "0.00")
                                        {
                                            taxprice = item.Price;
                                            taxtotal = item.Total;
                                        }
                                        else
                                        {
                                            // A non-zero rate raises price and total by rate
                                            // percent. For example, total 200 at rate "6" gives
                                            // 212. A rate that is not numeric throws, and the
                                            // order ends in the catch block with status 5.
                                            taxprice = item.Price + item.Price * decimal.Parse(thetax) / 100;
                                            taxtotal = item.Total + item.Total * decimal.Parse(thetax) / 100;
                                        }
                                        db.AddInParam("Tax", thetax);//税率
                                        db.AddInParam("TaxPrice", taxprice);//可以不填
                                        db.AddInParam("TaxTotal", taxtotal);//可以不填
                                        // The line comment comes from GetOrderitemsComment for
                                        // each item instead of the truncated item memo used on the
                                        // other paths.
                                        colorLabel = GetOrderitemsComment(item);
                                        db.AddInParam("Comment", colorLabel);
                                        // OrderID is -1, BackQty 0 and ShareFee 0. GoodsOrder and
                                        // GoodsCostPrice are -1, as on the gift lines.
                                        db.AddInParam("OrderID", -1);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("BackQty", 0);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", item.Total);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("ShareFee", 0);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);

                                        // Line insert into SaleBill, linked to the header through
                                        // billNumberID and carrying both the pre-tax total and the
                                        // tax-inclusive TaxTotal.
                                        bool affect = db.ExecSQL(@"insert into SaleBill(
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
                                                                Tax,
                                                                KTypeID,
                                                                Stypeid,
                                                                ShareFee,OutFactoryDate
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
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,
                                                                @ShareFee,@OutFactoryDate
                                                                )");
                                        if (!affect)
                                        {
                                            j++;
                                        }
                                        else
                                        {
                                            alltotal += taxtotal;
                                            // Inserted lines are recorded through
                                            // InsertIntoSucOrders under the prefixed bill code. A
                                            // false result counts as an item failure.
                                            bool sucaffect = new RaldalinTableLogic().InsertIntoSucOrders(db, source + orderindex.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey);
                                            if (sucaffect)
                                            {
                                                if (j <= 0)
                                                {
                                                    rowtag++;
                                                }
                                            }
                                            else
                                            {
                                                j++;
                                            }
                                        };

                                        #endregion
                                    }

                                    // Any item failure rolls back the outbound bill with status 2,
                                    // and missing product numbers are then logged in one record.
                                    if (j > 0)
                                    {
                                        orderstatus = "2";
                                        DBransaction = true;
                                        if (noproductid.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "", si.AppKey, "商品编码为：" + noproductid + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());
                                    }
                                  
                                }
                                #endregion

                            }

                            //事务提交
                            if (DBransaction)
                            {
                                // The rollback removes the header, the lines and the success
                                // records of this order.
                                db.RollbackTransaction();
                            }
                            else
                            {
                                // On commit, the header keeps the pre-discount totalmoney computed
                                // from the order fees.
                                db.CommitTransaction();
                            }
                            // inTran is cleared after the transaction closes, so the catch block
                            // does not roll back twice.
                            inTran = false;
                            sucorderid += orderindex.OrderID + ",";
                        }
                        else
                        {
                            //记录已经下载过来的订单
                            sucorderid += orderindex.OrderID + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception message is logged, the transaction is rolled back only if
                        // still open, and the order is reported with status 5.
                        ILog logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog();
                        if (inTran) db.RollbackTransaction();
                        orderstatus = "5";
                    }
                    // One fragment is appended per non-gift order, whatever its outcome.
                    content.AppendFormat(modelxml, orderindex.OrderID, orderstatus);
                    #endregion
                }

            }


            // The fragments from both this method and the gift method are wrapped in the single
            // Orders document.
            return string.Format(returnxml, content.ToString());
        }

        /// <summary>
        /// Imports return orders as sales return bills. It returns the comma-joined RIDs of the
        /// returns it has committed or found already imported, not XML.
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> list, ShopInfo si)
        {
            #region 初始化接口数据库帮助类
            // Lazy fallback to the soft database context when no helper is passed in.
            if (db == null)
            {
                //初始化接口数据库帮助类
                db = DatabaseContext.GetSoftDB();
            }
            #endregion
            // rowtag counts recorded return lines while no failure has occurred in the current
            // return. sucrid collects the RIDs for the return value.
            int rowtag = 0;
            string sucrid = "";
            // Returns use the fixed bill type "45" in BillIndex, independent of the shop's
            // configured type.
            string billtype = "45";

            // No InterruptOrders pass and no "rede" routing: every entry in the list is handled as
            // a return.
            foreach (OrderInfo orderindex in list)
            {

                //防止处理过的订单再次处理
                bool inTran = false;
                try
                {
                    #region 订单逻辑
                    int j = 0;
                    // The return bill code combines a fixed prefix, the order id and the return
                    // id. For example, order 123 with RID 7 gives the prefix followed by "123_7",
                    // so each return of one order gets its own bill.
                    db.AddInParam("billcode", "galleliaTH_" + orderindex.OrderID + "_" + orderindex.RID);
                    db.AddInParam("BillType", billtype);
                    DataTable dt_orderindex = db.GetDataTable(@"select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // An existing return bill is not written again, but its RID is still reported
                    // as handled.
                    if (dt_orderindex == null || dt_orderindex.Rows.Count == 0)
                    {
                        bool DBransaction = false;
                        // One transaction per return. Customer, employee and warehouse are
                        // resolved with the same fallbacks as for orders.
                        db.BeginTransaction();
                        inTran = true;
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;
                        //获取客户ID[BtypeInfo]
                        string btypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            Raldalin.Models.Model.BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                            if (btypeinfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = btypeinfo.BtypeID;
                            }
                        }
                        //获取管家婆责任人ID[EmployeeInfo]
                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo etypeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                            if (etypeinfo == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = etypeinfo.EtypeID;
                            }
                        }
                        //获取仓库ID[KtypeInfo]
                        string ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                            if (k == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = k.KtypeID;
                                stypeid = k.StypeID;//仓库所属往来单位
                            }
                        }

                        db.AddInParam("BillCode", "galleliaTH_" + orderindex.OrderID + "_" + orderindex.RID);
                        db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", billtype);
                        db.AddInParam("Explain", SubOrderCommentLength(orderindex.BuyerMemo, 250));//买家备注

                        #region 财务备注
                        // The return comment uses the same segments and fallback wording as the
                        // sales-order comment, including the payment method segment.
                        string comment = "gallelia:";
                        if (si.orderno == "1")
                        {
                            comment += "订单号：" + orderindex.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment += "收货人：" + orderindex.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment += "手机：" + orderindex.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment += "电话：" + orderindex.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment += "收货地址：" + orderindex.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment += "物流配送费：" + orderindex.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment += "经手人：" + orderindex.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment += "运单号：" + orderindex.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            comment += "付款方式：" + orderindex.PayName + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + orderindex.AddName + "】,【电话："
                                     + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式：" + orderindex.DlyName
                                     + ",物流配送费：" + orderindex.DlyFee;
                        }
                        // The comment is cut to 250 characters, and the redemption tag is appended
                        // after the cut.
                        comment = SubOrderCommentLength(comment, 250);//财务备注
                        #endregion
                        if (orderindex.BuyerMemo.Contains("积分换购"))
                        {
                            comment = comment + "【积分换购】";
                        }
                        db.AddInParam("Comment", comment);//备注

                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        // The auditor is the fixed "00001" and draft is true, as on the
                        // outbound-bill path.
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        db.AddInParam("TEL", orderindex.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);//税率
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", orderindex.TravelNo);
                        // The return header total is the order's final fee, and totalinmoney is 0.
                        db.AddInParam("totalmoney", orderindex.FinalFee);
                        db.AddInParam("totalinmoney", 0);
                        db.AddInParam("totalqty", orderindex.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);
                        db.AddInParam("checkTime", DateTime.Now);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        db.AddInParam("Audit_explain", "");
                        db.AddInParam("OtherInOutType", "-1");
                        // This atypeid parameter is added, but the insert below writes an empty
                        // string literal into atypeid.
                        db.AddInParam("atypeid", "0000100001");

                        // The return header insert writes alertday 3, where the other BillIndex
                        // inserts use 9999, and an empty atypeid.
                        string strSQL = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,draft,atypeid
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,3,@draft,''
                                                        )";
                        // A false result from the header insert sets only the rollback flag.
                        // Returns have no status code, and a failure shows only as a missing RID.
                        bool isInsertOrderIndex = db.ExecSQL(strSQL);

                        if (!isInsertOrderIndex)
                        {
                            DBransaction = true;
                        }
                        else
                        {
                            string billnumberid = "";
                            db.AddInParam("billcode", "galleliaTH_" + orderindex.OrderID + "_" + orderindex.RID);
                            db.AddInParam("BillType", billtype);
                            // The new header's billNumberId is read back by the composite bill
                            // code and type 45. A missing row flags rollback, and the item loop
                            // still runs.
                            DataTable dt_bn = db.GetDataTable(@"select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dt_bn == null || dt_bn.Rows.Count == 0)
                            {
                                DBransaction = true;
                            }
                            else
                            {
                                billnumberid = dt_bn.Rows[0]["billNumberId"].ToString();
                            }

                            #region 获取商品信息并根据状态处理
                            List<OrderItemInfo> items = orderindex.OrderItems;
                            if (items == null || items.Count == 0)
                            {
                                // A return without items is rolled back.
                                DBransaction = true;
                            }
                            else
                            {
                                decimal alltotal = 0;
                                foreach (OrderItemInfo item in items)
                                {
                                    string productid = "";
                                    #region 查询出该商品在相应数据库中的ID
                                    ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                    if (p == null)
                                    {
                                        j++;
                                        // On this path, each unknown product is logged right away
                                        // with its own GoodsID, ProductID and a yyyy-MM-dd date,
                                        // instead of one combined record after the loop.
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + item.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单下载失败", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                                        continue;
                                    }
                                    productid = p.ProductID.ToString();
                                    #endregion


                                    #region 插入订单明细表
                                    db.AddInParam("billNumberID", billnumberid);
                                    db.AddInParam("ptypeid", productid);
                                    db.AddInParam("qty", item.Qty);
                                    db.AddInParam("SalePrice", item.Price);
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("DiscountPrice", item.Price);
                                    db.AddInParam("costprice", 0);
                                    db.AddInParam("goodsno", 0);
                                    db.AddInParam("total", item.Total);
                                    decimal taxprice = 0, taxtotal = 0;
                                    //税率优先级：商品>店铺，商品(为空，为0，未定义情况下)
                                    string thetax = item.Tax;
                                    if (ValidationHelper.IsNullOrEmpty(thetax) || thetax == "0" || thetax == "0.00")
                                    {
                                        if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                        {
                                            thetax = "0";
                                        }
                                        else
                                        {
                                            thetax = si.importordertax;
                                        }
                                    }
                                    // Same tax rule as for orders: item rate, then shop rate, then
                                    // zero. For example, price 80 at rate "25" gives TaxPrice 100.
                                    if (ValidationHelper.IsNullOrEmpty(thetax) || thetax == "0" || thetax == "0.00")
                                    {
                                        taxprice = item.Price;
                                        taxtotal = item.Total;
                                    }
                                    else
                                    {
                                        taxprice = item.Price + item.Price * decimal.Parse(thetax) / 100;
                                        taxtotal = item.Total + item.Total * decimal.Parse(thetax) / 100;
                                    }
                                    db.AddInParam("TaxPrice", taxprice);//可以不填
                                    db.AddInParam("TaxTotal", taxtotal);//可以不填
                                    
                                    // Every return line reuses the header's finance comment as its
                                    // line comment.
                                    db.AddInParam("Comment", comment);
                                    db.AddInParam("IsUnit2", 0);
                                    db.AddInParam("InputCostPrice", 0);
                                    db.AddInParam("GoodsOrder", -1);
                                    db.AddInParam("GoodsCostPrice", -1);
                                    db.AddInParam("GoodsCostTotal", 0);
                                    db.AddInParam("SaleTotal", item.Total);
                                    db.AddInParam("Tax", thetax);
                                    db.AddInParam("KTypeID", ktypeid);
                                    db.AddInParam("Stypeid", stypeid);//仓库所属往来单位id
                                    db.AddInParam("OutFactoryDate", DateTime.Now);

                                    // Line insert into saleBackBill with sale price, totals, tax
                                    // and warehouse. Costs are 0 or -1, as on the other paths.
                                    bool affect = db.ExecSQL(@"insert into saleBackBill(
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
                                                                Tax,
                                                                KTypeID,
                                                                Stypeid,
                                                                OutFactoryDate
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
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,
                                                                @OutFactoryDate
                                                                )");
                                    if (!affect)
                                    {
                                        j++;
                                    }
                                    else
                                    {
                                        alltotal += taxtotal;
                                        // Successful return lines are recorded through
                                        // InsertIntoSucTuiHuoOrders, which also receives the RID.
                                        // A false result counts as an item failure.
                                        bool sucaffect = new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + orderindex.OrderID + "_" + orderindex.RID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey, orderindex.RID);
                                        if (sucaffect)
                                        {
                                            if (j <= 0)
                                            {
                                                rowtag++;
                                            }
                                        }
                                        else
                                        {
                                            j++;
                                        }
                                    };

                                    #endregion
                                }

                                // Any item failure, whether an unknown product, a line insert or a
                                // success record, rolls back the whole return.
                                if (j > 0)
                                {
                                    DBransaction = true;
                                }


                            }
                            #endregion

                        }

                        //事务提交
                        if (DBransaction)
                        {
                            // After a rollback, the RID is left out of the result, so the caller
                            // can tell this return was not imported.
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            // A RID is added only after a commit. Returns that were rolled back or
                            // threw are left out of the list.
                            sucrid += orderindex.RID + ",";
                        }
                        // inTran is cleared once the transaction has closed.
                        inTran = false;
                    }
                    else
                    {
                        //记录已经下载过来的订单
                        sucrid += orderindex.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is logged, and the transaction is rolled back if it is
                    // still open. No RID is added for this return.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog();
                    if (inTran) db.RollbackTransaction();
                    
                }
                #endregion

            }

            // Each RID was appended with a trailing comma, and the collected string is passed
            // through StringHelper.LostStr with the comma before it is returned.
            sucrid = StringHelper.LostStr(sucrid, ",");
            // The result may be empty when no return was committed or found existing.
            return sucrid;
        }
    }
}
