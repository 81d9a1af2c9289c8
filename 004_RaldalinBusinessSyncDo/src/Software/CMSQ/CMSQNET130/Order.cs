/*
 * Imports web-shop records into accounting bill tables: member top-ups and return orders become
 * DlyNdx bills, and sales orders become either DlyndxOrder order bills or DlyNdx bills; a paged
 * query lists imported order bills. Each import loops over its input, builds a bill number from a
 * fixed prefix and the record's own IDs, and skips the record when a row with that number already
 * exists. Otherwise it opens a transaction on the shared IDataBase, resolves customer, employee
 * and warehouse IDs through ECSyncFactory lookups with ShopInfo values as defaults, inserts a
 * header row, reads its Vchcode back by bill number, inserts detail rows linked by that Vchcode,
 * and commits or rolls back from one flag. The parameters for every statement are added through
 * AddInParam just before that statement runs. Top-up and return imports report handled IDs as a
 * comma list; sales imports report an XML status for each order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET130
{
    /// <summary>
    /// Overrides the BaseOrder import methods for this accounting database layout. It also calls
    /// SubOrderCommentLength and GetOrderitemsComment, which are inherited, so their limits and
    /// formats come from the base class. Every method here works on the IDataBase it is given and
    /// never opens a second connection, so one transaction at a time is open on that object.
    /// </summary>
    public class Order : Raldalin.Business.SyncDo.Software.BaseOrder
    {

        #region 存储单据查询语句
        /// <summary>
        /// Imports member top-up records as bill type "4", one transaction per record, and returns
        /// the handled UIDs joined by commas. A UID is listed when its bill already existed or when
        /// it was saved; one rolled back because no customer matched is left out. An exception
        /// rolls back and is rethrown, which stops the remaining records.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db is replaced once with DatabaseContext.GetSoftDB(), and that one object
            // then serves every record in the loop, including its duplicate checks, lookups,
            // inserts and per-record transaction.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int successNum = 0;
            // Each handled UID is appended with a trailing comma, so UIDs 3 and 5 build "3,5,"
            // before the string is passed to StringHelper.LostStr at the end.
            string FinishBillId = "";
            // The same "4" is used for the duplicate check, the header VchType and the detail
            // vchtype. Changing it in one place alone would make earlier imports invisible to the
            // check and cause them to be inserted again.
            string billType = "4";    //单据类型为其他入库单
            // An empty list does no database work and goes straight to the final LostStr call. A
            // null list throws here, outside the per-record try, so nothing is rolled back or
            // logged by this method.
            foreach (WebUserChargeLog m in li)
            {
                #region 同步单据

                // The try covers one record. Because the catch rethrows, a failure stops the whole
                // loop, and records committed earlier in the same call stay committed while the
                // caller gets no return string for them.
                try
                {
                    // index counts failed detail inserts for this record. Any nonzero value forces
                    // a rollback at the end, even if the header insert worked.
                    int index = 0;//保存采购入库表失败

                    // The bill number combines UserID, SerialNumber and UID. For example, UserID
                    // 12, SerialNumber "A7" and UID 3 give "gallelia_UC_12-A7_3". Any existing
                    // DlyNdx row with this number and type makes the record count as already
                    // imported.
                    db.AddInParam("billcode", "gallelia_UC_" + m.UserID.ToString() + "-" + m.SerialNumber + "_" + m.UID.ToString());
                    // The duplicate check runs before BeginTransaction, so an already-imported
                    // record never opens a transaction and only reports its UID.
                    db.AddInParam("BillType", billType);
                    DataTable dt = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    // A null table and an empty table both mean "not imported yet". Only then is a
                    // transaction opened and the record written.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        #region 参数值准备
                        #region 全局变量赋值
                        // isRollback gathers every failure in this record. The commit-or-rollback
                        // decision is made once, after all inserts have been tried.
                        bool isRollback = false;

                        // The transaction starts before the customer lookup. The no-customer
                        // branch further down must therefore call RollbackTransaction itself to
                        // close it before continuing.
                        db.BeginTransaction();


                        #endregion
                        #region 往来单位
                        // BtypeId stays "" unless a customer row is found. Unlike the order
                        // imports, there is no fallback to si.BtypeID here, so a top-up with an
                        // unknown user code is not written at all.
                        string BtypeId = "";
                        bool initFlagBt = false;
                        // UserCode is converted with ToString() before the empty check. A user
                        // code that converts to an empty string skips the lookup and leaves
                        // initFlagBt false.
                        if (ValidationHelper.IsNullOrEmpty(m.UserCode.ToString()))
                        {
                            initFlagBt = false;
                        }
                        else
                        {
                            // The lookup runs on db inside the open transaction. It maps the shop
                            // user code to the accounting customer row whose BtypeID goes on the
                            // bill.
                            BtypeInfo b = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, m.UserCode.ToString());
                            if (b == null)
                            {
                                initFlagBt = false;
                            }
                            else
                            {
                                initFlagBt = true;
                                BtypeId = b.BtypeID;
                            }
                        }
                        #endregion
                        #endregion

                        // The whole write path runs only when a customer was matched. Otherwise
                        // the else branch at the end rolls back and moves on without recording the
                        // UID.
                        if (initFlagBt)
                        {
                            #region 期号

                            // The accounting period is read through the same db, so it reflects
                            // the database state inside this record's transaction.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);

                            #endregion

                            #region  部门


                            string DtypeId = si.DtypeID;

                            #endregion

                            #region 业务员

                            string StypeId = si.StypeID;

                            #endregion

                            #region 经手人
                            // The handler comes straight from the shop settings. It is written
                            // both as etypeid and as inputno on the header, and as etypeid on the
                            // detail row.
                            string EtypeId = "";
                            EtypeId = si.EtypeID;

                            #endregion

                            #region 仓库
                            // The warehouse also comes only from the shop settings, since top-up
                            // records carry no warehouse code of their own.
                            string KtypeId = si.KtypeID;
                            #endregion

                            #region 插入单据信息
                            // The bill date is the record's creation date in yyyy-MM-dd form,
                            // while szGatheringDate and the detail date below use today's date. A
                            // record created yesterday and imported today therefore carries both
                            // dates.
                            db.AddInParam("Date", m.Createtime.ToString("yyyy-MM-dd"));
                            // This number must stay identical to the one in the duplicate check
                            // and the Vchcode read-back. If the three strings differed, re-runs
                            // would insert the record again and the read-back would find no row.
                            db.AddInParam("Number", "gallelia_UC_" + m.UserID.ToString() + "-" + m.SerialNumber + "_" + m.UID.ToString());
                            db.AddInParam("VchType", billType);
                            // The summary keeps at most the first 100 characters of Description. A
                            // 130-character description is cut to 100, and a null description
                            // throws here, which reaches the catch, rolls back and rethrows.
                            db.AddInParam("Summary", m.Description.Length > 100 ? m.Description.Substring(0, 100) : m.Description);
                            db.AddInParam("btypeid", BtypeId);
                            db.AddInParam("etypeid", EtypeId);
                            db.AddInParam("ktypeid", KtypeId);
                            db.AddInParam("ktypeid2", "");
                            // ifcheck "f", draft 1 and redword "F" are fixed values for every
                            // imported top-up.
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("Period", period);
                            db.AddInParam("inputno", EtypeId);
                            db.AddInParam("draft", 1);
                            db.AddInParam("redword", "F");
                            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                            // BMoney is written both as the header Total and as the detail total,
                            // so both rows carry the same amount.
                            db.AddInParam("nTotal", m.BMoney);
                            // The parameter named Dtypeid is bound to the projectid column in the
                            // SQL below and is always "".
                            db.AddInParam("Dtypeid", "");

                            // Parameter names differ from column names in places: @szGatheringDate
                            // fills GatheringDate, @nTotal fills Total and @Dtypeid fills
                            // projectid. Renaming a parameter means changing both the AddInParam
                            // call and this text.
                            string sqlInsert = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
                                                         [Number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [period],
	                                                     [inputno],
	                                                     [draft],
	                                                     [redword],
	                                                     [GatheringDate],
	                                                     [Total],
                                                         [projectid]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
                                                         @Number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @Period,
	                                                     @inputno,
	                                                     @draft,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @nTotal,
                                                         @Dtypeid
                                                    )";
                            // ExecSQL reports success as a bool. On false, no detail row is
                            // attempted and the transaction is rolled back at the end.
                            bool insertOk = db.ExecSQL(sqlInsert);
                            if (!insertOk)
                            {
                                isRollback = true;
                            }
                            else
                            {
                                //取VCHCODE
                                string vchCode = "";
                                // The new Vchcode is read back by bill number and type inside the
                                // same transaction, so the header row just inserted is visible to
                                // this query.
                                db.AddInParam("billcode", "gallelia_UC_" + m.UserID.ToString() + "-" + m.SerialNumber + "_" + m.UID.ToString());
                                db.AddInParam("BillType", billType);
                                DataTable dtVchcode = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                                // When no row comes back, isRollback is set but the Bakdly insert
                                // below still runs with an empty vchCode. The rollback at the end
                                // then discards both statements.
                                if (dtVchcode == null || dtVchcode.Rows.Count == 0)
                                {
                                    isRollback = true;
                                }
                                else
                                {
                                    vchCode = dtVchcode.Rows[0]["Vchcode"].ToString();
                                }

                                // gaCode is written as the detail AtypeId. Both codes are fixed
                                // strings in this method and are not read from ShopInfo.
                                string gaCode = "0000100003";
                                string saCode = "0000200005";

                                db.AddInParam("BillNumberId", vchCode);
                                db.AddInParam("BillType", billType);
                                // The detail comment keeps up to 150 characters of Description,
                                // which is more than the 100 kept in the header summary, so the
                                // two texts can differ for long descriptions.
                                db.AddInParam("Comment", m.Description.Length > 150 ? m.Description.Substring(0, 150) : m.Description);
                                db.AddInParam("gatypeId", gaCode);
                                db.AddInParam("satypeId", saCode);
                                db.AddInParam("total", m.BMoney);
                                db.AddInParam("btypeid", BtypeId);
                                db.AddInParam("etypeid", EtypeId);
                                // The detail row is dated today rather than with the record's
                                // creation date used on the header.
                                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("redword", "F");
                                // usedtype is added as a parameter, but the SQL below writes the
                                // literal '1' into usedtype.
                                db.AddInParam("usedtype", "1");

                                // One Bakdly row is written per top-up. It is linked to its header
                                // only by vchcode, so an empty vchCode leaves the row without a
                                // matching header.
                                string sql = @"insert into [Bakdly]
                                                               ([vchcode],
                                                                [vchtype],
                                                                [Comment],
                                                                [AtypeId],
                                                                [total],
                                                                [btypeid],
                                                                [etypeid],
                                                                [date],
                                                                [redword],
                                                                [usedtype]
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
                                                                @redword,
                                                                '1'
                                                                )";
                                // A failed detail insert increments index. A successful one counts
                                // toward successNum only while no earlier failure was recorded for
                                // this record.
                                bool insertGaOk = db.ExecSQL(sql);
                                if (!insertGaOk)
                                    index++;
                                else if (index <= 0)
                                    successNum++;

                                // Any counted failure turns into a rollback for the whole record,
                                // header row included.
                                if (index > 0)
                                    isRollback = true;
                            }
                            #endregion

                            // Only one of the two calls runs, so the transaction opened for this
                            // record is always closed here on the write path.
                            if (isRollback)
                                db.RollbackTransaction();
                            else
                                db.CommitTransaction();


                            // The UID is reported only after a commit. A rolled-back record is
                            // left out, so a later call sees it as not imported and tries it
                            // again.
                            if (!isRollback) FinishBillId += m.UID + ",";
                        }
                        else
                        {
                            // No matching customer: the transaction opened before the lookup is
                            // rolled back and the loop moves on. The UID is not reported, so the
                            // record stays pending for later calls.
                            db.RollbackTransaction();
                            continue;
                        }
                    }
                    else
                    {
                        // An already-imported record reports its UID without writing anything.
                        // Calling the method twice with the same list therefore returns the same
                        // UIDs both times.
                        FinishBillId += m.UID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // The rollback also runs when the exception came from the duplicate check,
                    // before any BeginTransaction for this record.
                    db.RollbackTransaction();
                    // Rethrowing ends the loop, so the caller receives the exception instead of
                    // the list of UIDs handled so far.
                    throw ex;
                }
                #endregion
            }
            // The comma-joined UIDs are passed to StringHelper.LostStr together with the separator
            // before they are returned.
            FinishBillId = StringHelper.LostStr(FinishBillId, ",");
            return FinishBillId;
        }
        #endregion

        #region 退货单接单
        /// <summary>
        /// 退货单接单
        /// </summary> 
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si)
        {
            // Imports return orders as DlyNdx bills of type "45". Each header gets one bakdly row
            // per item, its total is replaced by the sum of the tax-inclusive item amounts, and
            // success rows are recorded for each item. The method returns the handled RIDs. Unlike
            // the top-up import, an exception is logged and the loop goes on.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int successNum = 0;
            string FinishBillId = "";
            // "45" is the bill type for both the duplicate checks and every row written, headers
            // and details alike.
            string billType = "45";    //单据类型为退货单
            foreach (OrderInfo m in pq)
            {
                #region 同步单据

                // An exception in one order is caught below, logged and rolled back. The loop then
                // continues, and that order's RID is left out of the result.
                try
                {
                    // index counts item failures: missing products, failed detail inserts and
                    // failed success-record inserts. Any nonzero value rolls back the order.
                    int index = 0;//保存采购入库表失败

                    // The return bill number is "galleliaTH_" + OrderID + "_" + RID. For example,
                    // OrderID "A100" with RID 7 gives "galleliaTH_A100_7", and the same string is
                    // rebuilt for the insert and for the Vchcode read-back.
                    db.AddInParam("billcode", "galleliaTH_" + m.OrderID + "_" + m.RID);
                    db.AddInParam("BillType", billType);
                    // The number "galleliaTH_" + OrderID + "_" + RID is checked both as
                    // DlyNdx.Number and as DlyndxOrder.UserDefined03. A hit in either table skips
                    // the order. The second lookup uses the names billcode1 and BillType1 for its
                    // own parameters.
                    DataTable dt = db.GetDataTable("select Number from DlyNdx where Number=@billcode and VchType=@BillType");

                    db.AddInParam("BillType1", billType);
                    db.AddInParam("billcode1", "galleliaTH_" + m.OrderID + "_" + m.RID);
                    DataTable dt1 = db.GetDataTable("select UserDefined03 from DlyndxOrder where UserDefined03=@billcode1 and VchType=@BillType1");

                    // The order is written only when neither table has the number. A null table
                    // counts as no match.
                    if ((dt == null || dt.Rows.Count == 0) && (dt1 == null || dt1.Rows.Count == 0))
                    {
                        #region 参数值准备
                        #region 全局变量赋值
                        // isRollback collects failures from the header insert, the Vchcode
                        // read-back, an empty item list and item failures.
                        bool isRollback = false;

                        // The transaction opens after both duplicate checks, so skipped orders
                        // never start one.
                        db.BeginTransaction();


                        #endregion

                        #region 期号

                        // The period is read once per order and used for the header row.
                        string Period = ECSyncFactory.GetConfig().GetPeriod(db);

                        #endregion

                        #region 部门


                        // DtypeId is read from the shop settings; the header's projectid gets the
                        // DtypeId parameter, which is bound to "" below.
                        string DtypeId = si.DtypeID;

                        #endregion

                        #region 业务员

                        // StypeId comes only from the shop settings, since return orders carry no
                        // salesperson code of their own.
                        string StypeId = si.StypeID;

                        #endregion

                        #region 往来单位
                        // The customer is resolved from MemberCode. An empty code or a code with
                        // no matching row both fall back to si.BtypeID, so a return order always
                        // gets the shop's default customer when it cannot be matched.
                        string BtypeId = "";
                        if (ValidationHelper.IsNullOrEmpty(m.MemberCode.ToString()))
                        {
                            BtypeId = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo b = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, m.MemberCode.ToString());
                            if (b == null)
                            {
                                BtypeId = si.BtypeID;
                            }
                            else
                            {
                                BtypeId = b.BtypeID;
                            }
                        }
                        #endregion

                        #region 经手人
                        string EtypeId = "";
                        // The handler follows the same rule: Employee is looked up by code, and an
                        // empty or unknown code falls back to si.EtypeID.
                        if (ValidationHelper.IsNullOrEmpty(m.Employee.ToString()))
                        {
                            EtypeId = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo ee = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, m.Employee.ToString());
                            if (ee == null)
                            {
                                EtypeId = si.EtypeID;
                            }
                            else
                            {
                                EtypeId = ee.EtypeID;
                            }
                        }

                        #endregion

                        #region 仓库
                        string KtypeId = "";
                        // The warehouse follows the same rule: KUserCode is looked up, and an
                        // empty or unknown code falls back to si.KtypeID.
                        if (ValidationHelper.IsNullOrEmpty(m.KUserCode.ToString()))
                        {
                            KtypeId = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, m.KUserCode.ToString());
                            if (k == null)
                            {
                                KtypeId = si.KtypeID;
                            }
                            else
                            {
                                KtypeId = k.KtypeID;
                            }
                        }
                        #endregion

                        #endregion

                        #region 插入单据信息


                        // BillCode is the number checked above. It goes into Number, and through
                        // UserDefined03 below into a second column.
                        db.AddInParam("BillCode", "galleliaTH_" + m.OrderID + "_" + m.RID);
                        // The header date is the order's creation date, while checkTime, used for
                        // GatheringDate, is today.
                        db.AddInParam("BillDate", m.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", billType);
                        // The buyer memo becomes the header summary after SubOrderCommentLength
                        // with the limit 250.
                        db.AddInParam("Explain", SubOrderCommentLength(m.BuyerMemo, 250));

                        // Comment1 starts empty, so the IsNullOrEmpty branch below always runs. It
                        // builds the text from the recipient name, mobile and telephone numbers,
                        // delivery name and delivery fee.
                        string Comment1 = "";

                        if (ValidationHelper.IsNullOrEmpty(Comment1))
                        {
                            Comment1 = "网店销售退货单:给【" + m.AddName + "】,【电话：" + m.AddMobile + " " + m.AddTel + "】,配送方式：" + m.DlyName + ",物流配送费：" + m.DlyFee;
                        }
                        
                        // Comment is added as a parameter, but the DlyNdx insert below has no
                        // column for it.
                        db.AddInParam("Comment", SubOrderCommentLength(Comment1, 250));
                        db.AddInParam("BtypeId", BtypeId);
                        db.AddInParam("EtypeId", EtypeId);
                        db.AddInParam("Ktypeid", KtypeId);
                        db.AddInParam("STypeID", StypeId);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", Period);
                        db.AddInParam("RedWord", "F");
                        db.AddInParam("DtypeId", "");
                        db.AddInParam("draft", "1");

                        db.AddInParam("TEL", m.DlyName); //配送方式
                        db.AddInParam("PackWay", "");
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", m.TravelNo);// 运单号
                        // FinalFee is only a first value for Total. After the items are saved, the
                        // update below replaces it with the sum of the tax-inclusive item amounts.
                        db.AddInParam("totalmoney", m.FinalFee);
                        db.AddInParam("accounte", "");
                        db.AddInParam("totalqty", m.ItemsQty);//退货单数量
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        // Today's date fills the GatheringDate column through @checkTime.
                        db.AddInParam("checkTime", DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("inputno", EtypeId);
                        // This parameter is not used by the detail SQL, which writes the literal
                        // '0000100001' into atypeid.
                        db.AddInParam("atypeid", "0000100001");//现金账户
                        // UserDefined03 repeats the bill number, which lets the DlyndxOrder-style
                        // check on UserDefined03 match rows written under this number.
                        db.AddInParam("UserDefined03", "galleliaTH_" + m.OrderID + "_" + m.RID);

                        // Parameter names map to differently named columns here: @BillDate to
                        // Date, @BillCode to Number, @Explain to summary, @checkTime to
                        // GatheringDate, @totalmoney to Total and @DtypeId to projectid.
                        string sqlInsert = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
                                                         [Number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ifcheck],
	                                                     [period],
	                                                     [inputno],
	                                                     [draft],
	                                                     [redword],
	                                                     [GatheringDate],
	                                                     [Total],
                                                         [projectid],
                                                         [UserDefined03]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @BillDate,
                                                         @BillCode,
	                                                     @BillType,
	                                                     @Explain,
	                                                     @BtypeId,
	                                                     @EtypeId,
	                                                     @Ktypeid,
	                                                     @ifcheck,
	                                                     @Period,
	                                                     @inputno,
	                                                     @draft,
	                                                     @RedWord,
	                                                     @checkTime,
	                                                     @totalmoney,
                                                         @DtypeId,
                                                         @UserDefined03
                                                    )";
                        // If the header insert fails, no items are tried and the order is rolled
                        // back at the end.
                        bool insertOk = db.ExecSQL(sqlInsert);
                        if (!insertOk)
                        {
                            isRollback = true;
                        }
                        else
                        {
                            //取VCHCODE
                            string vchCode = "";
                            db.AddInParam("billcode", "galleliaTH_" + m.OrderID + "_" + m.RID);
                            db.AddInParam("BillType", billType);

                            // The highest vchcode with this number and type is taken, which is the
                            // row just inserted inside this transaction, since the duplicate check
                            // allowed none before it.
                            DataTable dtVchcode = db.GetDataTable("select top 1 vchcode as billNumberId from Dlyndx where Number=@billcode and vchtype=@BillType order by vchcode desc");
                            if (dtVchcode == null || dtVchcode.Rows.Count == 0)
                            {
                                // A missing Vchcode sets the rollback flag, but the item loop
                                // below still runs with an empty vchCode. Its rows are discarded
                                // by the final rollback.
                                isRollback = true;
                            }
                            else
                            {
                                vchCode = dtVchcode.Rows[0]["billNumberId"].ToString();
                            }

                            #region 保存订单详细信息
                            List<OrderItemInfo> details = m.OrderItems;

                            // A return order with a null or empty item list is rolled back and its
                            // RID is not reported, so it is tried again on a later call.
                            if (details == null || details.Count == 0)
                            {
                                isRollback = true;
                            }
                            else
                            {
                                // allTotal sums the tax-inclusive amount of each item that was
                                // saved. It is written to the header only when every item
                                // succeeded.
                                decimal allTotal = 0;
                                foreach (var item in details)
                                {
                                    string ProductID = "";

                                    // Products are matched by ProductNo through
                                    // ECSyncFactory.GetProduct() on the same db.
                                    ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);//商品编码
                                    if (p == null)
                                    {
                                        // A missing product counts as a failure, and a not-success
                                        // record naming the product code is written through
                                        // InsertIntoNotSucOrders. The loop keeps going, so each
                                        // missing product in the order gets its own record.
                                        index++;
                                        // This call is given no db argument, unlike
                                        // InsertIntoSucTuiHuoOrders below, and it is dated with
                                        // the order's creation date.
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(m.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + item.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", m.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        ProductID = p.ProductID.ToString();

                                        // Detail parameters are added fresh for each item, with
                                        // vchCode linking the row to its header.
                                        db.AddInParam("billNumberID", vchCode);
                                        db.AddInParam("ptypeid", ProductID);
                                        // Detail rows are dated today, not with the order's
                                        // creation date.
                                        db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                                        db.AddInParam("qty", item.Qty);
                                        db.AddInParam("SalePrice", item.Price);
                                        // Discount 1, cost price 0 and line number 0 are fixed for
                                        // every return item.
                                        db.AddInParam("discount", 1);//折扣
                                        // DiscountPrice equals the sale price because the discount
                                        // is fixed at 1.
                                        db.AddInParam("DiscountPrice", item.Price);//折扣价的单价
                                        db.AddInParam("costprice", 0);//进货价
                                        db.AddInParam("goodsno", 0);//行号
                                        db.AddInParam("total", item.Total);

                                        decimal TaxPrice = 0; //含税单价
                                        decimal TaxTotal = 0;//含税金额
                                        string tax = item.Tax;//商品税率
                                        // The rate fallback works as in the sales import: empty or
                                        // zero falls back to si.importordertax, and then to "0".
                                        // Here TaxTotal holds the amount including tax. For
                                        // example, Total 20 at "13" gives TaxTotal 22.6, which is
                                        // passed as tax_total; the TaxTotal column takes only the
                                        // tax, 2.6, as in sales orders.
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
                                            TaxPrice = item.Price;
                                            TaxTotal = item.Total;
                                        }
                                        else
                                        {

                                            TaxPrice = item.Price + item.Price * decimal.Parse(tax) / 100;
                                            TaxTotal = item.Total + item.Total * decimal.Parse(tax) / 100;
                                        }

                                        db.AddInParam("Tax", tax);
                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal - item.Total);
                                        db.AddInParam("tax_total", TaxTotal);

                                        db.AddInParam("KTypeID", KtypeId);
                                        db.AddInParam("Stypeid", StypeId);
                                        db.AddInParam("btypeid", BtypeId);
                                        db.AddInParam("VchType", billType);
                                        db.AddInParam("comment", "");
                                        // discounttotal is the item's pre-tax Total, the same
                                        // value as total.
                                        db.AddInParam("discounttotal", item.Total);

                                        // atypeid and usedtype are literals in this SQL
                                        // ('0000100001' and '1'), so the matching parameters added
                                        // above do not affect them.
                                        string sqlDetailInsert = @"insert into bakdly(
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
                                                                                        [discounttotal]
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
                                                                                        @discounttotal
                                                                                        );";
                                        // A failed detail insert counts as an item failure and
                                        // skips both the total and the success record for that
                                        // item.
                                        bool insertDetailOk = db.ExecSQL(sqlDetailInsert);
                                        if (!insertDetailOk)
                                        {
                                            index++;
                                        }
                                        else
                                        {
                                            // With two items at tax-inclusive 22.6 and 10.0,
                                            // allTotal becomes 32.6, which later replaces the
                                            // header Total.
                                            allTotal += TaxTotal;

                                            // A success record is written for each saved item on
                                            // the same db, keyed by the return bill number and
                                            // RID. If it fails, the item counts as a failure and
                                            // the whole order rolls back.
                                            if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + m.OrderID + "_" + m.RID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey, m.RID))
                                            {
                                                // successNum grows only while no failure has been
                                                // counted for this order. A later failure in the
                                                // same order does not undo the earlier increments.
                                                if (index <= 0)
                                                {
                                                    successNum++;
                                                }
                                            }
                                            else
                                            {
                                                index++;
                                            }


                                        }
                                    }

                                }

                                // Any item failure rolls back the header and every detail row of
                                // this return order.
                                if (index > 0)
                                    isRollback = true;
                                else
                                {
                                    // Only when all items succeeded is the header Total replaced
                                    // with allTotal.
                                    db.AddInParam("_alltotal", allTotal);
                                    db.AddInParam("billNumberId", vchCode);

                                    string Billupdate = @"update Dlyndx set total=@_alltotal where vchcode=@billNumberId";
                                    // The update's result is not checked, so the commit below goes
                                    // ahead whether or not it changed a row.
                                    db.ExecSQL(Billupdate);
                                }

                            }
                            #endregion

                        }



                        // Only one of the two calls runs, closing this order's transaction.
                        if (isRollback)
                            db.RollbackTransaction();
                        else
                            db.CommitTransaction();


                        // The RID is reported only after a commit.
                        if (!isRollback) FinishBillId += m.RID + ",";

                        #endregion
                    }
                    else
                    {
                        // An order found by either duplicate check reports its RID without writing
                        // anything.
                        FinishBillId += m.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // The rollback runs even when the exception happened before BeginTransaction,
                    // during the duplicate checks.
                    db.RollbackTransaction();
                    ILog log = LogHelper.GetLogger();
                    // Only the exception message is logged, without the order ID, and the RID is
                    // not added to the result.
                    log.Content.AppendNewLine(ex.Message, new object[0]);
                    log.WriteLog(LogType.Error);
                }
                #endregion
            }
            // The comma-joined RIDs are passed through StringHelper.LostStr with the separator
            // before they are returned.
            FinishBillId = StringHelper.LostStr(FinishBillId, ",");
            return FinishBillId;
        }
        #endregion



        #region 订单接单
        /// <summary>
        /// 订单接单
        /// </summary>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si,string source)
        {
            // Chooses where sales orders go. When si.softordertype is "1", they become DlyndxOrder
            // order bills in this method; any other value sends the same list to
            // InsertOrderChuKuDan_CMSQNET130, which writes DlyNdx bills. Both paths return an XML
            // document with one Order element per input order.
            if (db == null) db = DatabaseContext.GetSoftDB();
            // The comparison is an exact string match, so null, "", "0" and "2" all take the other
            // path.
            if (si.softordertype == "1")
            {
                #region 返回单据状态
                string fhAllOrders = "";
                int successNum = 0;
                // The two templates are filled with string.Format. An order "1001" with status "1"
                // appends <Order><OrderId>1001</OrderId><Status>1</Status></Order>, and all
                // elements are wrapped in one Orders root.
                string xml = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
                string tmplate = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // vchType comes from the shop settings through GetVchType. It is used for the
                // duplicate check, the header and every detail row, so orders from shops with
                // different settings are checked separately.
                string vchType = ECSyncFactory.GetConfig().GetVchType(si);
                foreach (OrderInfo m in pq)
                {
                    // Status codes used below: "1" for success or an order already imported, "5"
                    // when the header could not be saved, read back or an exception occurred, "6"
                    // for an empty item list and "2" for item failures.
                    string statu = "1";
                    #region 同步单据

                    try
                    {
                        // index counts item failures in this order. Any nonzero value sets status
                        // "2" and rolls back.
                        int index = 0;//保存采购入库表失败

                        db.AddInParam("VchType1", vchType);
                        // The key is source + OrderID. For example, source "shopA_" and OrderID
                        // "1001" give "shopA_1001", which is stored in UserDefined03 and Number
                        // below.
                        db.AddInParam("Number1", source + m.OrderID);
                        // Order bills are found by UserDefined03, not by Number, so this check
                        // matches only rows whose UserDefined03 was filled with the same key.
                        DataTable dt = db.GetDataTable("select UserDefined03 from DlyndxOrder where UserDefined03=@Number1 and VchType=@VchType1");
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            #region 参数值准备
                            #region 全局变量赋值
                            bool isRollback = false;

                            // The transaction opens only for orders not found by the check above.
                            db.BeginTransaction();
                            #endregion

                            #region 期号

                            // The period is read once per order and is written to the header and
                            // to every detail row.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);

                            #endregion

                            #region 往来单位
                            string BtypeId = "";
                            // The customer comes from MemberCode, and an empty or unknown code
                            // falls back to si.BtypeID.
                            if (ValidationHelper.IsNullOrEmpty(m.MemberCode.ToString()))
                            {
                                BtypeId = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo b = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, m.MemberCode.ToString());
                                if (b == null)
                                {
                                    BtypeId = si.BtypeID;
                                }
                                else
                                {
                                    BtypeId = b.BtypeID;
                                }
                            }
                            #endregion

                            #region 经手人
                            string EtypeId = "";
                            // The handler comes from Employee, with si.EtypeID as the fallback for
                            // an empty or unknown code.
                            if (ValidationHelper.IsNullOrEmpty(m.Employee.ToString()))
                            {
                                EtypeId = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo ee = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, m.Employee.ToString());
                                if (ee == null)
                                {
                                    EtypeId = si.EtypeID;
                                }
                                else
                                {
                                    EtypeId = ee.EtypeID;
                                }
                            }

                            #endregion

                            #region 仓库
                            string KtypeId = "";
                            // The warehouse comes from KUserCode, with si.KtypeID as the fallback.
                            if (ValidationHelper.IsNullOrEmpty(m.KUserCode.ToString()))
                            {
                                KtypeId = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, m.KUserCode.ToString());
                                if (k == null)
                                {
                                    KtypeId = si.KtypeID;
                                }
                                else
                                {
                                    KtypeId = k.KtypeID;
                                }
                            }
                            #endregion
                            #endregion

                            #region 插入单据信息
                            // The header date is the order's creation date, and the detail rows
                            // use the same date.
                            db.AddInParam("Date", m.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("Number", source + m.OrderID);
                            db.AddInParam("VchType", vchType);

                            // The summary always starts with the prefix. Each shop flag set to "1"
                            // appends one labelled field followed by a space. This path also has
                            // the payment-method flag, which the DlyNdx path lacks.
                            string orderCommentStr = "gallelia:";
                            if (si.orderno == "1") { orderCommentStr += "订单号：" + m.OrderID + " "; }
                            if (si.shouhuoren == "1") { orderCommentStr += "收货人：" + m.AddName + " "; }
                            if (si.shouhuorenmobile == "1") { orderCommentStr += "手机：" + m.AddMobile + " "; }
                            if (si.shouhuorentel == "1") { orderCommentStr += "电话：" + m.AddTel + " "; }
                            if (si.shouhuorenaddress == "1") { orderCommentStr += "收货地址：" + m.AddAddr + " "; }
                            // Delivery name and delivery time are joined with no separator between
                            // them.
                            if (si.peisong == "1") { orderCommentStr += "配送方式：" + m.DlyName + m.DeliveryTime + " "; }
                            if (si.wuliufee == "1") { orderCommentStr += "物流配送费：" + m.DlyFee + " "; }
                            if (si.whichshop == "1") { orderCommentStr += "来源店铺：" + si.ShopName + " "; }
                            if (si.jingshouren == "1") { orderCommentStr += "经手人：" + m.Employee + " "; }
                            if (si.yundanhao == "1") { orderCommentStr += "运单号：" + m.TravelNo + " "; }
                            if (si.payname == "1") { orderCommentStr += "付款方式：" + m.PayName + " "; }

                            // orderCommentStr is never empty at this point because of its prefix,
                            // so this fallback text is not used as the code stands.
                            if (ValidationHelper.IsNullOrEmpty(orderCommentStr))
                            {
                                orderCommentStr = "网店销售订货单:给【" + m.AddName + "】,【电话：" + m.AddMobile + " " + m.AddTel + "】,配送方式：" + m.DlyName + ",物流配送费：" + m.DlyFee;
                            }

                            // The summary goes through SubOrderCommentLength with the limit 250
                            // before it is stored.
                            db.AddInParam("Summary", SubOrderCommentLength(orderCommentStr, 250));
                            db.AddInParam("btypeid", BtypeId);
                            db.AddInParam("etypeid", EtypeId);
                            db.AddInParam("ktypeid", KtypeId);
                            db.AddInParam("Period", period);
                            db.AddInParam("inputno", EtypeId);
                            // The order is saved as a draft with orderover and userover at 0, so
                            // it is written as an open order.
                            db.AddInParam("draft", 1);
                            db.AddInParam("orderover", 0);
                            db.AddInParam("userover", 0);
                            db.AddInParam("todate", DateTime.Now.ToString("yyyy-MM-dd"));
                            // Custom1 to Custom5 and UserDefined02 are always written as "".
                            db.AddInParam("Custom1", "");
                            db.AddInParam("Custom2", "");
                            db.AddInParam("Custom3", "");
                            db.AddInParam("Custom4", "");
                            db.AddInParam("Custom5", "");
                            // FinalFee is the first Total. When every item succeeds, it is
                            // replaced by the sum of tax-inclusive item amounts.
                            db.AddInParam("total", m.FinalFee);
                            // UserDefined01 stores the delivery name.
                            db.AddInParam("UserDefined01", m.DlyName);
                            db.AddInParam("UserDefined02", "");
                            // UserDefined03 holds the same key the duplicate check looks for.
                            // Dropping or changing it would make every later call import this
                            // order again.
                            db.AddInParam("UserDefined03", source + m.OrderID);
                            db.AddInParam("AuditLeveal", 0);
                            // SaveTime uses DateTime.Now.ToString() without a format, so its text
                            // follows the current culture, unlike the yyyy-MM-dd dates above.
                            db.AddInParam("SaveTime", DateTime.Now.ToString());

                            // Every column gets a parameter of the same name. This statement
                            // writes to DlyndxOrder, not to DlyNdx.
                            string sqlInsert = @"INSERT INTO [DlyndxOrder] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [orderover],
	                                                                 [userover],
	                                                                 [Custom1],
	                                                                 [Custom2],
 	                                                                 [Custom3],
	                                                                 [Custom4],
	                                                                 [Custom5],
	                                                                 [todate],
	                                                                 [total],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [SaveTime]
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                 @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @Period,
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @orderover,
	                                                                 @userover,
	                                                                 @Custom1,
	                                                                 @Custom2,
 	                                                                 @Custom3,
	                                                                 @Custom4,
	                                                                 @Custom5,
	                                                                 @todate,
	                                                                 @total,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @SaveTime
                                                                )";
                            bool insertOk = db.ExecSQL(sqlInsert);
                            if (!insertOk)
                            {
                                isRollback = true;
                                // Status "5" marks a header that could not be saved. The item
                                // branch is skipped for this order.
                                statu = "5";
                            }
                            else
                            {
                                //取VCHCODE
                                string vchCode = "";
                                db.AddInParam("Number", source + m.OrderID);
                                db.AddInParam("VchType", vchType);

                                // The highest Vchcode with this number and type is taken, which is
                                // the row inserted just before inside this transaction.
                                DataTable dtVchcode = db.GetDataTable("select top 1 Vchcode from DlyndxOrder where Number=@Number and VchType=@VchType order by Vchcode desc");
                                if (dtVchcode == null || dtVchcode.Rows.Count == 0)
                                {
                                    // Status "5" here can still be replaced by "6" or "2", because
                                    // the item branch below runs even after this failure.
                                    statu = "5";
                                    isRollback = true;
                                }
                                else
                                {
                                    vchCode = dtVchcode.Rows[0]["Vchcode"].ToString();
                                }

                                #region 保存订单详细信息
                                List<OrderItemInfo> details = m.OrderItems;

                                // A null or empty item list sets status "6" and rolls back the
                                // header, so no empty order bill is kept.
                                if (details == null || details.Count == 0)
                                {
                                    isRollback = true;
                                    statu = "6";//订单明细插入失败
                                }
                                else
                                {
                                    decimal allTotal = 0;
                                    // ProductNos collects the product codes not found. With
                                    // missing codes "P1" and "P3", it becomes "P1,P3", since only
                                    // the first code is added without a leading comma.
                                    string ProductNos = "";
                                    foreach (var item in details)
                                    {
                                        string ProductID = "";

                                        // Products are matched by ProductNo through
                                        // ECSyncFactory.GetProduct() on the same db.
                                        ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);//商品编码
                                        if (p == null)
                                        {
                                            // A missing product counts as a failure. Unlike the
                                            // return import, the not-success record is written
                                            // once after the loop with all missing codes joined.
                                            index++;
                                            ProductNos += ProductNos.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;

                                        }
                                        else
                                        {
                                            ProductID = p.ProductID.ToString();

                                            // Detail parameters are added fresh for each item, and
                                            // vchCode links the row to its header.
                                            db.AddInParam("vchcode", vchCode);
                                            db.AddInParam("atypeid", "0000100001");
                                            db.AddInParam("btypeid", BtypeId);
                                            db.AddInParam("etypeid", EtypeId);
                                            db.AddInParam("ktypeid", KtypeId);
                                            db.AddInParam("ptypeId", ProductID);
                                            db.AddInParam("Qty", item.Qty);
                                            db.AddInParam("discount", 1);
                                            db.AddInParam("DiscountPrice", item.Price);
                                            db.AddInParam("Discounttotal", item.Total);
                                            // Cost price and cost total are set to the sale price
                                            // and pre-tax total, and discount is fixed at 1.
                                            db.AddInParam("CostTotal", item.Total);
                                            db.AddInParam("CostPrice", item.Price);
                                            db.AddInParam("Blockno", "");
                                            db.AddInParam("goodsno", 0);
                                            db.AddInParam("Price", item.Price);
                                            db.AddInParam("total", item.Total);

                                            decimal TaxPrice = 0; //含税单价
                                            decimal TaxTotal = 0;//销项税额
                                            decimal Tax_total = 0;//含税金额
                                            string tax = item.Tax;//商品税率
                                            // An empty, "0" or "0.00" item rate falls back to
                                            // si.importordertax, and an empty or "0" shop rate
                                            // gives "0".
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
                                                // At rate 0, the tax-inclusive price and total equal
                                                // the plain ones and the tax amount is 0.
                                                TaxPrice = item.Price;
                                                TaxTotal = 0;
                                                Tax_total = item.Total;
                                            }
                                            else
                                            {

                                                // For Price 10, Total 20 and rate "13", TaxPrice is
                                                // 11.3, TaxTotal is 2.6 and Tax_total is 22.6.
                                                // decimal.Parse throws on a rate that is not a
                                                // number, which reaches the catch and gives status
                                                // "5".
                                                TaxPrice = item.Price + item.Price * decimal.Parse(tax) / 100;
                                                TaxTotal = item.Total * decimal.Parse(tax) / 100;
                                                Tax_total = item.Total + item.Total * decimal.Parse(tax) / 100;
                                            }

                                            db.AddInParam("TaxPrice", TaxPrice);
                                            db.AddInParam("TaxTotal", TaxTotal);
                                            db.AddInParam("Tax_total", Tax_total);

                                            // A null memo is stored as "", an empty one as itself,
                                            // and a longer one keeps at most its first 100
                                            // characters.
                                            if (item.ItemMemo == null || item.ItemMemo.Length == 0)
                                            {
                                                db.AddInParam("Comment", item.ItemMemo == null ? "" : item.ItemMemo);
                                            }
                                            else
                                            {
                                                db.AddInParam("Comment", item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo);
                                            }

                                            db.AddInParam("date", m.CreateTime.ToString("yyyy-MM-dd"));
                                            // usedtype 1, Costmode 0, Redword "F" and unit 1 are
                                            // fixed for every order line.
                                            db.AddInParam("usedtype", 1);
                                            db.AddInParam("period", period);
                                            db.AddInParam("tax", tax);
                                            db.AddInParam("vchtype", vchType);
                                            db.AddInParam("Costmode", 0);
                                            db.AddInParam("Redword", "F");
                                            db.AddInParam("unit", 1);

                                            string sqlDetailInsert = @"insert into BakDly
                                                            (
                                                                vchcode,
                                                                atypeid,
                                                                btypeid,
                                                                etypeid,
                                                                ktypeid,
                                                                ptypeId,
                                                                Qty,
                                                                discount,
                                                                DiscountPrice,
                                                                Discounttotal,
                                                                CostTotal,
                                                                CostPrice,
                                                                Blockno,
                                                                goodsno,
                                                                Price,
                                                                total,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                Comment,
                                                                date,
                                                                usedtype,
                                                                period,
                                                                Tax_total,
                                                                tax,
                                                                vchtype,
                                                                Costmode,
                                                                Redword,
                                                                unit
                                                              )values(
                                                                @vchcode,
                                                                @atypeid,
                                                                @btypeid,
                                                                @etypeid,
                                                                @ktypeid,
                                                                @ptypeId,
                                                                @Qty,
                                                                @discount,
                                                                @DiscountPrice,
                                                                @Discounttotal,
                                                                @CostTotal,
                                                                @CostPrice,
                                                                @Blockno,
                                                                @goodsno,
                                                                @Price,
                                                                @total,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @Comment,
                                                                @date,
                                                                @usedtype,
                                                                @period,
                                                                @Tax_total,
                                                                @tax,
                                                                @vchtype,
                                                                @Costmode,
                                                                @Redword,
                                                                @unit)";
                                            // A failed detail insert counts as an item failure and
                                            // skips both the total and the success record.
                                            bool insertDetailOk = db.ExecSQL(sqlDetailInsert);
                                            if (!insertDetailOk)
                                            {
                                                index++;
                                            }
                                            else
                                            {
                                                // allTotal adds the tax-inclusive amount. With lines
                                                // of 22.6 and 10, the header Total becomes 32.6
                                                // after the update below.
                                                allTotal += Tax_total;

                                                // The success record is keyed by source + OrderID
                                                // and is written on the same db. If it fails, the
                                                // item counts as a failure and the order rolls back.
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + m.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    if (index <= 0)
                                                    {
                                                        successNum++;
                                                    }
                                                }
                                                else
                                                {
                                                    index++;
                                                }
                                            }
                                        }

                                    }

                                    // Any item failure sets status "2" and rolls back the whole
                                    // order, including lines that were saved.
                                    if (index > 0)
                                    {
                                        statu = "2";//商品明细插入失败
                                        isRollback = true;

                                        // The not-success record lists every missing product code
                                        // in one message. Orders that failed only on inserts write
                                        // no such record.
                                        if (ProductNos.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(m.OrderID, "", "", si.AppKey, "商品编码为：" + ProductNos + "的商品在管家婆软件里不存在", m.CreateTime.ToString());
                                    }
                                    else
                                    {
                                        // Only when every item succeeded is the header total
                                        // replaced with the tax-inclusive sum. The update's result
                                        // is not checked.
                                        db.AddInParam("_alltotal", allTotal);
                                        db.AddInParam("billNumberId", vchCode);
                                        db.ExecSQL("update DlyndxOrder set total=@_alltotal  where Vchcode=@billNumberId");
                                    }

                                }
                                #endregion

                            }



                            // Only one of the two calls runs, closing this order's transaction.
                            if (isRollback)
                                db.RollbackTransaction();
                            else
                                db.CommitTransaction();


                            // fhAllOrders gets the order ID whether the order committed or rolled
                            // back, but only the XML is returned.
                            fhAllOrders += m.OrderID + ",";

                            #endregion
                        }
                        else
                        {
                            // An order already imported keeps status "1", so the caller cannot
                            // tell it apart from a fresh import.
                            fhAllOrders += m.OrderID + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception marks the order "5" and is logged. The open transaction is
                        // rolled back and the loop continues.
                        statu = "5";
                        db.RollbackTransaction();
                        ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message, new object[0]);
                        log.WriteLog(LogType.Error);
                    }
                    #endregion
                    // One element is appended for every order, whatever its outcome, so the XML
                    // has as many Order elements as pq has items.
                    sb.AppendFormat(tmplate, m.OrderID, statu);
                }

                return string.Format(xml, sb.ToString());
                #endregion
            }
            else
            {
                // This path returns the same XML shape, but it writes DlyNdx bills and checks for
                // duplicates in DlyNdx.
                return InsertOrderChuKuDan_CMSQNET130(db, pq, si,source);
            }
        }


        /// <summary>
        /// 功能：向出库单里插入数据（单号、备注、BTypeID、EtypeID、KtypeID、Ptypeid、qty、price、total）
        /// </summary>
        protected string InsertOrderChuKuDan_CMSQNET130(IDataBase db, List<OrderInfo> pq, ShopInfo si,string source)
        {
            // Writes sales orders as DlyNdx bills. Each header gets one BakDly row per item, and
            // the method returns the same XML status list as ImportOrder. The header Total is the
            // sum of the amount paid, the promotion amount and the coupon value. The header is not
            // updated after the items are saved.
            if (db == null) db = DatabaseContext.GetSoftDB();
            #region 返回单据状态
            string fhAllOrders = "";
            int successNum = 0;
            string xml = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
            string tmplate = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // vchType comes from the shop settings and is used for the duplicate check, the header
            // and every detail row.
            string vchType = ECSyncFactory.GetConfig().GetVchType(si);
            foreach (OrderInfo m in pq)
            {
                // The status codes match ImportOrder: "1" for success or an order already
                // imported, "5" for header or exception failures, "6" for no items and "2" for
                // item failures.
                string statu = "1";
                #region 同步单据

                try
                {
                    int index = 0;//保存采购入库表失败

                    // Here the key source + OrderID is checked against DlyNdx.Number, not
                    // UserDefined03 as in ImportOrder, so order bills written by ImportOrder do
                    // not count as duplicates here.
                    db.AddInParam("Number", source + m.OrderID);
                    db.AddInParam("VchType", vchType);
                    DataTable dt = db.GetDataTable("select Number from DlyNdx where Number=@Number and VchType=@VchType");
                    if (dt == null || dt.Rows.Count == 0)//可以支持插入订货单
                    {
                        #region 参数值准备
                        #region 全局变量赋值
                        bool isRollback = false;

                        // The transaction opens only for orders not yet present in DlyNdx.
                        db.BeginTransaction();
                        #endregion

                        #region 期号

                        string period = ECSyncFactory.GetConfig().GetPeriod(db);

                        #endregion

                        #region 往来单位
                        string BtypeId = "";
                        // The customer comes from MemberCode, and an empty or unknown code falls
                        // back to si.BtypeID.
                        if (ValidationHelper.IsNullOrEmpty(m.MemberCode.ToString()))
                        {
                            BtypeId = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo b = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, m.MemberCode.ToString());
                            if (b == null)
                            {
                                BtypeId = si.BtypeID;
                            }
                            else
                            {
                                BtypeId = b.BtypeID;
                            }
                        }
                        #endregion

                        #region 经手人
                        string EtypeId = "";
                        // The handler comes from Employee, and an empty or unknown code falls back
                        // to si.EtypeID.
                        if (ValidationHelper.IsNullOrEmpty(m.Employee.ToString()))
                        {
                            EtypeId = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo ee = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, m.Employee.ToString());
                            if (ee == null)
                            {
                                EtypeId = si.EtypeID;
                            }
                            else
                            {
                                EtypeId = ee.EtypeID;
                            }
                        }

                        #endregion

                        #region 仓库
                        string KtypeId = "";
                        // The warehouse comes from KUserCode, and an empty or unknown code falls
                        // back to si.KtypeID.
                        if (ValidationHelper.IsNullOrEmpty(m.KUserCode.ToString()))
                        {
                            KtypeId = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo k = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, m.KUserCode.ToString());
                            if (k == null)
                            {
                                KtypeId = si.KtypeID;
                            }
                            else
                            {
                                KtypeId = k.KtypeID;
                            }
                        }
                        #endregion
                        #endregion

                        #region 插入单据信息
                        // The header date is the order's creation date, and GatheringDate below is
                        // today.
                        db.AddInParam("Date", m.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("Number", source + m.OrderID);
                        db.AddInParam("VchType", vchType);

                        // The summary always starts with the "gallelia:" prefix, so the fallback
                        // text below is only used if that prefix is removed. Unlike ImportOrder,
                        // this path has no payment-method flag.
                        string orderCommentStr ="gallelia:";
                        if (si.orderno == "1") { orderCommentStr += "订单号：" + m.OrderID + " "; }
                        if (si.shouhuoren == "1") { orderCommentStr += "收货人：" + m.AddName + " "; }
                        if (si.shouhuorenmobile == "1") { orderCommentStr += "手机：" + m.AddMobile + " "; }
                        if (si.shouhuorentel == "1") { orderCommentStr += "电话：" + m.AddTel + " "; }
                        if (si.shouhuorenaddress == "1") { orderCommentStr += "收货地址：" + m.AddAddr + " "; }
                        if (si.peisong == "1") { orderCommentStr += "配送方式：" + m.DlyName + m.DeliveryTime + " "; }
                        if (si.wuliufee == "1") { orderCommentStr += "物流配送费：" + m.DlyFee + " "; }
                        if (si.whichshop == "1") { orderCommentStr += "来源店铺：" + si.ShopName + " "; }
                        if (si.jingshouren == "1") { orderCommentStr += "经手人：" + m.Employee + " "; }
                        if (si.yundanhao == "1") { orderCommentStr += "运单号：" + m.TravelNo + " "; }

                        if (ValidationHelper.IsNullOrEmpty(orderCommentStr))
                        {
                            orderCommentStr = "网店销售订货单:给【" + m.AddName + "】,【电话：" + m.AddMobile + " " + m.AddTel + "】,配送方式：" + m.DlyName + ",物流配送费：" + m.DlyFee;
                        }

                        // The summary goes through SubOrderCommentLength with the limit 250.
                        db.AddInParam("Summary", SubOrderCommentLength(orderCommentStr, 250));
                        db.AddInParam("btypeid", BtypeId);
                        db.AddInParam("etypeid", EtypeId);
                        db.AddInParam("ktypeid", KtypeId);
                        // ktypeid2, ETypeID2 and BTypeID2 are written as "", and the source bill
                        // fields are 0.
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("Period", period);
                        db.AddInParam("inputno", EtypeId);
                        db.AddInParam("draft", 1);
                        db.AddInParam("redword", "F");
                        // RedOld is added under that name while the SQL uses @redold. Both redword
                        // and redold are "F".
                        db.AddInParam("RedOld", "F");
                        
                        //单据总金额
                        decimal bmoney = m.FinalFee + m.PmtFee + m.CouponFaceValue;
                        db.AddInParam("Total", bmoney);
                        db.AddInParam("GatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("ETypeID2", "");
                        db.AddInParam("SourceVchcode", 0);
                        db.AddInParam("SourceVchtype", 0);
                        //应收金额
                        db.AddInParam("BillTotal", m.FinalFee);
                        db.AddInParam("UserDefined01", m.DlyName);
                        db.AddInParam("UserDefined02", "");
                        db.AddInParam("UserDefined03", source + m.OrderID);
                        db.AddInParam("AuditLeveal", 0);
                        db.AddInParam("BTypeID2", "");
                        // Acc is fixed at 1 for every bill written here.
                        db.AddInParam("Acc", 1);

                        //如果不相等，则有优惠金额
                        if (m.PmtFee + m.CouponFaceValue > 0)
                        {
                            db.AddInParam("ifcheck", "0000400006");

                            //抵扣支付科目
                            db.AddInParam("DifAtype", "1");
                        }
                        else
                        {
                            db.AddInParam("ifcheck", "");

                            //抵扣支付科目
                            db.AddInParam("DifAtype", "0");
                        }


                        // Every column has a parameter of the same name, apart from case, and the
                        // row goes into DlyNdx.
                        string sqlInsert = @"INSERT INTO [DlyNdx] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [ktypeid2],
	                                                                 [ifcheck],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [redword],
                                                                     [redold],
	                                                                 [GatheringDate],
	                                                                 [ETypeID2],
	                                                                 [sourcevchcode],
	                                                                 [sourcevchtype],
	                                                                 [BillTotal],
	                                                                 [Total],
	                                                                 [Acc],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [BTypeID2],
                                                                     [DifAtype]
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                 @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @ktypeid2,
	                                                                 @ifcheck,
	                                                                 @Period,
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @redword,@redold,
	                                                                 @GatheringDate,
                                                                     @ETypeID2,
	                                                                 @SourceVchcode,
	                                                                 @SourceVchtype,
	                                                                 @BillTotal,
	                                                                 @Total,
	                                                                 @Acc,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @BTypeID2,
                                                                     @DifAtype
                                                                )";
                        bool insertOk = db.ExecSQL(sqlInsert);
                        if (!insertOk)
                        {
                            isRollback = true;
                            // Status "5" marks a header that could not be saved. The item branch
                            // is skipped for this order.
                            statu = "5";//订货单保存失败
                        }
                        else
                        {
                            //取VCHCODE
                            string vchCode = "";
                            db.AddInParam("Number", source + m.OrderID);
                            db.AddInParam("VchType", vchType);
                            // The highest Vchcode with this number and type is taken, which is the
                            // header inserted just before inside this transaction.
                            DataTable dtVchcode = db.GetDataTable("select top 1 Vchcode from DlyNdx where Number=@Number and VchType=@VchType order by Vchcode desc");
                            if (dtVchcode == null || dtVchcode.Rows.Count == 0)
                            {
                                // Status "5" here can still be replaced by "6" or "2", because the
                                // item branch below runs even after this failure.
                                statu = "5";//订货单保存失败
                                isRollback = true;
                            }
                            else
                            {
                                vchCode = dtVchcode.Rows[0]["Vchcode"].ToString();
                            }

                            #region 保存订单详细信息
                            List<OrderItemInfo> details = m.OrderItems;

                            // A null or empty item list sets status "6" and rolls back the header.
                            if (details == null || details.Count == 0)
                            {
                                isRollback = true;
                                statu = "6";//订单明细插入失败
                            }
                            else
                            {
                                decimal allTotal = 0;
                                // ProductNos joins the codes not found with commas, for example
                                // "P1,P3" for two missing codes.
                                string ProductNos = "";
                                string ItemMemo = "";
                                foreach (var item in details)
                                {
                                    string ProductID = "";

                                    // Products are matched by ProductNo through
                                    // ECSyncFactory.GetProduct() on the same db.
                                    ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);//商品编码
                                    if (p == null)
                                    {
                                        // A missing product counts as a failure. Its code is
                                        // gathered for one not-success record after the loop.
                                        index++;
                                        ProductNos += ProductNos.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;

                                    }
                                    else
                                    {
                                        ProductID = p.ProductID.ToString();

                                        // Detail parameters are added fresh for each item, and
                                        // vchCode links the row to its header.
                                        db.AddInParam("vchcode", vchCode);
                                        db.AddInParam("atypeid", "0000100001");
                                        db.AddInParam("btypeid", BtypeId);
                                        db.AddInParam("etypeid", EtypeId);
                                        db.AddInParam("ktypeid", KtypeId);
                                        db.AddInParam("ptypeId", ProductID);
                                        db.AddInParam("Qty", item.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", item.Price);
                                        db.AddInParam("Discounttotal", item.Total);
                                        //成本总额 不含税
                                        db.AddInParam("CostTotal", item.Total);
                                        db.AddInParam("CostPrice", item.Price);
                                        db.AddInParam("Blockno", "");
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("Price", item.Price);
                                        
                                        db.AddInParam("total", item.Total);

                                        decimal TaxPrice = 0; //含税单价
                                        decimal TaxTotal = 0;//销项税额
                                        decimal Tax_total = 0;//含税金额
                                        string tax = item.Tax;//商品税率
                                        // The rate fallback works as in ImportOrder: an empty, "0"
                                        // or "0.00" item rate takes si.importordertax, and an
                                        // empty or "0" shop rate gives "0".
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
                                            TaxPrice = item.Price;
                                            TaxTotal = 0;
                                            Tax_total = item.Total;
                                        }
                                        else
                                        {
                                            // For Price 10, Total 20 and rate "13", this gives
                                            // TaxPrice 11.3, TaxTotal 2.6 and Tax_total 22.6. A
                                            // rate that is not a number makes decimal.Parse throw,
                                            // which gives status "5".
                                            TaxPrice = item.Price + item.Price * decimal.Parse(tax) / 100;
                                            TaxTotal = item.Total * decimal.Parse(tax) / 100;
                                            Tax_total = item.Total + item.Total * decimal.Parse(tax) / 100;
                                        }

                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal);
                                        db.AddInParam("Tax_total", Tax_total);

                                        // The line comment comes from the inherited
                                        // GetOrderitemsComment instead of the 100-character memo
                                        // rule used in ImportOrder.
                                        ItemMemo = GetOrderitemsComment(item);
                                        db.AddInParam("Comment", ItemMemo);
                                        
                                        // Detail rows use the order's creation date, matching the
                                        // header date.
                                        db.AddInParam("date", m.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("usedtype", 1);
                                        db.AddInParam("period", period);
                                        db.AddInParam("tax", tax);
                                        db.AddInParam("vchtype", vchType);
                                        db.AddInParam("Costmode", 0);
                                        db.AddInParam("Redword", "F");
                                        db.AddInParam("unit", 1);

                                        string sqlDetailInsert = @"insert into BakDly
                                                            (
                                                                vchcode,
                                                                atypeid,
                                                                btypeid,
                                                                etypeid,
                                                                ktypeid,
                                                                ptypeId,
                                                                Qty,
                                                                discount,
                                                                DiscountPrice,
                                                                Discounttotal,
                                                                CostTotal,
                                                                CostPrice,
                                                                Blockno,
                                                                goodsno,
                                                                Price,
                                                                total,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                Comment,
                                                                date,
                                                                usedtype,
                                                                period,
                                                                Tax_total,
                                                                tax,
                                                                vchtype,
                                                                Costmode,
                                                                Redword,
                                                                unit
                                                              )values(
                                                                @vchcode,
                                                                @atypeid,
                                                                @btypeid,
                                                                @etypeid,
                                                                @ktypeid,
                                                                @ptypeId,
                                                                @Qty,
                                                                @discount,
                                                                @DiscountPrice,
                                                                @Discounttotal,
                                                                @CostTotal,
                                                                @CostPrice,
                                                                @Blockno,
                                                                @goodsno,
                                                                @Price,
                                                                @total,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @Comment,
                                                                @date,
                                                                @usedtype,
                                                                @period,
                                                                @Tax_total,
                                                                @tax,
                                                                @vchtype,
                                                                @Costmode,
                                                                @Redword,
                                                                @unit)";
                                        // A failed detail insert counts as an item failure and
                                        // skips the success record for that item.
                                        bool insertDetailOk = db.ExecSQL(sqlDetailInsert);
                                        if (!insertDetailOk)
                                        {
                                            index++;
                                        }
                                        else
                                        {
                                            // allTotal adds only the tax amount of each line. It
                                            // is not written back, and the header keeps Total =
                                            // bmoney.
                                            allTotal += TaxTotal;

                                            // The success record is keyed by source + OrderID and
                                            // is written on the same db. If it fails, the item
                                            // counts as a failure and the order rolls back.
                                            if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + m.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (index <= 0)
                                                {
                                                    successNum++;
                                                }
                                            }
                                            else
                                            {
                                                index++;
                                            }
                                        }
                                    }

                                }

                                // Any item failure sets status "2" and rolls back the whole order.
                                // When every item succeeds, no update follows, so the header keeps
                                // the Total computed before the items.
                                if (index > 0)
                                {
                                    statu = "2";//商品明细插入失败
                                    isRollback = true;

                                    // The not-success record lists every missing product code in
                                    // one message. Orders that failed only on inserts write no
                                    // such record.
                                    if (ProductNos.Trim().Length > 0)
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(m.OrderID, "", "", si.AppKey, "商品编码为：" + ProductNos + "的商品在管家婆软件里不存在", m.CreateTime.ToString());
                                }

                            }
                            #endregion

                        }



                        // Only one of the two calls runs, closing this order's transaction.
                        if (isRollback)
                            db.RollbackTransaction();
                        else
                            db.CommitTransaction();


                        // fhAllOrders records the order ID for both committed and rolled-back
                        // orders, but only the XML is returned.
                        fhAllOrders += m.OrderID + ",";

                        #endregion
                    }
                    else
                    {
                        // An order already present in DlyNdx keeps status "1" without writing
                        // anything.
                        fhAllOrders += m.OrderID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception gives status "5", rolls back and logs only the message. The
                    // loop then goes on to the next order.
                    statu = "5";//订货单保存失败
                    db.RollbackTransaction();
                    ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message, new object[0]);
                    log.WriteLog(LogType.Error);
                }
                #endregion

                // One element is appended for every order, so the XML always has one entry per
                // input order.
                sb.AppendFormat(tmplate, m.OrderID, statu);
            }


            return string.Format(xml, sb.ToString());
            #endregion
        }
        #endregion

        #region 获取下载基础资料数据
        /// <summary>
        /// 获取下载基础资料数据 
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override System.Data.DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Pages hold 20 rows. Unlike the import methods, db is not replaced when null, so a
            // null db throws on this line.
            db.PageSize = 20;

            db.AddSelect("DlyndxOrder a", "a.UserDefined03");
	        // The filter keeps order bills of vchtype 11 whose UserDefined03 contains one of two
	        // prefixes. In a LIKE pattern, '_' matches any single character, so each prefix test
	        // matches the word followed by any one character.
	        db.AddFilter("(a.UserDefined03  like '%gallelia_%' or a.UserDefined03  like '%taobao_%') and a.vchtype=11");
	        // The result columns get display aliases. The quantity column is a correlated sum over
	        // BakDlyOrder rows with the same Vchcode, so a bill with no detail rows shows NULL
	        // there.
	        db.ColumnNames = @"a.UserDefined03 as 订单编号,a.total as 总金额,a.date as 订单日期,
                              (select sum(qty) from BakDlyOrder where Vchcode=a.Vchcode) as 数量, a.Summary as 订单摘要";

	        // The search text no is applied to UserDefined03 with QueryOperator.Like through the
	        // db helper, which builds the condition.
	        db.AddWhereByTextBox("a.UserDefined03", no, QueryOperator.Like);

	        // The newest bills by date come first, so page 1 holds the 20 latest matching bills.
	        db.SortColumnNames = "a.date desc";

            // GetResultToTable returns the requested page and sets rowCount and pageCount through
            // its out parameters.
            var dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            // A null or empty page is returned as null, so callers must check for null rather than
            // for zero rows.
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
    }
}
