/*
 * Imports shop orders, return orders and member charge records into the accounting database, and
 * reads imported or finished bills back out. Each import method walks its input list one record at
 * a time. It skips a record whose bill code already exists, opens a transaction, resolves
 * customer, employee and warehouse ids from lookups or shop defaults, and inserts a header row. It
 * then reads back the header's new billNumberId by bill code, inserts detail rows, and commits or
 * rolls back. ImportOrder uses softordertype to choose between an OrderIndex/OrderBill path and
 * InsertOrderChuKuDan_QPQX, and the listing methods return null instead of an empty table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Data;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.QPQX.Base
{
    /// <summary>
    /// 订单
    /// </summary>
    public class BaseOrder : Raldalin.Business.SyncDo.Software.BaseOrder
    {
         /// <summary>
        /// 从EC导入WebUserChargeLog
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db is replaced by the soft database from DatabaseContext, so callers may pass
            // null. Every later query, transaction call and lookup in the loop then shares this
            // one object and the parameters added to it.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }

            int SuccessCount = 0;
            // Result collects the UID of each record that was either committed now or found
            // already imported, each followed by a comma. For example, three such records give
            // "3,5,9," before the final StringHelper.LostStr step.
            string Result = "";

            // Charge records are stored in BillIndex under BillType "4". The same value drives the
            // duplicate check, the header insert and the id read-back, so changing it in one place
            // without the others would make the read-back miss the new row.
            string BillType = "4";

            // Each record has its own try block. An exception in one record is logged and rolled
            // back, and the loop moves on, so one bad record does not stop the rest of the batch.
            foreach (var model in li)
            {
                try
                {
                    // NotSuccessCount is reset for every record and counts failures in the receipt
                    // step: a missing default account or a failed receipt insert. Any nonzero
                    // value later becomes isError and rolls the record back.
                    int NotSuccessCount = 0;

                    #region 插入订单头
                    // The bill code is built from UserID, SerialNumber and UID. For example,
                    // UserID 12, SerialNumber "A7" and UID 3 give "gallelia_UC_12-A7_3". The same
                    // expression is rebuilt for the insert and for the id lookup, so all three
                    // must stay identical or the lookup will miss the new row.
                    db.AddInParam("billcode", "gallelia_UC_" + model.UserID.ToString() + "-" + model.SerialNumber + "_" + model.UID.ToString());
                    db.AddInParam("BillType", BillType);
                    // Duplicate check: a row with this code and type means the record was imported
                    // on an earlier run. In that case the record skips every insert and its UID is
                    // reported as done in the outer else, so re-running the same list does not
                    // create a second bill.
                    DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        // isError is the single flag that decides between commit and rollback at
                        // the end of this branch. Failing steps set it instead of returning early,
                        // so the transaction opened on the next line is closed in one place.
                        bool isError = false;
                        // The transaction starts only after the duplicate check, so the check runs
                        // outside it. Every write below for this record shares this transaction.
                        db.BeginTransaction();

                        string btypeid = "";
                        bool isvalid = false;
                        // A charge record is imported only when its UserCode matches a customer
                        // through GetBtypeInfoByUserCode. Unlike the order and return imports,
                        // there is no fallback to the shop's default BtypeID: an empty code or an
                        // unmatched code leaves isvalid false.
                        if (ValidationHelper.IsNullOrEmpty(model.UserCode.ToString()))
                        {
                            isvalid = false;
                        }
                        else
                        {
                            // The customer lookup runs on the same db object inside the
                            // transaction that has just been opened.
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, model.UserCode.ToString());
                            if (btypeinfo == null)
                            {
                                isvalid = false;
                            }
                            else
                            {
                                isvalid = true;
                                btypeid = btypeinfo.BtypeID;
                            }
                        }
                        // With no matching customer, control goes to the else at the end. That
                        // branch rolls back the empty transaction and skips the record, and its
                        // UID is not added to Result, so the caller sees the record as not
                        // imported.
                        if (isvalid)
                        {
                            //获取会计期间
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            //部门ID
                            string dtypeid = si.DtypeID;
                            // Department, store, employee and warehouse ids all come directly from
                            // the shop settings si, because a charge record carries no codes of
                            // its own for them.
                            string stypeid = si.StypeID;
                            //业务员id
                            string etypeid = si.EtypeID;
                            //仓库id
                            string ktypeid = si.KtypeID;

                            #region 插入单据头
                            // The header parameters are added again here even though billcode and
                            // BillType were added for the duplicate check. The insert names each
                            // column it needs explicitly.
                            db.AddInParam("BillCode", "gallelia_UC_" + model.UserID.ToString() + "-" + model.SerialNumber + "_" + model.UID.ToString());
                            // Only the calendar date of Createtime is stored, formatted as
                            // yyyy-MM-dd. The time of day is dropped.
                            db.AddInParam("BillDate", model.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", BillType);
                            // The full Description goes into both Explain and Comment of the
                            // header without any length step. Only the receipt row below cuts it
                            // to 100 characters.
                            db.AddInParam("Explain", model.Description);
                            db.AddInParam("Comment", model.Description);
                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            // Checke is a fixed code on charge headers, whereas ImportOrder's
                            // OrderIndex path writes the resolved employee id into its Checke
                            // column.
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dtypeid);
                            // The header is inserted with draft true and ifcheck "f".
                            // GetFinishOrders only selects BillIndex rows whose ifcheck is 't', so
                            // a new bill is not reported there until ifcheck changes.
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", "");
                            db.AddInParam("PackWay", "");
                            // Tax is the shop's importordertax setting, or "0" when that setting
                            // is null or empty.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", "");
                            // totalmoney is the charge amount BMoney. totalqty and totalinmoney
                            // are zero because a charge record has no goods lines.
                            db.AddInParam("totalmoney", model.BMoney);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("totalqty", 0);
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

                            // Besides the bound parameters, this insert writes literal values for
                            // alertday (9999) and atypeid (empty). The header's atypeid therefore
                            // stays empty for charge bills, while the receipt row below gets the
                            // default account.
                            string strsql = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft 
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft 
                                                        )";
                            // ExecSQL's boolean result is the only failure signal checked. false
                            // sets isError, which skips the receipt step and leads to a rollback.
                            bool result = db.ExecSQL(strsql);

                            if (!result)
                            {
                                isError = true;
                            }

                            #endregion

                            if (!isError)
                            {
                                #region 插入收款明细
                                //获取刚插入的订单唯一ID
                                string BillNumberId = "";
                                // The new header's billNumberId is read back by bill code and type
                                // inside the same transaction. If several rows match, the highest
                                // id wins, which with a unique code is the row just inserted.
                                db.AddInParam("billcode", "gallelia_UC_" + model.UserID.ToString() + "-" + model.SerialNumber + "_" + model.UID.ToString());
                                db.AddInParam("BillType", BillType);
                                DataTable dtBillIndex = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                // If the read-back finds nothing, isError is set, but the account
                                // lookup and receipt insert below still run with an empty
                                // BillNumberId. The rollback at the end discards whatever they
                                // wrote.
                                if (dtBillIndex == null || dtBillIndex.Rows.Count == 0)
                                {
                                    isError = true;
                                }
                                else
                                {
                                    BillNumberId = dtBillIndex.Rows[0]["billNumberId"].ToString();
                                }

                                string atypeid = "";
                                // The receipt's account is column "nid" of the first row returned
                                // by GetDefaultAtype. No row counts as a failure through
                                // NotSuccessCount and rolls back the header as well.
                                DataTable dt_Atype = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                if (dt_Atype == null || dt_Atype.Rows.Count == 0)
                                {
                                    NotSuccessCount += 1;
                                }
                                else
                                {
                                    atypeid = dt_Atype.Rows[0]["nid"].ToString();

                                    db.AddInParam("BillNumberId", BillNumberId);
                                    // The receipt comment is capped at 100 characters. A
                                    // 130-character description keeps its first 100, and a shorter
                                    // one is used unchanged. A null Description throws here, and
                                    // the catch block then rolls back and logs the record.
                                    db.AddInParam("Comment", model.Description.Length > 100 ? model.Description.Substring(0, 100) : model.Description);
                                    db.AddInParam("AtypeId", atypeid);
                                    // The receipt total equals the header's totalmoney, since both
                                    // come from BMoney.
                                    db.AddInParam("total", model.BMoney);
                                    db.AddInParam("TeamNo", "");
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("Stypeid", stypeid);
                                    // vipcardid is fixed at -1 and both team number fields are
                                    // empty for every charge receipt.
                                    db.AddInParam("vipcardid", -1);

                                    bool result3 = db.ExecSQL(@"insert into gatheringBill(
                                                                BillNumberId,
                                                               
                                                                Comment,
                                                                AtypeId,
                                                                total,
                                                                TeamNo,
                                                                TeamNO1,
                                                                Stypeid,
                                                              
                                                                vipcardid 
                                                                )
                                                                values(
                                                                @BillNumberId,
                                                               
                                                                @Comment,
                                                                @AtypeId,
                                                                @total,
                                                                @TeamNo,
                                                                @TeamNO1,
                                                                @Stypeid,
                                                                
                                                                @vipcardid 
                                                                )");
                                    if (!result3)
                                    {
                                        NotSuccessCount += 1;
                                    }
                                    else
                                    {
                                        // SuccessCount only grows when no earlier failure was
                                        // counted for this record. The returned string is built
                                        // from Result alone, not from this count.
                                        if (NotSuccessCount <= 0)
                                        {
                                            SuccessCount += 1;
                                        }
                                    }
                                }

                                // Any failure in the receipt step, whether a missing default
                                // account or a failed insert, becomes isError. The header insert
                                // is then rolled back together with it, so a header is never left
                                // without its receipt.
                                if (NotSuccessCount > 0)
                                {
                                    isError = true;
                                }
                                #endregion
                            }


                            // Commit or rollback closes the transaction opened after the duplicate
                            // check, so the header and the receipt are kept or discarded together.
                            if (isError)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }


                            // The UID is added only when the bill was committed.
                            if (!isError) Result += model.UID.ToString() + ",";
                        }
                        else
                        {
                            // The transaction was opened before validation, so it is rolled back
                            // even though nothing was written. continue then skips adding the UID
                            // to Result.
                            db.RollbackTransaction();
                            continue;
                        }
                    }
                    else
                    {
                        // An already-imported record is reported the same way as a new success.
                        // The caller therefore gets the same UID on a re-run without a second bill
                        // being created.
                        Result += model.UID.ToString() + ",";
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // On any exception the transaction is rolled back, and only ex.Message,
                    // without the stack trace, is written to the error log. The record's UID is
                    // not added to Result.
                    db.RollbackTransaction();
                    var log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }

            // The comma-terminated list, such as "3,5,9,", is passed to StringHelper.LostStr
            // together with "," before it is returned.
            Result = StringHelper.LostStr(Result, ",");

            return Result;
        }


        /// <summary>
        /// 退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si)
        {
            // As in the charge import, a null db falls back to the soft database, and all later
            // calls share that object.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }

            int SuccessCount = 0;
            // Result collects RID values, not OrderIDs, each followed by a comma. It covers
            // returns that committed now or were already present.
            string Result = "";

            // Returns are stored in BillIndex under BillType "45". The duplicate check, header
            // insert and id read-back all use this value, so it must stay the same across all
            // three.
            string BillType = "45";

            foreach (var model in pq)
            {
                try
                {
                    // NotSuccessCount counts item-level failures within one return: an unknown
                    // product, a failed detail insert, or a failed success record. Any nonzero
                    // value rolls back the whole return.
                    int NotSuccessCount = 0;

                    #region 插入订单头
                    // The return bill code is "galleliaTH_" + OrderID + "_" + RID. For example,
                    // order "1001" with RID 7 gives "galleliaTH_1001_7". One order can therefore
                    // carry several returns, told apart by RID.
                    db.AddInParam("billcode", "galleliaTH_" + model.OrderID + "_" + model.RID);
                    db.AddInParam("BillType", BillType);
                    // A return whose code and type already exist in BillIndex is not imported
                    // again, and only its RID is added to Result.
                    DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool isError = false;
                        // The header, every detail row, the per-item success records and the total
                        // back-fill of one return all run inside this transaction.
                        db.BeginTransaction();

                        //获取会计期间
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        //部门ID
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;
                        //客户ID
                        string btypeid = "";
                        // Customer resolution: the customer matched by MemberCode through
                        // GetBtypeInfoByUserCode is used. An empty or unmatched MemberCode falls
                        // back to the shop default si.BtypeID, so an unknown customer never stops
                        // a return.
                        if (ValidationHelper.IsNullOrEmpty(model.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, model.MemberCode.ToString());
                            if (btypeinfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = btypeinfo.BtypeID;
                            }
                        }
                        //业务员id
                        string etypeid = "";
                        // Employee resolution follows the same pattern: the EtypeID matched from
                        // Employee, otherwise the shop default si.EtypeID.
                        if (ValidationHelper.IsNullOrEmpty(model.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, model.Employee.ToString());
                            if (einfo == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = einfo.EtypeID;
                            }
                        }
                        //仓库id
                        string ktypeid = "";
                        // Warehouse resolution: KUserCode is matched through
                        // GetKtypeInfoByUserCode, otherwise si.KtypeID is used. The resulting
                        // ktypeid is written to the header and to every detail row.
                        if (ValidationHelper.IsNullOrEmpty(model.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, model.KUserCode.ToString());
                            if (ktypeinfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = ktypeinfo.KtypeID;
                            }
                        }

                        #region 插入订单头
                        db.AddInParam("BillCode", "galleliaTH_" + model.OrderID + "_" + model.RID);
                        db.AddInParam("BillDate", model.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", BillType);
                        // Explain is the buyer memo passed through SubOrderCommentLength with 250
                        // as the limit argument.
                        db.AddInParam("Explain", SubOrderCommentLength(model.BuyerMemo, 250));

                        // The comment always starts with "gallelia:". Each shop flag set to "1"
                        // appends one labelled field followed by a space, so the order of these
                        // blocks is the order the fields appear in.
                        string comment = "gallelia:";
                        // Example: with only payname and orderno set to "1", the comment becomes
                        // "gallelia:付款方式：<PayName> 订单号：<OrderID> ", including the trailing space
                        // after each field.
                        if (si.payname == "1")
                        {
                            comment += "付款方式：" + model.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            comment += "订单号：" + model.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment += "收货人：" + model.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment += "手机：" + model.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment += "电话：" + model.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment += "收货地址：" + model.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            // The delivery name and DeliveryTime are joined with no separator
                            // between them.
                            comment += "配送方式：" + model.DlyName + model.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment += "物流配送费：" + model.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment += "经手人：" + model.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment += "运单号：" + model.TravelNo + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + model.AddName + "】,【电话：" + model.AddMobile + " " + model.AddTel + "】,配送方式：" + model.DlyName + ",物流配送费：" + model.DlyFee;
                        }
                        // The comment passed through SubOrderCommentLength(…, 250) is bound to the
                        // header here. The unshortened comment variable is shortened again the
                        // same way for every detail row below.
                        db.AddInParam("Comment", SubOrderCommentLength(comment, 250));

                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        // The TEL column receives the delivery method name DlyName, not a phone
                        // number. GetFinishOrders reads TEL back under the alias dlyname.
                        db.AddInParam("TEL", model.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        // waybillcode holds the tracking number TravelNo, which GetFinishOrders
                        // returns as dlyno.
                        db.AddInParam("waybillcode", model.TravelNo);
                        // totalmoney starts as FinalFee. When every item succeeds, it is
                        // overwritten after the item loop by the sum of the items' TaxTotal
                        // values.
                        db.AddInParam("totalmoney", model.FinalFee);
                        db.AddInParam("totalinmoney", 0);
                        // totalqty is taken from ItemsQty on the return as delivered and is not
                        // recomputed from the item rows.
                        db.AddInParam("totalqty", model.ItemsQty);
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
                        // Unlike the charge and outbound headers, the return header binds atypeid
                        // to a fixed account code through a parameter.
                        db.AddInParam("atypeid", "0000100001");

                        string strsql = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],
                                                          STypeID,
                                                          ifcheck,
                                                          ptypeid,
                                                          ktypeid2,
                                                            vipCZMoney,
                                                            ktypeid3,
                                                            checkTime,
                                                            IfAudit,
                                                            Assessor,
                                                            Audit_explain,
                                                            OtherInOutType,
                                                            atypeid,
                                                            draft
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
                                                          @DtypeId, @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,@atypeid,@draft
                                                        )";
                        // A failed header insert sets isError, which skips every item and leads to
                        // a rollback of the return.
                        bool result = db.ExecSQL(strsql);

                        if (!result)
                        {
                            isError = true;
                        }

                        #endregion

                        if (!isError)
                        {
                            #region 插入子订单
                            //获取刚插入的订单唯一ID
                            string BillNumberId = "";
                            db.AddInParam("billcode", "galleliaTH_" + model.OrderID + "_" + model.RID);
                            db.AddInParam("BillType", BillType);
                            // The id of the header just inserted is read back by code and type,
                            // taking the highest billNumberId. If nothing is found, isError is set
                            // and the items below are still attempted with an empty id, then
                            // rolled back.
                            DataTable dtBillIndex = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dtBillIndex == null || dtBillIndex.Rows.Count == 0)
                            {
                                isError = true;
                            }
                            else
                            {
                                BillNumberId = dtBillIndex.Rows[0]["billNumberId"].ToString();
                            }

                            List<OrderItemInfo> items = model.OrderItems;
                            // A return with a null or empty item list is treated as an error and
                            // rolled back, so no header without lines is kept.
                            if (items == null || items.Count == 0)
                            {
                                isError = true;
                            }
                            else
                            {
                                //流水总金额，用以回填到订单表
                                decimal alltotal = 0;
                                // Every item is processed even after a failure, so that all
                                // unknown products are reported. The outcome for the return as a
                                // whole is decided after the loop from NotSuccessCount.
                                foreach (var model2 in items)
                                {
                                    string ptypeid = "";
                                    ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, model2.Goods.ProductNo);
                                    if (pinfo == null)//拼接字符串，提示用户该产品没有货号
                                    {
                                        NotSuccessCount += 1;
                                        // For an unknown product, a not-found record is written
                                        // through InsertIntoNotSucOrders for this order, goods and
                                        // product. This call takes no db argument, unlike the
                                        // success record further down.
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(model.OrderID, model2.Goods.GoodsID.ToString(), model2.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + model2.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", model.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        ptypeid = pinfo.ProductID.ToString();

                                        db.AddInParam("billNumberID", BillNumberId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", model2.Qty);
                                        db.AddInParam("SalePrice", model2.Price);
                                        // Discount is fixed at 1 and DiscountPrice equals Price,
                                        // so no discount is recorded on return lines.
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", model2.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", model2.Total);

                                        //税额计算
                                        decimal TaxPrice = 0;
                                        decimal TaxTotal = 0;

                                        // Tax rate resolution: the item's own rate is used unless
                                        // it is empty, "0" or "0.00". In that case the shop's
                                        // importordertax is used, and when that is also empty or
                                        // "0" the rate becomes "0". A value such as "0.0" passes
                                        // these string tests and is parsed as zero below.
                                        string ptax = model2.Tax;

                                        if (ValidationHelper.IsNullOrEmpty(ptax) || ptax == "0" || ptax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                ptax = "0";
                                            }
                                            else
                                            {
                                                ptax = si.importordertax;//导入订单设置的税率
                                            }
                                        }
                                        // The rate is a percentage. For example, Price 50, Total
                                        // 100 and rate "13" give TaxPrice 50 + 50*13/100 = 56.5
                                        // and TaxTotal 100 + 100*13/100 = 113. A non-numeric rate
                                        // makes decimal.Parse throw, and the catch block then
                                        // rolls back the whole return.
                                        if (ValidationHelper.IsNullOrEmpty(ptax) || ptax == "0" || ptax == "0.00")
                                        {
                                            TaxPrice = model2.Price;
                                            TaxTotal = model2.Total;
                                        }
                                        else
                                        {
                                            TaxPrice = model2.Price + (model2.Price * decimal.Parse(ptax)) / 100;
                                            TaxTotal = model2.Total + (model2.Total * decimal.Parse(ptax)) / 100;
                                        }
                                        //税额计算完毕
                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal);

                                        // Each return line repeats the header comment instead of
                                        // an item memo.
                                        db.AddInParam("Comment", SubOrderCommentLength(comment, 250));
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", model2.Total);
                                        // The resolved rate string ptax, not the item's original
                                        // Tax, is stored, so the row shows the rate actually used
                                        // for TaxPrice and TaxTotal.
                                        db.AddInParam("Tax", ptax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        // OutFactoryDate is set to the time of import, not to a
                                        // date taken from the return.
                                        db.AddInParam("OutFactoryDate", DateTime.Now);

                                        bool result2 = db.ExecSQL(@"insert into saleBackBill(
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
                                                               OutFactoryDate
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
                                                               
                                                                @IsUnit2,
                                                                @InputCostPrice,
                                                                @GoodsOrder,
                                                               
                                                                @GoodsCostPrice,
                                                                @GoodsCostTotal,
                                                                @SaleTotal,
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,
                                                                @OutFactoryDate
                                                                )");
                                        if (!result2)
                                        {
                                            NotSuccessCount += 1;
                                        }
                                        else
                                        {
                                            // Only lines that were inserted successfully add their
                                            // TaxTotal to alltotal, which later replaces the
                                            // header's totalmoney.
                                            alltotal += TaxTotal;

                                            #region 插入操作记录表QctTable
                                            // After each line, a success record keyed by bill
                                            // code, goods id, product id, AppKey and RID is
                                            // written through the same db. A false result counts
                                            // as an item failure and rolls back the whole return,
                                            // including that record.
                                            if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + model.OrderID + "_" + model.RID, model2.Goods.GoodsID.ToString(), model2.Goods.ProductID.ToString(), si.AppKey, model.RID))
                                            {
                                                // SuccessCount only grows while no earlier item of
                                                // this return has failed. It is not part of the
                                                // returned string.
                                                if (NotSuccessCount <= 0)
                                                {
                                                    SuccessCount += 1;
                                                }
                                            }
                                            else
                                            {
                                                NotSuccessCount += 1;
                                            }
                                            #endregion
                                        }
                                    }
                                }//这里是for循环货物表

                                // One failing item rolls back the whole return, including lines
                                // already inserted. The total update only runs when every item
                                // succeeded.
                                if (NotSuccessCount > 0)
                                {
                                    isError = true;
                                }
                                else
                                {
                                    //回填订单
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", BillNumberId);
                                    // Back-fill: the header's totalmoney becomes the tax-inclusive
                                    // sum of the lines. For example, TaxTotal values of 113 and
                                    // 56.5 give 169.5, which replaces FinalFee.
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal where billNumberId=@billNumberId");
                                }
                            }
                            #endregion
                        }

                        // A single commit or rollback closes the transaction for this return,
                        // covering the header, the lines, the success records and the back-fill.
                        if (isError)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }

                        // The RID is returned for committed and already-imported returns. A
                        // rolled-back record or one that threw an exception is left out.
                        if (!isError) Result += model.RID + ",";
                    }
                    else
                    {
                        // An already-imported return is reported by RID like a fresh success, so a
                        // repeated run returns the same RIDs without creating duplicate bills.
                        Result += model.RID + ",";
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    // On an exception the return's transaction is rolled back and only the message
                    // is logged. Its RID is left out of Result.
                    db.RollbackTransaction();
                    var log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }

            // The RID list, such as "7,8,", is passed to StringHelper.LostStr with "," before
            // being returned.
            Result = StringHelper.LostStr(Result, ",");

            return Result;
        }

        /// <summary>
        /// 配送单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // A null db falls back to the soft database. This also covers
            // InsertOrderChuKuDan_QPQX, which receives this db and has no fallback of its own.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }

            //判断订单类型
            if (si.softordertype == "1")
            {
                // softordertype "1" writes orders to OrderIndex/OrderBill in this block. Any other
                // value, including null, goes to InsertOrderChuKuDan_QPQX at the end.
                // GetFinishOrders branches on the same setting.
                int SuccessCount = 0;
                string Result = "";

                // The method returns an XML document with one <Order> element per input order,
                // carrying its OrderId and a Status code. For example:
                // <Orders><Order><OrderId>1001</OrderId><Status>1</Status></Order></Orders>.
                string ResultXml = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
                string tempXml = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder OrderXml = new StringBuilder();

                //单据类型
                string BillType = ECSyncFactory.GetConfig().GetVchType(si);

                // BillType is fetched once through GetVchType(si) and shared by every order's
                // duplicate check, header insert and id read-back.
                foreach (var model in pq)
                {
                    // operationStatus starts at "1" and only failures change it. "5" marks a
                    // failed header insert, id read-back or an exception, "6" an order with no
                    // items, and "2" item failures. Orders that are committed and orders that were
                    // already imported both keep "1".
                    string operationStatus = "1";
                    try
                    {
                        // NotSuccessCount counts item failures for this order: unknown products,
                        // failed OrderBill inserts and failed success records.
                        int NotSuccessCount = 0;

                        #region 插入订单头
                        // The order bill code is source + OrderID. For example, source "gallelia_"
                        // with order "1001" gives "gallelia_1001". The listing queries select on
                        // the "gallelia_" pattern.
                        db.AddInParam("billcode", source + model.OrderID);
                        db.AddInParam("BillType", BillType);
                        // Duplicates are looked up in OrderIndex with the same code and type that
                        // the header insert uses. A match skips the order and leaves its status at
                        // "1".
                        DataTable dt = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            bool isError = false;
                            // The header, all order lines, the success records and the total
                            // back-fill of one order share this transaction.
                            db.BeginTransaction();

                            //获取会计期间
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            //部门ID(可为空)
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;
                            //客户ID
                            string btypeid = "";
                            // Customer resolution: the customer matched by MemberCode is used,
                            // otherwise the shop default si.BtypeID. Employee and warehouse below
                            // follow the same match-or-default pattern.
                            if (ValidationHelper.IsNullOrEmpty(model.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, model.MemberCode.ToString());
                                if (btypeinfo == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = btypeinfo.BtypeID;
                                }
                            }
                            //业务员id
                            string etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(model.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, model.Employee.ToString());
                                if (einfo == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = einfo.EtypeID;
                                }
                            }
                            //仓库id
                            string ktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(model.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, model.KUserCode.ToString());
                                if (ktypeinfo == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = ktypeinfo.KtypeID;
                                }
                            }

                            #region 插入订单头
                            db.AddInParam("BillCode", source + model.OrderID);
                            db.AddInParam("BillDate", model.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", BillType);
                            // Explain is the buyer memo passed through SubOrderCommentLength with
                            // the limit argument 250.
                            db.AddInParam("Explain", SubOrderCommentLength(model.BuyerMemo, 250));//订单备注，摘要（最多250个字符）

                            // The comment starts with "gallelia:". Each shop flag equal to "1"
                            // appends one labelled field.
                            string comment = "gallelia:";
                            //订单备注
                            if (si.payname == "1")
                            {
                                // Each field appended here is followed by a space. For example,
                                // with only payname set the comment is "gallelia:付款方式：<PayName> ".
                                comment += "付款方式：" + model.PayName + " ";
                            }
                            if (si.orderno == "1")
                            {
                                comment += "订单号：" + model.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                comment += "收货人：" + model.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                comment += "手机：" + model.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                comment += "电话：" + model.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                comment += "收货地址：" + model.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                comment += "配送方式：" + model.DlyName + model.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                comment += "物流配送费：" + model.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                comment += "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                comment += "经手人：" + model.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                comment += "运单号：" + model.TravelNo + " ";
                            }

                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = "网店销售订货单:给【" + model.AddName + "】,【电话：" + model.AddMobile + " " + model.AddTel + "】,配送方式：" + model.DlyName + ",物流配送费：" + model.DlyFee;
                            }

                            // The comment is shortened before the points-redemption marker is
                            // added. The marker therefore survives even when the comment was cut,
                            // and the final text can be longer than the 250 argument.
                            comment = SubOrderCommentLength(comment, 250);

                            // A null BuyerMemo makes Contains throw. The catch block then rolls
                            // back the order and sets status "5".
                            if (model.BuyerMemo.Contains("积分换购"))
                            {
                                comment += "【积分换购】";
                            }

                            db.AddInParam("Comment", comment);

                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            // The order header is written with checked "0" and BillStatus 0, while
                            // Checke receives the resolved employee id instead of a fixed code.
                            db.AddInParam("Checked", "0");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dtypeid);
                            // ReachDate is the day of import in yyyy-MM-dd form, not a date taken
                            // from the order.
                            db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("TEL", model.DlyName);
                            db.AddInParam("Checke", etypeid);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("BillStatus", 0);
                            db.AddInParam("GoodsNumber", "");
                            db.AddInParam("etypeid2", "");
                            db.AddInParam("WayMode", "");
                            db.AddInParam("WayBillCode", model.TravelNo);


                            // TotalMoney starts as FinalFee and is replaced by the sum of the
                            // lines' TaxTotal once every item succeeds. CustomerTotal is always
                            // written as 0.
                            db.AddInParam("TotalMoney", model.FinalFee);
                            db.AddInParam("TotalQty", model.ItemsQty);
                            db.AddInParam("CustomerTotal", 0);//本次付款金额

                            string strsql = @"INSERT INTO [OrderIndex] 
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
                                                          CustomerTotal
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
                                                          @reachDate,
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
                                                          @CustomerTotal
                                                        )";
                            // A failed header insert gives status "5" and skips the line step, and
                            // the order is rolled back.
                            bool result = db.ExecSQL(strsql);

                            if (!result)
                            {
                                operationStatus = "5";
                                isError = true;
                            }
                            #endregion

                            if (!isError)
                            {
                                #region 插入子订单
                                //获取刚插入的订单唯一ID
                                string BillNumberId = "";
                                db.AddInParam("billcode", source + model.OrderID);
                                db.AddInParam("BillType", BillType);
                                // The read-back queries OrderIndex, the table the header was just
                                // written to, and takes the highest billNumberId for this code and
                                // type.
                                DataTable dtBillIndex = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                if (dtBillIndex == null || dtBillIndex.Rows.Count == 0)
                                {
                                    operationStatus = "5";
                                    isError = true;
                                }
                                else
                                {
                                    BillNumberId = dtBillIndex.Rows[0]["billNumberId"].ToString();
                                }

                                // An order with a null or empty item list gets status "6" and is
                                // rolled back. If the read-back above also failed, this overwrites
                                // its "5".
                                List<OrderItemInfo> items = model.OrderItems;
                                if (items == null || items.Count == 0)
                                {
                                    operationStatus = "6";
                                    isError = true;
                                }
                                else
                                {
                                    //流水总金额，用以回填到订单表
                                    decimal alltotal = 0;

                                    // wu_code collects the ProductNo of each unknown item as a
                                    // comma list, for example "A1" and then "A1,B2". The first
                                    // code is added without a comma because the list is still
                                    // empty at that point.
                                    string wu_code = "";
                                    foreach (var model2 in items)
                                    {
                                        string ptypeid = "";
                                        // Products are matched by ProductNo. One unknown product
                                        // does not stop the loop, so every missing code in the
                                        // order ends up in wu_code.
                                        ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, model2.Goods.ProductNo);
                                        if (pinfo == null)//拼接字符串，提示用户该产品没有货号
                                        {
                                            NotSuccessCount += 1;
                                            wu_code += wu_code.Trim().Length == 0 ? model2.Goods.ProductNo : "," + model2.Goods.ProductNo;
                                        }
                                        else
                                        {
                                            ptypeid = pinfo.ProductID.ToString();

                                            db.AddInParam("billNumberID", BillNumberId);
                                            db.AddInParam("ptypeid", ptypeid);
                                            db.AddInParam("qty", model2.Qty);
                                            db.AddInParam("price", model2.Price);
                                            db.AddInParam("total", model2.Total);
                                            db.AddInParam("ReachQty", 0);
                                            // Item memo: null becomes an empty string, a memo
                                            // longer than 100 characters keeps its first 100, and
                                            // a shorter one is used unchanged.
                                            db.AddInParam("Comment", model2.ItemMemo != null && model2.ItemMemo.Length > 100 ? model2.ItemMemo.Substring(0, 100) : model2.ItemMemo == null ? "" : model2.ItemMemo);//子订单备注
                                            db.AddInParam("Checked", 0);
                                            db.AddInParam("TeamNO1", "");
                                            db.AddInParam("PassQty", 0);
                                            db.AddInParam("IsUnit2", 0);
                                            db.AddInParam("Discount", 1);
                                            db.AddInParam("DiscountPrice", model2.Price);

                                            //税额计算
                                            decimal TaxPrice = 0;
                                            decimal TaxTotal = 0;

                                            // Rate resolution is the same as for returns: the item
                                            // rate, then the shop's importordertax, then "0". For
                                            // example, an empty item rate with importordertax "6"
                                            // turns Price 200 into TaxPrice 212.
                                            string ptax = model2.Tax;

                                            if (ValidationHelper.IsNullOrEmpty(ptax) || ptax == "0" || ptax == "0.00")
                                            {
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    ptax = "0";
                                                }
                                                else
                                                {
                                                    ptax = si.importordertax;//导入订单设置的税率
                                                }
                                            }
                                            if (ValidationHelper.IsNullOrEmpty(ptax) || ptax == "0" || ptax == "0.00")
                                            {
                                                TaxPrice = model2.Price;
                                                TaxTotal = model2.Total;
                                            }
                                            else
                                            {
                                                TaxPrice = model2.Price + (model2.Price * decimal.Parse(ptax)) / 100;
                                                TaxTotal = model2.Total + (model2.Total * decimal.Parse(ptax)) / 100;
                                            }
                                            //税额计算完毕
                                            db.AddInParam("TaxPrice", TaxPrice);
                                            db.AddInParam("TaxTotal", TaxTotal);

                                            db.AddInParam("SaleTotal", model2.Total);
                                            db.AddInParam("Tax", ptax);
                                            db.AddInParam("KTypeID", ktypeid);
                                            db.AddInParam("Stypeid", stypeid);
                                            // The From and Request link columns and the reach
                                            // amounts start at zero for a newly imported order
                                            // line.
                                            db.AddInParam("FromBillNumberID", 0);
                                            db.AddInParam("FromBillID", 0);
                                            db.AddInParam("ReachTotal", 0);
                                            db.AddInParam("ReachTaxTotal", 0);
                                            db.AddInParam("RequestBillNumberID", 0);
                                            db.AddInParam("RequestBillID", 0);

                                            bool result2 = db.ExecSQL(@"insert into OrderBill(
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
                                                                RequestBillID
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
                                                                @RequestBillID
                                                                )");
                                            if (!result2)
                                            {
                                                NotSuccessCount += 1;
                                            }
                                            else
                                            {
                                                // Only lines that were inserted add their TaxTotal,
                                                // so alltotal is the tax-inclusive value of the
                                                // successful lines.
                                                alltotal += TaxTotal;

                                                #region 插入操作记录表QctTable
                                                // A success record keyed by bill code, goods id,
                                                // product id and AppKey is written per line through
                                                // the same db. Its failure counts like a failed
                                                // insert and rolls back the order.
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + model.OrderID, model2.Goods.GoodsID.ToString(), model2.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    if (NotSuccessCount <= 0)
                                                    {
                                                        SuccessCount += 1;
                                                    }
                                                }
                                                else
                                                {
                                                    NotSuccessCount += 1;
                                                }
                                                #endregion
                                            }
                                        }
                                    }//这里是for循环货物表

                                    // Item failures give status "2" and roll back the whole order,
                                    // including lines already written.
                                    if (NotSuccessCount > 0)
                                    {
                                        operationStatus = "2";
                                        isError = true;

                                        // Unknown products are reported once per order after the
                                        // loop, listing every code from wu_code. The date is the
                                        // full CreateTime text, not the yyyy-MM-dd form the return
                                        // import uses.
                                        if (wu_code.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(model.OrderID, "", "", si.AppKey, "商品编码为：" + wu_code + "的商品在管家婆软件里不存在", model.CreateTime.ToString());
                                    }
                                    else
                                    {
                                        //回填订单
                                        db.AddInParam("_alltotal", alltotal);
                                        db.AddInParam("billNumberId", BillNumberId);
                                        // Back-fill: TotalMoney becomes the sum of the lines'
                                        // TaxTotal values, for example 212 + 106 = 318, and
                                        // replaces FinalFee.
                                        db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                    }
                                }
                                #endregion
                            }

                            // One commit or rollback per order keeps the header and its lines
                            // together.
                            if (isError)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }

                            Result += model.OrderID + ",";
                        }
                        else
                        {
                            Result += model.OrderID + ",";
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // On an exception the order is rolled back, its message is logged, and its
                        // status is set to "5".
                        db.RollbackTransaction();
                        var log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);
                        operationStatus = "5";
                    }

                    // This append sits after the try/catch, so each order in pq gets exactly one
                    // <Order> element whichever path it took.
                    OrderXml.AppendFormat(tempXml, model.OrderID, operationStatus);
                }

                // The collected elements are placed inside the <Orders> wrapper. An empty pq gives
                // just the XML declaration and an empty Orders element.
                ResultXml = string.Format(ResultXml, OrderXml.ToString());

                return ResultXml;
            }
            else
            {
                // Any softordertype other than "1" delegates to the outbound-bill import, which
                // returns the same kind of XML status document.
                return InsertOrderChuKuDan_QPQX(db, pq, si, source);
            }
        }

        /// <summary>
        /// 出库单 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        protected string InsertOrderChuKuDan_QPQX(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // This method does not replace a null db itself. When it is called from ImportOrder,
            // the fallback there has already run.
            int SuccessCount = 0;
            string Result = "";

            // The XML templates and status codes match ImportOrder's OrderIndex path: "1" by
            // default, "5" for a failed header insert, read-back or exception, "6" for no items,
            // and "2" for item failures.
            string ResultXml = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
            string tempXml = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder OrderXml = new StringBuilder();

            //单据类型
            string BillType = ECSyncFactory.GetConfig().GetVchType(si);

            foreach (var model in pq)
            {
                // Status for this order, changed only on failure and appended to the XML after the
                // try/catch.
                string operationStatus = "1";
                try
                {
                    int NotSuccessCount = 0;

                    #region 插入订单头
                    db.AddInParam("billcode", source + model.OrderID);
                    db.AddInParam("BillType", BillType);
                    // Outbound bills are checked for duplicates in BillIndex, the table they are
                    // written to. A match skips the order and keeps status "1".
                    DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool isError = false;
                        // The BillIndex header, the SaleBill lines, the success records and the
                        // total back-fill share this transaction.
                        db.BeginTransaction();

                        //获取会计期间
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        //部门ID(可为空)
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;
                        //客户ID
                        string btypeid = "";
                        // Customer, employee and warehouse are each resolved by matching the
                        // order's code first and then falling back to the shop default, as in the
                        // other order paths.
                        if (ValidationHelper.IsNullOrEmpty(model.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, model.MemberCode.ToString());
                            if (btypeinfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = btypeinfo.BtypeID;
                            }
                        }
                        //业务员id
                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(model.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, model.Employee.ToString());
                            if (einfo == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = einfo.EtypeID;
                            }
                        }
                        //仓库id
                        string ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(model.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, model.KUserCode.ToString());
                            if (ktypeinfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = ktypeinfo.KtypeID;
                            }
                        }

                        #region 插入订单头
                        db.AddInParam("BillCode", source + model.OrderID);
                        db.AddInParam("BillDate", model.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", BillType);
                        // Explain is the buyer memo passed through SubOrderCommentLength(…, 250).
                        db.AddInParam("Explain", SubOrderCommentLength(model.BuyerMemo, 250));//订单备注，摘要（最多250个字符）

                        // The comment starts with "gallelia:", plus one labelled field for each
                        // shop flag equal to "1".
                        string comment = "gallelia:";
                        //订单备注
                        if (si.payname == "1")
                        {
                            comment += "付款方式：" + model.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            comment += "订单号：" + model.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment += "收货人：" + model.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment += "手机：" + model.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment += "电话：" + model.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment += "收货地址：" + model.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment += "配送方式：" + model.DlyName + model.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment += "物流配送费：" + model.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment += "经手人：" + model.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment += "运单号：" + model.TravelNo + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + model.AddName + "】,【电话：" + model.AddMobile + " " + model.AddTel + "】,配送方式：" + model.DlyName + ",物流配送费：" + model.DlyFee;
                        }

                        // The points-redemption marker is added after shortening, so it is always
                        // kept and can push the comment past the 250 argument.
                        comment = SubOrderCommentLength(comment, 250);

                        // A null BuyerMemo throws here and ends in the catch block with status
                        // "5".
                        if (model.BuyerMemo.Contains("积分换购"))
                        {
                            comment += "【积分换购】";
                        }

                        db.AddInParam("Comment", comment);

                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        // Outbound headers use a fixed Checke code, draft true and ifcheck "f".
                        // GetFinishOrders only reports BillIndex rows whose ifcheck is 't'.
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        // As in the return import, TEL holds the delivery method name and
                        // waybillcode holds the tracking number. GetFinishOrders reads them back
                        // as dlyname and dlyno.
                        db.AddInParam("TEL", model.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", model.TravelNo);


                        // totalmoney starts as FinalFee and is replaced by the lines' TaxTotal sum
                        // when all items succeed.
                        db.AddInParam("totalmoney", model.FinalFee);
                        db.AddInParam("totalinmoney", 0);
                        db.AddInParam("totalqty", model.ItemsQty);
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

                        // This column list matches the charge-log insert except that it has no
                        // alertday or atypeid, so those columns are not set for outbound bills.
                        string strsql = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,draft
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,@draft
                                                        )";
                        // Here the line step sits in the else of the header result, so a failed
                        // header insert goes straight to rollback with status "5".
                        bool result = db.ExecSQL(strsql);

                        if (!result)
                        {
                            operationStatus = "5";
                            isError = true;
                        }
                        else
                        {
                            #region 插入子订单
                            //获取刚插入的订单唯一ID
                            string BillNumberId = "";
                            db.AddInParam("billcode", source + model.OrderID);
                            db.AddInParam("BillType", BillType);
                            // The header id is read back from BillIndex by code and type, taking
                            // the highest billNumberId.
                            DataTable dtBillIndex = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dtBillIndex == null || dtBillIndex.Rows.Count == 0)
                            {
                                operationStatus = "5";
                                isError = true;
                            }
                            else
                            {
                                BillNumberId = dtBillIndex.Rows[0]["billNumberId"].ToString();
                            }

                            List<OrderItemInfo> items = model.OrderItems;
                            // No items gives status "6" and a rollback. This overwrites a "5" from
                            // a failed read-back just above.
                            if (items == null || items.Count == 0)
                            {
                                operationStatus = "6";
                                isError = true;
                            }
                            else
                            {
                                //流水总金额，用以回填到订单表
                                decimal alltotal = 0;

                                // wu_code collects unknown ProductNo values as a comma list that
                                // is reported once after the loop.
                                string wu_code = "";
                                foreach (var model2 in items)
                                {
                                    string ptypeid = "";
                                    ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, model2.Goods.ProductNo);
                                    if (pinfo == null)//拼接字符串，提示用户该产品没有货号
                                    {
                                        NotSuccessCount += 1;
                                        wu_code += wu_code.Trim().Length == 0 ? model2.Goods.ProductNo : "," + model2.Goods.ProductNo;
                                    }
                                    else
                                    {
                                        // From here on the product is known, and the line is built
                                        // with the resolved ptypeid.
                                        ptypeid = pinfo.ProductID.ToString();

                                        db.AddInParam("billNumberID", BillNumberId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", model2.Qty);
                                        db.AddInParam("SalePrice", model2.Price);
                                        // The discount is fixed at 1 with DiscountPrice equal to
                                        // Price, and the cost fields are 0 or -1 for every
                                        // imported line.
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", model2.Price);
                                        db.AddInParam("costprice", 0);//	单位成本价
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", model2.Total);

                                        //税额计算
                                        decimal TaxPrice = 0;
                                        decimal TaxTotal = 0;

                                        string ptax = model2.Tax;

                                        // Rate resolution: the item rate, then the shop's
                                        // importordertax, then "0". For example, rate "10" turns
                                        // Price 30 into TaxPrice 33 and Total 60 into TaxTotal 66.
                                        // A non-numeric rate makes decimal.Parse throw and the
                                        // order is rolled back.
                                        if (ValidationHelper.IsNullOrEmpty(ptax) || ptax == "0" || ptax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                ptax = "0";
                                            }
                                            else
                                            {
                                                ptax = si.importordertax;//导入订单设置的税率
                                            }
                                        }
                                        if (ValidationHelper.IsNullOrEmpty(ptax) || ptax == "0" || ptax == "0.00")
                                        {
                                            TaxPrice = model2.Price;
                                            TaxTotal = model2.Total;
                                        }
                                        else
                                        {
                                            TaxPrice = model2.Price + (model2.Price * decimal.Parse(ptax)) / 100;
                                            TaxTotal = model2.Total + (model2.Total * decimal.Parse(ptax)) / 100;
                                        }
                                        //税额计算完毕
                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal);

                                        // The item memo is shortened to 100 characters, and a null
                                        // memo becomes an empty string.
                                        db.AddInParam("Comment", model2.ItemMemo != null && model2.ItemMemo.Length > 100 ? model2.ItemMemo.Substring(0, 100) : model2.ItemMemo == null ? "" : model2.ItemMemo);//子订单备注
                                        // Every SaleBill line is written with OrderID -1 and
                                        // BackQty 0. The delivery branch of GetFinishOrders joins
                                        // salebill.orderid to orderbill.orderid.
                                        db.AddInParam("OrderID", -1);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("BackQty", 0);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", model2.Total);
                                        db.AddInParam("Tax", ptax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        // ShareFee is 0 and OutFactoryDate is the time of import
                                        // on every line.
                                        db.AddInParam("ShareFee", 0);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);//出厂日期

                                        bool result2 = db.ExecSQL(@"insert into SaleBill(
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
                                                                ShareFee,OutFactoryDate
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
                                                                @ShareFee,@OutFactoryDate
                                                                )");
                                        if (!result2)
                                        {
                                            NotSuccessCount += 1;
                                        }
                                        else
                                        {
                                            // Only lines that were inserted add their TaxTotal to
                                            // alltotal.
                                            alltotal += TaxTotal;

                                            #region 插入操作记录表QctTable
                                            // A per-line success record goes through the same db
                                            // and transaction. A false result counts as a failure
                                            // and rolls back the order.
                                            if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + model.OrderID, model2.Goods.GoodsID.ToString(), model2.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (NotSuccessCount <= 0)
                                                {
                                                    SuccessCount += 1;
                                                }
                                            }
                                            else
                                            {
                                                NotSuccessCount += 1;
                                            }
                                            #endregion
                                        }
                                    }
                                }//这里是for循环货物表

                                // Item failures set status "2" and roll back the whole bill.
                                // Unknown product codes are then reported once in a combined
                                // not-found record.
                                if (NotSuccessCount > 0)
                                {
                                    operationStatus = "2";
                                    isError = true;

                                    if (wu_code.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(model.OrderID, "", "", si.AppKey, "商品编码为：" + wu_code + "的商品在管家婆软件里不存在", model.CreateTime.ToString());
                                }
                                else
                                {
                                    //回填订单
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", BillNumberId);
                                    // Back-fill: BillIndex.totalmoney becomes the sum of line
                                    // TaxTotal values, replacing FinalFee.
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal  where billNumberId=@billNumberId");
                                }
                            }
                            #endregion
                        }

                        // One commit or rollback per order keeps the BillIndex header and its
                        // SaleBill lines together.
                        if (isError)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }

                        Result += model.OrderID + ",";
                        #endregion
                    }
                    else
                    {
                        // An order already present in BillIndex is skipped, and its status stays
                        // "1".
                        Result += model.OrderID + ",";//报订单重复提取的订单
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    // On an exception the order is rolled back, the message is logged, and the
                    // order is reported with status "5".
                    db.RollbackTransaction();
                    var log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                    operationStatus = "5";
                }

                // Each input order adds exactly one XML element after its try/catch, whatever the
                // outcome.
                OrderXml.AppendFormat(tempXml, model.OrderID, operationStatus);
            }

            // An empty pq gives an Orders element with no children.
            ResultXml = string.Format(ResultXml, OrderXml.ToString());

            return ResultXml;
        }


        /// <summary>
        /// 获取已完成订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override DataTable GetFinishOrders(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the soft database.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }

            // The query is chosen by the same softordertype "1" test as ImportOrder. Both variants
            // keep bills with ifcheck 't' whose code is listed in EcShopSyncOrder and whose code
            // or Comment matches '%gallelia_%'. The delivery variant also needs OrderIndex
            // billtype 300 and excludes order/bill pairs already in EcShopSyncOrderTemp, and the
            // outbound variant needs BillIndex billtype 11. In LIKE, the underscore matches any
            // single character.
            string sql = "";
            //判断订单类型
            if (si.softordertype == "1")
            {
                //配送单

                #region 配送单 利用 EcShopSyncOrder表同步数据
                sql = @"
SELECT  a1.TEL AS dlyname, a1.WayBillCode AS dlyno, d1.billcode AS Number,
        CASE WHEN d1.OrderState = 1
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + d1.billcode + ''';
delete from [EcShopSyncOrder] where orderid=''' + d1.billcode + ''';'
             ELSE '
insert into EcShopSyncOrderTemp(orderid,billnumid) values(''' + d1.billcode
                  + ''',''' + a1.BillCode + ''');'
        END AS tempSQL,b1.saleprice AS TotalMoney,
        ( SELECT    usercode
          FROM      stock
          WHERE     typeid = b1.ktypeid ) AS kusercode,
        ( SELECT    usercode
          FROM      ptype
          WHERE     typeid = b1.ptypeid ) AS pusercode, b1.qty AS qty
FROM    billindex a1
        LEFT JOIN salebill b1 ON a1.billnumberid = b1.billnumberid
        LEFT JOIN orderbill c1 ON b1.orderid = c1.orderid
        LEFT JOIN OrderIndex d1 ON c1.billNumberID = d1.billNumberId
WHERE   a1.ifcheck = 't'
        AND c1.ktypeid IS NOT NULL
        AND d1.billtype = 300
        AND d1.billcode IN ( SELECT DISTINCT
                                    orderid
                             FROM   [EcShopSyncOrder] )
        AND d1.billcode + a1.BillCode NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp )
        AND ( d1.billcode LIKE '%gallelia_%'
              OR d1.Comment LIKE '%gallelia_%'
            )
ORDER BY d1.billcode DESC, a1.TEL DESC, a1.WayBillCode DESC";
                #endregion
            }
            else
            {
                //出库单
                sql = @"
SELECT  a1.billcode AS Number, a1.TEL AS dlyname, a1.WayBillCode AS dlyno,
        'delete from [EcShopSyncOrder] where orderid=''' + a1.billcode + ''';'
        AS tempSQL, b1.saleprice AS TotalMoney,
        ( SELECT    usercode
          FROM      stock
          WHERE     typeid = b1.ktypeid ) AS kusercode,
        ( SELECT    usercode
          FROM      ptype
          WHERE     typeid = b1.ptypeid ) AS pusercode, b1.qty AS qty
FROM    billindex a1
        LEFT JOIN salebill b1 ON a1.billnumberid = b1.billnumberid
WHERE   a1.ifcheck = 't'
        AND b1.ktypeid IS NOT NULL
        AND a1.billtype = 11
        AND a1.billcode IN ( SELECT DISTINCT
                                    orderid
                             FROM   [EcShopSyncOrder] )
        AND ( a1.billcode LIKE '%gallelia_%'
              OR a1.Comment LIKE '%gallelia_%'
            )
ORDER BY a1.billcode DESC, a1.TEL DESC, a1.WayBillCode DESC";
            }

            // Each row is one sale line: bill number, TEL as dlyname, WayBillCode as dlyno,
            // saleprice, qty, and the warehouse and product user codes from subqueries. tempSQL
            // holds SQL text per row. In the delivery variant it deletes the order from both sync
            // tables when OrderState is 1 and otherwise records the order/bill pair in
            // EcShopSyncOrderTemp. In the outbound variant it deletes the order from
            // EcShopSyncOrder.
            DataTable dt = db.GetDataTable(sql);
            // A query that fails and a query with no rows both return null, so callers must test
            // for null rather than for an empty table.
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
        /// 分页获取已下载的订单（订单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override DataTable GetDownloadOrders(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // db has no null fallback here and is configured in steps: page size, source table,
            // fixed filter, display columns, search condition and sort are all set before
            // GetResultToTable runs the paged query and fills rowCount and pageCount.
            db.PageSize = 20;
            db.AddSelect("OrderIndex a", "a.Billcode");
            // Only OrderIndex codes containing gallelia or taobao followed by at least one
            // character are listed, since the underscore is a LIKE wildcard.
            db.AddFilter("(a.Billcode  like '%gallelia_%' or a.Billcode  like '%taobao_%')");
            // Columns get Chinese display aliases. orderstate 1 shows as 已完成, and every other
            // value, including 0, shows as 未处理.
            db.ColumnNames = "a.Billcode as 订单编号,a.total as 总金额,a.date as 订单日期,a.totalqty as 数量,case when a.orderstate=0 then '未处理'  when a.orderstate=1 then '已完成' else '未处理' end as 订单状态,a.Comment as 订单摘要";
            // The search text no is added as a LIKE condition on a.Number through
            // AddWhereByTextBox.
            db.AddWhereByTextBox("a.Number", no, QueryOperator.Like);
            db.SortColumnNames = "a.Date desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            // An empty page returns null instead of an empty table, while rowCount and pageCount
            // are still set by GetResultToTable.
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
        /// 分页获取已下载的订单（出库单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // The same paged setup runs over BillIndex, the table written by the outbound import
            // and the charge and return imports.
            db.PageSize = 20;
            db.AddSelect("BillIndex a", "a.Billcode");
            db.AddFilter("(a.Billcode like '%gallelia_%' or a.Billcode  like '%taobao_%')");
            db.ColumnNames = "a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,a.Comment as 订单摘要";
            // Here the search text filters a.Billcode, and results are ordered by newest BillDate
            // first, 20 per page.
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.Like);
            db.SortColumnNames = "a.BillDate desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            // As in GetDownloadOrders, an empty result comes back as null.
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
        /// 获取已完成的退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="appkey"></param>
        /// <returns></returns>
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            // Always returns null, so finished returns are never read from this database through
            // this class.
            return null;
        }
    }
}
