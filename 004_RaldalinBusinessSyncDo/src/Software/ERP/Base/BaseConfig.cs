/*
 * Reads an ERP database through IDataBase and turns its category, department, employee, customer,
 * supplier, stock and member-card rows into model objects for syncing with a shop. Tree and lookup
 * methods fetch a parent's children or one row by id or code, binding values with db.AddInParam
 * before running the query on that same db. The Sync_ and GetAllSoftWareDelete methods compare ERP
 * tables with the EcShop mirror tables and return capped batches of rows that are new, changed or
 * gone. Paged browse methods pass an in or not-in filter on a mirror table to private helpers that
 * drive db's query builder for one page of 20 rows.
 */
using System;
using System.Collections.Generic;

using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.ERP.Base
{
    /// <summary>
    /// 软件接口基础者
    /// </summary>
    public class BaseConfig : Raldalin.Business.SyncDo.Software.BaseConfig
    {

        #region 基础部分

        /// <summary>
        /// 获取所有商品类别信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            #region

            // The parameter is registered on db before the SQL text is chosen. Both SQL variants
            // reference @parid, so the parameter must be in place whichever branch runs. The picker
            // asks for a branch's children as "<id>|select": only the id before '|' is bound.
            parid = parid.Split('|')[0];
            db.AddInParam("parid", parid);

            string sql = "";
            // After the split, "00000" (for example from "00000|select") marks the top level and
            // takes the second query, which adds parid!='root'; any other id, such as "00012",
            // takes the first query and returns that node's direct children.
            if (parid != "00000")
            {
                // Both queries return only rows with deleted=0, so a category marked deleted in
                // the ERP never shows up as a child, even while its parent is still listed.
                sql = @"select typeId,UserCode,FullName,soncount,parid from SType where  deleted=0 and  parid=@parid";
            }
            else
            {
                sql = @"select typeId,UserCode,FullName,soncount,parid from SType where deleted=0 and parid=@parid and parid!='root'";

            }

            DataTable dt = db.GetDataTable(sql);
            // The inherited ConvertSTypeDataTableToList also maps the results of GetStypeInfoList
            // and GetStypeInfoBySTypeID, so all three queries select the same typeId, UserCode,
            // FullName, soncount and parid columns; renaming a column in one query alone changes
            // what the converter receives for that query.
            return ConvertSTypeDataTableToList(dt);
            #endregion
        }

        /// <summary>
        /// 获取需要同步的商品类别信息（新增、修改、删除）
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            // One UNION ALL of three blocks of at most 20 rows each, tagged by STATUS: 1 for
            // non-deleted leaf categories (SONCOUNT = 0) with no ECSHOPSTYPE row yet, 2 for leaf
            // categories whose ECSHOPSTYPE row has a different USERCODE or FULLNAME, and 5 for
            // ECSHOPSTYPE rows whose TYPEID no longer exists in STYPE or is marked deleted there.
            // The status-5 rows take their columns from the mirror table, so a removed category is
            // described by its last synced values rather than by the ERP row.
            string sql = @"
SELECT TOP 20
        TYPEID, USERCODE, FULLNAME, SONCOUNT, PARID, 1 AS STATUS
FROM    STYPE
WHERE   DELETED = 0
        AND SONCOUNT = 0
        AND NOT EXISTS ( SELECT TOP 1
                                1
                         FROM   ECSHOPSTYPE E
                         WHERE  E.TYPEID = DBO.STYPE.TYPEID )
UNION ALL
SELECT TOP 20
        TYPEID, USERCODE, FULLNAME, SONCOUNT, PARID, 2 AS STATUS
FROM    STYPE A
WHERE   DELETED = 0
        AND SONCOUNT = 0
        AND EXISTS ( SELECT TOP 1
                            1
                     FROM   ECSHOPSTYPE B
                     WHERE  A.TYPEID = B.TYPEID
                            AND ( A.USERCODE != B.USERCODE
                                  OR A.FULLNAME != B.FULLNAME
                                ) )
UNION ALL
SELECT TOP 20
        TYPEID, USERCODE, FULLNAME, SONCOUNT, PARID, 5 AS STATUS
FROM    ECSHOPSTYPE A
WHERE   1 = 1
        AND NOT EXISTS ( SELECT TOP 1
                                1
                         FROM   STYPE B
                         WHERE  A.TYPEID = B.TYPEID )
        OR EXISTS ( SELECT TOP 1
                            1
                    FROM    STYPE C
                    WHERE   [DELETED] = 1
                            AND A.TYPEID = C.TYPEID )";
            // The caps apply per block, so one call returns at most 60 categories, for example 20
            // adds, 3 changes and 0 removals; rows held back by a cap are reached by a later call
            // once the earlier ones no longer match their block's condition.
            DataTable dt = db.GetDataTable(sql);
            return ConvertSTypeDataTableToList(dt);
        }

        /// <summary>
        /// 根据类型获取需要同步的类别价格
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            #region

            // The list is filled with a single AddRange from one result table, so it holds exactly
            // one batch of the requested kind.
            List<StypePrice> SPriceList = new List<StypePrice>();
            // type selects the batch: 1 for category-product price pairs in PType_STypePrice with
            // no ecshopstypeproductprice row, 2 for pairs whose eleven prices differ from the
            // stored ones, 3 for stored pairs that no longer exist in PType_STypePrice. Adds and
            // changes also require the category to be in EcShopStype and the product in
            // EcShopSyncUpLoadProducts; removals only require the product. Any other type value
            // leaves sql empty.
            string sql = "";
            ////添加 
            if (type == 1)
                sql = @"
                    select * into #dataitem
                    from 
                    (select a.STypeID,a.PTypeID, row_number() over( order by a.STypeID,a.PTypeID ) as rownumber
                    from PType_STypePrice a where 
                    not exists (SELECT 1 FROM ecshopstypeproductprice e WHERE e.STypeID=a.stypeid AND e.ptypeid=a.PTypeID)
                    AND stypeid IN (SELECT typeid FROM EcShopStype) AND a.ptypeid IN (SELECT ptypeid FROM EcShopSyncUpLoadProducts )
                    ) c where c. rownumber>=0 and c.rownumber<=20
                    SELECT TOP 20 ISNULL(a.PreSalePrice1,0)AS price1,ISNULL(a.PreSalePrice2,0)AS price2,ISNULL(a.PreSalePrice3,0)AS price3,
                    ISNULL(a.PreSalePrice4,0)AS price4,ISNULL(a.PreSalePrice5,0)AS price5,ISNULL(a.PreSalePrice6,0)AS price6,
                    ISNULL(a.PreSalePrice7,0)AS price7,ISNULL(a.PreSalePrice8,0)AS price8,ISNULL(a.PreSalePrice9,0)AS price9,
                    ISNULL(a.PreSalePrice10,0)AS price10,ISNULL(a.RetailPrice,0)AS price,1 as STATUS,a.STypeID,a.PTypeID
                    from PType_STypePrice a where 
                    exists (select 1 from #dataitem c where c.STypeID=a.stypeid AND c.ptypeid=a.PTypeID)
                    drop table #dataitem;";
            ////更新
            if (type == 2)
                sql = @"
                select * into #dataupdateitem
                from (
                SELECT   a.STypeID,a.PTypeID, row_number() over( order by a.STypeID,a.PTypeID ) as rownumber
                from PType_STypePrice a where 
                exists (SELECT 1 FROM ecshopstypeproductprice e WHERE e.STypeID=a.stypeid AND e.ptypeid=a.PTypeID AND(
                    a.PreSalePrice1<>e.price1 OR a.PreSalePrice2<>e.price2 OR a.PreSalePrice3<>e.price3 OR a.PreSalePrice4<>e.price4 OR
                    a.PreSalePrice5<>e.price5 OR a.PreSalePrice6<>e.price6 OR a.PreSalePrice7<>e.price7 OR a.PreSalePrice8<>e.price8 OR
                    a.PreSalePrice9<>e.price9 OR a.PreSalePrice10<>e.price10 OR a.RetailPrice<>e.price ))
                    AND a.stypeid IN (SELECT typeid FROM EcShopStype) AND a.ptypeid IN (SELECT ptypeid FROM EcShopSyncUpLoadProducts )
                ) c where c. rownumber>=0 and c.rownumber<=20
                SELECT ISNULL(a.PreSalePrice1,0)AS price1,ISNULL(a.PreSalePrice2,0)AS price2,ISNULL(a.PreSalePrice3,0)AS price3,
                ISNULL(a.PreSalePrice4,0)AS price4,ISNULL(a.PreSalePrice5,0)AS price5,ISNULL(a.PreSalePrice6,0)AS price6,
                ISNULL(a.PreSalePrice7,0)AS price7,ISNULL(a.PreSalePrice8,0)AS price8,ISNULL(a.PreSalePrice9,0)AS price9,
                ISNULL(a.PreSalePrice10,0)AS price10,ISNULL(a.RetailPrice,0)AS price, 2 as status ,a.STypeID,a.PTypeID
                from PType_STypePrice a 
                where  exists (select 1 from #dataupdateitem c where c.STypeID=a.stypeid AND c.ptypeid=a.PTypeID)
                drop table #dataupdateitem;";

            ////删除
            if (type == 3)
                sql = @"
                select *  into #datadelitem
                from 
                (select a.STypeID,a.PTypeID, row_number() over( order by a.STypeID,a.PTypeID ) as rownumber
                from ecshopstypeproductprice a where 
                not exists (SELECT 1 FROM PType_STypePrice e WHERE e.STypeID=a.stypeid AND e.ptypeid=a.PTypeID)
                AND a.ptypeid IN (SELECT ptypeid FROM EcShopSyncUpLoadProducts )
                ) c where c.rownumber>=0 and c.rownumber<=20
                SELECT price1,price2,price3,price4,price5,price6,price7,price8,price9,price10, price,
                5 as status,a.STypeID,a.PTypeID
                from ecshopstypeproductprice a where 1=1 and
                exists (select 1 from #datadelitem c where c.STypeID=a.stypeid AND c.ptypeid=a.PTypeID);
                drop table #datadelitem;
            ";


            // Each batch numbers the matching pairs with row_number ordered by STypeID then
            // PTypeID, keeps numbers 1 to 20 in a temp table (row_number starts at 1, so the >=0
            // bound admits nothing extra), then selects the price rows for those pairs. With 35
            // unsynced pairs, the first 20 in that order come back now and the remaining 15 on a
            // later call, once the first 20 appear in ecshopstypeproductprice.
            DataSet ds = db.GetDataSet(sql);
            // SELECT INTO returns no result set, so Tables[0] holds the price query's output; the
            // DROP at the end of each batch removes the temp table so a later batch on the same
            // connection can create it again under the same name. Adds and changes pass every
            // price through ISNULL, so a missing ERP price is sent as 0.
            SPriceList.AddRange(ConvertSTypePriceDataTableToList(ds.Tables[0]));

            // Every row in this batch carries the same STATUS (1, 2 or 5), chosen by the caller
            // through type.
            return SPriceList;

            #endregion
        }

        /// <summary>
        /// 获取所有部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            #region

            // parid is bound exactly as passed; no '|' suffix is stripped here, unlike the
            // category tree.
            db.AddInParam("parid", parid);

            string sql = "";

            // "00000" selects the top-level variant with the extra parid!='root' test; any other
            // value lists the direct, non-deleted children of that department.
            if (parid != "00000")
            {
                sql = @"select typeId,UserCode,FullName,soncount,parid from Department where   deleted=0 and  parid=@parid";
            }
            else
            {
                sql = @"select typeId,UserCode,FullName,soncount,parid from Department where   deleted=0   and parid=@parid  and parid!='root'";
            }
            DataTable dt = db.GetDataTable(sql);
            // The inherited department converter also maps GetDtypeInfoByDTypeID's result, so both
            // queries select the same five columns.
            return ConvertDTypeDTToList(dt);
            #endregion
        }

        /// <summary>
        /// 根据typeid获取类别对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="stypeid"></param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            #region
            // deleted and soncount are not filtered or selected, so a deleted or non-leaf category
            // still resolves and the returned object cannot show either state.
            db.AddInParam("stypeid", stypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from SType where typeid=@stypeid";
            DataTable dt = db.GetDataTable(sql);
            List<StypeInfo> list = ConvertSTypeDataTableToList(dt);
            // An id with no SType row yields null rather than an empty object; if several rows
            // match, the first in the table's order is returned.
            if (list.Count == 0)
            { return null; }
            else
                return list[0];
            #endregion
        }

        /// <summary>
        /// 根据typeid取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtypeid"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            #region
            // As with the category lookup, deleted and soncount are not filtered, and an unknown
            // dtypeid returns null.
            db.AddInParam("dtypeid", dtypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from Department where typeid=@dtypeid";
            DataTable dt = db.GetDataTable(sql);
            List<DtypeInfo> list = ConvertDTypeDTToList(dt);
            if (list.Count == 0)
            { return null; }
            else
                return list[0];

            #endregion
        }

        /// <summary>
        /// 获取所有职员信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // Built row by row from the table instead of through a converter; each row becomes one
            // EmployeeInfo in the order the database returns them.
            List<EmployeeInfo> UserList = new List<EmployeeInfo>();
            #region
            db.AddInParam("parid", parid);


            string sql = "";
            // "00000" takes the top-level query with the parid!='root' test; other ids list that
            // node's non-deleted employees and sub-groups alike, since soncount is not filtered.
            if (parid != "00000")
            {
                sql = @"select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and Parid=@parid ";
            }
            else
            {
                sql = @"select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and parid=@parid   and parid!='root'";

            }

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo Userinfo = new EmployeeInfo();
                // The SQL selects typeid, UserCode, FullName, soncount and Parid while these reads
                // use lower-case names; DataRow lookup by name falls back to a case-insensitive
                // match, so both spellings resolve to the same column.
                Userinfo.EtypeID = dt.Rows[i]["typeid"].ToString();
                Userinfo.EFullName = dt.Rows[i]["fullname"].ToString();
                Userinfo.EUserCode = dt.Rows[i]["usercode"].ToString();
                Userinfo.ParID = dt.Rows[i]["parid"].ToString();
                Userinfo.Soncount = dt.Rows[i]["soncount"].ToString();
                UserList.Add(Userinfo);
            }
            #endregion
            return UserList;
        }

        /// <summary>
        /// 根据userCode获取职员信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string UserCode)
        {
            // The object is created up front and replaced by null when no row matches, so callers
            // get either null or a filled EmployeeInfo.
            EmployeeInfo Userinfo = new EmployeeInfo();
            db.AddInParam("UserCode", UserCode);
            // Only a non-deleted leaf employee (soncount=0) matches, so a code belonging to a
            // group node returns null; top 1 picks a single row if the code is shared.
            string sql = "select top 1 typeId,UserCode,FullName,soncount,Parid from Employee where UserCode=@UserCode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                Userinfo = null;
            }
            else
            {
                Userinfo.EtypeID = dt.Rows[0]["typeId"].ToString();
                Userinfo.EUserCode = dt.Rows[0]["UserCode"].ToString();
                Userinfo.EFullName = dt.Rows[0]["FullName"].ToString();
                Userinfo.Soncount = dt.Rows[0]["soncount"].ToString();
                Userinfo.ParID = dt.Rows[0]["Parid"].ToString();
            }
            return Userinfo;
        }

        /// <summary>
        /// 获取所有客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            #region
            db.AddInParam("parid", parid);


            string sql = "";
            List<BtypeInfo> UserList = new List<BtypeInfo>();
            if (parid != "00000")
            {
                sql = @"select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and  typeid like '00001%'   and parid=@parid";
            }
            else
            {
                sql = @"select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and typeid like '00001%'   and parid=@parid  and parid!='root'";

            }
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BtypeInfo Userinfo = new BtypeInfo();
                Userinfo.BtypeID = dt.Rows[i]["typeId"].ToString();
                Userinfo.BFullName = dt.Rows[i]["FullName"].ToString();
                Userinfo.BUserCode = dt.Rows[i]["UserCode"].ToString();
                Userinfo.ParID = dt.Rows[i]["parid"].ToString();
                Userinfo.Soncount = dt.Rows[i]["soncount"].ToString();
                UserList.Add(Userinfo);
            }
            return UserList;
            #endregion
        }

        /// <summary>
        /// 获取所有仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            #region
            // Unlike the other ByParID methods in this class, a null db is replaced with the
            // connection from DatabaseContext.GetSoftDB() before the parameter is bound.
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<KtypeInfo> KtypeList = new List<KtypeInfo>();
            db.AddInParam("parid", parid);

            string sql = "";
            // "00000" takes the top-level query with parid!='root'; any other id lists the
            // non-deleted stocks directly under it, leaf or not.
            if (parid != "00000")
            {
                sql = @"select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid";
            }
            else
            {
                sql = @"select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0    and parid=@parid  and  parid!='root'";

            }

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo Userinfo = new KtypeInfo();
                Userinfo.KtypeID = dt.Rows[i]["typeid"].ToString();
                Userinfo.KFullName = dt.Rows[i]["fullname"].ToString();
                Userinfo.KUserCode = dt.Rows[i]["usercode"].ToString();
                Userinfo.ParID = dt.Rows[i]["parid"].ToString();
                Userinfo.Soncount = dt.Rows[i]["soncount"].ToString();

                // No de-duplication happens here, unlike Sync_Stock, so every returned row becomes
                // one KtypeInfo.
                KtypeList.Add(Userinfo);
            }
            #endregion
            return KtypeList;
        }

        /// <summary>
        /// 根据typeid获取仓库对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            #region
            // StypeID is not selected, so this lookup does not fill it, unlike
            // GetKtypeInfoByUserCode.
            KtypeInfo Userinfo = new KtypeInfo();
            db.AddInParam("ktypeid", ktypeid);
            // No deleted or soncount filter applies, so a deleted or group stock id still
            // resolves; an unknown id returns null.
            string sql = "select typeid,usercode,fullname,soncount,parid from stock where typeid=@ktypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                Userinfo = null;
            }
            else
            {
                Userinfo.KtypeID = dt.Rows[0]["typeid"].ToString();
                Userinfo.KUserCode = dt.Rows[0]["usercode"].ToString();
                Userinfo.KFullName = dt.Rows[0]["fullname"].ToString();
                Userinfo.Soncount = dt.Rows[0]["soncount"].ToString();
                Userinfo.ParID = dt.Rows[0]["parid"].ToString();
            }
            return Userinfo;

            #endregion
        }

        /// <summary>
        /// 根据仓库代码获取仓库对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="kusercode"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            #region

            KtypeInfo Userinfo = new KtypeInfo();
            db.AddInParam("usercode", kusercode);
            // Matches only non-deleted leaf stocks; if several share the code, the first row
            // returned is used. StypeID is read here as well, which the by-id lookup does not do.
            string sql = "select typeid,usercode,fullname,soncount,parid,StypeID from stock where usercode=@usercode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                Userinfo = null;
            }
            else
            {
                Userinfo.KtypeID = dt.Rows[0]["typeid"].ToString();
                Userinfo.KUserCode = dt.Rows[0]["usercode"].ToString();
                Userinfo.KFullName = dt.Rows[0]["fullname"].ToString();
                Userinfo.Soncount = dt.Rows[0]["soncount"].ToString();
                Userinfo.ParID = dt.Rows[0]["parid"].ToString();
                Userinfo.StypeID = dt.Rows[0]["StypeID"].ToString();
            }
            return Userinfo;
            #endregion
        }

        /// <summary>
        /// 根据typeid获取客户对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="btypeid"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            #region

            BtypeInfo Userinfo = new BtypeInfo();
            db.AddInParam("btypeid", btypeid);
            // No prefix, deleted or soncount filter, so any btype row, customer or supplier,
            // resolves by id; an unknown id returns null.
            string sql = "select typeid,usercode,fullname,soncount,parid from btype where typeid=@btypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                Userinfo = null;
            }
            else
            {
                Userinfo.BtypeID = dt.Rows[0]["typeid"].ToString();
                Userinfo.BUserCode = dt.Rows[0]["usercode"].ToString();
                Userinfo.BFullName = dt.Rows[0]["fullname"].ToString();
                Userinfo.Soncount = dt.Rows[0]["soncount"].ToString();
                Userinfo.ParID = dt.Rows[0]["parid"].ToString();
            }
            return Userinfo;

            #endregion
        }

        /// <summary>
        /// 根据客户代码获取客户对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usercode"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            #region

            BtypeInfo Userinfo = new BtypeInfo();
            db.AddInParam("usercode", usercode);
            // Only non-deleted leaf btype rows match, with no 00001 or 00002 prefix test, so when
            // a customer and a supplier share a code both match and the first row returned fills
            // the object.
            string sql = "select typeid,usercode,fullname,soncount,parid from btype where usercode=@usercode and soncount=0 and deleted=0 ";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                Userinfo = null;
            }
            else
            {
                Userinfo.BtypeID = dt.Rows[0]["typeid"].ToString();
                Userinfo.BUserCode = dt.Rows[0]["usercode"].ToString();
                Userinfo.BFullName = dt.Rows[0]["fullname"].ToString();
                Userinfo.Soncount = dt.Rows[0]["soncount"].ToString();
                Userinfo.ParID = dt.Rows[0]["parid"].ToString();
            }
            return Userinfo;

            #endregion
        }

        /// <summary>
        /// 根据etypeid获取职员对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="etypeid"></param>
        /// <returns></returns>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            #region
            EmployeeInfo Userinfo = new EmployeeInfo();
            db.AddInParam("etypeid", etypeid);
            // No deleted or soncount filter; an unknown etypeid returns null, otherwise the first
            // matching row fills the object.
            string sql = "select typeid,usercode,fullname,soncount,parid from employee where typeid=@etypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                Userinfo = null;
            }
            else
            {
                Userinfo.ParID = dt.Rows[0]["parid"].ToString();
                Userinfo.EtypeID = dt.Rows[0]["typeid"].ToString();
                Userinfo.EUserCode = dt.Rows[0]["usercode"].ToString();
                Userinfo.EFullName = dt.Rows[0]["fullname"].ToString();
                Userinfo.Soncount = dt.Rows[0]["soncount"].ToString();
            }
            return Userinfo;
            #endregion
        }

        #endregion


        #region 仓库商品同步




        /// <summary>
        /// 查询所需要同步的仓库集合
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            // A null db falls back to the connection from DatabaseContext.GetSoftDB().
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region
            // Picks up to 20 non-deleted leaf stocks that either have no EcShopStock row or whose
            // EcShopStock row has a different KUserCode or stypeid, so new and changed stocks come
            // back together with no status tag to tell them apart.
            string sql = @"select top 20 typeId,UserCode,FullName,soncount,parid,stypeid from stock where deleted=0 and soncount=0  
