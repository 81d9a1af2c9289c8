/*
 * Maps the DRP_OBNOTEC database's Bas_Clerk, Sys_Op, Bas_Dealer and Bas_Store tables onto the sync
 * models by overriding BaseConfig members. Each querying lookup adds its named parameter to the
 * IDataBase object, runs one SQL text and copies the aliased columns of each row into
 * EmployeeInfo, BtypeInfo, KtypeInfo or UserInfo as strings. Single-row lookups return null when
 * nothing matches. Sync_Stock, Sync_Customers and Sync_Supplys compare Bas_Store and Bas_Dealer
 * with the EcShopStock, EcShopCustomer and EcShopSupply tables to pick rows that are new or
 * changed, and two of the GetAllSoftWareDelete methods pick EcShop rows whose source row is gone.
 * Paged customer and supplier listings go through two private helpers that set paging, columns and
 * filters on the passed db before fetching one page.
 */
using System;  
using System.Collections.Generic;  
using System.Data;  
using Raldalin.Infrastructure.Utilities; 
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
namespace  Raldalin.Business.SyncDo.Version.GRASP.DRP_OBNOTEC
{
    /// <summary>
    /// Each method works on the IDataBase passed in; Sync_Stock, Sync_Customers, Sync_Supplys and
    /// the two querying delete methods fall back to DatabaseContext.GetSoftDB() when it is null,
    /// while the other querying lookups call db directly, so a null db throws
    /// NullReferenceException there.
    /// </summary>
    public class Config:Raldalin.Business.SyncDo.Software.BaseConfig
    {
        #region 获取商品类种集合
        /// <summary>
        /// Returns null for any parid; no query is run and db is not touched.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }
        #endregion
        #region 获取商品类种集合
        /// <summary>
        /// Returns null without reading db.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            return null;
        }
        #endregion
        #region 获取商品价格类别集合
        ///<summary>
        ///获取商品价格类别集合
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="type">价格类别ID</param>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            return null;
        }
        #endregion

        #region 获取职员种类集合
        ///<summary>
        ///获取职员种类集合
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="parid">父节点ID</param>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            List<EmployeeInfo> list = new List<EmployeeInfo>();
          
            // The name given here must match @parid in the SQL text, and it has to be added before
            // GetDataTable so the query can bind it.
            db.AddInParam("parid", parid);

            string osql = @"select _ID as ID,TNode AS typeid ,code as UserCode,FullName,pnode as parid,totalsons as soncount from Bas_Clerk WHERE flag=0 and pnode=@parid";


            // dt is used without a null check, so GetDataTable must return a table even when no
            // row matches.
            DataTable dt = db.GetDataTable(osql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo ei = new EmployeeInfo();
                // DataRow looks columns up by name case-insensitively, so "fullname" and
                // "usercode" find the FullName and UserCode aliases; a NULL column becomes an
                // empty string, since DBNull.ToString returns "".
                ei._ID = dt.Rows[i]["ID"].ToString();
                ei.EtypeID = dt.Rows[i]["typeid"].ToString();
                ei.EFullName = dt.Rows[i]["fullname"].ToString();
                ei.EUserCode = dt.Rows[i]["usercode"].ToString();
                ei.ParID = dt.Rows[i]["parid"].ToString();
                ei.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(ei);
            }
            return list;
        }

         ///<summary>
        ///根据职员编码获取职员对象
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db</param>
        ///<param name="eusercode">职员编码</param>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string eusercode)
        {
            EmployeeInfo ei = new EmployeeInfo();
         
            db.AddInParam("eusercode", eusercode);

            // parid and soncount come from constants in the SQL, not from the table: the literal
            // 00000 is a number in SQL, so ParID reads back as "0", and Soncount is always "0".
            string osql = @"select _ID as ID,TNode AS typeid ,code as UserCode,FullName,00000 as parid,0 as soncount  from Sys_Op WHERE flag=0 and code=@eusercode";

            

            DataTable dt = db.GetDataTable(osql);
            if (dt == null || dt.Rows.Count == 0)
            {
                // Replacing ei with null discards the empty object built above; callers tell "not
                // found" apart from "found" only by this null.
                ei = null;
            }
            else
            {
                ei._ID = dt.Rows[0]["ID"].ToString();
                ei.EtypeID = dt.Rows[0]["typeId"].ToString();
                ei.EUserCode = dt.Rows[0]["UserCode"].ToString();
                ei.EFullName = dt.Rows[0]["FullName"].ToString();
                ei.Soncount = dt.Rows[0]["soncount"].ToString();
                ei.ParID = dt.Rows[0]["Parid"].ToString();
            }
            return ei;
        }
        #endregion


        #region 获取往来单位种类集合
        ///<summary>
        ///获取往来单位种类集合
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="parid">父节点ID</param>

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<BtypeInfo> list = new List<BtypeInfo>();
            db.AddInParam("parid", parid);
            string wsql = "";

            // parid "00000" adds the _ID = 2 condition, so at most that one child row comes back;
            // any other parid returns all its children. Example: parid "00001" runs the first
            // query, parid "00000" the second.
            if (parid != "00000")
            {
                wsql = @"SELECT _ID as ID,TNode AS typeId,Code AS UserCode,FullName,SonNo AS soncount,PNode AS parid from Bas_Dealer where PNode=@parid";
            }
            else
            {
                wsql = @"SELECT _ID as ID,TNode AS typeId,Code AS UserCode,FullName,SonNo AS soncount,PNode AS parid from Bas_Dealer where PNode=@parid and _ID=2";
            }
           


            DataTable dt = db.GetDataTable(wsql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BtypeInfo bi = new BtypeInfo();
                bi._ID = dt.Rows[i]["ID"].ToString();
                bi.BtypeID = dt.Rows[i]["typeId"].ToString();
                bi.BFullName = dt.Rows[i]["FullName"].ToString();
                bi.BUserCode = dt.Rows[i]["UserCode"].ToString();
                bi.ParID = dt.Rows[i]["parid"].ToString();
                bi.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(bi);
            }
            return list;
        }
        #endregion
        #region 获取仓库种类集合
        ///<summary>
        ///获取仓库种类集合
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="parid">父节点ID</param>

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            List<KtypeInfo> list = new List<KtypeInfo>();
            db.AddInParam("parid", parid);
            string wsql = "";
            // For parid "00000" the query adds PNode != 'root' on top of the PNode match; every
            // other parid uses the plain child query.
            if (parid != "00000")
            {
                wsql = @"select _ID as ID, Tnode as typeId,code as UserCode,FullName,TotalSons as soncount,PNode as parid from Bas_Store where PNode=@parid";
            }
            else
            {
                wsql = @"select _ID as ID, Tnode as typeId,code as UserCode,FullName,TotalSons as soncount,PNode as parid from Bas_Store where PNode=@parid  and PNode!='root'";
               
            }
           

            DataTable dt = db.GetDataTable(wsql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo ki = new KtypeInfo();
                ki._ID = dt.Rows[i]["ID"].ToString();
                ki.KtypeID = dt.Rows[i]["typeid"].ToString();
                ki.KFullName = dt.Rows[i]["fullname"].ToString();
                ki.KUserCode = dt.Rows[i]["usercode"].ToString();
                ki.ParID = dt.Rows[i]["parid"].ToString();
                ki.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(ki);
            }
            return list;
        }
        #endregion
        #region  根据仓库类种ID获取仓库对象
        ///<summary>
        ///根据仓库类种ID获取仓库对象
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="ktypeid">仓库类种ID</param>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            KtypeInfo ki = new KtypeInfo();
          
            db.AddInParam("ktypeid", ktypeid);
            string osql = @"select _ID as ID, Tnode as typeId,code as UserCode,FullName,TotalSons as soncount,PNode as parid from Bas_Store where Tnode=@ktypeid";


            DataTable dt = db.GetDataTable(osql);
            if (dt == null || dt.Rows.Count ==0)
            {
                ki = null;
            }
            else
            {
                ki._ID = dt.Rows[0]["ID"].ToString();
                ki.KtypeID = dt.Rows[0]["typeid"].ToString();
                ki.KUserCode = dt.Rows[0]["usercode"].ToString();
                ki.KFullName = dt.Rows[0]["fullname"].ToString();
                ki.Soncount = dt.Rows[0]["soncount"].ToString();
                ki.ParID = dt.Rows[0]["parid"].ToString();
            }
            return ki;
        }
        #endregion
        #region  根据仓库编码获取仓库对象
        ///<summary>
        ///根据仓库编码获取仓库对象(且最子级的)
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="kusercode">用户编码</param>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            KtypeInfo ki = new KtypeInfo();
           

            // The C# argument is kusercode, but it binds as @usercode, the name the SQL uses.
            db.AddInParam("usercode", kusercode);
            string osql = @"select _ID as ID, Tnode as typeId,code as UserCode,FullName,TotalSons as soncount,PNode as parid from Bas_Store where code=@usercode and TotalSons=0 ";


            DataTable dt = db.GetDataTable(osql);
            if (dt == null || dt.Rows.Count == 0)
            {
                ki = null;
            }
            else
            {
                ki._ID = dt.Rows[0]["ID"].ToString();
                ki.KtypeID = dt.Rows[0]["typeid"].ToString();
                ki.KUserCode = dt.Rows[0]["usercode"].ToString();
                ki.KFullName = dt.Rows[0]["fullname"].ToString();
                ki.Soncount = dt.Rows[0]["soncount"].ToString();
                ki.ParID = dt.Rows[0]["parid"].ToString();
                // On a hit StypeID is always set to the fixed value "00001"; it is not read from
                // Bas_Store.
                ki.StypeID = "00001";
            }
            return ki;
        }
        #endregion
        #region 根据往来单位种类类种ID获取往来单位
        ///<summary>
        ///根据往来单位种类类种ID获取往来单位
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="btypeid">往来单位种类类种ID</param>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            BtypeInfo bi = new BtypeInfo();

            db.AddInParam("btypeid", btypeid);
            string osql = @"SELECT _ID as ID, Tnode AS typeid,code AS usercode,FullName,TotalSons AS soncount,PNode AS parid FROM Bas_Dealer where Tnode=@btypeid";


            DataTable dt = db.GetDataTable(osql);
            if (dt == null || dt.Rows.Count == 0)
            {
                bi = null;
            }
            else
            {
                bi._ID = dt.Rows[0]["ID"].ToString();
                bi.BtypeID = dt.Rows[0]["typeid"].ToString();
                bi.BUserCode = dt.Rows[0]["usercode"].ToString();
                bi.BFullName = dt.Rows[0]["fullname"].ToString();
                bi.Soncount = dt.Rows[0]["soncount"].ToString();
                bi.ParID = dt.Rows[0]["parid"].ToString();
            }
            return bi;
        }
        #endregion
        #region 根据往来单位种类用户编码ID获取往来单位
        ///<summary>
        ///根据往来单位用户编码获取往来单位
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="usercode">往来单位用户编码</param>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            BtypeInfo bi = new BtypeInfo();
           

            db.AddInParam("usercode", usercode);
            string osql = @"SELECT _ID as ID, Tnode AS typeid,code AS usercode,FullName,TotalSons AS soncount,PNode AS parid FROM Bas_Dealer where code=@usercode  and TotalSons=0";


            DataTable dt = db.GetDataTable(osql);
            if (dt == null || dt.Rows.Count == 0)
            {
                bi = null;
            }
            else
            {
                bi._ID = dt.Rows[0]["ID"].ToString();
                bi.BtypeID = dt.Rows[0]["typeid"].ToString();
                bi.BUserCode = dt.Rows[0]["usercode"].ToString();
                bi.BFullName = dt.Rows[0]["fullname"].ToString();
                bi.Soncount = dt.Rows[0]["soncount"].ToString();
                bi.ParID = dt.Rows[0]["parid"].ToString();
            }
            return bi;
        }
        #endregion
        #region 根据职员类种ID获取职员对象
        ///<summary>
        ///根据职员类种ID获取职员对象
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="etypeid">职员类种ID</param>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            EmployeeInfo ei = new EmployeeInfo();
            
            db.AddInParam("etypeid", etypeid);
            string osql = @"SELECT _ID as ID, Tnode AS typeid,code AS usercode,FullName,TotalSons AS soncount,PNode AS parid FROM Bas_Clerk where Tnode=@etypeid";


            DataTable dt = db.GetDataTable(osql);
            if (dt == null || dt.Rows.Count == 0)
            {
                ei = null;
            }
            else
            {
                ei._ID = dt.Rows[0]["ID"].ToString();
                ei.ParID = dt.Rows[0]["parid"].ToString();
                ei.EtypeID = dt.Rows[0]["typeid"].ToString();
                ei.EUserCode = dt.Rows[0]["usercode"].ToString();
                ei.EFullName = dt.Rows[0]["fullname"].ToString();
                ei.Soncount = dt.Rows[0]["soncount"].ToString();
            }
            return ei;
        }
        #endregion

        /// <summary>
        /// Picks up to 20 leaf stores that either have no EcShopStock row for their Tnode or have
        /// one whose KUserCode differs from the store's current code, so each call returns one
        /// batch of new or recoded stores.
        /// </summary>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            // A null db falls back to the soft database from DatabaseContext.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string sql = @"
                SELECT TOP 20
                        Tnode AS typeId, code AS UserCode, FullName, TotalSons AS soncount, PNode AS parid
                FROM    Bas_Store
                WHERE   TotalSons = 0 AND ( Tnode NOT IN ( SELECT ktypeid
                                                         FROM   [EcShopStock] ) OR Tnode IN (
                                            SELECT  c.ktypeid
                                            FROM    EcShopStock c
                                            WHERE   c.KUserCode != code AND c.ktypeid = Tnode ) )";
            DataTable dt = db.GetDataTable(sql);

            List<KtypeInfo> list = new List<KtypeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // _ID is not in this query's column list, so ktypeInfo._ID keeps its default
                // value.
                KtypeInfo ktypeInfo = new KtypeInfo();
                ktypeInfo.KFullName = dt.Rows[i]["FullName"].ToString();
                ktypeInfo.KtypeID = dt.Rows[i]["typeId"].ToString();
                ktypeInfo.KUserCode = dt.Rows[i]["UserCode"].ToString();
                ktypeInfo.ParID = dt.Rows[i]["parid"].ToString();
                ktypeInfo.Soncount = dt.Rows[i]["soncount"].ToString();

                // Keeps the first row for each store code: if two leaf stores both have code A01,
                // only the one returned first is added, so the list can hold fewer than 20
                // entries.
                if (!list.Exists(x => x.KUserCode == ktypeInfo.KUserCode))
                {
                    list.Add(ktypeInfo);
                }
            }
            return list;
        }

        /// <summary>
        /// Maps ShopInfo.softordertype to a voucher type string: "1" gives "5001", "2" gives
        /// "5002", and any other value, null included, falls to default and gives "5001". The
        /// initial "151" is overwritten on every path, and a null si throws when softordertype is
        /// read.
        /// </summary>
        public override string GetVchType(ShopInfo si)
        {
            string vchtype = "151";
            switch (si.softordertype)//电商订单类型
            {
                case "1"://B2C
                    vchtype = "5001";
                    break;
                case "2"://B2C
                    vchtype = "5002";
                    break;
                default:
                    vchtype = "5001";
                    break;
            }
            return vchtype;
        }

        /// <summary>
        /// Returns null without querying db.
        /// </summary>
        public override System.Data.DataTable GetDefaultAtype(IDataBase db)
        {
            return null;
        }

        #region 获取客户集合
        ///<summary>
        ///获取客户集合
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="si">店铺信息</param>
        ///<param name="userCount">要查询的用户数量</param> 
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            return null;
        }
        #endregion
        #region 获取客户集合
        ///<summary>
        ///获取客户集合
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="si">店铺信息</param>
        ///<param name="userCount">要查询的用户数量</param> 
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> userinfoList = new List<UserInfo>();
            // userCount is capped only from above and limits only the first half; the second half
            // is fixed at TOP 50. Example: userCount 100 becomes 30, so at most 30 new plus 50
            // changed rows, 80 in all.
            if (userCount > 30)
            {
                userCount = 30;
            }
            // UNION ALL returns both halves as one result table, and DISTINCT applies within each
            // half, not across them.
            string sql = @"
                SELECT DISTINCT TOP " + userCount + @"
                        Tnode AS typeid, code AS UserCode, fullname AS UserName, '客户' AS UserType, 0 AS UserMoney, '' AS UserCardType,
                        0 AS UserCreade, '-1' AS pricetype
                FROM    Bas_Dealer
                WHERE   TotalSons = 0 AND PNode LIKE '00001%' AND Tnode NOT IN ( SELECT   cardid
                                                                               FROM     [EcShopCustomer] )
                UNION ALL
                SELECT DISTINCT TOP 50
                        Tnode AS typeid, code AS UserCode, fullname AS UserName, '客户' AS UserType, 0 AS UserMoney, '' AS UserCardType,
                        0 AS UserCreade, '-1' AS pricetype
                FROM    Bas_Dealer
                WHERE   TotalSons = 0 AND PNode LIKE '00001%' AND Tnode IN ( SELECT   c.cardid
                                                                           FROM     EcShopCustomer c
                                                                           WHERE    ( c.username != fullname OR c.usercode != code
                                                                                    ) AND c.cardid = Tnode )";

            DataTable dt = db.GetDataTable(sql);


            // A null or empty table gives an empty list, not null.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    user.UserID = dt.Rows[i]["typeid"].ToString();
                    user.UserCode = dt.Rows[i]["UserCode"].ToString();
                    user.UserName = dt.Rows[i]["UserName"].ToString();
                    user.UserType = dt.Rows[i]["UserType"].ToString();
                    // UserMoney is negated here and in the paged customer helper but not in the
                    // supplier paths; the SQL returns 0, so the value equals 0 either way for
                    // these rows.
                    user.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    user.PriceType = dt.Rows[i]["pricetype"].ToString();

                    // List.Contains compares with UserInfo's Equals, so which rows count as
                    // duplicates depends on how UserInfo defines equality.
                    if (!userinfoList.Contains(user))
                    {
                        userinfoList.Add(user);
                    }
                }
            }

            return userinfoList;
        }
        #endregion

        #region 获取供应商集合
        ///<summary>
        ///获取供应商集合
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="si">店铺信息</param>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Any exception, whether from the query or the row copying, makes the method return
            // null instead of a partial list.
            try
            {
                List<UserInfo> userinfoList = new List<UserInfo>();
                string sql = @"
                    SELECT DISTINCT TOP 50
                            Tnode AS typeid, code AS UserCode, fullname AS UserName, '供货商' AS UserType, 0 AS UserMoney, '' AS UserCardType,
                            0 AS UserCreade, '-1' AS pricetype
                    FROM    Bas_Dealer
                    WHERE   TotalSons = 0 AND PNode LIKE '00002%' AND Tnode NOT IN ( SELECT   cardid
                                                                                   FROM     EcShopSupply )
                    UNION ALL
                    SELECT DISTINCT TOP 50
                            Tnode AS typeid, code AS UserCode, fullname AS UserName, '供货商' AS UserType, 0 AS UserMoney, '' AS UserCardType,
                            0 AS UserCreade, '-1' AS pricetype
                    FROM    Bas_Dealer
                    WHERE   TotalSons = 0 AND PNode LIKE '00002%' AND Tnode IN ( SELECT   c.cardid
                                                                               FROM     EcShopSupply c
                                                                               WHERE    ( c.username != fullname OR c.usercode != code
                                                                                        ) AND c.cardid = Tnode )";

                DataSet ds = db.GetDataSet(sql);

                // Tables[0] is read without a count check, so a DataSet with no tables throws here
                // and the catch below returns null.
                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo user = new UserInfo();
                        user.UserID = dt.Rows[i]["typeid"].ToString();
                        user.UserCode = dt.Rows[i]["UserCode"].ToString();
                        user.UserName = dt.Rows[i]["UserName"].ToString();
                        user.UserType = dt.Rows[i]["UserType"].ToString();
                        user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        user.PriceType = dt.Rows[i]["pricetype"].ToString();

                        if (!userinfoList.Contains(user))
                        {
                            userinfoList.Add(user);
                        }
                    }
                }

                // A second table is read only when the DataSet holds more than one; with a single
                // table dt1 is null and this loop is skipped.
                DataTable dt1 = ds.Tables.Count > 1 ? ds.Tables[1] : null;

                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        UserInfo user = new UserInfo();
                        user.UserID = dt1.Rows[i]["typeid"].ToString();
                        user.UserCode = dt1.Rows[i]["UserCode"].ToString();
                        user.UserName = dt1.Rows[i]["UserName"].ToString();
                        user.UserType = dt1.Rows[i]["UserType"].ToString();
                        user.UserMoney = ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                        user.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                        user.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                        user.PriceType = dt1.Rows[i]["pricetype"].ToString();

                        if (!userinfoList.Contains(user))
                        {
                            userinfoList.Add(user);
                        }
                    }
                }

                return userinfoList;
            }
            catch
            {
                return null;
            }
        }
        #endregion
        #region 获取职员集合
        ///<summary>
        ///获取职员集合
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        public override List<EmployeeInfo> Sync_Employees(IDataBase db)
        {
            return null;
        }
        #endregion

        #region 获取当前月份
        ///<summary>
        ///获取当前月份
        ///<summary> 
        ///<returns></returns>
        ///<param name="db">db对象</param>
        public override string GetPeriod(IDataBase db)
        {
            ILog log;
            try
            {
                return DateTime.Now.Month.ToString();
            }
            catch (Exception ex)
            {
                // The catch path logs the exception message under the caption below and returns
                // "0", a value no real month produces.
                log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }

        #endregion

        #region 获取软件端已同步信息
        ///<summary>
        ///获取软件端已同步信息
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="no">编码</param>
        ///<param name="name">名称</param>
        ///<param name="current_page">当前页码</param> 
        ///<param name="rowCount">总条数</param> 
        ///<param name="pageCount">总页码</param> 
        public override List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }
        #endregion

        #region 获取软件端未同步信息
        ///<summary>
        ///获取软件端未同步信息
        ///<summary>
        ///<returns></returns>
        ///<param name="db">db对象</param>
        ///<param name="no">编码</param>
        ///<param name="name">名称</param>
        ///<param name="current_page">当前页码</param> 
        ///<param name="rowCount">总条数</param> 
        ///<param name="pageCount">总页码</param> 
        public override List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Like the synchronized variant above, this assigns zero to both counts and returns
            // null for any page or filter.
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// Synchronized customers are Bas_Dealer rows whose Tnode appears as a cardid in
        /// EcShopCustomer; the unsynchronized override below passes the negated filter to the same
        /// helper.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL =   "Tnode in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " Tnode not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Supplier counterparts of the customer pair, filtering on EcShopSupply cardid with in and
        /// not in.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " Tnode in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " Tnode not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Employee listings return null with zero counts for any page or search text.
        /// </summary>
        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// Sets up one paged query on db (page size, table Bas_Dealer, a fixed column list, Like
        /// filters on code and fullname, the caller's in or not-in filter and the leaf plus 00002
        /// prefix filter), then fetches current_page and fills rowCount and pageCount.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Each page holds at most 20 rows; the caller cannot change this.
            db.PageSize = 20;

            StringHelper columns = new StringHelper();
            columns.Append(" Bas_Dealer ");

            StringHelper columnnames = new StringHelper();
            columnnames.Append("Tnode as typeid,code as UserCode,fullname as UserName,'供货商' as UserType,0 as UserMoney,'' as UserCardType,0 as UserCreade,'-1' as pricetype");

            // Selects from Bas_Dealer with Tnode as the key column, while the customer helper uses
            // Bas_Dealer keyed on _ID.
            db.AddSelect(columns.ToString(), "Tnode");
            db.ColumnNames = columnnames.ToString();

            // no and name become Like conditions on code and fullname through AddWhereByTextBox.
            db.AddWhereByTextBox("code", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Limits results to leaf dealers whose PNode starts with 00002, the same set
            // Sync_Supplys draws from.
            db.AddFilter("TotalSons = 0 AND PNode LIKE '00002%' ");

            // All settings have to be on db before this call; it takes current_page and writes
            // both counts back to the caller.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> userinfoList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["typeid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserType = dt.Rows[i]["UserType"].ToString();
                user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                user.PriceType = dt.Rows[i]["pricetype"].ToString();

                if (!userinfoList.Contains(user))
                {
                    userinfoList.Add(user);
                }
            }
            return userinfoList;
        }

        /// <summary>
        /// Same paging as the supplier helper but keyed on _ID, with prefix 00001 and the user type
        /// 客户; the leaf and prefix filter is added before the caller's filter.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;

            StringHelper columns = new StringHelper();
            columns.Append(" Bas_Dealer ");

            StringHelper columnnames = new StringHelper();
            columnnames.Append(@"Tnode as typeid,code as UserCode,fullname as UserName,'客户' as UserType,0 as UserMoney,'' as UserCardType,0 as UserCreade, '-1' as pricetype ");

            db.AddSelect(columns.ToString(), "_ID");
            db.AddFilter("TotalSons = 0 AND PNode LIKE '00001%' ");
            db.ColumnNames = columnnames.ToString();
            db.AddWhereByTextBox("code", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> userinfoList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["typeid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserType = dt.Rows[i]["UserType"].ToString();
                // UserMoney is negated, matching Sync_Customers.
                user.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                user.PriceType = dt.Rows[i]["pricetype"].ToString();

                if (!userinfoList.Contains(user))
                {
                    userinfoList.Add(user);
                }
            }

            return userinfoList;
        }
        #endregion


        /// <summary>
        /// 获取所有需要从上软件端删掉的职员
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> list = new List<EmployeeInfo>();
            // If the subquery yields any NULL tnode, NOT IN matches no row and the list comes back
            // empty.
            string sql = @"
                SELECT TOP 50
                        a.CardID, a.UserCode, a.UserName, a.UserMoney, a.UserCreade
                FROM    EcShopEmployee a
                WHERE   a.CardID NOT IN ( SELECT tnode FROM Bas_Clerk b  WHERE b.[flag] = 0 )";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo emp = new EmployeeInfo();
                // CardID goes into EtypeID, the same field the Bas_Clerk lookups fill from Tnode.
                emp.EtypeID = dt.Rows[i]["CardID"].ToString();

                emp.EFullName = dt.Rows[i]["UserName"].ToString();
                emp.EUserCode = dt.Rows[i]["UserCode"].ToString();
                emp.ParID = "";
                emp.Soncount = "";
                emp.Status = "5";

                if (!list.Contains(emp))
                {
                    list.Add(emp);
                }
            }

            return list;

        }
        /// <summary>
        /// 获取所有需要从上软件端删掉的客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT tnode  FROM Bas_Dealer b where b.Flag=0)";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo userinfo = new UserInfo();
                userinfo.UserID = dt.Rows[i]["CardID"].ToString();
                userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                userinfo.Status = "5";
                if (!list.Contains(userinfo))
                {
                    list.Add(userinfo);
                }
            }

            return list;

        }
        /// <summary>
        /// 获取所有需要从上软件端删掉的供应商
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// Returns null for any parid.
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
    }
}
