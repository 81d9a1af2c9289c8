/*
 * Writes online-store records into the accounting database as vouchers: web-user top-ups, sales
 * returns and sales orders. Orders become either order vouchers or, through
 * InsertOrderChuKuDan_FZ, delivery vouchers, depending on si.softordertype. Each import walks its
 * input list and skips any record whose generated number already exists. For a new record it opens
 * a transaction on the shared IDataBase, writes a header row, reads back the voucher code the
 * database assigned, writes item and detail rows under that code, and then commits or rolls back
 * as one unit. Customer, employee and store IDs come from lookups by code, with ShopInfo values as
 * fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_54
{
    /// <summary>
    /// 业务处理类
    /// </summary>
    public class Order : Software.FZ.FZ_S_II_J_531.Order
    {

        #region IOrder 成员
        /// <summary>
        /// 生成充值单
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<Raldalin.Models.Model.WebUserChargeLog> li, Raldalin.Models.Model.ShopInfo si)
        {
            // Imports top-up logs one entry at a time on one db, replacing a null db with
            // DatabaseContext.GetSoftDB(). Each entry's number is a fixed prefix followed by
            // UserID, SerialNumber and UID. If DlyNdx already holds that number with VchType 4,
            // the UID is reported and nothing is written. Otherwise one transaction resolves the
            // customer from UserCode, inserts a DlyNdx header, reads back its Vchcode and inserts
            // one Bakdly line carrying BMoney. The returned string joins the UIDs of committed
            // entries and of entries that were already present.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int falseCount = 0;
            // Collects each reported UID followed by a comma, so after UIDs 7 and 9 it holds 7,9,
            // until StringHelper.LostStr is applied before returning. Entries that are rolled back
            // never enter it.
            string SucessIDs = "";
            // Voucher type shared by the duplicate check, the header insert, the read-back and the
            // Bakdly line. All four must use the same value. Otherwise a rerun would not find
            // earlier imports, and the read-back would miss the header just written.
            const string arNotDlyBillType = "4";
            foreach (var c in li)
            {
                try
                {
                    // i is reset for each entry and counts failed steps after the header. In this
                    // method only a failed Bakdly insert raises it. Any value above zero becomes a
                    // rollback, so the header and the line are kept or discarded together.
                    int i = 0;
                    // The number format must match the header insert and the read-back below,
                    // which build it the same way. For UserID 12, SerialNumber A7 and UID 305 the
                    // number ends in _UC_12-A7_305. Because UID is part of the number, two logs
                    // with the same user and serial number but different UIDs become separate
                    // vouchers. Sending the same log a second time is caught by this check.
                    db.AddInParam("billcode", "366ec_UC_" + c.UserID.ToString() + "-" + c.SerialNumber + "_" + c.UID.ToString());
                    db.AddInParam("BillType", arNotDlyBillType);
                    // The duplicate check runs before any transaction is opened. A returned row
                    // means this log was written on an earlier run, so the outer else branch
                    // reports its UID without touching the database. A null DataTable is treated
                    // as no row, the same as an empty one.
                    var dt = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool rollback = false;
                        // The transaction opens only for logs that passed the duplicate check.
                        // Every later path closes it: the commit or rollback further down, the
                        // rollback when no customer is resolved, or the rollback in the catch.
                        db.BeginTransaction();
                        string btypeid = "";
                        bool btypehaschange = false;
                        // An empty UserCode leads to the same outcome as an unknown one. The
                        // return and order imports fall back to si.BtypeID, but a top-up has no
                        // default customer, so a log without a resolvable customer is never
                        // written.
                        if (ValidationHelper.IsNullOrEmpty(c.UserCode.ToString()))
                        {
                            btypehaschange = false;
                        }
                        else
                        {
                            //查客户
                            var bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, c.UserCode.ToString());
                            // GetBtypeInfoByUserCode runs on the same db inside the open
                            // transaction. Only a non-null result sets btypehaschange and supplies
                            // btypeid.
                            if (bi == null)
                            {
                                btypehaschange = false;
                            }
                            else
                            {
                                btypehaschange = true;
                                // This BtypeID is written to both the header and the Bakdly line,
                                // so both rows point at the same customer.
                                btypeid = bi.BtypeID;
                            }
                        }
                        // When no customer is found, nothing is written and the transaction is
                        // rolled back. The UID is not added to the returned list, so it is sent
                        // again.
                        if (btypehaschange)
                        {
                            // Period is read inside the transaction and goes only to the header.
                            // The other IDs come straight from ShopInfo with no per-log lookup, so
                            // every top-up from one shop gets the same employee, store and Dtype
                            // values.
                            var preiod = ECSyncFactory.GetConfig().GetPeriod(db);
                            var dtypeId = si.DtypeID;//业务员
                            var stypeId = si.StypeID;
                            var etypeid = si.EtypeID;
                            var ktypeid = si.KtypeID;
                            // The header is dated with the log's own Createtime in yyyy-MM-dd
                            // form. The Bakdly line further down is dated with the current day, so
                            // the two dates can differ.
                            db.AddInParam("Date",c.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("Number", "366ec_UC_" + c.UserID.ToString() + "-" + c.SerialNumber + "_" + c.UID.ToString());
                            db.AddInParam("VchType", arNotDlyBillType);
                            // Summary keeps at most 100 characters of Description. A 130-character
                            // text is cut to its first 100, and text of 100 characters or fewer
                            // passes whole. The Bakdly comment below allows 150 characters of the
                            // same text.
                            db.AddInParam("Summary", c.Description.Length > 100 ? c.Description.Substring(0, 100) : c.Description);
                            db.AddInParam("Comment", 0);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("checke", "");
                            db.AddInParam("Period", preiod);
                            // inputno carries the shop's EtypeID, the same value that is bound to
                            // etypeid.
                            db.AddInParam("inputno", etypeid);
                            db.AddInParam("draft", 1);
                            db.AddInParam("redword", "F");
                            // The header total is the top-up amount BMoney. The Bakdly line below
                            // carries the same BMoney, so the header and line totals agree without
                            // any summing step.
                            db.AddInParam("nTotal", c.BMoney);
                            db.AddInParam("redword", "F");
                            db.AddInParam("PHID", "4");
                            db.AddInParam("Branchid", "0000100001");
                            db.AddInParam("Dtypeid", dtypeId);
                            // Each @name in VALUES has a parameter bound above. The Total column
                            // is fed from @nTotal, and @Period gets the value from GetPeriod. Any
                            // column added here needs a matching AddInParam before ExecSQL runs.
                            string sql = @"INSERT INTO [DlyNdx] 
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
                            // ExecSQL reports success as a bool. A false result skips the
                            // read-back and the Bakdly line, sets rollback and leaves the UID
                            // unreported.
                            var b = db.ExecSQL(sql);
                            if (!b)
                            {
                                rollback = true;
                            }
                            else
                            {
                                string billNumberId = "";
                                // Reads back the Vchcode the database assigned to the new header,
                                // matched by the same number and voucher type as the duplicate
                                // check. That check found no such row before the insert, so the
                                // row found here is the one just written in this transaction. Its
                                // Vchcode links the Bakdly line to the header.
                                db.AddInParam("billcode", "366ec_UC_" + c.UserID.ToString() + "-" + c.SerialNumber + "_" + c.UID.ToString());
                                db.AddInParam("BillType", arNotDlyBillType);
                                var dt2 = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                                // When the header cannot be read back, rollback is set, but
                                // execution still reaches the Bakdly insert with an empty
                                // billNumberId. The rollback at the end discards whatever that
                                // insert wrote.
                                if (dt2 == null || dt2.Rows.Count == 0)
                                {
                                    rollback = true;
                                }
                                else
                                {
                                    billNumberId = dt2.Rows[0]["Vchcode"].ToString();
                                }

                                // Fixed value written to the AtypeId column of the Bakdly line. It
                                // is not looked up from the shop or from the log.
                                string gatypeId = "000010000300001";
                                db.AddInParam("BillNumberId", billNumberId);
                                db.AddInParam("BillType", arNotDlyBillType);
                                // Up to 150 characters of Description go to this line's Comment,
                                // so a 200-character text keeps its first 150 here.
                                db.AddInParam("Comment", c.Description.Length > 150 ? c.Description.Substring(0, 150) : c.Description);
                                db.AddInParam("gatypeId", gatypeId);
                                db.AddInParam("total", c.BMoney);
                                db.AddInParam("btypeid", btypeid);
                                db.AddInParam("etypeid", etypeid);
                                // The line date is today, not Createtime. A log created yesterday
                                // and imported today therefore has a header and a line one day
                                // apart.
                                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("usedtype", "1");
                                db.AddInParam("Dtypeid", dtypeId);
                                db.AddInParam("Branchid", "0000100001");

                                // The Bakdly line is tied to the header through vchcode, bound
                                // from the read-back billNumberId. The usedtype column takes the
                                // literal '1' written in the SQL text, and AtypeId takes the fixed
                                // gatypeId bound above.
                                var sql2 = @"insert into [Bakdly]
                                                               ([vchcode],
                                                                [vchtype],
                                                                [Comment],
                                                                [AtypeId],
                                                                [total],
                                                                [btypeid],
                                                                [etypeid],
                                                                [date],
                                                                [usedtype],
                                                                [dtypeid],
                                                                [Branchid]
                                                                )
                                                                values(
                                                                @BillNumberId,
                                                                @BillType,
                                                                @Comment,
                                                                @gatypeId,
                                                                @total,
                                                                @btypeid,
                                                                @etypeid,
                                                                @date,
                                                                '1',
                                                                @Dtypeid,
                                                                @Branchid
                                                                )";

                                var xx = db.ExecSQL(sql2);
                                // A failed line insert raises i. Because i starts at 0 for each
                                // log and nothing else raises it here, i > 0 below means this
                                // insert failed, and the whole log is rolled back.
                                if (!xx)
                                {
                                    i++;
                                }
                                else
                                {
                                    if (i <= 0)
                                    {
                                        falseCount++;
                                    }
                                }
                                if (i > 0)
                                {
                                    rollback = true;
                                }
                            }

                            // One decision per log. The rollback flag collects a failed header
                            // insert, a failed read-back and a failed line insert, and any of them
                            // undoes both rows.
                            if (rollback==true)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            // The UID is reported only when the transaction was committed, so a
                            // rolled-back top-up is sent again.
                            if (!rollback)
                            {
                                SucessIDs = SucessIDs + c.UID.ToString() + ",";
                            }
                        }
                        else
                        {
                            // Closes the transaction opened for this log, so the next log in the
                            // loop starts with none open.
                            db.RollbackTransaction();
                        }
                    }
                    else {
                        // Logs found by the duplicate check are reported the same way as logs
                        // committed in this call, so the caller sees them as done.
                        SucessIDs = SucessIDs + c.UID.ToString() + ",";
                    }
                }
                catch (Exception ex)
                {
                    // An exception here rolls back the open transaction and, unlike the return and
                    // order imports, is rethrown. The rest of the batch is abandoned and no ID
                    // list is returned. An exception from the duplicate check, before
                    // BeginTransaction, also reaches this rollback.
                    db.RollbackTransaction();
                    throw ex;
                }
            }

            // StringHelper.LostStr is applied with the comma separator to the accumulated list
            // before it is returned.
            SucessIDs = StringHelper.LostStr(SucessIDs, ",");
            return SucessIDs;
        }

        /// <summary>
        /// 生成退货单
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<Raldalin.Models.Model.OrderInfo> li, Raldalin.Models.Model.ShopInfo si)
        {
            // Imports return orders one at a time. The number is a fixed prefix followed by
            // OrderID and RID, so OrderID 8801 and RID 3 give a number ending in TH_8801_3. A
            // DlyNdx row with that number and VchType 45 marks the return as done. Otherwise one
            // transaction resolves customer, employee and store by code with ShopInfo fallbacks
            // and writes the header. It then writes a bakdly and a bakdlydetail row per item,
            // records each item with InsertIntoSucTuiHuoOrders and finally sets the header total.
            // Failures are logged and the loop continues.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int trueCount = 0;
            // inTran is true only between BeginTransaction and the matching commit or rollback.
            // The catch rolls back only when it is set, so an exception in the duplicate check,
            // before any transaction exists, is logged without a rollback. It is declared outside
            // the loop and cleared after every return that opened a transaction.
            bool inTran = false;
            string SucessIDs = "";
            const string arNotDlyBillType = "45";
            foreach (var x in li)
            {
                try
                {
                    // i counts failed item steps for this return: a missing product, a failed
                    // bakdly or bakdlydetail insert, or a false result from
                    // InsertIntoSucTuiHuoOrders. Failures do not stop the item loop, but any count
                    // above zero rolls back the whole return.
                    int i = 0;

                    db.AddInParam("billcode", "366ecTH_" + x.OrderID + "_" + x.RID);
                    db.AddInParam("BillType", arNotDlyBillType);
                    // The duplicate check runs before the transaction. Any row found sends the RID
                    // straight to the reported list without writing anything.
                    var dt = db.GetDataTable("select vchcode from Dlyndx where Number=@billcode and vchtype=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool rollback = false;
                        db.BeginTransaction();

                        inTran = true;
                        // Period is read inside the transaction and is bound only to the header
                        // row of the return.
                        var preiod = ECSyncFactory.GetConfig().GetPeriod(db);
                        var dtypeId = si.DtypeID;//业务员
                        var stypeId = si.StypeID;
                        string btypeid = "";
                        // Customer lookup. An empty MemberCode, or one GetBtypeInfoByUserCode
                        // cannot find, falls back to si.BtypeID, so a return is written even
                        // without a matching customer. The employee and store lookups below follow
                        // the same pattern with Employee and KUserCode, falling back to si.EtypeID
                        // and si.KtypeID.
                        if (ValidationHelper.IsNullOrEmpty(x.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            var bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, x.MemberCode.ToString());
                            if (bi == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = bi.BtypeID;
                            }

                        }
                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(x.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {

                            var ei = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, x.Employee.ToString());
                            if (ei == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = ei.EtypeID;
                            }

                        }
                        string ktypeid = "";
                        // The chosen ktypeid goes to the header and to every bakdly row of this
                        // return.
                        if (ValidationHelper.IsNullOrEmpty(x.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {

                            var ki = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, x.KUserCode.ToString());
                            if (ki == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = ki.KtypeID;
                            }
                        }

                        // Built the same way as the duplicate check and the read-back. All three
                        // must stay identical, or the read-back finds no row and the return is
                        // rolled back.
                        db.AddInParam("BillCode", "366ecTH_" + x.OrderID + "_" + x.RID);
                        db.AddInParam("BillDate", x.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", arNotDlyBillType);
                        // Explain holds BuyerMemo shortened by SubOrderCommentLength with a limit
                        // of 250. It fills the header summary column.
                        db.AddInParam("Explain", SubOrderCommentLength(x.BuyerMemo, 250));
                        // The line comment starts with a fixed prefix and adds one labelled part
                        // for each ShopInfo option that equals exactly "1", each part followed by
                        // a space. With only orderno and yundanhao set, OrderID 8801 and TravelNo
                        // SF1 give the prefix, the order label with 8801, then the waybill label
                        // with SF1. The delivery part joins DlyName and DeliveryTime with no
                        // separator.
                        string comment = "366ec:";
                        if (si.orderno == "1")
                        {
                            comment += "订单号：" + x.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment += "收货人：" + x.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment += "手机：" + x.AddMobile + " ";

                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment += "电话：" + x.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment += "收货地址：" + x.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment += "配送方式：" + x.DlyName + x.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment += "物流配送费：" + x.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment += "经手人：" + x.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment += "运单号：" + x.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            comment += "付款方式：" + x.PayName + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售退货单:给【" + x.AddName + "】,【电话：" + x.AddMobile + " " + x.AddTel + "】,配送方式：" + x.DlyName + ",物流配送费：" + x.DlyFee;
                        }
                        // The header Comment column gets 0. The text built above goes to each
                        // bakdly row instead.
                        db.AddInParam("Comment", 0);
                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeId);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", preiod);
                        db.AddInParam("RedWord", "F");
                        db.AddInParam("DtypeId", dtypeId);
                        db.AddInParam("draft", "1");
                        db.AddInParam("TEL", x.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", x.TravelNo);
                        // The header Total starts as FinalFee. Once every item has been written,
                        // the update after the item loop replaces it with the sum of the item
                        // TaxTotal values.
                        db.AddInParam("totalmoney", x.FinalFee);
                        // The header Qty takes ItemsQty as sent and is not recounted from the
                        // items.
                        db.AddInParam("totalqty", x.ItemsQty);
                        db.AddInParam("ifcheck", "0");
                        db.AddInParam("ptypeid", "");
                        // LimitTime is today's date, while the header Date is the order's
                        // CreateTime.
                        db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("inputno", etypeid);
                        db.AddInParam("atypeid", "0000100001");
                        db.AddInParam("Qty", x.ItemsQty);
                        db.AddInParam("Branchid", "0000100001");
                        db.AddInParam("Dtypeid", dtypeId);
                        // Return header. summary comes from @Explain, Total from @totalmoney and
                        // Comment from the 0 bound above. Each @name used here needs a matching
                        // AddInParam before this ExecSQL.
                        var sql = @"INSERT INTO [DlyNdx] 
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
                        // A failed header insert skips every item, rolls back and leaves the RID
                        // unreported.
                        var b = db.ExecSQL(sql);
                        if (!b)
                        {
                            rollback = true;
                        }
                        else
                        {
                            string billNumberId = "";
                            db.AddInParam("billcode", "366ecTH_" + x.OrderID + "_" + x.RID);
                            db.AddInParam("BillType", arNotDlyBillType);
                            // Reads back the header's vchcode under the alias billNumberId, taking
                            // the highest vchcode with this number and type. Every bakdly row and
                            // the final total update are keyed by it. On a miss rollback is set,
                            // but the item loop still runs with an empty billNumberId and its
                            // writes are discarded at the end.
                            var dt2 = db.GetDataTable("select top 1 vchcode as billNumberId from Dlyndx where Number=@billcode and vchtype=@BillType order by vchcode desc");
                            if (dt2 == null || dt2.Rows.Count == 0)
                            {
                                rollback = true;
                            }
                            else
                            {
                                billNumberId = dt2.Rows[0]["billNumberId"].ToString();
                            }

                            var li2 = x.OrderItems;
                            // Null or empty OrderItems counts as a failure, so a return with no
                            // lines is rolled back rather than left as an empty header.
                            if (li2 == null || li2.Count == 0)
                            {
                                rollback = true;
                            }
                            else
                            {
                                // alltotal sums each item's TaxTotal once its detail row is
                                // written. For two items with TaxTotal 113 and 56.5 it ends at
                                // 169.5, which becomes the header total when no item failed.
                                decimal alltotal = 0;
                                foreach (var z in li2)
                                {
                                    string ptypeId = "";
                                    string colorId = "1";
                                    string sizeId = "1";
                                    //查商品
                                    var pi = ECSyncFactory.GetProduct().GetProductInfo(db, z.Goods.ProductNo.Split('~')[0]);
                                    // ProductNo is split on '~': the first part finds the product,
                                    // the second names its color and the third its size. For
                                    // P100~Red~XL the lookup uses P100, specs[1] is Red and
                                    // specs[2] is XL. A ProductNo without '~' gives one part, so
                                    // color and size stay at 1. Only the first part ever reaches
                                    // GetProductInfo.
                                    var specs = z.Goods.ProductNo.Split('~');
                                    // An unknown product raises i and writes a failure record
                                    // through InsertIntoNotSucOrders. The record holds OrderID,
                                    // GoodsID, ProductID, AppKey, a message naming the ProductNo
                                    // and the CreateTime date. One record is written per missing
                                    // item, and the loop moves on to the next item.
                                    if (pi == null)
                                    {
                                        i++;

                                        new RaldalinTableLogic().InsertIntoNotSucOrders(x.OrderID, z.Goods.GoodsID.ToString(), z.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + z.Goods.ProductNo + "的商品在管家婆软件里不存在", x.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        string pvids = z.Goods.Props;
                                        var li3 = pvids.Split(';');
                                        // Color and size are resolved only when Props is non-empty
                                        // and ProductNo has at least three parts. Otherwise both
                                        // stay at 1, as for a plain P100 or for P100~Red with only
                                        // two parts.
                                        if (ValidationHelper.IsNullOrEmpty(pvids) || specs.Length < 3)
                                        {//商品无除颜色，规格外的属性
                                            colorId = "1";
                                            sizeId = "1";
                                        }
                                        else
                                        {
                                            // CSPZ chooses what to resolve. "0" looks up color
                                            // from specs[1] and size from specs[2], "1" color
                                            // only, and "2" size only; "3" or any other value
                                            // keeps both at 1. GetColorID and GetSizeID run on the
                                            // same db inside the open transaction.
                                            switch (pi.CSPZ)
                                            {
                                                case "0":
                                                    colorId = GetColorID(db, specs[1].ToString());
                                                    sizeId = GetSizeID(db, specs[2].ToString());
                                                    break;
                                                case "1":
                                                    colorId = GetColorID(db, specs[1].ToString());
                                                    sizeId = "1";
                                                    break;
                                                case "2":
                                                    colorId = "1";
                                                    sizeId = GetSizeID(db, specs[2].ToString());
                                                    break;
                                                case "3":
                                                    colorId = "1";
                                                    sizeId = "1";
                                                    break;
                                                default:
                                                    colorId = "1";
                                                    sizeId = "1";
                                                    break;

                                            }
                                        }

                                        // The product's ProductID, as text, goes into the ptypeid
                                        // column of the bakdly row.
                                        ptypeId = pi.ProductID.ToString();

                                        db.AddInParam("billNumberID", billNumberId);
                                        db.AddInParam("ptypeid", ptypeId);
                                        // Item rows are dated today, whereas the header uses the
                                        // order's CreateTime.
                                        db.AddInParam("date", System.DateTime.Now.ToString("yyyy-MM-dd"));
                                        db.AddInParam("qty", z.Qty);
                                        db.AddInParam("SalePrice", z.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", z.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", z.Total);
                                        decimal TaxPrice = 0;
                                        decimal TaxTotal = 0;
                                        // The item's Tax is used unless it is empty, "0" or
                                        // "0.00". In that case the shop's importordertax applies,
                                        // and when that is also "0" or empty the rate becomes "0".
                                        // So an item with empty Tax in a shop set to 13 is taxed
                                        // at 13, while an item with Tax 6 keeps 6 whatever the
                                        // shop setting is.
                                        string tax = z.Tax;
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
                                        // A zero rate keeps TaxPrice and TaxTotal equal to Price
                                        // and Total. Otherwise the rate is a percentage added on
                                        // top: Price 50, Total 100 and rate 13 give TaxPrice 56.5
                                        // and TaxTotal 113. A rate that decimal.Parse cannot read
                                        // throws, and the catch below logs it and rolls back this
                                        // return.
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            TaxPrice = z.Price;
                                            TaxTotal = z.Total;
                                        }
                                        else
                                        {
                                            TaxPrice = z.Price + z.Price * decimal.Parse(tax) / 100;
                                            TaxTotal = z.Total + z.Total * decimal.Parse(tax) / 100;

                                        }
                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal);
                                        db.AddInParam("Comment", SubOrderCommentLength(comment, 250));
                                        db.AddInParam("Tax", tax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeId);
                                        db.AddInParam("btypeid", btypeid);
                                        db.AddInParam("VchType", arNotDlyBillType);
                                        db.AddInParam("comment", comment);
                                        db.AddInParam("tax_total", TaxTotal);
                                        db.AddInParam("discounttotal", z.Total);
                                        db.AddInParam("colorid", colorId);
                                        db.AddInParam("sizeid", sizeId);
                                        db.AddInParam("bargaintotal", z.Total);
                                        db.AddInParam("salemoney", z.Total);
                                        // Item row under the header's vchcode. atypeid and
                                        // usedtype are literals in the SQL text, price takes
                                        // @SalePrice, and the comment column takes the text built
                                        // for this return.
                                        var strinsert2 = @"insert into bakdly(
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

                                        // A failed bakdly insert raises i and skips the detail row
                                        // and success record for this item. The remaining items
                                        // are still processed.
                                        var xx = db.ExecSQL(strinsert2);
                                        if (!xx)
                                        {
                                            i++;
                                        }
                                        else
                                        {
                                            string dlyorder = "";
                                            db.AddInParam("vchcode", billNumberId);
                                            db.AddInParam("vchtype", arNotDlyBillType);
                                            // Takes the highest dlyorder under this vchcode and
                                            // type as the row just inserted, and ties the
                                            // bakdlydetail row to it. If nothing is found,
                                            // rollback is set, but the detail insert still runs
                                            // with an empty dlyorder and is discarded with the
                                            // rest at the end.
                                            var dt3 = db.GetDataTable("select top 1 dlyorder from bakdly where vchcode=@vchcode and vchtype=@vchtype order by dlyorder DESC");
                                            if (dt3 == null || dt3.Rows.Count == 0)
                                            {
                                                rollback = true;
                                            }
                                            else
                                            {
                                                dlyorder = dt3.Rows[0]["dlyorder"].ToString();

                                            }
                                            db.AddInParam("dlyorder", dlyorder);
                                            db.AddInParam("qty", z.Qty);
                                            db.AddInParam("total", z.Total);
                                            db.AddInParam("tax_total", TaxTotal);
                                            db.AddInParam("discounttotal", z.Total);
                                            db.AddInParam("colorid", colorId);
                                            db.AddInParam("sizeid", sizeId);
                                            db.AddInParam("bargaintotal", z.Total);
                                            db.AddInParam("salemoney", z.Total);
                                            // The detail row carries the item's color and size
                                            // IDs, quantity and amounts. tax_total holds TaxTotal,
                                            // while total, bargaintotal, discounttotal and
                                            // salemoney hold the pre-tax Total.
                                            var str = @"insert into bakdlydetail(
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
                                            var yy = db.ExecSQL(str);
                                            if (!yy)
                                            {
                                                i++;
                                            }
                                            else
                                            {
                                                // alltotal grows only after the detail row is
                                                // written, so it counts only items whose bakdly and
                                                // bakdlydetail rows both exist.
                                                alltotal = alltotal + TaxTotal;
                                                //插入Sucorders表成功
                                                if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "366ecTH_" + x.OrderID + "_" + x.RID, z.Goods.GoodsID.ToString(), z.Goods.ProductID.ToString(), si.AppKey, x.RID))
                                                {
                                                    // InsertIntoSucTuiHuoOrders records this item under
                                                    // the return number, GoodsID, ProductID, AppKey and
                                                    // RID. trueCount rises only while no earlier step of
                                                    // this return has failed.
                                                    if (i <= 0)
                                                    {
                                                        trueCount++;
                                                    }
                                                }
                                                else
                                                {
                                                    // A false result from InsertIntoSucTuiHuoOrders
                                                    // counts like any other failed step and rolls the
                                                    // return back.
                                                    i++;
                                                }
                                            }

                                        }
                                    }
                                }
                                // Any failed item step rolls back the whole return. With none, the
                                // header Total, first written from FinalFee, is replaced by
                                // alltotal on the row identified by billNumberId, inside the same
                                // transaction as the inserts.
                                if (i > 0)
                                {
                                    rollback = true;
                                }
                                else
                                {
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", billNumberId);
                                    db.ExecSQL("update DlyNdx set total=@_alltotal where vchcode=@billNumberId");
                                }
                            }
                        }

                        // A single commit or rollback per return covers the header, every item row
                        // and the total update.
                        if (rollback==true)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        // Cleared right after the transaction is closed, so an exception later in
                        // the loop does not roll back a second time.
                        inTran = false;
                        // The RID is reported only when the return was committed, so failed
                        // returns are sent again.
                        if (!rollback)
                        {
                            SucessIDs = SucessIDs + x.RID + ",";
                        }
                    }
                    else
                    {
                        // Returns found by the duplicate check are reported as done, the same as
                        // returns committed now.
                        SucessIDs = SucessIDs + x.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged. The RID is not added to the list, and
                    // the loop goes on with the next return after rolling back any open
                    // transaction.
                    var logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                    if (inTran)
                    {
                        inTran = false;
                        db.RollbackTransaction();
                    }
                }

            }
            // Returns the RIDs of committed and already imported returns, comma-joined and passed
            // through StringHelper.LostStr.
            SucessIDs = StringHelper.LostStr(SucessIDs, ",");
            return SucessIDs;
        }

        /// <summary>
        /// 生成订单(已根据版本区分进销存版，网店版)
        /// </summary>
        public override string ImportOrder(IDataBase db, List<Raldalin.Models.Model.OrderInfo> li, Raldalin.Models.Model.ShopInfo si, string source)
        {
            // Picks the write path from si.softordertype. "1" writes order vouchers here into
            // DlyNdxOrder, BakDlyOrder and BakDlyOrderDetail; any other value, null included,
            // passes the whole call to InsertOrderChuKuDan_FZ. Both paths return an XML document
            // with one Order element per processed order, giving its OrderId and a status. The
            // status is 1 for committed or already present, 5 for a failed header insert or
            // read-back or an exception, 6 for no items, and 2 for a failure among the items.
            if (db == null) db = DatabaseContext.GetSoftDB();
            if (si.softordertype == "1")//进销存版要生成订单
            {
                int trueCount = 0;
                bool inTran = false;
                string SucessIDs = "";
                // Format templates for the returned XML. OrderID and status are placed into them
                // by string.Format as plain text, with no escaping of characters that are special
                // in XML.
                string strArray = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
                string strOrder = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder strArrayStatus = new StringBuilder();
                // The voucher type is read once per call from the shop configuration. It is used
                // for the duplicate check, the header, the read-back and every item row.
                string VchType = ECSyncFactory.GetConfig().GetVchType(si);
                foreach (var x in li)
                {

                    // Status starts at 1 and is overwritten by the failure codes. It is appended
                    // after the try/catch, so orders that failed, threw or already existed each
                    // still get an entry.
                    string TempSta = "1";
                    try
                    {
                        // j counts failed item steps for this order, the same role i plays in the
                        // return import. Any value above zero means status 2 and a rollback.
                        int j = 0;

                        // The order number is source followed by OrderID with no separator, so
                        // source TB and OrderID 1001 give TB1001, and two sources that share an
                        // OrderID stay distinct. The lookup in DlyNdxOrder with this VchType
                        // detects orders imported before.
                        db.AddInParam("Number",source + x.OrderID);
                        db.AddInParam("VchType", VchType);
                        var dt = db.GetDataTable("select Number from DlyNdxOrder where Number=@Number and VchType=@VchType");
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            bool rollback = false;
                            // The transaction begins after the duplicate check, and inTran marks
                            // it so the catch knows to roll it back.
                            db.BeginTransaction();

                            inTran = true;
                            var preiod = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeId = "";
                            // dtypeId holds the resolved customer: the BtypeID found by
                            // MemberCode, or si.BtypeID when the code is empty or unknown. It is
                            // bound as btypeid on the header and on every item row. Employee and
                            // store follow below with the same fallback pattern.
                            if (ValidationHelper.IsNullOrEmpty(x.MemberCode.ToString()))
                            {
                                dtypeId = si.BtypeID;
                            }
                            else
                            {
                                var bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, x.MemberCode.ToString());
                                if (bi == null)
                                {
                                    dtypeId = si.BtypeID;
                                }
                                else
                                {
                                    dtypeId = bi.BtypeID;
                                }

                            }
                            string etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(x.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {

                                var ei = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, x.Employee.ToString());
                                if (ei == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = ei.EtypeID;
                                }

                            }
                            string ktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(x.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {

                                var ki = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, x.KUserCode.ToString());
                                if (ki == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = ki.KtypeID;
                                }
                            }
                            db.AddInParam("Number", source+x.OrderID);
                            db.AddInParam("Date",x.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("VchType", VchType);
                            // Summary takes BuyerMemo cut to 250 by SubOrderCommentLength.
                            db.AddInParam("Summary", SubOrderCommentLength(x.BuyerMemo, 250));
                            // The comment follows the same ShopInfo options as the return import.
                            // It is cut to 250 characters first and then gets the 【积分换购】 marker
                            // when BuyerMemo contains 积分换购, so the stored header comment can
                            // exceed 250 by the marker's length.
                            string comment = "366ec:";
                            if (si.orderno == "1")
                            {
                                comment += "订单号：" + x.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                comment += "收货人：" + x.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                comment += "手机：" + x.AddMobile + " ";

                            }
                            if (si.shouhuorentel == "1")
                            {
                                comment += "电话：" + x.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                comment += "收货地址：" + x.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                comment += "配送方式：" + x.DlyName + x.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                comment += "物流配送费：" + x.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                comment += "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                comment += "经手人：" + x.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                comment += "运单号：" + x.TravelNo + " ";
                            }
                            if (si.payname == "1")
                            {
                                comment += "付款方式：" + x.PayName + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = "网店销售订货单:给【" + x.AddName + "】,【电话：" + x.AddMobile + " " + x.AddTel + "】,配送方式：" + x.DlyName + ",物流配送费：" + x.DlyFee;
                            }
                            comment = SubOrderCommentLength(comment, 250);
                            if (x.BuyerMemo.Contains("积分换购"))
                            {
                                comment += "【积分换购】";
                            }

                            db.AddInParam("Comment", comment);
                            db.AddInParam("btypeid", dtypeId);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", 0);
                            // checke and inputno both take the resolved employee ID.
                            db.AddInParam("checke", etypeid);
                            db.AddInParam("account", "");
                            db.AddInParam("inputno", etypeid);
                            db.AddInParam("ToDate", DateTime.Now.ToString("yyyy-MM-dd"));

                            db.AddInParam("SiteId", 0);
                            db.AddInParam("BranchId", "0000100001");
                            db.AddInParam("BranchId2", "");
                            db.AddInParam("IfAudit", "2");
                            // Order header insert. period and billtype are the literals 1 and 2 in
                            // the SQL text, so the value from GetPeriod reaches only the item
                            // rows. The other columns take the parameters bound above.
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

                            // A failed header insert sets status 5 and rolls back before any item
                            // is touched.
                            var b = db.ExecSQL(sql);
                            if (!b)
                            {
                                TempSta = "5";
                                rollback = true;
                            }
                            else
                            {
                                string Vchcode = "";
                                db.AddInParam("number",source + x.OrderID);
                                db.AddInParam("VchType", VchType);
                                // Reads back the header's Vchcode, highest first, by number and
                                // VchType. On a miss, status 5 and rollback are set, yet the item
                                // loop below still runs with an empty Vchcode and its writes are
                                // discarded at the end. A later status 6 or 2 replaces that 5.
                                var dt3 = db.GetDataTable("select top 1 Vchcode from DlyNdxOrder where number=@number and VchType=@VchType order by Vchcode desc");
                                if (dt3 == null || dt3.Rows.Count == 0)
                                {
                                    TempSta = "5";
                                    rollback = true;
                                }
                                else
                                {
                                    Vchcode = dt3.Rows[0]["Vchcode"].ToString();
                                }

                                var li2 = x.OrderItems;
                                // An order with null or empty OrderItems gets status 6 and is
                                // rolled back.
                                if (li2 == null || li2.Count == 0)
                                {
                                    TempSta = "6";
                                    rollback = true;
                                }
                                else
                                {
                                    // TempProducnt gathers the ProductNo of every missing product,
                                    // comma-separated, so missing A1 then B2 give A1,B2. It feeds
                                    // one failure record for the whole order after the loop.
                                    string TempProducnt = "";

                                    foreach (var z in li2)
                                    {
                                        string ptypeId = "";

                                        string colorId = "1";
                                        string sizeId = "1";
                                        //查商品
                                        var pi = ECSyncFactory.GetProduct().GetProductInfo(db, z.Goods.ProductNo.Split('~')[0]);
                                        // The same '~' split and CSPZ choice as in the return
                                        // import decide colorId and sizeId. Only the first part is
                                        // passed to GetProductInfo.
                                        var specs = z.Goods.ProductNo.Split('~');
                                        if (pi == null)
                                        {
                                            // A missing product raises j and is added to
                                            // TempProducnt. Unlike returns, no record is written
                                            // per item here.
                                            j++;
                                            TempProducnt+= TempProducnt.Trim().Length==0? z.Goods.ProductNo: "," + z.Goods.ProductNo;
                                        }
                                        else
                                        {
                                            string pvids = z.Goods.Props;
                                            var li3 = pvids.Split(';');
                                            if (ValidationHelper.IsNullOrEmpty(pvids) || specs.Length < 3)
                                            {//如果此时sku列表已经为0，则是商品的属性恰好是颜色规格外的属性
                                                colorId = "1";
                                                sizeId = "1";
                                            }
                                            else
                                            {
                                                switch (pi.CSPZ)
                                                {
                                                    case "0":
                                                        colorId = GetColorID(db, specs[1].ToString());
                                                        sizeId = GetSizeID(db, specs[2].ToString());
                                                        break;
                                                    case "1":
                                                        colorId = GetColorID(db, specs[1].ToString());
                                                        sizeId = "1";
                                                        break;
                                                    case "2":
                                                        colorId = "1";
                                                        sizeId = GetSizeID(db, specs[2].ToString());
                                                        break;
                                                    case "3":
                                                        colorId = "1";
                                                        sizeId = "1";
                                                        break;
                                                    default:
                                                        colorId = "1";
                                                        sizeId = "1";
                                                        break;

                                                }
                                            }


                                            ptypeId = pi.ProductID.ToString();


                                            // BakDlyOrder row values: CostPrice and CostTotal are
                                            // filled with the sale Price and Total, discount is
                                            // 100 and atypeid is a fixed value, all under the
                                            // header's Vchcode.
                                            db.AddInParam("vchcode", Vchcode);
                                            db.AddInParam("atypeid", "0000100001");
                                            db.AddInParam("btypeid", dtypeId);
                                            db.AddInParam("etypeid", etypeid);
                                            db.AddInParam("ktypeid", ktypeid);
                                            db.AddInParam("ktypeid2", "");
                                            db.AddInParam("PtypeId", ptypeId);
                                            db.AddInParam("Qty", z.Qty);
                                            db.AddInParam("discount", 100);
                                            db.AddInParam("DiscountPrice", z.Price);
                                            db.AddInParam("CostTotal", z.Total);
                                            db.AddInParam("CostPrice", z.Price);
                                            db.AddInParam("Blockno", 0);
                                            db.AddInParam("goodsno", 0);
                                            db.AddInParam("Price", z.Price);
                                            db.AddInParam("total", z.Total);
                                            db.AddInParam("Prodate", "");
                                            decimal TaxPrice = 0;
                                            decimal TaxTotal = 0;
                                            string tax = z.Tax;

                                            // The rate fallback and percentage math are the same
                                            // as in the return import. Price 20 with an empty item
                                            // Tax and importordertax 6 gives TaxPrice 20 + 20 × 6
                                            // / 100 = 21.2.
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
                                                TaxPrice = z.Price;
                                                TaxTotal = z.Total;
                                            }
                                            else
                                            {

                                                TaxPrice = z.Price + z.Price * decimal.Parse(tax) / 100;
                                                TaxTotal = z.Total + z.Total * decimal.Parse(tax) / 100;
                                            }

                                          

                                            db.AddInParam("TaxPrice", TaxPrice);
                                            db.AddInParam("TaxTotal", TaxTotal);
                                            db.AddInParam("Tax_total", TaxTotal);
                                            db.AddInParam("Comment", "");
                                            // Item rows are dated with the order's CreateTime and
                                            // carry the period from GetPeriod.
                                            db.AddInParam("date", x.CreateTime.ToString("yyyy-MM-dd"));
                                            db.AddInParam("period", preiod);
                                            db.AddInParam("tax", tax);
                                            db.AddInParam("discounttotal", z.Total);
                                            db.AddInParam("nCostMode", 0);
                                            db.AddInParam("vchtype", VchType);
                                            db.AddInParam("unit", 0);
                                            db.AddInParam("nOrderCode", 0);
                                            db.AddInParam("nOrderDlyCode", 0);
                                            db.AddInParam("isover", 0);
                                            db.AddInParam("iscomplement", 0);
                                            db.AddInParam("colorid", colorId);
                                            db.AddInParam("ifsupply", 0);
                                            db.AddInParam("bargainTotal", 0);
                                            db.AddInParam("convert", 0);
                                            // Item insert. costmode takes @nCostMode and BillType
                                            // the literal 2; every other @name needs its
                                            // AddInParam above.
                                            var strinsert2 = @"INSERT INTO  [bakdlyorder] 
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
                                                                      BillType 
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
	                                                                 2
                                                                )";
                                            // A failed item insert raises j and skips this item's
                                            // detail row and success record.
                                            var xx = db.ExecSQL(strinsert2);
                                            if (!xx)
                                            {
                                                j++;
                                            }
                                            else
                                            {
                                                string DlyOrder = "";
                                                db.AddInParam("vchcode", Vchcode);
                                                // The highest DlyOrder under this Vchcode is taken
                                                // as the row just inserted. A miss raises j, but the
                                                // detail insert below still runs with an empty
                                                // DlyOrder before the end rollback discards it.
                                                var dt4 = db.GetDataTable("select top 1 DlyOrder from BakDlyOrder where vchcode=@vchcode order by DlyOrder desc");
                                                if (dt4 == null || dt4.Rows.Count == 0)
                                                {
                                                    j++;
                                                }
                                                else
                                                {
                                                    DlyOrder = dt4.Rows[0]["DlyOrder"].ToString();
                                                }


                                                db.AddInParam("dlyorder", DlyOrder);
                                                db.AddInParam("sizeid", sizeId);
                                                db.AddInParam("colorid", colorId);
                                                db.AddInParam("qty", z.Qty);
                                                db.AddInParam("toqty", 0);
                                                db.AddInParam("costtotal", 0);
                                                db.AddInParam("discounttotal", z.Total);
                                                db.AddInParam("convert", 0);
                                                db.AddInParam("bargaintotal", z.Total);

                                                db.AddInParam("tax_total", TaxTotal);
                                                db.AddInParam("taxtotal", TaxTotal);
                                                db.AddInParam("total", z.Total);
                                                // Detail row: toqty and costtotal are 0, tax_total
                                                // and taxtotal both carry TaxTotal, and total,
                                                // discounttotal and bargaintotal carry the pre-tax
                                                // Total.
                                                var strinsert3 = @"insert into BakDlyOrderDetail(dlyorder,sizeid,colorid,qty,toqty,costtotal,discounttotal,[convert],bargaintotal,tax_total,taxtotal,total)values(@dlyorder,@sizeid,@colorid,@qty,@toqty,@costtotal,@discounttotal,@convert,@bargaintotal,@tax_total,@taxtotal,@total)";
                                                var yy = db.ExecSQL(strinsert3);
                                                if (!yy)
                                                {
                                                    j++;
                                                }
                                                else
                                                {
                                                    //插入Sucorders表成功
                                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + x.OrderID,
                                                        z.Goods.GoodsID.ToString(), z.Goods.ProductID.ToString(), si.AppKey))
                                                    {
                                                        // InsertIntoSucOrders records the order number with
                                                        // GoodsID, ProductID and AppKey. trueCount rises
                                                        // only while no step of this order has failed yet.
                                                        if (j <= 0)
                                                        {
                                                            trueCount++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A false result from InsertIntoSucOrders raises j
                                                        // and so rolls back the whole order.
                                                        j++;
                                                    }
                                                }

                                            }
                                        }
                                    }

                                    // Any item failure sets status 2 and rolls back. When products
                                    // were missing, one failure record lists all their codes with
                                    // empty GoodsID and ProductID, and with CreateTime in its
                                    // default ToString form rather than yyyy-MM-dd.
                                    if (j > 0)
                                    {
                                        TempSta = "2";
                                        rollback = true;
                                        if(TempProducnt.Trim().Length>0)
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(x.OrderID, "", "", si.AppKey, "商品编码为：" + TempProducnt + "的商品在管家婆软件里不存在", x.CreateTime.ToString());

                                    }
                                }
                            }
                            // The commit or rollback covers the header and all item and detail
                            // rows of this order.
                            if (rollback)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            inTran = false;
                            // Every processed order is added to SucessIDs whether it was committed
                            // or rolled back. The XML status is what tells the outcomes apart.
                            SucessIDs = SucessIDs + x.OrderID + ",";
                        }
                        else
                        {
                            // Duplicates keep status 1, like orders committed in this call.
                            SucessIDs = SucessIDs + x.OrderID + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception is logged and the order gets status "5". Processing
                        // continues with the next order, and any open transaction is rolled back.
                        var logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog(LogType.Error);
                        TempSta = "5";
                        if (inTran)
                        {
                            inTran = false;
                            db.RollbackTransaction();
                        }
                    }
                    // Appended outside the try/catch, so each order gets one Order element with
                    // the status left by the last step that set it.
                    strArrayStatus.AppendFormat(strOrder, x.OrderID, TempSta);
                }
                // An empty input list yields the declaration and an empty Orders element.
                return string.Format(strArray, strArrayStatus.ToString());
            }
            else
            {
                // Any softordertype other than "1" writes delivery vouchers through this method,
                // with the same arguments.
                return InsertOrderChuKuDan_FZ(db, li, si, source);
            }

        }

        /// <summary>
        /// 生成发货单
        /// </summary>
        protected string InsertOrderChuKuDan_FZ(IDataBase db, List<Raldalin.Models.Model.OrderInfo> li, Raldalin.Models.Model.ShopInfo si, string source)
        {
            // Writes orders as vouchers in DlyNdx, with item rows in BakDly and BakDlyDetaiL. It
            // follows the same steps, fallbacks and status codes as the order branch of
            // ImportOrder. The differences are that duplicates are looked up in DlyNdx, the header
            // carries quantity, total, preferential and draft fields, the delivery option omits
            // DeliveryTime, and there is no payment-method option. Each order is committed or
            // rolled back on its own, and the XML status list is returned.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int trueCount = 0;
            bool inTran = false;
            string SucessIDs = "";
            string strArray = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
            string strOrder = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder strArrayStatus = new StringBuilder();
            // The same configured voucher type is used for the duplicate check, the header, the
            // read-back and the item rows.
            string VchType = ECSyncFactory.GetConfig().GetVchType(si);
            foreach (var x in li)
            {

                string TempSta = "1";
                try
                {
                    // j plays the same role as in ImportOrder: any failed item step raises it, and
                    // a value above zero means status 2 and a rollback.
                    int j = 0;

                    db.AddInParam("Number", source + x.OrderID);
                    db.AddInParam("VchType", VchType);
                    // Duplicates are looked up in DlyNdx, not DlyNdxOrder, so a row written to
                    // DlyNdxOrder does not count as a duplicate here.
                    var dt = db.GetDataTable("select Number from DlyNdx where Number=@Number and VchType=@VchType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool rollback = false;
                        db.BeginTransaction();

                        inTran = true;
                        var preiod = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeId = "";
                        // Customer, employee and store are resolved as in ImportOrder, with the
                        // ShopInfo IDs as fallbacks.
                        if (ValidationHelper.IsNullOrEmpty(x.MemberCode.ToString()))
                        {
                            dtypeId = si.BtypeID;
                        }
                        else
                        {
                            var bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, x.MemberCode.ToString());
                            if (bi == null)
                            {
                                dtypeId = si.BtypeID;
                            }
                            else
                            {
                                dtypeId = bi.BtypeID;
                            }

                        }
                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(x.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {

                            var ei = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, x.Employee.ToString());
                            if (ei == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = ei.EtypeID;
                            }

                        }
                        string ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(x.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {

                            var ki = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, x.KUserCode.ToString());
                            if (ki == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = ki.KtypeID;
                            }
                        }
                        db.AddInParam("Number", source + x.OrderID);
                        db.AddInParam("Date", x.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("VchType", VchType);
                        db.AddInParam("Summary",  SubOrderCommentLength(x.BuyerMemo,250));
                        // The comment is built from the ShopInfo options as in ImportOrder, except
                        // that the delivery part holds only DlyName and no payment-method part
                        // exists. It is cut to 250 before the 积分换购 marker is appended.
                        string comment = "366ec:";
                        if (si.orderno == "1")
                        {
                            comment += "订单号：" + x.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment += "收货人：" + x.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment += "手机：" + x.AddMobile + " ";

                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment += "电话：" + x.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment += "收货地址：" + x.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment += "配送方式：" + x.DlyName + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment += "物流配送费：" + x.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment += "经手人：" + x.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment += "运单号：" + x.TravelNo + " ";
                        }
                       
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + x.AddName + "】,【电话：" + x.AddMobile + " " + x.AddTel + "】,配送方式：" + x.DlyName + ",物流配送费：" + x.DlyFee;
                        }
                        comment = SubOrderCommentLength(comment, 250);
                        if (x.BuyerMemo.Contains("积分换购"))
                        {
                            comment += "【积分换购】";
                        }

                        db.AddInParam("Comment", comment);
                        db.AddInParam("btypeid", dtypeId);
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
                        db.AddInParam("Draft", 1);
                        db.AddInParam("RedWord", "F");
                        // The header Qty and Total take ItemsQty and FinalFee as sent. They are
                        // not recomputed from the item rows.
                        db.AddInParam("Qty",x.ItemsQty);
                        db.AddInParam("Total", x.FinalFee);
                        // Preferential is the sum of PmtFee and CouponFaceValue, so 5 and 10 give
                        // 15.
                        db.AddInParam("Preferential", x.PmtFee+x.CouponFaceValue);
                        db.AddInParam("VipDiscount", 100);
                        db.AddInParam("IfOut", false);
                        db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("SkipFlag", false);
                        db.AddInParam("ZdDiscount", 100);
                        // Delivery header insert. period is the literal 1 and billtype 2.
                        // BarterType, CheckAndAccept, DlyVchcode and Flag are 0 and Dtypeid is an
                        // empty string in the SQL text, so si.DtypeID is not written.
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
                                                                         BranchId2,RedWord,Qty,Total,VipDiscount,BarterType,CheckAndAccept,IfOut,LimitTime,DlyVchcode,Flag,SkipFlag,Draft,ZdDiscount,Preferential,Dtypeid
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
                                                                         @BranchId2,@RedWord,@Qty,@Total,@VipDiscount,0,0,@IfOut,@LimitTime,0,0,@SkipFlag,@Draft,@ZdDiscount,@Preferential,'')";

                        // A failed header insert sets status 5 and rolls back before any item is
                        // touched.
                        var b = db.ExecSQL(sql);
                        if (!b)
                        {
                            TempSta = "5";
                            rollback = true;
                        }
                        else
                        {
                            string Vchcode = "";
                            db.AddInParam("number", source + x.OrderID);
                            db.AddInParam("VchType", VchType);
                            // Reads back the header's Vchcode from DlyNdx. On a miss, status 5 is
                            // set and the items still run with an empty Vchcode, and the end
                            // rollback discards them.
                            var dt3 = db.GetDataTable("select top 1 Vchcode from DlyNdx where number=@number and VchType=@VchType order by Vchcode desc");
                            if (dt3 == null || dt3.Rows.Count == 0)
                            {
                                TempSta = "5";
                                rollback = true;
                            }
                            else
                            {
                                Vchcode = dt3.Rows[0]["Vchcode"].ToString();
                            }

                            var li2 = x.OrderItems;
                            // An order with no items gets status 6 and a rollback.
                            if (li2 == null || li2.Count == 0)
                            {
                                TempSta = "6";
                                rollback = true;
                            }
                            else
                            {
                                // _Total sums the TaxTotal of the items whose detail row was
                                // written, the same way alltotal does in the return import.
                                decimal _Total = 0;
                                // Codes of missing products, comma-separated, for one failure
                                // record after the loop.
                                string TempProducnt = "";
                                foreach (var z in li2)
                                {
                                    string ptypeId = "";

                                    string colorId = "1";
                                    string sizeId = "1";
                                    //查商品
                                    var pi = ECSyncFactory.GetProduct().GetProductInfo(db, z.Goods.ProductNo.Split('~')[0]);
                                    // The ProductNo split and the CSPZ handling match the order
                                    // branch of ImportOrder.
                                    var specs = z.Goods.ProductNo.Split('~');
                                    if (pi == null)
                                    {
                                        j++;
                                        TempProducnt += TempProducnt.Trim().Length == 0 ? z.Goods.ProductNo : "," + z.Goods.ProductNo;
                                    }
                                    else
                                    {
                                        string pvids = z.Goods.Props;
                                        var li3 = pvids.Split(';');
                                        if (ValidationHelper.IsNullOrEmpty(pvids) || specs.Length < 3)
                                        {//如果此时sku列表已经为0，则是商品的属性恰好是颜色规格外的属性
                                            colorId = "1";
                                            sizeId = "1";
                                        }
                                        else
                                        {
                                            switch (pi.CSPZ)
                                            {
                                                case "0":
                                                    colorId = GetColorID(db, specs[1].ToString());
                                                    sizeId = GetSizeID(db, specs[2].ToString());
                                                    break;
                                                case "1":
                                                    colorId = GetColorID(db, specs[1].ToString());
                                                    sizeId = "1";
                                                    break;
                                                case "2":
                                                    colorId = "1";
                                                    sizeId = GetSizeID(db, specs[2].ToString());
                                                    break;
                                                case "3":
                                                    colorId = "1";
                                                    sizeId = "1";
                                                    break;
                                                default:
                                                    colorId = "1";
                                                    sizeId = "1";
                                                    break;

                                            }
                                        }


                                        ptypeId = pi.ProductID.ToString();


                                        // The BakDly row is bound as in the BakDlyOrder row of
                                        // ImportOrder, with usedtype 1 added.
                                        db.AddInParam("vchcode", Vchcode);
                                        db.AddInParam("atypeid", "0000100001");
                                        db.AddInParam("btypeid", dtypeId);
                                        db.AddInParam("etypeid", etypeid);
                                        db.AddInParam("ktypeid", ktypeid);
                                        db.AddInParam("ktypeid2", "");
                                        db.AddInParam("PtypeId", ptypeId);
                                        db.AddInParam("Qty", z.Qty);
                                        db.AddInParam("discount", 100);
                                        db.AddInParam("DiscountPrice", z.Price);
                                        db.AddInParam("CostTotal", z.Total);
                                        db.AddInParam("CostPrice", z.Price);
                                        db.AddInParam("Price", z.Price);
                                        db.AddInParam("total", z.Total);
                                      
                                        decimal TaxPrice = 0;
                                        decimal TaxTotal = 0;
                                        string tax = z.Tax;

                                        // The rate fallback and percentage math are the same as in
                                        // the other imports.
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
                                            TaxPrice = z.Price;
                                            TaxTotal = z.Total;
                                        }
                                        else
                                        {

                                            TaxPrice = z.Price + z.Price * decimal.Parse(tax) / 100;
                                            TaxTotal = z.Total + z.Total * decimal.Parse(tax) / 100;
                                        }

                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal);
                                        db.AddInParam("Tax_total", TaxTotal);
                                        db.AddInParam("Comment", "");
                                        db.AddInParam("date", x.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("usedtype", 1);
                                        db.AddInParam("period", preiod);
                                        db.AddInParam("tax", tax);
                                        db.AddInParam("discounttotal", z.Total);
                                        db.AddInParam("CostMode", 0);
                                        db.AddInParam("vchtype", VchType);
                                        db.AddInParam("unit", 0);
                                        db.AddInParam("colorid", colorId);
                                        db.AddInParam("ifsupply", 0);
                                        db.AddInParam("nOrderCode",0);
                                        db.AddInParam("nOrderDlyCode", 0);
                                        db.AddInParam("iscomplement", 0);
                                        db.AddInParam("colorid",colorId);
                                        db.AddInParam("bargainTotal", z.Total);
                                        db.AddInParam("convert", 0);
                                        db.AddInParam("nCostMode", 0);
                                        // BakDly item insert. costmode takes @nCostMode, BillType
                                        // the literal 2 and usedtype @usedtype.
                                        var strinsert2 = @"INSERT INTO  [BakDly] 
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

                                        // A failed item insert raises j and skips the detail row
                                        // and success record.
                                        var xx = db.ExecSQL(strinsert2);
                                        if (!xx)
                                        {
                                            j++;
                                        }
                                        else
                                        {
                                            string DlyOrder = "";
                                            db.AddInParam("vchcode", Vchcode);
                                            // The highest DlyOrder in bakdly under this Vchcode
                                            // ties the detail row to the line just written. A miss
                                            // raises j, and the detail row with an empty DlyOrder
                                            // is discarded by the rollback.
                                            var dt4 = db.GetDataTable("select top 1 DlyOrder from bakdly  where vchcode=@vchcode order by DlyOrder desc");
                                            if (dt4 == null || dt4.Rows.Count == 0)
                                            {
                                                j++;
                                            }
                                            else
                                            {
                                                DlyOrder = dt4.Rows[0]["DlyOrder"].ToString();
                                            }


                                            db.AddInParam("dlyorder", DlyOrder);
                                            db.AddInParam("sizeid", sizeId);
                                            db.AddInParam("colorid", colorId);
                                            db.AddInParam("qty", z.Qty);
                                            db.AddInParam("costtotal", 0);
                                            db.AddInParam("discounttotal", z.Total);
                                            db.AddInParam("convert", 0);
                                            db.AddInParam("bargaintotal", z.Total);

                                            db.AddInParam("tax_total", TaxTotal);
                                            db.AddInParam("taxtotal", TaxTotal);
                                            db.AddInParam("total", z.Total);
                                            db.AddInParam("SaleMoney",z.Total);
                                            db.AddInParam("JoinCostTotal", 0);
                                            // The BakDlyDetaiL row matches the order branch's
                                            // detail row, plus SaleMoney equal to the pre-tax
                                            // Total and JoinCostTotal 0, and it has no toqty
                                            // column.
                                            var strinsert3 =
@"INSERT INTO [BakDlyDetaiL]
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
                                            var yy = db.ExecSQL(strinsert3);
                                            if (!yy)
                                            {
                                                j++;
                                            }
                                            else
                                            {
                                                _Total += TaxTotal;

                                                //插入Sucorders表成功
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + x.OrderID,
                                                    z.Goods.GoodsID.ToString(), z.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    // trueCount rises only while no step of this order
                                                    // has failed.
                                                    if (j <= 0)
                                                    {
                                                        trueCount++;
                                                    }
                                                }
                                                else
                                                {
                                                    // A false result from InsertIntoSucOrders raises j
                                                    // and rolls the order back.
                                                    j++;
                                                }
                                            }

                                        }
                                    }
                                }

                                // Any item failure sets status 2 and rolls back. Missing product
                                // codes are written in one failure record, with CreateTime in its
                                // default ToString form.
                                if (j > 0)
                                {
                                    TempSta = "2";
                                    rollback = true;
                                    if (TempProducnt.Trim().Length > 0)
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(x.OrderID, "", "", si.AppKey, "商品编码为：" + TempProducnt + "的商品在管家婆软件里不存在", x.CreateTime.ToString());

                                }
                                
                            }
                        }
                        // One commit or rollback covers the header and every item and detail row
                        // of this order.
                        if (rollback)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        inTran = false;
                        // The order is added whether it was committed or rolled back; only the XML
                        // status separates the outcomes.
                        SucessIDs = SucessIDs + x.OrderID + ",";
                    }
                    else
                    {
                        // Duplicates keep status 1.
                        SucessIDs = SucessIDs + x.OrderID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. The status becomes 5, replacing any code set
                    // earlier, and an open transaction is rolled back before the loop continues.
                    var logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                    TempSta = "5";
                    if (inTran)
                    {
                        inTran = false;
                        db.RollbackTransaction();
                    }
                }
                // Appended after the try/catch, one element per processed order.
                strArrayStatus.AppendFormat(strOrder, x.OrderID, TempSta);
            }
            // Wraps all entries in the Orders root. An empty input list gives an empty Orders
            // element.
            return string.Format(strArray, strArrayStatus.ToString());
        }
        #endregion

    }
}
