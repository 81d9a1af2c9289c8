using System.Collections.Generic;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model.Products;

namespace Raldalin.Business.SyncDo.Interface
{
    /// <summary>
    /// Contract for syncing goods, prices, promotions, price tracking, stock and classes from the
    /// accounting software to the online shop.
    /// </summary>
    public interface IProduct
    {
        /// <summary>
        /// 手工同步指定商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="ptypeids"></param>
        /// <returns></returns>
        List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids);

        /// <summary>
        /// Paged list of goods matching the query. rowCount and pageCount are set by the
        /// implementation.
        /// </summary>
        List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// Paged list of goods not yet synced, using the same query and paging as GetSoftProducts.
        /// </summary>
        List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// Paged list of products already synced to the web system.
        /// </summary>
        List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 把商品信息写入web系统
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si);

        /// <summary>
        /// 打开商品同步临时表后，标识Web系统中软件取消同步的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si);

        /// <summary>
        /// 把商品价格写入web系统
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si);

        /// <summary>
        /// 标识web系统中已删除的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si);

        /// <summary>
        /// 把比价追踪信息写入web系统
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si);

        /// <summary>
        /// 把比价追踪信息写入web系统,同步时有删除的情况
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si);

        /// <summary>
        /// 推送促销策略
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        List<CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si);

        /// <summary>
        /// 获取软件的商品信息1级品牌
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<ProductClassInfo> GetSoftProductStockFirstBranch(IDataBase db);

        /// <summary>
        /// 获取所有的商品品牌分类，门店查询商品使用
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<ProductClassInfo> GetSoftAllProductStockBranch(IDataBase db);

        /// <summary>
        /// 根据根父ID，获取子商品分类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="branchid">父ID</param>
        /// <returns></returns>
        List<ProductClassInfo> GetSoftChildProductBranchStockByID(IDataBase db, string branchid);

        /// <summary>
        /// 获取软件的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db);

        /// <summary>
        /// 获取所有的分类信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        List<ProductClassInfo> GetSoftAllProductClass(IDataBase db);

        /// <summary>
        /// 根据根父ID，获取子商品分类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productid">父ID</param>
        /// <returns></returns>
        List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid);

        /// <summary>
        /// 同步前查询当前数据已经同步的商品,根据编码(检查编码是否重复)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pusercode"></param>
        /// <returns></returns>
        ProductInfo GetProductInfo(IDataBase db, string pusercode);

        /// <summary>
        /// Pushes stock quantities for the given shop and returns the goods that were processed.
        /// </summary>
        List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si);

        /// <summary>
        /// Paged stock view of goods that have been synced.
        /// </summary>
        List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// Paged list of promotion prices already synced, filtered by number and name.
        /// </summary>
        List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// Paged list of promotion prices not yet synced.
        /// </summary>
        List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// Paged list of price-tracking entries already synced.
        /// </summary>
        List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// Paged list of price-tracking entries not yet synced.
        /// </summary>
        List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount);
        /// <summary>
        /// Paged list of products that already have specifications configured.
        /// </summary>
        List<ProductSpecInfo> GetHaveSetPorductSpec(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount);
    }
}
