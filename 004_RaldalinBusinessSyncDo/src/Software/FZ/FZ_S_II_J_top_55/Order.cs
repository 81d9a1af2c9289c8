/*
 * Writes a batch of shop orders into voucher tables and builds an XML reply with one Order element
 * and status code per processed order. ImportOrder picks the route from the shop setting
 * softordertype. A value of "1" writes order documents into DlyNdxOrder, bakdlyorder and
 * BakDlyOrderDetail; any other value hands the list to InsertOrderChuKuDan_FZ, which writes
 * DlyNdx, BakDly and BakDlyDetaiL. Both loops send orders whose OrderType renders as "rede" to
 * InsertOrderZengSongDan_FZ, which writes a type 139 voucher and returns its own fragment. Each
 * new order gets its own transaction: the header is inserted, its generated key is read back, each
 * item adds a line and a detail row, and any counted failure rolls the whole order back.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.BsCode;
using System.Text;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_55
{
    /// <summary>
    /// Inherits from FZ_S_II_J_top_541.Order. InterruptOrders, SubOrderCommentLength, GetColorID,
    /// GetSizeID and GetComment are used here but come from the base class. ImportOrder and
    /// InsertOrderZengSongDan_FZ replace base members, so callers holding the base type reach these
    /// versions.
    /// </summary>
    public class Order : FZ_S_II_J_top_541.Order
    {
        /// <summary>
        /// 导入订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // A null handle is replaced by DatabaseContext.GetSoftDB(). That one handle then
            // carries every lookup, insert and transaction call for the batch, and it is passed to
            // the gift-voucher and outbound routes. Parameters are always set with AddInParam on
            // this shared handle right before the statement that uses them, so the order of
            // AddInParam calls and statements below has to be kept together when editing.
            if (db == null) db = DatabaseContext.GetSoftDB();
            // Only the exact string "1" selects the order-document route in this branch. Any other
            // value, including null or empty, falls to the else branch and goes through
            // InsertOrderChuKuDan_FZ. That method filters the list and builds the whole reply
            // itself, so this method then adds nothing.
            if (si.softordertype == "1")
            {
                int inforder = 0;
                string orderids = "";
                //创建自定义报文
                string strout = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                // Per-order fragment template: {0} is the raw OrderID without the source prefix,
                // and {1} is the status tag. For example, order 1001 with tag "2" produces
                // <Order><OrderId>1001</OrderId><Status>2</Status></Order>.
                string responsexml = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                System.Text.StringBuilder stroutxml = new System.Text.StringBuilder();
                // The voucher type is resolved once for the batch from the shop settings. The same
                // value is used by the duplicate check, the header insert, the Vchcode read-back
                // and each line row. This keeps all four agreeing for every order in the batch.
                string vchtype = ECSyncFactory.GetConfig().GetVchType(si);
                // The list returned by InterruptOrders replaces pq. Only orders in that returned
                // list are written and reported in the reply. The call happens once, before any
                // database work for the batch begins.
                pq = this.InterruptOrders(pq);
                foreach (OrderInfo objOrderInfo in pq)
                {
                    // Gift orders are handled entirely by InsertOrderZengSongDan_FZ, which returns
                    // a finished Order fragment. The continue skips the status append at the
                    // bottom of the loop, so such an order is not reported twice. This test sits
                    // outside the try block, so an exception here is not caught by this loop's
                    // handler.
                    if (objOrderInfo.OrderType.ToString() == "rede")
                    {
                        stroutxml.Append(InsertOrderZengSongDan_FZ(db, objOrderInfo, si, source));
                        continue;
                    }
                    // Status codes used below: "1" for written or already present, "5" for a
                    // header failure or any caught exception, "6" for an order with no items, and
                    // "2" when one or more item steps failed. Every code except "1" ends in a
                    // rollback of that order's transaction.
                    string tag = "1";
                    // Tells the catch block whether a transaction is open. It is set true right
                    // after BeginTransaction and cleared just before the commit or rollback. An
                    // exception raised by those final calls is therefore not followed by a second
                    // rollback.
                    bool intrans = false;
                    try
                    {
                        // Counts item-level failures for this order: missing products, failed line
                        // or detail inserts, a missing DlyOrder read-back and a failed success
                        // record. Any count above zero at the end turns the order into a rollback
                        // with tag "2", even when other items were written.
                        int ii = 0;
                        
                        // The stored voucher number is source followed by OrderID. For example,
                        // source "S" and order "1001" give "S1001". The check uses that number
                        // together with vchtype, so the same OrderID under another source or
                        // voucher type counts as new.
                        db.AddInParam("Number", (source + objOrderInfo.OrderID));
                        db.AddInParam("VchType", vchtype);
                        DataTable dtnumber = db.GetDataTable("select Number from DlyNdxOrder where Number=@Number and VchType=@VchType");
                        // An existing voucher is left untouched. No transaction is opened, the tag
                        // stays "1" and the order is still reported as a success. This check runs
                        // before BeginTransaction, so it is not part of the transaction that
                        // follows.
                        if (dtnumber == null || dtnumber.Rows.Count == 0)
                        {
                            bool isok = false;
                            // Everything from here until the commit or rollback belongs to this
                            // one order. This covers the header, all lines and detail rows, and
                            // the success records written through InsertIntoSucOrders with the
                            // same handle.
                            db.BeginTransaction();
                            intrans = true;
                            // The period is read inside the transaction and written to each line
                            // row. The header insert below writes the literal 1 to its period
                            // column instead of this value.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);

                            string btypeid = "";
                            // The btypeid comes from the member code when it matches a record. It
                            // falls back to the shop's BtypeID both when the member code is empty
                            // and when the lookup returns null. The etypeid and ktypeid blocks
                            // that follow use the same two-step fallback with the employee and
                            // warehouse codes.
                            if (ValidationHelper.IsNullOrEmpty(objOrderInfo.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo objBtypeInfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, objOrderInfo.MemberCode.ToString());
                                if (objBtypeInfo == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = objBtypeInfo.BtypeID;
                                }
                            }

                            string etypeid = "";
                            // The resolved etypeid is used more than once below. It is written to
                            // the header as etypeid, checke and inputno, and to each line as
                            // etypeid, so one employee lookup feeds all of these columns.
                            if (ValidationHelper.IsNullOrEmpty(objOrderInfo.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo objEmployeeInfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, objOrderInfo.Employee.ToString());
                                if (objEmployeeInfo == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = objEmployeeInfo.EtypeID;
                                }
                            }

                            string ktypeid = "";
                            // The ktypeid written to the header and to every line is the one
                            // resolved here. An unmatched warehouse code falls back to the shop's
                            // KtypeID; it does not stop the order.
                            if (ValidationHelper.IsNullOrEmpty(objOrderInfo.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo objKtypeInfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, objOrderInfo.KUserCode.ToString());
                                if (objKtypeInfo == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = objKtypeInfo.KtypeID;
                                }
                            }

                            //主表信息-----------------------------------------------------
                            db.AddInParam("Number", source + objOrderInfo.OrderID);
                            // The voucher date is the order's CreateTime formatted as yyyy-MM-dd.
                            // ToDate further down takes the current date instead, so the two can
                            // differ for older orders.
                            db.AddInParam("Date", objOrderInfo.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("VchType", vchtype);
                            // The buyer memo goes into summary after passing through
                            // SubOrderCommentLength with a limit of 250. The same memo is tested
                            // again further down for the marker text that adds a suffix to the
                            // comment.
                            db.AddInParam("Summary", SubOrderCommentLength(objOrderInfo.BuyerMemo, 250));

                            #region MyRegion
                            // The comment starts with a fixed prefix. Each shop flag equal to "1"
                            // appends a label, its value and a trailing space, in the order shown.
                            // For example, with only orderno and shouhuoren set, order 1001 to
                            // receiver Li gives the prefix followed by the order-number label with
                            // 1001, then the receiver label with Li, each ending in a space.
                            string descriptionstr = "366ec:";
                            if (si.orderno == "1")
                            {
                                descriptionstr = descriptionstr + "订单号：" + objOrderInfo.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                descriptionstr = descriptionstr + "收货人：" + objOrderInfo.AddName + " ";
                            }

                            if (si.shouhuorenmobile == "1")
                            {
                                descriptionstr = descriptionstr + "手机：" + objOrderInfo.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                descriptionstr = descriptionstr + "电话：" + objOrderInfo.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                descriptionstr = descriptionstr + "收货地址：" + objOrderInfo.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                // On this route the delivery entry joins DlyName and DeliveryTime
                                // with no separator. For example, "Express" and "Weekend" become
                                // "ExpressWeekend". The outbound route writes DlyName alone.
                                descriptionstr = descriptionstr + "配送方式：" + objOrderInfo.DlyName + objOrderInfo.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                descriptionstr = descriptionstr + "物流配送费：" + objOrderInfo.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                descriptionstr = descriptionstr + "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                descriptionstr = descriptionstr + "经手人：" + objOrderInfo.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                descriptionstr = descriptionstr + "运单号：" + objOrderInfo.TravelNo + " ";
                            }
                            if (si.payname == "1")
                            {
                                descriptionstr = descriptionstr + "付款方式：" + objOrderInfo.PayName + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(descriptionstr))
                            {
                                descriptionstr = "网店销售订货单:给【" + objOrderInfo.AddName + "】,【电话：" + objOrderInfo.AddMobile + " " + objOrderInfo.AddTel + "】,配送方式：" + objOrderInfo.DlyName + ",物流配送费：" + objOrderInfo.DlyFee;
                            }

                            // The built comment passes through SubOrderCommentLength with a limit
                            // of 250 before the marker is added. Because the marker is appended
                            // afterwards, the stored Comment can be longer than the value returned
                            // by that step.
                            descriptionstr = SubOrderCommentLength(descriptionstr, 250);//备注处理 如果长度超出250，处理
                            // Contains is called on BuyerMemo directly. A null memo therefore
                            // raises an exception, which the catch turns into tag "5" with a
                            // rollback. A memo holding the marker text gets the bracketed marker
                            // appended to the comment.
                            if (objOrderInfo.BuyerMemo.Contains("积分换购"))
                                descriptionstr += "【积分换购】";
                            #endregion
                            db.AddInParam("Comment", descriptionstr);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            // ktypeid2, account and BranchId2 are empty strings, ifcheck and
                            // SiteId are 0, and IfAudit is "2". BranchId is the fixed code
                            // "0000100001". None of these depend on the order or the shop
                            // settings.
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", 0);
                            db.AddInParam("checke", etypeid);
                            db.AddInParam("account", "");
                            db.AddInParam("inputno", etypeid);
                            db.AddInParam("ToDate", DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("SiteId", 0);
                            db.AddInParam("BranchId", "0000100001");
                            db.AddInParam("BranchId2", "");
                            db.AddInParam("IfAudit", "2");
                            db.AddInParam("dtypeid", si.DtypeID);

                            // The literal 1 is written to period and the literal 2 to billtype,
                            // while every other column is a parameter. The parameter names in the
                            // SQL differ from the AddInParam names only in letter case, for
                            // example @number against "Number".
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
                                                                         BranchId2,IfAudit,dtypeid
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
                                                                         @BranchId2,@IfAudit,@dtypeid
                                                                    )";
                            // ExecSQL reports failure as false. In that case the order gets tag
                            // "5", the line section is skipped entirely, and the transaction is
                            // rolled back further down.
                            bool iszlokm = db.ExecSQL(sql);
                            if (!iszlokm)
                            {
                                tag = "5";
                                isok = true;
                            }
                            else
                            {
                                //订单主单完成

                                //主单返回ers
                                string pur_orders = "";
                                db.AddInParam("number", source + objOrderInfo.OrderID);
                                db.AddInParam("VchType", vchtype);
                                // Reads back the key of the header just written by taking the
                                // largest Vchcode with this number and voucher type. Before the
                                // insert, the duplicate check found no such row, so this read
                                // depends on that earlier check.
                                DataTable dt = db.GetDataTable("select top 1 Vchcode from DlyNdxOrder where number=@number and VchType=@VchType order by Vchcode desc");
                                // When no key is found, the tag becomes "5" and isok forces a
                                // rollback. The item section below still runs with an empty
                                // pur_orders, and its branches can replace the tag with "6" or
                                // "2"; the order is rolled back in each case.
                                if (dt == null || dt.Rows.Count == 0)
                                {
                                    tag = "5";
                                    isok = true;
                                }
                                else
                                {
                                    pur_orders = dt.Rows[0]["Vchcode"].ToString();
                                }

                                //明细表
                                List<OrderItemInfo> orderItems = objOrderInfo.OrderItems;
                                // An order without items is not kept as an empty header. The tag
                                // becomes "6" and the header inserted above is rolled back.
                                if (orderItems == null || orderItems.Count == 0)
                                {
                                    tag = "6";
                                    isok = true;
                                }
                                else
                                {
                                    // Collects the unmatched product numbers as a comma-joined
                                    // list. For example, missing "A1" and then "B2" give "A1,B2".
                                    // The list is written to the failure record only when the
                                    // order is rolled back with tag "2".
                                    string strErrGoods = "";
                                    foreach (OrderItemInfo objOrderItemInfo in orderItems)
                                    {
                                        string pur_pmt = "";
                                        string pur_color = "1";
                                        string pur_size = "1";
                                        // ProductNo is split on '~'. The first part is the product
                                        // lookup key, and the second and third parts feed the
                                        // color and size lookups. For example, "P01~Red~XL" looks
                                        // up "P01", colour "Red" and size "XL". A ProductNo
                                        // without '~' is looked up whole.
                                        ProductInfo productinfo = ECSyncFactory.GetProduct().GetProductInfo(db, objOrderItemInfo.Goods.ProductNo.Split('~')[0]);
                                        string[] aryreletionnoa = objOrderItemInfo.Goods.ProductNo.Split('~');
                                        // A missing product counts as a failure and is listed, and
                                        // the item is skipped. The loop still writes the remaining
                                        // items, but the count above zero rolls all of them back
                                        // at the end.
                                        if (productinfo == null)
                                        {
                                            ii++;
                                            strErrGoods += strErrGoods.Trim().Length == 0 ? objOrderItemInfo.Goods.ProductNo : "," + objOrderItemInfo.Goods.ProductNo;
                                            continue;
                                        }
                                        else
                                        {
                                            string relationno = objOrderItemInfo.Goods.Props;
                                            string[] aryreletionno = objOrderItemInfo.Goods.Props.Split(';');
                                            // Color and size stay at "1" unless Props is non-empty
                                            // and ProductNo has at least three '~' parts. Props is
                                            // tested only for emptiness; the names passed to the
                                            // lookups come from the ProductNo parts.
                                            if (ValidationHelper.IsNullOrEmpty(relationno) || aryreletionnoa.Length < 3)
                                            {
                                                pur_color = "1";
                                                pur_size = "1";
                                            }
                                            else
                                            {
                                                string strcspz = productinfo.CSPZ;
                                                // The product's CSPZ decides which parts are looked
                                                // up. "0" resolves both colour and size, "1" colour
                                                // only, "2" size only, and "3" or any other value
                                                // keeps both at "1". For example, CSPZ "1" with
                                                // "P01~Red~XL" resolves "Red" and writes size "1".
                                                switch (strcspz)
                                                {
                                                    case "0":
                                                        pur_color = GetColorID(db, aryreletionnoa[1].ToString());
                                                        pur_size = GetSizeID(db, aryreletionnoa[2].ToString());
                                                        break;
                                                    case "1":
                                                        pur_color = GetColorID(db, aryreletionnoa[1].ToString());
                                                        pur_size = "1";
                                                        break;
                                                    case "2":
                                                        pur_color = "1";
                                                        pur_size = GetSizeID(db, aryreletionnoa[2].ToString());
                                                        break;
                                                    case "3":
                                                        pur_color = "1";
                                                        pur_size = "1";
                                                        break;
                                                    default:
                                                        pur_color = "1";
                                                        pur_size = "1";
                                                        break;
                                                }
                                            }

                                            pur_pmt = productinfo.ProductID.ToString();

                                            db.AddInParam("vchcode", pur_orders);
                                            db.AddInParam("atypeid", "0000100001");
                                            db.AddInParam("btypeid", btypeid);
                                            db.AddInParam("etypeid", etypeid);
                                            db.AddInParam("ktypeid", ktypeid);
                                            db.AddInParam("ktypeid2", "");
                                            db.AddInParam("PtypeId", pur_pmt);
                                            db.AddInParam("Qty", objOrderItemInfo.Qty);
                                            // Discount is fixed at 100, while DiscountPrice and
                                            // later discounttotal take the item's Price and Total.
                                            // The cost fields also reuse the sale Price and Total.
                                            // The undiscounted and discounted amounts therefore
                                            // match on each line.
                                            db.AddInParam("discount", 100);
                                            db.AddInParam("DiscountPrice", objOrderItemInfo.Price);
                                            db.AddInParam("CostTotal", objOrderItemInfo.Total);
                                            db.AddInParam("CostPrice", objOrderItemInfo.Price);
                                            db.AddInParam("Blockno", 0);
                                            db.AddInParam("goodsno", 0);
                                            db.AddInParam("Price", objOrderItemInfo.Price);
                                            db.AddInParam("total", objOrderItemInfo.Total);
                                            db.AddInParam("Prodate", "");

                                            decimal jstotal = 0;
                                            decimal jstotal1 = 0;

                                            // The rate comes from the item's Tax when it holds
                                            // something other than empty, "0" or "0.00". Otherwise
                                            // the shop's importordertax is used, with "0" or empty
                                            // becoming "0". For example, an item Tax of "" with a
                                            // shop rate of "13" gives "13".
                                            string strTax = objOrderItemInfo.Tax;
                                            if (ValidationHelper.IsNullOrEmpty(objOrderItemInfo.Tax) || objOrderItemInfo.Tax == "0" || objOrderItemInfo.Tax == "0.00")
                                            {
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    strTax = "0";
                                                }
                                                else
                                                {
                                                    strTax = si.importordertax;
                                                }
                                            }
                                            // Only empty, "0" and "0.00" are treated as untaxed
                                            // text. Any other value is parsed with Decimal.Parse.
                                            // "0.0" parses to 0 and yields the untaxed amounts,
                                            // while non-numeric text throws and lands in the catch
                                            // as tag "5" with a rollback.
                                            if (ValidationHelper.IsNullOrEmpty(strTax) || strTax == "0" || strTax == "0.00")
                                            {
                                                jstotal = objOrderItemInfo.Price;
                                                jstotal1 = objOrderItemInfo.Total;
                                            }
                                            else
                                            {
                                                // The rate is a percentage added on top of the
                                                // amounts. For example, Price 100 and Total 200 at
                                                // rate "13" give TaxPrice 100 + 100*13/100 = 113 and
                                                // TaxTotal 200 + 26 = 226.
                                                jstotal = objOrderItemInfo.Price + (objOrderItemInfo.Price * Decimal.Parse(strTax)) / 100;
                                                jstotal1 = objOrderItemInfo.Total + (objOrderItemInfo.Total * Decimal.Parse(strTax)) / 100;
                                            }

                                            db.AddInParam("TaxPrice", jstotal);
                                            db.AddInParam("TaxTotal", jstotal1);

                                            db.AddInParam("Tax_total", jstotal1);
                                            db.AddInParam("Comment", "");
                                            db.AddInParam("date", objOrderInfo.CreateTime.ToString("yyyy-MM-dd"));
                                            db.AddInParam("usedtype", 1);
                                            db.AddInParam("period", period);
                                            // The tax column stores the chosen rate text as it
                                            // stands, such as "13". It can come from the item or
                                            // from the shop fallback.
                                            db.AddInParam("tax", strTax);
                                            db.AddInParam("discounttotal", objOrderItemInfo.Total);
                                            db.AddInParam("nCostMode", 0);
                                            db.AddInParam("vchtype", vchtype);
                                            db.AddInParam("unit", 0);
                                            db.AddInParam("nOrderCode", 0);
                                            db.AddInParam("nOrderDlyCode", 0);
                                            db.AddInParam("isover", 0);
                                            db.AddInParam("iscomplement", 0);
                                            db.AddInParam("colorid", pur_color);
                                            db.AddInParam("ifsupply", 0);
                                            db.AddInParam("bargainTotal", 0);
                                            db.AddInParam("convert", 0);

                                            // The line row links to the header through vchcode.
                                            // The literal 2 is written to BillType, and the
                                            // usedtype column sits inside a SQL comment, so this
                                            // statement writes only the columns listed before it.
                                            sql = @"INSERT INTO  [bakdlyorder] 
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
                                            // A failed line insert is counted and the item is
                                            // skipped, so no detail row or success record is
                                            // written for it. The count later turns the order into
                                            // a rollback.
                                            bool iszrukmxm = db.ExecSQL(sql);
                                            if (!iszrukmxm)
                                            {
                                                ii++;
                                                continue;
                                            }
                                            //订单明细完成

                                            //明细表查
                                            string dlyorder = "";
                                            db.AddInParam("vchcode", pur_orders);
                                            // Reads back the line just written by taking the
                                            // largest DlyOrder under this header. Lines are
                                            // inserted one at a time, so this read must stay right
                                            // after its own insert.
                                            dt = db.GetDataTable("select top 1 DlyOrder from BakDlyOrder where vchcode=@vchcode order by DlyOrder desc");
                                            // A missing DlyOrder is counted but does not skip the
                                            // item. The detail insert below still runs with an
                                            // empty dlyorder, and the count rolls the order back
                                            // either way.
                                            if (dt == null || dt.Rows.Count == 0)
                                            {
                                                ii++;
                                            }
                                            else
                                            {
                                                dlyorder = dt.Rows[0]["DlyOrder"].ToString();
                                            }

                                            // The detail row carries the resolved size and colour
                                            // ids together with the quantity. On this route toqty
                                            // and costtotal are 0, and discounttotal, bargaintotal
                                            // and total take the item Total.
                                            db.AddInParam("dlyorder", dlyorder);
                                            db.AddInParam("sizeid", pur_size);
                                            db.AddInParam("colorid", pur_color);
                                            db.AddInParam("qty", objOrderItemInfo.Qty);
                                            db.AddInParam("toqty", 0);
                                            db.AddInParam("costtotal", 0);
                                            db.AddInParam("discounttotal", objOrderItemInfo.Total);
                                            db.AddInParam("convert", 0);
                                            db.AddInParam("bargaintotal", objOrderItemInfo.Total);
                                            db.AddInParam("tax_total", jstotal1);
                                            // The detail row's taxtotal and tax_total both receive
                                            // the taxed line total.
                                            db.AddInParam("taxtotal", jstotal1);
                                            db.AddInParam("total", objOrderItemInfo.Total);

                                            sql = @"insert into BakDlyOrderDetail(dlyorder,sizeid,colorid,qty,toqty,costtotal,discounttotal,[convert],bargaintotal,tax_total,taxtotal,total)values(@dlyorder,@sizeid,@colorid,@qty,@toqty,@costtotal,@discounttotal,@convert,@bargaintotal,@tax_total,@taxtotal,@total)";
                                            bool iszl2 = db.ExecSQL(sql);
                                            if (!iszl2)
                                            {
                                                ii++;
                                                continue;
                                            }
                                            else
                                            {
                                                // Each written item is recorded with the prefixed
                                                // voucher number, GoodsID, ProductID and the shop
                                                // AppKey, using the same handle and transaction. A
                                                // false result is counted as a failure. inforder
                                                // grows only while no failure has been counted for
                                                // this order.
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + objOrderInfo.OrderID, objOrderItemInfo.Goods.GoodsID.ToString(), objOrderItemInfo.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    if (ii <= 0)
                                                    {
                                                        inforder++;
                                                    }
                                                }
                                                else
                                                {
                                                    ii++;
                                                }
                                            }
                                        }
                                    }
                                    // Any counted failure gives tag "2" and a rollback. Unmatched
                                    // products are reported through InsertIntoNotSucOrders with
                                    // the raw OrderID, no source prefix, and CreateTime as text.
                                    // Unlike InsertIntoSucOrders, that call receives no database
                                    // handle.
                                    if (ii > 0)
                                    {
                                        tag = "2";
                                        isok = true;
                                        if (strErrGoods.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(objOrderInfo.OrderID, "", "", si.AppKey, "商品编码为：" + strErrGoods + "的商品在管家婆软件里不存在", objOrderInfo.CreateTime.ToString());
                                    }
                                }
                            }
                            // Cleared before the final call, so if CommitTransaction or
                            // RollbackTransaction throws, the catch does not roll back again. The
                            // tag is then set to "5" by the catch.
                            intrans = false;
                            if (isok)
                                db.RollbackTransaction();
                            else
                            {
                                db.CommitTransaction();
                            }
                        }
                        // Runs for both new and already existing orders when no exception
                        // occurred. An order that was rolled back with tag "2", "5" or "6" is
                        // still added here.
                        orderids = orderids + objOrderInfo.OrderID + ",";
                    }
                    catch (Exception ex)
                    {
                        // An exception ends only this order's processing. The open transaction is
                        // rolled back, the message is logged as a system entry, the tag becomes
                        // "5", and the loop moves on to the next order.
                        if (intrans)
                            db.RollbackTransaction();
                        ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.System);
                        tag = "5";
                    }
                    // Each ordinary order that reaches this line adds one Order element, whether
                    // it was written, skipped as existing, rolled back or failed with an
                    // exception.
                    stroutxml.AppendFormat(responsexml, objOrderInfo.OrderID, tag);
                }
                // Wraps all collected fragments, ordinary and gift, into the Orders document
                // declared at the top of the method.
                return string.Format(strout, stroutxml.ToString());
            }
            else
            {
                // Passes the original list and handle through unchanged. The other route applies
                // InterruptOrders itself, so the list is filtered once on either route.
                return InsertOrderChuKuDan_FZ(db, pq, si, source);
            }
        }
        /// <summary>
        /// 写入数据库  创建报文
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        protected string InsertOrderChuKuDan_FZ(IDataBase db, System.Collections.Generic.List<OrderInfo> pq, ShopInfo si, string source)
        {
            // Follows the same per-order flow and status codes as the order-document route, but
            // writes DlyNdx, BakDly and BakDlyDetaiL. Other differences are the delivery text,
            // which has no DeliveryTime, and the absence of a payment-method entry. The header
            // also takes quantity and totals from the order, and bargainTotal on the line takes
            // the item Total instead of 0.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int inforder = 0;
            string orderids = "";
            //创建自定义报文
            string strout = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string responsexml = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            System.Text.StringBuilder stroutxml = new System.Text.StringBuilder();
            string vchtype = ECSyncFactory.GetConfig().GetVchType(si);
            pq = this.InterruptOrders(pq);
            foreach (OrderInfo objOrderInfo in pq)
            {
                if (objOrderInfo.OrderType.ToString() == "rede")
                {
                    stroutxml.Append(InsertOrderZengSongDan_FZ(db, objOrderInfo, si, source));
                    continue;
                }
                string tag = "1";
                bool intrans = false;
                try
                {
                    int ii = 0;
                    db.AddInParam("Number", (source + objOrderInfo.OrderID));
                    db.AddInParam("VchType", vchtype);
                    // Existing rows are looked for in DlyNdx, which the gift route also writes,
                    // but under its own type 139. A gift voucher and an ordinary one with the same
                    // number do not block each other unless vchtype is also 139.
                    DataTable dtnumber = db.GetDataTable("select Number from DlyNdx where Number=@Number and VchType=@VchType");
                    if (dtnumber == null || dtnumber.Rows.Count == 0)
                    {
                        bool isok = false;
                        db.BeginTransaction();
                        intrans = true;
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string btypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(objOrderInfo.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo objBtypeInfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, objOrderInfo.MemberCode.ToString());
                            if (objBtypeInfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = objBtypeInfo.BtypeID;
                            }
                        }

                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(objOrderInfo.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo objEmployeeInfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, objOrderInfo.Employee.ToString());
                            if (objEmployeeInfo == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = objEmployeeInfo.EtypeID;
                            }
                        }

                        string ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(objOrderInfo.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo objKtypeInfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, objOrderInfo.KUserCode.ToString());
                            if (objKtypeInfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = objKtypeInfo.KtypeID;
                            }
                        }

                        //主表信息-----------------------------------------------------
                        db.AddInParam("Number", source + objOrderInfo.OrderID);
                        db.AddInParam("Date", objOrderInfo.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("VchType", vchtype);
                        db.AddInParam("Summary", SubOrderCommentLength(objOrderInfo.BuyerMemo, 250));

                        #region MyRegion
                        string descriptionstr = "366ec:";
                        if (si.orderno == "1")
                        {
                            descriptionstr = descriptionstr + "订单号：" + objOrderInfo.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            descriptionstr = descriptionstr + "收货人：" + objOrderInfo.AddName + " ";
                        }

                        if (si.shouhuorenmobile == "1")
                        {
                            descriptionstr = descriptionstr + "手机：" + objOrderInfo.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            descriptionstr = descriptionstr + "电话：" + objOrderInfo.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            descriptionstr = descriptionstr + "收货地址：" + objOrderInfo.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            // The delivery entry here holds only DlyName. The list of flags also
                            // ends at yundanhao, so payname has no effect on this route.
                            descriptionstr = descriptionstr + "配送方式：" + objOrderInfo.DlyName + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            descriptionstr = descriptionstr + "物流配送费：" + objOrderInfo.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            descriptionstr = descriptionstr + "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            descriptionstr = descriptionstr + "经手人：" + objOrderInfo.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            descriptionstr = descriptionstr + "运单号：" + objOrderInfo.TravelNo + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(descriptionstr))
                        {
                            descriptionstr = "网店销售订货单:给【" + objOrderInfo.AddName + "】,【电话：" + objOrderInfo.AddMobile + " " + objOrderInfo.AddTel + "】,配送方式：" + objOrderInfo.DlyName + ",物流配送费：" + objOrderInfo.DlyFee;
                        }

                        descriptionstr = SubOrderCommentLength(descriptionstr, 250);//备注处理 如果长度超出250，处理
                        if (objOrderInfo.BuyerMemo.Contains("积分换购"))
                            descriptionstr += "【积分换购】";
                        #endregion
                        db.AddInParam("Comment", descriptionstr);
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
                        // The header is written with Draft 1 and RedWord "F". Qty is the order's
                        // ItemsQty and Total is the order's FinalFee, not a sum of the written
                        // lines. VipDiscount and ZdDiscount are 100, IfOut and SkipFlag are false,
                        // and LimitTime is the current date.
                        db.AddInParam("Draft", 1);
                        db.AddInParam("RedWord", "F");
                        db.AddInParam("Qty", objOrderInfo.ItemsQty);
                        db.AddInParam("Total", objOrderInfo.FinalFee);
                        db.AddInParam("Preferential", objOrderInfo.PmtFee + objOrderInfo.CouponFaceValue);
                        db.AddInParam("VipDiscount", 100);
                        db.AddInParam("IfOut", false);
                        db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("SkipFlag", false);
                        db.AddInParam("ZdDiscount", 100);
                        db.AddInParam("dtypeid",si.DtypeID);

                        // BarterType, CheckAndAccept, DlyVchcode and Flag are written as literal
                        // 0, period as 1 and billtype as 2. Everything else comes from the
                        // parameters set above.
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
                                                                         BranchId2,RedWord,Qty,Total,VipDiscount,BarterType,CheckAndAccept,IfOut,LimitTime,DlyVchcode,Flag,SkipFlag,Draft,ZdDiscount,dtypeid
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
                                                                         @BranchId2,@RedWord,@Qty,@Total,@VipDiscount,0,0,@IfOut,@LimitTime,0,0,@SkipFlag,@Draft,@ZdDiscount,@dtypeid)";
                        // A false result gives tag "5" and a rollback, and the line section is
                        // skipped, just as on the order-document route.
                        bool iszlokm = db.ExecSQL(sql);
                        if (!iszlokm)
                        {
                            tag = "5";
                            isok = true;
                        }
                        else
                        {
                            //订单主单完成

                            //主单返回ers
                            string pur_orders = "";
                            db.AddInParam("number", source + objOrderInfo.OrderID);
                            db.AddInParam("VchType", vchtype);
                            // Reads back the new header key as the largest Vchcode for this number
                            // and type in DlyNdx. This relies on the duplicate check having found
                            // none before the insert.
                            DataTable dt = db.GetDataTable("select top 1 Vchcode from DlyNdx where number=@number and VchType=@VchType order by Vchcode desc");
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                tag = "5";
                                isok = true;
                            }
                            else
                            {
                                pur_orders = dt.Rows[0]["Vchcode"].ToString();
                            }

                            //明细表
                            List<OrderItemInfo> orderItems = objOrderInfo.OrderItems;
                            // An order with no items leaves nothing behind. It gets tag "6" and
                            // the header is rolled back.
                            if (orderItems == null || orderItems.Count == 0)
                            {
                                tag = "6";
                                isok = true;
                            }
                            else
                            {
                                decimal jstotalavg = 0m;
                                string strErrGoods = "";
                                foreach (OrderItemInfo objOrderItemInfo in orderItems)
                                {
                                    string pur_pmt = "";
                                    string pur_color = "1";
                                    string pur_size = "1";
                                    // Product, colour and size resolution is identical to the
                                    // order-document route. The product is found by the part of
                                    // ProductNo before the first '~', and the colour and size
                                    // names come from the second and third parts.
                                    ProductInfo productinfo = ECSyncFactory.GetProduct().GetProductInfo(db, objOrderItemInfo.Goods.ProductNo.Split('~')[0]);
                                    string[] aryreletionnoa = objOrderItemInfo.Goods.ProductNo.Split('~');
                                    if (productinfo == null)
                                    {
                                        ii++;
                                        strErrGoods += strErrGoods.Trim().Length == 0 ? objOrderItemInfo.Goods.ProductNo : "," + objOrderItemInfo.Goods.ProductNo;
                                        continue;
                                    }
                                    else
                                    {
                                        string relationno = objOrderItemInfo.Goods.Props;
                                        string[] aryreletionno = objOrderItemInfo.Goods.Props.Split(';');
                                        if (ValidationHelper.IsNullOrEmpty(relationno) || aryreletionnoa.Length < 3)
                                        {
                                            pur_color = "1";
                                            pur_size = "1";
                                        }
                                        else
                                        {
                                            string strcspz = productinfo.CSPZ;
                                            switch (strcspz)
                                            {
                                                case "0":
                                                    pur_color = GetColorID(db, aryreletionnoa[1].ToString());
                                                    pur_size = GetSizeID(db, aryreletionnoa[2].ToString());
                                                    break;
                                                case "1":
                                                    pur_color = GetColorID(db, aryreletionnoa[1].ToString());
                                                    pur_size = "1";
                                                    break;
                                                case "2":
                                                    pur_color = "1";
                                                    pur_size = GetSizeID(db, aryreletionnoa[2].ToString());
                                                    break;
                                                case "3":
                                                    pur_color = "1";
                                                    pur_size = "1";
                                                    break;
                                                default:
                                                    pur_color = "1";
                                                    pur_size = "1";
                                                    break;
                                            }

                                        }

                                        pur_pmt = productinfo.ProductID.ToString();
                                        // Line values match the order-document route, except that
                                        // bargainTotal here is the item Total. The costmode column
                                        // takes the nCostMode parameter set to 0.
                                        db.AddInParam("vchcode", pur_orders);
                                        db.AddInParam("atypeid", "0000100001");
                                        db.AddInParam("btypeid", btypeid);
                                        db.AddInParam("etypeid", etypeid);
                                        db.AddInParam("ktypeid", ktypeid);
                                        db.AddInParam("ktypeid2", "");
                                        db.AddInParam("PtypeId", pur_pmt);
                                        db.AddInParam("Qty", objOrderItemInfo.Qty);
                                        db.AddInParam("discount", 100);
                                        db.AddInParam("DiscountPrice", objOrderItemInfo.Price);
                                        db.AddInParam("CostTotal", objOrderItemInfo.Total);
                                        db.AddInParam("CostPrice", objOrderItemInfo.Price);
                                        db.AddInParam("Price", objOrderItemInfo.Price);
                                        db.AddInParam("total", objOrderItemInfo.Total);

                                        decimal jstotal = 0;
                                        decimal jstotal1 = 0;

                                        string strTax = objOrderItemInfo.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(objOrderItemInfo.Tax) || objOrderItemInfo.Tax == "0" || objOrderItemInfo.Tax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                strTax = "0";
                                            }
                                            else
                                            {
                                                strTax = si.importordertax;
                                            }
                                        }
                                        if (ValidationHelper.IsNullOrEmpty(strTax) || strTax == "0" || strTax == "0.00")
                                        {
                                            jstotal = objOrderItemInfo.Price;
                                            jstotal1 = objOrderItemInfo.Total;
                                        }
                                        else
                                        {
                                            jstotal = objOrderItemInfo.Price + (objOrderItemInfo.Price * Decimal.Parse(strTax)) / 100;
                                            jstotal1 = objOrderItemInfo.Total + (objOrderItemInfo.Total * Decimal.Parse(strTax)) / 100;
                                        }

                                        // TaxPrice on the voucher line receives the taxed unit
                                        // price. TaxTotal and Tax_total receive the taxed line
                                        // total.
                                        db.AddInParam("TaxPrice", jstotal);
                                        db.AddInParam("TaxTotal", jstotal1);

                                        db.AddInParam("Tax_total", jstotal1);
                                        db.AddInParam("Comment", "");
                                        db.AddInParam("date", objOrderInfo.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("usedtype", 1);
                                        db.AddInParam("period", period);
                                        db.AddInParam("tax", strTax);
                                        db.AddInParam("discounttotal", objOrderItemInfo.Total);
                                        db.AddInParam("CostMode", 0);
                                        db.AddInParam("vchtype", vchtype);
                                        db.AddInParam("unit", 0);
                                        db.AddInParam("colorid", pur_color);
                                        db.AddInParam("ifsupply", 0);
                                        db.AddInParam("nOrderCode", 0);
                                        db.AddInParam("nOrderDlyCode", 0);
                                        db.AddInParam("iscomplement", 0);
                                        db.AddInParam("colorid", pur_color);
                                        db.AddInParam("bargainTotal", objOrderItemInfo.Total);
                                        db.AddInParam("convert", 0);
                                        db.AddInParam("nCostMode", 0);
                                        // Unlike the order-document line insert, this statement
                                        // writes usedtype from the parameter set to 1, and the
                                        // literal 2 to BillType.
                                        sql = @"INSERT INTO  [BakDly] 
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
                                                                      BillType,usedtype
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
	                                                                 2,@usedtype
                                                                )";
                                        // A failed line insert is counted and the item is skipped.
                                        // Its detail row and success record are therefore never
                                        // written.
                                        bool iszrukmxm = db.ExecSQL(sql);
                                        if (!iszrukmxm)
                                        {
                                            ii++;
                                            continue;
                                        }
                                        //订单明细完成

                                        //明细表查
                                        string dlyorder = "";
                                        db.AddInParam("vchcode", pur_orders);
                                        // Reads back the newest DlyOrder under this header. A miss
                                        // is counted but the detail insert still runs with an
                                        // empty value.
                                        DataTable dt2 = db.GetDataTable("select top 1 DlyOrder from bakdly  where vchcode=@vchcode order by DlyOrder desc");
                                        if (dt2 == null || dt2.Rows.Count == 0)
                                        {
                                            ii++;
                                        }
                                        else
                                        {
                                            dlyorder = dt2.Rows[0]["DlyOrder"].ToString();
                                        }

                                        db.AddInParam("dlyorder", dlyorder);
                                        db.AddInParam("sizeid", pur_size);
                                        db.AddInParam("colorid", pur_color);
                                        db.AddInParam("qty", objOrderItemInfo.Qty);
                                        db.AddInParam("costtotal", 0);
                                        db.AddInParam("discounttotal", objOrderItemInfo.Total);
                                        db.AddInParam("convert", 0);
                                        db.AddInParam("bargaintotal", objOrderItemInfo.Total);
                                        db.AddInParam("tax_total", jstotal1);
                                        db.AddInParam("taxtotal", jstotal1);
                                        db.AddInParam("total", objOrderItemInfo.Total);
                                        // On this route the detail row also stores SaleMoney as
                                        // the item Total and JoinCostTotal as 0. It has no toqty
                                        // column.
                                        db.AddInParam("SaleMoney", objOrderItemInfo.Total);
                                        db.AddInParam("JoinCostTotal", 0);

                                        sql = @"INSERT INTO [BakDlyDetaiL]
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
                                        bool iszl2 = db.ExecSQL(sql);
                                        if (!iszl2)
                                        {
                                            ii++;
                                            continue;
                                        }
                                        else
                                        {
                                            jstotalavg += jstotal1;
                                            // Records the written item against the prefixed
                                            // voucher number within the same transaction. A false
                                            // result counts as a failure, and inforder grows only
                                            // while none has been counted.
                                            if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + objOrderInfo.OrderID, objOrderItemInfo.Goods.GoodsID.ToString(), objOrderItemInfo.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (ii <= 0)
                                                {
                                                    inforder++;
                                                }
                                            }
                                            else
                                            {
                                                ii++;
                                            }
                                        }
                                    }
                                }
                                // One or more failures roll back every row of this order with tag
                                // "2". Missing product numbers are reported with the unprefixed
                                // OrderID.
                                if (ii > 0)
                                {
                                    tag = "2";
                                    isok = true;
                                    if (strErrGoods.Trim().Length > 0)
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(objOrderInfo.OrderID, "", "", si.AppKey, "商品编码为：" + strErrGoods + "的商品在管家婆软件里不存在", objOrderInfo.CreateTime.ToString());
                                }
                            }
                        }
                        // Cleared before commit or rollback so an exception from those calls does
                        // not trigger a second rollback in the catch.
                        intrans = false;
                        if (isok)
                            db.RollbackTransaction();
                        else
                        {
                            db.CommitTransaction();
                        }
                    }
                    orderids = orderids + objOrderInfo.OrderID + ",";
                }
                catch (Exception ex)
                {
                    if (intrans)
                        db.RollbackTransaction();
                    ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.System);
                    tag = "5";
                }
                stroutxml.AppendFormat(responsexml, objOrderInfo.OrderID, tag);
            }
            return string.Format(strout, stroutxml.ToString());
        }

        /// <summary>
        /// 用户的赠送单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderindex"></param>
        /// <returns></returns>
        protected override string InsertOrderZengSongDan_FZ(IDataBase db, OrderInfo orderindex, ShopInfo si, string source)
        {
            // Writes one order as a type 139 voucher in DlyNdx, BakDly and BakDlyDetaiL within its
            // own transaction. It returns a single Order fragment without the Orders wrapper, so
            // both callers append it directly to their builders. The status codes follow the other
            // routes: "1", "2", "5" and "6".
            if (db == null) db = DatabaseContext.GetSoftDB();
            // The value "139" is used as VchType for the existence check, the header and each
            // line, while the BillType column receives "3".
            string billtype = "139";
            //创建自定义报文
            StringBuilder stroutxml = new StringBuilder();
            string tag = "1";
            string responsexml = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";

            // Counts failed items. Any count above zero turns the voucher into a rollback with tag
            // "2".
            int failCount = 0; ////失败几条
            bool intrans = false;
            try
            {
                db.AddInParam("Number", (source + orderindex.OrderID));
                db.AddInParam("VchType", billtype);
                // The existence check uses the prefixed number and type 139. An existing voucher
                // gets tag "1" and nothing is written or opened.
                bool isexist = db.HasData("select 1 from DlyNdx where vchtype=@VchType and number=@Number");
                if (isexist)
                {
                    tag = "1";
                }
                else
                {

                    bool isok = false;
                    db.BeginTransaction();
                    intrans = true;

                    // Starts from the shop defaults, including DtypeID and StypeID. Each default
                    // is replaced below only when the order's code is non-empty and its lookup
                    // returns a record.
                    string pdtypeid = si.DtypeID;
                    string pstypeid = si.StypeID;
                    string pbtypeid = si.BtypeID;
                    string petypeid = si.EtypeID;
                    string pktypeid = si.KtypeID;
                    string period = ECSyncFactory.GetConfig().GetPeriod(db);

                    if (!ValidationHelper.IsNullOrEmpty(orderindex.MemberCode))
                    {
                        BtypeInfo objBtypeInfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                        if (objBtypeInfo != null)
                            pbtypeid = objBtypeInfo.BtypeID;
                    }

                    if (!ValidationHelper.IsNullOrEmpty(orderindex.Employee))
                    {
                        EmployeeInfo objEmployeeInfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                        if (objEmployeeInfo != null)
                            petypeid = objEmployeeInfo.EtypeID;
                    }

                    // A matching warehouse code replaces both the warehouse id and the StypeID,
                    // and the StypeID is later written to each line's BranchId.
                    if (!ValidationHelper.IsNullOrEmpty(orderindex.KUserCode))
                    {
                        KtypeInfo objKtypeInfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                        if (objKtypeInfo != null)
                        {
                            pktypeid = objKtypeInfo.KtypeID;
                            pstypeid = objKtypeInfo.StypeID;
                        }
                    }


                    #region 主单
                    // The header carries Total 0 and ZdDiscount 0. Summary takes BuyerMemo without
                    // the length step used on the other routes, Comment comes from GetComment, and
                    // Date is the creation day formatted with ToShortDateString, which follows the
                    // current culture.
                    db.AddInParam("BillType", "3");
                    db.AddInParam("VchType", billtype);
                    db.AddInParam("Draft", "1");
                    db.AddInParam("Date", orderindex.CreateTime.Date.ToShortDateString());
                    db.AddInParam("Number", source + orderindex.OrderID);
                    db.AddInParam("BtypeId", pbtypeid);
                    db.AddInParam("BranchId", "0000100001");
                    db.AddInParam("EtypeId", petypeid);
                    db.AddInParam("KtypeId", pktypeid);
                    db.AddInParam("Period", period);
                    db.AddInParam("Qty", orderindex.ItemsQty);
                    db.AddInParam("Total", 0);
                    db.AddInParam("Dtypeid", pdtypeid);
                    db.AddInParam("ZdDiscount", 0);
                    db.AddInParam("AcceptState", "");
                    db.AddInParam("Summary",orderindex.BuyerMemo);
                    db.AddInParam("SkipFlag", 0);
                    db.AddInParam("Comment", GetComment(si, orderindex));
                    db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
                    string sql = @"
INSERT INTO DlyNdx ( BillType, VchType, Draft, [Date], Number, BtypeId, BranchId, EtypeId, KtypeId, Period, Qty, Total, Dtypeid, ZdDiscount, AcceptState, Summary, SkipFlag, Comment,LimitTime) 
VALUES(@BillType,@VchType,@Draft,@Date,@Number,@BtypeId,@BranchId,@EtypeId,@KtypeId,@Period,@Qty,@Total,@Dtypeid,@ZdDiscount,@AcceptState,@Summary,@SkipFlag,@Comment,@LimitTime)
";

                    bool iszlokm = db.ExecSQL(sql);
                    // SELECT @@IDENTITY returns the last identity value created on the connection.
                    // It is read straight after the header insert, before any other insert. A
                    // result of 0 clears intrans, rolls back and throws, so the catch logs the
                    // message and sets tag "5" without a second rollback.
                    int orders = db.GetInt32("SELECT @@IDENTITY;");//取最新插入的ID
                    if (orders == 0)
                    {
                        intrans = false;
                        db.RollbackTransaction();
                        throw new Exception("插入赠送单主表DlyNdx出错");
                    }

                    #endregion 主表

                    // The ExecSQL result is checked only after the identity read. A false result
                    // skips the lines and rolls back with tag "5".
                    if (iszlokm)
                    {
                        //明细表                      
                        List<OrderItemInfo> orderItems = orderindex.OrderItems;
                        if (orderItems != null && orderItems.Count > 0)
                        {
                            string pur_colorid = "1";
                            string pur_szieid = "1";
                            string strErrGoods = "";
                            foreach (OrderItemInfo objOrderItemInfo in orderItems)
                            {
                                // Reset for each item so that one item's resolved colour or size
                                // never carries over to the next.
                                pur_colorid = "1";
                                pur_szieid = "1";
                                ////明细表查
                                ProductInfo objproductinfo = ECSyncFactory.GetProduct().GetProductInfo(db, objOrderItemInfo.Goods.ProductNo.Split('~')[0]);
                                string[] aryreletionnoa = objOrderItemInfo.Goods.ProductNo.Split('~');
                                if (objproductinfo != null)
                                {
                                    string relationno = objOrderItemInfo.Goods.Props;
                                    string[] aryreletionno = objOrderItemInfo.Goods.Props.Split(';');
                                    // Colour and size are looked up only when Props is non-empty
                                    // and ProductNo has at least three '~' parts. The CSPZ switch
                                    // then picks the parts just as on the other routes.
                                    if (!ValidationHelper.IsNullOrEmpty(relationno) && aryreletionnoa.Length >= 3)
                                    {

                                        string strcspz = objproductinfo.CSPZ;
                                        switch (strcspz)
                                        {
                                            case "0":
                                                pur_colorid = GetColorID(db, aryreletionnoa[1].ToString());
                                                pur_szieid = GetSizeID(db, aryreletionnoa[2].ToString());
                                                break;
                                            case "1":
                                                pur_colorid = GetColorID(db, aryreletionnoa[1].ToString());
                                                pur_szieid = "1";
                                                break;
                                            case "2":
                                                pur_colorid = "1";
                                                pur_szieid = GetSizeID(db, aryreletionnoa[2].ToString());
                                                break;
                                            case "3":
                                                pur_colorid = "1";
                                                pur_szieid = "1";
                                                break;
                                            default:
                                                pur_colorid = "1";
                                                pur_szieid = "1";
                                                break;
                                        }

                                    }

                                    // Each line links to the header through the identity value and
                                    // takes BranchId from pstypeid. That value can come from the
                                    // warehouse record. Discount holds the item Total, Date is the
                                    // current date, and CostMode is 4.
                                    db.AddInParam("BillType", "3");
                                    db.AddInParam("Vchcode", orders);
                                    db.AddInParam("Vchtype", billtype);
                                    db.AddInParam("AtypeId", "0000100001");
                                    db.AddInParam("BtypeId", pbtypeid);
                                    db.AddInParam("BranchId", pstypeid);
                                    db.AddInParam("EtypeId", petypeid);
                                    db.AddInParam("KtypeId", pktypeid);
                                    db.AddInParam("PtypeId", objproductinfo.ProductID);
                                    db.AddInParam("Qty", objOrderItemInfo.Qty);
                                    db.AddInParam("Discount", objOrderItemInfo.Total);
                                    db.AddInParam("Date", DateTime.Now.Date.ToShortDateString());
                                    db.AddInParam("Usedtype", "1");
                                    db.AddInParam("Period", period);
                                    db.AddInParam("CostMode", 4);
                                    db.AddInParam("Colorid", pur_colorid);
                                    db.AddInParam("PHRows", 1);
                                    db.AddInParam("UnitRate", 1);
                                    sql = @"
INSERT INTO BakDly( BillType, Vchcode, Vchtype,  AtypeId, BtypeId, BranchId, EtypeId, KtypeId, PtypeId, Qty, Discount, Date, Usedtype, Period, CostMode, Colorid, PHRows, UnitRate) 
VALUES( @BillType, @Vchcode, @Vchtype, @AtypeId, @BtypeId, @BranchId, @EtypeId, @KtypeId, @PtypeId, @Qty, @Discount, @Date, @Usedtype, @Period, @CostMode, @Colorid, @PHRows, @UnitRate)
";
                                    // A failed line insert counts as a failure and sets tag "6".
                                    // After the loop, any failure turns the tag into "2".
                                    if (db.ExecSQL(sql))
                                    {
                                        //明细单
                                        db.AddInParam("Vchcode", orders);
                                        // Takes the newest DlyOrder under this voucher as the line
                                        // just written. An empty result counts as a failure and
                                        // skips the detail row.
                                        string pur_dlyorder = db.GetString("select top 1 dlyorder from BakDly where vchcode=@Vchcode order by dlyorder desc");
                                        if (!string.IsNullOrEmpty(pur_dlyorder))
                                        {
                                            db.AddInParam("DlyOrder", pur_dlyorder);
                                            db.AddInParam("SizeID", pur_szieid);
                                            db.AddInParam("ColorID", pur_colorid);
                                            db.AddInParam("Qty", objOrderItemInfo.Qty);
                                            db.AddInParam("Usedtype", 1);
                                            db.AddInParam("PHRows", 1);
                                            db.AddInParam("Vchcode", orders);

                                            sql = @"
INSERT INTO BakDlyDetaiL( DlyOrder, SizeID, ColorID, Qty, Usedtype, PHRows, Vchcode) 
VALUES( @DlyOrder, @SizeID, @ColorID, @Qty, @Usedtype, @PHRows, @Vchcode )
";
                                            if (db.ExecSQL(sql))
                                            {
                                                // Each fully written item is recorded against the
                                                // prefixed number. A false result counts as a
                                                // failure.
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + orderindex.OrderID, objOrderItemInfo.Goods.GoodsID.ToString(), objOrderItemInfo.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    tag = "1";
                                                }
                                                else { failCount = failCount + 1; }
                                            }
                                            else { failCount = failCount + 1; }
                                        }
                                        else { failCount = failCount + 1; }
                                    }
                                    else { failCount = failCount + 1; tag = "6"; }
                                }
                                else
                                {
                                    // An unmatched product is listed and counted. The tag "6" set
                                    // here is replaced by "2" after the loop.
                                    strErrGoods += strErrGoods.Trim().Length == 0 ? objOrderItemInfo.Goods.ProductNo : "," + objOrderItemInfo.Goods.ProductNo;
                                    failCount++;
                                    tag = "6";
                                }
                            }
                            // Any failure rolls back the whole voucher with tag "2". Unmatched
                            // product numbers are reported with the unprefixed OrderID.
                            if (failCount > 0)
                            {
                                tag = "2";
                                isok = true;
                                if (strErrGoods.Trim().Length > 0)
                                    new RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "", si.AppKey, "商品编码为：" + strErrGoods + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());
                            }
                        }
                        else
                        {
                            // A gift order without items is rolled back with tag "6".
                            tag = "6";
                            isok = true;
                        }
                    }
                    else
                    {
                        tag = "5";
                        isok = true;
                    }
                    // Cleared before commit or rollback so that an exception from either call does
                    // not lead to a second rollback in the catch.
                    intrans = false;
                    if (isok)
                        db.RollbackTransaction();
                    else
                    {
                        db.CommitTransaction();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception rolls back an open transaction, logs the message and sets tag "5".
                // A fragment is still returned to the caller.
                if (intrans)
                    db.RollbackTransaction();
                ILog log = LogHelper.GetLogger();
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.System);
                tag = "5";
            }
            // Produces exactly one fragment with the raw OrderID and the final tag.
            stroutxml.AppendFormat(responsexml, orderindex.OrderID, tag);

            return stroutxml.ToString();
        }
    }
}
