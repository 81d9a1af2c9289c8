/*
 * Writes web-shop orders into an ERP database as draft vouchers and reads sync data back out of
 * it. ImportOrder takes each order in turn and checks whether its voucher Number (source plus
 * order ID) already exists. If not, inside one transaction per order, it inserts a header row,
 * resolves customer, employee and warehouse IDs with the shop's defaults as fallback, and inserts
 * one detail row per matched product; it then commits or rolls back and adds a per-order status to
 * the returned XML. The shop's softordertype chooses between the sales-order tables and, through
 * InsertOrderChuKuDan_HH, the Dlyndx/bakdly tables. The other methods page through or query
 * imported vouchers, split orders by zero price, build comment text and look up type IDs, and
 * several virtual members are empty defaults that a subclass can override.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Models.Model.Orders;
using Raldalin.Models.Model.Software;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software
{
	/// <summary>
	/// 订单基类,提供订单基本操作
	/// </summary>
	public abstract class BaseOrder : IOrder
	{
        /// <summary>
        /// Default import of charge logs does nothing and returns an empty string. db, list and si
        /// are not read, so a subclass must override this for an ERP that supports the operation.
        /// </summary>
        public virtual string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> list, ShopInfo si)
        {
            return "";
        }

		/// <summary>
		/// Same empty-string default as the charge-log import; the prestore list passed in is
		/// ignored.
		/// </summary>
		public virtual string ImportWebUserPrestoreMoney(IDataBase db, List<WebUserChargeLog> list, ShopInfo si)
		{
			return "";
		}

		/// <summary>
		/// VIP prestore import default: it does no work and returns an empty string.
		/// </summary>
		public virtual string ImportWebVipUserPrestoreMoney(IDataBase db, List<WebUserChargeLog> list, ShopInfo si)
		{
			return "";
		}

		/// <summary>
		/// Returns a new empty list rather than null, so a caller can iterate the result without a
		/// null check. The VIP variant below follows the same rule.
		/// </summary>
		public virtual List<PrestoreMoney> GetERPPrestoreMoney(IDataBase db, ShopInfo si)
		{
			return new List<PrestoreMoney>();
		}

		public virtual List<PrestoreMoney> GetERPVipPrestoreMoney(IDataBase db, ShopInfo si)
		{
			return new List<PrestoreMoney>();
		}

        #region ImportTuiHuodanOrder 导入退货单到管家婆软件

        /// <summary>
        /// 导入退货单到管家婆软件
        /// </summary>
        /// <param name="pq"></param>
        public virtual string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si)
        {
            // No-op default that returns an empty string and leaves db, pq and si untouched.
            return "";
        }
        #endregion

		/// <summary>
		/// Returns an XML string with one Order element per input order. Status 1 means the voucher
		/// was committed or already existed. Status 5 means the header insert or Vchcode lookup
		/// failed, or an exception was thrown. Status 6 means the order has no items, and status 2
		/// means at least one item failed. The shop's softordertype decides whether this method
		/// does the work itself or hands the whole list to InsertOrderChuKuDan_HH.
		/// </summary>
		public virtual string ImportOrder(IDataBase db, List<OrderInfo> OrderList, ShopInfo si, string source)
		{
			// A null db falls back to the ERP connection from DatabaseContext, so callers may pass
			// null. The same handle carries every bound parameter and the transaction for all
			// orders in the loop.
			if(db == null) db = DatabaseContext.GetSoftDB();

            // A softordertype of "1" writes sales-order vouchers into DlyNdxOrder and bakdlyorder.
            // Any other value, including null, goes to the else branch at the end of the method.
            if (si.softordertype == "1")
            {
                // count, successOrderIds and the two format strings are local to this call. Only
                // stringBuilder feeds the returned value.
                int count = 0;
                string successOrderIds = "";
                // The two format strings build the result. Each order adds one Order element to
                // stringBuilder, and the final string.Format wraps all of them in a single Orders
                // root after the XML declaration.
                string successOrderIdsXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string orderItemXml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder stringBuilder = new StringBuilder();
                //单据类型
                string vchType = ECSyncFactory.GetConfig().GetVchType(si);
                string isdownload;
                int errorFlag;
                // Orders are handled independently. isdownload and errorFlag are reset for each
                // order, and a failure in one order rolls back only that order's transaction
                // before the loop moves on to the next.
                foreach (OrderInfo pq in OrderList)
                {
                    // Starts each order at "1". Later steps overwrite it with "5", "6" or "2" on
                    // failure, and an order skipped because it already exists keeps "1".
                    isdownload = "1";
                    try
                    {
                        errorFlag = 0;
                        // The ERP voucher Number is source concatenated with the order ID, so
                        // source "S" and OrderID "1001" give "S1001". The same concatenation is
                        // used for the header insert, the Vchcode lookup and InsertIntoSucOrders,
                        // so all of them must build it the same way.
                        db.AddInParam("Number", source + pq.OrderID);
                        db.AddInParam("VchType", vchType);
                        // Duplicate check. An order whose Number and VchType already appear in
                        // DlyNdxOrder is not inserted again and is still reported as status "1",
                        // so importing the same order a second time adds no new header row.
                        DataTable dtlysale = db.GetDataTable(@"select Number from DlyNdxOrder where Number=@Number and VchType=@VchType");
                        //如果管家婆系统中该订单不存在,进行下载
                        if (dtlysale == null || dtlysale.Rows.Count == 0)
                        {
                            bool errorHappenInsert = false;
                            // The transaction starts only after the duplicate check. Everything
                            // written for this order afterwards, including the header, the detail
                            // lines and the success records, is committed or rolled back together
                            // at the end of the iteration.
                            db.BeginTransaction();
                            //下载订单
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            #region 下载订单主表部分
                            //客户名称
                            string btypeid = "";
                            // Customer ID resolution. An empty MemberCode, or one with no matching
                            // customer record, falls back to the shop's BtypeID. A null MemberCode
                            // throws in ToString, which lands in the catch below and marks the
                            // order "5". GetBTypeId further down applies the same rule.
                            if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(pq.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo bf = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, pq.MemberCode.ToString());
                                if (bf == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = bf.BtypeID;
                                }
                            }
                            //经手人
                            string etypeid = "";
                            // Employee resolution follows the same pattern against si.EtypeID. The
                            // resolved etypeid is also written to the header's inputno column.
                            if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(pq.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo ef = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, pq.Employee.ToString());
                                if (ef == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = ef.EtypeID;
                                }
                            }
                            //仓库名称
                            string ktypeid = "";
                            // Warehouse resolution matches KUserCode to a warehouse record and
                            // otherwise uses si.KtypeID. The result goes on the header and is
                            // repeated on every detail row.
                            if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(pq.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo kf = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, pq.KUserCode.ToString());
                                if (kf == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = kf.KtypeID;
                                }
                            }
                            // The voucher Date is the order's CreateTime as yyyy-MM-dd, while the
                            // ToDate column receives today's date through the szGatheringDate
                            // parameter.
                            db.AddInParam("Date", pq.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("Number", source + pq.OrderID);
                            db.AddInParam("VchType", vchType);
                            // Summary holds the buyer memo cut to 250 bytes by
                            // SubOrderCommentLength. A null BuyerMemo throws there, and the order
                            // ends with status "5".
                            db.AddInParam("Summary", SubOrderCommentLength(pq.BuyerMemo, 250));
                            // The comment starts with the literal prefix "366ec:" and then gets
                            // one labelled segment for each shop flag equal to "1", in this fixed
                            // order. With only orderno and shouhuoren set, order 1001 for receiver
                            // X gives "366ec:订单号：1001 收货人：X ". GetFinishOrders and the two
                            // NoReturn queries later look for that prefix in Number or Comment.
                            string orderitemcomment = "366ec:";
                            if (si.orderno == "1")
                                orderitemcomment += "订单号：" + pq.OrderID + " ";
                            if (si.shouhuoren == "1")
                                orderitemcomment += "收货人：" + pq.AddName + " ";
                            if (si.shouhuorenmobile == "1")
                                orderitemcomment += "手机：" + pq.AddMobile + " ";
                            if (si.shouhuorentel == "1")
                                orderitemcomment += "电话：" + pq.AddTel + " ";
                            if (si.shouhuorenaddress == "1")
                                orderitemcomment += "收货地址：" + pq.AddAddr + " ";
                            if (si.peisong == "1")
                                orderitemcomment += "配送方式：" + pq.DlyName + pq.DeliveryTime + " ";
                            if (si.wuliufee == "1")
                                orderitemcomment += "物流配送费：" + pq.DlyFee + " ";
                            if (si.whichshop == "1")
                                orderitemcomment += "来源店铺：" + si.ShopName + " ";
                            if (si.jingshouren == "1")
                                orderitemcomment += "经手人：" + pq.Employee + " ";
                            if (si.yundanhao == "1")
                                orderitemcomment += "运单号：" + pq.TravelNo + " ";
                            if (si.payname == "1")
                                orderitemcomment += "付款方式：" + pq.PayName + " ";
                            if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(orderitemcomment))
                            {
                                orderitemcomment = "网店销售订货单:给【" + pq.AddName + "】,【电话：" + pq.AddMobile + " " + pq.AddTel + "】,配送方式：" + pq.DlyName + ",物流配送费：" + pq.DlyFee;
                            }
                            // The comment is cut to 250 bytes first and the points-redemption tag
                            // is appended afterwards. The tag therefore survives truncation, and
                            // the stored comment can be longer than 250 bytes by the tag's length.
                            orderitemcomment = SubOrderCommentLength(orderitemcomment, 250);
                            if (pq.BuyerMemo.Contains("积分换购"))
                            {
                                orderitemcomment += "【积分换购】"; 
                            }
                            // The remaining header values are fixed literals (draft 1, DefDiscount
                            // 0, redword "F", YearPeriod 1, empty check and account fields) rather
                            // than data from the order, and they are bound by the names used in
                            // the INSERT below.
                            db.AddInParam("Comment", orderitemcomment);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", "");
                            db.AddInParam("checke", "");
                            db.AddInParam("Period", period);
                            db.AddInParam("accounte", "");
                            db.AddInParam("inputno", etypeid);
                            db.AddInParam("draft", 1);
                            db.AddInParam("DefDiscount", 0);
                            db.AddInParam("redword", "F");
                            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                            // The header Total starts as the order's FinalFee. When every line
                            // succeeds, it is later replaced by the sum of the tax-inclusive line
                            // totals.
                            db.AddInParam("nTotal", pq.FinalFee);
                            db.AddInParam("nYearPeriod", 1);
                            string sqlinsert = @"INSERT INTO [DlyNdxOrder] 
	                                                     (	 
	                                                     [Date],
	                                                     [number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [DefDiscount],
	                                                     [redword],
	                                                     [ToDate],
	                                                     [Total],
	                                                     [YearPeriod]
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
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @nTotal,
	                                                     @nYearPeriod
                                                    )";
                            // If ExecSQL returns false, the order is marked "5" and the detail
                            // block is skipped entirely through the else below. The transaction is
                            // then rolled back.
                            bool blInsert = db.ExecSQL(sqlinsert);
                            if (!blInsert)
                            {
                                isdownload = "5";
                                errorHappenInsert = true;
                            }
                            #endregion
                            #region 下载订单详细部分
                            else
                            {
                                //订单MarketVchcode值查询
                                string Marketvchcode_order = "";
                                // Number and VchType are bound again for this lookup. The
                                // duplicate check found no earlier header with these values, so
                                // the highest matching Vchcode is the row just inserted in this
                                // transaction, and every detail line is linked to it.
                                db.AddInParam("Number", source + pq.OrderID);
                                db.AddInParam("VchType", vchType);
                                DataTable dt_Marketvchcode_order = db.GetDataTable("select top 1 Vchcode from DlyNdxOrder where Number=@Number and VchType=@VchType order by Vchcode desc");
                                // If the new header cannot be found, the order is marked "5" and
                                // will be rolled back. The item block below still runs with an
                                // empty Vchcode, and isdownload may then be overwritten with "6"
                                // or "2".
                                if (dt_Marketvchcode_order == null || dt_Marketvchcode_order.Rows.Count == 0)
                                {
                                    isdownload = "5";
                                    errorHappenInsert = true;
                                }
                                else
                                {
                                    // Vchcode is read as a string and bound as vchcode on every
                                    // detail line and as billNumberId in the final Total update.
                                    Marketvchcode_order = dt_Marketvchcode_order.Rows[0]["Vchcode"].ToString();
                                }
                                List<OrderItemInfo> items = pq.OrderItems;
                                // An order with a null or empty item list is marked "6" and rolled
                                // back, so its header row is not kept without details.
                                if (items == null || items.Count == 0)
                                {
                                    errorHappenInsert = true;
                                    isdownload = "6";
                                }
                                else
                                {
                                    // alltotal sums the tax-inclusive totals of the lines that
                                    // were inserted and becomes the header Total. notsaleitem
                                    // collects product numbers not found in the ERP as a
                                    // comma-separated list.
                                    decimal alltotal = 0;
                                    string notsaleitem = "";
                                    foreach (OrderItemInfo item in items)
                                    {
                                        // A null item memo is replaced with a single space before
                                        // the Comment parameter is built further down, so the
                                        // later null test always sees a string.
                                        item.ItemMemo = item.ItemMemo == null ? " " : item.ItemMemo;
                                        //商品编码
                                        string PtypeId = "";
                                        // Each item is matched to an ERP product by
                                        // Goods.ProductNo. A miss counts as an error and adds the
                                        // code to notsaleitem, so codes A1 and then B2 missing
                                        // give "A1,B2". The loop continues so that all missing
                                        // codes are collected, but the order is still rolled back
                                        // afterwards.
                                        ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                        if (pinfo == null)
                                        {
                                            errorFlag++;
                                            notsaleitem += notsaleitem.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                            continue;
                                        }

                                        // PtypeId is the ERP product ID. The web-side GoodsID and
                                        // ProductID are used only for the success record written
                                        // after the insert.
                                        PtypeId = pinfo.ProductID.ToString();
                                        #region 配置参数
                                        // All detail parameters are bound again for every item
                                        // because each line is a separate INSERT. vchcode ties the
                                        // line to the header found above, and the customer,
                                        // employee and warehouse IDs repeat the header's resolved
                                        // values.
                                        db.AddInParam("vchcode", Marketvchcode_order);
                                        //代垫金额
                                        db.AddInParam("atypeid", "0000100001");//代垫金额
                                        //客户ID
                                        db.AddInParam("btypeid", btypeid);
                                        //经手人ID
                                        db.AddInParam("etypeid", etypeid);//经手人
                                        //仓库ID
                                        db.AddInParam("ktypeid", ktypeid);//仓库
                                        // The literal values on the detail line are ktypeid2
                                        // empty, discount 1, DiscountPrice equal to Price, cost
                                        // total and cost price 0, empty batch number and
                                        // production date, and goodsno 0.
                                        db.AddInParam("ktypeid2", "");
                                        //商品ID
                                        db.AddInParam("PtypeId", PtypeId);
                                        //数量
                                        db.AddInParam("Qty", item.Qty);
                                        // With discount 1 and DiscountPrice equal to Price, the
                                        // line is stored at its listed price. Any promotion is
                                        // already reflected in item.Price and item.Total as
                                        // received.
                                        db.AddInParam("discount", 1);
                                        //折后价=折后总价/折后数量
                                        db.AddInParam("DiscountPrice", item.Price);
                                        db.AddInParam("CostTotal", 0);
                                        db.AddInParam("CostPrice", 0);
                                        //批号
                                        db.AddInParam("Blockno", "");
                                        //货号
                                        db.AddInParam("goodsno", 0);
                                        //单价
                                        db.AddInParam("Price", item.Price);
                                        //金额=数量*折后价
                                        db.AddInParam("total", item.Total);
                                        //生产日期
                                        db.AddInParam("Prodate", "");
                                        //含税
                                        decimal _Taxprice = 0;
                                        decimal _TaxTotal = 0;
                                        // Tax-rate resolution. An empty, "0" or "0.00" item rate
                                        // falls back to the shop's importordertax, and to "0" when
                                        // that is also empty or "0". The second test below then
                                        // decides whether tax is added.
                                        string itemtax = item.Tax;
                                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                        {
                                            if (si.importordertax == "0" || Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                itemtax = "0";
                                            }
                                            else
                                            {
                                                itemtax = si.importordertax;
                                            }
                                        }
                                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                        {
                                            _Taxprice = item.Price;
                                            _TaxTotal = item.Total;
                                        }
                                        else
                                        {
                                            // A non-zero rate is added as a percentage on top of
                                            // price and total. Price 100 and Total 200 at rate
                                            // "13" give TaxPrice 100 + 100×13/100 = 113 and
                                            // TaxTotal 200 + 26 = 226. decimal.Parse uses the
                                            // current culture, and a non-numeric rate throws,
                                            // which marks the order "5".
                                            _Taxprice = item.Price + ((item.Price) * decimal.Parse(itemtax) / 100);
                                            _TaxTotal = item.Total + ((item.Total) * decimal.Parse(itemtax) / 100);
                                        }
                                        //增值税率
                                        db.AddInParam("tax", itemtax);
                                        //含税单价
                                        db.AddInParam("TaxPrice", _Taxprice);
                                        //含税总价
                                        db.AddInParam("TaxTotal", _TaxTotal);
                                        // Tax_total and TaxTotal both receive the tax-inclusive
                                        // total, which is also the amount added to alltotal once
                                        // the line is inserted.
                                        db.AddInParam("Tax_total", _TaxTotal);
                                        // Item memos longer than 100 characters keep only their
                                        // first 100. After the earlier replacement, the memo is at
                                        // least a single space.
                                        db.AddInParam("Comment", item.ItemMemo == null ? "" : (item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo));
                                        db.AddInParam("date", pq.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("usedtype", 1);
                                        db.AddInParam("period", period);
                                        //明细优惠金额= 折后总价-总价
                                        db.AddInParam("discounttotal", item.Total);
                                        // The auxiliary-unit columns repeat quantity and price
                                        // with a unit rate of 1. In this method dAssTaxPrice is
                                        // the plain Price, whereas InsertOrderChuKuDan_HH passes
                                        // the tax-inclusive price.
                                        db.AddInParam("dAssQty", item.Qty);
                                        db.AddInParam("dAssPrice", item.Price);
                                        //折后单价(折扣价)=总价/数量
                                        db.AddInParam("dAssDiscountPrice", item.Price);
                                        db.AddInParam("dAssTaxPrice", item.Price);
                                        db.AddInParam("dUnitRate", 1);
                                        db.AddInParam("vchtype", vchType);
                                        //成本方式 0-进销差溢价还原法
                                        db.AddInParam("nCostMode", 0);
                                        // unit is 1 when the configured version string equals one
                                        // of the five listed values, and 0 for any other value.
                                        // The version is read again for every item.
                                        string version = WebConfigHelper.GetVersion();
                                        if (version == "HH2++92" || version == "HH2++1001" || version == "HH2+92" || version == "HH2+101" || version == "HH2Top1001")
                                        {
                                            //加强版允许修改单位 只启用基本单位 默认值0
                                            db.AddInParam("unit", 1);
                                        }
                                        else
                                        {
                                            //行业版允许修改单位 只启用基本单位 默认值0
                                            db.AddInParam("unit", 0);
                                        }
                                        // Zero-priced lines get Pstutas 1 and all others get 0.
                                        // InterruptOrders uses the same Price == 0 test to move
                                        // such lines into their own order.
                                        db.AddInParam("nPstatus", item.Price == 0 ? 1 : 0);
                                        db.AddInParam("nYearPeriod", 1);
                                        db.AddInParam("SideQty", 0);
                                        db.AddInParam("pgholqty", 0);
                                        db.AddInParam("dpgholInqty", 0);
                                        string sqlinsert1 = @"INSERT INTO  [bakdlyorder] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [goodsno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @goodsno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty
                                                                        )";
                                        // A failed line insert raises errorFlag, but the loop
                                        // continues. Only inserted lines add to alltotal and get a
                                        // success record through InsertIntoSucOrders, which is
                                        // given the same db and the prefixed Number. If that
                                        // record fails, it also raises errorFlag.
                                        bool blInsert1 = db.ExecSQL(sqlinsert1);
                                        if (!blInsert1)
                                        {
                                            errorFlag++;
                                        }
                                        else
                                        {
                                            //商品总金额
                                            alltotal += _TaxTotal;
                                            bool flagInsertSuc = new RaldalinTableLogic().InsertIntoSucOrders(db, source + pq.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey);
                                            if (flagInsertSuc)
                                            {
                                                if (errorFlag <= 0)
                                                {
                                                    count++;
                                                }
                                            }
                                            else
                                            {
                                                errorFlag++;
                                            }
                                        } 
                                        #endregion
                                    }
                                    #region 下载订单主表部分(修改总金额)
                                    // Any error from the loop marks the order "2" and rolls it
                                    // back. When product codes were missing, a failure record is
                                    // written with the order ID (without the source prefix), the
                                    // shop AppKey, a message listing the codes and the creation
                                    // time, and db is not passed to that call.
                                    if (errorFlag > 0)
                                    {
                                        isdownload = "2";
                                        errorHappenInsert = true;

                                        if (notsaleitem.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(
                                                    pq.OrderID,
                                                    "",
                                                    "",
                                                    si.AppKey,
                                                    "商品编码为：" + notsaleitem + "的商品在管家婆软件里不存在",
                                                    pq.CreateTime.ToString());
                                    }
                                    else
                                    {
                                        // With no errors, the header Total is replaced by
                                        // alltotal. For example, two lines of 100 and 50 at rate
                                        // 10 give 110 + 55 = 165, whatever FinalFee was.
                                        db.AddInParam("_alltotal", alltotal);
                                        db.AddInParam("billNumberId", Marketvchcode_order);
                                        db.ExecSQL(@"update DlyNdxOrder set Total=@_alltotal where Vchcode=@billNumberId");
                                    }
                                    #endregion
                                }
                            }
                            #endregion

                            // Commit or rollback happens once per inserted order. Only committed
                            // orders, or orders already present, are added to successOrderIds.
                            if (errorHappenInsert)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                successOrderIds += pq.OrderID + ",";
                            }
                        }
                        else
                        {
                            successOrderIds += pq.OrderID + ",";
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any exception, such as a null order field or a bad tax string, rolls
                        // back, logs only the exception message and marks the order "5". The loop
                        // then carries on with the next order.
                        db.RollbackTransaction();
                        var log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(exc.Message);
                        log.WriteLog(LogType.Error);
                        isdownload = "5";
                    }
                    // Appended for every order, including skipped and failed ones, so the XML has
                    // one element per input order, in input order and without the source prefix.
                    stringBuilder.AppendFormat(orderItemXml, pq.OrderID, isdownload);
                }

                // For orders 1001 committed and 1002 without items, the body is
                // <Order><OrderId>1001</OrderId><Status>1</Status></Order><Order><OrderId>1002</OrderId><Status>6</Status></Order>
                // inside the Orders root.
                return string.Format(successOrderIdsXml, stringBuilder.ToString());
            }
            else
            {
                // Any softordertype other than "1" passes the whole list, with the same db and
                // source, to the Dlyndx/bakdly path.
                return InsertOrderChuKuDan_HH(db, OrderList, si, source);
            }
		}

        //出库单出现了问题，独立出去
        protected virtual string InsertOrderChuKuDan_HH(IDataBase db, List<OrderInfo> OrderList, ShopInfo si, string source)
        {
            // Writes each order as a draft voucher in Dlyndx with lines in bakdly, using the same
            // per-order duplicate check, transaction and status codes as ImportOrder. It differs
            // in several ways: it adds a custom-field row and a freight line for one
            // AppKey/AppSecret pair, it does not update Total after the lines, it passes a
            // tax-inclusive dAssTaxPrice, and it lists the order in successOrderIds after either
            // commit or rollback.
            if (db == null) db = DatabaseContext.GetSoftDB();

            int count = 0;
            string successOrderIds = "";
            string successOrderIdsXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string orderItemXml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder stringBuilder = new StringBuilder();
            //单据类型
            string vchType = ECSyncFactory.GetConfig().GetVchType(si);
            string isdownload;
            int errorFlag;
            // Each order gets its own try block and transaction, so a failure in one order does
            // not stop the others.
            foreach (OrderInfo pq in OrderList)
            {
                isdownload = "1";
                try
                {
                    errorFlag = 0;
                    db.AddInParam("Number", source + pq.OrderID);
                    db.AddInParam("VchType", vchType);
                    // The duplicate check looks in Dlyndx, not DlyNdxOrder. An order imported
                    // earlier through the sales-order path is therefore not found here.
                    DataTable dtlysale = db.GetDataTable(@"select Number from Dlyndx where Number=@Number and VchType=@VchType");
                    //如果管家婆系统中该订单不存在,进行下载
                    if (dtlysale == null || dtlysale.Rows.Count == 0)
                    {
                        bool errorHappenInsert = false;
                        // The transaction starts only for orders that are not yet in Dlyndx, and
                        // all writes for the order up to the commit or rollback below belong to
                        // it.
                        db.BeginTransaction();
                        //下载订单
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        #region 下载订单主表部分
                        //客户名称
                        string btypeid = "";
                        // Customer, employee and warehouse resolution repeats ImportOrder: each ID
                        // falls back to the shop default when the code is empty or unmatched.
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(pq.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo bf = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, pq.MemberCode.ToString());
                            if (bf == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = bf.BtypeID;
                            }
                        }
                        //经手人
                        string etypeid = "";
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(pq.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo ef = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, pq.Employee.ToString());
                            if (ef == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = ef.EtypeID;
                            }
                        }
                        //仓库名称
                        string ktypeid = "";
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(pq.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo kf = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, pq.KUserCode.ToString());
                            if (kf == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = kf.KtypeID;
                            }
                        }
                        db.AddInParam("Date", pq.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("Number", source + pq.OrderID);
                        db.AddInParam("VchType", vchType);
                        db.AddInParam("Summary", SubOrderCommentLength(pq.BuyerMemo, 250));
                        // The comment is built as in ImportOrder: the prefix, the flagged
                        // segments, a 250-byte cut, then the points tag appended after the cut.
                        string orderitemcomment = "366ec:";
                        if (si.orderno == "1")
                            orderitemcomment += "订单号：" + pq.OrderID + " ";
                        if (si.shouhuoren == "1")
                            orderitemcomment += "收货人：" + pq.AddName + " ";
                        if (si.shouhuorenmobile == "1")
                            orderitemcomment += "手机：" + pq.AddMobile + " ";
                        if (si.shouhuorentel == "1")
                            orderitemcomment += "电话：" + pq.AddTel + " ";
                        if (si.shouhuorenaddress == "1")
                            orderitemcomment += "收货地址：" + pq.AddAddr + " ";
                        if (si.peisong == "1")
                            orderitemcomment += "配送方式：" + pq.DlyName + pq.DeliveryTime + " ";
                        if (si.wuliufee == "1")
                            orderitemcomment += "物流配送费：" + pq.DlyFee + " ";
                        if (si.whichshop == "1")
                            orderitemcomment += "来源店铺：" + si.ShopName + " ";
                        if (si.jingshouren == "1")
                            orderitemcomment += "经手人：" + pq.Employee + " ";
                        if (si.yundanhao == "1")
                            orderitemcomment += "运单号：" + pq.TravelNo + " ";
                        if (si.payname == "1")
                            orderitemcomment += "付款方式：" + pq.PayName + " ";
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(orderitemcomment))
                        {
                            orderitemcomment = "网店销售订货单:给【" + pq.AddName + "】,【电话：" + pq.AddMobile + " " + pq.AddTel + "】,配送方式：" + pq.DlyName + ",物流配送费：" + pq.DlyFee;
                        }
                        orderitemcomment = SubOrderCommentLength(orderitemcomment, 250);
                        if (pq.BuyerMemo.Contains("积分换购"))
                        {
                            orderitemcomment += "【积分换购】";
                        }
                        db.AddInParam("Comment", orderitemcomment);
                        db.AddInParam("btypeid", btypeid);
                        db.AddInParam("etypeid", etypeid);
                        db.AddInParam("ktypeid", ktypeid);
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ifcheck", "");
                        db.AddInParam("checke", "");
                        db.AddInParam("Period", period);
                        db.AddInParam("accounte", "");
                        db.AddInParam("inputno", etypeid);
                        db.AddInParam("draft", 1);
                        db.AddInParam("DefDiscount", 0);
                        db.AddInParam("redword", "F");
                        db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        // The header Total is bound as FinalFee and stays so. This method has no
                        // update from alltotal, so the line sums below do not reach the header.
                        // The current date goes into the GatheringDate column.
                        db.AddInParam("Total", pq.FinalFee);
                        db.AddInParam("YearPeriod", 1);
                        string sqlinsert = @"INSERT INTO [Dlyndx] 
	                                                     (	 
	                                                     [Date],
	                                                     [number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [DefDiscount],
	                                                     [redword],
	                                                     [GatheringDate],
	                                                     [Total],
	                                                     [YearPeriod]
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
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @Total,
	                                                     @YearPeriod
                                                    )";
                        // A failed header insert marks "5" and skips the whole detail block
                        // through the else below.
                        bool blInsert = db.ExecSQL(sqlinsert);
                        if (!blInsert)
                        {
                            isdownload = "5";
                            errorHappenInsert = true;
                        }
                        #endregion
                        #region 下载订单详细部分
                        else
                        {
                            //订单MarketVchcode值查询
                            string Marketvchcode_order = "";
                            db.AddInParam("Number", source + pq.OrderID);
                            db.AddInParam("VchType", vchType);
                            // The Vchcode lookup is the same as in ImportOrder but runs against
                            // Dlyndx. The highest Vchcode for this Number and VchType is the
                            // header just inserted.
                            DataTable dt_Marketvchcode_order = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@Number and VchType=@VchType order by Vchcode desc");
                            if (dt_Marketvchcode_order == null || dt_Marketvchcode_order.Rows.Count == 0)
                            {
                                isdownload = "5";
                                errorHappenInsert = true;
                            }
                            else
                            {
                                Marketvchcode_order = dt_Marketvchcode_order.Rows[0]["Vchcode"].ToString();
                            }
                            #region 对接指定供应商，将订单信息放入单据自定义项
                            // For the shop whose AppKey and AppSecret equal these literals, the
                            // order ID, receiver name, mobile, address and delivery name are
                            // stored in five custom fields of Xw_ndxVsf, keyed by Vchcode and
                            // voucher type. A failed insert marks "5" and forces a rollback.
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                db.AddInParam("d1", pq.OrderID);
                                db.AddInParam("d2", pq.AddName);
                                db.AddInParam("d3", pq.AddMobile);
                                db.AddInParam("d4", pq.AddAddr);
                                db.AddInParam("d5", pq.DlyName);
                                db.AddInParam("Vchcode", Marketvchcode_order);
                                db.AddInParam("vchtype", vchType);
                                if (!db.ExecSQL("insert into Xw_ndxVsf(Vchcode,vchtype,Xw_Vsf1,Xw_Vsf2,Xw_Vsf3,Xw_Vsf4,Xw_Vsf5)" +
                                    "values(@Vchcode,@vchtype,@d1,@d2,@d3,@d4,@d5)"))
                                {
                                    isdownload = "5";
                                    errorHappenInsert = true;
                                }
                            }
                            #endregion
                            List<OrderItemInfo> items = pq.OrderItems;
                            // An order with no items is marked "6" and rolled back, as in
                            // ImportOrder.
                            if (items == null || items.Count == 0)
                            {
                                isdownload = "6";
                                errorHappenInsert = true;
                            }
                            else
                            {
                                decimal alltotal = 0;
                                string notsaleitem = "";
                                // The per-item insert mirrors ImportOrder, except that the memo is
                                // not replaced with a space first. A null memo is therefore stored
                                // as an empty comment.
                                foreach (OrderItemInfo item in items)
                                {
                                    //商品编码
                                    string PtypeId = "";
                                    // Unmatched product numbers are counted and collected in
                                    // notsaleitem, and the line is skipped.
                                    ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                    if (pinfo == null)
                                    {
                                        errorFlag++;
                                        notsaleitem += notsaleitem.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                        continue;
                                    }

                                    PtypeId = pinfo.ProductID.ToString();
                                    #region 配置参数
                                    db.AddInParam("vchcode", Marketvchcode_order);
                                    //代垫金额
                                    db.AddInParam("atypeid", "0000100001");//代垫金额
                                    //客户ID
                                    db.AddInParam("btypeid", btypeid);
                                    //经手人ID
                                    db.AddInParam("etypeid", etypeid);//经手人
                                    //仓库ID
                                    db.AddInParam("ktypeid", ktypeid);//仓库
                                    db.AddInParam("ktypeid2", "");
                                    //商品ID
                                    db.AddInParam("PtypeId", PtypeId);
                                    //数量
                                    db.AddInParam("Qty", item.Qty);
                                    db.AddInParam("discount", 1);
                                    //折后价=折后总价/折后数量
                                    db.AddInParam("DiscountPrice", item.Price);
                                    db.AddInParam("CostTotal", 0);
                                    db.AddInParam("CostPrice", 0);
                                    //批号
                                    db.AddInParam("Blockno", "");
                                    //货号
                                    db.AddInParam("goodsno", 0);
                                    //单价
                                    db.AddInParam("Price", item.Price);
                                    //金额=数量*折后价
                                    db.AddInParam("total", item.Total);
                                    //生产日期
                                    db.AddInParam("Prodate", "");
                                    //含税
                                    decimal _Taxprice = 0;
                                    decimal _TaxTotal = 0;
                                    string itemtax = item.Tax;
                                    // The tax rate is the item rate, else the shop's
                                    // importordertax, else "0". A non-zero rate is added as a
                                    // percentage, so Price 40 at rate "6" gives 40 + 40×6/100 =
                                    // 42.4.
                                    if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                    {
                                        if (si.importordertax == "0" || Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(si.importordertax))
                                        {
                                            itemtax = "0";
                                        }
                                        else
                                        {
                                            itemtax = si.importordertax;
                                        }
                                    }
                                    if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                    {
                                        _Taxprice = item.Price;
                                        _TaxTotal = item.Total;
                                    }
                                    else
                                    {
                                        _Taxprice = item.Price + ((item.Price) * decimal.Parse(itemtax) / 100);
                                        _TaxTotal = item.Total + ((item.Total) * decimal.Parse(itemtax) / 100);
                                    }
                                    //含税单价
                                    db.AddInParam("TaxPrice", _Taxprice);
                                    //含税总价
                                    db.AddInParam("TaxTotal", _TaxTotal);
                                    db.AddInParam("Tax_total", _TaxTotal);
                                    //增值税率
                                    db.AddInParam("tax", itemtax);
                                    db.AddInParam("Comment", item.ItemMemo == null ? "" : (item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo));
                                    db.AddInParam("date", pq.CreateTime.ToString("yyyy-MM-dd"));
                                    db.AddInParam("usedtype", 1);
                                    db.AddInParam("period", period);
                                    //明细优惠金额= 折后总价-总价
                                    db.AddInParam("discounttotal", item.Total);
                                    db.AddInParam("dAssQty", item.Qty);
                                    db.AddInParam("dAssPrice", item.Price);
                                    //折后单价(折扣价)=总价/数量
                                    db.AddInParam("dAssDiscountPrice", item.Price);
                                    // dAssTaxPrice gets the tax-inclusive unit price here, where
                                    // ImportOrder binds the plain price.
                                    db.AddInParam("dAssTaxPrice", _Taxprice);
                                    db.AddInParam("dUnitRate", 1);
                                    db.AddInParam("vchtype", vchType);
                                    //成本方式 0-进销差溢价还原法
                                    db.AddInParam("nCostMode", 0);
                                    string version = WebConfigHelper.GetVersion();
                                    if (version == "HH2++92" || version == "HH2++1001" || version == "HH2+92" || version == "HH2+101" || version == "HH2Top1001")
                                    {
                                        //加强版允许修改单位 只启用基本单位 默认值0
                                        db.AddInParam("unit", 1);
                                    }
                                    else
                                    {
                                        //行业版允许修改单位 只启用基本单位 默认值0
                                        db.AddInParam("unit", 0);
                                    }
                                    db.AddInParam("nPstatus", item.Price == 0 ? 1 : 0);
                                    db.AddInParam("nYearPeriod", 1);
                                    db.AddInParam("SideQty", 0);
                                    db.AddInParam("pgholqty", 0);
                                    db.AddInParam("dpgholInqty", 0);
                                    string sqlinsert1 = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [goodsno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @goodsno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty
                                                                        )";
                                    // A failed line insert or a failed success record raises
                                    // errorFlag. Inserted lines add their tax-inclusive total to
                                    // alltotal.
                                    bool blInsert1 = db.ExecSQL(sqlinsert1);
                                    if (!blInsert1)
                                    {
                                        errorFlag++;
                                    }
                                    else
                                    {
                                        //商品总金额
                                        alltotal += _TaxTotal;
                                        bool flagInsertSuc = new RaldalinTableLogic().InsertIntoSucOrders(db, source + pq.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey);
                                        if (flagInsertSuc)
                                        {
                                            if (errorFlag <= 0)
                                            {
                                                count++;
                                            }
                                        }
                                        else
                                        {
                                            errorFlag++;
                                        }
                                    }
                                    #endregion
                                }
                                // The freight line is considered only when no product line failed,
                                // so an order that will be marked "2" gets no freight line.
                                if (errorFlag <= 0)
                                {
                                    #region 对接指定供应商，当运费不为0时，下载一个运费的单据
                                    // For the same AppKey/AppSecret pair, a positive DlyFee
                                    // becomes an extra bakdly line on the voucher. A fee of zero
                                    // or less adds nothing.
                                    if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                                    {
                                        if (pq.DlyFee > 0)
                                        {
                                            string PtypeId = "";
                                            db.AddInParam("fullname", pq.DlyName);
                                            db.AddInParam("ptypeid", pq.OrderID);
                                            // The freight product is found only by pfullname equal
                                            // to DlyName; the bound ptypeid parameter is not
                                            // referenced by this query. Once created, one product
                                            // serves every order with that delivery name.
                                            DataTable dt = db.GetDataTable(@"select ptypeid,pfullname from ptype where pfullname=@fullname ");
                                            if (dt == null || dt.Rows.Count == 0)
                                            {
                                                //添加新商品,方便传运费
                                                db.AddInParam("newptypeid", pq.OrderID);
                                                db.AddInParam("newfullname", pq.DlyName);
                                                // Creates the freight product with ID and user code
                                                // equal to the order ID under parent '00000'. It
                                                // also adds a price row of 1 and a base-unit row
                                                // whose keyid is a new upper-case GUID in braces,
                                                // and the result of this ExecSQL is not checked.
                                                db.ExecSQL(@"insert into ptype(ptypeid,parid,leveal,psonnum,soncount,pusercode,pfullname,deleted,isStop,ParRec)" +
                                                    "values(@newptypeid,'00000',1,0,0,@newptypeid,@newfullname,0,0,1);" +
                                                    "insert into xw_P_PtypePrice(PTypeId,UnitID,PRTypeId,Price)values(@newptypeid,0,'0001',1);" +
                                                    "insert into xw_PtypeUnit(PTypeId,URate,IsBase,Ordid,keyid)" +
                                                    "values(@newptypeid,1,1,0,'{" + Guid.NewGuid().ToString().ToUpper() + "}')");
                                                // The new product's ID is the order ID. A later
                                                // order with the same DlyName finds this product by
                                                // name instead of creating another.
                                                PtypeId = pq.OrderID;
                                            }
                                            else
                                            {
                                                //ptypeid
                                                PtypeId = dt.Rows[0]["ptypeid"].ToString();
                                            }
                                            #region insert into dlysale
                                            // The freight line uses Qty = DlyFee and Price 1, so
                                            // its total equals the fee. DlyFee 12.5 gives Qty
                                            // 12.5, total 12.5, TaxPrice 1, TaxTotal 12.5 and tax
                                            // 0.
                                            db.AddInParam("vchcode", Marketvchcode_order);
                                            //代垫金额
                                            db.AddInParam("atypeid", "0000100001");//代垫金额
                                            //客户ID
                                            db.AddInParam("btypeid", btypeid);
                                            //经手人ID
                                            db.AddInParam("etypeid", etypeid);//经手人
                                            //仓库ID
                                            db.AddInParam("ktypeid", ktypeid);//仓库
                                            db.AddInParam("ktypeid2", "");
                                            //商品ID
                                            db.AddInParam("PtypeId", PtypeId);
                                            //数量
                                            db.AddInParam("Qty", pq.DlyFee);
                                            db.AddInParam("discount", 1);
                                            //折后价=折后总价/折后数量
                                            db.AddInParam("DiscountPrice", 1);
                                            db.AddInParam("CostTotal", 0);
                                            db.AddInParam("CostPrice", 0);
                                            //批号
                                            db.AddInParam("Blockno", "");
                                            //货号
                                            db.AddInParam("goodsno", 0);
                                            //单价
                                            db.AddInParam("Price", 1);
                                            //金额=数量*折后价
                                            db.AddInParam("total", pq.DlyFee);
                                            //生产日期
                                            db.AddInParam("Prodate", "");
                                            //含税
                                            decimal _Taxprice = 1;
                                            decimal _TaxTotal = pq.DlyFee;
                                            //含税单价
                                            db.AddInParam("TaxPrice", _Taxprice);
                                            //含税总价
                                            db.AddInParam("TaxTotal", _TaxTotal);
                                            db.AddInParam("Tax_total", _TaxTotal);
                                            //增值税率
                                            db.AddInParam("tax", 0);
                                            db.AddInParam("Comment", "");
                                            db.AddInParam("date", pq.CreateTime.ToString("yyyy-MM-dd"));
                                            db.AddInParam("usedtype", 1);
                                            db.AddInParam("period", period);
                                            //明细优惠金额= 折后总价-总价
                                            db.AddInParam("discounttotal", pq.DlyFee);
                                            db.AddInParam("dAssQty", pq.DlyFee);
                                            db.AddInParam("dAssPrice", 1);
                                            //折后单价(折扣价)=总价/数量
                                            db.AddInParam("dAssDiscountPrice", 1);
                                            db.AddInParam("dAssTaxPrice", _Taxprice);
                                            db.AddInParam("dUnitRate", 1);
                                            db.AddInParam("vchtype", vchType);
                                            //成本方式 0-进销差溢价还原法
                                            db.AddInParam("nCostMode", 0);
                                            // The unit value follows the same version-string test
                                            // as the product lines.
                                            string version = WebConfigHelper.GetVersion();
                                            if (version == "HH2++92" || version == "HH2++1001" || version == "HH2+92" || version == "HH2+101" || version == "HH2Top1001")
                                            {
                                                //加强版允许修改单位 只启用基本单位 默认值0
                                                db.AddInParam("unit", 1);
                                            }
                                            else
                                            {
                                                //行业版允许修改单位 只启用基本单位 默认值0
                                                db.AddInParam("unit", 0);
                                            }
                                            // The freight line gets Pstutas 0 whatever the fee.
                                            db.AddInParam("nPstatus", 0);
                                            db.AddInParam("nYearPeriod", 1);
                                            db.AddInParam("SideQty", 0);
                                            db.AddInParam("pgholqty", 0);
                                            db.AddInParam("dpgholInqty", 0);
                                            string sqlinsert1 = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [goodsno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @goodsno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty
                                                                        )";
                                            // A failed freight insert raises errorFlag, which
                                            // turns the order into status "2" with a rollback
                                            // below. A successful one adds DlyFee to alltotal.
                                            bool blInsert1 = db.ExecSQL(sqlinsert1);
                                            if (blInsert1)
                                            {
                                                //商品总金额
                                                alltotal += pq.DlyFee;
                                            }
                                            else
                                            {
                                                errorFlag++;
                                            }
                                            #endregion
                                        }
                                    }
                                    #endregion
                                }
                                #region 下载订单主表部分(修改总金额)
                                // Errors mark "2" and force a rollback. If product codes were
                                // missing, a failure record listing them is written without
                                // passing db.
                                if (errorFlag > 0)
                                {
                                    isdownload = "2";
                                    errorHappenInsert = true;

                                    if (notsaleitem.Trim().Length > 0)
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(
                                                pq.OrderID,
                                                "",
                                                "",
                                                si.AppKey,
                                                "商品编码为：" + notsaleitem + "的商品在管家婆软件里不存在",
                                                pq.CreateTime.ToString());
                                }
                                #endregion
                            }
                        }
                        #endregion

                        // Commit or rollback happens once per inserted order. The order ID is
                        // added to successOrderIds in both cases.
                        if (errorHappenInsert)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        successOrderIds += pq.OrderID + ",";
                    }
                    else
                    {
                        successOrderIds += pq.OrderID + ",";
                    }
                }
                catch (Exception exc)
                {
                    // An exception rolls back, logs the message and marks "5". Processing
                    // continues with the next order.
                    db.RollbackTransaction();
                    var log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(exc.Message);
                    log.WriteLog(LogType.Error);
                    isdownload = "5";
                }
                // Every order, skipped or failed, adds one element, as in ImportOrder.
                stringBuilder.AppendFormat(orderItemXml, pq.OrderID, isdownload);
            }

            // The returned value has the same XML shape as ImportOrder's.
            return string.Format(successOrderIdsXml, stringBuilder.ToString());
        }

        #region GetDownloadOrders 获取已下载到管家婆软件订单

        /// <summary>
        /// 获取已下载到管家婆软件订单
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetDownloadOrders(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Builds a paged query with db's query builder: 20 rows per page over DlyNdxOrder
            // keyed by Number, newest date first, and limited to numbers containing either sync
            // prefix. rowCount and pageCount come from GetResultToTable, and an empty page returns
            // null rather than an empty table.
            db.PageSize = 20;
            db.AddSelect("DlyNdxOrder a", "a.Number");
            //GJP订单表SQL语句
            db.AddFilter("(a.Number like '%366ec_%' or a.Number like '%taobao_%')");//订单编号带366ec_
            // The quantity column is the sum of each voucher's bakdlyorder lines. orderover 1 is
            // shown as completed, and 0 or any other value as unprocessed.
            db.ColumnNames =
            @"a.Number as 订单编号,a.total as 总金额,a.date as 订单日期,(select sum(qty) from BakDlyOrder where Vchcode=a.Vchcode) as 数量,
                               case when a.orderover=0 then '未处理' when a.orderover=1 then '已完成' else '未处理' end as 订单状态,a.Comment as 订单摘要";
            // The optional no text is matched against Number with a LikeRight operator, so the
            // caller can narrow the list by order number.
            db.AddWhereByTextBox("a.Number", no, QueryOperator.LikeRight);
            db.SortColumnNames = "a.date desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        /// <summary>
        /// 出库单获取已下载到管家婆软件订单
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Outbound counterpart over Dlyndx, with 20 rows per page, newest first, and null on
            // an empty page.
            db.PageSize = 20;
            db.AddSelect("DlyNdx a", "a.Number");
            //GJP订单表SQL语句
            db.AddFilter("(a.Number  like '%366ec_%' or a.Number  like '%taobao_%')");//订单编号带366ec_
            // Quantity is the dlysale sum, or the bakdly sum when no dlysale rows exist and the
            // first sum is NULL. There is no status column in this listing.
            db.ColumnNames = @"
                a.Number as 订单编号,a.total as 总金额,a.date as 订单日期,
                isnull((select sum(qty) from dlysale where Vchcode=a.Vchcode),
                (select sum(qty) from bakdly where Vchcode=a.Vchcode)) as 数量 ,a.Comment as 订单摘要"; 
            db.AddWhereByTextBox("a.Number", no, QueryOperator.LikeRight);
            db.SortColumnNames = "a.date desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        #endregion

        #region GetFinishTuiHuodanOrders 获取已完成的退货单

        /// <summary>
        /// 获取已完成的退货单
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            // Default returns null, so callers must check for null before reading rows.
            return null;
        }
        #endregion

        #region GetSoftFinishOrderList_BJZJC 从ERP获取完成订单

        /// <summary>
        /// 从ERP获取完成订单
        /// </summary>
        /// <returns></returns>
        public virtual List<OrderInfo> GetSoftFinishOrderList_BJZJC(IDataBase db, ShopInfo si)
        {
            // Default returns null rather than an empty list.
            return null;
        }
        #endregion

        #region GetOrderReciveMoney_BJZJC 从ERP获取订单金额入账情况

        /// <summary>
        /// 从ERP获取订单金额入账情况
        /// </summary>
        /// <returns></returns>
        public virtual List<OrderInfo> GetOrderReciveMoney_BJZJC(IDataBase db, ShopInfo si)
        {
            // Default returns null rather than an empty list.
            return null;
        }
        #endregion

        #region 完成订单信息上传至网店平台
        /// <summary>
        /// 完成订单信息上传至网店平台
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetFinishOrders(IDataBase db, ShopInfo si)
        {
            // Reads the voucher lines whose Number is listed in EcShopSyncOrder and whose Number
            // or Comment carries the prefix, limited to at most three voucher numbers per call.
            // Each row holds a warehouse and product user code, the negated quantity and a tempSQL
            // text that the caller can run after uploading.
            if (db == null) db = DatabaseContext.GetSoftDB();
            string getfinishorderssql = "";
            if (si.softordertype == "1")
            {
                // softordertype "1" covers sales orders (vchtype 8) linked through
                // dlysale.ordercode to their delivery vouchers, skipping order/delivery pairs
                // already in EcShopSyncOrderTemp. tempSQL deletes the order from both sync tables
                // when OrderOver is 1, and otherwise inserts the pair into EcShopSyncOrderTemp so
                // that pair is skipped on the next call.
                getfinishorderssql = @"
SELECT  a1.Number, '0' AS dlyname, '' AS dlyno, b1.Total AS TotalMoney,
        CASE WHEN a1.OrderOver = 1
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + a1.Number + ''';
delete from [EcShopSyncOrder] where orderid=''' + a1.Number + ''';'
             ELSE '
insert into EcShopSyncOrderTemp(orderid,billnumid) values(''' + a1.Number
                  + ''',''' + c1.Number + ''');'
        END AS tempSQL, ( SELECT    kusercode
                          FROM      stock
                          WHERE     ktypeid = b1.ktypeid ) AS kusercode,
        ( SELECT    pusercode
          FROM      ptype
          WHERE     ptypeid = b1.ptypeid ) AS pusercode, -b1.qty AS qty
FROM    dlyndxorder a1
        LEFT JOIN dlysale b1 ON a1.vchcode = b1.ordercode
        LEFT JOIN dlyndx c1 ON c1.vchcode = b1.Vchcode
        left join EcShopSyncOrderTemp e1 on e1.orderid=a1.number and e1.billnumid=c1.number
WHERE   b1.ktypeid IS NOT NULL
        AND a1.vchtype = 8
        AND a1.Number IN ( SELECT DISTINCT
                                    orderid
                           FROM     [EcShopSyncOrder] )
        AND e1.orderid is null
        AND ( a1.Number LIKE '%366ec_%'
              OR a1.Comment LIKE '%366ec_%'
            )
        AND a1.Number IN (
        SELECT TOP 3
                a2.Number
        FROM    dlyndxorder a2
                LEFT JOIN dlysale b2 ON a2.vchcode = b2.ordercode
                LEFT JOIN dlyndx c2 ON c2.vchcode = b2.Vchcode
                left join EcShopSyncOrderTemp e2 on e2.orderid=a2.number and e2.billnumid=c2.number
        WHERE   b2.ktypeid IS NOT NULL
                AND a2.vchtype = 8
                AND a2.Number IN ( SELECT DISTINCT
                                            orderid
                                   FROM     [EcShopSyncOrder] )
                AND e2.orderid is null
                AND ( a2.Number LIKE '%366ec_%'
                      OR a2.Comment LIKE '%366ec_%'
                    ) GROUP BY a2.Number)
ORDER BY a1.Number DESC
";
            }
            else
            {
                // Other types cover posted (draft = 2) vchtype 11 vouchers in Dlyndx joined to
                // their dlysale lines. In this branch tempSQL always deletes the order from both
                // EcShopSyncOrderTemp and EcShopSyncOrder.
                getfinishorderssql = @"SELECT  a1.Number, '0' AS dlyname, '' AS dlyno, b1.Total AS TotalMoney,
        'delete from [EcShopSyncOrderTemp] where orderid=''' + a1.Number
        + ''';
delete from [EcShopSyncOrder] where orderid=''' + a1.Number + ''';' AS tempSQL,
        ( SELECT    kusercode
          FROM      stock
          WHERE     ktypeid = b1.ktypeid ) AS kusercode,
        ( SELECT    pusercode
          FROM      ptype
          WHERE     ptypeid = b1.ptypeid ) AS pusercode, -b1.qty AS qty
FROM    dlyndx a1
        LEFT JOIN dlysale b1 ON a1.vchcode = b1.vchcode
WHERE   a1.draft = 2
        AND b1.ktypeid IS NOT NULL
        AND a1.vchtype = 11
        AND a1.Number IN ( SELECT DISTINCT
                                    orderid
                           FROM     [EcShopSyncOrder] )
        AND ( a1.Number LIKE '%366ec_%'
              OR a1.Comment LIKE '%366ec_%'
            )
        AND a1.Number IN (
        SELECT TOP 3
                a2.Number
        FROM    dlyndx a2
        WHERE   a2.draft = 2
                AND a2.vchtype = 11
                AND a2.Number IN ( SELECT DISTINCT
                                            orderid
                                   FROM     [EcShopSyncOrder] )
                AND ( a2.Number LIKE '%366ec_%'
                      OR a2.Comment LIKE '%366ec_%'
                    ) GROUP BY a2.Number )
ORDER BY a1.Number DESC ";
            }
            // No rows, or a null table, returns null instead of an empty table.
            DataTable dt = db.GetDataTable(getfinishorderssql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                // An OrderStatusSQL column is added and set to "select 1 from " on the first row
                // only, and the other rows hold DBNull.
                dt.Columns.Add("OrderStatusSQL");
                dt.Rows[0]["OrderStatusSQL"] = "select 1 from ";
                return dt;
            }
        }

        #region 获取订单信息至平台作业业务系统

        /// <summary>
        /// Returns one DataSet from a two-statement batch: table 0 holds product categories to
        /// upload, and table 1 holds finished outbound bill lines to report.
        /// </summary>
        public virtual DataSet GetOperFinishDataByPM(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            StringBuilder commandText = new StringBuilder();
            // Table 0 lists undeleted products whose parent is a direct child of 'root' and that
            // are missing from EcShopSyncUpLoad_PM_Products or differ from it in name or user
            // code. The -- starts a SQL comment only to the end of that line, so the sonnum and
            // soncount conditions do not apply, but the following lines do. Table 1 lists up to 20
            // checked billtype 11 lines with Costom1 or Costom2 set and not yet in
            // EcShopSyncUpLoad_PM_FinishData, oldest BillNumberId first, with the parent product
            // taken from the first five characters of ptypeid.
            commandText.Append(@"
                SELECT typeid,fullname AS productname,usercode AS productno 
                FROM ptype b WHERE b.parid in (SELECT typeid FROM ptype a WHERE a.ParId='root')  AND b.[deleted]=0--AND b.sonnum>0 AND b.soncount>0
	                AND (b.typeid NOT IN (SELECT ptypeid FROM EcShopSyncUpLoad_PM_Products)
		                or b.fullname <> (SELECT productname FROM EcShopSyncUpLoad_PM_Products c WHERE b.typeid=c.ptypeid)
		                or b.usercode <> (SELECT productno FROM EcShopSyncUpLoad_PM_Products c WHERE b.typeid=c.ptypeid))	
                ORDER BY typeid ASC 	                
                SELECT TOP 20 a.ID AS salebillid
                ,(SELECT typeid FROM ptype WHERE typeid=SUBSTRING(a.ptypeid,1,5) AND ptype.ParId='00000')AS ptypeid
                ,(SELECT usercode FROM ptype WHERE typeid=SUBSTRING(a.ptypeid,1,5) AND ptype.ParId='00000')AS productno                
                ,(SELECT fullname FROM ptype WHERE typeid=SUBSTRING(a.ptypeid,1,5) AND ptype.ParId='00000')AS productname
                , a.ptypeid AS c_ptypeid,p.UserCode AS c_productno,p.FullName AS c_productname,a.qty,a.SalePrice AS price,
                a.total,a.TaxPrice,a.TaxTotal, b.BillDate AS finishdate,b.BillNumberId,b.BillCode,c.Costom1,c.Costom2
                FROM salebill a                                         --出库单明细 c_ptypeid c_productno c_productname
                LEFT JOIN BillIndex b ON a.BillNumberId=b.BillNumberId  --出库单
                LEFT JOIN CustomBillColumns c ON c.BillNumberId = b.BillNumberId AND c.BillType = b.BillType --出库单自定义项 CustomBillDetailColumns --出库单明细自定义项
                LEFT JOIN ptype p ON a.PtypeId=p.typeId                 --商品表                                                                                             
                WHERE b.ifcheck='t' AND b.billtype=11 AND (c.Costom1 IS NOT NULL OR c.Costom2 IS NOT NULL)                   --billtype=11为出库单
                AND a.id NOT IN (SELECT salebillid FROM EcShopSyncUpLoad_PM_FinishData )
                ORDER BY b.BillNumberId ASC;
            ");
            // Only a null DataSet yields null. Empty result tables are returned as they are.
            DataSet ds = db.GetDataSet(commandText.ToString());
            if (ds == null)
            {
                return null;
            }
            else
            {
                return ds;
            }
        }

        #endregion
        #endregion

        #region 426财贸软件拆单逻辑
        /// <summary>
        /// 拆单逻辑
        /// </summary>
        /// <param name="shopOrderList"></param>
        /// <returns></returns>
        protected List<OrderInfo> InterruptOrders(List<OrderInfo> shopOrderList)
        {
            // Splits each order by price into a normal order and a gift order. Order A with items
            // priced 10, 0 and 5 becomes "once" order A with the 10 and 5 lines, plus "rede" order
            // ZS_A with the 0 line.
            List<OrderInfo> newlist = new List<OrderInfo>();
            foreach (OrderInfo order in shopOrderList)
            {
                // An order already typed "rede" gets no normal copy. It produces only the ZS_ copy
                // of its zero-priced items.
                if (order.OrderType != "rede")
                {
                    // The normal copy is added even when no priced items remain, in which case its
                    // item list is empty. FindAll builds a new list, so the copy's item list is
                    // separate from the original order's list.
                    OrderInfo normalOrder = order.ShallowCopy();
                    normalOrder.OrderType = "once";
                    normalOrder.OrderItems = normalOrder.OrderItems.FindAll(x => x.Price != 0);
                    newlist.Add(normalOrder);
                }


                // The gift copy's OrderID gets a "ZS_" prefix so that its voucher Number differs
                // from the normal order's. It is added only when at least one zero-priced item
                // exists, and a null OrderItems throws in FindAll.
                OrderInfo reqOrder = order.ShallowCopy();
                reqOrder.OrderType = "rede";
                reqOrder.OrderID = "ZS_" + reqOrder.OrderID.ToString();
                reqOrder.OrderItems = reqOrder.OrderItems.FindAll(x => x.Price == 0);

                if (reqOrder.OrderItems != null && reqOrder.OrderItems.Count > 0)
                {
                    newlist.Add(reqOrder);
                }
            }
            return newlist;
        }
        #endregion

        /// <summary>
        /// Default returns null and inserts nothing.
        /// </summary>
        public virtual List<IntegralModel> InsertIntegral(IDataBase db,List<IntegralModel> list,ShopInfo si)
        { 
            return null;
        }

        /// <summary>
        /// 截取订单备注
        /// </summary>
        /// <param name="comment"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public string SubOrderCommentLength(string comment, int length)
        {
            // Cuts comment to at most length bytes in Encoding.Default. When longer, the first
            // length bytes are decoded and the last decoded character is then removed. With a
            // single-byte encoding, "abcdef" at length 4 gives "abcd" and then "abc", while a
            // string within the limit is returned unchanged and a null comment throws.
            string str = Encoding.Default.GetByteCount(comment) > length ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;
            return Encoding.Default.GetByteCount(comment) > length ? str.Substring(0, str.Length - 1) : str;
        }


        /// <summary>
        /// Builds the same prefixed comment as the import methods, but payment method comes first,
        /// and there is no points tag or fallback text. The result is limited to 250 bytes through
        /// SubOrderCommentLength.
        /// </summary>
        public virtual string GetOrderComment(OrderInfo order, ShopInfo shop)
        {
            string orderitemcomment = "366ec:";
            if (shop.payname == "1")
                orderitemcomment += "付款方式：" + order.PayName + " ";
            if (shop.orderno == "1")
                orderitemcomment += "订单号：" + order.OrderID + " ";
            if (shop.shouhuoren == "1")
                orderitemcomment += "收货人：" + order.AddName + " ";
            if (shop.shouhuorenmobile == "1")
                orderitemcomment += "手机：" + order.AddMobile + " ";
            if (shop.shouhuorentel == "1")
                orderitemcomment += "电话：" + order.AddTel + " ";
            if (shop.shouhuorenaddress == "1")
                orderitemcomment += "收货地址：" + order.AddAddr + " ";
            if (shop.peisong == "1")
                orderitemcomment += "配送方式：" + order.DlyName + order.DeliveryTime + " ";
            if (shop.wuliufee == "1")
                orderitemcomment += "物流配送费：" + order.DlyFee + " ";
            if (shop.whichshop == "1")
                orderitemcomment += "来源店铺：" + shop.ShopName + " ";
            if (shop.jingshouren == "1")
                orderitemcomment += "经手人：" + order.Employee + " ";
            if (shop.yundanhao == "1")
                orderitemcomment += "运单号：" + order.TravelNo + " ";
            return SubOrderCommentLength(orderitemcomment, 250);
        }

        /// <summary>
        /// Combines the type name, the total discount and the price after discount. For type name
        /// T, PmtFee 2, CouponFaceValue 3 and Price 20 it returns "T,优惠:5元,惠后单价:15元".
        /// </summary>
        public virtual string GetOrderitemsComment(OrderItemInfo orderitem)
        {
            string strItemCommit = "";
            strItemCommit += orderitem.GoodTypeName;
            strItemCommit += ",优惠:" + (orderitem.PmtFee + orderitem.CouponFaceValue) + "元";
            strItemCommit += ",惠后单价:" + (orderitem.Price - orderitem.PmtFee - orderitem.CouponFaceValue) + "元";
            return strItemCommit;
        }

        /// <summary>
        /// 取得BtypeId 客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <param name="shop"></param>
        /// <returns></returns>
        public virtual string GetBTypeId(IDataBase db, OrderInfo order, ShopInfo shop)
        {
            // Same customer rule as the inline code in the import methods, except that emptiness
            // is tested with string.IsNullOrEmpty. A null MemberCode throws in ToString.
            string str_membercode = order.MemberCode.ToString();
            if (string.IsNullOrEmpty(str_membercode))
            {
                return shop.BtypeID;
            }
            else
            {
                BtypeInfo item = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, str_membercode);
                if (item == null)
                {
                    return shop.BtypeID;
                }
                else
                    return item.BtypeID;
            }
        }

        /// <summary>
        /// 取得etypeid 职员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <param name="shop"></param>
        /// <returns></returns>
        public virtual string GetETypeId(IDataBase db, OrderInfo order, ShopInfo shop)
        {
            // An employee code that is empty or unmatched falls back to the shop's EtypeID.
            string str_employee = order.Employee.ToString();
            if (string.IsNullOrEmpty(str_employee))
            {
                return shop.EtypeID;
            }
            else
            {
                EmployeeInfo item = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, str_employee);
                if (item == null)
                {
                    return shop.EtypeID;
                }
                else
                    return item.EtypeID;
            }
        }

        /// <summary>
        /// 取得ktypeid 仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <param name="shop"></param>
        /// <returns></returns>
        public virtual string GetKTypeId(IDataBase db, OrderInfo order, ShopInfo shop)
        {
            // A warehouse code that is empty or unmatched falls back to the shop's KtypeID.
            string str_kusercode = order.KUserCode.ToString();
            if (string.IsNullOrEmpty(str_kusercode))
            {
                return shop.KtypeID;
            }
            else
            {
                KtypeInfo item = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, str_kusercode);
                if (item == null)
                {
                    return shop.KtypeID;
                }
                else
                    return item.KtypeID;
            }
        }
        /// <summary>
        /// 取得stypeid 送货品牌
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <param name="shop"></param>
        /// <returns></returns>
        public virtual string GetSTypeId(IDataBase db, OrderInfo order, ShopInfo shop)
        {
            // Uses the shop's StypeID, or the literal "00001" when it is null or empty. order and
            // db are not read.
            return string.IsNullOrEmpty(shop.StypeID) ? "00001" : shop.StypeID;
        }

        /// <summary>
        /// 取得dtypeid 部门
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <param name="shop"></param>
        /// <returns></returns>
        public virtual string GetDTypeId(IDataBase db, OrderInfo order, ShopInfo shop)
        {
            // Uses the shop's DtypeID, or "00001" when it is null or empty.
            return string.IsNullOrEmpty(shop.DtypeID) ? "00001" : shop.DtypeID;
        }

        /// <summary>
        /// Pages through sales-order numbers (vchtype 8) listed in EcShopSyncOrder whose
        /// order/delivery number pair is not yet in EcShopSyncOrderTemp. Results come 20 per page
        /// in ascending Number order, and null is returned when the page is empty.
        /// </summary>
        public virtual DataTable GetOrderNoReturn(IDataBase db, string orderid, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            db.AddSelect(@"dlyndxorder a1 
                           LEFT JOIN dlysale b1 ON a1.vchcode = b1.ordercode
                           LEFT JOIN dlyndx c1 ON c1.vchcode = b1.Vchcode", "a1.Number");
            db.ColumnNames = "a1.Number as orderid,a1.savedate as ordertime";
            // The number filter is added only for a non-empty orderid, and an empty string lists
            // all matching orders.
            if (orderid != "")
            {
                db.AddWhereByTextBox("a1.Number", orderid, QueryOperator.LikeRight);
            }
            db.AddFilter("a1.vchtype = 8");
            db.AddFilter("a1.Number IN ( SELECT orderid FROM   [EcShopSyncOrder] )");
            // The pair is compared as a single concatenated string, order number plus delivery
            // number, against orderid plus billnumid in the temp table.
            db.AddFilter("a1.Number + c1.Number NOT IN (SELECT orderid + billnumid AS num FROM    EcShopSyncOrderTemp )");
            db.AddFilter("a1.Number LIKE '%366ec_%' OR a1.Comment LIKE '%366ec_%'");
            db.SortColumnNames = "a1.Number asc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        /// <summary>
        /// Pages through posted (draft 2) vchtype 11 vouchers listed in EcShopSyncOrder and absent
        /// from EcShopSyncOrderTemp, 20 per page and oldest save date first, returning null when
        /// the page is empty.
        /// </summary>
        public virtual DataTable GetOutOrderNoReturn(IDataBase db, string orderid, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            db.AddSelect("dlyndx a", "a.Number");
            db.ColumnNames = "a.Number as orderid,a.savedate as ordertime";
            if (orderid != "")
            {
                db.AddWhereByTextBox("a.Number", orderid, QueryOperator.LikeRight);
            }
            db.AddFilter("a.Number in (select orderid from EcShopSyncOrder)");
            db.AddFilter("a.Number not in (select orderid from EcShopSyncOrderTemp)");
            db.AddFilter("a.vchtype=11");
            db.AddFilter("a.draft='2'");
            db.AddFilter("a.Number LIKE '%366ec_%' OR a.Comment LIKE '%366ec_%'");
            db.SortColumnNames = "a.savedate asc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }

        /// <summary>
        /// 取得会员卡ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string GetVipCardID(IDataBase db, OrderInfo order)
        {
            // The default card ID comes from the first row of nVipCardSign and is returned for an
            // empty member code. Otherwise the card is looked up by VipCardCode, and the default
            // is used when GetString returns null.
            string str_membercode = order.MemberCode.ToString();
            db.AddInParam("VipCardCode", order.MemberCode);
            //取得非会员时的会员卡ID
            string vipCardId = db.GetString("select top 1 VipCardID from nVipCardSign");

            if (string.IsNullOrEmpty(str_membercode))
            {
                return vipCardId;
            }
            else
            {
                //取得会员卡ID
                db.AddInParam("VipCardCode", order.MemberCode);
                // The code is bound as VipCardCode right before this query, which is the only
                // statement here that references it.
                string str = db.GetString("select VipCardID from nVipCardSign where VipCardCode=@VipCardCode");
                if (str == null)
                    return vipCardId;
                else
                    return str;
            }
        }
    }
}
