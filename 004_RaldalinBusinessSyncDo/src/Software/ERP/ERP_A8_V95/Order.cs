/*
 * Moves prestore-money (deposit) records between the shop and the ERP database in both directions.
 * ImportWebUserPrestoreMoney takes shop records one at a time: it checks for an existing bill,
 * resolves the trading unit and the receiving account, and writes a BillIndex header plus a
 * PreBill line inside a transaction. After the commit or rollback it writes a log row to
 * EcShopUserBalanceMoney and adds a UIDs result element to the returned XML. GetERPPrestoreMoney
 * runs a UNION query over PreBill and BillMulAccount rows that have not yet been logged as sent
 * and maps them to PrestoreMoney objects. Both methods fall back to DatabaseContext.GetSoftDB()
 * when no database is passed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model.Orders;


namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V95
{
    /// <summary>
    /// 关于订单的操作
    /// </summary>
    public class Order : Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V94.Order
    {
        /// <summary>
        /// importWebUserPrestoreMoney
        /// </summary>
        /// <param name="db">当前使用的DB</param>
        /// <param name="li">预存款记录</param>
        /// <param name="si">店铺信息</param>
        /// <returns>预存款导入返回xml</returns>
        public override string ImportWebUserPrestoreMoney(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db is replaced by the soft database, so callers may pass null. Every query,
            // insert and transaction below runs on this one instance.
            if (null == db) db = DatabaseContext.GetSoftDB();
            int suc = 0;
            #region xml

            // The outer envelope; its {0} receives all per-record UIDs elements concatenated by
            // the StringBuilder at the end.
            string xml = @"<?xml version=""1.0"" encoding=""UTF-8""?><UserPrestoreMoney>{0}</UserPrestoreMoney>";
            // One element per processed record: UID, status ("1" success, "2" failure, as set
            // below) and the failure text, which is empty on success.
            string rxml_info = @"<UIDs><UID>{0}</UID><Status>{1}</Status><FailureReasons>{2}</FailureReasons></UIDs>";
            #endregion
            // The bill type is used both in the duplicate check and in the header and line
            // inserts, so all three must agree for the check to find earlier imports.
            string billtype = "189";
            StringBuilder sb = new StringBuilder();

            #region 循环插入
            // Records are handled independently. A failure or exception on one record does not
            // stop the loop, and each record gets its own transaction.
            foreach (WebUserChargeLog item in li)
            {
                // Tracks whether this record's transaction is open, so the catch block rolls back
                // only when BeginTransaction has already run.
                bool intran = false;
                try
                {
                    // Counts failures in the PreBill step. It is only read after that step, to
                    // decide whether the record is treated as failed.
                    int issql = 0;
                    string failurereasons = "";//相应的失败原因
                    bool isfl = false;
                    string atypeids = "";//收款id
                    #region 校验数据
                    // These parameters feed the duplicate-check query that follows; the same bill
                    // code expression is reused for the insert and for the billNumberId lookup.
                    db.AddInParam("billcode", "gallelia_YSK_" + item.UID.ToString());
                    db.AddInParam("BillType", billtype);
                    // This duplicate check uses the same "gallelia_YSK_" + UID code that is
                    // inserted below. Re-sending a UID that was already booked is reported as a
                    // failure, and no second bill is created. For UID 57 the code is
                    // "gallelia_YSK_57".
                    DataTable dtbill = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // No existing bill means the record may be imported; otherwise the else branch
                    // at the end reports it as already present.
                    if (dtbill == null || dtbill.Rows.Count == 0)
                    {

                        string Btypeid = "";
                        #region 验证 往来单位是否存在，以及 Stypeid
                        bool isuc = false;//往来单位是否存在
                        // An empty user code marks the trading unit as missing, and the record
                        // then fails with the trading-unit message without opening a transaction.
                        if (ValidationHelper.IsNullOrEmpty(item.UserCode.ToString()))
                        {
                            isuc = false;
                        }
                        else
                        {
                            //往来单位是否存在，选取第一条记录
                            BtypeInfo btypeinfotemp = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, item.UserCode.ToString());
                            if (null == btypeinfotemp)
                            {
                                isuc = false;
                            }
                            else
                            {
                                isuc = true;
                                Btypeid = btypeinfotemp.BtypeID;
                            }
                        }
                        #endregion

                        bool isatype = false;//收款账户是否存在
                        // An empty pay type number leaves isatype false, which yields the
                        // account-not-found failure. A non-empty number always sets isatype true,
                        // whether or not the lookup finds a row.
                        if (ValidationHelper.IsNullOrEmpty(item.PayTypeNumber.ToString()))
                        {
                            isatype = false;
                        }
                        else
                        {
                            //验证收款方式编号是否存在,选取第一条记录
                            WebUserChargeLog atypeinfo = ECSyncFactory.GetConfig().GetAtypeInfoByPayTypeNumber(db, item.PayTypeNumber);
                            // When the lookup finds nothing, the account id "1" is used and the
                            // import continues. When it finds a row, its PayTypeNumber becomes the
                            // PreBill AtypeId.
                            if (null == atypeinfo)
                            {
                                isatype = true;
                                atypeids = "1";
                            }
                            else
                            {
                                isatype = true;
                                atypeids = atypeinfo.PayTypeNumber;
                            }
                        }
                        // Both checks must pass before anything is written. The account check
                        // comes first, so a record missing both the account and the unit reports
                        // the account message.
                        if (isatype)
                        {
                            if (isuc)
                            {//开启事务
                                // The header insert, the billNumberId lookup and the PreBill
                                // insert all run in this transaction; it is closed by the commit
                                // or rollback further down, or by the catch block.
                                db.BeginTransaction();
                                intran = true;

                                // The accounting period is read inside the transaction on the same
                                // connection. The department, store and employee ids come from the
                                // shop configuration, not from the record.
                                string period = ECSyncFactory.GetConfig().GetPeriod(db);
                                string dtypeid = si.DtypeID;
                                string stypeid = si.StypeID;
                                string etypeid = si.EtypeID;

                                #region 主表插入

                                // The bill code must match the one used in the duplicate check, or
                                // a re-sent UID would not be recognised as already imported.
                                db.AddInParam("BillCode", "gallelia_YSK_" + item.UID.ToString());
                                // Only the date part is stored in BillDate; the time of the import
                                // is stored separately in BillTime.
                                db.AddInParam("BillDate", item.Createtime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", billtype);
                                // Comments longer than 200 characters are cut to their first 200,
                                // so a 250-character description keeps characters 0–199. Shorter
                                // text is passed unchanged.
                                db.AddInParam("Comment", item.Description.Length > 200 ? item.Description.Substring(0, 200) : item.Description);
                                db.AddInParam("btypeid", Btypeid);
                                db.AddInParam("etypeid", etypeid);
                                db.AddInParam("Ktypeid", "");
                                db.AddInParam("Stypeid", stypeid);
                                db.AddInParam("checke", "00001");
                                db.AddInParam("period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DTypeId", dtypeid);
                                // The header is inserted as a draft and with ifcheck "f", so it is
                                // written unchecked.
                                db.AddInParam("draft", true);
                                db.AddInParam("TEL", "");
                                db.AddInParam("PackWay", "");
                                // Uses the shop's configured import tax when set; a null or empty
                                // value becomes "0".
                                db.AddInParam("tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("OrderId", 0);
                                db.AddInParam("waybillcode", "");
                                // The deposit amount is written to both totalmoney and
                                // NTotalMoney, and with Rate 1 the two stay equal.
                                db.AddInParam("totalmoney", item.BMoney);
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
                                db.AddInParam("CID", 1);
                                db.AddInParam("Rate", 1);
                                db.AddInParam("NTotalMoney", item.BMoney);
                                db.AddInParam("Uploaded", false);
                                db.AddInParam("ATypeID1", "0000100001");
                                db.AddInParam("Reconciliation", 'f');
                                // BillTime uses the current clock in 24-hour HH:mm:ss form, so it
                                // reflects when the import ran rather than when the shop record
                                // was created.
                                db.AddInParam("BillTime", DateTime.Now.ToString("HH:mm:ss"));
                                db.AddInParam("DealBTypeID", Btypeid);
                                // The column list and the VALUES list are positional and must stay
                                // in the same order. Every @name here must have a matching
                                // AddInParam above.
                                string insertsql = @"INSERT INTO [BillIndex] 
                                                          ([BillDate],
	[BillCode],
	[BillType],
	[Comment],
	[btypeid],
	[etypeid],
	[ifcheck],
	[checke],
	[totalmoney],
	[totalinmoney],
	[totalqty],
	[tax],
	[period],
	[RedWord],
	[draft],
	[OrderId],
	[Uploaded],
	[DTypeId],
	[Stypeid],
	[checkTime],
	[ATypeID1],
	[Reconciliation],
	[BillTime],
	[DealBTypeID],
	[CID],
	[Rate],
	[NTotalMoney],
    [OtherInOutType],
    [Audit_explain],
    [Assessor],
    [IfAudit],
    [vipCZMoney],
    [Ktypeid],
    [TEL],
    [PackWay],
    [waybillcode],
    [ptypeid],
    [ktypeid2],
    [ktypeid3]
                                                        ) 
                                                        VALUES 
                                                         (@BillDate,
@BillCode,
@BillType,
@Comment,
@btypeid,
@etypeid,
@ifcheck,
@checke,
@totalmoney,
@totalinmoney,
@totalqty,
@tax,
@period,
@RedWord,
@draft,
@OrderId,
@Uploaded,
@DTypeId,
@Stypeid,
@checkTime,
@ATypeID1,
@Reconciliation,
@BillTime,
@DealBTypeID,
@CID,
@Rate,
@NTotalMoney,
@OtherInOutType,
@Audit_explain,
@Assessor,
@IfAudit,
@vipCZMoney,
@Ktypeid,
@TEL,
@PackWay,
@waybillcode,
@ptypeid,
@ktypeid2,
@ktypeid3
                                                        )";
                                // ExecSQL returns false on failure; that sets isfl, and the
                                // transaction is rolled back below.
                                bool issuc = db.ExecSQL(insertsql);
                                #endregion
                                // On a failed header insert the PreBill step is skipped entirely
                                // and the record goes straight to rollback.
                                if (!issuc)
                                {
                                    isfl = true;
                                    failurereasons = "插入预存款主表出错!请联系系统管理员!";
                                }
                                else
                                {
                                    string billnumberid = "";
                                    db.AddInParam("billcode", "gallelia_YSK_" + item.UID.ToString());
                                    db.AddInParam("BillType", billtype);
                                    // The new header's billNumberId is read back by bill code and
                                    // type, taking the highest one, because the PreBill line must
                                    // reference it.
                                    DataTable dtbillnumberid = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    // If no row comes back, the record is flagged failed here, but
                                    // the PreBill block below still runs with an empty
                                    // billnumberid.
                                    if (dtbillnumberid == null || dtbillnumberid.Rows.Count == 0)
                                    {
                                        isfl = true;
                                        failurereasons = "插入预存款子表出错!请联系系统管理员!";
                                    }
                                    else
                                    {
                                        billnumberid = dtbillnumberid.Rows[0]["billNumberId"].ToString();
                                    }

                                    #region 子表插入
                                    // A default receiving account must exist for the line insert
                                    // to run. If none exists, issql is raised, and that fails and
                                    // rolls back the whole record.
                                    DataTable dt_moren = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                    if (dt_moren == null || dt_moren.Rows.Count == 0)
                                    {
                                        failurereasons = "没有默认收款账户,请在全程通设置默认收款账户!";
                                        issql++;
                                    }
                                    else
                                    {
                                        // The line carries the same bill type, the same
                                        // 200-character-limited comment and the same amount as the
                                        // header, with the account id resolved earlier.
                                        db.AddInParam("BillNumberId", billnumberid);
                                        db.AddInParam("BillType", billtype);
                                        db.AddInParam("Comment", item.Description.Length > 200 ? item.Description.Substring(0, 200) : item.Description);
                                        db.AddInParam("AtypeId", atypeids);
                                        db.AddInParam("total", item.BMoney);
                                        db.AddInParam("TeamNo", "");
                                        db.AddInParam("TeamNO1", "");
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("ntotal", item.BMoney);
                                        db.AddInParam("vipcardid", -1);
                                        // Inserts the single PreBill line tied to the header by
                                        // BillNumberId. This is the row GetERPPrestoreMoney later
                                        // joins back to BillIndex.
                                        bool isdt = db.ExecSQL(@"insert into PreBill(
                                                                BillNumberId,
                                                                BillType,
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
                                                                @BillType,
                                                                @Comment,
                                                                @AtypeId,
                                                                @total,
                                                                @TeamNo,
                                                                @TeamNO1,
                                                                @Stypeid,
                                                                @ntotal,
                                                                @vipcardid 
                                                                )");
                                        // A failed line insert bumps issql, which turns into isfl
                                        // below and rolls back the header inserted earlier in the
                                        // same transaction.
                                        if (!isdt)
                                        {
                                            issql++;
                                        }
                                        else
                                        {
                                            if (issql <= 0)
                                            {
                                                suc++;
                                            }
                                        }
                                        #endregion
                                    }
                                    // Any line-step failure, whether from a missing default
                                    // account or a failed insert, marks the record failed with the
                                    // header-table message.
                                    if (issql > 0)
                                    {
                                        isfl = true;
                                        failurereasons = "插入预存款主表出错!请联系系统管理员!";
                                    }
                                }
                                #region
                                // Every failure inside the transaction ends here. The detailed
                                // reason is replaced by one generic message before logging and
                                // before the XML entry.
                                if (isfl)
                                {
                                    intran = false;
                                    // intran is cleared before the rollback call, so if the
                                    // rollback itself throws, the catch block does not try to roll
                                    // back a second time.
                                    db.RollbackTransaction();
                                    isfl = true;
                                    failurereasons = "插入预存款出错!请联系系统管理员!";
                                }
                                else
                                {
                                    intran = false;
                                    // On success the header and line become permanent together,
                                    // and the failure text is cleared so the XML and log carry an
                                    // empty reason.
                                    db.CommitTransaction();
                                    isfl = false;
                                    failurereasons = "";
                                }
                                #endregion
                            }
                            else
                            {
                                // The trading unit was not found for this user code; no
                                // transaction was opened, so nothing needs to be undone.
                                failurereasons = "往来单位不存在,请核对往来单位编号!";
                                isfl = true;
                            }
                        }
                        else
                        {
                            // This branch is reached only when the pay type number is empty.
                            failurereasons = "账户不存在,请核对账户编号!";
                            isfl = true;
                        }
                    }
                    else
                    {
                        // A bill with this code and type already exists, so the record is reported
                        // as failed and no second copy is written.
                        failurereasons = "该预存款变动单在管家婆软件已存在!请联系系统管理员核对数据!";
                        isfl = true;
                    }
                    #endregion

                    //插入日志
                    #region 日志
                    db.AddInParam("BtypeID", item.BtypeID.ToString());
                    // The log row is written after the commit or rollback, outside the
                    // transaction, so it is recorded for every record that reaches this point,
                    // whether it succeeded or failed.
                    db.AddInParam("UserCode", item.UserCode.ToString());
                    db.AddInParam("UserName", item.UserName.ToString());
                    db.AddInParam("UserType", item.UserType.ToString());
                    db.AddInParam("BalanceNumber", item.UID.ToString());
                    db.AddInParam("Type", "0");
                    db.AddInParam("Description", item.Description.ToString());
                    db.AddInParam("Comment", "商城导入管家婆预存款单");
                    db.AddInParam("Money", item.BMoney);
                    db.AddInParam("CreateTime", item.Createtime);
                    // IsSuccess is "1" for a committed import and "0" otherwise. Type "0" marks
                    // import rows; the export query's exclusion only looks at type '1'.
                    db.AddInParam("IsSuccess", isfl ? "0" : "1");
                    db.AddInParam("FailureReasons", failurereasons);
                    db.AddInParam("StypeID", si.StypeID);
                    db.AddInParam("AtypeId", atypeids);
                    db.AddInParam("UpdateTime", System.DateTime.Now);
                    //插入日志数据
                    bool issql2 = db.ExecSQL(@"insert into EcShopUserBalanceMoney(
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
                    #endregion
                    //组建返回xml
                    string isstr = isfl ? "2" : "1";
                    // The status written is "1" when isfl is false and "2" when it is true, and
                    // FailureReasons holds the message chosen above.
                    sb.AppendFormat(rxml_info, item.UID, isstr, failurereasons);
                }
                catch (Exception e)
                {
                    // An exception rolls back an open transaction. The record then gets neither a
                    // log row nor a UIDs element in the returned XML.
                    if (intran) db.RollbackTransaction();
                    var log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(e.Message);
                    log.WriteLog(LogType.Error);
                    // The error message is written to the error log and the loop moves on to the
                    // next record.
                    continue;
                }
            }
            #endregion
            // The result holds one UIDs element per record that finished without an exception. An
            // empty or all-throwing list yields an empty UserPrestoreMoney element.
            return string.Format(xml, sb.ToString());
        }

        #region GetERPPrestoreMoney 获取ERP预存款变动单
        /// <summary>
        /// 获取ERP预存款变动单
        /// </summary>
        /// <returns></returns>
        public override List<PrestoreMoney> GetERPPrestoreMoney(IDataBase db, ShopInfo si)
        {
            // As in the import, a null db falls back to the soft database.
            if (null == db) db = DatabaseContext.GetSoftDB();
            // Each branch of the UNION takes at most 20 rows before the combined set is ordered by
            // checkTime, so one call returns up to 40 changes. Bills whose code starts with
            // "gallelia_" are excluded in both branches, which keeps bills created by the import
            // above from being sent back to the shop.
            string sql = @"SELECT
    top 20
  convert(varchar,p.ID) as ID,
	b.BtypeID,
	b.BillCode,
	b.checkTime,
	p.total,
	b.StypeID,
  isnull((select EcsPayID from EcShopPayChange where ErpPayCode=(select UserCode from Ac_Items where nid=p.atypeid)),99999) as EcsPayID,
  isnull((select EcsPayName from EcShopPayChange where ErpPayCode=(select UserCode from Ac_Items where nid=p.atypeid)),'ERP其他类') as EcsPayName 
FROM
	PreBill p join BillIndex b on p.BillNumberId=b.BillNumberId
WHERE
	b.BillType = '189'
AND b.ifcheck = 't'
AND convert(varchar,p.ID) NOT IN (
	SELECT
		BalanceNumber
	FROM
		EcShopUserBalanceMoney
	WHERE
		type = '1'
	AND IsSuccess <> 0
)
and b.BillCode not LIKE 'gallelia_%'
and b.BillDate>'2016-04-14'
UNION ALL
SELECT
top 20
	b.BillCode as ID,
	b.BtypeID,
	b.BillCode,
	b.checkTime,
	-ba.Total as total,
	b.StypeID,
 isnull((select EcsPayID from EcShopPayChange where ErpPayCode=(select UserCode from Ac_Items where nid=ba.atypeid)),99999) as EcsPayID,
 isnull((select EcsPayName from EcShopPayChange where ErpPayCode=(select UserCode from Ac_Items where nid=ba.atypeid)),'ERP其他类') as EcsPayName 
FROM
	BillMulAccount ba
LEFT JOIN BillIndex b ON b.BillNumberId = ba.BillNumberId
WHERE
	b.BillCode NOT LIKE 'gallelia_%'
AND ba.ATypeID = '39'
and b.BillType = '11'
AND b.ifcheck = 't'
AND b.BillCode NOT IN (
	SELECT
		BalanceNumber
	FROM
		EcShopUserBalanceMoney
	WHERE
		type = '1'
	AND IsSuccess <> 0
)
and b.BillDate>'2016-04-14'
ORDER BY b.checkTime
";
            // The first branch returns PreBill lines of checked deposit bills, using the PreBill
            // ID as text for ID. The second returns checked BillMulAccount rows with a fixed
            // account and bill type, using the bill code as ID and the negated amount, so an entry
            // of 50.00 comes back as -50.00. In both branches a pay account with no
            // EcShopPayChange mapping gets EcsPayID 99999 and a fixed fallback name. Rows whose ID
            // is already logged with type '1' and a nonzero IsSuccess are left out.
            DataTable dt = db.GetDataTable(sql);
            List<PrestoreMoney> lipost = new List<PrestoreMoney>();
            // A null result gives an empty list, and an empty table also leaves the list empty.
            if (dt != null && dt.Rows.Count >= 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each row becomes one PrestoreMoney object. checkTime and total are parsed
                    // from their string forms by ConvertHelper, and the other fields are copied as
                    // strings.
                    PrestoreMoney item = new PrestoreMoney() { ID = dt.Rows[i]["ID"].ToString(), BtypeID = dt.Rows[i]["BtypeID"].ToString(), BillCode = dt.Rows[i]["BillCode"].ToString(), checkTime = ConvertHelper.ToDateTime(dt.Rows[i]["checkTime"].ToString()), total = ConvertHelper.ToDecimal(dt.Rows[i]["total"].ToString()),StypeID = dt.Rows[i]["StypeID"].ToString(), EcsPayID = dt.Rows[i]["EcsPayID"].ToString(), EcsPayName = dt.Rows[i]["EcsPayName"].ToString() };
                    lipost.Add(item);
                }
            }
            // Rows keep the query's checkTime order, so callers receive the changes oldest check
            // time first.
            return lipost;
        }
        #endregion
    }
}
