/*
 * Reads employee, btype and stock records from the accounting database through IDataBase and maps
 * each row into EmployeeInfo, BtypeInfo, KtypeInfo or UserInfo objects. Each lookup first binds
 * its named parameter with AddInParam and then runs its query with GetDataTable or GetDataSet, so
 * the parameter has to be added before the query call. The single-record lookups return null when
 * no row matches, while the list methods fill a new list. The Sync_ methods select only rows that
 * are missing from the shop-side tables EcShopStock, EcShopCustomer and EcShopSupply, or that
 * differ from them, and they cap each call at a fixed batch size.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V711
{
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// Lists the non-deleted employee rows whose Parid equals parid. When no rows match, the
        /// returned list is empty.
        /// </summary>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            List<EmployeeInfo> list = new List<EmployeeInfo>();
            db.AddInParam("parid", parid);
            string sql = "";
            // Only the root code "00000" takes the second query, which adds parid!='0' to the same
            // filter. Any other code is matched exactly.
            if (parid != "00000")
            {
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and Parid=@parid";
            }
            else
            {
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0    and parid=@parid  and parid!='0'";            
            }

            DataTable dt = db.GetDataTable(sql);
            // The column names used here ("fullname", "usercode") differ in case from the SELECT
            // list. DataRow lookup by name falls back to a case-insensitive match, so both
            // spellings resolve. A NULL column becomes an empty string through DBNull.ToString.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo ei = new EmployeeInfo();

                ei.EtypeID = dt.Rows[i]["typeid"].ToString();
                ei.EFullName = dt.Rows[i]["fullname"].ToString();
                ei.EUserCode = dt.Rows[i]["usercode"].ToString();
                ei.ParID = dt.Rows[i]["parid"].ToString();
                ei.Soncount = dt.Rows[i]["soncount"].ToString();
                
                list.Add(ei);
            }

            return list;
        }

        /// <summary>
        /// Finds the first non-deleted employee with this UserCode and a soncount of 0, and returns
        /// null when there is none, so callers must check for null. Like the other UserCode
        /// lookups, and unlike the typeid lookups, it also fills _ID from rec.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string eusercode)
        {
            EmployeeInfo ei = new EmployeeInfo();

            db.AddInParam("eusercode", eusercode);

            string sql = "select top 1 rec,typeId,UserCode,FullName,soncount,Parid from Employee where UserCode=@eusercode  and soncount=0 and deleted=0";

            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                ei = null;
            }
            else
            {
                ei._ID = dt.Rows[0]["rec"].ToString();
                ei.EtypeID = dt.Rows[0]["typeId"].ToString();
                ei.EUserCode = dt.Rows[0]["UserCode"].ToString();
                ei.EFullName = dt.Rows[0]["FullName"].ToString();
                ei.Soncount = dt.Rows[0]["soncount"].ToString();
                ei.ParID = dt.Rows[0]["Parid"].ToString();
            }

            return ei;
        }

        /// <summary>
        /// Uses the same parent-based listing as the employee version but keeps only btype rows
        /// with isclient=1, so btype rows with isclient=0 never appear here.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<BtypeInfo> list = new List<BtypeInfo>();
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and isclient=1  and parid=@parid";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and isclient=1   and parid=@parid and parid!='0'";
            }

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BtypeInfo bi = new BtypeInfo();

                bi.BtypeID = dt.Rows[i]["typeId"].ToString();
                bi.BFullName = dt.Rows[i]["FullName"].ToString();
                bi.BUserCode = dt.Rows[i]["UserCode"].ToString();
                bi.ParID = dt.Rows[i]["parid"].ToString();
                bi.Soncount = dt.Rows[i]["soncount"].ToString();

                list.Add(bi);
            }

            return list;
        }

        /// <summary>
        /// Uses the same parent-based listing over the stock table, with the same special case for
        /// the root code "00000".
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            List<KtypeInfo> list = new List<KtypeInfo>();
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid   and parid!='0'";
            }

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo ki = new KtypeInfo();
                ki.KtypeID = dt.Rows[i]["typeid"].ToString();
                ki.KFullName = dt.Rows[i]["fullname"].ToString();
                ki.KUserCode = dt.Rows[i]["usercode"].ToString();
                ki.ParID = dt.Rows[i]["parid"].ToString();
                ki.Soncount = dt.Rows[i]["soncount"].ToString();

                list.Add(ki);
            }

            return list;
        }

        /// <summary>
        /// Matches on typeid alone, with no deleted or soncount filter, so deleted rows and rows
        /// with children can be returned. It returns null on no match and leaves _ID unset.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            KtypeInfo ki = new KtypeInfo();

            db.AddInParam("ktypeid", ktypeid);

            string sql = "select typeid,usercode,fullname,soncount,parid from stock where typeid=@ktypeid";

            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                ki = null;
            }
            else
            {
                ki.KtypeID = dt.Rows[0]["typeid"].ToString();
                ki.KUserCode = dt.Rows[0]["usercode"].ToString();
                ki.KFullName = dt.Rows[0]["fullname"].ToString();
                ki.Soncount = dt.Rows[0]["soncount"].ToString();
                ki.ParID = dt.Rows[0]["parid"].ToString();
            }

            return ki;
        }

        /// <summary>
        /// Without "top 1" several rows can match, and the first row the database returns is the
        /// one used. It returns null when no leaf, non-deleted row has this usercode.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            KtypeInfo ki = new KtypeInfo();

            db.AddInParam("usercode", kusercode);

            string sql = "select rec,typeid,usercode,fullname,soncount,parid from stock where usercode=@usercode and soncount=0 and deleted=0";

            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                ki = null;
            }
            else
            {
                ki._ID = dt.Rows[0]["rec"].ToString();
                ki.KtypeID = dt.Rows[0]["typeid"].ToString();
                ki.KUserCode = dt.Rows[0]["usercode"].ToString();
                ki.KFullName = dt.Rows[0]["fullname"].ToString();
                ki.Soncount = dt.Rows[0]["soncount"].ToString();
                ki.ParID = dt.Rows[0]["parid"].ToString();
                // StypeID is set to "0" on every hit, because this query does not read that value.
                ki.StypeID = "0";
            }

            return ki;
        }

        /// <summary>
        /// Matches btype on typeid alone, without the isclient, deleted or soncount filters. It
        /// returns null on no match.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            BtypeInfo bi = new BtypeInfo();

            db.AddInParam("btypeid", btypeid);

            string sql = "select typeid,usercode,fullname,soncount,parid from btype where typeid=@btypeid";

            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                bi = null;
            }
            else
            {
                bi.BtypeID = dt.Rows[0]["typeid"].ToString();
                bi.BUserCode = dt.Rows[0]["usercode"].ToString();
                bi.BFullName = dt.Rows[0]["fullname"].ToString();
                bi.Soncount = dt.Rows[0]["soncount"].ToString();
                bi.ParID = dt.Rows[0]["parid"].ToString();
            }

            return bi;
        }

        /// <summary>
        /// Like the stock version, it has no "top 1" and takes the first returned row. Rows with
        /// any isclient value qualify here, unlike in the list method.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            BtypeInfo bi = new BtypeInfo();

            db.AddInParam("usercode", usercode);

            string sql = "select rec,typeid,usercode,fullname,soncount,parid from btype where usercode=@usercode  and soncount=0 and deleted=0 ";

            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                bi = null;
            }
            else
            {
                bi._ID = dt.Rows[0]["rec"].ToString();
                bi.BtypeID = dt.Rows[0]["typeid"].ToString();
                bi.BUserCode = dt.Rows[0]["usercode"].ToString();
                bi.BFullName = dt.Rows[0]["fullname"].ToString();
                bi.Soncount = dt.Rows[0]["soncount"].ToString();
                bi.ParID = dt.Rows[0]["parid"].ToString();
            }

            return bi;
        }

        /// <summary>
        /// Matches employee on typeid alone and returns null on no match. _ID stays unset.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            EmployeeInfo ei = new EmployeeInfo();

            db.AddInParam("etypeid", etypeid);

            string sql = "select typeid,usercode,fullname,soncount,parid from employee where typeid=@etypeid";

            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                ei = null;
            }
            else
            {
                ei.ParID = dt.Rows[0]["parid"].ToString();
                ei.EtypeID = dt.Rows[0]["typeid"].ToString();
                ei.EUserCode = dt.Rows[0]["usercode"].ToString();
                ei.EFullName = dt.Rows[0]["fullname"].ToString();
                ei.Soncount = dt.Rows[0]["soncount"].ToString();
            }

            return ei;
        }

        /// <summary>
        /// Returns at most 20 leaf stock rows per call that still need pushing to the shop side.
        /// When db is null, the default database from DatabaseContext.GetSoftDB is used.
        /// </summary>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            // A row qualifies when deleted=0, soncount=0, its typeid contains neither 'D' nor 'T',
            // and either its typeid is absent from EcShopStock or the EcShopStock row with that
            // ktypeid holds a different KUserCode. Because of the second case, renamed codes are
            // returned again.
            string sql = @"select top 20 typeId,UserCode,FullName,soncount,parid from stock where deleted=0 and soncount=0  
 and typeid not like '%D%'  and typeid not like '%T%' 
and (typeid not in (select ktypeid from [EcShopStock])  
or typeId in(select c.ktypeid from EcShopStock c where c.KUserCode!=UserCode and c.ktypeid=typeid))";
            DataTable dt = db.GetDataTable(sql);
            List<KtypeInfo> list = new List<KtypeInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
  
                KtypeInfo ki = new KtypeInfo();
                ki.KFullName = dt.Rows[i]["FullName"].ToString();
                ki.KtypeID = dt.Rows[i]["typeId"].ToString();
                ki.KUserCode = dt.Rows[i]["UserCode"].ToString();
                ki.ParID = dt.Rows[i]["parid"].ToString();
                ki.Soncount = dt.Rows[i]["soncount"].ToString();

                // Keeps the first row for each KUserCode. For example, rows with codes A, B, A
                // yield a list of A and B, so the list can hold fewer than 20 items.
                if (null==list.Find(x => x.KUserCode == ki.KUserCode)) //去掉重复记录
                {
                    list.Add(ki);
                }
            }

            return list;
        }

        /// <summary>
        /// Maps the shop's softordertype to a document type code: "1" gives "300", "2" gives "11",
        /// and any other value, including null, gives "151".
        /// </summary>
        public override string GetVchType(ShopInfo si)
        {
            string OrderType = "151";

            switch (si.softordertype)
            {
                case "1": //销售单
                    OrderType = "300";
                    break;
                case "2": //预定单
                    OrderType = "11";
                    break;
                default:  //零售单
                    OrderType = "151";
                    break;
            }

            return OrderType;
        }

        /// <summary>
        /// Returns null for every input, so callers receive no table from this override.
        /// </summary>
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            return null;
          
        }

        /// <summary>
        /// Returns null rather than a list for every input.
        /// </summary>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            return null;
        }

        /// <summary>
        /// Collects customer rows (btype with isclient=1, stopsale=0, leaf, non-deleted) that are
        /// new to the shop or changed since they were last synced. New rows are returned first,
        /// then changed rows.
        /// </summary>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> list = new List<UserInfo>();

            // Caps the new-customer batch at 30 rows. A userCount of 0 leaves the first table
            // empty, while the changed batch stays fixed at 50.
            if (userCount > 30)
            {
                userCount = 30;
            }

            // A new customer must be listed in EcShopSelectCustomer and be absent from
            // EcShopCustomer. Since the changed query requires presence in EcShopCustomer, a
            // typeid can appear in only one of the two tables.
            string sqlInsert = @" typeid not in (select cardid from [EcShopCustomer]) and typeid in (select cardid from EcShopSelectCustomer)";
            // A row counts as changed when its name, its usercode or its mapped price type differs
            // from the stored values. PriceMode '1' to '4' maps to '2' to '5', and anything else
            // maps to '-1', so PriceMode '3' is compared against '4'. This mapping must stay
            // identical to the one in the SELECT lists below, or every row will look changed.
            string sqlUpdate = @" typeid in (select c.cardid from EcShopCustomer c where (c.username!=fullname or c.usercode!=btype.usercode  or c.pricetype!=case  when PriceMode='1' then '2' when PriceMode='2' then '3' when PriceMode='3' then '4' when PriceMode='4' then '5'  else '-1' end) and c.cardid=typeid)";

            // Both SELECT statements are concatenated into one batch with no separator. GetDataSet
            // then yields two tables: Tables[0] holds the new customers and Tables[1] holds the
            // changed ones.
            string sql = @"select distinct top " + userCount + @" typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,CreditCount as UserCreade,case  when PriceMode='1' then '2' when PriceMode='2' then '3' when PriceMode='3' then '4' when PriceMode='4' then '5'   else '-1' end as pricetype,person,linkphone,ckdz from btype where deleted=0 and soncount=0 and isclient=1 and stopsale=0
 and " + sqlInsert;
            sql += @"select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,CreditCount as UserCreade,case  when PriceMode='1' then '2' when PriceMode='2' then '3' when PriceMode='3' then '4' when PriceMode='4' then '5'   else '-1' end as pricetype,person,linkphone,ckdz from btype where deleted=0 and soncount=0 and isclient=1 and stopsale=0
 and " + sqlUpdate;

            DataSet ds = db.GetDataSet(sql);

            DataTable dt = ds.Tables[0];

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dt.Rows[i]["typeid"].ToString();
                    ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                    ui.UserName = dt.Rows[i]["UserName"].ToString();
                    ui.UserType = dt.Rows[i]["UserType"].ToString();
                    // ARTotal is negated for customers, so an ARTotal of 120.50 is stored as a
                    // UserMoney of -120.50.
                    ui.UserMoney = -(ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString()));
                    ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                    ui.LinkMan = dt.Rows[i]["person"].ToString();
                    ui.Tel = dt.Rows[i]["linkphone"].ToString();
                    ui.ckdz = dt.Rows[i]["ckdz"].ToString();

                    if (!list.Contains(ui))
                    {
                        list.Add(ui);
                    }
                }
            }

            // The changed customers are mapped exactly like the new ones and appended after them.
            DataTable dtUpdate = ds.Tables[1];

            if (dtUpdate != null && dtUpdate.Rows.Count > 0)
            {
                for (int i = 0; i < dtUpdate.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dtUpdate.Rows[i]["typeid"].ToString();
                    ui.UserCode = dtUpdate.Rows[i]["UserCode"].ToString();
                    ui.UserName = dtUpdate.Rows[i]["UserName"].ToString();
                    ui.UserType = dtUpdate.Rows[i]["UserType"].ToString();
                    ui.UserMoney = -(ConvertHelper.ToDecimal(dtUpdate.Rows[i]["UserMoney"].ToString()));
                    ui.UserCardType = dtUpdate.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dtUpdate.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = dtUpdate.Rows[i]["pricetype"].ToString();
                    ui.LinkMan = dtUpdate.Rows[i]["person"].ToString();
                    ui.Tel = dtUpdate.Rows[i]["linkphone"].ToString();
                    ui.ckdz = dtUpdate.Rows[i]["ckdz"].ToString();

                    if (!list.Contains(ui))
                    {
                        list.Add(ui);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Collects supplier rows (btype with isclient=0, leaf, non-deleted) that are absent from
        /// EcShopSupply or differ from it, at most 50 of each kind, with the same two-table batch
        /// shape as Sync_Customers. It returns null if any step throws.
        /// </summary>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            try
            {
                List<UserInfo> list = new List<UserInfo>();
                string sqlInsert = " typeid not in (select cardid from [EcShopSupply])";
                // The supplier price mapping differs from the customer one: PriceMode 2 to 6 keep
                // their own number, 7 becomes '0', and anything else becomes '-1'. For example,
                // PriceMode 7 is compared against a stored '0'.
                string sqlUpdate = " typeid in(select c.cardid from EcShopSupply c where (c.username!=fullname or c.usercode!=btype.usercode or c.pricetype!=case  when PriceMode=2 then '2' when PriceMode=3 then '3' when PriceMode=4 then '4' when PriceMode=5 then '5' when PriceMode=6 then '6' when PriceMode=7 then '0' else '-1' end) and c.cardid=typeid)";
                string sql = @"select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,CreditCount as UserCreade,case  when PriceMode=2 then '2' when PriceMode=3 then '3' when PriceMode=4 then '4' when PriceMode=5 then '5' when PriceMode=6 then '6' when PriceMode=7 then '0' else '-1' end as pricetype  from btype where deleted=0 and soncount=0 and isclient=0
 and " + sqlInsert;

                sql += @"select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,CreditCount as UserCreade,case  when PriceMode=2 then '2' when PriceMode=3 then '3' when PriceMode=4 then '4' when PriceMode=5 then '5' when PriceMode=6 then '6' when PriceMode=7 then '0' else '-1' end as pricetype  from btype where deleted=0 and soncount=0 and isclient=0
 and " + sqlUpdate;
                DataSet ds = db.GetDataSet(sql);

                DataTable dt = ds.Tables[0];

                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dt.Rows[i]["typeid"].ToString();
                        ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                        ui.UserName = dt.Rows[i]["UserName"].ToString();
                        ui.UserType = dt.Rows[i]["UserType"].ToString();
                        // APTotal is copied without negation, unlike the customers' ARTotal.
                        ui.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dt.Rows[i]["pricetype"].ToString();

                        if (!list.Contains(ui))
                        {
                            list.Add(ui);
                        }
                    }
                }

                // Tables[1] holds the suppliers whose stored name, usercode or price type no
                // longer matches.
                DataTable dtUpdate = ds.Tables[1];

                if (dtUpdate != null && dtUpdate.Rows.Count > 0)
                {
                    for (int i = 0; i < dtUpdate.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dtUpdate.Rows[i]["typeid"].ToString();
                        ui.UserCode = dtUpdate.Rows[i]["UserCode"].ToString();
                        ui.UserName = dtUpdate.Rows[i]["UserName"].ToString();
                        ui.UserType = dtUpdate.Rows[i]["UserType"].ToString();
                        ui.UserMoney = ConvertHelper.ToDecimal(dtUpdate.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dtUpdate.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dtUpdate.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dtUpdate.Rows[i]["pricetype"].ToString();
                        if (!list.Contains(ui))
                        {
                            list.Add(ui);
                        }
                    }
                }

                return list;
            }
            catch
            {
                // Any failure, including a database error, yields null instead of a partial list,
                // so callers can tell a failure apart from an empty list.
                return null;
            }
        }

        /// <summary>
        /// Returns the current local month as a string, "1" to "12", so March gives "3". If that
        /// somehow throws, it logs the message under the caption shown and returns "0".
        /// </summary>
        public override string GetPeriod(IDataBase db)
        {
            ILog logger;
            try
            {
                return System.DateTime.Now.Month.ToString();
            }
            catch (Exception ex)
            {
                logger = LogHelper.GetLogger();
                logger.Caption = "返回Period值";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Error);

                return "0";
            }
        }
    }
}
