/*
 * Reads records from the source database's employee, btype, stock, VIPCards and sysdata tables and
 * hands them to the sync layer as model objects. Tree lookups return the rows under a parent id,
 * and single lookups return one row by id or user code, or null. The Sync_ methods return small
 * batches of rows that are missing from, or differ from, the matching EcShop mirror tables, and
 * the delete lists return mirror rows whose source row is gone, deleted or stopped. The paged
 * search methods pass a SQL filter to private helpers that set up the stateful IDataBase query
 * builder and read one page. Several overrides return null instead of a list, so callers must
 * check for null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.Base
{
    /// <summary>
    /// Overrides the shared sync configuration with queries for this software's schema; each method
    /// reads through the IDataBase it is given, or falls back to DatabaseContext.GetSoftDB() where
    /// it checks for null.
    /// </summary>
    public class BaseConfig : Raldalin.Business.SyncDo.Software.BaseConfig
    {

        /// <summary>
        /// Returns the non-deleted employee rows whose parid equals the argument. A parid with no
        /// children gives an empty list, not null. When the argument is "00000", the query also
        /// adds parid != '0'.
        /// </summary>
        public override List<Models.Model.EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            List<Models.Model.EmployeeInfo> list = new List<Models.Model.EmployeeInfo>();
            // The named parameter is added to db before GetDataTable runs, so @parid binds in
            // whichever SQL string is chosen below.
            db.AddInParam("parid", parid);
            string selectSql = "";
            if (parid != "00000")
            {
                selectSql = @"select etypeid,eusercode,efullname,soncount,parid from employee where   deleted=0   and parid=@parid";
            }
            else { selectSql = @"select etypeid,eusercode,efullname,soncount,parid from employee where   deleted=0   and parid=@parid and  parid!='0'"; }
            DataTable dt = db.GetDataTable(selectSql);

            // Each row becomes one new EmployeeInfo with every column turned into a string,
            // Soncount included; rows stay in the order the database returns them.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.EmployeeInfo dx = new Models.Model.EmployeeInfo();
                dx.EtypeID = dt.Rows[i]["etypeid"].ToString();
                dx.EFullName = dt.Rows[i]["efullname"].ToString();
                dx.EUserCode = dt.Rows[i]["eusercode"].ToString();
                dx.ParID = dt.Rows[i]["parid"].ToString();
                dx.Soncount = dt.Rows[i]["soncount"].ToString();

                list.Add(dx);
            }
            return list;
        }


        /// <summary>
        /// Looks up one employee by user code among rows with soncount 0 and deleted 0. With no
        /// ORDER BY, TOP 1 returns whichever match the database yields first if several rows share
        /// the code.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string employeusercode)
        {
            Models.Model.EmployeeInfo dx = new Models.Model.EmployeeInfo();

            db.AddInParam("employeusercode", employeusercode);
            string selectSql = @"select top 1 etypeid,eusercode,efullname,soncount,Parid from employee where eusercode=@employeusercode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(selectSql);
            // A null table or zero rows turns the result into null, so callers must check for null
            // rather than for empty fields.
            if (dt == null || dt.Rows.Count == 0)
            {
                dx = null;
            }
            else
            {
                dx.EtypeID = dt.Rows[0]["etypeid"].ToString();
                dx.EUserCode = dt.Rows[0]["eusercode"].ToString();
                dx.EFullName = dt.Rows[0]["efullname"].ToString();
                dx.Soncount = dt.Rows[0]["soncount"].ToString();
                dx.ParID = dt.Rows[0]["Parid"].ToString();
            }

            return dx;
        }

        /// <summary>
        /// Same pattern as the employee tree lookup, run on btype: returns the non-deleted children
        /// of parid, and for "00000" adds the parid != '0' condition.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<Models.Model.BtypeInfo> list = new List<Models.Model.BtypeInfo>();
            db.AddInParam("parid", parid);
            string selectSql = "";
            if (parid != "00000")
            {
                selectSql = @"select btypeid,busercode,bfullname,soncount,parid from btype where   deleted=0   and parid=@parid";
            }
            else { selectSql = @"select btypeid,busercode,bfullname,soncount,parid from btype where   deleted=0   and parid=@parid and parid!='0'"; }
            DataTable dt = db.GetDataTable(selectSql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.BtypeInfo dx = new Models.Model.BtypeInfo();
                dx.BtypeID = dt.Rows[i]["btypeid"].ToString();               
                dx.BFullName = dt.Rows[i]["bfullname"].ToString();
                dx.BUserCode = dt.Rows[i]["busercode"].ToString();
                dx.ParID = dt.Rows[i]["parid"].ToString();
                dx.Soncount = dt.Rows[i]["soncount"].ToString();

                list.Add(dx);
            }
            return list;
        }



        /// <summary>
        /// Returns null; this software supplies no default account table.
        /// </summary>
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// Returns null instead of a list; callers that loop over the result must check for null
        /// first.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }

        /// <summary>
        /// Returns null; no full stype list is read for this software.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// Returns null whatever type is passed; no price rows are read.
        /// </summary>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            return null;
        }

        /// <summary>
        /// Returns null; no dtype tree is read for this software.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }

        /// <summary>
        /// Returns null for any stypeid.
        /// </summary>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            return null;
        }

        /// <summary>
        /// Returns null for any dtypeid.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            return null;
        }



        /// <summary>
        /// Returns the non-deleted stock rows directly under parid as KtypeInfo. The "00000" case
        /// adds the extra parid != '0' condition, and an empty result gives an empty list.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            List<Models.Model.KtypeInfo> list = new List<KtypeInfo>();
            db.AddInParam("parid", parid);
            string selectSql = "";
            if (parid != "00000")
            {
                selectSql = @"select ktypeid,kusercode,kfullname,soncount,parid from stock where   deleted=0   and parid=@parid";

            }
            else { selectSql = @"select ktypeid,kusercode,kfullname,soncount,parid from stock where   deleted=0   and parid=@parid  and parid!='0'"; }
            DataTable dt = db.GetDataTable(selectSql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.KtypeInfo dx = new Models.Model.KtypeInfo();
                dx.KtypeID = dt.Rows[i]["ktypeid"].ToString();
                dx.KFullName = dt.Rows[i]["kfullname"].ToString();
                dx.KUserCode = dt.Rows[i]["kusercode"].ToString();
                dx.ParID = dt.Rows[i]["parid"].ToString();
                dx.Soncount = dt.Rows[i]["soncount"].ToString();

                list.Add(dx);
            }
            return list;
        }

        /// <summary>
        /// Looks up a stock row by ktypeid with no deleted or soncount filter, so deleted rows and
        /// rows with children can also be returned; null when nothing matches.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            Models.Model.KtypeInfo dx = new Models.Model.KtypeInfo();

            db.AddInParam("ktypeid", ktypeid);
            string selectSql = @"select ktypeid,kusercode,kfullname,soncount,parid from stock where ktypeid=@ktypeid";
            DataTable dt = db.GetDataTable(selectSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                dx = null;
            }
            else
            {
                dx.KtypeID = dt.Rows[0]["ktypeid"].ToString();
                dx.KUserCode = dt.Rows[0]["kusercode"].ToString();
                dx.KFullName = dt.Rows[0]["kfullname"].ToString();
                dx.Soncount = dt.Rows[0]["soncount"].ToString();
                dx.ParID = dt.Rows[0]["parid"].ToString();
            }

            return dx;
        }

        /// <summary>
        /// Looks up stock by user code, limited to soncount 0 and not deleted. There is no TOP, so
        /// every match is fetched but only row 0 is used.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            Models.Model.KtypeInfo dx = new Models.Model.KtypeInfo();

            db.AddInParam("kusercode", kusercode);
            string selectSql = @"select ktypeid,kusercode,kfullname,soncount,parid from stock where kusercode=@kusercode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(selectSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                dx = null;
            }
            else
            {
                dx.KtypeID = dt.Rows[0]["ktypeid"].ToString();
                dx.KUserCode = dt.Rows[0]["kusercode"].ToString();
                dx.KFullName = dt.Rows[0]["kfullname"].ToString();
                dx.Soncount = dt.Rows[0]["soncount"].ToString();
                dx.ParID = dt.Rows[0]["parid"].ToString();
                // StypeID is not read from the table; every match gets the fixed value "00001".
                dx.StypeID = "00001";
            }

            return dx;
        }


        /// <summary>
        /// Looks up a btype row by btypeid with no deleted, stopped or soncount filter; null when
        /// absent.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            Models.Model.BtypeInfo dx = new Models.Model.BtypeInfo();

            db.AddInParam("btypeid", btypeid);
            string selectSql = @"select btypeid,busercode,bfullname,soncount,parid from btype where btypeid=@btypeid";
            DataTable dt = db.GetDataTable(selectSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                dx = null;
            }
            else
            {
                dx.BtypeID = dt.Rows[0]["btypeid"].ToString();
                dx.BUserCode = dt.Rows[0]["busercode"].ToString();
                dx.BFullName = dt.Rows[0]["bfullname"].ToString();
                dx.Soncount = dt.Rows[0]["soncount"].ToString();
                dx.ParID = dt.Rows[0]["parid"].ToString();
            }

            return dx;
        }

        /// <summary>
        /// Looks up a btype by user code, accepting only rows with soncount 0 that are not deleted
        /// and have isstop 0. A stopped customer therefore returns null even if the code exists.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            Models.Model.BtypeInfo dx = new Models.Model.BtypeInfo();

            db.AddInParam("usercode", usercode);
            string selectSql = @"select btypeid,busercode,bfullname,soncount,parid from btype where busercode=@usercode and soncount=0 and deleted=0 and  isstop=0";
            DataTable dt = db.GetDataTable(selectSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                dx = null;
            }
            else
            {
                dx.BtypeID = dt.Rows[0]["btypeid"].ToString();
                dx.BUserCode = dt.Rows[0]["busercode"].ToString();
                dx.BFullName = dt.Rows[0]["bfullname"].ToString();
                dx.Soncount = dt.Rows[0]["soncount"].ToString();
                dx.ParID = dt.Rows[0]["parid"].ToString();
            }
            return dx;
        }


        /// <summary>
        /// Looks up an employee by etypeid with no deleted or soncount filter; null when no row has
        /// that id.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            Models.Model.EmployeeInfo dx = new Models.Model.EmployeeInfo();

            db.AddInParam("etypeid", etypeid);
            string selectSql = @"select etypeid,eusercode,efullname,soncount,parid from employee where etypeid=@etypeid";
            DataTable dt = db.GetDataTable(selectSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                dx = null;
            }
            else
            {
                dx.ParID = dt.Rows[0]["parid"].ToString();
                dx.EtypeID = dt.Rows[0]["etypeid"].ToString();
                dx.EUserCode = dt.Rows[0]["eusercode"].ToString();
                dx.EFullName = dt.Rows[0]["efullname"].ToString();
                dx.Soncount = dt.Rows[0]["soncount"].ToString();
            }

            return dx;
        }



        /// <summary>
        /// Returns up to 20 stock rows that need pushing, keeping only the first row for each user
        /// code.
        /// </summary>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            // A null db falls back to the source database from DatabaseContext, so callers may
            // pass null.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // The left join keeps rows with soncount 0, not deleted and with a non-empty code. It
            // then selects rows that have no EcShopStock match, or whose code or full name differs
            // from the mirror. Once the mirror catches up, a row drops out of later batches.
            string sqlstock = @"
                SELECT TOP 20
                        s.ktypeid, s.kusercode, s.kfullname, s.soncount, s.parid
                FROM    stock s
                        LEFT JOIN [EcShopStock] ecs ON s.ktypeid = ecs.KtypeID
                WHERE   s.deleted = 0 AND s.kusercode <> '' AND s.soncount = 0 
		                AND ( ( ecs.KtypeID IS NULL ) OR ( s.kusercode != ecs.KUserCode OR s.kfullname != ecs.KFullName) )";
            DataTable dtstock = db.GetDataTable(sqlstock);
            List<KtypeInfo> list = new List<KtypeInfo>();
            for (int i = 0; i < dtstock.Rows.Count; i++)
            {
                Models.Model.KtypeInfo si = new Models.Model.KtypeInfo();
                si.KFullName = dtstock.Rows[i]["kfullname"].ToString();
                si.KtypeID = dtstock.Rows[i]["ktypeid"].ToString();
                si.KUserCode = dtstock.Rows[i]["kusercode"].ToString();
                si.ParID = dtstock.Rows[i]["parid"].ToString();
                si.Soncount = dtstock.Rows[i]["soncount"].ToString();

                // Dedupes on KUserCode: if two returned ktypeids share code "A01", only the first
                // one read is added.
                if (list.Exists(x => x.KUserCode == si.KUserCode) == false)
                {
                     list.Add(si);
                }
            }
            return list;
        }


        /// <summary>
        /// Returns up to 20 employees with soncount 0, not deleted and parid not '0' that are
        /// either absent from EcShopEmployee or stored there under a different user code.
        /// </summary>
        public override List<Models.Model.EmployeeInfo> Sync_Employees(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<Models.Model.EmployeeInfo> list = new List<Models.Model.EmployeeInfo>();
            // The first subquery catches new employees by cardid, and the second catches ones
            // whose mirrored UserCode no longer matches eUserCode. A name change alone does not
            // select a row.
            string sqlempl = @"
SELECT TOP 20
        etypeid, eusercode, efullname, soncount, parid
FROM    employee e
WHERE   soncount = '0'
        AND deleted = 0
        AND parid != '0'
        AND ( etypeid NOT IN ( SELECT   cardid
                               FROM     [EcShopEmployee] )
              OR etypeid IN ( SELECT    c.cardid
                              FROM      EcShopEmployee c
                              WHERE     c.UserCode != e.eUserCode
                                        AND c.cardid = e.etypeid )
            )";
            // The loop starts on the same line as the query and reads every returned row.
            DataTable dtempl = db.GetDataTable(sqlempl); for (int i = 0; i < dtempl.Rows.Count; i++)
            {
                Models.Model.EmployeeInfo dx = new Models.Model.EmployeeInfo();
                dx.EtypeID = dtempl.Rows[i]["etypeid"].ToString();
                dx.EFullName = dtempl.Rows[i]["efullname"].ToString();
                dx.EUserCode = dtempl.Rows[i]["eusercode"].ToString();
                dx.ParID = dtempl.Rows[i]["parid"].ToString();
                dx.Soncount = dtempl.Rows[i]["soncount"].ToString();
                // Contains tests against the items already in the list using EmployeeInfo's own
                // equality.
                if (list.Contains(dx) == false)
                {
                     list.Add(dx);
                }
            }
            return list;
        }




        /// <summary>
        /// Maps the shop's order type to a voucher type string: "2" gives "11", and "1" or any
        /// other value, including null, gives "8".
        /// </summary>
        public override string GetVchType(Models.Model.ShopInfo si)
        {
            string vchtype = "8";
            switch (si.softordertype)
            {
                case "1": vchtype = "8"; break;
                case "2": vchtype = "11"; break;
                default: vchtype = "8"; break;

            }
            return vchtype;
        }


        /// <summary>
        /// Returns VIP card holders to push: up to userCount cards not yet in EcShopUser, plus up
        /// to 15 whose mirrored name or code differs. It returns null if anything throws.
        /// </summary>
        public override List<Models.Model.UserInfo> Sync_Users(IDataBase db, Models.Model.ShopInfo si, int userCount)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            try
            {
                List<Models.Model.UserInfo> list = new List<UserInfo>();
                // Caps the batch at 30, so a request for 50 asks for 30 new cards, and at most 45
                // rows come back with the changed ones.
                if (userCount > 30)
                {
                    userCount = 30;
                }
                // userCount is an int, so concatenating it into TOP produces only a number. UNION
                // drops rows that appear in both halves. UserType is a fixed literal and
                // UserCreade is always 0.
                string sql = @"
                SELECT TOP " + userCount + @"
                        a.cardid, a.cardno AS UserCode, a.HolderName AS UserName, '会员' AS UserType, a.CurSave AS UserMoney,
                        b.CardTypeName AS UserCardType, 0 AS UserCreade
                FROM    VIPCards a
                        LEFT JOIN VIPCardTypes b ON a.cardtypeid = b.cardtypeid
                        LEFT JOIN [EcShopUser] e ON a.cardid = e.CardID
                        LEFT JOIN EcShopUser f ON a.cardid = e.CardID
                WHERE   e.CardID IS NULL
                UNION
                SELECT TOP 15
                        a.cardid, a.cardno AS UserCode, a.HolderName AS UserName, '会员' AS UserType, a.CurSave AS UserMoney,
                        b.CardTypeName AS UserCardType, 0 AS UserCreade
                FROM    VIPCards a
                        LEFT JOIN VIPCardTypes b ON a.cardtypeid = b.cardtypeid
                WHERE   ( a.cardid IN ( SELECT  c.cardid
                                        FROM    EcShopUser c
                                        WHERE   ( c.username != a.HolderName
                                                  OR c.usercode != a.cardno
                                                )
                                                AND c.cardid = a.cardid ) )";
                DataTable dt = db.GetDataTable(sql);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Models.Model.UserInfo pi = new Models.Model.UserInfo();
                    pi.UserID = dt.Rows[i]["cardid"].ToString();
                    pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                    pi.UserName = dt.Rows[i]["UserName"].ToString();
                    pi.UserType = dt.Rows[i]["UserType"].ToString();
                    // The balance is read as text and converted with ConvertHelper.ToDecimal
                    // rather than cast from the column type.
                    pi.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    pi.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    pi.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    // Card holders always get PriceType "-1".
                    pi.PriceType = "-1";
                    if (!list.Contains(pi))
                    {
                        list.Add(pi);
                    }

                }

                return list;
            }
            catch
            {
                // Any exception, from the query or from conversion, is swallowed and reported as
                // null rather than an empty list.
                return null;
            }

        }


        /// <summary>
        /// Returns btype customers to push: up to userCount not yet in EcShopCustomer, plus up to
        /// 50 whose mirror differs. Null is returned on any exception.
        /// </summary>
        public override List<UserInfo> Sync_Customers(IDataBase db, Models.Model.ShopInfo si, int userCount)
        {

            if (db == null)
                db = DatabaseContext.GetSoftDB();

            try
            {
                List<UserInfo> list = new List<UserInfo>();

                // Same cap of 30 as Sync_Users; it applies only to the new-customer half, not the
                // 50 changed rows.
                if (userCount > 30)
                {
                    userCount = 30;
                }
                // Selects customers whose btypeid has no row in EcShopCustomer.
                string sqlBtypeDeleted = "  btypeid not in (select cardid from [EcShopCustomer])";
                // A change is detected on name, code, balance or mapped price type. The mirror
                // stores the balance negated (see below), so -c.UserMoney is compared with
                // ARTotal. For example, ARTotal 120 is stored as -120 and compares as 120, which
                // is equal, so the row is not selected.
                string sqlBTypeChanged = "btypeid in(select c.cardid from EcShopCustomer c where (c.username!=a.bfullname or c.usercode!=a.busercode or -c.UserMoney!=a.ARTotal or c.pricetype!=case  when a.pricetype='1' then '2' when a.pricetype='2' then '3' when a.pricetype='3' then '4' when a.pricetype='4' then '0' else '-1' end) and c.cardid=a.btypeid)";
                // The CASE maps the source price type: '1' becomes '2', '2' becomes '3', '3'
                // becomes '4', '4' becomes '0', and any other value or null becomes '-1'. It must
                // stay identical to the mapping in the change filter, or unchanged rows would be
                // picked up on every run.
                string sqlbtype = @"
                    SELECT DISTINCT TOP " + userCount + @"
                            btypeid, busercode AS UserCode, bfullname AS UserName, '客户' AS UserType, ARTotal AS UserMoney,
                            '' AS UserCardType, 0 AS UserCreade, CASE WHEN pricetype = '1' THEN '2'
                                                                      WHEN pricetype = '2' THEN '3'
                                                                      WHEN pricetype = '3' THEN '4'
                                                                      WHEN pricetype = '4' THEN '0'
                                                                      ELSE '-1'
                                                                 END AS pricetype
                    FROM    btype a
                    WHERE   deleted = 0 AND soncount = 0 AND isstop = 0 and " + sqlBtypeDeleted;

                // The second half of the UNION appends the changed-customer filter. Both halves
                // select only rows that are not deleted, not stopped and have soncount 0.
                sqlbtype = sqlbtype + @"
                    UNION
                    SELECT DISTINCT TOP 50
                            btypeid, busercode AS UserCode, bfullname AS UserName, '客户' AS UserType, ARTotal AS UserMoney,
                            '' AS UserCardType, 0 AS UserCreade, CASE WHEN pricetype = '1' THEN '2'
                                                                      WHEN pricetype = '2' THEN '3'
                                                                      WHEN pricetype = '3' THEN '4'
                                                                      WHEN pricetype = '4' THEN '0'
                                                                      ELSE '-1'
                                                                 END AS pricetype
                    FROM    btype a
                    WHERE   deleted = 0 AND soncount = 0 AND isstop = 0 and " + sqlBTypeChanged;
                DataTable dt = db.GetDataTable(sqlbtype);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo pi = new UserInfo();
                    pi.UserID = dt.Rows[i]["btypeid"].ToString();
                    pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                    pi.UserName = dt.Rows[i]["UserName"].ToString();
                    pi.UserType = dt.Rows[i]["UserType"].ToString();
                    // ARTotal is negated when stored, so a receivable of 120 becomes UserMoney
                    // -120. The change filter above depends on this sign.
                    pi.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    pi.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    pi.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    pi.PriceType = dt.Rows[i]["pricetype"].ToString();
                    if (!list.Contains(pi))
                    {
                        list.Add(pi);
                    }
                }
                return list;
            }
            catch
            {
                return null;
            }

        }



        public override List<Models.Model.UserInfo> GetAllSoftWareCustomersByComment(IDataBase db, Models.Model.ShopInfo si)
        {
            return null;
        }



        public override List<UserInfo> Sync_Supplys(IDataBase db, Models.Model.ShopInfo si)
        {
            return null;
        }






        /// <summary>
        /// Reads the 'period' value from sysdata. It returns "0" when no row exists, and also when
        /// the query throws.
        /// </summary>
        public override string GetPeriod(IDataBase db)
        {
            try
            {
                string sql = "select top 1 SubValue from sysdata where SubName='period'";

                DataTable dt = db.GetDataTable(sql);

                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";
                }
                else
                {
                    return dt.Rows[0]["SubValue"].ToString();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as errors with the exception message before falling back to
                // "0", so a bad connection looks like period "0" to the caller.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }

        }

        /// <summary>
        /// Returns up to 50 EcShopEmployee mirror rows whose cardid no longer exists in employee,
        /// or whose source row is deleted or stopped, so the other side can remove them.
        /// </summary>
        public override List<Models.Model.EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<Models.Model.EmployeeInfo> list = new List<Models.Model.EmployeeInfo>();
            string sqlemployee = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT etypeid  FROM employee b)
 OR a.CardID IN (SELECT etypeid  FROM employee b WHERE b.[deleted]=1 OR b.isStop=1)";

            DataTable dtemployee = db.GetDataTable(sqlemployee);
            for (int i = 0; i < dtemployee.Rows.Count; i++)
            {
                Models.Model.EmployeeInfo dx = new Models.Model.EmployeeInfo();
                dx.EtypeID = dtemployee.Rows[i]["CardID"].ToString();
                dx.EFullName = dtemployee.Rows[i]["UserName"].ToString();
                dx.EUserCode = dtemployee.Rows[i]["UserCode"].ToString();
                // Only id, name and code come from the mirror; ParID and Soncount are left empty.
                dx.ParID = "";
                dx.Soncount = "";
                // Status "5" is set on every returned item.
                dx.Status = "5";
                if (!list.Contains(dx))
                {
                    list.Add(dx);
                }
            }
            return list;
        }

        /// <summary>
        /// Same deletion check for EcShopCustomer against btype: the id is missing, deleted or
        /// stopped. The batch is capped at 50 and Status is "5".
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<UserInfo> list = new List<UserInfo>();

            string sqlCustomer = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT btypeid  FROM btype b)
 OR a.CardID IN (SELECT btypeid  FROM btype b WHERE ( b.[deleted]=1 OR b.isStop=1))";
            DataTable dtCustomer = db.GetDataTable(sqlCustomer);
            for (int i = 0; i < dtCustomer.Rows.Count; i++)
            {
                UserInfo pi = new UserInfo();
                pi.UserID = dtCustomer.Rows[i]["CardID"].ToString();
                pi.UserName = dtCustomer.Rows[i]["UserName"].ToString();
                pi.UserCode = dtCustomer.Rows[i]["UserCode"].ToString();
                pi.Status = "5";
                if (!list.Contains(pi))
                {
                    list.Add(pi);
                }
            }
            return list;
        }

        /// <summary>
        /// Checks EcShopSupply against btype with the same missing, deleted or stopped rule and
        /// returns at most 50 items, each with Status "5".
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {

            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<UserInfo> list = new List<UserInfo>();

            string sqlSupply = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT btypeid  FROM btype b)
 OR a.CardID IN (SELECT btypeid  FROM btype b WHERE ( b.[deleted]=1 OR b.isStop=1))";
            DataTable dtSupply = db.GetDataTable(sqlSupply);
            for (int i = 0; i < dtSupply.Rows.Count; i++)
            {
                UserInfo pi = new UserInfo();
                pi.UserID = dtSupply.Rows[i]["CardID"].ToString();
                pi.UserName = dtSupply.Rows[i]["UserName"].ToString();
                pi.UserCode = dtSupply.Rows[i]["UserCode"].ToString();
                pi.Status = "5";
                if (!list.Contains(pi))
                {
                    list.Add(pi);
                }
            }
            return list;
        }





        /// <summary>
        /// Pages card holders that already have a row in EcShopUser; the filter is combined with
        /// the name and code search in GetSoftSynchronizUser.
        /// </summary>
        public override List<Models.Model.UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "c.cardid in (select cardid from EcShopUser)";
            return GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out  rowCount, out  pageCount);
        }

        /// <summary>
        /// The complement of the method above: card holders with no EcShopUser row.
        /// </summary>
        public override List<Models.Model.UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " c.cardid not in (select cardid from [EcShopUser])";
            return   GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out  rowCount, out  pageCount);
        }

      

        /// <summary>
        /// Pages btype customers whose btypeid is already mirrored in EcShopCustomer.
        /// </summary>
        public override List<Models.Model.UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "b.btypeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out  rowCount, out  pageCount);
        }

        /// <summary>
        /// Pages btype customers not yet mirrored in EcShopCustomer.
        /// </summary>
        public override List<Models.Model.UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.btypeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out  rowCount, out  pageCount);
        }

        /// <summary>
        /// Supplier paging returns null with zero row and page counts, so the out values are still
        /// assigned.
        /// </summary>
        public override List<Models.Model.UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// Same as above for unsynced suppliers: null list, zero counts.
        /// </summary>
        public override List<Models.Model.UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// Pages employees whose etypeid appears in EcShopEmployee.
        /// </summary>
        public override List<Models.Model.EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " etypeid in (select distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out  rowCount, out  pageCount);
        }

        /// <summary>
        /// Pages employees whose etypeid is absent from EcShopEmployee.
        /// </summary>
        public override List<Models.Model.EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " etypeid not in (select  distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out  rowCount, out  pageCount);
        }



        /// <summary>
        /// Builds a paged query on db and reads one page of employees. Every builder call must come
        /// before GetResultToTable, which runs the query and fills the row and page counts.
        /// </summary>
        private List<Models.Model.EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Pages hold 20 rows, so pageCount comes from rowCount in steps of 20, as computed by
            // GetResultToTable.
            db.PageSize = 20;
            StringHelper tables = new StringHelper();
            tables.Append(" employee ");
            StringHelper sbColumns = new StringHelper();
            sbColumns.Append("etypeid as typeid,eusercode as usercode,efullname as fullname");
            db.AddSelect(tables.ToString(), "etypeid");
            // Excludes the row with id '00000' and keeps only rows that are not deleted and have
            // soncount 0.
            db.AddFilter("etypeid<>'00000'");
            db.AddWhere("deleted", "0");
            db.AddWhere("soncount", "0");
            db.ColumnNames = sbColumns.ToString();
            // AddWhereByTextBox adds a Like filter on code and name from the search boxes; what it
            // does with an empty box is left to IDataBase.
            db.AddWhereByTextBox("eusercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("efullname", name, QueryOperator.Like);
            // The caller's in or not in filter is added last.
            db.AddFilter(filterSQL);
            // The column aliases typeid, usercode and fullname set here are the names read back in
            // the loop.
            DataTable dt = db.GetResultToTable(current_page, out  rowCount, out  pageCount);
            List<Models.Model.EmployeeInfo> EmployeeList = new List<Models.Model.EmployeeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.EmployeeInfo ei = new Models.Model.EmployeeInfo();
                ei.EtypeID = dt.Rows[i]["typeid"].ToString();
                ei.EUserCode = dt.Rows[i]["UserCode"].ToString();
                ei.EFullName = dt.Rows[i]["fullname"].ToString();
                if (!EmployeeList.Contains(ei))
                {
                    EmployeeList.Add(ei);
                }
            }
            return EmployeeList;
        }



        /// <summary>
        /// Pages btype customers with soncount 0 that are neither deleted nor stopped, newest
        /// btypeid first, and returns them as UserInfo.
        /// </summary>
        private List<Models.Model.UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tables = new StringHelper();
            tables.Append(" btype b ");
            StringHelper sbColumns = new StringHelper();
            // The shop info is read through the same db before any paging state is added to it.
            Models.Model.ShopInfo si = new BsCode.RaldalinTableLogic().GetShopInfo(db, null);
            // When the shop's AppKey and AppSecret equal these two literals, the balance column is
            // ARTotal minus YRTotal. Otherwise it is ARTotal alone. For example, ARTotal 200 and
            // YRTotal 50 give 150 in the first case and 200 in the second.
            if (si != null && si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
            {
                // Both column lists return stypeid '00001' and pricetype 0 for every row;
                // pricetype does not use the mapping from Sync_Customers.
                sbColumns.Append(@"'00001'  as stypeid,b.btypeid as typeid,b.busercode as UserCode,b.bfullname as UserName,
                '客户' as UserType,(b.ARTotal-b.YRTotal) as UserMoney, 0 as UserCreade, '' as UserCardType,0 As pricetype");
            }
            else
            {
                sbColumns.Append(@"'00001' as stypeid,b.btypeid as typeid,b.busercode as UserCode,b.bfullname as UserName,'客户' as UserType,
                    ARTotal as UserMoney,0 as UserCreade, '' as UserCardType,0 as pricetype ");
            }

            db.AddSelect(tables.ToString(), "b.btypeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.isstop", "0");
            // Sorting by btypeid descending makes the page order stable between calls.
            db.SortColumnNames = "b.btypeid desc";
            db.ColumnNames = sbColumns.ToString();
            db.AddWhereByTextBox("b.busercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.bfullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out  rowCount, out  pageCount);
            List<Models.Model.UserInfo> UserList = new List<Models.Model.UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.UserInfo pi = new Models.Model.UserInfo();
                pi.UserID = dt.Rows[i]["typeid"].ToString();
                pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                pi.UserName = dt.Rows[i]["UserName"].ToString();
                pi.UserType = dt.Rows[i]["UserType"].ToString();
                // The balance is negated the same way as in Sync_Customers, so 150 is shown as
                // -150.
                pi.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                pi.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                pi.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                pi.Stypeid = dt.Rows[i]["stypeid"].ToString();
                pi.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!UserList.Contains(pi))
                {
                    UserList.Add(pi);
                }
            }
            return UserList;
        }

        /// <summary>
        /// Pages VIP cards joined to their card types, newest issue date first. The id comes from
        /// the vipcardid alias and the balance from Sumsave.
        /// </summary>
        private List<Models.Model.UserInfo> GetSoftSynchronizUser(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tables = new StringHelper();
            // The two tables are listed comma-separated; the filter on the next lines supplies the
            // join condition.
            tables.Append(" vipcards c,vipcardtypes t ");
            StringHelper sbColumns = new StringHelper();
            sbColumns.Append(@"handoutdate as createdate,cardid as vipcardid,cardno as UserCode,
                            holdername as username,'会员' as UserType,Sumsave as usermoney,
                            cardtypename as UserCardType,0 as UserCreade");
            db.AddSelect(tables.ToString(), "c.cardid");
            // Without this filter, every card would pair with every card type.
            db.AddFilter("c.cardtypeid = t.cardtypeid");
            db.ColumnNames = sbColumns.ToString();
            db.AddWhereByTextBox("cardno", no, QueryOperator.Like);
            db.AddWhereByTextBox("holdername", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Sorting by handoutdate descending makes page 1 show the most recently issued cards.
            db.SortColumnNames = "c.handoutdate desc";
            DataTable dt = db.GetResultToTable(current_page, out  rowCount, out  pageCount);
            List<Models.Model.UserInfo> UserList = new List<Models.Model.UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.UserInfo pi = new Models.Model.UserInfo();
                pi.UserID = dt.Rows[i]["vipcardid"].ToString();
                pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                pi.UserName = dt.Rows[i]["UserName"].ToString();
                pi.UserType = dt.Rows[i]["UserType"].ToString();
                // Unlike customers, card balances are not negated here.
                pi.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                pi.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                pi.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                // Cards get PriceType "-1", as in Sync_Users.
                pi.PriceType = "-1";
                if (!UserList.Contains(pi))
                {
                    UserList.Add(pi);
                }
            }
            return UserList;
        }
    }
}
