/*
 * Declares the order operations a sync backend provides for a shop. Write-style methods import
 * web-side return orders, orders, charge logs and prestore money lists, and each reports a string.
 * Read-style methods return finished orders, received money, operation data and prestore balances.
 * Every member takes the database handle as its first argument. The paged queries take a 1-based
 * or 0-based current_page as the implementation defines it, and return the total row and page
 * counts through out parameters.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Models.Model.Software;
using Raldalin.Models.Model.Orders;

namespace Raldalin.Business.SyncDo.Interface
{
    public interface IOrder
    {

        string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si);

        string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source);

        /// <summary>
        /// Paged query filtered by an order number; rowCount and pageCount are set as out values
        /// whatever rows come back.
        /// </summary>
        DataTable GetDownloadOrders(IDataBase db, string no, int current_page, out int rowCount, out int pageCount);
        DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount);

        /// <summary>
        /// 获取完成的订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="appkey"></param>
        /// <returns></returns>
        DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey);

        string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si);

        List<OrderInfo> GetSoftFinishOrderList_BJZJC(IDataBase db, ShopInfo si);


        List<OrderInfo> GetOrderReciveMoney_BJZJC(IDataBase db, ShopInfo si);

        /// <summary>
        /// 获取完成单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si">网店信息</param>
        /// <returns></returns>
        DataTable GetFinishOrders(IDataBase db, ShopInfo si);


        DataSet GetOperFinishDataByPM(IDataBase db, ShopInfo si);

        /// <summary>
        /// Takes the integral records to insert and returns a list of the same model type.
        /// </summary>
        List<IntegralModel> InsertIntegral(IDataBase db, List<IntegralModel> list, ShopInfo si);


        string ImportWebUserPrestoreMoney(IDataBase db, List<WebUserChargeLog> li, ShopInfo si);

        string ImportWebVipUserPrestoreMoney(IDataBase db, List<WebUserChargeLog> li, ShopInfo si);

        List<PrestoreMoney> GetERPPrestoreMoney(IDataBase db, ShopInfo si);

        List<PrestoreMoney> GetERPVipPrestoreMoney(IDataBase db, ShopInfo si);

        /// <summary>
        /// Same paging contract as the download queries, but filtered by an order id.
        /// </summary>
        DataTable GetOrderNoReturn(IDataBase db, string orderid, int current_page, out int rowCount, out int pageCount);

        DataTable GetOutOrderNoReturn(IDataBase db, string orderid, int current_page, out int rowCount, out int pageCount);
    }
}