and (typeid not in (select ktypeid from [EcShopStock])  
or typeId in(select c.ktypeid from EcShopStock c where (c.KUserCode!=stock.UserCode or c.stypeid!=stock.stypeid) and c.ktypeid=stock.typeid))";
            DataTable dt = db.GetDataTable(sql);
            List<KtypeInfo> KtypeList = new List<KtypeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo Userinfo = new KtypeInfo();
                Userinfo.KFullName = dt.Rows[i]["FullName"].ToString();
                Userinfo.KtypeID = dt.Rows[i]["typeId"].ToString();
                Userinfo.KUserCode = dt.Rows[i]["UserCode"].ToString();
                Userinfo.ParID = dt.Rows[i]["parid"].ToString();
                Userinfo.Soncount = dt.Rows[i]["soncount"].ToString();
                Userinfo.StypeID = dt.Rows[i]["StypeID"].ToString();
                // Keeps only the first stock per KUserCode: if two rows, say typeId 001 and 002,
                // both carry code "K1", only the one listed first is returned by this call.
                if (!KtypeList.Exists(x => x.KUserCode == Userinfo.KUserCode))//已经包含了此部分
                {
                    KtypeList.Add(Userinfo);
                }
            }
            return KtypeList;

            #endregion
        }

        /// <summary>
        /// 获取默认的资金账户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // Returns the table itself with columns nId and FullName: one row when a leaf atype
            // with sysflag=1 exists, no rows otherwise.
            return db.GetDataTable("select top 1 typeid as nId,FullName from atype where sysflag=1 and SonCount=0");
        }

        /// <summary>
        /// 根据订单类型返回销单类型
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string GetVchType(ShopInfo si)
        {
            string no = "8";

            // Maps the shop's softordertype to an ERP voucher type: "1" gives "300", "2" gives
            // "11", and any other value, including null, falls to the default and gives "300".
            switch (si.softordertype)
            {
                case "1": //开单
                    no = "300";
                    break;
                case "2": //订货
                    no = "11";
                    break;
                default:
                    no = "300";
                    break;

            }

            return no;
        }

        #endregion


        #region 用户同步


        #region 用户同步

        /// <summary>
        /// 查询所需要同步的会员集合
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region
            List<UserInfo> UserList = new List<UserInfo>();
            // userCount is capped at 30, so a request for 50 becomes 30, and 0 returns no new
            // members. It bounds only the new-member query; the changed-member query is always top
            // 30, so one call returns at most 60 members.
            if (userCount > 30) { userCount = 30; }
            // The two filters split cards by whether VipCardID appears in EcShopUser: absent means
            // new, present with a different UserName or UserCode means changed; both require
            // deleted = 0.
            string sql_add = " a.VipCardID not in (select cardid from [EcShopUser]) and a.[deleted] = 0";
            string sql_update = " a.vipcardid in(select c.cardid from EcShopUser c where (c.username!=a.Bname or c.usercode!=a.VipCardCode ) and c.cardid=a.vipcardid) and a.[deleted] = 0";

            // New members are ordered newest first by CreateDate, so when more than userCount
            // cards are unsynced the most recently created are sent first.
            string sql = @"
                    select distinct  top " + userCount + @" a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade
                    from nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID  
                    where  " + sql_add + " order by a.CreateDate desc;";
            // Appended as a second statement so GetDataSet returns two result tables: Tables[0]
            // for new cards and Tables[1] for changed ones.
            sql += @"
                select distinct  top 30 a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade
                from nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID  
                where  " + sql_update + " order by a.CreateDate desc;";
            DataSet ds = db.GetDataSet(sql);

            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo Userinfo = new UserInfo();
                    Userinfo.UserID = dt.Rows[i]["vipcardid"].ToString();
                    Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                    Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                    Userinfo.UserType = dt.Rows[i]["UserType"].ToString();
                    // UserMoney takes cZyeMoney with its sign unchanged, unlike customers, whose
                    // balance is negated; UserCreade is 0 for every member because the query
                    // selects a constant.
                    Userinfo.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    Userinfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    Userinfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    // Members carry no price level, so PriceType is always "-1", the same value
                    // the customer CASE gives for an unmapped price.
                    Userinfo.PriceType = "-1";


                    // List.Contains relies on UserInfo's equality; an entry is skipped only when
                    // that equality treats it as matching one already in the list.
                    if (!UserList.Contains(Userinfo))//已经包含了此部分
                    {
                        UserList.Add(Userinfo);
                    }
                }
            }
            // Changed cards are appended after the new ones, so the list holds new members first,
            // each group ordered newest first.
            DataTable dtup = ds.Tables[1];
            if (dtup != null && dtup.Rows.Count > 0)
            {
                for (int i = 0; i < dtup.Rows.Count; i++)
                {
                    UserInfo Userinfo = new UserInfo();
                    Userinfo.UserID = dtup.Rows[i]["vipcardid"].ToString();
                    Userinfo.UserCode = dtup.Rows[i]["UserCode"].ToString();
                    Userinfo.UserName = dtup.Rows[i]["UserName"].ToString();
                    Userinfo.UserType = dtup.Rows[i]["UserType"].ToString();
                    Userinfo.UserMoney = ConvertHelper.ToDecimal(dtup.Rows[i]["UserMoney"].ToString());
                    Userinfo.UserCardType = dtup.Rows[i]["UserCardType"].ToString();
                    Userinfo.UserCreade = ConvertHelper.ToDecimal(dtup.Rows[i]["UserCreade"].ToString());
                    Userinfo.PriceType = "-1";

                    if (!UserList.Contains(Userinfo))//已经包含了此部分
                    {
                        UserList.Add(Userinfo);
                    }
                }
            }

            return UserList;
            #endregion
        }




        /// <summary>
        /// 查询所需要同步的客户集合
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region

            List<UserInfo> UserList = new List<UserInfo>();

            // userCount is capped at 30 and bounds only the new-customer query; the
            // changed-customer query is fixed at top 30, so up to 60 customers come back.
            if (userCount > 30) { userCount = 30; }

            // Both branches restrict to non-deleted leaf btype rows whose typeid starts with 00001
            // and whose parent is not '00000', highest typeId first.
            string sql_add = "";
            string sql = "";
            string sql_update = "";
            // The branches differ in the balance sent and in what counts as a change. When AppKey
            // and AppSecret both equal these literals, the balance is receivables minus
            // collections and a differing balance or comment triggers a resend; otherwise the
            // balance is receivables alone and a differing mobile or email triggers it.
            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
            {
                sql_add = @" 
                    b.typeid not in (select distinct cardid from [EcShopCustomer])";
                // -c.UserMoney is compared with the ERP balance because the balance is negated in
                // the row mapping before it is sent. Example: an ARTotal sum of 500 and a YSTotal
                // sum of 200 give 300; a mirror UserMoney of -300 matches and does not count as a
                // change.
                sql_update = @"
                    b.typeid in(
                        select distinct c.cardid 
                        from EcShopCustomer c 
                        where (c.username!=b.fullname or c.usercode!=b.usercode or -c.UserMoney!=(isnull((
                            select sum(ARTotal) 
                            from BType_ArApTotal 
                            where btypeid=b.typeid),0)-isnull((
                            select sum(YSTotal) 
                            from BType_ArApTotal 
                            where btypeid=b.typeid),0)) 
                            or( (c.Comment IS NULL or LEN(LTRIM(RTRIM(c.Comment)))=0 OR c.Comment<>b.Comment) AND LEN(LTRIM(RTRIM( b.Comment)))<>0)
                        or c.pricetype!=case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' 
                         when b.price='6' then '7' when b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end  
                        and c.cardid=b.typeid ))
                ";
                // Maps b.price to a shop price type: '1' to '2' and so on up to '10' to '11', '11'
                // to '0', and anything else, including NULL, to '-1'. A customer on ERP price 3 is
                // sent with pricetype '4'.
                sql = @"
                    select distinct top " + userCount + @"  '00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    (isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0)-isnull((select sum(YSTotal) from BType_ArApTotal where btypeid=b.typeid),0)) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7'
                        then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype,b.Comment,(b.linkman1+'/'+b.linkman2) as linkman,(b.tel1+'/'+b.tel2) as tel ,ISNULL(b.Email,'') Email, ISNULL(b.tel1 ,'')AS mobile
                    from btype b 
                    left join BType_ArApTotal a on b.typeid=a.btypeid 
                    where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%' and b.parid!='00000' and " + sql_add + " order by b.typeId desc;";
                // The left join to BType_ArApTotal can repeat a customer once per balance row;
                // DISTINCT folds those repeats back into one, since every selected column comes
                // from b or from correlated subqueries.
                sql += @"
                    select distinct top 30  '00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    (isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0)-isnull((select sum(YSTotal) from BType_ArApTotal where btypeid=b.typeid),0)) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7'
                        then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype,b.Comment,(b.linkman1+'/'+b.linkman2) as linkman,(b.tel1+'/'+b.tel2) as tel,ISNULL(b.Email,'') Email, ISNULL(b.tel1 ,'')AS mobile
                    from btype b 
                    left join BType_ArApTotal a on b.typeid=a.btypeid 
                    where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%' and b.parid!='00000' and " + sql_update + " order by b.typeId desc;";
            }
            else
            {
                // In this branch a customer is new when its typeid is absent from EcShopCustomer
                // and changed when name, code, price type, mobile or email differ; balance and
                // comment are not compared.
                sql_add = " b.typeid not in (select distinct cardid from [EcShopCustomer])";
                sql_update = @"
                    b.typeid in(
                        select distinct c.cardid 
                        from EcShopCustomer c 
                        where (c.username!=b.fullname or c.usercode!=b.usercode 
                            or ISNULL(c.mobile,'')<>ISNULL(b.tel1 ,'')
							OR ISNULL(c.email,'')<>ISNULL(b.Email ,'')
                        or c.pricetype!=case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7' when 
                        b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end) and 
                        c.cardid=b.typeid  )";
                // Comment is the constant '0', tel is empty and linkman is linkman1 alone, so
                // these fields are sent the same way for every customer in this branch. UserMoney
                // is the ARTotal sum only; a customer with no BType_ArApTotal rows gets 0.
                sql = @"
                    select distinct top " + userCount + @"  '00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' 
                    when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype,'0' as Comment,ISNULL(b.linkman1,'') as linkman,ISNULL(b.Email,'') Email, ISNULL(b.tel1 ,'')AS mobile,'' as tel
                    from btype b 
                    left join BType_ArApTotal a on b.typeid=a.btypeid 
                    where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%' and b.parid!='00000' and " + sql_add + " order by b.typeId desc;";
                sql += @"
                    select distinct top 30  '00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' 
                    when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype,'0' as Comment,ISNULL(b.linkman1,'') as linkman,ISNULL(b.Email,'') Email, ISNULL(b.tel1 ,'')AS mobile,'' as tel
                    from btype b 
                    left join BType_ArApTotal a on b.typeid=a.btypeid 
                    where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%' and b.parid!='00000' and " + sql_update + " order by b.typeId desc;";
            }

            DataSet ds = new DataSet();

            // If the batch throws, the error is logged under the caption GetAllSoftWareCustomers
            // and the method returns null, so callers must tell a failure (null) from an empty
            // result (empty list).
            try
            {
                ds = db.GetDataSet(sql);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllSoftWareCustomers";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return null;
            }

            DataTable dt = ds.Tables[0];

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo Userinfo = new UserInfo();
                    Userinfo.UserID = dt.Rows[i]["typeid"].ToString();
                    Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                    Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                    Userinfo.UserType = dt.Rows[i]["UserType"].ToString();
                    // The SQL balance is negated here: 300 owed in the ERP is sent as -300, and 0
                    // stays 0.
                    Userinfo.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    Userinfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    Userinfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    Userinfo.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    Userinfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                    Userinfo.LinkMan = dt.Rows[i]["linkman"].ToString();
                    Userinfo.Tel = dt.Rows[i]["tel"].ToString();
                    Userinfo.Comment = dt.Rows[i]["Comment"].ToString();
                    // The SQL aliases are Email and mobile; DataRow lookup falls back to a
                    // case-insensitive column match, so EMail and Mobile resolve. Tel holds the
                    // combined tel1 and tel2 text in the first branch and an empty string in the
                    // second.
                    Userinfo.EMail = dt.Rows[i]["EMail"].ToString();
                    Userinfo.Mobile = dt.Rows[i]["Mobile"].ToString();
                    if (!UserList.Contains(Userinfo))//已经包含了此部分
                    {
                        UserList.Add(Userinfo);
                    }
                }
            }
            // Changed customers from the second statement are appended after the new ones with the
            // same mapping, negated balance included.
            DataTable dtup = ds.Tables[1];
            if (dtup != null && dtup.Rows.Count > 0)
            {
                for (int i = 0; i < dtup.Rows.Count; i++)
                {
                    UserInfo Userinfo = new UserInfo();
                    Userinfo.UserID = dtup.Rows[i]["typeid"].ToString();
                    Userinfo.UserCode = dtup.Rows[i]["UserCode"].ToString();
                    Userinfo.UserName = dtup.Rows[i]["UserName"].ToString();
                    Userinfo.UserType = dtup.Rows[i]["UserType"].ToString();
                    Userinfo.UserMoney = -ConvertHelper.ToDecimal(dtup.Rows[i]["UserMoney"].ToString());
                    Userinfo.UserCardType = dtup.Rows[i]["UserCardType"].ToString();
                    Userinfo.UserCreade = ConvertHelper.ToDecimal(dtup.Rows[i]["UserCreade"].ToString());
                    Userinfo.Stypeid = dtup.Rows[i]["stypeid"].ToString();
                    Userinfo.PriceType = dtup.Rows[i]["pricetype"].ToString();
                    Userinfo.LinkMan = dtup.Rows[i]["linkman"].ToString();
                    Userinfo.Tel = dtup.Rows[i]["tel"].ToString();
                    Userinfo.Comment = dtup.Rows[i]["Comment"].ToString();
                    Userinfo.EMail = dtup.Rows[i]["EMail"].ToString();
                    Userinfo.Mobile = dtup.Rows[i]["Mobile"].ToString();
                    if (!UserList.Contains(Userinfo))//已经包含了此部分
                    {
                        UserList.Add(Userinfo);
                    }
                }
            }

            return UserList;
            #endregion
        }

        /// <summary>
        /// 查询有改变的客户集合(备注问题)
        /// </summary>
        public override List<UserInfo> GetAllSoftWareCustomersByComment(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region

            List<UserInfo> UserList = new List<UserInfo>();

            string sql = @"";

            // Lists up to 30 already-synced leaf customers (prefix 00001, parent not '00000', not
            // deleted) whose mirror row needs a comment, mobile or email update; there is no ORDER
            // BY, so which 30 come back is up to the database. The comment test needs a non-blank
            // ERP comment against a blank, NULL or different mirror comment: ERP 'VIP' against
            // NULL matches, while an ERP comment of only spaces never matches on comment alone.
            sql = @"
                    SELECT  top 30  '00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    (isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0)-isnull((select sum(YSTotal) from BType_ArApTotal where btypeid=b.typeid),0)) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7'
                        then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype
                    ,b.Comment,ISNULL(b.Email,'') Email, ISNULL(b.tel1 ,'')AS mobile
                    FROM btype b WHERE b.deleted=0 and b.soncount=0 and  b.typeid like '00001%' and b.parid!='00000'
                    AND typeid IN (SELECT cardid 
						FROM EcShopCustomer esc 
						WHERE 
							(
								(
									esc.Comment IS NULL 
									or LEN(LTRIM(RTRIM(esc.Comment)))=0 
									OR esc.Comment<>b.Comment
								)
								AND 
									LEN(LTRIM(RTRIM( b.Comment)))<>0
							) 
							OR ISNULL(esc.mobile,'')<>ISNULL(b.tel1 ,'')
							OR ISNULL(esc.email,'')<>ISNULL(b.Email ,'')
							)";

            DataTable dt = db.GetDataTable(sql);

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo Userinfo = new UserInfo();
                    Userinfo.UserID = dt.Rows[i]["typeid"].ToString();
                    Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                    Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                    Userinfo.UserType = dt.Rows[i]["UserType"].ToString();
                    // The balance is receivables minus collections whatever the AppKey, and it is
                    // negated as in Sync_Customers, so AR 500 and YS 200 are sent as -300.
                    Userinfo.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    Userinfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    Userinfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    Userinfo.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    Userinfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                    Userinfo.Comment = dt.Rows[i]["Comment"].ToString();
                    Userinfo.EMail = dt.Rows[i]["EMail"].ToString();
                    Userinfo.Mobile = dt.Rows[i]["Mobile"].ToString();
                    if (!UserList.Contains(Userinfo))//已经包含了此部分
                    {
                        UserList.Add(Userinfo);
                    }
                }
            }
            return UserList;
            #endregion
        }

        /// <summary>
        /// 查询所需要同步的供货商集合
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            try
            {
                #region
                List<UserInfo> UserList = new List<UserInfo>();
                // New suppliers are those whose typeid is absent from EcShopSupply; changed ones
                // have a different name, code or mapped price type, using the same price CASE as
                // customers.
                string sql_add = " b.typeid not in (select  distinct cardid from [EcShopSupply])";
                string sql_update = @"
                    b.typeid in(select distinct c.cardid from EcShopSupply c where (c.username!=b.fullname or c.usercode!=b.usercode or c.pricetype!=case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' 
                    then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then                    '0' else '-1' end) and c.cardid=b.typeid )";
                // The template carries the filter as {0} and is formatted once per filter, so any
                // literal brace added to it must be doubled for String.Format. Suppliers are btype
                // rows with prefix 00002, yet stypeid is still the constant '00001'; UserMoney is
                // the APTotal sum.
                string sql = @"
                    select distinct top 30 '00001' as stypeid, b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
                    isnull((select sum(APTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType, case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7' when 
                        b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype 
                    from btype b left join BType_ArApTotal a on b.typeid=a.btypeid where b.deleted=0 and b.soncount=0 and  b.typeid like '00002%' and b.parid!='00000'
                    and  {0} order by  b.typeId desc;";

                // Both formatted statements run in one call, giving Tables[0] for new suppliers
                // and Tables[1] for changed ones, each at most 30 rows.
                DataSet ds = db.GetDataSet(String.Format(sql, sql_add) + ";" + String.Format(sql, sql_update) + ";");
                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo Userinfo = new UserInfo();
                        Userinfo.UserID = dt.Rows[i]["typeid"].ToString();
                        Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                        Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                        Userinfo.UserType = dt.Rows[i]["UserType"].ToString();
                        Userinfo.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());//原来为负值，同步的时候出现了错误，改为正数传过去
                        Userinfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        Userinfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        Userinfo.Stypeid = dt.Rows[i]["stypeid"].ToString();
                        Userinfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                        if (!UserList.Contains(Userinfo))//已经包含了此部分
                        {
                            UserList.Add(Userinfo);
                        }
                    }
                }
                DataTable dtup = ds.Tables[1];
                if (dtup != null && dtup.Rows.Count > 0)
                {
                    for (int i = 0; i < dtup.Rows.Count; i++)
                    {
                        UserInfo Userinfo = new UserInfo();
                        Userinfo.UserID = dtup.Rows[i]["typeid"].ToString();
                        Userinfo.UserCode = dtup.Rows[i]["UserCode"].ToString();
                        Userinfo.UserName = dtup.Rows[i]["UserName"].ToString();
                        Userinfo.UserType = dtup.Rows[i]["UserType"].ToString();
                        Userinfo.UserMoney = ConvertHelper.ToDecimal(dtup.Rows[i]["UserMoney"].ToString());
                        Userinfo.UserCardType = dtup.Rows[i]["UserCardType"].ToString();
                        Userinfo.UserCreade = ConvertHelper.ToDecimal(dtup.Rows[i]["UserCreade"].ToString());
                        Userinfo.Stypeid = dtup.Rows[i]["stypeid"].ToString();
                        Userinfo.PriceType = dtup.Rows[i]["pricetype"].ToString();
                        if (!UserList.Contains(Userinfo))//已经包含了此部分
                        {
                            UserList.Add(Userinfo);
                        }
                    }
                }

                return UserList;
                #endregion
            }
            catch
            {
                // Any exception, from the query or from the row mapping, ends here and returns
                // null without logging, unlike Sync_Customers, which logs before returning null.
                return null;
            }
        }


        /// <summary>
        /// 查询所需要同步的员职集合
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> Sync_Employees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region
            List<EmployeeInfo> UserList = new List<EmployeeInfo>();
            // The first half takes up to 10 non-deleted leaf employees outside the 'root' and
            // '00000' parents that are missing from EcShopEmployee; the second takes up to 10
            // whose synced UserCode differs. UNION, unlike UNION ALL, drops duplicate rows, so at
            // most 20 come back. Name changes are not compared.
            string sql = @"
