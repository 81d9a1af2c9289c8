/*
 * Serves as the abstract base for the client software backends behind IConfig. It declares
 * abstract lookups for archive entries, employees, business units, warehouses, members, customers
 * and suppliers, including paged synchronized and unsynchronized queries that return row and page
 * counts through out parameters. Some optional operations are virtual, with defaults that return
 * null or an empty list. Protected converters map DataTable rows to model lists by fixed column
 * names, and GetPeriod reads a single setting row from sysdata. Every method takes an IDataBase
 * per call, so this class holds no connection or state of its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Models.Model.Software;

namespace Raldalin.Business.SyncDo.Software
{
    /// <summary>
    /// 客户端的父类
    /// </summary>
    public abstract class BaseConfig : IConfig
    {
        /// <summary>
        ///  根据指定的父ID加载档案(不分页)
        /// </summary>
        /// <param name="parid">父ID</param>
        /// <returns></returns>
        public abstract List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid);

        /// <summary>
        /// 加载档案(不分页)
        /// </summary>
        /// <returns></returns>
        public abstract List<StypeInfo> GetStypeInfoList(IDataBase db);

        /// <summary>
        /// 根据价格类型查询售价
        /// </summary>
        /// <returns></returns>
        public abstract List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type);

        /// <summary>
        /// 同步员工
        /// </summary>
        public abstract List<EmployeeInfo> Sync_Employees(IDataBase db);

        /// <summary>
        /// 得员工信息
        /// </summary>
        /// <param name="parid"></param>
        /// <returns></returns>
        public abstract List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid);

        /// <summary>
        /// 根据员工编码得到员工信息
        /// </summary>
        public abstract EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string employeusercode);

        /// <summary>
        /// 根据员工ID得到员工信息
        /// </summary>
        /// <returns></returns>
        public abstract EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid);

        /// <summary>
        /// 根据指定的编码加载往来单位(往来单位不分页)
        /// </summary>
        /// <returns></returns>
        public abstract List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid);

        /// <summary>
        /// 根据往来单位ID查找往来单位
        /// </summary>
        /// <returns></returns>
        public abstract BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid);

        /// <summary>
        /// 根据往来单位编码查找往来单位
        /// </summary>
        /// <returns></returns>
        public abstract BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode);

        /// <summary>
        /// 根据账户ID查找账户信息
        /// </summary>
        /// <returns></returns>
        public virtual WebUserChargeLog GetAtypeInfoByPayTypeNumber(IDataBase db, string atypeid)
        {
            // The default returns null rather than an object, so a backend that does not override
            // this gives its callers null.
            return null;
        }

        /// <summary>
        /// 得到账户
        /// </summary>
        /// <returns></returns>
        public abstract DataTable GetDefaultAtype(IDataBase db);

        //根据父ID获取部门
        public virtual List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // Unlike GetUserIntegral and the scope methods further down, this list-returning
            // default gives null, not an empty list.
            return null;
        }

        //根据ID得到档案信息
        public virtual StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            // The default lookup gives null for any ID until a subclass overrides it.
            return null;
        }

        //根据ID得到部门信息
        public virtual DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            // The default lookup gives null for any ID until a subclass overrides it.
            return null;
        }

        /// <summary>
        /// 根据父ID获取仓库
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public abstract List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid);

        /// <summary>
        /// Each backend must supply the lookup of one warehouse by its ID. GetKtypeInfoByUserCode
        /// below does the same lookup by code.
        /// </summary>
        public abstract KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid);

        /// <summary>
        /// 根据编码查找仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="kusercode"></param>
        /// <returns></returns>
        public abstract KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode);

        /// <summary>
        /// Each backend must supply its own warehouse synchronization, which returns the synced
        /// warehouses as KtypeInfo objects.
        /// </summary>
        public abstract List<KtypeInfo> Sync_Stock(IDataBase db);

        /// <summary>
        /// 同步会员
        /// </summary>
        public abstract List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount);

        /// <summary>
        /// 同步客户
        /// </summary>
        public abstract List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount);

        /// <summary>
        /// 同步供应商
        /// </summary>
        public abstract List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si);

        /// <summary>
        /// 获取已删除的员工
        /// </summary>
        public abstract List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db);

        /// <summary>
        /// 获取已删除的客户
        /// </summary>
        public abstract List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db);

        /// <summary>
        /// 获取已删除的供应商
        /// </summary>
        public abstract List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db);

        /// <summary>
        /// 分页获取已同步的会员
        /// </summary>
        public abstract List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 分页获取未同步的会员
        /// </summary>
        public abstract List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 分页获取已同步的客户
        /// </summary>
        public abstract List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 分页获取未同步的客户
        /// </summary>
        public abstract List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 分页获取已同步的供应商
        /// </summary>
        public abstract List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 分页获取未同步的供应商
        /// </summary>
        public abstract List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 分页获取已同步的员工
        /// </summary>
        public abstract List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 分页获取未同步的员工
        /// </summary>
        public abstract List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取已删除的会员
        /// </summary>
        public virtual List<UserInfo> GetAllSoftWareDeleteUserTest(IDataBase db)
        {
            // The default returns null, not an empty list.
            return null;
        }

        #region 公共方法
        /// <summary>
        /// Builds archive entries from a table that must have the columns typeId, FullName,
        /// UserCode, parid and soncount. A missing column makes the row indexer throw. A DBNull
        /// cell becomes an empty string through ToString.
        /// </summary>
        protected virtual List<StypeInfo> ConvertSTypeDataTableToList(DataTable dt)
        {
            List<StypeInfo> list = new List<StypeInfo>();
            // A null table or one with zero rows gives an empty list, never null. The other
            // converters in this region follow the same rule.
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            // One variable is reused, but each loop pass assigns a new instance, so every list
            // entry is a distinct object.
            StypeInfo o = null;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                o = new StypeInfo();
                o.StypeID = dt.Rows[i]["typeId"].ToString();
                o.SFullName = dt.Rows[i]["FullName"].ToString();
                o.SUserCode = dt.Rows[i]["UserCode"].ToString();
                o.ParID = dt.Rows[i]["parid"].ToString();
                o.Soncount = dt.Rows[i]["soncount"].ToString();
                // STATUS is optional here. When the column is absent, Status keeps whatever value
                // a new StypeInfo has by default.
                if (dt.Columns.Contains("STATUS"))
                {
                    o.Status = dt.Rows[i]["STATUS"].ToString();
                }
                list.Add(o);
            }

            return list;
        }

        /// <summary>
        /// Every column read here is required, including Price through Price10 and Status. All
        /// prices are copied as text with no numeric parsing, so their formatting is whatever
        /// ToString gives for the database value.
        /// </summary>
        protected virtual List<StypePrice> ConvertSTypePriceDataTableToList(DataTable dt)
        {
            List<StypePrice> list = new List<StypePrice>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            StypePrice o = null;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                o = new StypePrice();
                o.StypeID = dt.Rows[i]["STypeID"].ToString();
                o.ProductID = dt.Rows[i]["PTypeID"].ToString();
                o.Price = dt.Rows[i]["Price"].ToString();
                o.Price1 = dt.Rows[i]["Price1"].ToString();
                o.Price2 = dt.Rows[i]["Price2"].ToString();
                o.Price3 = dt.Rows[i]["Price3"].ToString();
                o.Price4 = dt.Rows[i]["Price4"].ToString();
                o.Price5 = dt.Rows[i]["Price5"].ToString();
                o.Price6 = dt.Rows[i]["Price6"].ToString();
                o.Price7 = dt.Rows[i]["Price7"].ToString();
                o.Price8 = dt.Rows[i]["Price8"].ToString();
                o.Price9 = dt.Rows[i]["Price9"].ToString();
                o.Price10 = dt.Rows[i]["Price10"].ToString();
                o.Status = dt.Rows[i]["Status"].ToString();
                list.Add(o);
            }

            return list;
        }

        /// <summary>
        /// Maps employee rows through the generic columns typeid, fullname, usercode, parid and
        /// soncount.
        /// </summary>
        protected virtual List<EmployeeInfo> ConvertEmployeeDTToList(DataTable dt)
        {
            List<EmployeeInfo> list = new List<EmployeeInfo>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            EmployeeInfo o = null;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                o = new EmployeeInfo();
                o.EtypeID = dt.Rows[i]["typeid"].ToString();
                o.EFullName = dt.Rows[i]["fullname"].ToString();
                o.EUserCode = dt.Rows[i]["usercode"].ToString();
                o.ParID = dt.Rows[i]["parid"].ToString();
                o.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(o);
            }

            return list;
        }

        /// <summary>
        /// Reads the prefixed column names btypeid, bfullname and busercode. ConvertbTypeDTToList
        /// below builds the same BtypeInfo from the generic names typeid, fullname and usercode.
        /// Which one applies depends on how the query names its columns.
        /// </summary>
        protected virtual List<BtypeInfo> ConvertBTypeDTToList(DataTable dt)
        {
            List<BtypeInfo> list = new List<BtypeInfo>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            BtypeInfo o = null;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                o = new BtypeInfo();
                o.BtypeID = dt.Rows[i]["btypeid"].ToString();
                o.BFullName = dt.Rows[i]["bfullname"].ToString();
                o.BUserCode = dt.Rows[i]["busercode"].ToString();
                o.ParID = dt.Rows[i]["parid"].ToString();
                o.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(o);
            }

            return list;
        }

        /// <summary>
        /// This is the generic-column variant of ConvertBTypeDTToList. Passing it a table with
        /// prefixed names throws on the first missing column.
        /// </summary>
        protected virtual List<BtypeInfo> ConvertbTypeDTToList(DataTable dt)
        {
            List<BtypeInfo> list = new List<BtypeInfo>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            BtypeInfo o = null;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                o = new BtypeInfo();
                o.BtypeID = dt.Rows[i]["typeid"].ToString();
                o.BFullName = dt.Rows[i]["fullname"].ToString();
                o.BUserCode = dt.Rows[i]["usercode"].ToString();
                o.ParID = dt.Rows[i]["parid"].ToString();
                o.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(o);
            }

            return list;
        }

        /// <summary>
        /// Maps department rows using the same column names as the archive converter, but without
        /// the optional STATUS check.
        /// </summary>
        protected virtual List<DtypeInfo> ConvertDTypeDTToList(DataTable dt)
        {
            List<DtypeInfo> list = new List<DtypeInfo>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            DtypeInfo o = null;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                o = new DtypeInfo();
                o.DtypeID = dt.Rows[i]["typeId"].ToString();
                o.DFullName = dt.Rows[i]["FullName"].ToString();
                o.DUserCode = dt.Rows[i]["UserCode"].ToString();
                o.ParID = dt.Rows[i]["parid"].ToString();
                o.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(o);
            }

            return list;
        }

        /// <summary>
        /// Maps warehouse rows through the generic columns typeid, fullname, usercode, parid and
        /// soncount.
        /// </summary>
        protected virtual List<KtypeInfo> ConvertKTypeDTToList(DataTable dt)
        {
            List<KtypeInfo> list = new List<KtypeInfo>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            KtypeInfo o = null;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                o = new KtypeInfo();
                o.KtypeID = dt.Rows[i]["typeid"].ToString();
                o.KFullName = dt.Rows[i]["fullname"].ToString();
                o.KUserCode = dt.Rows[i]["usercode"].ToString();
                o.ParID = dt.Rows[i]["parid"].ToString();
                o.Soncount = dt.Rows[i]["soncount"].ToString();
               
                list.Add(o);
            }

            return list;
        }

        /// <summary>
        /// Picks the voucher type code from the shop setting. A softordertype of "1" gives "8", and
        /// any other value, including null, gives "11". A null ShopInfo throws
        /// NullReferenceException.
        /// </summary>
        public virtual string GetVchType(ShopInfo si)
        {
            return si.softordertype == "1" ? "8" : "11";
        }

        /// <summary>
        /// Maps member rows, taking UserID from the cardid column. UserMoney and UserCreade are
        /// parsed as decimals by ConvertHelper.ToDecimal, which is applied to the cell's text.
        /// </summary>
        protected virtual List<UserInfo> ConvertUserDTToList(DataTable dt)
        {
            List<UserInfo> list = new List<UserInfo>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            UserInfo o = null;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                o = new UserInfo();
                o.UserID = dt.Rows[i]["cardid"].ToString();
                o.UserCode = dt.Rows[i]["UserCode"].ToString();
                o.UserName = dt.Rows[i]["UserName"].ToString();
                o.UserType = dt.Rows[i]["UserType"].ToString();
                o.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                o.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                o.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                // This converter reads no price type column, so every member gets the fixed value
                // -1.
                o.PriceType = "-1";

                list.Add(o);
            }

            return list;
        }

        /// <summary>
        /// Maps customer rows, taking UserID from btypeid instead of cardid. Unlike the member
        /// converter, it reads the price type from the pricetype column.
        /// </summary>
        protected virtual List<UserInfo> ConvertCustomersDTToList(DataTable dt)
        {
            List<UserInfo> list = new List<UserInfo>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return list;
            }

            UserInfo o = null;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                o = new UserInfo();
                o.UserID = dt.Rows[i]["btypeid"].ToString();
                o.UserCode = dt.Rows[i]["UserCode"].ToString();
                o.UserName = dt.Rows[i]["UserName"].ToString();
                o.UserType = dt.Rows[i]["UserType"].ToString();
                // The balance is negated on the way in. For example, a UserMoney cell of 150.00
                // becomes -150.00 and -20 becomes 20. Member rows keep their sign.
                o.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                o.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                o.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                o.PriceType = dt.Rows[i]["pricetype"].ToString();

                list.Add(o);
            }

            return list;
        }
        #endregion

        /// <summary>
        /// 同步客户到网站
        /// </summary>
        /// <returns></returns>
        public virtual List<UserInfo> GetAllSoftWareCustomersByComment(IDataBase db, ShopInfo si)
        {
            // The default returns null, so customers are not synced by comment unless a backend
            // overrides this.
            return null;
        }

        /// <summary>
        /// 获取Period值
        /// </summary>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Any failure in the query or in reading the result is caught below, so this method
            // does not throw to its caller.
            try
            {
                // The query uses SQL Server TOP syntax and reads only the first SubValue whose
                // SubName is period.
                string sql = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable dt = db.GetDataTable(sql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    // When no period row exists, the text "0" is returned.
                    return "0";
                }
                else
                {
                    return dt.Rows[0]["SubValue"].ToString();
                }
            }
            catch (Exception ex)
            {
                // A failed query is logged as an exception and then also returns "0". Callers
                // therefore cannot tell a failure apart from a missing row.
                ILog _logger = Infrastructure.Utilities.LogHelper.GetLogger();
                _logger.Caption = "返回Period值";
                _logger.Content.AppendNewLine(ex.Message);
                _logger.WriteLog(LogType.Exception);
                return "0";
            }
        }

        /// <summary>
        /// 同步客户积分
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<UserInfo> GetUserIntegral(IDataBase db)
        {
            // Unlike the null-returning defaults above, this default and the scope methods below
            // return a new empty list, so callers can enumerate the result without a null check.
            return new List<UserInfo>();
        }

        /// <summary>
        /// 配送范围
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<BusinessScopeInfo> GetBusinessScope(IDataBase db)
        {
            // The default gives an empty list of business scopes.
            return new List<BusinessScopeInfo>();
        }

        /// <summary>
        /// 客户可使用的配送范围
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<BusinessScopeRelation> GetCustomerBusinessScope(IDataBase db)
        {
            // The default gives an empty list of customer-to-scope relations.
            return new List<BusinessScopeRelation>();
        }

        /// <summary>
        /// 商品可使用的配送范围
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<BusinessScopeRelation> GetProductBusinessScope(IDataBase db)
        {
            // The default gives an empty list of product-to-scope relations.
            return new List<BusinessScopeRelation>();
        }

        /// <summary>
        /// 员工可使用的配送范围
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<BusinessScopeRelation> GetEmployeeBusinessScope(IDataBase db)
        {
            // The default gives an empty list of employee-to-scope relations.
            return new List<BusinessScopeRelation>();
        }

        /// <summary>
        /// Because the class is abstract, only subclasses can call this constructor. It sets up
        /// nothing.
        /// </summary>
        protected BaseConfig()
        {
        }
    }
}
