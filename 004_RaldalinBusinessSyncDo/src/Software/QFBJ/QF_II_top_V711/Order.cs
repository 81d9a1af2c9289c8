/*
 * Moves web-shop orders and return orders into an accounting database through parameterized SQL,
 * and reads bills back for the sync side. Each incoming order is first looked up by bill code and
 * type, so a bill already present is not written twice. A new one runs in its own transaction:
 * insert the header, read back its billId, insert one detail row per item, rewrite the header
 * total from those rows, then commit, or roll back the whole order. Buyer, employee and warehouse
 * ids come from the order's codes, with ShopInfo defaults as fallback, and every parameter is
 * added to the one IDataBase just before the statement that uses it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V711
{
    /// <summary>
    /// Specialises BaseOrder for this target. ImportOrder picks between an order-index path and a
    /// sales-bill path from ShopInfo.softordertype, while returns always go to BillIndex and
    /// SaleBill. The query methods at the end return null instead of an empty table, so callers
    /// must test for null.
    /// </summary>
    public class Order : Software.QFBJ.Base.BaseOrder
    {
        #region 导入退货订单返回账号
        /// <summary>
        /// 导入退货订单返回账号
        /// </summary>
        /// <param name="li"></param>
        /// <returns></returns>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // Returns an empty string without reading db, li or si, so a call writes nothing and
            // reports nothing.
            return "";
        }

        #endregion
        #region 导入退货订单
        /// <summary>
        /// 导入退货订单
        /// </summary>
        /// <param name="li"></param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> li, ShopInfo si)
        {
            #region 变量
            // A null db is replaced by DatabaseContext.GetSoftDB(). That one instance then carries
            // every parameter and every transaction for the whole loop, so all returns in li are
            // written through the same connection object.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Counts item lines of the current return that failed: an unknown product, a failed
            // SaleBill insert, or a false result from the success record. It is reset for each
            // return, and any value above zero rolls that return back as a whole.
            int goodscount = 0;
            // Comma-joined RIDs of returns that were committed now or were already present, e.g.
            // "7,9,". This string, passed through StringHelper.LostStr with a "," separator, is
            // what the method returns.
            string ordernos = "";
            // One bill type serves every return. The duplicate check, the header insert and the
            // billId read-back all use this value, and GetFinishTuiHuodanOrders filters on
            // BillType=45 when reading these bills back.
            string billtype = "45";
            #endregion

            // Each return is handled on its own. An exception in one is logged and rolled back in
            // the catch, and the loop goes on with the next, so one bad return does not stop the
            // batch.
            foreach (OrderInfo od in li)
            {
                try
                {
                    goodscount = 0;
                    // The bill code ties a return to both its order and its return record: OrderID
                    // 1001 with RID 7 gives "366ecTH_1001_7", so two returns of one order get
                    // different codes. The same string is rebuilt for the header insert, the
                    // billId read-back and the success record, and GetFinishTuiHuodanOrders
                    // matches on its "366ecTH_" part.
                    db.AddInParam("billcode", "366ecTH_" + od.OrderID.ToString() + "_" + od.RID.ToString());
                    db.AddInParam("BillType", billtype);
                    DataTable myDataTable = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");

                    // No bill with this code and type exists yet, so the return is imported.
                    // Otherwise the else branch reports it as done without writing anything.
                    if (myDataTable == null || myDataTable.Rows.Count == 0)
                    {
                        // Set by any failed step below. The steps after a failure still run, and
                        // the single decision after the item loop rolls all of them back together.
                        bool isRollBack = false;
                        //企业版编号没有规律
                        db.BeginTransaction();   //启动事务
                        // The accounting period is read once per return, inside the transaction,
                        // and stored on the header.
                        string Period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string clxText = si.DtypeID;
                        string ktypeid = si.StypeID;

                        #region 往来单位
                        string btypeid = "";

                        // Buyer: with no member code, or a code that GetBtypeInfoByUserCode does
                        // not know, the shop's default BtypeID is used. Otherwise the looked-up
                        // buyer's BtypeID is used.
                        if (ValidationHelper.IsNullOrEmpty(od.MemberCode.ToString()))
                            btypeid = si.BtypeID;
                        else
                        {
                            BtypeInfo bt = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, od.MemberCode.ToString());
                            if (bt == null)
                                btypeid = si.BtypeID;//购货单位
                            else
                                btypeid = bt.BtypeID;
                        }
                        db.AddInParam("typeid", btypeid);
                        // Swaps the type id for btype.rec when a non-deleted client row matches,
                        // e.g. typeid "0001" whose row has rec 12 becomes "12". If no row matches
                        // or rec is DBNull, the type id string itself is kept and goes into BRec.
                        object btypeidobj = db.GetDataTable("select rec from btype where   deleted=0 and isclient=1  and typeid=@typeid");
                        if (btypeidobj != null && ((DataTable)btypeidobj).Rows.Count > 0)
                            btypeid = ((DataTable)btypeidobj).Rows[0][0] is DBNull ? btypeid : ((DataTable)btypeidobj).Rows[0][0].ToString();
                        #endregion

                        #region 经手人对照
                        string etypeid = "";

                        // The employee is found the same way as the buyer: the shop's EtypeID by
                        // default, or the EtypeID that GetEmployeeInfoByUserCode finds for the
                        // order's employee code.
                        if (ValidationHelper.IsNullOrEmpty(od.Employee.ToString()))
                            etypeid = si.EtypeID;
                        else
                        {
                            EmployeeInfo et = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, od.Employee.ToString());
                            if (et == null)
                                etypeid = si.EtypeID;
                            else
                                etypeid = et.EtypeID;
                        }

                        db.AddInParam("typeid", etypeid);
                        // Only leaf rows (soncount=0) that are not deleted are accepted when the
                        // type id is swapped for rec. The resulting id fills ERec, Checke and
                        // BillE on the header.
                        object etypeidobj = db.GetDataTable("select rec from Employee where soncount=0 and deleted=0  and typeid=@typeid");
                        if (etypeidobj != null && ((DataTable)etypeidobj).Rows.Count > 0)
                            etypeid = ((DataTable)etypeidobj).Rows[0][0] is DBNull ? etypeid : ((DataTable)etypeidobj).Rows[0][0].ToString();
                        #endregion

                        #region 仓库
                        string ktypeidCompany = "";
                        // Warehouse: the shop's KtypeID by default, or the KtypeID found for the
                        // order's warehouse code.
                        if (ValidationHelper.IsNullOrEmpty(od.KUserCode.ToString()))
                            ktypeidCompany = si.KtypeID;
                        else
                        {
                            KtypeInfo priceObj = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, od.KUserCode.ToString());
                            if (priceObj == null)
                                ktypeidCompany = si.KtypeID;
                            else
                            {
                                ktypeidCompany = priceObj.KtypeID;
                                ktypeid = priceObj.StypeID;
                            }
                        }

                        db.AddInParam("typeid", ktypeidCompany);
                        // Swaps the warehouse type id for stock.rec when a non-deleted row exists.
                        // The result fills the header KRec and the KRec of every SaleBill line.
                        object ktypeidCompanyobj = db.GetDataTable("select rec from stock where deleted=0 and typeid=@typeid");
                        if (ktypeidCompanyobj != null && ((DataTable)ktypeidCompanyobj).Rows.Count > 0)
                            ktypeidCompany = ((DataTable)ktypeidCompanyobj).Rows[0][0] is DBNull ? ktypeidCompany : ((DataTable)ktypeidCompanyobj).Rows[0][0].ToString();// 公司ID
                        #endregion

                        // BillDate keeps only the date of the order's creation time in yyyy-MM-dd
                        // form. The buyer memo goes to Explain after SubOrderCommentLength with a
                        // limit of 250.
                        db.AddInParam("BillCode", "366ecTH_" + od.OrderID.ToString() + "_" + od.RID.ToString());
                        db.AddInParam("BillDate", od.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", billtype);
                        db.AddInParam("Explain", SubOrderCommentLength(od.BuyerMemo,250));

                        #region 订单摘要拼接
                        // The summary starts with the fixed "366ec:" marker. Each part whose
                        // ShopInfo switch equals "1" is then appended as a label, the value and a
                        // trailing space, e.g. with only orderno on and OrderID 1001 the text is
                        // "366ec:", the order-number label, "1001" and a space. Switches holding
                        // anything other than "1" add nothing.
                        string comment = "366ec:";

                        if (si.orderno == "1")
                            comment += "订单号：" + od.OrderID + " ";
                        if (si.shouhuoren == "1")
                            comment += "收货人：" + od.AddName + " ";
                        if (si.shouhuorenmobile == "1")
                            comment += "手机：" + od.AddMobile + " ";
                        if (si.shouhuorentel == "1")
                            comment += "电话：" + od.AddTel + " ";
                        if (si.shouhuorenaddress == "1")
                            comment += "收货地址：" + od.AddAddr + " ";
                        if (si.peisong == "1")
                            comment += "配送方式：" + od.DlyName + od.DeliveryTime + " ";

                        if (si.wuliufee == "1")
                            comment += "物流配送费：" + od.DlyFee + " ";
                        if (si.whichshop == "1")
                            comment += "来源店铺：" + si.ShopName + " ";
                        if (si.jingshouren == "1")
                            comment += "经手人：" + od.Employee + " ";
                        if (si.yundanhao == "1")
                            comment += "运单号：" + od.TravelNo + " ";
                        if (si.payname == "1")
                            comment += "付款方式：" + od.PayName + " ";


                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售退货单:给【" + od.AddName + "】,【电话：" + od.AddMobile + " " + od.AddTel + "】,配送方式：" + od.DlyName +
                 ",物流配送费：" + od.DlyFee;
                        }

                        // The summary is cut to 250 first, and the 【积分换购】 marker is appended
                        // afterwards when the buyer memo contains that phrase. The marker
                        // therefore always survives the cut, and the stored text can be longer
                        // than 250 by the marker's length.
                        comment = SubOrderCommentLength(comment,250);

                        //积分换购要特别处理
                        if (od.BuyerMemo.Contains("积分换购"))
                        {
                            comment += "【积分换购】";
                        }
                        db.AddInParam("Comment", comment);


                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeidCompany);
                        // The resolved employee rec is also recorded as the checker. IFChecked is
                        // "1", draft is true and RedWord is "0". GetFinishTuiHuodanOrders lists
                        // only draft=0 bills, so a return inserted here stays out of that list
                        // until its draft flag changes.
                        db.AddInParam("Checke", etypeid);
                        db.AddInParam("IFChecked", "1");
                        db.AddInParam("BillE", etypeid);
                        db.AddInParam("Period", Period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("draft", true);
                        db.AddInParam("TEL", od.DlyName + od.AddTel);
                        // Header Tax is the shop's importordertax text, or "0" when that setting
                        // is null or empty. Return headers always carry OrderId 0.
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);//新增退货单订单ID为0

                        // Both header totals start at the order's FinalFee. Once every line has
                        // succeeded they are overwritten with the sum of the tax-inclusive line
                        // totals.
                        db.AddInParam("totalmoney", od.FinalFee);
                        db.AddInParam("totalinmoney", od.FinalFee);

                        // Total quantity is the plain sum of the items' Qty, e.g. items of 2 and 3
                        // give 5. It is 0 when the item list is null or empty, and that case is
                        // rolled back later anyway.
                        decimal sumQty = 0;
                        if (od.OrderItems != null && od.OrderItems.Count > 0)
                        {
                            foreach (OrderItemInfo info in od.OrderItems)
                            {
                                OrderItemInfo q = info;
                                sumQty += q.Qty;
                            }
                        }

                        db.AddInParam("totalqty", sumQty);

                        //导入订单
                        string insertSql = @"INSERT INTO [BillIndex] 
                       ([BRec],
                        [ERec],
                        [KRec],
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
                        [draft],
                        [IFChecked]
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
                        @draft,
                        @IFChecked
                       )";
                        #endregion
                        // The result of ExecSQL is read as success: false flags a rollback and
                        // skips the whole block that reads back the billId and inserts lines.
                        bool hasError = db.ExecSQL(insertSql);

                        if (!hasError)
                        {
                            isRollBack = true;
                        }
                        else
                        {
                            #region 导入退货订单子单
                            string billId = "";
                            db.AddInParam("billcode", "366ecTH_" + od.OrderID.ToString() + "_" + od.RID.ToString());
                            db.AddInParam("BillType", billtype);
                            // Reads back the new billId by code and type, taking the highest if
                            // several rows match. Inside the open transaction this finds the
                            // header just inserted. On a miss the rollback is flagged and billId
                            // stays empty, but the item loop below still runs, and the final
                            // rollback discards its rows.
                            DataTable dt = db.GetDataTable("select top 1 billId from BillIndex where billcode=@billcode and BillType=@BillType order by billId desc");

                            if (dt == null || dt.Rows.Count == 0)
                            {
                                isRollBack = true;
                            }
                            else
                            {
                                billId = dt.Rows[0]["billId"].ToString();
                            }

                            List<OrderItemInfo> orderitems = od.OrderItems;

                            // A return with a null or empty item list is rolled back as a whole
                            // and its RID is not reported.
                            if (orderitems == null || orderitems.Count == 0)
                            {
                                isRollBack = true;
                            }
                            else
                            {
                                decimal allTotal = 0;
                                // ord numbers the SaleBill rows 1, 2, 3 and so on. It grows only
                                // after a successful insert, so the lines that are inserted are
                                // numbered without gaps.
                                int ord = 1;
                                foreach (OrderItemInfo orderBill in orderitems)
                                {
                                    string ptypeid = "";
                                    // Looks the product up by ProductNo. An unknown product counts
                                    // as a failure and is logged through InsertIntoNotSucOrders
                                    // with the order, goods and product ids, the AppKey, a message
                                    // naming the product code and the order date. That call is
                                    // made without db.
                                    ProductInfo pr = ECSyncFactory.GetProduct().GetProductInfo(db, orderBill.Goods.ProductNo);
                                    if (pr == null)
                                    {
                                        goodscount++;
                                        #region 记录导入失败的订单
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(od.OrderID.ToString(), orderBill.Goods.GoodsID.ToString(), orderBill.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + orderBill.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单下载失败", od.CreateTime.ToString("yyyy-MM-dd"));
                                        #endregion
                                    }
                                    else
                                    {
                                        // For returns the product's _ID goes straight into PRec,
                                        // without the ptype rec lookup that the order paths use.
                                        ptypeid = pr._ID.ToString();

                                        #region 行参数
                                        db.AddInParam("billId", billId);
                                        db.AddInParam("PRec", ptypeid);
                                        db.AddInParam("qty", orderBill.Qty);
                                        db.AddInParam("AssQty", orderBill.Qty);
                                        db.AddInParam("SalePrice", orderBill.Price);
                                        db.AddInParam("AssSalePrice", orderBill.Price);
                                        // Return lines carry discount 1 and cost price 0. The
                                        // discounted price equals the sale price, and each Ass
                                        // column repeats its main column: AssQty is Qty,
                                        // AssSalePrice and AssDiscountPrice are the price.
                                        db.AddInParam("discount", 1);//折扣：默认为1
                                        db.AddInParam("DiscountPrice", orderBill.Price);
                                        db.AddInParam("AssDiscountPrice", orderBill.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("total", orderBill.Total);

                                        //标准税
                                        decimal taxPrice = 0;
                                        // Rate choice: the item's own Tax wins unless it is empty,
                                        // "0" or "0.00". In that case the shop's importordertax is
                                        // used, or "0" if that setting is also empty or "0".
                                        decimal total = 0;

                                        string tax = orderBill.Tax;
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


                                        // Rates are percentages added on top: price 100 with tax
                                        // "13" gives 100 + 100*13/100 = 113, and a line total of
                                        // 250 gives 282.5. A zero rate keeps price and total as
                                        // they are. A rate that decimal.Parse cannot read throws,
                                        // and the catch rolls the whole return back.
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            taxPrice = orderBill.Price;
                                            total = orderBill.Total;
                                        }
                                        else
                                        {
                                            taxPrice = orderBill.Price + (orderBill.Price * decimal.Parse(tax)) / 100;
                                            total = orderBill.Total + (orderBill.Total * decimal.Parse(tax)) / 100;
                                        }

                                        db.AddInParam("TaxPrice", taxPrice);
                                        db.AddInParam("AssTaxPrice", taxPrice);
                                        db.AddInParam("TaxTotal", total);
                                        // Every line gets the header summary as its Comment. Tax
                                        // here is the resolved rate as text, not a parsed number.
                                        db.AddInParam("Comment", comment);
                                        db.AddInParam("Tax", tax);
                                        db.AddInParam("KRec", ktypeidCompany);
                                        db.AddInParam("ord", ord);
                                        #endregion

                                        string ordersql = @"insert into SaleBill(
                                            billId,
                                            PRec,
                                            qty,
                                            SalePrice,
                                            Discount,
                                            DiscountPrice,
                                            costprice,
                                            total,
                                            TaxPrice,
                                            TaxTotal,
                                            Comment,
                                            Tax,
                                            KRec,
                                            AssQty,
                                            AssSalePrice,
                                            AssDiscountPrice,
                                            AssTaxPrice,
                                            ord
                                            )
                                            values(
                                            @billId,
                                            @PRec,
                                            @qty,
                                            @SalePrice,
                                            @Discount,
                                            @DiscountPrice,
                                            @costprice,
                                            @total,
                                            @TaxPrice,
                                            @TaxTotal,
                                            @Comment,
                                            @Tax,
                                            @KRec,
                                            @AssQty,
                                            @AssSalePrice,
                                            @AssDiscountPrice,
                                            @AssTaxPrice,
                                            @ord
                                            )";

                                        // A failed insert raises goodscount. A successful one
                                        // advances ord, adds the tax-inclusive total to allTotal,
                                        // and records the line through InsertIntoSucTuiHuoOrders
                                        // with the bill code, goods and product ids, AppKey and
                                        // RID. A false result from that record also counts as a
                                        // failure.
                                        bool success = db.ExecSQL(ordersql);
                                        if (!success)
                                        {
                                            goodscount++;
                                        }
                                        else
                                        {
                                            ord++;
                                            allTotal += total;
                                            #region 记录成功退货的商品
                                            bool temp = new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "366ecTH_" + od.OrderID.ToString() + "_" + od.RID.ToString(),
                                                    orderBill.Goods.GoodsID.ToString(), orderBill.Goods.ProductID.ToString(), si.AppKey, od.RID);
                                            if (!temp)
                                                goodscount++;
                                            #endregion
                                        }
                                    }
                                }

                                // A single failed line rolls back the whole return, including
                                // lines already inserted. Only a return whose lines all succeeded
                                // reaches the total update.
                                if (goodscount > 0)
                                {
                                    isRollBack = true;
                                }

                                #region 修改
                                else
                                {
                                    //退货单退货商品的总金额
                                    db.AddInParam("_alltotal", allTotal);
                                    // Rewrites both header totals with allTotal, e.g. line totals
                                    // 113 and 56.5 give 169.5 in place of FinalFee. This update
                                    // runs inside the same transaction and its result is not
                                    // checked.
                                    db.AddInParam("billId", billId);
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal,totalinmoney=@_alltotal where billId=@billId");
                                }
                                #endregion
                            }
                            #endregion
                        }

                        #region 成功的订单
                        // Only a committed return adds its RID to the result, so a rolled-back
                        // return is left for a later run.
                        if (isRollBack) db.RollbackTransaction();//失败则事务回滚
                        else db.CommitTransaction();//成功则提交事务
                        // The RID is appended only after a commit. An exception also skips it,
                        // because the catch adds nothing.
                        if (!isRollBack) ordernos += od.RID.ToString() + ",";
                        #endregion
                    }
                    else //已下载
                    {
                        // A bill with this code and type already exists, so the RID is reported as
                        // done, next to the returns committed in this run.
                        ordernos += od.RID.ToString() + ",";
                    }
                }
                catch (Exception er)
                {
                    // Only the exception message is logged. The rollback is issued whatever step
                    // threw, and no RID is added for this return.
                    ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(er.Message);
                    log.WriteLog();
                    db.RollbackTransaction();//失败则Rollback
                }
            }

            // The RID list, e.g. "7,9,", is passed to StringHelper.LostStr with "," before it is
            // returned. An empty li gives whatever LostStr makes of an empty string.
            ordernos = StringHelper.LostStr(ordernos, ",");
            return ordernos;
        }
        #endregion
        #region 下载订单
        /// <summary>
        /// 下载订单
        /// </summary>
        /// <param name="li"></param>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {

            #region 变量
            // A null db is replaced by the soft database. softordertype "1" writes OrderIndex and
            // OrderBill rows in this method. Any other value hands the whole list to
            // InsertOrderChuKuDan_QFBJ, which writes BillIndex and SaleBill rows and builds the
            // same kind of reply.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            if (si.softordertype == "1")
            {
                string ordernos = "";
                int goodscount = 0;
                // The reply is XML: one Order element per handled order holding its OrderId and a
                // status code, all wrapped in Orders, e.g.
                // <Orders><Order><OrderId>1001</OrderId><Status>1</Status></Order></Orders>.
                string responseXmlTitle = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string responseXMLItem = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder sb = new StringBuilder();//类型转换格式为XML返回
                // The list is passed through InterruptOrders before the loop. The bill type comes
                // from GetVchType for this shop and is reused for every order, both in the
                // duplicate check and in the header.
                li = InterruptOrders(li);
                string billtype = ECSyncFactory.GetConfig().GetVchType(si);
                #endregion
                foreach (OrderInfo od in li)
                {
                    // Status starts at "1" and stays so for an order committed now or already
                    // present. "5" marks a failed header insert, a missing billId or an exception,
                    // "6" an order with no items, and "2" at least one failed item line.
                    string orderRespXMLItem = "1";

                    try
                    {
                        // Orders of type "rede" go to InsertOrderZengSongDan_QF. Its returned text
                        // is appended to the reply as it is, and continue skips the generic Order
                        // element for that order.
                        if (od.OrderType.ToString() == "rede")
                        {
                            sb.Append(InsertOrderZengSongDan_QF(db, od, si, source));
                            continue;//赠送单独处理
                        }

                        goodscount = 0;

                        // The bill code is the source prefix followed by OrderID, e.g. source
                        // "366ec_" and 1001 give "366ec_1001". It is looked up in OrderIndex
                        // together with the bill type, so an order imported before is skipped.
                        db.AddInParam("billcode", source + od.OrderID);
                        db.AddInParam("BillType", billtype);
                        DataTable myDataTable = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");

                        if (myDataTable == null || myDataTable.Rows.Count == 0)
                        {
                            bool isRollBack = false;
                            //企业版编号没有规律
                            db.BeginTransaction();   //启动事务

                            string Period = ECSyncFactory.GetConfig().GetPeriod(db);

                            string clx = si.DtypeID;
                            string ktypeid = si.StypeID;

                            #region 往来单位
                            string btypeid = "";
                            // Here the shop's BtypeID is turned into btype.rec through GetString
                            // with no deleted or client filter. A buyer found by member code
                            // contributes its _ID directly.
                            if (ValidationHelper.IsNullOrEmpty(od.MemberCode.ToString()))
                            {
                                db.AddInParam("typeid", si.BtypeID);
                                btypeid = db.GetString("select rec from btype where typeid=@typeid");//购货单位
                            }
                            else
                            {
                                BtypeInfo bt = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, od.MemberCode.ToString());
                                if (bt == null)
                                {
                                    db.AddInParam("typeid", si.BtypeID);
                                    btypeid = db.GetString("select rec from btype where typeid=@typeid");//购货单位
                                }
                                else
                                {
                                    btypeid = bt._ID;
                                }
                            }

                            db.AddInParam("rec", btypeid);
                            // The buyer's changeID is read by rec and stored on the header. If rec
                            // is empty or matches no row, whatever GetString returns is stored as
                            // it is.
                            string btypeChangeId = db.GetString("select changeID from btype where rec=@rec");
                            #endregion

                            #region 经手人对照
                            string etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(od.Employee.ToString()))
                            {
                                db.AddInParam("typeId", si.EtypeID);
                                // The employee and warehouse defaults are resolved the same way,
                                // taking the first matching rec (top 1). The employee query
                                // accepts only leaf, non-deleted rows, and a found employee or
                                // warehouse contributes its _ID.
                                etypeid = db.GetString("select top 1 rec from Employee where typeId=@typeId and soncount=0 and deleted=0");
                            }
                            else
                            {
                                EmployeeInfo et = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, od.Employee.ToString());
                                if (et == null)
                                {
                                    db.AddInParam("typeId", si.EtypeID);
                                    etypeid = db.GetString("select top 1 rec from Employee where typeId=@typeId and soncount=0 and deleted=0");
                                }
                                else
                                    etypeid = et._ID;
                            }
                            #endregion

                            #region 仓库
                            string ktypeidCompany = "";
                            if (ValidationHelper.IsNullOrEmpty(od.KUserCode.ToString()))
                            {
                                db.AddInParam("typeid", si.KtypeID);
                                ktypeidCompany = db.GetString("select top 1 rec from stock where typeid=@typeid");
                            }
                            else
                            {
                                KtypeInfo priceObj = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, od.KUserCode.ToString());
                                if (priceObj == null)
                                {
                                    db.AddInParam("typeid", si.KtypeID);
                                    ktypeidCompany = db.GetString("select top 1 rec from stock where typeid=@typeid");
                                }
                                else
                                {
                                    ktypeidCompany = priceObj._ID;

                                    ktypeid = priceObj.StypeID;
                                }
                            }
                            #endregion

                            db.AddInParam("BillCode", source + od.OrderID);
                            db.AddInParam("BillDate", od.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", billtype);
                            db.AddInParam("Explain", SubOrderCommentLength(od.BuyerMemo,250));
                            #region 订单摘要拼接
                            string comment = "";
                            // Here the summary starts empty and opens with a paid or unpaid label
                            // when PayStatus is set: "1" gives the paid label, and any other
                            // non-empty value the unpaid one.
                            if (!string.IsNullOrEmpty(od.PayStatus))
                            {
                                if(od.PayStatus == "1") {
                                    comment += "支付状态：已付款 ";
                                }
                                else
                                {
                                    comment += "支付状态：未付款 ";
                                }
                            }

                            if (si.orderno == "1")
                                comment += "订单号：" + od.OrderID + " ";
                            if (si.shouhuoren == "1")
                                comment += "收货人：" + od.AddName + " ";
                            if (si.shouhuorenmobile == "1")
                                comment += "手机：" + od.AddMobile + " ";
                            if (si.shouhuorentel == "1")
                                comment += "电话：" + od.AddTel + " ";
                            if (si.shouhuorenaddress == "1")
                                comment += "收货地址：" + od.AddAddr + " ";
                            if (si.peisong == "1")
                                comment += "配送方式：" + od.DlyName + od.DeliveryTime + " ";

                            if (si.wuliufee == "1")
                                comment += "物流配送费：" + od.DlyFee + " ";
                            if (si.whichshop == "1")
                                comment += "来源店铺：" + si.ShopName + " ";
                            if (si.jingshouren == "1")
                                comment += "经手人：" + od.Employee + " ";
                            if (si.yundanhao == "1")
                                comment += "运单号：" + od.TravelNo + " ";
                            if (si.payname == "1")
                                comment += "付款方式：" + od.PayName + " ";

                            // With every switch off and no PayStatus the summary is still empty. A
                            // fixed sentence with the receiver's name, both phone numbers, the
                            // delivery name and the fee is used instead.
                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = "网店销售订货单:给【" + od.AddName + "】,【电话：" + od.AddMobile + " " + od.AddTel + "】,配送方式：" + od.DlyName +
                                          ",物流配送费：" + od.DlyFee;
                            }

                            // Cut to 250 first, then the 【积分换购】 marker is appended, as in returns,
                            // so the marker always survives.
                            comment = SubOrderCommentLength(comment,250);
                            //积分换购要特别处理
                            if (od.BuyerMemo.Contains("积分换购"))
                            {
                                comment += "【积分换购】";
                            }
                            db.AddInParam("Comment", comment);


                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", ktypeidCompany);
                            // New headers start unchecked with BillOver "0", fixed "00000" checker
                            // and maker ids, gspid "-1" and plan_id "0". ReachDate is today's
                            // date, not the order's creation date.
                            db.AddInParam("checked", "0");
                            db.AddInParam("BillOver", "0");
                            db.AddInParam("CheckEId", "00000");
                            db.AddInParam("BillEId", "00000");
                            db.AddInParam("gspid", "-1");
                            db.AddInParam("plan_id", "0");
                            db.AddInParam("Period", Period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("ReachDate", System.DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("PackWay", "");
                            // decimal.Parse throws on any non-numeric tax setting other than "0"
                            // or empty. The catch then rolls the order back and reports status 5.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) || si.importordertax.Trim() == "0" ? 0M : decimal.Parse(si.importordertax));
                            db.AddInParam("TotalMoney", od.FinalFee);

                            // TotalMoney starts as FinalFee and is replaced by the summed
                            // tax-inclusive line totals once every line succeeds. TotalQty is the
                            // sum of the items' Qty, e.g. 2 and 3 give 5.
                            decimal sumQty = 0;
                            if (od.OrderItems != null && od.OrderItems.Count > 0)
                            {
                                foreach (OrderItemInfo info in od.OrderItems)
                                {
                                    OrderItemInfo q = info;
                                    sumQty += q.Qty;
                                }
                            }

                            db.AddInParam("TotalQty", sumQty);
                            db.AddInParam("changeID", btypeChangeId);

                            string insertSql = @"
                            INSERT  INTO [OrderIndex] ( [brec], [erec], [krec], [BillDate], [Billcode], [billtype], [totalmoney], [totalqty],
                                                        [period], [checked], [comment], [explain], [reachDate], [CheckEId], [BillEId], [Tax],
                                                        [BillOver], [plan_id], [gspid],changeID )
                            VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalqty, @period, @checked,
                                        @comment, @explain, @ReachDate, @CheckEId, @BillEId, @Tax, @BillOver, @plan_id, @gspid ,@changeID)";                            
                            #endregion
                            // False from ExecSQL sets status "5" and flags a rollback, and no item
                            // rows are attempted.
                            bool hasError = db.ExecSQL(insertSql);

                            if (!hasError)
                            {
                                orderRespXMLItem = "5";
                                isRollBack = true;
                            }
                            else
                            {
                                #region 导入订单子单
                                string billId = "";
                                db.AddInParam("billcode", source + od.OrderID);
                                db.AddInParam("BillType", billtype);
                                // Same read-back as for returns: the highest billId for the code
                                // and type inside the transaction. On a miss the status becomes
                                // "5", but the item loop below still runs before the rollback.
                                DataTable dt = db.GetDataTable("select top 1 billId from OrderIndex where billcode=@billcode and BillType=@BillType order by billId desc");

                                if (dt == null || dt.Rows.Count == 0)
                                {
                                    orderRespXMLItem = "5";
                                    isRollBack = true;
                                }
                                else
                                {
                                    billId = dt.Rows[0]["billId"].ToString();
                                }

                                List<OrderItemInfo> orderitems = od.OrderItems;

                                // An order with a null or empty item list gets status "6" and is
                                // rolled back.
                                if (orderitems == null || orderitems.Count == 0)
                                {
                                    orderRespXMLItem = "6";
                                    isRollBack = true;
                                }
                                else
                                {
                                    decimal allTotal = 0;

                                    // Collects unknown product codes separated by commas, e.g.
                                    // "A01" and then "A01,B02", so that they are logged once after
                                    // the loop and not once per line.
                                    string noGoodsCodeGoods = "";

                                    foreach (OrderItemInfo orderBill in orderitems)
                                    {
                                        string ptypeid = "";
                                        ProductInfo pr = ECSyncFactory.GetProduct().GetProductInfo(db, orderBill.Goods.ProductNo);

                                        if (pr == null)
                                        {
                                            goodscount++;
                                            #region 记录导入失败的订单
                                            noGoodsCodeGoods += noGoodsCodeGoods.Trim().Length == 0 ? orderBill.Goods.ProductNo : ("," + orderBill.Goods.ProductNo);
                                            #endregion
                                        }
                                        else
                                        {
                                            // The product's ProductID is used as a ptype type id
                                            // and swapped for ptype.rec when a non-deleted row
                                            // matches. Otherwise the id string itself is kept as
                                            // prec.
                                            ptypeid = pr.ProductID.ToString();


                                            db.AddInParam("typeid", ptypeid);
                                            object ptypeidobj = db.GetDataTable("select rec from ptype where deleted=0 and typeid=@typeid");
                                            if (ptypeidobj != null && ((DataTable)ptypeidobj).Rows.Count > 0)
                                                ptypeid = ((DataTable)ptypeidobj).Rows[0][0] is DBNull ? ptypeid : ((DataTable)ptypeidobj).Rows[0][0].ToString();// 取ptype的rec


                                            #region 必传参数
                                            db.AddInParam("billId", billId);
                                            db.AddInParam("ptypeid", ptypeid);
                                            db.AddInParam("qty", orderBill.Qty);
                                            db.AddInParam("price", orderBill.Price);
                                            db.AddInParam("total", orderBill.Total);
                                            db.AddInParam("ReachQty", 0);
                                            // The line comment is the item memo cut to its first
                                            // 100 characters, e.g. a 120-character memo keeps
                                            // characters 0 to 99. When the memo is null or only
                                            // whitespace, the header summary is used instead.
                                            string commentOrderBill = (orderBill.ItemMemo != null && orderBill.ItemMemo.Length > 100) ? orderBill.ItemMemo.Substring(0, 100) : orderBill.ItemMemo;

                                            commentOrderBill = (commentOrderBill == null || commentOrderBill.Trim().Length == 0) ? comment : commentOrderBill;
                                            db.AddInParam("Comment", commentOrderBill);
                                            db.AddInParam("KTypeID", ktypeidCompany);
                                            // Unit 1 and SourceOrd 0 are fixed, and ReachQty
                                            // starts at 0 on every new line.
                                            db.AddInParam("Unit", 1);
                                            db.AddInParam("SourceOrd", 0);
                                            #endregion

                                            decimal taxPrice = 0;
                                            decimal total = 0;

                                            // The rate is chosen as for returns: the item's own
                                            // rate, else the shop setting, else "0". Here it is
                                            // stored as a parsed decimal, so a rate decimal.Parse
                                            // cannot read throws, lands in the catch and gives
                                            // status "5".
                                            string tax = orderBill.Tax;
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
                                                taxPrice = orderBill.Price;
                                                total = orderBill.Total;
                                            }
                                            else
                                            {
                                                taxPrice = orderBill.Price + (orderBill.Price * decimal.Parse(tax)) / 100;
                                                total = orderBill.Total + (orderBill.Total * decimal.Parse(tax)) / 100;
                                            }

                                            db.AddInParam("Tax", decimal.Parse(tax));
                                            db.AddInParam("TaxPrice", taxPrice);
                                            db.AddInParam("TaxTotal", total);                                            
                                            // The product's ChangeID is stored on each line. In
                                            // the INSERT, @qty, @price and @TaxPrice each fill
                                            // both a main column and its Ass column.
                                            db.AddInParam("ChangeID", pr.ChangeID);

                                            bool success = db.ExecSQL(@"insert into OrderBill(
                                                                billId,
                                                                prec,
                                                                qty,AssQty,
                                                                price,AssPrice,
                                                                total,
                                                                ReachQty,
                                                                Comment,
                                                                Unit,
                                                                TaxPrice,AssTaxPrice,
                                                                TaxTotal,
                                                                Tax,
                                                                krec,SourceOrd,ChangeID
                                                                )
                                                                values(
                                                                @billId,
                                                                @ptypeid,
                                                                @qty,@qty,
                                                                @price,@price,
                                                                @total,
                                                                @ReachQty,
                                                                @Comment,
                                                                @Unit,
                                                                @TaxPrice,@TaxPrice,
                                                                @TaxTotal,
                                                                @Tax,
                                                                @KTypeID,
                                                                @SourceOrd,@ChangeID 
                                                                )");
                                            // A failed insert, or a false result from
                                            // InsertIntoSucOrders, raises goodscount. Only lines
                                            // that were inserted add their tax-inclusive total to
                                            // allTotal.
                                            if (!success)
                                            {
                                                goodscount++;
                                            }
                                            else
                                            {
                                                allTotal += total;
                                                bool temp = new RaldalinTableLogic().InsertIntoSucOrders(db, source + od.OrderID,
                                                        orderBill.Goods.GoodsID.ToString(), orderBill.Goods.ProductID.ToString(), si.AppKey);
                                                
                                                if (!temp)
                                                    goodscount++;
                                            }
                                        }
                                    }

                                    // Any failed line gives status "2" and rolls the order back.
                                    // Unknown product codes, if there were any, are then logged
                                    // once through InsertIntoNotSucOrders together with the full
                                    // creation time string.
                                    if (goodscount > 0)
                                    {
                                        orderRespXMLItem = "2";
                                        isRollBack = true;
                                        if (noGoodsCodeGoods.Trim().Length > 0)  //记录不存在的商品
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(od.OrderID.ToString(), "", "", si.AppKey, "商品编码为：" + noGoodsCodeGoods + "的商品在管家婆软件里不存在", od.CreateTime.ToString());
                                    }
                                    #region 修改
                                    else
                                    {
                                        //订单商品的总金额
                                        db.AddInParam("_alltotal", allTotal);
                                        db.AddInParam("billId", billId);
                                        // Only OrderIndex.TotalMoney is rewritten with allTotal,
                                        // e.g. 113 + 56.5 = 169.5, inside the still-open
                                        // transaction.
                                        db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal  where billId=@billId");
                                    }
                                    #endregion
                                }
                                #endregion
                            }

                            #region Commit
                            // Commit or rollback closes the transaction opened for this order
                            // before the loop moves on to the next one.
                            if (isRollBack) db.RollbackTransaction();//失败则事务回滚
                            else db.CommitTransaction();//成功则提交事务
                            ordernos += od.OrderID.ToString() + ",";
                            #endregion
                        }
                        else
                        {
                            ordernos += od.OrderID.ToString() + ",";
                        }

                    }
                    catch (Exception er)
                    {
                        ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(er.Message);
                        log.WriteLog();
                        orderRespXMLItem = "5";
                        // An exception sets status "5" after its message is logged and the
                        // transaction is rolled back.
                        db.RollbackTransaction();//失败则Rollback
                    }
                    // Every order not of type "rede" gets exactly one Order element, whatever its
                    // outcome, because each path through the try or the catch reaches this line.
                    sb.AppendFormat(responseXMLItem, od.OrderID, orderRespXMLItem);
                }
                // The joined elements are placed into the Orders template. An empty list gives an
                // Orders element with nothing inside.
                return string.Format(responseXmlTitle, sb.ToString());
            }
            else
            {
                // Any other softordertype imports the same list as sales bills instead of
                // order-index bills.
                return InsertOrderChuKuDan_QFBJ(db, li, si, source);
            }
        }

        /// <summary>
        /// 仓库销售单
        /// </summary>
        private string InsertOrderChuKuDan_QFBJ(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            #region 变量
            // Writes each order as a BillIndex header with SaleBill lines and returns the same XML
            // status reply as ImportOrder. The setup, the "rede" routing and the status codes
            // match that method. The ids are resolved with the filtered rec swaps used for
            // returns, and stock details come from GetGtyp.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string ordernos = "";
            int goodscount = 0;
            string responseXmlTitle = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string responseXMLItem = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder sb = new StringBuilder();//类型转换格式为XML返回
            li = InterruptOrders(li);
            string billtype = ECSyncFactory.GetConfig().GetVchType(si);
            #endregion
            foreach (OrderInfo od in li)
            {
                string orderRespXMLItem = "1";

                try
                {
                    if (od.OrderType.ToString() == "rede")
                    {
                        sb.Append(InsertOrderZengSongDan_QF(db, od, si, source));
                        continue;//赠送单独处理
                    }
                    goodscount = 0;

                    db.AddInParam("billcode", source + od.OrderID);
                    db.AddInParam("BillType", billtype);
                    // The duplicate check reads BillIndex, not OrderIndex, with the bill code and
                    // the bill type from GetVchType.
                    DataTable myDataTable = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (myDataTable == null || myDataTable.Rows.Count == 0)
                    {
                        bool isRollBack = false;
                        //企业版编号没有规律
                        db.BeginTransaction();   //启动事务

                        string Period = ECSyncFactory.GetConfig().GetPeriod(db);

                        string clx = si.DtypeID;
                        string ktypeid = si.StypeID;

                        #region 往来单位
                        // clxText holds the buyer id: the shop's BtypeID or the looked-up buyer's
                        // BtypeID. It is then swapped for the rec of a non-deleted client btype
                        // row when one exists, and is later also used to find the POS record.
                        string clxText = "";
                        if (ValidationHelper.IsNullOrEmpty(od.MemberCode.ToString()))
                        {
                            clxText = si.BtypeID;//购货单位
                        }
                        else
                        {
                            BtypeInfo bt = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, od.MemberCode.ToString());
                            if (bt == null)
                            {
                                clxText = si.BtypeID;//购货单位
                            }
                            else
                            {
                                clxText = bt.BtypeID;
                            }
                        }

                        db.AddInParam("typeid", clxText);
                        object btypeidobj = db.GetDataTable("select rec from btype where   deleted=0 and isclient=1  and typeid=@typeid");
                        if (btypeidobj != null && ((DataTable)btypeidobj).Rows.Count > 0)
                            clxText = ((DataTable)btypeidobj).Rows[0][0] is DBNull ? clxText : ((DataTable)btypeidobj).Rows[0][0].ToString();
                        #endregion

                        #region 经手人对照
                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(od.Employee.ToString()))
                            etypeid = si.EtypeID;
                        else
                        {
                            EmployeeInfo et = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, od.Employee.ToString());
                            if (et == null)
                                etypeid = si.EtypeID;
                            else
                                 etypeid = et.EtypeID;
                        }

                        db.AddInParam("typeid", etypeid);
                        // Only leaf, non-deleted employees are swapped for rec. The resulting id
                        // is stored as the header's erec and as SaleEtypeid on every line.
                        object etypeidobj = db.GetDataTable("select rec from Employee where soncount=0 and deleted=0  and typeid=@typeid");
                        if (etypeidobj != null && ((DataTable)etypeidobj).Rows.Count > 0)
                            etypeid = ((DataTable)etypeidobj).Rows[0][0] is DBNull ? etypeid : ((DataTable)etypeidobj).Rows[0][0].ToString();
                        #endregion

                        #region 仓库
                        string ktypeidCompany = "";
                        if (ValidationHelper.IsNullOrEmpty(od.KUserCode.ToString()))
                            ktypeidCompany = si.KtypeID;
                        else
                        {
                            KtypeInfo priceObj = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, od.KUserCode.ToString());
                            if (priceObj == null)
                                ktypeidCompany = si.KtypeID;
                            else
                            {
                                ktypeidCompany = priceObj.KtypeID;

                                ktypeid = priceObj.StypeID;
                            }
                        }

                        db.AddInParam("typeid", ktypeidCompany);
                        object ktypeidCompanyobj = db.GetDataTable("select rec from stock where deleted=0 and typeid=@typeid");
                        if (ktypeidCompanyobj != null && ((DataTable)ktypeidCompanyobj).Rows.Count > 0)
                            ktypeidCompany = ((DataTable)ktypeidCompanyobj).Rows[0][0] is DBNull ? ktypeidCompany : ((DataTable)ktypeidCompanyobj).Rows[0][0].ToString();// 公司ID
                        #endregion

                        // ktypeid2 stays empty and fills krec2 on the header.
                        string ktypeid2 = "";

                        db.AddInParam("BillCode", source + od.OrderID);
                        db.AddInParam("BillDate", od.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", billtype);
                        db.AddInParam("Explain", SubOrderCommentLength(od.BuyerMemo,250));
                        #region 订单摘要拼接
                        string comment = "";
                        if (!string.IsNullOrEmpty(od.PayStatus))
                        {
                            if (od.PayStatus == "1")
                            {
                                comment += "支付状态：已付款 ";
                            }
                            else
                            {
                                comment += "支付状态：未付款 ";
                            }
                        }

                        if (si.orderno == "1")
                            comment += "订单号：" + od.OrderID + " ";
                        if (si.shouhuoren == "1")
                            comment += "收货人：" + od.AddName + " ";
                        if (si.shouhuorenmobile == "1")
                            comment += "手机：" + od.AddMobile + " ";
                        if (si.shouhuorentel == "1")
                            comment += "电话：" + od.AddTel + " ";
                        if (si.shouhuorenaddress == "1")
                            comment += "收货地址：" + od.AddAddr + " ";
                        if (si.peisong == "1")
                            comment += "配送方式：" + od.DlyName + od.DeliveryTime + " ";
                        if (si.wuliufee == "1")
                            comment += "物流配送费：" + od.DlyFee + " ";
                        if (si.whichshop == "1")
                            comment += "来源店铺：" + si.ShopName + " ";
                        if (si.jingshouren == "1")
                            comment += "经手人：" + od.Employee + " ";
                        if (si.yundanhao == "1")
                            comment += "运单号：" + od.TravelNo + " ";
                        

                        // This summary has no payment-method part. When PayStatus is empty and
                        // every switch is off, the fixed sentence with receiver, phones, delivery
                        // name and fee is used.
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + od.AddName + "】,【电话：" + od.AddMobile + " " + od.AddTel + "】,配送方式：" + od.DlyName +
                                      ",物流配送费：" + od.DlyFee;
                        }

                        comment = SubOrderCommentLength(comment,250);
                        //积分换购要特别处理

                        if (od.BuyerMemo.Contains("积分换购"))
                        {
                            comment += "【积分换购】";
                        }

                        db.AddInParam("Comment", comment);


                        db.AddInParam("BtypeId", clxText);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeidCompany);
                        db.AddInParam("atypeid", "0000100003");
                        // Checker and maker are the fixed "00000" ids, and the bill is inserted as
                        // a draft with ifchecked "0" and OrderId 0.
                        db.AddInParam("Checke", "00000");
                        db.AddInParam("Period", Period);
                        db.AddInParam("draft", true);
                        db.AddInParam("BillE", "00000");
                        // Header Tax is -10 when the shop setting is empty or "0", and otherwise
                        // the parsed setting. A setting that decimal.Parse cannot read throws, and
                        // the order is reported with status "5".
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) || si.importordertax.Trim() == "0" ? -10M : decimal.Parse(si.importordertax));
                        db.AddInParam("OrderId", 0);

                        db.AddInParam("posid", 0);//POS机编号
                        db.AddInParam("area", 0);//区域
                        db.AddInParam("CanDelete", 1);//可以删除 
                        // MoneyDate is the current local time in the default string format. posid
                        // and area are 0 and CanDelete is 1.
                        db.AddInParam("MoneyDate", System.DateTime.Now.ToString());
                        // totalmoney starts as FinalFee and totalinmoney as 0. Both are set to the
                        // summed tax-inclusive line totals after every line succeeds. totalqty
                        // uses od.ItemsQty, not a sum over the items.
                        db.AddInParam("totalmoney", od.FinalFee);

                        db.AddInParam("totalinmoney", 0);
                        db.AddInParam("JsYetotal", od.FinalFee);
                        db.AddInParam("totalqty", od.ItemsQty);
                        db.AddInParam("ifcheck", "0");
                        db.AddInParam("ptypeid", "0");
                        db.AddInParam("ktypeid2", ktypeid2);
                        db.AddInParam("SendWay", od.DlyName);
                        // BillDetailCount reads od.OrderItems.Count before the null check further
                        // down, so a null item list throws here and the order is reported with
                        // status "5".
                        db.AddInParam("BillDetailCount", od.OrderItems.Count);

                        //导入订单
                        string insertSql = @"
                            INSERT  INTO [BillIndex] ( [brec], [erec], [krec], [BillDate], [Billcode], [billtype], [totalmoney], [totalinmoney],
                                                       [totalqty], [period], [Checke], [comment], [explain], [Tax], [OrderId], [BillE], ifchecked,
                                                       krec2, SendWay, draft, posid, area, CanDelete, MoneyDate, BillDetailCount )
                            VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                      @Checke, @Comment, @explain, @Tax, @OrderId, @BillE, @ifcheck, @ktypeid2, @SendWay, @draft, @posid, @area,
                                      @CanDelete, @MoneyDate, @BillDetailCount )";
                        #endregion

                        // False from ExecSQL sets status "5" and flags a rollback, and the
                        // read-back, POS and item steps are skipped.
                        bool hasError = db.ExecSQL(insertSql);

                        if (!hasError)
                        {
                            orderRespXMLItem = "5";
                            isRollBack = true;
                        }
                        else
                        {
                            #region 导入订单子单
                            string billId = "";
                            db.AddInParam("billcode", source + od.OrderID);
                            db.AddInParam("BillType", billtype);
                            // Reads back the highest billId for this code and type inside the
                            // transaction. On a miss the status is "5", but the POS step and the
                            // item loop still run before the rollback.
                            DataTable dt = db.GetDataTable("select top 1 billId from BillIndex where billcode=@billcode and BillType=@BillType order by billId desc");

                            if (dt == null || dt.Rows.Count == 0)
                            {
                                orderRespXMLItem = "5";
                                isRollBack = true;
                            }
                            else
                            {
                                billId = dt.Rows[0]["billId"].ToString();
                            }

                            // When a user table named BoolPosInfo exists, the buyer's psPosRec is
                            // looked up by pfbrec and written together with the billId into
                            // billindexOtherInfo. Without that table this step is skipped. Because
                            // it runs inside the transaction, any later rollback undoes it as
                            // well.
                            if (db.GetString("SELECT name FROM sysobjects WHERE id = OBJECT_ID('[BoolPosInfo]') AND OBJECTPROPERTY(id, 'IsUserTable') = 1") == "BoolPosInfo")
                            {
                                db.AddInParam("brec", clxText);
                                string psposrec = db.GetString("select psPosRec from BoolPosInfo where pfbrec=@brec");
                                db.AddInParam("billId", billId);
                                db.AddInParam("psposrec", psposrec);
                                db.ExecSQL("INSERT INTO [billindexOtherInfo] ([Indexbillid], [WTPosId]) VALUES (@billId,@psposrec);");
                            }

                            List<OrderItemInfo> orderitems = od.OrderItems;

                            // An order with a null or empty item list gets status "6" and is
                            // rolled back.
                            if (orderitems == null || orderitems.Count == 0)
                            {
                                orderRespXMLItem = "6";
                                isRollBack = true;
                            }
                            else
                            {
                                decimal allTotal = 0;
                                // ord numbers the SaleBill rows and grows only after a successful
                                // insert, so the lines that are inserted are numbered 1, 2, 3
                                // without gaps.
                                int ord = 1;
                                string noGoodsCodeGoods = "";

                                foreach (OrderItemInfo orderBill in orderitems)
                                {
                                    string ptypeid = "";
                                    ProductInfo pr = ECSyncFactory.GetProduct().GetProductInfo(db, orderBill.Goods.ProductNo);

                                    if (pr == null)
                                    {
                                        goodscount++;
                                        #region 记录导入失败的订单
                                        // Unknown product codes are gathered comma-separated, e.g.
                                        // "A01,B02", and logged once after the loop.
                                        noGoodsCodeGoods += noGoodsCodeGoods.Trim().Length == 0 ? orderBill.Goods.ProductNo : ("," + orderBill.Goods.ProductNo);
                                        #endregion
                                    }
                                    else
                                    {
                                        // The ProductID is swapped for ptype.rec when a
                                        // non-deleted row matches. Otherwise the id string is
                                        // kept, and it also keys the GoodsStocks lookup below.
                                        ptypeid = pr.ProductID.ToString();


                                        db.AddInParam("typeid", ptypeid);
                                        object ptypeidobj = db.GetDataTable("select rec from ptype where deleted=0 and typeid=@typeid");
                                        if (ptypeidobj != null && ((DataTable)ptypeidobj).Rows.Count > 0)
                                            ptypeid = ((DataTable)ptypeidobj).Rows[0][0] is DBNull ? ptypeid : ((DataTable)ptypeidobj).Rows[0][0].ToString();// 取ptype的rec


                                        #region 计算参数
                                        string GTyId = "";
                                        string StockUniqueId = "";
                                        string ProviderId = "";
                                        // GetGtyp returns the GoodsStocks rows for this product
                                        // rec and warehouse rec, or null. The first row supplies
                                        // grec, stockuniqueid and providerid.
                                        DataTable dtGoods = GetGtyp(db, ptypeid, ktypeidCompany);

                                        if (dtGoods == null || dtGoods.Rows.Count == 0)
                                        {
                                            // With no stock row the line gets an empty grec, a
                                            // default Guid's string as stockuniqueid and provider
                                            // "0", so the insert can still go ahead.
                                            GTyId = "";
                                            Guid StockUniqueId_int = new Guid();
                                            StockUniqueId = StockUniqueId_int.ToString();
                                            ProviderId = "0";
                                        }
                                        else
                                        {
                                            GTyId = dtGoods.Rows[0]["GRec"].ToString();
                                            StockUniqueId = dtGoods.Rows[0]["StockUniqueid"].ToString();
                                            ProviderId = dtGoods.Rows[0]["ProviderId"].ToString();
                                        }
                                        #endregion


                                        #region 必传参数
                                        db.AddInParam("billId", billId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", orderBill.Qty);
                                        db.AddInParam("SalePrice", orderBill.Price);
                                        // Discount is 100 and the discounted price equals the sale
                                        // price. costprice takes the product's CostPrice and
                                        // retailprice its Price. Eligible "合格", PtypeSource "0",
                                        // Unit 1 and BackQty 0 are fixed.
                                        db.AddInParam("discount", 100);//折扣：默认为100
                                        db.AddInParam("DiscountPrice", orderBill.Price);
                                        db.AddInParam("costprice", pr.CostPrice);
                                        db.AddInParam("goodsno", 1);
                                        db.AddInParam("total", orderBill.Total);
                                        db.AddInParam("Eligible", "合格");
                                        db.AddInParam("PtypeSource", "0");
                                        db.AddInParam("ord", ord);

                                        //标准税
                                        decimal taxPrice = 0;
                                        decimal total = 0;

                                        // Rate choice as elsewhere: the item's own rate, else the
                                        // shop setting, else "0". Price 100 at "13" gives 113. The
                                        // line Tax is stored parsed, so a rate decimal.Parse
                                        // cannot read throws and gives status "5".
                                        string tax = orderBill.Tax;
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
                                            taxPrice = orderBill.Price;
                                            total = orderBill.Total;
                                        }
                                        else
                                        {
                                            taxPrice = orderBill.Price + (orderBill.Price * decimal.Parse(tax)) / 100;
                                            total = orderBill.Total + (orderBill.Total * decimal.Parse(tax)) / 100;
                                        }

                                        db.AddInParam("Tax", decimal.Parse(tax));
                                        db.AddInParam("TaxPrice", taxPrice);
                                        db.AddInParam("TaxTotal", total);
                                        // The line comment is the item memo cut to 100 characters,
                                        // or the header summary when the memo is null or only
                                        // whitespace.
                                        string commentOrderBill = (orderBill.ItemMemo != null && orderBill.ItemMemo.Length > 100) ? orderBill.ItemMemo.Substring(0, 100) : orderBill.ItemMemo;
                                        commentOrderBill = (commentOrderBill == null || commentOrderBill.Trim().Length == 0) ? comment : commentOrderBill;

                                        db.AddInParam("Comment", commentOrderBill);
                                        db.AddInParam("Unit", 1);
                                        db.AddInParam("BackQty", 0);
                                        db.AddInParam("SaleEtypeid", etypeid);
                                        db.AddInParam("KTypeID", ktypeidCompany);
                                        db.AddInParam("gtypeid", GTyId);
                                        db.AddInParam("stockuniqueid", StockUniqueId);

                                        db.AddInParam("retailprice", pr.Price);//标准零售价
                                        db.AddInParam("goodsover", 0);
                                        db.AddInParam("providerid", ProviderId);
                                        db.AddInParam("operCostPrice", pr.CostPrice);
                                        #endregion

                                        // Each SaleBill row fills its Ass columns from the same
                                        // parameters as the main ones: @qty for qty and assqty,
                                        // @SalePrice, @DiscountPrice and @TaxPrice for their
                                        // pairs.
                                        string ordersql = @"
                                            INSERT  INTO SaleBill
                                            ( billId, prec, qty, assqty, SalePrice, AssSalePrice, Discount, DiscountPrice, AssDiscountPrice, costprice, total, TaxPrice, AssTaxPrice, TaxTotal, Comment, Unit, BackQty, SaleEtypeid, Tax, Krec, grec, stockuniqueid, retailprice, providerid, PtypeSource, Eligible, ord )
                                            VALUES
                                            ( @billId, @ptypeid, @qty, @qty, @SalePrice, @SalePrice, @Discount, @DiscountPrice, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxPrice, @TaxTotal, @Comment, @Unit, @BackQty, @SaleEtypeid, @Tax, @KTypeID, @gtypeid, @stockuniqueid, @retailprice, @providerid, @PtypeSource, @Eligible, @ord )";


                                        // A failed insert, or a false result from
                                        // InsertIntoSucOrders, raises goodscount. Only inserted
                                        // lines add their tax-inclusive total to allTotal.
                                        bool success = db.ExecSQL(ordersql);
                                        if (!success)
                                        {
                                            goodscount++;
                                        }
                                        else
                                        {
                                            ord++;
                                            allTotal += total;
                                            #region 记录成功导入的商品订单
                                            bool temp = new RaldalinTableLogic().InsertIntoSucOrders(db, source + od.OrderID,
                                                    orderBill.Goods.GoodsID.ToString(), orderBill.Goods.ProductID.ToString(), si.AppKey);
                                            if (!temp)
                                                goodscount++;
                                            #endregion
                                        }
                                    }
                                }

                                #region 修改
                                // Any failed line gives status "2" and rolls the order back.
                                // Unknown product codes are then logged once with the full
                                // creation time string.
                                if (goodscount > 0)
                                {
                                    orderRespXMLItem = "2";
                                    isRollBack = true;
                                    if(noGoodsCodeGoods.Trim().Length>0)  //记录不存在的商品
                                       new RaldalinTableLogic().InsertIntoNotSucOrders(od.OrderID.ToString(), "", "", si.AppKey, "商品编码为：" + noGoodsCodeGoods + "的商品在管家婆软件里不存在", od.CreateTime.ToString());
                                }
                                else
                                {
                                    //订单金额
                                    db.AddInParam("_alltotal", allTotal);
                                    db.AddInParam("billId", billId);
                                    // Sets both totalmoney and totalinmoney to allTotal, replacing
                                    // FinalFee and the starting 0.
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal,totalinmoney=@_alltotal where billid=@billId");
                                }
                                #endregion
                            }
                            #endregion
                        }

                        #region Commit
                        // Commit or rollback closes this order's transaction before the next order
                        // is handled.
                        if (isRollBack) db.RollbackTransaction();//失败则事务回滚
                        else db.CommitTransaction();//成功则提交事务
                        ordernos += od.OrderID.ToString() + ",";
                        #endregion
                    }
                    else
                    {
                        ordernos += od.OrderID.ToString() + ",";
                    }
                }
                catch (Exception er)
                {
                    ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(er.Message);
                    log.WriteLog();
                    orderRespXMLItem = "5";
                    db.RollbackTransaction();//失败则Rollback
                }
                // Every order not of type "rede" gets exactly one Order element, including those
                // skipped as already present and those that threw.
                sb.AppendFormat(responseXMLItem, od.OrderID, orderRespXMLItem);
            }
            return string.Format(responseXmlTitle, sb.ToString());
        }
        /// <summary>
        /// Returns every GoodsStocks row for the given product rec and warehouse rec, or null when
        /// none match. The query has no ORDER BY, so which row comes first is left to the database,
        /// and the caller reads only that first row.
        /// </summary>
        public override DataTable GetGtyp(IDataBase db, string ptyeid, string ktypeid)
        {
            db.AddInParam("ptyeid", ptyeid);
            db.AddInParam("ktypeid", ktypeid);
            DataTable dt = db.GetDataTable("select * from GoodsStocks where prec=@ptyeid and krec=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
                return dt;
        }
        #endregion
        #region 获取已完成订单
        /// <summary>
        /// 获取已完成订单
        /// </summary>
        public override DataTable GetFinishOrders(IDataBase db, ShopInfo si)
        {
            // Builds one T-SQL batch chosen by softordertype and returns its rows, or null when
            // there are none. Each row holds Number, TotalMoney, warehouse and product user codes,
            // a quantity and tempSQL. tempSQL is SQL text that this method only returns and never
            // runs: it either deletes the bill's entries from EcShopSyncOrderTemp and
            // EcShopSyncOrder, or inserts a marker pair into EcShopSyncOrderTemp.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string sql = "";
            // In this branch, sales bills reach orders through OrderIndex. #orderTemp joins
            // checked BillIndex rows to SaleBill, then through BillIndex.OrderId to OrderBill and
            // the type 300 OrderIndex, and reports the OrderIndex code as Number with the bill's
            // TotalMoney. Its tempSQL deletes only when that OrderIndex has billover 1 and a test
            // on type 422 "366ec_ZS_" bills passes. Otherwise it inserts the order code and bill
            // code as a pair.
            if (si.softordertype == "1")
            {
                // #giveTemp takes checked type 422 bills with StockBill lines whose codes are
                // listed in EcShopSyncOrder and whose code-plus-stripped-code pair is not yet in
                // EcShopSyncOrderTemp. Number drops "ZS_", e.g. "366ec_ZS_1001" becomes
                // "366ec_1001", and the money is 0. tempSQL deletes when the matching "366ec_"
                // OrderIndex has BillOver '1', and inserts the pair otherwise. Rows for at most
                // three Numbers from each temp table go into #resultdata.
                sql = @"
declare @zeromoney decimal(18,4) = 0.0000
 SELECT  distinct   '0' AS dlyname, @zeromoney AS TotalMoney, '' AS dlyno, REPLACE(a1.billcode, 'ZS_', '') AS Number,
            ( SELECT TOP 1
                        usercode
              FROM      stock
              WHERE     REC = a1.KRec ) AS kusercode, ( SELECT TOP 1
                                                                usercode
                                                        FROM    ptype
                                                        WHERE   REC = b1.PREC ) AS pusercode, b1.qty AS qty,
            CASE WHEN EXISTS ( SELECT TOP 1
                                        1
                               FROM     dbo.OrderIndex
                               WHERE    Billcode = REPLACE(a1.Billcode, '366ec_ZS_', '366ec_') AND dbo.OrderIndex.BillOver = '1' )
                 THEN 'delete from [EcShopSyncOrderTemp] where  orderid=''' + a1.billcode + ''' ;
delete from [EcShopSyncOrder] where  orderid=''' + a1.billcode + ''';'
                 ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values(''' + a1.billcode + ''',''' + REPLACE(a1.billcode,
                                                                                                        'ZS_', '') + ''');'
            END AS tempSQL
  INTO      #giveTemp
  FROM      billindex a1
            LEFT JOIN dbo.StockBill b1 ON a1.billid = b1.billid
  WHERE     a1.ifchecked = '1' AND a1.KREC IS NOT NULL AND a1.billtype = 422 AND a1.billcode IN (
            SELECT DISTINCT
                    orderid
            FROM    [EcShopSyncOrder] ) AND a1.billcode + REPLACE(a1.billcode, 'ZS_', '') NOT IN (
            SELECT  orderid + billnumid AS num
            FROM    EcShopSyncOrderTemp ) AND ( a1.billcode LIKE '%366ec_%' OR a1.Comment LIKE '%366ec_%'
                                              ) ;
  SELECT   distinct   '0' AS dlyname, a1.TotalMoney AS TotalMoney, '' AS dlyno, d1.billcode AS Number,
            ( SELECT    usercode
              FROM      stock
              WHERE     rec = b1.krec ) AS kusercode, ( SELECT  usercode
                                                        FROM    ptype
                                                        WHERE   rec = b1.prec ) AS pusercode, b1.qty AS qty,
            CASE WHEN ( d1.billover = 1 AND ( EXISTS ( SELECT   1
                                                       FROM     dbo.BillIndex
                                                       WHERE    BillCode = REPLACE(( SELECT TOP 1
                                                                                            BillIndex.Billcode
                                                                                     FROM   dbo.OrderIndex
                                                                                            JOIN BillIndex ON dbo.BillIndex.OrderId = dbo.OrderIndex.BillID
                                                                                     WHERE  dbo.OrderIndex.BillOver = '1' ),
                                                                                   '366ec_', '366ec_ZS_') AND ifchecked = '1' AND BillType = 422 ) OR NOT EXISTS ( SELECT
                                                                                                        1
                                                                                                        FROM
                                                                                                        dbo.BillIndex
                                                                                                        WHERE
                                                                                                        BillCode = REPLACE(( SELECT TOP 1
                                                                                                        OrderIndex.Billcode
                                                                                                        FROM
                                                                                                        dbo.OrderIndex
                                                                                                        JOIN BillIndex ON dbo.BillIndex.OrderId = dbo.OrderIndex.BillID
                                                                                                        WHERE
                                                                                                        dbo.OrderIndex.BillOver = '1'),
                                                                                                        '366ec_',
                                                                                                        '366ec_ZS_') AND BillType = 422 )
                                            )
                      )
                 THEN 'delete from [EcShopSyncOrderTemp] where orderid=''' + d1.billcode + ''' or billnumid=''' + d1.billcode + ''';
delete from [EcShopSyncOrder] where orderid=''' + d1.billcode + ''' ;'
                 ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values(''' + d1.billcode + ''',''' + a1.BillCode + ''');'
            END AS tempSQL
  INTO      #orderTemp
  FROM      billindex a1
            LEFT JOIN salebill b1 ON a1.billid = b1.billid
            LEFT JOIN orderbill c1 ON c1.BillID = a1.OrderId
            LEFT JOIN OrderIndex d1 ON c1.billID = d1.billId
  WHERE     a1.ifchecked = '1' AND c1.krec IS NOT NULL AND d1.billtype = 300 AND d1.billcode IN (
            SELECT DISTINCT
                    orderid
            FROM    [EcShopSyncOrder] ) AND d1.billcode + a1.BillCode NOT IN ( SELECT   orderid + billnumid AS num
                                                                               FROM     EcShopSyncOrderTemp ) AND ( d1.billcode LIKE '%366ec_%' OR d1.Comment LIKE '%366ec_%'
                                                                                                        )
  SELECT    #giveTemp.*
  INTO      #resultdata
  FROM      #giveTemp
  WHERE     #giveTemp.Number IN ( SELECT TOP 3
                                            #giveTemp.Number
                                  FROM      #giveTemp
                                  GROUP BY  #giveTemp.Number )
    --UNION ALL
    --select COUNT(1) from #orderTemp
  INSERT    INTO #resultdata
            SELECT  #orderTemp.*
            FROM    #orderTemp
            WHERE   #orderTemp.Number IN ( SELECT TOP 3
                                                    #orderTemp.Number
                                           FROM     #orderTemp
                                           GROUP BY #orderTemp.Number )
  SELECT    *
  FROM      #resultdata
  DROP TABLE #giveTemp
  DROP TABLE #orderTemp
  DROP TABLE #resultdata";
            }
            else
            {
                // #orderTemp reads checked type 11 bills with SaleBill lines, limited to three
                // candidate codes, and skips code-plus-billId pairs already in
                // EcShopSyncOrderTemp. tempSQL deletes the bill and its "366ec_ZS_" twin from both
                // sync tables when that type 422 twin is checked or does not exist. Otherwise it
                // inserts the pair. #giveTemp treats type 422 bills with StockBill lines the same
                // way, with "ZS_" dropped from Number and money 0, and deletes when the "366ec_"
                // type 11 twin is checked.
                sql = @"
declare @zeromoney decimal(18,4) = 0.0000
SELECT  a1.billcode AS Number, a1.TotalMoney AS TotalMoney, '0' AS dlyname, '' AS dlyno,
        ( SELECT    usercode
          FROM      stock
          WHERE     rec = b1.krec ) AS kusercode, ( SELECT  usercode
                                                    FROM    ptype
                                                    WHERE   rec = b1.prec ) AS pusercode, b1.qty AS qty,
        CASE WHEN ( EXISTS ( SELECT 1
                             FROM   dbo.BillIndex
                             WHERE  BillCode = REPLACE(a1.billcode, '366ec_', '366ec_ZS_') AND ifchecked = '1' AND BillType = 422 ) OR NOT EXISTS ( SELECT
                                                                                                        1
                                                                                                        FROM
                                                                                                        dbo.BillIndex
                                                                                                        WHERE
                                                                                                        BillCode = REPLACE(a1.billcode,
                                                                                                        '366ec_',
                                                                                                        '366ec_ZS_') AND BillType = 422 )
                  )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid=''' + a1.billcode + ''' or orderid=''' + REPLACE(a1.billcode,
                                                                                                        '366ec_',
                                                                                                        '366ec_ZS_') + ''' or billnumid=''' + a1.billcode + ''';
delete from [EcShopSyncOrder] where orderid=''' + a1.billcode + ''' or orderid=''' + REPLACE(a1.billcode, '366ec_',
                                                                                             '366ec_ZS_') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values(''' + a1.billcode + ''',''' + CONVERT(VARCHAR, b1.BillId) + ''');'
        END AS tempSQL
INTO    #orderTemp
FROM    billindex a1
        LEFT JOIN salebill b1 ON a1.billid = b1.billid
WHERE   a1.ifchecked = '1' AND b1.krec IS NOT NULL AND a1.billtype = 11 AND a1.billcode + CONVERT(VARCHAR, b1.BillId) NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp ) AND a1.billcode IN ( SELECT DISTINCT
                                                                    orderid
                                                           FROM     [EcShopSyncOrder] ) AND ( a1.billcode LIKE '%366ec_%' OR a1.Comment LIKE '%366ec_%'
                                                                                            ) AND a1.BillCode IN (
        SELECT TOP 3
                k.BillCode
        FROM    dbo.BillIndex k
        WHERE   k.ifchecked = '1' AND k.krec IS NOT NULL AND k.billcode IN ( SELECT 
                                                                                DISTINCT
                                                                                    orderid
                                                                             FROM   [EcShopSyncOrder] ) AND k.billtype = 11 AND ( k.billcode LIKE '%366ec_%' OR k.Comment LIKE '%366ec_%'
                                                                                                        ) )

SELECT  REPLACE(a1.billcode, 'ZS_', '') AS Number, @zeromoney AS TotalMoney, '0' AS dlyname, '' AS dlyno,
        ( SELECT    usercode
          FROM      stock
          WHERE     rec = a1.krec ) AS kusercode, ( SELECT  usercode
                                                    FROM    ptype
                                                    WHERE   rec = b1.prec ) AS pusercode, b1.qty AS qty,
        CASE WHEN EXISTS ( SELECT TOP 1
                                    1
                           FROM     billindex
                           WHERE    Billcode = REPLACE(a1.Billcode, '366ec_ZS_', '366ec_') AND billindex.ifchecked = '1' AND billindex.BillType = 11 )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid=''' + a1.billcode + ''' or billnumid=''' + a1.billcode + ''';
delete from [EcShopSyncOrder] where orderid=''' + a1.billcode + ''' or orderid=''' + REPLACE(a1.billcode, '366ec_ZS_',
                                                                                             '366ec_') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values(''' + a1.billcode + ''',''' + CONVERT(VARCHAR, b1.BillId) + ''');'
        END AS tempSQL
INTO    #giveTemp
FROM    billindex a1
        LEFT JOIN dbo.StockBill b1 ON a1.billid = b1.billid
WHERE   a1.ifchecked = '1' AND a1.krec IS NOT NULL AND a1.billtype = 422 AND a1.billcode + CONVERT(VARCHAR, b1.BillId) NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp ) AND a1.billcode IN ( SELECT DISTINCT
                                                                    orderid
                                                           FROM     [EcShopSyncOrder] ) AND ( a1.billcode LIKE '%366ec_%' OR a1.Comment LIKE '%366ec_%'
                                                                                            ) AND a1.BillCode IN (
        SELECT TOP 3
                k.BillCode
        FROM    dbo.BillIndex k
        WHERE   k.ifchecked = '1' AND k.krec IS NOT NULL AND k.billcode IN ( SELECT DISTINCT
                                                                                    orderid
                                                                             FROM   [EcShopSyncOrder] ) AND k.billtype = 422 AND ( k.billcode LIKE '%366ec_%' OR k.Comment LIKE '%366ec_%'
                                                                                                        ) )
SELECT  #giveTemp.*
INTO    #resultdata
FROM    #giveTemp
WHERE   #giveTemp.Number IN ( SELECT TOP 3
                                        #giveTemp.Number
                              FROM      #giveTemp
                              GROUP BY  #giveTemp.Number )
            --UNION ALL
            --select COUNT(1) from #orderTemp
INSERT  INTO #resultdata
        SELECT  #orderTemp.*
        FROM    #orderTemp
        WHERE   #orderTemp.Number IN ( SELECT TOP 3
                                                #orderTemp.Number
                                       FROM     #orderTemp
                                       GROUP BY #orderTemp.Number )
SELECT  *
FROM    #resultdata
DROP TABLE #giveTemp
DROP TABLE #orderTemp
DROP TABLE #resultdata";
            }
            // TOP 3 with GROUP BY and no ORDER BY leaves the choice of the three Numbers to the
            // database. Together the two temp tables give rows for at most six Numbers per call.
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
                return dt;
        }

        #endregion
        #region
        /// <summary>
        /// 根据流水查询订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <returns></returns>
        public override DataTable GetDownloadOrders(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Lists OrderIndex rows 20 per page whose codes match '%366ec_%' or '%taobao_%', under
            // Chinese column headings, newest BillDate first. BillOver 1 shows the finished label,
            // and 0 or any other value the unprocessed one. The typed number no is applied to the
            // code through AddWhereByTextBox with QueryOperator.LikeRight.
            db.PageSize = 20;
            db.AddSelect("OrderIndex a", "a.Billcode");
            db.AddFilter("(a.Billcode  like '%366ec_%' or a.Billcode  like '%taobao_%')");
            db.ColumnNames = "a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,case when a.BillOver=0 then '未处理' when a.BillOver=1 then '已完成' else '未处理'  end as 订单状态,a.Comment as 订单摘要 ";
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.LikeRight);
            db.SortColumnNames = "a.BillDate desc";
            // rowCount and pageCount are set by GetResultToTable. An empty page returns null
            // instead of an empty table.
            DataTable myDataTable = db.GetResultToTable(current_page, out rowCount, out pageCount);

            if (myDataTable == null || myDataTable.Rows.Count == 0)
                return null;
            else
                return myDataTable;
        }


        /// <summary>
        /// 根据流水查询出库单订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <returns></returns>
        public override DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // The same paged listing over BillIndex, for orders imported as sales bills, with no
            // status column.
            db.PageSize = 20;
            db.AddSelect("BillIndex a", "a.Billcode");
            db.AddFilter("(a.Billcode like '%366ec_%' or a.Billcode  like '%taobao_%')");
            db.ColumnNames = "a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,a.Comment as 订单摘要 ";
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.LikeRight);
            db.SortColumnNames = "a.BillDate desc";
            // rowCount and pageCount come from GetResultToTable, and an empty page gives null.
            DataTable myDataTable = db.GetResultToTable(current_page, out rowCount, out pageCount);

            if (myDataTable == null || myDataTable.Rows.Count == 0)
                return null;
            else
                return myDataTable;
        }
        #endregion
        #region 查询退货订单
        /// <summary>
        /// 查询退货订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="appkey">AppKey</param>
        /// <returns></returns>
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Pairs BillIndex return bills, whose code contains '366ecTH_' and whose type is 45
            // with draft=0, with the EcShopSyncTuiHuoOrder rows for this appkey whose orderid
            // equals the bill code. It returns the code as Number plus rid. ImportTuiHuodanOrder
            // inserts these bills with draft true, so they appear here only once that flag has
            // become 0.
            string sqlString = "select a.Billcode as Number,b.rid  from BillIndex a,EcShopSyncTuiHuoOrder b where a.Billcode like '%366ecTH_%' and a.BillType=45 and a.draft=0 and a.Billcode = b.orderid and b.appkey=@appkey";
            db.AddInParam("appkey", appkey);

            DataTable myDataTable = db.GetDataTable(sqlString);

            // No matching return gives null, not an empty table, so callers must test for null
            // before reading rows.
            if (myDataTable == null || myDataTable.Rows.Count == 0)
            {
                return null;
            }
            else
                return myDataTable;
        }
        #endregion
    }
}
