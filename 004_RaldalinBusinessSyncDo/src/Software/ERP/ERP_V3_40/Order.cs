/*
 * Imports storefront orders and returns into the accounting database, with one transaction per
 * order. Each import checks whether a bill with the same code and type already exists, inserts a
 * header row, reads back its generated billNumberId, inserts one detail row per item, and then
 * commits or rolls back. Counterparty, employee and warehouse IDs come from lookups by the order's
 * codes and fall back to the shop defaults in ShopInfo. The header comment is built from the order
 * fields the shop has switched on, and each line gets a tax-inclusive price and total. ImportOrder
 * chooses between an OrderIndex/OrderBill path and InsertOrderChuKuDan_V340's BillIndex/SaleBill
 * path by si.softordertype, and both return a per-order XML status, while ImportTuiHuodanOrder
 * writes BillIndex/saleBackBill rows and returns a comma-joined list of RIDs. All statements share
 * the one IDataBase, and each statement's parameters are added through AddInParam just before it
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_40
{
    /// <summary>
    /// 订单处理类
    /// </summary>
    public class Order : Business.SyncDo.Software.ERP.Base.BaseOrder
    {
        #region 360会员卡充值  方法重写

        /// <summary>
        /// 导入360会员卡充值单 默认不重写啥都不干
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // The method ignores db, li and si and returns an empty string, so callers get no
            // imported IDs back and nothing is written.
            return "";
        }

        #endregion
        #region 导入退货订单

        /// <summary>
        /// 导入订单 
        /// </summary>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> li, ShopInfo si)
        {
            // A null db is replaced by the soft database from DatabaseContext before the loop, so
            // every later lookup, insert and transaction call can use db without its own null
            // check.
            if (db == null) db = DatabaseContext.GetSoftDB();

            // result gathers the RIDs reported back to the caller, each followed by a comma.
            // sucCount counts detail lines that were recorded while the current return had no
            // error yet.
            int sucCount = 0; string result = "";
            // Every return handled here uses bill type 45, both in the duplicate check and in the
            // header insert, so the two stay in step only while they read the same value.
            string vchType = "45";
            // Each return is processed on its own. A failure in one return rolls back only that
            // return's transaction, and the loop goes on with the next.
            foreach (OrderInfo order in li)
            {
                try
                {
                    // error counts failed detail lines for this return. Any value above zero after
                    // the item loop makes the whole return roll back.
                    int error = 0;
                    //判断单据是否已经导入
                    db.AddInParam("billcode", "galleliaTH_" + order.OrderID + "_" + order.RID);
                    db.AddInParam("BillType", vchType);
                    // The bill code joins a fixed prefix, the order ID and the return's RID, so
                    // order 1001 with RID 7 gives galleliaTH_1001_7. Two returns against the same
                    // order therefore get separate bills. A BillIndex row with that code and type
                    // means this return was imported before.
                    DataTable dtOrderCode = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");

                    if (dtOrderCode != null && dtOrderCode.Rows.Count > 0)
                    {
                        // An already imported return still counts as done. Its RID goes into the
                        // result and no transaction is opened for it.
                        result = result + order.RID + ",";
                        continue;
                    }

                    bool ifRollBack = false;
                    // The transaction opens only after the duplicate check. Every path below must
                    // end in CommitTransaction or RollbackTransaction, and the ifRollBack flag and
                    // the catch block provide those endings.
                    db.BeginTransaction();
                    // The accounting period is read from the database inside the transaction and
                    // stored on the header row.
                    String period = ECSyncFactory.GetConfig().GetPeriod(db);

                    #region 拼装订单主表信息

                    //往来code
                    string dtypeID = si.DtypeID;
                    string stype = si.StypeID;

                    // The counterparty comes from the order's member code when one is given and
                    // the lookup finds a record. An empty code or a failed lookup falls back to
                    // si.BtypeID.
                    string btypeID = "";
                    if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                    {
                        btypeID = si.BtypeID;
                    }
                    else
                    {
                        BtypeInfo info_btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                        if (info_btype == null)
                        {
                            btypeID = si.BtypeID;
                        }
                        else
                        {
                            btypeID = info_btype.BtypeID;
                        }
                    }

                    // The employee is resolved the same way: it is looked up by order.Employee,
                    // and si.EtypeID is the default when that value is empty or unknown.
                    string etypeID = "";
                    if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                    {
                        etypeID = si.EtypeID;
                    }
                    else
                    {
                        EmployeeInfo info_etypeID = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                        if (info_etypeID == null)
                        {
                            etypeID = si.EtypeID;
                        }
                        else
                        {
                            etypeID = info_etypeID.EtypeID;
                        }
                    }

                    // The warehouse follows the same rule. It is looked up by order.KUserCode and
                    // defaults to si.KtypeID.
                    string ktypeID = "";
                    if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                    {
                        ktypeID = si.KtypeID;
                    }
                    else
                    {
                        KtypeInfo info_ktypeID = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                        if (info_ktypeID == null)
                        {
                            ktypeID = si.KtypeID;
                        }
                        else
                        {
                            ktypeID = info_ktypeID.KtypeID;
                        }
                    }
                    // BillCode repeats the value from the duplicate check, so the billNumberId
                    // lookup further down finds this header by the same code and type.
                    db.AddInParam("BillCode", "galleliaTH_" + order.OrderID + "_" + order.RID);
                    // BillDate keeps only the calendar day of order.CreateTime, in yyyy-MM-dd
                    // form. The time of day is dropped.
                    db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                    db.AddInParam("BillType", vchType);
                    // The buyer's memo goes to the Explain column after SubOrderCommentLength with
                    // a limit of 250. It is kept apart from the Comment column built below.
                    db.AddInParam("Explain", SubOrderCommentLength(order.BuyerMemo, 250));
                    //拼接订单留言
                    String _memo = "gallelia:";

                    // Each shop flag set to "1" appends one labelled field and a trailing space,
                    // in this fixed order. For example, with only payname and orderno on, the memo
                    // reads gallelia:付款方式：<pay name> 订单号：<order id> followed by a space.
                    if (si.payname == "1")
                    {
                        _memo = _memo + "付款方式：" + order.PayName + " ";
                    }

                    if (si.orderno == "1")
                    {
                        _memo = _memo + "订单号：" + order.OrderID + " ";
                    }

                    if (si.shouhuoren == "1")
                    {
                        _memo = _memo + "收货人：" + order.AddName + " ";
                    }

                    if (si.shouhuorenmobile == "1")
                    {
                        _memo = _memo + "手机：" + order.AddMobile + " ";
                    }

                    if (si.shouhuorentel == "1")
                    {
                        _memo = _memo + "电话：" + order.AddTel + " ";
                    }

                    if (si.shouhuorenaddress == "1")
                    {
                        _memo = _memo + "收货地址：" + order.AddAddr + " ";
                    }

                    if (si.peisong == "1")
                    {
                        // The delivery name and the delivery time are joined with no separator
                        // between them.
                        _memo = _memo + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                    }

                    if (si.wuliufee == "1")
                    {
                        _memo = _memo + "物流配送费：" + order.DlyFee + " ";
                    }

                    if (si.whichshop == "1")
                    {
                        _memo = _memo + "来源店铺：" + si.ShopName + " ";
                    }

                    if (si.jingshouren == "1")
                    {
                        _memo = _memo + "经手人：" + order.Employee + " ";
                    }

                    if (si.yundanhao == "1")
                    {
                        _memo = _memo + "运单号：" + order.TravelNo + " ";
                    }

                    if (ValidationHelper.IsNullOrEmpty(_memo))
                    {
                        _memo = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】"
                                + ",配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                    }

                    // On returns the whole memo passes through the 250 limit, and no
                    // points-exchange tag is added afterwards as it is on the two sales paths.
                    db.AddInParam("Comment", SubOrderCommentLength(_memo, 250));

                    db.AddInParam("BtypeId", btypeID);

                    db.AddInParam("EtypeId", etypeID);

                    db.AddInParam("Ktypeid", ktypeID);

                    // Checke takes a fixed code here and in InsertOrderChuKuDan_V340, while the
                    // OrderIndex path stores the resolved employee ID in that column.
                    db.AddInParam("Checke", "00001");

                    db.AddInParam("Period", period);

                    db.AddInParam("RedWord", "0");

                    db.AddInParam("DtypeId", dtypeID);

                    db.AddInParam("draft", true);

                    db.AddInParam("TEL", order.DlyName);


                    db.AddInParam("PackWay", "");
                    // The header Tax is the shop's import tax rate as text, with "0" used when
                    // that setting is null or empty.
                    db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                    // OrderId on the header is fixed at 0. The storefront order ID appears in the
                    // bill code, and in the comment only when the orderno flag is on.
                    db.AddInParam("OrderId", 0);

                    db.AddInParam("waybillcode", order.TravelNo);
                    // totalmoney starts as order.FinalFee. After all lines succeed it is
                    // overwritten with the sum of their tax-inclusive totals, and if any line
                    // fails the whole row is rolled back instead.
                    db.AddInParam("totalmoney", order.FinalFee);
                    db.AddInParam("totalinmoney", 0);
                    // totalqty is taken from order.ItemsQty as given and is not recomputed from
                    // the item lines.
                    db.AddInParam("totalqty", order.ItemsQty);

                    db.AddInParam("ifcheck", "f");
                    db.AddInParam("ptypeid", "");
                    db.AddInParam("ktypeid2", "");
                    db.AddInParam("IfAudit", "");
                    db.AddInParam("Assessor", "");
                    db.AddInParam("Audit_explain", "");

                    //单据索引表
                    db.AddInParam("atypeid", "0000100001");


                    // The header insert writes alertday as a literal 3 instead of a parameter.
                    // atypeid is bound from the parameter added just above.
                    string strInBillIndex = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                                      ifcheck,ptypeid,ktypeid2,IfAudit,Assessor,Audit_explain,draft,atypeid,alertday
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
                                                          @DtypeId,                                          @ifcheck,@ptypeid,@ktypeid2,@IfAudit,@Assessor,@Audit_explain,@draft,@atypeid,3
                                                        )";
                    // When ExecSQL reports failure, the whole detail section is skipped and
                    // control goes straight to the rollback below.
                    bool exeBillIndex = db.ExecSQL(strInBillIndex);
                    if (!exeBillIndex)
                    {
                        ifRollBack = true;
                    }
                    else
                    {
                        #endregion
                        #region 拼装订单从表信息（订单详情）
                        // billNumberId is the key generated for the new header, and it links every
                        // saleBackBill row to that header.
                        string billNumberId = "";

                        db.AddInParam("billcode", "galleliaTH_" + order.OrderID + "_" + order.RID);
                        db.AddInParam("BillType", "45");
                        // The duplicate check found no earlier row with this code and type, so the
                        // newest match inside the transaction is the header just inserted. If it
                        // cannot be read back, ifRollBack is set, and the item section still runs
                        // before the final rollback.
                        DataTable dtNumID = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                        if (dtNumID == null || dtNumID.Rows.Count == 0)
                        {
                            ifRollBack = true;
                        }
                        else
                        {
                            billNumberId = dtNumID.Rows[0]["billNumberId"].ToString();
                        }

                        // A return with a null or empty item list is treated as a failure and
                        // rolled back, so no header without lines is committed.
                        List<OrderItemInfo> orderItems = order.OrderItems;
                        if (orderItems == null || orderItems.Count == 0)
                        {
                            ifRollBack = true;
                        }
                        else
                        {
                            // _alltotal sums the tax-inclusive totals of the lines that were
                            // inserted and recorded. It replaces the header total only when every
                            // line succeeded.
                            decimal _alltotal = 0;
                            foreach (OrderItemInfo od in orderItems)
                            {
                                string ptypeid = "";

                                // Each item is matched to an ERP product by od.Goods.ProductNo,
                                // and the ERP product's ID becomes the line's ptypeid.
                                ProductInfo prodInfo = ECSyncFactory.GetProduct().GetProductInfo(db, od.Goods.ProductNo);

                                if (prodInfo == null)
                                {
                                    error += 1;
                                    // A missing product writes one failed-order record per missing
                                    // item, with the product number in the message and the order
                                    // date. Unlike the success record further down, this call is
                                    // not given db. The loop keeps going, so every missing product
                                    // gets its own record.
                                    new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, od.Goods.GoodsID.ToString(), od.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + od.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", order.CreateTime.ToString("yyyy-MM-dd"));
                                }
                                else
                                {
                                    ptypeid = prodInfo.ProductID.ToString();
                                    db.AddInParam("billNumberID", billNumberId);
                                    db.AddInParam("ptypeid", ptypeid);
                                    db.AddInParam("qty", od.Qty);
                                    // Sale price and discounted price are both od.Price, with a
                                    // discount factor of 1, so no item-level discount reaches the
                                    // bill.
                                    db.AddInParam("SalePrice", od.Price);
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("DiscountPrice", od.Price);
                                    db.AddInParam("costprice", 0);
                                    db.AddInParam("goodsno", 0);
                                    db.AddInParam("total", od.Total);
                                    decimal taxPrice = (decimal)0;
                                    decimal taxTotal = (decimal)0;
                                    // The line's tax rate comes from the item when it is set and
                                    // non-zero, and otherwise from the shop's import rate. It
                                    // becomes "0" when both are empty or zero. Only the exact
                                    // strings "0" and "0.00" count as zero here.
                                    string itemTax = od.Tax;

                                    if (ValidationHelper.IsNullOrEmpty(itemTax) || itemTax == "0" || itemTax == "0.00")
                                    {
                                        if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                        {
                                            itemTax = "0";
                                        }
                                        else
                                        {
                                            itemTax = si.importordertax;
                                        }
                                    }

                                    // A rate such as "0.0" misses both literal checks and goes
                                    // through the formula. There it parses to 0, which gives the
                                    // same untaxed price and total.
                                    if (ValidationHelper.IsNullOrEmpty(itemTax) || itemTax == "0" || itemTax == "0.00")
                                    {
                                        taxPrice = od.Price;
                                        taxTotal = od.Total;
                                    }
                                    else
                                    {
                                        // Tax is added as a percentage. With Price 100, Total 200
                                        // and rate "13", taxPrice = 100 + 100*13/100 = 113 and
                                        // taxTotal = 200 + 200*13/100 = 226. A rate that
                                        // decimal.Parse cannot read throws, which sends the return
                                        // to the catch block and rolls it back.
                                        taxPrice = od.Price + od.Price * decimal.Parse(itemTax) / 100;
                                        taxTotal = od.Total + od.Total * decimal.Parse(itemTax) / 100;
                                    }

                                    db.AddInParam("TaxPrice", taxPrice);
                                    db.AddInParam("TaxTotal", taxTotal);
                                    // A line comment longer than 100 characters keeps only its
                                    // first 100. A null memo is stored as an empty string.
                                    db.AddInParam("Comment", od.ItemMemo != null && od.ItemMemo.Length > 100 ? od.ItemMemo.Substring(0, 100) : od.ItemMemo == null ? "" : od.ItemMemo);
                                    db.AddInParam("IsUnit2", 0);
                                    db.AddInParam("InputCostPrice", 0);
                                    // The remaining saleBackBill columns get fixed values: -1 in
                                    // GoodsOrder and GoodsCostPrice, and 0 for the unit flag and
                                    // the cost fields.
                                    db.AddInParam("GoodsOrder", -1);
                                    db.AddInParam("BackQty", 0);
                                    db.AddInParam("GoodsCostPrice", -1);
                                    db.AddInParam("GoodsCostTotal", 0);
                                    // Each item becomes one saleBackBill row keyed by
                                    // billNumberID. The row carries the untaxed price and total
                                    // along with their tax-inclusive versions.
                                    bool exeOrderBill = db.ExecSQL(@"insert into saleBackBill(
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
                                                                GoodsCostTotal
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
                                                                @GoodsCostTotal
                                                                )");

                                    // A failed line insert only adds to the error count. The
                                    // remaining lines are still attempted, and the count decides
                                    // the rollback after the loop.
                                    if (!exeOrderBill)
                                    {
                                        error += 1;
                                    }
                                    else
                                    {
                                        _alltotal += taxTotal;
                                        // After a line is stored, the success record links the
                                        // bill code, goods ID, product ID, shop AppKey and RID
                                        // through db, so it belongs to this return's transaction.
                                        // If recording fails, the line counts as an error and the
                                        // return rolls back.
                                        if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + order.OrderID + "_" + order.RID, od.Goods.GoodsID.ToString(), od.Goods.ProductID.ToString(), si.AppKey, order.RID))
                                        {
                                            // sucCount grows only for lines recorded before any
                                            // error in this return. A later failure in the same
                                            // return does not lower counts already made.
                                            if (error <= 0)
                                            {
                                                sucCount++;
                                            }
                                        }
                                        else
                                        {
                                            error += 1;
                                        }
                                    }
                                }
                            }
                            // Any missing product, failed insert or failed success record rolls
                            // back the header and every line of this return together.
                            if (error > 0)
                            {
                                ifRollBack = true;
                            }
                            else
                            {
                                //总额修改
                                db.AddInParam("_alltotal", _alltotal);
                                // The header total is overwritten with the sum of the
                                // tax-inclusive line totals. With lines of 110 and 55, totalmoney
                                // becomes 165 whatever FinalFee was.
                                db.AddInParam("billNumberId", billNumberId);
                                db.ExecSQL("update BillIndex set totalmoney=@_alltotal " +
                                 " where billNumberId=@billNumberId");
                            }
                        }

                        #endregion
                    }
                    // ifRollBack collects every failure from the header insert, the number lookup,
                    // the item list and the line loop into this one decision.
                    if (ifRollBack)
                    {
                        db.RollbackTransaction();
                    }
                    else
                    {
                        db.CommitTransaction();
                        // The RID is reported only after a commit. A rolled-back return, or one
                        // that threw, is left out of the result.
                        result = result + order.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // The rollback runs for any exception, for example from a product or employee
                    // lookup or from decimal.Parse on an unreadable tax rate.
                    db.RollbackTransaction();
                    // The message is logged. The loop goes on with the next return, and this
                    // RID is absent from the result.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                }
            }
            // When at least one RID was added, the string ends with a comma. It passes through
            // StringHelper.LostStr with "," before it is returned. If no RID was added, an empty
            // string goes in.
            result = StringHelper.LostStr(result, ",");
            return result;
        }
        #endregion
        #region 导入订单（v3.40 入库单）
        /// <summary>
        /// 导入订单（v3.40 入库单）
        /// </summary>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            // db gets its default here before the branch, so InsertOrderChuKuDan_V340 always
            // receives a non-null database from this caller.
            if (db == null) db = DatabaseContext.GetSoftDB();
            // A softordertype of exactly "1" writes each order into OrderIndex and OrderBill in
            // the block below. Any other value, null included, passes the whole list to
            // InsertOrderChuKuDan_V340, which writes BillIndex and SaleBill rows.
            if (si.softordertype == "1")
            {
                // flg is the status written into the reply for each order: "1" when imported or
                // already present, "2" for line errors, "5" for a header, lookup or unexpected
                // failure, and "6" for an order with no items.
                string flg = "1";
                string result = "";
                int sucCount = 0;
                // The reply holds one Order element per order. For example, order 1001 imported
                // and order 1002 with a missing product give Status 1 for 1001 and Status 2 for
                // 1002 inside the Orders element.
                string backxml = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
                string element = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder body = new StringBuilder();

                //in 入库（14） out出库(13)
                string vchType = ECSyncFactory.GetConfig().GetVchType(si);
                //判断订单商品是否存在，存在则直接返回。
                li = InterruptOrders(li);

                // Each order has its own transaction and its own status element. An exception in
                // one order is logged, and the loop moves on to the next.
                foreach (OrderInfo order in li)
                {
                    // flg is reset at the start of every order, so a failure status from the
                    // previous order never carries over.
                    flg = "1";
                    try
                    {
                        // Orders of type rede go to InsertOrderZengSongDan_ERP with the same db,
                        // shop and source. Its return value is appended to the reply as is, and
                        // continue skips the status element written at the end of the loop.
                        if (order.OrderType.ToString() == "rede")
                        {
                            body.Append(InsertOrderZengSongDan_ERP(db, order, si, source));
                            continue;
                        }
                        // error counts failed lines for this order. Any value above zero gives
                        // status "2" and a rollback.
                        int error = 0;
                        //判断单据是否已经导入
                        db.AddInParam("billcode", source + order.OrderID);
                        db.AddInParam("BillType", vchType);
                        // The bill code is the source prefix followed by the order ID, so with
                        // source X and order 1001 the code is X1001. The same order from two
                        // sources therefore gets two bills. An existing OrderIndex row with this
                        // code and type reports status "1" without opening a transaction.
                        DataTable dtOrderCode = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");

                        if (dtOrderCode != null && dtOrderCode.Rows.Count > 0)
                        {
                            result = result + order.OrderID + ",";
                            body.AppendFormat(element, order.OrderID, flg);
                            continue;
                        }

                        bool ifRollBack = false;
                        // The transaction starts only for orders that passed the duplicate check.
                        // Each such order ends below in exactly one commit or rollback, either
                        // from ifRollBack or from the catch block.
                        db.BeginTransaction();
                        String period = ECSyncFactory.GetConfig().GetPeriod(db);
                        #region 拼装订单主表信息

                        //往来code
                        string dtypeID = si.DtypeID;
                        string stype = si.StypeID;

                        string btypeID = "";
                        // Counterparty, employee and warehouse are resolved as on the return path:
                        // a lookup by the order's code, with the shop default used when the code
                        // is empty or the lookup finds nothing.
                        if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                        {
                            btypeID = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo info_btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                            if (info_btype == null)
                            {
                                btypeID = si.BtypeID;
                            }
                            else
                            {
                                btypeID = info_btype.BtypeID;
                            }
                        }

                        string etypeID = "";
                        if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                        {
                            etypeID = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo info_etypeID = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                            if (info_etypeID == null)
                            {
                                etypeID = si.EtypeID;
                            }
                            else
                            {
                                etypeID = info_etypeID.EtypeID;
                            }
                        }

                        string ktypeID = "";
                        if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                        {
                            ktypeID = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo info_ktypeID = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                            if (info_ktypeID == null)
                            {
                                ktypeID = si.KtypeID;
                            }
                            else
                            {
                                ktypeID = info_ktypeID.KtypeID;
                            }
                        }
                        // BillCode uses the same source and order ID as the duplicate check, which
                        // lets the billNumberId lookup below find this header again.
                        db.AddInParam("BillCode", source + order.OrderID);
                        db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", vchType);
                        db.AddInParam("Explain", SubOrderCommentLength(order.BuyerMemo, 250));
                        //拼接订单留言
                        String _memo = "gallelia:";

                        if (si.payname == "1")
                        {
                            _memo = _memo + "付款方式：" + order.PayName + " ";
                        }

                        if (si.orderno == "1")
                        {
                            _memo = _memo + "订单号：" + order.OrderID + " ";
                        }

                        if (si.shouhuoren == "1")
                        {
                            _memo = _memo + "收货人：" + order.AddName + " ";
                        }

                        if (si.shouhuorenmobile == "1")
                        {
                            _memo = _memo + "手机：" + order.AddMobile + " ";
                        }

                        if (si.shouhuorentel == "1")
                        {
                            _memo = _memo + "电话：" + order.AddTel + " ";
                        }

                        if (si.shouhuorenaddress == "1")
                        {
                            _memo = _memo + "收货地址：" + order.AddAddr + " ";
                        }

                        if (si.peisong == "1")
                        {
                            _memo = _memo + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                        }

                        if (si.wuliufee == "1")
                        {
                            _memo = _memo + "物流配送费：" + order.DlyFee + " ";
                        }

                        if (si.whichshop == "1")
                        {
                            _memo = _memo + "来源店铺：" + si.ShopName + " ";
                        }

                        if (si.jingshouren == "1")
                        {
                            _memo = _memo + "经手人：" + order.Employee + " ";
                        }

                        if (si.yundanhao == "1")
                        {
                            _memo = _memo + "运单号：" + order.TravelNo + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(_memo))
                        {
                            _memo = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】"
                                    + ",配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                        }
                        // The 250 limit is applied before the points-exchange tag is added. A memo
                        // already at the limit therefore grows by the tag's length whenever the
                        // buyer memo contains 积分换购.
                        _memo = SubOrderCommentLength(_memo, 250);
                        if (order.BuyerMemo.Contains("积分换购"))
                        {
                            _memo += "【积分换购】";
                        }
                        db.AddInParam("Comment", _memo);

                        db.AddInParam("BtypeId", btypeID);

                        db.AddInParam("EtypeId", etypeID);

                        db.AddInParam("KtypeId", ktypeID);

                        // This OrderIndex path stores Checked as "0" and puts the resolved
                        // employee ID into Checke, where the BillIndex paths use a fixed code.
                        db.AddInParam("Checked", "0");

                        db.AddInParam("Period", period);

                        db.AddInParam("RedWord", "0");

                        db.AddInParam("DtypeId", dtypeID);

                        // ReachDate is the day the import runs, not the order date, written as
                        // yyyy-MM-dd.
                        db.AddInParam("ReachDate", System.DateTime.Now.ToString("yyyy-MM-dd"));

                        db.AddInParam("TEL", order.DlyName);

                        db.AddInParam("Checke", etypeID);

                        db.AddInParam("PackWay", "");

                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);

                        db.AddInParam("BillStatus", 0);

                        db.AddInParam("GoodsNumber", "");

                        db.AddInParam("etypeid2", "");

                        db.AddInParam("WayMode", "");

                        db.AddInParam("WayBillCode", order.TravelNo);

                        // TotalMoney starts as order.FinalFee and is replaced by the sum of the
                        // tax-inclusive line totals once every line has succeeded.
                        db.AddInParam("TotalMoney", order.FinalFee);


                        db.AddInParam("TotalQty", order.ItemsQty);

                        // The header goes to OrderIndex. The duplicate check and the billNumberId
                        // lookup read the same table, so a change of table has to be made in all
                        // three places together.
                        string strInBillIndex = @"INSERT INTO [OrderIndex] 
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
                        // A failed header insert sets status "5" and skips the detail section
                        // entirely.
                        bool exeBillIndex = db.ExecSQL(strInBillIndex);
                        if (!exeBillIndex)
                        {
                            flg = "5";
                            ifRollBack = true;
                        }
                        else
                        {
                            #endregion
                            #region 拼装订单从表信息（订单详情）
                            string billNumberId = "";
                            db.AddInParam("billcode", source + order.OrderID);
                            db.AddInParam("BillType", vchType);
                            // The newest OrderIndex row with this code and type is the header just
                            // inserted, because the duplicate check found none before. If it
                            // cannot be read, the status becomes "5" and the order rolls back.
                            DataTable dtNumID = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dtNumID == null || dtNumID.Rows.Count == 0)
                            {
                                flg = "5";
                                ifRollBack = true;
                            }
                            else
                            {
                                billNumberId = dtNumID.Rows[0]["billNumberId"].ToString();
                            }

                            // An order with no items gets status "6". If the number lookup also
                            // failed, this later check overwrites status "5" with "6".
                            List<OrderItemInfo> orderItems = order.OrderItems;
                            if (orderItems == null || orderItems.Count == 0)
                            {
                                flg = "6";
                                ifRollBack = true;
                            }
                            else
                            {
                                decimal _alltotal = 0;
                                // noProd lists missing product numbers separated by commas, with
                                // no leading comma before the first. For example, missing A1 and
                                // then B2 gives A1,B2.
                                string noProd = "";
                                foreach (OrderItemInfo od in orderItems)
                                {
                                    string ptypeid = "";

                                    // Each item is matched to an ERP product by
                                    // od.Goods.ProductNo. A miss is collected into noProd instead
                                    // of being logged on the spot.
                                    ProductInfo prodInfo = ECSyncFactory.GetProduct().GetProductInfo(db, od.Goods.ProductNo);

                                    if (prodInfo == null)
                                    {
                                        error += 1;
                                        noProd += noProd.Trim().Length == 0 ? od.Goods.ProductNo : "," + od.Goods.ProductNo;
                                    }
                                    else
                                    {
                                        ptypeid = prodInfo.ProductID.ToString(); ;
                                        db.AddInParam("billNumberID", billNumberId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", od.Qty);
                                        // OrderBill rows store price and DiscountPrice as od.Price
                                        // with Discount 1. ReachQty, PassQty and Checked start at
                                        // zero for a new order line.
                                        db.AddInParam("price", od.Price);
                                        db.AddInParam("total", od.Total);
                                        db.AddInParam("ReachQty", 0);
                                        db.AddInParam("Comment", od.ItemMemo != null && od.ItemMemo.Length > 100 ? od.ItemMemo.Substring(0, 100) : od.ItemMemo == null ? "" : od.ItemMemo);
                                        db.AddInParam("Checked", 0);
                                        db.AddInParam("TeamNO1", "");
                                        db.AddInParam("PassQty", 0);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("Discount", 1);
                                        db.AddInParam("DiscountPrice", od.Price);
                                        decimal taxPrice = (decimal)0;
                                        decimal taxTotal = (decimal)0;
                                        string itemTax = od.Tax;

                                        // The rate follows the return path's rule: the item's rate
                                        // first, then the shop's rate. For example, an item with
                                        // no rate under a shop rate of "6" and Price 50 gives
                                        // TaxPrice 50 + 50*6/100 = 53.
                                        if (ValidationHelper.IsNullOrEmpty(itemTax) || itemTax == "0" || itemTax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                itemTax = "0";
                                            }
                                            else
                                            {
                                                itemTax = si.importordertax;
                                            }
                                        }

                                        if (ValidationHelper.IsNullOrEmpty(itemTax) || itemTax == "0" || itemTax == "0.00")
                                        {
                                            taxPrice = od.Price;
                                            taxTotal = od.Total;
                                        }
                                        else
                                        {
                                            taxPrice = od.Price + od.Price * decimal.Parse(itemTax) / 100;
                                            taxTotal = od.Total + od.Total * decimal.Parse(itemTax) / 100;
                                        }
                                        db.AddInParam("TaxPrice", taxPrice);
                                        db.AddInParam("TaxTotal", taxTotal);
                                        // Each item becomes one OrderBill row linked to the header
                                        // through billNumberID.
                                        bool exeOrderBill = db.ExecSQL(@"insert into OrderBill(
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
                                                                TaxTotal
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
                                                                @TaxTotal
                                                                )");

                                        // A failed line insert counts as an error. The loop
                                        // continues, so later lines are still attempted before the
                                        // rollback decision.
                                        if (!exeOrderBill)
                                        {
                                            error += 1;
                                        }
                                        else
                                        {
                                            _alltotal += taxTotal;
                                            // The success record for an order line carries no RID,
                                            // unlike the return path. It is written through db,
                                            // inside this order's transaction.
                                            if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, od.Goods.GoodsID.ToString(), od.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (error <= 0)
                                                {
                                                    sucCount++;
                                                }
                                            }
                                            else
                                            {
                                                error += 1;
                                            }
                                        }
                                    }
                                }
                                // Status "2" covers any line error. The failure record is written
                                // once per order, and only when products were missing, naming
                                // every missing number. The date here is CreateTime.ToString() in
                                // its default format, not the yyyy-MM-dd used elsewhere.
                                if (error > 0)
                                {
                                    flg = "2";
                                    ifRollBack = true;
                                    if (noProd.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + noProd + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                }
                                else
                                {
                                    //总额修改
                                    db.AddInParam("_alltotal", _alltotal);
                                    db.AddInParam("billNumberId", billNumberId);
                                    // The header total becomes the sum of the tax-inclusive line
                                    // totals. For example, lines of 53 and 106 make TotalMoney
                                    // 159.
                                    db.ExecSQL(@"update OrderIndex set TotalMoney=@_alltotal"
                                        + "  where billNumberId=@billNumberId");
                                }
                            }
                            #endregion
                        }
                        // The status already set decides nothing here: ifRollBack alone chooses
                        // between rollback and commit, and flg keeps whatever value the failed
                        // step gave it.
                        if (ifRollBack)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        result = result + order.OrderID + ",";
                    }
                    catch (Exception ex)
                    {
                        // An exception during the attempt rolls back the order, logs its message
                        // and sets status "5", replacing any status set earlier for this order.
                        db.RollbackTransaction();
                        ILog logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog(LogType.Error);
                        flg = "5";
                    }
                    //订单号，状态
                    body.AppendFormat(element, order.OrderID, flg);
                }
                // The collected elements are placed inside the Orders root. An empty order list
                // gives an Orders element with no children.
                return string.Format(backxml, body.ToString());
            }
            else
            {
                return InsertOrderChuKuDan_V340(db, li, si, source);
            }
        }
        /// <summary>
        /// Imports each order as a BillIndex header with SaleBill lines, one transaction per order,
        /// and returns the same per-order XML status as ImportOrder. db is used as given, so
        /// callers must pass a non-null database; ImportOrder supplies its default before calling.
        /// </summary>
        protected string InsertOrderChuKuDan_V340(IDataBase db, List<OrderInfo> li, ShopInfo si,string source)
        {
            string result = "";
            int sucCount = 0;
            string backxml = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
            string element = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder body = new StringBuilder();

            //in 入库（14） out出库(13)
            string vchType = ECSyncFactory.GetConfig().GetVchType(si);
            //判断订单商品是否存在，存在则直接返回。
            li = InterruptOrders(li);

            foreach (OrderInfo order in li)
            {
                // The rede check runs before flg is declared and before the try block. A gift
                // order gets no status element from this loop, and only the text from
                // InsertOrderZengSongDan_ERP is appended for it.
                if (order.OrderType.ToString() == "rede")
                {
                    body.Append(InsertOrderZengSongDan_ERP(db, order, si,source));
                    continue;
                }
                // flg starts at "1" for each order and keeps that value for a duplicate or a
                // committed import.
                string flg = "1";
                try
                {
                    int error = 0;
                    //判断单据是否已经导入
                    db.AddInParam("billcode", source+order.OrderID);
                    db.AddInParam("BillType", vchType);
                    // The duplicate check looks in BillIndex for the code source+OrderID and the
                    // configured type. A match reports status "1" without opening a transaction.
                    DataTable dtOrderCode = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");

                    if (dtOrderCode != null && dtOrderCode.Rows.Count > 0)
                    {
                        result = result + order.OrderID + ",";
                        body.AppendFormat(element, order.OrderID, flg);
                        continue;
                    }

                    bool ifRollBack = false;
                    db.BeginTransaction();
                    String period = ECSyncFactory.GetConfig().GetPeriod(db);

                    #region 拼装订单主表信息

                    //往来code
                    string dtypeID = si.DtypeID;
                    string stype = si.StypeID;

                    string btypeID = "";
                    // The counterparty, employee and warehouse each come from a lookup by the
                    // order's code, and the shop's default is used when the code is empty or no
                    // record is found.
                    if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                    {
                        btypeID = si.BtypeID;
                    }
                    else
                    {
                        BtypeInfo info_btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                        if (info_btype == null)
                        {
                            btypeID = si.BtypeID;
                        }
                        else
                        {
                            btypeID = info_btype.BtypeID;
                        }
                    }

                    string etypeID = "";
                    if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                    {
                        etypeID = si.EtypeID;
                    }
                    else
                    {
                        EmployeeInfo info_etypeID = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                        if (info_etypeID == null)
                        {
                            etypeID = si.EtypeID;
                        }
                        else
                        {
                            etypeID = info_etypeID.EtypeID;
                        }
                    }

                    string ktypeID = "";
                    if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                    {
                        ktypeID = si.KtypeID;
                    }
                    else
                    {
                        KtypeInfo info_ktypeID = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                        if (info_ktypeID == null)
                        {
                            ktypeID = si.KtypeID;
                        }
                        else
                        {
                            ktypeID = info_ktypeID.KtypeID;
                        }
                    }
                    db.AddInParam("BillCode", source+order.OrderID);
                    db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                    db.AddInParam("BillType", vchType);
                    // Explain holds the buyer memo after SubOrderCommentLength with a 250 limit,
                    // while Comment below carries the memo built from the shop flags.
                    db.AddInParam("Explain", SubOrderCommentLength(order.BuyerMemo, 250));
                    //拼接订单留言
                    String _memo = "gallelia:";

                    if (si.payname == "1")
                    {
                        _memo = _memo + "付款方式：" + order.PayName + " ";
                    }

                    if (si.orderno == "1")
                    {
                        _memo = _memo + "订单号：" + order.OrderID + " ";
                    }

                    if (si.shouhuoren == "1")
                    {
                        _memo = _memo + "收货人：" + order.AddName + " ";
                    }

                    if (si.shouhuorenmobile == "1")
                    {
                        _memo = _memo + "手机：" + order.AddMobile + " ";
                    }

                    if (si.shouhuorentel == "1")
                    {
                        _memo = _memo + "电话：" + order.AddTel + " ";
                    }

                    if (si.shouhuorenaddress == "1")
                    {
                        _memo = _memo + "收货地址：" + order.AddAddr + " ";
                    }

                    if (si.peisong == "1")
                    {
                        _memo = _memo + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                    }

                    if (si.wuliufee == "1")
                    {
                        _memo = _memo + "物流配送费：" + order.DlyFee + " ";
                    }

                    if (si.whichshop == "1")
                    {
                        _memo = _memo + "来源店铺：" + si.ShopName + " ";
                    }

                    if (si.jingshouren == "1")
                    {
                        _memo = _memo + "经手人：" + order.Employee + " ";
                    }

                    if (si.yundanhao == "1")
                    {
                        _memo = _memo + "运单号：" + order.TravelNo + " ";
                    }

                    if (ValidationHelper.IsNullOrEmpty(_memo))
                    {
                        _memo = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】"
                                + ",配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                    }
                    // As on the OrderIndex path, the 250 limit is applied before the
                    // points-exchange tag. The stored comment can therefore run past 250 by the
                    // tag's length.
                    _memo = SubOrderCommentLength(_memo, 250);
                    if (order.BuyerMemo.Contains("积分换购"))
                    {
                        _memo += "【积分换购】";
                    }
                    db.AddInParam("Comment", _memo);

                    db.AddInParam("BtypeId", btypeID);

                    db.AddInParam("EtypeId", etypeID);

                    db.AddInParam("Ktypeid", ktypeID);

                    // Checke takes the same fixed code as on the return path, not the resolved
                    // employee ID.
                    db.AddInParam("Checke", "00001");

                    db.AddInParam("Period", period);

                    db.AddInParam("RedWord", "0");

                    db.AddInParam("DtypeId", dtypeID);

                    db.AddInParam("draft", true);

                    db.AddInParam("TEL", order.DlyName);


                    db.AddInParam("PackWay", "");
                    db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                    db.AddInParam("OrderId", 0);

                    db.AddInParam("waybillcode", order.TravelNo);
                    // totalmoney adds the promotion discount and the coupon value back onto the
                    // paid amount, and preferencemoney records those two amounts. For example,
                    // FinalFee 90, PmtFee 6 and CouponFaceValue 4 give totalmoney 100 and
                    // preferencemoney 10. No update follows the line loop on this path, so this
                    // value stays the header total.
                    db.AddInParam("totalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);
                    db.AddInParam("totalinmoney", 0);

                    db.AddInParam("preferencemoney", order.PmtFee + order.CouponFaceValue);
                    db.AddInParam("NPreferenceMoney", order.PmtFee + order.CouponFaceValue);
                    db.AddInParam("totalqty", order.ItemsQty);

                    db.AddInParam("ifcheck", "f");
                    db.AddInParam("ptypeid", "");
                    db.AddInParam("ktypeid2", "");

                    db.AddInParam("IfAudit", "");
                    db.AddInParam("Assessor", "");
                    db.AddInParam("Audit_explain", "");

                    // This header insert adds preferencemoney compared with the return header. It
                    // writes atypeid as a literal empty string and alertday as a literal 3.
                    string strInBillIndex = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                                      ifcheck,ptypeid,ktypeid2,IfAudit,Assessor,Audit_explain,draft,atypeid,alertday,preferencemoney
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
                                                          @DtypeId,                                          @ifcheck,@ptypeid,@ktypeid2,@IfAudit,@Assessor,@Audit_explain,@draft,'',3,@preferencemoney
                                                        )";
                    // A failed header insert sets status "5" and skips the detail section.
                    bool exeBillIndex = db.ExecSQL(strInBillIndex);
                    if (!exeBillIndex)
                    {
                        flg = "5";
                        ifRollBack = true;
                    }
                    else
                    {
                        #endregion
                        #region 拼装订单从表信息（订单详情）
                        string billNumberId = "";
                        db.AddInParam("billcode", source+order.OrderID);
                        db.AddInParam("BillType", vchType);
                        // The newest BillIndex row with this code and type is the header just
                        // inserted. If it cannot be read, the status becomes "5" and the order
                        // rolls back.
                        DataTable dtNumID = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                        if (dtNumID == null || dtNumID.Rows.Count == 0)
                        {
                            flg = "5";
                            ifRollBack = true;
                        }
                        else
                        {
                            billNumberId = dtNumID.Rows[0]["billNumberId"].ToString();
                        }

                        // An order with no items gets status "6", which overwrites a "5" set by a
                        // failed number lookup.
                        List<OrderItemInfo> orderItems = order.OrderItems;
                        if (orderItems == null || orderItems.Count == 0)
                        {
                            flg = "6";
                            ifRollBack = true;
                        }
                        else
                        {
                            decimal _alltotal = 0;
                            string noProd = "";

                            //商品备注信息
                            string comment = "";
                            // Each item is matched to an ERP product by its product number.
                            // Missing numbers are collected into noProd for one failure record per
                            // order.
                            foreach (OrderItemInfo od in orderItems)
                            {
                                string ptypeid = "";

                                ProductInfo prodInfo = ECSyncFactory.GetProduct().GetProductInfo(db, od.Goods.ProductNo);

                                if (prodInfo == null)
                                {
                                    error += 1;
                                    noProd += noProd.Trim().Length == 0 ? od.Goods.ProductNo : "," + od.Goods.ProductNo;
                                }
                                else
                                {
                                    ptypeid = prodInfo.ProductID.ToString(); ;
                                    db.AddInParam("billNumberID", billNumberId);
                                    db.AddInParam("ptypeid", ptypeid);
                                    db.AddInParam("qty", od.Qty);
                                    // SalePrice and DiscountPrice are both od.Price with a
                                    // discount of 1, and cost price starts at 0.
                                    db.AddInParam("SalePrice", od.Price);
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("DiscountPrice", od.Price);
                                    db.AddInParam("costprice", 0);
                                    db.AddInParam("goodsno", 0);
                                    db.AddInParam("total", od.Total);
                                    decimal taxPrice = (decimal)0;
                                    decimal taxTotal = (decimal)0;
                                    string itemTax = od.Tax;

                                    // The tax rate comes from the item, else from the shop, else
                                    // "0". For example, Price 20 at rate "10" gives TaxPrice 22,
                                    // and Total 40 gives TaxTotal 44.
                                    if (ValidationHelper.IsNullOrEmpty(itemTax) || itemTax == "0" || itemTax == "0.00")
                                    {
                                        if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                        {
                                            itemTax = "0";
                                        }
                                        else
                                        {
                                            itemTax = si.importordertax;
                                        }
                                    }

                                    if (ValidationHelper.IsNullOrEmpty(itemTax) || itemTax == "0" || itemTax == "0.00")
                                    {
                                        taxPrice = od.Price;
                                        taxTotal = od.Total;
                                    }
                                    else
                                    {
                                        taxPrice = od.Price + od.Price * decimal.Parse(itemTax) / 100;
                                        taxTotal = od.Total + od.Total * decimal.Parse(itemTax) / 100;
                                    }

                                    db.AddInParam("TaxPrice", taxPrice);
                                    db.AddInParam("TaxTotal", taxTotal);

                                    // Line comments here come from GetOrderitemsComment rather
                                    // than from the 100-character cut of od.ItemMemo used on the
                                    // other two paths. comment is replaced for each item, not
                                    // accumulated.
                                    comment = GetOrderitemsComment(od);

                                    db.AddInParam("Comment", comment);
                                    // A SaleBill line stores OrderID as -1, alongside GoodsOrder
                                    // and GoodsCostPrice at -1 and BackQty at 0.
                                    db.AddInParam("OrderID", -1);
                                    db.AddInParam("IsUnit2", 0);
                                    db.AddInParam("InputCostPrice", 0);

                                    db.AddInParam("GoodsOrder", -1);
                                    db.AddInParam("BackQty", 0);

                                    db.AddInParam("GoodsCostPrice", -1);
                                    db.AddInParam("GoodsCostTotal", 0);

                                    // Each item becomes one SaleBill row linked to the header
                                    // through billNumberID, carrying both the untaxed and the
                                    // tax-inclusive price and total.
                                    bool exeOrderBill = db.ExecSQL(@"insert into SaleBill(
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
                                                                GoodsCostTotal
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
                                                                @GoodsCostTotal
                                                                )");

                                    // A failed line insert counts as an error, and the loop still
                                    // attempts the remaining lines.
                                    if (!exeOrderBill)
                                    {
                                        error += 1;
                                    }
                                    else
                                    {
                                        _alltotal += taxTotal;
                                        // The success record is written through db inside this
                                        // order's transaction. A failure to record it counts the
                                        // line as an error, which rolls back the whole order.
                                        if (new RaldalinTableLogic().InsertIntoSucOrders(db, source+order.OrderID, od.Goods.GoodsID.ToString(), od.Goods.ProductID.ToString(), si.AppKey))
                                        {
                                            if (error <= 0)
                                            {
                                                sucCount++;
                                            }
                                        }
                                        else
                                        {
                                            error += 1;
                                        }
                                    }
                                }
                            }
                            // Status "2" covers any line error. The failure record is written once
                            // per order, and only when products were missing, listing all their
                            // numbers.
                            if (error > 0)
                            {
                                flg = "2";
                                ifRollBack = true;
                                if (noProd.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + noProd + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                            }
                        }
                        #endregion
                    }
                    // ifRollBack alone decides between rollback and commit. flg already holds the
                    // status that goes into the reply.
                    if (ifRollBack)
                    {
                        db.RollbackTransaction();
                    }
                    else
                    {
                        db.CommitTransaction();
                    }
                    result = result + order.OrderID + ",";
                }
                catch (Exception ex)
                {
                    // An exception rolls back the order, logs its message and sets status "5" for
                    // the reply.
                    db.RollbackTransaction();
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                    flg = "5";
                }
                //订单号，状态
                body.AppendFormat(element, order.OrderID, flg);
            }
            // The status elements are wrapped in the Orders root. An empty order list gives an
            // Orders element with no children.
            return string.Format(backxml, body.ToString());
        }
        #endregion

    }
}
