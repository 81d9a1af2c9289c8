/*
 * Reads customer, warehouse, branch, employee and department rows through IDataBase and turns them
 * into model objects, overriding BaseConfig members. Each Sync method runs one batch of two
 * SELECTs. The first returns rows missing from the EcShop mirror tables, and the second returns
 * rows whose code, name or price type differs from the mirror. Both results are merged into one
 * list, with the first table read first. When no db is passed, both Sync methods open one through
 * DatabaseContext, and the shop settings from RaldalinTableLogic switch filters for the 芳华岩
 * customisation. The lookup methods register a named parameter with AddInParam before running the
 * query that uses it, and hand branch and department rows to base-class converters.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_81
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Raldalin.Business.SyncDo.BsCode;
    using Raldalin.Infrastructure.Utilities;
    using Raldalin.Infrastructure.Utilities.DataBase;
    using Raldalin.Models.Model;

    /// <summary>
    /// 数据库操作类
    /// </summary>
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// 1.1 获取客户信息,会员，零售客户 
        /// </summary>
        /// <param name="db">db对象</param>
        /// <returns>客户信息对象</returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si = null, int userCount = 1000) {
            // A null db is replaced by the soft database connection, so callers may omit it.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> userlist = new List<UserInfo>();
            // Only values above 30 are clamped; for example, the default 1000 becomes 30, while 10
            // stays 10. The result goes straight into TOP, so it caps only the "new customers"
            // query; the "modified" query below has its own fixed TOP 30.
            if (userCount > 30)
            {
                userCount = 30;
            }
            // Two statements in one batch, giving ds.Tables[0] (customers of leaf, active,
            // undeleted btype rows that have no EcShopCustomer row) and ds.Tables[1] (customers
            // whose name, code or mapped price type differ from their EcShopCustomer row). The
            // price type CASE maps YSSJ1..YSSJ6 to '2'..'7' and LSSJ1 to '0', so YSSJ3 yields '4'
            // and any other value yields '-1'. The same mapping is repeated in the comparison, so
            // a change there must be made in all three places. UserMoney is the sum of ARTotal
            // over all BranchBtype rows of the customer.
            string sqlUsers = @"
            --新增的
            SELECT DISTINCT TOP " + userCount + @"
                    b.typeid, b.usercode AS UserCode, b.fullname AS UserName,
                    '客户' AS UserType, ISNULL(bb.ARTotal, 0) AS UserMoney,
                    '' AS UserCardType, b.CreditMoney AS UserCreade,
                    CASE WHEN d.PriceTypeid = 'YSSJ1' THEN '2'
                         WHEN d.PriceTypeid = 'YSSJ2' THEN '3'
                         WHEN d.PriceTypeid = 'YSSJ3' THEN '4'
                         WHEN d.PriceTypeid = 'YSSJ4' THEN '5'
                         WHEN d.PriceTypeid = 'YSSJ5' THEN '6'
                         WHEN d.PriceTypeid = 'YSSJ6' THEN '7'
                         WHEN d.PriceTypeid = 'LSSJ1' THEN '0'
                         ELSE '-1'
                    END AS pricetype
            FROM    btype b
                    LEFT JOIN (select btypeid, sum(isnull(ARTotal,0)) as ARTotal from BranchBtype group by btypeid) bb ON b.typeid = bb.btypeid
                    LEFT JOIN BtypeDistribute d ON b.typeid = d.BtypeId and d.type=2
            WHERE   b.deleted = 0
                    AND b.[stop] = 0
                    AND b.soncount = 0
                    {0}
                    AND typeid NOT IN ( SELECT  cardid
                                        FROM    [EcShopCustomer] );
   
            --有修改的
            SELECT DISTINCT TOP 30
                    b.typeid, b.usercode AS UserCode, b.fullname AS UserName,
                    '客户' AS UserType, ISNULL(bb.ARTotal, 0) AS UserMoney,
                    '' AS UserCardType, b.CreditMoney AS UserCreade,
                    CASE WHEN d.PriceTypeid = 'YSSJ1' THEN '2'
                         WHEN d.PriceTypeid = 'YSSJ2' THEN '3'
                         WHEN d.PriceTypeid = 'YSSJ3' THEN '4'
                         WHEN d.PriceTypeid = 'YSSJ4' THEN '5'
                         WHEN d.PriceTypeid = 'YSSJ5' THEN '6'
                         WHEN d.PriceTypeid = 'YSSJ6' THEN '7'
                         WHEN d.PriceTypeid = 'LSSJ1' THEN '0'
                         ELSE '-1'
                    END AS pricetype
            FROM    btype b
                    LEFT JOIN (select btypeid, sum(isnull(ARTotal,0)) as ARTotal from BranchBtype group by btypeid) bb ON b.typeid = bb.btypeid
                    LEFT JOIN BtypeDistribute d ON b.typeid = d.BtypeId and d.type=2
            WHERE   b.deleted = 0
                    AND b.[stop] = 0
                    AND b.soncount = 0
                    {0}
                    AND typeid IN (
                    SELECT  c.cardid
                    FROM    EcShopCustomer c
                    WHERE   ( c.username != b.fullname
                              OR c.usercode != b.usercode
                              OR c.pricetype != CASE WHEN d.PriceTypeid = 'YSSJ1' THEN '2'
                                                     WHEN d.PriceTypeid = 'YSSJ2' THEN '3'
                                                     WHEN d.PriceTypeid = 'YSSJ3' THEN '4'
                                                     WHEN d.PriceTypeid = 'YSSJ4' THEN '5'
                                                     WHEN d.PriceTypeid = 'YSSJ5' THEN '6'
                                                     WHEN d.PriceTypeid = 'YSSJ6' THEN '7'
                                                     WHEN d.PriceTypeid = 'LSSJ1' THEN '0'
                                                     ELSE '-1'
                                                END
                            )
                            AND c.cardid = typeid ); ";
            // When no ShopInfo is passed, it is loaded from the database as in Sync_Stock.
            if (si == null)
                si = new RaldalinTableLogic().GetShopInfo(db, null);
            // The text is passed through String.Format, which fills both {0} slots with the same
            // usertype filter; any literal brace added to this SQL would have to be doubled or
            // Format would throw.
            if (si.CustomerName == CustomizedEnum.芳华岩) {
                sqlUsers = String.Format(sqlUsers, " AND ( b.usertype = 2 OR b.usertype = 6) ");
            }
            else {
                // The default filter keeps only usertype 2, while 芳华岩 also admits usertype 6.
                sqlUsers = String.Format(sqlUsers, " AND  b.usertype = 2 ");
            }

            // Tables[0] and Tables[1] follow the order of the two SELECT statements in the batch.
            DataSet ds = db.GetDataSet(sqlUsers);
            DataTable dt = ds.Tables[0];
            // 新增
            if (dt != null && dt.Rows.Count > 0) {
                for (int i = 0; i < dt.Rows.Count; i++) {
                    UserInfo u = new UserInfo();
                    u.UserID = dt.Rows[i]["typeid"].ToString();
                    u.UserCode = dt.Rows[i]["UserCode"].ToString();
                    u.UserName = dt.Rows[i]["UserName"].ToString();
                    u.UserType = dt.Rows[i]["UserType"].ToString();
                    // The summed receivable is negated, so an ARTotal of 150 is reported as
                    // UserMoney -150.
                    u.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    u.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    u.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    u.PriceType = dt.Rows[i]["pricetype"].ToString();
                    // Whether a duplicate is skipped depends on how UserInfo defines equality,
                    // since a fresh object is built for every row.
                    if (!userlist.Contains(u)) {
                        userlist.Add(u);
                    }
                }
            }
                //修改
            DataTable dtSon = ds.Tables[1];
            // Modified customers are appended after the new ones, so an entry from the first table
            // takes precedence when Contains treats the two as equal.
            if (dtSon != null && dtSon.Rows.Count > 0) {
                for (int i = 0; i < dtSon.Rows.Count; i++) {
                    UserInfo u = new UserInfo();
                    u.UserID = dtSon.Rows[i]["typeid"].ToString();
                    u.UserCode = dtSon.Rows[i]["UserCode"].ToString();
                    u.UserName = dtSon.Rows[i]["UserName"].ToString();
                    u.UserType = dtSon.Rows[i]["UserType"].ToString();
                    u.UserMoney = -ConvertHelper.ToDecimal(dtSon.Rows[i]["UserMoney"].ToString());
                    u.UserCardType = dtSon.Rows[i]["UserCardType"].ToString();
                    u.UserCreade = ConvertHelper.ToDecimal(dtSon.Rows[i]["UserCreade"].ToString());
                    u.PriceType = dtSon.Rows[i]["pricetype"].ToString();
                    if (!userlist.Contains(u)) {
                        userlist.Add(u);
                    }
                }        
            }
            // Returns an empty list, not null, when neither query returns rows.
            return userlist;
        }

        /// <summary>
        /// 1.2 获取库存信息-不管EC有没有这个库存--都进入库存
        /// </summary>
        /// <param name="db">db对象</param>
        /// <returns>库存信息对象</returns>
        public override List<KtypeInfo> Sync_Stock(IDataBase db) {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Shop settings are always reloaded here, unlike in Sync_Customers, where a
            // caller-supplied ShopInfo is used as given.
            ShopInfo si = new RaldalinTableLogic().GetShopInfo(db, null);
            string sqlStock = String.Empty;
            // The branch-restricted queries are used only for 芳华岩 with a non-empty StockBranchIDs;
            // any other combination falls back to querying all stock.
            if (si.CustomerName == CustomizedEnum.芳华岩 && !String.IsNullOrEmpty(si.StockBranchIDs)) {
                // Only warehouses joined to EcShopStockBranch are considered. The first statement
                // finds those with no EcShopStock row (through LEFT JOIN ... IS NULL), and the
                // second finds those whose UserCode differs from the stored KUserCode. Each is
                // limited to 20 rows.
                sqlStock = @"
                    SELECT TOP 20
                            typeId, UserCode, FullName, soncount, parid
                    FROM    stock a
                    JOIN EcShopStockBranch b ON a.TypeID=b.stockbranchid
                    LEFT JOIN [EcShopStock] c ON a.TypeID =c.KtypeID
                    WHERE   a.deleted = 0
                            AND a.soncount = 0
                            AND c.KtypeID IS NULL;
       
                    SELECT TOP 20
                            a.typeId, a.UserCode, a.FullName, a.soncount, a.parid
                    FROM    stock a
                    JOIN EcShopStockBranch b ON a.TypeID=b.stockbranchid
                    JOIN [EcShopStock] c ON a.TypeID =c.KtypeID 
                    WHERE   a.deleted = 0
                            AND a.soncount = 0
                            AND a.UserCode<>c.KUserCode;"
                    ;
            }
            else
            {
                // This is the same pair of checks for every undeleted leaf warehouse, written with
                // NOT IN and IN subqueries instead of joins.
                sqlStock = @"
                    SELECT TOP 20
                            typeId, UserCode, FullName, soncount, parid
                    FROM    stock
                    WHERE   deleted = 0
                            AND soncount = 0
                            AND ( typeid NOT IN ( SELECT    ktypeid
                                                  FROM      [EcShopStock] ) );
                    SELECT TOP 20
                            typeId, UserCode, FullName, soncount, parid
                    FROM    stock
                    WHERE   deleted = 0
                            AND soncount = 0
                            AND ( typeId IN ( SELECT    c.ktypeid
                                              FROM      EcShopStock c
                                              WHERE     c.KUserCode != UserCode
                                                        AND c.ktypeid = typeid ) )";
            }

            DataSet ds = db.GetDataSet(sqlStock);
            List<KtypeInfo> klist = new List<KtypeInfo>();
            DataTable dt = ds.Tables[0];
            // 新增
            if (dt != null && dt.Rows.Count > 0) {
                for (int i = 0; i < dt.Rows.Count; i++) {
                    KtypeInfo pi = new KtypeInfo();
                    pi.KFullName = dt.Rows[i]["FullName"].ToString();
                    pi.KtypeID = dt.Rows[i]["typeId"].ToString();
                    pi.KUserCode = dt.Rows[i]["UserCode"].ToString();
                    pi.ParID = dt.Rows[i]["parid"].ToString();
                    pi.Soncount = dt.Rows[i]["soncount"].ToString();
                    // Deduplication is by KUserCode, so two warehouses sharing a user code
                    // collapse to the first one read.
                    if (!klist.Exists(x => x.KUserCode == pi.KUserCode)) {
                        klist.Add(pi);
                    }
                }
            }
            // 修改
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0) {
                for (int i = 0; i < dt2.Rows.Count; i++) {
                    KtypeInfo pi = new KtypeInfo();
                    pi.KFullName = dt2.Rows[i]["FullName"].ToString();
                    pi.KtypeID = dt2.Rows[i]["typeId"].ToString();
                    pi.KUserCode = dt2.Rows[i]["UserCode"].ToString();
                    pi.ParID = dt2.Rows[i]["parid"].ToString();
                    pi.Soncount = dt2.Rows[i]["soncount"].ToString();
                    // Because the new-warehouse table was processed first, a modified row whose
                    // code matches an already added new row is dropped.
                    if (!klist.Exists(x => x.KUserCode == pi.KUserCode)) {
                        klist.Add(pi);
                    }
                }
            }
            // At most 40 entries result, 20 from each query.
            return klist;
        }
        /// <summary>
        /// 1.3 获取店铺身份信息
        /// </summary>
        /// <param name="db">db对象</param>
        /// <param name="parid">父级编码，根据这个获取下级</param>
        /// <returns>店铺身份信息对象</returns>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid) {
            // The top-level marker "00000" is treated as "00001", so a request for the root lists
            // the branches under "00001".
            parid = parid == "00000" ? "00001" : parid;
            // The parameter is registered on the db object before the query runs; its name must
            // match @parid in both SQL variants.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00001") {
                // BranchID is aliased to typeId so that the shared converter can read branch rows
                // like other type tables.
                sql = @"select BranchID as typeId,UserCode,FullName,soncount,parid from Branch where  deleted=0 and  parid=@parid";
            }
            else {
                sql = "select BranchID as typeId,UserCode,FullName,soncount,parid from Branch where deleted=0 and parid=@parid and parid!='root'";
            }
            DataTable dt = db.GetDataTable(sql);
            return ConvertSTypeDataTableToList(dt);
        }
        /// <summary>
        /// 1.4 获取职员信息
        /// </summary>
        /// <param name="db">db对象</param>
        /// <param name="etypeid">职员ID</param>
        /// <returns>职员信息对象</returns> 
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid) {
            // Only active employees (stop = '0') are found, and typeid '00000' is never returned.
            EmployeeInfo info = new EmployeeInfo();
            db.AddInParam("etypeid", etypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from employee where typeid=@etypeid and stop='0' and typeid<>'00000' ";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0) {
                // Null, not an empty object, signals that no matching employee exists.
                info = null;
            }
            else {
                // If several rows matched, only the first one is used.
                info.ParID = dt.Rows[0]["parid"].ToString();
                info.EtypeID = dt.Rows[0]["typeid"].ToString();
                info.EUserCode = dt.Rows[0]["usercode"].ToString();
                info.EFullName = dt.Rows[0]["fullname"].ToString();
                info.Soncount = dt.Rows[0]["soncount"].ToString();
            }
            return info;
        }
        /// <summary>
        /// 1.5 获取部门信息
        /// </summary>
        /// <param name="db">db对象</param>
        /// <param name="parid">父级编码，根据这个获取下级</param>
        /// <returns>部门信息对象</returns> 
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid) {
            // Unlike the branch lookup, "00000" is not remapped here; it is only used to choose
            // the query with the extra parid != 'root' condition.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000") {
                sql = @"select typeId,UserCode,FullName,soncount,parid from Department where  deleted=0 and  parid=@parid";
            }
            else {
                sql = "select typeId,UserCode,FullName,soncount,parid from Department where  deleted=0  and parid=@parid  and parid!='root'";
            }
            DataTable dt = db.GetDataTable(sql);
            return ConvertDTypeDTToList(dt);
        }

        /// <summary>
        /// 1.6 获取店铺身份信息
        /// </summary>
        /// <param name="db">db对象</param>
        /// <param name="stypeid">店铺ID</param>
        /// <returns>店铺身份信息对象</returns> 
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid) {
            // This lookup has no deleted filter, so a deleted branch is still returned by its ID.
            db.AddInParam("stypeid", stypeid);
            string sql = "select BranchID as typeid,usercode,fullname,soncount,parid from Branch where BranchID=@stypeid";
            DataTable dt = db.GetDataTable(sql);
            List<StypeInfo> list = ConvertSTypeDataTableToList(dt);
            // An unknown ID yields null rather than an empty StypeInfo.
            if (list.Count == 0) {
                return null;
            }
            return list[0];
        }

        /// <summary>
        /// 1.7 获取部门信息
        /// </summary>
        /// <param name="db">db对象</param>
        /// <param name="dtypeid">部门ID</param>
        /// <returns>部门信息对象</returns> 
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid) {
            // As with branches, deleted departments are not filtered out of this single-row
            // lookup.
            db.AddInParam("dtypeid", dtypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from Department where typeid=@dtypeid";
            DataTable dt = db.GetDataTable(sql);
            List<DtypeInfo> list = ConvertDTypeDTToList(dt);
            // Null is returned when the department ID matches nothing; otherwise the first
            // converted row is returned.
            if (list.Count == 0) {
                return null;
            }
            return list[0];
        }
    }
}
