/*
 * Reads members (VIP cards), customers, suppliers and employees out of an ERP database and turns
 * each row into a UserInfo or EmployeeInfo for syncing with the online shop tables (EcShopUser,
 * EcShopCustomer, EcShopSupply, EcShopEmployee). The Sync_* methods send one batch of two SELECT
 * statements: the first finds records not yet stored in the shop table, and the second finds
 * stored records whose name, code or price tier has changed. The two result sets are merged into
 * one list. The public GetSoft* pairs differ only in an "in" or "not in" filter string, which they
 * pass to a private paged helper. That helper sets page size, table, columns and filters on the
 * shared IDataBase object and then calls GetResultToTable, so the db object carries the query
 * state between those calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_60
{
    /// <summary> ERP_V3_II_60接口定义 </summary>
    public class Config : Base.BaseConfig
    {
        /// <summary> 返回软件里所有会员信息 </summary>
        /// <param name="si">店铺实体</param>
        /// <param name="userCount">显示行数</param>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            // A null db is replaced by the software database from DatabaseContext, so callers may
            // omit the connection.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> listUsers = new List<UserInfo>();
            // Caps only the first statement's row count at 30: a request for 50 becomes 30, and a
            // request for 10 stays 10. The second statement has its own fixed limit.
            if (userCount > 30)
            {
                userCount = 30;
            }
            //会员数据指示更新
            string filterSQL1 = " a.VipCardID not in (select cardid from [EcShopUser]) and a.[deleted] = 0";
            // Picks "changed" members: cards already in EcShopUser whose stored username or
            // usercode no longer matches Bname or VipCardCode. A card id cannot satisfy both this
            // filter and filterSQL1, so the two result sets never overlap.
            string filterSQL2 = @"
                a.vipcardid in(select c.cardid from EcShopUser c where (c.username!=a.Bname or c.usercode!=a.VipCardCode ) and c.cardid=a.vipcardid) and a.[deleted] = 0";
            // userCount is concatenated straight into TOP. The two SELECTs are joined by ';' into
            // one batch, so GetDataSet returns Tables[0] for new cards and Tables[1] for changed
            // ones. UserCreade is always the literal 0 for members.
            string strSQL = "select distinct top " + userCount + " a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade "
                            + "\r\nfrom nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID "
                            + "\r\nwhere " + filterSQL1 + " order by a.CreateDate desc;";
            // The changed-record query is always limited to 30 rows, whatever userCount is. Both
            // queries list the newest cards first by CreateDate.
            strSQL += "select distinct top 30 a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade "
                      + "\r\nfrom nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID "
                      + "\r\nwhere " + filterSQL2 + " order by a.CreateDate desc";
            // One round trip runs both statements. The table order below depends on the order in
            // which they were appended to strSQL.
            DataSet dsSource = db.GetDataSet(strSQL);
            DataTable dtSource = dsSource.Tables[0];
            // An empty or missing first result skips straight to the changed records; the list can
            // still be filled from Tables[1].
            if (dtSource != null && dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    user.UserID = dtSource.Rows[i]["vipcardid"].ToString();
                    user.UserCode = dtSource.Rows[i]["UserCode"].ToString();
                    user.UserName = dtSource.Rows[i]["UserName"].ToString();
                    user.UserType = dtSource.Rows[i]["UserType"].ToString();
                    // The money value goes through its string form into ConvertHelper.ToDecimal
                    // rather than being cast from the column type.
                    user.UserMoney = ConvertHelper.ToDecimal(dtSource.Rows[i]["UserMoney"].ToString());
                    user.UserCardType = dtSource.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(dtSource.Rows[i]["UserCreade"].ToString());
                    // Members carry no price tier, so they get "-1". That is the same value the
                    // customer and supplier CASE mapping yields for an unknown price.
                    user.PriceType = "-1";
                    // Contains compares by UserInfo's equality. Since each row makes a new object,
                    // rows are only filtered out here if that type compares by value.
                    if (!listUsers.Contains(user)) { listUsers.Add(user); }
                }
            }
            // Changed records are appended after new ones, so in the returned list new members
            // come first, then updated ones.
            DataTable dtCompare = dsSource.Tables[1];
            if (dtCompare != null && dtCompare.Rows.Count > 0)
            {
                for (int i = 0; i < dtCompare.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    user.UserID = dtCompare.Rows[i]["vipcardid"].ToString();
                    user.UserCode = dtCompare.Rows[i]["UserCode"].ToString();
                    user.UserName = dtCompare.Rows[i]["UserName"].ToString();
                    user.UserType = dtCompare.Rows[i]["UserType"].ToString();
                    user.UserMoney = ConvertHelper.ToDecimal(dtCompare.Rows[i]["UserMoney"].ToString());
                    user.UserCardType = dtCompare.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(dtCompare.Rows[i]["UserCreade"].ToString());
                    user.PriceType = "-1";
                    if (!listUsers.Contains(user)) { listUsers.Add(user); }
                }
            }
            return listUsers;
        }

        /// <summary> 返回软件里所有客户信息 </summary>
        /// <param name="si">店铺实体</param>
        /// <param name="userCount">显示行数</param>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // Same null-db fallback as Sync_Users.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> listCustomers = new List<UserInfo>();
            // Only the new-customer statement takes the capped userCount; the changed-customer
            // statement below uses a fixed TOP 50.
            if (userCount > 30)
            {
                userCount = 30;
            }
            //客户数据指示更新
            string filterSQL1 = " b.typeid not in (select cardid from [EcShopCustomer]) ";
            // A customer counts as changed when its name, code or mapped price tier differs from
            // the stored copy. The CASE maps ERP price '1'..'4' to '2'..'5' and anything else to
            // '-1'. For example, price '3' maps to '4', so a stored pricetype of '3' makes the row
            // come back.
            string filterSQL2 = " b.typeid in(select c.cardid from EcShopCustomer c where (c.username!=b.fullname or c.usercode!=b.usercode  or c.pricetype!=case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end) and c.cardid=b.typeid)";
            // Limits rows to non-deleted leaf nodes (soncount=0) whose typeid starts with '00001',
            // the customer branch. Sorting by typeId after CreateDate breaks ties between records
            // created at the same time.
            string strSQL = "select distinct top " + userCount + " b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,isnull(b.ARTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype from btype b where b.deleted=0 and b.soncount=0 and b.typeid like '00001%' "
                            + "\r\n and  " + filterSQL1 + "  order by b.CreateDate desc,b.typeId desc;";
            strSQL += "select distinct top 50 b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,isnull(b.ARTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype from btype b where b.deleted=0 and b.soncount=0 and b.typeid like '00001%' "
                      + "\r\n and  " + filterSQL2 + "  order by b.CreateDate desc,b.typeId desc";
            DataSet dsSource = db.GetDataSet(strSQL);
            DataTable dtSource = dsSource.Tables[0];
            if (dtSource != null && dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    user.UserID = dtSource.Rows[i]["typeid"].ToString();
                    user.UserCode = dtSource.Rows[i]["UserCode"].ToString();
                    user.UserName = dtSource.Rows[i]["UserName"].ToString();
                    user.UserType = dtSource.Rows[i]["UserType"].ToString();
                    // The receivable total is negated: an ARTotal of 120.50 becomes UserMoney
                    // -120.50, and a NULL ARTotal becomes 0 through isnull.
                    user.UserMoney = -ConvertHelper.ToDecimal(dtSource.Rows[i]["UserMoney"].ToString());
                    user.UserCardType = dtSource.Rows[i]["UserCardType"].ToString();
                    // The credit value for customers comes from the arlimit column.
                    user.UserCreade = ConvertHelper.ToDecimal(dtSource.Rows[i]["UserCreade"].ToString());
                    // PriceType holds the mapped tier from the SQL CASE ('2'..'5' or '-1'), not
                    // the raw ERP price value.
                    user.PriceType = dtSource.Rows[i]["pricetype"].ToString();
                    if (!listCustomers.Contains(user)) { listCustomers.Add(user); }
                }
            }
            // As with members, changed customers follow the new ones in the list, and a typeid
            // cannot appear in both tables.
            DataTable dtCompare = dsSource.Tables[1];
            if (dtCompare != null && dtCompare.Rows.Count > 0)
            {
                for (int i = 0; i < dtCompare.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    user.UserID = dtCompare.Rows[i]["typeid"].ToString();
                    user.UserCode = dtCompare.Rows[i]["UserCode"].ToString();
                    user.UserName = dtCompare.Rows[i]["UserName"].ToString();
                    user.UserType = dtCompare.Rows[i]["UserType"].ToString();
                    user.UserMoney = -ConvertHelper.ToDecimal(dtCompare.Rows[i]["UserMoney"].ToString());
                    user.UserCardType = dtCompare.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(dtCompare.Rows[i]["UserCreade"].ToString());
                    user.PriceType = dtCompare.Rows[i]["pricetype"].ToString();
                    if (!listCustomers.Contains(user)) { listCustomers.Add(user); }
                }
            }
            return listCustomers;
        }

        /// <summary> 返回软件里所有供货商信息 </summary>
        /// <param name="si">店铺实体</param>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            // Same fallback. Unlike the member and customer methods, this one takes no row count
            // and catches its own exceptions.
            if (db == null) db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> listSupplys = new List<UserInfo>();

                // New suppliers are those whose typeid is not in EcShopSupply.
                string filterSQL1 = " b.typeid not in (select cardid from [EcShopSupply])";
                // Same change test as for customers, but against EcShopSupply: name, code or
                // mapped price tier.
                string filterSQL2 = " b.typeid in(select c.cardid from EcShopSupply c where (c.username!=b.fullname or c.usercode!=b.usercode  or c.pricetype!=case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end) and c.cardid=b.typeid)";
                // Suppliers are the leaf, non-deleted btype rows under the '00002' prefix. Both
                // statements use a fixed TOP 50, and the balance comes from APTotal with NULL read
                // as 0.
                string strSQL = "select distinct top 50 b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,isnull(b.APTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype from btype b where b.deleted=0 and b.soncount=0 and  b.typeid like '00002%' "
                              + "\r\n and " + filterSQL1 + "  order by b.CreateDate desc,b.typeId desc;";
                strSQL += "select distinct top 50 b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,isnull(b.APTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype from btype b where b.deleted=0 and b.soncount=0 and  b.typeid like '00002%' "
                          + "\r\n and " + filterSQL2 + "  order by b.CreateDate desc,b.typeId desc";
                DataSet dsSource = db.GetDataSet(strSQL);
                DataTable dtSource = dsSource.Tables[0];
                if (dtSource != null && dtSource.Rows.Count > 0)
                {
                    for (int i = 0; i < dtSource.Rows.Count; i++)
                    {
                        UserInfo user = new UserInfo();
                        user.UserID = dtSource.Rows[i]["typeid"].ToString();
                        user.UserCode = dtSource.Rows[i]["UserCode"].ToString();
                        user.UserName = dtSource.Rows[i]["UserName"].ToString();
                        user.UserType = dtSource.Rows[i]["UserType"].ToString();
                        // Supplier payables keep their sign, unlike customer receivables, which
                        // are negated.
                        user.UserMoney = ConvertHelper.ToDecimal(dtSource.Rows[i]["UserMoney"].ToString());
                        user.UserCardType = dtSource.Rows[i]["UserCardType"].ToString();
                        user.UserCreade = ConvertHelper.ToDecimal(dtSource.Rows[i]["UserCreade"].ToString());
                        user.PriceType = dtSource.Rows[i]["pricetype"].ToString();
                        if (!listSupplys.Contains(user)) { listSupplys.Add(user); }
                    }
                }
                // Changed suppliers are appended after the new ones.
                DataTable dtCompare = dsSource.Tables[1];
                if (dtCompare != null && dtCompare.Rows.Count > 0)
                {
                    for (int i = 0; i < dtCompare.Rows.Count; i++)
                    {
                        UserInfo user = new UserInfo();
                        user.UserID = dtCompare.Rows[i]["typeid"].ToString();
                        user.UserCode = dtCompare.Rows[i]["UserCode"].ToString();
                        user.UserName = dtCompare.Rows[i]["UserName"].ToString();
                        user.UserType = dtCompare.Rows[i]["UserType"].ToString();
                        user.UserMoney = ConvertHelper.ToDecimal(dtCompare.Rows[i]["UserMoney"].ToString());
                        user.UserCardType = dtCompare.Rows[i]["UserCardType"].ToString();
                        user.UserCreade = ConvertHelper.ToDecimal(dtCompare.Rows[i]["UserCreade"].ToString());
                        user.PriceType = dtCompare.Rows[i]["pricetype"].ToString();
                        if (!listSupplys.Contains(user)) { listSupplys.Add(user); }
                    }
                }
                return listSupplys;
            }
            catch (Exception ex)
            {
                // Any failure while querying or mapping is logged under this caption with the
                // exception message at Error level. The method then returns null instead of a
                // list, so callers must handle null.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回软件里所有供货商信息";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return null;
            }
        }

        /// <summary>根据传输类型获取单据类型</summary>
        public override string GetVchType(ShopInfo si)
        {
            // Maps the shop's softordertype to a document type code. "2" gives "11"; "1", any
            // other value and null all give "300". si itself must not be null, since its field is
            // read directly.
            string vchtype = "300";
            switch (si.softordertype)
            {
                case "1":
                    vchtype = "300";
                    break;
                case "2":
                    vchtype = "11";
                    break;
                default:
                    vchtype = "300";
                    break;
            }
            return vchtype;
        }

        /// <summary> 通过仓库编号取得仓库实体信息 </summary>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            // Looks up a warehouse by its user code and returns null when no row matches.
            KtypeInfo kin = new KtypeInfo();
            // The value is bound as a parameter named usercode, which the query references as
            // @usercode.
            db.AddInParam("usercode", kusercode);
            // Only leaf (soncount=0), non-deleted stock rows qualify.
            string strSql = "select typeid,usercode,fullname,soncount,parid from stock where usercode=@usercode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                kin = null;
            }
            else
            {
                // If several rows share the code, only the first one returned is used.
                kin.KtypeID = dt.Rows[0]["typeid"].ToString();
                kin.KUserCode = dt.Rows[0]["usercode"].ToString();
                kin.KFullName = dt.Rows[0]["fullname"].ToString();
                kin.Soncount = dt.Rows[0]["soncount"].ToString();
                kin.ParID = dt.Rows[0]["parid"].ToString();
                // StypeID is always set to "00001", not read from the stock row.
                kin.StypeID = "00001";
            }
            return kin;
        }

        /// <summary>返回软件端已同步上传到电商系统的会员,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">会员名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        public override List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // "Synchronized" means the card id already exists in EcShopUser. Paging and mapping
            // are done by GetSoftSynchronizUser.
            string filterSQL = "a.vipcardid in (select cardid from EcShopUser)";
            return GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>返回软件端尚未同步上传到电商系统的会员,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">会员名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        public override List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The complementary filter. Together with the synchronized variant, it splits all
            // cards by whether they appear in EcShopUser.
            string filterSQL = " a.VipCardID not in (select cardid from [EcShopUser])";
            return GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>返回软件端已同步上传到电商系统的客户,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">客户名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Customers count as synchronized when their typeid is present in EcShopCustomer.
            string filterSQL = "b.typeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>返回软件端尚未同步上传到电商系统的客户,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">客户名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Customers whose typeid is absent from EcShopCustomer; the helper adds the leaf,
            // non-deleted and '00001' restrictions.
            string filterSQL = " b.typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>返回软件端已同步上传到电商系统的供货商,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">供货商名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Suppliers already present in EcShopSupply; the helper adds the '00002' branch
            // restriction.
            string filterSQL = " b.typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>返回软件端尚未同步上传到电商系统的供货商,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">供货商名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Suppliers not yet present in EcShopSupply.
            string filterSQL = " b.typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>返回软件端已同步上传到电商系统的业务员,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">业务员名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Employees whose typeid appears in EcShopEmployee.
            string filterSQL = " typeid in (select distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>返回软件端尚未同步上传到电商系统的业务员,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">业务员名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Employees whose typeid does not appear in EcShopEmployee.
            string filterSQL = " typeid not in (select  distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>返回软件端已同步上传到电商系统的业务员,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">业务员名称</param>
        /// <param name="filterSQL">过滤SQL</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Each page holds 20 rows. The caller's filterSQL is added last, after the fixed
            // parent filters and the code/name search conditions.
            db.PageSize = 20;
            StringHelper tableSQL = new StringHelper();
            tableSQL.Append(" employee ");
            StringHelper visibleColumns = new StringHelper();
            visibleColumns.Append("typeid,usercode,fullname");
            // typeid is passed as the key column for the paged select on the employee table.
            db.AddSelect(tableSQL.ToString(), "typeid");
            // Rows whose parid is 'root' or '00000' are excluded. Both filters are added
            // separately to the same db object.
            db.AddFilter("parid!='root'");
            db.AddFilter("parid!='00000'");
            db.ColumnNames = visibleColumns.ToString();
            // The code and name search texts are applied as LIKE conditions on usercode and
            // fullname.
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // GetResultToTable runs the query built up on db and fills rowCount and pageCount for
            // the whole filtered set, not just this page.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<EmployeeInfo> list = new List<EmployeeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo emp = new EmployeeInfo();
                emp.EtypeID = dt.Rows[i]["typeid"].ToString();
                // The column list selects usercode, while this reads "UserCode". DataTable column
                // lookup by name falls back to a case-insensitive match, so both spellings find
                // the same column.
                emp.EUserCode = dt.Rows[i]["UserCode"].ToString();
                emp.EFullName = dt.Rows[i]["fullname"].ToString();
                if (!list.Contains(emp)) { list.Add(emp); }
            }
            return list;
        }

        /// <summary>返回软件端已同步上传到电商系统的供货商,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">供货商名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Same 20-row paging as the other helpers. The selected columns match those in
            // Sync_Supplys, so both paths produce UserInfo objects shaped the same way.
            db.PageSize = 20;
            StringHelper tableSQL = new StringHelper();
            tableSQL.Append(" btype b ");
            StringHelper visibleColumns = new StringHelper();
            visibleColumns.Append(@" b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
            isnull(b.APTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1'
            then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype");
            db.AddSelect(tableSQL.ToString(), "b.typeid");
            // Restricts the query to non-deleted leaf suppliers under the '00002' prefix before
            // the search and sync filters are added.
            db.AddFilter("b.deleted=0 and b.soncount=0 and  b.typeid like '00002%'");
            db.ColumnNames = visibleColumns.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Pages are ordered by typeId, newest id first, so page 1 shows the highest ids.
            db.SortColumnNames = "b.typeId desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> list = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["typeid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserType = dt.Rows[i]["UserType"].ToString();
                // As in Sync_Supplys, the APTotal-based balance is not negated.
                user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                user.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!list.Contains(user)) { list.Add(user); }
            }
            return list;
        }

        /// <summary>返回软件端已同步上传到电商系统的客户,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">客户名称</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Customer pages also hold 20 rows.
            db.PageSize = 20;
            StringHelper tableSQL = new StringHelper();
            tableSQL.Append(" btype b");
            StringHelper visibleColumns = new StringHelper();
            RaldalinTableLogic qtlogic = new RaldalinTableLogic();
            ShopInfo si = qtlogic.GetShopInfo(db, null);
            visibleColumns.Append("b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType," +
                                  "isnull(b.ARTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  " +
                                  "when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype");
            db.AddSelect(tableSQL.ToString(), "b.typeid");
            // Deleted and soncount conditions go through AddWhere as column/value pairs, while the
            // '00001' prefix goes through AddFilter as raw SQL.
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddFilter("b.typeid like '00001%'");
            db.ColumnNames = visibleColumns.ToString();
            // The code and name searches use LIKE on b.usercode and b.fullname, then the caller's
            // sync filter is added.
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> list = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["typeid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserType = dt.Rows[i]["UserType"].ToString();
                // The customer balance is negated, matching Sync_Customers: an ARTotal of 80 is
                // shown as -80.
                user.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                // Price tier comes from the same CASE mapping as in Sync_Customers: '1'..'4'
                // becomes '2'..'5', otherwise '-1'.
                user.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!list.Contains(user)) { list.Add(user); }
            }
            return list;
        }

        /// <summary>返回软件端已同步上传到电商系统的会员,默认显示数据为20条</summary>
        /// <param name="no">编号</param>
        /// <param name="name">会员名称</param>
        /// <param name="filterSQL">过滤SQL</param>
        /// <param name="current_page">当前页码,默认传1</param>
        /// <param name="rowCount">数据源总记录数</param>
        /// <param name="pageCount">数据源总页数</param>
        private List<UserInfo> GetSoftSynchronizUser(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Member pages hold 20 rows, with a left join so cards without a matching card type
            // still appear, with an empty UserCardType.
            db.PageSize = 20;
            StringHelper tableSQL = new StringHelper();
            tableSQL.Append("nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID");
            StringHelper visibleColumns = new StringHelper();
            // UserMoney here comes from a.BeginMoney, while Sync_Users reads a.cZyeMoney, so the
            // two lists can show different amounts for the same card.
            visibleColumns.Append(" a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.BeginMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade");
            db.AddSelect(tableSQL.ToString(), "a.vipcardid");
            db.ColumnNames = visibleColumns.ToString();
            // Searches match the card code and member name with LIKE before the sync filter is
            // applied.
            db.AddWhereByTextBox("a.VipCardCode", no, QueryOperator.Like);
            db.AddWhereByTextBox("a.Bname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Newest cards come first, the same order Sync_Users uses.
            db.SortColumnNames = "a.CreateDate desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> list = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["vipcardid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserType = dt.Rows[i]["UserType"].ToString();
                user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                // Members have no price tier, so PriceType is "-1", as in Sync_Users.
                user.PriceType = "-1";
                if (!list.Contains(user)) { list.Add(user); }
            }
            return list;
        }
    }
}
