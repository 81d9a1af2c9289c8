/*
 * Declares the service contract the sync code uses to exchange data with the site. Reads return
 * lists of orders, return orders and charge logs, and uploads take lists of products, prices,
 * categories, users, employees and stock. The Reback methods send identifiers or XML for records
 * that were already imported. Most methods pass or return plain strings, so the format of those
 * results is left to the implementing class.
 */
using System.Collections.Generic;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.Sync.BsCode
{
    public interface IEcsServices
    {
        #region 获取订单 根据站点
        /// <summary>
        /// 获取订单 根据站点
        /// </summary>
        List<OrderInfo> GetSiteOrders(EcsServices.WebSiteEnum webSite);
        #endregion

        #region 获取订单 订单状态为新订单
        /// <summary>
        /// 获取订单 订单状态为新订单
        /// </summary>
        List<OrderInfo> GetOrders();
        #endregion

        #region 发周上传商品
        /// <summary>
        /// Takes the product list and returns a string, so success or failure must be read from the
        /// returned text rather than from an exception or a bool.
        /// </summary>
        string FZUploadProducts(List<ProductInfo> list);
        #endregion

        #region 获取退货单未处理
        /// <summary>
        /// 获取退货单未处理
        /// </summary>
        List<OrderInfo> GetTuiHuodanOrders();
        #endregion

        #region 退回已导入售退单客户ID
        /// <summary>
        /// 退回已导入售退单客户ID
        /// </summary>
        /// <param name="retstr"></param>
        bool RebackImportedTuiHuodan(string retstr);
        /// <summary>
        /// 退回已导入订单销售售退单客户ID
        /// </summary>
        /// <param name="retstr"></param>
        string RebackImportedOrders(string retstr);
        #endregion

        #region 退回已导入售退单信息
        string RebackPostingOrders(List<OrderInfo> list);
        #endregion
        #region 退回已经导入的网上下单订单
        /// <summary>
        /// Unlike the other Reback methods, this one is scoped to a site value and receives the
        /// imported records as an XML string.
        /// </summary>
        string RebackImportedSiteOrders(EcsServices.WebSiteEnum webSite, string xmlStr);
        #endregion
        #region 上传删除客户
        /// <summary>
        /// The delete methods for users, employees and suppliers return a list of the same element
        /// type rather than a status, so the caller can inspect the records handed back.
        /// </summary>
        List<UserInfo> DeleteUsers(List<UserInfo> userList);
        #endregion
        #region 上传删除员工
        List<EmployeeInfo> DeleteOper(List<EmployeeInfo> operList);
        List<UserInfo> DeleteSupplys(List<UserInfo> list);
        #endregion

        #region 退回已经导入单据的退单信息
        string RebackImportedBanlanceLog(string retstr);
        #endregion

        #region 获取充值记录
        List<WebUserChargeLog> GetUserChargeLog();
        #endregion

        #region 上传分类 有新发生导入数据后 推送回网站
        List<StypeInfo> UpLoadStype(List<StypeInfo> list);
        #endregion

        #region 上传员工 有新发生导入数据后 推送回网站
        string UpLoadEmployee(List<EmployeeInfo> list);
        #endregion

        #region 上传用户 有新发生导入数据后 推送回网站
        string UpLoadUser(List<UserInfo> list);
        #endregion

        #region 获取商品
        /// <summary>
        /// Paged product query: pagesize and current_page pick the page, and the total row and page
        /// counts come back through the two out parameters.
        /// </summary>
        List<GoodsInfo> GetProducts(string pname, string pno, int pagesize, int current_page, out int rowCount, out int pageCount);
        #endregion

        #region 商品调用

        /// <summary>
        /// 上传商品信息
        /// </summary>
        /// <param name="list"></param>
        string UploadProductInfo(List<ProductInfo> list);

        /// <summary>
        /// 删除商品信息
        /// </summary>
        /// <param name="list"></param>
        string DeleteProducts(List<ProductInfo> list);

        /// <summary>
        /// 上传商品价格信息
        /// </summary>
        /// <param name="list"></param>
        string UploadProductPrice(List<ProductInfo> list);

        /// <summary>
        /// 上传会员价格
        /// </summary>
        /// <param name="list"></param>
        List<StypePrice> UpLoadStypePrice(List<StypePrice> list);

        /// <summary>
        /// 上传促销价信息
        /// </summary>
        /// <param name="list"></param>
        List<CXPrice> UpLoadCXPrice(List<CXPrice> list);


        int UpdateProductNo(List<GoodsInfo> list);


        List<PriceTrack> UpLoadPriceTrack(List<PriceTrack> list);


        List<PriceTrack> DeletePriceTrack(List<PriceTrack> priceTrackList);

        #endregion

        #region 商品分类
        /// <summary>
        /// Takes the same paging inputs as GetProducts but returns a string array and reports no
        /// totals.
        /// </summary>
        string[] GetProductsByNameNo(string productName, string productNo, int pagesize, int current_page);
        string GetSpecsGoodsByProductType(int pid, int tid);
        string GetProductTypes();
        /// <summary>
        /// Accepts the product fields as a string-keyed dictionary of untyped values instead of a
        /// model class.
        /// </summary>
        string UploadGoodsToProduct(Dictionary<string, object> productDic);

        string CancelProductIsOrder(string ptypeID);
        string ResetProductClass(string classids);
        #endregion

        #region 上传仓库数据 有新发生导入数据后 推送回网站
        string UpLoadStock(List<KtypeInfo> list);
        #endregion

        #region 上传仓库商品列表

        string UploadStorageDetails(List<GoodsInfo> list);
        #endregion
    }
}
