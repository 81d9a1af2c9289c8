/*
 * Reads master data from the accounting database behind an IDataBase handle and turns rows into
 * the shared model types used by the sync layer: subsidiaries (SType), departments, employees,
 * customer and supplier units (btype), stores (stock) and VIP card holders. Tree browsing methods
 * return the children of one parent id, and single lookups return one record or null. The Sync_*
 * methods pick source rows that have no entry yet in the matching EcShop* mirror table, or whose
 * code, name or price level differ from it. The GetAllSoftWareDelete* methods go the other way and
 * find mirror entries whose source row is gone or marked deleted. The paged GetSoft* methods build
 * a query on the handle's builder state before one GetResultToTable call.
 */
using System;
using System.Collections.Generic;

using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.QPQX.Base
{
    /// <summary>
    /// Version-specific override of the shared BaseConfig; every query here targets this database's
    /// own table names (SType, Department, employee, btype, stock, nVipCardSign).
    /// </summary>
    public class BaseConfig : Raldalin.Business.SyncDo.Software.BaseConfig
    {
        /// <summary>
        /// Returns null rather than an empty list, so any caller of this override has to handle a
        /// null result.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// Also returns null whatever the type argument is, so no price list comes from this
        /// override.
        /// </summary>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            return null;
        }

        /// <summary>
        /// Reads the current accounting period from the sysdata key/value table and returns it as
        /// text. It returns "0" both when no 'period' row exists and when the query throws, so a
        /// caller cannot tell a missing setting from a database failure.
        /// </summary>
        public override string GetPeriod(IDataBase db)
        {
            try
            {
                // The row is selected by its SubName key, and only SubValue is read; top 1 means
                // that if the key appears more than once, the database decides which value wins.
                string sql = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable dt = db.GetDataTable(sql);
                // A null table and an empty table are treated the same way, as "no period stored".
                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";
                }
                return dt.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                // Errors are logged with a fixed caption and the exception message only, then
                // swallowed; the stack trace is not written.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }

        /// <summary>
        /// Returns null, so callers get no default account table from this override.
        /// </summary>
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// Lists the non-deleted subsidiaries whose parid equals the given parent id, giving one
        /// tree level per call. Each row becomes a StypeInfo with every column stored as a string,
        /// Soncount included. The result is never null but can be empty.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            List<StypeInfo> list = new List<StypeInfo>();

            // The value is registered on the db handle under the name parid before the query runs,
            // and the SQL text refers to it as @parid, so this call must come before GetDataTable.
            db.AddInParam("parid", parid);
            
            string sql = "";

            // "00000" is the top-level parent id; that branch also carries the parid!='root'
            // condition, while every other parent id uses the plain filter.
            if(parid != "00000")
                sql = "select typeId,UserCode,FullName,soncount,parid from SType where   deleted=0 and  parid=@parid";
            else
                sql = "select typeId,UserCode,FullName,soncount,parid from SType where   deleted=0   and parid=@parid  and parid!='root'";
            
            DataTable dt= db.GetDataTable(sql);

            for(int i=0;i<dt.Rows.Count;i++)
            {
                StypeInfo st = new StypeInfo();
                st.StypeID = dt.Rows[i]["typeId"].ToString();
                st.SFullName = dt.Rows[i]["FullName"].ToString();
                st.SUserCode = dt.Rows[i]["UserCode"].ToString();
                st.ParID = dt.Rows[i]["parid"].ToString();
                st.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(st);
            }

            return list;
        }
        
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            List<DtypeInfo> list = new List<DtypeInfo>();
            db.AddInParam("parid", parid);

            string sql = "";
            if(parid != "00000")
                sql = "select typeId,UserCode,FullName,soncount,parid from Department where   deleted=0 and  parid=@parid";
            else
                sql = "select typeId,UserCode,FullName,soncount,parid from Department where   deleted=0   and parid=@parid  and parid!='root'";
            
            DataTable dt = db.GetDataTable(sql);

            for(int i=0;i<dt.Rows.Count;i++)
            {
                DtypeInfo dt2 = new DtypeInfo();
                dt2.DtypeID = dt.Rows[i]["typeId"].ToString();
                dt2.DFullName = dt.Rows[i]["FullName"].ToString();
                dt2.DUserCode = dt.Rows[i]["UserCode"].ToString();
                dt2.ParID = dt.Rows[i]["parid"].ToString();
                dt2.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(dt2);
            }

            return list;
        }
        
        /// <summary>
        /// Looks up one subsidiary by its exact typeid. It returns null when no row matches and
        /// also when anything in the lookup throws, because the catch below swallows every
        /// exception.
        /// </summary>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db,string stypeid)
        {
            try
            {
                StypeInfo st = new StypeInfo();

                db.AddInParam("stypeid",stypeid);

                string sqlSType = "select typeid,usercode,fullname,soncount,parid from SType where typeid=@stypeid";

                DataTable dt= db.GetDataTable(sqlSType);

                // A missing row replaces the already created object with null, so null is the only
                // "not found" signal.
                if (dt == null || dt.Rows.Count == 0)
                {
                    st = null;
                }
                else
                {
                    st.StypeID = dt.Rows[0]["typeid"].ToString();
                    st.SUserCode = dt.Rows[0]["usercode"].ToString();
                    st.SFullName = dt.Rows[0]["fullname"].ToString();
                    st.Soncount = dt.Rows[0]["soncount"].ToString();
                    st.ParID = dt.Rows[0]["parid"].ToString();
                }

                return st;
            }
            catch
            {
                // Every exception, including a failed query, ends here and turns into a plain
                // null.
                return null;
            }
        }
        
        /// <summary>
        /// Department counterpart of the subsidiary lookup: matches on exact typeid, gives null for
        /// a missing row and null for any exception.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            try
            {
                DtypeInfo sDType = new DtypeInfo();
                db.AddInParam("dtypeid", dtypeid);

                string sqlDType = "select typeid,usercode,fullname,soncount,parid from Department where typeid=@dtypeid";

                DataTable dt = db.GetDataTable(sqlDType);

                if (dt == null || dt.Rows.Count == 0)
                {
                    sDType = null;
                }
                else
                {
                    sDType.DtypeID = dt.Rows[0]["typeid"].ToString();
                    sDType.DUserCode = dt.Rows[0]["usercode"].ToString();
                    sDType.DFullName = dt.Rows[0]["fullname"].ToString();
                    sDType.Soncount = dt.Rows[0]["soncount"].ToString();
                    sDType.ParID = dt.Rows[0]["parid"].ToString();
                }

                return sDType;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Lists non-deleted employees under one parent id, with the same "00000" top-level branch
        /// as the other tree walks. Column names are read in lower case (typeid, fullname,
        /// usercode, parid), which works because DataRow column lookup falls back to a
        /// case-insensitive match.
        /// </summary>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            List<EmployeeInfo> list = new List<EmployeeInfo>();
            db.AddInParam("parid", parid);

            string sql = "";
            if(parid != "00000")
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and Parid=@parid ";
            else
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and parid=@parid  and parid!='root'";         
            
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo pi = new EmployeeInfo();
                pi.EtypeID = dt.Rows[i]["typeid"].ToString();
                pi.EFullName = dt.Rows[i]["fullname"].ToString();
                pi.EUserCode = dt.Rows[i]["usercode"].ToString();
                pi.ParID = dt.Rows[i]["parid"].ToString();
                pi.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(pi); 
            }

            return list;
        }
        
        /// <summary>
        /// Finds an employee by user code, limited to leaf nodes (soncount=0) that are not deleted,
        /// so a group node with the same code is never returned. Unlike the id lookups, this one
        /// has no try/catch, so database errors reach the caller.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string UserCode)
        {
            EmployeeInfo ei = new EmployeeInfo();

            db.AddInParam("UserCode", UserCode);

            // top 1 makes the result a single row even if several leaf employees share the code.
            string sqlPType = "select top 1 typeId,UserCode,FullName,soncount,Parid from Employee where UserCode=@UserCode and soncount=0 and deleted=0";
            DataTable dt= db.GetDataTable(sqlPType);

            if (dt == null || dt.Rows.Count == 0)
            {
                ei = null;
            }
            else
            {
                ei.EtypeID = dt.Rows[0]["typeId"].ToString();
                ei.EUserCode = dt.Rows[0]["UserCode"].ToString();
                ei.EFullName = dt.Rows[0]["FullName"].ToString();
                ei.Soncount = dt.Rows[0]["soncount"].ToString();
                ei.ParID = dt.Rows[0]["Parid"].ToString();
            }

            return ei;
        }
        
        /// <summary>
        /// Lists customer-side units under a parent id. The typeid like '00001%' filter keeps the
        /// walk inside the branch whose ids start with 00001, the same prefix the customer sync
        /// methods use; suppliers live under 00002.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<BtypeInfo> pi = new List<BtypeInfo>();

            db.AddInParam("parid", parid);

            string sql = "";
            
            if(parid != "00000")
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and  typeid like '00001%'   and parid=@parid";
            else
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and  typeid like '00001%'  and parid=@parid  and parid!='root'";
            
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BtypeInfo p = new BtypeInfo();
                p.BtypeID = dt.Rows[i]["typeId"].ToString();
                p.BFullName = dt.Rows[i]["FullName"].ToString();
                p.BUserCode = dt.Rows[i]["UserCode"].ToString();
                p.ParID = dt.Rows[i]["parid"].ToString();
                p.Soncount = dt.Rows[i]["soncount"].ToString();
                pi.Add(p);
            }

            return pi;
        }
        
        /// <summary>
        /// Tree walk over the stock (store) table; it fills KtypeInfo without its StypeID, which
        /// only the user-code lookup below reads.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            List<KtypeInfo> pi = new List<KtypeInfo>();

            db.AddInParam("parid", parid);

            string sql=""; 
            if(parid != "00000")
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid";
            else
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid  and parid!='root'";
            
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo k = new KtypeInfo();
                k.KtypeID = dt.Rows[i]["typeid"].ToString();
                k.KFullName = dt.Rows[i]["fullname"].ToString();
                k.KUserCode = dt.Rows[i]["usercode"].ToString();
                k.ParID = dt.Rows[i]["parid"].ToString();
                k.Soncount = dt.Rows[i]["soncount"].ToString();
                pi.Add(k);
            }

            return pi;
        }
        
        /// <summary>
        /// Looks up one store by exact typeid with no deleted or leaf filter, so deleted and group
        /// stores are found too; no row gives null.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            KtypeInfo ki = new KtypeInfo();
            db.AddInParam("ktypeid", ktypeid);

            string sqlKType = "select typeid,usercode,fullname,soncount,parid from stock where typeid=@ktypeid";

            DataTable dt= db.GetDataTable(sqlKType);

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
        /// Finds a leaf, non-deleted store by user code and is the only store lookup that also
        /// copies the StypeID column. There is no top 1, so if several rows share the code the
        /// first row returned by the database is used.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            KtypeInfo ki = new KtypeInfo();
            db.AddInParam("usercode", kusercode);

            string sqlKType = "select typeid,usercode,fullname,soncount,parid,StypeID from stock where usercode=@usercode and soncount=0 and deleted=0";

            DataTable dt = db.GetDataTable(sqlKType);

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
                ki.StypeID = dt.Rows[0]["StypeID"].ToString();
            }

            return ki;
        }
        
        /// <summary>
        /// Looks up one btype unit by exact typeid, whether it is a customer or a supplier and
        /// whether or not it is deleted; no row gives null.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            BtypeInfo binfo = new BtypeInfo();

            db.AddInParam("btypeid", btypeid);

            string sqlBType = "select typeid,usercode,fullname,soncount,parid from btype where typeid=@btypeid";

            DataTable dt= db.GetDataTable(sqlBType);

            if (dt == null || dt.Rows.Count == 0)
            {
                binfo = null;
            }
            else
            {
                binfo.BtypeID = dt.Rows[0]["typeid"].ToString();
                binfo.BUserCode = dt.Rows[0]["usercode"].ToString();
                binfo.BFullName = dt.Rows[0]["fullname"].ToString();
                binfo.Soncount = dt.Rows[0]["soncount"].ToString();
                binfo.ParID = dt.Rows[0]["parid"].ToString();
            }

            return binfo;
        }

        /// <summary>
        /// Finds a leaf, non-deleted btype unit by user code. There is no prefix filter, so
        /// customers and suppliers can both match, and the first returned row is taken.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            BtypeInfo binfo = new BtypeInfo();

            db.AddInParam("usercode", usercode);

            string sqlBType = "select typeid,usercode,fullname,soncount,parid from btype where usercode=@usercode and soncount=0 and deleted=0 ";

            DataTable dt = db.GetDataTable(sqlBType);

            if (dt == null || dt.Rows.Count == 0)
            {
                binfo = null;
            }
            else
            {
                binfo.BtypeID = dt.Rows[0]["typeid"].ToString();
                binfo.BUserCode = dt.Rows[0]["usercode"].ToString();
                binfo.BFullName = dt.Rows[0]["fullname"].ToString();
                binfo.Soncount = dt.Rows[0]["soncount"].ToString();
                binfo.ParID = dt.Rows[0]["parid"].ToString();
            }

            return binfo;
        }
        
        /// <summary>
        /// Looks up one employee by exact typeid with no deleted filter; no row gives null.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            EmployeeInfo ep = new EmployeeInfo();

            db.AddInParam("etypeid", etypeid);

            string sqlEPType = "select typeid,usercode,fullname,soncount,parid from employee where typeid=@etypeid";

            DataTable dt = db.GetDataTable(sqlEPType);

            if (dt == null || dt.Rows.Count == 0)
            {
                ep = null;
            }
            else
            {
                ep.ParID = dt.Rows[0]["parid"].ToString();
                ep.EtypeID = dt.Rows[0]["typeid"].ToString();
                ep.EUserCode = dt.Rows[0]["usercode"].ToString();
                ep.EFullName = dt.Rows[0]["fullname"].ToString();
                ep.Soncount = dt.Rows[0]["soncount"].ToString();
            }

            return ep;
        }

        /// <summary>
        /// Picks up to 20 leaf, non-deleted stores that still need pushing: either their typeid has
        /// no row in EcShopStock yet, or the mirror row for that typeid holds a different user
        /// code.
        /// </summary>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            // A null handle is replaced by DatabaseContext.GetSoftDB(), so callers may pass null
            // to use the default connection.
            if(db == null) db = DatabaseContext.GetSoftDB();

            string sql = "select top 20 typeId,UserCode,FullName,soncount,parid from stock where deleted=0 and soncount=0 "
            + "and (typeid not in (select ktypeid from [EcShopStock]) "
            + "or typeId in(select c.ktypeid from EcShopStock c where c.KUserCode!=UserCode and c.ktypeid=typeid))";

            List<KtypeInfo> list = new List<KtypeInfo>();

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                KtypeInfo pi = new KtypeInfo();
                pi.KFullName = dt.Rows[i]["FullName"].ToString();
                pi.KtypeID = dt.Rows[i]["typeId"].ToString();
                pi.KUserCode = dt.Rows[i]["UserCode"].ToString();
                pi.ParID = dt.Rows[i]["parid"].ToString();
                pi.Soncount = dt.Rows[i]["soncount"].ToString();

                // Deduplicates on user code rather than object identity: when two stores share a
                // code, only the first row returned is kept. Example: rows (001,"A1") and
                // (002,"A1") give a single entry with KtypeID 001.
                if (!list.Exists(delegate(KtypeInfo x) { return x.KUserCode == pi.KUserCode; }))
                {
                    list.Add(pi);
                }
            }

            return list;
        }

        /// <summary>
        /// Maps the shop's softordertype setting to a voucher type code.
        /// </summary>
        public override string GetVchType(ShopInfo si)
        {
            string VchType = "300";
            string Softordertype = si.softordertype;
            // Only "2" changes the result. Example: "2" gives "11", while "1", any other value or
            // a null string all give "300".
            switch (Softordertype)
            {
                case "1": VchType = "300"; break;
                case "2": VchType = "11"; break;
                default: VchType = "300"; break;
            }
            return VchType;
        }

        /// <summary>
        /// Collects VIP card holders to sync in two groups: new cards missing from EcShopUser, and
        /// cards already mirrored whose holder name or card code has changed. si is not read here.
        /// </summary>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> list = new List<UserInfo>();
            // The caller's count is capped at 30 for the new-card group. The changed-card group
            // uses its own fixed limit of 50, so up to 80 rows can come back in total.
            if (userCount > 30)
            {
                userCount = 30;
            }

            // Selects cards whose vipcardid has no cardid in EcShopUser yet.
            string filterSQL = " a.VipCardID not in (select cardid from [EcShopUser])";
            // Selects mirrored cards where the stored username differs from Bname or the stored
            // usercode differs from VipCardCode.
            string filterSQL1 = " a.vipcardid in(select c.cardid from EcShopUser c where  (c.username!=a.Bname or c.usercode!=a.VipCardCode ) and c.cardid=a.vipcardid)";

            // userCount is an int, so concatenating it into TOP n gives a number in the SQL text.
            // The left join keeps cards without a card type row, and their UserCardType comes back
            // as DBNull, which ToString turns into an empty string.
            string sql = "select distinct top " + userCount + " a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade\r\n"
                        + "from  nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID \r\n"
                        + "where " + filterSQL + " order by a.CreateDate desc";

            // The second SELECT is appended to the same batch, so the database returns two result
            // sets in one round trip; their order (new cards first, then changed cards) is what
            // Tables[0] and Tables[1] rely on below.
            sql = sql + " select distinct top 50 a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade\r\n"
                        + "from  nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID \r\n"
                        + "where " + filterSQL1 + " order by a.CreateDate desc";

            // GetDataSet runs both statements together; each SELECT lands in its own DataTable in
            // order.
            DataSet ds = db.GetDataSet(sql);

            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo vp = new UserInfo();
                    vp.UserID = dt.Rows[i]["vipcardid"].ToString();
                    vp.UserCode = dt.Rows[i]["UserCode"].ToString();
                    vp.UserName = dt.Rows[i]["UserName"].ToString();
                    vp.UserType = dt.Rows[i]["UserType"].ToString();
                    vp.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    vp.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    vp.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    // VIP members carry no price level, so PriceType is set to the fixed value
                    // "-1".
                    vp.PriceType = "-1";
                    // Contains uses UserInfo's Equals, so an entry is skipped only if that method
                    // treats two instances as equal.
                    if (!list.Contains(vp))
                    {
                        list.Add(vp);
                    }
                }
            }

            // The changed-card result set is mapped exactly like the first, and its entries are
            // appended after all new-card entries.
            DataTable dt1 = ds.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    UserInfo vp = new UserInfo();
                    vp.UserID = dt1.Rows[i]["vipcardid"].ToString();
                    vp.UserCode = dt1.Rows[i]["UserCode"].ToString();
                    vp.UserName = dt1.Rows[i]["UserName"].ToString();
                    vp.UserType = dt1.Rows[i]["UserType"].ToString();
                    vp.UserMoney = ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                    vp.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                    vp.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                    vp.PriceType = "-1";
                    if (!list.Contains(vp))
                    {
                        list.Add(vp);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Collects customer units (typeids under 00001, leaf, not deleted) that are either missing
        /// from EcShopCustomer or differ from it in name, code or mapped price level. As with
        /// members, the new group is capped at 30 and the changed group is limited to 50.
        /// </summary>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> list = new List<UserInfo>();
            if (userCount > 30)
            {
                userCount = 30;
            }

            string filterSQL = " b.typeid not in (select cardid from [EcShopCustomer])";
            // The price comparison uses the same CASE mapping as the selected pricetype column, so
            // a unit counts as changed when its mapped level differs from the stored one. Example:
            // price '4' maps to '5', and a stored pricetype of '4' marks the customer as changed.
            string filterSQL1 = " b.typeid in(select c.cardid from EcShopCustomer c where (c.username!=b.fullname or c.usercode!=b.usercode  or c.pricetype!=case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end) and c.cardid=b.typeid)";

            // The CASE shifts the source price field up by one: '1' to '2' through '10' to '11',
            // then '11' wraps to '0', and anything else, including NULL, becomes '-1'. A missing
            // balance row gives stypeid '00001' and a balance of 0 through isnull. The {0}
            // placeholder receives the filter.
            string sql = "select distinct top " + userCount + " isnull(a.stypeid,'00001') as stypeid,b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,isnull(a.ARTotal,0) as UserMoney,'' as UserCardType,b.arlimit as UserCreade,case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype from btype b left join BType_ArApTotal a on b.typeid=a.btypeid where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%'   and  {0} order by b.CreateDate desc,b.typeId desc;";

            // The same query text is formatted twice, once with each filter, and joined into one
            // batch; each statement ends with a semicolon, so the two result sets come back in
            // order.
            sql = string.Format(sql, filterSQL) + string.Format("select distinct top 50 isnull(a.stypeid,'00001') as stypeid,b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,isnull(a.ARTotal,0) as UserMoney,'' as UserCardType,b.arlimit as UserCreade,case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype from btype b left join BType_ArApTotal a on b.typeid=a.btypeid where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%'   and  {0} order by b.CreateDate desc,b.typeId desc;", filterSQL1);

            DataSet ds = db.GetDataSet(sql);

            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo vp = new UserInfo();
                    vp.UserID = dt.Rows[i]["typeid"].ToString();
                    vp.UserCode = dt.Rows[i]["UserCode"].ToString();
                    vp.UserName = dt.Rows[i]["UserName"].ToString();
                    vp.UserType = dt.Rows[i]["UserType"].ToString();
                    // The receivable total is negated before it is stored. Example: ARTotal 150
                    // gives UserMoney -150, and a customer with no balance row gives 0.
                    vp.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    vp.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    vp.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    vp.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    // PriceType comes from the SQL mapping, not from the raw price field.
                    vp.PriceType = dt.Rows[i]["pricetype"].ToString();
                    if (!list.Contains(vp))
                    {
                        list.Add(vp);
                    }
                }
            }

            DataTable dt1 = ds.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    UserInfo vp = new UserInfo();
                    vp.UserID = dt1.Rows[i]["typeid"].ToString();
                    vp.UserCode = dt1.Rows[i]["UserCode"].ToString();
                    vp.UserName = dt1.Rows[i]["UserName"].ToString();
                    vp.UserType = dt1.Rows[i]["UserType"].ToString();
                    vp.UserMoney = -ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                    vp.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                    vp.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                    vp.Stypeid = dt1.Rows[i]["stypeid"].ToString();
                    vp.PriceType = dt1.Rows[i]["pricetype"].ToString();
                    if (!list.Contains(vp))
                    {
                        list.Add(vp);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Supplier counterpart of Sync_Customers: it covers typeids under 00002 and uses APTotal
        /// as the balance. Both groups are fixed at top 50, and si is not read.
        /// </summary>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> list = new List<UserInfo>();

                string filterSQL = " b.typeid not in (select cardid from [EcShopSupply]) ";
                string filterSQL1 = " b.typeid in(select c.cardid from EcShopSupply c where (c.username!=b.fullname or c.usercode!=b.usercode or c.pricetype!=case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end) and c.cardid=b.typeid)";

                // One template serves both groups; apart from the prefix and the balance column it
                // is identical to the customer query, including the price CASE.
                string sql = "select distinct top 50 isnull(a.stypeid,'00001') as stypeid,b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,isnull(a.APTotal,0) as UserMoney,'' as UserCardType,b.arlimit as UserCreade,case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7' when b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype from btype b left join BType_ArApTotal a on b.typeid=a.btypeid where b.deleted=0 and b.soncount=0 and  b.typeid like '00002%'   \r\n and  {0} order by b.CreateDate desc,b.typeId desc;";

                // The new-supplier statement is formatted first, so Tables[0] holds new suppliers
                // and Tables[1] holds changed ones.
                DataSet ds = db.GetDataSet(string.Format(sql, filterSQL) + string.Format(sql, filterSQL1));

                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo vp = new UserInfo();
                        vp.UserID = dt.Rows[i]["typeid"].ToString();
                        vp.UserCode = dt.Rows[i]["UserCode"].ToString();
                        vp.UserName = dt.Rows[i]["UserName"].ToString();
                        vp.UserType = dt.Rows[i]["UserType"].ToString();
                        // Unlike customers, the payable total is kept with its sign. Example:
                        // APTotal 80 gives UserMoney 80.
                        vp.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        vp.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        vp.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        vp.Stypeid = dt.Rows[i]["stypeid"].ToString();
                        vp.PriceType = dt.Rows[i]["pricetype"].ToString();

                        if (!list.Contains(vp))
                        {
                            list.Add(vp);
                        }
                    }
                }

                DataTable dt1 = ds.Tables[1];
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        UserInfo vp = new UserInfo();
                        vp.UserID = dt1.Rows[i]["typeid"].ToString();
                        vp.UserCode = dt1.Rows[i]["UserCode"].ToString();
                        vp.UserName = dt1.Rows[i]["UserName"].ToString();
                        vp.UserType = dt1.Rows[i]["UserType"].ToString();
                        vp.UserMoney = ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                        vp.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                        vp.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                        vp.Stypeid = dt1.Rows[i]["stypeid"].ToString();
                        vp.PriceType = dt1.Rows[i]["pricetype"].ToString();
                        if (!list.Contains(vp))
                        {
                            list.Add(vp);
                        }
                    }
                }

                return list;
            }
            catch
            {
                // Any exception in building or reading the two result sets gives null rather than
                // a partial list, so callers must handle null as well as an empty list.
                return null;
            }
        }
        
        /// <summary>
        /// Collects leaf, non-deleted employees outside the root node that are missing from
        /// EcShopEmployee or whose user code differs from the mirror row.
        /// </summary>
        public override List<EmployeeInfo> Sync_Employees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<EmployeeInfo> list = new List<EmployeeInfo>();

            // Each half of the UNION has its own TOP 10, so at most 20 rows come back. UNION also
            // removes identical rows, so one employee that matches both halves appears once.
            string sqlEmp = @"
              SELECT TOP 10
        typeid, UserCode, FullName, soncount, Parid
 FROM   employee
 WHERE  soncount = '0'
        AND deleted = 0
        AND parid != 'root'
        AND typeid NOT IN ( SELECT  cardid
                            FROM    [EcShopEmployee] )
 UNION
 SELECT TOP 10
        typeid, UserCode, FullName, soncount, Parid
 FROM   employee e
 WHERE  soncount = '0'
        AND deleted = 0
        AND parid != 'root'
        AND typeid IN ( SELECT  c.cardid
                        FROM    EcShopEmployee c
                        WHERE   c.UserCode != e.UserCode
                                AND c.cardid = e.typeid );";

            DataTable dt = db.GetDataTable(sqlEmp);

            if (dt != null && dt.Rows.Count > 0)
            { 
                for(int i=0;i<dt.Rows.Count;i++)
                {
                    EmployeeInfo pi = new EmployeeInfo();
                    pi.EtypeID = dt.Rows[i]["typeid"].ToString();
                    pi.EFullName = dt.Rows[i]["fullname"].ToString();
                    pi.EUserCode = dt.Rows[i]["usercode"].ToString();
                    pi.ParID = dt.Rows[i]["parid"].ToString();
                    pi.Soncount = dt.Rows[i]["soncount"].ToString();
                    // This check relies on EmployeeInfo's Equals, the same way the UserInfo lists
                    // do.
                    if (!list.Contains(pi))
                    {
                        list.Add(pi);
                    }
                
                }
            }

            return list;
        }

        /// <summary>
        /// Paged list of VIP cards already mirrored in EcShopUser; only the membership filter
        /// differs from the unsynchronized variant below.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "a.vipcardid in (select cardid from EcShopUser)";

            return GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Paged list of VIP cards not yet in EcShopUser, built by the same helper with the negated
        /// filter.
        /// </summary>
        public override List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " a.VipCardID not in (select cardid from [EcShopUser])";

            return GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Customer pair of the paged lists: the filter checks btype typeid against EcShopCustomer,
        /// and everything else comes from GetSoftSynchronizCustomers.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "b.typeid in (select cardid from EcShopCustomer)";

            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid not in (select cardid from [EcShopCustomer])";

            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Supplier pair: the filter checks typeid against EcShopSupply, and the query itself is
        /// built in GetSoftSynchronizWareSupplys.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid in (select distinct cardid from [EcShopSupply])";

            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid not in (select  distinct cardid from [EcShopSupply])";

            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Employee pair: the filter checks typeid against EcShopEmployee without a table alias,
        /// because the employee helper selects from a single table.
        /// </summary>
        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " typeid in (select distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " typeid not in (select  distinct cardid from [EcShopEmployee])";

            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Builds a paged employee query on the db handle's builder state and runs it once. The
        /// source table, where clauses, filters and columns must all be set on the handle before
        /// GetResultToTable is called, which fills rowCount and pageCount and returns only the rows
        /// of current_page.
        /// </summary>
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Pages hold 20 rows, so rowCount and pageCount are reported in units of 20. Example:
            // 45 matching rows give 3 pages.
            db.PageSize = 20;
            
            StringHelper Sql = new StringHelper();

            Sql.Append(" employee ");

            StringHelper columns = new StringHelper();

            columns.Append("typeid,usercode,fullname");

            // Registers the source table and typeid as the key column the builder uses.
            db.AddSelect(Sql.ToString(), "typeid");
            
            // Keeps leaf employees only and, through the raw filter, drops those that sit directly
            // under the top-level parent "00000".
            db.AddWhere("soncount", "0");
            db.AddFilter("parid!='00000'");

            // deleted is compared with the text "False", which SQL Server converts when the column
            // is a bit.
            db.AddWhere("deleted", "False");

            db.ColumnNames = columns.ToString();

            // Code and name criteria are added as LIKE conditions through the builder, which is
            // what lets the screen search by partial code or name.
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);

            // The in/not-in filter chosen by the public wrapper is appended last, after the shared
            // conditions.
            db.AddFilter(filterSQL);

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<EmployeeInfo> list = new List<EmployeeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo vp = new EmployeeInfo();

                // Only typeid, usercode and fullname are selected, so ParID and Soncount stay
                // unset on these items.
                vp.EtypeID = dt.Rows[i]["typeid"].ToString();
                vp.EUserCode = dt.Rows[i]["UserCode"].ToString();
                vp.EFullName = dt.Rows[i]["fullname"].ToString();
                if (!list.Contains(vp))
                {
                    list.Add(vp);
                }
            }

            return list;
        }

        /// <summary>
        /// Paged supplier query over btype, shaped like the customer helper but limited to the
        /// 00002 prefix and with the payable total kept with its sign.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        { 
            db.PageSize = 20;

            StringHelper Sql = new StringHelper();

            // The join to BType_ArApTotal is part of the source text, but the balance is taken
            // from a correlated subquery that sums every balance row of the unit, so several
            // balance rows add up instead of repeating the unit.
            Sql.Append(" btype b left join BType_ArApTotal a on b.typeid=a.btypeid ");

            StringHelper columns = new StringHelper();

            // stypeid is fixed to '00001' for every row, arlimit defaults to 0, and the price CASE
            // is the same as in the sync queries. Example: APTotal rows of 30 and 20 give
            // UserMoney 50.
            columns.Append(" '00001' as stypeid, b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,"
                        + "isnull((select sum(APTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,"
                        + "isnull(b.arlimit,0) as UserCreade,"
                        + "'' as UserCardType, case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' "
                        + "then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7' when  b.price='7' then '8' "
                        + "when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' "
                        + "when b.price='11' then '0' else '-1' end as pricetype ");

            db.AddSelect(Sql.ToString(), "typeid");

            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            // The 00002 prefix keeps the page to supplier units, and the parid filter leaves out
            // units directly under "00000".
            db.AddFilter("b.typeid like '00002%'");
            db.AddFilter("b.parid!='00000'");
            db.SortColumnNames = "b.typeId desc";

            db.ColumnNames = columns.ToString();

            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);

            db.AddFilter(filterSQL);

            // Setting the sort again repeats the value already assigned above; the order stays
            // newest typeid first.
            db.SortColumnNames = "b.typeId desc";

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> list = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                UserInfo vp = new UserInfo();
                vp.UserID = dt.Rows[i]["typeid"].ToString();
                vp.UserCode = dt.Rows[i]["UserCode"].ToString();
                vp.UserName = dt.Rows[i]["UserName"].ToString();
                vp.UserType = dt.Rows[i]["UserType"].ToString();
                vp.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                vp.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                vp.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                vp.Stypeid = dt.Rows[i]["stypeid"].ToString();
                vp.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!list.Contains(vp))
                {
                    list.Add(vp);
                }
            }

            return list;
        }

        /// <summary>
        /// Paged customer query over btype under the 00001 prefix. The balance formula depends on
        /// the shop's credentials, and the value is negated after reading.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            
            StringHelper Sql = new StringHelper();

            Sql.Append(" btype b left join BType_ArApTotal a on b.typeid=a.btypeid");

            StringHelper columns = new StringHelper();
            // Loads the shop record through the same db handle before the paged query is
            // configured, so this lookup runs ahead of AddSelect.
            ShopInfo si = new BsCode.RaldalinTableLogic().GetShopInfo(db, null);
            // Only when the shop record exists and its AppKey and AppSecret equal the two fixed
            // strings compared here does the balance subtract YSTotal from ARTotal; in every other
            // case, including a null shop record, it is ARTotal alone.
            if (si != null && si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
            {
                columns.Append(@"'00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    (isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0)-isnull((select sum(YSTotal) from BType_ArApTotal where btypeid=b.typeid),0)) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade, '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7'
                        then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype");
            }
            else
            {
                // Default balance: the sum of ARTotal over all balance rows of the unit, or 0 when
                // it has none.
                columns.Append(@"'00001' as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade, '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' 
                    when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype ");
            }
            // The source text and key are registered only after the column choice above, so either
            // column set uses the same join and filters.
            db.AddSelect(Sql.ToString(), "typeid");

            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddFilter("b.typeid like '00001%'");
            db.AddFilter("b.parid!='00000'");
            db.SortColumnNames = "b.typeId desc";

            db.ColumnNames = columns.ToString();

            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);

            db.AddFilter(filterSQL);

            // rowCount and pageCount are written by the builder from the same filters, so they
            // describe the whole filtered set, not just this page.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> list = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo vp = new UserInfo();
                vp.UserID = dt.Rows[i]["typeid"].ToString();
                vp.UserCode = dt.Rows[i]["UserCode"].ToString();
                vp.UserName = dt.Rows[i]["UserName"].ToString();
                vp.UserType = dt.Rows[i]["UserType"].ToString();
                // The balance is negated the same way as in Sync_Customers. Example: ARTotal 200
                // and YSTotal 50 on the credential branch give 150 from SQL, stored as -150.
                vp.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                vp.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                vp.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                vp.Stypeid = dt.Rows[i]["stypeid"].ToString();
                vp.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!list.Contains(vp))
                {
                    list.Add(vp);
                }
            }

            return list;
        }

        /// <summary>
        /// Paged VIP card query on nVipCardSign joined to its card type, newest cards first, with
        /// the membership filter supplied by the public wrapper.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizUser(IDataBase db,string no,string name,string filterSQL,int current_page,out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            
            StringHelper Sql = new StringHelper();

            Sql.Append(" nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID ");

            StringHelper columns = new StringHelper();

            // UserCreade is the constant 0 and UserType a fixed label, so the two member paths
            // fill the same fields the same way.
            columns.Append(" a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade");

            // The key column is given with its alias because both joined tables are in scope.
            db.AddSelect(Sql.ToString(), "a.vipcardid");

            db.ColumnNames = columns.ToString();

            db.AddWhereByTextBox("a.VipCardCode", no, QueryOperator.Like);
            db.AddWhereByTextBox("a.Bname", name, QueryOperator.Like);

            db.AddFilter(filterSQL);

            // Sorting by CreateDate descending puts the most recently created cards on page 1.
            db.SortColumnNames = "a.CreateDate desc";

            DataTable dt= db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> list = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo vp = new UserInfo();
                vp.UserID = dt.Rows[i]["vipcardid"].ToString();
                vp.UserCode = dt.Rows[i]["UserCode"].ToString();
                vp.UserName = dt.Rows[i]["UserName"].ToString();
                vp.UserType = dt.Rows[i]["UserType"].ToString();
                vp.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                vp.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                vp.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                // Members get price level "-1", matching Sync_Users.
                vp.PriceType = "-1";
                if (!list.Contains(vp))
                {
                    list.Add(vp);
                }
            }

            return list;

        }

        /// <summary>
        /// Finds up to 50 EcShopEmployee mirror rows whose CardID no longer exists in employee or
        /// whose employee is marked deleted, and returns them with Status "5" so they can be
        /// removed on the other side.
        /// </summary>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<EmployeeInfo> list = new List<EmployeeInfo>();
            // The two conditions are ORed, so a CardID qualifies either by being absent from
            // employee or by pointing at a deleted employee. UserMoney and UserCreade are selected
            // but not read below.
            string filterSQL = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";

            DataTable dt = db.GetDataTable(filterSQL);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo vp = new EmployeeInfo();
                vp.EtypeID = dt.Rows[i]["CardID"].ToString();
                vp.EFullName = dt.Rows[i]["UserName"].ToString();
                vp.EUserCode = dt.Rows[i]["UserCode"].ToString();
                vp.ParID = "";
                vp.Soncount = "";
                // ParID and Soncount are set to empty strings because the mirror table does not
                // hold them; Status "5" marks every entry of this list.
                vp.Status = "5";
                if (!list.Contains(vp))
                {
                    list.Add(vp);
                }
            }

            return list;
        }

        /// <summary>
        /// Customer counterpart over EcShopCustomer: it returns up to 50 mirror rows whose btype
        /// unit is missing or deleted, each with Status "5".
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> list = new List<UserInfo>();
            // The LEFT JOIN gives b.typeId NULL when the unit no longer exists, which together
            // with b.deleted = 1 covers the same two cases the employee query expresses with IN
            // and NOT IN.
            string filterSQL = @"
                SELECT  TOP 50 a.CardID, a.UserCode, a.UserName, a.UserMoney, a.UserCreade
                FROM    EcShopCustomer a
                        LEFT JOIN btype b ON a.CardID = b.typeId
                WHERE   b.typeId IS NULL
                        OR b.deleted = 1";

            DataTable dt = db.GetDataTable(filterSQL);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo vp = new UserInfo();
                vp.UserID = dt.Rows[i]["CardID"].ToString();
                vp.UserName = dt.Rows[i]["UserName"].ToString();
                vp.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Only CardID, name and code are copied; balance fields stay at their defaults on
                // these entries.
                vp.Status = "5";
                if (!list.Contains(vp))
                {
                    list.Add(vp);
                }
            }

            return list;
        }

        /// <summary>
        /// Supplier counterpart over EcShopSupply, using the same not-in/deleted pair of conditions
        /// as the employee version, with Status "5" on each entry.
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> list = new List<UserInfo>();
            // No prefix filter is applied to btype here, so a supplier mirror row stays off this
            // list as long as any non-deleted btype row has its CardID.
            string filterSQL = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";

            DataTable dt = db.GetDataTable(filterSQL);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo vp = new UserInfo();
                vp.UserID = dt.Rows[i]["CardID"].ToString();
                vp.UserName = dt.Rows[i]["UserName"].ToString();
                vp.UserCode = dt.Rows[i]["UserCode"].ToString();
                // The status value matches the other deletion lists, so all three can be handled
                // by the same consumer.
                vp.Status = "5";
                if (!list.Contains(vp))
                {
                    list.Add(vp);
                }
            }

            return list;
        }
    }
}
