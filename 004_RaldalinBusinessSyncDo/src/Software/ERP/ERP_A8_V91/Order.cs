/*
 * Copies web-shop records into the ERP database as bills: member top-up logs become receipt
 * vouchers, returned orders become sales-return bills, and sales orders become either order bills
 * or sales bills depending on a shop setting. Each record is first checked for an existing bill
 * code. It is then written inside its own transaction as a header row, a read-back of that
 * header's billNumberId and one detail row per item, and committed only when no step failed. All
 * SQL runs through the one IDataBase object, and each statement's parameters are added with
 * AddInParam right before the call that uses them, so a parameter block and its statement must
 * stay together and in that order. The imports report per record, either as a comma-joined id list
 * or as an XML status list, while the read methods page through imported bills, list returns whose
 * draft flag is cleared, and fetch product and sale-line rows not yet recorded in the sync tables.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V91
{
    using Raldalin.Business.SyncDo.BsCode;
    using Raldalin.Business.SyncDo.Software.ERP.Base;
    using Raldalin.Infrastructure.Utilities;
    using Raldalin.Infrastructure.Utilities.DataBase;
    using Raldalin.Models.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    /// <summary>
    /// Overrides the BaseOrder import and query members for this ERP's table layout. The class
    /// declares no fields; everything an import needs lives in local variables, the ShopInfo
    /// settings and the db object passed to each call, so calls do not depend on each other through
    /// instance state.
    /// </summary>
    public class Order : BaseOrder
    {
        /// <summary>
        /// Turns member top-up logs into receipt vouchers. Returns the UIDs of the logs the caller
        /// may treat as handled, joined by commas. Logs that were already imported are listed too.
        /// A log that was rolled back, had no matching customer or threw is left out, so it can be
        /// sent again.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> logs, ShopInfo si)
        {
            // A null db is replaced with the soft database from DatabaseContext, so callers may
            // pass null; the duplicate check, the transaction and every insert below then run on
            // that same object.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int successCount = 0;
            // Collects one "UID," entry for each log the caller may treat as handled, and
            // StringHelper.LostStr is applied with a comma before return. For logs with UIDs 7
            // (new and committed), 8 (already imported) and 9 (no matching customer), this holds
            // "7,8," when the loop ends.
            string result = "";
            // Bill type code written into BillIndex and used by every lookup of these vouchers.
            // The duplicate check, the header insert and the billNumberId read-back all filter on
            // it, so changing it in one place and not the others would make the read-back find
            // nothing and every log fail.
            string billType = "4";
            // Logs are handled one at a time, each with its own try block and transaction, so a
            // failure in one log rolls back only that log's rows and the loop carries on with the
            // next.
            foreach (WebUserChargeLog log in logs)
            {
                // The try spans the duplicate check, the inserts and the commit. Any exception,
                // for example a null Description reaching the 200-character cut below, rolls back,
                // writes the message to the error log and leaves this UID out of the result, so
                // the log can be sent again.
                try
                {
                    // Counts failures of the receipt-line step for this log only; it is reset on
                    // every pass of the loop and folded into failed just before the commit
                    // decision.
                    int failCount = 0;
                    ((IQuery)db).AddInParam("billcode", ("gallelia_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString()));
                    ((IQuery)db).AddInParam("BillType", billType);
                    // Duplicate check on bill code plus bill type. The code is built from UserID,
                    // SerialNumber and UID; for example 12, "SN" and 7 give "gallelia_UC_12-SN_7".
                    // The same expression is rebuilt at each use below and must stay identical
                    // everywhere.
                    DataTable existing = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // A null table or zero rows means no voucher with this code and type exists
                    // yet, so the log is imported; otherwise the else branch at the bottom reports
                    // the UID straight away without writing anything.
                    if ((existing == null) || (existing.Rows.Count == 0))
                    {
                        // This flag alone decides between commit and rollback at the end of the
                        // block. Each failing step sets it, and later steps may still run, so
                        // their writes are discarded by the rollback rather than skipped.
                        bool failed = false;
                        // The transaction opens before the customer lookup.
                        db.BeginTransaction();
                        // Stays empty unless a customer is found; when set it feeds both btypeid
                        // and DealBTypeID of the header, because the insert statement reuses the
                        // same parameter for both columns.
                        string btypeId = "";
                        bool hasBtype = false;
                        // A top-up can only be booked against a known customer. If UserCode is
                        // empty or matches no customer, nothing is inserted and the UID is not
                        // reported.
                        if (ValidationHelper.IsNullOrEmpty(log.UserCode.ToString()))
                        {
                            hasBtype = false;
                        }
                        else
                        {
                            // The customer is looked up by the log's UserCode through the
                            // configuration object on the same db, so the read happens inside the
                            // transaction opened above.
                            BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, log.UserCode.ToString());
                            if (btype == null)
                            {
                                hasBtype = false;
                            }
                            else
                            {
                                hasBtype = true;
                                btypeId = btype.BtypeID;
                            }
                        }
                        // Only a matched customer leads to writes. When it is false the else
                        // branch at the bottom closes the already opened transaction by rolling it
                        // back, with nothing inserted.
                        if (hasBtype)
                        {
                            // The accounting period is read from configuration at import time
                            // through the same db, so it reflects the current setting rather than
                            // anything derived from the log's Createtime.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            // The remaining header ids come from the shop settings si and not from
                            // the log, so every top-up of one shop is booked with the same set of
                            // ids; only the customer changes per log.
                            string dtypeId = si.DtypeID;
                            string stypeId = si.StypeID;
                            string etypeId = si.EtypeID;
                            string ktypeId = si.KtypeID;
                            // Header insert for the voucher. Besides the bound parameters,
                            // alertday is fixed at 9999 and atypeid at an empty literal, and
                            // DealBTypeID reuses @btypeid so the dealing customer equals the
                            // customer. totalmoney and NTotalMoney both get BMoney while
                            // totalinmoney, totalqty and vipCZMoney are 0; draft is true, ifcheck
                            // is 'f', CID and rate are 1, and BillDate is Createtime as
                            // yyyy-MM-dd.
                            string sql = "INSERT INTO [BillIndex] \r\n                                                          ([btypeid],\r\n                                                          [etypeid],\r\n                                                          [ktypeid],\r\n                                                          [BillDate],\r\n                                                          [Billcode],\r\n                                                          [billtype],\r\n                                                          [totalmoney],\r\n                                                          [totalinmoney],\r\n                                                          [totalqty],\r\n                                                          [period],\r\n                                                          [Checke],\r\n                                                          [RedWord],\r\n                                                          [comment],\r\n                                                          [explain],\r\n                                                          [Tax],\r\n                                                          [OrderId],\r\n                                                          [waybillcode],\r\n                                                          [TEL],\r\n                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,rate,NTotalMoney,DealBTypeID\r\n                                                        ) \r\n                                                        VALUES \r\n                                                         (@btypeid,\r\n                                                          @etypeid,\r\n                                                          @ktypeid,\r\n                                                          @BillDate,\r\n                                                          @Billcode,\r\n                                                          @billtype,\r\n                                                          @totalmoney,\r\n                                                          @totalinmoney,\r\n                                                          @totalqty,\r\n                                                          @period,\r\n                                                          @Checke,\r\n                                                          @RedWord,\r\n                                                          @Comment,\r\n                                                          @explain,\r\n                                                          @Tax,\r\n                                                          @OrderId,\r\n                                                          @WayBillCode,\r\n                                                          @TEL,\r\n                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@rate,@NTotalMoney,@btypeid\r\n                                                        )";
                            ((IQuery)db).AddInParam("BillCode", ("gallelia_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString()));
                            ((IQuery)db).AddInParam("BillDate", log.Createtime.ToString("yyyy-MM-dd"));
                            ((IQuery)db).AddInParam("BillType", billType);
                            ((IQuery)db).AddInParam("Explain", log.Description.Length > 200 ? log.Description.Substring(0, 200) : log.Description);
                            ((IQuery)db).AddInParam("Comment", log.Description.Length > 200 ? log.Description.Substring(0, 200) : log.Description);
                            ((IQuery)db).AddInParam("BtypeId", btypeId);
                            ((IQuery)db).AddInParam("EtypeId", etypeId);
                            ((IQuery)db).AddInParam("Ktypeid", ktypeId);
                            ((IQuery)db).AddInParam("STypeID", stypeId);
                            ((IQuery)db).AddInParam("Checke", "00001");
                            ((IQuery)db).AddInParam("Period", period);
                            ((IQuery)db).AddInParam("RedWord", "0");
                            ((IQuery)db).AddInParam("DtypeId", dtypeId);
                            ((IQuery)db).AddInParam("draft", true);
                            ((IQuery)db).AddInParam("TEL", "");
                            ((IQuery)db).AddInParam("PackWay", "");
                            ((IQuery)db).AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            ((IQuery)db).AddInParam("OrderId", 0);
                            ((IQuery)db).AddInParam("waybillcode", "");
                            ((IQuery)db).AddInParam("totalmoney", log.BMoney);
                            ((IQuery)db).AddInParam("totalinmoney", 0);
                            ((IQuery)db).AddInParam("totalqty", 0);
                            ((IQuery)db).AddInParam("ifcheck", "f");
                            ((IQuery)db).AddInParam("ptypeid", "");
                            ((IQuery)db).AddInParam("ktypeid2", "");
                            ((IQuery)db).AddInParam("ktypeid3", "");
                            ((IQuery)db).AddInParam("vipCZMoney", 0);
                            ((IQuery)db).AddInParam("checkTime", DateTime.Now);
                            ((IQuery)db).AddInParam("IfAudit", "");
                            ((IQuery)db).AddInParam("Assessor", "");
                            ((IQuery)db).AddInParam("Audit_explain", ("gallelia_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString()));
                            ((IQuery)db).AddInParam("OtherInOutType", "-1");
                            ((IQuery)db).AddInParam("CID", 1);
                            ((IQuery)db).AddInParam("rate", 1);
                            ((IQuery)db).AddInParam("NTotalMoney", log.BMoney);
                            // Explain and Comment both receive Description cut to its first 200
                            // characters, so a 250-character description keeps characters 1 to
                            // 200, and Audit_explain repeats the bill code. A false return from
                            // ExecSQL sets failed and skips the read-back and the receipt line
                            // entirely.
                            if (!db.ExecSQL(sql))
                            {
                                failed = true;
                            }
                            else
                            {
                                // The header's billNumberId is what links the receipt line to this
                                // voucher, so it has to be read back after the insert by the same
                                // bill code and type.
                                string billNumberId = "";
                                ((IQuery)db).AddInParam("billcode", ("gallelia_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString()));
                                ((IQuery)db).AddInParam("BillType", billType);
                                // Because the duplicate check ran first, the newest row by
                                // billNumberId with this code and type is the header just inserted
                                // in this transaction.
                                DataTable billTable = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                // When the header cannot be found, failed is set but the code
                                // still goes on to the account lookup and the receipt insert with
                                // an empty billNumberId; the rollback at the end discards whatever
                                // that insert writes.
                                if ((billTable == null) || (billTable.Rows.Count == 0))
                                {
                                    failed = true;
                                }
                                else
                                {
                                    billNumberId = billTable.Rows[0]["billNumberId"].ToString();
                                }
                                string atypeId = "";
                                // The receiving account comes from the configured default account
                                // table; only the first row's nid is used, and further rows are
                                // ignored.
                                DataTable atypeTable = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                // Having no default account counts as a failure for this log,
                                // which through failCount rolls back the voucher header as well.
                                if ((atypeTable == null) || (atypeTable.Rows.Count == 0))
                                {
                                    failCount++;
                                }
                                else
                                {
                                    // The receipt line takes the header's billNumberId, the first
                                    // default account, and BMoney as both total and ntotal, so the
                                    // line amount always equals the header amount.
                                    atypeId = atypeTable.Rows[0]["nid"].ToString();
                                    ((IQuery)db).AddInParam("BillNumberId", billNumberId);
                                    ((IQuery)db).AddInParam("Comment", log.Description.Length > 200 ? log.Description.Substring(0, 200) : log.Description);
                                    ((IQuery)db).AddInParam("AtypeId", atypeId);
                                    ((IQuery)db).AddInParam("total", log.BMoney);
                                    ((IQuery)db).AddInParam("TeamNo", "");
                                    ((IQuery)db).AddInParam("TeamNO1", "");
                                    ((IQuery)db).AddInParam("Stypeid", stypeId);
                                    ((IQuery)db).AddInParam("ntotal", log.BMoney);
                                    ((IQuery)db).AddInParam("vipcardid", -1);
                                    // Receipt line insert: vipcardid is -1, the two TeamNo fields
                                    // are empty, Stypeid comes from the shop settings, and Comment
                                    // is the same 200-character cut of Description used on the
                                    // header. A false return counts one failure.
                                    if (!db.ExecSQL("insert into gatheringBill(\r\n                                                                BillNumberId,\r\n                                                                \r\n                                                                Comment,\r\n                                                                AtypeId,\r\n                                                                total,\r\n                                                                TeamNo,\r\n                                                                TeamNO1,\r\n                                                                Stypeid,\r\n                                                                ntotal,\r\n                                                                vipcardid \r\n                                                                )\r\n                                                                values(\r\n                                                                @BillNumberId,\r\n                                                               \r\n                                                                @Comment,\r\n                                                                @AtypeId,\r\n                                                                @total,\r\n                                                                @TeamNo,\r\n                                                                @TeamNO1,\r\n                                                                @Stypeid,\r\n                                                                @ntotal,\r\n                                                                @vipcardid \r\n                                                                )"))
                                    {
                                        failCount++;
                                    }
                                    else
                                    {
                                        // successCount rises only while no earlier failure was
                                        // counted for this log; it is not part of the string the
                                        // method returns.
                                        if (failCount <= 0)
                                        {
                                            successCount++;
                                        }
                                    }
                                }
                                // Folds the receipt-step failures into failed, so a missing
                                // default account or a failed line insert rolls back the header
                                // too and neither row survives.
                                if (failCount > 0)
                                {
                                    failed = true;
                                }
                            }
                            // Commit and the UID report happen together, so a UID appears in the
                            // result only when both its header and its receipt line are stored.
                            if (failed)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                result = result + log.UID.ToString() + ",";
                            }
                        }
                        else
                        {
                            // No customer: the transaction opened above holds no writes yet and is
                            // closed by rolling back. The UID is not reported, so the same log is
                            // offered again on a later run and imports once its customer exists.
                            db.RollbackTransaction();
                        }
                    }
                    else
                    {
                        // Already imported under this bill code and type: nothing is written, and
                        // the UID is still reported so the caller can stop resending the log.
                        result = result + log.UID.ToString() + ",";
                    }
                }
                catch (Exception exception)
                {
                    // Rolls back whatever part of this log's writes reached the database; only the
                    // exception message is logged, without the UID, and the loop continues with
                    // the next log.
                    db.RollbackTransaction();
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(exception.Message);
                    logger.WriteLog(LogType.Error);
                }
            }
            // The accumulated "UID," entries are passed through StringHelper.LostStr with a comma
            // before being returned to the caller.
            result = StringHelper.LostStr(result, ",");
            return result;
        }

        /// <summary>
        /// Imports returned orders as sales-return bills with one saleBackBill line per item.
        /// Returns the RIDs that were committed or already imported, comma separated, the same way
        /// the top-up import does.
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> orders, ShopInfo si)
        {
            // Same null-db fallback as the top-up import; every lookup, insert and transaction for
            // all returns then runs on this one object.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int successCount = 0;
            string result = "";
            // Bill type code for sales-return bills. The duplicate check, header insert and
            // read-back use it, and GetFinishTuiHuodanOrders later searches BillIndex with
            // BillType=45, so those values must stay the same.
            string billType = "45";
            // Each returned order gets its own try block and transaction, so one bad order is
            // rolled back alone and the loop moves on to the next.
            foreach (OrderInfo order in orders)
            {
                try
                {
                    // Counts failures within this order's lines: unknown products, failed line
                    // inserts and failed success records. It is reset for every order.
                    int failCount = 0;
                    ((IQuery)db).AddInParam("billcode", ("galleliaTH_" + order.OrderID + "_" + order.RID));
                    ((IQuery)db).AddInParam("BillType", billType);
                    // The bill code is the fixed return prefix, then OrderID, an underscore and
                    // RID, so the same order returned twice with different RIDs yields two
                    // separate bills; OrderID A1 and RID 3 give a code ending in A1_3. The same
                    // expression is rebuilt for the insert, the read-back, Audit_explain and the
                    // success record and must stay identical in all of them.
                    DataTable existing = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // A null table or no rows means a new return; otherwise the RID is reported as
                    // already handled without any writes.
                    if ((existing == null) || (existing.Rows.Count == 0))
                    {
                        bool failed = false;
                        // Opened before any lookup, so the period, customer, employee, Ktype and
                        // account reads as well as every write for this order share the
                        // transaction.
                        db.BeginTransaction();
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeId = si.DtypeID;
                        string stypeId = si.StypeID;
                        string btypeId = "";
                        // Unlike the top-up import, a return is never rejected for its customer:
                        // an empty MemberCode, or one with no matching record, falls back to the
                        // shop's default BtypeID.
                        if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                        {
                            btypeId = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                            if (btype == null)
                            {
                                btypeId = si.BtypeID;
                            }
                            else
                            {
                                btypeId = btype.BtypeID;
                            }
                        }
                        string etypeId = "";
                        // The handling employee follows the same rule: the order's Employee code
                        // when it matches a record, else the shop default EtypeID.
                        if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                        {
                            etypeId = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo employee = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                            if (employee == null)
                            {
                                etypeId = si.EtypeID;
                            }
                            else
                            {
                                etypeId = employee.EtypeID;
                            }
                        }
                        string ktypeId = "";
                        // A matched Ktype record supplies both ktypeId and stypeId, replacing the
                        // shop's StypeID; with no code or no match both stay at the shop defaults.
                        if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                        {
                            ktypeId = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                            if (ktype == null)
                            {
                                ktypeId = si.KtypeID;
                            }
                            else
                            {
                                ktypeId = ktype.KtypeID;
                                stypeId = ktype.StypeID;
                            }
                        }
                        // Must run after the Ktype lookup because it uses the possibly replaced
                        // stypeId. The result goes into ATypeID1 and is an empty string when
                        // BillAtype has no row for this bill type and Stype id.
                        string atypeId = this.GetAtypeid(db, stypeId, billType);
                        // One cargo id for the chosen Ktype, or "1" when none is set up; every
                        // line of this return is written with it.
                        string cargoId = this.GetCurrentCargoID(db, ktypeId);
                        ((IQuery)db).AddInParam("BillCode", ("galleliaTH_" + order.OrderID + "_" + order.RID));
                        ((IQuery)db).AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                        ((IQuery)db).AddInParam("BillType", billType);
                        // Explain holds the buyer memo cut to 200 characters. A null BuyerMemo
                        // makes Length throw, and the whole order ends in the catch with nothing
                        // committed.
                        string explain = order.BuyerMemo;
                        if (explain.Length > 200)
                        {
                            explain = explain.Substring(0, 200);
                        }
                        ((IQuery)db).AddInParam("Explain", explain);
                        // The comment starts with a fixed prefix and, for each shop flag equal to
                        // "1", appends a Chinese label, the field and a space, always in this
                        // order: payment method, order number, receiver, mobile, phone, address,
                        // delivery, freight, source shop, handler and waybill. With only payname
                        // and orderno set it reads prefix, payment label, PayName, space,
                        // order-number label, OrderID, space.
                        string comment = "gallelia:";
                        if (si.payname == "1")
                        {
                            comment = comment + "付款方式：" + order.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            comment = comment + "订单号：" + order.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment = comment + "收货人：" + order.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment = comment + "手机：" + order.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment = comment + "电话：" + order.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment = comment + "收货地址：" + order.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            // Delivery name and delivery time are joined with no separator between
                            // them; string.Concat over an object array turns a null part into an
                            // empty string instead of throwing.
                            comment = string.Concat(new object[] { comment, "配送方式：", order.DlyName, order.DeliveryTime, " " });
                        }
                        if (si.wuliufee == "1")
                        {
                            // DlyFee is placed into the text in its default string form, as
                            // produced by string.Concat, with no explicit format.
                            comment = string.Concat(new object[] { comment, "物流配送费：", order.DlyFee, " " });
                        }
                        if (si.whichshop == "1")
                        {
                            comment = comment + "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment = comment + "经手人：" + order.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment = comment + "运单号：" + order.TravelNo + " ";
                        }
                        // The comment always starts with "gallelia:", so it is never empty at this
                        // point.
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = string.Concat(new object[] { "网店销售订货单:给【", order.AddName, "】,【电话：", order.AddMobile, " ", order.AddTel, "】,配送方式：", order.DlyName, ",物流配送费：", order.DlyFee });
                        }
                        // The finished comment goes through SubOrderCommentLength with a limit of
                        // 250 before it becomes the header comment; each line later stores at most
                        // its first 200 characters of this same value.
                        comment = this.SubOrderCommentLength(comment, 250);
                        ((IQuery)db).AddInParam("Comment", comment);
                        ((IQuery)db).AddInParam("BtypeId", btypeId);
                        ((IQuery)db).AddInParam("EtypeId", etypeId);
                        ((IQuery)db).AddInParam("Ktypeid", ktypeId);
                        ((IQuery)db).AddInParam("STypeID", stypeId);
                        ((IQuery)db).AddInParam("Checke", "00001");
                        ((IQuery)db).AddInParam("Period", period);
                        ((IQuery)db).AddInParam("RedWord", "0");
                        ((IQuery)db).AddInParam("DtypeId", dtypeId);
                        ((IQuery)db).AddInParam("draft", true);
                        ((IQuery)db).AddInParam("TEL", order.DlyName);
                        ((IQuery)db).AddInParam("PackWay", "");
                        ((IQuery)db).AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        ((IQuery)db).AddInParam("OrderId", 0);
                        ((IQuery)db).AddInParam("waybillcode", order.TravelNo);
                        ((IQuery)db).AddInParam("totalinmoney", 0);
                        ((IQuery)db).AddInParam("totalmoney", order.FinalFee);
                        ((IQuery)db).AddInParam("totalqty", order.ItemsQty);
                        ((IQuery)db).AddInParam("ifcheck", "f");
                        ((IQuery)db).AddInParam("ptypeid", "");
                        ((IQuery)db).AddInParam("ktypeid2", "");
                        ((IQuery)db).AddInParam("ktypeid3", "");
                        ((IQuery)db).AddInParam("vipCZMoney", 0);
                        ((IQuery)db).AddInParam("checkTime", DateTime.Now);
                        ((IQuery)db).AddInParam("IfAudit", "");
                        ((IQuery)db).AddInParam("Assessor", "");
                        ((IQuery)db).AddInParam("Audit_explain", ("galleliaTH_" + order.OrderID + "_" + order.RID));
                        ((IQuery)db).AddInParam("OtherInOutType", "-1");
                        ((IQuery)db).AddInParam("CID", 1);
                        ((IQuery)db).AddInParam("DealBTypeID", btypeId);
                        ((IQuery)db).AddInParam("Ntotalmoney", order.FinalFee);
                        ((IQuery)db).AddInParam("ATypeID1", atypeId);
                        // Return header insert. alertday is fixed at 3 here and atypeid at an
                        // empty literal, while ATypeID1 carries the account from GetAtypeid. TEL
                        // receives DlyName, waybillcode TravelNo and DealBTypeID the same customer
                        // as btypeid. totalmoney, Ntotalmoney and totalqty start from FinalFee and
                        // ItemsQty and are overwritten from the line sums once every line
                        // succeeds.
                        string sql = "INSERT INTO [BillIndex] \r\n                                                          ([btypeid],\r\n                                                          [etypeid],\r\n                                                          [ktypeid],\r\n                                                          [BillDate],\r\n                                                          [Billcode],\r\n                                                          [billtype],\r\n                                                          [totalmoney],\r\n                                                          [totalinmoney],\r\n                                                          [totalqty],\r\n                                                          [period],\r\n                                                          [Checke],\r\n                                                          [RedWord],\r\n                                                          [comment],\r\n                                                          [explain],\r\n                                                          [Tax],\r\n                                                          [OrderId],\r\n                                                          [waybillcode],\r\n                                                          [TEL],\r\n                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1\r\n                                                        ) \r\n                                                        VALUES \r\n                                                         (@btypeid,\r\n                                                          @etypeid,\r\n                                                          @ktypeid,\r\n                                                          @BillDate,\r\n                                                          @Billcode,\r\n                                                          @billtype,\r\n                                                          @totalmoney,\r\n                                                          @totalinmoney,\r\n                                                          @totalqty,\r\n                                                          @period,\r\n                                                          @Checke,\r\n                                                          @RedWord,\r\n                                                          @Comment,\r\n                                                          @explain,\r\n                                                          @Tax,\r\n                                                          @OrderId,\r\n                                                          @WayBillCode,\r\n                                                          @TEL,\r\n                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,3,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@ATypeID1\r\n                                                        )";
                        // A failed header insert sets failed and skips the read-back and all
                        // lines, so the order is rolled back and its RID not reported.
                        if (!db.ExecSQL(sql))
                        {
                            failed = true;
                        }
                        else
                        {
                            string billNumberId = "";
                            ((IQuery)db).AddInParam("billcode", ("galleliaTH_" + order.OrderID + "_" + order.RID));
                            ((IQuery)db).AddInParam("BillType", billType);
                            // Newest billNumberId for this code and type; after the duplicate
                            // check that is the header inserted in this transaction, and every
                            // line row points at it.
                            DataTable billTable = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            // On a failed read-back failed is set, but the item loop below still
                            // runs with an empty billNumberId; everything it writes is rolled back
                            // together with the header.
                            if ((billTable == null) || (billTable.Rows.Count == 0))
                            {
                                failed = true;
                            }
                            else
                            {
                                billNumberId = billTable.Rows[0]["billNumberId"].ToString();
                            }
                            List<OrderItemInfo> items = order.OrderItems;
                            // A return with no items is rolled back and not reported.
                            if ((items == null) || (items.Count == 0))
                            {
                                failed = true;
                            }
                            else
                            {
                                // Running sums over the lines actually inserted: allTotal adds
                                // each line's tax-inclusive taxTotal and allQty adds its Qty. Two
                                // lines with taxTotal 113 and 50 give a header totalmoney of 163.
                                decimal allTotal = new decimal(0);
                                decimal allQty = new decimal(0);
                                foreach (OrderItemInfo item in items)
                                {
                                    string ptypeId = "";
                                    // Products are matched by the item's ProductNo. An unknown
                                    // code counts a failure and writes a not-success record for
                                    // this item alone, carrying its goods and product ids and the
                                    // order date as yyyy-MM-dd; the loop then goes on with the
                                    // next item.
                                    ProductInfo productInfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                    if (productInfo == null)
                                    {
                                        failCount++;
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey, ("商品编码为：" + item.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败"), order.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        ptypeId = productInfo.ProductID.ToString();
                                        // Base unit id of the product, or "0" when it has no
                                        // base-unit row; it is stored as UnitID on the line.
                                        string currentPtypeUnitID = this.GetCurrentPtypeUnitID(db, ptypeId);
                                        // Sale-unit row of the product, or null when no sale unit
                                        // is set up in PType_Units_Ext; that decides how the
                                        // quantity is converted below.
                                        DataTable currentPtypeMUnitID = this.GetCurrentPtypeMUnitID(db, ptypeId);
                                        string mUnitId = "0";
                                        string mQty = "1";
                                        string mUnitRate = "1";
                                        // Without a sale unit the line uses the base unit, rate 1
                                        // and the raw quantity. With one, MQty is Qty divided by
                                        // that unit's rate and formatted with two decimals: Qty 12
                                        // and rate 6 give "2.00", Qty 10 and rate 3 give "3.33". A
                                        // rate of 0 or one that does not parse throws, and the
                                        // whole return rolls back through the catch.
                                        if ((currentPtypeMUnitID == null) || (currentPtypeMUnitID.Rows.Count == 0))
                                        {
                                            mUnitId = currentPtypeUnitID;
                                            mQty = item.Qty.ToString();
                                            mUnitRate = "1";
                                        }
                                        else
                                        {
                                            // DataRow looks columns up by name case-insensitively,
                                            // so "unitsid" and "rate" find the UnitsId and Rate
                                            // columns selected by GetCurrentPtypeMUnitID.
                                            mUnitId = currentPtypeMUnitID.Rows[0]["unitsid"].ToString();
                                            mQty = (item.Qty / decimal.Parse(currentPtypeMUnitID.Rows[0]["rate"].ToString())).ToString("0.00");
                                            mUnitRate = currentPtypeMUnitID.Rows[0]["rate"].ToString();
                                        }
                                        ((IQuery)db).AddInParam("MUnitID", mUnitId);
                                        ((IQuery)db).AddInParam("MQty", mQty);
                                        ((IQuery)db).AddInParam("MUnitRate", mUnitRate);
                                        ((IQuery)db).AddInParam("billNumberID", billNumberId);
                                        ((IQuery)db).AddInParam("ptypeid", ptypeId);
                                        ((IQuery)db).AddInParam("qty", item.Qty);
                                        ((IQuery)db).AddInParam("discount", 1);
                                        ((IQuery)db).AddInParam("costprice", 0);
                                        ((IQuery)db).AddInParam("goodsno", 0);
                                        decimal taxPrice = new decimal(0);
                                        decimal taxTotal = new decimal(0);
                                        // The tax rate is a percent string. An empty, "0" or
                                        // "0.00" item tax falls back to the shop's importordertax
                                        // unless that is empty or "0"; a shop value of "0.00" is
                                        // taken over and then treated as zero by the next test.
                                        string tax = item.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(tax) || (tax == "0") || (tax == "0.00"))
                                        {
                                            if ((si.importordertax == "0") || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                tax = "0";
                                            }
                                            else
                                            {
                                                tax = si.importordertax;
                                            }
                                        }
                                        // Zero tax keeps prices unchanged and sets TaxMoney to 0.
                                        // Otherwise price and total are raised by the rate: Price
                                        // 50, Total 100 and tax "13" give taxPrice 56.5, taxTotal
                                        // 113 and TaxMoney and NTaxMoney 13. A tax string that is
                                        // not a number makes decimal.Parse throw and rolls the
                                        // order back.
                                        if (ValidationHelper.IsNullOrEmpty(tax) || ((tax == "0") || (tax == "0.00")))
                                        {
                                            taxPrice = item.Price;
                                            taxTotal = item.Total;
                                            ((IQuery)db).AddInParam("TaxMoney", 0);
                                            ((IQuery)db).AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            taxPrice = item.Price + ((item.Price * decimal.Parse(tax)) / new decimal(100));
                                            taxTotal = item.Total + ((item.Total * decimal.Parse(tax)) / new decimal(100));
                                            ((IQuery)db).AddInParam("TaxMoney", (item.Total * decimal.Parse(tax)) / new decimal(100));
                                            ((IQuery)db).AddInParam("NTaxMoney", (item.Total * decimal.Parse(tax)) / new decimal(100));
                                        }
                                        ((IQuery)db).AddInParam("total", item.Total);
                                        ((IQuery)db).AddInParam("DiscountPrice", item.Price);
                                        ((IQuery)db).AddInParam("SalePrice", item.Price);
                                        ((IQuery)db).AddInParam("NSalePrice", item.Price);
                                        ((IQuery)db).AddInParam("NSaleTotal", item.Total);
                                        ((IQuery)db).AddInParam("NDiscountPrice", item.Price);
                                        ((IQuery)db).AddInParam("NTotal", item.Total);
                                        ((IQuery)db).AddInParam("NTaxPrice", taxPrice);
                                        ((IQuery)db).AddInParam("NTaxTotal", taxTotal);
                                        ((IQuery)db).AddInParam("MSalePrice", item.Price);
                                        ((IQuery)db).AddInParam("MDiscountPrice", item.Price);
                                        ((IQuery)db).AddInParam("MTaxPrice", taxPrice);
                                        // Prices per sale unit: the rate times the base Price and
                                        // times taxPrice, so rate 6, Price 50 and taxPrice 56.5
                                        // give CurMSalePrice 300 and CurMTaxPrice 339. If the rate
                                        // fails to parse here, both are set to 0 instead of
                                        // failing the line.
                                        decimal curMSalePrice = new decimal(0);
                                        decimal curMTaxPrice = new decimal(0);
                                        try
                                        {
                                            curMSalePrice = decimal.Parse(mUnitRate) * item.Price;
                                            curMTaxPrice = decimal.Parse(mUnitRate) * taxPrice;
                                        }
                                        catch
                                        {
                                            curMSalePrice = new decimal(0);
                                            curMTaxPrice = new decimal(0);
                                        }
                                        ((IQuery)db).AddInParam("CurMSalePrice", curMSalePrice);
                                        ((IQuery)db).AddInParam("CurMDiscountPrice", curMSalePrice);
                                        ((IQuery)db).AddInParam("CurMTaxPrice", curMTaxPrice);
                                        ((IQuery)db).AddInParam("TaxPrice", taxPrice);
                                        ((IQuery)db).AddInParam("TaxTotal", taxTotal);
                                        ((IQuery)db).AddInParam("Comment", comment.Length > 200 ? comment.Substring(0, 200) : comment);
                                        ((IQuery)db).AddInParam("IsUnit2", 0);
                                        ((IQuery)db).AddInParam("InputCostPrice", 0);
                                        ((IQuery)db).AddInParam("GoodsOrder", -1);
                                        ((IQuery)db).AddInParam("GoodsCostPrice", -1);
                                        ((IQuery)db).AddInParam("GoodsCostTotal", 0);
                                        ((IQuery)db).AddInParam("SaleTotal", item.Total);
                                        ((IQuery)db).AddInParam("Tax", tax);
                                        ((IQuery)db).AddInParam("KTypeID", ktypeId);
                                        ((IQuery)db).AddInParam("Stypeid", stypeId);
                                        ((IQuery)db).AddInParam("OutFactoryDate", DateTime.Now);
                                        ((IQuery)db).AddInParam("ItemID", 0);
                                        ((IQuery)db).AddInParam("IsCombined", 0);
                                        ((IQuery)db).AddInParam("CargoID", cargoId);
                                        ((IQuery)db).AddInParam("UnitID", currentPtypeUnitID);
                                        // Return line insert. Discount is 1, costprice,
                                        // GoodsCostTotal and InputCostPrice are 0 and GoodsOrder
                                        // and GoodsCostPrice -1. SalePrice, DiscountPrice and the
                                        // N and M price columns take the item's Price, the tax
                                        // columns the figures computed above, and Comment the
                                        // header comment cut to 200 characters.
                                        sql = "insert into saleBackBill(\r\n                                                                billNumberID,\r\n                                                                ptypeid,\r\n                                                                qty,\r\n                                                                SalePrice,\r\n                                                                Discount,\r\n                                                                DiscountPrice,\r\n                                                                costprice,\r\n                                                                total,\r\n                                                                TaxPrice,\r\n                                                                TaxTotal,\r\n                                                                Comment,\r\n                                                                IsUnit2,\r\n                                                                InputCostPrice,\r\n                                                                GoodsOrder,\r\n                                                                GoodsCostPrice,\r\n                                                                GoodsCostTotal,\r\n                                                                SaleTotal,\r\n                                                                Tax,\r\n                                                                KTypeID,\r\n                                                                Stypeid,\r\nOutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate)\r\n                                                                values(\r\n                                                                @billNumberID,\r\n                                                                @ptypeid,\r\n                                                                @qty,\r\n                                                                @SalePrice,\r\n                                                                @Discount,\r\n                                                                @DiscountPrice,\r\n                                                                @costprice,\r\n                                                                @total,\r\n                                                                @TaxPrice,\r\n                                                                @TaxTotal,\r\n                                                                @Comment,\r\n                                                                @IsUnit2,\r\n                                                                @InputCostPrice,\r\n                                                                @GoodsOrder,\r\n                                                                @GoodsCostPrice,\r\n                                                                @GoodsCostTotal,\r\n                                                                @SaleTotal,\r\n                                                                @Tax,\r\n                                                                @KTypeID,\r\n                                                                @Stypeid,@OutFactoryDate,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate\r\n                                                                )";
                                        // A failed line insert counts a failure, but the loop
                                        // still tries the remaining items so their rows join the
                                        // same rollback.
                                        if (!db.ExecSQL(sql))
                                        {
                                            failCount++;
                                        }
                                        else
                                        {
                                            // Only lines whose insert succeeded are added to the
                                            // sums that later replace the header totals.
                                            allTotal += taxTotal;
                                            allQty += item.Qty;
                                            // Records this item as imported under the return's
                                            // bill code together with the RID, using the same db.
                                            // A false result counts a failure, so the order is
                                            // rolled back even though its lines were written.
                                            if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, ("galleliaTH_" + order.OrderID + "_" + order.RID), item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey, order.RID))
                                            {
                                                // successCount rises only while this order has no
                                                // failure so far; it does not enter the returned
                                                // string.
                                                if (failCount <= 0)
                                                {
                                                    successCount++;
                                                }
                                            }
                                            else
                                            {
                                                failCount++;
                                            }
                                        }
                                    }
                                }
                                // Any counted failure becomes failed and skips the header total
                                // update; only a fully successful order gets its totals rewritten.
                                if (failCount > 0)
                                {
                                    failed = true;
                                }
                                else
                                {
                                    ((IQuery)db).AddInParam("_alltotal", allTotal);
                                    ((IQuery)db).AddInParam("_allqty", allQty);
                                    ((IQuery)db).AddInParam("billNumberId", billNumberId);
                                    // Sets totalmoney and Ntotalmoney to the tax-inclusive line
                                    // sum and totalqty to the summed quantity; the return value of
                                    // this ExecSQL is not consulted before the commit.
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");
                                }
                            }
                        }
                        // Commit only when nothing failed, and only then is the RID reported.
                        // After a rollback the RID is left out, so the return can be sent again.
                        if (failed)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            result = result + order.RID + ",";
                        }
                    }
                    else
                    {
                        // Already imported under this code and type: reported without writing
                        // anything.
                        result = result + order.RID + ",";
                    }
                }
                catch (Exception exception)
                {
                    // Rolls back this return's writes and logs only the exception message; the RID
                    // is not reported.
                    db.RollbackTransaction();
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(exception.Message);
                    logger.WriteLog(LogType.Error);
                }
            }
            // Same LostStr step as the top-up import, applied to the accumulated "RID," entries.
            result = StringHelper.LostStr(result, ",");
            return result;
        }

        /// <summary>
        /// Returns the AtypeId set up in BillAtype for a bill type and Stype id, or an empty string
        /// when none is set. Callers pass the Stype id chosen after the Ktype lookup, so the
        /// account follows that choice. With no ORDER BY, top 1 picks no particular row when
        /// several match.
        /// </summary>
        public string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            ((IQuery)db).AddInParam("_stypeid", _stypeid);
            ((IQuery)db).AddInParam("billtype", billtype);
            DataTable table = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if ((table != null) && (table.Rows.Count != 0))
            {
                return table.Rows[0]["AtypeId"].ToString();
            }
            return "";
        }

        /// <summary>
        /// Imports sales orders and returns an XML status document rather than an id list. With
        /// softordertype "1" each order becomes an OrderIndex header with OrderBill lines; any
        /// other value hands the whole list to InsertOrderChuKuDan_ERP1, which writes BillIndex and
        /// SaleBill rows instead.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> orders, ShopInfo si, string source)
        {
            // A null db is replaced here, and that replaced object is what
            // InsertOrderChuKuDan_ERP1 receives at the end, since that method does no null check
            // of its own.
            if (db == null) db = DatabaseContext.GetSoftDB();
            // Only the exact string "1" selects the order-bill path; null or any other value falls
            // through to the sales-bill path.
            if (si.softordertype == "1")
            {
                string result = "";
                int successCount = 0;
                // The status document is one Orders root holding one Order element per order, with
                // OrderId and Status inserted as plain text through string.Format.
                string ordersFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string orderFormat = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder statusXml = new StringBuilder();
                // One bill type from GetVchType for the whole list; the duplicate check, the
                // insert and the read-back all filter on it and must agree.
                string billType = ECSyncFactory.GetConfig().GetVchType(si);
                // The list is replaced by whatever InterruptOrders returns before any order is
                // processed; only that list is imported and reported.
                orders = this.InterruptOrders(orders);
                foreach (OrderInfo order in orders)
                {
                    // Orders of type "rede" go to InsertOrderZengSongDan_ERP, and its returned
                    // string is appended inside the Orders element as it is; none of the steps
                    // below, nor the status append at the end, run for them.
                    if (order.OrderType.ToString() == "rede")
                    {
                        statusXml.Append(this.InsertOrderZengSongDan_ERP(db, order, si, source));
                    }
                    else
                    {
                        // Status starts at "1" and stays so for a committed or already imported
                        // order. "5" is set when the header insert or read-back fails or an
                        // exception is caught, "6" when the order has no items and "2" when any
                        // item fails. A later assignment wins, so a failed read-back followed by
                        // an empty item list ends as "6".
                        string status = "1";
                        try
                        {
                            // Per-order count of item failures: unknown products, failed line
                            // inserts and failed success records; reset for every order.
                            int failCount = 0;
                            ((IQuery)db).AddInParam("billcode", (source + order.OrderID));
                            ((IQuery)db).AddInParam("BillType", billType);
                            // Duplicate check against OrderIndex on source plus OrderID with no
                            // separator: source "TB" and OrderID "1001" give "TB1001". An existing
                            // row leaves the status at "1" and writes nothing.
                            DataTable existing = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            if ((existing == null) || (existing.Rows.Count == 0))
                            {
                                bool failed = false;
                                // Opened before the period, customer, employee and Ktype lookups,
                                // so they and every write for this order share one transaction.
                                db.BeginTransaction();
                                string period = ECSyncFactory.GetConfig().GetPeriod(db);
                                string dtypeId = si.DtypeID;
                                string stypeId = si.StypeID;
                                string btypeId = "";
                                // The customer falls back to the shop's BtypeID when MemberCode is
                                // empty or unknown, so no order is rejected for its customer.
                                if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                                {
                                    btypeId = si.BtypeID;
                                }
                                else
                                {
                                    BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                                    if (btype == null)
                                    {
                                        btypeId = si.BtypeID;
                                    }
                                    else
                                    {
                                        btypeId = btype.BtypeID;
                                    }
                                }
                                string etypeId = "";
                                if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                                {
                                    etypeId = si.EtypeID;
                                }
                                else
                                {
                                    // The employee is looked up by the order's Employee code; with
                                    // no code or no match the shop default EtypeID is used.
                                    EmployeeInfo employee = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                                    if (employee == null)
                                    {
                                        etypeId = si.EtypeID;
                                    }
                                    else
                                    {
                                        etypeId = employee.EtypeID;
                                    }
                                }
                                string ktypeId = "";
                                if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                                {
                                    ktypeId = si.KtypeID;
                                }
                                else
                                {
                                    // A matched Ktype replaces both ktypeId and the shop's
                                    // StypeID, and every line later carries the same pair as the
                                    // header.
                                    KtypeInfo ktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                                    if (ktype == null)
                                    {
                                        ktypeId = si.KtypeID;
                                    }
                                    else
                                    {
                                        ktypeId = ktype.KtypeID;
                                        stypeId = ktype.StypeID;
                                    }
                                }
                                // One cargo id for all lines, from a CargoType row of the chosen
                                // Ktype or "1". Order bills take no account id, so GetAtypeid is
                                // not called on this path.
                                string cargoId = this.GetCurrentCargoID(db, ktypeId);
                                ((IQuery)db).AddInParam("BillCode", (source + order.OrderID));
                                ((IQuery)db).AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                                ((IQuery)db).AddInParam("BillType", billType);
                                // The buyer memo is cut to 150 characters here, tighter than the
                                // 200 used for returns; a null BuyerMemo throws and ends in the
                                // catch with status "5".
                                string explain = order.BuyerMemo;
                                if (explain.Length > 150)
                                {
                                    explain = explain.Substring(0, 150);
                                }
                                ((IQuery)db).AddInParam("Explain", explain);
                                // Same flag-driven comment as the return import, with the same
                                // fixed label order and payment method first.
                                string comment = "gallelia:";
                                if (si.payname == "1")
                                {
                                    comment = comment + "付款方式：" + order.PayName + " ";
                                }
                                if (si.orderno == "1")
                                {
                                    comment = comment + "订单号：" + order.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    comment = comment + "收货人：" + order.AddName + " ";
                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    comment = comment + "手机：" + order.AddMobile + " ";
                                }
                                if (si.shouhuorentel == "1")
                                {
                                    comment = comment + "电话：" + order.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    comment = comment + "收货地址：" + order.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    comment = string.Concat(new object[] { comment, "配送方式：", order.DlyName, order.DeliveryTime, " " });
                                }
                                if (si.wuliufee == "1")
                                {
                                    comment = string.Concat(new object[] { comment, "物流配送费：", order.DlyFee, " " });
                                }
                                if (si.whichshop == "1")
                                {
                                    comment = comment + "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    comment = comment + "经手人：" + order.Employee + " ";
                                }
                                if (si.yundanhao == "1")
                                {
                                    comment = comment + "运单号：" + order.TravelNo + " ";
                                }
                                if (ValidationHelper.IsNullOrEmpty(comment))
                                {
                                    comment = string.Concat(new object[] { "网店销售订货单:给【", order.AddName, "】,【电话：", order.AddMobile, " ", order.AddTel, "】,配送方式：", order.DlyName, ",物流配送费：", order.DlyFee });
                                }
                                // The 250 limit is applied before the points-redemption check, so
                                // when the buyer memo contains that text the tag "【积分换购】" is added
                                // after the limit and the stored comment can be longer by the
                                // tag's length.
                                comment = this.SubOrderCommentLength(comment, 250);
                                if (order.BuyerMemo.Contains("积分换购"))
                                {
                                    comment += "【积分换购】";
                                }
                                ((IQuery)db).AddInParam("Comment", comment);
                                ((IQuery)db).AddInParam("BtypeId", btypeId);
                                ((IQuery)db).AddInParam("EtypeId", etypeId);
                                ((IQuery)db).AddInParam("Ktypeid", ktypeId);
                                ((IQuery)db).AddInParam("STypeID", stypeId);
                                ((IQuery)db).AddInParam("Checked", "0");
                                ((IQuery)db).AddInParam("Period", period);
                                ((IQuery)db).AddInParam("RedWord", "0");
                                ((IQuery)db).AddInParam("DtypeId", dtypeId);
                                ((IQuery)db).AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                ((IQuery)db).AddInParam("TEL", order.DlyName);
                                ((IQuery)db).AddInParam("Checke", etypeId);
                                ((IQuery)db).AddInParam("PackWay", "");
                                ((IQuery)db).AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                ((IQuery)db).AddInParam("BillStatus", 0);
                                ((IQuery)db).AddInParam("GoodsNumber", "");
                                ((IQuery)db).AddInParam("etypeid2", "");
                                ((IQuery)db).AddInParam("WayMode", "");
                                ((IQuery)db).AddInParam("WayBillCode", order.TravelNo);
                                ((IQuery)db).AddInParam("TotalMoney", order.FinalFee);
                                ((IQuery)db).AddInParam("TotalQty", order.ItemsQty);
                                ((IQuery)db).AddInParam("CustomerTotal", 0);
                                ((IQuery)db).AddInParam("CID", 1);
                                ((IQuery)db).AddInParam("DealBTypeID", btypeId);
                                ((IQuery)db).AddInParam("Ntotalmoney", order.FinalFee);
                                // Order header insert. Checked is "0", Checke takes the employee
                                // id, ReachDate is today's date and BillStatus 0. TotalMoney,
                                // Ntotalmoney and TotalQty start from FinalFee and ItemsQty until
                                // the line sums replace them; CustomerTotal is 0, CID 1 and
                                // DealBTypeID the same customer as btypeid.
                                string sql = "INSERT INTO [OrderIndex] \r\n                                                          ([btypeid],\r\n                                                          [etypeid],\r\n                                                          [ktypeid],\r\n                                                          [BillDate],\r\n                                                          [Billcode],\r\n                                                          [billtype],\r\n                                                          [totalmoney],\r\n                                                          [totalqty],\r\n                                                          [period],\r\n                                                          [checked],\r\n                                                          [redWord],\r\n                                                          [comment],\r\n                                                          [explain],\r\n                                                          [reachDate],\r\n                                                          [Checke],\r\n                                                          [Tax],\r\n                                                          [BillStatus],\r\n                                                          [etypeid2],\r\n                                                          [WayMode],\r\n                                                          [WayBillCode],\r\n                                                          [GoodsNumber],\r\n                                                          [PackWay],\r\n                                                          [TEL],\r\n                                                          [DtypeId],\r\n                                                          STypeID,\r\n                                                          CustomerTotal,CID,DealBTypeID,Ntotalmoney\r\n                                                        ) \r\n                                                        VALUES \r\n                                                         (@btypeid,\r\n                                                          @etypeid,\r\n                                                          @ktypeid,\r\n                                                          @BillDate,\r\n                                                          @Billcode,\r\n                                                          @billtype,\r\n                                                          @totalmoney,\r\n                                                          @totalqty,\r\n                                                          @period,\r\n                                                          @checked,\r\n                                                          @redWord,\r\n                                                          @comment,\r\n                                                          @explain,\r\n                                                          @ReachDate,\r\n                                                          @Checke,\r\n                                                          @Tax,\r\n                                                          @BillStatus,\r\n                                                          @etypeid2,\r\n                                                          @WayMode,\r\n                                                          @WayBillCode,\r\n                                                          @GoodsNumber,\r\n                                                          @PackWay,\r\n                                                          @TEL,\r\n                                                          @DtypeId,\r\n                                                          @STypeID,\r\n                                                          @CustomerTotal,@CID,@DealBTypeID,@Ntotalmoney\r\n                                                        )";
                                // A failed header insert sets status "5" and skips the read-back
                                // and every line, so the order is rolled back.
                                if (!db.ExecSQL(sql))
                                {
                                    status = "5";
                                    failed = true;
                                }
                                else
                                {
                                    string billNumberId = "";
                                    ((IQuery)db).AddInParam("billcode", (source + order.OrderID));
                                    ((IQuery)db).AddInParam("BillType", billType);
                                    // Reads back the newest billNumberId for this code and type;
                                    // after the duplicate check that is the header inserted in
                                    // this transaction.
                                    DataTable billTable = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    // Status becomes "5" but the items are still processed with an
                                    // empty billNumberId; the rollback at the end discards those
                                    // rows.
                                    if ((billTable == null) || (billTable.Rows.Count == 0))
                                    {
                                        failed = true;
                                        status = "5";
                                    }
                                    else
                                    {
                                        billNumberId = billTable.Rows[0]["billNumberId"].ToString();
                                    }
                                    List<OrderItemInfo> items = order.OrderItems;
                                    // An order with no items is marked "6" and rolled back,
                                    // because an order bill header without lines is never
                                    // committed.
                                    if ((items == null) || (items.Count == 0))
                                    {
                                        failed = true;
                                        status = "6";
                                    }
                                    else
                                    {
                                        decimal allTotal = new decimal(0);
                                        decimal allQty = new decimal(0);
                                        // Collects unknown product codes joined by commas with no
                                        // leading comma: "P1", then "P1,P2". One not-success
                                        // record is written for the whole order after the loop,
                                        // unlike the per-item records of the return import.
                                        string missingProductNos = "";
                                        foreach (OrderItemInfo item in items)
                                        {
                                            string ptypeId = "";
                                            // Products are matched by the item's ProductNo; an
                                            // unknown code counts a failure and the remaining
                                            // items are still tried.
                                            ProductInfo productInfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                            if (productInfo == null)
                                            {
                                                failCount++;
                                                missingProductNos = missingProductNos + ((missingProductNos.Trim().Length == 0) ? item.Goods.ProductNo : ("," + item.Goods.ProductNo));
                                            }
                                            else
                                            {
                                                ptypeId = productInfo.ProductID.ToString();
                                                string currentPtypeUnitID = this.GetCurrentPtypeUnitID(db, ptypeId);
                                                DataTable currentPtypeMUnitID = this.GetCurrentPtypeMUnitID(db, ptypeId);
                                                string mUnitId = "0";
                                                string mQty = "1";
                                                string mUnitRate = "1";
                                                // Same sale-unit conversion as the return import:
                                                // without a sale unit MQty is the raw quantity at
                                                // rate 1, otherwise Qty divided by the rate with two
                                                // decimals, so Qty 12 at rate 6 is "2.00". A zero
                                                // rate throws and the order ends with status "5".
                                                if ((currentPtypeMUnitID == null) || (currentPtypeMUnitID.Rows.Count == 0))
                                                {
                                                    mUnitId = currentPtypeUnitID;
                                                    mQty = item.Qty.ToString();
                                                    mUnitRate = "1";
                                                }
                                                else
                                                {
                                                    mUnitId = currentPtypeMUnitID.Rows[0]["unitsid"].ToString();
                                                    mQty = (item.Qty / decimal.Parse(currentPtypeMUnitID.Rows[0]["rate"].ToString())).ToString("0.00");
                                                    mUnitRate = currentPtypeMUnitID.Rows[0]["rate"].ToString();
                                                }
                                                ((IQuery)db).AddInParam("MUnitID", mUnitId);
                                                ((IQuery)db).AddInParam("MQty", mQty);
                                                ((IQuery)db).AddInParam("MUnitRate", mUnitRate);
                                                ((IQuery)db).AddInParam("billNumberID", billNumberId);
                                                ((IQuery)db).AddInParam("ptypeid", ptypeId);
                                                ((IQuery)db).AddInParam("qty", item.Qty);
                                                ((IQuery)db).AddInParam("price", item.Price);
                                                ((IQuery)db).AddInParam("ReachQty", 0);
                                                ((IQuery)db).AddInParam("Comment", ((item.ItemMemo != null) && (item.ItemMemo.Length > 100)) ? item.ItemMemo.Substring(0, 100) : ((item.ItemMemo == null) ? "" : item.ItemMemo));
                                                ((IQuery)db).AddInParam("Checked", 0);
                                                ((IQuery)db).AddInParam("TeamNO1", "");
                                                ((IQuery)db).AddInParam("PassQty", 0);
                                                ((IQuery)db).AddInParam("IsUnit2", 0);
                                                ((IQuery)db).AddInParam("Discount", 1);
                                                // The line Comment was set from ItemMemo cut to its
                                                // first 100 characters, with a null memo giving an
                                                // empty string; the header comment is not repeated
                                                // on order lines.
                                                decimal taxPrice = new decimal(0);
                                                decimal taxTotal = new decimal(0);
                                                string tax = item.Tax;
                                                // Tax resolution as in the return import: an empty,
                                                // "0" or "0.00" item tax takes the shop's
                                                // importordertax unless that is empty or "0".
                                                if (ValidationHelper.IsNullOrEmpty(tax) || (tax == "0") || (tax == "0.00"))
                                                {
                                                    if ((si.importordertax == "0") || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                    {
                                                        tax = "0";
                                                    }
                                                    else
                                                    {
                                                        tax = si.importordertax;
                                                    }
                                                }
                                                // A non-zero rate raises price and total by that
                                                // percent: Price 20, Total 40 and tax "10" give
                                                // taxPrice 22, taxTotal 44 and TaxMoney and
                                                // NTaxMoney 4. Zero tax keeps both unchanged with
                                                // TaxMoney 0.
                                                if (ValidationHelper.IsNullOrEmpty(tax) || ((tax == "0") || (tax == "0.00")))
                                                {
                                                    taxPrice = item.Price;
                                                    taxTotal = item.Total;
                                                    ((IQuery)db).AddInParam("TaxMoney", 0);
                                                    ((IQuery)db).AddInParam("NTaxMoney", 0);
                                                }
                                                else
                                                {
                                                    taxPrice = item.Price + ((item.Price * decimal.Parse(tax)) / new decimal(100));
                                                    taxTotal = item.Total + ((item.Total * decimal.Parse(tax)) / new decimal(100));
                                                    ((IQuery)db).AddInParam("TaxMoney", (item.Total * decimal.Parse(tax)) / new decimal(100));
                                                    ((IQuery)db).AddInParam("NTaxMoney", (item.Total * decimal.Parse(tax)) / new decimal(100));
                                                }
                                                ((IQuery)db).AddInParam("total", item.Total);
                                                ((IQuery)db).AddInParam("DiscountPrice", item.Price);
                                                ((IQuery)db).AddInParam("SalePrice", item.Price);
                                                ((IQuery)db).AddInParam("NSalePrice", item.Price);
                                                ((IQuery)db).AddInParam("NSaleTotal", item.Total);
                                                ((IQuery)db).AddInParam("NDiscountPrice", item.Price);
                                                ((IQuery)db).AddInParam("NTotal", item.Total);
                                                ((IQuery)db).AddInParam("NTaxPrice", taxPrice);
                                                ((IQuery)db).AddInParam("NTaxTotal", taxTotal);
                                                ((IQuery)db).AddInParam("MSalePrice", item.Price);
                                                ((IQuery)db).AddInParam("MDiscountPrice", item.Price);
                                                ((IQuery)db).AddInParam("MTaxPrice", taxPrice);
                                                // Unit-rate prices: rate 6 with Price 20 and
                                                // taxPrice 22 give CurMSalePrice 120 and
                                                // CurMTaxPrice 132; a parse failure of the rate sets
                                                // both to 0.
                                                decimal curMSalePrice = new decimal(0);
                                                decimal curMTaxPrice = new decimal(0);
                                                try
                                                {
                                                    curMSalePrice = decimal.Parse(mUnitRate) * item.Price;
                                                    curMTaxPrice = decimal.Parse(mUnitRate) * taxPrice;
                                                }
                                                catch
                                                {
                                                    curMSalePrice = new decimal(0);
                                                    curMTaxPrice = new decimal(0);
                                                }
                                                ((IQuery)db).AddInParam("CurMSalePrice", curMSalePrice);
                                                ((IQuery)db).AddInParam("CurMDiscountPrice", curMSalePrice);
                                                ((IQuery)db).AddInParam("CurMTaxPrice", curMTaxPrice);
                                                ((IQuery)db).AddInParam("TaxPrice", taxPrice);
                                                ((IQuery)db).AddInParam("TaxTotal", taxTotal);
                                                ((IQuery)db).AddInParam("SaleTotal", item.Total);
                                                ((IQuery)db).AddInParam("Tax", tax);
                                                ((IQuery)db).AddInParam("KTypeID", ktypeId);
                                                ((IQuery)db).AddInParam("Stypeid", stypeId);
                                                ((IQuery)db).AddInParam("FromBillNumberID", 0);
                                                ((IQuery)db).AddInParam("FromBillID", 0);
                                                ((IQuery)db).AddInParam("ReachTotal", 0);
                                                ((IQuery)db).AddInParam("ReachTaxTotal", 0);
                                                ((IQuery)db).AddInParam("RequestBillNumberID", 0);
                                                ((IQuery)db).AddInParam("RequestBillID", 0);
                                                ((IQuery)db).AddInParam("ItemID", 0);
                                                ((IQuery)db).AddInParam("IsCombined", 0);
                                                ((IQuery)db).AddInParam("CargoID", cargoId);
                                                ((IQuery)db).AddInParam("UnitID", currentPtypeUnitID);
                                                // Order line insert. price, DiscountPrice, SalePrice
                                                // and the N and M price columns take the item's
                                                // Price; ReachQty, PassQty, Checked, the Reach
                                                // totals and the From and Request bill ids are 0,
                                                // and Discount is 1.
                                                sql = "insert into OrderBill(\r\n                                                                billNumberID,\r\n                                                                ptypeid,\r\n                                                                qty,\r\n                                                                price,\r\n                                                                total,\r\n                                                                ReachQty,\r\n                                                                Comment,\r\n                                                                Checked,\r\n                                                                TeamNO1,\r\n                                                                PassQty,\r\n                                                                IsUnit2,\r\n                                                                Discount,\r\n                                                                DiscountPrice,\r\n                                                                TaxPrice,\r\n                                                                TaxTotal,\r\n                                                                SaleTotal,\r\n                                                                Tax,\r\n                                                                KTypeID,\r\n                                                                Stypeid,\r\n                                                                FromBillNumberID,\r\n                                                                FromBillID,\r\n                                                                ReachTotal,\r\n                                                                ReachTaxTotal,\r\n                                                                RequestBillNumberID,\r\n                                                                RequestBillID,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate\r\n                                                                )\r\n                                                                values(\r\n                                                                @billNumberID,\r\n                                                                @ptypeid,\r\n                                                                @qty,\r\n                                                                @price,\r\n                                                                @total,\r\n                                                                @ReachQty,\r\n                                                                @Comment,\r\n                                                                @Checked,\r\n                                                                @TeamNO1,\r\n                                                                @PassQty,\r\n                                                                @IsUnit2,\r\n                                                                @Discount,\r\n                                                                @DiscountPrice,\r\n                                                                @TaxPrice,\r\n                                                                @TaxTotal,\r\n                                                                @SaleTotal,\r\n                                                                @Tax,\r\n                                                                @KTypeID,\r\n                                                                @Stypeid,\r\n                                                                @FromBillNumberID,\r\n                                                                @FromBillID,\r\n                                                                @ReachTotal,\r\n                                                                @ReachTaxTotal,\r\n                                                                @RequestBillNumberID,\r\n                                                                @RequestBillID,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate\r\n                                                                )";
                                                // A failed line insert counts a failure; the
                                                // remaining items are still tried and rolled back
                                                // with it.
                                                if (!db.ExecSQL(sql))
                                                {
                                                    failCount++;
                                                }
                                                else
                                                {
                                                    // Only successfully inserted lines feed the
                                                    // tax-inclusive total and quantity that later
                                                    // overwrite the header.
                                                    allTotal += taxTotal;
                                                    allQty += item.Qty;
                                                    // Records the item under the order's bill code
                                                    // through the same db; a false result counts as a
                                                    // failure and rolls the order back.
                                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db, (source + order.OrderID), item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey))
                                                    {
                                                        if (failCount <= 0)
                                                        {
                                                            successCount++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        failCount++;
                                                    }
                                                }
                                            }
                                        }
                                        // Any item failure sets status "2" and rolls the order
                                        // back. When unknown products were among the causes, one
                                        // not-success record lists their codes, with empty goods
                                        // and product ids and CreateTime in its default string
                                        // form rather than yyyy-MM-dd.
                                        if (failCount > 0)
                                        {
                                            failed = true;
                                            status = "2";
                                            if (missingProductNos.Trim().Length > 0)
                                            {
                                                new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, ("商品编码为：" + missingProductNos + "的商品在管家婆软件里不存在"), order.CreateTime.ToString());
                                            }
                                        }
                                        else
                                        {
                                            ((IQuery)db).AddInParam("_alltotal", allTotal);
                                            ((IQuery)db).AddInParam("_allqty", allQty);
                                            ((IQuery)db).AddInParam("billNumberId", billNumberId);
                                            // Overwrites TotalMoney and Ntotalmoney with the
                                            // tax-inclusive line sum and totalqty with the summed
                                            // quantity; its return value is not consulted before
                                            // the commit.
                                            db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");
                                        }
                                    }
                                }
                                // Commit only when nothing failed; the status set above is what
                                // the caller receives in either case.
                                if (failed)
                                {
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    db.CommitTransaction();
                                }
                                result = result + order.OrderID + ",";
                            }
                            else
                            {
                                result = result + order.OrderID + ",";
                            }
                        }
                        catch (Exception exception)
                        {
                            // Exceptions, such as a null BuyerMemo, an unparsable tax or a zero
                            // unit rate, roll back the order, log the message and set status "5".
                            db.RollbackTransaction();
                            ILog logger = LogHelper.GetLogger();
                            logger.Content.AppendNewLine(exception.Message);
                            logger.WriteLog(LogType.Error);
                            status = "5";
                        }
                        // Placed after the try and catch, so every order that is not "rede" gets
                        // exactly one status entry, whether committed, already imported, failed or
                        // thrown.
                        statusXml.AppendFormat(orderFormat, order.OrderID, status);
                    }
                }
                // Wraps the collected Order entries in the XML declaration and the Orders root;
                // with no entries the root is empty.
                return string.Format(ordersFormat, statusXml.ToString());
            }
            // Any softordertype other than "1" imports the same list, with the same source, as
            // sales bills.
            return this.InsertOrderChuKuDan_ERP1(db, orders, si, source);
        }

        /// <summary>
        /// Base unit id: the PType_Units_Ext row whose UnitsId equals the product's baseUnitId.
        /// Returns the first row's UnitsId as a string, or "0" when the product has no such row.
        /// </summary>
        private string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            ((IQuery)db).AddInParam("ptypeid", ptypeid);
            DataTable table = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if ((table != null) && (table.Rows.Count != 0))
            {
                return table.Rows[0]["UnitsId"].ToString();
            }
            return "0";
        }

        /// <summary>
        /// Sale unit: the PType_Units_Ext row whose UnitsId equals the product's SaleUnitId.
        /// Returns the whole table so callers can read both UnitsId and Rate, and null rather than
        /// an empty table when nothing matches, which callers treat as having no sale unit.
        /// </summary>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            ((IQuery)db).AddInParam("ptypeid", ptypeid);
            DataTable table = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
            if ((table != null) && (table.Rows.Count != 0))
            {
                return table;
            }
            return null;
        }

        /// <summary>
        /// Imports orders as sales bills, a BillIndex header with one SaleBill line per item, using
        /// the same XML status codes as ImportOrder. When both key and secret of si equal one fixed
        /// literal pair, a second mode applies: no InterruptOrders, duplicates found through
        /// EC_OrderID_ECWeb, a comment built from the buyer memo alone, and prices treated as
        /// tax-inclusive. db is used exactly as passed in.
        /// </summary>
        protected string InsertOrderChuKuDan_ERP1(IDataBase db, List<OrderInfo> orders, ShopInfo si, string source)
        {
            int successCount = 0;
            string result = "";
            string ordersFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string orderFormat = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder statusXml = new StringBuilder();
            // One bill type for every order, used by the duplicate check and the header insert;
            // the read-back further down filters on bill code only.
            string billType = ECSyncFactory.GetConfig().GetVchType(si);
            // InterruptOrders runs unless both key and secret equal the literal pair; in that mode
            // the list is imported exactly as passed in.
            if ((si.AppKey != "YOUR_APP_KEY") || (si.AppSecret != "YOUR_APP_SECRET"))
            {
                orders = this.InterruptOrders(orders);
            }
            foreach (OrderInfo order in orders)
            {
                if (order.OrderType.ToString() == "rede")
                {
                    statusXml.Append(this.InsertOrderZengSongDan_ERP(db, order, si, source));
                }
                else
                {
                    // Status follows the same rules as in ImportOrder: "1" by default, "5" for
                    // header insert, read-back or exception failures, "6" for no items, "2" for
                    // item failures, with the later assignment winning.
                    string status = "1";
                    try
                    {
                        int failCount = 0;
                        ((IQuery)db).AddInParam("billcode", source + order.OrderID);
                        ((IQuery)db).AddInParam("BillType", billType);
                        // In literal mode duplicates are found through EC_OrderID_ECWeb, which is
                        // filled with source plus OrderID on insert; otherwise through BillCode.
                        // Both queries also match BillType, and the new DataTable is replaced by
                        // the query result either way.
                        DataTable existing = new DataTable();
                        if ((si.AppKey == "YOUR_APP_KEY") && (si.AppSecret == "YOUR_APP_SECRET"))
                        {
                            existing = db.GetDataTable("select billcode from BillIndex where EC_OrderID_ECWeb=@billcode and BillType=@BillType");
                        }
                        else
                        {
                            existing = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                        }
                        if ((existing == null) || (existing.Rows.Count == 0))
                        {
                            bool failed = false;
                            // Opened before the lookups so the period, customer, employee, Ktype,
                            // account and cargo reads share the order's transaction with its
                            // writes.
                            db.BeginTransaction();
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeId = si.DtypeID;
                            string stypeId = si.StypeID;
                            string btypeId = "";
                            // The customer falls back to the shop's BtypeID when MemberCode is
                            // empty or unknown, so orders are never rejected for their customer.
                            if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                            {
                                btypeId = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                                if (btype == null)
                                {
                                    btypeId = si.BtypeID;
                                }
                                else
                                {
                                    btypeId = btype.BtypeID;
                                }
                            }
                            string etypeId = "";
                            // The employee is the order's Employee when it matches a record, else
                            // the shop's EtypeID; it is written both as etypeid and as Checke.
                            if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                            {
                                etypeId = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo employee = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                                if (employee == null)
                                {
                                    etypeId = si.EtypeID;
                                }
                                else
                                {
                                    etypeId = employee.EtypeID;
                                }
                            }
                            string ktypeId = "";
                            if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                            {
                                ktypeId = si.KtypeID;
                            }
                            else
                            {
                                // A matched Ktype replaces both ktypeId and the shop's StypeID;
                                // with no code or no match the shop defaults stay.
                                KtypeInfo ktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                                if (ktype == null)
                                {
                                    ktypeId = si.KtypeID;
                                }
                                else
                                {
                                    ktypeId = ktype.KtypeID;
                                    stypeId = ktype.StypeID;
                                }
                            }
                            // Looked up after the Ktype match so the account follows the replaced
                            // stypeId; it is bound as atypeid but stored in the ATypeID1 column,
                            // while the atypeid column gets an empty literal.
                            string atypeId = this.GetAtypeid(db, stypeId, billType);
                            string cargoId = this.GetCurrentCargoID(db, ktypeId);
                            ((IQuery)db).AddInParam("BillCode", source + order.OrderID);
                            ((IQuery)db).AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                            ((IQuery)db).AddInParam("BillType", billType);
                            // The 150-character memo becomes the explain text outside literal mode
                            // and the comment body inside it; a null BuyerMemo throws and ends
                            // with status "5".
                            string explain = order.BuyerMemo;
                            if (explain.Length > 150)
                            {
                                explain = explain.Substring(0, 150);
                            }
                            // Same flag-driven comment as ImportOrder, except that payment method
                            // is appended last instead of first.
                            string comment = "gallelia:";
                            if (si.orderno == "1")
                            {
                                comment = comment + "订单号：" + order.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                comment = comment + "收货人：" + order.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                comment = comment + "手机：" + order.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                comment = comment + "电话：" + order.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                comment = comment + "收货地址：" + order.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                comment = string.Concat(new object[] { comment, "配送方式：", order.DlyName, order.DeliveryTime, " " });
                            }
                            if (si.wuliufee == "1")
                            {
                                comment = string.Concat(new object[] { comment, "物流配送费：", order.DlyFee, " " });
                            }
                            if (si.whichshop == "1")
                            {
                                comment = comment + "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                comment = comment + "经手人：" + order.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                comment = comment + "运单号：" + order.TravelNo + " ";
                            }
                            if (si.payname == "1")
                            {
                                comment = comment + "付款方式：" + order.PayName + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = string.Concat(new object[] { "网店销售订货单:给【", order.AddName, "】,【电话：", order.AddMobile, " ", order.AddTel, "】,配送方式：", order.DlyName, ",物流配送费：", order.DlyFee });
                            }
                            // The 250 limit, then the points-redemption tag; in literal mode this
                            // whole result is replaced by the memo-based comment below.
                            comment = this.SubOrderCommentLength(comment, 250);
                            if (order.BuyerMemo.Contains("积分换购"))
                            {
                                comment += "【积分换购】";
                            }
                            // In the literal-credentials mode the whole built comment is
                            // discarded. The bill gets an empty explain text and a comment of
                            // "gallelia:" plus the explain text.
                            if ((si.AppKey == "YOUR_APP_KEY") && (si.AppSecret == "YOUR_APP_SECRET"))
                            {
                                ((IQuery)db).AddInParam("Explain", "");
                                ((IQuery)db).AddInParam("Comment", "gallelia:" + explain);
                            }
                            else
                            {
                                ((IQuery)db).AddInParam("Explain", explain);
                                ((IQuery)db).AddInParam("Comment", comment);
                            }
                            ((IQuery)db).AddInParam("BtypeId", btypeId);
                            ((IQuery)db).AddInParam("EtypeId", etypeId);
                            ((IQuery)db).AddInParam("Ktypeid", ktypeId);
                            ((IQuery)db).AddInParam("STypeID", stypeId);
                            ((IQuery)db).AddInParam("Checke", etypeId);
                            ((IQuery)db).AddInParam("Period", period);
                            ((IQuery)db).AddInParam("RedWord", "0");
                            ((IQuery)db).AddInParam("DtypeId", dtypeId);
                            ((IQuery)db).AddInParam("draft", true);
                            ((IQuery)db).AddInParam("TEL", order.DlyName);
                            ((IQuery)db).AddInParam("PackWay", "");
                            ((IQuery)db).AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            ((IQuery)db).AddInParam("OrderId", 0);
                            ((IQuery)db).AddInParam("waybillcode", order.TravelNo);
                            ((IQuery)db).AddInParam("totalmoney", (order.FinalFee + order.PmtFee) + order.CouponFaceValue);
                            ((IQuery)db).AddInParam("totalinmoney", (order.FinalFee + order.PmtFee) + order.CouponFaceValue);
                            ((IQuery)db).AddInParam("preferencemoney", order.PmtFee + order.CouponFaceValue);
                            ((IQuery)db).AddInParam("NPreferenceMoney", order.PmtFee + order.CouponFaceValue);
                            ((IQuery)db).AddInParam("totalqty", order.ItemsQty);
                            ((IQuery)db).AddInParam("ifcheck", "f");
                            ((IQuery)db).AddInParam("ptypeid", "");
                            ((IQuery)db).AddInParam("ktypeid2", "");
                            ((IQuery)db).AddInParam("ktypeid3", "");
                            ((IQuery)db).AddInParam("vipCZMoney", 0);
                            ((IQuery)db).AddInParam("checkTime", DateTime.Now);
                            ((IQuery)db).AddInParam("IfAudit", "");
                            ((IQuery)db).AddInParam("Assessor", "");
                            ((IQuery)db).AddInParam("Audit_explain", source + order.OrderID);
                            // Order-level amounts: totalmoney and totalinmoney are FinalFee plus
                            // PmtFee plus CouponFaceValue, preferencemoney and NPreferenceMoney
                            // are PmtFee plus CouponFaceValue, and Ntotalmoney is FinalFee alone,
                            // so FinalFee 90, PmtFee 5 and CouponFaceValue 5 give 100, 10 and 90.
                            // In literal mode EC_OrderID_ECWeb gets the same source plus OrderID
                            // value as the bill code.
                            if ((si.AppKey == "YOUR_APP_KEY") && (si.AppSecret == "YOUR_APP_SECRET"))
                            {
                                ((IQuery)db).AddInParam("EC_OrderID_ECWeb", source + order.OrderID);
                            }
                            ((IQuery)db).AddInParam("OtherInOutType", "-1");
                            ((IQuery)db).AddInParam("CID", 1);
                            ((IQuery)db).AddInParam("DealBTypeID", btypeId);
                            ((IQuery)db).AddInParam("atypeid", atypeId);
                            ((IQuery)db).AddInParam("Ntotalmoney", order.FinalFee);
                            // The two inserts differ only in the EC_OrderID_ECWeb column. Both fix
                            // alertday at 9999, the atypeid column at an empty literal and Rate at
                            // 1, put the looked-up account into ATypeID1, and write draft true and
                            // ifcheck 'f'.
                            string sql = "";
                            if ((si.AppKey == "YOUR_APP_KEY") && (si.AppSecret == "YOUR_APP_SECRET"))
                            {
                                sql = "INSERT INTO [BillIndex] \r\n                                                          ([btypeid],\r\n                                                          [etypeid],\r\n                                                          [ktypeid],\r\n                                                          [BillDate],\r\n                                                          [Billcode],\r\n                                                          [billtype],\r\n                                                          [totalmoney],\r\n                                                          [totalinmoney],\r\n                                                          [totalqty],\r\n                                                          [period],\r\n                                                          [Checke],\r\n                                                          [RedWord],\r\n                                                          [comment],\r\n                                                          [explain],\r\n                                                          [Tax],\r\n                                                          [OrderId],\r\n                                                          [waybillcode],\r\n                                                          [TEL],\r\n                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1,Rate,EC_OrderID_ECWeb,preferencemoney,NPreferenceMoney\r\n                                                        ) \r\n                                                        VALUES \r\n                                                         (@btypeid,\r\n                                                          @etypeid,\r\n                                                          @ktypeid,\r\n                                                          @BillDate,\r\n                                                          @Billcode,\r\n                                                          @billtype,\r\n                                                          @totalmoney,\r\n                                                          @totalinmoney,\r\n                                                          @totalqty,\r\n                                                          @period,\r\n                                                          @Checke,\r\n                                                          @RedWord,\r\n                                                          @Comment,\r\n                                                          @explain,\r\n                                                          @Tax,\r\n                                                          @OrderId,\r\n                                                          @WayBillCode,\r\n                                                          @TEL,\r\n                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@atypeid,1,@EC_OrderID_ECWeb,@preferencemoney,@NPreferenceMoney)";
                            }
                            else
                            {
                                sql = "INSERT INTO [BillIndex] \r\n                                                          ([btypeid],\r\n                                                          [etypeid],\r\n                                                          [ktypeid],\r\n                                                          [BillDate],\r\n                                                          [Billcode],\r\n                                                          [billtype],\r\n                                                          [totalmoney],\r\n                                                          [totalinmoney],\r\n                                                          [totalqty],\r\n                                                          [period],\r\n                                                          [Checke],\r\n                                                          [RedWord],\r\n                                                          [comment],\r\n                                                          [explain],\r\n                                                          [Tax],\r\n                                                          [OrderId],\r\n                                                          [waybillcode],\r\n                                                          [TEL],\r\n                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1,Rate,preferencemoney,NPreferenceMoney\r\n                                                        ) \r\n                                                        VALUES \r\n                                                         (@btypeid,\r\n                                                          @etypeid,\r\n                                                          @ktypeid,\r\n                                                          @BillDate,\r\n                                                          @Billcode,\r\n                                                          @billtype,\r\n                                                          @totalmoney,\r\n                                                          @totalinmoney,\r\n                                                          @totalqty,\r\n                                                          @period,\r\n                                                          @Checke,\r\n                                                          @RedWord,\r\n                                                          @Comment,\r\n                                                          @explain,\r\n                                                          @Tax,\r\n                                                          @OrderId,\r\n                                                          @WayBillCode,\r\n                                                          @TEL,\r\n                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@atypeid,1,@preferencemoney,@NPreferenceMoney)";
                            }
                            // A failed header insert sets status "5" and skips the read-back and
                            // every line.
                            if (!db.ExecSQL(sql))
                            {
                                status = "5";
                                failed = true;
                            }
                            else
                            {
                                string billNumberId = "";
                                string itemComment = "";
                                ((IQuery)db).AddInParam("billcode", source + order.OrderID);
                                ((IQuery)db).AddInParam("BillType", billType);
                                // Unlike the other read-backs, this one filters on bill code only,
                                // so the newest billNumberId with this code is taken whatever its
                                // bill type.
                                DataTable billTable = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode  order by billNumberId desc");
                                // Status "5" and failed are set, but the items are still processed
                                // with an empty billNumberId and rolled back at the end.
                                if ((billTable == null) || (billTable.Rows.Count == 0))
                                {
                                    failed = true;
                                    status = "5";
                                }
                                else
                                {
                                    billNumberId = billTable.Rows[0]["billNumberId"].ToString();
                                }
                                List<OrderItemInfo> items = order.OrderItems;
                                // An order with no items is marked "6" and rolled back, leaving no
                                // header behind.
                                if ((items == null) || (items.Count == 0))
                                {
                                    failed = true;
                                    status = "6";
                                }
                                else
                                {
                                    decimal allTotal = new decimal(0);
                                    decimal allQty = new decimal(0);
                                    // Unknown product codes joined by commas, "P1" then "P1,P2";
                                    // one not-success record for the order is written from it
                                    // after the loop.
                                    string missingProductNos = "";
                                    foreach (OrderItemInfo item in items)
                                    {
                                        string ptypeId = "";
                                        // Products are matched by ProductNo; an unknown code
                                        // counts a failure and the loop continues with the next
                                        // item.
                                        ProductInfo productInfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                        if (productInfo == null)
                                        {
                                            failCount++;
                                            missingProductNos = missingProductNos + ((missingProductNos.Trim().Length == 0) ? item.Goods.ProductNo : ("," + item.Goods.ProductNo));
                                        }
                                        else
                                        {
                                            ptypeId = productInfo.ProductID.ToString();
                                            string currentPtypeUnitID = this.GetCurrentPtypeUnitID(db, ptypeId);
                                            DataTable currentPtypeMUnitID = this.GetCurrentPtypeMUnitID(db, ptypeId);
                                            string mUnitId = "0";
                                            string mQty = "1";
                                            string mUnitRate = "1";
                                            // Sale-unit conversion as in the other imports: rate 1
                                            // and the raw quantity without a sale unit, otherwise
                                            // Qty divided by the rate with two decimals, so Qty 12
                                            // at rate 6 is "2.00".
                                            if ((currentPtypeMUnitID == null) || (currentPtypeMUnitID.Rows.Count == 0))
                                            {
                                                mUnitId = currentPtypeUnitID;
                                                mQty = item.Qty.ToString();
                                                mUnitRate = "1";
                                            }
                                            else
                                            {
                                                mUnitId = currentPtypeMUnitID.Rows[0]["unitsid"].ToString();
                                                mQty = (item.Qty / decimal.Parse(currentPtypeMUnitID.Rows[0]["rate"].ToString())).ToString("0.00");
                                                mUnitRate = currentPtypeMUnitID.Rows[0]["rate"].ToString();
                                            }
                                            ((IQuery)db).AddInParam("MUnitID", mUnitId);
                                            ((IQuery)db).AddInParam("MQty", mQty);
                                            ((IQuery)db).AddInParam("MUnitRate", mUnitRate);
                                            ((IQuery)db).AddInParam("billNumberID", billNumberId);
                                            ((IQuery)db).AddInParam("ptypeid", ptypeId);
                                            ((IQuery)db).AddInParam("qty", item.Qty);
                                            ((IQuery)db).AddInParam("discount", 1);
                                            ((IQuery)db).AddInParam("costprice", 0);
                                            ((IQuery)db).AddInParam("goodsno", 0);
                                            decimal taxPrice = new decimal(0);
                                            decimal taxTotal = new decimal(0);
                                            string tax = item.Tax;
                                            // Tax falls back to the shop's importordertax when the
                                            // item's is empty, "0" or "0.00", and to "0" when the
                                            // shop's is empty or "0"; the result is always parsed
                                            // in literal mode.
                                            if (ValidationHelper.IsNullOrEmpty(tax) || (tax == "0") || (tax == "0.00"))
                                            {
                                                if ((si.importordertax == "0") || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    tax = "0";
                                                }
                                                else
                                                {
                                                    tax = si.importordertax;
                                                }
                                            }
                                            // Literal mode treats Price and Total as tax-inclusive
                                            // and splits the tax out: the net total is Total
                                            // divided by one plus rate over 100, and TaxMoney is
                                            // that net times rate over 100. Total 113 and tax "13"
                                            // give total 100 and TaxMoney 13; tax "0" gives net
                                            // equal to Total and TaxMoney 0. taxPrice and taxTotal
                                            // keep the inclusive figures.
                                            if ((si.AppKey == "YOUR_APP_KEY") && (si.AppSecret == "YOUR_APP_SECRET"))
                                            {
                                                taxPrice = item.Price;
                                                taxTotal = item.Total;
                                                ((IQuery)db).AddInParam("TaxMoney", (item.Total / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1))) * (decimal.Parse(tax) / new decimal(100)));
                                                ((IQuery)db).AddInParam("NTaxMoney", (item.Total / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1))) * (decimal.Parse(tax) / new decimal(100)));
                                                ((IQuery)db).AddInParam("total", (item.Total / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1))));
                                            }
                                            else
                                            {
                                                // Outside literal mode prices are tax-exclusive as
                                                // in the other imports: Price 50, Total 100 and tax
                                                // "13" give taxPrice 56.5, taxTotal 113 and TaxMoney
                                                // 13, while total stays 100.
                                                if (ValidationHelper.IsNullOrEmpty(tax) || ((tax == "0") || (tax == "0.00")))
                                                {
                                                    taxPrice = item.Price;
                                                    taxTotal = item.Total;
                                                    ((IQuery)db).AddInParam("TaxMoney", 0);
                                                    ((IQuery)db).AddInParam("NTaxMoney", 0);
                                                }
                                                else
                                                {
                                                    taxPrice = item.Price + ((item.Price * decimal.Parse(tax)) / new decimal(100));
                                                    taxTotal = item.Total + ((item.Total * decimal.Parse(tax)) / new decimal(100));
                                                    ((IQuery)db).AddInParam("TaxMoney", (item.Total * decimal.Parse(tax)) / new decimal(100));
                                                    ((IQuery)db).AddInParam("NTaxMoney", (item.Total * decimal.Parse(tax)) / new decimal(100));
                                                }
                                                ((IQuery)db).AddInParam("total", item.Total);
                                            }
                                            // Literal mode stores net unit prices in the sale,
                                            // discount and M price columns, so Price 56.5 with tax
                                            // "13" gives 50; the tax-price columns keep the
                                            // inclusive Price and Total.
                                            if ((si.AppKey == "YOUR_APP_KEY") && (si.AppSecret == "YOUR_APP_SECRET"))
                                            {
                                                ((IQuery)db).AddInParam("DiscountPrice", item.Price / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                                ((IQuery)db).AddInParam("SalePrice", item.Price / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                                ((IQuery)db).AddInParam("NSalePrice", item.Price / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                                ((IQuery)db).AddInParam("NSaleTotal", item.Total / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                                ((IQuery)db).AddInParam("NDiscountPrice", item.Price / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                                ((IQuery)db).AddInParam("NTotal", item.Total / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                                ((IQuery)db).AddInParam("NTaxPrice", taxPrice);
                                                ((IQuery)db).AddInParam("NTaxTotal", taxTotal);
                                                ((IQuery)db).AddInParam("MSalePrice", item.Price / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                                ((IQuery)db).AddInParam("MDiscountPrice", item.Price / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                                ((IQuery)db).AddInParam("MTaxPrice", taxPrice);
                                            }
                                            else
                                            {
                                                ((IQuery)db).AddInParam("DiscountPrice", item.Price);
                                                ((IQuery)db).AddInParam("SalePrice", item.Price);
                                                ((IQuery)db).AddInParam("NSalePrice", item.Price);
                                                ((IQuery)db).AddInParam("NSaleTotal", item.Total);
                                                ((IQuery)db).AddInParam("NDiscountPrice", item.Price);
                                                ((IQuery)db).AddInParam("NTotal", item.Total);
                                                ((IQuery)db).AddInParam("NTaxPrice", taxPrice);
                                                ((IQuery)db).AddInParam("NTaxTotal", taxTotal);
                                                ((IQuery)db).AddInParam("MSalePrice", item.Price);
                                                ((IQuery)db).AddInParam("MDiscountPrice", item.Price);
                                                ((IQuery)db).AddInParam("MTaxPrice", taxPrice);
                                            }
                                            decimal curMSalePrice = new decimal(0);
                                            decimal curMTaxPrice = new decimal(0);
                                            // Unit-rate prices in literal mode use the net price:
                                            // rate 6, Price 56.5 and tax "13" give CurMSalePrice
                                            // 300 and CurMTaxPrice 339, and SaleTotal is the net
                                            // total. A parse failure sets both to 0.
                                            if ((si.AppKey == "YOUR_APP_KEY") && (si.AppSecret == "YOUR_APP_SECRET"))
                                            {
                                                try
                                                {
                                                    curMSalePrice = decimal.Parse(mUnitRate) * (item.Price / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                                    curMTaxPrice = decimal.Parse(mUnitRate) * taxPrice;
                                                }
                                                catch
                                                {
                                                    curMSalePrice = new decimal(0);
                                                    curMTaxPrice = new decimal(0);
                                                }
                                                ((IQuery)db).AddInParam("CurMSalePrice", curMSalePrice);
                                                ((IQuery)db).AddInParam("CurMDiscountPrice", curMSalePrice);
                                                ((IQuery)db).AddInParam("CurMTaxPrice", curMTaxPrice);
                                                ((IQuery)db).AddInParam("TaxPrice", taxPrice);
                                                ((IQuery)db).AddInParam("TaxTotal", taxTotal);
                                                ((IQuery)db).AddInParam("SaleTotal", item.Total / ((decimal.Parse(tax) / new decimal(100)) + new decimal(1)));
                                            }
                                            else
                                            {
                                                // Outside literal mode the rate multiplies the plain
                                                // Price and taxPrice, and SaleTotal is the item's
                                                // Total.
                                                try
                                                {
                                                    curMSalePrice = decimal.Parse(mUnitRate) * item.Price;
                                                    curMTaxPrice = decimal.Parse(mUnitRate) * taxPrice;
                                                }
                                                catch
                                                {
                                                    curMSalePrice = new decimal(0);
                                                    curMTaxPrice = new decimal(0);
                                                }
                                                ((IQuery)db).AddInParam("CurMSalePrice", curMSalePrice);
                                                ((IQuery)db).AddInParam("CurMDiscountPrice", curMSalePrice);
                                                ((IQuery)db).AddInParam("CurMTaxPrice", curMTaxPrice);
                                                ((IQuery)db).AddInParam("TaxPrice", taxPrice);
                                                ((IQuery)db).AddInParam("TaxTotal", taxTotal);
                                                ((IQuery)db).AddInParam("SaleTotal", item.Total);
                                            }
                                            // The line comment comes from GetOrderitemsComment for
                                            // this item; OrderID is -1, BackQty and ShareFee 0 and
                                            // GoodsCostPrice -1 on every line.
                                            itemComment = this.GetOrderitemsComment(item);
                                            ((IQuery)db).AddInParam("Comment", itemComment);
                                            ((IQuery)db).AddInParam("OrderID", -1);
                                            ((IQuery)db).AddInParam("IsUnit2", 0);
                                            ((IQuery)db).AddInParam("InputCostPrice", 0);
                                            ((IQuery)db).AddInParam("GoodsOrder", -1);
                                            ((IQuery)db).AddInParam("BackQty", 0);
                                            ((IQuery)db).AddInParam("GoodsCostPrice", -1);
                                            ((IQuery)db).AddInParam("GoodsCostTotal", 0);
                                            ((IQuery)db).AddInParam("Tax", tax);
                                            ((IQuery)db).AddInParam("KTypeID", ktypeId);
                                            ((IQuery)db).AddInParam("Stypeid", stypeId);
                                            ((IQuery)db).AddInParam("ShareFee", 0);
                                            ((IQuery)db).AddInParam("OutFactoryDate", DateTime.Now);
                                            ((IQuery)db).AddInParam("ItemID", 0);
                                            ((IQuery)db).AddInParam("IsCombined", 0);
                                            ((IQuery)db).AddInParam("CargoID", cargoId);
                                            ((IQuery)db).AddInParam("UnitID", currentPtypeUnitID);
                                            // Sales line insert with the same column set in both
                                            // modes; only the values bound above differ between
                                            // them.
                                            sql = "insert into SaleBill(\r\n                                                                billNumberID,\r\n                                                                ptypeid,\r\n                                                                qty,\r\n                                                                SalePrice,\r\n                                                                Discount,\r\n                                                                DiscountPrice,\r\n                                                                costprice,\r\n                                                                total,\r\n                                                                TaxPrice,\r\n                                                                TaxTotal,\r\n                                                                Comment,\r\n                                                                OrderID,\r\n                                                                IsUnit2,\r\n                                                                InputCostPrice,\r\n                                                                GoodsOrder,\r\n                                                                BackQty,\r\n                                                                GoodsCostPrice,\r\n                                                                GoodsCostTotal,\r\n                                                                SaleTotal,\r\n                                                                Tax,\r\n                                                                KTypeID,\r\n                                                                Stypeid,\r\n                                                                ShareFee,OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate\r\n                                                                )\r\n                                                                values(\r\n                                                                @billNumberID,\r\n                                                                @ptypeid,\r\n                                                                @qty,\r\n                                                                @SalePrice,\r\n                                                                @Discount,\r\n                                                                @DiscountPrice,\r\n                                                                @costprice,\r\n                                                                @total,\r\n                                                                @TaxPrice,\r\n                                                                @TaxTotal,\r\n                                                                @Comment,\r\n                                                                @OrderID,\r\n                                                                @IsUnit2,\r\n                                                                @InputCostPrice,\r\n                                                                @GoodsOrder,\r\n                                                                @BackQty,\r\n                                                                @GoodsCostPrice,\r\n                                                                @GoodsCostTotal,\r\n                                                                @SaleTotal,\r\n                                                                @Tax,\r\n                                                                @KTypeID,\r\n                                                                @Stypeid,\r\n                                                                @ShareFee,@OutFactoryDate,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate\r\n                                                                )";
                                            // A failed line insert counts a failure; the remaining
                                            // items are still tried and share the rollback.
                                            if (!db.ExecSQL(sql))
                                            {
                                                failCount++;
                                            }
                                            else
                                            {
                                                allTotal += taxTotal;
                                                allQty += item.Qty;
                                                // Records the item under the order's bill code
                                                // through the same db; a false result counts a
                                                // failure and rolls the order back.
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    if (failCount <= 0)
                                                    {
                                                        successCount++;
                                                    }
                                                }
                                                else
                                                {
                                                    failCount++;
                                                }
                                            }
                                        }
                                    }
                                    // Any item failure sets status "2" and rolls back. When
                                    // unknown products were among the causes, one not-success
                                    // record lists their codes, with empty goods and product ids
                                    // and CreateTime in its default string form.
                                    if (failCount > 0)
                                    {
                                        status = "2";
                                        failed = true;
                                        if (missingProductNos.Trim().Length > 0)
                                        {
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, ("商品编码为：" + missingProductNos + "的商品在管家婆软件里不存在"), order.CreateTime.ToString());
                                        }
                                    }
                                }
                            }
                            // Commit only when nothing failed; the status entry below reports the
                            // outcome either way.
                            if (failed)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            result = result + order.OrderID + ",";
                        }
                        else
                        {
                            result = result + order.OrderID + ",";
                        }
                    }
                    catch (Exception exception)
                    {
                        // Exceptions roll back the order, log only the message and set status "5".
                        db.RollbackTransaction();
                        ILog logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(exception.Message);
                        logger.WriteLog(LogType.Error);
                        status = "5";
                    }
                    // Written after the try and catch, so each order that is not "rede" gets
                    // exactly one status entry.
                    statusXml.AppendFormat(orderFormat, order.OrderID, status);
                }
            }
            return string.Format(ordersFormat, statusXml.ToString());
        }

        /// <summary>
        /// Cargo id for a Ktype: the CargoID of a CargoType row with that KtypeID, with no ORDER BY
        /// deciding among several, or "1" when none exists.
        /// </summary>
        private string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            ((IQuery)db).AddInParam("ktypeid", ktypeid);
            DataTable table = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if ((table != null) && (table.Rows.Count != 0))
            {
                return table.Rows[0]["CargoID"].ToString();
            }
            return "1";
        }

        /// <summary>
        /// Pages through bills that carry the import marker, 20 rows per page, newest BillDate
        /// first, optionally narrowed by a bill-code text. rowCount and pageCount come from
        /// GetResultToTable, and an empty page returns null instead of an empty table.
        /// </summary>
        public override DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Adds a nullable nvarchar(500) EC_OrderID_ECWeb column to BillIndex when syscolumns
            // shows it missing. The filter below reads that column, so this has to run first; on
            // later calls it finds the column and changes nothing.
            string text = "IF(SELECT count(*) FROM sysCOLUMNs\r\n            WHERE id = (SELECT id FROM sysobjects WHERE type='U' and name='BillIndex') and name = 'EC_OrderID_ECWeb')=0\r\n            BEGIN\r\n            ALTER TABLE BillIndex ADD EC_OrderID_ECWeb nvarchar(500) null\r\n            END";
            db.ExecSQL(text);
            ((IQuery)db).PageSize = 20;
            ((IQuery)db).AddSelect("BillIndex a", "a.Billcode");
            ((IQuery)db).AddFilter("(a.Billcode like '%gallelia_%' or a.EC_OrderID_ECWeb like '%gallelia%' or a.Comment like '%gallelia%')");
            ((IQuery)db).ColumnNames = "a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,a.Comment as 订单摘要";
            ((IQuery)db).AddWhereByTextBox("a.Billcode", no, QueryOperator.Like);
            ((IQuery)db).SortColumnNames = "a.BillDate desc";
            // The filter keeps rows whose Billcode, EC_OrderID_ECWeb or Comment contains the
            // marker text; in the Billcode pattern the underscore is a LIKE wildcard for any one
            // character. The no text is applied to Billcode with a Like operator, and the columns
            // come back under the Chinese aliases for order number, total, date, quantity and
            // summary.
            DataTable tb = ((IQuery)db).GetResultToTable(current_page, out rowCount, out pageCount);
            if ((tb != null) && (tb.Rows.Count != 0))
            {
                return tb;
            }
            return null;
        }

        /// <summary>
        /// Lists return bills whose draft flag is 0. The imports in this class insert bills with
        /// draft true, so a bill shows up here only after its draft flag has been cleared. The
        /// query and its parameters depend on whether appkey equals the literal key.
        /// </summary>
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            // A null db is replaced with the soft database, as in the imports.
            if (db == null) db = DatabaseContext.GetSoftDB();
            string text = "";
            if (appkey == "YOUR_APP_KEY")
            {
                // Literal key: two selects joined by UNION ALL, each with its own top 10 and no
                // ORDER BY. The first takes type-45 bills with their salebackbill lines and the
                // original bill's EC_OrderID_ECWeb or billcode as oldnumber; the second takes
                // type-139 bills with GiveBill lines and zero prices. Both skip bill codes already
                // in EcShopSyncTuiHuoOrder, and top 10 counts joined line rows, not bills.
                text = "select top 10 a.billcode as number,a.billdate, '销售退货单' as OrderType,\r\n                (select fullname from btype where typeid=a.btypeid) as UserName,\r\n                (select fullname from ptype where typeid=b.ptypeid) as ProductName,\r\n                (select fullname from PType_Units where unitsid=b.unitid) as unit,\r\n                a.btypeid,\r\n                b.qty,b.taxprice,b.taxtotal,\r\n               isnull((select isnull(EC_OrderID_ECWeb,billcode)  from  billindex where BillNumberID= b.OldBillNumberID),'') as oldnumber\r\n                from billindex a left join salebackbill b\r\n                on a.billnumberid=b.billnumberid\r\n                where a.billtype=45   and a.draft=0 and a.billcode not in(select distinct orderid from EcShopSyncTuiHuoOrder)\r\n                UNION ALL\r\n                select top 10 a.billcode as number,a.billdate, '赠送单' as OrderType,\r\n                (select fullname from btype where typeid=a.btypeid) as UserName,\r\n                (select fullname from ptype where typeid=b.ptypeid) as ProductName,\r\n                (select fullname from PType_Units where unitsid=b.unitid) as unit,\r\n                a.btypeid,\r\n                b.qty,0 as taxprice,0 as taxtotal,'0' as oldnumber from billindex a left join GiveBill b\r\n                on a.billnumberid=b.billnumberid\r\n                where a.billtype=139   and a.draft=0 and a.billcode not in(select distinct orderid from EcShopSyncTuiHuoOrder)";
            }
            else
            {
                // Other keys: return bills whose code matches the return prefix, joined to the
                // EcShopSyncTuiHuoOrder rows of this appkey, giving the bill code as Number and
                // that table's rid.
                text = "select a.Billcode as Number,b.rid  from BillIndex a,EcShopSyncTuiHuoOrder b where a.Billcode like '%galleliaTH_%' and a.BillType=45 and a.draft=0 and a.Billcode = b.orderid and b.appkey=@appkey";
                db.AddInParam("appkey", appkey);
            }
            // No rows give null, so callers must check for null rather than an empty table.
            DataTable tb = db.GetDataTable(text);
            if ((tb != null) && (tb.Rows.Count != 0))
            {
                return tb;
            }
            return null;
        }

        public override DataSet GetOperFinishDataByPM(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            StringBuilder sql = new StringBuilder();
            // First select: undeleted products whose parent's ParId is '00000', listed when their
            // typeid is absent from EcShopSyncUpLoad_PM_Products or their stored name or code
            // differs. Second select: up to 20 lines of checked type-11 bills, oldest BillNumberId
            // first, with at least one Costom column set and no row yet in
            // EcShopSyncUpLoad_PM_FinishData. ptypeid, productno and productname describe the
            // product whose typeid is the first 10 characters of the line's ptypeid; the c_
            // columns describe the line's own product.
            sql.Append("\r\n SELECT \r\n        typeid ,\r\n        fullname AS productname ,\r\n        usercode AS productno\r\n FROM   ptype b\r\n WHERE  b.parid IN ( SELECT typeid\r\n                     FROM   ptype a\r\n                     WHERE  a.ParId = '00000' )\r\n        AND b.[deleted] = 0\r\n        AND ( b.typeid NOT IN ( SELECT  ptypeid\r\n                                FROM    EcShopSyncUpLoad_PM_Products )\r\n              OR b.fullname <> ( SELECT productname\r\n                                 FROM   EcShopSyncUpLoad_PM_Products c\r\n                                 WHERE  b.typeid = c.ptypeid\r\n                               )\r\n              OR b.usercode <> ( SELECT productno\r\n                                 FROM   EcShopSyncUpLoad_PM_Products c\r\n                                 WHERE  b.typeid = c.ptypeid\r\n                               )\r\n            )\r\n ORDER BY typeid ASC                \r\n SELECT TOP 20\r\n        a.ID AS salebillid ,\r\n        ( SELECT    typeid\r\n          FROM      ptype\r\n          WHERE     typeid = SUBSTRING(a.ptypeid, 1, 10)\r\n        ) AS ptypeid ,\r\n        ( SELECT    usercode\r\n          FROM      ptype\r\n          WHERE     typeid = SUBSTRING(a.ptypeid, 1, 10)\r\n        ) AS productno ,\r\n        ( SELECT    fullname\r\n          FROM      ptype\r\n          WHERE     typeid = SUBSTRING(a.ptypeid, 1, 10)\r\n        ) AS productname ,\r\n        a.ptypeid AS c_ptypeid ,\r\n        p.UserCode AS c_productno ,\r\n        p.FullName AS c_productname ,\r\n        a.qty ,\r\n        a.SalePrice AS price ,\r\n        a.total ,\r\n        a.TaxPrice ,\r\n        a.TaxTotal ,\r\n        b.BillDate AS finishdate ,\r\n        b.BillNumberId ,\r\n        b.BillCode ,\r\n        c.Costom1 ,\r\n        c.Costom2 ,\r\n        c.Costom3 ,\r\n        c.Costom4 ,\r\n        c.Costom5\r\n FROM   salebill a\r\n        LEFT JOIN BillIndex b ON a.BillNumberId = b.BillNumberId  --出库单\r\n        LEFT JOIN CustomBillDetailColumns c ON c.BillNumberId = b.BillNumberId\r\n                                               AND c.BillType = b.BillType\r\n                                               AND c.detailId = a.ID\r\n        LEFT JOIN ptype p ON a.PtypeId = p.typeId\r\n        LEFT JOIN EcShopSyncUpLoad_PM_FinishData pm ON a.id = pm.salebillid\r\n WHERE  b.ifcheck = 't'\r\n        AND b.billtype = 11\r\n        and COALESCE(c.Costom1,c.Costom2,c.Costom3,c.Costom4,c.Costom5) IS NOT NULL\r\n        AND pm.salebillid IS NULL\r\n ORDER BY b.BillNumberId ASC;\r\n            ");
            // Both selects run as one batch, so the returned set holds the product rows first and
            // the finished sale lines second.
            DataSet vipDataSet = db.GetDataSet(sql.ToString());
            if (vipDataSet == null)
            {
                return null;
            }
            return vipDataSet;
        }
    }
}
