/*
 * Writes shop records into an accounting database as bills and reads finished bills back for the
 * shop side. Each import method walks its list and skips any record whose bill code already
 * exists. Otherwise it opens one transaction per record, inserts a header row, reads back its
 * billNumberId and inserts detail rows, then commits or rolls back the record as a whole. Order
 * and return imports resolve customer, employee and warehouse from codes on the record, falling
 * back to ShopInfo defaults. They price each line through base and sale units and a tax rate, then
 * rewrite the header totals from the lines. The query methods find finished bills, returns and
 * product data through a "gallelia" marker or the EcShopSync tables, all through the one IDataBase
 * whose parameters are added just before each statement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;


namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V90_SP5
{
    /// <summary>
    /// The overrides here target BillIndex headers with SaleBill, saleBackBill or gatheringBill
    /// lines, and OrderIndex headers with OrderBill lines. Every write happens on the IDataBase
    /// passed in, inside transactions the methods open themselves.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// Imports member top-ups as bills of type "4", each with one gatheringBill row. The return
        /// value lists the UID of every record that was written or already present. A UID is left
        /// out when its record was rolled back, its member is unknown or an exception escaped, so
        /// the caller can resend it.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db falls back to the soft database from DatabaseContext. Every lookup, insert
            // and transaction call below then runs on that one object.
            if (db == null) db = DatabaseContext.GetSoftDB();

            int rowcount = 0;
            // Collects "UID," for each reported record, so UIDs 3 and 7 give "3,7," before the
            // LostStr call at the end.
            string successid = "";

            // Bill type "4" is used for the duplicate lookup, the insert and the read-back alike.
            // A code already stored under another bill type is therefore not counted as a
            // duplicate.
            string vchType = "4";

            foreach (WebUserChargeLog m in li)
            {
                // intran turns true only after BeginTransaction. The catch therefore rolls back
                // only when this record opened a transaction, and a failure in the duplicate
                // lookup is just logged.
                bool intran = false;
                try
                {
                    int rowindex = 0;
                    // The bill code is built from UserID, SerialNumber and UID. For example,
                    // UserID 12, SerialNumber 7 and UID 305 give "gallelia_UC_12-7_305". The same
                    // string is rebuilt for the insert, the read-back and Audit_explain, so all
                    // four must stay identical or the duplicate check and the read-back stop
                    // finding the row.
                    db.AddInParam("billcode", "gallelia_UC_" + m.UserID + "-" + m.SerialNumber+"_"+m.UID);
                    db.AddInParam("BillType", vchType);
                    // Any row found means this top-up was written before. The UID is then reported
                    // without writing anything, so resending the same record changes nothing.
                    DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        // isreturn gathers every failure in this record. One rollback or commit at
                        // the end then decides the header and the detail row together.
                        bool isreturn = false;

                        // The transaction opens before the member lookup, so even a top-up for an
                        // unknown member ends in an explicit rollback rather than a commit.
                        db.BeginTransaction();
                        intran = true;

                        string btypeid = "";
                        bool isexsit = false;
                        // A top-up is booked only against an existing member unit resolved from
                        // UserCode. With an empty code or no match, nothing is written, the opened
                        // transaction is rolled back, and the UID is not reported.
                        if (!ValidationHelper.IsNullOrEmpty(m.UserCode.ToString()))
                        {
                            // The member lookup runs on db inside the open transaction. A null
                            // result means no member unit has this code.
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, m.UserCode.ToString());
                            if (btypeinfo == null)
                            {
                                isexsit = false;
                            }
                            else
                            {
                                isexsit = true;
                                btypeid = btypeinfo.BtypeID;
                            }
                        }
                        else
                        {
                            isexsit = false;
                        }


                        if (isexsit)
                        {
                            // The header takes the current period plus the department, store,
                            // employee and warehouse IDs from ShopInfo. Unlike the order imports,
                            // a top-up never resolves employee or warehouse from the record
                            // itself.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;

                            string etypeid = si.EtypeID;
                            string ktypeid = si.KtypeID;

                            db.AddInParam("BillCode", "gallelia_UC_" + m.UserID + "-" + m.SerialNumber + "_" + m.UID);
                            db.AddInParam("BillDate", m.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", vchType);

                            // Description is cut to its first 200 characters for both Explain and
                            // Comment. For example, a 250-character text keeps characters 0 to
                            // 199, and a shorter one is passed whole.
                            db.AddInParam("Explain", m.Description.Length > 200 ? m.Description.Substring(0, 200) : m.Description);
                            db.AddInParam("Comment", m.Description.Length > 200 ? m.Description.Substring(0, 200) : m.Description);
                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0"); //true:负数 false:正数
                            db.AddInParam("DtypeId", dtypeid);
                            // The header goes in as a draft with ifcheck "f".
                            // GetSoftFinishOrderList_BELNENIA selects only rows with draft 0 and
                            // ifcheck 't', so this bill stays out of it until those columns
                            // change.
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", "");
                            db.AddInParam("PackWay", "");
                            // Tax comes from si.importordertax, with "0" used when that setting is
                            // null or empty.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", "");

                            // totalmoney and NTotalMoney both take BMoney, while totalqty and
                            // totalinmoney are 0. A top-up writes no goods lines, only one
                            // gatheringBill row.
                            db.AddInParam("totalmoney", m.BMoney);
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
                            // Audit_explain repeats the bill code, so the header carries the same
                            // code in two columns.
                            db.AddInParam("Audit_explain", "gallelia_UC_" + m.UserID + "-" + m.SerialNumber + "_" + m.UID);

                            db.AddInParam("OtherInOutType", "-1");
                            db.AddInParam("CID", 1);
                            db.AddInParam("rate", 1);
                            db.AddInParam("NTotalMoney", m.BMoney);

                            // DealBTypeID is bound to @btypeid, so the dealing unit equals the
                            // member unit. alertday and atypeid are literals in the SQL text (9999
                            // and an empty string) rather than parameters.
                            string sql1 = @"INSERT INTO [BillIndex] 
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

                            // ExecSQL reports success as a bool. False marks the record for
                            // rollback and skips the read-back, the account lookup and the
                            // gatheringBill row.
                            bool success1 = db.ExecSQL(sql1);

                            if (!success1)
                            {
                                isreturn = true;
                            }
                            else
                            {
                                string billnumberid = "";
                                db.AddInParam("billcode", "gallelia_UC_" + m.UserID + "-" + m.SerialNumber + "_" + m.UID);
                                db.AddInParam("BillType", vchType);
                                // Reads back the new header's billNumberId by code and type.
                                // Ordering by billNumberId descending picks the newest row when
                                // several share the code.
                                DataTable dtbill = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                if (dtbill == null || dtbill.Rows.Count == 0)
                                {
                                    // With no row found the record is marked for rollback.
                                    // billnumberid stays empty, and the steps below still run
                                    // inside the transaction, but the rollback at the end discards
                                    // them.
                                    isreturn = true;
                                }
                                else
                                {
                                    billnumberid = dtbill.Rows[0]["billNumberId"].ToString();
                                }


                            string atypeid = "";
                            // The gatheringBill account is the nid of the first row from
                            // GetDefaultAtype. Without a default account the record counts as
                            // failed and is rolled back, header included.
                            DataTable dtatype = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                            if (dtatype == null || dtatype.Rows.Count == 0)
                            {
                                rowindex++;
                            }
                            else
                            {

                                atypeid = dtatype.Rows[0]["nid"].ToString();

                                #region 收取客服的充值款

                                // The gatheringBill row links to the header through BillNumberId
                                // and records BMoney as both total and ntotal. Its store ID is the
                                // ShopInfo store, the same one the header used.
                                db.AddInParam("BillNumberId", billnumberid);
                                db.AddInParam("Comment", m.Description.Length > 200 ? m.Description.Substring(0, 200) : m.Description);
                                db.AddInParam("AtypeId", atypeid);
                                db.AddInParam("total", m.BMoney);
                                db.AddInParam("TeamNo", "");
                                db.AddInParam("TeamNO1", "");
                                db.AddInParam("Stypeid", stypeid);
                                db.AddInParam("ntotal", m.BMoney);
                                db.AddInParam("vipcardid", -1);
                                bool success2 = db.ExecSQL(@"insert into gatheringBill(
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

                                // A failed detail insert raises rowindex, which the check below
                                // turns into a rollback of the whole top-up.
                                if (!success2)
                                {
                                    rowindex++;
                                }
                                else
                                {
                                    if (rowindex == 0)
                                    {

                                        rowcount++;
                                    }
                                }
                                #endregion
                            }
                                // rowindex counts failures from the account lookup and the
                                // gatheringBill insert. Any value above zero rolls back header and
                                // detail together, so a header is never left without its payment
                                // row.
                                if (rowindex>0)
                                {
                                    isreturn = true;
                                }
                            }
                        

                            if (isreturn)
                            {
                                // The rollback also removes the header, so a later run finds no
                                // duplicate and tries this top-up again from the start.
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                // The UID is reported only when this record committed.
                                successid += m.UID + ",";
                            }
                        }
                        else
                        {
                            db.RollbackTransaction();
                        }
                    }
                    else
                    {
                        // An existing bill is reported just like a fresh commit, so sending the
                        // same UID twice leads to one bill.
                        successid += m.UID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // An exception is logged, and the loop moves to the next record. The UID
                    // is not added, and an open transaction is rolled back.
                    var log = LogHelper.GetLogger();

                    // Only the exception message is appended to the log content before WriteLog.
                    log.Content.AppendNewLine(ex.Message);

                    log.WriteLog();

                    if (intran) db.RollbackTransaction();
                }
            }

            // LostStr is applied with "," to the collected list, for example "3,7,". An empty
            // input list leaves successid as an empty string.
            successid = StringHelper.LostStr(successid, ",");

            return successid;
        }

        /// <summary>
        /// Imports shop return orders as bills of type "45" with one saleBackBill row per item. The
        /// header totals are then rewritten from the inserted lines. The returned list holds the
        /// RID of every order committed or already imported.
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> li, ShopInfo si)
        {
            // A null db falls back to the soft database from DatabaseContext, so the transaction
            // and every statement below share that object.
            if (db == null) db = DatabaseContext.GetSoftDB();

            int rowcount = 0;
            string successid = "";

            // Bill type "45" is shared by the duplicate check, the insert, the read-back and the
            // GetAtypeid lookup. GetFinishTuiHuodanOrders also filters on BillType 45.
            string vchType = "45";

            foreach (OrderInfo m in li)
            {
                bool intran = false;
                try
                {
                    // rowindex counts failures among the item lines. Any nonzero value at the end
                    // rolls back the whole return, header included.
                    int rowindex = 0;
                    // The return bill code is "galleliaTH_" + OrderID + "_" + RID. For example,
                    // order 8801 with RID 3 gives "galleliaTH_8801_3". GetFinishTuiHuodanOrders
                    // matches on the "galleliaTH_" prefix.
                    db.AddInParam("billcode", "galleliaTH_" + m.OrderID + "_" + m.RID);
                    db.AddInParam("BillType", vchType);
                    DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {

                        bool isreturn = false;
                        db.BeginTransaction();
                        intran = true;

                        // Customer, employee and warehouse each start from a code on the order.
                        // Each falls back to the ShopInfo default when the code is empty or
                        // matches nothing; for example, an empty MemberCode gives si.BtypeID.
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;

                        string btypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(m.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, m.MemberCode.ToString());
                            if (btypeinfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = btypeinfo.BtypeID;
                            }
                        }

                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(m.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, m.Employee.ToString());
                            if (einfo == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = einfo.EtypeID;
                            }
                        }


                        string ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(m.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, m.KUserCode.ToString());
                            if (ktypeinfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = ktypeinfo.KtypeID;
                                // A matched warehouse also replaces the store ID. stypeid can then
                                // differ from si.StypeID, and that value feeds GetAtypeid, the
                                // header and every line row.
                                stypeid = ktypeinfo.StypeID;
                            }
                        }

                        //获取默认的收款科目
                        string atypeid = GetAtypeid(db, stypeid, vchType);


                        // GetCurrentCargoID looks up by ktypeid, so it must run after the
                        // warehouse is settled. The same cargo ID then goes on every line row.
                        string cargoid = GetCurrentCargoID(db, ktypeid);

                        db.AddInParam("BillCode", "galleliaTH_" + m.OrderID + "_" + m.RID);
                        db.AddInParam("BillDate", m.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", vchType);
                        // Explain takes BuyerMemo cut to 200 characters. ImportOrder and
                        // InsertOrderChuKuDan_ERP1 cut it to 150 instead.
                        string byewchmemo = m.BuyerMemo;
                        if (byewchmemo.Length > 200)
                            byewchmemo = byewchmemo.Substring(0, 200);
                        db.AddInParam("Explain", byewchmemo);


                        // The comment always starts with "gallelia:". The finished-order and
                        // download queries search for that marker, so removing it hides these
                        // bills from them.
                        string comment = "gallelia:";
                        // Each ShopInfo flag equal to "1" appends one labelled field and a
                        // trailing space. Fields follow this fixed order, whereas
                        // InsertOrderChuKuDan_ERP1 appends the payment name last.
                        if (si.payname == "1")
                        {
                            comment += "付款方式：" + m.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            comment += "订单号：" + m.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment += "收货人：" + m.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment += "手机：" + m.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment += "电话：" + m.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment += "收货地址：" + m.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment += "配送方式：" + m.DlyName + m.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment += "物流配送费：" + m.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment += "经手人：" + m.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment += "运单号：" + m.TravelNo + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + m.AddName + "】,【电话：" + m.AddMobile + " " + m.AddTel + "】,配送方式：" + m.DlyName + "," + "物流配送费：" + m.DlyFee;
                        }
                        // The full comment passes through SubOrderCommentLength with 250. Each
                        // line row later gets its own copy cut to 200 characters.
                        comment = SubOrderCommentLength(comment, 250);

                        db.AddInParam("Comment", comment);
                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0"); //true:负数 false:正数
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        // TEL holds the delivery method name and waybillcode the tracking number.
                        // GetSoftFinishOrderList_BELNENIA reads these same BillIndex columns back
                        // as dlyname and dlyno.
                        db.AddInParam("TEL", m.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", m.TravelNo);

                        db.AddInParam("totalinmoney", 0);
                        // totalmoney and totalqty start from FinalFee and ItemsQty. When every
                        // line succeeds, the update after the loop replaces them with sums of the
                        // inserted lines.
                        db.AddInParam("totalmoney", m.FinalFee);
                        db.AddInParam("totalqty", m.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);
                        db.AddInParam("checkTime", DateTime.Now);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        db.AddInParam("Audit_explain", "galleliaTH_" + m.OrderID + "_" + m.RID);
                        db.AddInParam("OtherInOutType", "-1");
                        db.AddInParam("CID", 1);
                        db.AddInParam("DealBTypeID", btypeid);
                        db.AddInParam("Ntotalmoney", m.FinalFee);
                        // ATypeID1 takes the account from GetAtypeid, which is an empty string
                        // when BillAtype has no row for this bill type and store.
                        db.AddInParam("ATypeID1", atypeid);


                        // alertday is fixed at 3 in the SQL text and atypeid at an empty string.
                        // The resolved account goes only into ATypeID1.
                        string sql1 = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,3,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@ATypeID1
                                                        )";


                        // A failed header insert rolls back the order, which is then not reported
                        // by RID.
                        bool success1 = db.ExecSQL(sql1);


                        if (!success1)
                        {
                            isreturn = true;
                        }
                        else
                        {

                            string billnumberid = "";
                            db.AddInParam("billcode", "galleliaTH_" + m.OrderID + "_" + m.RID);
                            db.AddInParam("BillType", vchType);
                            // Reads back the new header's billNumberId by code and type, newest
                            // first. With no row the return is marked for rollback, but the item
                            // loop still runs inside the transaction.
                            DataTable dtbill = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dtbill == null || dtbill.Rows.Count == 0)
                            {
                                isreturn = true;
                            }
                            else
                            {
                                billnumberid = dtbill.Rows[0]["billNumberId"].ToString();

                            }

                            List<OrderItemInfo> liitems = m.OrderItems;

                            // A return with no items is rolled back, and its RID is not added to
                            // the result.
                            if (liitems == null || liitems.Count == 0)
                            {

                                isreturn = true;
                            }
                            else
                            {
                                // Running sums over the lines that insert: allitemstotal adds each
                                // line's tax-inclusive total and allitemsqty adds its quantity.
                                decimal allitemstotal = 0;
                                decimal allitemsqty = 0;
                                foreach (OrderItemInfo item in liitems)
                                {
                                    string ptypeid = "";

                                    // Items are matched to accounting products by ProductNo. An
                                    // unknown product marks the order for rollback and records a
                                    // not-imported entry through RaldalinTableLogic, then continues
                                    // so every missing code gets its own entry.
                                    ProductInfo productinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                    if (productinfo == null)
                                    {
                                        rowindex++;
                                        // InsertIntoNotSucOrders is called without the db
                                        // argument, while the success record further down is
                                        // written through db. It receives the order ID, goods and
                                        // product IDs, AppKey, a message naming the product code,
                                        // and the order date as yyyy-MM-dd.
                                        new BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(m.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + item.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败",m.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {                                        
                                        ptypeid = productinfo.ProductID.ToString();

                                        // The base unit comes from GetCurrentPtypeUnitID, which
                                        // gives "0" when there is none. The sale unit comes from
                                        // GetCurrentPtypeMUnitID, which gives null when there is
                                        // none.
                                        string unitsid = GetCurrentPtypeUnitID(db, ptypeid);
                                        DataTable dtmunitsid = GetCurrentPtypeMUnitID(db, ptypeid);

                                        string mUnitid = "0";
                                        string mQty = "1";
                                        string mUnitRate = "1";
                                        // Without a sale unit the line is held in the base unit:
                                        // MUnitID is the base unit, MQty is Qty unchanged and the
                                        // rate is 1.
                                        if (dtmunitsid == null || dtmunitsid.Rows.Count == 0)
                                        {
                                            mUnitid = unitsid;
                                            mQty = item.Qty.ToString();
                                            mUnitRate = "1";
                                        }
                                        else
                                        {
                                            mUnitid = dtmunitsid.Rows[0]["unitsid"].ToString();
                                            // With a sale unit, MQty is Qty divided by its rate,
                                            // formatted to two decimals. For example, Qty 12 with
                                            // rate 6 gives "2.00", and Qty 10 with rate 3 gives
                                            // "3.33". A rate of 0 throws, and the outer catch then
                                            // treats the return as failed.
                                            mQty = (item.Qty / decimal.Parse(dtmunitsid.Rows[0]["rate"].ToString())).ToString("0.00");
                                            mUnitRate = dtmunitsid.Rows[0]["rate"].ToString();
                                        }

                                        db.AddInParam("MUnitID", mUnitid);
                                        db.AddInParam("MQty", mQty);
                                        db.AddInParam("MUnitRate", mUnitRate);

                                        db.AddInParam("billNumberID", billnumberid);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", item.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        decimal taxprice = 0, taxtotal = 0;
                                        string tax = item.Tax;
                                        // An item tax that is empty, "0" or "0.00" falls back to
                                        // si.importordertax. If that setting is also empty or "0",
                                        // the tax becomes "0". Any other text, such as "0.0", is
                                        // parsed as a rate.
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
                                            taxprice = item.Price;
                                            taxtotal = item.Total;

                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            // The tax string is a percentage. Price 10, Total 30
                                            // and tax "13" give TaxPrice 11.3, TaxTotal 33.9 and
                                            // TaxMoney 3.9. Text that decimal.Parse rejects
                                            // throws, and the outer catch then fails the return.
                                            taxprice = item.Price + (item.Price * decimal.Parse(tax) / 100);
                                            taxtotal = item.Total + (item.Total * decimal.Parse(tax) / 100);

                                            db.AddInParam("TaxMoney", item.Total * decimal.Parse(tax) / 100);
                                            db.AddInParam("NTaxMoney", item.Total * decimal.Parse(tax) / 100);
                                        }

                                        // total, SalePrice, DiscountPrice and their N-prefixed
                                        // copies all hold the untaxed item values. DiscountPrice
                                        // equals SalePrice, in line with discount 1.
                                        db.AddInParam("total", item.Total);
                                        db.AddInParam("DiscountPrice", item.Price);
                                        db.AddInParam("SalePrice", item.Price);

                                        db.AddInParam("NSalePrice", item.Price);
                                        db.AddInParam("NSaleTotal", item.Total);
                                        db.AddInParam("NDiscountPrice", item.Price);
                                        db.AddInParam("NTotal", item.Total);
                                        db.AddInParam("NTaxPrice", taxprice);
                                        db.AddInParam("NTaxTotal", taxtotal);
                                        db.AddInParam("MSalePrice", item.Price);
                                        db.AddInParam("MDiscountPrice", item.Price);
                                        db.AddInParam("MTaxPrice", taxprice);
                                        // CurMSalePrice and CurMTaxPrice scale the prices by the
                                        // unit rate: rate 6 and Price 10 give 60. A rate that
                                        // fails to parse sets both to 0 instead of failing the
                                        // line.
                                        decimal CurMSalePrice = 0, CurMTaxPrice = 0;
                                        try
                                        {
                                            CurMSalePrice = decimal.Parse(mUnitRate) * item.Price;
                                            CurMTaxPrice = decimal.Parse(mUnitRate) * taxprice;
                                        }
                                        catch
                                        {
                                            CurMSalePrice = 0;
                                            CurMTaxPrice = 0;
                                        }

                                        db.AddInParam("CurMSalePrice", CurMSalePrice);
                                        db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                        db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                        db.AddInParam("TaxPrice", taxprice);
                                        db.AddInParam("TaxTotal", taxtotal);
                                        // The line comment is the header comment cut to its first
                                        // 200 characters.
                                        db.AddInParam("Comment", comment.Length > 200 ? comment.Substring(0, 200) : comment);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice",0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", item.Total);

                                        db.AddInParam("Tax", tax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("UnitID", unitsid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);
                                        db.AddInParam("CargoID", cargoid);



                                        bool success2 = db.ExecSQL(@"insert into saleBackBill(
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
                                        if (!success2)
                                        {
                                            rowindex++;
                                        }
                                        else
                                        {
                                            // Only lines that insert add to the sums. Those sums
                                            // reach the header only if no line in the return
                                            // failed.
                                            allitemstotal += taxtotal;
                                            allitemsqty += item.Qty;

                                            // The sync record is written through db with the
                                            // return bill code and RID. A false result fails the
                                            // whole return even though the line itself was
                                            // inserted.
                                            if (new BsCode.RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + m.OrderID + "_" + m.RID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey, m.RID))
                                            {
                                                if (rowindex == 0)
                                                {
                                                    rowcount++;
                                                }
                                            }
                                            else
                                            {
                                                rowindex++;
                                            }
                                        }
                                    }


                                }
                                // Any failed line rolls back the header, the lines and the sync
                                // records together. With rowindex 0, the header totals are
                                // replaced before the commit.
                                if (rowindex > 0)
                                {
                                    isreturn = true;
                                }
                                else
                                {

                                    db.AddInParam("_alltotal", allitemstotal);
                                    db.AddInParam("_allqty", allitemsqty);
                                    db.AddInParam("billNumberId", billnumberid);
                                    // The header totals become the line sums. For example, lines
                                    // with tax totals 33.9 and 20 and quantities 3 and 2 give
                                    // totalmoney and Ntotalmoney 53.9 and totalqty 5.
                                    db.ExecSQL(@"update BillIndex set totalmoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");

                                }
                            }
                        }

                        if (isreturn)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            // The RID is reported only when the return committed.
                            successid += m.RID + ",";
                        }
                    }
                    else
                    {
                        // A return already present is reported by RID just like one committed in
                        // this call.
                        successid += m.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged. The RID is left out of the result, and an open
                    // transaction is rolled back here.
                    var log = LogHelper.GetLogger();

                    log.Content.AppendNewLine(ex.Message);

                    log.WriteLog();

                    if (intran) db.RollbackTransaction();
                }
            }

            // LostStr is applied with "," to the RID list before it is returned. An empty input
            // list gives an empty string.
            successid = StringHelper.LostStr(successid, ",");
            return successid;
        }


        /// <summary>
        /// Returns the AtypeId from the first BillAtype row for the given bill type and store, or
        /// an empty string when there is none. The query has no ORDER BY, so with several matching
        /// rows the database decides which one comes first.
        /// </summary>
        public string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);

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
        /// Returns an XML document with one Order element per processed order, keyed by OrderID.
        /// With softordertype "1" it writes order bills to OrderIndex and OrderBill itself. Any
        /// other value hands the whole list to InsertOrderChuKuDan_ERP1, which writes BillIndex and
        /// SaleBill instead.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            if (si.softordertype == "1")
            {
                string successid = "";
                int rowcount = 0;

                // Each order adds an element with its OrderId and a status. "1" means written or
                // already present, "5" a header insert, read-back or exception failure, "6" no
                // items, and "2" a failed line. For example, order 1001 with no items gives
                // <Order><OrderId>1001</OrderId><Status>6</Status></Order>.
                string datas = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string data = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder sb = new StringBuilder();

                //决定保存到订货单(11)/销售单(12)
                string vchType = ECSyncFactory.GetConfig().GetVchType(si);

                foreach (OrderInfo m in li)
                {
                    // The status starts at "1", and each failure branch overwrites it, so the last
                    // branch reached wins. For example, a failed read-back followed by a failed
                    // line ends as "2", not "5".
                    string sendflage = "1";
                    bool intran = false;

                    //如果是赠品表的那么先处理赠品表的数据
                    if (m.OrderType.ToString() == "rede")
                    {
                        // Orders of type "rede" skip this method's duplicate check, transaction
                        // and status element. The text InsertOrderZengSongDan_ERP returns goes
                        // directly inside <Orders>. This call sits outside the try, so an
                        // exception from it ends ImportOrder.
                        sb.Append(this.InsertOrderZengSongDan_ERP(db, m, si, source));
                    }
                    else
                    {

                        try
                        {
                            int rowindex = 0;
                            // On this path the bill code is source + OrderID, with no fixed
                            // prefix. For example, source "gallelia_" with order 1001 gives
                            // "gallelia_1001".
                            db.AddInParam("billcode", source + m.OrderID);
                            db.AddInParam("BillType", vchType);
                            // The duplicate check here reads OrderIndex, not BillIndex. An order
                            // that InsertOrderChuKuDan_ERP1 already wrote as a sale bill is
                            // therefore not seen as a duplicate on this path.
                            DataTable dt = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                bool isreturn = false;
                                db.BeginTransaction();
                                intran = true;

                                string period = ECSyncFactory.GetConfig().GetPeriod(db);
                                string dtypeid = si.DtypeID;
                                string stypeid = si.StypeID;

                                // Customer, employee and warehouse are resolved as in the return
                                // import. An empty or unknown code falls back to the matching
                                // ShopInfo default.
                                string btypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(m.MemberCode.ToString()))
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, m.MemberCode.ToString());
                                    if (btypeinfo == null)
                                    {
                                        btypeid = si.BtypeID;
                                    }
                                    else
                                    {
                                        btypeid = btypeinfo.BtypeID;
                                    }
                                }

                                string etypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(m.Employee.ToString()))
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, m.Employee.ToString());
                                    if (einfo == null)
                                    {
                                        etypeid = si.EtypeID;
                                    }
                                    else
                                    {
                                        etypeid = einfo.EtypeID;
                                    }
                                }


                                string ktypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(m.KUserCode.ToString()))
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, m.KUserCode.ToString());
                                    if (ktypeinfo == null)
                                    {
                                        ktypeid = si.KtypeID;
                                    }
                                    else
                                    {
                                        ktypeid = ktypeinfo.KtypeID;
                                        // A matched warehouse also replaces the store ID, so
                                        // stypeid can differ from si.StypeID on the header and on
                                        // every line.
                                        stypeid = ktypeinfo.StypeID;
                                    }
                                }


                                // The cargo ID follows the final warehouse and goes unchanged into
                                // every OrderBill row.
                                string cargoid = GetCurrentCargoID(db, ktypeid);

                                db.AddInParam("BillCode", source + m.OrderID);
                                db.AddInParam("BillDate", m.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", vchType);
                                string byewchmemo = m.BuyerMemo;
                                // BuyerMemo is cut to 150 characters for Explain, while the return
                                // import allows 200.
                                if (byewchmemo.Length > 150)
                                    byewchmemo = byewchmemo.Substring(0, 150);
                                db.AddInParam("Explain", byewchmemo);

                                string comment = "gallelia:";
                                if (si.payname == "1")
                                {
                                    comment += "付款方式：" + m.PayName + " ";
                                }
                                if (si.orderno == "1")
                                {
                                    comment += "订单号：" + m.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    comment += "收货人：" + m.AddName + " ";
                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    comment += "手机：" + m.AddMobile + " ";
                                }
                                if (si.shouhuorentel == "1")
                                {
                                    comment += "电话：" + m.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    comment += "收货地址：" + m.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    comment += "配送方式：" + m.DlyName + m.DeliveryTime + " ";
                                }
                                if (si.wuliufee == "1")
                                {
                                    comment += "物流配送费：" + m.DlyFee + " ";
                                }
                                if (si.whichshop == "1")
                                {
                                    comment += "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    comment += "经手人：" + m.Employee + " ";
                                }
                                if (si.yundanhao == "1")
                                {
                                    comment += "运单号：" + m.TravelNo + " ";
                                }

                                if (ValidationHelper.IsNullOrEmpty(comment))
                                {
                                    comment = "网店销售订货单:给【" + m.AddName + "】,【电话：" + m.AddMobile + " " + m.AddTel + "】,配送方式：" + m.DlyName + "," + "物流配送费：" + m.DlyFee;
                                }
                                comment = SubOrderCommentLength(comment, 250);
                                // The marker text is appended after SubOrderCommentLength, so the
                                // added suffix is not subject to that call.
                                if (m.BuyerMemo.Contains("积分换购"))
                                {
                                    comment += "【积分换购】";
                                }

                                db.AddInParam("Comment", comment);
                                db.AddInParam("BtypeId", btypeid);
                                db.AddInParam("EtypeId", etypeid);
                                db.AddInParam("Ktypeid", ktypeid);
                                db.AddInParam("STypeID", stypeid);
                                // OrderIndex gets checked "0" and Checke set to the resolved
                                // employee. The BillIndex imports pass "00001" to Checke instead.
                                db.AddInParam("Checked", "0");
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0"); //true:负数 false:正数
                                db.AddInParam("DtypeId", dtypeid);
                                // ReachDate is today's date as yyyy-MM-dd, while BillDate comes
                                // from the order's CreateTime.
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("TEL", m.DlyName);
                                db.AddInParam("Checke", etypeid);
                                db.AddInParam("PackWay", "");
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("BillStatus", 0);
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", m.TravelNo);
                                db.AddInParam("TotalMoney", m.FinalFee);
                                db.AddInParam("TotalQty", m.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);
                                db.AddInParam("CID", 1);
                                db.AddInParam("DealBTypeID", btypeid);
                                db.AddInParam("Ntotalmoney", m.FinalFee);

                                // Unlike the BillIndex inserts, this header carries no draft,
                                // alertday or account columns.
                                string sql1 = @"INSERT INTO [OrderIndex] 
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


                                bool success1 = db.ExecSQL(sql1);


                                if (!success1)
                                {
                                    // A failed header insert sets status "5" and skips the
                                    // read-back and the lines.
                                    sendflage = "5";
                                    isreturn = true;
                                }
                                else
                                {

                                    string billnumberid = "";
                                    db.AddInParam("billcode", source + m.OrderID);
                                    db.AddInParam("BillType", vchType);
                                    // Reads the new billNumberId from OrderIndex by code and type,
                                    // newest first. With no row the order is marked "5", and its
                                    // lines still run inside the transaction that is then rolled
                                    // back.
                                    DataTable dtbill = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (dtbill == null || dtbill.Rows.Count == 0)
                                    {
                                        isreturn = true;
                                        sendflage = "5";
                                    }
                                    else
                                    {
                                        billnumberid = dtbill.Rows[0]["billNumberId"].ToString();

                                    }

                                    List<OrderItemInfo> liitems = m.OrderItems;

                                    // No items gives status "6" and a rollback.
                                    if (liitems == null || liitems.Count == 0)
                                    {
                                        isreturn = true;
                                        sendflage = "6";
                                    }
                                    else
                                    {
                                        decimal allitemstotal = 0;
                                        decimal allitemsqty = 0;
                                        // notSucOrders collects every missing product code as a
                                        // comma list, for example "A1", then "A1,B2". After the
                                        // loop, one not-imported entry per order names them all.
                                        string notSucOrders = "";
                                        foreach (OrderItemInfo item in liitems)
                                        {
                                            string ptypeid = "";

                                            ProductInfo productinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                            if (productinfo == null)
                                            {
                                                rowindex++;
                                                notSucOrders += notSucOrders.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                            }
                                            else
                                            {
                                                ptypeid = productinfo.ProductID.ToString();

                                                string unitsid = GetCurrentPtypeUnitID(db, ptypeid);
                                                // The base and sale units are resolved as in the
                                                // return import: the base unit falls back to "0",
                                                // and a missing sale unit leaves the line in the
                                                // base unit with rate 1.
                                                DataTable dtmunitsid = GetCurrentPtypeMUnitID(db, ptypeid);

                                                string mUnitid = "0";
                                                string mQty = "1";
                                                string mUnitRate = "1";
                                                if (dtmunitsid == null || dtmunitsid.Rows.Count == 0)
                                                {
                                                    mUnitid = unitsid;
                                                    mQty = item.Qty.ToString();
                                                    mUnitRate = "1";
                                                }
                                                else
                                                {
                                                    mUnitid = dtmunitsid.Rows[0]["unitsid"].ToString();
                                                    // MQty is Qty divided by the sale unit rate to two
                                                    // decimals, so Qty 12 with rate 6 gives "2.00". A
                                                    // rate of 0 throws into the catch, which sets status
                                                    // "5".
                                                    mQty = (item.Qty / decimal.Parse(dtmunitsid.Rows[0]["rate"].ToString())).ToString("0.00");

                                                    mUnitRate = dtmunitsid.Rows[0]["rate"].ToString();
                                                }

                                                db.AddInParam("MUnitID", mUnitid);
                                                db.AddInParam("MQty", mQty);
                                                db.AddInParam("MUnitRate", mUnitRate);

                                                db.AddInParam("billNumberID", billnumberid);
                                                db.AddInParam("ptypeid", ptypeid);
                                                db.AddInParam("qty", item.Qty);
                                                db.AddInParam("price", item.Price);
                                                db.AddInParam("ReachQty", 0);
                                                // A null ItemMemo becomes an empty comment, and a
                                                // longer one keeps its first 100 characters.
                                                db.AddInParam("Comment", item.ItemMemo == null ? "" : (item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo));
                                                db.AddInParam("Checked", 0);
                                                db.AddInParam("TeamNO1", "");
                                                db.AddInParam("PassQty", 0);
                                                db.AddInParam("IsUnit2", 0);
                                                db.AddInParam("Discount", 1);

                                                decimal taxprice = 0;
                                                decimal taxtotal = 0;
                                                string tax = item.Tax;
                                                // Tax falls back from the item to si.importordertax
                                                // and then to "0". A nonzero rate such as "13" turns
                                                // Price 10 into TaxPrice 11.3 and Total 30 into
                                                // TaxTotal 33.9.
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
                                                    taxprice = item.Price;
                                                    taxtotal = item.Total;
                                                    db.AddInParam("TaxMoney", 0);
                                                    db.AddInParam("NTaxMoney", 0);
                                                }
                                                else
                                                {
                                                    taxprice = item.Price + (item.Price * decimal.Parse(tax) / 100);
                                                    taxtotal = item.Total + (item.Total * decimal.Parse(tax) / 100);

                                                    db.AddInParam("TaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                    db.AddInParam("NTaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                }

                                                db.AddInParam("total", item.Total);
                                                db.AddInParam("DiscountPrice", item.Price);
                                                db.AddInParam("SalePrice", item.Price);
                                                db.AddInParam("NSalePrice", item.Price);
                                                db.AddInParam("NSaleTotal", item.Total);
                                                db.AddInParam("NDiscountPrice", item.Price);
                                                db.AddInParam("NTotal", item.Total);
                                                db.AddInParam("NTaxPrice", taxprice);
                                                db.AddInParam("NTaxTotal", taxtotal);
                                                db.AddInParam("MSalePrice", item.Price);
                                                db.AddInParam("MDiscountPrice", item.Price);
                                                db.AddInParam("MTaxPrice", taxprice);
                                                decimal CurMSalePrice = 0, CurMTaxPrice = 0;
                                                try
                                                {
                                                    // The sale-unit prices are the prices times the unit
                                                    // rate. A rate that fails to parse gives 0 for both
                                                    // instead of an error.
                                                    CurMSalePrice = decimal.Parse(mUnitRate) * item.Price;
                                                    CurMTaxPrice = decimal.Parse(mUnitRate) * taxprice;
                                                }
                                                catch
                                                {
                                                    CurMSalePrice = 0;
                                                    CurMTaxPrice = 0;
                                                }
                                                db.AddInParam("CurMSalePrice", CurMSalePrice);
                                                db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                                db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                                db.AddInParam("TaxPrice", taxprice);
                                                db.AddInParam("TaxTotal", taxtotal);
                                                
                                                db.AddInParam("SaleTotal", item.Total);

                                                db.AddInParam("Tax", tax);
                                                db.AddInParam("KTypeID", ktypeid);
                                                db.AddInParam("Stypeid", stypeid);
                                                // The source, request and reach fields are all
                                                // written as 0 for an imported order line.
                                                db.AddInParam("FromBillNumberID", 0);
                                                db.AddInParam("FromBillID", 0);
                                                db.AddInParam("ReachTotal", 0);
                                                db.AddInParam("ReachTaxTotal", 0);
                                                db.AddInParam("RequestBillNumberID", 0);
                                                db.AddInParam("RequestBillID", 0);


                                                db.AddInParam("ItemID", 0);
                                                db.AddInParam("IsCombined", 0);
                                                db.AddInParam("CargoID", cargoid);
                                                db.AddInParam("UnitID", unitsid);



                                                bool success2 = db.ExecSQL(@"insert into OrderBill(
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
                                                if (!success2)
                                                {
                                                    rowindex++;
                                                }
                                                else
                                                {
                                                    allitemstotal += taxtotal;
                                                    allitemsqty += item.Qty;

                                                    // Each inserted line is recorded through db under
                                                    // source plus OrderID. A false result counts as a
                                                    // failed line, so the order is rolled back and
                                                    // marked "2".
                                                    if (new BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + m.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey))
                                                    {
                                                        if (rowindex == 0)
                                                        {
                                                            rowcount++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        rowindex++;
                                                    }
                                                }
                                            }


                                        }
                                        // Any failed line rolls the order back with status "2".
                                        // The not-imported entry is written only when product
                                        // codes were missing, with the date from
                                        // CreateTime.ToString() in full rather than as yyyy-MM-dd.
                                        if (rowindex > 0)
                                        {
                                            isreturn = true;
                                            sendflage = "2";

                                            if (notSucOrders.Trim().Length > 0)
                                                new BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(m.OrderID, "", "", si.AppKey, "商品编码为：" + notSucOrders + "的商品在管家婆软件里不存在", m.CreateTime.ToString());
                                        }
                                        else
                                        {

                                            db.AddInParam("_alltotal", allitemstotal);
                                            db.AddInParam("_allqty", allitemsqty);
                                            db.AddInParam("billNumberId", billnumberid);
                                            // With every line inserted, the OrderIndex totals
                                            // become the sums of tax-inclusive line totals and
                                            // quantities, replacing FinalFee and ItemsQty.
                                            db.ExecSQL(@"update OrderIndex set TotalMoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");

                                        }
                                    }
                                }

                                if (isreturn)
                                {
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    db.CommitTransaction();
                                }

                                // This runs after both commit and rollback, so successid lists
                                // every processed order. The outcome itself travels in the status
                                // element.
                                successid += m.OrderID + ",";
                            }
                            else
                            {
                                successid += m.OrderID + ",";
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception is logged and reported as status "5". An open
                            // transaction is rolled back in this catch.
                            var log = LogHelper.GetLogger();

                            log.Content.AppendNewLine(ex.Message);

                            log.WriteLog();

                            if (intran) db.RollbackTransaction();

                            sendflage = "5";
                        }

                        // The status is appended after the try and catch, so an exception still
                        // produces an element, marked "5".
                        sb.AppendFormat(data, m.OrderID, sendflage);
                    }


                }
                // The elements are wrapped in one <Orders> root after an XML declaration. An empty
                // list gives <Orders></Orders>.
                return string.Format(datas, sb.ToString());
            }
            else
            {
                // Any softordertype other than "1" writes sale bills instead of order bills, and
                // returns the same XML shape.
                return this.InsertOrderChuKuDan_ERP1(db, li, si, source);
            }

        }

        /// <summary>
        /// Returns the product's base unit, the PType_Units_Ext row whose UnitsId equals
        /// ptype.baseUnitId. Returns "0" when that join finds nothing.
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
        /// Returns the PType_Units_Ext rows for the product's sale unit (UnitsId equal to
        /// ptype.SaleUnitId), including Rate. Callers read unitsid and rate from row 0. An empty
        /// result becomes null, so callers handle null and zero rows the same way.
        /// </summary>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);

            DataTable dt = db.GetDataTable(@"select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");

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
        /// Writes each order as a BillIndex header with SaleBill lines and returns the same
        /// &lt;Orders&gt; status XML as ImportOrder. The flow matches the OrderIndex path. It also
        /// runs the list through InterruptOrders first, resolves an account with GetAtypeid, and
        /// for one AppKey and AppSecret pair stores the code in EC_OrderID_ECWeb.
        /// </summary>
        protected string InsertOrderChuKuDan_ERP1(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            int rowcount = 0;
            string successid = "";

            string datas = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string data = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder sb = new StringBuilder();


            //决定保存到订货单(11)/销售单(12)
            string vchType = ECSyncFactory.GetConfig().GetVchType(si);

            // The list is replaced by what InterruptOrders returns, so only the orders it returns
            // are processed and reported.
            li = InterruptOrders(li);

            foreach (OrderInfo m in li)
            {
                string sendflage = "1";
                bool intran = false;

                try
                {
                    // Gift orders are handled inside the try here. continue skips the status
                    // element, so only the returned text represents them, unless the call throws;
                    // then the catch sets "5" and a status element is added.
                    if (m.OrderType.ToString() == "rede")//赠品表的那么先处理赠品表的数据
                    {
                        sb.Append(this.InsertOrderZengSongDan_ERP(db, m, si, source));
                        continue;
                    }

                    int rowindex = 0;
                    db.AddInParam("billcode", source + m.OrderID);
                    db.AddInParam("BillType", vchType);
                    DataTable dt = new DataTable();
                    // For one configured AppKey and AppSecret pair, duplicates are found through
                    // EC_OrderID_ECWeb instead of BillCode. GetDownloadOrdersCKD creates that
                    // column when it is missing.
                    if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                    {
                        dt = db.GetDataTable("select billcode from BillIndex where EC_OrderID_ECWeb=@billcode and BillType=@BillType");
                    }
                    else
                    {
                        dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    }
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool isreturn = false;
                        db.BeginTransaction();
                        intran = true;

                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;

                        string btypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(m.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, m.MemberCode.ToString());
                            if (btypeinfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = btypeinfo.BtypeID;
                            }
                        }

                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(m.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, m.Employee.ToString());
                            if (einfo == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = einfo.EtypeID;
                            }
                        }


                        string ktypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(m.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, m.KUserCode.ToString());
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

                        // The account is looked up with the final stypeid, which a matched
                        // warehouse may have replaced, and the bill type from GetVchType.
                        string atypeid = GetAtypeid(db, stypeid, vchType);

                        string cargoid = GetCurrentCargoID(db, ktypeid);

                        db.AddInParam("BillCode", source + m.OrderID);
                        db.AddInParam("BillDate", m.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", vchType);
                        string byewchmemo = m.BuyerMemo;
                        if (byewchmemo.Length > 150)
                            byewchmemo = byewchmemo.Substring(0, 150);
                        db.AddInParam("Explain", byewchmemo);

                        // The fields follow the same flags as in ImportOrder, but the payment name
                        // comes last here.
                        string comment = "gallelia:";
                        if (si.orderno == "1")
                        {
                            comment += "订单号：" + m.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment += "收货人：" + m.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment += "手机：" + m.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment += "电话：" + m.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment += "收货地址：" + m.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment += "配送方式：" + m.DlyName + m.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment += "物流配送费：" + m.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment += "经手人：" + m.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment += "运单号：" + m.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            comment += "付款方式：" + m.PayName + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + m.AddName + "】,【电话：" + m.AddMobile + " " + m.AddTel + "】,配送方式：" + m.DlyName + "," + "物流配送费：" + m.DlyFee;
                        }
                        comment = SubOrderCommentLength(comment, 250);
                        if (m.BuyerMemo.Contains("积分换购"))
                        {
                            comment += "【积分换购】";
                        }

                        db.AddInParam("Comment", comment);
                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        // The sale bill goes in as a draft with ifcheck "f", so
                        // GetSoftFinishOrderList_BELNENIA skips it until it has draft 0 and
                        // ifcheck 't'.
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0"); //true:负数 false:正数
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        db.AddInParam("TEL", m.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", m.TravelNo);

                        db.AddInParam("totalmoney", m.FinalFee);
                        db.AddInParam("totalinmoney", 0);
                        db.AddInParam("totalqty", m.ItemsQty);

                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);
                        db.AddInParam("checkTime", DateTime.Now);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        db.AddInParam("Audit_explain", source + m.OrderID);
                        // The EC_OrderID_ECWeb parameter is added only for that pair, and only
                        // that branch's SQL names the column.
                        if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                        {
                            db.AddInParam("EC_OrderID_ECWeb", source + m.OrderID);
                        }
                        db.AddInParam("OtherInOutType", "-1");
                        db.AddInParam("CID", 1);
                        db.AddInParam("DealBTypeID", btypeid);
                        db.AddInParam("atypeid", atypeid);
                        db.AddInParam("Ntotalmoney", m.FinalFee);

                        string sql1 = "";
                        if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                        {
                            // Both SQL variants put 9999 in alertday, an empty string in atypeid,
                            // the resolved account in ATypeID1 and 1 in Rate. They differ only by
                            // the EC_OrderID_ECWeb column.
                            sql1 = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1,Rate,EC_OrderID_ECWeb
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@atypeid,1,@EC_OrderID_ECWeb)";
                        }
                        else
                        {
                            sql1 = @"INSERT INTO [BillIndex] 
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@atypeid,1)";
                        }
                        bool success1 = db.ExecSQL(sql1);


                        if (!success1)
                        {
                            sendflage = "5";
                            isreturn = true;
                        }
                        else
                        {

                            string billnumberid = "";
                            db.AddInParam("billcode", source + m.OrderID);
                            // This read-back filters by code only, with no BillType. It takes the
                            // newest billNumberId with that code whatever its bill type.
                            DataTable dtbill = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                            if (dtbill == null || dtbill.Rows.Count == 0)
                            {
                                isreturn = true;
                                sendflage = "5";
                            }
                            else
                            {
                                billnumberid = dtbill.Rows[0]["billNumberId"].ToString();

                            }

                            List<OrderItemInfo> liitems = m.OrderItems;

                            if (liitems == null || liitems.Count == 0)
                            {
                                isreturn = true;
                                sendflage = "6";
                            }
                            else
                            {
                                decimal allitemstotal = 0;
                                decimal allitemsqty = 0;
                                string notSucOrders = "";
                                foreach (OrderItemInfo item in liitems)
                                {
                                    string ptypeid = "";

                                    ProductInfo productinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                    if (productinfo == null)
                                    {
                                        rowindex++;
                                        notSucOrders += notSucOrders.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                    }
                                    else
                                    {
                                        ptypeid = productinfo.ProductID.ToString();

                                        string unitsid = GetCurrentPtypeUnitID(db, ptypeid);
                                        DataTable dtmunitsid = GetCurrentPtypeMUnitID(db, ptypeid);

                                        string mUnitid = "0";
                                        string mQty = "1";
                                        string mUnitRate = "1";
                                        if (dtmunitsid == null || dtmunitsid.Rows.Count == 0)
                                        {
                                            mUnitid = unitsid;
                                            mQty = item.Qty.ToString();
                                            mUnitRate = "1";
                                        }
                                        else
                                        {
                                            mUnitid = dtmunitsid.Rows[0]["unitsid"].ToString();
                                            // With a sale unit, MQty is Qty over its rate to two
                                            // decimals, for example Qty 10 with rate 3 gives
                                            // "3.33". A rate of 0 throws and the order ends with
                                            // status "5".
                                            mQty = (item.Qty / decimal.Parse(dtmunitsid.Rows[0]["rate"].ToString())).ToString("0.00");

                                            mUnitRate = dtmunitsid.Rows[0]["rate"].ToString();
                                        }

                                        db.AddInParam("MUnitID", mUnitid);
                                        db.AddInParam("MQty", mQty);
                                        db.AddInParam("MUnitRate", mUnitRate);

                                        db.AddInParam("billNumberID", billnumberid);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", item.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno",0);

                                        decimal taxprice = 0;
                                        decimal taxtotal = 0;
                                        string tax = item.Tax;
                                        // Tax falls back from the item to si.importordertax and
                                        // then to "0". Price 10 with tax "13" gives TaxPrice 11.3,
                                        // and Total 30 gives TaxTotal 33.9 and TaxMoney 3.9.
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
                                            taxprice = item.Price;
                                            taxtotal = item.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            taxprice = item.Price + (item.Price * decimal.Parse(tax) / 100);
                                            taxtotal = item.Total + (item.Total * decimal.Parse(tax) / 100);

                                            db.AddInParam("TaxMoney", item.Total * decimal.Parse(tax) / 100);
                                            db.AddInParam("NTaxMoney", item.Total * decimal.Parse(tax) / 100);
                                        }

                                        db.AddInParam("total", item.Total);
                                        db.AddInParam("DiscountPrice", item.Price);
                                        db.AddInParam("SalePrice", item.Price);
                                        db.AddInParam("NSalePrice", item.Price);
                                        db.AddInParam("NSaleTotal", item.Total);
                                        db.AddInParam("NDiscountPrice", item.Price);
                                        db.AddInParam("NTotal", item.Total);
                                        db.AddInParam("NTaxPrice", taxprice);
                                        db.AddInParam("NTaxTotal", taxtotal);
                                        db.AddInParam("MSalePrice", item.Price);
                                        db.AddInParam("MDiscountPrice", item.Price);
                                        db.AddInParam("MTaxPrice", taxprice);
                                        decimal CurMSalePrice = 0, CurMTaxPrice = 0;
                                        try
                                        {
                                            // The sale-unit prices scale by the unit rate, so rate
                                            // 6 and Price 10 give 60. A rate that fails to parse
                                            // sets both to 0.
                                            CurMSalePrice = decimal.Parse(mUnitRate) * item.Price;
                                            CurMTaxPrice = decimal.Parse(mUnitRate) * taxprice;
                                        }
                                        catch
                                        {
                                            CurMSalePrice = 0;
                                            CurMTaxPrice = 0;
                                        }
                                        db.AddInParam("CurMSalePrice", CurMSalePrice);
                                        db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                        db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                        db.AddInParam("TaxPrice", taxprice);
                                        db.AddInParam("TaxTotal", taxtotal);
                                        db.AddInParam("Comment", item.ItemMemo == null ? "" : (item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo));
                                        // Every imported SaleBill line gets OrderID -1, BackQty 0,
                                        // GoodsOrder -1 and GoodsCostPrice -1, together with
                                        // discount 1 and cost price 0 above.
                                        db.AddInParam("OrderID", -1);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("BackQty", 0);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", item.Total);

                                        db.AddInParam("Tax", tax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("ShareFee", 0);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);
                                        db.AddInParam("CargoID", cargoid);
                                        db.AddInParam("UnitID", unitsid);



                                        bool success2 = db.ExecSQL(@"insert into SaleBill(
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
                                        if (!success2)
                                        {
                                            rowindex++;
                                        }
                                        else
                                        {
                                            allitemstotal += taxtotal;
                                            allitemsqty += item.Qty;

                                            // Each inserted line is recorded through db under
                                            // source plus OrderID. A false result fails the order
                                            // with status "2".
                                            if (new BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + m.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (rowindex == 0)
                                                {
                                                    rowcount++;
                                                }
                                            }
                                            else
                                            {
                                                rowindex++;
                                            }
                                        }
                                    }


                                }
                                if (rowindex > 0)
                                {
                                    isreturn = true;
                                    sendflage = "2";

                                    // Missing product codes are written as one not-imported entry
                                    // for the order, with the date from CreateTime.ToString() in
                                    // full.
                                    if (notSucOrders.Trim().Length > 0)
                                        new BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(m.OrderID, "", "", si.AppKey, "商品编码为："+notSucOrders+"的商品在管家婆软件里不存在", m.CreateTime.ToString());
                                }
                                else
                                {

                                    db.AddInParam("_alltotal", allitemstotal);
                                    db.AddInParam("_allqty", allitemsqty);
                                    db.AddInParam("billNumberId", billnumberid);
                                    // With every line inserted, the BillIndex totals become the
                                    // sums of tax-inclusive line totals and quantities.
                                    db.ExecSQL(@"update BillIndex set totalmoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");

                                }
                            }
                        }

                        if (isreturn)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }

                        // This runs after both commit and rollback. The status element, not
                        // successid, tells the caller what happened.
                        successid += m.OrderID + ",";
                    }
                    else
                    {
                        successid += m.OrderID + ",";
                    }
                }
                catch (Exception ex)
                {
                    var log = LogHelper.GetLogger();

                    log.Content.AppendNewLine(ex.Message);

                    log.WriteLog();

                    // Exceptions give status "5" after logging. An open transaction is rolled
                    // back in this catch.
                    if (intran) db.RollbackTransaction();
                    // Set after the rollback so the status element appended below reports the
                    // failure.
                    sendflage = "5";
                }

                // One status element per non-gift order, written after the try, so failures and
                // duplicates are reported too.
                sb.AppendFormat(data, m.OrderID, sendflage);
            }

            return string.Format(datas, sb.ToString());
        }


        /// <summary>
        /// Returns the first CargoID that CargoType lists for the warehouse, or "1" when it lists
        /// none. The query has no ORDER BY, so with several rows the database decides which one
        /// comes first.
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
        /// Returns up to 15 bills that have been checked and are no longer drafts, that carry the
        /// "gallelia" marker and that appear in EcShopSyncOrder. Returns null, not an empty list,
        /// when there are none.
        /// </summary>
        public virtual List<OrderInfo> GetSoftFinishOrderList_BELNENIA(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the soft database from DatabaseContext.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<OrderInfo> liorder = new List<OrderInfo>();

            // Number uses EC_OrderID_ECWeb when set and BillCode otherwise, and kusercode is the
            // warehouse user code from stock. A bill qualifies when its code or EC_OrderID_ECWeb
            // appears in EcShopSyncOrder and it meets the check, draft and marker rules. No ORDER
            // BY is given, so the database decides which 15 rows come back.
            string strsql = @"select top 15 a1.BillNumberId,a1.Billcode,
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
            DataTable dt = db.GetDataTable(strsql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    OrderInfo order = new OrderInfo();
                    // ConvertHelper turns the text of each column into a date or decimal. FinalFee
                    // and ItemsFee both come from totalmoney, which the imports set to the sum of
                    // tax-inclusive line totals.
                    order.CreateTime = ConvertHelper.ToDateTime(dt.Rows[i]["BillDate"].ToString());
                    order.FinalFee = ConvertHelper.ToDecimal(dt.Rows[i]["totalmoney"].ToString());
                    order.ItemsFee = ConvertHelper.ToDecimal(dt.Rows[i]["totalmoney"].ToString());
                    order.ItemsQty = ConvertHelper.ToDecimal(dt.Rows[i]["totalqty"].ToString());
                    // Removes "gallelia_" from the number. For example, "gallelia_1001" becomes
                    // "1001". Codes built with a different source prefix keep it.
                    order.OrderID = dt.Rows[i]["Number"].ToString().Replace("gallelia_", "");
                    order.DlyName = dt.Rows[i]["dlyname"].ToString();
                    order.DlyNo = dt.Rows[i]["dlyno"].ToString();
                    // KtypeID and KUserCode carry the warehouse ID and its stock user code, read
                    // from the subquery in the bill query.
                    order.KtypeID = dt.Rows[i]["ktypeid"].ToString();
                    order.KUserCode = dt.Rows[i]["kusercode"].ToString();

                    // The lines are read from SaleBill by the bill's BillNumberId. A bill with no
                    // SaleBill rows still appears, with an empty OrderItems list.
                    db.AddInParam("Orderid", dt.Rows[i]["BillNumberId"].ToString());
                    DataTable dtitems = db.GetDataTable(@"select a.ptypeid,b.usercode,b.fullname,a.CurMTaxPrice as SalePrice,a.mQty as Qty,a.ntaxtotal as total,a.tax from SaleBill a left join ptype b on a.ptypeid=b.typeid WHERE  a.BillNumberId=@Orderid");

                    List<OrderItemInfo> liorderitems = new List<OrderItemInfo>();
                    if (dtitems != null && dtitems.Rows.Count > 0)
                    {
                        for (int j = 0; j < dtitems.Rows.Count; j++)
                        {
                            OrderItemInfo orderitem = new OrderItemInfo();
                            // Each line carries the same stripped order number as its bill.
                            orderitem.OrderID = dt.Rows[i]["Number"].ToString().Replace("gallelia_", "");
                            // Price is read from CurMTaxPrice, which the imports set to the unit
                            // rate times the tax-inclusive price. Total comes from NTaxTotal.
                            orderitem.Price = ConvertHelper.ToDecimal(dtitems.Rows[j]["SalePrice"].ToString());
                            // The item's own Qty is 0. The quantity goes in Goods.Qty from MQty,
                            // counted in sale units: 2 rather than 12 for a rate of 6.
                            orderitem.Qty = 0;
                            orderitem.Total = ConvertHelper.ToDecimal(dtitems.Rows[j]["total"].ToString());
                            orderitem.Tax = dtitems.Rows[j]["tax"].ToString();

                            GoodsInfo good = new GoodsInfo();
                            good.ProductName = dtitems.Rows[j]["fullname"].ToString();
                            good.ProductNo = dtitems.Rows[j]["usercode"].ToString();
                            good.Qty = ConvertHelper.ToDecimal(dtitems.Rows[j]["Qty"].ToString());
                            good.ProductID = dtitems.Rows[j]["ptypeid"].ToString();

                            orderitem.Goods = good;

                            liorderitems.Add(orderitem);
                        }
                    }

                    order.OrderItems = liorderitems;

                    // Every qualifying bill adds one OrderInfo, in the order the query returned
                    // them.
                    liorder.Add(order);
                }
            }

            // Returns the filled list. Null comes back only when the bill query found no rows.
            return liorder;
        }


        /// <summary>
        /// Returns one page of marked BillIndex bills, 20 per page and newest first, and reports
        /// the row and page counts through the out parameters. An empty page gives null.
        /// </summary>
        public override DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page,
                                                             out int rowCount, out int pageCount)
        {
            // Adds the nvarchar(500) column EC_OrderID_ECWeb to BillIndex when sysCOLUMNs does not
            // list it. Once the column exists the IF does nothing, and the code that reads or
            // writes that column relies on its existence.
            string dbmessage1 = @"IF(SELECT count(*) FROM sysCOLUMNs
            WHERE id = (SELECT id FROM sysobjects WHERE type='U' and name='BillIndex') and name = 'EC_OrderID_ECWeb')=0
            BEGIN
            ALTER TABLE BillIndex ADD EC_OrderID_ECWeb nvarchar(500) null
            END";
            db.ExecSQL(dbmessage1);

            // The paging settings, select, filter and columns are set on db before
            // GetResultToTable runs them. The captions in ColumnNames become the column names of
            // the returned table.
            db.PageSize = 20;
            db.AddSelect("BillIndex a", "a.Billcode");
             // "_" is a single-character wildcard in LIKE, so '%gallelia_%' also matches "gallelia"
             // followed by any character.
             db.AddFilter("(a.Billcode like '%gallelia_%'  or a.EC_OrderID_ECWeb like '%gallelia%' or a.Comment like '%gallelia%')");
            db.ColumnNames = "a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,a.Comment as 订单摘要";

            // The no argument is passed with QueryOperator.Contain against a.Billcode to narrow
            // the marked bills.
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.Contain);

            db.SortColumnNames = "a.BillDate desc";
            // current_page picks the page. rowCount and pageCount come back from the same call.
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
        /// Returns finished returns for the shop. For the matching AppKey, it returns up to 10
        /// return lines plus up to 10 gift lines (types 45 and 139) with names, units and amounts
        /// that are not yet in EcShopSyncTuiHuoOrder. Otherwise it returns the bill code and RID of
        /// non-draft "galleliaTH_" returns listed in that table. Returns null when nothing matches.
        /// </summary>
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            // A null db falls back to the soft database from DatabaseContext.
            if (db == null) db = DatabaseContext.GetSoftDB();

            string sql = "";
            // Only this AppKey gets the first query, which ignores the galleliaTH_ prefix and the
            // appkey column. Every other key reads only returns tied to its own appkey.
            if (appkey == "YOUR_APP_KEY")
            {
                // Each half takes its own top 10 before UNION ALL, so up to 20 rows come back, one
                // per line. Gift rows join GiveBill and report taxprice and taxtotal as 0. The
                // left join keeps a header with no lines, with null line columns.
                sql = @"select top 10 a.billcode as number,a.billdate, '销售退货单' as OrderType,
                (select fullname from btype where typeid=a.btypeid) as UserName,
                (select fullname from ptype where typeid=b.ptypeid) as ProductName,
                (select fullname from PType_Units where unitsid=b.unitid) as unit,
                a.btypeid,
                b.qty,b.taxprice,b.taxtotal from billindex a left join salebackbill b
                on a.billnumberid=b.billnumberid
                where a.billtype=45   and a.draft=0 and a.billcode not in(select orderid from EcShopSyncTuiHuoOrder)
                UNION ALL
                select top 10 a.billcode as number,a.billdate, '赠送单' as OrderType,
                (select fullname from btype where typeid=a.btypeid) as UserName,
                (select fullname from ptype where typeid=b.ptypeid) as ProductName,
                (select fullname from PType_Units where unitsid=b.unitid) as unit,
                a.btypeid,
                b.qty,0 as taxprice,0 as taxtotal from billindex a left join GiveBill b
                on a.billnumberid=b.billnumberid
                where a.billtype=139   and a.draft=0 and a.billcode not in(select orderid from EcShopSyncTuiHuoOrder)";
            }
            else
            {
                // Joins returns to EcShopSyncTuiHuoOrder on code and this appkey, giving each bill
                // code with its RID. The table must already hold a row for the return, unlike the
                // first query, which wants rows absent from it.
                sql = @"select a.Billcode as Number,b.rid  from BillIndex a,EcShopSyncTuiHuoOrder b where a.Billcode like '%galleliaTH_%' and a.BillType=45 and a.draft=0 and a.Billcode = b.orderid and b.appkey=@appkey";
                // appkey is bound only in this branch, since the other SQL text has no parameters.
                db.AddInParam("appkey", appkey);
            }


            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }

        public override DataSet GetOperFinishDataByPM(IDataBase db ,ShopInfo si)
        {
            // A null db falls back to the soft database from DatabaseContext.
            if (db == null) db = DatabaseContext.GetSoftDB();

            // The first query lists products whose parent is a category with ParId '00000' and
            // that are not deleted. It keeps those missing from EcShopSyncUpLoad_PM_Products or
            // whose name or user code differs from the stored one, ordered by typeid.
            StringBuilder sql = new StringBuilder();
            // The second query returns up to 20 lines of checked bills of type 11 that have at
            // least one Costom value and no row yet in EcShopSyncUpLoad_PM_FinishData. It orders
            // them by BillNumberId. Each line's parent product is the ptype whose typeid equals
            // the first ten characters of the line's ptypeid.
            sql.Append(@"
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
            // The batch yields two result sets in statement order: products first, then sale
            // lines.
            DataSet ds = db.GetDataSet(sql.ToString());

            // Only a null DataSet gives null. Tables with no rows are returned as they are.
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
