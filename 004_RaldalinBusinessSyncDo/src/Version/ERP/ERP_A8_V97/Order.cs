/*
 * Writes web-shop orders and member prepayment records into the accounting database, and reads
 * prepayment bills back out for upload to the shop. ImportOrder chooses a path from a shop
 * setting. Setting "1" writes an OrderIndex header with OrderBill lines inline. Any other value
 * hands the list to InsertOrderChuKuDan97, which writes a BillIndex header with SaleBill lines.
 * Gift orders of type "rede" go to the inherited InsertOrderZengSongDan_ERP. Each other new order
 * is written in its own transaction on the shared db object, with parameters added through
 * AddInParam just before the statement that names them, and yields one status in an XML reply.
 * ImportWebVipUserPrestoreMoney creates type 181 bills whose codes start with gallelia_CZD_ and
 * logs every attempt in EcShopUserBalanceMoney. GetERPVipPrestoreMoney reads type 181 bills and
 * account-34 payment lines that are not yet logged as uploaded, skipping the gallelia-prefixed
 * ones.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using Raldalin.Models.Model;
using Raldalin.Models.Model.Orders;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V97
{
    /// <summary>
    /// Extends the previous version's Order and overrides order import, prepayment import and
    /// prepayment reading. Helpers such as InterruptOrders, SubOrderCommentLength, GetDTypeId,
    /// GetOrderComment and InsertOrderZengSongDan_ERP are called without qualification and not
    /// declared in this class, so they come from the base chain.
    /// </summary>
    public class Order : Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V96.Order
    {
        /// <summary>
        /// 导入订单(重写VIRTUAL)
        /// </summary>
        public override String ImportOrder(IDataBase db, List<OrderInfo> liOrderInfo, ShopInfo si, String source)
        {
            // A null db is replaced with the connection from DatabaseContext.GetSoftDB, so every
            // later call in both branches runs on a non-null db.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            // Shop setting softordertype "1" takes the inline path that writes OrderIndex and
            // OrderBill. Any other value, empty included, delegates the whole list to
            // InsertOrderChuKuDan97, which writes BillIndex and SaleBill instead.
            if (si.softordertype == "1")//出库单
            {
                string returnMsg = "";
                int tmpSuc = 0;
                // The reply is one Orders element holding one Order element per processed order,
                // each with the shop order id and a status code. The codes are "1" for imported or
                // already present, "2" for a line problem, "5" for a header or database error and
                // "6" for an order without lines.
                string returnXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string returnXmlDetail = "<Order><OrderId>{0}</OrderId>"
                                       + "<Status>{1}</Status></Order>";
                StringBuilder detail = new StringBuilder();

                // vchtype is used both for the duplicate check and in the header insert. An order
                // already stored under a different bill type is therefore not seen as a duplicate.
                String vchtype = ECSyncFactory.GetConfig().GetVchType(si);
                // The list is replaced by what InterruptOrders returns before iteration; only that
                // returned list is imported and reported.
                liOrderInfo = InterruptOrders(liOrderInfo);
                foreach (OrderInfo order in liOrderInfo)
                {
                    // Orders whose type is "rede" are written by InsertOrderZengSongDan_ERP, and
                    // whatever XML fragment it returns is appended as it is, with no status
                    // handling and no transaction here.
                    if (order.OrderType.ToString() == "rede")
                    {
                        detail.Append(InsertOrderZengSongDan_ERP(db, order, si, source));
                        continue;
                    }
                    // Status starts as "1" and changes only when a check fails, so an order that
                    // already exists is also reported as "1".
                    String status = "1"; //订单状态
                    try
                    {
                        // tmp counts line failures for this order: missing products, failed line
                        // inserts and failed success records. Any non-zero value rolls the whole
                        // order back.
                        int tmp = 0;
                        // The bill code is source followed by the shop order id; source "tb" and
                        // order 123 give "tb123". The insert and the later lookups build the same
                        // concatenation, so all of them must stay identical for the lookups to
                        // find the new header.
                        db.AddInParam("billcode", source + order.OrderID); db.AddInParam("BillType", vchtype);
                        DataTable dtx = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                        // The order is written only when no OrderIndex row has this bill code and
                        // type. Otherwise nothing is touched, and the order is reported with its
                        // unchanged status.
                        if (dtx == null || dtx.Rows.Count == 0)
                        {
                            bool rollback = false;
                            // The transaction opens only after the duplicate check. It is closed
                            // by one of the commit or rollback calls further down, or by the
                            // rollback in the catch block.
                            db.BeginTransaction();
                            // The accounting period is read after the transaction begins and is
                            // written to the header's period column.
                            String period = ECSyncFactory.GetConfig().GetPeriod(db);
                            //默认店铺信息
                            String dtypeid = si.DtypeID; //部门
                            String stypeid = si.StypeID; //仓库

                            String btypeid = "";//购货单位
                            // Customer: an empty member code keeps the shop's default BtypeID.
                            // Otherwise the code is looked up, and an unknown code also falls back
                            // to the shop default instead of failing the order.
                            if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                                if (btypeinfo == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = btypeinfo.BtypeID;
                                }
                            }

                            String etypeid = "";//人员
                            // The employee follows the same rule: the shop default is used when
                            // the order has no employee code or the code is not found.
                            if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo empinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                                if (empinfo == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = empinfo.EtypeID;
                                }
                            }

                            String ktypeid = "";//仓库
                            // The warehouse follows the same rule, but a found warehouse also
                            // replaces stypeid with its own StypeID. The header's STypeID and
                            // every line's Stypeid then follow the order's warehouse instead of
                            // the shop.
                            if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                                if (ktypeinfo == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = ktypeinfo.KtypeID;
                                    stypeid = ktypeinfo.StypeID;
                                }
                            }
                            // The cargo id is read once per order for the resolved warehouse and
                            // reused on every line. GetCurrentCargoID gives "1" when the warehouse
                            // has no cargo row.
                            String _cargoID = GetCurrentCargoID(db, ktypeid);
                            //出入库单
                            db.AddInParam("BillCode", source + order.OrderID); //订单编码
                            // BillDate is the order's creation day, while ReachDate below is the
                            // day of import, both formatted as yyyy-MM-dd.
                            db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd")); //订单日期
                            db.AddInParam("BillType", vchtype);
                            // The buyer memo is passed through SubOrderCommentLength with a limit
                            // of 250 and stored in the explain column, apart from the built
                            // comment below.
                            String Explain = SubOrderCommentLength(order.BuyerMemo, 250);
                            db.AddInParam("Explain", Explain);
                            // The comment always starts with the "gallelia:" prefix. Each shop flag
                            // set to "1" appends one labelled field followed by a space.
                            String _comment = "gallelia:";
                            if (si.payname == "1")
                            {
                                _comment += "付款方式：" + order.PayName + " ";
                            }
                            if (si.orderno == "1")
                            {
                                _comment += "订单号：" + order.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                _comment += "收货人：" + order.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                _comment += "手机：" + order.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                _comment += "电话：" + order.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                _comment += "收货地址：" + order.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                _comment += "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                _comment += "物流配送费：" + order.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                _comment += "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                _comment += "经手人：" + order.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                _comment += "运单号：" + order.TravelNo + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(_comment))
                            {
                                _comment = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】,配送方式："
                                          + order.DlyName + ",物流配送费：" + order.DlyFee;
                            }
                            // A buyer memo that contains 积分换购 adds a bracketed marker after the
                            // flagged fields, before the length limit runs.
                            if (order.BuyerMemo.Contains("积分换购"))
                            {
                                _comment += "【积分换购】";
                            }
                            // The limit of 250 is applied once to the whole joined text rather
                            // than field by field.
                            _comment = SubOrderCommentLength(_comment, 250);
                            db.AddInParam("Comment", _comment); //订单备注
                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            // Checked and RedWord are "0", BillStatus is 0, and the free-text
                            // columns PackWay, GoodsNumber and WayMode are empty strings.
                            db.AddInParam("Checked", "0");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dtypeid);
                            db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                            // The TEL column receives the delivery method name, and Checke, the
                            // operator column, receives the same employee id as EtypeId.
                            db.AddInParam("TEL", order.DlyName);
                            db.AddInParam("Checke", etypeid);
                            db.AddInParam("PackWay", "");
                            // Header tax is the shop's importordertax, or "0" when that setting is
                            // null or empty.
                            db.AddInParam("Tax", String.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("BillStatus", 0);
                            db.AddInParam("GoodsNumber", "");
                            db.AddInParam("etypeid2", "");
                            db.AddInParam("WayMode", "");
                            // WayBillCode is the order's tracking number, the same value that can
                            // also appear in the comment when yundanhao is set.
                            db.AddInParam("WayBillCode", order.TravelNo);
                            // TotalMoney and Ntotalmoney start as the order's FinalFee, and
                            // TotalQty starts as ItemsQty. After all lines succeed, these three
                            // are replaced by the sums of the inserted lines.
                            db.AddInParam("TotalMoney", order.FinalFee);
                            db.AddInParam("TotalQty", order.ItemsQty);//订单总数量
                            db.AddInParam("CustomerTotal", 0);
                            // CID is 1, and DealBTypeID repeats the resolved customer.
                            db.AddInParam("CID", 1);
                            db.AddInParam("DealBTypeID", btypeid);
                            db.AddInParam("Ntotalmoney", order.FinalFee);
                            // Every column except Rate comes from a parameter added above; Rate is
                            // written as the literal 1.
                            String sql = @"INSERT INTO [OrderIndex] 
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
                            // A failed header insert marks the order "5" and skips all line work.
                            // The rollback itself happens after this branch.
                            Boolean isSuccess = db.ExecSQL(sql);
                            if (!isSuccess)
                            {
                                status = "5";
                                rollback = true;
                            }
                            else
                            {
                                String _billnumberid = "";
                                // billcode and BillType are added again for this lookup. Ordering
                                // by billNumberId descending returns the newest header with this
                                // code and type, the one just inserted.
                                db.AddInParam("billcode", source + order.OrderID); db.AddInParam("BillType", vchtype);
                                DataTable dt_bill = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                // When the new header cannot be found, the status becomes "5" and
                                // the rollback flag is set. The line section below still runs with
                                // an empty bill number, and a later failing check can replace the
                                // status.
                                if (dt_bill == null || dt_bill.Rows.Count == 0)
                                {
                                    rollback = true;
                                    status = "5";
                                }
                                else
                                {
                                    _billnumberid = dt_bill.Rows[0]["billNumberId"].ToString();
                                }
                                //出库单明细
                                List<OrderItemInfo> liOrderItem = order.OrderItems;
                                // An order without lines is rolled back and reported as "6".
                                if (liOrderItem == null || liOrderItem.Count == 0)
                                {
                                    rollback = true;
                                    status = "6";//6，明细找不到，退出
                                }
                                else
                                {
                                    #region 台账总额
                                    // These totals collect only lines that were inserted:
                                    // _alltotal adds each line's tax-inclusive total, and _allqty
                                    // adds its quantity.
                                    decimal _alltotal = 0; decimal _allqty = 0;
                                    #endregion
                                    String errorproductno = "";
                                    // Each line is resolved to a product by its ProductNo. A
                                    // missing product is counted in tmp and its code collected,
                                    // and the loop moves on, so all missing codes end up in one
                                    // message.
                                    foreach (OrderItemInfo orderitem in liOrderItem)
                                    {
                                        String ptypeid = "";
                                        ProductInfo pufo = ECSyncFactory.GetProduct().GetProductInfo(db, orderitem.Goods.ProductNo);
                                        if (pufo == null)
                                        {
                                            tmp = tmp + 1;
                                            // Codes are joined with commas: the first missing code
                                            // is stored alone and later ones get a leading comma,
                                            // giving for example "A1,B2".
                                            errorproductno += errorproductno.Trim().Length == 0 ? orderitem.Goods.ProductNo : ("," + orderitem.Goods.ProductNo);
                                            continue;
                                        }
                                        else
                                        {
                                            ptypeid = pufo.ProductID.ToString();
                                        }

                                        // The base unit id comes from the unit row matching the
                                        // product's base unit, or "0" when there is none. The sale
                                        // unit row, if any, supplies the secondary unit, its rate
                                        // and the converted quantity.
                                        String _unitid = GetCurrentPtypeUnitID(db, ptypeid);
                                        DataTable dtmunitinfo = GetCurrentPtypeMUnitID(db, ptypeid);
                                        String munitid = "0";
                                        String mqty = "1";
                                        String munitrate = "1";
                                        // Without a sale unit row, the line uses the base unit,
                                        // the order quantity unchanged and a rate of 1.
                                        if (dtmunitinfo == null || dtmunitinfo.Rows.Count == 0)
                                        {
                                            //即没有辅助计量单位没有设置主计量单位
                                            munitid = _unitid;
                                            mqty = orderitem.Qty.ToString();
                                            munitrate = "1";
                                        }
                                        else
                                        {
                                            munitid = dtmunitinfo.Rows[0]["unitsid"].ToString();
                                            // With a sale unit row, MQty is the order quantity
                                            // divided by its rate, formatted to two decimals; 10
                                            // units at rate 4 give "2.50". A rate of zero, or one
                                            // that does not parse, throws, and the outer catch
                                            // turns that into status "5".
                                            mqty = (orderitem.Qty / decimal.Parse(dtmunitinfo.Rows[0]["rate"].ToString())).ToString("0.00");
                                            munitrate = dtmunitinfo.Rows[0]["rate"].ToString();
                                        }
                                        db.AddInParam("MUnitID", munitid);
                                        db.AddInParam("MQty", mqty);//辅助计量数量=订单明细数量/计量比  进1法  支持小数点输入带入软件
                                        db.AddInParam("MUnitRate", munitrate);

                                        // billNumberID ties each line to the header found above.
                                        db.AddInParam("billNumberID", _billnumberid);//主表逐渐整数
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", orderitem.Qty);
                                        db.AddInParam("price", orderitem.Price);
                                        db.AddInParam("ReachQty", 0);
                                        // The line comment is the item memo cut to its first 100
                                        // characters, or an empty string when the memo is null.
                                        db.AddInParam("Comment", (orderitem.ItemMemo != null && orderitem.ItemMemo.Length > 100) ? orderitem.ItemMemo.Substring(0, 100) : (orderitem.ItemMemo == null ? "" : orderitem.ItemMemo));
                                        db.AddInParam("Checked", 0);
                                        db.AddInParam("TeamNO1", "");
                                        // ReachQty, PassQty, IsUnit2 and Checked all start at 0
                                        // for each line, and TeamNO1 is empty.
                                        db.AddInParam("PassQty", 0);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("Discount", 1);
                                        decimal NTaxPrice = 0; decimal NTaxTotal = 0;
                                        // Tax rate selection: an item tax that is empty, "0" or
                                        // "0.00" falls back to the shop's importordertax. It falls
                                        // back to "0" when that setting is also empty or "0".
                                        String _tax = orderitem.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                _tax = "0";
                                            }
                                            else
                                            {
                                                _tax = si.importordertax;
                                            }

                                        }
                                        // This test runs on the chosen rate, so a shop setting of
                                        // "0.00" also ends in the untaxed branch. There, the
                                        // tax-inclusive price and total equal the plain ones, and
                                        // both tax amounts are 0.
                                        if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")//没有税
                                        {
                                            NTaxPrice = orderitem.Price;
                                            NTaxTotal = orderitem.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            // The rate is a percentage added on top. Price 100 and
                                            // total 200 at tax "13" give NTaxPrice 113, NTaxTotal
                                            // 226, and TaxMoney and NTaxMoney of 26. A rate that
                                            // is not a number throws and ends in status "5".
                                            NTaxPrice = orderitem.Price + orderitem.Price * decimal.Parse(_tax) / 100;
                                            NTaxTotal = orderitem.Total + orderitem.Total * decimal.Parse(_tax) / 100;
                                            db.AddInParam("TaxMoney", orderitem.Total * decimal.Parse(_tax) / 100);
                                            db.AddInParam("NTaxMoney", orderitem.Total * decimal.Parse(_tax) / 100);
                                        }
                                        // The sale, discount and untaxed price columns all take
                                        // the item price, consistent with Discount being fixed at
                                        // 1 above.
                                        db.AddInParam("total", orderitem.Total);
                                        db.AddInParam("DiscountPrice", orderitem.Price);
                                        db.AddInParam("SalePrice", orderitem.Price); //销售单价

                                        db.AddInParam("NSalePrice", orderitem.Price);
                                        db.AddInParam("NSaleTotal", orderitem.Total);
                                        db.AddInParam("NDiscountPrice", orderitem.Price);
                                        db.AddInParam("NTotal", orderitem.Total);
                                        db.AddInParam("NTaxPrice", NTaxPrice);
                                        db.AddInParam("NTaxTotal", NTaxTotal);
                                        db.AddInParam("MSalePrice", orderitem.Price);
                                        db.AddInParam("MDiscountPrice", orderitem.Price);
                                        db.AddInParam("MTaxPrice", NTaxPrice);
                                        //当前销售价(外币)CurMSalePrice，
                                        decimal CurMSalePrice = 0; decimal CurMTaxPrice = 0;
                                        try
                                        {
                                            // The secondary-unit prices are the base-unit prices
                                            // times the unit rate. Price 100 at rate 4 gives
                                            // CurMSalePrice 400, and a tax-inclusive 113 gives
                                            // CurMTaxPrice 452. A rate that does not parse sets
                                            // both to 0 instead of failing the line.
                                            CurMSalePrice = decimal.Parse(munitrate) * orderitem.Price;
                                            CurMTaxPrice = decimal.Parse(munitrate) * NTaxPrice;
                                        }
                                        catch
                                        {
                                            CurMSalePrice = 0;
                                            CurMTaxPrice = 0;
                                        }
                                        db.AddInParam("CurMSalePrice", CurMSalePrice);
                                        db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                        db.AddInParam("CurMTaxPrice", CurMTaxPrice);

                                        db.AddInParam("TaxPrice", NTaxPrice);
                                        db.AddInParam("TaxTotal", NTaxTotal);
                                        db.AddInParam("SaleTotal", orderitem.Total);

                                        // Tax stores the chosen rate string itself, for example
                                        // "13". KTypeID and Stypeid repeat the header's warehouse
                                        // and store ids.
                                        db.AddInParam("Tax", _tax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("FromBillNumberID", 0);
                                        db.AddInParam("FromBillID", 0);
                                        db.AddInParam("ReachTotal", 0);
                                        db.AddInParam("ReachTaxTotal", 0);
                                        db.AddInParam("RequestBillNumberID", 0);
                                        db.AddInParam("RequestBillID", 0);
                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);//子表自动增加整数
                                        // CargoID is the order-level cargo id, and UnitID is this
                                        // product's base unit id.
                                        db.AddInParam("CargoID", _cargoID);
                                        db.AddInParam("UnitID", _unitid);
                                        Boolean isSuccess2Dt = db.ExecSQL(@"insert into OrderBill(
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
                                                                RequestBillID,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate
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
                                                                @RequestBillID,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate
                                                                )");
                                        // A failed line insert counts in tmp and skips both the
                                        // running totals and the success record for that line.
                                        if (!isSuccess2Dt)
                                        {
                                            tmp = tmp + 1;
                                            continue;
                                        }
                                        else
                                        {
                                            _alltotal += NTaxTotal; _allqty += orderitem.Qty;
                                        }


                                        // Each inserted line is also recorded through
                                        // InsertIntoSucOrders with the bill code, goods id,
                                        // product id and shop AppKey. It is passed db, the
                                        // connection holding the open transaction, and a false
                                        // result counts as a line failure.
                                        if (!new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, orderitem.Goods.GoodsID.ToString(), orderitem.Goods.ProductID.ToString(), si.AppKey))
                                        {
                                            tmp = tmp + 1;
                                            continue;
                                        }
                                        else
                                        {
                                            if (tmp <= 0)
                                            {
                                                tmpSuc++;
                                            }
                                        }
                                    }
                                    // One failing line is enough to roll back the header and every
                                    // line already inserted, and the order is reported as "2".
                                    if (tmp > 0)
                                    {
                                        status = "2";//部门商品有问题
                                        rollback = true;
                                        // Missing product codes are also written through
                                        // InsertIntoNotSucOrders, using the shop order id without
                                        // source and the order's creation time. This call is not
                                        // given db.
                                        if (errorproductno.Trim().Length > 0)
                                            new BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + errorproductno + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                    }
                                    else
                                    {
                                        //更新OrderIndex,TotalMoney,Ntotalmoney,totalqty
                                        db.AddInParam("_alltotal", _alltotal);
                                        // The header's TotalMoney, Ntotalmoney and totalqty are
                                        // replaced by the line sums only when every line
                                        // succeeded. The stored total then includes line tax
                                        // rather than the order's FinalFee.
                                        db.AddInParam("_allqty", _allqty);
                                        db.AddInParam("billNumberId", _billnumberid);
                                        db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");
                                    }
                                }
                            }
                            // Commit or rollback happens once per new order, after all of its
                            // writes, so the header and its lines are kept or dropped together.
                            if (rollback) { db.RollbackTransaction(); }
                            else { db.CommitTransaction(); }
                            returnMsg += order.OrderID + ",";
                        }
                        else
                        {
                            returnMsg += order.OrderID + ",";
                        }

                    }
                    catch (Exception ex)
                    {
                        db.RollbackTransaction();
                        // Any exception, including parse errors and null members, is logged
                        // with its message at Info level, any open transaction is rolled back,
                        // and the order is reported as "5".
                        ILog logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog(LogType.Info);
                        status = "5";//管家婆出错
                    }
                    // One Order element is appended for each non-gift order, whether it was
                    // imported, skipped as already present, or failed.
                    detail.AppendFormat(returnXmlDetail, order.OrderID, status
                                           );
                }
                return string.Format(returnXml, detail.ToString());
            }
            else
            {
                return InsertOrderChuKuDan97(db, liOrderInfo, si, source);
            }
        }

        /// <summary>
        /// 导入出库单
        /// </summary>
        protected string InsertOrderChuKuDan97(IDataBase db, List<OrderInfo> liOrderInfo, ShopInfo si, String source)
        {
            // Follows the same per-order flow as the inline branch of ImportOrder: duplicate
            // check, transaction, header, lines and one XML status. It writes BillIndex and
            // SaleBill instead, resolves ids through the inherited helpers, and does not rewrite
            // the header totals from the lines at the end.
            int tmpSuc = 0;
            string returnMsg = "";
            string returnXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string returnXmlDetail = "<Order><OrderId>{0}</OrderId>"
                                   + "<Status>{1}</Status></Order>";
            StringBuilder detail = new StringBuilder();

            String vchtype = ECSyncFactory.GetConfig().GetVchType(si);
            liOrderInfo = InterruptOrders(liOrderInfo);
            foreach (OrderInfo order in liOrderInfo)
            {
                if (order.OrderType.ToString() == "rede")
                {
                    detail.Append(InsertOrderZengSongDan_ERP(db, order, si, source));
                    continue;
                }
                String status = "1"; //订单状态
                try
                {
                    int tmp = 0;
                    db.AddInParam("billcode", source + order.OrderID); db.AddInParam("BillType", vchtype);
                    // Duplicates are checked in BillIndex by bill code and type; the header lookup
                    // after the insert uses the bill code alone.
                    DataTable dtx = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dtx == null || dtx.Rows.Count == 0)
                    {
                        bool rollback = false;

                        db.BeginTransaction();
                        String period = ECSyncFactory.GetConfig().GetPeriod(db);
                        //默认店铺信息
                        String dtypeid = GetDTypeId(db, order, si); //部门
                        String stypeid = GetSTypeId(db, order, si); //仓库
                        String btypeid = GetBTypeId(db, order, si);//购货单位
                        String etypeid = GetETypeId(db, order, si);//人员
                        String ktypeid = GetKTypeId(db, order, si);//仓库
                        // The buyer memo, limited to 120, fills the explain column.
                        // GetOrderComment's text fills the comment column, the reverse of what the
                        // variable names suggest.
                        String _comment = SubOrderCommentLength(order.BuyerMemo, 120);
                        String _explain = GetOrderComment(order, si);
                        // _atypeid depends on the store id and bill type and is written to
                        // ATypeID1. The cargo id and VIP card id are read once per order and
                        // reused.
                        String _atypeid = GetAtypeid(db, stypeid, vchtype);
                        String _cargoID = GetCurrentCargoID(db, ktypeid);
                        String _vipcardID = GetVipCardID(db, order);
                        string _carecode = Raldalin.Infrastructure.Utilities.WebConfigHelper.GetVersion();
                        bool flag = (_carecode.Contains("ERP_A8_V95") || _carecode.Contains("ERP_V3_II_V95") || _carecode.Contains("ERP_A8_V97") || _carecode.Contains("FZ_NET_II_top_82") || _carecode.Contains("FZ_NET_II_top_90")) && si.downyushoukuandan == "1";
                        flag = false;
                        if (order.OrderPays.Count == 1 && flag)
                        {
                            //订单导入返回收款单时，预存款不再更新账户，改为更新预存款余额
                            db.AddInParam("totalinmoney", order.OrderPays[0].PayMoney);
                            db.AddInParam("ntotalinmoney", order.OrderPays[0].PayMoney);
                            if (order.MemberIsType != "0")
                            {
                                db.AddInParam("atypeid", "39");
                            }
                            else if (order.MemberIsType == "0")
                            {
                                db.AddInParam("atypeid", "34");
                            }
                        }
                        else
                        {
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("ntotalinmoney", 0);
                            db.AddInParam("atypeid", "");
                        }

                        db.AddInParam("BillCode", source + order.OrderID); //订单编码
                        db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd")); //订单日期
                        db.AddInParam("BillType", vchtype);

                        db.AddInParam("Explain", _comment);
                        db.AddInParam("Comment", _explain);

                        // Type "0" uses the customer whose user code is 'hyklskh' together with
                        // the order's VIP card id. Any other type, "1" or empty included, uses the
                        // resolved customer with no card (-1).
                        if (order.MemberIsType != "0")
                        {
                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("DealBTypeID", btypeid);
                            db.AddInParam("VipCardID", "-1");
                        }
                        else if (order.MemberIsType == "0")
                        {
                            // The customer whose user code is 'hyklskh' is read through a new
                            // connection from DatabaseContext.GetSoftDB rather than through db.
                            IDataBase db1 = DatabaseContext.GetSoftDB();
                            string btypeid1 = db1.GetString("select typeid from btype where usercode='hyklskh'");
                            db.AddInParam("BtypeId", btypeid1);
                            db.AddInParam("DealBTypeID", btypeid1);
                            db.AddInParam("VipCardID", _vipcardID);
                        }
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        // Checke receives the employee id, and draft is true, so the header is
                        // written with the draft flag set.
                        db.AddInParam("Checke", etypeid);//操作人
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        db.AddInParam("TEL", order.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", String.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", order.TravelNo);
                        // totalmoney adds the discounts back onto the paid amount, and
                        // preferencemoney holds the discounts. FinalFee 90, PmtFee 5 and
                        // CouponFaceValue 5 give totalmoney 100 and preferencemoney 10;
                        // NPreferenceMoney and Ntotalmoney repeat the same values.
                        db.AddInParam("totalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);
                        db.AddInParam("preferencemoney", order.PmtFee + order.CouponFaceValue);
                        db.AddInParam("NPreferenceMoney", order.PmtFee + order.CouponFaceValue);



                        db.AddInParam("totalqty", order.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);
                        db.AddInParam("checkTime", DateTime.Now);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        // Audit_explain stores the bill code, so the shop order reference appears
                        // in that column as well as in Billcode.
                        db.AddInParam("Audit_explain", source + order.OrderID);//订单主表备注字段写上订单号
                        db.AddInParam("OtherInOutType", "-1");

                        db.AddInParam("CID", 1);
                        db.AddInParam("DealBTypeID", btypeid);
                        db.AddInParam("atypeid1", _atypeid);

                        db.AddInParam("Ntotalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);
                        string sql = "";

                        // Besides the parameters, the insert writes two literals: alertday 9999
                        // and Rate 1.
                        sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,VipCardID )
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, @atypeid, @draft, @CID, @DealBTypeID, @Ntotalmoney, @atypeid1, 1,@preferencemoney,@NPreferenceMoney,@ntotalinmoney,@VipCardID )";


                        Boolean isSuccess = db.ExecSQL(sql);


                        // A failed header insert reports "5", and the payment and line sections
                        // are skipped.
                        if (!isSuccess)
                        {
                            status = "5";
                            rollback = true;
                        }
                        else
                        {
                            //订单明细导入
                            String _billnumberid = "";
                            db.AddInParam("billcode", source + order.OrderID);
                            // The newest BillIndex row with this bill code, of any bill type,
                            // supplies the billNumberId for the lines.
                            DataTable dt_bill = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                            if (dt_bill == null || dt_bill.Rows.Count == 0)
                            {
                                rollback = true;
                                status = "5";
                            }
                            else
                            {
                                _billnumberid = dt_bill.Rows[0]["billNumberId"].ToString();
                            }
                            if (flag)
                            {
                                foreach (OrderPays pays in order.OrderPays)
                                {
                                    db.AddInParam("PayNo", pays.PayNo);
                                    DataTable payinfo = db.GetDataTable("select nId from Ac_Items where usercode=@PayNo");
                                    String _payid = "";
                                    if (payinfo != null && payinfo.Rows.Count > 0 && pays.PayNo != "")
                                    {
                                        _payid = payinfo.Rows[0]["nId"].ToString();
                                    }
                                    else
                                    {
                                        if (order.MemberIsType != "0")
                                        {
                                            _payid = "39";
                                        }
                                        else if (order.MemberIsType == "0")
                                        {
                                            _payid = "34";
                                        }
                                    }
                                    db.AddInParam("BillNumberId", _billnumberid);
                                    db.AddInParam("Total", pays.PayMoney);
                                    db.AddInParam("ATypeID", _payid);
                                    if (order.MemberIsType != "0")
                                    {
                                        db.AddInParam("VipCardID", -1);
                                    }
                                    else if (order.MemberIsType == "0")
                                    {
                                        db.AddInParam("VipCardID", int.Parse(_vipcardID));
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

                            //出库单明细
                            List<OrderItemInfo> liOrderItem = order.OrderItems;
                            // An order without lines is rolled back and reported as "6", as in
                            // ImportOrder.
                            if (liOrderItem == null || liOrderItem.Count == 0)
                            {
                                rollback = true;
                                status = "6";//6，明细找不到，退出
                            }
                            else
                            {
                                #region 台账总额
                                decimal _alltotal = 0; decimal _allqty = 0;
                                decimal tempCouponFaceValue = 0;
                                #endregion
                                String errorproductno = "";
                                // For each line, missing product codes are collected as in
                                // ImportOrder, units and the converted quantity come from the same
                                // two unit helpers, and the tax rate falls back to the shop
                                // setting by the same rules.
                                foreach (OrderItemInfo orderitem in liOrderItem)
                                {
                                    String ptypeid = "";
                                    ProductInfo pufo = ECSyncFactory.GetProduct().GetProductInfo(db, orderitem.Goods.ProductNo);
                                    if (pufo == null)
                                    {
                                        tmp = tmp + 1;
                                        errorproductno += errorproductno.Trim().Length == 0 ? orderitem.Goods.ProductNo : ("," + orderitem.Goods.ProductNo);
                                        continue;
                                    }
                                    else
                                    {
                                        ptypeid = pufo.ProductID.ToString();
                                    }
                                    String _unitid = GetCurrentPtypeUnitID(db, ptypeid);
                                    DataTable dtmunitinfo = GetCurrentPtypeMUnitID(db, ptypeid);
                                    String munitid = "0";
                                    String mqty = "1";
                                    String munitrate = "1";
                                    if (dtmunitinfo == null || dtmunitinfo.Rows.Count == 0)
                                    {
                                        //即没有辅助计量单位没有设置主计量单位
                                        munitid = _unitid;
                                        mqty = orderitem.Qty.ToString();
                                        munitrate = "1";
                                    }
                                    else
                                    {
                                        munitid = dtmunitinfo.Rows[0]["unitsid"].ToString();
                                        // As before, quantity 10 at rate 4 gives MQty "2.50", and
                                        // a zero rate throws into the catch.
                                        mqty = (orderitem.Qty / decimal.Parse(dtmunitinfo.Rows[0]["rate"].ToString())).ToString("0.00");
                                        munitrate = dtmunitinfo.Rows[0]["rate"].ToString();
                                    }
                                    db.AddInParam("MUnitID", munitid);
                                    db.AddInParam("MQty", mqty);//辅助计量数量=订单明细数量/计量比  进1法  支持小数点输入带入软件
                                    db.AddInParam("MUnitRate", munitrate);

                                    db.AddInParam("billNumberID", _billnumberid);//主表逐渐整数
                                    db.AddInParam("ptypeid", ptypeid);
                                    db.AddInParam("qty", orderitem.Qty);
                                    // discount is fixed at 1, and costprice and goodsno are 0, so
                                    // the line price columns below all equal the item price.
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("costprice", 0);
                                    db.AddInParam("goodsno", 0);
                                    decimal NTaxPrice = 0; decimal NTaxTotal = 0;
                                    String _tax = orderitem.Tax;
                                    if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                    {
                                        if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                        {
                                            _tax = "0";
                                        }
                                        else
                                        {
                                            _tax = si.importordertax;
                                        }

                                    }
                                    if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")//没有税
                                    {
                                        NTaxPrice = orderitem.Price;
                                        NTaxTotal = orderitem.Total;
                                        db.AddInParam("TaxMoney", 0);
                                        db.AddInParam("NTaxMoney", 0);
                                    }
                                    else
                                    {
                                        // Tax is added as a percentage of price and total. Price
                                        // 50 and total 150 at tax "6" give NTaxPrice 53, NTaxTotal
                                        // 159 and TaxMoney 9.
                                        NTaxPrice = orderitem.Price + orderitem.Price * decimal.Parse(_tax) / 100;
                                        NTaxTotal = orderitem.Total + orderitem.Total * decimal.Parse(_tax) / 100;
                                        db.AddInParam("TaxMoney", orderitem.Total * decimal.Parse(_tax) / 100);
                                        db.AddInParam("NTaxMoney", orderitem.Total * decimal.Parse(_tax) / 100);
                                    }
                                    db.AddInParam("total", orderitem.Total);
                                    db.AddInParam("DiscountPrice", orderitem.Price);
                                    db.AddInParam("SalePrice", orderitem.Price); //销售单价

                                    db.AddInParam("NSalePrice", orderitem.Price);
                                    db.AddInParam("NSaleTotal", orderitem.Total);
                                    db.AddInParam("NDiscountPrice", orderitem.Price);
                                    db.AddInParam("NTotal", orderitem.Total);
                                    db.AddInParam("NTaxPrice", NTaxPrice);
                                    db.AddInParam("NTaxTotal", NTaxTotal);
                                    db.AddInParam("MSalePrice", orderitem.Price);
                                    db.AddInParam("MDiscountPrice", orderitem.Price);
                                    db.AddInParam("MTaxPrice", NTaxPrice);
                                    //当前销售价(外币)CurMSalePrice，

                                    if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                                    {
                                        db.AddInParam("CurMSalePrice", null);
                                    }

                                    // The three CurM price columns take the plain item price, not
                                    // scaled by the unit rate as they are in ImportOrder.
                                    db.AddInParam("CurMSalePrice", orderitem.Price);
                                    db.AddInParam("CurMDiscountPrice", orderitem.Price);
                                    db.AddInParam("CurMTaxPrice", orderitem.Price);

                                    db.AddInParam("TaxPrice", NTaxPrice);
                                    db.AddInParam("TaxTotal", NTaxTotal);
                                    db.AddInParam("SaleTotal", orderitem.Total);
                                    // The line comment comes from GetOrderitemsComment rather than
                                    // the 100-character memo cut used by ImportOrder.
                                    String _detailcomment = GetOrderitemsComment(orderitem);

                                    db.AddInParam("Comment", _detailcomment);
                                    // OrderID, GoodsOrder and GoodsCostPrice are -1, while
                                    // InputCostPrice, BackQty, GoodsCostTotal and ShareFee are 0.
                                    // OutFactoryDate is the import time.
                                    db.AddInParam("OrderID", -1);
                                    db.AddInParam("IsUnit2", 0);
                                    db.AddInParam("InputCostPrice", 0);
                                    db.AddInParam("GoodsOrder", -1);
                                    db.AddInParam("BackQty", 0);
                                    db.AddInParam("GoodsCostPrice", -1);
                                    db.AddInParam("GoodsCostTotal", 0);

                                    db.AddInParam("Tax", _tax);
                                    db.AddInParam("KTypeID", ktypeid);
                                    db.AddInParam("Stypeid", stypeid);
                                    db.AddInParam("ShareFee", 0);
                                    db.AddInParam("OutFactoryDate", DateTime.Now);
                                    db.AddInParam("ItemID", 0);
                                    db.AddInParam("IsCombined", 0);
                                    db.AddInParam("CargoID", _cargoID);
                                    db.AddInParam("UnitID", _unitid);

                                    sql = @"
                                        INSERT  INTO SaleBill ( billNumberID, ptypeid, qty, SalePrice, Discount, DiscountPrice, costprice, total, TaxPrice,
                                                                TaxTotal, Comment, OrderID, IsUnit2, InputCostPrice, GoodsOrder, BackQty, GoodsCostPrice,
                                                                GoodsCostTotal, SaleTotal, Tax, KTypeID, Stypeid, ShareFee, OutFactoryDate, NSalePrice,
                                                                NSaleTotal, NDiscountPrice, NTotal, NTaxPrice, NTaxTotal, MQty, MSalePrice, MDiscountPrice,
                                                                MTaxPrice, CurMSalePrice, CurMDiscountPrice, CurMTaxPrice, ItemID, IsCombined, UnitID, MUnitID,
                                                                CargoID, TaxMoney, NTaxMoney, MUnitRate )
                                        VALUES  ( @billNumberID, @ptypeid, @qty, @SalePrice, @Discount, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxTotal,
                                                  @Comment, @OrderID, @IsUnit2, @InputCostPrice, @GoodsOrder, @BackQty, @GoodsCostPrice, @GoodsCostTotal,
                                                  @SaleTotal, @Tax, @KTypeID, @Stypeid, @ShareFee, @OutFactoryDate, @NSalePrice, @NSaleTotal, @NDiscountPrice,
                                                  @NTotal, @NTaxPrice, @NTaxTotal, @MQty, @MSalePrice, @MDiscountPrice, @MTaxPrice, @CurMSalePrice,
                                                  @CurMDiscountPrice, @CurMTaxPrice, @ItemID, @IsCombined, @UnitID, @MUnitID, @CargoID, @TaxMoney, @NTaxMoney,
                                                  @MUnitRate )";

                                    // A failed line insert counts in tmp and skips the success
                                    // record. Successful lines add to the running sums.
                                    Boolean isSuccess2Dt = db.ExecSQL(sql);
                                    if (!isSuccess2Dt)
                                    {
                                        tmp = tmp + 1;
                                        continue;
                                    }
                                    else
                                    {
                                        _alltotal += NTaxTotal; _allqty += orderitem.Qty;
                                        tempCouponFaceValue += (orderitem.CouponFaceValue + orderitem.PmtFee);
                                    }
                                    // Each inserted line is recorded through InsertIntoSucOrders
                                    // on db, and a false result counts as a failure that rolls
                                    // back the order.
                                    if (!new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, orderitem.Goods.GoodsID.ToString(), orderitem.Goods.ProductID.ToString(), si.AppKey))
                                    {
                                        tmp = tmp + 1;
                                        continue;
                                    }
                                    else
                                    {
                                        if (tmp <= 0)
                                        {
                                            tmpSuc++;
                                        }
                                    }
                                }
                                // Any line failure rolls back the whole bill with status "2", and
                                // missing product codes are written through
                                // InsertIntoNotSucOrders. On success, the header keeps the totals
                                // computed from the order fees.
                                if (tmp > 0)
                                {
                                    status = "2";//部门商品有问题
                                    rollback = true;
                                    if (errorproductno.Trim().Length > 0)
                                        new BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + errorproductno + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                }
                            }
                        }
                        // One commit or rollback runs per new order, after the header, payment
                        // rows and lines have all been written.
                        if (rollback) { db.RollbackTransaction(); }
                        else { db.CommitTransaction(); }
                        returnMsg += order.OrderID + ",";
                    }
                    else
                    {
                        returnMsg += order.OrderID + ",";
                    }

                }
                catch (Exception ex)
                {
                    db.RollbackTransaction();
                    // Exceptions are logged, any open transaction is rolled back, and the order
                    // is reported as "5".
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Info);
                    status = "5";//管家婆出错
                }
                // One Order element is appended for each non-gift order, whatever its outcome.
                detail.AppendFormat(returnXmlDetail, order.OrderID, status
                                       );
            }
            return string.Format(returnXml, detail.ToString());
        }

        /// <summary>
        /// 获取商品当前的仓库id
        /// </summary>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        private String GetCurrentCargoID(IDataBase db, String ktypeid)
        {
            // Returns the first CargoID configured for the warehouse, or "1" when the lookup finds
            // none, so every line still gets a cargo id. With no ORDER BY, the database decides
            // which row counts as first.
            db.AddInParam("ktypeid", ktypeid);
            DataTable dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";
            }
            else {
                return dt.Rows[0]["CargoID"].ToString();
            }
        }

        /// <summary>
        /// 获取商品辅助计量单位信息
        /// </summary>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, String ptypeid)
        {
            // Returns the unit rows whose UnitsId equals the product's sale unit, or null when
            // none match. Callers read the first row's unitsid and rate by name, which DataRow
            // resolves without regard to case.
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select " +
                                           "  p1.UnitsId,p1.Rate,p2.saleunitid" +
                                           "  from PType_Units_Ext p1, ptype p2 " +
                                           "  where  p1.ptypeid=p2.typeid" +
                                           "  and p1.ptypeid=@ptypeid " +
                                           "  and p2.SaleUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else {
                return dt;
            }
        }
        /// <summary>
        /// Looks up the product's base unit in the same unit table and returns its UnitsId, or "0"
        /// when the product has no matching row.
        /// </summary>
        private String GetCurrentPtypeUnitID(IDataBase db, String ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select " +
                                           "  p1.UnitsId,p1.Rate,p2.baseUnitId" +
                                           "  from PType_Units_Ext p1, ptype p2 " +
                                           "  where  p1.ptypeid=p2.typeid" +
                                           "  and p1.ptypeid=@ptypeid " +
                                           "  and p2.baseUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            else {
                return dt.Rows[0]["UnitsId"].ToString();
            }
        }



        /// <summary>
        /// 导入会员预存款(重点:文员的支付方式编号不是Atype数据库主键值)
        /// </summary>
        public override String ImportWebVipUserPrestoreMoney(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db is replaced with the connection from DatabaseContext.GetSoftDB.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            int tmpSuc = 0;
            // The reply wraps one UIDs element per record with its UID, a status of "1" for a
            // created bill or "2" otherwise, and the failure reason, which is empty on success.
            string returnXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><UserPrestoreMoney>{0}</UserPrestoreMoney>";
            string returnXmlDetail = "<UIDs><UID>{0}</UID>"
                                   + "<Status>{1}</Status><FailureReasons>{2}</FailureReasons></UIDs>";
            string returnMsg = "";
            // Every prepayment bill is written with bill type "181", the same type that
            // GetERPVipPrestoreMoney selects.
            String VchType = "181";
            StringBuilder detail = new StringBuilder();
            foreach (WebUserChargeLog info in li)
            {
                try
                {
                    int tmp = 0;
                    String errorReason = "";//错误原因
                    Boolean rollback = false;
                    String _atypeid = "";
                    // The bill code is "gallelia_CZD_" + UID. It is the duplicate key, and its
                    // prefix also lets GetERPVipPrestoreMoney leave these imported bills out of
                    // the upload.
                    db.AddInParam("billcode", "gallelia_CZD_" + info.UID.ToString());
                    db.AddInParam("BillType", VchType);
                    DataTable dtx = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // An existing bill with the same code and type stops the record with the
                    // already-exists reason, and no second bill is created.
                    if (dtx == null || dtx.Rows.Count == 0)
                    {
                        //开始生成预存款单
                        //1.找到往来单位vipcardid
                        String cardid = ""; bool isVipBtypeID = false; DataTable dtvip = new DataTable();
                        // The record's BtypeID is looked up as a VipCardID in nVipCardSign. An
                        // empty value or no match means no card; a match also supplies the card's
                        // current cZyeMoney for the bill.
                        if (ValidationHelper.IsNullOrEmpty(info.BtypeID.ToString()))
                        {
                            isVipBtypeID = false;
                        }
                        else
                        {
                            db.AddInParam("VipCardID", info.BtypeID.ToString());
                            dtvip = db.GetDataTable("select VipCardID,cZyeMoney from nVipCardSign where VipCardID=@VipCardID");
                            if (dtvip == null || dtvip.Rows.Count == 0)
                            {
                                isVipBtypeID = false;
                            }
                            else
                            {
                                isVipBtypeID = true;
                                cardid = dtvip.Rows[0]["VipCardID"].ToString();
                            }
                        }
                        //2.找到账户信息
                        Boolean isPayNumber = false;
                        // Account: an empty PayTypeNumber means no account. A number that is not
                        // found still counts as an account and uses id "1", and a found one uses
                        // the PayTypeNumber returned by GetAtypeInfoByPayTypeNumber.
                        if (ValidationHelper.IsNullOrEmpty(info.PayTypeNumber.ToString()))
                        {
                            isPayNumber = false;
                        }
                        else
                        {
                            WebUserChargeLog atypeinfo = ECSyncFactory.GetConfig().GetAtypeInfoByPayTypeNumber(db, info.PayTypeNumber);
                            if (atypeinfo == null)
                            {
                                isPayNumber = true;
                                _atypeid = "1";
                            }
                            else
                            {
                                isPayNumber = true;
                                _atypeid = atypeinfo.PayTypeNumber;
                            }
                        }
                        //3.开单
                        if (isPayNumber)
                        {
                            if (isVipBtypeID)
                            {
                                // The transaction covers only the header insert; the log row
                                // further down is written after it is closed.
                                db.BeginTransaction();
                                String period = ECSyncFactory.GetConfig().GetPeriod(db);
                                String dtypeid = si.DtypeID;
                                String stypeid = si.StypeID;
                                String etypeid = si.EtypeID;

                                db.AddInParam("BillCode", "gallelia_CZD_" + info.UID.ToString()); //订单编码
                                db.AddInParam("BillDate", info.Createtime.ToString("yyyy-MM-dd")); //订单日期
                                db.AddInParam("BillType", VchType);
                                // Comment is the record's description cut to its first 200
                                // characters.
                                db.AddInParam("Comment", info.Description.Length > 200 ? info.Description.Substring(0, 200) : info.Description);
                                // btypeid, ATypeID1 and DealBTypeID share one fixed literal, and
                                // checke is another fixed literal. The member is identified by
                                // VipCardID and the payment by atypeid.
                                db.AddInParam("btypeid", "0000100001");
                                db.AddInParam("etypeid", etypeid);
                                db.AddInParam("Ktypeid", "");
                                db.AddInParam("Stypeid", stypeid);
                                db.AddInParam("checke", "00001");
                                db.AddInParam("period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DTypeId", dtypeid);
                                db.AddInParam("draft", true);
                                db.AddInParam("TEL", "");
                                db.AddInParam("PackWay", "");
                                db.AddInParam("tax", String.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("OrderId", 0);
                                db.AddInParam("waybillcode", "");
                                // The charged amount BMoney fills totalmoney, totalinmoney,
                                // NTotalMoney and NTotalInMoney. vipCZMoney and NvipCZMoney carry
                                // the card balance read before this bill is written.
                                db.AddInParam("totalmoney", info.BMoney);
                                db.AddInParam("totalinmoney", info.BMoney);
                                db.AddInParam("totalqty", 0);
                                db.AddInParam("ifcheck", "f");
                                db.AddInParam("ptypeid", "");
                                db.AddInParam("ktypeid2", "");
                                db.AddInParam("ktypeid3", "");
                                db.AddInParam("vipCZMoney", dtvip.Rows[0]["cZyeMoney"].ToString());
                                db.AddInParam("checkTime", DateTime.Now);
                                db.AddInParam("IfAudit", "");
                                db.AddInParam("Assessor", "");
                                db.AddInParam("Audit_explain", "");
                                db.AddInParam("OtherInOutType", "-1");
                                db.AddInParam("CID", 1);
                                db.AddInParam("Rate", 1);
                                db.AddInParam("NTotalMoney", info.BMoney);
                                db.AddInParam("NTotalInMoney", info.BMoney);
                                db.AddInParam("NvipCZMoney", dtvip.Rows[0]["cZyeMoney"].ToString());
                                // Uploaded is false and draft is true. BillTime is the import time
                                // of day as HH:mm:ss, while BillDate is the record's creation day.
                                db.AddInParam("Uploaded", false);
                                db.AddInParam("ATypeID1", "0000100001");
                                db.AddInParam("Reconciliation", 'f');
                                db.AddInParam("BillTime", DateTime.Now.ToString("HH:mm:ss"));
                                db.AddInParam("DealBTypeID", "0000100001");
                                db.AddInParam("VipCardID", cardid);
                                db.AddInParam("atypeid", _atypeid);
                                string sql = @"INSERT INTO [BillIndex] 
                                                          ([BillDate],
	[BillCode],
	[BillType],
	[Comment],
	[btypeid],
	[etypeid],
	[ifcheck],
	[checke],
	[totalmoney],
	[totalinmoney],
	[totalqty],
	[tax],
	[period],
	[RedWord],
	[draft],
	[OrderId],
	[Uploaded],
	[DTypeId],
	[Stypeid],
	[checkTime],
	[ATypeID1],
	[Reconciliation],
	[BillTime],
	[DealBTypeID],
	[CID],
	[Rate],
	[NTotalMoney],
    [OtherInOutType],
    [Audit_explain],
    [Assessor],
    [IfAudit],
    [vipCZMoney],
    [Ktypeid],
    [TEL],
    [PackWay],
    [waybillcode],
    [ptypeid],
    [ktypeid2],
    [ktypeid3],
    [VipCardID],
    [NTotalInMoney],
    [NvipCZMoney],
    [atypeid]
                                                        ) 
                                                        VALUES 
                                                         (@BillDate,
@BillCode,
@BillType,
@Comment,
@btypeid,
@etypeid,
@ifcheck,
@checke,
@totalmoney,
@totalinmoney,
@totalqty,
@tax,
@period,
@RedWord,
@draft,
@OrderId,
@Uploaded,
@DTypeId,
@Stypeid,
@checkTime,
@ATypeID1,
@Reconciliation,
@BillTime,
@DealBTypeID,
@CID,
@Rate,
@NTotalMoney,
@OtherInOutType,
@Audit_explain,
@Assessor,
@IfAudit,
@vipCZMoney,
@Ktypeid,
@TEL,
@PackWay,
@waybillcode,
@ptypeid,
@ktypeid2,
@ktypeid3,
@VipCardID,
@NTotalInMoney,
@NvipCZMoney,
@atypeid
                                                        )";
                                Boolean isSuccess = db.ExecSQL(sql);
                                // A failed insert sets the rollback flag, which leads to a
                                // rollback with the general error reason. A successful insert is
                                // committed and the reason is cleared.
                                if (!isSuccess)
                                {
                                    rollback = true;
                                    errorReason = "插入预存款主表出错!请联系系统管理员!";
                                }
                                if (rollback)
                                {
                                    db.RollbackTransaction();
                                    rollback = true;
                                    errorReason = "插入预存款出错!请联系系统管理员!";
                                }
                                else
                                {
                                    db.CommitTransaction();
                                    rollback = false;
                                    errorReason = "";
                                }
                            }
                            else
                            {
                                errorReason = "往来单位不存在,请核对往来单位编号!";
                                rollback = true;
                            }
                        }
                        else
                        {
                            errorReason = "账户不存在,请核对账户编号!";
                            rollback = true;
                        }
                    }
                    else
                    {
                        errorReason = "该预存款变动单在管家婆软件已存在!请联系系统管理员核对数据!";
                        rollback = true;
                    }

                    //记录充值单操作记录
                    db.AddInParam("BtypeID", info.BtypeID.ToString()); db.AddInParam("UserCode", info.UserCode.ToString()); db.AddInParam("UserName", info.UserName.ToString()); db.AddInParam("UserType", info.UserType.ToString());
                    db.AddInParam("BalanceNumber", info.UID.ToString()); db.AddInParam("Type", "0"); db.AddInParam("Description", info.Description.ToString());
                    db.AddInParam("Comment", "商城导入管家婆会员充值单"); db.AddInParam("Money", info.BMoney); db.AddInParam("CreateTime", info.Createtime);
                    db.AddInParam("IsSuccess", rollback ? "0" : "1"); db.AddInParam("FailureReasons", errorReason);
                    db.AddInParam("StypeID", si.StypeID);

                    db.AddInParam("AtypeId", _atypeid);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    Boolean isSuccess2 = db.ExecSQL(@"insert into EcShopUserBalanceMoney(
                                                                Btype,
                                                                UserCode,
                                                                UserName,
                                                                UserType,
                                                                BalanceNumber,
                                                                Type,
                                                                Description,
                                                                Comment,
                                                                Money,
                                                                CreateTime,
                                                                IsSuccess,
                                                                FailureReasons,
                                                                StypeID,
                                                                AtypeId,
                                                                UpdateTime
                                                                )
                                                                values(
                                                                @BtypeID,
                                                                @UserCode,
                                                                @UserName,
                                                                @UserType,
                                                                @BalanceNumber,
                                                                @Type,
                                                                @Description,
                                                                @Comment,
                                                                @Money,
                                                                @CreateTime,
                                                                @IsSuccess,
                                                                @FailureReasons,
                                                                @StypeID,
                                                                @AtypeId,
                                                                @UpdateTime
                                                                )");
                    // The reply status is "1" when the bill was created and "2" for any failure,
                    // duplicates included.
                    String IsSuccess = rollback ? "2" : "1";

                    detail.AppendFormat(returnXmlDetail, info.UID, IsSuccess, errorReason
                                           );
                }
                catch (Exception ex)
                {
                    db.RollbackTransaction();
                    // An exception is logged and any open transaction is rolled back. No UIDs
                    // element is written for that record, so the caller gets no status for it.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Info);
                }

            }
            return string.Format(returnXml, detail.ToString());
        }

        /// <summary>
        /// 获取ERP中会员预存款(预购款及择期款)并上传到WEB
        /// </summary>
        public override List<PrestoreMoney> GetERPVipPrestoreMoney(IDataBase db, ShopInfo si)
        {
            // A null db is replaced with the connection from DatabaseContext.GetSoftDB.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            List<WebUserChargeLog> li = new List<WebUserChargeLog>();

            // The query unions two sources ordered by checkTime: checked type 181 bills with their
            // totalmoney, and lines of checked type 11 bills paid from account 34, with the line
            // total negated. Both leave out bill codes already logged as Type '1' with a non-zero
            // IsSuccess, and codes matching 'gallelia_%', where the underscore is itself a
            // one-character wildcard. Each branch takes 20 rows, so one call returns at most 40.
            // ERP accounts map through EcShopPayChange to a shop pay id and name, defaulting to
            // 99999 and 'ERP其他类'.
            string sql = @"SELECT
    top 20
    b.BillCode as ID,
	b.VipCardID as BtypeID,
	b.BillCode,
	b.checkTime,
	b.totalmoney as total,
	b.StypeID,
  isnull((select EcsPayID from EcShopPayChange where ErpPayCode=(select UserCode from Ac_Items where nid=b.atypeid)),99999) as EcsPayID,
  isnull((select EcsPayName from EcShopPayChange where ErpPayCode=(select UserCode from Ac_Items where nid=b.atypeid)),'ERP其他类') as EcsPayName 
FROM
 BillIndex b 
WHERE
	b.BillType = '181'
AND b.ifcheck = 't'
AND b.BillCode NOT IN (
	SELECT
		BalanceNumber
	FROM
		EcShopUserBalanceMoney
	WHERE
		type = '1'
	AND IsSuccess <> 0
)
and b.BillCode not LIKE 'gallelia_%'
and b.BillDate>'2016-06-01'
UNION ALL
SELECT
top 20
	b.BillCode as ID,
	b.VipCardID as BtypeID,
	b.BillCode,
	b.checkTime,
	-ba.Total as total,
	b.StypeID,
 isnull((select EcsPayID from EcShopPayChange where ErpPayCode=(select UserCode from Ac_Items where nid=ba.atypeid)),99999) as EcsPayID,
 isnull((select EcsPayName from EcShopPayChange where ErpPayCode=(select UserCode from Ac_Items where nid=ba.atypeid)),'ERP其他类') as EcsPayName 
FROM
	BillMulAccount ba
LEFT JOIN BillIndex b ON b.BillNumberId = ba.BillNumberId
WHERE
	b.BillCode NOT LIKE 'gallelia_%'
AND ba.ATypeID = '34'
and b.BillType = '11'
AND b.ifcheck = 't'
AND b.BillCode NOT IN (
	SELECT
		BalanceNumber
	FROM
		EcShopUserBalanceMoney
	WHERE
		type = '1'
	AND IsSuccess <> 0
)
and b.BillDate>'2016-06-01'
ORDER BY b.checkTime
";
            //2016-07-14 修改时间为2016-06-01
            //2016-07-14 增加导出付款方式类型
            DataTable dtr = db.GetDataTable(sql);
            List<PrestoreMoney> list = new List<PrestoreMoney>();
            if (dtr != null && dtr.Rows.Count >= 0)
            {
                for (int i = 0; i < dtr.Rows.Count; i++)
                {
                    // Each row becomes a PrestoreMoney. ID and BillCode both hold the bill code,
                    // BtypeID holds the VIP card id, and checkTime and total are converted through
                    // ConvertHelper.
                    PrestoreMoney pm = new PrestoreMoney()
                    {
                        ID = dtr.Rows[i]["ID"].ToString(),
                        BtypeID = dtr.Rows[i]["BtypeID"].ToString(),
                        BillCode = dtr.Rows[i]["BillCode"].ToString(),
                        checkTime = ConvertHelper.ToDateTime(dtr.Rows[i]["checkTime"].ToString()),
                        total = ConvertHelper.ToDecimal(dtr.Rows[i]["total"].ToString()),
                        StypeID = dtr.Rows[i]["StypeID"].ToString(),
                        EcsPayID = dtr.Rows[i]["EcsPayID"].ToString(),
                        EcsPayName = dtr.Rows[i]["EcsPayName"].ToString()
                    };
                    list.Add(pm);
                }

            }
            // The list is empty when the query returns null or no rows.
            return list;
        }

    }
}
