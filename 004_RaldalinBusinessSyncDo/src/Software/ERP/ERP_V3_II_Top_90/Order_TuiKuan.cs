/*
 * Imports platform return orders as return bills of type 45, and provides the settlement-account
 * lookup that the retail import also uses. Each return is keyed by order id and return id and
 * checked against BillIndex. A new return is written in its own transaction: a header, then one
 * saleBackBill line per item with unit conversion and tax applied, and a success record per line.
 * A header total rebuilt from the tax-inclusive line totals comes last. Customer, employee and
 * warehouse come from the order when they match known records, otherwise from the shop settings.
 */
using System;
using System.Collections.Generic;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_Top_90
{
    /// <summary>
    ///     订单处理公共方法
    /// </summary>
    public partial class Order : Base.BaseOrder
    {
        /// <summary>
        ///     退货单生成方法(5.9)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="nli"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> nli, ShopInfo si)
        {
            // This is the same fallback as the other imports: without a handle the soft database
            // is used, and every return below shares it.
            if (db == null) db = DatabaseContext.GetSoftDB();
            var iCount = 0;
            var _Str = "";
            const string _billtype = "45"; // 零售退货单

            // Each return runs in its own try block and transaction. A failing return does not
            // touch returns already committed earlier in the loop.
            foreach (var o in nli)
            {
                var inTran = false;
                try
                {
                    // Collects line-level failures: unknown products, failed saleBackBill inserts
                    // and failed success records. Any count above zero rolls the whole return back
                    // after the loop.
                    var bi = 0;

                    // The bill code is "galleliaTH_" + OrderID + "_" + RID; for example, order 1001
                    // with return 3 gives "galleliaTH_1001_3". RID keeps several returns of one
                    // order apart.
                    db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                    db.AddInParam("BillType", _billtype);
                    // The duplicate check only looks at BillIndex rows with the return bill type.
                    // A code that is already present skips all writing.
                    var ds = db.GetDataTable(@"select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (ds == null || ds.Rows.Count == 0)
                    {
                        var err_flag = false;
                        #region 基础数据

                        // Every lookup from here on, including the period, settlement-account and
                        // cargo-location queries, runs inside this return's transaction.
                        db.BeginTransaction();
                        inTran = true;

                        //1:获取会计月份编核
                        var strPeriod = ECSyncFactory.GetConfig().GetPeriod(db);

                        //2:部门
                        var strDtypeid = si.DtypeID;

                        //3:业务员
                        var strStypeid = si.StypeID;

                        //4:往来单位
                        var strBtypeid = "";
                        // An empty member code, or one with no matching record, falls back to the
                        // shop's default customer unit. This step never sets a failure flag.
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
                        // Employee resolution follows the same pattern, with the shop's default
                        // employee as the fallback.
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
                        // Warehouse resolution also falls back to the shop default. A matched
                        // warehouse record supplies both the warehouse id and the salesperson.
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
                                // Replacing the salesperson here changes the settlement account
                                // looked up next, because GetAtypeid is keyed on salesperson and
                                // bill type. This salesperson also goes onto the header and every
                                // line.
                                strStypeid = model.StypeID;
                            }
                        }

                        //7:结算账号
                        var strAtypeid = GetAtypeid(db, strStypeid, _billtype);

                        //8:货位
                        var strcargoid = GetCurrentCargoID(db, strKtypeid); //当前仓库Ktypeid

                        #endregion 基础数据

                        #region 退货单写表

                        db.AddInParam("BillCode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                        db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", _billtype);
                        // The buyer memo goes through SubOrderCommentLength with a limit of 250
                        // before it is stored in Explain.
                        db.AddInParam("Explain", SubOrderCommentLength(o.BuyerMemo, 250));
                        // The header comment starts with a fixed prefix. It gains one labelled
                        // segment for each shop switch set exactly to "1", always in this order.
                        // For example, with only the order-number and delivery switches on, it
                        // holds the prefix, then the order id, then the delivery name with the
                        // delivery time.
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
                        // This shortened comment is stored on the header and reused as the comment
                        // of every saleBackBill line below.
                        db.AddInParam("Comment", SubOrderCommentLength(shInfo, 250));
                        db.AddInParam("BtypeId", strBtypeid);
                        db.AddInParam("EtypeId", strEtypeid);
                        db.AddInParam("Ktypeid", strKtypeid);
                        db.AddInParam("STypeID", strStypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", strPeriod);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", strDtypeid);
                        db.AddInParam("draft", true);
                        // TEL receives the delivery method name and waybillcode receives the
                        // tracking number.
                        db.AddInParam("TEL", o.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", o.TravelNo);
                        // totalmoney starts as the order's final fee. When every line succeeds it
                        // is overwritten with the summed tax-inclusive line totals, while
                        // Ntotalmoney keeps the final fee.
                        db.AddInParam("totalmoney", o.FinalFee);
                        db.AddInParam("totalinmoney", 0);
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
                        // The dealing unit is the same customer unit as BtypeId. ATypeID1 gets the
                        // settlement account, which is an empty string when GetAtypeid finds no
                        // mapping.
                        db.AddInParam("DealBTypeID", strBtypeid);
                        db.AddInParam("Ntotalmoney", o.FinalFee);
                        db.AddInParam("ATypeID1", strAtypeid);
                        db.AddInParam("Rate", "1");
                        // Compared with the receipt bill, this header also writes ATypeID1, Rate
                        // and packway. Here alertday is the literal 3, and atypeid is again an
                        // empty string.
                        var strSql =
                            @"
INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate],
                           [Billcode], [billtype], [totalmoney],
                           [totalinmoney], [totalqty], [period], [Checke],
                           [RedWord], [comment], [explain], [Tax], [OrderId],
                           [waybillcode], [TEL], [DtypeId], STypeID, ifcheck,
                           ptypeid, ktypeid2, vipCZMoney, ktypeid3, checkTime,
                           IfAudit, Assessor, Audit_explain, OtherInOutType,
                           alertday, atypeid, draft, CID, DealBTypeID,
                           Ntotalmoney, ATypeID1,Rate,packway )
VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype,
          @totalmoney, @totalinmoney, @totalqty, @period, @Checke, @RedWord,
          @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId,
          @STypeID, @ifcheck, @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3,
          @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType, 3,
          '', @draft, @CID, @DealBTypeID, @Ntotalmoney, @ATypeID1,@Rate,@PackWay )";
                        // A failed header insert skips every line and rolls the return back, so
                        // its RID is not reported.
                        if (!db.ExecSQL(strSql))
                        {
                            err_flag = true;
                        }
                        else
                        {
                            var billnumberid = "";
                            db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                            db.AddInParam("BillType", _billtype);
                            // The new header id is fetched by bill code and bill type, highest id
                            // first. It becomes the billNumberID of every saleBackBill line.
                            var dsbn = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            // When the read-back finds nothing, err_flag is set but the lines are
                            // still attempted. The flag alone forces the rollback at the end.
                            if (dsbn == null || dsbn.Rows.Count == 0)
                            {
                                err_flag = true;
                            }
                            else
                            {
                                billnumberid = dsbn.Rows[0]["billNumberId"].ToString();
                            }

                            var ds_b_detail = o.OrderItems;
                            // A return with a null or empty item list is rolled back and not
                            // reported.
                            if (ds_b_detail == null || ds_b_detail.Count == 0)
                            {
                                err_flag = true;
                            }
                            else
                            {
                                decimal dtotal = 0; // 此张订单的合计平台合计金额

                                // Every item is attempted even after an earlier failure. bi
                                // accumulates the failures, and the decision is made once after
                                // the loop.
                                foreach (var oi in ds_b_detail)
                                {
                                    var ptypeid = "";
                                    // Items are matched to products by the platform product
                                    // number. An unknown product is recorded through
                                    // InsertIntoNotSucOrders with order, goods and product ids,
                                    // the app key and the creation date, and it makes the whole
                                    // return roll back.
                                    var m = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                    if (m == null)
                                    {
                                        bi++;
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + oi.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", o.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        ptypeid = m.ProductID.ToString();

                                        #region 插入单位换算

                                        // This is the UnitsId of the product's base unit row, or
                                        // "0" when the product has none. It becomes UnitID on the
                                        // line.
                                        var ptypeunitid = GetCurrentPtypeUnitID(db, ptypeid);

                                        #endregion 插入单位换算

                                        var dtmunit = GetCurrentPtypeMUnitID(db, ptypeid);

                                        var mid = "0"; //基本单位ID
                                        var str_mqty = "1"; //基本数量
                                        var str_mrate = "1"; //基本换算系数

                                        // Without a sale-unit row the line is booked in the base
                                        // unit: MUnitID is the base unit, MQty is the item
                                        // quantity and the rate is 1.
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
                                            // rate and formatted to two decimals. For example, 12
                                            // at rate 6 gives MQty "2.00", and 10 at rate 3 gives
                                            // "3.33". A rate of zero makes the division throw, and
                                            // the outer catch then rolls this return back.
                                            str_mqty = (oi.Qty / decimal.Parse(dtmunit.Rows[0]["rate"].ToString())).ToString("0.00");
                                            str_mrate = dtmunit.Rows[0]["rate"].ToString();
                                        }
                                        db.AddInParam("MUnitID", mid);
                                        db.AddInParam("MQty", str_mqty);
                                        db.AddInParam("MUnitRate", str_mrate);

                                        db.AddInParam("billNumberID", billnumberid);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", oi.Qty);
                                        db.AddInParam("SalePrice", oi.Price);
                                        // Discount is fixed at 1 and the discount price equals the
                                        // unit price. Cost price and goods number are written as
                                        // zero.
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", oi.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", oi.Total);
                                        decimal pprice;
                                        decimal ptotal;
                                        // The item's own tax rate is tried first. If it is empty,
                                        // "0" or "0.00", the shop's import tax setting is used,
                                        // and if that is also empty or "0" the rate becomes "0".
                                        var taxstr = oi.Tax;

                                        // 为了去除后台报表里面增值税计算不准引发的bug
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

                                        // Only the exact strings empty, "0" and "0.00" count as no
                                        // tax. Another zero form such as "0.000" takes the tax
                                        // branch and yields zero tax amounts, and a non-numeric
                                        // string makes decimal.Parse throw.
                                        if (ValidationHelper.IsNullOrEmpty(taxstr) || taxstr == "0" || taxstr == "0.00")
                                        {
                                            pprice = oi.Price;
                                            ptotal = oi.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            // Tax is added as a percentage. For example, price 50
                                            // at rate "13" gives 50 + 50*13/100 = 56.5, and a line
                                            // total of 200 gives a tax-inclusive total of 226 with
                                            // TaxMoney 26.
                                            pprice = oi.Price + oi.Price * decimal.Parse(taxstr) / 100;
                                            ptotal = oi.Total + oi.Total * decimal.Parse(taxstr) / 100;
                                            db.AddInParam("TaxMoney", oi.Total * decimal.Parse(taxstr) / 100);
                                            db.AddInParam("NTaxMoney", oi.Total * decimal.Parse(taxstr) / 100);
                                        }

                                        db.AddInParam("TaxPrice", pprice);
                                        db.AddInParam("TaxTotal", ptotal);
                                        db.AddInParam("Comment", SubOrderCommentLength(shInfo, 250));
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", oi.Total);
                                        db.AddInParam("Tax", taxstr);
                                        db.AddInParam("KTypeID", strKtypeid);
                                        db.AddInParam("Stypeid", strStypeid);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        // The N-prefixed sale, discount and total fields repeat
                                        // the untaxed figures. NTaxPrice, NTaxTotal and MTaxPrice
                                        // take the tax-inclusive ones.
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
                                        // The per-sale-unit prices are the unit prices multiplied
                                        // by the unit rate. For example, price 10 at rate 6 gives
                                        // 60. If the rate string cannot be parsed, or the product
                                        // overflows, both prices fall back to 0 and the line is
                                        // still written.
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
                                        // warehouse, or "1" when none is defined.
                                        db.AddInParam("CargoID", strcargoid);
                                        db.AddInParam("UnitID", ptypeunitid);
                                        // One saleBackBill row is written per item and linked to
                                        // the header through billNumberID.
                                        var blog = db.ExecSQL(@"insert into saleBackBill(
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
OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate)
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
                                                                @Stypeid,@OutFactoryDate,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate
                                                                )");

                                        if (!blog)
                                        {
                                            bi++;
                                        }
                                        else
                                        {
                                            #region 退货信息抓取的值 --------保留

                                            // Only lines that were actually written add to the
                                            // running total, and they add their tax-inclusive
                                            // total.
                                            dtotal += ptotal;

                                            // Each written line is also recorded as a successful
                                            // return line, keyed by bill code, goods id, product
                                            // id, app key and return id. If that record cannot be
                                            // written, the line counts as a failure.
                                            if (
                                                new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + o.OrderID + "_" + o.RID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey, o.RID))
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

                                            #endregion 退货信息抓取的值 --------保留
                                        }
                                    }
                                }

                                // Any counted failure leads to a rollback. Otherwise the header
                                // total is replaced by the running sum; for example, lines of 56.5
                                // and 226 leave totalmoney at 282.5.
                                if (bi > 0)
                                {
                                    err_flag = true;
                                }
                                else
                                {
                                    db.AddInParam("_alltotal", dtotal);
                                    db.AddInParam("billNumberId", billnumberid);
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal where billNumberId=@billNumberId");
                                }
                            }
                        }

                        #endregion 退货单写表

                        // Both outcomes clear inTran, so a later exception in this iteration
                        // cannot trigger a second rollback.
                        if (err_flag)
                            db.RollbackTransaction();
                        else
                        {
                            db.CommitTransaction();
                            // The RID is listed only when the return was committed.
                            _Str += o.RID + ",";
                        }
                        inTran = false;
                    }
                    else
                    {
                        // An existing return is reported by its RID and is not touched.
                        _Str += o.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Here the rollback happens before the log write, so the transaction is
                    // already closed if writing the log fails.
                    if (inTran) db.RollbackTransaction();
                    var logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog();
                }
            }
            _Str = StringHelper.LostStr(_Str, ",");
            // The result is a comma-separated list of RIDs. Returns that were rolled back or threw
            // an exception are left out.
            return _Str;
        }

        #region 退货单相关

        /// <summary>
        ///     获取结算账户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="_stypeid"></param>
        /// <param name="billtype"></param>
        /// <returns></returns>
        public string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            // Looks up BillAtype for the given bill type and salesperson and returns AtypeId from
            // the first row. With no row it returns an empty string, which callers store as the
            // account id without treating it as an error.
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            var dataTable = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return "";
            }
            return dataTable.Rows[0]["AtypeId"].ToString();
        }

        #endregion 退货单相关
    }
}
