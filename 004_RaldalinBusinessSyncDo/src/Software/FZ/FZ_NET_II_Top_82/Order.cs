/*
 * Moves money records between the shop and the ERP bill tables, overriding two members of the
 * FZ_NET_II_Top_81 Order. ImportWebUserPrestoreMoney handles shop balance changes one at a time.
 * For each, it refuses bill numbers that already exist, resolves the customer and account through
 * the factory's Config, and writes a MoneyBill header and a MoneyBillA line in one transaction. It
 * then logs the outcome to EcShopUserBalanceMoney and returns a per-entry XML status.
 * GetERPPrestoreMoney reads confirmed ERP deposit and sale bills that are not yet recorded as done
 * and returns them as PrestoreMoney objects. The 366ec_ prefix on imported bill numbers links the
 * two: the import writes it and the read excludes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model.Orders;
using Raldalin.Models.Model;
using System.Data;
using Raldalin.Infrastructure.Utilities;
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_82
{
    /// <summary>
    /// Adds the two overrides below; the Top_83 Order inherits this class unchanged.
    /// </summary>
    public class Order : FZ_NET_II_Top_81.Order
    {
        /// <summary>
        /// 更新商城预存款交易记录
        /// 插入预存款单、预存款单子表也用同一个订单号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportWebUserPrestoreMoney(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            if (null == db)
                db = DatabaseContext.GetSoftDB();
            //XML
            string mainResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><UserPrestoreMoney>{0}</UserPrestoreMoney>";
            // There is one UIDs node per entry that finishes without an exception; Status is '1'
            // on success and '2' on failure.
            string xml = @"<UIDs><UID>{0}</UID><Status>{1}</Status><FailureReasons>{2}</FailureReasons></UIDs>";
            //初始化预存款
            string vchType = "4";
            //错误节点:时间，账户，客户
            StringBuilder sb = new StringBuilder();
            // Each entry runs in its own try block, so an exception in one entry leaves the rest
            // of the list running.
            foreach (WebUserChargeLog model in li)
            {
                // Records whether a transaction is open, so the catch block rolls back only when
                // one is.
                bool inTransaction = false;
                try
                {
                    //用来验证预存款主表和子表插入结果
                    int checkMoneyBill = 0;
                    //用来验证预存款主表和子表执行结果
                    string failureReasons = "";
                    // In this method a true isSuccess marks a failure; it drives the rollback, the
                    // logged IsSuccess value and the XML Status.
                    bool isSuccess = false;
                    //预存款单单号
                    string vchCode = "";

                    //账户编号
                    string _atypeId = "";
                    //线下往来单位编号
                    string _btypeId = "";
                    // The bill number is 366ec_YSK_ plus the shop UID, so UID 1024 gives
                    // 366ec_YSK_1024. An existing MoneyBill with that number and vchType 4 stops
                    // the entry before any bill is written, and the entry is reported as failed.
                    db.AddInParam("Number", "366ec_YSK_" + model.UID.ToString());
                    db.AddInParam("vchType", vchType);
                    DataTable dtRepeat = db.GetDataTable("select vchCode from MoneyBill where Number=@Number and vchType=@vchType");
                    if (null == dtRepeat || dtRepeat.Rows.Count == 0)
                    {

                        //验证往来单位
                        bool hasBtype = false;
                        // An empty UserCode counts as a missing customer, without a database
                        // lookup.
                        if (ValidationHelper.IsNullOrEmpty(model.UserCode.ToString()))
                        {
                            //往来单位信息不存在
                            hasBtype = false;
                        }
                        else
                        {
                            // The customer's BtypeID is written into both the header and the line.
                            BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, model.UserCode.ToString());
                            if (null == btype)
                            {
                                //往来单位信息不存在
                                hasBtype = false;
                            }
                            else
                            {
                                //往来单位信息存在
                                hasBtype = true;
                                _btypeId = btype.BtypeID;
                            }
                        }
                        //验证账户
                        bool hasAtype = false;
                        // An empty PayTypeNumber is the only case that leaves hasAtype false.
                        if (ValidationHelper.IsNullOrEmpty(model.PayTypeNumber.ToString()))
                        {
                            //商城的支付方式没有同步到管家婆的账户!
                            hasAtype = false;
                        }
                        else
                        {
                            // Uses the factory's Config to map the shop payment method. A null
                            // result does not fail the entry; it proceeds with the fixed default
                            // account below.
                            WebUserChargeLog atype = ECSyncFactory.GetConfig().GetAtypeInfoByPayTypeNumber(db, model.PayTypeNumber);
                            if (null == atype)
                            {
                                //商城的支付方式没有同步到管家婆的账户!
                                hasAtype = true;
                                _atypeId = "000010000300001";
                            }
                            else
                            {
                                //账户信息存在
                                hasAtype = true;
                                _atypeId = atype.PayTypeNumber;
                            }
                        }
                        //上面1、2步
                        if (hasAtype)
                        {
                            if (hasBtype)
                            {
                                //开启预存款子表和主表的事务操作
                                db.BeginTransaction();
                                inTransaction = true;
                                // The period comes from the factory's Config, while the branch and
                                // employee come from the shop settings.
                                string period = ECSyncFactory.GetConfig().GetPeriod(db);
                                string departId = si.DtypeID;
                                string branchId = si.StypeID;
                                string etypeId = si.EtypeID;

                                #region 插入预存款主表

                                db.AddInParam("BillType", 6);//定义预存款的类型
                                db.AddInParam("vchType", 4);
                                db.AddInParam("Draft", 1);
                                db.AddInParam("Redold", "F");
                                db.AddInParam("Date", model.Createtime.ToString("yyyy-MM-dd"));//单据日期
                                db.AddInParam("Number", "366ec_YSK_" + model.UID.ToString());//单据号码
                                // The header Vchcode is taken from UID, so UID must parse as an
                                // int or the exception skips this entry; the open transaction is
                                // rolled back in that case.
                                db.AddInParam("Vchcode", int.Parse(model.UID));
                                db.AddInParam("BtypeId", _btypeId);//往来单位编号
                                db.AddInParam("BranchId", branchId);//门店
                                db.AddInParam("EtypeId", etypeId);//业务员
                                db.AddInParam("IfCheck", '0');//0是未审核  1是审核
                                db.AddInParam("Period", period);//会计结算期
                                db.AddInParam("RedWord", "F");
                                db.AddInParam("InputNo", "00000");
                                db.AddInParam("Qty", 0);
                                // Header Total and line Total both carry the shop amount BMoney,
                                // so the two rows agree.
                                db.AddInParam("Total", model.BMoney);//总金额
                                db.AddInParam("Preferential", 0);
                                db.AddInParam("AtypeTotal", 0);
                                db.AddInParam("BackMoney", 0);
                                db.AddInParam("Flag", 0);
                                db.AddInParam("YSYFTotal", 0);//YSYFTotal
                                db.AddInParam("ForeignVchcode", 0);//订单类型标记
                                db.AddInParam("AccountTime", DateTime.Now);
                                db.AddInParam("SiteId", 0);
                                db.AddInParam("RetailBackFlag", 0);
                                // Summary keeps at most the first 200 characters, so a
                                // 250-character description keeps characters 0 to 199.
                                db.AddInParam("Summary", model.Description.Length > 200 ? model.Description.Substring(0, 200) : model.Description);//摘要
                                db.AddInParam("PHID", 5);//5--商城
                                db.AddInParam("checkdate", DateTime.Now);
                                db.AddInParam("CreateDate", DateTime.Now);
                                db.AddInParam("SkipFlag", 0);

                                string sql_1 = @"INSERT INTO [MoneyBill] 
                                                          (BillType,vchType,Draft,Redold,Date,Number,BtypeId,BranchId,EtypeId,IfCheck,
                                                           Period,RedWord,InputNo,Qty,Total,Preferential,AtypeTotal,BackMoney,Flag,YSYFTotal,
                                                           ForeignVchcode,AccountTime,SiteId,RetailBackFlag,Summary,PHID,checkdate,CreateDate,
                                                           SkipFlag,Vchcode)
                                                    VALUES(@BillType,@vchType,@Draft,@Redold,@Date,@Number,@BtypeId,@BranchId,@EtypeId,@IfCheck,
                                                           @Period,@RedWord,@InputNo,@Qty,@Total,@Preferential,@AtypeTotal,@BackMoney,@Flag,@YSYFTotal,
                                                           @ForeignVchcode,@AccountTime,@SiteId,@RetailBackFlag,@Summary,@PHID,@checkdate,@CreateDate,
                                                           @SkipFlag,@Vchcode)";
                                // A false result sets the failure flag and skips the line insert;
                                // the transaction is then rolled back below.
                                bool mainResultOne = db.ExecSQL(sql_1);

                                if (!mainResultOne)
                                {
                                    isSuccess = true;
                                    failureReasons = "插入预存款主表出错!请联系系统管理员!";
                                }
                                else
                                {
                                    #endregion

                                    #region 插入预存款子表

                                    string vchcode_2 = "";
                                    // Reads back the header's vchCode by bill number inside the
                                    // same transaction, so the line links to the row just
                                    // inserted.
                                    db.AddInParam("Number", "366ec_YSK_" + model.UID.ToString());
                                    db.AddInParam("vchType", vchType);
                                    DataTable dtVer = db.GetDataTable("select vchCode from MoneyBill where Number=@Number and vchType=@vchType");
                                    // If the header cannot be read back, the failure flag is set
                                    // and vchcode_2 stays empty. The line insert still runs, but
                                    // the whole transaction is rolled back afterwards.
                                    if (null == dtVer || dtVer.Rows.Count == 0)
                                    {
                                        isSuccess = true;
                                        failureReasons = "插入预存款子表出错!请联系系统管理员!";
                                    }
                                    else
                                    {
                                        vchcode_2 = dtVer.Rows[0]["vchCode"].ToString();
                                    }
                                    db.AddInParam("BillType", 6);
                                    db.AddInParam("vchType", 4);
                                    db.AddInParam("VchCode", vchcode_2);       //账户流水号(由主表带过来)
                                    db.AddInParam("Draft", 1);                 //1:草稿，2:确认单据
                                    db.AddInParam("AtypeId", _atypeId);        //账户编码
                                    db.AddInParam("BtypeId", _btypeId);        //往来单位编码
                                    db.AddInParam("BranchId", branchId);       //门店
                                    db.AddInParam("EtypeId", etypeId);         //员工
                                    db.AddInParam("Total", model.BMoney);      //账户金额
                                    db.AddInParam("Date", model.Createtime.ToString("yyyy-MM-dd"));       //单据日期
                                    db.AddInParam("Period", period);           //会计结算期
                                    db.AddInParam("UsedType", "1");            //单据类型:1销售单; 2销售退货单
                                    db.AddInParam("RedOld", "F");
                                    db.AddInParam("RedWord", "F");

                                    bool mainCnResultTwo = db.ExecSQL(@"insert into MoneyBillA(
                                                               BillType,vchType,VchCode,Draft,AtypeId,BtypeId,BranchId,EtypeId,Total,Date,Period,UsedType,
                                                               RedOld,RedWord
                                                                )
                                                                values(
                                                              @BillType,@vchType,@VchCode,@Draft,@AtypeId,@BtypeId,@BranchId,@EtypeId,@Total,@Date,@Period,@UsedType,
                                                              @RedOld,@RedWord
                                                                )");

                                    //检查预存款主表和子表插入结果
                                    if (!mainCnResultTwo)
                                    {
                                        // Counts failed line inserts; one failure is enough to
                                        // mark the entry failed.
                                        checkMoneyBill++;
                                    }
                                    if (checkMoneyBill > 0)
                                    {
                                        isSuccess = true;
                                        failureReasons = "插入预存款主表出错!请联系系统管理员!";
                                    }

                                    #endregion
                                }



                                //事务操作验证
                                if (isSuccess)
                                {
                                    // Any failure inside the transaction undoes both inserts and
                                    // replaces the specific reason with a general one.
                                    db.RollbackTransaction();
                                    inTransaction = false;
                                    isSuccess = true;
                                    failureReasons = "插入预存款出错!请联系系统管理员!";
                                }
                                else
                                {
                                    // Commits header and line together and clears the reason, so
                                    // the log and the XML report success.
                                    db.CommitTransaction();
                                    inTransaction = false;
                                    isSuccess = false;
                                    failureReasons = "";
                                }
                            }
                            else
                            {
                                // A missing customer fails the entry without opening a
                                // transaction.
                                failureReasons = "往来单位不存在,请核对往来单位编号!";
                                isSuccess = true;
                            }
                        }
                        else
                        {
                            // This branch is reached only when PayTypeNumber is empty.
                            failureReasons = "账户不存在,请核对账户编号!";
                            isSuccess = true;
                        }
                    }
                    else
                    {
                        failureReasons = "该预存款变动单在管家婆软件已存在!请联系系统管理员核对数据!";
                        isSuccess = true;
                    }
                    // Every entry that gets this far, imported or refused, gets one
                    // EcShopUserBalanceMoney row. It is written outside the transaction, so it
                    // stays after a rollback.
                    db.AddInParam("BtypeID", model.BtypeID.ToString());
                    db.AddInParam("UserCode", model.UserCode.ToString());
                    db.AddInParam("UserName", model.UserName.ToString());
                    db.AddInParam("UserType", model.UserType.ToString());
                    // BalanceNumber stores the shop UID, the same value used in the bill number.
                    db.AddInParam("BalanceNumber", model.UID.ToString());
                    db.AddInParam("Type", "0");//积分明细类型0充值,1提现
                    db.AddInParam("Description", model.Description.ToString());
                    db.AddInParam("Comment", "商城导入管家婆预存款单");
                    db.AddInParam("Money", model.BMoney);
                    db.AddInParam("CreateTime", model.Createtime);
                    // The logged IsSuccess is the inverse of the flag: '1' for an imported entry
                    // and '0' for a failed one, so a duplicate bill logs '0'.
                    db.AddInParam("IsSuccess", isSuccess == true ? "0" : "1");
                    db.AddInParam("FailureReasons", failureReasons);
                    db.AddInParam("StypeID", si.StypeID);
                    // _atypeId is still empty when the entry stopped before the account lookup,
                    // for example on a duplicate bill or an empty PayTypeNumber.
                    db.AddInParam("AtypeId", _atypeId);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    bool b = db.ExecSQL(@"insert into EcShopUserBalanceMoney(
                                                                Btype,
                                                                UserCode,
                                                                UserName,
                                                                UserType,
                                                                BalanceNumber,
                                                                Type,
                                                                Description,
                                                                Comment,
                                                                Money,
                                                                CreateTime,
                                                                IsSuccess,
                                                                FailureReasons,
                                                                StypeID,
                                                                AtypeId,
                                                                UpdateTime
                                                                )
                                                                values(
                                                                @BtypeID,
                                                                @UserCode,
                                                                @UserName,
                                                                @UserType,
                                                                @BalanceNumber,
                                                                @Type,
                                                                @Description,
                                                                @Comment,
                                                                @Money,
                                                                @CreateTime,
                                                                @IsSuccess,
                                                                @FailureReasons,
                                                                @StypeID,
                                                                @AtypeId,
                                                                @UpdateTime
                                                                )");
                    // Status is '2' for failure and '1' for success, and it is appended only after
                    // the log row is written.
                    string flag = isSuccess == true ? "2" : "1";
                    sb.AppendFormat(xml, model.UID, flag, failureReasons);
                }
                catch (Exception exp)
                {
                    // An exception leaves this entry out of the XML, because nothing has been
                    // appended for it yet; the message is logged instead.
                    var logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(exp.Message);
                    logger.WriteLog(LogType.Error);
                    // inTransaction is already false after a commit or rollback, so an error in
                    // the log insert never rolls back a committed bill.
                    if (inTransaction)
                        db.RollbackTransaction();
                }
            }
            // Wraps all entry nodes in one UserPrestoreMoney document; an empty list gives an
            // empty root element.
            return string.Format(mainResult, sb.ToString());
        }
        /// <summary>
        /// 登录OA查看退货单（查询待退货单>0！），执行红冲退款操作；
        /// 现因需要红冲！不能为待退货单>0，需红冲，故改写SQL
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<PrestoreMoney> GetERPPrestoreMoney(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the soft database from DatabaseContext.
            if (null == db)
                db = DatabaseContext.GetSoftDB();
            // Two halves joined by UNION ALL, each limited to 20 rows. The first takes confirmed
            // (Draft 2) MoneyBill/MoneyBillA lines with VchType 4, UsedType 1 and PHID 5, with
            // DlyOrder as text for the ID. The second takes confirmed sale bills of VchType 11
            // paid through one fixed ATypeID, with the bill number for the ID. Both skip numbers
            // matching 366ec_% (in LIKE, _ matches any one character), IDs with a type 1
            // EcShopUserBalanceMoney row whose IsSuccess is not 0, and bills created before a
            // fixed cutoff. EcsPayID and EcsPayName default to 99999 and 'ERP其他类' when
            // EcShopPayChange has no match.
            string sql = @"SELECT
    top 20
  convert(varchar,b.DlyOrder) as ID,
	b.BtypeID,
	a.Number as BillCode,
	a.CreateDate as checkTime,
	b.total,
	b.BranchId as StypeID,
  isnull((select EcsPayID from EcShopPayChange where ErpPayCode=(select UserCode from atype where typeid=b.atypeid and BranchId=b.BranchId)),99999) as EcsPayID,
  isnull((select EcsPayName from EcShopPayChange where ErpPayCode=(select UserCode from atype where typeid=b.atypeid and BranchId=b.BranchId)),'ERP其他类') as EcsPayName 
FROM
	MoneyBill A JOIN MoneyBillA B ON A.Vchcode=B.VchCode
WHERE
	B.VchType = '4'
AND B.Draft='2'
and b.UsedType='1'
and PHID='5'
AND convert(varchar,b.DlyOrder) NOT IN (
	SELECT
		BalanceNumber
	FROM
		EcShopUserBalanceMoney
	WHERE
		type = '1'
	AND IsSuccess <> 0
)
and a.Number not LIKE '366ec_%'
and a.CreateDate>'2016-06-21'
UNION ALL
SELECT
top 20
	a.Number as ID,
	b.BtypeID,
	a.Number as BillCode,
	a.CreateDate as checkTime,
	b.Total as total,
	b.BranchId as StypeID,
 isnull((select EcsPayID from EcShopPayChange where ErpPayCode=(select UserCode from atype where typeid=b.atypeid and BranchId=b.BranchId)),99999) as EcsPayID,
 isnull((select EcsPayName from EcShopPayChange where ErpPayCode=(select UserCode from atype where typeid=b.atypeid and BranchId=b.BranchId)),'ERP其他类') as EcsPayName 
FROM
	SaleBill a
LEFT JOIN SaleBillA b ON a.VchCode = b.VchCode
WHERE
	a.Number NOT LIKE '366ec_%'
AND b.ATypeID = '0000200888'
and b.VchType = '11'
AND a.Draft = '2'
AND a.Number NOT IN (
	SELECT
		BalanceNumber
	FROM
		EcShopUserBalanceMoney
	WHERE
		type = '1'
	AND IsSuccess <> 0
)
and a.CreateDate>'2016-06-21'
ORDER BY a.CreateDate
";
            DataTable dt = db.GetDataTable(sql);
            List<PrestoreMoney> listMoney = new List<PrestoreMoney>();
            // Only the null check can fail, since a row count is never negative; an empty table
            // gives an empty list.
            if (dt != null && dt.Rows.Count >= 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // checkTime and total pass through ConvertHelper; every other column is copied
                    // as text.
                    PrestoreMoney moneyInfo = new PrestoreMoney
                    {
                        ID = dt.Rows[i]["ID"].ToString(),
                        BtypeID = dt.Rows[i]["BtypeID"].ToString(),
                        BillCode = dt.Rows[i]["BillCode"].ToString(),
                        checkTime = ConvertHelper.ToDateTime(dt.Rows[i]["checkTime"].ToString()),
                        total = ConvertHelper.ToDecimal(dt.Rows[i]["total"].ToString()),
                        StypeID = dt.Rows[i]["StypeID"].ToString(),
                        EcsPayID = dt.Rows[i]["EcsPayID"].ToString(),
                        EcsPayName = dt.Rows[i]["EcsPayName"].ToString()
                    };
                    listMoney.Add(moneyInfo);
                }
            }
            return listMoney;
        }
    }
}
