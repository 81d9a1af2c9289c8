/*
 * Imports online-shop orders and refunds into the ERP tables for this version, overriding the
 * inherited V97 Order class. ImportOrder picks a route from the shop's softordertype. "1" writes
 * an OrderIndex header with OrderBill lines inline, and any other value hands the list to
 * InsertOrderChuKuDan98, which writes a BillIndex header, optional BillMulAccount payment rows and
 * SaleBill lines; ImportTuiHuodanOrder writes refunds as BillIndex headers with saleBackBill
 * lines. Every route checks whether the bill code exists, opens a transaction, resolves
 * department, salesman, customer, handler and warehouse with shop defaults as fallbacks, inserts
 * the header, reads back its billNumberId, inserts each line, then commits only when no step
 * flagged an error. Each group of AddInParam calls feeds the statement that directly follows it.
 * The three private lookups supply the cargo, base unit and sale unit each line needs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V98
{
    /// <summary>
    /// Extends the V97 Order class. InterruptOrders, InsertOrderZengSongDan_ERP,
    /// SubOrderCommentLength, GetOrderComment, GetOrderitemsComment, GetAtypeid, GetVipCardID and
    /// the GetDTypeId, GetBTypeId and GetETypeId helpers are called without qualification and not
    /// declared here, so they come from the inherited class chain. Changing their behaviour in a
    /// base class changes what these imports write.
    /// </summary>
    public class Order : Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V97.Order
    {

        /// <summary>
        /// Returns an XML string with one Order element per order handled here, each carrying the
        /// OrderID and a status code. In the inline path, "1" means the order was written or
        /// already existed. "5" covers a failed header insert, a failed billNumberId lookup or an
        /// exception, "6" an order with no items, and "2" any failed line. Orders of type "rede"
        /// contribute whatever InsertOrderZengSongDan_ERP returns instead. When softordertype is
        /// not "1", the whole result comes from InsertOrderChuKuDan98.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // A caller may pass null to let the method open the default ERP database from
            // DatabaseContext. From here on, every query and the transaction use this one db
            // object, including the lookups done by the config and product helpers.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }

            // Compared as an exact string, so only "1" takes the order-entry path. Null, empty or
            // any other value goes to InsertOrderChuKuDan98 in the else branch.
            if (si.softordertype == "1")
            {
                string success = "";
                int success_total = 0;
                // Both templates are filled with string.Format. For example, order A1 with status
                // "1" and order A2 with status "5" end up as
                // <Orders><Order><OrderId>A1</OrderId><Status>1</Status></Order><Order><OrderId>A2</OrderId><Status>5</Status></Order></Orders>.
                string Response_Template = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string Order_Template = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder returnXML = new StringBuilder();
                //订单和退款单都是插入订货单,都是订货单插入，只是出库日期不同而已
                string voucherType = ECSyncFactory.GetConfig().GetVchType(si);
                // The list is replaced by what InterruptOrders returns before the loop starts, so
                // the orders iterated below and reported in the XML are the returned ones, not
                // necessarily the ones passed in.
                pq = InterruptOrders(pq);

                foreach (OrderInfo p in pq)
                {
                    // Gift orders of type "rede" skip everything in the else branch: no duplicate
                    // check, no transaction and no status element from this method. The string
                    // returned by InsertOrderZengSongDan_ERP is appended to the XML as it is.
                    if (p.OrderType.ToString() == "rede")
                    {
                        returnXML.Append(InsertOrderZengSongDan_ERP(db, p, si, source));
                    }
                    else
                    {
                        // The status starts as success and is only overwritten by failures, so
                        // later assignments win. For example, if the billNumberId lookup fails
                        // ("5") and the order also has no items, the element reports "6". An order
                        // whose bill code already exists keeps "1".
                        string Order_Status = "1";
                        try
                        {
                            int nerro = 0;
                            // The bill code is the source prefix plus the shop's order id, for
                            // example source "TB" and OrderID "1001" give "TB1001". The same key
                            // is used for the insert and the read-back below, so all three must
                            // stay identical for duplicates to be detected and the new header to
                            // be found.
                            db.AddInParam("billcode", source + p.OrderID);
                            db.AddInParam("BillType", voucherType);
                            DataTable dt_exsits = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            // A match means the order was imported before. Nothing is written, no
                            // transaction opens, and the order still reports "1", so running the
                            // same batch again is harmless.
                            if (dt_exsits == null || dt_exsits.Rows.Count <= 0)
                            {
                                bool errorflag = false;
                                // The transaction opens only after the duplicate check. Every
                                // insert until the commit or rollback below, header, lines and the
                                // InsertIntoSucOrders records that receive db, shares it, so a
                                // partial order never stays in the tables.
                                db.BeginTransaction();

                                string period;
                                //取账期
                                period = ECSyncFactory.GetConfig().GetPeriod(db);
                                // 默认部门
                                string dtypeid;
                                // In this path the department is always the shop default. The
                                // sale-bill path resolves it per order through GetDTypeId instead.
                                dtypeid = si.DtypeID;

                                //默认业务员
                                string stypeid;
                                // The salesman is the order's own Stypeid when it has one,
                                // otherwise the shop default. Either choice can still be replaced
                                // below when the warehouse lookup succeeds.
                                if (ValidationHelper.IsNullOrEmpty((p.Stypeid).ToString()))
                                {
                                    stypeid = si.StypeID;
                                }
                                else
                                {
                                    stypeid = (p.Stypeid).ToString();
                                }
                                //往来单位
                                string btypeid;
                                btypeid = "";
                                // The customer is looked up by the order's MemberCode as a user
                                // code. An empty code, or a code with no matching customer, falls
                                // back to the shop's default BtypeID, so btypeid is never left as
                                // the initial empty string.
                                if (ValidationHelper.IsNullOrEmpty(p.MemberCode.ToString()))
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    BtypeInfo btypeinfo;
                                    btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, p.MemberCode.ToString());
                                    if (btypeinfo == null)
                                    {
                                        btypeid = si.BtypeID;
                                    }
                                    else
                                    {
                                        btypeid = btypeinfo.BtypeID;
                                    }
                                }

                                //经手人
                                string eytypeid;
                                eytypeid = "";
                                // The handler follows the same rule as the customer. The order's
                                // Employee value is looked up as a user code, with the shop's
                                // EtypeID used when it is empty or unknown. The result is also
                                // written to the Checke column of the header.
                                if (ValidationHelper.IsNullOrEmpty(p.Employee.ToString()))
                                {
                                    eytypeid = si.EtypeID;
                                }
                                else
                                {
                                    EmployeeInfo em;
                                    em = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, p.Employee.ToString());
                                    if (em == null)
                                    {
                                        eytypeid = si.EtypeID;
                                    }
                                    else
                                    {
                                        eytypeid = em.EtypeID;
                                    }
                                }
                                //仓库
                                string ktypeid;
                                ktypeid = "";
                                // The warehouse comes from the order's KUserCode, with the shop's
                                // KtypeID as fallback. When the lookup succeeds, the warehouse's
                                // own StypeID replaces the salesman chosen above, overriding both
                                // the order's Stypeid and the shop default.
                                if (ValidationHelper.IsNullOrEmpty(p.KUserCode.ToString()))
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    KtypeInfo kk;
                                    kk = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, p.KUserCode.ToString());
                                    if (kk == null)
                                    {
                                        ktypeid = si.KtypeID;
                                    }
                                    else
                                    {
                                        ktypeid = kk.KtypeID;
                                        //也就直接拿默认业务员
                                        stypeid = kk.StypeID;
                                    }
                                }

                                string explain;
                                // The buyer's memo becomes the Explain column, limited to 250
                                // characters by SubOrderCommentLength.
                                explain = SubOrderCommentLength(p.BuyerMemo, 250);

                                // The cargo is looked up only after the warehouse is final,
                                // because it depends on ktypeid. A warehouse without a CargoType
                                // row gets "1".
                                string cargo = GetCurrentCargoID(db, ktypeid);

                                string Comment;
                                // Every comment starts with "gallelia:". The enabled shop flags
                                // then append labelled fields, each followed by a space.
                                Comment = "gallelia:";

                                // Each shop flag counts as on only when it equals "1". The fields
                                // are appended in this fixed order, so the enabled ones always
                                // appear payment, order number, receiver, mobile, phone, address,
                                // delivery, freight, shop, handler, waybill.
                                if (si.payname == "1")
                                {
                                    Comment += "付款方式：" + p.PayName + " ";
                                }
                                if (si.orderno == "1")
                                {
                                    Comment += "订单号：" + p.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    Comment += "收货人：" + p.AddName + " ";
                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    Comment += "手机：" + p.AddMobile + " ";
                                }
                                if (si.shouhuorentel == "1")
                                {
                                    Comment += "电话：" + p.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    Comment += "收货地址：" + p.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    // The delivery name and delivery time are concatenated with no
                                    // separator between them, for example "Express" and "Tomorrow"
                                    // become "ExpressTomorrow".
                                    Comment += "配送方式：" + p.DlyName + p.DeliveryTime + " ";
                                }
                                if (si.wuliufee == "1")
                                {
                                    Comment += "物流配送费：" + p.DlyFee + " ";
                                }
                                if (si.whichshop == "1")
                                {
                                    Comment += "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    Comment += "经手人：" + p.Employee + " ";
                                }
                                if (si.yundanhao == "1")
                                {
                                    Comment += "运单号：" + p.TravelNo + " ";
                                }
                                if (ValidationHelper.IsNullOrEmpty(Comment))
                                {
                                    Comment = "网店销售订货单:给【" + p.AddName + "】,【电话：" + p.AddMobile + " " + p.AddTel + "】,配送方式：" + p.DlyName + ",物流配送费：" + p.DlyFee;
                                }
                                // The bracketed marker is appended after all labelled fields and
                                // before the 250-character cut below. With a long comment, the cut
                                // can drop the marker itself.
                                if (p.BuyerMemo.Contains("积分换购"))
                                {
                                    Comment += "【积分换购】";
                                }

                                Comment = SubOrderCommentLength(Comment, 250);

                                // BillCode repeats the duplicate-check key, and BillType is the
                                // voucher type taken from the shop config. BillDate is the order's
                                // creation date, while ReachDate below is the day the import runs.
                                db.AddInParam("BillCode", source + p.OrderID);
                                db.AddInParam("BillDate", p.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", voucherType);
                                db.AddInParam("Explain", explain);
                                db.AddInParam("Comment", Comment);

                                db.AddInParam("BtypeId", btypeid);

                                db.AddInParam("EtypeId", eytypeid);

                                db.AddInParam("Ktypeid", ktypeid);
                                db.AddInParam("STypeID", stypeid);

                                db.AddInParam("Checked", "0");
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0");


                                db.AddInParam("DtypeId", dtypeid);
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                // The TEL column receives the order's delivery name, p.DlyName,
                                // not a phone number.
                                db.AddInParam("TEL", p.DlyName);
                                db.AddInParam("Checke", eytypeid);
                                db.AddInParam("PackWay", "");
                                //税率
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("BillStatus", 0);
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", p.TravelNo);

                                // TotalMoney and Ntotalmoney start as the order's FinalFee and
                                // TotalQty as ItemsQty. When every line succeeds, all three are
                                // rewritten from the lines' sums after the loop.
                                db.AddInParam("TotalMoney", p.FinalFee);
                                db.AddInParam("TotalQty", p.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);
                                db.AddInParam("CID", 1);
                                db.AddInParam("DealBTypeID", btypeid);
                                db.AddInParam("Ntotalmoney", p.FinalFee);

                                // The header is created unchecked (checked "0"), not red-word,
                                // with Rate fixed at 1 in the VALUES list rather than passed as a
                                // parameter.
                                string inpi = @"INSERT INTO [OrderIndex] 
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
                                                          CustomerTotal,CID,DealBTypeID,Ntotalmoney,Rate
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
                                                          @CustomerTotal,@CID,@DealBTypeID,@Ntotalmoney,1
                                                        )";
                                bool flag;

                                // ExecSQL reports success as a bool. A false result marks status
                                // "5" and skips the lines entirely, so the transaction is rolled
                                // back below.
                                flag = db.ExecSQL(inpi);
                                if (flag == false)
                                {
                                    Order_Status = "5";
                                    errorflag = true;
                                }
                                else
                                {
                                    string perbillnumberid;

                                    db.AddInParam("billcode", source + p.OrderID);
                                    db.AddInParam("BillType", voucherType);

                                    perbillnumberid = "";
                                    // The duplicate check found no row for this code and type, so
                                    // the newest billNumberId for them is the header just inserted
                                    // in this transaction. Every OrderBill line links to it
                                    // through billNumberID.
                                    DataTable perdt = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (perdt == null || perdt.Rows.Count <= 0)
                                    {
                                        // Even when the id is not found, the item loop below still
                                        // runs with an empty perbillnumberid. errorflag already
                                        // guarantees the rollback.
                                        errorflag = true;
                                        Order_Status = "5";
                                    }
                                    else
                                    {
                                        perbillnumberid = perdt.Rows[0]["billNumberId"].ToString();
                                    }

                                    List<OrderItemInfo> pifeepqf = p.OrderItems;
                                    // An order with a null or empty item list gets status "6" and
                                    // is rolled back, so no header remains without lines.
                                    if (pifeepqf == null || pifeepqf.Count <= 0)
                                    {
                                        errorflag = true;
                                        Order_Status = "6";
                                    }
                                    else
                                    {
                                        decimal all_subtotal = 0;
                                        decimal all_subqty = 0;

                                        // Collects the product codes that have no ERP product,
                                        // comma-separated. For example, "A1" and then "B2" give
                                        // "A1,B2". After the loop they are reported together in
                                        // one InsertIntoNotSucOrders message.
                                        string nosuccode = "";

                                        foreach (OrderItemInfo pd in pifeepqf)
                                        {
                                            string producid = "";
                                            // Products are matched by the shop item's ProductNo. A
                                            // missing product adds an error and writes no line,
                                            // but the loop continues so all missing codes are
                                            // gathered before the order is rolled back.
                                            ProductInfo tempertchuku = ECSyncFactory.GetProduct().GetProductInfo(db, pd.Goods.ProductNo);
                                            if (tempertchuku == null)
                                            {
                                                nerro = nerro + 1;
                                                nosuccode = nosuccode + (nosuccode.Trim().Length == 0 ? pd.Goods.ProductNo : "," + pd.Goods.ProductNo);
                                            }
                                            else
                                            {
                                                producid = tempertchuku.ProductID.ToString();

                                                string ptypeUnitID;
                                                // UnitID is the product's base unit, found through
                                                // PType_Units_Ext, or "0" when none matches.
                                                ptypeUnitID = GetCurrentPtypeUnitID(db, producid);

                                                DataTable rtvaldt;
                                                rtvaldt = GetCurrentPtypeMUnitID(db, producid);
                                                string perunitsid;
                                                perunitsid = "0";
                                                string Qty;
                                                Qty = "1";
                                                string UnitRate;
                                                UnitRate = 
                                                    "1";

                                                // Without a sale-unit row, the line uses the base
                                                // unit, the shop quantity unchanged and a rate of
                                                // "1".
                                                if (rtvaldt == null || rtvaldt.Rows.Count <= 0)
                                                {
                                                    perunitsid = ptypeUnitID;
                                                    Qty = pd.Qty.ToString();
                                                    UnitRate = "1";
                                                }
                                                else
                                                {
                                                    perunitsid = rtvaldt.Rows[0]["unitsid"].ToString();
                                                    // With a sale-unit row, the quantity is converted
                                                    // into sale units and rounded to two decimals. For
                                                    // example, 12 pieces at rate 6 give MQty "2.00", and
                                                    // 10 at rate 3 give "3.33". A rate of 0 throws
                                                    // DivideByZeroException, which ends the order in the
                                                    // catch with status "5".
                                                    Qty = (pd.Qty / decimal.Parse(rtvaldt.Rows[0]["rate"].ToString())).ToString("0.00");
                                                    UnitRate = rtvaldt.Rows[0]["rate"].ToString();
                                                }


                                                db.AddInParam("MUnitID", perunitsid);
                                                db.AddInParam("MQty", Qty);
                                                db.AddInParam("MUnitRate", UnitRate);


                                                db.AddInParam("billNumberID", perbillnumberid);
                                                db.AddInParam("ptypeid", producid);
                                                db.AddInParam("qty", pd.Qty);
                                                db.AddInParam("price", pd.Price);
                                                db.AddInParam("ReachQty", 0);
                                                 // Item memos are cut to their first 100 characters,
                                                 // and a null memo becomes an empty string.
                                                 db.AddInParam("Comment", (pd.ItemMemo != null && pd.ItemMemo.Length > 100) ? pd.ItemMemo.Substring(0, 100) : (pd.ItemMemo == null ? "" : pd.ItemMemo));
                                                db.AddInParam("Checked", 0);
                                                db.AddInParam("TeamNO1", "");
                                                db.AddInParam("PassQty", 0);

                                                db.AddInParam("IsUnit2", 0);
                                                db.AddInParam("Discount", 1);

                                                decimal Taxprice;
                                                decimal Taxtotal;
                                                Taxprice = 0;
                                                Taxtotal = 0;
                                                string douTax;
                                                douTax = pd.Tax;
                                                // The rate is taken in a fixed order. The item's Tax
                                                // is used unless it is empty, "0" or "0.00"; then
                                                // the shop's importordertax unless it is "0" or
                                                // empty; otherwise "0". For example, item "" with
                                                // shop "13" gives "13", and item "6" with shop "13"
                                                // keeps "6".
                                                if (ValidationHelper.IsNullOrEmpty(douTax) || douTax == "0" || douTax == "0.00")
                                                {
                                                    if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                    {
                                                        douTax = "0";
                                                    }
                                                    else
                                                    {
                                                        douTax = si.importordertax;
                                                    }
                                                }

                                                if (ValidationHelper.IsNullOrEmpty(douTax) || douTax == "0" || douTax == "0.00")
                                                {
                                                    // At a zero rate, the tax-inclusive price and total
                                                    // equal the plain ones, and no tax amount is
                                                    // recorded.
                                                    Taxprice = pd.Price;
                                                    Taxtotal = pd.Total;
                                                    db.AddInParam("TaxMoney", 0);
                                                    db.AddInParam("NTaxMoney", 0);
                                                }
                                                else
                                                {
                                                    // The rate is a percentage. For example, price 100,
                                                    // total 200 and rate "13" give Taxprice 113,
                                                    // Taxtotal 226 and TaxMoney 26. A rate that
                                                    // decimal.Parse cannot read throws and ends the
                                                    // order in the catch with status "5".
                                                    Taxprice = pd.Price + pd.Price * decimal.Parse(douTax) / 100;
                                                                                                        Taxtotal = pd.Total + pd.Total * decimal.Parse(douTax) / 100;
                                                    db.AddInParam("TaxMoney", pd.Total * decimal.Parse(douTax) / 100);
                                                    db.AddInParam("NTaxMoney", pd.Total * decimal.Parse(douTax) / 100);
                                                }

                                                db.AddInParam("total", pd.Total);

                                                // Every plain price column gets the shop unit price
                                                // and every total column gets the line total, while
                                                // the N-prefixed tax columns get the tax-inclusive
                                                // values from above.
                                                db.AddInParam("DiscountPrice", pd.Price);
                                                db.AddInParam("SalePrice", pd.Price);
                                                db.AddInParam("NSalePrice", pd.Price);
                                                db.AddInParam("NSaleTotal", pd.Total);
                                                db.AddInParam("NDiscountPrice", pd.Price);
                                                db.AddInParam("NTotal", pd.Total);
                                                db.AddInParam("NTaxPrice", Taxprice);
                                                db.AddInParam("NTaxTotal", Taxtotal);

                                                // In this path the M prices keep the per-piece price
                                                // and the tax-inclusive piece price. The CurM prices
                                                // below are the ones scaled to the sale unit.
                                                db.AddInParam("MSalePrice", pd.Price);
                                                db.AddInParam("MDiscountPrice", pd.Price);
                                                db.AddInParam("MTaxPrice", Taxprice);



                                                decimal CurMSalePrice;
                                                decimal CurMTaxPrice;
                                                CurMSalePrice = 0;
                                                CurMTaxPrice = 0;

                                                try
                                                {
                                                    // The CurM prices are per sale unit. For example,
                                                    // rate "6" and price 10 give CurMSalePrice 60, and
                                                    // with a 13% rate on that price CurMTaxPrice is
                                                    // 67.8. A rate string that cannot be parsed leaves
                                                    // both at 0 instead of failing the line.
                                                    CurMSalePrice = decimal.Parse(UnitRate) * pd.Price;
                                                    CurMTaxPrice = decimal.Parse(UnitRate) * Taxprice;
                                                }
                                                catch 
                                                {
                                                    CurMSalePrice = 0;
                                                    CurMTaxPrice = 0;
                                                }
                                                db.AddInParam("CurMSalePrice", CurMSalePrice);
                                                db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                                db.AddInParam("CurMTaxPrice", CurMTaxPrice);

                                                db.AddInParam("TaxPrice", Taxprice);
                                                db.AddInParam("TaxTotal", Taxtotal);
                                                db.AddInParam("SaleTotal", pd.Total);
                                                db.AddInParam("Tax", douTax);
                                                db.AddInParam("KTypeID", ktypeid);
                                                db.AddInParam("Stypeid", stypeid);

                                                db.AddInParam("FromBillNumberID", 0);
                                                db.AddInParam("FromBillID", 0);
                                                db.AddInParam("ReachTotal", 0);
                                                db.AddInParam("ReachTaxTotal", 0);
                                                db.AddInParam("RequestBillNumberID", 0);
                                                db.AddInParam("RequestBillID", 0);

                                                db.AddInParam("ItemID", 0);
                                                db.AddInParam("IsCombined", 0);

                                                // CargoID is the warehouse's cargo found before the
                                                // loop, UnitID the base unit and MUnitID the sale
                                                // unit, or the base unit again when the product has
                                                // no sale-unit row.
                                                db.AddInParam("CargoID", cargo);
                                                db.AddInParam("UnitID", ptypeUnitID);

                                                bool sourceflag = db.ExecSQL("insert into OrderBill(\r\n                                                                billNumberID,\r\n                                                                ptypeid,\r\n                                                                qty,\r\n                                                                price,\r\n                                                                total,\r\n                                                                ReachQty,\r\n                                                                Comment,\r\n                                                                Checked,\r\n                                                                TeamNO1,\r\n                                                                PassQty,\r\n                                                                IsUnit2,\r\n                                                                Discount,\r\n                                                                DiscountPrice,\r\n                                                                TaxPrice,\r\n                                                                TaxTotal,\r\n                                                                SaleTotal,\r\n                                                                Tax,\r\n                                                                KTypeID,\r\n                                                                Stypeid,\r\n                                                                FromBillNumberID,\r\n                                                                FromBillID,\r\n                                                                ReachTotal,\r\n                                                                ReachTaxTotal,\r\n                                                                RequestBillNumberID,\r\n                                                                RequestBillID,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate\r\n                                                                )\r\n                                                                values(\r\n                                                                @billNumberID,\r\n                                                                @ptypeid,\r\n                                                                @qty,\r\n                                                                @price,\r\n                                                                @total,\r\n                                                                @ReachQty,\r\n                                                                @Comment,\r\n                                                                @Checked,\r\n                                                                @TeamNO1,\r\n                                                                @PassQty,\r\n                                                                @IsUnit2,\r\n                                                                @Discount,\r\n                                                                @DiscountPrice,\r\n                                                                @TaxPrice,\r\n                                                                @TaxTotal,\r\n                                                                @SaleTotal,\r\n                                                                @Tax,\r\n                                                                @KTypeID,\r\n                                                                @Stypeid,\r\n                                                                @FromBillNumberID,\r\n                                                                @FromBillID,\r\n                                                                @ReachTotal,\r\n                                                                @ReachTaxTotal,\r\n                                                                @RequestBillNumberID,\r\n                                                                @RequestBillID,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate\r\n                                                                )");
                                                // A failed line insert only counts an error. The
                                                // loop keeps going, and the whole order is rolled
                                                // back after it.
                                                if (sourceflag == false)
                                                {
                                                    nerro = nerro + 1;
                                                }
                                                else
                                                {
                                                    // Only lines that were written add to the sums.
                                                    // Taxtotal, not pd.Total, goes into the amount, so
                                                    // the header total later includes tax, for example
                                                    // 226 for the line traced above.
                                                    all_subtotal = all_subtotal + Taxtotal;
                                                    all_subqty = all_subqty + pd.Qty;

                                                    // Each written line is also recorded through
                                                    // InsertIntoSucOrders under the same bill code, with
                                                    // the goods id, product id and shop AppKey. A false
                                                    // result counts as an error, so the line insert is
                                                    // rolled back with the rest of the order.
                                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + p.OrderID, pd.Goods.GoodsID.ToString(), pd.Goods.ProductID.ToString(), si.AppKey))
                                                    {
                                                        if (nerro <= 0)
                                                        {
                                                            ++success_total;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        nerro = nerro + 1;
                                                    }
                                                }
                                            }
                                        }

                                        // Any counted error marks the order "2" and forces the
                                        // rollback. When products were missing, one message
                                        // listing their codes is stored through
                                        // InsertIntoNotSucOrders, a call that does not receive db.
                                        if (nerro > 0)
                                        {
                                            errorflag = true;
                                            Order_Status = "2";
                                            if (nosuccode.Trim().Length > 0)
                                            {
                                                new RaldalinTableLogic().InsertIntoNotSucOrders(p.OrderID, "", "", si.AppKey, "商品编码为：" + nosuccode + "的商品在管家婆软件里不存在", p.CreateTime.ToString());
                                            }
                                        }
                                        else
                                        {
                                            // On full success the header totals are replaced by
                                            // the line sums, tax included. For example, lines with
                                            // Taxtotal 226 and 113 and quantities 2 and 1 give
                                            // TotalMoney and Ntotalmoney 339 and totalqty 3.
                                            db.AddInParam("_alltotal", all_subtotal);
                                            db.AddInParam("_allqty", all_subqty);
                                            db.AddInParam("billNumberId", perbillnumberid);
                                            db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");
                                        }
                                    }
                                }

                                // errorflag is the single switch between commit and rollback. It
                                // is set by a failed header insert, a missing billNumberId, an
                                // empty item list or any counted line error.
                                if (errorflag)
                                {
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    db.CommitTransaction();
                                }

                                success = success + p.OrderID + ",";
                            }
                            else
                            {
                                success = success + p.OrderID + ",";
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception, from a lookup, a parse, a division or the SQL layer,
                            // rolls back, logs only the exception message and sets status "5". The
                            // loop then moves on to the next order.
                            db.RollbackTransaction();
                            Raldalin.Infrastructure.Utilities.ILog logtemp;
                            logtemp = LogHelper.GetLogger();
                            logtemp.Content.AppendNewLine(ex.Message);
                            logtemp.WriteLog();
                            Order_Status = "5";
                        }
                        // Placed after the try/catch, so every non-gift order gets exactly one
                        // element, whether it was written, skipped as a duplicate, rolled back or
                        // stopped by an exception.
                        returnXML.AppendFormat(Order_Template, p.OrderID, Order_Status);
                    }
                }
                return string.Format(Response_Template, returnXML.ToString());
            }
            else
            {
                return InsertOrderChuKuDan98(db, pq, si, source);
            }

        }

        /// <summary>
        /// Writes each order as a BillIndex sale bill with SaleBill lines and returns the same XML
        /// shape as ImportOrder. Statuses here are "1" for written or already present, "5" for a
        /// header, lookup or exception failure, "6" for no items and "2" for any failed line.
        /// Department, customer, handler and the header comment come from the inherited GetDTypeId,
        /// GetBTypeId, GetETypeId and GetOrderComment. Payments can also be written as
        /// BillMulAccount rows.
        /// </summary>
        protected string InsertOrderChuKuDan98(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            int success_total = 0;
            string success = "";
            string Response_Template = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string Order_Template = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder returnXML = new StringBuilder();
            string voucherType = ECSyncFactory.GetConfig().GetVchType(si);
            // For the one AppKey literal compared here, the orders are used exactly as passed in.
            // Gift orders of type "rede" are then not split off and go through the normal
            // sale-bill steps below.
            if (si.AppKey != "YOUR_APP_KEY")
            {
                pq = InterruptOrders(pq);
            }
            foreach (OrderInfo p in pq)
            {
                if (si.AppKey != "YOUR_APP_KEY")
                {
                    if (p.OrderType.ToString() == "rede")
                    {
                        returnXML.Append(InsertOrderZengSongDan_ERP(db, p, si, source));
                        // The continue skips the status element for gift orders, so their only
                        // output is what InsertOrderZengSongDan_ERP returned.
                        continue;
                    }
                }
                string Order_Status = "1";
                try
                {
                    #region
                    int nerro = 0;
                    db.AddInParam("billcode", source + p.OrderID);
                    db.AddInParam("BillType", voucherType);
                    // Duplicates are checked against BillIndex with the same source-plus-OrderID
                    // code and the shop's voucher type. A match reports "1" without writing
                    // anything.
                    DataTable dt_exsits = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt_exsits == null || dt_exsits.Rows.Count <= 0)
                    {
                        bool errorflag = false;
                        db.BeginTransaction();

                        string period;
                        //取账期
                        period = ECSyncFactory.GetConfig().GetPeriod(db);

                        // 默认部门
                        string dtypeid;
                        dtypeid = GetDTypeId(db, p, si);
                        //默认业务员
                        string stypeid;
                        if (ValidationHelper.IsNullOrEmpty((p.Stypeid).ToString()))
                        {
                            stypeid = si.StypeID;
                        }
                        else
                        {
                            stypeid = (p.Stypeid).ToString();
                        }
                        //往来单位
                        string btypeid;
                        btypeid = GetBTypeId(db, p, si);
                        //经手人
                        string eytypeid;
                        // For the AppKey literal compared here, the handler is first taken from
                        // the resolved customer's etypeid in the btype table. Only when that query
                        // returns an empty string does the usual GetETypeId resolution apply.
                        if (si.AppKey == "YOUR_APP_KEY")
                        {
                            db.AddInParam("typeid", btypeid);
                            string strETypeid = db.GetString("select etypeid from btype where typeid=@typeid");
                            if (strETypeid != "")
                            {
                                eytypeid = strETypeid;
                            }
                            else
                            {
                                eytypeid = GetETypeId(db, p, si);
                            }
                        }
                        else
                        {
                            eytypeid = GetETypeId(db, p, si);
                        }
                        //仓库
                        string ktypeid;
                        ktypeid = "";
                        // The warehouse rule is the same as in ImportOrder. A warehouse found by
                        // KUserCode replaces the salesman with its own StypeID, and that final
                        // salesman feeds both GetAtypeid and every line.
                        if (ValidationHelper.IsNullOrEmpty(p.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo kk;
                            kk = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, p.KUserCode.ToString());
                            if (kk == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = kk.KtypeID;
                                //也就直接拿默认业务员
                                stypeid = kk.StypeID;
                            }
                        }

                        string explain;
                        // Explain is limited to 120 characters here, against 250 in the
                        // order-entry path.
                        explain = SubOrderCommentLength(p.BuyerMemo, 120);

                        string Comment;
                        Comment = GetOrderComment(p, si);

                        string atype;
                        // The account for ATypeID1 depends on the final salesman and the voucher
                        // type, so it is resolved only after the warehouse step.
                        atype = GetAtypeid(db, stypeid, voucherType);
                        string cargoid;
                        cargoid = GetCurrentCargoID(db, ktypeid);

                        string perVIPCardID;
                        perVIPCardID = GetVipCardID(db, p);
                        string strVersion = Raldalin.Infrastructure.Utilities.WebConfigHelper.GetVersion();

                        // Payment records are enabled only when the configured version string
                        // contains one of the listed markers and the shop's downyushoukuandan
                        // setting is "1". Contains also matches longer version strings that
                        // include a marker.
                        bool paybill = ((strVersion.Contains("ERP_A8_V95") || strVersion.Contains("ERP_V3_II_V95") || strVersion.Contains("ERP_A8_V97") || strVersion.Contains("ERP_A8_V98") || strVersion.Contains("ERP_A8_V98") || strVersion.Contains("FZ_NET_II_top_82") || strVersion.Contains("FZ_NET_II_top_90")) && si.downyushoukuandan == "1");
                        // The header carries a received amount only when the order has exactly one
                        // payment. The account is 34 for MemberIsType "0" and 39 for any other. With
                        // several payments the header shows 0, and the amounts go to
                        // BillMulAccount instead.
                        if (p.OrderPays.Count == 1 && paybill != false)
                        {
                            db.AddInParam("totalinmoney", p.OrderPays[0].PayMoney);
                            db.AddInParam("ntotalinmoney", p.OrderPays[0].PayMoney);
                            if (p.MemberIsType != "0")
                            {
                                db.AddInParam("atypeid", "39");
                            }
                            else if (p.MemberIsType == "0")
                            {
                                db.AddInParam("atypeid", "34");
                            }
                        }
                        else
                        {
                            // This branch also covers an order with no payments and any order when
                            // payment records are disabled. In both cases the header records 0
                            // received and an empty account.
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("ntotalinmoney", 0);
                            db.AddInParam("atypeid", "");
                        }

                        db.AddInParam("BillCode", source + p.OrderID);
                        db.AddInParam("BillDate", p.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", voucherType);
                        db.AddInParam("Explain", explain);
                        db.AddInParam("Comment", Comment);

                        // Type "0" uses the btype whose usercode is 'hyklskh', plus the order's
                        // VIP card. Any other type, "1" or empty included, uses the resolved
                        // customer with no card (-1).
                        if (p.MemberIsType != "0")
                        {
                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("DealBTypeID", btypeid);

                            db.AddInParam("VipCardID", "-1");
                        }
                        else if (p.MemberIsType == "0")
                        {
                            // The 'hyklskh' customer is looked up through a database context from
                            // DatabaseContext.GetSoftDB() rather than db, and the first column of
                            // the result is used as its typeid.
                            IDataBase entity = DatabaseContext.GetSoftDB();
                            string strtypeida = entity.GetString("select typeid from btype where usercode='hyklskh'");
                            db.AddInParam("BtypeId", strtypeida);
                            db.AddInParam("DealBTypeID", strtypeida);
                            db.AddInParam("VipCardID", perVIPCardID);
                        }

                        db.AddInParam("EtypeId", eytypeid);

                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", eytypeid);
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);

                        // The sale bill is saved as a draft, with ifcheck "f" and an empty IfAudit
                        // and Assessor.
                        db.AddInParam("draft", true);
                        db.AddInParam("TEL", p.DlyName);
                        db.AddInParam("PackWay", "");

                        //税率
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", p.TravelNo);
                        // The header amount is the gross before discounts. For example, FinalFee
                        // 90, PmtFee 5 and CouponFaceValue 5 give totalmoney 100 and a preference
                        // of 10. Unlike the other two paths, these header totals are not rewritten
                        // from the lines afterwards.
                        db.AddInParam("totalmoney", p.FinalFee + p.PmtFee + p.CouponFaceValue);
                        db.AddInParam("preferencemoney", p.PmtFee+p.CouponFaceValue);
                        db.AddInParam("NPreferenceMoney",p.PmtFee+p.CouponFaceValue);
                        db.AddInParam("totalqty", p.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);
                        db.AddInParam("checkTime", DateTime.Now);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        // Audit_explain carries the same source-plus-OrderID code as the bill
                        // code.
                        db.AddInParam("Audit_explain", source + p.OrderID);
                        db.AddInParam("OtherInOutType", "-1");
                        db.AddInParam("CID", 1);
                        db.AddInParam("DealBTypeID", btypeid);
                        db.AddInParam("atypeid1", atype);
                        db.AddInParam("Ntotalmoney", p.FinalFee + p.PmtFee + p.CouponFaceValue);

                        string inpi = "";
                        // alertday is fixed at 9999 and Rate at 1 in the VALUES list. The received
                        // amount and its account come from the payment branch above.
                        inpi =
                        @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,VipCardID )
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, @atypeid, @draft, @CID, @DealBTypeID, @Ntotalmoney, @atypeid1, 1,@preferencemoney,@NPreferenceMoney,@ntotalinmoney,@VipCardID )";

                        bool flag;

                        flag = db.ExecSQL(inpi);
                        if (flag == false)
                        {
                            Order_Status = "5";
                            errorflag = true;
                        }
                        else
                        {

                            #region 订单转出库单
                            string perbillnumberid;
                            perbillnumberid = "";
                            db.AddInParam("billcode", source + p.OrderID);
                            // The read-back filters by bill code only, without BillType, and takes
                            // the highest billNumberId for that code.
                            DataTable perdt = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                            if (perdt == null || perdt.Rows.Count <= 0)
                            {
                                errorflag = true;
                                Order_Status = "5";
                            }
                            else
                            {
                                perbillnumberid = perdt.Rows[0]["billNumberId"].ToString();
                            }
                            #region 创建多付款
                            // With payment records on, every OrderPays entry becomes one
                            // BillMulAccount row on the new bill, even when there is exactly one
                            // and the header already shows it. The insert results are not checked
                            // against errorflag.
                            if (paybill)
                            {
                                foreach (OrderPays o in p.OrderPays)
                                {
                                    db.AddInParam("PayNo", o.PayNo);
                                    DataTable dtPayType = db.GetDataTable("select nId from Ac_Items where usercode=@PayNo");
                                    string PayTypeId = "";
                                    // A payment whose PayNo matches an Ac_Items usercode uses that
                                    // account. Otherwise it falls back to 34 for member type "0"
                                    // and to 39 for any other member type.
                                    if (dtPayType != null && dtPayType.Rows.Count > 0 && o.PayNo != "")
                                    {
                                        PayTypeId = dtPayType.Rows[0]["nId"].ToString();
                                    }
                                    else if (p.MemberIsType != "0")
                                    {
                                        PayTypeId = "39";
                                    }
                                    else if (p.MemberIsType == "0")
                                    {
                                        PayTypeId = "34";
                                    }
                                    db.AddInParam("BillNumberId", perbillnumberid);
                                    db.AddInParam("Total", o.PayMoney);
                                    db.AddInParam("ATypeID", PayTypeId);
                                    if (p.MemberIsType != "0")
                                    {
                                        db.AddInParam("VipCardID", -1);
                                    }
                                    else if (p.MemberIsType == "0")
                                    {
                                        // Member orders store their VIP card as an integer, with
                                        // an empty card id giving 0. A card id that int.Parse
                                        // cannot read throws, and the catch ends the order with
                                        // status "5".
                                        db.AddInParam("VipCardID", string.IsNullOrEmpty(perVIPCardID) ? 0 : int.Parse(perVIPCardID));
                                    }
                                    db.ExecSQL(@"INSERT INTO [BillMulAccount] (
                                  	[BillNumberId],
                                  	[ATypeID],
                                  	[Total],
                                  	[Comment],
                                  	[VipCardID],
                                  	[NTotalMoney]
                                  	)
                                  	VALUES
                                  	(
                                  	@BillNumberId,
                                  	@ATypeID,
                                  	@Total,
                                  	'',
                                  	@VipCardID,
                                  	@Total
                                  	);");
                                }
                            }
                            #endregion




                            List<OrderItemInfo> pifeepqf = p.OrderItems;

                            if (pifeepqf == null || pifeepqf.Count <= 0)
                            {
                                errorflag = true;
                                Order_Status = "6";
                            }
                            else
                            {
                                decimal all_subtotal = 0;
                                decimal all_subqty = 0;
                                decimal all_perrequestdis = 0;

                                string nosuccode = "";

                                foreach (OrderItemInfo pd in pifeepqf)
                                {
                                    string producid = "";
                                    ProductInfo tempertchuku = ECSyncFactory.GetProduct().GetProductInfo(db, pd.Goods.ProductNo);
                                    if (tempertchuku == null)
                                    {
                                        nerro = nerro + 1;
                                        nosuccode = nosuccode + (nosuccode.Trim().Length == 0 ? pd.Goods.ProductNo : "," + pd.Goods.ProductNo);
                                    }
                                    else
                                    {
                                        producid = tempertchuku.ProductID.ToString();

                                        string ptypeUnitID = GetCurrentPtypeUnitID(db, producid);

                                        DataTable ptypeunitretde;
                                        ptypeunitretde = GetCurrentPtypeMUnitID(db, producid);
                                        string perunitsid = "0";
                                        string Qty = "1";
                                        string UnitRate = "1";
                                        decimal perunitprice = 0;

                                        // Besides unit and quantity, this path computes the price
                                        // per sale unit. Without a sale unit it is the piece
                                        // price. With one, price 10 at rate 6 gives 60, the value
                                        // used for every M and CurM price below.
                                        if (ptypeunitretde == null || ptypeunitretde.Rows.Count <= 0)
                                        {
                                            perunitsid = ptypeUnitID;
                                            Qty = pd.Qty.ToString();
                                            UnitRate = "1";
                                            perunitprice = pd.Price;
                                        }
                                        else
                                        {
                                            perunitsid = ptypeunitretde.Rows[0]["unitsid"].ToString();
                                            Qty = (pd.Qty / decimal.Parse(ptypeunitretde.Rows[0]["rate"].ToString())).ToString("0.00");
                                            UnitRate = ptypeunitretde.Rows[0]["rate"].ToString();
                                            perunitprice = pd.Price * decimal.Parse(UnitRate);
                                        }


                                        db.AddInParam("MUnitID", perunitsid);
                                        db.AddInParam("MQty", Qty);
                                        db.AddInParam("MUnitRate", UnitRate);


                                        db.AddInParam("billNumberID", perbillnumberid);
                                        db.AddInParam("ptypeid", producid);
                                        db.AddInParam("qty", pd.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);

                                        decimal Taxprice;
                                        decimal Taxtotal;
                                        Taxprice = 0;
                                        Taxtotal = 0;
                                        string douTax;
                                        douTax = pd.Tax;
                                        // The rate follows the same order as in ImportOrder: item
                                        // Tax, then the shop's importordertax, then "0".
                                        if (ValidationHelper.IsNullOrEmpty(douTax) || douTax == "0" || douTax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                douTax = "0";
                                            }
                                            else
                                            {
                                                douTax = si.importordertax;
                                            }
                                        }

                                        if (ValidationHelper.IsNullOrEmpty(douTax) || douTax == "0" || douTax == "0.00")
                                        {
                                            Taxprice = pd.Price;
                                            Taxtotal = pd.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            // The tax formulas match ImportOrder. Price 100 and
                                            // total 200 at "13" give Taxprice 113, Taxtotal 226
                                            // and TaxMoney 26, but only SaleBill's Tax columns
                                            // receive them. The M and CurM prices stay at the
                                            // untaxed sale-unit price.
                                            Taxprice = pd.Price + pd.Price * decimal.Parse(douTax) / 100;
                                            Taxtotal = pd.Total + pd.Total * decimal.Parse(douTax) / 100;
                                            db.AddInParam("TaxMoney", pd.Total * decimal.Parse(douTax) / 100);
                                            db.AddInParam("NTaxMoney", pd.Total * decimal.Parse(douTax) / 100);
                                        }

                                        db.AddInParam("total", pd.Total);

                                        db.AddInParam("DiscountPrice", pd.Price);
                                        db.AddInParam("SalePrice", pd.Price);
                                        db.AddInParam("NSalePrice", pd.Price);
                                        db.AddInParam("NSaleTotal", pd.Total);
                                        db.AddInParam("NDiscountPrice", pd.Price);
                                        db.AddInParam("NTotal", pd.Total);
                                        db.AddInParam("NTaxPrice", Taxprice);
                                        db.AddInParam("NTaxTotal", Taxtotal);
                                        db.AddInParam("MSalePrice", perunitprice);
                                        db.AddInParam("MDiscountPrice", perunitprice);
                                        db.AddInParam("MTaxPrice", perunitprice);

                                        if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                                        {
                                            db.AddInParam("CurMSalePrice", null);
                                        }
                                        db.AddInParam("CurMSalePrice", perunitprice);
                                        db.AddInParam("CurMDiscountPrice", perunitprice);
                                        db.AddInParam("CurMTaxPrice", perunitprice);


                                        db.AddInParam("TaxPrice", Taxprice);
                                        db.AddInParam("TaxTotal", Taxtotal);
                                        db.AddInParam("SaleTotal", pd.Total);



                                        // The line comment comes from the inherited
                                        // GetOrderitemsComment rather than the 100-character memo
                                        // cut used in the order-entry path.
                                        string Comm = GetOrderitemsComment(pd);

                                        db.AddInParam("Comment", Comm);

                                        // OrderID, GoodsOrder and GoodsCostPrice are -1 and cost
                                        // fields 0, so the lines carry no link to an earlier
                                        // document and no cost.
                                        db.AddInParam("OrderID", -1);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("BackQty", 0);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("Tax", douTax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("ShareFee", 0);
                                        // OutFactoryDate is the import time, not the order's
                                        // creation date.
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);

                                        //当前仓库
                                        db.AddInParam("CargoID", cargoid);
                                        db.AddInParam("UnitID", ptypeUnitID);

                                        // Each line repeats the handler resolved for the header.
                                        db.AddInParam("EtypeID", eytypeid);


                                        bool sourceflag;
                                        // The SaleBill insert links to the header through
                                        // billNumberID. Its bool result decides whether the line
                                        // counts as an error.
                                        sourceflag = db.ExecSQL(@"
                                        INSERT  INTO SaleBill ( billNumberID, ptypeid, qty, SalePrice, Discount, DiscountPrice, costprice, total, TaxPrice,
                                                                TaxTotal, Comment, OrderID, IsUnit2, InputCostPrice, GoodsOrder, BackQty, GoodsCostPrice,
                                                                GoodsCostTotal, SaleTotal, Tax, KTypeID, Stypeid, ShareFee, OutFactoryDate, NSalePrice,
                                                                NSaleTotal, NDiscountPrice, NTotal, NTaxPrice, NTaxTotal, MQty, MSalePrice, MDiscountPrice,
                                                                MTaxPrice, CurMSalePrice, CurMDiscountPrice, CurMTaxPrice, ItemID, IsCombined, UnitID, MUnitID,
                                                                CargoID, TaxMoney, NTaxMoney, MUnitRate,EtypeID )
                                        VALUES  ( @billNumberID, @ptypeid, @qty, @SalePrice, @Discount, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxTotal,
                                                  @Comment, @OrderID, @IsUnit2, @InputCostPrice, @GoodsOrder, @BackQty, @GoodsCostPrice, @GoodsCostTotal,
                                                  @SaleTotal, @Tax, @KTypeID, @Stypeid, @ShareFee, @OutFactoryDate, @NSalePrice, @NSaleTotal, @NDiscountPrice,
                                                  @NTotal, @NTaxPrice, @NTaxTotal, @MQty, @MSalePrice, @MDiscountPrice, @MTaxPrice, @CurMSalePrice,
                                                  @CurMDiscountPrice, @CurMTaxPrice, @ItemID, @IsCombined, @UnitID, @MUnitID, @CargoID, @TaxMoney, @NTaxMoney,
                                                  @MUnitRate,@EtypeID )");
                                        if (sourceflag == false)
                                        {
                                            nerro = nerro + 1;
                                        }
                                        else
                                        {
                                            // These sums are built as in the order-entry path, but
                                            // this method does not write them back to BillIndex.
                                            all_subtotal = all_subtotal + Taxtotal;
                                            all_subqty = all_subqty + pd.Qty;
                                            all_perrequestdis = all_perrequestdis + pd.CouponFaceValue + pd.PmtFee;

                                            // Written lines are recorded through
                                            // InsertIntoSucOrders within the same transaction. A
                                            // false result counts as an error and rolls the whole
                                            // bill back.
                                            if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + p.OrderID, pd.Goods.GoodsID.ToString(), pd.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (nerro <= 0)
                                                {
                                                    ++success_total;
                                                }
                                            }
                                            else
                                            {
                                                nerro = nerro + 1;
                                            }
                                        }
                                    }
                                }

                                // Any missing product or failed line sets "2" and rolls back.
                                // Missing codes are reported together in one
                                // InsertIntoNotSucOrders message.
                                if (nerro > 0)
                                {
                                    Order_Status = "2";
                                    errorflag = true;
                                    if (nosuccode.Trim().Length > 0)
                                    {
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(p.OrderID, "", "", si.AppKey, "商品编码为：" + nosuccode + "的商品在管家婆软件里不存在", p.CreateTime.ToString());
                                    }
                                }
                            }
                            #endregion
                        }

                        if (errorflag)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }

                        success = success + p.OrderID + ",";
                    }
                    else
                    {
                        success = success + p.OrderID + ",";
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Any exception rolls back, logs only its message, sets status "5" and still
                    // lets the order's element be appended below.
                    db.RollbackTransaction();
                    Raldalin.Infrastructure.Utilities.ILog logtemp;
                    logtemp = LogHelper.GetLogger();
                    logtemp.Content.AppendNewLine(ex.Message);
                    logtemp.WriteLog();
                    Order_Status = "5";
                }

                returnXML.AppendFormat(Order_Template, p.OrderID, Order_Status);
            }
            return string.Format(Response_Template, returnXML.ToString());
        }


        /// <summary>
        /// Returns the CargoID of a CargoType row for the warehouse, or "1" when the warehouse has
        /// none. The query has no ORDER BY, so with several rows it does not fix which one is
        /// returned.
        /// </summary>
        private string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);

            string selectsql = @" select top 1 CargoID from CargoType where KtypeID=@ktypeid";

            DataTable pdt = db.GetDataTable(selectsql);

            if (pdt == null || pdt.Rows.Count <= 0)
            {
                return "1";
            }
            else
            {
                return pdt.Rows[0]["CargoID"].ToString();
            }

        }

        /// <summary>
        /// Returns the PType_Units_Ext row whose unit is the product's SaleUnitId, with its UnitsId
        /// and Rate, or null when there is none, so callers only test for null. Callers read the
        /// columns as "unitsid" and "rate"; DataRow lookup falls back to a case-insensitive name
        /// match, so those names still resolve.
        /// </summary>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);

            string selectsql = @" 
      select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2
   where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId";

            DataTable pdt = db.GetDataTable(selectsql);

            if (pdt == null || pdt.Rows.Count <= 0)
            {
                return null;
            }
            else
            {
                return pdt;
            }

        }

        /// <summary>
        /// Returns the UnitsId of the product's base unit, the PType_Units_Ext row matching
        /// ptype.baseUnitId, or "0" when the product has no such row.
        /// </summary>
        private string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);

            string selectsql = @" 
      select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2
   where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId";

            DataTable pdt = db.GetDataTable(selectsql);

            if (pdt == null || pdt.Rows.Count <= 0)
            {
                return "0";
            }
            else
            {
                return pdt.Rows[0]["UnitsId"].ToString();
            }

        }


        #region 导入退货单

        /// <summary>
        /// Imports refunds as BillIndex bills of voucher type "45" with saleBackBill lines. It
        /// returns the RIDs handled, comma-separated, instead of XML. There is no InterruptOrders
        /// step, no gift-order branch and no per-order status. Each refund gets its own transaction
        /// and duplicate check.
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si)
        {


            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            int success_total = 0;
            string success = "";
            string voucherType = "45";
            foreach (OrderInfo p in pq)
            {
                try
                {
                    #region
                    int nerro = 0;
                    // The bill code joins a fixed prefix, the order id and the refund id. For
                    // example, OrderID "1001" and RID "7" give "galleliaTH_1001_7", so several
                    // refunds of one order get separate bills.
                    db.AddInParam("billcode", "galleliaTH_" + p.OrderID + "_" + p.RID);
                    db.AddInParam("BillType", voucherType);
                    DataTable dt_exsits = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt_exsits == null || dt_exsits.Rows.Count <= 0)
                    {

                        bool errorflag = false;
                        db.BeginTransaction();

                        string period;
                        //取账期
                        period = ECSyncFactory.GetConfig().GetPeriod(db);

                        // 默认部门
                        string dtypeid;
                        // Department and salesman start from the shop defaults, and the refund's
                        // own Stypeid is not consulted. A warehouse found by KUserCode still
                        // replaces the salesman below.
                        dtypeid = si.DtypeID;

                        string stypeid;
                        stypeid = si.StypeID;
                        //往来单位
                        string BtypeId;
                        BtypeId = "";
                        if (ValidationHelper.IsNullOrEmpty(p.MemberCode.ToString()))
                        {
                            BtypeId = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo bt;
                            bt = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, p.MemberCode.ToString());
                            if (bt == null)
                            {
                                BtypeId = si.BtypeID;
                            }
                            else
                            {
                                BtypeId = bt.BtypeID;
                            }
                        }

                        string eytypeid;
                        eytypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(p.Employee.ToString()))
                        {
                            eytypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo em;
                            em = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, p.Employee.ToString());
                            if (em == null)
                            {
                                eytypeid = si.EtypeID;
                            }
                            else
                            {
                                eytypeid = em.EtypeID;
                            }
                        }

                        string ktypeid;
                        ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(p.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo kk;
                            kk = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, p.KUserCode.ToString());
                            if (kk == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = kk.KtypeID;
                                //也就直接拿默认业务员
                                stypeid = kk.StypeID;
                            }
                        }

                        // Both lookups run once per refund, after the warehouse and salesman are
                        // final, and are shared by every line.
                        string atype = GetAtypeid(db, stypeid, voucherType);
                        string cargoid = GetCurrentCargoID(db, ktypeid);
                        db.AddInParam("BillCode", "galleliaTH_" + p.OrderID + "_" + p.RID);
                        db.AddInParam("BillDate", p.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", voucherType);


                        string explain;
                        // The buyer memo is cut directly to its first 200 characters here, with no
                        // call to SubOrderCommentLength.
                        explain = p.BuyerMemo;
                        if (explain.Length > 200)
                        {
                            explain = explain.Substring(0, 200);
                        }

                        db.AddInParam("Explain", explain);

                        string Comment;
                        Comment = "gallelia:";

                        #region 开启众森外接表单
                        if (si.payname == "1")
                        {
                            Comment += "付款方式：" + p.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            Comment += "订单号：" + p.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            Comment += "收货人：" + p.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            Comment += "手机：" + p.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            Comment += "电话：" + p.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            Comment += "收货地址：" + p.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            Comment += "配送方式：" + p.DlyName + p.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            Comment += "物流配送费：" + p.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            Comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            Comment += "经手人：" + p.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            Comment += "运单号：" + p.TravelNo + " ";
                        }
                        #endregion
                        if (ValidationHelper.IsNullOrEmpty(Comment))
                        {
                            Comment = "网店销售订货单:给【" + p.AddName + "】,【电话：" + p.AddMobile + " " + p.AddTel + "】,配送方式：" + p.DlyName + ",物流配送费：" + p.DlyFee;
                        }

                        // The header comment is limited to 150 characters. Every saleBackBill line
                        // reuses it as its own comment.
                        Comment = SubOrderCommentLength(Comment, 150);
                        db.AddInParam("Comment", Comment);
                        db.AddInParam("BtypeId", BtypeId);

                        db.AddInParam("EtypeId", eytypeid);

                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);

                        // Checke is the fixed string "00001" here, not the resolved handler used
                        // by the order paths.
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);

                        db.AddInParam("draft", true);
                        db.AddInParam("TEL", p.DlyName);
                        db.AddInParam("PackWay", "");

                        //税率
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", p.TravelNo);
                        // Nothing is recorded as received. totalmoney and Ntotalmoney start at
                        // FinalFee and are replaced by the line sums when every line succeeds.
                        db.AddInParam("totalinmoney", 0);
                        db.AddInParam("totalmoney", p.FinalFee);
                        db.AddInParam("totalqty", p.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);
                        db.AddInParam("checkTime", DateTime.Now);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        db.AddInParam("Audit_explain", "galleliaTH_" + p.OrderID + "_" + p.RID);
                        db.AddInParam("OtherInOutType", "-1");
                        db.AddInParam("CID", 1);
                        db.AddInParam("DealBTypeID", BtypeId);
                        db.AddInParam("Ntotalmoney", p.FinalFee);
                        db.AddInParam("ATypeID1", atype);

                        string inpi = "";
                        // alertday is fixed at 3, atypeid at an empty string and Rate at 1 in the
                        // VALUES list, and ATypeID1 takes the account from GetAtypeid.
                        inpi =
                        @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1,Rate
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,3,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@ATypeID1,1
                                                        )";
                        bool flag;

                        flag = db.ExecSQL(inpi);
                        if (flag == false)
                        {
                            // Failures in this method only steer the commit or rollback. There is
                            // no status code, and the RID is still appended below.
                            errorflag = true;
                        }
                        else
                        {
                            string perbillnumberid;
                            perbillnumberid = "";
                            db.AddInParam("billcode", "galleliaTH_" + p.OrderID + "_" + p.RID);
                            db.AddInParam("BillType", voucherType);

                            // The read-back filters by both bill code and voucher type "45" and
                            // takes the highest billNumberId, which within this transaction is the
                            // header just inserted.
                            DataTable perdt = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (perdt == null || perdt.Rows.Count <= 0)
                            {
                                errorflag = true;
                            }
                            else
                            {
                                perbillnumberid = perdt.Rows[0]["billNumberId"].ToString();
                            }

                            List<OrderItemInfo> pifeepqf = p.OrderItems;

                            if (pifeepqf == null || pifeepqf.Count <= 0)
                            {
                                errorflag = true;
                            }
                            else
                            {
                                decimal all_subtotal = 0;
                                decimal all_subqty = 0;

                                foreach (OrderItemInfo pd in pifeepqf)
                                {
                                    string producid = "";
                                    ProductInfo tempertchuku = ECSyncFactory.GetProduct().GetProductInfo(db, pd.Goods.ProductNo);
                                    if (tempertchuku == null)
                                    {
                                        ++nerro;
                                        // Unlike the order paths, each missing product is reported
                                        // at once in its own InsertIntoNotSucOrders call, with
                                        // goods id, product id and the creation date as
                                        // yyyy-MM-dd.
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(p.OrderID, pd.Goods.GoodsID.ToString(), pd.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + pd.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", p.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        producid = tempertchuku.ProductID.ToString();

                                        string ptypeUnitID;
                                        ptypeUnitID = GetCurrentPtypeUnitID(db, producid);

                                        DataTable rtvaldt;
                                        rtvaldt = GetCurrentPtypeMUnitID(db, producid);
                                        string perunitsid;
                                        perunitsid = "0";
                                        string Qty;
                                        Qty = "1";
                                        string UnitRate;
                                        UnitRate = "1";

                                        if (rtvaldt == null || rtvaldt.Rows.Count <= 0)
                                        {
                                            perunitsid = ptypeUnitID;
                                            Qty = pd.Qty.ToString();
                                            UnitRate = "1";
                                        }
                                        else
                                        {
                                            perunitsid = rtvaldt.Rows[0]["unitsid"].ToString();
                                            // Sale-unit conversion matches the order paths. 12
                                            // pieces at rate 6 give MQty "2.00", and a zero rate
                                            // throws into the catch.
                                            Qty = (pd.Qty / decimal.Parse(rtvaldt.Rows[0]["rate"].ToString())).ToString("0.00");
                                            UnitRate = rtvaldt.Rows[0]["rate"].ToString();
                                        }


                                        db.AddInParam("MUnitID", perunitsid);
                                        db.AddInParam("MQty", Qty);
                                        db.AddInParam("MUnitRate", UnitRate);


                                        db.AddInParam("billNumberID", perbillnumberid);
                                        db.AddInParam("ptypeid", producid);
                                        db.AddInParam("qty", pd.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);

                                        decimal Taxprice;
                                        decimal Taxtotal;
                                        Taxprice = 0;
                                        Taxtotal = 0;
                                        string douTax;
                                        douTax = pd.Tax;
                                        // The tax rate is chosen as in the other paths: item Tax,
                                        // then the shop's importordertax, then "0".
                                        if (ValidationHelper.IsNullOrEmpty(douTax) || douTax == "0" || douTax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                douTax = "0";
                                            }
                                            else
                                            {
                                                douTax = si.importordertax;
                                            }
                                        }

                                        if (ValidationHelper.IsNullOrEmpty(douTax) || douTax == "0" || douTax == "0.00")
                                        {
                                            Taxprice = pd.Price;
                                            Taxtotal = pd.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            Taxprice = pd.Price + pd.Price * decimal.Parse(douTax) / 100;
                                            Taxtotal = pd.Total + pd.Total * decimal.Parse(douTax) / 100;
                                            db.AddInParam("TaxMoney", pd.Total * decimal.Parse(douTax) / 100);
                                            db.AddInParam("NTaxMoney", pd.Total * decimal.Parse(douTax) / 100);
                                        }

                                        db.AddInParam("total", pd.Total);

                                        db.AddInParam("DiscountPrice", pd.Price);
                                        db.AddInParam("SalePrice", pd.Price);
                                        db.AddInParam("NSalePrice", pd.Price);
                                        db.AddInParam("NSaleTotal", pd.Total);
                                        db.AddInParam("NDiscountPrice", pd.Price);
                                        db.AddInParam("NTotal", pd.Total);
                                        db.AddInParam("NTaxPrice", Taxprice);
                                        db.AddInParam("NTaxTotal", Taxtotal);
                                        db.AddInParam("MSalePrice", pd.Price);
                                        db.AddInParam("MDiscountPrice", pd.Price);
                                        db.AddInParam("MTaxPrice", Taxprice);

                                        decimal CurMSalePrice;
                                        decimal CurMTaxPrice;
                                        CurMSalePrice = 0;
                                        CurMTaxPrice = 0;

                                        try
                                        {
                                            // CurM prices scale to the sale unit as in
                                            // ImportOrder, for example rate "6" and price 10 give
                                            // 60. An unparsable rate leaves both at 0.
                                            CurMSalePrice = decimal.Parse(UnitRate) * pd.Price;
                                            CurMTaxPrice = decimal.Parse(UnitRate) * Taxprice;
                                        }
                                        catch
                                        {
                                            CurMSalePrice = 0;
                                            CurMTaxPrice = 0;
                                        }
                                        db.AddInParam("CurMSalePrice", CurMSalePrice);
                                        db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                        db.AddInParam("CurMTaxPrice", CurMTaxPrice);

                                        db.AddInParam("TaxPrice", Taxprice);
                                        db.AddInParam("TaxTotal", Taxtotal);

                                        db.AddInParam("Comment", Comment.Length > 200 ? Comment.Substring(0, 200) : Comment);



                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", pd.Total);
                                        db.AddInParam("Tax", douTax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);

                                        //当前仓库
                                        db.AddInParam("CargoID", cargoid);
                                        db.AddInParam("UnitID", ptypeUnitID);

                                        db.AddInParam("EtypeID", eytypeid);


                                        bool sourceflag;
                                        sourceflag = db.ExecSQL(
                                        @"insert into saleBackBill(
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
OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate,EtypeID)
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
                                                                @Stypeid,@OutFactoryDate,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate,@EtypeID
                                                                )");
                                        if (sourceflag == false)
                                        {
                                            ++nerro;
                                        }
                                        else
                                        {
                                            // Sums include tax, as in ImportOrder. For example,
                                            // Taxtotal 226 and 113 give a header total of 339 when
                                            // no line fails.
                                            all_subtotal = all_subtotal + Taxtotal;
                                            all_subqty = all_subqty + pd.Qty;

                                            // Written lines are recorded through
                                            // InsertIntoSucTuiHuoOrders, which also receives the
                                            // RID. A false result counts as an error and rolls the
                                            // refund back.
                                            if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + p.OrderID + "_" + p.RID, pd.Goods.GoodsID.ToString(), pd.Goods.ProductID.ToString(), si.AppKey, p.RID))
                                            {
                                                if (nerro <= 0)
                                                {
                                                    ++success_total;
                                                }
                                            }
                                            else
                                            {
                                                ++nerro;
                                            }
                                        }
                                    }
                                }

                                if (nerro > 0)
                                {
                                    errorflag = true;
                                }
                                else
                                {
                                    db.AddInParam("_alltotal", all_subtotal);
                                    db.AddInParam("_allqty", all_subqty);
                                    db.AddInParam("billNumberId", perbillnumberid);
                                    // The header totals are rewritten from the line sums only on
                                    // full success, before the commit below.
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");
                                }
                            }
                        }

                        if (errorflag)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }

                        // The RID is appended whether the refund was committed or rolled back, and
                        // also when its bill already existed.
                        success = success + p.RID + ",";
                    }
                    else
                    {
                        success = success + p.RID + ",";
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    db.RollbackTransaction();
                    Raldalin.Infrastructure.Utilities.ILog logtemp;
                    logtemp = LogHelper.GetLogger();
                    logtemp.Content.AppendNewLine(ex.Message);
                    // An exception is logged, any open transaction is rolled back, and that
                    // refund's RID is not added to the result.
                    logtemp.WriteLog();
                }
            }
            // After the loop, the comma-joined list, for example "7,9," for RIDs 7 and 9, goes to
            // StringHelper.LostStr with a comma before being returned.
            success = StringHelper.LostStr(success, ",");
            return success;



        }
        #endregion
    }
}
