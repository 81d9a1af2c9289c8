/*
 * Reads site, department, employee, partner, store and member data from the accounting database
 * behind an IDataBase handle and turns each row into the shared model objects used by the sync
 * layer. Lookups by id or code fill one object from the first row, or return null when nothing
 * matches, and list lookups return the direct children of a parent id. The Sync_ methods compare
 * source tables with the EcShop mirror tables and return small batches of rows that are missing
 * there or whose copied fields differ. The delete checks go the other way, returning mirror rows
 * whose source row is gone. Paged screens go through private builders that configure the query
 * object step by step and then fetch one page, and each parameterised query registers its
 * parameter with AddInParam on the same handle just before it runs.
 */
using System;
using System.Collections.Generic;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using System.Data;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V37
{
    /// <summary>
    /// BaseConfig overrides for this ERP variant. The class keeps no fields, so every result comes
    /// from the handle passed in. Where a method accepts a null handle, it comes instead from
    /// DatabaseContext.GetSoftDB().
    /// </summary>
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// Returns the site rows under parid, except that the bare id "00000" returns the row with
        /// that id itself rather than its children. Appending "|select" asks for children even at
        /// "00000": "00000|select" sets showAll, is cut to "00000" and takes the parid branch.
        /// Example: "01234" returns rows whose parid is "01234"; "00000" returns the row whose
        /// stypeId is "00000".
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            List<StypeInfo> siList = new List<StypeInfo>();
            // Must be read before the split below, which drops the suffix. A null parid throws
            // here.
            bool showAll = parid.IndexOf("|select") >= 0;
            // Only the text before the first '|' is used as the id, so "01234|select" and "01234"
            // query the same parent.
            parid = parid.Split('|')[0];
            db.AddInParam("parid", parid);
            string strSql = "";
            // Only the plain root id without the suffix switches to the self lookup; every other
            // input lists children.
            if (parid == "00000" && !showAll)
            {
                strSql = "select stypeId as typeId,UserCode,FullName,soncount,parid from Pub_SubSite where stypeId=@parid";
            }
            else
            {
                strSql = "select stypeId as typeId,UserCode,FullName,soncount,parid from Pub_SubSite where parid=@parid  ";
            }
            // Each row becomes one StypeInfo with every column copied as text. An empty result
            // gives an empty list, not null.
            DataTable dt = db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                StypeInfo si = new StypeInfo();
                si.StypeID = dt.Rows[i]["typeId"].ToString();
                si.SFullName = dt.Rows[i]["FullName"].ToString();
                si.SUserCode = dt.Rows[i]["UserCode"].ToString();
                si.ParID = dt.Rows[i]["parid"].ToString();
                si.Soncount = dt.Rows[i]["soncount"].ToString();
                siList.Add(si);
            }
            return siList;
        }

        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            return null;
        }

        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {

            return null;
        }

        /// <summary>
        /// Lists department rows whose parid equals the given id; for "00000" the query also
        /// requires parid to differ from 'root'. There is no "|select" handling here, so a suffixed
        /// id is sent to the database unchanged and matches nothing unless a parid holds that exact
        /// text.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            List<DtypeInfo> diList = new List<DtypeInfo>();
            db.AddInParam("parid", parid);
            string strSql = "";
            if (parid != "00000")
            {
                strSql = "select dtypeid as typeId,UserCode,FullName,soncount,parid  from Pub_Dtype where  parid=@parid";
            }
            else
            {
                strSql = "select dtypeid as typeId,UserCode,FullName,soncount,parid  from Pub_Dtype where  parid=@parid  and parid!='root'";
            }

            DataTable dt = db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DtypeInfo di = new DtypeInfo();
                di.DtypeID = dt.Rows[i]["typeId"].ToString();
                di.DFullName = dt.Rows[i]["FullName"].ToString();
                di.DUserCode = dt.Rows[i]["UserCode"].ToString();
                di.ParID = dt.Rows[i]["parid"].ToString();
                di.Soncount = dt.Rows[i]["soncount"].ToString();
                diList.Add(di);
            }
            return diList;
        }
        /// <summary>
        /// Looks up one site by id and fills it from the first row. No row, a null table or any
        /// exception during the query all give null, so callers cannot tell a missing site from a
        /// failed read.
        /// </summary>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            try
            {
                StypeInfo si = new StypeInfo();
                db.AddInParam("stypeid", stypeid);
                string strSql = @"select stypeId as typeId,UserCode,FullName,soncount,parid from Pub_SubSite where stypeId=@stypeid";
                DataTable dt = db.GetDataTable(strSql);
                // The null check comes before Rows, so a handle that returns no table yields null
                // instead of throwing inside the try.
                if (dt == null || dt.Rows.Count == 0)
                {
                    si = null;
                }
                else
                {
                    // Column names here are lower case while the query aliases typeId, UserCode
                    // and FullName. DataRow name lookup falls back to a case-insensitive match, so
                    // these still resolve.
                    si.StypeID = dt.Rows[0]["typeid"].ToString();
                    si.SUserCode = dt.Rows[0]["usercode"].ToString();
                    si.SFullName = dt.Rows[0]["fullname"].ToString();
                    si.Soncount = dt.Rows[0]["soncount"].ToString();
                    si.ParID = dt.Rows[0]["parid"].ToString();
                }
                return si;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Department counterpart of the site lookup: same columns, and the same null result for no
        /// row, a null table or any thrown exception.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            try
            {

                DtypeInfo di = new DtypeInfo();
                db.AddInParam("dtypeid", dtypeid);
                string strSql = @"select dtypeid as typeId,UserCode,FullName,soncount,parid  from Pub_Dtype where dtypeid=@dtypeid";
                DataTable dt = db.GetDataTable(strSql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    di = null;
                }
                else
                {
                    di.DtypeID = dt.Rows[0]["typeid"].ToString();
                    di.DUserCode = dt.Rows[0]["usercode"].ToString();
                    di.DFullName = dt.Rows[0]["fullname"].ToString();
                    di.Soncount = dt.Rows[0]["soncount"].ToString();
                    di.ParID = dt.Rows[0]["parid"].ToString();
                }
                return di;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Lists employee rows whose Parid equals the given id, adding parid!='root' when the id is
        /// "00000". There is no try/catch, so a database error reaches the caller. An empty result
        /// gives an empty list.
        /// </summary>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            List<EmployeeInfo> eiList = new List<EmployeeInfo>();
            db.AddInParam("parid", parid);
            string strSql = "";
            if (parid != "00000")
            {
                strSql = "select etypeid as typeid,UserCode,FullName,soncount,Parid from pub_etype where Parid=@parid ";
            }
            else
            {
                strSql = "select etypeid as typeid,UserCode,FullName,soncount,Parid from pub_etype where parid=@parid and parid!='root'";
            }
            DataTable dt = db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo ei = new EmployeeInfo();
                ei.EtypeID = dt.Rows[i]["typeid"].ToString();
                ei.EFullName = dt.Rows[i]["fullname"].ToString();
                ei.EUserCode = dt.Rows[i]["usercode"].ToString();
                ei.ParID = dt.Rows[i]["parid"].ToString();
                ei.Soncount = dt.Rows[i]["soncount"].ToString();
                eiList.Add(ei);
            }
            return eiList;
        }

        /// <summary>
        /// Finds an employee by user code and also returns its internal _ID, which the id-based
        /// employee lookup does not read. A failing query propagates, since nothing here catches
        /// it.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string UserCode)
        {
            EmployeeInfo ei = new EmployeeInfo();
            db.AddInParam("UserCode", UserCode);
            // top 1 has no order by, so when several employees share a code the database decides
            // which one comes back.
            string strSql = "select top 1 etypeid as typeid,UserCode,FullName,soncount,Parid,_ID from pub_etype where UserCode=@UserCode ";
            DataTable dt = db.GetDataTable(strSql);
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
                ei._ID = dt.Rows[0]["_ID"].ToString();
            }
            return ei;
        }


        /// <summary>
        /// Lists partner rows under parid, limited to ids starting with '00001'. Rows under the
        /// '00002' prefix never appear here, even if their parent matches.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<BtypeInfo> btList = new List<BtypeInfo>();
            db.AddInParam("parid", parid);
            string strSql = "";
            if (parid != "00000")
            {
                // The prefix test applies in both branches, so the root branch differs only by the
                // extra parid!='root' condition.
                strSql = "select btypeId as typeid,UserCode,FullName,soncount,parid from Pub_Btype where btypeId like '00001%' and parid=@parid";
            }
            else
            {
                strSql = "select btypeId as typeid,UserCode,FullName,soncount,parid from Pub_Btype where btypeId like '00001%' and parid=@parid  and parid!='root'";
            }
            DataTable dt = db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BtypeInfo bt = new BtypeInfo();
                bt.BtypeID = dt.Rows[i]["typeId"].ToString();
                bt.BFullName = dt.Rows[i]["FullName"].ToString();
                bt.BUserCode = dt.Rows[i]["UserCode"].ToString();
                bt.ParID = dt.Rows[i]["parid"].ToString();
                bt.Soncount = dt.Rows[i]["soncount"].ToString();
                btList.Add(bt);
            }
            return btList;
        }

        /// <summary>
        /// Lists store children of parid. This is the only child-list lookup that tolerates a null
        /// handle, falling back to GetSoftDB() before the parameter is registered.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<KtypeInfo> ktList = new List<KtypeInfo>();
            db.AddInParam("parid", parid);
            string strSql = "";
            if (parid != "00000")
            {
                strSql = "select ktypeId AS typeId,UserCode,FullName,soncount,parid from pub_ktype where parid=@parid";
            }
            else
            {
                strSql = "select ktypeId AS typeId,UserCode,FullName,soncount,parid from pub_ktype where parid=@parid  and  parid!='root'";
            }
            // The table is used without a null check, so a handle returning null throws here
            // rather than giving an empty list.
            DataTable dt= db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo kt = new KtypeInfo();
                kt.KtypeID = dt.Rows[i]["typeid"].ToString();
                kt.KFullName = dt.Rows[i]["fullname"].ToString();
                kt.KUserCode = dt.Rows[i]["usercode"].ToString();
                kt.ParID = dt.Rows[i]["parid"].ToString();
                kt.Soncount = dt.Rows[i]["soncount"].ToString();
                ktList.Add(kt);
            }
            return ktList;


        }

        /// <summary>
        /// Reads one store by id. It returns null on no row and lets any database exception escape,
        /// since there is no catch.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            KtypeInfo kt = new KtypeInfo();
            db.AddInParam("ktypeid", ktypeid);
            string strSql = "select ktypeId AS typeId,UserCode,FullName,soncount,parid from pub_ktype where ktypeid=@ktypeid";
            DataTable dt = db.GetDataTable(strSql);
            if (dt==null||dt.Rows.Count==0)
            {
                kt = null;
            }
            else
            {
                kt.KtypeID = dt.Rows[0]["typeid"].ToString();
                kt.KUserCode = dt.Rows[0]["usercode"].ToString();
                kt.KFullName = dt.Rows[0]["fullname"].ToString();
                kt.Soncount = dt.Rows[0]["soncount"].ToString();
                kt.ParID = dt.Rows[0]["parid"].ToString();
                 
            }
            return kt;
        }


        /// <summary>
        /// Looks up a leaf store (soncount=0) by user code and also returns _ID, SID and the site
        /// id found through SID. A code that only belongs to a parent store gives null.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            KtypeInfo kt = new KtypeInfo();
            db.AddInParam("usercode", kusercode);
            // The correlated subquery maps the store's SID to the stypeId of the Pub_SubSite row
            // whose _id equals it. If no site matches, the column is DBNull and ToString() makes
            // StypeID an empty string. Without top 1, every matching row is fetched, but only the
            // first is used.
            string strSql = "select _id,ktypeId AS typeId,usercode,fullname,soncount,parid,sid,(select StypeID FROM Pub_SubSite s WHERE s._id=a.[SID]) AS StypeID from pub_ktype a  where usercode=@usercode and soncount=0";
            DataTable dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                kt = null;
            }
            else
            {
                kt.KtypeID = dt.Rows[0]["typeid"].ToString();
                kt.KUserCode = dt.Rows[0]["usercode"].ToString();
                kt.KFullName = dt.Rows[0]["fullname"].ToString();
                kt.Soncount = dt.Rows[0]["soncount"].ToString();
                kt.ParID = dt.Rows[0]["parid"].ToString();
                kt.StypeID = dt.Rows[0]["StypeID"].ToString();
                kt._ID = dt.Rows[0]["_ID"].ToString();
                kt.SID = dt.Rows[0]["SID"].ToString();
            }
            return kt;
        }


        /// <summary>
        /// Reads one partner by id with no prefix filter, so ids under both '00001' and '00002'
        /// resolve. It returns null when nothing matches.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            BtypeInfo b = new BtypeInfo();
            db.AddInParam("btypeid", btypeid);
            string strSql = "select btypeId as typeid,UserCode,FullName,soncount,parid from Pub_Btype where btypeId=@btypeid";
            DataTable dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                b = null;
            }
            else
            {
                b.BtypeID = dt.Rows[0]["typeid"].ToString();
                b.BUserCode = dt.Rows[0]["usercode"].ToString();
                b.BFullName = dt.Rows[0]["fullname"].ToString();
                b.Soncount = dt.Rows[0]["soncount"].ToString();
                b.ParID = dt.Rows[0]["parid"].ToString();
            }
            return b;
        }

        /// <summary>
        /// Partner lookup by user code, limited to leaf rows, that also returns _ID. All matching
        /// rows are fetched and the first is used, so duplicate codes resolve to whichever row the
        /// database returns first.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            BtypeInfo b = new BtypeInfo();
            db.AddInParam("usercode", usercode);
            string strSql = "select _ID,btypeId as typeid,UserCode,FullName,soncount,parid from Pub_Btype where usercode=@usercode and soncount=0  ";
            DataTable dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                b = null;
            }
            else
            {
                b.BtypeID = dt.Rows[0]["typeid"].ToString();
                b.BUserCode = dt.Rows[0]["usercode"].ToString();
                b.BFullName = dt.Rows[0]["fullname"].ToString();
                b.Soncount = dt.Rows[0]["soncount"].ToString();
                b.ParID = dt.Rows[0]["parid"].ToString();
                b._ID = dt.Rows[0]["_ID"].ToString();
            }
            return b;
        }

        /// <summary>
        /// Employee lookup by id with top 1. Unlike the code lookup, it does not set _ID, and a
        /// query failure propagates to the caller.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            EmployeeInfo e = new EmployeeInfo();
            db.AddInParam("etypeid", etypeid);
            string strSql = "select top 1 etypeid as typeid,UserCode,FullName,soncount,Parid from pub_etype where etypeid=@etypeid";
            DataTable dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                e = null;
            }
            else
            {
                e.ParID = dt.Rows[0]["parid"].ToString();
                e.EtypeID = dt.Rows[0]["typeid"].ToString();
                e.EUserCode = dt.Rows[0]["usercode"].ToString();
                e.EFullName = dt.Rows[0]["fullname"].ToString();
                e.Soncount = dt.Rows[0]["soncount"].ToString();
            }
            return e;
        }

        /// <summary>
        /// 查询软件端所有门店
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            // Picks up to 20 leaf stores that still need pushing: stores whose ktypeid has no row
            // in EcShopStock, plus stores whose EcShopStock copy has a different code or name. A
            // null handle falls back to GetSoftDB().
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string strSql = @"select top 20 ktypeid as typeId,UserCode,FullName,soncount,parid from pub_ktype where  soncount=0  
and (ktypeid not in (select ktypeid from [EcShopStock])  
or ktypeid in(select c.ktypeid from EcShopStock c where (c.KUserCode!=UserCode OR c.KFullName!=fullname) and c.ktypeid=pub_ktype.ktypeid))";
            DataTable dt = db.GetDataTable(strSql);
            List<KtypeInfo> kiList = new List<KtypeInfo>();
            for (int i=0;i<dt.Rows.Count;i++)
            {
                KtypeInfo ki = new KtypeInfo();
                ki.KFullName = dt.Rows[i]["FullName"].ToString();
                ki.KtypeID = dt.Rows[i]["typeId"].ToString();
                ki.KUserCode = dt.Rows[i]["UserCode"].ToString();
                ki.ParID = dt.Rows[i]["parid"].ToString();
                ki.Soncount = dt.Rows[i]["soncount"].ToString();
                // Drops later rows whose user code was already taken, so the list can be shorter
                // than the rows read. Example: rows with codes K01, K02, K01 give a list of two,
                // keeping the first K01 store.
                if (!kiList.Exists(x => x.KUserCode == ki.KUserCode)) 
                {
                    kiList.Add(ki);
                }
                
            }
            return kiList;
        }

        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // Returns a raw table with one leaf row from Pub_Atype, renaming atypeid to nId. With
            // no order by, the database picks the leaf, and an empty table means no leaf exists.
            return db.GetDataTable("select top 1 atypeid as nId,FullName from Pub_Atype where SonCount=0");
        }

        /// <summary>
        /// 获取单据type
        /// </summary>
        /// <returns></returns>
        public override string GetVchType(ShopInfo si)
        {
            string retType = "8";//零售
            // Maps the shop's order type to a voucher type code: "2" gives "11", while "1" and
            // every other value, including null, give "300". A null ShopInfo throws when its field
            // is read.
            switch (si.softordertype)
            {
                case "1"://门店销售
                    retType = "300";
                    break;
                case "2"://零售单
                    retType = "11";
                    break;
                default://零售开票
                    retType = "300";
                    break;
            }
            return retType;
        }

        /// <summary>
        /// Returns new and changed members in one round trip. The batch holds two SELECTs. The
        /// first takes up to userCount members with no EcShopUser row, newest first. The second
        /// takes up to 20 mirrored members whose name or card number differs from the copy. Results
        /// are read back as Tables[0] and Tables[1] in that order, so the statement order must be
        /// kept.
        /// </summary>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> userList = new List<UserInfo>();
            string dLsConditions = "";
            // Caps the first batch at 30, so a request of 50 becomes 30. Values up to 30 go
            // unchanged into the top clause, where a negative number makes SQL Server reject the
            // batch.
            if (userCount > 30)
            {
                userCount = 30;
            }
            // w1 selects members not yet mirrored. w2 selects mirrored members whose stored
            // username or usercode no longer matches the source FullName or VipCardNO.
            string w1 = " a._id not in (select cardid from [EcShopUser]) ";
            string w2 = " a._id in(select e.cardid from EcShopUser e where (e.username!=a.FullName or e.usercode!=a.VipCardNO " + dLsConditions + ") and e.cardid=a._id)";
            // UserMoney is 0 for card types with IsStore=0, the stored balance for IsStore=1, and
            // NULL otherwise. That includes members without a matching card or card type, since
            // both joins are LEFT JOINs. UserCreade is always 0 for members.
            string strSql = @"
                    SELECT top " + userCount + @" a.CreateDate,a._id AS vipcardid,a.VipCardNO as UserCode,
                    a.FullName AS UserName,'会员' as UserType,case  when c.IsStore=0 THEN 0 when c.IsStore=1 then a.storetotal end as UserMoney
                    ,c.FullName AS UserCardType,0 AS UserCreade" + dLsConditions + @"
                    FROM PUB_VIP a
                    LEFT JOIN PUB_VipCard b ON b.VipCardNO = a.VipCardNO
                    LEFT JOIN Pub_VIPCardType c ON b.VipCardTypeID=c._id 
                    where  " + w1 + @" order by a.CreateDate desc;";

            // The second statement is appended to the same string and has a fixed limit of 20,
            // whatever userCount is.
            strSql += @"
                    SELECT  top 20 a.CreateDate,a._id AS vipcardid,a.VipCardNO as UserCode,
                    a.FullName AS UserName,'会员' as UserType,case  when c.IsStore=0 THEN 0 when c.IsStore=1 then a.storetotal end as UserMoney
                    ,c.FullName AS UserCardType,0 AS UserCreade" + dLsConditions + @"
                    FROM PUB_VIP a
                    LEFT JOIN PUB_VipCard b ON b.VipCardNO = a.VipCardNO
                    LEFT JOIN Pub_VIPCardType c ON b.VipCardTypeID=c._id 
                where  " + w2 + " order by a.CreateDate desc;";
            DataSet ds = db.GetDataSet(strSql);

            DataTable dt1 = ds.Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dt1.Rows[i]["vipcardid"].ToString();
                    ui.UserCode = dt1.Rows[i]["UserCode"].ToString();
                    ui.UserName = dt1.Rows[i]["UserName"].ToString();
                    ui.UserType = dt1.Rows[i]["UserType"].ToString();
                    ui.UserMoney = ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                    // Members carry no price type of their own, so each member row is given "-1".
                    ui.PriceType = "-1";
                    if (!userList.Contains(ui))
                    {
                        userList.Add(ui);
                    }
                }
            }

            // Changed members are appended after new ones, so the list holds up to userCount plus
            // 20 entries.
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dt2.Rows[i]["vipcardid"].ToString();
                    ui.UserCode = dt2.Rows[i]["UserCode"].ToString();
                    ui.UserName = dt2.Rows[i]["UserName"].ToString();
                    ui.UserType = dt2.Rows[i]["UserType"].ToString();
                    ui.UserMoney = ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = "-1";
                    if (!userList.Contains(ui))
                    {
                        userList.Add(ui);
                    }
                }
            }

            return userList;
        }

        /// <summary>
        /// Returns new and changed wholesale customers: leaf partners with ids starting '00001' and
        /// a parent other than '00000'. The first SELECT takes up to userCount unmirrored rows. The
        /// second takes up to 30 rows whose EcShopCustomer copy differs in name, code or derived
        /// price type. Both are ordered by btypeid descending and read as Tables[0] and Tables[1].
        /// </summary>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> userList = new List<UserInfo>();
            if (userCount > 30)
            {
                userCount = 30;
            }
            // w1 picks customers with no EcShopCustomer row. The changed-row filter compares the
            // mirror's pricetype with the same expression used in the column list. That expression
            // returns pricetype with 'preprice' removed only when this leaves a zero-length
            // string, and '-1' otherwise. Example: 'preprice3' becomes '3', of length 1, so the
            // derived value is '-1'. A NULL pricetype also gives '-1', because LEN(NULL) is not 0.
            string w1 = " b.btypeid not in (select cardid from [EcShopCustomer])";
            string w2 = @"
                    b.btypeid in(
	                    select c.cardid 
	                    from EcShopCustomer c 
	                    where (
		                    c.username!=b.fullname or c.usercode!=b.usercode 
		                    or c.pricetype!=(CASE WHEN  len (REPLACE(b.pricetype,'preprice',''))=0 THEN REPLACE(b.pricetype,'preprice','') ELSE '-1' end  ))
		                    and c.cardid=b.btypeid)";

            #region 
            //批发客户
            string strSql = @"
                    select distinct top " + userCount + @"  '00001'  as stypeid,b.btypeid AS typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    isnull((select sum(ARTotal) from Pub_BType_ArApTotal where BID=b._id),0) as UserMoney,
                    (SELECT isnull(SUM(credit),0)  FROM Pub_BType_Credit WHERE Pub_BType_Credit.BID=b._id) as UserCreade,
                    '' as UserCardType,
                    (CASE WHEN  len (REPLACE(pricetype,'preprice',''))=0 THEN REPLACE(pricetype,'preprice','') ELSE '-1' end  )as pricetype 
                    FROM Pub_Btype b 
                    where  b.soncount=0 and  b.btypeid like '00001%' and b.parid!='00000' AND " + w1 + " order by b.btypeid desc;";
            //批发客户
            strSql += @"
                    select distinct top 30  '00001'  as stypeid,b.btypeid AS typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    isnull((select sum(ARTotal) from Pub_BType_ArApTotal where BID=b._id),0) as UserMoney,
                    (SELECT isnull(SUM(credit),0)  FROM Pub_BType_Credit WHERE Pub_BType_Credit.BID=b._id) as UserCreade,
                    '' as UserCardType,
                    (CASE WHEN  len (REPLACE(pricetype,'preprice',''))=0 THEN REPLACE(pricetype,'preprice','') ELSE '-1' end  )as pricetype 
                    FROM Pub_Btype b 
                    where  b.soncount=0 and  b.btypeid like '00001%' and b.parid!='00000' AND" + w2 + " order by b.btypeid desc;";

            #endregion
            // On any exception the message is logged under the caption "GetAllSoftWareCustomers"
            // and null is returned. Callers must treat null as a failed read, distinct from an
            // empty batch.
            DataSet ds = new DataSet();
            try
            {
                 ds = db.GetDataSet(strSql);
            }
            catch(Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllSoftWareCustomers";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                return null;
            }

            // Tables[0] holds the unmirrored customers produced by the first statement.
            DataTable dt1 = ds.Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dt1.Rows[i]["typeid"].ToString();
                    ui.UserCode = dt1.Rows[i]["UserCode"].ToString();
                    ui.UserName = dt1.Rows[i]["UserName"].ToString();
                    ui.UserType = dt1.Rows[i]["UserType"].ToString();
                    // The receivable total is negated, so a summed ARTotal of 150 becomes a
                    // UserMoney of -150. UserCreade is the summed credit from Pub_BType_Credit,
                    // and 0 when there is none.
                    ui.UserMoney = (-1) * ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                    ui.Stypeid = dt1.Rows[i]["stypeid"].ToString();
                    ui.PriceType = dt1.Rows[i]["pricetype"].ToString();
                    if (!userList.Contains(ui))
                    {
                        userList.Add(ui);
                    }
                }
            }
            // Changed customers follow new ones, for up to userCount plus 30 entries in all.
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dt2.Rows[i]["typeid"].ToString();
                    ui.UserCode = dt2.Rows[i]["UserCode"].ToString();
                    ui.UserName = dt2.Rows[i]["UserName"].ToString();
                    ui.UserType = dt2.Rows[i]["UserType"].ToString();
                    ui.UserMoney = (-1) * ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                    ui.Stypeid = dt2.Rows[i]["stypeid"].ToString();
                    ui.PriceType = dt2.Rows[i]["pricetype"].ToString();
                    if (!userList.Contains(ui))
                    {
                        userList.Add(ui);
                    }
                }
            }

            return userList;
        }

        /// <summary>
        /// Supplier counterpart of the customer sync: leaf partners with ids starting '00002',
        /// labelled '供货商', with UserMoney taken from APTotal and not negated. One template is
        /// formatted twice, first with the not-mirrored filter and then with the changed filter.
        /// Both statements return up to 30 rows and arrive as Tables[0] and Tables[1]. Any failure
        /// inside the try, whether running the batch or reading rows, returns null without logging.
        /// </summary>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> userList = new List<UserInfo>();
                // Each of these two fragments fills the {0} placeholder in turn. The changed test
                // compares name, code and derived price type, as in the customer sync.
                string sqlSupplys = " b.btypeid not in (select  distinct cardid from [EcShopSupply])";
                string sqlSupplys1 = @"b.btypeid in(
	                    select c.cardid 
	                    from EcShopSupply c 
	                    where (
		                    c.username!=b.fullname or c.usercode!=b.usercode 
		                    or c.pricetype!=(CASE WHEN  len (REPLACE(b.pricetype,'preprice',''))=0 THEN REPLACE(b.pricetype,'preprice','') ELSE '-1' end  ))
		                    and c.cardid=b.btypeid)";

                //供应商
                string strSql = @"
                    select distinct top 30  '00001'  as stypeid,b.btypeid AS typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
                    isnull((select sum(APTotal) from Pub_BType_ArApTotal where BID=b._id),0) as UserMoney,
                    (SELECT isnull(SUM(credit),0)  FROM Pub_BType_Credit WHERE Pub_BType_Credit.BID=b._id) as UserCreade,
                    '' as UserCardType,
                    (CASE WHEN  len (REPLACE(pricetype,'preprice',''))=0 THEN REPLACE(pricetype,'preprice','') ELSE '-1' end  )as pricetype 
                    FROM Pub_Btype b 
                    where  b.soncount=0 and  b.btypeid like '00002%' and b.parid!='00000' AND  {0} order by  b.btypeid desc;";
                //供应商
                DataSet ds = db.GetDataSet(string.Format(strSql, sqlSupplys) + ";" + string.Format(strSql, sqlSupplys1) + ";");
                DataTable dt1 = ds.Tables[0];//取厂商
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dt1.Rows[i]["typeid"].ToString();
                        ui.UserCode = dt1.Rows[i]["UserCode"].ToString();
                        ui.UserName = dt1.Rows[i]["UserName"].ToString();
                        ui.UserType = dt1.Rows[i]["UserType"].ToString();
                        ui.UserMoney = ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                        ui.Stypeid = dt1.Rows[i]["stypeid"].ToString();
                        ui.PriceType = dt1.Rows[i]["pricetype"].ToString();
                        if (!userList.Contains(ui))
                        {
                            userList.Add(ui);
                        }
                    }
                }
                DataTable dt2 = ds.Tables[1];//取厂商
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dt2.Rows[i]["typeid"].ToString();
                        ui.UserCode = dt2.Rows[i]["UserCode"].ToString();
                        ui.UserName = dt2.Rows[i]["UserName"].ToString();
                        ui.UserType = dt2.Rows[i]["UserType"].ToString();
                        ui.UserMoney = ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                        ui.Stypeid = dt2.Rows[i]["stypeid"].ToString();
                        ui.PriceType = dt2.Rows[i]["pricetype"].ToString();
                        if (!userList.Contains(ui))
                        {
                            userList.Add(ui);
                        }
                    }
                }
                return userList;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns up to 20 leaf employees outside the 'root' parent: up to 10 with no
        /// EcShopEmployee row and up to 10 whose mirrored user code differs. UNION merges the two
        /// selections and removes identical rows. Only UserCode is compared, so a changed name
        /// alone does not bring an employee back.
        /// </summary>
        public override List<EmployeeInfo> Sync_Employees(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> employeeList = new List<EmployeeInfo>();
            string strSql = @"
select top 10 etypeid as typeid,UserCode,FullName,soncount,Parid 
from pub_etype 
where parid!='root' and soncount='0' 
    and etypeid not in (
    select cardid 
    from [EcShopEmployee]) 
 
union 
select top 10 etypeid as typeid,UserCode,FullName,soncount,Parid 
from pub_etype 
where parid!='root' and soncount='0' 
    and etypeid in(
    select c.cardid 
    from EcShopEmployee c 
    where c.UserCode!=pub_etype.UserCode and c.cardid=pub_etype.etypeid);";
            // Both halves come back as a single table, because the UNION runs as one statement.
            DataTable dt = db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo e = new EmployeeInfo();
                e.EtypeID = dt.Rows[i]["typeid"].ToString();
                e.EFullName = dt.Rows[i]["fullname"].ToString();
                e.EUserCode = dt.Rows[i]["usercode"].ToString();
                e.ParID = dt.Rows[i]["parid"].ToString();
                e.Soncount = dt.Rows[i]["soncount"].ToString();
                if (!employeeList.Contains(e))
                {
                    employeeList.Add(e);
                }
            }
            return employeeList;
        }

        /// <summary>
        /// 取会计期间
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override string GetPeriod(IDataBase db)
        {
            try
            {
                // Asks the stored procedure WEB_Pub_GetPeriod for the period containing today,
                // passing local midnight as a 'yyyy-MM-dd 00:00:00' string, and returns the _ID of
                // the first row. No row gives "0". Any exception also gives "0", after its message
                // is logged. Callers get the same value when no period covers today and when the
                // read fails.
                db.AddInParam("datDate", DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00");
                DataTable dtPeriod = db.GetDataTableByProc("WEB_Pub_GetPeriod");
                if (dtPeriod == null || dtPeriod.Rows.Count == 0)
                {
                    return "0";
                }
                return dtPeriod.Rows[0]["_ID"].ToString();
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                return "0";
            }
        }

        #region 查询本地用户数据

        public override List<UserInfo> GetSoftSynchronizedUser(IDataBase db
            , string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Paged member list limited to members that already have an EcShopUser row; the
            // unsynchronised variant uses not in instead. Each wrapper in this region only picks a
            // filter fragment and the matching private builder, and pages hold 20 rows.
            string filterSQL = "a._id in (select cardid from EcShopUser)";
            return GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db
            , string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " a._id not in (select cardid from [EcShopUser])";
            return GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db
            , string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // For customer pages, synced means the btypeid appears as a cardid in EcShopCustomer.
            string filterSQL = "b.btypeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db
            , string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.btypeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db
            , string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // For supplier pages, synced means the btypeid appears as a cardid in EcShopSupply.
            // The builder's prefix filter still limits results to '00002' ids.
            string filterSQL = " b.btypeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db
            , string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.btypeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db
            , string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // For employee pages, the fragment tests etypeid against EcShopEmployee cardids
            // without a table alias, because the builder queries pub_etype unaliased.
            string filterSQL = " etypeid in (select distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db
            , string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " etypeid not in (select  distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        #region 用户、客戶、供应商同法

        /// <summary>
        /// Builds a paged employee query on the handle: page size 20, pub_etype keyed by etypeid,
        /// rows outside the 'root' parent, optional LIKE filters on user code and full name, then
        /// the caller's synced or unsynced filter. Every setting has to be in place before
        /// GetResultToTable runs. That call returns the page and reports total rows and pages
        /// through the out parameters. No sort column is set for employees.
        /// </summary>
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db
            , string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sh_tables = new StringHelper();
            sh_tables.Append(" pub_etype ");

            StringHelper sh_columns = new StringHelper();
            sh_columns.Append(" etypeid AS typeid,UserCode,FullName");

            db.AddSelect(sh_tables.ToString(), "etypeid");
            db.AddFilter("parid!='root'");
            db.ColumnNames = sh_columns.ToString();
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // current_page selects which page of 20 comes back. ParID and Soncount are not
            // selected, so the returned objects carry only id, code and name.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<EmployeeInfo> eiList = new List<EmployeeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo ei = new EmployeeInfo();
                ei.EtypeID = dt.Rows[i]["typeid"].ToString();
                ei.EUserCode = dt.Rows[i]["UserCode"].ToString();
                ei.EFullName = dt.Rows[i]["FullName"].ToString();
                if (!eiList.Contains(ei))
                {
                    eiList.Add(ei);
                }
            }

            return eiList;
        }

        /// <summary>
        /// Paged supplier query: leaf partners with ids starting '00002' and a parent other than
        /// '00000', highest id first. Money comes from APTotal and stays positive, and the price
        /// type is derived as in the sync queries. Rows carry the literal UserType '客户'.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db
            , string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sh_tables = new StringHelper();
            sh_tables.Append(" Pub_Btype b ");

            StringHelper sh_columns = new StringHelper();
            ShopInfo si = new RaldalinTableLogic().GetShopInfo(db, null);
            sh_columns.Append(@"
                '00001'  as stypeid,b.btypeid AS typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                isnull((select sum(APTotal) from Pub_BType_ArApTotal where BID=b._id),0) as UserMoney,
                (SELECT isnull(SUM(credit),0)  FROM Pub_BType_Credit WHERE Pub_BType_Credit.BID=b._id) as UserCreade,
                '' as UserCardType,
                (CASE WHEN  len (REPLACE(pricetype,'preprice',''))=0 THEN REPLACE(pricetype,'preprice','') ELSE '-1' end  )as pricetype ");

            db.AddSelect(sh_tables.ToString(), "btypeid");
            // AddWhere on soncount keeps only leaf partners. The prefix and parent conditions go
            // in as raw filter text.
            db.AddWhere("b.soncount", "0");
            db.AddFilter("b.btypeid like '00002%'");
            db.AddFilter("b.parid!='00000'");
            db.SortColumnNames = "b.btypeid desc";

            db.ColumnNames = sh_columns.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            // The caller's filter is added after the optional code and name LIKE filters, and all
            // of them apply together.
            db.AddFilter(filterSQL);
            db.SortColumnNames = "b.btypeid desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> uiList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["typeid"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserType = dt.Rows[i]["UserType"].ToString();
                ui.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                ui.Stypeid = dt.Rows[i]["stypeid"].ToString();
                ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!uiList.Contains(ui))
                {
                    uiList.Add(ui);
                }
            }
            return uiList;
        }

        /// <summary>
        /// Paged customer query built the same way as the supplier one, but on the '00001' prefix
        /// and with the receivable total negated.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db
            , string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sh_tables = new StringHelper();
            sh_tables.Append(" Pub_Btype b ");

            StringHelper sh_columns = new StringHelper();
            sh_columns.Append(@"
                '00001'  as stypeid,b.btypeid AS typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                isnull((select sum(ARTotal) from Pub_BType_ArApTotal where BID=b._id),0) as UserMoney,
                (SELECT isnull(SUM(credit),0)  FROM Pub_BType_Credit WHERE Pub_BType_Credit.BID=b._id) as UserCreade,
                '' as UserCardType,
                (CASE WHEN  len (REPLACE(pricetype,'preprice',''))=0 THEN REPLACE(pricetype,'preprice','') ELSE '-1' end  )as pricetype ");

            db.AddSelect(sh_tables.ToString(), "btypeid");
            db.AddWhere("b.soncount", "0");
            db.AddFilter("b.btypeid like '00001%'");
            db.AddFilter("b.parid!='00000'");
            db.SortColumnNames = "b.btypeid desc";

            db.ColumnNames = sh_columns.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> uiList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["typeid"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserType = dt.Rows[i]["UserType"].ToString();
                // Example: an ARTotal sum of 80 shows as -80, the same sign used by
                // Sync_Customers.
                ui.UserMoney = (-1) * ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                ui.Stypeid = dt.Rows[i]["stypeid"].ToString();
                ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!uiList.Contains(ui))
                {
                    uiList.Add(ui);
                }
            }

            return uiList;
        }



        /// <summary>
        /// Paged member query over PUB_VIP, left-joined to card and card type, keyed by a._id and
        /// sorted newest first. no and name filter the card number and member name with LIKE. Money
        /// and credit follow the same CASE as Sync_Users, and every row gets PriceType "-1".
        /// </summary>
        private List<UserInfo> GetSoftSynchronizUser(IDataBase db
            , string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sh_tables = new StringHelper();
            sh_tables.Append(" PUB_VIP a LEFT JOIN PUB_VipCard b ON b.VipCardNO = a.VipCardNO LEFT JOIN Pub_VIPCardType c ON b.VipCardTypeID=c._id ");

            StringHelper sh_columns = new StringHelper();
            sh_columns.Append(" a.CreateDate,a._id AS vipcardid,a.VipCardNO as UserCode,a.FullName AS UserName,'会员' as UserType,case  when c.IsStore=0 THEN 0 when c.IsStore=1 then a.storetotal end as UserMoney,c.FullName AS UserCardType,0 AS UserCreade");

            db.AddSelect(sh_tables.ToString(), "a._id");

            db.ColumnNames = sh_columns.ToString();
            db.AddWhereByTextBox("a.VipCardNO", no, QueryOperator.Like);
            db.AddWhereByTextBox("a.FullName", name, QueryOperator.Like);
            db.AddFilter(filterSQL);

            // Sorting by CreateDate descending makes page 1 hold the most recently created
            // members.
            db.SortColumnNames = "a.CreateDate desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> uiList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["vipcardid"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserType = dt.Rows[i]["UserType"].ToString();
                ui.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                ui.PriceType = "-1";
                if (!uiList.Contains(ui))
                {
                    uiList.Add(ui);
                }
            }


            return uiList;
        }
        #endregion

        #endregion


        #region 检查删除员工
        /// <summary>
        /// Returns up to 50 EcShopEmployee rows whose CardID no longer matches any etypeid in
        /// pub_etype. Each entry is marked with Status "5" and given an empty ParID and Soncount.
        /// Only id, name and code are copied; the selected UserMoney and UserCreade columns are not
        /// read.
        /// </summary>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> employeeList = new List<EmployeeInfo>();
            string strSql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT etypeid  FROM pub_etype b)";
            DataTable dt = db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo e = new EmployeeInfo();
                e.EtypeID = dt.Rows[i]["CardID"].ToString();
                e.EFullName = dt.Rows[i]["UserName"].ToString();
                e.EUserCode = dt.Rows[i]["UserCode"].ToString();
                e.ParID = "";
                e.Soncount = "";
                e.Status = "5";
                if (!employeeList.Contains(e))
                {
                    employeeList.Add(e);
                }
            }

            return employeeList;
        }
        #endregion

        #region 检查删除客户
        /// <summary>
        /// 检查删除客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            // Returns up to 50 EcShopCustomer rows whose CardID no longer exists as any btypeid,
            // each marked with Status "5". The check runs against all of Pub_Btype, so a card id
            // that now matches a row under another prefix still counts as present.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> userList = new List<UserInfo>();

            //批发客户
            string strSql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT btypeid  FROM Pub_Btype b)";
            DataTable dt = db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["CardID"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.Status = "5";
                if (!userList.Contains(ui))
                {
                    userList.Add(ui);
                }
            }

            return userList;
        }
        #endregion

        #region 检查删除供货商
        /// <summary>
        /// 检查删除供货商
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            // Supplier counterpart of the customer delete check, reading EcShopSupply. It checks
            // the full Pub_Btype table and returns at most 50 entries per call, with Status "5".
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> userList = new List<UserInfo>();

            string strSql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT btypeid  FROM Pub_Btype b)";
            DataTable dt = db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["CardID"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.Status = "5";
                if (!userList.Contains(ui))
                {
                    userList.Add(ui);
                }
            }

            return userList;
        }
        #endregion

    }
}