select top 10 typeid,UserCode,FullName,soncount,Parid 
from employee 
where deleted=0 and parid!='root' 
    and parid!='00000' and soncount='0' 
    and typeid not in (
    select cardid 
    from [EcShopEmployee]) 
 
union 
select top 10 typeid,UserCode,FullName,soncount,Parid 
from employee e
where e.deleted=0 and e.parid!='root' 
    and e.parid!='00000' and e.soncount='0' 
    and typeid in(
    select c.cardid 
    from EcShopEmployee c 
    where c.UserCode!=e.UserCode and c.cardid=e.typeid);
";

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo Userinfo = new EmployeeInfo();
                Userinfo.EtypeID = dt.Rows[i]["typeid"].ToString();
                Userinfo.EFullName = dt.Rows[i]["fullname"].ToString();
                Userinfo.EUserCode = dt.Rows[i]["usercode"].ToString();
                Userinfo.ParID = dt.Rows[i]["parid"].ToString();
                Userinfo.Soncount = dt.Rows[i]["soncount"].ToString();
                // EmployeeInfo equality decides this check, on top of the duplicate removal UNION
                // already did in SQL.
                if (!UserList.Contains(Userinfo))//已经包含了此部分
                {
                    UserList.Add(Userinfo);
                }
            }


            return UserList;
            #endregion
        }

        #endregion





        /// <summary>
        /// 返回正规软件里的Period账期号
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override string GetPeriod(IDataBase db)
        {
            try
            {
                // The period number is stored as text in sysdata under SubName 'period' and
                // returned unchanged.
                string sql = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable dt = db.GetDataTable(sql);

                if (dt == null || dt.Rows.Count == 0)
                {
                    // A missing setting and a failed query both yield "0", so the return value
                    // alone does not tell them apart; only the failure is logged.
                    return "0";
                }

                return dt.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }
        #endregion


        #region 已经同步过的数据更新
        /// <summary>
        /// 获取已经同步过的会员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Each public browse method only picks a filter on a mirror table and delegates; here
            // a card counts as synced when its vipcardid is in EcShopUser. The filter travels as
            // raw SQL text into AddFilter.
            string filterSQL = "a.vipcardid in (select cardid from EcShopUser)";//查询卡

            return GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 获取还未同步的会员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The complement of the synced-card filter: cards with no EcShopUser row.
            string filterSQL = " a.VipCardID not in (select cardid from [EcShopUser])";

            return GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 获取已经同步过的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // A customer counts as synced when its typeid appears in EcShopCustomer; the helper
            // adds the prefix, leaf and deleted conditions.
            string filterSQL = "b.typeid in (select cardid from EcShopCustomer)";

            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取还未同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid not in (select cardid from [EcShopCustomer])";

            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 获取已经同步过的供货商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // A supplier counts as synced when its typeid appears in EcShopSupply; the not-in
            // variant below lists the rest.
            string filterSQL = " b.typeid in (select distinct cardid from [EcShopSupply])";

            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 获取还未同步的供货商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid not in (select  distinct cardid from [EcShopSupply])";

            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 获取已经同步过的职员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // An employee counts as synced when its typeid appears in EcShopEmployee; the not-in
            // variant below lists the rest.
            string filterSQL = " typeid in (select distinct cardid from [EcShopEmployee])";

            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 获取还未同步的职员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " typeid not in (select  distinct cardid from [EcShopEmployee])";

            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }




        /// <summary>
        /// 按条件分页获取职员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {

            // The helper configures db's query builder step by step and then fetches page
            // current_page at 20 rows per page; source, filters, columns and search terms must all
            // be set before GetResultToTable runs.
            db.PageSize = 20;

            Raldalin.Infrastructure.Utilities.StringHelper shleft = new Raldalin.Infrastructure.Utilities.StringHelper();
            shleft.Append(" employee ");
            Raldalin.Infrastructure.Utilities.StringHelper shright = new Raldalin.Infrastructure.Utilities.StringHelper();
            shright.Append("typeid,usercode,fullname");

            // employee is the source and typeid the key given to AddSelect; only typeid, usercode
            // and fullname are returned, so ParID and Soncount stay unfilled in the results.
            db.AddSelect(shleft.ToString(), "typeid");

            // Rows under the 'root' and '00000' parents and deleted employees are excluded; unlike
            // Sync_Employees there is no soncount filter, so group nodes can appear on a page.
            db.AddFilter("parid!='root'");
            db.AddFilter("parid!='00000'");
            db.AddFilter("deleted='0'");
            db.ColumnNames = shright.ToString();
            // no and name are matched with LIKE against usercode and fullname, so the entered text
            // narrows the page.
            db.AddWhereByTextBox("usercode", no, QueryOperator.LIKE);
            db.AddWhereByTextBox("fullname", name, QueryOperator.LIKE);
            db.AddFilter(filterSQL);

            // rowCount and pageCount are filled by GetResultToTable for the caller's pager.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<EmployeeInfo> UserList = new List<EmployeeInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo Userinfo = new EmployeeInfo();
                Userinfo.EtypeID = dt.Rows[i]["typeid"].ToString();
                Userinfo.EUserCode = dt.Rows[i]["UserCode"].ToString();
                Userinfo.EFullName = dt.Rows[i]["fullname"].ToString();
                if (!UserList.Contains(Userinfo))//已经包含了此部分
                {
                    UserList.Add(Userinfo);
                }
            }

            return UserList;
        }


        /// <summary>
        /// 按条件分页获取供货商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {

            db.PageSize = 20;

            Raldalin.Infrastructure.Utilities.StringHelper shleft = new Raldalin.Infrastructure.Utilities.StringHelper();
            shleft.Append(" btype b left join BType_ArApTotal a on b.typeid=a.btypeid ");
            Raldalin.Infrastructure.Utilities.StringHelper shright = new Raldalin.Infrastructure.Utilities.StringHelper();
            // Supplier rows share the customer column layout: stypeid '00001', the supplier
            // UserType literal, the APTotal sum as balance (not negated, as in Sync_Supplys),
            // arlimit as credit and the same price-type CASE.
            shright.Append(" '00001' as stypeid, b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,");
            shright.Append("isnull((select sum(APTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,");
            shright.Append("isnull(b.arlimit,0) as UserCreade,");
            shright.Append("'' as UserCardType, case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' ");
            shright.Append("then '4' when b.price='4' then '5' when b.price='5' then '6'when b.price='6' then '7' when  b.price='7' then '8' ");
            shright.Append("when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' ");
            shright.Append("when b.price='11' then '0' else '-1' end as pricetype ");
            db.AddSelect(shleft.ToString(), "typeid");

            // b.deleted and b.soncount are bound as '0' through AddWhere, and the 00002 prefix and
            // parent test go in through AddFilter, so pages hold non-deleted leaf suppliers below
            // the top level.
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddFilter("b.typeid like '00002%'");
            db.AddFilter("b.parid!='00000'");
            db.SortColumnNames = "b.typeId desc";
            db.ColumnNames = shright.ToString();

            db.AddWhereByTextBox("b.usercode", no, QueryOperator.LIKE);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.LIKE);

            db.AddFilter(filterSQL);

            db.SortColumnNames = "b.typeId desc";

            // Sorted by b.typeId descending, so the highest supplier ids fill page 1.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> UserList = new List<UserInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo Userinfo = new UserInfo();
                Userinfo.UserID = dt.Rows[i]["typeid"].ToString();
                Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                Userinfo.UserType = dt.Rows[i]["UserType"].ToString();
                Userinfo.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                Userinfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                Userinfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                Userinfo.Stypeid = dt.Rows[i]["stypeid"].ToString();
                Userinfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!UserList.Contains(Userinfo))//已经包含了此部分
                {
                    UserList.Add(Userinfo);
                }
            }

            return UserList;
        }

        /// <summary>
        /// 按条件分页获取客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;

            Raldalin.Infrastructure.Utilities.StringHelper shleft = new Raldalin.Infrastructure.Utilities.StringHelper();
            shleft.Append(" btype b left join BType_ArApTotal a on b.typeid=a.btypeid");
            Raldalin.Infrastructure.Utilities.StringHelper shright = new Raldalin.Infrastructure.Utilities.StringHelper();

            // The shop settings are read through RaldalinTableLogic on the same db, before any
            // builder call, to apply the same AppKey/AppSecret test as Sync_Customers; if no
            // ShopInfo comes back, the receivables-only balance is used.
            ShopInfo config = new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().GetShopInfo(db, null);
            if (config != null && config.AppKey == "YOUR_APP_KEY" && config.AppSecret == "YOUR_APP_SECRET")
            {
                shright.Append(@"'00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    (isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0)-isnull((select sum(YSTotal) from BType_ArApTotal where btypeid=b.typeid),0)) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade, '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7'
                        then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype");
            }
            else
            {
                shright.Append(@"'00001' as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade, '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' 
                    when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype ");
            }

            db.AddSelect(shleft.ToString(), "typeid");

            db.AddWhereByTextBox("b.usercode", no, QueryOperator.LIKE);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.LIKE);

            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddFilter("b.typeid like '00001%'");
            db.AddFilter("b.parid!='00000'");
            db.SortColumnNames = "b.typeId desc";
            db.ColumnNames = shright.ToString();

            // filterSQL is added after the fixed conditions, as raw SQL text.
            db.AddFilter(filterSQL);

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> UserList = new List<UserInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo Userinfo = new UserInfo();
                Userinfo.UserID = dt.Rows[i]["typeid"].ToString();
                Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                Userinfo.UserType = dt.Rows[i]["UserType"].ToString();
                // The balance is negated as in Sync_Customers: 300 owed becomes -300.
                Userinfo.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                Userinfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                Userinfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                Userinfo.Stypeid = dt.Rows[i]["stypeid"].ToString();
                Userinfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!UserList.Contains(Userinfo))//已经包含了此部分
                {
                    UserList.Add(Userinfo);
                }
            }

            return UserList;
        }

        /// <summary>
        /// 按条件分页获取会员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizUser(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;

            Raldalin.Infrastructure.Utilities.StringHelper shleft = new Raldalin.Infrastructure.Utilities.StringHelper();
            shleft.Append(" nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID ");
            Raldalin.Infrastructure.Utilities.StringHelper shright = new Raldalin.Infrastructure.Utilities.StringHelper();
            // Member pages read VipCardCode as UserCode, Bname as UserName, cZyeMoney as balance
            // and the card type name from nVipCardSet; the left join keeps cards whose type has no
            // nVipCardSet row, and their UserCardType maps to an empty string.
            shright.Append(" a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade");

            // No deleted condition is added for members, so browse pages can include cards whose
            // deleted flag is set, which Sync_Users leaves out.
            db.AddSelect(shleft.ToString(), "a.vipcardid");
            db.ColumnNames = shright.ToString();
            db.AddWhereByTextBox("a.VipCardCode", no, QueryOperator.LIKE);
            db.AddWhereByTextBox("a.Bname", name, QueryOperator.LIKE);
            db.AddFilter(filterSQL);
            // Newest cards first by CreateDate, matching the order Sync_Users uses for new
            // members.
            db.SortColumnNames = "a.CreateDate desc";

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> UserList = new List<UserInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo Userinfo = new UserInfo();
                Userinfo.UserID = dt.Rows[i]["vipcardid"].ToString();
                Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                Userinfo.UserType = dt.Rows[i]["UserType"].ToString();
                Userinfo.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                Userinfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                Userinfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                // PriceType is "-1" for every member, as in Sync_Users.
                Userinfo.PriceType = "-1";

                if (!UserList.Contains(Userinfo))//已经包含了此部分
                {
                    UserList.Add(Userinfo);
                }
            }

            return UserList;
        }


        /// <summary>
        /// 获取在主体软件里被删除的员职集合
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region

            List<EmployeeInfo> UserList = new List<EmployeeInfo>();

            // Up to 50 EcShopEmployee rows whose CardID is missing from employee or belongs to an
            // employee marked deleted=1; the data comes from the mirror table, so names and codes
            // are the last synced values.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)
 OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo Userinfo = new EmployeeInfo();
                Userinfo.EtypeID = dt.Rows[i]["CardID"].ToString();
                Userinfo.EFullName = dt.Rows[i]["UserName"].ToString();
                Userinfo.EUserCode = dt.Rows[i]["UserCode"].ToString();
                Userinfo.ParID = "";
                Userinfo.Soncount = "";
                // Status "5" marks a removal, the same code the category and price queries use for
                // rows gone from the ERP; ParID and Soncount are empty strings because the query
                // does not select them.
                Userinfo.Status = "5";
                if (!UserList.Contains(Userinfo))//已经包含了此部分
                {
                    UserList.Add(Userinfo);
                }
            }
            return UserList;
            #endregion
        }

        /// <summary>
        /// 获取在主体软件里被删除的客户集合
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region

            List<UserInfo> UserList = new List<UserInfo>();

            // The left join finds mirror customers with no btype row (b.typeId IS NULL) or whose
            // btype row has deleted = 1, at most 50 per call.
            string sql = @"
                SELECT TOP 50
                        a.CardID, a.UserCode, a.UserName, a.UserMoney, a.UserCreade
                FROM    EcShopCustomer a
                        LEFT JOIN btype b ON a.CardID = b.typeId
                WHERE   b.typeId IS NULL OR b.[deleted] = 1";

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo Userinfo = new UserInfo();
                Userinfo.UserID = dt.Rows[i]["CardID"].ToString();
                Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Only id, name, code and Status "5" are filled; UserMoney and UserCreade are
                // selected but not mapped.
                Userinfo.Status = "5";
                if (!UserList.Contains(Userinfo))//已经包含了此部分
                {
                    UserList.Add(Userinfo);
                }
            }
            return UserList;
            #endregion
        }

        /// <summary>
        /// 获取在主体软件里被删除的供货商集合
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region

            List<UserInfo> UserList = new List<UserInfo>();

            // The same removal test as for customers, written with NOT IN and IN instead of a left
            // join, against EcShopSupply; the btype side has no 00002 prefix check.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo Userinfo = new UserInfo();
                Userinfo.UserID = dt.Rows[i]["CardID"].ToString();
                Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                Userinfo.Status = "5";
                if (!UserList.Contains(Userinfo))//已经包含了此部分
                {
                    UserList.Add(Userinfo);
                }
            }
            return UserList;
            #endregion
        }



        /// <summary>
        /// 2013-01-1删除本地用户中在正规套软件中没有的用户
        /// </summary>
        /// <param name="db"></param>
        public override List<UserInfo> GetAllSoftWareDeleteUserTest(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            #region

            List<UserInfo> UserList = new List<UserInfo>();

            // A mirror member is listed when its CardID has no nVipCardSign row or that row's
            // deleted flag is 2; a card with any other deleted value, such as 1, stays off this
            // list.
            string sql = @"
                SELECT TOP 50
                        a.CardID, a.UserCode, a.UserName, a.UserMoney, a.UserCreade
                FROM    EcShopUser a
                        LEFT JOIN nVipCardSign b ON a.CardID = b.VipCardID
                WHERE   b.VipCardID IS NULL OR b.[deleted] = 2";

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo Userinfo = new UserInfo();
                Userinfo.UserID = dt.Rows[i]["CardID"].ToString();
                Userinfo.UserName = dt.Rows[i]["UserName"].ToString();
                Userinfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                Userinfo.Status = "5";
                // Entries come back in the table's order with Status "5", at most 50 per call.
                if (!UserList.Contains(Userinfo))//已经包含了此部分
                {
                    UserList.Add(Userinfo);
                }
            }
            return UserList;
            #endregion
        }

        #endregion

    }
}
