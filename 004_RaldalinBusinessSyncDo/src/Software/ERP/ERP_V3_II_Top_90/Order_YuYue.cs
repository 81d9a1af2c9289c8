/*
 * Imports platform sales orders, choosing the target by the shop's soft order type. With type "1"
 * each order becomes an order bill, an OrderIndex header plus OrderBill lines. Any other value
 * hands the list to InsertOrderChuKuDan_ERP1, which writes a retail BillIndex header with SaleBill
 * lines. Both paths filter the list through InterruptOrders, pass "rede" orders to
 * InsertOrderZengSongDan_ERP and run one transaction per remaining order. Each path answers with
 * an XML reply carrying a status per order. Small helpers find a product's base unit, its
 * sale-unit row and a warehouse's first cargo location.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_Top_90
{
    partial class Order
    {
        /// <summary>
        /// 导入零售单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nli"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> nli, ShopInfo si,string source)
        {
            // A null handle falls back to the soft database. The same handle is passed on to the
            // retail import at the end of the method.
            if (db == null) db = DatabaseContext.GetSoftDB();
            #region 配送单、发货
            // Only the exact string "1" selects the order-bill path. Any other value, including
            // null, skips this block and goes to the retail import.
            if (si.softordertype == "1")
            {
                var _Str = "";
                var iCount = 0;
                // The reply wraps every per-order fragment in one Orders element. Each Order
                // element carries the order id and the value left in strstatus after processing.
                var strSendXML = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
                var strItemXML = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                var strbd = new StringBuilder();

                // 获取零售单据类型
                var billType = ECSyncFactory.GetConfig().GetVchType(si);

                //捞出正确的订单
                nli = InterruptOrders(nli);

                // Orders whose type string is "rede" go to InsertOrderZengSongDan_ERP. Its
                // returned text is appended to the reply as it is, and no Order element is added
                // for them here.
                foreach (var o in nli)
                {
                    if (o.OrderType.ToString() == "rede")
                    {
                        //抓取赠送单
                        strbd.Append(InsertOrderZengSongDan_ERP(db, o, si,source));
                    }
                    else
                    {
                        // The status starts at "1" and keeps that value for committed orders and
                        // for orders that already exist. Failures overwrite it with "5", "6" or
                        // "2" below.
                        var strstatus = "1";
                        var inTran = false;
                        try
                        {
                            var bi = 0;

                            //订单重复性检验
                            db.AddInParam("billcode", source + o.OrderID);
                            // The bill code is the source string followed by the order id; for
                            // example, source "TB" and order 1001 give "TB1001". On this path the
                            // duplicate check looks in OrderIndex, not BillIndex.
                            db.AddInParam("BillType", billType);
                            var dt = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            // A new order opens its transaction. An order already present keeps
                            // status "1" and nothing is written.
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                var err_flag = false;
                                #region 基础数据

                                db.BeginTransaction();
                                // Marks the transaction as open so that the catch block can roll
                                // it back if any later step throws.
                                inTran = true;

                                //1:获取会计月份编号
                                var strPeriod = ECSyncFactory.GetConfig().GetPeriod(db);

                                //2:部门
                                var strDtypeid = si.DtypeID;

                                //3:业务员
                                var strStypeid = si.StypeID;

                                //4:往来单位
                                var strBtypeid = "";
                                // The customer comes from the member code when it matches a
                                // record, otherwise from the shop default, and this step never
                                // fails the order.
                                if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                                {
                                    strBtypeid = si.BtypeID;
                                }
                                else
                                {
                                    var model = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                    if (model == null)
                                    {
                                        strBtypeid = si.BtypeID;
                                    }
                                    else
                                    {
                                        strBtypeid = model.BtypeID;
                                    }
                                }

                                //5:职员
                                var strEtypeid = "";
                                // The employee is resolved the same way, falling back to the
                                // shop's default employee.
                                if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                                {
                                    strEtypeid = si.EtypeID;
                                }
                                else
                                {
                                    var model = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                    if (model == null)
                                    {
                                        strEtypeid = si.EtypeID;
                                    }
                                    else
                                    {
                                        strEtypeid = model.EtypeID;
                                    }
                                }

                                //6:仓库
                                var strKtypeid = "";
                                // When the order's warehouse code matches a record, that record
                                // supplies both the warehouse and the salesperson. The salesperson
                                // then goes onto the header and onto every OrderBill line.
                                if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                                {
                                    strKtypeid = si.KtypeID;
                                }
                                else
                                {
                                    var model = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                    if (model == null)
                                    {
                                        strKtypeid = si.KtypeID;
                                    }
                                    else
                                    {
                                        strKtypeid = model.KtypeID;
                                        strStypeid = model.StypeID;
                                    }
                                }

                                //7:货位
                                var strcargoid = GetCurrentCargoID(db, strKtypeid); //当前仓库Ktypeid

                                #endregion 基础数据

                                #region 零售单写表

                                db.AddInParam("BillCode", source + o.OrderID);
                                db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", billType);
                                // The buyer memo is passed through SubOrderCommentLength with a
                                // limit of 250 before it is stored in Explain.
                                db.AddInParam("Explain", SubOrderCommentLength(o.BuyerMemo, 250));

                                // The comment is built with the same shop switches as the return
                                // bill, each adding one labelled segment when set to "1".
                                var shInfo = "gallelia:";
                                if (si.payname == "1")
                                {
                                    shInfo += "付款方式：" + o.PayName + " ";
                                }

                                if (si.orderno=="1")
                                {
                                    shInfo += "订单号：" + o.OrderID + " ";
                                }

                                if (si.shouhuoren == "1")
                                {
                                    shInfo += "收货人：" + o.AddName + " ";
                                }

                                if (si.shouhuorenmobile == "1")
                                {
                                    shInfo += "手机：" + o.AddMobile + " ";
                                }

                                if (si.shouhuorentel == "1")
                                {
                                    shInfo += "电话：" + o.AddTel + " ";
                                }

                                if (si.shouhuorenaddress == "1")
                                {
                                    shInfo += "收货地址：" + o.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    shInfo += "配送方式：" + o.DlyName + o.DeliveryTime + " ";
                                }

                                if (si.wuliufee == "1")
                                {
                                    shInfo += "物流配送费：" + o.DlyFee + " ";
                                }

                                if (si.whichshop == "1")
                                {
                                    shInfo += "来源店铺：" + si.ShopName + " ";
                                }

                                if (si.jingshouren == "1")
                                {
                                    shInfo += "经手人：" + o.Employee + " ";
                                }

                                if (si.yundanhao == "1")
                                {
                                    shInfo += "运单号：" + o.TravelNo + " ";
                                }

                                if (ValidationHelper.IsNullOrEmpty(shInfo))
                                {
                                    shInfo = "网店销售订货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee;
                                }
                                // The comment is cut to 250 first and the 【积分换购】 marker is
                                // appended afterwards. A buyer memo containing 积分换购 can therefore
                                // leave a stored comment longer than 250 characters.
                                shInfo = SubOrderCommentLength(shInfo, 250);
                                //买家留言中有积分换购信息时，单据备注中标注出来
                                if (o.BuyerMemo.Contains("积分换购"))
                                {
                                    shInfo += "【积分换购】";
                                }
                                // The finished comment goes on the header only; each OrderBill
                                // line carries its own item memo instead.
                                db.AddInParam("Comment", shInfo);
                                db.AddInParam("BtypeId", strBtypeid);
                                db.AddInParam("EtypeId", strEtypeid);
                                db.AddInParam("Ktypeid", strKtypeid);
                                db.AddInParam("STypeID", strStypeid);
                                // Checked is "0" and Checke receives the resolved employee id. The
                                // retail path writes a fixed value into Checke instead.
                                db.AddInParam("Checked", "0");
                                db.AddInParam("Period", strPeriod);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", strDtypeid);
                                // ReachDate is today's date as yyyy-MM-dd, while BillDate is the
                                // order's creation date.
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("TEL", o.DlyName);
                                db.AddInParam("Checke", strEtypeid);
                                db.AddInParam("PackWay", "");
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                // The order bill starts with BillStatus 0 and CustomerTotal 0.
                                // TotalMoney holds the final fee until a successful item loop
                                // replaces it.
                                db.AddInParam("BillStatus", 0);
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", o.TravelNo);
                                db.AddInParam("TotalMoney", o.FinalFee);
                                db.AddInParam("TotalQty", o.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);                              
                                db.AddInParam("CID", 1);
                                // The dealing unit is the same customer unit as BtypeId.
                                db.AddInParam("DealBTypeID", strBtypeid);
                                db.AddInParam("Ntotalmoney", o.FinalFee);

                                // This OrderIndex insert has no draft, atypeid or alertday
                                // columns, unlike the BillIndex inserts in this class.
                                const string strSql = @"INSERT INTO [OrderIndex] 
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
                                                          CustomerTotal,CID,DealBTypeID,Ntotalmoney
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
                                                          @CustomerTotal,@CID,@DealBTypeID,@Ntotalmoney
                                                        )";
                                // A failed header insert sets status "5" and skips the item step
                                // entirely.
                                if (!db.ExecSQL(strSql))
                                {
                                    strstatus = "5";
                                    err_flag = true;
                                }
                                else
                                {
                                    var billnumberid = "";
                                    db.AddInParam("billcode", source + o.OrderID);
                                    db.AddInParam("BillType", billType);
                                    // The new header id is read back by code and bill type,
                                    // highest id first. If nothing is found the status becomes
                                    // "5", but the item step below can still overwrite it with "6"
                                    // or "2" because the last assignment wins.
                                    var dsbn = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (dsbn == null || dsbn.Rows.Count == 0)
                                    {
                                        err_flag = true;
                                        strstatus = "5";
                                    }
                                    else
                                    {
                                        billnumberid = dsbn.Rows[0]["billNumberId"].ToString();
                                    }

                                    var li_b_detail = o.OrderItems;
                                    // An order with a null or empty item list gets status "6" and
                                    // is rolled back.
                                    if (li_b_detail == null || li_b_detail.Count == 0)
                                    {
                                        err_flag = true;
                                        strstatus = "6";

                                    }
                                    else
                                    {
                                        decimal dtotal = 0; // 此张订单的合计平台合计金额
                                        var _strnum = "";
                                        // Every item is visited; bi collects failures, and a
                                        // single decision follows the loop.
                                        foreach (var oi in li_b_detail)
                                        {
                                            string ptypeid = "";
                                            var m = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                            // An unknown product is counted as a failure and
                                            // skipped with continue. Its product number joins a
                                            // comma list, so "A1" and then "B2" give "A1,B2", and
                                            // the list is logged once after the loop.
                                            if (m == null)
                                            {
                                                bi++;
                                                _strnum += _strnum.Trim().Length == 0 ? oi.Goods.ProductNo : ("," + oi.Goods.ProductNo);
                                                continue;
                                            }
                                            ptypeid = m.ProductID.ToString();

                                            #region 插入单位换算

                                            // This is the base unit's UnitsId, or "0" when the
                                            // product has no base unit row. It becomes UnitID, and
                                            // also MUnitID when there is no sale unit.
                                            var ptypeunitid = GetCurrentPtypeUnitID(db, ptypeid);

                                            #endregion 插入单位换算

                                            var dtmunit = GetCurrentPtypeMUnitID(db, ptypeid);

                                            var mid = "0"; //基本单位ID
                                            var str_mqty = "1"; //基本数量
                                            var str_mrate = "1"; //基本换算系数

                                            // Without a sale-unit row, MQty is the plain item
                                            // quantity at rate 1.
                                            if (dtmunit == null || dtmunit.Rows.Count == 0)
                                            {
                                                mid = ptypeunitid;
                                                str_mqty = oi.Qty.ToString();
                                                str_mrate = "1";
                                            }
                                            else
                                            {
                                                mid = dtmunit.Rows[0]["unitsid"].ToString();
                                                // With a sale unit, the quantity is divided by its
                                                // rate and rounded to two places. For example, 24 at
                                                // rate 12 gives "2.00", and 5 at rate 3 gives
                                                // "1.67". A zero rate throws, and the catch below
                                                // then sets status "5" and rolls back.
                                                str_mqty = (oi.Qty / decimal.Parse(dtmunit.Rows[0]["rate"].ToString())).ToString("0.00");
                                                str_mrate = dtmunit.Rows[0]["rate"].ToString();
                                            }
                                            db.AddInParam("MUnitID", mid);
                                            db.AddInParam("MQty", str_mqty);
                                            db.AddInParam("MUnitRate", str_mrate);
                                            db.AddInParam("billNumberID", billnumberid);
                                            db.AddInParam("ptypeid", ptypeid);
                                            db.AddInParam("qty", oi.Qty);
                                            db.AddInParam("price", oi.Price);
                                            db.AddInParam("ReachQty", 0);
                                            //备注信息限制在100字符以内
                                            db.AddInParam("Comment", oi.ItemMemo==null?"": oi.ItemMemo.Length > 100 ? oi.ItemMemo.Substring(0, 100) : oi.ItemMemo);
                                            db.AddInParam("Checked", 0);
                                            db.AddInParam("TeamNO1", "");
                                            db.AddInParam("PassQty", 0);
                                            db.AddInParam("IsUnit2", 0);
                                            db.AddInParam("Discount", 1);
                                            db.AddInParam("DiscountPrice", oi.Price);
                                            decimal pprice;
                                            decimal ptotal;
                                            var taxstr = oi.Tax;

                                            // The item's tax rate wins. When it is empty, "0" or
                                            // "0.00", the shop's import tax setting is used, and
                                            // when that is also empty or "0" the rate is "0".
                                            if (ValidationHelper.IsNullOrEmpty(taxstr) || taxstr == "0" || taxstr == "0.00")
                                            {
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    taxstr = "0";
                                                }
                                                else
                                                {
                                                    taxstr = si.importordertax;
                                                }
                                            }

                                            // Only the exact strings empty, "0" and "0.00" skip
                                            // the tax calculation. Any other numeric string goes
                                            // through the percentage formula below.
                                            if (ValidationHelper.IsNullOrEmpty(taxstr) || taxstr == "0" || taxstr == "0.00")
                                            {
                                                pprice = oi.Price;
                                                ptotal = oi.Total;
                                                db.AddInParam("TaxMoney", 0);
                                                db.AddInParam("NTaxMoney", 0);
                                            }
                                            else
                                            {
                                                // For example, price 20 at rate "6" gives a
                                                // tax-inclusive price of 21.2. A line total of 100
                                                // gives 106, with TaxMoney and NTaxMoney both 6.
                                                pprice = oi.Price + oi.Price * decimal.Parse(taxstr) / 100;
                                                ptotal = oi.Total + oi.Total * decimal.Parse(taxstr) / 100;
                                                db.AddInParam("TaxMoney", oi.Total * decimal.Parse(taxstr) / 100);
                                                db.AddInParam("NTaxMoney", oi.Total * decimal.Parse(taxstr) / 100);
                                            }

                                            db.AddInParam("total", oi.Total);
                                            db.AddInParam("TaxPrice", pprice);
                                            db.AddInParam("TaxTotal", ptotal);
                                            db.AddInParam("SaleTotal", oi.Total);
                                            db.AddInParam("Tax", taxstr);
                                            db.AddInParam("KTypeID", strKtypeid);
                                            db.AddInParam("Stypeid", strStypeid);
                                            db.AddInParam("FromBillNumberID", 0);
                                            db.AddInParam("FromBillID", 0);
                                            db.AddInParam("ReachTotal", 0);
                                            db.AddInParam("ReachTaxTotal", 0);
                                            db.AddInParam("RequestBillNumberID", 0);
                                            db.AddInParam("RequestBillID", 0);
                                            db.AddInParam("NSalePrice", oi.Price);
                                            db.AddInParam("NSaleTotal", oi.Total);
                                            db.AddInParam("NDiscountPrice", oi.Price);
                                            db.AddInParam("NTotal", oi.Total);
                                            db.AddInParam("NTaxPrice", pprice);
                                            db.AddInParam("NTaxTotal", ptotal);
                                            db.AddInParam("MSalePrice", oi.Price);
                                            db.AddInParam("MDiscountPrice", oi.Price);
                                            // MTaxPrice receives the tax-inclusive unit price,
                                            // while MSalePrice and MDiscountPrice receive the unit
                                            // price.
                                            db.AddInParam("MTaxPrice", pprice);
                                            decimal CurMSalePrice, CurMTaxPrice;
                                            // Per-sale-unit prices are the rate times the unit
                                            // price: price 20 at rate 12 gives 240. A parse
                                            // failure or overflow sets both to 0 instead of
                                            // failing the line.
                                            try
                                            {
                                                CurMSalePrice = decimal.Parse(str_mrate) * oi.Price;
                                                CurMTaxPrice = decimal.Parse(str_mrate) * pprice;
                                            }
                                            catch
                                            {
                                                CurMSalePrice = 0;
                                                CurMTaxPrice = 0;
                                            }

                                            db.AddInParam("CurMSalePrice", CurMSalePrice);
                                            db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                            db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                            db.AddInParam("ItemID", 0);
                                            db.AddInParam("IsCombined", 0);
                                            // CargoID is the first cargo location of the resolved
                                            // warehouse, or "1" when that warehouse has none.
                                            db.AddInParam("CargoID", strcargoid);
                                            db.AddInParam("UnitID", ptypeunitid);
                                            // One OrderBill row is written per item. ReachQty,
                                            // PassQty, ReachTotal, ReachTaxTotal and the From and
                                            // Request ids all start at zero.
                                            var blog = db.ExecSQL(@"insert into OrderBill(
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
                                            if (!blog)
                                            {
                                                bi++;
                                            }
                                            else
                                            {
                                                // Only written lines add to the running total, and
                                                // they add their tax-inclusive total.
                                                dtotal += ptotal;

                                                // Each written line is also recorded as a successful
                                                // order line, keyed by bill code, goods id, product
                                                // id and app key. If that record fails, the line
                                                // counts as a failure.
                                                if (
                                                    new RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    if (bi <= 0)
                                                    {
                                                        iCount++;
                                                    }
                                                }
                                                else
                                                {
                                                    bi++;
                                                }
                                            }
                                        }

                                        // Any counted failure sets status "2" and rolls the order
                                        // back. When unknown products were among the failures, one
                                        // not-success record listing their numbers is written,
                                        // stamped with the full creation time.
                                        if (bi > 0)
                                        {
                                            strstatus = "2";
                                            err_flag = true;

                                            // When the failures were only insert or success-record
                                            // failures, _strnum is empty and no not-success record
                                            // is written.
                                            if (_strnum.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + _strnum + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                        }
                                        else
                                        {
                                            // With no failures, the header TotalMoney is replaced
                                            // by the summed tax-inclusive line totals; for
                                            // example, lines of 21.2 and 106 give 127.2.
                                            // Ntotalmoney keeps the final fee.
                                            db.AddInParam("_alltotal", dtotal);
                                            db.AddInParam("billNumberId", billnumberid);
                                            db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                        }
                                    }
                                }
                                #endregion
                                // Every place that sets err_flag also sets a status other than
                                // "1". A committed order therefore reports "1", and a rolled-back
                                // one reports "5", "6" or "2".
                                if (err_flag)
                                    db.RollbackTransaction();
                                else
                                    db.CommitTransaction();
                                inTran = false;

                                _Str += o.OrderID + ",";
                            }
                            else
                            {
                                _Str += o.OrderID + ",";
                            }
                        }
                        catch (Exception ex)
                        {
                            var logger = LogHelper.GetLogger();
                            logger.Content.AppendNewLine(ex.Message);
                            logger.WriteLog();
                            // An exception leaves the status at "5" and rolls back the order's
                            // open transaction.
                            if (inTran) db.RollbackTransaction();
                            strstatus = "5";
                        }
                        // Each non-gift order contributes one Order element, whether it was
                        // committed, already present, rolled back or failed with an exception.
                        strbd.AppendFormat(strItemXML, o.OrderID, strstatus);
                    }
                }
                return string.Format(strSendXML, strbd.ToString());
            }
            #endregion
            // Any other soft order type lands here with the list as it was passed in;
            // InsertOrderChuKuDan_ERP1 applies InterruptOrders itself.
            return InsertOrderChuKuDan_ERP1(db, nli, si, source);

        }
       
        #region Others
        /// <summary>
        /// 返回指定商品编号的基本单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        private string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            // Joins the product's unit rows with the product record and keeps the row whose
            // UnitsId is the product's base unit. The first such UnitsId is returned, or "0" when
            // no such row exists.
            db.AddInParam("ptypeid", ptypeid);
            var dtp = db.GetDataTable(@"select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (dtp == null || dtp.Rows.Count == 0)
            {
                return "0";
            }
            return dtp.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// 返回指定商品编号的销售单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            // Same join, matched on the sale unit instead. An empty result becomes null, so
            // callers need only a null-or-empty check. The columns UnitsId and Rate are read by
            // callers as unitsid and rate, which DataTable resolves with a case-insensitive match.
            db.AddInParam("ptypeid", ptypeid);
            var dt = db.GetDataTable(@"select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// 返回指定仓库的货位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        private string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            // Returns the first cargo location defined for the warehouse, or the literal "1" when
            // the query finds no row.
            db.AddInParam("ktypeid", ktypeid);
            var dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";
            }
            return dt.Rows[0]["CargoID"].ToString();
        }

        /// <summary>
        /// 导入零售单ERP版本
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nli"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        protected string InsertOrderChuKuDan_ERP1(IDataBase db, List<OrderInfo> nli, ShopInfo si, string source)
        {
            var iCount = 0;
            var _Str = "";
            // Same reply format as the order-bill path, so the caller receives the same XML shape
            // whichever path ran.
            const string strSendXML = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
            const string strItemXML = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            var strbd = new StringBuilder();

            // 获取零售单据类型
            var billType = ECSyncFactory.GetConfig().GetVchType(si);

            //捞出正确的订单
            nli = InterruptOrders(nli);

            foreach (var o in nli)
            {
                // Orders whose type string is "rede" go to InsertOrderZengSongDan_ERP and are
                // appended to the reply as returned, without an Order element from this loop.
                if (o.OrderType.ToString() == "rede")
                {
                    //抓取赠送单
                    strbd.Append(InsertOrderZengSongDan_ERP(db, o, si, source));
                }
                else
                {
                    // The status starts at "1" and stays there for committed and already-imported
                    // orders. Failures below overwrite it.
                    var strstatus = "1";
                    var inTran = false;
                    try
                    {
                        var bi = 0; //返回的单据信息失败标志

                        //检测单据是否重复
                        db.AddInParam("billcode", source + o.OrderID);
                        db.AddInParam("BillType", billType);
                        // On this path the duplicate check uses BillIndex with the retail bill
                        // type. An order already stored as an order bill in OrderIndex is not seen
                        // as a duplicate here.
                        var dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            var err_flag = false;
                            #region 基础数据

                            db.BeginTransaction();
                            // Marks the transaction as open; the catch block relies on this flag
                            // to roll back.
                            inTran = true;

                            //1:获取会计月份编核
                            var strPeriod = ECSyncFactory.GetConfig().GetPeriod(db);

                            //2:部门
                            var strDtypeid = si.DtypeID;

                            //3:业务员
                            var strStypeid = si.StypeID;

                            //4:往来单位
                            var strBtypeid = "";
                            // The customer falls back to the shop default when the member code is
                            // empty or unknown.
                            if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                            {
                                strBtypeid = si.BtypeID;
                            }
                            else
                            {
                                var model = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                if (model == null)
                                {
                                    strBtypeid = si.BtypeID;
                                }
                                else
                                {
                                    strBtypeid = model.BtypeID;
                                }
                            }

                            //5:职员
                            var strEtypeid = "";
                            // The employee falls back to the shop default when the employee code
                            // is empty or unknown.
                            if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                            {
                                strEtypeid = si.EtypeID;
                            }
                            else
                            {
                                var model = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                if (model == null)
                                {
                                    strEtypeid = si.EtypeID;
                                }
                                else
                                {
                                    strEtypeid = model.EtypeID;
                                }
                            }

                            //6:仓库
                            var strKtypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                            {
                                strKtypeid = si.KtypeID;
                            }
                            else
                            {
                                var model = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                if (model == null)
                                {
                                    strKtypeid = si.KtypeID;
                                }
                                else
                                {
                                    strKtypeid = model.KtypeID;
                                    // The warehouse's salesperson replaces the shop default before
                                    // the settlement account lookup. The account is therefore
                                    // chosen by this salesperson and the retail bill type.
                                    strStypeid = model.StypeID;
                                }
                            }

                            //7:结算账户
                            var strAtypeid = GetAtypeid(db, strStypeid, billType);

                            //8:货位
                            var strcargoid = GetCurrentCargoID(db, strKtypeid); //当前仓库Ktypeid

                            #endregion 基础数据

                            #region 零售单写表

                            db.AddInParam("BillCode", source + o.OrderID);
                            db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", billType);
                            // On this path Explain receives the buyer memo without the
                            // 250-character limit used by the other paths.
                            db.AddInParam("Explain", o.BuyerMemo);

                            var shInfo = "gallelia:";
                            if (si.payname == "1")
                            {
                                shInfo += "付款方式：" + o.PayName + " ";
                            }

                            if (si.orderno == "1")
                            {
                                shInfo += "订单号：" + o.OrderID + " ";
                            }

                            if (si.shouhuoren == "1")
                            {
                                shInfo += "收货人：" + o.AddName + " ";
                            }

                            if (si.shouhuorenmobile == "1")
                            {
                                shInfo += "手机：" + o.AddMobile + " ";
                            }

                            if (si.shouhuorentel == "1")
                            {
                                shInfo += "电话：" + o.AddTel + " ";
                            }

                            if (si.shouhuorenaddress == "1")
                            {
                                shInfo += "收货地址：" + o.AddAddr + " ";
                            }

                            if (si.peisong == "1")
                            {
                                shInfo += "配送方式：" + o.DlyName + o.DeliveryTime + " ";
                            }

                            if (si.wuliufee == "1")
                            {
                                shInfo += "物流配送费：" + o.DlyFee + " ";
                            }

                            if (si.whichshop == "1")
                            {
                                shInfo += "来源店铺：" + si.ShopName + " ";
                            }

                            if (si.jingshouren == "1")
                            {
                                shInfo += "经手人：" + o.Employee + " ";
                            }

                            if (si.yundanhao == "1")
                            {
                                shInfo += "运单号：" + o.TravelNo + " ";
                            }

                            if (ValidationHelper.IsNullOrEmpty(shInfo))
                            {
                                shInfo = "网店销售订货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee;
                            }
                            // The comment is limited to 250 before the points-redemption marker is
                            // appended, so the marker itself is never cut off.
                            shInfo = SubOrderCommentLength(shInfo, 250);
                            if (o.BuyerMemo.Contains("积分换购"))
                            {
                                shInfo += "【积分换购】";
                            }
                            db.AddInParam("Comment", shInfo);
                            db.AddInParam("BtypeId", strBtypeid);
                            db.AddInParam("EtypeId", strEtypeid);
                            db.AddInParam("Ktypeid", strKtypeid);
                            db.AddInParam("STypeID", strStypeid);
                            // Checke is fixed here rather than set to the employee, and draft is
                            // set to true.
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", strPeriod);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", strDtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", o.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", o.TravelNo);
                            // 含优惠及优惠券金额
                            db.AddInParam("totalmoney", o.FinalFee + o.PmtFee + o.CouponFaceValue);
                            db.AddInParam("totalinmoney", 0);
                            // The discount is the promotion fee plus the coupon face value. For
                            // example, final fee 90, promotion 6 and coupon 4 give totalmoney and
                            // Ntotalmoney of 100 and preferencemoney and NPreferenceMoney of 10.
                            db.AddInParam("preferencemoney", o.PmtFee + o.CouponFaceValue);//优惠金额
                            db.AddInParam("NPreferenceMoney", o.PmtFee + o.CouponFaceValue);
                            db.AddInParam("totalqty", o.ItemsQty);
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
                            db.AddInParam("CID", 1);
                            db.AddInParam("DealBTypeID", strBtypeid);
                            db.AddInParam("Ntotalmoney", o.FinalFee + o.PmtFee + o.CouponFaceValue);
                            // The settlement account is bound to ATypeID1 through @atypeid. The
                            // atypeid column itself gets an empty string, Rate the literal 1 and
                            // alertday 9999.
                            db.AddInParam("atypeid", strAtypeid);

                            const string strSql = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1,Rate,preferencemoney,NPreferenceMoney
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@atypeid,1,@preferencemoney,@NPreferenceMoney
                                                        )";
                            // A failed header insert sets status "5" and skips the item step.
                            if (!db.ExecSQL(strSql))
                            {
                                strstatus = "5";
                                err_flag = true;
                            }
                            else
                            {
                                var strbillNumberId = "";
                                db.AddInParam("billcode", source + o.OrderID);
                                // Unlike the duplicate check, this read-back filters on bill code
                                // only. It takes the highest billNumberId among all BillIndex rows
                                // with that code.
                                var dsbn = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                                if (dsbn == null || dsbn.Rows.Count == 0)
                                {
                                    err_flag = true;
                                    strstatus = "5";
                                }
                                else
                                {
                                    strbillNumberId = dsbn.Rows[0]["billNumberId"].ToString();
                                }

                                #region 写零售单明细表

                                // An order with a null or empty item list gets status "6" and is
                                // rolled back.
                                var li_b_detail = o.OrderItems;
                                if (li_b_detail == null || li_b_detail.Count == 0)
                                {
                                    err_flag = true;
                                    strstatus = "6";

                                }
                                else
                                {
                                    decimal dtotal = 0; // 此张订单的合计平台合计金额

                                    var _strnum = "";
                                    // Every item is attempted; unknown products are collected into
                                    // _strnum and skipped with continue.
                                    foreach (var oi in li_b_detail)
                                    {
                                        var ptypeid = "";
                                        var m = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                        if (m == null)
                                        {
                                            bi++;
                                            _strnum += _strnum.Trim().Length == 0 ? oi.Goods.ProductNo : ("," + oi.Goods.ProductNo);
                                            continue;
                                        }
                                        ptypeid = m.ProductID.ToString();

                                        #region 插入单位换算

                                        var ptypeunitid = GetCurrentPtypeUnitID(db, ptypeid);

                                        #endregion 插入单位换算

                                        var dtmunit = GetCurrentPtypeMUnitID(db, ptypeid);

                                        var mid = "0"; //基本单位ID
                                        var str_mqty = "1"; //基本数量
                                        var str_mrate = "1"; //基本换算系数

                                        if (dtmunit == null || dtmunit.Rows.Count == 0)
                                        {
                                            mid = ptypeunitid;
                                            str_mqty = oi.Qty.ToString();
                                            str_mrate = "1";
                                        }
                                        else
                                        {
                                            mid = dtmunit.Rows[0]["unitsid"].ToString();
                                            // With a sale unit, the quantity is divided by its
                                            // rate to two decimals; for example, 5 at rate 3 gives
                                            // "1.67". A zero rate throws, and the catch sets
                                            // status "5" and rolls back.
                                            str_mqty = (oi.Qty / decimal.Parse(dtmunit.Rows[0]["rate"].ToString())).ToString("0.00");
                                            str_mrate = dtmunit.Rows[0]["rate"].ToString();
                                        }
                                        db.AddInParam("MUnitID", mid);
                                        db.AddInParam("MQty", str_mqty);
                                        db.AddInParam("MUnitRate", str_mrate);

                                        db.AddInParam("billNumberID", strbillNumberId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", oi.Qty);
                                        db.AddInParam("SalePrice", oi.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", oi.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", oi.Total);
                                        decimal pprice;
                                        decimal ptotal;
                                        var taxstr = oi.Tax;

                                        // The item's tax rate is used first, then the shop's
                                        // import tax setting. If both are empty or zero the rate
                                        // is "0".
                                        if (ValidationHelper.IsNullOrEmpty(taxstr) || taxstr == "0" || taxstr == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                taxstr = "0";
                                            }
                                            else
                                            {
                                                taxstr = si.importordertax;
                                            }
                                        }

                                        if (ValidationHelper.IsNullOrEmpty(taxstr) || taxstr == "0" || taxstr == "0.00")
                                        {
                                            pprice = oi.Price;
                                            ptotal = oi.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            // For example, price 80 at rate "13" gives 90.4, and a
                                            // line total of 160 gives 180.8 with TaxMoney 20.8.
                                            pprice = oi.Price + oi.Price * decimal.Parse(taxstr) / 100;
                                            ptotal = oi.Total + oi.Total * decimal.Parse(taxstr) / 100;
                                            db.AddInParam("TaxMoney", oi.Total * decimal.Parse(taxstr) / 100);
                                            db.AddInParam("NTaxMoney", oi.Total * decimal.Parse(taxstr) / 100);
                                        }

                                        db.AddInParam("TaxPrice", pprice);
                                        db.AddInParam("TaxTotal", ptotal);
                                        // Each SaleBill line takes its comment from
                                        // GetOrderitemsComment for that item, not the header
                                        // comment.
                                        var ItemComment = GetOrderitemsComment(oi);
                                        db.AddInParam("Comment", ItemComment);
                                        // OrderID, GoodsOrder and GoodsCostPrice are written as
                                        // the literal -1, and BackQty and ShareFee as 0.
                                        db.AddInParam("OrderID", -1);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("BackQty", 0);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", oi.Total);
                                        db.AddInParam("Tax", taxstr);
                                        db.AddInParam("KTypeID", strKtypeid);
                                        db.AddInParam("Stypeid", strStypeid);
                                        db.AddInParam("ShareFee", 0);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("NSalePrice", oi.Price);
                                        db.AddInParam("NSaleTotal", oi.Total);
                                        db.AddInParam("NDiscountPrice", oi.Price);
                                        db.AddInParam("NTotal", oi.Total);
                                        db.AddInParam("NTaxPrice", pprice);
                                        db.AddInParam("NTaxTotal", ptotal);
                                        db.AddInParam("MSalePrice", oi.Price);
                                        db.AddInParam("MDiscountPrice", oi.Price);
                                        db.AddInParam("MTaxPrice", pprice);
                                        decimal CurMSalePrice, CurMTaxPrice;
                                        // The sale-unit prices are the rate times the unit price
                                        // and the tax-inclusive price. A parse failure or overflow
                                        // falls back to 0.
                                        try
                                        {
                                            CurMSalePrice = decimal.Parse(str_mrate) * oi.Price;
                                            CurMTaxPrice = decimal.Parse(str_mrate) * pprice;
                                        }
                                        catch
                                        {
                                            CurMSalePrice = 0;
                                            CurMTaxPrice = 0;
                                        }
                                        db.AddInParam("CurMSalePrice", CurMSalePrice);
                                        db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                        db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);
                                        db.AddInParam("CargoID", strcargoid);
                                        db.AddInParam("UnitID", ptypeunitid);
                                        // One SaleBill row is written per item and linked to the
                                        // header through billNumberID.
                                        var iflog = db.ExecSQL(@"insert into SaleBill(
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
                                                                ShareFee,OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate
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
                                                                @ShareFee,@OutFactoryDate,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate
                                                                )");
                                        if (!iflog)
                                        {
                                            bi++;
                                        }
                                        else
                                        {
                                            // dtotal is summed here, but no header update follows
                                            // the loop on this path. BillIndex therefore keeps
                                            // totalmoney as final fee plus discounts.
                                            dtotal += ptotal;
                                            // Each written line is recorded as a successful order
                                            // line. If that record fails, the line counts as a
                                            // failure and the order rolls back.
                                            if (
                                                new RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (bi <= 0)
                                                {
                                                    iCount++;
                                                }
                                            }
                                            else
                                            {
                                                bi++;
                                            }
                                        }
                                        
                                    }

                                    // Any failure sets status "2" and rolls back. Unknown product
                                    // numbers, if any, are written in one not-success record.
                                    if (bi > 0)
                                    {
                                        strstatus = "2";
                                        err_flag = true;

                                        if (_strnum.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + _strnum + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                    }
                                }
                                #endregion 写零售单明细表
                            }

                            #endregion 零售单写表
                            // Every place that sets err_flag also sets a non-"1" status, so the
                            // reply's status matches the commit or rollback.
                            if (err_flag)
                                db.RollbackTransaction();
                            else
                                db.CommitTransaction();
                            inTran = false;

                            _Str += o.OrderID + ",";
                        }
                        else
                        {
                            _Str += o.OrderID + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        var logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog();
                        // An exception leaves the status at "5" and rolls back the order's open
                        // transaction.
                        if (inTran) db.RollbackTransaction();
                        strstatus = "5";
                    }
                    // Each non-gift order adds exactly one Order element with its final status,
                    // including duplicates and orders that threw.
                    strbd.AppendFormat(strItemXML, o.OrderID, strstatus);
                }
            }
            // The reply holds the gift-order texts and the Order elements in the order the orders
            // were processed.
            return string.Format(strSendXML, strbd.ToString());
        }
        #endregion
    }
}
