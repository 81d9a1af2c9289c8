/*
 * Writes web-shop records into the ERP's bill tables and reads finished ERP bills back for the
 * shop side. The import methods loop over their input and skip any entry whose bill code already
 * exists. Otherwise each entry gets one transaction: write a header row, read back its newest
 * billNumberId, then write detail rows, rolling back if any step fails. Results go back either as
 * a comma-joined id list or as an XML document with one status per order. The read methods select
 * bills marked with "gallelia" in code, comment or web id, and either map them onto OrderInfo or
 * return raw tables. Every statement runs through one IDataBase, and parameters are added again
 * before each query.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.BsCode;
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V93
{
    /// <summary>
    /// Bill import and export for this ERP variant, overriding BaseOrder. The import paths share
    /// one pattern: duplicate check by bill code and type, BeginTransaction, header insert,
    /// read-back of billNumberId, detail inserts that count failures in retint, then rollback or
    /// commit. The private helpers here resolve units, cargo slots and accounts from the same open
    /// IDataBase, so they run inside whatever transaction the caller has begun.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// Imports member top-up records as BillIndex bills of type 4, each paired with one
        /// gatheringBill receipt row. Returns the UIDs of logs that are now in the ERP, whether
        /// written in this call or found already present. Logs that failed or were skipped are left
        /// out so the caller can send them again.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // Without a caller-supplied database, a connection from DatabaseContext.GetSoftDB is
            // used for the whole loop.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            int s = 0;
            string re = "";
            // Bill type 4 is used for the duplicate check, the header insert and the read-back
            // alike. A different value in any one of them would let the same top-up be written
            // twice or make the read-back miss the new row.
            string type = "4";
            foreach (var log in li)
            {
                // Set only after BeginTransaction, so the catch below rolls back only when a
                // transaction was actually opened. A failure in the duplicate check therefore
                // needs no rollback.
                bool inTransaction = false;
                try
                {
                    // Counts failed steps for this one log: a missing default account or a failed
                    // receipt insert. Any value above zero forces a rollback.
                    int retint = 0;
                    // Top-up bill code is "gallelia_UC_" + UserID + "-" + SerialNumber + "_" + UID.
                    // It must stay identical across the duplicate check, the insert, Audit_explain
                    // and the read-back.
                    db.AddInParam("billcode", "gallelia_UC_" + log.UserID + "-" + log.SerialNumber + "_" + log.UID);
                    db.AddInParam("BillType", type);
                    // The duplicate check runs before the transaction opens. A bill already
                    // present counts as done, so sending the same log twice writes one bill and
                    // still reports its UID both times.
                    var dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool isRollback = false;
                        // One transaction per log, so a failure rolls back only that top-up and
                        // the loop moves on to the next one.
                        db.BeginTransaction();
                        inTransaction = true;
                        string buyId = "";
                        bool ifok = false;
                        // Unlike sales orders, a top-up has no fallback customer. If the user code
                        // is empty or unknown, nothing is written and the UID is not reported.
                        if (ValidationHelper.IsNullOrEmpty(log.UserCode.ToString()))
                        {

                            ifok = false;
                        }
                        else
                        {
                            // Customer lookup by the log's user code. A null UserCode throws at
                            // ToString, which the catch logs, and the UID is then not reported.
                            BtypeInfo b = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, log.UserCode.ToString());
                            if (b == null)
                            {
                                ifok = false;
                            }
                            else
                            {
                                ifok = true;
                                buyId = b.BtypeID;
                            }
                        }

                        if (ifok)
                        {
                            #region 客户充值
                            // The accounting period comes from configuration through the same
                            // connection and is stored on the header.
                            string _period = ECSyncFactory.GetConfig().GetPeriod(db);

                            // Department, branch, employee and warehouse all come from the shop
                            // settings. A top-up has no order fields to override them.
                            string dytypeid = si.DtypeID;
                            string disid = si.StypeID;
                            string sysid = si.EtypeID;
                            string sckid = si.KtypeID;
                            db.AddInParam("BillCode", "gallelia_UC_" + log.UserID + "-" + log.SerialNumber + "_" + log.UID);
                            db.AddInParam("BillDate", log.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", type);
                            // Description is cut to its first 200 characters for both Explain and
                            // Comment. A 250-character text keeps characters 0 to 199. A null
                            // Description throws here and is handled by the catch.
                            db.AddInParam("Explain", log.Description.Length > 200 ? log.Description.Substring(0, 200) : log.Description);
                            db.AddInParam("Comment", log.Description.Length > 200 ? log.Description.Substring(0, 200) : log.Description);
                            db.AddInParam("BtypeId", buyId);
                            db.AddInParam("EtypeId", sysid);
                            db.AddInParam("Ktypeid", sckid);
                            db.AddInParam("STypeID", disid);
                            // The checker column is filled with the fixed code "00001", not with
                            // the shop employee used for EtypeId.
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", _period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dytypeid);
                            // The bill is written as a draft.
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", "");
                            db.AddInParam("PackWay", "");
                            // An empty shop tax setting becomes "0", so the header never receives
                            // an empty Tax value.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", "");
                            // The top-up amount BMoney is the bill total, and also NTotalMoney
                            // below. The received amount, quantity and vipCZMoney are all zero.
                            db.AddInParam("totalmoney", log.BMoney);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("totalqty", 0);
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);  //充值金额
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", "gallelia_UC_" + log.UserID + "-" + log.SerialNumber + "_" + log.UID);
                            db.AddInParam("OtherInOutType", "-1");
                            db.AddInParam("CID", 1);
                            db.AddInParam("rate", 1);
                            db.AddInParam("NTotalMoney", log.BMoney);
                            // Besides the bound parameters, the insert writes alertday 9999 and an
                            // empty atypeid as literals, and passes @btypeid again for
                            // DealBTypeID, so the dealing customer equals the bill customer. The
                            // list of column names and the VALUES list must stay in the same
                            // order.
                            string sql = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,rate,NTotalMoney,DealBTypeID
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@rate,@NTotalMoney,@btypeid
                                                        )";
                            // A failed header insert goes straight to rollback. The read-back and
                            // the receipt are skipped.
                            if (!db.ExecSQL(sql))
                                isRollback = true;
                            else
                            {
                                string billIndex = "";
                                db.AddInParam("billcode", "gallelia_UC_" + log.UserID + "-" + log.SerialNumber + "_" + log.UID);
                                db.AddInParam("BillType", type);
                                // The new bill's billNumberId is read back as the highest id with
                                // this code and type. The gatheringBill row is linked to the
                                // header through that id.
                                var billIndexDT = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                // A failed read-back sets the rollback flag but does not stop the
                                // steps below. The receipt insert may still run with an empty
                                // billNumberId, and the flag rolls it all back at the end.
                                if (billIndexDT == null || billIndexDT.Rows.Count == 0)
                                {
                                    isRollback = true;
                                }
                                else
                                {
                                    billIndex = billIndexDT.Rows[0]["billNumberId"].ToString();
                                }

                                //收款帐户
                                string atypeId = "";
                                // The default account supplies the AtypeId for the receipt row.
                                // With no default account nothing is received, retint rises, and
                                // the top-up is rolled back.
                                DataTable atypeDT = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                if (atypeDT == null || atypeDT.Rows.Count == 0)
                                {
                                    retint++;
                                }
                                else
                                {
                                    // The account id is taken from the "nid" column of the first
                                    // row that GetDefaultAtype returns.
                                    atypeId = atypeDT.Rows[0]["nid"].ToString();
                                    db.AddInParam("BillNumberId", billIndex);
                                    db.AddInParam("Comment", log.Description.Length > 200 ? log.Description.Substring(0, 200) : log.Description);
                                    db.AddInParam("AtypeId", atypeId);
                                    db.AddInParam("total", log.BMoney);
                                    db.AddInParam("TeamNo", "");
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("Stypeid", disid);
                                    db.AddInParam("ntotal", log.BMoney);
                                    db.AddInParam("vipcardid", -1);
                                    // The receipt carries the same amount as the header, in total
                                    // and in ntotal, and vipcardid -1. Comment repeats the
                                    // 200-character cut of Description.
                                    bool t = db.ExecSQL(@"insert into gatheringBill(
                                                                BillNumberId,
                                                                
                                                                Comment,
                                                                AtypeId,
                                                                total,
                                                                TeamNo,
                                                                TeamNO1,
                                                                Stypeid,
                                                                ntotal,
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
                                                                @ntotal,
                                                                @vipcardid 
                                                                )");
                                    if (!t)
                                    {
                                        retint++;
                                    }
                                    else
                                    {
                                        if (retint <= 0)
                                        {
                                            s++;
                                        }
                                    }
                                }
                                // A missing account or a failed receipt turns into rollback here.
                                // A read-back failure has already set the flag above.
                                if (retint > 0)
                                {
                                    isRollback = true;
                                }
                            }

                            #endregion
                            // Commit happens only when the header, the read-back and the receipt
                            // all succeeded.
                            if (isRollback)
                            {
                                db.RollbackTransaction();

                            }
                            else
                            {
                                db.CommitTransaction();
                                // Only a committed bill reports its UID, so a rolled-back one
                                // can be sent again.
                                re += log.UID.ToString() + ",";

                            }

                        }
                        else
                        {
                            // An unresolved customer ends the opened transaction without writing
                            // anything. Its UID is left out of the result.
                            db.RollbackTransaction();
                        }
                    }
                    else
                    {
                        // The bill already existed, so this log is reported as done without any
                        // write.
                        re += log.UID.ToString() + ",";
                    }

                }
                catch (Exception ex)
                {
                    // An exception ends only this log. It is rolled back when its transaction had
                    // started, the message is logged, and its UID is not reported.
                    if (inTransaction) db.RollbackTransaction();
                    var logw = LogHelper.GetLogger();
                    logw.Content.AppendNewLine(ex.Message);
                    logw.WriteLog(LogType.Error);
                }
            }
            // Every id was appended with a trailing comma, for example "11,12,". The string goes
            // through LostStr with "," before it is returned.
            re = StringHelper.LostStr(re, ",");
            return re;
        }
        /// <summary>
        /// Imports shop return orders as BillIndex bills of type 45, with detail rows in
        /// saleBackBill. Each return is keyed by OrderID and RID. The RIDs of returns that are now
        /// in the ERP are returned comma-joined, including those found already present.
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            int s = 0;
            string re = "";
            // Bill type 45 is shared by the duplicate check, the insert and the read-back.
            // GetFinishTuiHuodanOrders selects BillType 45 as well.
            string type = "45";
            foreach (var order in pq)
            {
                bool inTransaction = false;
                try
                {
                    int retint = 0;
                    // Return bill code is "galleliaTH_" + OrderID + "_" + RID.
                    // GetFinishTuiHuodanOrders finds these bills by the "galleliaTH_" prefix, and
                    // joins them on EcShopSyncTuiHuoOrder.
                    db.AddInParam("billcode", "galleliaTH_" + order.OrderID + "_" + order.RID);
                    db.AddInParam("BillType", type);
                    // An existing return bill is reported as done and not written again.
                    var dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool isRollback = false;
                        db.BeginTransaction();
                        inTransaction = true;
                        // The period is read inside the transaction, through the same connection
                        // used for the inserts.
                        string _period = ECSyncFactory.GetConfig().GetPeriod(db);

                        string dytypeid = si.DtypeID;
                        string disid = si.StypeID;
                        string buyId = "";
                        // Customer: the member's own record when its code resolves, otherwise the
                        // shop default BtypeID. An empty or unknown member still produces a bill.
                        if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                            buyId = si.BtypeID;
                        else
                        {
                            BtypeInfo b = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                            if (b == null)
                            {
                                buyId = si.BtypeID;
                            }
                            else
                            {
                                buyId = b.BtypeID;
                            }
                        }
                        string ownId = "";
                        // Employee: the order's employee when its code resolves, otherwise the
                        // shop default EtypeID.
                        if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                            ownId = si.EtypeID;
                        else
                        {
                            EmployeeInfo b = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                            if (b == null)
                            {
                                ownId = si.EtypeID;
                            }
                            else
                            {
                                ownId = b.EtypeID;
                            }
                        }
                        string sckid = "";
                        // Warehouse: a resolved warehouse also replaces the branch with the
                        // warehouse's own StypeID. A missing or unknown code keeps the shop's
                        // warehouse and branch.
                        if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                            sckid = si.KtypeID;
                        else
                        {
                            KtypeInfo b = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                            if (b == null)
                            {
                                sckid = si.KtypeID;
                            }
                            else
                            {
                                sckid = b.KtypeID;
                                disid = b.StypeID;
                            }
                        }

                        // The account lookup runs after the warehouse step on purpose, because
                        // that step may have changed disid. The result goes to ATypeID1, or empty
                        // when no BillAtype row matches.
                        string atypeID = GetAtypeid(db, disid, type);
                        // The cargo slot belongs to the resolved warehouse, and it falls back to
                        // "1" when that warehouse has none.
                        string cargoid = GetCurrentCargoID(db, sckid);
                        db.AddInParam("BillCode", "galleliaTH_" + order.OrderID + "_" + order.RID);
                        db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", type);
                        // BuyerMemo is cut to 200 characters for Explain. A null memo throws at
                        // Length and the catch handles it.
                        string orderComment = order.BuyerMemo;
                        if (orderComment.Length > 200) orderComment = orderComment.Substring(0, 200);
                        db.AddInParam("Explain", orderComment);
                        string comment = "";
                        // The comment starts with "gallelia:" and then appends one labelled field
                        // for each shop flag equal to "1". For example, only orderno set gives
                        // "gallelia:" plus the order-number label and OrderID.
                        comment += "gallelia:";
                        if (si.payname == "1")
                        {
                            comment += "付款方式：" + order.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            comment += "订单号：" + order.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment += "收货人：" + order.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment += "手机：" + order.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment += "电话：" + order.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment += "收货地址：" + order.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment += "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment += "物流配送费：" + order.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment += "经手人：" + order.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment += "运单号：" + order.TravelNo + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                        }
                        // The assembled comment is limited to 150 characters through
                        // SubOrderCommentLength before it is stored. The same text is cut again to
                        // 200 for each detail row.
                        comment = SubOrderCommentLength(comment, 150);
                        db.AddInParam("Comment", comment);
                        db.AddInParam("BtypeId", buyId);
                        db.AddInParam("EtypeId", ownId);
                        db.AddInParam("Ktypeid", sckid);
                        db.AddInParam("STypeID", disid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", _period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dytypeid);
                        db.AddInParam("draft", true);
                        // The TEL column receives the delivery method name, and waybillcode below
                        // receives the tracking number TravelNo.
                        db.AddInParam("TEL", order.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", order.TravelNo);
                        db.AddInParam("totalinmoney", 0);
                        // FinalFee and ItemsQty are only initial values. After all detail rows
                        // succeed, the header totals are overwritten with the sums computed from
                        // the rows.
                        db.AddInParam("totalmoney", order.FinalFee);
                        db.AddInParam("totalqty", order.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);  //充值金额
                        db.AddInParam("checkTime", DateTime.Now);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        db.AddInParam("Audit_explain", "galleliaTH_" + order.OrderID + "_" + order.RID);
                        db.AddInParam("OtherInOutType", "-1");
                        db.AddInParam("CID", 1);
                        db.AddInParam("DealBTypeID", buyId);
                        db.AddInParam("Ntotalmoney", order.FinalFee);
                        db.AddInParam("ATypeID1", atypeID);
                        // Literal values in this insert are alertday 3, an empty atypeid and Rate
                        // 1. The top-up insert uses 9999 for alertday, so the two SQL texts differ
                        // there.
                        string sql = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1,Rate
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,3,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@ATypeID1,1
                                                        )";
                        // When the header insert fails, the transaction is rolled back and no
                        // detail rows are attempted.
                        if (!db.ExecSQL(sql))
                            isRollback = true;
                        else
                        {
                            string billIndex = "";
                            db.AddInParam("billcode", "galleliaTH_" + order.OrderID + "_" + order.RID);
                            db.AddInParam("BillType", type);
                            // The newest billNumberId for this code and type is read back and
                            // links every saleBackBill row to this header.
                            var billIndexDT = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (billIndexDT == null || billIndexDT.Rows.Count == 0)
                            {
                                isRollback = true;
                            }
                            else
                            {
                                billIndex = billIndexDT.Rows[0]["billNumberId"].ToString();
                            }
                            #region 明细插入
                            // A return without items cannot be imported, so it is rolled back and
                            // its RID is not reported.
                            List<OrderItemInfo> li = order.OrderItems;
                            if (li == null || li.Count == 0)
                            {
                                isRollback = true;
                            }
                            else
                            {
                                decimal allTotal = 0;
                                decimal allQty = 0;
                                foreach (OrderItemInfo _item in li)
                                {
                                    string ptypeid = "";
                                    // Products are matched by ProductNo. A missing product adds to
                                    // retint, records the failure through InsertIntoNotSucOrders,
                                    // and skips to the next item, so the bill is rolled back after
                                    // the loop.
                                    ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, _item.Goods.ProductNo);
                                    if (pi == null)
                                    {
                                        retint++;

                                        // The failure record is written per item and is called
                                        // without the db handle, unlike the success record further
                                        // down. Its date is the order date formatted as
                                        // yyyy-MM-dd.
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, _item.Goods.GoodsID.ToString(), _item.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + _item.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", order.CreateTime.ToString("yyyy-MM-dd"));
                                        continue;
                                    }
                                    else
                                    {
                                        ptypeid = pi.ProductID.ToString();
                                        // The base unit id comes from the product's unit extension
                                        // table, and "0" is used when none is found.
                                        string unitid = GetCurrentPtypeUnitID(db, ptypeid);
                                        // A sale unit row gives the auxiliary unit. A null result
                                        // means the product has one unit, so the base unit is used
                                        // with rate 1.
                                        DataTable _dtMUnit = GetCurrentPtypeMUnitID(db, ptypeid);
                                        string meunitid = "0";
                                        string mqty = "1";
                                        string meunitrate = "1";
                                        // With one unit, the auxiliary quantity equals the item
                                        // quantity and the rate is "1".
                                        if (_dtMUnit == null || _dtMUnit.Rows.Count == 0)
                                        {
                                            meunitid = unitid;
                                            mqty = _item.Qty.ToString();
                                            meunitrate = "1";
                                        }
                                        else
                                        {
                                            meunitid = _dtMUnit.Rows[0]["unitsid"].ToString();
                                            // The auxiliary quantity is Qty divided by the sale
                                            // unit rate, formatted with two decimals. Qty 24 with
                                            // rate 12 gives "2.00", and Qty 5 with rate 12 gives
                                            // "0.42". A rate of zero throws here, and the outer
                                            // catch rolls the bill back.
                                            mqty = (_item.Qty / decimal.Parse(_dtMUnit.Rows[0]["rate"].ToString())).ToString("0.00");
                                            meunitrate = _dtMUnit.Rows[0]["rate"].ToString();
                                        }
                                        db.AddInParam("MUnitID", meunitid);
                                        db.AddInParam("MQty", mqty);
                                        db.AddInParam("MUnitRate", meunitrate);
                                        db.AddInParam("billNumberID", billIndex);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", _item.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        decimal tax = 0;
                                        decimal total = 0;
                                        string _tax = _item.Tax; //税率
                                        // An item tax that is empty, "0" or "0.00" falls back to
                                        // the shop's importordertax. When that setting is empty or
                                        // "0" too, the rate stays "0".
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
                                        // At zero tax, the tax-inclusive price and total equal the
                                        // plain price and total, and both tax amounts are 0.
                                        if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                        {
                                            tax = _item.Price;
                                            total = _item.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);//本位币税额
                                        }
                                        else
                                        {
                                            // The tax rate is a percentage. Price 100 with total
                                            // 200 at "13" gives TaxPrice 113, TaxTotal 226 and
                                            // TaxMoney 26. A rate text that does not parse throws
                                            // and the catch rolls back the bill.
                                            tax = _item.Price + _item.Price * decimal.Parse(_tax) / 100;
                                            total = _item.Total + _item.Total * decimal.Parse(_tax) / 100;
                                            db.AddInParam("TaxMoney", _item.Total * decimal.Parse(_tax) / 100);
                                            db.AddInParam("NTaxMoney", _item.Total * decimal.Parse(_tax) / 100);//本位币税额
                                        }
                                        // The total column stays pre-tax, and TaxTotal carries the
                                        // tax-inclusive amount. The header sum below adds up the
                                        // tax-inclusive totals.
                                        db.AddInParam("total", _item.Total);
                                        db.AddInParam("DiscountPrice", _item.Price);
                                        db.AddInParam("SalePrice", _item.Price);
                                        db.AddInParam("NSalePrice", _item.Price);
                                        db.AddInParam("NSaleTotal", _item.Total);//本位币零售金额
                                        db.AddInParam("NDiscountPrice", _item.Price); //本位币折扣单价
                                        db.AddInParam("NTotal", _item.Total); //本位币金额
                                        db.AddInParam("NTaxPrice", tax);//本位币含税单价
                                        db.AddInParam("NTaxTotal", total); //本位币含税金额
                                        db.AddInParam("MSalePrice", _item.Price);
                                        db.AddInParam("MDiscountPrice", _item.Price);
                                        db.AddInParam("MTaxPrice", tax);
                                        decimal CurMSalePrice = 0;
                                        decimal CurMTaxPrice = 0;
                                        try
                                        {
                                            // The auxiliary unit prices are the unit rate times
                                            // the per-base-unit price. Rate "12" with price 5
                                            // gives 60. If the rate does not parse, both values
                                            // become 0 and the row is still written.
                                            CurMSalePrice = decimal.Parse(meunitrate) * _item.Price;
                                            CurMTaxPrice = decimal.Parse(meunitrate) * tax;
                                        }
                                        catch (Exception e1)
                                        {
                                            CurMSalePrice = 0;
                                            CurMTaxPrice = 0;
                                        }
                                        db.AddInParam("CurMSalePrice", CurMSalePrice); //辅计量零售单价
                                        db.AddInParam("CurMDiscountPrice", CurMSalePrice); //辅计量折扣单价
                                        db.AddInParam("CurMTaxPrice", CurMTaxPrice);//辅计量含税单价
                                        db.AddInParam("TaxPrice", tax);
                                        db.AddInParam("TaxTotal", total);
                                        // Every detail row repeats the bill's assembled comment,
                                        // cut to 200 characters.
                                        db.AddInParam("Comment", (comment.Length > 200 ? comment.Substring(0, 200) : comment) + "");
                                        db.AddInParam("IsUnit2", 0); //明细辅计量是否有效
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", _item.Total);
                                        db.AddInParam("Tax", _tax);
                                        db.AddInParam("KTypeID", sckid);
                                        db.AddInParam("Stypeid", disid);
                                        // OutFactoryDate is the import time, not the order date.
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("ItemID", 0);//粒度管理明细
                                        db.AddInParam("IsCombined", 0);//产品组合明细
                                        db.AddInParam("CargoID", cargoid);//货位
                                        db.AddInParam("UnitID", unitid);//主计量单位
                                        // The column list and the VALUES list must stay in step.
                                        // The row is tied to the header through @billNumberID read
                                        // back above.
                                        bool t = db.ExecSQL(@"insert into saleBackBill(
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
                                        if (!t)
                                        {
                                            retint++;
                                        }
                                        else
                                        {

                                            // Only rows that were written add to the sums. The
                                            // sums are applied only when the whole bill succeeds,
                                            // so the header never shows a partial total.
                                            allTotal += total;
                                            allQty += _item.Qty;
                                            // A successful row is recorded with the return bill
                                            // code and the RID. When that record cannot be
                                            // written, retint rises and the whole return is rolled
                                            // back.
                                            if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + order.OrderID + "_" + order.RID, _item.Goods.GoodsID.ToString(), _item.Goods.ProductID.ToString(), si.AppKey, order.RID))
                                            {
                                                if (retint <= 0)
                                                {
                                                    s++;
                                                }
                                            }
                                            else
                                            {
                                                retint++;
                                            }
                                        }
                                    }

                                }
                                // A failure in any item, or in any success record, discards the
                                // whole return. Otherwise the header totals are replaced with the
                                // computed sums.
                                if (retint > 0)
                                {
                                    isRollback = true;
                                }
                                else
                                {
                                    db.AddInParam("_alltotal", allTotal);
                                    db.AddInParam("_allqty", allQty);
                                    db.AddInParam("billNumberId", billIndex);
                                    // Example: rows with tax-inclusive totals 113 and 56.5 and
                                    // quantities 1 and 2 set totalmoney and Ntotalmoney to 169.5
                                    // and totalqty to 3.
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");
                                }
                            }
                            #endregion
                        }
                        // Only a committed return adds its RID, so a rolled-back one stays out of
                        // the result.
                        if (isRollback)
                            db.RollbackTransaction();
                        else
                        {
                            db.CommitTransaction();
                            // Only a committed return reports its RID, so a rolled-back one
                            // can be fetched again.
                            re += order.RID + ",";
                        }
                    }
                    else
                    {
                        // The return bill was already in the ERP, so its RID is reported again
                        // without any write.
                        re += order.RID + ",";
                    }

                }
                catch (Exception ex)
                {
                    if (inTransaction) db.RollbackTransaction();
                    var logw = LogHelper.GetLogger();
                    logw.Content.AppendNewLine(ex.Message);
                    logw.WriteLog(LogType.Error);
                }

            }
            // Each RID carries a trailing comma, and the whole string goes through LostStr with
            // "," before it is returned.
            re = StringHelper.LostStr(re, ",");
            return re;
        }
        /// <summary>
        /// Finds the account linked to a bill type and branch in BillAtype. Returns the first row's
        /// AtypeId, or an empty string when there is no match.
        /// </summary>
        public string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {

            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            // The query uses "top 1" without an order, so if several rows match for a branch,
            // which one is returned is left to the database.
            DataTable dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            else
            {
                return dt.Rows[0]["AtypeId"].ToString();
            }
        }
        /// <summary>
        /// Imports sales orders. With softordertype "1", each order becomes an OrderIndex header
        /// with OrderBill rows. Any other value sends the whole list to InsertOrderChuKuDan, which
        /// writes BillIndex and SaleBill instead. Both paths return XML listing each order with a
        /// status code.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // The shop setting chooses the target tables once for the whole batch, not order by
            // order.
            if (si.softordertype == "1")
            {
                #region 订单导入
                string ok = "";
                int s = 0;
                // The outer template wraps all Order elements, and the inner template gives one
                // OrderId with its Status.
                string retxml1 = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
                string retxml2 = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder sbretxml1 = new StringBuilder();

                // The bill type comes from the shop's voucher setting. The duplicate check and the
                // read-back both depend on it.
                string type = ECSyncFactory.GetConfig().GetVchType(si);
                pq = InterruptOrders(pq);
                foreach (var order in pq)
                {
                    // Orders of type "rede" are written by InsertOrderZengSongDan_ERP. Whatever it
                    // returns is appended to the XML as it is, in place of the usual status
                    // element.
                    if (order.OrderType.ToString() == "rede")
                    {
                        sbretxml1.Append(InsertOrderZengSongDan_ERP(db, order, si, source));
                    }
                    else
                    {
                        // Status codes: "1" means written or already present, "5" means the header
                        // insert, the read-back, or an exception failed, "6" means no items, and
                        // "2" means an item failed.
                        string xmlStatus = "1";
                        bool inTransaction = false;
                        try
                        {
                            int retint = 0;
                            db.AddInParam("billcode", source + order.OrderID);
                            db.AddInParam("BillType", type);
                            // The duplicate check uses OrderIndex and the bill code source +
                            // OrderID. An order that already exists keeps status "1" and is not
                            // written again.
                            var dt = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                bool isRollback = false;
                                db.BeginTransaction();
                                inTransaction = true;
                                string _period = ECSyncFactory.GetConfig().GetPeriod(db);

                                string dytypeid = si.DtypeID;
                                string disid = si.StypeID;
                                string buyId = "";
                                if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                                    buyId = si.BtypeID;
                                else
                                {
                                    BtypeInfo b = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                                    if (b == null)
                                    {
                                        buyId = si.BtypeID;
                                    }
                                    else
                                    {
                                        buyId = b.BtypeID;
                                    }
                                }
                                string ownId = "";
                                if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                                    ownId = si.EtypeID;
                                else
                                {
                                    EmployeeInfo b = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                                    if (b == null)
                                    {
                                        ownId = si.EtypeID;
                                    }
                                    else
                                    {
                                        ownId = b.EtypeID;
                                    }
                                }
                                string sckid = "";
                                if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                                    sckid = si.KtypeID;
                                else
                                {
                                    KtypeInfo b = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                                    if (b == null)
                                    {
                                        sckid = si.KtypeID;
                                    }
                                    else
                                    {
                                        sckid = b.KtypeID;
                                        //仓库要映射到同一店铺对应的分店ID
                                        disid = b.StypeID;
                                    }
                                }
                                // The cargo slot comes from the final warehouse id, so it follows
                                // a warehouse resolved from the order's KUserCode.
                                string cargoid = GetCurrentCargoID(db, sckid);
                                db.AddInParam("BillCode", source + order.OrderID);
                                db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", type);
                                // Explain keeps the buyer memo, limited to 250 characters. The
                                // variable is then reused for the labelled comment.
                                string comment = SubOrderCommentLength(order.BuyerMemo, 250);
                                db.AddInParam("Explain", comment);

                                // The "gallelia:" prefix is what the read-back queries match in
                                // Comment with LIKE '%gallelia%'. Removing it would hide these
                                // bills from finished-order and download lists.
                                comment = "gallelia:";
                                if (si.payname == "1")
                                {
                                    comment += "付款方式：" + order.PayName + " ";
                                }
                                if (si.orderno == "1")
                                {
                                    comment += "订单号：" + order.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    comment += "收货人：" + order.AddName + " ";
                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    comment += "手机：" + order.AddMobile + " ";
                                }
                                if (si.shouhuorentel == "1")
                                {
                                    comment += "电话：" + order.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    comment += "收货地址：" + order.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    comment += "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                                }
                                if (si.wuliufee == "1")
                                {
                                    comment += "物流配送费：" + order.DlyFee + " ";
                                }
                                if (si.whichshop == "1")
                                {
                                    comment += "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    comment += "经手人：" + order.Employee + " ";
                                }
                                if (si.yundanhao == "1")
                                {
                                    comment += "运单号：" + order.TravelNo + " ";
                                }
                                if (ValidationHelper.IsNullOrEmpty(comment))
                                {
                                    comment = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                                }
                                // A buyer memo that contains the points-exchange phrase adds a
                                // bracketed marker to the comment. A null BuyerMemo throws here,
                                // which gives status "5".
                                if (order.BuyerMemo.Contains("积分换购"))
                                {
                                    comment += "【积分换购】";
                                }
                                // The marker is appended before the 250-character cut, so a long
                                // comment can lose it.
                                comment = SubOrderCommentLength(comment, 250);
                                db.AddInParam("Comment", comment);
                                db.AddInParam("BtypeId", buyId);
                                db.AddInParam("EtypeId", ownId);
                                db.AddInParam("Ktypeid", sckid);
                                db.AddInParam("STypeID", disid);
                                // The order is stored as not checked ("0"). The resolved employee
                                // fills both EtypeId and Checke, and ReachDate is the import day.
                                db.AddInParam("Checked", "0");
                                db.AddInParam("Period", _period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", dytypeid);
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("TEL", order.DlyName);
                                db.AddInParam("Checke", ownId);
                                db.AddInParam("PackWay", "");
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("BillStatus", 0);
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", order.TravelNo);
                                db.AddInParam("TotalMoney", order.FinalFee);
                                db.AddInParam("TotalQty", order.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);
                                db.AddInParam("CID", 1);
                                db.AddInParam("DealBTypeID", buyId);
                                db.AddInParam("Ntotalmoney", order.FinalFee);
                                // The insert gives Rate the literal value 1. TotalMoney and
                                // TotalQty are provisional and are replaced by the detail sums
                                // once every item has been written.
                                string sql = @"INSERT INTO [OrderIndex] 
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
                                // A failed header insert marks the order "5" and skips the
                                // read-back and all items.
                                if (!db.ExecSQL(sql))
                                {
                                    xmlStatus = "5";
                                    isRollback = true;
                                }
                                else
                                {
                                    string billIndex = "";
                                    db.AddInParam("billcode", source + order.OrderID);
                                    db.AddInParam("BillType", type);
                                    // The highest billNumberId for this code and type identifies
                                    // the new header, and every OrderBill row refers to it.
                                    var billIndexDT = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (billIndexDT == null || billIndexDT.Rows.Count == 0)
                                    {
                                        isRollback = true;
                                        xmlStatus = "5";
                                    }
                                    else
                                    {
                                        billIndex = billIndexDT.Rows[0]["billNumberId"].ToString();
                                    }
                                    #region 明细插入

                                    List<OrderItemInfo> li = order.OrderItems;
                                    // An order without items is rolled back and reported as "6".
                                    if (li == null || li.Count == 0)
                                    {
                                        isRollback = true;
                                        xmlStatus = "6";
                                    }
                                    else
                                    {
                                        decimal allTotal = 0;
                                        decimal allQty = 0;
                                        // Collects the product numbers that could not be found, so
                                        // that one failure record lists all of them after the
                                        // loop.
                                        string strErrPNo = "";
                                        foreach (OrderItemInfo _item in li)
                                        {
                                            string ptypeid = "";
                                            ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, _item.Goods.ProductNo);
                                            if (pi == null)
                                            {
                                                retint++;
                                                // A comma goes before every number except the first.
                                                // Missing "A1" then "B2" gives "A1,B2".
                                                strErrPNo += strErrPNo.Trim().Length == 0 ? _item.Goods.ProductNo : "," + _item.Goods.ProductNo;
                                                continue;
                                            }
                                            else
                                            {
                                                ptypeid = pi.ProductID.ToString();
                                            }

                                            // Unit lookups run only for products that resolved,
                                            // because missing products left the iteration through
                                            // continue.
                                            string unitid = GetCurrentPtypeUnitID(db, ptypeid);
                                            DataTable _dtMUnit = GetCurrentPtypeMUnitID(db, ptypeid);
                                            string meunitid = "0";
                                            string mqty = "1";
                                            string meunitrate = "1";
                                            if (_dtMUnit == null || _dtMUnit.Rows.Count == 0)
                                            {
                                                meunitid = unitid;
                                                mqty = _item.Qty.ToString();
                                                meunitrate = "1";
                                            }
                                            else
                                            {
                                                meunitid = _dtMUnit.Rows[0]["unitsid"].ToString();
                                                // Qty divided by the sale unit rate, kept to two
                                                // decimals. Qty 10 at rate 4 gives "2.50".
                                                mqty = (_item.Qty / decimal.Parse(_dtMUnit.Rows[0]["rate"].ToString())).ToString("0.00");
                                                meunitrate = _dtMUnit.Rows[0]["rate"].ToString();
                                            }
                                            db.AddInParam("MUnitID", meunitid);
                                            db.AddInParam("MQty", mqty);
                                            db.AddInParam("MUnitRate", meunitrate);
                                            db.AddInParam("billNumberID", billIndex);
                                            db.AddInParam("ptypeid", ptypeid);
                                            db.AddInParam("qty", _item.Qty);
                                            db.AddInParam("price", _item.Price);
                                            db.AddInParam("ReachQty", 0);
                                            // The item memo is cut to 100 characters, and a null
                                            // memo becomes an empty string, so this line never
                                            // throws on a missing memo.
                                            db.AddInParam("Comment", _item.ItemMemo != null && _item.ItemMemo.Length > 100 ? _item.ItemMemo.Substring(0, 100) : _item.ItemMemo == null ? "" : _item.ItemMemo);
                                            db.AddInParam("Checked", 0);
                                            db.AddInParam("TeamNO1", "");
                                            db.AddInParam("PassQty", 0);
                                            db.AddInParam("IsUnit2", 0); //明细辅计量是否有效
                                            db.AddInParam("Discount", 1);
                                            decimal taxattemped = 0;
                                            decimal total = 0;
                                            string _tax = _item.Tax; //税率
                                            // The item rate takes precedence. The shop's
                                            // importordertax is used only when the item has no
                                            // rate or a zero rate.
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
                                            if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                            {
                                                taxattemped = _item.Price;
                                                total = _item.Total;
                                                db.AddInParam("TaxMoney", 0);
                                                db.AddInParam("NTaxMoney", 0);//本位币税额
                                            }
                                            else
                                            {
                                                // The rate is a percentage. Price 50 at "10" gives
                                                // 55. Total 150 gives 165 with TaxMoney 15.
                                                taxattemped = _item.Price + _item.Price * decimal.Parse(_tax) / 100;
                                                total = _item.Total + _item.Total * decimal.Parse(_tax) / 100;
                                                db.AddInParam("TaxMoney", _item.Total * decimal.Parse(_tax) / 100);
                                                db.AddInParam("NTaxMoney", _item.Total * decimal.Parse(_tax) / 100);//本位币税额
                                            }
                                            db.AddInParam("total", _item.Total);
                                            db.AddInParam("DiscountPrice", _item.Price);
                                            db.AddInParam("SalePrice", _item.Price);
                                            db.AddInParam("NSalePrice", _item.Price);
                                            db.AddInParam("NSaleTotal", _item.Total);//本位币零售金额
                                            db.AddInParam("NDiscountPrice", _item.Price); //本位币折扣单价
                                            db.AddInParam("NTotal", _item.Total); //本位币金额
                                            db.AddInParam("NTaxPrice", taxattemped);//本位币含税单价
                                            db.AddInParam("NTaxTotal", total); //本位币含税金额
                                            db.AddInParam("MSalePrice", _item.Price); //辅计量零售单价
                                            db.AddInParam("MDiscountPrice", _item.Price); //辅计量折扣单价
                                            db.AddInParam("MTaxPrice", taxattemped);//辅计量含税单价
                                            decimal CurMSalePrice = 0;
                                            decimal CurMTaxPrice = 0;
                                            try
                                            {
                                                // The auxiliary prices scale by the unit rate. Rate
                                                // "4" with a tax-inclusive price of 55 gives
                                                // CurMTaxPrice 220. A rate that does not parse sets
                                                // both prices to 0.
                                                CurMSalePrice = decimal.Parse(meunitrate) * _item.Price;
                                                CurMTaxPrice = decimal.Parse(meunitrate) * taxattemped;
                                            }
                                            catch (Exception e1)
                                            {
                                                CurMSalePrice = 0;
                                                CurMTaxPrice = 0;
                                            }
                                            db.AddInParam("CurMSalePrice", CurMSalePrice); //辅计量零售单价
                                            db.AddInParam("CurMDiscountPrice", CurMSalePrice); //辅计量折扣单价
                                            db.AddInParam("CurMTaxPrice", CurMTaxPrice);//辅计量含税单价
                                            db.AddInParam("TaxPrice", taxattemped);
                                            db.AddInParam("TaxTotal", total);
                                            db.AddInParam("SaleTotal", _item.Total);
                                            db.AddInParam("Tax", _tax);
                                            db.AddInParam("KTypeID", sckid);
                                            db.AddInParam("Stypeid", disid);
                                            db.AddInParam("FromBillNumberID", 0);
                                            db.AddInParam("FromBillID", 0);
                                            db.AddInParam("ReachTotal", 0);
                                            db.AddInParam("ReachTaxTotal", 0);
                                            db.AddInParam("RequestBillNumberID", 0); //明细原始请购单号
                                            db.AddInParam("RequestBillID", 0); //明细原始请购单明细ID
                                            db.AddInParam("ItemID", 0);//粒度管理明细
                                            db.AddInParam("IsCombined", 0);//产品组合明细
                                            db.AddInParam("CargoID", cargoid);//货位
                                            db.AddInParam("UnitID", unitid);//主计量单位
                                            // The order detail row gets zero reach and pass
                                            // quantities and zero source-bill ids, so it starts
                                            // with nothing fulfilled and no link to an earlier
                                            // bill.
                                            bool t = db.ExecSQL(@"insert into OrderBill(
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
                                            if (!t)
                                            {
                                                retint++;
                                            }
                                            else
                                            {

                                                // The tax-inclusive total and the quantity of each
                                                // written row are added to the sums used for the
                                                // header update.
                                                allTotal += total;
                                                allQty += _item.Qty;
                                                // Each written row is recorded as imported for this
                                                // bill code and shop key. A failed record forces
                                                // rollback of the order.
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, _item.Goods.GoodsID.ToString(), _item.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    if (retint <= 0)
                                                    {
                                                        s++;
                                                    }
                                                }
                                                else
                                                {
                                                    retint++;
                                                }
                                            }
                                        }

                                        // Any item failure discards the order with status "2".
                                        // Missing product numbers, if any, are logged in one
                                        // record with the full order timestamp.
                                        if (retint > 0)
                                        {
                                            isRollback = true;
                                            xmlStatus = "2";
                                            if (strErrPNo.Trim().Length > 0)
                                                new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + strErrPNo + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                        }
                                        else
                                        {

                                            db.AddInParam("_alltotal", allTotal);
                                            db.AddInParam("_allqty", allQty);
                                            db.AddInParam("billNumberId", billIndex);
                                            // On success the header's TotalMoney, Ntotalmoney and
                                            // totalqty are replaced by the detail sums before
                                            // commit.
                                            db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");
                                        }
                                    }
                                    #endregion
                                }
                                // Commit happens only when the header, the read-back and all
                                // detail rows succeeded.
                                if (isRollback)
                                    db.RollbackTransaction();

                                else
                                    db.CommitTransaction();
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception rolls back an open transaction, logs the message and
                            // reports "5". The loop then goes on with the next order.
                            if (inTransaction) db.RollbackTransaction();
                            var logw = LogHelper.GetLogger();
                            logw.Content.AppendNewLine(ex.Message);
                            logw.WriteLog(LogType.Error);
                            xmlStatus = "5";
                        }
                        // Every order that is not "rede" adds exactly one status element,
                        // including orders skipped as duplicates.
                        sbretxml1.AppendFormat(retxml2, order.OrderID, xmlStatus);
                    }
                }
                // The collected elements are placed inside the Orders root. An empty input gives
                // an Orders element with no children.
                return string.Format(retxml1, sbretxml1.ToString());
                #endregion
            }
            else
            {
                // Any softordertype other than "1" writes sales bills instead, with the same XML
                // format for the result.
                return InsertOrderChuKuDan(db, pq, si, source);
            }

        }

        /// <summary>
        /// Returns the product's base unit id: the PType_Units_Ext row whose UnitsId equals
        /// ptype.baseUnitId. "0" when no such row exists.
        /// </summary>
        private string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable(@"select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            else
            {
                return dt.Rows[0]["UnitsId"].ToString();
            }
        }

        /// <summary>
        /// Returns the row for the product's sale unit, with UnitsId and Rate, or null when there
        /// is none. Callers test for null and then treat the product as having a single unit.
        /// </summary>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable(@"select p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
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
        /// Writes each order as a draft BillIndex sales bill with SaleBill detail rows. The status
        /// XML matches the one from ImportOrder. Here the header total includes discounts, and it
        /// is not recomputed from the detail rows.
        /// </summary>
        protected string InsertOrderChuKuDan(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            int s = 0;
            string retxml1 = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
            string retxml2 = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder sbretxml1 = new StringBuilder();
            string type = ECSyncFactory.GetConfig().GetVchType(si);
            pq = InterruptOrders(pq);
            foreach (var order in pq)
            {

                if (order.OrderType.ToString() == "rede")
                {
                    sbretxml1.Append(InsertOrderZengSongDan_ERP(db, order, si, source));
                }
                else
                {
                    string xmlStatus = "1";
                    bool inTransaction = false;
                    try
                    {

                        int retint = 0;
                        db.AddInParam("billcode", source + order.OrderID);
                        db.AddInParam("BillType", type);
                        // Duplicates are looked up in BillIndex by source + OrderID and the
                        // voucher type.
                        var dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            bool isRollback = false;
                            db.BeginTransaction();
                            inTransaction = true;
                            string _period = ECSyncFactory.GetConfig().GetPeriod(db);
                            // The document ids are resolved by inherited helpers from the order
                            // and the shop, one call per id, instead of the inline fallbacks used
                            // in ImportOrder.
                            string dytypeid = GetDTypeId(db, order, si);
                            string disid = GetSTypeId(db, order, si);
                            string buyId = GetBTypeId(db, order, si);
                            string sysid = GetETypeId(db, order, si);
                            string sckid = GetKTypeId(db, order, si);
                            // The buyer memo is limited to 120 characters for Explain, while
                            // GetOrderComment builds the Comment column.
                            string comment = SubOrderCommentLength(order.BuyerMemo, 120);
                            string comment2 = GetOrderComment(order, si);
                            string atypeID = GetAtypeid(db, disid, type);
                            string cargoid = GetCurrentCargoID(db, sckid);
                            string pwd = WebConfigHelper.GetVersion();
                            //是否写入预付款
                            bool isYushoukuandan = (pwd.Contains("ERP_A8_V95") || pwd.Contains("ERP_V3_II_V95") || pwd.Contains("FZ_NET_II_top_82") || pwd.Contains("FZ_NET_II_top_90")) && si.downyushoukuandan == "1";
                            isYushoukuandan = false;
                            if (order.OrderPays.Count == 1 && isYushoukuandan)
                            {
                                db.AddInParam("totalinmoney", order.OrderPays[0].PayMoney);
                                db.AddInParam("ntotalinmoney", order.OrderPays[0].PayMoney);
                                db.AddInParam("atypeid", "39");

                            }
                            else
                            {
                                db.AddInParam("totalinmoney", 0);
                                db.AddInParam("ntotalinmoney", 0);
                                db.AddInParam("atypeid", "");
                            }
                            db.AddInParam("BillCode", source + order.OrderID);
                            db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", type);
                            db.AddInParam("Explain", comment);
                            db.AddInParam("Comment", comment2);
                            db.AddInParam("BtypeId", buyId);
                            db.AddInParam("EtypeId", sysid);
                            db.AddInParam("Ktypeid", sckid);
                            db.AddInParam("STypeID", disid);
                            db.AddInParam("Checke", sysid);
                            db.AddInParam("Period", _period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dytypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", order.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", order.TravelNo);
                            // The total is the amount before discounts. FinalFee 90 with PmtFee 5
                            // and CouponFaceValue 5 gives totalmoney 100 and preferencemoney 10.
                            db.AddInParam("totalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);
                            db.AddInParam("preferencemoney", order.PmtFee + order.CouponFaceValue);
                            db.AddInParam("NPreferenceMoney", order.PmtFee + order.CouponFaceValue);
                            db.AddInParam("totalqty", order.ItemsQty);
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);  //充值金额
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", source + order.OrderID);
                            db.AddInParam("OtherInOutType", "-1");
                            db.AddInParam("CID", 1);
                            db.AddInParam("DealBTypeID", buyId);
                            db.AddInParam("atypeid1", atypeID);
                            db.AddInParam("Ntotalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);
                            string sql = "";

                            // Besides the bound parameters, the insert writes alertday 9999 and
                            // Rate 1 as literals. The account column takes @atypeid, set above,
                            // and ATypeID1 takes the branch account from GetAtypeid.
                            sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney )
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, @atypeid, @draft, @CID, @DealBTypeID, @Ntotalmoney, @atypeid1, 1,@preferencemoney,@NPreferenceMoney,@ntotalinmoney )";
                            if (!db.ExecSQL(sql))
                            {
                                xmlStatus = "5";
                                isRollback = true;
                            }
                            else
                            {
                                string billIndex = "";
                                db.AddInParam("billcode", source + order.OrderID);
                                // This read-back filters on the bill code alone, without the bill
                                // type, and takes the highest billNumberId.
                                var billIndexDT = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                                if (billIndexDT == null || billIndexDT.Rows.Count == 0)
                                {
                                    isRollback = true;
                                    xmlStatus = "5";
                                }
                                else
                                {
                                    billIndex = billIndexDT.Rows[0]["billNumberId"].ToString();
                                }

                                #region 插入订单单据金额表
                                //目前该功能仅部分版本才开放
                                if (isYushoukuandan)
                                {
                                    foreach (var pays in order.OrderPays)
                                    {
                                        db.AddInParam("PayNo", pays.PayNo);
                                        DataTable account = db.GetDataTable("select nId from Ac_Items where usercode=@PayNo");
                                        string ATypeID = "";
                                        if (account != null && account.Rows.Count > 0)
                                        {
                                            ATypeID = account.Rows[0]["nId"].ToString();
                                        }
                                        else
                                        {
                                            //表示饭回的预付款现金账户和对应的备用金账户【不存在可用】
                                            ATypeID = "39";
                                        }

                                        //插入预付款现金账户
                                        db.AddInParam("BillNumberId", billIndex);
                                        db.AddInParam("Total", pays.PayMoney);
                                        db.AddInParam("ATypeID", ATypeID);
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
                                  	'-1',
                                  	@Total
                                  	);");
                                    }
                                }
                                #endregion

                                #region 明细插入
                                // An order without items is rolled back and reported as "6".
                                List<OrderItemInfo> li = order.OrderItems;
                                if (li == null || li.Count == 0)
                                {
                                    isRollback = true;
                                    xmlStatus = "6";
                                }
                                else
                                {
                                    decimal allTotal = 0;
                                    decimal allQty = 0;
                                    decimal allPromotion = 0; //优惠总额
                                    string strErrPNo = "";
                                    foreach (OrderItemInfo _item in li)
                                    {
                                        string ptypeid = "";
                                        ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, _item.Goods.ProductNo);
                                        if (pi == null)
                                        {
                                            retint++;
                                            // Missing product numbers are joined with commas. None
                                            // of them is written, and the whole order fails with
                                            // "2" after the loop.
                                            strErrPNo += strErrPNo.Trim().Length == 0 ? _item.Goods.ProductNo : ","+ _item.Goods.ProductNo;
                                            continue;
                                        }
                                        else
                                        {
                                            ptypeid = pi.ProductID.ToString();
                                        }

                                        string unitid = GetCurrentPtypeUnitID(db, ptypeid);
                                        DataTable _dtMUnit = GetCurrentPtypeMUnitID(db, ptypeid);
                                        string meunitid = "0";  //辅计量ID
                                        string mqty = "1";   //辅计量数量
                                        string meunitrate = "1";  //辅计量单位转换集
                                        if (_dtMUnit == null || _dtMUnit.Rows.Count == 0)
                                        {
                                            meunitid = unitid;
                                            mqty = _item.Qty.ToString();
                                            meunitrate = "1";
                                        }
                                        else
                                        {
                                            meunitid = _dtMUnit.Rows[0]["unitsid"].ToString();
                                            // Qty divided by the sale unit rate, with two
                                            // decimals. Qty 6 at rate 6 gives "1.00".
                                            mqty = (_item.Qty / decimal.Parse(_dtMUnit.Rows[0]["rate"].ToString())).ToString("0.00");
                                            meunitrate = _dtMUnit.Rows[0]["rate"].ToString();
                                        }
                                        db.AddInParam("MUnitID", meunitid);
                                        db.AddInParam("MQty", mqty);
                                        db.AddInParam("MUnitRate", meunitrate);
                                        db.AddInParam("billNumberID", billIndex);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", _item.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        decimal tax = 0;
                                        decimal total = 0;
                                        string _tax = _item.Tax; //税率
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
                                        if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                        {
                                            tax = _item.Price;
                                            total = _item.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);//本位币税额
                                        }
                                        else
                                        {
                                            tax = _item.Price + _item.Price * decimal.Parse(_tax) / 100;
                                            total = _item.Total + _item.Total * decimal.Parse(_tax) / 100;
                                            db.AddInParam("TaxMoney", _item.Total * decimal.Parse(_tax) / 100);
                                            db.AddInParam("NTaxMoney", _item.Total * decimal.Parse(_tax) / 100);//本位币税额
                                        }
                                        db.AddInParam("total", _item.Total);
                                        db.AddInParam("DiscountPrice", _item.Price);
                                        db.AddInParam("SalePrice", _item.Price);
                                        db.AddInParam("NSalePrice", _item.Price);
                                        db.AddInParam("NSaleTotal", _item.Total);//本位币零售金额
                                        db.AddInParam("NDiscountPrice", _item.Price); //本位币折扣单价
                                        db.AddInParam("NTotal", _item.Total); //本位币金额
                                        db.AddInParam("NTaxPrice", tax);//本位币含税单价
                                        db.AddInParam("NTaxTotal", total); //本位币含税金额
                                        db.AddInParam("MSalePrice", _item.Price); //辅计量零售单价
                                        db.AddInParam("MDiscountPrice", _item.Price); //辅计量折扣单价
                                        db.AddInParam("MTaxPrice", tax);//辅计量含税单价
                                        // Unlike the order path, the CurM prices here are the
                                        // plain item price and are not multiplied by the unit
                                        // rate. CurMTaxPrice is the price before tax as well.
                                        db.AddInParam("CurMSalePrice", _item.Price); //辅计量零售单价
                                        db.AddInParam("CurMDiscountPrice", _item.Price); //辅计量折扣单价
                                        db.AddInParam("CurMTaxPrice", _item.Price);
                                        db.AddInParam("TaxPrice", tax);
                                        db.AddInParam("TaxTotal", total);
                                        db.AddInParam("SaleTotal", _item.Total);
                                        // The detail comment comes from GetOrderitemsComment for
                                        // each item, not from the bill comment.
                                        string itemcomment = GetOrderitemsComment(_item);
                                        db.AddInParam("Comment", itemcomment);
                                        // OrderID is -1 and BackQty is 0, so the row is linked to
                                        // no specific order bill.
                                        db.AddInParam("OrderID", -1); //与多张订单对应  --> 是
                                        db.AddInParam("IsUnit2", 0); //明细辅计量是否有效
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("BackQty", 0);//明细附属可退数量
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("Tax", _tax);
                                        db.AddInParam("KTypeID", sckid);
                                        db.AddInParam("Stypeid", disid);
                                        db.AddInParam("ShareFee", 0);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("ItemID", 0);//粒度管理明细
                                        db.AddInParam("IsCombined", 0);//产品组合明细
                                        db.AddInParam("CargoID", cargoid);//货位
                                        db.AddInParam("UnitID", unitid);//主计量单位
                                        // The column list and the VALUES list must stay in step.
                                        // The row is tied to the header through the billNumberID
                                        // read back above.
                                        bool t = db.ExecSQL(@"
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
                                                  @MUnitRate )");

                                        if (!t)
                                        {
                                            retint++;
                                        }
                                        else
                                        {
                                            // The sums are gathered as in the order path. No
                                            // statement here writes them back to the header.
                                            allTotal += total;
                                            allQty += _item.Qty;
                                            allPromotion += _item.CouponFaceValue + _item.PmtFee;
                                            if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, _item.Goods.GoodsID.ToString(), _item.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (retint <= 0)
                                                {
                                                    s++;
                                                }
                                            }
                                            else
                                            {
                                                retint++;
                                            }
                                        }
                                    }

                                    // Any item failure marks the order "2" and rolls it back. A
                                    // success leaves the header totals as they were inserted.
                                    if (retint > 0)
                                    {
                                        xmlStatus = "2";
                                        isRollback = true;
                                        if (strErrPNo.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + strErrPNo + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                    }
                                }
                                #endregion
                            }
                            // Commit or rollback depends on isRollback alone, which failures of
                            // the header, the read-back or the items may have set.
                            if (isRollback)
                            {
                                db.RollbackTransaction();

                            }
                            else
                            {
                                db.CommitTransaction();


                            }
                        }



                    }

                    catch (Exception ex)
                    {
                        // An exception rolls back an open transaction, logs the message and
                        // reports "5" for this order.
                        if (inTransaction) db.RollbackTransaction();
                        var logw = LogHelper.GetLogger();
                        logw.Content.AppendNewLine(ex.Message);
                        logw.WriteLog(LogType.Error);
                        xmlStatus = "5";
                    }
                    // One status element per order that is not "rede", duplicates included with
                    // "1".
                    sbretxml1.AppendFormat(retxml2, order.OrderID, xmlStatus);
                }
            }
            return string.Format(retxml1, sbretxml1.ToString());
        }

        /// <summary>
        /// Returns the first cargo slot of the warehouse, or "1" when the warehouse has none. Both
        /// import paths store this in CargoID.
        /// </summary>
        private string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            DataTable dt = db.GetDataTable(@"select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";
            }
            else
            {
                return dt.Rows[0]["CargoID"].ToString();
            }
        }


        /// <summary>
        /// Reads up to 15 checked, non-draft bills linked to synced shop orders and marked with
        /// "gallelia", and maps each bill to an OrderInfo with its SaleBill items. Returns null
        /// when none are found.
        /// </summary>
        public override List<OrderInfo> GetSoftFinishOrderList_BJZJC(IDataBase db, ShopInfo si)
        {
            if (db == null)

                db = DatabaseContext.GetSoftDB();
            List<OrderInfo> res = new List<OrderInfo>();
            // A bill qualifies through its web order id or its bill code in EcShopSyncOrder. The
            // marker may be in Billcode, Comment or EC_OrderID_ECWeb. Number prefers
            // EC_OrderID_ECWeb and falls back to Billcode.
            string sql = @"select top 15 a1.BillNumberId,a1.Billcode,
isnull(a1.EC_OrderID_ECWeb,a1.BillCode) as Number,a1.ktypeid,a1.TEL AS dlyname,a1.WayBillCode AS dlyno
,a1.btypeid,a1.BillDate,a1.totalmoney,a1.totalqty,a1.ktypeid,(select usercode  from stock where typeid=a1.ktypeid) 
as kusercode    
 from BillIndex a1 
  where 
 (a1.EC_OrderID_ECWeb in (select distinct orderid from [EcShopSyncOrder])
or a1.Billcode in (select distinct orderid from [EcShopSyncOrder])
 )
  and
  a1.ifcheck='t' and
    a1.draft=0  
 and (a1.Billcode like '%gallelia_%' or a1.Comment like '%gallelia%' or a1.EC_OrderID_ECWeb like '%gallelia%')";

            var dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                try
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        OrderInfo o = new OrderInfo();
                        o.CreateTime = ConvertHelper.ToDateTime(dt.Rows[i]["BillDate"].ToString());
                        o.FinalFee = ConvertHelper.ToDecimal(dt.Rows[i]["totalmoney"].ToString());
                        o.ItemsFee = ConvertHelper.ToDecimal(dt.Rows[i]["totalmoney"].ToString());
                        // FinalFee and ItemsFee both take totalmoney, so the shop sees one amount
                        // for the order.
                        o.ItemsQty = ConvertHelper.ToDecimal(dt.Rows[i]["totalqty"].ToString());
                        // Every "gallelia_" occurrence is removed to give back the web-shop order
                        // id. The id is taken from EC_OrderID_ECWeb when set, otherwise from
                        // BillCode.
                        o.OrderID = dt.Rows[i]["Number"].ToString().Replace("gallelia_", "");
                        o.DlyName = dt.Rows[i]["dlyname"].ToString();
                        o.DlyNo = dt.Rows[i]["dlyno"].ToString();
                        o.KtypeID = dt.Rows[i]["ktypeid"].ToString();
                        o.KUserCode = dt.Rows[i]["kusercode"].ToString();

                        // Items come from SaleBill by billNumberId, with the tax-inclusive
                        // auxiliary price as SalePrice and the auxiliary quantity as Qty.
                        db.AddInParam("Orderid", dt.Rows[i]["BillNumberId"].ToString());
                        DataTable dtitem = db.GetDataTable(@"select a.ptypeid,b.usercode,b.fullname,a.CurMTaxPrice as SalePrice,a.mQty as Qty,a.ntaxtotal as total,a.tax from SaleBill a left join ptype b on a.ptypeid=b.typeid WHERE  a.BillNumberId=@Orderid");
                        List<OrderItemInfo> lii = new List<OrderItemInfo>();
                        if (dtitem != null && dtitem.Rows.Count > 0)
                        {
                            for (int j = 0; j < dtitem.Rows.Count; j++)
                            {
                                OrderItemInfo oi = new OrderItemInfo();
                                oi.OrderID = dt.Rows[i]["Number"].ToString().Replace("gallelia_", "");
                                oi.Price = ConvertHelper.ToDecimal(dtitem.Rows[j]["SalePrice"].ToString());
                                // The item's own Qty is left at 0, and the quantity goes to
                                // Goods.Qty.
                                oi.Qty = 0;
                                oi.Total = ConvertHelper.ToDecimal(dtitem.Rows[j]["total"].ToString());
                                oi.Tax = dtitem.Rows[j]["tax"].ToString();
                                GoodsInfo gi = new GoodsInfo();
                                gi.ProductName = dtitem.Rows[j]["fullname"].ToString();
                                gi.ProductNo = dtitem.Rows[j]["usercode"].ToString();
                                gi.Qty = ConvertHelper.ToDecimal(dtitem.Rows[j]["Qty"].ToString());
                                gi.ProductID = dtitem.Rows[j]["ptypeid"].ToString();
                                oi.Goods = gi;
                                lii.Add(oi);
                            }
                        }
                        o.OrderItems = lii;
                        res.Add(o);
                    }
                }
                catch (Exception ep)
                {
                    // An exception partway through keeps the orders already built. The partial
                    // list is returned after the error is logged.
                    var loger = LogHelper.GetLogger();
                    loger.Caption = "Winform北京11aaaaazzzzzzzzzzzzzzzzzzzzzzzz";
                    loger.Content.AppendNewLine(ep.Message);
                    loger.WriteLog(LogType.Error);
                }
                return res;
            }
        }

        /// <summary>
        /// This method returns two kinds of rows. The first kind is bills not yet recorded in
        /// EcShopRENREVIKOrderMoney with a positive received amount. The second kind is bills whose
        /// recorded amount differs from NCOMPLETETOTAL + totalinmoney. Each part of the UNION is
        /// capped at 100 rows. Returns null when nothing is found.
        /// </summary>
        public override List<OrderInfo> GetOrderReciveMoney_BJZJC(IDataBase db, ShopInfo si)
        {
            if (db == null)

                db = DatabaseContext.GetSoftDB();
            List<OrderInfo> res = new List<OrderInfo>();
            // The second query has no "gallelia" filter and compares against b1.ordermoney. Rows
            // with no record in EcShopRENREVIKOrderMoney give NULL there, so the comparison
            // excludes them and only the first query returns unrecorded bills.
            string sql = @"
SELECT DISTINCT TOP 100
        a1.EC_OrderID_ECWeb AS orderid,
        ( a1.NCOMPLETETOTAL + a1.totalinmoney ) AS ordermoney
FROM    BillIndex a1
        LEFT JOIN [EcShopRENREVIKOrderMoney] b1 ON a1.EC_OrderID_ECWeb = b1.orderid
WHERE   b1.orderid IS NULL
        AND a1.EC_OrderID_ECWeb LIKE 'gallelia_%'
        AND a1.NCOMPLETETOTAL + a1.totalinmoney > 0
UNION 
SELECT DISTINCT TOP 100
        a1.EC_OrderID_ECWeb AS orderid,
        ( a1.NCOMPLETETOTAL + a1.totalinmoney ) AS ordermoney
FROM    BillIndex a1
        LEFT JOIN [EcShopRENREVIKOrderMoney] b1 ON a1.EC_OrderID_ECWeb = b1.orderid
WHERE   b1.ordermoney != ( a1.NCOMPLETETOTAL + a1.totalinmoney )";

            // The query runs outside the try block, so an exception from it reaches the caller,
            // while mapping errors are logged.
            var dt = db.GetDataTable(sql);

            try
            {

                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    OrderInfo o = new OrderInfo();
                    o.FinalFee = ConvertHelper.ToDecimal(dt.Rows[i]["ordermoney"].ToString());
                    // The prefix is removed from the web order id. "gallelia_123" becomes "123"
                    // with FinalFee set to the summed amount.
                    o.OrderID = dt.Rows[i]["orderid"].ToString().Replace("gallelia_", "");
                    res.Add(o);
                }
            }
            catch (Exception ep)
            {
                var loger = LogHelper.GetLogger();
                loger.Caption = "Winform北京2vvvvvvvv2vvvvvvvvvv";
                loger.Content.AppendNewLine(ep.Message);
                loger.WriteLog(LogType.Error);
            }
            return res;
        }

        /// <summary>
        /// Returns one page of up to 20 imported bills, newest first, filtered by a bill code that
        /// contains `no`. Returns null when the page is empty. rowCount and pageCount come from the
        /// paging call.
        /// </summary>
        public override DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Adds EC_OrderID_ECWeb to BillIndex when the system catalog shows it is missing. The
            // filter below refers to that column, so it has to exist before the paged query runs.
            string sql = "IF(SELECT count(*) FROM sysCOLUMNs\r\n            WHERE id = (SELECT id FROM sysobjects WHERE type='U' and name='BillIndex') and name = 'EC_OrderID_ECWeb')=0\r\n            BEGIN\r\n            ALTER TABLE BillIndex ADD EC_OrderID_ECWeb nvarchar(500) null\r\n            END";
            db.ExecSQL(sql);
            db.PageSize = 20;
            db.AddSelect("BillIndex a", "a.Billcode");
            db.AddFilter("(a.Billcode like '%gallelia_%' or a.EC_OrderID_ECWeb like '%gallelia%' or a.Comment like '%gallelia%')");
            db.ColumnNames = "a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,a.Comment as 订单摘要";
            // AddWhereByTextBox adds a LIKE filter on Billcode from the search text `no`,
            // alongside the fixed "gallelia" filter.
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.Like);
            db.SortColumnNames = "a.BillDate desc";
            var dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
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
        /// Returns return bills that are finished, meaning of type 45 and not drafts. Returns null
        /// when none match.
        /// </summary>
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string sql = "";
            // For this one key, the query combines up to 10 return bills and up to 10 gift bills
            // (type 139) whose codes are not yet in EcShopSyncTuiHuoOrder. Return rows carry the
            // original bill's number, and gift rows carry "0".
            if (appkey == "YOUR_APP_KEY")
            {
                sql = @"select top 10 a.billcode as number,a.billdate, '销售退货单' as OrderType,
                (select fullname from btype where typeid=a.btypeid) as UserName,
                (select fullname from ptype where typeid=b.ptypeid) as ProductName,
                (select fullname from PType_Units where unitsid=b.unitid) as unit,
                a.btypeid,
                b.qty,b.taxprice,b.taxtotal,
               isnull((select isnull(EC_OrderID_ECWeb,billcode)  from  billindex where BillNumberID= b.OldBillNumberID),'') as oldnumber
                from billindex a left join salebackbill b
                on a.billnumberid=b.billnumberid
                where a.billtype=45   and a.draft=0 and a.billcode not in(select distinct orderid from EcShopSyncTuiHuoOrder)
                UNION ALL
                select top 10 a.billcode as number,a.billdate, '赠送单' as OrderType,
                (select fullname from btype where typeid=a.btypeid) as UserName,
                (select fullname from ptype where typeid=b.ptypeid) as ProductName,
                (select fullname from PType_Units where unitsid=b.unitid) as unit,
                a.btypeid,
                b.qty,0 as taxprice,0 as taxtotal,'0' as oldnumber from billindex a left join GiveBill b
                on a.billnumberid=b.billnumberid
                where a.billtype=139   and a.draft=0 and a.billcode not in(select distinct orderid from EcShopSyncTuiHuoOrder)";
            }
            else
            {
                // For any other key, it returns only "galleliaTH_" return bills already recorded
                // in EcShopSyncTuiHuoOrder for that key, together with their rid.
                sql = @"select a.Billcode as Number,b.rid  from BillIndex a,EcShopSyncTuiHuoOrder b where a.Billcode like '%galleliaTH_%' and a.BillType=45 and a.draft=0 and a.Billcode = b.orderid and b.appkey=@appkey";
                db.AddInParam("appkey", appkey);

            }
            var dt = db.GetDataTable(sql);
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
        /// 取得需要上传给品牌联盟的销售单以及对应的BillNumberID关系数据集
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns>1.商品资料 2.销售单信息和贵社字段</returns>
        public override DataSet GetOperFinishDataByPM(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            StringBuilder strSql = new StringBuilder();
            // Two result sets come from one batch. The first lists products whose parent is a
            // direct child of category '00000' and which are not yet uploaded or whose name or
            // code has changed. The second lists up to 20 checked sales bill rows (type 11) that
            // have a custom column set and are not yet in EcShopSyncUpLoad_PM_FinishData.
            strSql.Append(@"
 SELECT
        typeid ,
        fullname AS productname ,
        usercode AS productno
 FROM   ptype b
 WHERE  b.parid IN ( SELECT typeid
                     FROM   ptype a
                     WHERE  a.ParId = '00000' )
        AND b.[deleted] = 0
        AND ( b.typeid NOT IN ( SELECT  ptypeid
                                FROM    EcShopSyncUpLoad_PM_Products )
              OR b.fullname <> ( SELECT productname
                                 FROM   EcShopSyncUpLoad_PM_Products c
                                 WHERE  b.typeid = c.ptypeid
                               )
              OR b.usercode <> ( SELECT productno
                                 FROM   EcShopSyncUpLoad_PM_Products c
                                 WHERE  b.typeid = c.ptypeid
                               )
            )
 ORDER BY typeid ASC                
 SELECT TOP 20
        a.ID AS salebillid ,
        ( SELECT    typeid
          FROM      ptype
          WHERE     typeid = SUBSTRING(a.ptypeid, 1, 10)
        ) AS ptypeid ,
        ( SELECT    usercode
          FROM      ptype
          WHERE     typeid = SUBSTRING(a.ptypeid, 1, 10)
        ) AS productno ,
        ( SELECT    fullname
          FROM      ptype
          WHERE     typeid = SUBSTRING(a.ptypeid, 1, 10)
        ) AS productname ,
        a.ptypeid AS c_ptypeid ,
        p.UserCode AS c_productno ,
        p.FullName AS c_productname ,
        a.qty ,
        a.SalePrice AS price ,
        a.total ,
        a.TaxPrice ,
        a.TaxTotal ,
        b.BillDate AS finishdate ,
        b.BillNumberId ,
        b.BillCode ,
        c.Costom1 ,
        c.Costom2 ,
        c.Costom3 ,
        c.Costom4 ,
        c.Costom5
 FROM   salebill a
        LEFT JOIN BillIndex b ON a.BillNumberId = b.BillNumberId  --出库单
        LEFT JOIN CustomBillDetailColumns c ON c.BillNumberId = b.BillNumberId
                                               AND c.BillType = b.BillType
                                               AND c.detailId = a.ID
        LEFT JOIN ptype p ON a.PtypeId = p.typeId
        LEFT JOIN EcShopSyncUpLoad_PM_FinishData pm ON a.id = pm.salebillid
 WHERE  b.ifcheck = 't'
        AND b.billtype = 11
        and COALESCE(c.Costom1,c.Costom2,c.Costom3,c.Costom4,c.Costom5) IS NOT NULL
        AND pm.salebillid IS NULL
 ORDER BY b.BillNumberId ASC;
            ");
            // Tables[0] holds the products and Tables[1] the sales rows, in batch order. The
            // caller must read them by position.
            DataSet ds = db.GetDataSet(strSql.ToString());
            if (ds == null)
            {
                return null;
            }
            else
            {
                return ds;
            }
        }

    }

}
