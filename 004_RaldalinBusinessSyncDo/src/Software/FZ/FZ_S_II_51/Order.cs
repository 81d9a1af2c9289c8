/*
 * Imports web-shop records into the accounting database as vouchers. ImportWebUserChargeLog turns
 * prepaid top-up logs into receipt vouchers of type 4, with a header row in DlyNdx and one
 * prepaid-account row in Bakdly. ImportTuiHuodanOrder turns return orders into vouchers of type
 * 45. Each return has a DlyNdx header, then a Bakdly row and a BakDlyDetail row for every item,
 * and finally a header total. Each record gets its own transaction, and an existing voucher with
 * the same Number and VchType is treated as already imported. Both methods return the identifiers
 * of records that are imported or already present, so the caller can mark those as done.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_51
{
    /// <summary>
    /// Overrides two import hooks of Base.BaseOrder for this accounting variant. It holds no state
    /// of its own; all data passes through the IDataBase handle given to each method.
    /// </summary>
    public class Order : Base.BaseOrder
    {

        /// <summary>
        /// 转换预付款充值记录方法
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db is replaced by the connection from DatabaseContext.GetSoftDB, so callers
            // may omit it.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int count = 0;            
            // Collects UIDs as "uid," pieces. For example, after UIDs 3 and 5 it holds "3,5,".
            string strLog = "";//成功提交的RID
            string strVchtype = "4";
            // The same db handle is used for every record, so a transaction opened for one record
            // must be committed or rolled back before the next record starts.
            foreach (WebUserChargeLog so in li)
            {
                try
                {
                    int errorCount = 0;
                    // Builds the voucher number from the user, serial number and UID. For example,
                    // UserID 7, SerialNumber "A1" and UID 3 give "366ec_UC_7-A1_3". The same
                    // string is built again for the insert and the read-back, so all three places
                    // must stay identical or the existence check stops matching.
                    db.AddInParam("billcode", "366ec_UC_" + so.UserID.ToString()+"-"+so.SerialNumber+"_"+so.UID.ToString());//单据编号
                    db.AddInParam("BillType", strVchtype);//类型
                    // This existence check makes the import idempotent. A voucher with this Number
                    // and type 4 means the log was already imported, and it is then only reported
                    // as done.
                    DataTable dt = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    // A null table is treated the same as an empty one, so the record is imported.
                    if (dt == null || dt.Rows.Count == 0)//记录不存在
                    {
                        bool flag = false;
                        // The transaction starts before the customer lookup. Every path below must
                        // therefore end in a commit or a rollback, and the else branch at the end
                        // rolls back even though nothing was written.
                        db.BeginTransaction();
                        #region 定义变量
                        string btypeid = "";
                        bool ifbtype = false;

                        //如果存在用户名，取得客户编号
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(so.UserCode.ToString()))
                        {
                            ifbtype = false;
                        }
                        else
                        {                            
                            // Maps the web user code to an accounting customer (btype). The lookup
                            // runs on the same db, inside the open transaction.
                            BtypeInfo bti = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, so.UserCode.ToString());

                            if (bti == null)
                            {
                                ifbtype = false;
                            }
                            else
                            {
                                ifbtype = true;
                                btypeid = bti.BtypeID;
                            }
                        }
                        #endregion


                        // When no customer is found, nothing is written, the transaction is rolled
                        // back and the UID is not returned, so the record is sent again.
                        if (ifbtype)
                        {
                            // Only the period is read from configuration. Department, enterprise,
                            // employee and station IDs come from the ShopInfo passed in, so every
                            // voucher in one call carries the same shop settings.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeid = si.DtypeID;//部门ID 用来定义单据是哪个组的数据
                            string stypeid = si.StypeID;//业务ID 用来定义单据是哪个企业的数据
                            string etypeid = si.EtypeID;//职员ID
                            string ktypeid = si.KtypeID;//工作站ID
                            #region 新增收款单头
                            // The voucher date is the top-up's creation date, not the import date.
                            db.AddInParam("Date", so.Createtime.ToString("yyyy-MM-dd"));
                            // Must equal the billcode used in the existence check and in the
                            // read-back below.
                            db.AddInParam("Number", "366ec_UC_" + so.UserID.ToString() + "-" + so.SerialNumber + "_" + so.UID.ToString());//合并单据代码
                            db.AddInParam("VchType", strVchtype);//单据类型为收款单
                            // Summary is cut to 100 characters. A 120-character description keeps
                            // its first 100 characters, and a shorter one is stored unchanged.
                            db.AddInParam("Summary", so.Description.Length > 100 ? so.Description.Substring(0, 100) : so.Description);//备注
                            db.AddInParam("Comment", 0);//原币金额
                            db.AddInParam("btypeid", btypeid);//客户
                            db.AddInParam("etypeid", etypeid);//职员
                            db.AddInParam("ktypeid", ktypeid);//工作站
                            db.AddInParam("ktypeid2", "");//银行账户
                            db.AddInParam("ifcheck", "f");//审核状态
                            db.AddInParam("checke", "");//审核人
                            db.AddInParam("Period", period);//会计期间
                            db.AddInParam("inputno", etypeid);//录入人
                            db.AddInParam("draft", 1);//是否草稿 1是 0否
                            db.AddInParam("redword", "F");//是否是红冲单据
                            // BMoney becomes the header Total through the @nTotal placeholder. The
                            // bound name nTotal and the column Total differ on purpose.
                            db.AddInParam("nTotal", so.BMoney);//合计金额
                            db.AddInParam("redword", "F");//是否是红冲单据
                            db.AddInParam("PHID", "4");//流程表示 2是销售订单
                            db.AddInParam("Branchid", "0000100001");//多机构标识
                            db.AddInParam("Dtypeid", dtypeid);//部门ID 用来定义单据是哪个组的数据
                            // The header is inserted as a draft (draft 1, ifcheck 'f'). Its
                            // Vchcode is assigned by the database and is read back afterwards,
                            // because the insert does not return it.
                            string strSQL = @"INSERT INTO [DlyNdx] 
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
                            // ExecSQL reports failure as false rather than by throwing. A false
                            // result sets flag, and flag leads to the rollback further down.
                            bool beInsert = db.ExecSQL(strSQL);   //执行 返回是否成功
                            if (!beInsert)
                            {
                                flag = true;
                            }
                            else
                            {
                                //保存成功，取单据编码
                                string vchcode = "";
                                // The parameters are added again before this query, because the
                                // read-back needs billcode and BillType bound just as the
                                // existence check did.
                                db.AddInParam("billcode", "366ec_UC_" + so.UserID.ToString() + "-" + so.SerialNumber + "_" + so.UID.ToString());//单据编号
                                db.AddInParam("BillType", strVchtype);//类型
                                // Fetches the Vchcode that the database gave the header just
                                // inserted. This works because the Number is unique per log, as
                                // the existence check makes sure.
                                DataTable dt1 = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                                if (dt1 == null || dt1.Rows.Count == 0)//记录不存在
                                {
                                    flag = true;

                                }
                                else
                                {
                                    // vchcode links the Bakdly row below to the header. If the
                                    // read-back found nothing, vchcode stays empty and flag is
                                    // already set, so the whole transaction is rolled back even
                                    // though the Bakdly insert still runs.
                                    vchcode = dt1.Rows[0]["Vchcode"].ToString();

                                }
                                #region YD_GatheringSummary 保存收款单关联信息 如果是预存款充值

                                // Fixed account ID written as AtypeId, so every top-up is posted
                                // to this one prepaid account.
                                string gatypeId = "000010000300001";//对应预收款科目
                                db.AddInParam("BillNumberId", vchcode);//单据号
                                db.AddInParam("BillType", strVchtype);//单据类型
                                // This Comment is cut at 150 characters, while the header summary
                                // is cut at 100, so the two texts can differ for long
                                // descriptions.
                                db.AddInParam("Comment", so.Description.Length > 150 ? so.Description.Substring(0, 150) : so.Description);//摘要
                                db.AddInParam("gatypeId", gatypeId);//对应预存款科目
                                db.AddInParam("total", so.BMoney);//原币合计
                                db.AddInParam("btypeid", btypeid);//客户编码
                                db.AddInParam("etypeid", etypeid);//职员编码

                                // Unlike the header, this row is dated with the import day taken
                                // from the local clock, not with the top-up's creation time.
                                db.AddInParam("date", System.DateTime.Now.ToString("yyyy-MM-dd"));  //单据日期
                                db.AddInParam("usedtype", "1");//已核销部分   0:未核销   1:已核销   2:部分核销
                                db.AddInParam("Dtypeid", dtypeid);//部门ID 用来定义单据是哪个组的数据
                                db.AddInParam("Branchid", "0000100001");//多机构标识

                                // usedtype is written as the literal '1' in the VALUES list. The
                                // @usedtype value bound above does not reach the table.
                                string strSQL2 = @"insert into [Bakdly]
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
                                // A failed insert here only increments errorCount. The check below
                                // turns that into flag, so the whole voucher, header included, is
                                // rolled back.
                                bool be2 = db.ExecSQL(strSQL2);
                                if (!be2)
                                {
                                    errorCount++;
                                }
                                else
                                {

                                    if (errorCount <= 0)
                                    {
                                        count++;
                                    }
                                }



                                // errorCount is local to this record, so a failure never carries
                                // over to the next log in li.
                                if (errorCount > 0)
                                {
                                    flag = true;
                                }

                                #endregion

                            }

                            // flag is set by a failed header insert, a failed read-back or a
                            // failed Bakdly insert. Any one of them undoes both inserts.
                            if (flag)
                            {

                                db.RollbackTransaction();
                            }
                            else
                            {

                                db.CommitTransaction();
                                strLog += so.UID.ToString() + ",";
                            }
                            // The UID is added only when the record committed, so a failed
                            // write is left for the next run.
                        }
                        else
                        {
                            //此用户不存在
                            db.RollbackTransaction();
                        }
                        #endregion

                    }
                    else
                    {
                        // Existing vouchers are reported as done without any write, so repeated
                        // runs do not duplicate them.
                        strLog += so.UID.ToString() + ",";
                    }
                }
                catch (Exception ex)
                {

                    // The exception is rethrown after the rollback, which stops the loop. Later
                    // logs are not processed, and no UID string is returned for this call,
                    // including UIDs already committed.
                    db.RollbackTransaction();
                    throw ex;
                }
            }
            // The comma-joined UID list is passed through StringHelper.LostStr with "," before it
            // is returned.
            return Raldalin.Infrastructure.Utilities.StringHelper.LostStr(strLog, ",");
        }
        /// <summary>
        /// 导入退货单
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> lo, ShopInfo si)
        {
            // A null db is replaced by the connection from DatabaseContext.GetSoftDB.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int count = 0;
            string strLog = "";//成功提交的RID
            string strVchtype = "45";
            // The orders share one db handle, so each order's transaction ends before the next
            // order begins.
            foreach (OrderInfo so in lo)
            {
                // inTran is reset for every order. The catch block then rolls back only when this
                // order opened a transaction, not when the existence query itself failed.
                bool inTran = false;
                try
                {
                    int errorCount = 0;
                    // The voucher number is "366ecTH_" + OrderID + "_" + RID. For example, OrderID
                    // "A100" and RID 9 give "366ecTH_A100_9". It is rebuilt the same way for the
                    // insert, the read-back and the success record.
                    db.AddInParam("billcode", "366ecTH_" + so.OrderID + "_" + so.RID);//单据编号
                    db.AddInParam("BillType", strVchtype);//单据类型
                    // An existing type 45 voucher with this Number means the order was already
                    // imported. Its RID is then reported without any write.
                    DataTable dt = db.GetDataTable("select vchcode from Dlyndx where Number=@billcode and vchtype=@BillType");
                    if (dt == null || dt.Rows.Count == 0)//记录不存在
                    {
                        bool flag = false;
                        // inTran is set right after BeginTransaction, so an exception thrown
                        // anywhere below is rolled back in the catch.
                        db.BeginTransaction();
                        inTran = true;

                        #region 定义变量

                        //查询会计期间
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;//部门ID 用来定义单据是哪个组的数据
                        string stypeid = si.StypeID;//业务ID 用来定义单据是哪个企业的数据

                        //定义单据的默认客户
                        string btypeid = "";
                        // Customer resolution falls back to the shop's default BtypeID when
                        // MemberCode is empty or matches no customer. The return is always
                        // attached to some customer.
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(so.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {                            
                            BtypeInfo bti = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, so.MemberCode.ToString());

                            if (bti == null)
                            {

                                btypeid = si.BtypeID;
                            }
                            else
                            {

                                btypeid = bti.BtypeID;
                            }
                        }
                        //定义单据的经手人
                        string etypeid = "";
                        // The employee is resolved the same way: an unknown or empty Employee
                        // falls back to si.EtypeID. The result is also used as inputno, the
                        // operator.
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(so.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            
                            EmployeeInfo eli = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, so.Employee.ToString());

                            if (eli == null)
                            {

                                etypeid = si.EtypeID;
                            }
                            else
                            {

                                etypeid = eli.EtypeID;
                            }
                        }
                        //定义单据的默认仓库
                        string ktypeid = "";

                        // The warehouse falls back to si.KtypeID when KUserCode is empty or
                        // unknown.
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(so.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            
                            KtypeInfo kti = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, so.KUserCode.ToString());

                            if (kti == null)
                            {

                                ktypeid = si.KtypeID;
                            }
                            else
                            {

                                ktypeid = kti.KtypeID;
                            }
                        }
                        #endregion

                        #region 新增退货单头
                        db.AddInParam("BillCode", "366ecTH_" + so.OrderID + "_" + so.RID);
                        db.AddInParam("BillDate", so.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", strVchtype);
                        db.AddInParam("Explain", SubOrderCommentLength(so.BuyerMemo, 250));//备注

                        // Each shop flag equal to "1" appends one labelled field to Comment. For
                        // example, payname and orderno set to "1" give "366ec:付款方式：<PayName>
                        // 订单号：<OrderID> ". This text is not written to the header. It goes into
                        // every item line below.
                        string Comment = "366ec:";
                        if (si.payname == "1")
                        {
                            Comment += "付款方式：" + so.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            Comment += "订单号：" + so.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            Comment += "收货人：" + so.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            Comment += "手机：" + so.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            Comment += "电话：" + so.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            Comment += "收货地址：" + so.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            Comment += "配送方式：" + so.DlyName + so.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            Comment += "物流配送费：" + so.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            Comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            Comment += "经手人：" + so.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            Comment += "运单号：" + so.TravelNo + " ";
                        }
                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(Comment))
                        {
                            Comment = "网店销售退货单:给【" + so.AddName + "】,【电话：" + so.AddMobile + " " + so.AddTel + "】,配送方式：" + so.DlyName + ",物流配送费：" + so.DlyFee;
                        }
                        // The header Comment column receives 0. The text built above is stored
                        // only on the item rows.
                        db.AddInParam("Comment", 0);//原币金额
                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);

                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", "00001");//审核人初始化为管理员超级用户
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "F");//蓝色单据
                        db.AddInParam("DtypeId", dtypeid);//部门ID 用来定义单据是哪个组的数据

                        db.AddInParam("draft", "1");//是否草稿
                        db.AddInParam("TEL", so.DlyName);
                        db.AddInParam("PackWay", "");

                        // OrderId is bound as 0, and the header insert below does not use it.
                        db.AddInParam("OrderId", 0);//预订单与这边不是一对一关系了
                        db.AddInParam("waybillcode", so.TravelNo);
                        // totalmoney (FinalFee) is only the first value of the header Total. After
                        // all lines succeed, it is replaced by the sum of the line tax totals.
                        db.AddInParam("totalmoney", so.FinalFee);
                        db.AddInParam("totalqty", so.ItemsQty);
                        db.AddInParam("ifcheck", "0");
                        db.AddInParam("ptypeid", "");//工费
                        db.AddInParam("LimitTime", System.DateTime.Now.ToString("yyyy-MM-dd"));//审核时间
                        db.AddInParam("inputno", etypeid);//操作员
                        // Several values bound here, such as atypeid, TEL, waybillcode and
                        // ptypeid, are not referenced by the header INSERT below. Only the
                        // placeholders it names reach DlyNdx.
                        db.AddInParam("atypeid", "0000100001");//设置为默认的帐户 0000100001  现金
                        db.AddInParam("Qty", so.ItemsQty);
                        db.AddInParam("Branchid", "0000100001");//多机构标识    
                        db.AddInParam("Dtypeid", dtypeid);//部门ID 用来定义单据是哪个组的数据
                        // Inserts the return header as a draft with ifcheck '0'. Qty is the
                        // order's ItemsQty, and LimitTime is the import date.
                        string strSQL = @"INSERT INTO [DlyNdx] 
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
                        // ExecSQL returns false on failure. flag then skips all line processing
                        // and leads to the rollback.
                        bool beInsert = db.ExecSQL(strSQL);   //执行 返回是否成功
                        if (!beInsert)
                        {
                            flag = true;
                        }
                        else
                        {
                            //保存成功，取单据编码
                            string vchcode = "";
                            db.AddInParam("billcode", "366ecTH_" + so.OrderID + "_" + so.RID);//单据编号
                            db.AddInParam("BillType", strVchtype);//单据类型
                            // Reads back the Vchcode the database assigned, aliased as
                            // billNumberId, so the item rows can point at this header.
                            DataTable dt1 = db.GetDataTable("select top 1 vchcode as billNumberId from Dlyndx where Number=@billcode and vchtype=@BillType order by vchcode desc");
                            if (dt1 == null || dt1.Rows.Count == 0)
                            {
                                flag = true;
                            }
                            else
                            {
                                vchcode = dt1.Rows[0]["billNumberId"].ToString();

                            }

                            #region 新增退货单明细
                            List<OrderItemInfo> li = so.OrderItems;
                            // An order with no item lines is rolled back, and its RID is not
                            // returned.
                            if (li == null || li.Count <= 0)
                            {
                                flag = true;
                            }
                            else
                            {
                                // totalCount adds up the taxTotal of each line that is written in
                                // full. It becomes the header total only when no line failed.
                                decimal totalCount = 0;//得到本单总额
                                foreach (OrderItemInfo lis in li)
                                {
                                    //ptypeid 货品编码
                                    //dlyorder 网店标示Id 
                                    //qty数量
                                    //total 退货成交金额
                                    //comment 业务备注
                                    //tax 税率
                                    //tax_total 退货含税总计
                                    //===以下单据级别运算
                                    //colorid  颜色ID
                                    //sizeid 尺寸ID
                                    //discounttotal  折后金额 退货单不计运算 
                                    //bargaintotal 还价的折后金额 退货单不计运算 
                                    //salemoney 折后售价 退货单不计运算 
                                    string ptypeid = "";
                                    string colorid = "1";//颜色
                                    string sizeid = "1";//尺寸
                                    ProductInfo pi = null;

                                    // ProductNo is split on '~'. The first part is the product
                                    // code, the second the colour and the third the size. For
                                    // example, "P001~Red~XL" gives P001, Red and XL.
                                    string[] productDetail = lis.Goods.ProductNo.Split('~');
                                    // A product code with no '~' is looked up whole, and
                                    // productDetail then has length 1, so the default colour and
                                    // size are used.
                                    pi = ECSyncFactory.GetProduct().GetProductInfo(db, lis.Goods.ProductNo.Split('~')[0]);
                                    // A missing product marks the order as failed, through
                                    // errorCount, and writes a not-found entry with
                                    // InsertIntoNotSucOrders. That call receives no db argument,
                                    // unlike InsertIntoSucTuiHuoOrders below.
                                    if (pi == null)
                                    {
                                        errorCount++;


                                        /*添加未成功数据库*/
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(so.OrderID,
                                            lis.Goods.GoodsID.ToString(), lis.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + lis.Goods.ProductNo + "的商品在管家婆软件里不存在", so.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        string Props = lis.Goods.Props;

                                        // A null Props is split as an empty string and takes the
                                        // default colour and size below.
                                        string[] PropsDetails = (Props ?? "").Split(';');
                                        // Colour and size are resolved only when Props is
                                        // non-empty and ProductNo has at least three '~' parts.
                                        // This also guards the use of productDetail[1] and
                                        // productDetail[2] below.
                                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(Props) || productDetail.Length < 3)
                                        {
                                            colorid = "1";
                                            sizeid = "1";
                                        }
                                        else
                                        {
                                            //资料标识
                                            string CSPZ = pi.CSPZ;
                                            //多尺码多颜色
                                            switch (CSPZ)
                                            {
                                                // CSPZ sets which attributes the product carries:
                                                // "0" both colour and size, "1" colour only, "2"
                                                // size only, and "3" or any other value neither. An
                                                // attribute that is not carried stays "1".
                                                case "0":
                                                    colorid = this.GetColorID(db, productDetail[1].ToString());
                                                    sizeid = this.GetSizeID(db, productDetail[2].ToString());
                                                    break;
                                                case "1":
                                                    colorid = this.GetColorID(db, productDetail[1].ToString());
                                                    sizeid = "1";
                                                    break;
                                                case "2":
                                                    colorid = "1";
                                                    sizeid = this.GetSizeID(db, productDetail[2].ToString());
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




                                        // The accounting product ID comes from the looked-up
                                        // product, not from the web goods IDs.
                                        ptypeid = pi.ProductID.ToString();

                                        #region 先插入单据明细头表

                                        // vchcode is the header ID read back above. If that
                                        // read-back failed, it is empty and flag already forces
                                        // the rollback.
                                        db.AddInParam("billNumberID", vchcode);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("date", System.DateTime.Now.ToString("yyyy-MM-dd"));



                                        db.AddInParam("qty", lis.Qty);
                                        db.AddInParam("SalePrice", lis.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", lis.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);

                                        db.AddInParam("total", lis.Total);

                                        decimal tax_price = 0;
                                        decimal taxTotal = 0;


                                        //设置税率
                                        string tax = lis.Tax;
                                        // When a line has no tax rate, or "0" or "0.00", the
                                        // shop's importordertax is used if it is set and not "0".
                                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            if (si.importordertax == "0" || Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                tax = "0";
                                            }
                                            else
                                            {
                                                tax = si.importordertax;
                                            }
                                        }


                                        // The rate is a percentage. For example, Price 100 with
                                        // tax "13" gives TaxPrice 113, and Total 200 gives
                                        // TaxTotal 226. With no rate, both equal the untaxed
                                        // values.
                                        if (Raldalin.Infrastructure.Utilities.ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            tax_price = lis.Price;
                                            taxTotal = lis.Total;
                                        }
                                        else
                                        {
                                            // decimal.Parse throws on a rate that is not a number.
                                            // The catch then rolls back and logs the whole order.
                                            tax_price = lis.Price + lis.Price * decimal.Parse(tax) / 100;
                                            taxTotal = lis.Total + lis.Total * decimal.Parse(tax) / 100;
                                        }
                                        db.AddInParam("TaxPrice", tax_price);
                                        db.AddInParam("TaxTotal", taxTotal);
                                        // Comment is bound here cut to 250 characters, and again
                                        // as "comment" uncut a few lines later. The INSERT below
                                        // references @comment.
                                        db.AddInParam("Comment", SubOrderCommentLength(Comment, 250));//备注
                                        db.AddInParam("Tax", tax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("btypeid", btypeid);
                                        db.AddInParam("VchType", strVchtype);
                                        db.AddInParam("comment", Comment);//备注
                                        db.AddInParam("tax_total", taxTotal);
                                        db.AddInParam("discounttotal", lis.Total);//按开网店销售的价格核算
                                        db.AddInParam("colorid", colorid);
                                        db.AddInParam("sizeid", sizeid);
                                        db.AddInParam("bargaintotal", lis.Total);//按开网店销售的价格核算
                                        db.AddInParam("salemoney", lis.Total);//按开网店销售的价格核算

                                        // Inserts the item's main row under the header's vchcode,
                                        // with the fixed account '0000100001' and usedtype '1'.
                                        // The database assigns its dlyorder, which is read back
                                        // next.
                                        string strSQL2 = @"insert into bakdly(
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
                                        // A failed line insert increments errorCount and skips the
                                        // detail insert for this line. The other lines are still
                                        // tried.
                                        bool be2 = db.ExecSQL(strSQL2);

                                        if (!be2)
                                        {
                                            errorCount++;

                                        }
                                        else
                                        {

                                            //插入表头 插入成功进行插入明细表 表头没插入成功就不插入明细
                                            //获取明细id

                                            string dlyorder = "";


                                            // These are bound for the dlyorder read-back, which is
                                            // keyed by the header vchcode and the voucher type.
                                            db.AddInParam("vchcode", vchcode);
                                            db.AddInParam("vchtype", strVchtype);
                                            // Reads back the dlyorder of the line just inserted so
                                            // the detail row can reference it. Ordering by dlyorder
                                            // picks the line inserted last.
                                            DataTable dt2 = db.GetDataTable("select top 1 dlyorder from bakdly where vchcode=@vchcode and vchtype=@vchtype order by dlyorder desc");
                                            if (dt2 == null || dt2.Rows.Count == 0)
                                            {

                                                flag = true;
                                            }
                                            else
                                            {

                                                dlyorder = dt2.Rows[0]["dlyorder"].ToString();
                                            }
                                            // If the dlyorder read-back failed, dlyorder is empty
                                            // and flag is already set. The detail insert still
                                            // runs, but the order ends in a rollback.
                                            db.AddInParam("dlyorder", dlyorder);
                                            db.AddInParam("qty", lis.Qty);
                                            db.AddInParam("total", lis.Total);
                                            db.AddInParam("tax_total", taxTotal);
                                            db.AddInParam("discounttotal", lis.Total);//按开网店销售的价格核算
                                            db.AddInParam("colorid", colorid);
                                            db.AddInParam("sizeid", sizeid);
                                            db.AddInParam("bargaintotal", lis.Total);//按开网店销售的价格核算
                                            db.AddInParam("salemoney", lis.Total);//按开网店销售的价格核算
                                            // Writes the colour, size and amounts of the line into
                                            // BakDlyDetail, keyed by the dlyorder of the Bakdly
                                            // row just inserted. The discount and sale amounts are
                                            // all the web line Total.
                                            string strSQL1 = @"insert into bakdlydetail(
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
                                            bool be3 = db.ExecSQL(strSQL1);

                                            if (!be3)
                                            {
                                                errorCount++;

                                            }
                                            else
                                            {


                                                // Only lines whose detail row was written add to the
                                                // total. For example, lines with tax totals 113 and
                                                // 56.5 give 169.5.
                                                totalCount += taxTotal;



                                                /*添加成功数据库*/
                                                bool b = new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "366ecTH_" + so.OrderID + "_" + so.RID,
                                             lis.Goods.GoodsID.ToString(), lis.Goods.ProductID.ToString(), si.AppKey,so.RID);

                                                // A failed success record counts as an error, so the
                                                // whole order, with every line already written, is
                                                // rolled back.
                                                if (b)
                                                {
                                                    if (errorCount <= 0)
                                                    {
                                                        count++;




                                                    }
                                                }
                                                else
                                                {

                                                    errorCount++;
                                                }
                                            }
                                        #endregion

                                        }
                                    }
                                }


                                // errorCount is counted over all lines of this order. One failing
                                // line, whether the product is missing or an insert failed, undoes
                                // the whole order.
                                if (errorCount > 0)
                                {
                                    flag = true;
                                }
                                else
                                {
                                    #region 计算单据合计
                                    // Replaces the header Total (FinalFee) with the sum of the
                                    // line tax totals. The result of this update is not checked.
                                    db.AddInParam("_alltotal", totalCount);
                                    db.AddInParam("billNumberId", vchcode);
                                    db.ExecSQL("update DlyNdx set total=@_alltotal where vchcode=@billNumberId");

                                    #endregion
                                }
                            #endregion
                            }
                        }
                        // flag covers a header insert failure, a failed read-back, an order with
                        // no lines, a failed line and a failed dlyorder read-back.
                        if (flag)
                        {

                            db.RollbackTransaction();
                        }
                        else
                        {

                            db.CommitTransaction();
                            // The RID is added only after a commit, so rolled-back orders are
                            // sent again.
                            strLog += so.RID + ",";
                        }
                        #endregion

                    }
                    else
                    {

                        //数据已存在
                        strLog += so.RID + ",";
                    }

                }
                catch (Exception ex)
                {
                    // Errors are logged with only the exception message, and the loop goes on to
                    // the next order. The failed RID is left out of the result, so it can be sent
                    // again.
                    if (inTran) db.RollbackTransaction();
                    ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }
            // The comma-joined RID list is passed through StringHelper.LostStr with "," before it
            // is returned.
            return Raldalin.Infrastructure.Utilities.StringHelper.LostStr(strLog, ",");
        }
    }
}
