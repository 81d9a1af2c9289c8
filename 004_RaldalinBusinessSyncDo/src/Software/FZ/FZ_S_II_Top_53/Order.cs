/*
 * Imports two kinds of shop records into voucher tables: user top-up logs and sales-return orders.
 * Each record first looks for an existing DlyNdx header with the same generated number and voucher
 * type, and records already present are only reported back. A new record is written in its own
 * transaction: a DlyNdx header, its vchcode read back by number, then Bakdly rows and, for
 * returns, one Bakdlydetail row per Bakdly row. Both methods return the ids of records that were
 * already present or committed now, so records left out are not in that list. An exception during
 * a top-up rolls back and ends the whole call, while an exception during a return is logged and
 * the loop goes on.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_Top_53
{
    using Raldalin.Business.SyncDo.BsCode;
    using Raldalin.Infrastructure.Utilities;
    using Raldalin.Infrastructure.Utilities.DataBase;
    using Raldalin.Models.Model;
    using System;
    using System.Collections.Generic;

    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// Writes each top-up log as a type "4" voucher: one DlyNdx header and one Bakdly account
        /// row inside a single transaction. A null db is replaced by DatabaseContext.GetSoftDB().
        /// The result lists the UIDs of logs that were already imported or were committed during
        /// this call.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            int importedCount = 0;
            // Collects "UID," for each log that needs no further import, whether it was found as a
            // duplicate or committed now.
            string ids = "";
            // The voucher type is written into VchType and also used in both lookups, so the
            // duplicate check only matches vouchers of this same type.
            string billType = "4";
            int errCount;

            foreach (var o in li)
            {
                try
                {
                    // Reset for every log, so an error on one log cannot cause the next log to
                    // roll back.
                    errCount = 0;

                    // The voucher number is built from the user id, serial number and UID, for
                    // example user 12, serial "A7" and UID 300 give "gallelia_UC_12-A7_300". The
                    // same string is rebuilt when inserting and when reading back the voucher
                    // code, so all three places must stay identical or the duplicate check and the
                    // lookup stop finding the row.
                    db.AddInParam("billcode", "gallelia_UC_" + o.UserID.ToString() + "-" + o.SerialNumber + "_" + o.UID.ToString());
                    db.AddInParam("BillType", billType);
                    // Any header with this number and type means the log was imported on an
                    // earlier run. The else branch then only records its UID and opens no
                    // transaction.
                    var dt1 = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    if (dt1 == null || dt1.Rows.Count == 0)
                    {
                        bool isRoolback = false;
                        #region -创建单据-
                        // The transaction starts only after the duplicate check. Every path inside
                        // this block ends it with a commit or a rollback before the UID can be
                        // added to ids.
                        db.BeginTransaction();

                        string btypeid = "";
                        bool flag1 = false;
                        // Resolves the business unit by looking up the log's user code through the
                        // config. flag1 becomes true only when a BtypeInfo is found, and its
                        // BtypeID is then used for both the header and the account row.
                        if (ValidationHelper.IsNullOrEmpty(o.UserCode.ToString())) flag1 = false;
                        else
                        {
                            BtypeInfo m = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.UserCode.ToString());
                            if (m == null) flag1 = false;
                            else
                            {
                                flag1 = true;
                                btypeid = m.BtypeID;
                            }
                        }

                        // When the user code is empty or has no matching business unit, no voucher
                        // is written and the transaction is rolled back.
                        if (flag1)
                        {
                            // The accounting period is read from the config inside the open
                            // transaction and stored on the header.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);

                            // These ids come from the shop settings in si, not from the log
                            // itself. Every top-up from the same shop therefore shares them.
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;
                            string etypeid = si.EtypeID;
                            string ktypeid = si.KtypeID;

                            #region -销售订单-
                            // The header date is the log's creation date. For example, a log
                            // created at 2 p.m. on some day is stored as that day in yyyy-MM-dd
                            // form, with the time dropped.
                            db.AddInParam("Date", o.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("Number", "gallelia_UC_" + o.UserID.ToString() + "-" + o.SerialNumber + "_" + o.UID.ToString());
                            db.AddInParam("VchType", billType);
                            // The summary keeps at most the first 100 characters; for example, a
                            // 130-character description is cut to 100. A null Description throws
                            // here, and the catch block then rolls back and rethrows.
                            db.AddInParam("Summary", o.Description.Length > 100 ? o.Description.Substring(0, 100) : o.Description);
                            db.AddInParam("Comment", 0);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("checke", "");
                            db.AddInParam("Period", period);
                            db.AddInParam("inputno", etypeid);
                            db.AddInParam("draft", 1);
                            db.AddInParam("redword", "F");
                            // The top-up amount BMoney is bound as nTotal, which the insert below
                            // writes into the Total column.
                            db.AddInParam("nTotal", o.BMoney);
                            db.AddInParam("redword", "F");
                            db.AddInParam("PHID", "4");
                            db.AddInParam("Branchid", "0000100001");
                            db.AddInParam("Dtypeid", dtypeid);

                            // Maps parameter names onto columns: @nTotal fills Total, @Period
                            // fills period and @summary takes the truncated description.
                            string dlyNdxSql = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
                                                         [Number],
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
	                                                     [inputno],
	                                                     [draft],
	                                                     [Total],
                                                         [redword],
                                                         [PHID],
                                                         [Branchid],
                                                         [Dtypeid]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
                                                         @Number,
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
	                                                     @inputno,
	                                                     @draft,
	                                                     @nTotal,
	                                                     @redword,
                                                         @PHID,
                                                         @Branchid,
                                                         @Dtypeid
                                                    )";

                            // ExecSQL reports failure through its bool result rather than an
                            // exception. A false result skips the voucher-code lookup and the
                            // account row, and the transaction is rolled back.
                            bool isOk = db.ExecSQL(dlyNdxSql);
                            if (!isOk)
                            {
                                isRoolback = true;
                            }
                            else
                            {
                                #region -取得vchcode-
                                // The insert does not hand back the generated vchcode, so it is
                                // read back by the voucher number just written.
                                string BillNumberId = "";

                                db.AddInParam("billcode", "gallelia_UC_" + o.UserID.ToString() + "-" + o.SerialNumber + "_" + o.UID.ToString());
                                db.AddInParam("BillType", billType);
                                // Uses the same number and type as the duplicate check. Because
                                // that check found no row before the insert, the row found here
                                // inside the transaction is the header just written.
                                var dtcode = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                                if (dtcode == null || dtcode.Rows.Count == 0)
                                {
                                    // When the header cannot be found, the account row below is
                                    // still attempted with an empty voucher code, but the flag
                                    // makes the whole transaction roll back at the end.
                                    isRoolback = true;
                                }
                                else
                                {
                                    BillNumberId = dtcode.Rows[0]["Vchcode"].ToString();
                                }
                                #endregion
                                #endregion
                                #region -account-
                                // A fixed account id is written into AtypeId of the Bakdly row for
                                // every top-up.
                                string gatypeId = "000010000300001";
                                db.AddInParam("BillNumberId", BillNumberId);
                                db.AddInParam("BillType", billType);
                                // The account comment allows 150 characters, more than the header
                                // summary; a 130-character description is kept whole here but cut
                                // to 100 there.
                                db.AddInParam("Comment", o.Description.Length > 150 ? o.Description.Substring(0, 150) : o.Description);
                                db.AddInParam("gatypeId", gatypeId);
                                db.AddInParam("total", o.BMoney);
                                db.AddInParam("btypeid", btypeid);
                                db.AddInParam("etypeid", etypeid);
                                // The account row is dated with today's date, while the header
                                // above uses the log's creation date.
                                db.AddInParam("date", System.DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("usedtype", "1");
                                db.AddInParam("Dtypeid", dtypeid);
                                db.AddInParam("Branchid", "0000100001");

                                // @BillNumberId links this row to its header through vchcode.
                                // usedtype is written as the literal '1' in the SQL itself.
                                string accountSql = "insert into [Bakdly]\r\n                                                               ([vchcode],\r\n                                                                [vchtype],\r\n                                                                [Comment],\r\n                                                                [AtypeId],\r\n                                                                [total],\r\n                                                                [btypeid],\r\n                                                                [etypeid],\r\n                                                                [date],\r\n                                                                [usedtype],\r\n                                                                [dtypeid],\r\n                                                                [Branchid]\r\n                                                                )\r\n                                                                values(\r\n                                                                @BillNumberId,\r\n                                                                @BillType,\r\n                                                                @Comment,\r\n                                                                @gatypeId,\r\n                                                                @total,\r\n                                                                @btypeid,\r\n                                                                @etypeid,\r\n                                                                @date,\r\n                                                                '1',\r\n                                                                @Dtypeid,\r\n                                                                @Branchid\r\n                                                                )";

                                // A failed account insert counts as an error, which forces a
                                // rollback of the header as well, so a header never stays without
                                // its account row.
                                bool isOk1 = db.ExecSQL(accountSql);
                                if (!isOk1)
                                {
                                    errCount = errCount + 1;
                                }
                                else
                                {
                                    // importedCount only grows for a log whose account row was
                                    // written with no earlier error in the same log.
                                    if (!(errCount > 0))
                                    {
                                        importedCount = importedCount + 1;
                                    }
                                }

                                #endregion

                                #region -提交-
                                if (errCount > 0)
                                {
                                    isRoolback = true;
                                }
                            }
                            // A rollback discards the header and the account row together, so the
                            // UID stays out of ids and the log is tried again on the next call.
                            if (isRoolback) db.RollbackTransaction();
                            else db.CommitTransaction();
                            #endregion
                        }
                        else db.RollbackTransaction();

                        #region -返回-
                        // The id is added only when a business unit matched the user code and
                        // the top-up committed, so other top-ups are retried on a later run.
                        if (flag1 && !isRoolback) ids += o.UID.ToString() + ",";
                        #endregion
                        #endregion
                    }
                    else
                    {
                        // A duplicate is reported as done without writing anything, so the caller
                        // stops sending it.
                        ids += o.UID.ToString() + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Rolls back the current log and rethrows. The exception ends the loop, so the
                    // caller gets no id list at all, even for logs committed earlier in this call.
                    db.RollbackTransaction();
                    throw ex;
                }
            }

            // ids ends with a trailing comma at this point; for example, after UIDs 300 and 301 it
            // holds "300,301,". It is passed to StringHelper.LostStr with the separator before
            // being returned.
            ids = StringHelper.LostStr(ids, ",");
            return ids;
        }

        /// <summary>
        /// Writes each return order as a type "45" voucher: a DlyNdx header, then a bakdly row and
        /// a bakdlydetail row for each item, a success record for each item, and finally the header
        /// total replaced by the sum of taxed item totals. The whole return is one transaction, so
        /// a missing product or any failed insert rolls back every row of that return.
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> tuiHuoOrders, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            int importedCount = 0;
            // Collects "RID," for each return that is already present or committed now.
            string ids = "";
            string billType = "45";
            int errCount;

            foreach (var o in tuiHuoOrders)
            {
                try
                {
                    // Reset for each return, so errors from one return's items never affect the
                    // next return.
                    errCount = 0;

                    #region 判断是否本业重复

                    // The return voucher number is "galleliaTH_" plus order id and return id, for
                    // example order "9001" and RID "55" give "galleliaTH_9001_55". The same string
                    // is rebuilt for the insert, the voucher code lookup and the success log, so
                    // all of them must stay identical.
                    db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                    db.AddInParam("BillType", billType);
                    // A header with the same number and type means the return was imported
                    // earlier. The else branch then only adds its RID and writes nothing.
                    var dt1 = db.GetDataTable("select vchcode from Dlyndx where Number=@billcode and vchtype=@BillType");
                    if (dt1 == null || dt1.Rows.Count == 0)
                    {
                        bool isRoolback = false;
                        #region -创建退货单-
                        // Begins the per-return transaction. Every path below ends it with a
                        // commit or a rollback before the RID can be added to ids.
                        db.BeginTransaction();

                        string period = ECSyncFactory.GetConfig().GetPeriod(db);

                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;

                        string btypeid = "";
                        // Unlike top-ups, an empty or unknown member code does not skip the
                        // return; the shop's default si.BtypeID is used instead.
                        if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString())) btypeid = si.BtypeID;
                        else
                        {
                            BtypeInfo m = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                            if (m == null) btypeid = si.BtypeID;
                            else
                            {
                                btypeid = m.BtypeID;
                            }
                        }

                        string etypeid = "";
                        // Looks up the employee by o.Employee and falls back to si.EtypeID when
                        // the code is empty or not found. The result is also bound as inputno.
                        if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString())) etypeid = si.EtypeID;
                        else
                        {
                            EmployeeInfo m = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                            if (m == null) etypeid = si.EtypeID;
                            else
                            {
                                etypeid = m.EtypeID;
                            }
                        }

                        string ktypeid = "";
                        // Looks up the ktypeid from o.KUserCode and falls back to si.KtypeID when
                        // the code is empty or unmatched. The same value goes to the header and to
                        // every item row.
                        if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString())) ktypeid = si.KtypeID;
                        else
                        {
                            KtypeInfo m = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                            if (m == null) ktypeid = si.KtypeID;
                            else
                            {
                                ktypeid = m.KtypeID;
                            }
                        }

                        #region -退货单-
                        // Same number pattern as the duplicate check, so a later run can find this
                        // header and treat the return as done.
                        db.AddInParam("BillCode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                        // The header is dated with the return's creation date; LimitTime and the
                        // item rows below use today's date instead.
                        db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", billType);
                        // The buyer memo, passed through SubOrderCommentLength with a limit of
                        // 250, goes into the header summary column.
                        db.AddInParam("Explain", SubOrderCommentLength(o.BuyerMemo, 250));

                        // The comment always starts with "gallelia:" and each shop flag set to "1"
                        // appends one field, so the empty check below never finds it empty.
                        string _sm = "gallelia:";
                        // Each shop flag must equal "1" exactly. For example, with only orderno
                        // and yundanhao set, order "9001" and waybill "SF1" give
                        // "gallelia:订单号：9001 运单号：SF1 ".
                        if (si.payname == "1")
                        {
                            _sm = _sm + "付款方式：" + o.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            _sm = _sm + "订单号：" + o.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            _sm = _sm + "收货人：" + o.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            _sm = _sm + "手机：" + o.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            _sm = _sm + "电话：" + o.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            _sm = _sm + "收货地址：" + o.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            _sm = _sm + "配送方式：" + o.DlyName + o.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            _sm = _sm + "物流配送费：" + o.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            _sm = _sm + "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            _sm = _sm + "经手人：" + o.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            _sm = _sm + "运单号：" + o.TravelNo + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(_sm))
                        {
                            _sm = "网店销售退货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee;
                        }

                        db.AddInParam("Comment", 0);
                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "F");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", "1");
                        db.AddInParam("TEL", o.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", o.TravelNo);
                        // The header total starts as FinalFee. On success it is overwritten
                        // further down with the sum of the taxed item totals, so FinalFee only
                        // stays if that update does not run.
                        db.AddInParam("totalmoney", o.FinalFee);
                        db.AddInParam("totalqty", o.ItemsQty);
                        db.AddInParam("ifcheck", "0");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("LimitTime", System.DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("inputno", etypeid);
                        db.AddInParam("atypeid", "0000100001");
                        db.AddInParam("Qty", o.ItemsQty);
                        db.AddInParam("Branchid", "0000100001");
                        db.AddInParam("Dtypeid", dtypeid);

                        #region --
                        // Maps @BillDate to Date, @BillCode to Number, @Explain to summary and
                        // @totalmoney to Total. Qty comes from the item count of the order.
                        string dlyNdxSql = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
                                                         [Number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [inputno],
	                                                     [draft],
	                                                     [redword],
	                                                     [Total],
                                                         [LimitTime],
                                                         [Qty],
                                                         [Branchid],
                                                         [Dtypeid]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @BillDate,
                                                         @BillCode,
	                                                     @BillType,
	                                                     @Explain,
	                                                     @Comment,
	                                                     @BtypeId,
	                                                     @EtypeId,
	                                                     @Ktypeid,
	                                                     @ifcheck,
	                                                     @Checke,
	                                                     @Period,
	                                                     @inputno,
	                                                     @draft,
	                                                     @RedWord,
	                                                     @totalmoney,
                                                         @LimitTime,
                                                         @Qty,
                                                         @Branchid,
                                                         @Dtypeid
                                                    )";
                        #endregion

                        // A failed header insert writes no items, and the transaction is rolled
                        // back.
                        bool isOk = db.ExecSQL(dlyNdxSql);
                        if (!isOk)
                        {
                            isRoolback = true;
                        }
                        else
                        {
                            #region -关联账目-
                            string billNumberId = "";

                            db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                            db.AddInParam("BillType", billType);
                            // Reads back the header just written, using the number from the
                            // duplicate check. The alias makes the value available as billNumberId
                            // in the row.
                            var _dt = db.GetDataTable("select top 1 vchcode as billNumberId from Dlyndx where Number=@billcode and vchtype=@BillType order by vchcode desc");
                            if (_dt == null || _dt.Rows.Count == 0)
                            {
                                // When the header is missing, the items below are still processed
                                // with an empty voucher code, but the flag forces a rollback at
                                // the end.
                                isRoolback = true;
                            }
                            else
                            {
                                billNumberId = _dt.Rows[0]["billNumberId"].ToString();
                            }

                            #endregion

                            #region -退货明细-
                            List<OrderItemInfo> ois = o.OrderItems;
                            // A return with no items is rolled back and its RID is left out of
                            // ids, so it comes back on every later run.
                            if (ois == null || ois.Count == 0)
                            {
                                isRoolback = true;
                            }
                            else
                            {
                                // Accumulates the taxed total of each item whose rows were
                                // written; it becomes the header total on commit.
                                decimal total2 = 0;
                                foreach (var info in ois)
                                {
                                    #region --
                                    string ptypeid = "";
                                    string colorid = "1";
                                    string sizeid = "1";

                                    // The product is looked up by the first '~' segment of
                                    // ProductNo. For example, "P100~RED~XL" looks up "P100" and
                                    // leaves "RED" and "XL" for the colour and size lookups below.
                                    ProductInfo pInfo = ECSyncFactory.GetProduct().GetProductInfo(db, info.Goods.ProductNo.Split('~')[0]);
                                    string[] arrProNO = info.Goods.ProductNo.Split('~');

                                    // A missing product makes the whole return roll back. The item
                                    // is logged through InsertIntoNotSucOrders with the order id,
                                    // goods id, product id and app key.
                                    if (pInfo == null) //商品不存在
                                    {
                                        errCount = errCount + 1;
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, info.Goods.GoodsID.ToString(), info.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + info.Goods.ProductNo + "的商品在管家婆软件里不存在", o.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        #region --
                                        string props = info.Goods.Props;
                                        string[] proProps = (props ?? "").Split(';');

                                        // With no props, or fewer than three segments in
                                        // ProductNo, colour and size fall back to "1". This also
                                        // protects the [1] and [2] indexes used in the switch.
                                        if (ValidationHelper.IsNullOrEmpty(props) || arrProNO.Length < 3)
                                        {
                                            colorid = "1";
                                            sizeid = "1";
                                        }
                                        else
                                        {
                                            // The product's CSPZ setting decides which parts are
                                            // looked up: "0" both colour and size, "1" colour
                                            // only, "2" size only. Any other value keeps "1" for
                                            // both.
                                            string flag = pInfo.CSPZ;
                                            switch (flag)
                                            {
                                                case "0":
                                                    colorid = this.GetColorID(db, arrProNO[1].ToString());
                                                    sizeid = this.GetSizeID(db, arrProNO[2].ToString());
                                                    break;

                                                case "1":
                                                    colorid = this.GetColorID(db, arrProNO[1].ToString());
                                                    sizeid = "1";
                                                    break;

                                                case "2":
                                                    colorid = "1";
                                                    sizeid = this.GetSizeID(db, arrProNO[2].ToString());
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

                                        // The ptypeid written on the item row is the product id
                                        // from the lookup, not the shop's product number.
                                        ptypeid = pInfo.ProductID.ToString();
                                        db.AddInParam("billNumberID", billNumberId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("date", System.DateTime.Now.ToString("yyyy-MM-dd"));
                                        // Quantity, price and total come straight from the order
                                        // item. Discount is fixed at 1 and DiscountPrice equals
                                        // the price.
                                        db.AddInParam("qty", info.Qty);
                                        db.AddInParam("SalePrice", info.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", info.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", info.Total);

                                        #region
                                        decimal tax_price = 0;
                                        decimal tax_total = 0;
                                        string tax = info.Tax;
                                        // An item tax that is empty, "0" or "0.00" falls back to
                                        // the shop's importordertax. When that is also "0" or
                                        // empty, the tax becomes "0".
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
                                            // With zero tax, the taxed price and total equal the
                                            // plain ones.
                                            tax_price = info.Price;
                                            tax_total = info.Total;
                                        }
                                        else
                                        {
                                            // Adds tax as a percentage: price 20 and tax "13" give
                                            // 20 + 20*13/100 = 22.6, and total 40 gives 45.2. A
                                            // tax string that decimal.Parse cannot read throws,
                                            // and the catch block then rolls back this return.
                                            tax_price = info.Price + info.Price * decimal.Parse(tax) / 100;
                                            tax_total = info.Total + info.Total * decimal.Parse(tax) / 100;
                                        }

                                        db.AddInParam("TaxPrice", tax_price);
                                        db.AddInParam("TaxTotal", tax_total);
                                        #endregion
                                        db.AddInParam("Comment", SubOrderCommentLength(_sm, 250));
                                        db.AddInParam("Tax", tax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("btypeid", btypeid);
                                        db.AddInParam("VchType", billType);
                                        db.AddInParam("comment", _sm);
                                        db.AddInParam("tax_total", tax_total);
                                        db.AddInParam("discounttotal", info.Total);
                                        db.AddInParam("colorid", colorid);
                                        db.AddInParam("sizeid", sizeid);
                                        db.AddInParam("bargaintotal", info.Total);
                                        db.AddInParam("salemoney", info.Total);

                                        // One bakdly row per item, linked to the header by
                                        // vchcode. atypeid and usedtype are literals in the SQL,
                                        // @SalePrice fills price, and size is not a column here;
                                        // it goes into bakdlydetail.
                                        string detailSql = @"insert into bakdly(
                                                                                        [date],
                                                                                        [vchcode],
                                                                                        [atypeid],
                                                                                        [btypeid],
                                                                                        [ptypeid],
                                                                                        [ktypeid],
                                                                                        [qty],
                                                                                        [price],
                                                                                        [total],
                                                                                        [comment],
                                                                                        [TaxPrice],
                                                                                        [TaxTotal],
                                                                                        [Tax],
                                                                                        [VchType],
                                                                                        [usedtype],
                                                                                        [tax_total],
                                                                                        [discounttotal],
                                                                                        [colorid]
                                                                                        )
                                                                                VALUES(
                                                                                        @date,
                                                                                        @billNumberID,
                                                                                        '0000100001',
                                                                                        @btypeid,
                                                                                        @ptypeid,
                                                                                        @KTypeID,
                                                                                        @qty,
                                                                                        @SalePrice,
                                                                                        @total,
                                                                                        @comment,
                                                                                        @TaxPrice,
                                                                                        @TaxTotal,
                                                                                        @Tax,
                                                                                        @VchType,
                                                                                        '1',
                                                                                        @tax_total,
                                                                                        @discounttotal,
                                                                                        @colorid
                                                                                        );";

                                        // A failed item insert counts as an error, so the return
                                        // is rolled back after the loop, but the remaining items
                                        // are still tried.
                                        bool isOk1 = db.ExecSQL(detailSql);
                                        if (!isOk1)
                                        {
                                            errCount = errCount + 1;
                                        }
                                        else
                                        {
                                            string tuiHuoDetailID = "";

                                            db.AddInParam("vchcode", billNumberId);
                                            db.AddInParam("vchtype", billType);
                                            // Takes the highest dlyorder for this voucher. Inside
                                            // the transaction, the items of this voucher are
                                            // inserted one at a time, so this is the row just
                                            // written for the current item.
                                            var _dt2 = db.GetDataTable("select top 1 dlyorder from bakdly where vchcode=@vchcode and vchtype=@vchtype order by dlyorder desc");
                                            if (_dt2 == null || _dt2.Rows.Count == 0)
                                            {
                                                // When no row is found, the detail insert below runs
                                                // with an empty dlyorder, but the flag rolls back
                                                // the whole return.
                                                isRoolback = true;
                                            }
                                            else
                                            {
                                                tuiHuoDetailID = _dt2.Rows[0]["dlyorder"].ToString();
                                            }

                                            db.AddInParam("dlyorder", tuiHuoDetailID);
                                            db.AddInParam("qty", info.Qty);
                                            db.AddInParam("total", info.Total);
                                            db.AddInParam("tax_total", tax_total);
                                            db.AddInParam("discounttotal", info.Total);
                                            db.AddInParam("colorid", colorid);
                                            db.AddInParam("sizeid", sizeid);
                                            db.AddInParam("bargaintotal", info.Total);
                                            db.AddInParam("salemoney", info.Total);

                                            // The detail row hangs off the bakdly row through
                                            // dlyorder and carries the size and colour together
                                            // with the item amounts.
                                            string detailSql2 = @"insert into bakdlydetail(
                                                                                        [dlyorder],
                                                                                        [sizeid],
                                                                                        [colorid],
                                                                                        [qty],
                                                                                        [total],
                                                                                        [tax_total],
                                                                                        [bargaintotal],
                                                                                        [discounttotal],
                                                                                        [salemoney]
                                                                                        )
                                                                                values(
                                                                                        @dlyorder,
                                                                                        @sizeid,
                                                                                        @colorid,
                                                                                        @qty,
                                                                                        @total,
                                                                                        @tax_total,
                                                                                        @bargaintotal,
                                                                                        @discounttotal,
                                                                                        @salemoney
                                                                                        );";

                                            // A failed detail insert counts as an error, so
                                            // neither the success record nor total2 is updated for
                                            // this item.
                                            bool isOk2 = db.ExecSQL(detailSql2);
                                            if (!isOk2)
                                            {
                                                errCount = errCount + 1;
                                            }
                                            else
                                            {
                                                // Only items whose two rows were written add to the
                                                // sum. For example, items with taxed totals 45.2 and
                                                // 10 give 55.2.
                                                total2 = total2 + tax_total;

                                                // Records the item as imported under the same
                                                // voucher number. A false result counts as an error
                                                // and rolls back the whole return.
                                                if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + o.OrderID + "_" + o.RID, info.Goods.GoodsID.ToString(), info.Goods.ProductID.ToString(), si.AppKey, o.RID))
                                                {
                                                    if (!(errCount > 0))
                                                    {
                                                        importedCount = importedCount + 1;
                                                    }
                                                }
                                                else
                                                {
                                                    errCount = errCount + 1;
                                                }
                                            }
                                        }

                                        #endregion
                                        #endregion
                                    }
                                    #endregion
                                }

                                #region -提交-
                                // Any error on any item rolls back the header and every item row
                                // of this return.
                                if (errCount > 0)
                                {
                                    isRoolback = true;
                                }
                                else
                                {
                                    db.AddInParam("_alltotal", total2);
                                    db.AddInParam("billNumberId", billNumberId);
                                    // With no errors, the header Total is replaced by the summed
                                    // taxed item totals, e.g. 55.2, before the commit.
                                    db.ExecSQL("update DlyNdx set total=@_alltotal where vchcode=@billNumberId");
                                }
                            }
                            #endregion
                        }

                        // A rollback discards the header, the item rows and the detail rows
                        // together; committing keeps all of them.
                        if (isRoolback) db.RollbackTransaction();
                        else db.CommitTransaction();

                        #endregion
                        #endregion
 
                        // The return id is added only when the transaction was committed, so a
                        // return that failed on a missing product is sent again; its missing
                        // items are recorded through InsertIntoNotSucOrders.
                        if (!isRoolback) ids += o.RID + ",";
                    }
                    else
                    {
                        // A duplicate return is reported as done without writing anything.
                        ids += o.RID + ",";
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    // Rolls back the current return and writes the message to the error log, then
                    // continues with the next return. The failing RID is not added to ids, so it
                    // is sent again on a later call.
                    db.RollbackTransaction();
                    ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }

            // ids ends with a trailing comma at this point; for example, returns "55" and "56"
            // give "55,56,". It is passed to StringHelper.LostStr with the separator before being
            // returned.
            ids = StringHelper.LostStr(ids, ",");
            return ids;
        }
    }
}
