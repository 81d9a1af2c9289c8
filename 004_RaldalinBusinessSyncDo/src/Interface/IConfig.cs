using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Models.Model.Software;

namespace Raldalin.Business.SyncDo.Interface
{
    /// <summary>
    /// Read-side contract for the accounting software's master data: employees, trading units,
    /// goods, departments, warehouses, accounts, customers, suppliers and business scope. Every
    /// member takes the open database handle as its first argument and does not choose the
    /// connection itself.
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// Returns the employees listed under the given parent ID, so callers can walk the employee
        /// tree one level at a time.
        /// </summary>
        List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid);
        /// <summary>
        /// Although the method name says user code, the parameter is named employeename; callers
        /// must pass whatever value the implementation matches on.
        /// </summary>
        EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string employeename);
        /// <summary>
        /// 获取组织架构
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid);
        /// <summary>
        /// 获取商品的分类信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid);
        /// <summary>
        /// 获取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid);
        /// <summary>
        /// Returns the default account rows as a raw DataTable rather than a typed list, so callers
        /// read the columns by name.
        /// </summary>
        DataTable GetDefaultAtype(IDataBase db);
        /// <summary>
        /// 获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid);
        /// <summary>
        /// 根据仓库ID获得仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid);
        /// <summary>
        /// 根据编码获得ktypeinfo
        /// </summary>
        /// <param name="db"></param>
        /// <param name="kusercode"></param>
        /// <returns></returns>
        KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode);
        /// <summary>
        /// 根据btypeid获得btypeinfo
        /// </summary>
        /// <param name="db"></param>
        /// <param name="btypeid"></param>
        /// <returns></returns>
        BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid);
        /// <summary>
        /// 获得商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="stypeid"></param>
        /// <returns></returns>
        StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid);
        /// <summary>
        /// Returns every goods entry without a parent filter, unlike GetStypeInfoListByParID, which
        /// returns a single level.
        /// </summary>
        List<StypeInfo> GetStypeInfoList(IDataBase db);
        /// <summary>
        /// The type argument is an integer selector for which price list to return; the contract
        /// does not restrict its range.
        /// </summary>
        List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type);
        /// <summary>
        /// 各部门
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtypeid"></param>
        /// <returns></returns>
        DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid);

        /// <summary>
        /// 根据往来单位用户编码获取供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usercode"></param>
        BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode);

        /// <summary>
        /// 根据结算账户编码，获取结算账户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="atypeid"></param>
        /// <returns></returns>
        WebUserChargeLog GetAtypeInfoByPayTypeNumber(IDataBase db, string atypeid);

        /// <summary>
        /// 根据ID获得人员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="etypeid"></param>
        /// <returns></returns>
        EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid);


        /// <summary>
        /// 同步门店库存
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<KtypeInfo> Sync_Stock(IDataBase db);

        /// <summary>
        /// 获取订单单据类型
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        string GetVchType(ShopInfo si);

        /// <summary>
        /// 自主客户同步
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="userCount"></param>
        /// <returns></returns>
        List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount);
        /// <summary>
        /// 客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="userCount"></param>
        /// <returns></returns>
        List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount);
        /// <summary>
        /// 获取会员数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        List<UserInfo> GetAllSoftWareCustomersByComment(IDataBase db, ShopInfo si);


        /// <summary>
        /// 供应商信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si);


        /// <summary>
        /// 人员同步
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<EmployeeInfo> Sync_Employees(IDataBase db);

        /// <summary>
        /// 获得会计期间
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        string GetPeriod(IDataBase db);
        /// <summary>
        /// 获取软件客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);
        /// <summary>
        /// 获取软件未同步的客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取软件已同步往来单位客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取软件未同步往来单位客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);
        /// <summary>
        /// 获取软件已同步往来单位供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取软件未同步往来单位供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取软件已同步人员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);
        /// <summary>
        /// 获取软件未同步人员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取软件被手工删除的人员
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db);

        /// <summary>
        /// 软件被手工删除的客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db);

        /// <summary>
        /// 获取软件被手工删除的供应商
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db);

        /// <summary>
        /// 获取软件被手工删除的测试会员
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<UserInfo> GetAllSoftWareDeleteUserTest(IDataBase db);

        /// <summary>
        /// Returns customers together with their loyalty point balances, for pushing points to the
        /// online shop.
        /// </summary>
        List<UserInfo> GetUserIntegral(IDataBase db);
        /// <summary>
        /// 获取经营范围信息列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<BusinessScopeInfo> GetBusinessScope(IDataBase db);

        /// <summary>
        /// 获取客户经营范围关系列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<BusinessScopeRelation> GetCustomerBusinessScope(IDataBase db);

        /// <summary>
        /// 获取商品经营范围关系列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<BusinessScopeRelation> GetProductBusinessScope(IDataBase db);

        /// <summary>
        /// 获取人员经营范围关系列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<BusinessScopeRelation> GetEmployeeBusinessScope(IDataBase db);
    }
}
