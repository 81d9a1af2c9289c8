/*
 * Turns one order into zero-priced bills, one per item. The four-argument overload splits the
 * order into single-item shallow copies and passes each to the five-argument overload. For each
 * copy, that overload checks BillIndex for the bill code, then inserts a BillIndex header and
 * StockBill detail rows inside one transaction, and records each stored line through
 * InsertIntoSucOrders. Any failed step marks the transaction for rollback and sets a status code,
 * which is returned in an <Order> XML fragment. The caller gets these fragments joined together,
 * with no enclosing root element.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;



namespace Raldalin.Business.SyncDo.Software.QFBJ.Base
{
    public partial class BaseOrder
    {
        /// <summary>
        /// 创建赠送单
        /// </summary>
        protected string InsertOrderZengSongDan_QF(IDataBase db, OrderInfo orderindex, ShopInfo si, string source)
        {
            // Each item becomes its own bill, and the fragments are appended in item order. An
            // order with three items therefore gives three <Order> elements that share one OrderId
            // but can carry different statuses.
            System.Text.StringBuilder stb = new System.Text.StringBuilder();
            OrderInfo xin = null;
            for (int i = 0, count = orderindex.OrderItems.Count; i < count; i++)
            {
                // ShallowCopy shares the header fields with the source order. Only OrderItems is
                // replaced, so the copy holds exactly one item and the original list is not
                // changed.
                xin = orderindex.ShallowCopy();
                xin.OrderItems = new List<OrderItemInfo>();
                xin.OrderItems.Add(orderindex.OrderItems[i]);
                // The suffix keeps bill codes distinct per item: the first item gets none, and
                // later items get their index plus an underscore. With source "taobao_" and
                // OrderID "A9", items 0 and 1 become "taobao_A9" and "taobao_1_A9".
                string No = (i > 0 ? i.ToString() + "_" : "");
                stb.Append(InsertOrderZengSongDan_QF(db, xin, si, source, No));
            }
            return stb.ToString();
        }

        /// <summary>
        /// Writes one bill for the given order and returns a single &lt;Order&gt; element. Status
        /// is "1" on success or when the bill code already exists, "5" when the header insert, its
        /// read-back or an exception fails, "6" when there are no items, and "2" when any item
        /// fails.
        /// </summary>
        protected string InsertOrderZengSongDan_QF(IDataBase db, OrderInfo orderindex, ShopInfo si, string source, string No)
        {
            // A null db falls back to the shared software database.
            if (db == null) db = DatabaseContext.GetSoftDB();
            string str = ""; int sucItemCount = 0;
            string format = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            System.Text.StringBuilder xmlStr = new System.Text.StringBuilder();


            string vchType = "422";
            string status = "1";//如果不变则为1
            try
            {
                int isFailItem = 0;
                // The existence check uses the same bill code and bill type as the insert below,
                // so running the same order again leaves the existing bill alone and still reports
                // status "1".
                db.AddInParam("billcode", string.Format("{0}{1}{2}",source, No, orderindex.OrderID));
                db.AddInParam("BillType", vchType);
                DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                if (dt == null || dt.Rows.Count == 0)
                {
                    bool transError = false;
                    // The transaction starts only after the existence check, so a duplicate never
                    // opens one. The path then ends in a commit or a rollback, depending on
                    // transError.
                    db.BeginTransaction();
                    string dtypeid = si.DtypeID;
                    string stypeid = si.StypeID;
                    string BtypeId = "";
                    // An empty member code, or one the lookup cannot find, falls back to the
                    // shop's default customer id; a match uses the looked-up record's _ID.
                    if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                    {
                        BtypeId = si.BtypeID;
                    }
                    else
                    {
                        BtypeInfo m = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                        if(m==null)
                        {
                            BtypeId = si.BtypeID;
                        }
                        else
                        {
                            BtypeId = m._ID;
                        }
                    }
                    db.AddInParam("typeid", BtypeId);
                    // The id is then exchanged for the rec value of an undeleted client row in
                    // btype. If no row matches, or rec is DBNull, the id found above is kept.
                    DataTable dtbit = db.GetDataTable("select rec from btype where   deleted=0 and isclient=1  and typeid=@typeid");
                    if (dtbit != null && dtbit.Rows.Count > 0)
                    {
                        BtypeId = dtbit.Rows[0][0] is DBNull ? BtypeId : dtbit.Rows[0][0].ToString();
                    }
                    string EtypeId = "";
                    if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                    {
                        EtypeId = si.EtypeID;
                    }
                    else
                    {
                        EmployeeInfo em = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                        if (em==null)
                        {
                            EtypeId = si.EtypeID;
                        }
                        else
                        {
                            EtypeId = em._ID;
                        }
                    }

                    db.AddInParam("typeid", EtypeId);
                    // The same exchange for the employee: the rec of an undeleted employee with
                    // soncount 0 replaces the id when a row matches.
                    DataTable dte = db.GetDataTable("select rec from Employee where soncount=0 and deleted=0  and typeid=@typeid");
                    if (dte != null && dte.Rows.Count > 0)
                    {
                        EtypeId = dte.Rows[0][0].ToString();
                    }
                    string KtypeId = "";
                    // Store resolution follows the customer case; a matched store also replaces
                    // stypeid.
                    if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                    {
                        KtypeId = si.KtypeID;
                    }
                    else
                    {
                        KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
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
                    //传递订单转实体参数
                    db.AddInParam("BillCode",string.Format("{0}{1}{2}",source, No,orderindex.OrderID));
                    db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                    db.AddInParam("BillType", vchType);
                    db.AddInParam("Explain", SubOrderCommentLength(orderindex.BuyerMemo,250));
                    // The comment starts with the fixed prefix and gains one labelled segment for
                    // each shop flag set to "1". Each segment ends in a space.
                    string OrderComment = "366ec:";
                    if (si.orderno == "1")
                    {
                        OrderComment += "订单号：" + orderindex.OrderID + " ";
                    }
                    if (si.shouhuoren == "1")
                    {
                        OrderComment += "收货人：" + orderindex.AddName + " ";
                    }
                    if (si.shouhuorenmobile == "1")
                    {
                        OrderComment += "手机：" + orderindex.AddMobile + " ";
                    }
                    if (si.shouhuorentel == "1")
                    {
                        OrderComment += "电话：" + orderindex.AddTel + " ";
                    }
                    if (si.shouhuorenaddress == "1")
                    {
                        OrderComment += "收货地址：" + orderindex.AddAddr + " ";
                    }
                    if (si.peisong == "1")
                    {
                        OrderComment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                    }
                    if (si.wuliufee == "1")
                    {
                        OrderComment += "物流配送费：" + orderindex.DlyFee + " ";
                    }
                    if (si.whichshop == "1")
                    {
                        OrderComment += "来源店铺：" + si.ShopName + " ";
                    }
                    if (si.jingshouren == "1")
                    {
                        OrderComment += "经手人：" + orderindex.Employee + " ";
                    }
                    if (si.yundanhao == "1")
                    {
                        OrderComment += "运单号：" + orderindex.TravelNo + " ";
                    }
                    if (si.payname == "1")
                    {
                        OrderComment += "付款方式：" + orderindex.PayName + " ";
                    }
                    if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(OrderComment))
                    {
                        OrderComment = "积分换购|赠送单:给【" + orderindex.AddName + "】,【电话：" + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式：" + orderindex.DlyName + ",物流配送费：" + orderindex.DlyFee;
                    }
                    // When the buyer memo contains the points-exchange text, the marker is put in
                    // front before truncation, so the 220-character cut keeps it.
                    if(orderindex.BuyerMemo.Contains("积分换购"))
                    {
                        OrderComment = "【积分换购】" + OrderComment;
                    }
                    OrderComment = SubOrderCommentLength(OrderComment, 220);
                    db.AddInParam("Comment", OrderComment);
                    db.AddInParam("BRec", BtypeId);
                    db.AddInParam("ERec", EtypeId);
                    db.AddInParam("KRec", KtypeId);
                    db.AddInParam("Checke", "0");
                    db.AddInParam("Period", "1");
                    db.AddInParam("RedWord", "0");
                    db.AddInParam("draft", "1");
                    // The shop tax setting is parsed as a float, with null or empty treated as
                    // "0". A non-numeric setting throws, and the catch turns that into status "5".
                    db.AddInParam("Tax", System.Convert.ToSingle(string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax));
                    db.AddInParam("ifchecked", 0);
                    // The header's order link and money fields are written as zero; only the total
                    // quantity carries order data.
                    db.AddInParam("OrderId", 0);
                    db.AddInParam("totalmoney", 0);
                    db.AddInParam("totalinmoney", 0);
                    // Sums the item quantities. For a copy made by the splitting overload, this is
                    // just that item's Qty.
                    decimal totalqty = 0;
                    if (orderindex.OrderItems != null && orderindex.OrderItems.Count != 0)
                    {
                        foreach (OrderItemInfo ii in orderindex.OrderItems)
                        {
                            OrderItemInfo oi = ii;
                            totalqty += oi.Qty;
                        }
                    }
                    db.AddInParam("totalqty", totalqty);
                    string sqlstr = @"
                    INSERT  INTO [BillIndex] ( BillCode, BillDate, BillType, explain, Comment, BRec, ERec, KRec, checke,ifchecked, period, RedWord,
                                               draft, tax, OrderId, totalmoney, totalinmoney, totalqty )
                    VALUES  ( @BillCode, @BillDate, @BillType, @Explain, @Comment, @BRec, @ERec, @KRec, @Checke,@ifchecked, @period, @RedWord, @draft,
                              @Tax, @OrderId, @totalmoney, @totalinmoney, @totalqty )";
                    bool isSucess = db.ExecSQL(sqlstr);

                    if (!isSucess)
                    {
                        status = "5";
                        transError = true;
                    }
                    else
                    {

                        string Saleno = "";
                        db.AddInParam("billcode", string.Format("{0}{1}{2}", source, No, orderindex.OrderID));
                        db.AddInParam("BillType", vchType);
                        // Reads back the highest billId for this code and type; the detail rows
                        // below use it to link to the header.
                        DataTable dtr = db.GetDataTable("select top 1 billId from BillIndex where billcode=@billcode and BillType=@BillType order by billId desc");
                        if (dtr == null || dtr.Rows.Count == 0)
                        {
                            status = "5";
                            transError = true;
                        }
                        else
                        {
                            Saleno = dtr.Rows[0]["billId"].ToString();
                        }
                        // The item checks run even when the read-back failed, so a status "5" set
                        // just above can be replaced here by "6" or "2".
                        if (orderindex.OrderItems == null || orderindex.OrderItems.Count == 0)
                        {
                            status = "6";
                            transError = true;
                        }
                        else
                        {

                            string failitemsstr = "";
                            foreach (OrderItemInfo ii in orderindex.OrderItems)
                            {
                                OrderItemInfo oi = ii;
                                string itemid = "";
                                // Each item is matched by product number. A missing product counts
                                // as a failure, and its number is added to a comma list, e.g. "P1"
                                // and then "P1,P2".
                                ProductInfo pr = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                if (pr == null)
                                {
                                    isFailItem++;
                                    failitemsstr += failitemsstr.Trim().Length == 0 ? oi.Goods.ProductNo : ("," + oi.Goods.ProductNo);
                                }
                                else
                                {
                                    itemid = pr._ID;
                                    db.AddInParam("billId", Saleno);
                                    // Detail rows are written at zero price, total and cost, with
                                    // ord fixed at 1. The quantity is sent both as qty and as
                                    // assqty.
                                    db.AddInParam("ord", 1);
                                    db.AddInParam("prec", itemid);
                                    db.AddInParam("krec", KtypeId);
                                    db.AddInParam("grec", 0);
                                    db.AddInParam("qty", oi.Qty);

                                    db.AddInParam("assqty", oi.Qty);
                                    db.AddInParam("price", 0);
                                    db.AddInParam("assprice", 0);
                                    db.AddInParam("total", 0);
                                    db.AddInParam("CostPrice", 0);

                                    bool isok = false;
                                    isok = db.ExecSQL(@" 
                                        INSERT INTO StockBill(billId,ord,prec,krec,grec,qty,assqty,price,total,CostPrice)
                                        VALUES(@billId,@ord,@prec,@krec,@grec,@qty,@assqty,@price,@total,@CostPrice);");
                                    if (!isok)
                                    {
                                        isFailItem++;
                                    }
                                    else
                                    {

                                        // After the detail row is written, the line is recorded
                                        // under the bill code, goods id, product id and app key. A
                                        // false result counts as a failed item.
                                        if (new BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, string.Format("{0}{1}{2}", source, No, orderindex.OrderID), oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey))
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
                            // A single failed item rolls back the whole bill. The not-found
                            // message is written only when at least one product number was
                            // missing, not when an insert alone failed.
                            if (isFailItem > 0)
                            {
                                status = "2";
                                transError = true;
                                if (failitemsstr.Trim().Length > 0)
                                    new BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "", si.AppKey, "商品编码为：" + failitemsstr + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());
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
                    str += orderindex.OrderID + ",";
                }
                else
                {
                    str += orderindex.OrderID + ",";
                }
            }
            catch (Exception ex)
            {
                // Any exception logs its message, sets status "5" and rolls back.
                ILog logger = LogHelper.GetLogger();
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(Raldalin.Infrastructure.Utilities.LogType.DB);
                status = "5";
                db.RollbackTransaction();
            }
            // The fragment carries the plain order id, without the source prefix or the item
            // suffix used in the bill code.
            xmlStr.AppendFormat(format, orderindex.OrderID, status);
            return xmlStr.ToString();
        }
    }
}
