/*
 * Imports web-shop member top-ups, sales returns and sales orders into voucher tables through an
 * IDataBase handle, handling one record at a time. Each method builds a voucher number from a
 * fixed prefix, or from the caller's source plus record ids. It skips any record whose number is
 * already stored, and otherwise writes a header row and then line rows inside a transaction of its
 * own. After the header insert, the generated Vchcode is read back by number and type and links
 * each line row to it. Any failed step sets a flag that makes the record's transaction roll back.
 * Customer, handler and warehouse ids come from ECSyncFactory lookups, with the ShopInfo defaults
 * as the fallback, and parameters are added to the handle just before each statement that uses
 * them.
 */
using System;
using System.Data;
using System.Text;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Collections.Generic;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ120
{
    /// <summary>
    /// 订单操作类。
    /// </summary>
    public class Order: BaseOrder
    {
        #region 会员充值
        /// <summary>
        /// Imports member top-up records as vouchers of type "4": a DlyNdx header plus one Bakdly
        /// account line per record. Returns the comma-joined UIDs imported or already present; a
        /// record skipped for lack of a known member is left out. Any exception rolls back and is
        /// rethrown, so the remaining records in the list are not processed.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // Callers may pass null to get the database from DatabaseContext.GetSoftDB. That one
            // handle then carries every lookup, insert and transaction for the whole list.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }

            int count = 0;//成功数
            // UIDS collects each reported UID followed by a comma, whether the record was written
            // now or found already imported. For example, UIDs 7 and 9 build "7,9," before the
            // separator handling at the end of the method.
            string UIDS = "";
            // BillType "4" is written as VchType on both the header and the line row, and it is
            // part of the duplicate check. A voucher of another type with the same number
            // therefore does not block the import.
            string BillType = "4";


            //循环开始
            foreach (var model in li)
            {
                // The try covers one record. On any exception the catch rolls back and rethrows,
                // which ends both the loop and the method. UIDs of earlier records are then never
                // returned, even though their transactions were already committed.
                try
                {
                    // issuc counts failures inside the current record. Any value above zero is
                    // turned into a rollback before the record finishes.
                    int issuc = 0;
                    //检测是否已经导入了

                    db.AddInParam("billcode", "gallelia_UC_" + model.UserID.ToString() + "-" + model.SerialNumber + "_" + model.UID.ToString());
                    // The number being checked is the fixed prefix, then UserID, a dash,
                    // SerialNumber, an underscore and UID. For example, UserID 12, SerialNumber A7
                    // and UID 345 end in "12-A7_345". The header insert and the read-back build
                    // the same string, so a record is imported at most once per number and type.
                    db.AddInParam("BillType", BillType);
                    // Only the presence of a row matters here. A null table or zero rows means the
                    // record is not imported yet, and top 1 keeps the read to a single row.
                    DataTable dt = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        // isrb is the single commit-or-rollback decision for the record. Once it
                        // is true, later steps may still run, but the transaction is rolled back
                        // at the end.
                        bool isrb = false;//事务有没有回滚
                        // The transaction starts before the customer and period lookups, so those
                        // reads run on the same handle inside it.
                        db.BeginTransaction();
                        //开始导入

                        //首先根据会员编码获取客户编码，没有会员编码时就使用默认的客户编码，如果返回吧了客户编码则当做没有会员编码来处理
                        string btypeid = "";
                        // isusercode is true only when the member code is non-empty and maps to a
                        // customer record. Otherwise nothing is written and the UID is not
                        // reported, so the top-up is sent again.
                        bool isusercode = false;

                        // An empty member code leaves isusercode false without any lookup, and the
                        // record then follows the skip path further down.
                        if (ValidationHelper.IsNullOrEmpty(model.UserCode.ToString()))
                        {
                            isusercode = false;
                        }
                        else
                        {
                            // GetBtypeInfoByUserCode maps the member code to a customer record on
                            // the same handle. A null result is handled exactly like an empty
                            // code.
                            BtypeInfo binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, model.UserCode.ToString());
                            if (binfo == null)
                            {
                                isusercode = false;
                            }
                            else
                            {
                                isusercode = true;
                                // The resolved customer id is written as btypeid on both the
                                // header and the account line, so both rows point at the same
                                // customer.
                                btypeid = binfo.BtypeID;
                            }
                        }
                        // Everything below needs a resolved customer id. Top-ups from unknown
                        // members skip the whole insert, and the transaction opened above is
                        // rolled back in that path.
                        if (isusercode)
                        {


                        //开始导入
                        //检查会员账目

                        String ss1 = ECSyncFactory.GetConfig().GetPeriod(db);

                        // s1Dtypeid comes from the shop settings and is written to the header's
                        // projectid column through the @Dtypeid parameter.
                        String s1Dtypeid = si.DtypeID;//业务员业务员

                        String s1StyleId = si.StypeID;//部门



                        // The shop's default handler fills etypeid and inputno on the header, and
                        // etypeid on the account line. A top-up does not look up a handler of its
                        // own.
                        String s2Etypeid = si.EtypeID;//经手人

                        // The shop's default warehouse becomes the header ktypeid, while ktypeid2
                        // is written as an empty string.
                        String s3Ktypeid = si.KtypeID;//仓库编码


                        // The header date is the record's Createtime as yyyy-MM-dd, but
                        // GatheringDate and the line date use the current day. A top-up created on
                        // one day and imported the next therefore carries two different dates.
                        db.AddInParam("Date", model.Createtime.ToString("yyyy-MM-dd"));
                        // This Number must match the string used in the duplicate check and in the
                        // Vchcode read-back below. If one is changed without the others, a record
                        // could be imported twice or lose its line.
                        db.AddInParam("Number", "gallelia_UC_" + model.UserID.ToString() + "-" + model.SerialNumber + "_" + model.UID.ToString());
                        db.AddInParam("VchType", BillType);
                        // A Description longer than 100 characters is cut to its first 100 for the
                        // header summary. For example, a 130-character description keeps 100 here,
                        // while the line Comment below keeps all 130 because its limit is 150.
                        db.AddInParam("Summary", model.Description.Length > 100 ? model.Description.Substring(0, 100) : model.Description);

                        db.AddInParam("btypeid", btypeid);
                        db.AddInParam("etypeid", s2Etypeid);
                        db.AddInParam("ktypeid", s3Ktypeid);
                        db.AddInParam("ktypeid2", "");
                        // ifcheck "f", draft 1 and redword "F" are fixed values written on every
                        // top-up header.
                        db.AddInParam("ifcheck", "f");
                        // The period comes from GetPeriod, which was read inside this transaction
                        // on the same handle.
                        db.AddInParam("Period", ss1);
                        db.AddInParam("inputno", s2Etypeid);
                        db.AddInParam("draft", 1);
                        db.AddInParam("redword", "F");
                        db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));

                        // Header Total and line total both take BMoney unchanged. A top-up of 200
                        // writes 200 to both rows, with no tax or rounding step in between.
                        db.AddInParam("nTotal", model.BMoney);//总计
                        db.AddInParam("Dtypeid", s1Dtypeid);

                        //插入单据，主表插入
                        string sql1 = @"INSERT INTO [DlyNdx] 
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

                        // ExecSQL reports success as a bool. A false result sets isrb and skips
                        // the read-back and the line insert entirely.
                        bool issuc1 = db.ExecSQL(sql1);
                        if (!issuc1) { isrb = true; }

                        else
                        {

                            //获取
                            String vchcode1 = "";
                            // The database assigns Vchcode on insert, so the code reads it back by
                            // the same number and type. The billcode and BillType parameters are
                            // added again before this query.
                            db.AddInParam("billcode", "gallelia_UC_" + model.UserID.ToString() + "-" + model.SerialNumber + "_" + model.UID.ToString()); db.AddInParam("BillType", BillType); DataTable dt1 = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                            // If the read-back finds nothing, isrb is set but the line insert
                            // below still runs with an empty vchcode. The rollback at the end then
                            // discards both rows.
                            if (dt1 == null || dt1.Rows.Count == 0)
                            {
                                isrb = true;
                            }
                            else
                            {
                                // vchcode1 is the link from the Bakdly account line back to this
                                // header row.
                                vchcode1 = dt1.Rows[0]["Vchcode"].ToString();
                            }
                            //首先
                            String gatypeId1 = "0000100003";

                            String satypeId1 = "0000200005";

                            #region 账目
                            //插入Bakdly数据

                            db.AddInParam("BillNumberId", vchcode1);
                            // The account line repeats VchType "4", together with the header's
                            // btypeid and etypeid, so the entry is tied to the same customer and
                            // handler.
                            db.AddInParam("BillType", BillType);
                            // A Description longer than 150 characters is cut to its first 150 for
                            // the line Comment.
                            db.AddInParam("Comment", model.Description.Length > 150 ? model.Description.Substring(0, 150) : model.Description);

                            // gatypeId1 is written to the line's AtypeId column. This fixed code
                            // is not derived from the record.
                            db.AddInParam("gatypeId", gatypeId1);
                            db.AddInParam("satypeId", satypeId1);
                            db.AddInParam("total", model.BMoney);
                            db.AddInParam("btypeid", btypeid);

                            db.AddInParam("etypeid", s2Etypeid);
                            // The line date is the current day, not the top-up's Createtime.
                            db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("redword", "F");
                            db.AddInParam("usedtype", "1");

                            string sql23 = @"insert into [Bakdly]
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


                            // A failed line insert increments issuc. A successful one adds to
                            // count only while issuc is still zero.
                            bool issuc23 = db.ExecSQL(sql23);
                            if (!issuc23) { issuc++; }
                            else
                            {
                                if (!(issuc > 0)) { count++; }
                            }


                            #endregion

                            // Any failure counted in issuc is turned into isrb, so a failed line
                            // insert also undoes the header row written earlier in the same
                            // transaction.
                            if (issuc > 0) { isrb = true; }
                        }

                        // Commit happens only when the header insert, the read-back and the line
                        // insert all succeeded.
                        if (isrb) { db.RollbackTransaction(); }
                        else
                        {
                            db.CommitTransaction();
                        }

                        // The UID is reported only when the transaction was committed, so a
                        // failed top-up is left for a later run.
                        if (!isrb) { UIDS = UIDS + model.UID.ToString() + ","; }
                        }
                        else
                        {
                            // For an unknown member, this rollback closes the transaction opened
                            // before the lookup. The continue then skips the UID, so a later run
                            // offers the record again.
                            db.RollbackTransaction();
                            continue;
                        }
                    }
                    else
                    {
                        // A record that is already present is reported without any write, so the
                        // caller sees it the same way as a fresh success.
                        UIDS = UIDS + model.UID.ToString() + ",";
                    }
                }
                catch (Exception ee)
                {
                    // The rollback in the catch also runs for exceptions thrown before
                    // BeginTransaction, such as in the duplicate lookup.
                    db.RollbackTransaction();
                    // The exception leaves the method, so callers must handle it. No partial UID
                    // list comes back.
                    throw ee;
                }
            }//循环结束

            // After the loop, the comma-separated list goes to StringHelper.LostStr with the comma
            // separator. With an empty input list, UIDS is still the empty string at this point.
            UIDS = StringHelper.LostStr(UIDS, ",");

            // The caller gets the UIDs of records now committed or already present. Records that
            // were skipped or rolled back are missing from the list.
            return UIDS;

        }
        #endregion

        #region 退货订单

        /// <summary>
        /// 退货单职责类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si)
        {
            // A null db falls back to GetSoftDB. The same handle then serves every return in the
            // list.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }

            int count = 0;//成功数
            // RIDS collects the RID of each return followed by a comma, whether it was committed
            // now or found already stored.
            string RIDS = "";
            // BillType "45" is used for both duplicate checks, the header, the read-back and every
            // line row of a return.
            string BillType = "45";//销售退换货单类型

            //循环开始
            foreach (var model in pq)
            {
                // Unlike the top-up import, exceptions here are logged and swallowed for each
                // return. One bad return therefore does not stop the rest of the list.
                try
                {

                    // issuc counts line-level failures for the current return: a missing product,
                    // a failed line insert or a failed tracking call.
                    int issuc = 0;//出错后，值不为0；
                    //检测是否已经导入了
                    db.AddInParam("billcode", "galleliaTH_" + model.OrderID + "_" + model.RID);
                    // The bill code is the fixed return prefix, OrderID, an underscore and RID.
                    // For example, order 5001 with RID 3 ends in "5001_3". The same string becomes
                    // the header Number and UserDefined03, and it is used for the read-back and
                    // the tracking call.
                    db.AddInParam("BillType", BillType);
                    // The first duplicate check looks for the bill code as Number in DlyNdx with
                    // VchType "45".
                    DataTable dt = db.GetDataTable("select Number from DlyNdx where Number=@billcode and VchType=@BillType");
                    // The second check looks for the same code in DlyndxOrder.UserDefined03 with
                    // the same type. It uses its own parameter names, billcode1 and BillType1.
                    db.AddInParam("BillType1", BillType); db.AddInParam("billcode1", "galleliaTH_" + model.OrderID + "_" + model.RID); DataTable dt1 = db.GetDataTable("select UserDefined03 from DlyndxOrder where UserDefined03=@billcode1 and VchType=@BillType1");
                    // The return is imported only when neither table holds the code. A hit in
                    // either table sends it to the already-present branch.
                    if ((dt == null || dt.Rows.Count == 0) && (dt1 == null || dt1.Rows.Count == 0))
                    {

                        bool isrb = false;//事务有没有回滚

                        // The transaction begins before the period, customer, handler and
                        // warehouse lookups, so those reads share the handle with the inserts.
                        db.BeginTransaction();
                        //开始导入
                        //处理订单头信息

                        String ss1 = ECSyncFactory.GetConfig().GetPeriod(db);

                        String s1Dtypeid = si.DtypeID;//业务员业务员

                        String s1StyleId = si.StypeID;//部门

                        //客户编码
                        String s1BtypeId = "";

                        // The customer comes from the member code when a customer record matches
                        // it, and otherwise from the shop default BtypeID. Unlike top-ups, a
                        // return is never skipped for an unknown member.
                        if (ValidationHelper.IsNullOrEmpty(model.MemberCode.ToString()))
                        {
                            s1BtypeId = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, model.MemberCode.ToString());
                            if (binfo == null)
                            {
                                s1BtypeId = si.BtypeID;
                            }
                            else
                            {
                                s1BtypeId = binfo.BtypeID;
                            }
                        }

                        //经手人

                        String s2Etypeid = "";
                        // The handler is resolved the same way from the Employee code, with
                        // si.EtypeID as the fallback. The resolved id also fills the header's
                        // inputno.
                        if (ValidationHelper.IsNullOrEmpty(model.Employee.ToString()))
                        {
                            s2Etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, model.Employee.ToString());
                            if (einfo == null)
                            {
                                s2Etypeid = si.EtypeID;
                            }
                            else
                            {
                                s2Etypeid = einfo.EtypeID;
                            }
                        }


                        //仓库编码
                        String s3Ktypeid = "";
                        // The warehouse is resolved from KUserCode, with si.KtypeID as the
                        // fallback. It goes to the header ktypeid and to each line's ktypeid.
                        if (ValidationHelper.IsNullOrEmpty(model.KUserCode.ToString()))
                        {
                            s3Ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo einfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, model.KUserCode.ToString());
                            if (einfo == null)
                            {
                                s3Ktypeid = si.KtypeID;
                            }
                            else
                            {
                                s3Ktypeid = einfo.KtypeID;
                            }
                        }


                        // This bill code must stay identical to the one in the duplicate checks.
                        // Otherwise the read-back and later reruns would not find this return.
                        db.AddInParam("BillCode", "galleliaTH_" + model.OrderID + "_" + model.RID);
                        // The header date is the return's CreateTime as yyyy-MM-dd.
                        db.AddInParam("BillDate", model.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", BillType);
                        // The buyer's memo goes through SubOrderCommentLength with a limit of 250
                        // and is stored in the header summary column through @Explain.
                        db.AddInParam("Explain", SubOrderCommentLength(model.BuyerMemo, 250));


                        string buyerMemo = "";

                        if (ValidationHelper.IsNullOrEmpty(buyerMemo))
                        {
                            buyerMemo = "网店销售退货单:给【" + model.AddName + "】,【电话：" + model.AddMobile + " " + model.AddTel + "】,配送方式：" + model.DlyName + ",物流配送费：" + model.DlyFee;
                        }

                        //备注
                        db.AddInParam("Comment", SubOrderCommentLength(buyerMemo, 250));

                        db.AddInParam("BtypeId", s1BtypeId);
                        db.AddInParam("EtypeId", s2Etypeid);
                        db.AddInParam("Ktypeid", s3Ktypeid);

                        db.AddInParam("STypeID", s1StyleId);
                        db.AddInParam("Checke", "00001");
                        // The period from GetPeriod is written to the header only. The return's
                        // line rows have no period column.
                        db.AddInParam("Period", ss1);
                        db.AddInParam("RedWord", "F");
                        db.AddInParam("DtypeId", s1Dtypeid);
                        db.AddInParam("draft", "1");
                        db.AddInParam("TEL", model.DlyName);//物流公司
                        db.AddInParam("PackWay", "");//配送方式
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", model.TravelNo);//物流号
                        // The header total starts as FinalFee. Once every line has succeeded, it
                        // is replaced by the sum of the lines' tax-inclusive totals.
                        db.AddInParam("totalmoney", model.FinalFee);//总计
                        db.AddInParam("accounte", "");//财务结算方式
                        db.AddInParam("totalqty", model.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        // checkTime is the current day, and the header writes it into
                        // GatheringDate.
                        db.AddInParam("checkTime", DateTime.Now.ToString("yyyy-MM-dd"));
                        // inputno takes the resolved handler id, the same value as etypeid.
                        db.AddInParam("inputno", s2Etypeid);
                        db.AddInParam("atypeid", "0000100001");//仓库类型 --新增
                        db.AddInParam("UserDefined03", "galleliaTH_" + model.OrderID + "_" + model.RID);

                        string sql1 = @"INSERT INTO [DlyNdx] 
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

                        // If the header insert fails, isrb is set and no line rows are attempted.
                        bool issuc1 = db.ExecSQL(sql1);
                        if (!issuc1) { isrb = true; }

                        else
                        {

                            //获取单据的vchcode

                            String billNumberId = "";
                            db.AddInParam("billcode", "galleliaTH_" + model.OrderID + "_" + model.RID);
                            db.AddInParam("BillType", BillType);

                            // The read-back orders by vchcode descending. If several headers share
                            // this number and type, the highest vchcode is taken.
                            DataTable dt2 = db.GetDataTable("select top 1 vchcode as billNumberId from Dlyndx where Number=@billcode and vchtype=@BillType order by vchcode desc");
                            if (dt2 == null || dt2.Rows.Count == 0)
                            {
                                // When no header is found, isrb is already set. The lines below
                                // still run with an empty billNumberId, and the final rollback
                                // discards them.
                                isrb = true;
                            }
                            else
                            {
                                billNumberId = dt2.Rows[0]["billNumberId"].ToString();
                            }

                            //插入BackDLY数据
                            List<OrderItemInfo> list3 = model.OrderItems;
                            // A return with no items is rolled back and its RID is not reported,
                            // so it stays pending for a later run.
                            if (list3 == null || list3.Count == 0)
                            { isrb = true; }
                            else
                            {

                                // cj_alltotal adds up the tax-inclusive totals of successfully
                                // inserted lines. It becomes the header total only if every line
                                // succeeds.
                                decimal cj_alltotal = 0M;
                                //纪录未成交的订单
                                foreach (var item1 in list3)
                                {
                                    //商品id
                                    String s1ptypeid = "";
                                    // The product is looked up by the item's ProductNo on the same
                                    // handle. A null result means no matching product record.
                                    ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item1.Goods.ProductNo);


                                    // A missing product increments issuc and records one
                                    // not-imported note for this item through
                                    // InsertIntoNotSucOrders, which is not given the db handle.
                                    // The loop goes on, so each missing item gets its own note.
                                    if (pinfo == null)
                                    {
                                        //有一个商品不存在，也跳过该单据
                                        issuc++;
                                        //服务器不要用这个，这是辅助程序用的
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(model.OrderID, item1.Goods.GoodsID.ToString(), item1.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + item1.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", model.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        // The matched ProductID is written as the line's ptypeid.
                                        s1ptypeid = pinfo.ProductID.ToString();
                                        //开始导入
                                        db.AddInParam("billNumberID", billNumberId);
                                        db.AddInParam("ptypeid", s1ptypeid);
                                        // Return lines are dated with the current day, unlike
                                        // sales order lines, which use the order's CreateTime.
                                        db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));//商品没有日期，所以用系统时间
                                        db.AddInParam("qty", item1.Qty);
                                        db.AddInParam("SalePrice", item1.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", item1.Price);

                                        db.AddInParam("costprice", 0);//成本价
                                        db.AddInParam("goodsno", 0);
                                        // The line total is the item's Total as given, not Qty
                                        // times Price. For example, qty 2 at price 50 with Total
                                        // 90 stores 90.
                                        db.AddInParam("total", item1.Total);//金额

                                        //价税合计
                                        decimal s2Taxprice = 0;

                                        //合计
                                        decimal s3Taxtotal = 0;

                                        // Tax rate resolution: an item rate that is empty, "0" or
                                        // "0.00" is replaced by the shop's importordertax. If the
                                        // shop value is itself "0" or empty, the rate becomes "0".
                                        // For example, item "" and shop "13" give 13.
                                        string model3223Tax = item1.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(model3223Tax) || model3223Tax == "0" || model3223Tax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                model3223Tax = "0";
                                            }
                                            else
                                            {
                                                model3223Tax = si.importordertax;
                                            }
                                        }

                                        // The second test checks the resolved rate. A shop value
                                        // of "0.00" gets past the first fallback but is treated as
                                        // no tax here.
                                        if (ValidationHelper.IsNullOrEmpty(model3223Tax) || model3223Tax == "0" || model3223Tax == "0.00")
                                        {
                                            s2Taxprice = item1.Price;
                                            // Without tax, tax_total equals the plain line total
                                            // and TaxTotal, which holds only the tax amount as in
                                            // sales orders, is zero.
                                            s3Taxtotal = item1.Total;
                                        }
                                        else
                                        {
                                            // The rate is a percentage added to both unit price
                                            // and total. For Price 50, Total 100 and rate "13",
                                            // TaxPrice is 56.5 and tax_total is 113. decimal.Parse
                                            // throws on non-numeric text, which sends the whole
                                            // return to the catch.
                                            s2Taxprice = item1.Price + (item1.Price * decimal.Parse(model3223Tax) / 100);
                                            s3Taxtotal = item1.Total + (item1.Total * decimal.Parse(model3223Tax) / 100);
                                        }




                                        // The resolved rate text is stored as Tax, so the stored
                                        // rate is "0" rather than empty when no rate applied.
                                        db.AddInParam("Tax", model3223Tax);//税率 
                                        db.AddInParam("TaxPrice", s2Taxprice);//价税合计
                                        // TaxTotal stores only the tax amount, the tax-inclusive
                                        // total minus the line total. In the example above that is
                                        // 113 - 100 = 13.
                                        db.AddInParam("TaxTotal", s3Taxtotal - item1.Total);//税额
                                        db.AddInParam("tax_total", s3Taxtotal);

                                        //自定义信息
                                        db.AddInParam("KTypeID", s3Ktypeid);//业务仓库--客户仓库
                                        db.AddInParam("Stypeid", s1StyleId);//部门
                                        db.AddInParam("btypeid", s1BtypeId);//客户，大供应商--网上客户档案
                                        db.AddInParam("VchType", BillType);
                                        db.AddInParam("comment", "");//备注
                                        // discounttotal keeps the item's pre-tax Total.
                                        db.AddInParam("discounttotal", item1.Total);

                                        string sql16 = @"insert into bakdly(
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

                                        // A failed line insert increments issuc. A successful one
                                        // adds the line's tax-inclusive total to cj_alltotal.
                                        bool issuc6 = db.ExecSQL(sql16);
                                        if (!issuc6) { issuc++; }
                                        else
                                        {
                                            cj_alltotal += s3Taxtotal;

                                            #region 记录单据主干明细

                                            //成功插入一条主干数据
                                            if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + model.OrderID + "_" + model.RID, item1.Goods.GoodsID.ToString(), item1.Goods.ProductID.ToString(), si.AppKey, model.RID))
                                            {

                                                // The tracking call above gets the handle, the bill
                                                // code, goods and product ids, AppKey and RID. A
                                                // false result increments issuc, which rolls back
                                                // the whole return.
                                                if (!(issuc > 0)) { count++; }
                                            }
                                            else
                                            { issuc++; }

                                            #endregion
                                        }
                                    }
                                }

                                // A return is never committed with only part of its lines. Any
                                // counted failure rolls back the header and every line.
                                if (issuc > 0)
                                {
                                    isrb = true;
                                }
                                else
                                {
                                    // The header total is overwritten with the summed
                                    // tax-inclusive line totals. For example, lines of 113 and 50
                                    // give 163, whatever FinalFee was.
                                    db.AddInParam("_alltotal", cj_alltotal);
                                    db.AddInParam("billNumberId", billNumberId);
                                    // The result of this update does not affect isrb, so the
                                    // commit below follows either way.
                                    db.ExecSQL("update Dlyndx set total=@_alltotal where vchcode=@billNumberId");
                                }
                            }
                        }

                        // The transaction is committed only when isrb stayed false through the
                        // header, read-back, item and total steps.
                        if (isrb) { db.RollbackTransaction(); } else { db.CommitTransaction(); }

                        // The RID is reported only when the return committed.
                        if (!isrb) { RIDS = RIDS + model.RID + ","; }
                    }
                    else
                    {
                        // A return that is already stored in either table is reported without any
                        // write, just like a fresh success.
                        RIDS = RIDS + model.RID + ",";
                    }
                }
                catch(Exception ee)
                {
                    // Errors are logged. A transaction opened before the exception is rolled
                    // back, and the RID is not added to the result.
                    db.RollbackTransaction();
                    // Only the exception message is written to the error log. The return's ids are
                    // not added to the entry.
                    var log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ee.Message);
                    log.WriteLog(LogType.Error);
                }
            }//循环结束

            // After the loop, the RID list goes to StringHelper.LostStr with the comma separator
            // before it is returned.
            RIDS = StringHelper.LostStr(RIDS, ",");

            // The result lists the RIDs committed now or already stored. Failed or rolled-back
            // returns are absent, so a later run picks them up.
            return RIDS;
        }


        #endregion

        #region 导入订单信息

        /// <summary>
        /// ImportOrder
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // A null db falls back to GetSoftDB. In the delegated branch, the resolved handle is
            // passed on.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            // softordertype "1" selects the path that writes order vouchers into DlyndxOrder. Any
            // other value goes to InsertOrderChuKuDan_CMSQ120, which writes DlyNdx.
            if (si.softordertype == "1")
            {
                string msg1 = "";
                int count = 0;//成功数

                // The result is XML with one Order element per input order, each holding OrderId
                // and Status, inside an Orders root. For example, orders 1001 and 1002 give two
                // Order elements in input order.
                string xmlorders = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
                string xmlorder = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                // sb1 collects the Order elements. Each order appends exactly one, after its
                // try/catch has finished.
                StringBuilder sb1 = new StringBuilder();


                //默认导入订货单
                string VchType = ECSyncFactory.GetConfig().GetVchType(si);

                // VchType is read once from the shop config before the loop. It is used for the
                // duplicate check, the header, the read-back and every line.
                foreach (var model in pq)
                {

                    // Status starts at "1" and is only replaced on failure, so already-imported
                    // orders report "1". Codes "3" and "4" are not produced in this method, and
                    // "2" covers any line failure, not only a missing product.
                    string ss1 = "1";//0 OTHER , 1 成功,2商品不存在，3单据已存在，4会员不存在,5仓库支出单失败,6商品数量为零
                    
                    // Each order has its own try. An exception is logged and recorded as a status,
                    // and the loop moves on to the next order.
                    try
                    {
                        int issuc = 0;//出错后，值不为0；
                        //检测是否已经导入了

                        db.AddInParam("VchType1", VchType); db.AddInParam("Number1", source + model.OrderID); DataTable dt1 = db.GetDataTable("select UserDefined03 from DlyndxOrder where UserDefined03=@Number1 and VchType=@VchType1");

                        // The duplicate check compares DlyndxOrder.UserDefined03 with source plus
                        // OrderID under this VchType. For example, source "S" and order 778 give
                        // "S778".
                        if (dt1 == null || dt1.Rows.Count == 0)
                        {
                            bool isrb = false;//事务有没有回滚

                            // The transaction begins before the lookups, so period and id
                            // resolution share the handle with the inserts.
                            db.BeginTransaction();
                            //开始导入
                            //处理订单头信息

                            String s1Period = ECSyncFactory.GetConfig().GetPeriod(db);

                            String s1Dtypeid = si.DtypeID;//业务员

                            String s1StyleId = si.StypeID;//部门

                            //客户编码
                            String s1BtypeId = "";

                            // The customer comes from the member code when a customer record
                            // matches it, and otherwise from the shop default. An order is not
                            // rejected for an unknown member.
                            if (ValidationHelper.IsNullOrEmpty(model.MemberCode.ToString()))
                            {
                                s1BtypeId = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, model.MemberCode.ToString());
                                if (binfo == null)
                                {
                                    s1BtypeId = si.BtypeID;
                                }
                                else
                                {
                                    s1BtypeId = binfo.BtypeID;
                                }
                            }

                            //经手人
                            String s2Etypeid = "";
                            // The handler is resolved from the Employee code, with the shop
                            // default as the fallback. The resolved id also fills inputno.
                            if (ValidationHelper.IsNullOrEmpty(model.Employee.ToString()))
                            {
                                s2Etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, model.Employee.ToString());
                                if (einfo == null)
                                {
                                    s2Etypeid = si.EtypeID;
                                }
                                else
                                {
                                    s2Etypeid = einfo.EtypeID;
                                }
                            }


                            //仓库编码
                            String s3Ktypeid = "";
                            // The warehouse is resolved from KUserCode, with the shop default as
                            // the fallback. It goes to the header and to each line row.
                            if (ValidationHelper.IsNullOrEmpty(model.KUserCode.ToString()))
                            {
                                s3Ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo einfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, model.KUserCode.ToString());
                                if (einfo == null)
                                {
                                    s3Ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    s3Ktypeid = einfo.KtypeID;
                                }
                            }


                            // The header date is the order's CreateTime as yyyy-MM-dd. Line rows
                            // use the same date.
                            db.AddInParam("Date", model.CreateTime.ToString("yyyy-MM-dd"));
                            // Number is source and OrderID joined with no separator. It is also
                            // written as UserDefined03, which the duplicate check reads, and it is
                            // the read-back key.
                            db.AddInParam("Number", source + model.OrderID);
                            db.AddInParam("VchType", VchType);
                            // The summary starts with "gallelia:" and then appends only the fields
                            // the shop enabled with "1" flags. Since the prefix is never empty,
                            // the fallback text below never applies here.
                            string buyerMemo = "gallelia:";

                            // Each shop flag equal to "1" appends a label, the value and a space,
                            // in the order of these lines. Flags with any other value add nothing.
                            if (si.orderno == "1") { buyerMemo = buyerMemo + "订单号：" + model.OrderID + " "; }
                            if (si.shouhuoren == "1") { buyerMemo = buyerMemo + "收货人：" + model.AddName + " "; }
                            if (si.shouhuorenmobile == "1") { buyerMemo = buyerMemo + "手机：" + model.AddMobile + " "; }
                            if (si.shouhuorentel == "1") { buyerMemo = buyerMemo + "电话：" + model.AddTel + " "; }
                            if (si.shouhuorenaddress == "1") { buyerMemo = buyerMemo + "收货地址：" + model.AddAddr + " "; }
                            // The delivery field joins DlyName and DeliveryTime with no separator
                            // between them.
                            if (si.peisong == "1") { buyerMemo = buyerMemo + "配送方式：" + model.DlyName + model.DeliveryTime + " "; }
                            if (si.wuliufee == "1") { buyerMemo = buyerMemo + "物流配送费：" + model.DlyFee + " "; }
                            if (si.whichshop == "1") { buyerMemo = buyerMemo + "来源店铺：" + si.ShopName + " "; }
                            if (si.jingshouren == "1") { buyerMemo = buyerMemo + "经手人：" + model.Employee + " "; }
                            if (si.yundanhao == "1") { buyerMemo = buyerMemo + "运单号：" + model.TravelNo + " "; }
                            // The payment-method flag is read on this path. The DlyNdx path below
                            // does not read it.
                            if (si.payname == "1") { buyerMemo = buyerMemo + "付款方式：" + model.PayName + " "; }

                            if (ValidationHelper.IsNullOrEmpty(buyerMemo))
                            {
                                buyerMemo = "网店销售订货单:给【" + model.AddName + "】,【电话：" + model.AddMobile + " " + model.AddTel + "】,配送方式：" + model.DlyName + ",物流配送费：" + model.DlyFee;
                            }



                            // The assembled memo goes through SubOrderCommentLength with a limit
                            // of 250 before it is stored as the header summary.
                            db.AddInParam("Summary", SubOrderCommentLength(buyerMemo, 250));



                            db.AddInParam("btypeid", s1BtypeId);
                            db.AddInParam("etypeid", s2Etypeid);
                            db.AddInParam("ktypeid", s3Ktypeid);
                            db.AddInParam("Period", s1Period);
                            db.AddInParam("inputno", s2Etypeid);
                            // draft 1, orderover 0 and userover 0 are fixed for every imported
                            // order header.
                            db.AddInParam("draft", 1);
                            db.AddInParam("orderover", 0);
                            db.AddInParam("userover", 0);

                            // todate is the current day, independent of the order's CreateTime.
                            db.AddInParam("todate", DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("Custom1", "");
                            db.AddInParam("Custom2", "");
                            db.AddInParam("Custom3", "");
                            db.AddInParam("Custom4", "");
                            db.AddInParam("Custom5", "");
                            db.AddInParam("Projectid", "00001");
                            // The header total starts as FinalFee and is replaced by the summed
                            // tax-inclusive line totals once all lines succeed.
                            db.AddInParam("total", model.FinalFee);
                            // UserDefined01 carries the delivery name.
                            db.AddInParam("UserDefined01", model.DlyName);
                            db.AddInParam("UserDefined02", "");
                            // UserDefined03 holds the same source-plus-OrderID string that the
                            // duplicate check at the top of the loop queries.
                            db.AddInParam("UserDefined03", source + model.OrderID);
                            db.AddInParam("AuditLeveal", 0);
                            // SaveTime is DateTime.Now formatted by ToString, so its text follows
                            // the current culture's default date format.
                            db.AddInParam("SaveTime", DateTime.Now.ToString());

                            string sql1 = @"INSERT INTO [DlyndxOrder] 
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
	                                                                 [projectid],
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
	                                                                 @projectid,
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

                            // A failed header insert sets status 5 and isrb, and no lines are
                            // attempted.
                            bool issuc1 = db.ExecSQL(sql1);
                            if (!issuc1) { isrb = true; ss1 = "5"; }
                            else
                            {

                                //获取单据的vchcode
                                String billNumberId = "";

                                // The Vchcode is read back from DlyndxOrder by number and type,
                                // taking the highest one if several match.
                                db.AddInParam("Number", source + model.OrderID); db.AddInParam("VchType", VchType); DataTable dt3 = db.GetDataTable("select top 1 Vchcode from DlyndxOrder where Number=@Number and VchType=@VchType order by Vchcode desc");

                                // A missing Vchcode sets status 5, but the checks below can
                                // replace it. No items makes it "6", and a counted line failure
                                // makes it "2".
                                if (dt3 == null || dt3.Rows.Count == 0)
                                {
                                    ss1 = "5";
                                    isrb = true;
                                }
                                else
                                {
                                    billNumberId = dt3.Rows[0]["Vchcode"].ToString();
                                }

                                //插入BackDLY数据
                                List<OrderItemInfo> list3 = model.OrderItems;
                                // An order with no items gets status 6 and is rolled back.
                                if (list3 == null || list3.Count == 0) { isrb = true; ss1 = "6"; }
                                else
                                {

                                    // cj_alltotal adds up the tax-inclusive totals of inserted
                                    // lines. It becomes the header total only when every line
                                    // succeeds.
                                    decimal cj_alltotal = 0M;//总计

                                    // missingProductNos collects the codes of missing products,
                                    // separated by commas. For example, missing A1 and B2 give
                                    // "A1,B2".
                                    string missingProductNos = "";

                                    //纪录未成交的订单
                                    foreach (var item1 in list3)
                                    {
                                        //商品id
                                        String s1ptypeid = "";
                                        // The product is looked up by ProductNo on the same
                                        // handle. A null result marks the product as missing.
                                        ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item1.Goods.ProductNo);


                                        // A missing product increments issuc and adds its code to
                                        // the list. The loop continues, so every missing code of
                                        // the order is collected.
                                        if (pinfo == null)
                                        {
                                            //有一个商品不存在，也跳过该单据
                                            issuc++;
                                            missingProductNos += (missingProductNos.Trim().Length == 0 ? item1.Goods.ProductNo : "," + item1.Goods.ProductNo);
                                        }
                                        else
                                        {
                                            s1ptypeid = pinfo.ProductID.ToString();
                                            //开始导入
                                            db.AddInParam("vchcode", billNumberId);
                                            // atypeid is a fixed code for every line and is not
                                            // derived from the order.
                                            db.AddInParam("atypeid", "0000100001");
                                            db.AddInParam("btypeid", s1BtypeId);
                                            db.AddInParam("etypeid", s2Etypeid);
                                            db.AddInParam("ktypeid", s3Ktypeid);
                                            db.AddInParam("ptypeId", s1ptypeid);
                                            // Qty, Price and total come straight from the item.
                                            // DiscountPrice and CostPrice copy Price,
                                            // Discounttotal and CostTotal copy Total, and discount
                                            // is 1.
                                            db.AddInParam("Qty", item1.Qty);
                                            db.AddInParam("discount", 1);
                                            db.AddInParam("DiscountPrice", item1.Price);
                                            db.AddInParam("Discounttotal", item1.Total);
                                            db.AddInParam("CostTotal", item1.Total);
                                            db.AddInParam("CostPrice", item1.Price);
                                            db.AddInParam("Blockno", "");
                                            db.AddInParam("goodsno", 0);
                                            db.AddInParam("Price", item1.Price);
                                            db.AddInParam("total", item1.Total);


                                            decimal cj_TaxPrice = 0;

                                            decimal cj_TaxTotal = 0;

                                            decimal cj_Tax_Total = 0;

                                            // The rate is resolved as for returns: empty, "0" or
                                            // "0.00" on the item falls back to the shop's
                                            // importordertax, and to "0" when that is also "0" or
                                            // empty.
                                            string model3223Tax = item1.Tax;
                                            if (ValidationHelper.IsNullOrEmpty(model3223Tax) || model3223Tax == "0" || model3223Tax == "0.00")
                                            {
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    model3223Tax = "0";
                                                }
                                                else
                                                {
                                                    model3223Tax = si.importordertax;
                                                }
                                            }

                                            // A shop rate of "0.00" gets past the first fallback
                                            // and is treated as no tax here.
                                            if (ValidationHelper.IsNullOrEmpty(model3223Tax) || model3223Tax == "0" || model3223Tax == "0.00")
                                            {
                                                cj_TaxPrice = item1.Price;
                                                // Without tax, TaxTotal is 0 and Tax_total equals
                                                // the item's Total.
                                                cj_TaxTotal = 0;
                                                cj_Tax_Total = item1.Total;
                                            }
                                            else
                                            {
                                                // For Price 20, Total 60 and rate "6", TaxPrice is
                                                // 21.2, TaxTotal is 3.6 and Tax_total is 63.6. A
                                                // non-numeric rate makes decimal.Parse throw, and
                                                // the order ends with status 5.
                                                cj_TaxPrice = item1.Price + (item1.Price * decimal.Parse(model3223Tax) / 100);
                                                cj_TaxTotal = (item1.Total * decimal.Parse(model3223Tax) / 100);
                                                cj_Tax_Total = item1.Total + (item1.Total * decimal.Parse(model3223Tax) / 100);
                                            }



                                            db.AddInParam("tax", model3223Tax);
                                            db.AddInParam("TaxPrice", cj_TaxPrice);
                                            db.AddInParam("TaxTotal", cj_TaxTotal);
                                            db.AddInParam("Tax_total", cj_Tax_Total);
                                            // The line comment is the item memo: a null memo
                                            // becomes empty, and a memo longer than 100 characters
                                            // keeps its first 100.
                                            db.AddInParam("Comment",item1.ItemMemo==null?"":item1.ItemMemo.Length>100?item1.ItemMemo.Substring(0,100):item1.ItemMemo);
                                            // Order lines are dated with the order's CreateTime,
                                            // unlike return lines, which use the current day.
                                            db.AddInParam("date", model.CreateTime.ToString("yyyy-MM-dd"));
                                            db.AddInParam("usedtype", 1);
                                            // Each line repeats the header's period, read once per
                                            // order inside the transaction.
                                            db.AddInParam("period", s1Period);
                                            db.AddInParam("vchtype", VchType);
                                            db.AddInParam("Projectid", "00001");
                                            db.AddInParam("Costmode", 0);
                                            db.AddInParam("Redword", "F");
                                            // unit is fixed at 1 on every line.
                                            db.AddInParam("unit", 1);
                                            string sql16 = @"insert into BakDly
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
                                                                Projectid,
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
                                                                @Projectid,
                                                                @Costmode,
                                                                @Redword,
                                                                @unit)";
                                            // A failed line insert increments issuc. A successful
                                            // one adds the line's Tax_total to the header sum.
                                            bool issuc16 = db.ExecSQL(sql16);
                                            if (!issuc16) { issuc++; }
                                            else
                                            {
                                                cj_alltotal += cj_Tax_Total;


                                                #region 记录单据主干明细

                                                //成功插入一条主干数据
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + model.OrderID, item1.Goods.GoodsID.ToString(), item1.Goods.ProductID.ToString(), si.AppKey))
                                                {

                                                    // The tracking call above gets the handle, the order
                                                    // number, goods and product ids, and AppKey. A false
                                                    // result increments issuc and rolls back the whole
                                                    // order.
                                                    if (!(issuc > 0)) { count++; }
                                                }
                                                else
                                                { issuc++; }

                                                #endregion
                                            }
                                        }

                                    }

                                    if (issuc > 0)
                                    {
                                        // Any counted failure gives status 2 and a rollback. When
                                        // products were missing, one not-imported note is recorded
                                        // that lists all their codes, with the order time
                                        // including hours, minutes and seconds. Insert or tracking
                                        // failures alone record no note.
                                        ss1 = "2"; isrb = true;
                                        //服务器不要用这个，这是辅助程序用的 
                                        if (missingProductNos.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(model.OrderID, "", "", si.AppKey, "商品编码为：" + missingProductNos + "的商品在管家婆软件里不存在", model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"));

                                    }
                                    else
                                    {
                                        // The header total becomes the sum of tax-inclusive line
                                        // totals. For example, lines of 63.6 and 40 give 103.6.
                                        db.AddInParam("_alltotal", cj_alltotal);

                                        db.AddInParam("billNumberId", billNumberId);

                                        // The result of this update does not change isrb or the
                                        // status.
                                        db.ExecSQL("update DlyndxOrder set total=@_alltotal  where Vchcode=@billNumberId");

                                    }


                                }

                            }




                            // The order is committed only when isrb stayed false, and its status
                            // then remains "1".
                            if (isrb) { db.RollbackTransaction(); } else { db.CommitTransaction(); }

                            msg1 = msg1 + model.OrderID + ",";
                        }
                        else
                        {
                            msg1 = msg1 + model.OrderID + ",";
                        }

                    }
                    catch (Exception ee)
                    {
                        // Only the exception message is logged. The order id appears in the XML
                        // status instead.
                        var log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ee.Message);
                        log.WriteLog(LogType.Error);
                        // Exceptions are logged and reported as status 5. An open transaction is
                        // rolled back here.
                        db.RollbackTransaction();
                        ss1 = "5";
                    }
                    // One element is appended for every order, whatever its outcome, including
                    // orders that were already present or ended in an exception.
                    sb1.AppendFormat(xmlorder, model.OrderID, ss1 );
                }//循环结束

                //返回成功的订单
                return string.Format(xmlorders, sb1.ToString ());
            }
            else
            {
                // On this branch the DlyNdx import produces the whole result, in the same XML
                // format.
                return InsertOrderChuKuDan_CMSQ120(db, pq, si, source);
            }
        }

        #endregion

        #region CMSQ120

        /// <summary>
        /// Imports orders as DlyNdx vouchers instead of DlyndxOrder rows, with one transaction per
        /// order, and returns the same Orders XML with a status per order.
        /// </summary>
        protected string InsertOrderChuKuDan_CMSQ120(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // A null db falls back to GetSoftDB.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }

            string msg1 = "";
            int count = 0;//成功数

            // The result format and status codes match ImportOrder, so callers can read either
            // path the same way.
            string xmlorders = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
            string xmlorder = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder sb1 = new StringBuilder();

            //默认导入订货单
            string VchType = ECSyncFactory.GetConfig().GetVchType(si);

            // VchType comes from GetVchType(si) once before the loop and is used for the duplicate
            // check, the header, the read-back and the lines.
            foreach (var model in pq)
            {

                // Status starts at "1" and is only replaced on failure. Orders that are already
                // present keep "1".
                string ss1 = "1";//0 OTHER , 1 成功,2商品不存在，3单据已存在，4会员不存在,5仓库支出单失败,6商品数量为零
                
                try
                {
                    // issuc counts line-level failures for the current order.
                    int issuc = 0;//出错后，值不为0；
                    //检测是否已经导入了
                    db.AddInParam("Number", source + model.OrderID);
                    db.AddInParam("VchType", VchType);
                    // The duplicate check here reads DlyNdx.Number with VchType, not
                    // DlyndxOrder.UserDefined03. An order stored by the other path is therefore
                    // not treated as present.
                    DataTable dt1 = db.GetDataTable("select Number from DlyNdx where Number=@Number and VchType=@VchType");
                    if (dt1 == null || dt1.Rows.Count == 0)
                    {
                        bool isrb = false;//事务有没有回滚

                        // The transaction begins before the lookups, so they share the handle with
                        // the inserts.
                        db.BeginTransaction();
                        //开始导入
                        //处理订单头信息

                        String s1Period = ECSyncFactory.GetConfig().GetPeriod(db);

                        String s1Dtypeid = si.DtypeID;//业务员

                        String s1StyleId = si.StypeID;//部门

                        //客户编码
                        String s1BtypeId = "";

                        // The customer comes from the member code when a customer record matches
                        // it, and otherwise from the shop default BtypeID.
                        if (ValidationHelper.IsNullOrEmpty(model.MemberCode.ToString()))
                        {
                            s1BtypeId = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, model.MemberCode.ToString());
                            if (binfo == null)
                            {
                                s1BtypeId = si.BtypeID;
                            }
                            else
                            {
                                s1BtypeId = binfo.BtypeID;
                            }
                        }

                        //经手人
                        String s2Etypeid = "";
                        // The handler comes from the Employee code, with si.EtypeID as the
                        // fallback. It also fills inputno.
                        if (ValidationHelper.IsNullOrEmpty(model.Employee.ToString()))
                        {
                            s2Etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, model.Employee.ToString());
                            if (einfo == null)
                            {
                                s2Etypeid = si.EtypeID;
                            }
                            else
                            {
                                s2Etypeid = einfo.EtypeID;
                            }
                        }


                        //仓库编码
                        String s3Ktypeid = "";
                        // The warehouse comes from KUserCode, with si.KtypeID as the fallback. It
                        // is written to the header and to each line.
                        if (ValidationHelper.IsNullOrEmpty(model.KUserCode.ToString()))
                        {
                            s3Ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo einfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, model.KUserCode.ToString());
                            if (einfo == null)
                            {
                                s3Ktypeid = si.KtypeID;
                            }
                            else
                            {
                                s3Ktypeid = einfo.KtypeID;
                            }
                        }


                        // The header date is the order's CreateTime. Line rows use the same date.
                        db.AddInParam("Date", model.CreateTime.ToString("yyyy-MM-dd"));
                        // Number is source plus OrderID. The duplicate check, the read-back and
                        // UserDefined03 all use this same string.
                        db.AddInParam("Number", source + model.OrderID);
                        db.AddInParam("VchType", VchType);

                        //自定义信息，先合成起来
                        //自定义信息
                        string buyerMemo = "gallelia:";

                        //控制备注的；
                        if (si.orderno == "1") { buyerMemo = buyerMemo + "订单号：" + model.OrderID + " "; }
                        // The memo flags are the same as in ImportOrder, except that the payment
                        // method is not appended on this path.
                        if (si.shouhuoren == "1") { buyerMemo = buyerMemo + "收货人：" + model.AddName + " "; }
                        if (si.shouhuorenmobile == "1") { buyerMemo = buyerMemo + "手机：" + model.AddMobile + " "; }
                        if (si.shouhuorentel == "1") { buyerMemo = buyerMemo + "电话：" + model.AddTel + " "; }
                        if (si.shouhuorenaddress == "1") { buyerMemo = buyerMemo + "收货地址：" + model.AddAddr + " "; }
                        if (si.peisong == "1") { buyerMemo = buyerMemo + "配送方式：" + model.DlyName + model.DeliveryTime + " "; }
                        if (si.wuliufee == "1") { buyerMemo = buyerMemo + "物流配送费：" + model.DlyFee + " "; }
                        if (si.whichshop == "1") { buyerMemo = buyerMemo + "来源店铺：" + si.ShopName + " "; }
                        if (si.jingshouren == "1") { buyerMemo = buyerMemo + "经手人：" + model.Employee + " "; }
                        if (si.yundanhao == "1") { buyerMemo = buyerMemo + "运单号：" + model.TravelNo + " "; }


                        //备注:如果上面控制导致空，就使用以前的
                        if (ValidationHelper.IsNullOrEmpty(buyerMemo))
                        {
                            buyerMemo = "网店销售订货单:给【" + model.AddName + "】,【电话：" + model.AddMobile + " " + model.AddTel + "】,配送方式：" + model.DlyName + ",物流配送费：" + model.DlyFee;
                        }




                        // The assembled memo is limited to 250 characters by SubOrderCommentLength
                        // before it is stored as the summary.
                        db.AddInParam("Summary", SubOrderCommentLength(buyerMemo, 250));



                        db.AddInParam("btypeid", s1BtypeId);
                        db.AddInParam("etypeid", s2Etypeid);
                        db.AddInParam("ktypeid", s3Ktypeid);
                        // ktypeid2 is empty, and redword and RedOld are both "F".
                        db.AddInParam("ktypeid2","");
                        db.AddInParam("Period", s1Period);
                        db.AddInParam("inputno", s2Etypeid);
                        db.AddInParam("draft", 1);
                        db.AddInParam("redword", "F");
                        db.AddInParam("RedOld", "F");

                        // Total adds the discount and coupon amounts back onto FinalFee, while
                        // BillTotal keeps FinalFee. For example, 90 + 10 + 5 gives Total 105 and
                        // BillTotal 90.
                        db.AddInParam("Total", (model.FinalFee + model.PmtFee + model.CouponFaceValue));
                        // GatheringDate is the current day, not the order date.
                        db.AddInParam("GatheringDate", System.DateTime.Now.ToString("yyyy-MM-dd"));


                        db.AddInParam("Projectid", "00001");
                        db.AddInParam("ETypeID2","");
                        // SourceVchcode and SourceVchtype are 0, and ETypeID2 and BTypeID2 are
                        // empty.
                        db.AddInParam("SourceVchcode",   0);
                        db.AddInParam("SourceVchtype", 0);
                        db.AddInParam("BillTotal", model.FinalFee);

                        db.AddInParam("UserDefined01", model.DlyName);
                        db.AddInParam("UserDefined02", "");
                        // UserDefined03 holds the same source-plus-OrderID string as Number.
                        db.AddInParam("UserDefined03", source + model.OrderID);

                        db.AddInParam("AuditLeveal",   0);
                        db.AddInParam("BTypeID2", "");

                        // Acc is fixed at 1 on every header.
                        db.AddInParam("Acc", 1);

                        //增加结算户
                        db.AddInParam("settlebtypeid", s1BtypeId);

                        //增加优惠标志，用于财务判断
                        if ((model.PmtFee + model.CouponFaceValue) > 0)
                        {
                            
                           // When PmtFee plus CouponFaceValue is above zero, ifcheck gets this
                           // fixed code and DifAtype is "1". With 10 + 5 = 15 this branch applies.
                           db.AddInParam("ifcheck", "0000400006");
                           db.AddInParam("DifAtype", "1");

                        }
                        else
                        {                          

                           // A discount-plus-coupon sum of zero or less writes an empty ifcheck
                           // and DifAtype "0".
                           db.AddInParam("ifcheck", "");
                           db.AddInParam("DifAtype", "0");

                        }

                        string sql1 = @"INSERT INTO [DlyNdx] 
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
	                                                                 [projectid],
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
	                                                                 @projectid, @ETypeID2,
	                                                                 
	                                                                 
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

                        // A failed header insert sets status 5 and isrb, and no lines are written.
                        bool issuc1 = db.ExecSQL(sql1);
                        if (!issuc1) { isrb = true; ss1 = "5"; }
                        else
                        {

                            //获取单据的vchcode
                            String billNumberId = "";

                            db.AddInParam("Number", source + model.OrderID);
                            db.AddInParam("VchType", VchType);

                            // The Vchcode is read back from DlyNdx by number and type, taking the
                            // highest one if several headers match.
                            DataTable dt3 = db.GetDataTable("select top 1 Vchcode from DlyNdx where Number=@Number and VchType=@VchType order by Vchcode desc");
                            if (dt3 == null || dt3.Rows.Count == 0)
                            {
                                // Status 5 here can still be replaced below by "6" for no items or
                                // "2" for a counted line failure.
                                ss1 = "5";
                                isrb = true;
                            }
                            else
                            {
                                billNumberId = dt3.Rows[0]["Vchcode"].ToString();
                            }

                            //插入BackDLY数据
                            List<OrderItemInfo> list3 = model.OrderItems;
                            // An order with no items gets status 6 and is rolled back.
                            if (list3 == null || list3.Count == 0) { isrb = true; ss1 = "6"; }
                            else
                            {

                                // missingProductNos collects missing product codes separated by
                                // commas, for the single note recorded after the loop.
                                string missingProductNos = "";
                                string comment = "";

                                //纪录未成交的订单
                                foreach (var item1 in list3)
                                {
                                    //商品id
                                    String s1ptypeid = "";
                                    // The product is looked up by ProductNo on the same handle. A
                                    // null result marks it missing.
                                    ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item1.Goods.ProductNo);

                                    // A missing product increments issuc and adds its code to the
                                    // list. The loop continues to check the remaining items.
                                    if (pinfo == null)
                                    {
                                        //有一个商品不存在，也跳过该单据
                                        issuc++;
                                        missingProductNos += (missingProductNos.Trim().Length == 0 ? item1.Goods.ProductNo : "," + item1.Goods.ProductNo);
                                    }
                                    else
                                    {
                                        s1ptypeid = pinfo.ProductID.ToString();
                                        //开始导入
                                        db.AddInParam("vchcode", billNumberId);
                                        // The fixed atypeid and the resolved customer, handler and
                                        // warehouse ids are repeated on every line row.
                                        db.AddInParam("atypeid", "0000100001");
                                        db.AddInParam("btypeid", s1BtypeId);
                                        db.AddInParam("etypeid", s2Etypeid);
                                        db.AddInParam("ktypeid", s3Ktypeid);
                                        db.AddInParam("ptypeId", s1ptypeid);
                                        db.AddInParam("Qty", item1.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", item1.Price);
                                        db.AddInParam("Discounttotal", item1.Total);
                                        db.AddInParam("CostTotal", item1.Total);
                                        db.AddInParam("CostPrice", item1.Price);
                                        db.AddInParam("Blockno", "");
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("Price", item1.Price);
                                        db.AddInParam("total", item1.Total);


                                        decimal cj_TaxPrice = 0;

                                        decimal cj_TaxTotal = 0;

                                        decimal cj_Tax_Total = 0;

                                        // The rate is resolved from the item, then from the shop's
                                        // importordertax, then "0", as in the other imports.
                                        string model3223Tax = item1.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(model3223Tax) || model3223Tax == "0" || model3223Tax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                model3223Tax = "0";
                                            }
                                            else
                                            {
                                                model3223Tax = si.importordertax;
                                            }
                                        }

                                        if (ValidationHelper.IsNullOrEmpty(model3223Tax) || model3223Tax == "0" || model3223Tax == "0.00")
                                        {
                                            cj_TaxPrice = item1.Price;
                                            cj_TaxTotal = 0;
                                            // Without tax, TaxTotal is 0 and Tax_total equals the
                                            // item Total.
                                            cj_Tax_Total = item1.Total;
                                        }
                                        else
                                        {
                                            // For Price 10, Total 30 and rate "17", TaxPrice is
                                            // 11.7, TaxTotal is 5.1 and Tax_total is 35.1. A
                                            // non-numeric rate throws and gives status 5.
                                            cj_TaxPrice = item1.Price + (item1.Price * decimal.Parse(model3223Tax) / 100);
                                            cj_TaxTotal = (item1.Total * decimal.Parse(model3223Tax) / 100);
                                            cj_Tax_Total = item1.Total + (item1.Total * decimal.Parse(model3223Tax) / 100);
                                        }

                                        db.AddInParam("TaxPrice", cj_TaxPrice);
                                        db.AddInParam("TaxTotal", cj_TaxTotal);
                                        db.AddInParam("Tax_total", cj_Tax_Total);

                                        // The line comment comes from GetOrderitemsComment for the
                                        // item, rather than from the truncated ItemMemo used in
                                        // ImportOrder.
                                        comment = GetOrderitemsComment(item1);
                                        db.AddInParam("Comment", comment);
                                        // Lines are dated with the order's CreateTime.
                                        db.AddInParam("date", model.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("usedtype", 1);
                                        db.AddInParam("period", s1Period);
                                        //税率
                                        db.AddInParam("tax", model3223Tax);
                                        db.AddInParam("vchtype", VchType);
                                        db.AddInParam("Projectid", "00001");
                                        db.AddInParam("Costmode", 0);
                                        db.AddInParam("Redword", "F");
                                        db.AddInParam("unit", 1);
                                        string sql16 = @"insert into BakDly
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
                                                                Projectid,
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
                                                                @Projectid,
                                                                @Costmode,
                                                                @Redword,
                                                                @unit)";

                                        // Successful lines are not summed on this path, and no
                                        // total update follows, so the header keeps its fee-based
                                        // Total from above.
                                        bool issuc16 = db.ExecSQL(sql16);
                                        if (!issuc16) { issuc++; }
                                        else 
                                        {
                                            #region 记录单据主干明细

                                            //成功插入一条主干数据
                                            if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + model.OrderID, item1.Goods.GoodsID.ToString(), item1.Goods.ProductID.ToString(), si.AppKey))
                                            {

                                                // The tracking call above gets the handle, the order
                                                // number, goods and product ids, and AppKey. A false
                                                // result increments issuc and causes a rollback.
                                                if (!(issuc > 0)) { count++; }
                                            }
                                            else
                                            { issuc++; }

                                            #endregion
                                           
                                        }
                                    }

                                }

                                if (issuc > 0)
                                {
                                    // Any counted line failure gives status 2 and rolls back the
                                    // header and all lines. A single not-imported note follows
                                    // only when product codes were missing.
                                    ss1 = "2"; isrb = true;
                                    //服务器不要用这个，这是辅助程序用的 
                                    if (missingProductNos.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(model.OrderID, "", "", si.AppKey, "商品编码为：" + missingProductNos + "的商品在管家婆软件里不存在", model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"));

                                }
                            }
                        }

                        // The order is committed only when isrb stayed false, and its status then
                        // remains "1".
                        if (isrb) { db.RollbackTransaction(); } else { db.CommitTransaction(); }

                        msg1 = msg1 + model.OrderID + ",";
                    }
                    else
                    {
                        // An order already found in DlyNdx is not written again, and it keeps
                        // status 1.
                        msg1 = msg1 + model.OrderID + ",";
                    }

                }
                catch (Exception ee)
                {
                    // Only the exception message is logged. The order id is reported through its
                    // XML status.
                    var log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ee.Message);
                    log.WriteLog(LogType.Error);
                    // Exceptions are logged and reported as status 5. An open transaction is rolled back here.
                    db.RollbackTransaction();
                    ss1 = "5";
                }

                // Each order gets exactly one element here, in input order, whatever its outcome.
                sb1.AppendFormat(xmlorder, model.OrderID, ss1);
            }//循环结束

            //返回成功的订单


            return string.Format(xmlorders, sb1.ToString());


        }

        #endregion
    }
}
