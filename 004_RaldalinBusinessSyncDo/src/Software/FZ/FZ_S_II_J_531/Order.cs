/*
 * Imports a batch of shop orders into the accounting database as vouchers and returns a per-order
 * status list as an XML string. ImportOrder branches on the shop's softordertype. The value "1"
 * writes to DlyNdxOrder, bakdlyorder and BakDlyOrderDetail; any other value hands the whole batch
 * to InsertOrderChuKuDan_FZ, which writes the same shape into DlyNdx, BakDly and BakDlyDetaiL.
 * Both paths skip orders whose prefixed number already exists and resolve customer, employee and
 * warehouse IDs, falling back to shop defaults. They then insert a header, read back its Vchcode,
 * and insert a line row and a size/color detail row per item, recording each item through
 * RaldalinTableLogic. Each order runs in its own transaction, so a failure rolls back only that
 * order while the batch continues.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_531
{
    /// <summary>
    /// Order importer for this software variant. It overrides ImportOrder and calls the inherited
    /// SubOrderCommentLength, GetColorID and GetSizeID. It keeps no fields, so all state lives in
    /// the locals of each call and nothing carries over between batches.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// Returns XML listing every order in pq with a status code. Status 1 means the order was
        /// written or already existed. Status 5 means the header insert, its Vchcode readback or an
        /// exception failed. Status 6 means the order has no items, and 2 means at least one item
        /// failed. Later steps can overwrite 5 with 6 or 2. source is prefixed to OrderID to form
        /// the voucher Number, so identical OrderIDs under different source prefixes give different
        /// Numbers.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<Raldalin.Models.Model.OrderInfo> pq, Raldalin.Models.Model.ShopInfo si, string source)
        {
            // With this fallback callers can pass null. The same db object is then used for every
            // parameter, query and transaction below, so parameters added here belong to whatever
            // statement runs next on it.
            if (db == null)
                db = DatabaseContext.GetSoftDB();


            // Only the exact string "1" takes the order-voucher path. Any other value, including
            // null or empty, goes to InsertOrderChuKuDan_FZ at the end.
            if (si.softordertype == "1")
            {
                int count = 0;
                string insertsuccess = "";
                // Output templates: each order appends one Order element built from classstr, and
                // all elements are wrapped in the Orders root at the end. Example: OrderId 1001
                // with status 1 gives <Order><OrderId>1001</OrderId><Status>1</Status></Order>.
                string xmlstr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string classstr = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder sb = new StringBuilder();

                // The voucher type is resolved once per batch from the shop. It is reused in the
                // duplicate check and in every header and line insert, so all orders in one call
                // share it.
                string vchtype = ECSyncFactory.GetConfig().GetVchType(si);

                // Each order is handled on its own, with its own try block, transaction and
                // status. A failure in one order leaves earlier committed orders in place, and the
                // loop moves on to the next.
                foreach (OrderInfo oi in pq)
                {

                    // statu starts at 1 and is overwritten only on failure, so an order that
                    // already exists also reports 1. intransaction tells the catch block whether a
                    // rollback is still owed.
                    string statu = "1";
                    bool intransaction = false;
                    try
                    {

                        // Counts failed items and failed steps of this order only. Any value above
                        // zero after the item loop rolls the whole order back with status 2.
                        int errorflag = 0;
                        // Duplicate check: the voucher Number is source plus OrderID, matched
                        // together with the voucher type. Example: source "TB" and OrderID "1001"
                        // give "TB1001". The check runs before the transaction starts, which
                        // begins only once the order is known to be new.
                        db.AddInParam("Number", source + oi.OrderID);
                        db.AddInParam("VchType", vchtype);
                        DataTable dtOrder = db.GetDataTable("select Number from DlyNdxOrder where Number=@Number and VchType=@VchType");
                        // A null table and an empty table both count as not found, so the order is
                        // inserted. Otherwise the else branch only records the order and leaves
                        // its status at 1.
                        if (dtOrder == null || dtOrder.Rows.Count == 0)
                        {
                            bool isrollback = false;
                            // Everything from here to the commit or rollback runs in one
                            // transaction, so the header, line and detail rows of this order are
                            // kept or undone together. intransaction is set right after
                            // BeginTransaction so that an exception from any later step is rolled
                            // back in the catch.
                            db.BeginTransaction();
                            intransaction = true;

                            // The current period is read inside the transaction and written to
                            // every line row. The header insert itself uses a literal 1 for
                            // period.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);

                            // btypeid, etypeid and ktypeid all follow one rule. If the order's
                            // code is empty, the shop default is used. Otherwise the code is
                            // looked up on db, and the shop default is used again when the lookup
                            // returns null. Example: MemberCode "M01" with no matching record
                            // gives si.BtypeID.
                            string btypeid = "";
                            //供应商ID
                            if (ValidationHelper.IsNullOrEmpty(oi.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo mbtypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, oi.MemberCode.ToString());
                                if (mbtypeinfo == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = mbtypeinfo.BtypeID;
                                }
                            }

                            string etypeid = "";
                            //职员ID
                            if (ValidationHelper.IsNullOrEmpty(oi.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, oi.Employee.ToString());
                                if (einfo == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = einfo.EtypeID;
                                }
                            }
                            //仓库ID
                            string ktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(oi.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, oi.KUserCode.ToString());
                                if (kinfo == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = kinfo.KtypeID;
                                }
                            }

                            // Header parameters. Date is the order's creation date as yyyy-MM-dd,
                            // while ToDate below is the current date in the same format. Summary
                            // is BuyerMemo passed through SubOrderCommentLength with a limit of
                            // 250.
                            db.AddInParam("Number", source + oi.OrderID);
                            db.AddInParam("Date", oi.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("VchType", vchtype);
                            db.AddInParam("Summary", SubOrderCommentLength(oi.BuyerMemo, 250));

                            // The Comment column starts from this fixed prefix. One labelled
                            // segment is added for each shop flag set to exactly "1", in the order
                            // below, each ending with a space. Example: with only orderno and
                            // shouhuoren set, OrderID 1001 and AddName ABC give the prefix
                            // followed by 订单号：1001 and 收货人：ABC.
                            string commentstyle = "gallelia:";

                            if (si.orderno == "1")
                            {
                                commentstyle =commentstyle+ "订单号：" + oi.OrderID + " ";
                            }
							if (si.shouhuoren == "1")
							{
								commentstyle =commentstyle+ "收货人：" + oi.AddName + " ";
							}

                            if (si.shouhuorenmobile == "1")
                            {
                                commentstyle =commentstyle+ "手机：" + oi.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                commentstyle =commentstyle+ "电话：" + oi.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                commentstyle =commentstyle+ "收货地址：" + oi.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                // The delivery segment joins DlyName and DeliveryTime with nothing
                                // between them. InsertOrderChuKuDan_FZ uses DlyName alone here.
                                commentstyle =commentstyle+ "配送方式：" + oi.DlyName + oi.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                commentstyle =commentstyle+ "物流配送费：" + oi.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                commentstyle =commentstyle+ "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                commentstyle =commentstyle+ "经手人：" + oi.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                commentstyle =commentstyle+ "运单号：" + oi.TravelNo + " ";
                            }
                            // The payment-name segment exists only on this order-voucher path.
                            if (si.payname == "1")
                            {
                                commentstyle =commentstyle+ "付款方式：" + oi.PayName + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(commentstyle))
                            {
                                commentstyle = "网店销售订货单:给【" + oi.AddName + "】,【电话：" + oi.AddMobile + " " + oi.AddTel + "】,配送方式：" + oi.DlyName + ",物流配送费：" + oi.DlyFee;
                            }

                            // Truncation happens before the marker below is appended. The final
                            // Comment can therefore be longer than 250 by the length of the
                            // bracketed marker.
                            commentstyle = SubOrderCommentLength(commentstyle, 250);

                            // When BuyerMemo contains 积分换购, that same text in 【】 brackets is
                            // appended after truncation, so the marker survives even when the
                            // comment was cut.
                            if (oi.BuyerMemo.Contains("积分换购"))
                            {
                                commentstyle += "【积分换购】";
                            }
                            db.AddInParam("Comment", commentstyle);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            db.AddInParam("ktypeid2", "");
                            // Fixed header values: ifcheck 0, checke and inputno both the resolved
                            // employee, SiteId 0, a constant BranchId, IfAudit "2", and empty
                            // ktypeid2, account and BranchId2.
                            db.AddInParam("ifcheck", 0);
                            db.AddInParam("checke", etypeid);
                            db.AddInParam("account", "");
                            db.AddInParam("inputno", etypeid);
                            db.AddInParam("ToDate", System.DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("SiteId", 0);
                            db.AddInParam("BranchId", "0000100001");
                            db.AddInParam("BranchId2", "");
                            db.AddInParam("IfAudit", "2");



                            // Header insert into DlyNdxOrder. period and billtype are literals in
                            // the VALUES list (1 and 2) rather than parameters; every other column
                            // is bound from the parameters added above.
                            string sql = @"INSERT INTO [DlyNdxOrder] 
	                                                                     (	 
	                                                                     [Date],
	                                                                     number,
	                                                                     VchType,
	                                                                     summary,
	                                                                     Comment,
	                                                                     btypeid,
	                                                                     etypeid,
	                                                                     ktypeid,
	                                                                     ktypeid2,
	                                                                     ifcheck,
	                                                                     checke,
	                                                                     period,
	                                                                     account,
  	                                                                     inputno,	 
                                                                         ToDate,
	                                                                     SiteId,
                                                                         billtype,
                                                                         BranchId,
                                                                         BranchId2,IfAudit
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
	                                                                     1,
	                                                                     @account,	
	                                                                     @inputno,	 
                                                                         @ToDate,
	                                                                     @Siteid,
                                                                         2,
                                                                         @BranchId,
                                                                         @BranchId2,@IfAudit
                                                                    )";
                            // ExecSQL reports failure by returning false. That sets status 5 and a
                            // rollback, and no lines are attempted for this order.
                            bool b = db.ExecSQL(sql);
                            if (!b)
                            {
                                statu = "5";
                                isrollback = true;
                            }
                            else
                            {
                                // Reads back the code of the voucher just created, filtering on
                                // the same Number and VchType and taking the highest Vchcode.
                                // Since the duplicate check found no row with this Number before
                                // the insert, the match is expected to be the new row. Every line
                                // row below is linked to the header through this value.
                                string vchcode = "";
                                db.AddInParam("number", source + oi.OrderID);
                                db.AddInParam("VchType", vchtype);
                                DataTable dtVchcode = db.GetDataTable("select top 1 Vchcode from DlyNdxOrder where number=@number and VchType=@VchType order by Vchcode desc");
                                // When no row comes back, status 5 and a rollback are set, but
                                // execution still reaches the item check with vchcode empty. Any
                                // rows written below are undone by the rollback, and status may be
                                // overwritten to 6 or 2.
                                if (dtVchcode == null || dtVchcode.Rows.Count == 0)
                                {
                                    statu = "5";
                                    isrollback = true;
                                }
                                else
                                {
                                    vchcode = dtVchcode.Rows[0]["Vchcode"].ToString();
                                }

                                // An order with a null or empty item list gets status 6 and is
                                // rolled back, so no header is left without lines.
                                List<Raldalin.Models.Model.OrderItemInfo> otilist = oi.OrderItems;
                                if (otilist == null || otilist.Count == 0)
                                {
                                    statu = "6";
                                    isrollback = true;
                                }
                                else
                                {
                                    // Collects catalog-missing product numbers, comma separated,
                                    // for example "A1" and then "A1,B2". After the loop it feeds
                                    // the not-imported record.
                                    string pnotlist = "";

                                    // For each item: find the product, work out color and size,
                                    // insert the line row, read back its DlyOrder, insert the
                                    // detail row, then record the item. Each failing step adds to
                                    // errorflag. Every step except the DlyOrder readback also
                                    // skips the rest of that item. The loop keeps going after
                                    // failures, so all missing products end up listed.
                                    foreach (OrderItemInfo oii in otilist)
                                    {
                                        string ptypeid = "";
                                        // Color and size stay "1" unless the product number
                                        // carries both parts and the product's CSPZ setting asks
                                        // for them.
                                        string colorid = "1";
                                        string sizeid = "1";
                                        // ProductNo is split on '~': the first part is the catalog
                                        // code used for the lookup, the second a color code and
                                        // the third a size code. Example: "A001~R~XL" looks up
                                        // A001 and gives pnum of length 3, while plain "A001"
                                        // gives length 1.
                                        ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, (oii.Goods.ProductNo).Split('~')[0]);
                                        string[] pnum = (oii.Goods.ProductNo).Split('~');
                                        if (pi == null)
                                        {
                                            // A missing product counts as an error and is skipped
                                            // without inserting anything. Its full ProductNo, not
                                            // just the catalog part, goes into pnotlist.
                                            errorflag++;
                                            pnotlist += (pnotlist.Trim().Length == 0 ? oii.Goods.ProductNo : "," + oii.Goods.ProductNo);
                                            continue;
                                        }

                                        string[] scArr = (oii.Goods.Props ?? "").Split(';');
                                        // Color and size lookups need both non-empty Props and at
                                        // least three '~' parts; otherwise both stay "1". This
                                        // guard also keeps pnum[1] and pnum[2] in range for the
                                        // switch below.
                                        if (ValidationHelper.IsNullOrEmpty(oii.Goods.Props) || pnum.Length < 3)
                                        {
                                            colorid = "1";
                                            sizeid = "1";
                                        }
                                        else
                                        {
                                            string cspz = pi.CSPZ;
                                            // CSPZ chooses which parts are looked up. "0" looks up
                                            // both color and size, "1" color only, "2" size only,
                                            // and "3" or any other value neither. Example:
                                            // "A001~R~XL" with CSPZ "1" gives the color ID for R
                                            // and size "1".
                                            switch (cspz)
                                            {
                                                case "0":
                                                    colorid = GetColorID(db, pnum[1].ToString());
                                                    sizeid = GetSizeID(db, pnum[2].ToString());
                                                    break;
                                                case "1":
                                                    colorid = GetColorID(db, pnum[1].ToString());
                                                    sizeid = "1";
                                                    break;
                                                case "2":
                                                    colorid = "1";
                                                    sizeid = GetSizeID(db, pnum[2].ToString());
                                                    break;
                                                case "3":
                                                    colorid = "1";
                                                    sizeid = "1";
                                                    break;
                                                default:
                                                    colorid = "1";
                                                    sizeid = "1";
                                                    break;
                                            }
                                        }

                                        // The line row uses ProductID from the catalog record. The
                                        // incoming GoodsID and ProductID go only to
                                        // InsertIntoSucOrders.
                                        ptypeid = pi.ProductID.ToString();

                                        // Line parameters. vchcode links the row to the header,
                                        // and discount is a fixed 100. Price, DiscountPrice and
                                        // CostPrice all take the item price, while CostTotal,
                                        // total and discounttotal take the item total.
                                        db.AddInParam("vchcode", vchcode);
                                        db.AddInParam("atypeid", "0000100001");
                                        db.AddInParam("btypeid", btypeid);
                                        db.AddInParam("etypeid", etypeid);
                                        db.AddInParam("ktypeid", ktypeid);
                                        db.AddInParam("ktypeid2", "");
                                        db.AddInParam("PtypeId", ptypeid);
                                        db.AddInParam("Qty", oii.Qty);
                                        db.AddInParam("discount", 100);
                                        db.AddInParam("DiscountPrice", oii.Price);
                                        db.AddInParam("CostTotal", oii.Total);
                                        db.AddInParam("CostPrice", oii.Price);
                                        db.AddInParam("Blockno", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("Price", oii.Price);
                                        db.AddInParam("total", oii.Total);
                                        db.AddInParam("Prodate", "");

                                        //价格
                                        decimal TaxPrice = new decimal(0);
                                        decimal TaxTotal = new decimal(0);
                                        // Tax rate resolution. The item's own Tax is used unless
                                        // it is empty, "0" or "0.00". In those cases the shop's
                                        // importordertax applies, and when that is also "0" or
                                        // empty the rate becomes "0". The rate is a percentage
                                        // held as a string.
                                        string tax = oii.Tax;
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

                                        // With a zero rate the tax-inclusive values equal the
                                        // plain ones; otherwise both are grossed up by the
                                        // percentage. Example: Price 100, Total 200 and tax "13"
                                        // give TaxPrice 113 and TaxTotal 226. decimal.Parse throws
                                        // on non-numeric text, which ends in the catch with status
                                        // 5 and a rollback.
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            TaxPrice = oii.Price;
                                            TaxTotal = oii.Total;
                                        }
                                        else
                                        {
                                            TaxPrice = oii.Price + oii.Price * decimal.Parse(tax) / 100;
                                            TaxTotal = oii.Total + (oii.Total) * decimal.Parse(tax) / 100;
                                        }
                                        // The same TaxTotal is bound under two names because the
                                        // line insert fills both the TaxTotal and tax_total
                                        // columns with it.
                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal);
                                        db.AddInParam("Tax_total", TaxTotal);

                                        db.AddInParam("Comment", "");
                                        db.AddInParam("date", oi.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("period", period);
                                        db.AddInParam("tax", tax);
                                        db.AddInParam("discounttotal", oii.Total);
                                        db.AddInParam("nCostMode", 0);
                                        db.AddInParam("vchtype", vchtype);

                                        db.AddInParam("unit", 0);// 对应UnitId 字段
                                        db.AddInParam("nOrderCode", 0);
                                        db.AddInParam("nOrderDlyCode", 0);
                                        db.AddInParam("isover", 0);
                                        db.AddInParam("iscomplement", 0);
                                        db.AddInParam("colorid", colorid);
                                        db.AddInParam("ifsupply", 0);
                                        db.AddInParam("bargainTotal", 0);
                                        db.AddInParam("convert", 0);




                                        // Line insert into bakdlyorder. BillType is the literal 2,
                                        // as in the header. The costmode column is filled from
                                        // @nCostMode, and the row repeats the header's vchcode,
                                        // period and vchtype.
                                        string sqlordetail = @"INSERT INTO  [bakdlyorder] 
	                                                                 ([vchcode],
	                                                                 [atypeId],
	                                                                 [btypeId],
	                                                                 [etypeId],
	                                                                 [ktypeId],
	                                                                 [PtypeId],
	                                                                 [Qty],
	                                                                 [discount],
	                                                                 [discountprice],
	                                                                 [costtotal],
	                                                                 [costPrice],
	                                                                 [price],
	                                                                 [total],
	                                                                 [TaxPrice],
	                                                                 [TaxTotal],
	                                                                 [comment],
	                                                                 [date],
	                                                                 [period],
	                                                                 [tax_total],
	                                                                 [tax],
	                                                                 [discounttotal],
	                                                                 [costmode],
	                                                                 [vchtype],
	                                                                 [unit],
                                                                     [isover],
                                                                     [colorid],
                                                                     ifsupply,
                                                                     bargainTotal,
                                                                     [convert],
                                                                      BillType --,usedtype
                                                                ) 
 
                                                                VALUES 
	                                                                (@vchcode,
	                                                                 @atypeId,
	                                                                 @btypeId,
	                                                                 @etypeId,
	                                                                 @ktypeId,
	                                                                 @PtypeId,
	                                                                 @Qty,
	                                                                 @discount,
	                                                                 @discountprice,
	                                                                 @costtotal,
	                                                                 @costprice,
	                                                                 @price,
	                                                                 @total,
	                                                                 @TaxPrice,
	                                                                 @TaxTotal,
	                                                                 @Comment,
	                                                                 @date,
	                                                                 @period,
	                                                                 @tax_total,
	                                                                 @tax,
	                                                                 @discounttotal,
	                                                                 @nCostMode,
	                                                                 @vchtype,
	                                                                 @unit,
                                                                     @isover,
                                                                     @colorid,
	                                                                 @ifsupply,
                                                                     @bargainTotal,
                                                                     @convert,
	                                                                 2--,@usedtype
                                                                )";

                                        // A failed line insert counts as an error and skips the
                                        // detail row and the success record for this item.
                                        bool bb = db.ExecSQL(sqlordetail);
                                        if (!bb)
                                        {
                                            errorflag++;
                                            continue;
                                        }


                                        // Reads back the new line's key as the highest DlyOrder
                                        // under this vchcode. This is expected to be the row just
                                        // inserted, because rows of this voucher are added one at
                                        // a time in this loop. If nothing comes back, the error is
                                        // counted but the detail insert still runs with an empty
                                        // key, and the order is rolled back afterwards.
                                        string dlyOrder = "";
                                        db.AddInParam("vchcode", vchcode);
                                        DataTable dtdlyOrder = db.GetDataTable("select top 1 DlyOrder from BakDlyOrder where vchcode=@vchcode order by DlyOrder desc");
                                        if (dtdlyOrder == null || dtdlyOrder.Rows.Count == 0)
                                        {
                                            errorflag++;
                                        }
                                        else
                                        {
                                            dlyOrder = dtdlyOrder.Rows[0]["DlyOrder"].ToString();
                                        }

                                        // The detail row ties size and color to the line through
                                        // dlyorder. toqty and costtotal are 0. discounttotal,
                                        // bargaintotal and total take the item total, and both tax
                                        // totals take TaxTotal.
                                        db.AddInParam("dlyorder", dlyOrder);
                                        db.AddInParam("sizeid", sizeid);
                                        db.AddInParam("colorid", colorid);
                                        db.AddInParam("qty", oii.Qty);
                                        db.AddInParam("toqty", 0);
                                        db.AddInParam("costtotal", 0);//成本价
                                        db.AddInParam("discounttotal", oii.Total);//折扣

                                        db.AddInParam("convert", 0);
                                        db.AddInParam("bargaintotal", oii.Total);
                                        db.AddInParam("tax_total", TaxTotal);
                                        db.AddInParam("taxtotal", TaxTotal);
                                        db.AddInParam("total", oii.Total);




                                        string sqldetail = "insert into BakDlyOrderDetail(dlyorder,sizeid,colorid,qty,toqty,costtotal,discounttotal,[convert],bargaintotal,tax_total,taxtotal,total)values(@dlyorder,@sizeid,@colorid,@qty,@toqty,@costtotal,@discounttotal,@convert,@bargaintotal,@tax_total,@taxtotal,@total)";
                                        bool b2 = db.ExecSQL(sqldetail);
                                        if (!b2)
                                        {
                                            errorflag++;
                                            continue;
                                        }




                                        // The item is recorded through InsertIntoSucOrders only
                                        // after its detail row succeeds. The record is keyed by
                                        // the prefixed Number, GoodsID, ProductID and the shop's
                                        // AppKey. count rises only if nothing in this order has
                                        // failed so far, and a false result is counted as an
                                        // error.
                                        if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + oi.OrderID, oii.Goods.GoodsID.ToString(), oii.Goods.ProductID.ToString(), si.AppKey))
                                        {
                                            if (errorflag == 0)
                                                count++;
                                            continue;
                                        }
                                        
                                        errorflag++;

                                    }



                                    // Any counted error fails the whole order with status 2 and a
                                    // rollback. When products were missing, InsertIntoNotSucOrders
                                    // writes a record naming all of them, using the bare OrderID
                                    // and the creation time; this call is given no db argument.
                                    if (errorflag > 0)
                                    {
                                        statu = "2";
                                        isrollback = true;
                                        if (pnotlist.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(oi.OrderID, "", "", si.AppKey, "商品编码为：" + pnotlist + "的商品在管家婆软件里不存在", oi.CreateTime.ToString());
                                    }
                                }
                            }

                            // The transaction is either committed or rolled back, depending on
                            // every failure flagged above. An exception thrown before this point
                            // skips both calls, and the catch rolls back instead.
                            if (isrollback)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            // Cleared once the transaction is finished, so the catch cannot roll
                            // back a second time. The OrderID is then added to insertsuccess
                            // whether the order was committed or rolled back.
                            intransaction = false;
                            insertsuccess = insertsuccess + oi.OrderID + ",";

                        }
                        else
                        {
                            // An order already stored with this Number and VchType is left
                            // untouched and keeps status 1.
                            insertsuccess = insertsuccess + oi.OrderID + ",";

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in this order is logged by its message only and sets
                        // status 5. If a transaction was open, it is rolled back. The loop then
                        // continues with the next order.
                        ILog log = LogHelper.GetLogger();

                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);

                        statu = "5";
                        if (intransaction)
                            db.RollbackTransaction();
                    }
                    // Every order adds exactly one element whatever happened, so the output lists
                    // orders in input order. OrderID and status are inserted into the template as
                    // they are.
                    sb.AppendFormat(classstr, oi.OrderID, statu);
                }
                // An empty pq gives an Orders root with no children.
                return string.Format(xmlstr, sb.ToString());







            }
            else
            {


                // Non-"1" order types are delegated entirely. That method repeats the null-db
                // fallback and returns the same XML shape.
                return InsertOrderChuKuDan_FZ(db, pq, si, source);
            }



        }


        /// <summary>
        /// Same per-order flow, statuses and rollback rules as the order-voucher branch, but
        /// writing to DlyNdx, BakDly and BakDlyDetaiL. Differences: the header also stores
        /// order-level quantity, final fee, preferential amount, and draft and flag columns. The
        /// comment has no payment segment, and its delivery segment omits DeliveryTime. Detail rows
        /// carry SaleMoney and JoinCostTotal instead of toqty.
        /// </summary>
        protected string InsertOrderChuKuDan_FZ(IDataBase db, List<Raldalin.Models.Model.OrderInfo> pq, Raldalin.Models.Model.ShopInfo si, string source)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            int count = 0;
            string insertsuccess = "";
            string xmlstr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string classstr = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder sb = new StringBuilder();

            string vchtype = ECSyncFactory.GetConfig().GetVchType(si);

            foreach (OrderInfo oi in pq)
            {

                string statu = "1";
                bool intransaction = false;
                try
                {

                    int errorflag = 0;
                    db.AddInParam("Number", source + oi.OrderID);
                    db.AddInParam("VchType", vchtype);
                    // The duplicate check runs against DlyNdx instead of DlyNdxOrder, so a row
                    // with this Number in DlyNdxOrder does not block the insert here.
                    DataTable dtOrder = db.GetDataTable("select Number from DlyNdx where Number=@Number and VchType=@VchType");
                    if (dtOrder == null || dtOrder.Rows.Count == 0)
                    {
                        bool isrollback = false;
                        db.BeginTransaction();
                        intransaction = true;

                        // The period is read inside the transaction and written to every line row,
                        // while the header gets the literal 1.
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);

                        // Customer, employee and warehouse resolution matches ImportOrder. The
                        // order's code is looked up first, and the shop default is used when the
                        // code is empty or not found.
                        string btypeid = "";
                        //供应商ID
                        if (ValidationHelper.IsNullOrEmpty(oi.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo mbtypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, oi.MemberCode.ToString());
                            if (mbtypeinfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = mbtypeinfo.BtypeID;
                            }
                        }

                        string etypeid = "";
                        //职员ID
                        if (ValidationHelper.IsNullOrEmpty(oi.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, oi.Employee.ToString());
                            if (einfo == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = einfo.EtypeID;
                            }
                        }
                        //仓库ID
                        string ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(oi.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, oi.KUserCode.ToString());
                            if (kinfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = kinfo.KtypeID;
                            }
                        }

                        db.AddInParam("Number", source + oi.OrderID);
                        db.AddInParam("Date", oi.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("VchType", vchtype);
                        db.AddInParam("Summary", SubOrderCommentLength(oi.BuyerMemo, 250));

                        // Comment assembly matches ImportOrder, except that the delivery segment
                        // has DlyName alone and there is no payment-name segment.
                        string commentstyle = "gallelia:";

                        if (si.orderno == "1")
                        {
                            commentstyle =commentstyle+ "订单号：" + oi.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            commentstyle =commentstyle+ "收货人：" + oi.AddName + " ";
                        }

                        if (si.shouhuorenmobile == "1")
                        {
                            commentstyle =commentstyle+ "手机：" + oi.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            commentstyle =commentstyle+ "电话：" + oi.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            commentstyle =commentstyle+ "收货地址：" + oi.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            commentstyle =commentstyle+ "配送方式：" + oi.DlyName + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            commentstyle =commentstyle+ "物流配送费：" + oi.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            commentstyle =commentstyle+ "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            commentstyle =commentstyle+ "经手人：" + oi.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            commentstyle =commentstyle+ "运单号：" + oi.TravelNo + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(commentstyle))
                        {
                            commentstyle = "网店销售订货单:给【" + oi.AddName + "】,【电话：" + oi.AddMobile + " " + oi.AddTel + "】,配送方式：" + oi.DlyName + ",物流配送费：" + oi.DlyFee;
                        }

                        // As in ImportOrder, the 250 limit applies before the bracketed marker is
                        // appended.
                        commentstyle = SubOrderCommentLength(commentstyle, 250);

                        if (oi.BuyerMemo.Contains("积分换购"))
                        {
                            commentstyle += "【积分换购】";
                        }
                        db.AddInParam("Comment", commentstyle);
                        db.AddInParam("btypeid", btypeid);
                        db.AddInParam("etypeid", etypeid);
                        db.AddInParam("ktypeid", ktypeid);
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ifcheck", 0);
                        db.AddInParam("checke", etypeid);
                        db.AddInParam("account", "");
                        db.AddInParam("inputno", etypeid);
                        db.AddInParam("SiteId", 0);
                        db.AddInParam("BranchId", "0000100001");
                        db.AddInParam("BranchId2", "");

                        // Header fields set only on this path: Draft 1 and RedWord "F". Qty comes
                        // from ItemsQty, Total from FinalFee, and Preferential is PmtFee plus
                        // CouponFaceValue, so 5 and 10 give 15. VipDiscount and ZdDiscount are
                        // 100, IfOut and SkipFlag false, and LimitTime is the current date.
                        db.AddInParam("Draft", 1);
                        db.AddInParam("RedWord", "F");
                        db.AddInParam("Qty", oi.ItemsQty);
                        db.AddInParam("Total", oi.FinalFee);
                        db.AddInParam("Preferential", oi.PmtFee+oi.CouponFaceValue);
                        db.AddInParam("VipDiscount", 100);
                        db.AddInParam("IfOut",false);
                        db.AddInParam("LimitTime", System.DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("SkipFlag", false);
                        db.AddInParam("ZdDiscount", 100);

                        // Header insert into DlyNdx. Besides period 1 and billtype 2, the columns
                        // BarterType, CheckAndAccept, DlyVchcode and Flag are literal zeros.
                        string sql = @"INSERT INTO [DlyNdx] 
	                                                                     (	 
	                                                                     [Date],
	                                                                     number,
	                                                                     VchType,
	                                                                     summary,
	                                                                     Comment,
	                                                                     btypeid,
	                                                                     etypeid,
	                                                                     ktypeid,
	                                                                     ktypeid2,
	                                                                     ifcheck,
	                                                                     checke,
	                                                                     period,
	                                                                     account,
  	                                                                     inputno,	 
	                                                                     SiteId,
                                                                         billtype,
                                                                         BranchId,
                                                                         BranchId2,RedWord,Qty,Total,VipDiscount,BarterType,CheckAndAccept,IfOut,LimitTime,DlyVchcode,Flag,SkipFlag,Draft,ZdDiscount,Preferential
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
	                                                                     1,
	                                                                     @account,	
	                                                                     @inputno,	 
	                                                                     @Siteid,
                                                                         2,
                                                                         @BranchId,
                                                                         @BranchId2,@RedWord,@Qty,@Total,@VipDiscount,0,0,@IfOut,@LimitTime,0,0,@SkipFlag,@Draft,@ZdDiscount,@Preferential)";
                        // A false return fails the order with status 5 and a rollback before any
                        // line is written.
                        bool b = db.ExecSQL(sql);
                        if (!b)
                        {
                            statu = "5";
                            isrollback = true;
                        }
                        else
                        {
                            string vchcode = "";
                            db.AddInParam("number", source + oi.OrderID);
                            db.AddInParam("VchType", vchtype);
                            // Vchcode readback as in ImportOrder, here from DlyNdx. A missing row
                            // sets status 5 and a rollback, but the item loop still runs.
                            DataTable dtVchcode = db.GetDataTable("select top 1 Vchcode from DlyNdx where number=@number and VchType=@VchType order by Vchcode desc");
                            if (dtVchcode == null || dtVchcode.Rows.Count == 0)
                            {
                                statu = "5";
                                isrollback = true;
                            }
                            else
                            {
                                vchcode = dtVchcode.Rows[0]["Vchcode"].ToString();
                            }

                            List<Raldalin.Models.Model.OrderItemInfo> otilist = oi.OrderItems;
                            if (otilist == null || otilist.Count == 0)
                            {
                                statu = "6";
                                isrollback = true;
                            }
                            else
                            {
                                // TaxTotalAll adds each item's TaxTotal only after that item's
                                // detail row is written, so skipped or failed items are not
                                // included.
                                decimal TaxTotalAll = new decimal(0);
                                string pnotlist = "";

                                foreach (OrderItemInfo oii in otilist)
                                {
                                    string ptypeid = "";
                                    string colorid = "1";
                                    string sizeid = "1";
                                    // Product lookup and the color/size choice follow the same '~'
                                    // split, length guard and CSPZ rules as ImportOrder.
                                    ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, (oii.Goods.ProductNo).Split('~')[0]);
                                    string[] pnum = (oii.Goods.ProductNo).Split('~');
                                    if (pi == null)
                                    {
                                        errorflag++;
                                        pnotlist += (pnotlist.Trim().Length == 0 ? oii.Goods.ProductNo : "," + oii.Goods.ProductNo);
                                        continue;
                                    }

                                    string[] scArr = (oii.Goods.Props ?? "").Split(';');
                                    if (ValidationHelper.IsNullOrEmpty(oii.Goods.Props) || pnum.Length < 3)
                                    {
                                        colorid = "1";
                                        sizeid = "1";
                                    }
                                    else
                                    {
                                        string cspz = pi.CSPZ;
                                        switch (cspz)
                                        {
                                            case "0":
                                                colorid = GetColorID(db, pnum[1].ToString());
                                                sizeid = GetSizeID(db, pnum[2].ToString());
                                                break;
                                            case "1":
                                                colorid = GetColorID(db, pnum[1].ToString());
                                                sizeid = "1";
                                                break;
                                            case "2":
                                                colorid = "1";
                                                sizeid = GetSizeID(db, pnum[2].ToString());
                                                break;
                                            case "3":
                                                colorid = "1";
                                                sizeid = "1";
                                                break;
                                            default:
                                                colorid = "1";
                                                sizeid = "1";
                                                break;
                                        }
                                    }

                                    ptypeid = pi.ProductID.ToString();

                                    db.AddInParam("vchcode", vchcode);
                                    db.AddInParam("atypeid", "0000100001");
                                    db.AddInParam("btypeid", btypeid);
                                    db.AddInParam("etypeid", etypeid);
                                    db.AddInParam("ktypeid", ktypeid);
                                    db.AddInParam("ktypeid2", "");
                                    db.AddInParam("PtypeId", ptypeid);
                                    db.AddInParam("Qty", oii.Qty);
                                    db.AddInParam("discount", 100);
                                    db.AddInParam("DiscountPrice", oii.Price);
                                    db.AddInParam("CostTotal", oii.Total);
                                    db.AddInParam("CostPrice", oii.Price);

                                    db.AddInParam("Price", oii.Price);
                                    db.AddInParam("total", oii.Total);

                                    //价格
                                    decimal TaxPrice = new decimal(0);
                                    decimal TaxTotal = new decimal(0);
                                    // Same tax rate fallback and gross-up as ImportOrder: the
                                    // item's Tax, else the shop's importordertax, else 0. Example:
                                    // Price 50 with rate "10" gives TaxPrice 55.
                                    string tax = oii.Tax;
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
                                        TaxPrice = oii.Price;
                                        TaxTotal = oii.Total;
                                    }
                                    else
                                    {
                                        TaxPrice = oii.Price + oii.Price * decimal.Parse(tax) / 100;
                                        TaxTotal = oii.Total + (oii.Total) * decimal.Parse(tax) / 100;
                                    }
                                    db.AddInParam("TaxPrice", TaxPrice);
                                    db.AddInParam("TaxTotal", TaxTotal);
                                    db.AddInParam("Tax_total", TaxTotal);

                                    db.AddInParam("Comment", "");
                                    db.AddInParam("date", oi.CreateTime.ToString("yyyy-MM-dd"));
                                    db.AddInParam("period", period);
                                    db.AddInParam("tax", tax);
                                    db.AddInParam("discounttotal", oii.Total);
                                    db.AddInParam("CostMode", 0);
                                    db.AddInParam("vchtype", vchtype);

                                    db.AddInParam("unit", 0);// 对应UnitId 字段

                                    db.AddInParam("colorid", colorid);
                                    db.AddInParam("ifsupply", 0);
                                    db.AddInParam("nOrderCode", 0);
                                    db.AddInParam("nOrderDlyCode", 0);
                                    db.AddInParam("iscomplement", 0);
                                    db.AddInParam("colorid", colorid);
                                    db.AddInParam("bargainTotal", oii.Total);
                                    db.AddInParam("convert", 0);
                                    db.AddInParam("nCostMode", 0);




                                    // Line insert into BakDly with BillType as the literal 2.
                                    // Unlike the bakdlyorder row, it has no isover column, and
                                    // costmode is read from @nCostMode.
                                    string sqlordetail = @"INSERT INTO  [BakDly] 
	                                                                 ([vchcode],
	                                                                 [atypeId],
	                                                                 [btypeId],
	                                                                 [etypeId],
	                                                                 [ktypeId],
	                                                                 [PtypeId],
	                                                                 [Qty],
	                                                                 [discount],
	                                                                 [discountprice],
	                                                                 [costtotal],
	                                                                 [costPrice],
	                                                                 [price],
	                                                                 [total],
	                                                                 [TaxPrice],
	                                                                 [TaxTotal],
	                                                                 [comment],
	                                                                 [date],
	                                                                 [period],
	                                                                 [tax_total],
	                                                                 [tax],
	                                                                 [discounttotal],
	                                                                 [costmode],
	                                                                 [vchtype],
	                                                                 [unit],
                                                                   
                                                                     [colorid],
                                                                     ifsupply,
                                                                     bargainTotal,
                                                                     [convert],
                                                                      BillType--,usedtype
                                                                ) 
 
                                                                VALUES 
	                                                                (@vchcode,
	                                                                 @atypeId,
	                                                                 @btypeId,
	                                                                 @etypeId,
	                                                                 @ktypeId,
	                                                                 @PtypeId,
	                                                                 @Qty,
	                                                                 @discount,
	                                                                 @discountprice,
	                                                                 @costtotal,
	                                                                 @costprice,
	                                                                 @price,
	                                                                 @total,
	                                                                 @TaxPrice,
	                                                                 @TaxTotal,
	                                                                 @Comment,
	                                                                 @date,
	                                                                 @period,
	                                                                 @tax_total,
	                                                                 @tax,
	                                                                 @discounttotal,
	                                                                 @nCostMode,
	                                                                 @vchtype,
	                                                                 @unit,
                                                                   
                                                                     @colorid,
	                                                                 @ifsupply,
                                                                     @bargainTotal,
                                                                     @convert,
	                                                                 2--,@usedtype
                                                                )";

                                    // A failed line insert skips the detail row, the tax sum and
                                    // the success record for this item.
                                    bool bb = db.ExecSQL(sqlordetail);
                                    if (!bb)
                                    {
                                        errorflag++;
                                        continue;
                                    }
                             


                                    string dlyOrder = "";
                                    db.AddInParam("vchcode", vchcode);
                                    // The new line's DlyOrder is read back from bakdly by vchcode.
                                    // An empty result counts an error, but the detail insert still
                                    // runs with an empty key.
                                    DataTable dtdlyOrder = db.GetDataTable("select top 1 DlyOrder from bakdly  where vchcode=@vchcode order by DlyOrder desc");
                                    if (dtdlyOrder == null || dtdlyOrder.Rows.Count == 0)
                                    {
                                        errorflag++;
                                    }
                                    else
                                    {
                                        dlyOrder = dtdlyOrder.Rows[0]["DlyOrder"].ToString();
                                    }

                                    db.AddInParam("dlyorder", dlyOrder);
                                    db.AddInParam("sizeid", sizeid);
                                    db.AddInParam("colorid", colorid);
                                    db.AddInParam("qty", oii.Qty);
                                  
                                    db.AddInParam("costtotal", 0);//成本价
                                    db.AddInParam("discounttotal", oii.Total);//折扣

                                    db.AddInParam("convert", 0);
                                    db.AddInParam("bargaintotal", oii.Total);
                                    db.AddInParam("tax_total", TaxTotal);
                                    db.AddInParam("taxtotal", TaxTotal);
                                    db.AddInParam("total", oii.Total);
                                    // This detail row also stores SaleMoney as the item total and
                                    // JoinCostTotal as 0, and it has no toqty column.
                                    db.AddInParam("SaleMoney", oii.Total);
                                    db.AddInParam("JoinCostTotal", 0);

                                    string sqldetail = @"INSERT INTO [BakDlyDetaiL]
           ([DlyOrder]
           ,[SizeId]
           ,[ColorID]
           ,[Qty]
           ,[CostTotal]
           ,[Total]
           ,[TaxTotal]
           ,[Tax_Total]
           ,[BargainTotal]
           ,[Convert]
           ,[DiscountTotal]
           ,[SaleMoney]
           ,[JoinCostTotal])
values(
    @dlyorder,@sizeid,@colorid,@qty,@costtotal,@total,@taxtotal,@tax_total,@bargaintotal,@convert,@discounttotal,@SaleMoney,@JoinCostTotal
)";
                                    bool b2 = db.ExecSQL(sqldetail);
                                    if (!b2)
                                    {
                                        errorflag++;
                                        continue;
                                    }

                                    TaxTotalAll += TaxTotal;



                                    // Success recording and the count rule match ImportOrder:
                                    // count rises only while the order has no errors, and a false
                                    // result is counted as an error.
                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + oi.OrderID, oii.Goods.GoodsID.ToString(), oii.Goods.ProductID.ToString(), si.AppKey))
                                    {
                                        if (errorflag == 0)
                                            count++;
                                        continue;
                                    }
                                    
                                    errorflag++;

                                }



                                // Same failure handling as ImportOrder: status 2, a rollback, and
                                // a not-imported record listing the missing product numbers.
                                if (errorflag > 0)
                                {
                                    statu = "2";
                                    isrollback = true;
                                    if (pnotlist.Trim().Length > 0)
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(oi.OrderID, "", "", si.AppKey, "商品编码为：" + pnotlist + "的商品在管家婆软件里不存在", oi.CreateTime.ToString());
                                }
                            }
                        }

                        // Commit happens only if nothing flagged a rollback. An exception jumps to
                        // the catch, which rolls back the open transaction.
                        if (isrollback)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        // Cleared after the commit or rollback so that the catch cannot roll back
                        // a second time.
                        intransaction = false;
                        insertsuccess = insertsuccess + oi.OrderID + ",";

                    }
                    else
                    {
                        // An existing DlyNdx voucher with this Number and VchType is left
                        // untouched, and the order reports status 1.
                        insertsuccess = insertsuccess + oi.OrderID + ",";

                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged by message, set status 5 and roll back an open
                    // transaction. The loop then moves on to the next order.
                    ILog log = LogHelper.GetLogger();

                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);

                    statu = "5";
                    if (intransaction)
                        db.RollbackTransaction();
                }
                // One element per order, in input order, whatever the outcome.
                sb.AppendFormat(classstr, oi.OrderID, statu);
            }
            // Same XML shape as ImportOrder. An empty pq gives an Orders root with no children.
            return string.Format(xmlstr, sb.ToString());



        }

    }
}
