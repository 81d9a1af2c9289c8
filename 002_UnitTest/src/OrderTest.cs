/*
 * Tests that pull orders from the web shop service and import them into the software database
 * through the IOrder from ECSyncFactory. InitSource loads the database handle and ShopInfo before
 * every test. Most tests fetch orders with an EcsServices built from that ShopInfo and import them
 * with a prefix for the stored order number. They then pass the returned write-back XML to a
 * Reback method. Two tests supply their own trades through Stand and check the stored rows, while
 * BackCheckedOrderTest groups finished local orders and posts them back.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Raldalin.Business.Sync;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
namespace UnitTest
{
    /// <summary>
    /// 订单测试
    /// </summary>
    [TestClass]
    public class OrderTest
    {
        /// <summary>
        /// Both are reassigned before each test; si is read from EcShops, so a test that changes
        /// that table must reload it.
        /// </summary>
        IDataBase db = null;
        ShopInfo si = null;

        #region 初始化
        /// <summary>
        /// 初始化
        /// </summary>
        [TestInitialize()]
        public void InitSource()
        {
            db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();
            si = new RaldalinSqlDo().GetShopInfo(db);
        }

        #endregion
        /// <summary>
        /// 订单同步测试
        /// </summary>
        [TestMethod()]
        public void SyncOrderToSoftTest()
        {
            List<OrderInfo> orders = new EcsServices(si).GetOrders();
            // The Contains check is a substring search, so one order with status 1 in the
            // write-back is enough to pass before RebackImportedOrders sends it.
            if (!(orders == null || orders.Count <= 0))
            {
                Raldalin.Business.SyncDo.Interface.IOrder order = Raldalin.Business.SyncDo.ECSyncFactory.GetOrder();
                // The "gallelia_" prefix is stored on imported order numbers; BackCheckedOrderTest
                // strips it again before reporting back.
                string strWriteBack = order.ImportOrder(db, orders, si, "gallelia_");
                Assert.IsTrue(strWriteBack.Contains("<Status>1</Status>"));
                new EcsServices(si).RebackImportedOrders(strWriteBack);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        /// <summary>
        /// 网店订单：{0} 订单号，{1} 明细税率
        /// </summary>
        const string Trade = "<Trade><OrderID>{0}</OrderID><AddAddr>广州</AddAddr><AddMobile>13800000009</AddMobile><AddName>测试</AddName><AddTel/><Buyermemo/>"
            + "<Createtime>2024-05-01 10:00:00</Createtime><FinalFee>110</FinalFee><ItemsFee>110</ItemsFee><ItemsQty>2</ItemsQty><UserCode>KH002</UserCode><IsType>1</IsType>"
            + "<TradeStatus>1</TradeStatus><DlyFee>0</DlyFee><DlyName/><Employee/><TravelNo/><KUserCode/><OrderType>order</OrderType><Orders><Order><Price>55</Price>"
            + "<Qty>2</Qty><Total>110</Total><Tax>{1}</Tax><GoodsID>1</GoodsID><ProductName>T恤</ProductName><ProductNo>P001</ProductNo><Props/><ProductID>1</ProductID></Order></Orders></Trade>";

        /// <summary>
        /// 订单导入中途出错（明细税率写成 13%）时回滚：它已写下的表头不能随下一张订单一起提交
        /// </summary>
        [TestMethod()]
        public void FailedOrderRolledBackTest()
        {
            // Ticks make the order numbers unique per run, so rows from earlier runs cannot
            // satisfy the count below; the trades get suffixes A and B.
            string id = "UT" + DateTime.Now.Ticks;
            using (Stand s = new Stand())
            {
                db.ExecSQL("UPDATE EcShops SET softordertype='1'");
                // si was read in InitSource before the UPDATE, so it is reloaded to carry the new
                // softordertype.
                si = new RaldalinSqlDo().GetShopInfo(db);
                // Trade A carries tax "13%", not a plain number, and trade B carries "13"; both
                // are placed, A before B, in one Trades document, so one ImportOrder call handles
                // them together.
                s.Place("Orders", "<Trades>" + string.Format(Trade, id + "A", "13%") + string.Format(Trade, id + "B", "13") + "</Trades>");
                string back = Raldalin.Business.SyncDo.ECSyncFactory.GetOrder().ImportOrder(db, new EcsServices(si).GetOrders(), si, "gallelia_");
                // B must still import with status 1, so the failure on A must not stop later
                // orders.
                StringAssert.Contains(back, "<OrderId>" + id + "B</OrderId><Status>1</Status>");
                db.AddInParam("code", "gallelia_" + id + "A");
                // A count of "0" for A's prefixed bill code means A's header was not committed
                // along with B.
                Assert.AreEqual("0", db.GetString("select count(1) from OrderIndex where billcode=@code"), "出错订单的表头随下一张订单提交了");
            }
        }

        /// <summary>
        /// 会员类型为空的订单导入为出库单：客户取解析出的客户（KH002），不带会员卡
        /// </summary>
        [TestMethod()]
        public void EmptyMemberTypeOrderTest()
        {
            string id = "UT" + DateTime.Now.Ticks;
            using (Stand s = new Stand())
            {
                // Only IsType is emptied, so the order otherwise matches the Trade template,
                // including UserCode KH002.
                s.Place("Orders", "<Trades>" + string.Format(Trade, id, "13").Replace("<IsType>1</IsType>", "<IsType/>") + "</Trades>");
                string back = Raldalin.Business.SyncDo.ECSyncFactory.GetOrder().ImportOrder(db, new EcsServices(si).GetOrders(), si, "gallelia_");
                StringAssert.Contains(back, "<OrderId>" + id + "</OrderId><Status>1</Status>");
                db.AddInParam("code", "gallelia_" + id);
                // The expected btypeid differs from the default 0000100001 that
                // InertConfigDataByYXD writes for a new shop row. A pass therefore shows the
                // customer came from the order's UserCode rather than that shop setting.
                Assert.AreEqual("0000100002", db.GetString("select btypeid from BillIndex where billcode=@code"));
            }
        }

        [TestMethod()]
        public void BackCheckedOrderTest()
        {
            Raldalin.Business.SyncDo.Interface.IOrder order = Raldalin.Business.SyncDo.ECSyncFactory.GetOrder();
            DataTable dt = order.GetFinishOrders(db, si);
            List<OrderInfo> list = new List<OrderInfo>();
            // Rows sharing one key of order number, carrier and tracking number are merged into
            // one OrderInfo. The loop compares each row only with the previous one, so such rows
            // must be adjacent in the table.
            if (dt != null && dt.Rows.Count > 0)
            {
                string strNo = "";
                OrderInfo info = new OrderInfo();
                foreach (DataRow r in dt.Rows)
                {
                    // The key joins the order number without its "gallelia_" or "taobao_" prefix to
                    // the carrier name and tracking number. Example: "taobao_1001", "SF", "123"
                    // gives "1001SF123".
                    if (strNo != r["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "") + r["dlyname"].ToString() + r["dlyno"].ToString())
                    {
                        // A new key starts a fresh OrderInfo with zeroed totals; only the order
                        // number and shipping fields come from the row.
                        info = new OrderInfo();
                        info.CreateTime = System.DateTime.MinValue;
                        info.FinalFee = 0;
                        info.ItemsFee = 0;
                        info.ItemsQty = 0;
                        info.KtypeID = "";
                        info.KUserCode = "";
                        info.OrderID = r["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "");
                        info.DlyName = r["dlyname"].ToString();
                        info.DlyNo = r["dlyno"].ToString();
                    }
                    OrderItemInfo item = new OrderItemInfo();
                    item.OrderID = r["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "");
                    item.KUserCode = r["kusercode"].ToString();
                    item.Qty = 0;
                    // Total and Price both take TotalMoney and the item Qty stays 0; the row's
                    // quantity goes on the goods instead.
                    item.Total = ConvertHelper.ToDecimal(r["TotalMoney"]);
                    item.Tax = "";
                    item.Price = ConvertHelper.ToDecimal(r["TotalMoney"]);
                    GoodsInfo goods = new GoodsInfo();
                    goods.ProductName = "";
                    goods.ProductNo = r["pusercode"].ToString();
                    goods.ProductID = "";
                    decimal dQty = ConvertHelper.ToDecimal(r["qty"].ToString());
                    // Negative quantities are sent as their absolute value, so a qty of -3 gives
                    // 3.
                    if (dQty < 0)
                    {
                        goods.Qty = (-dQty);
                    }
                    else
                    {
                        goods.Qty = (dQty);
                    }
                    item.Goods = goods;
                    if (info.OrderItems == null) info.OrderItems = new List<OrderItemInfo>();
                    if (info.OrderItems.Count == 0) info.OrderItems.Add(item);
                    else info.OrderItems.Add(item);
                    // strNo still holds the previous row's key here, so info enters the list only
                    // on the first row of each key. Later rows add items to the object already in
                    // the list, so keys K1, K1, K2 give two OrderInfos, the first with two items.
                    if (strNo != r["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "") + r["dlyname"].ToString() + r["dlyno"].ToString())
                    {
                        list.Add(info);
                    }
                    strNo = r["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "") + r["dlyname"].ToString() + r["dlyno"].ToString();
                }
            }
            else
            {
                // Assert.Inconclusive throws, so the upload below runs only when rows were found.
                Assert.Inconclusive("没有数据");
            }
            if (list != null && list.Count > 0)
            {
                XDocument xmldoc = null;
                // An XML response is passed to AddOrDelTempOrders as a document. A non-XML
                // response containing "ok" is passed as null, and any other response records
                // nothing.
                string str = new EcsServices(si).RebackPostingOrders(list);
                if (XmlHelper.TryParse(str, out xmldoc))
                {
                    new RaldalinSqlDo().AddOrDelTempOrders(db, dt, xmldoc);
                }
                else if (str.Contains("ok"))
                {
                    new RaldalinSqlDo().AddOrDelTempOrders(db, dt, null);
                }
            }
        }
        /// <summary>
        /// 淘宝订单下载测试
        /// </summary>
        [TestMethod()]
        public void SyncTaobaoOrderToSoftTest()
        {
            // The write-back is reported to the site only when it is non-empty.
            List<OrderInfo> orders = new EcsServices(si).GetSiteOrders(EcsServices.WebSiteEnum.Taobao);
            if (orders != null && orders.Count > 0)
            {

                Raldalin.Business.SyncDo.Interface.IOrder order = Raldalin.Business.SyncDo.ECSyncFactory.GetOrder();
                string strWriteBack = order.ImportOrder(db, orders, si, "taobao_");
                if (!ValidationHelper.IsNullOrEmpty(strWriteBack) && strWriteBack != "")
                {
                    new EcsServices(si).RebackImportedSiteOrders(EcsServices.WebSiteEnum.Taobao, strWriteBack);
                }
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        /// <summary>
        /// 阿里巴巴同步
        /// </summary> 
        [TestMethod()]
        public void SyncAlibabaOrderToSoftTest()
        {
            List<OrderInfo> orders = new EcsServices(si).GetSiteOrders(EcsServices.WebSiteEnum.Alibaba);
            if (orders != null && orders.Count > 0)
            {

                Raldalin.Business.SyncDo.Interface.IOrder order = Raldalin.Business.SyncDo.ECSyncFactory.GetOrder();
                string strWriteBack = order.ImportOrder(db, orders, si, "alibaba_");
                if (!ValidationHelper.IsNullOrEmpty(strWriteBack) && strWriteBack != "")
                {
                    new EcsServices(si).RebackImportedSiteOrders(EcsServices.WebSiteEnum.Alibaba, strWriteBack);
                }
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        /// <summary>
        /// 一号店下载测试
        /// </summary>
        [TestMethod()]
        public void SyncYiHaoDianOrderToSoftTest()
        {
            List<OrderInfo> orders = new EcsServices(si).GetSiteOrders(EcsServices.WebSiteEnum.YiHaoDian);
            if (orders != null && orders.Count > 0)
            {

                Raldalin.Business.SyncDo.Interface.IOrder order = Raldalin.Business.SyncDo.ECSyncFactory.GetOrder();
                string strWriteBack = order.ImportOrder(db, orders, si,"taobao_");
                if (!ValidationHelper.IsNullOrEmpty(strWriteBack) && strWriteBack != "")
                {
                    new EcsServices(si).RebackImportedSiteOrders(EcsServices.WebSiteEnum.Taobao, strWriteBack);
                }
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        /// <summary>
        /// 京东下载测试
        /// </summary>
        [TestMethod()]
        public void SyncJingDongOrderToSoftTest()
        {
            List<OrderInfo> orders = new EcsServices(si).GetSiteOrders(EcsServices.WebSiteEnum.JingDong);
            if (orders != null && orders.Count > 0)
            {

                Raldalin.Business.SyncDo.Interface.IOrder order = Raldalin.Business.SyncDo.ECSyncFactory.GetOrder();
                string strWriteBack = order.ImportOrder(db, orders, si,"taobao_");
                if (!ValidationHelper.IsNullOrEmpty(strWriteBack) && strWriteBack != "")
                {
                    new EcsServices(si).RebackImportedSiteOrders(EcsServices.WebSiteEnum.Taobao, strWriteBack);
                }
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        /// <summary>
        /// 退货单测试
        /// </summary>
        [TestMethod()]
        public void SyncTuiHuoOrderToSoftTest()
        {
            List<OrderInfo> orders = new List<OrderInfo>();
            orders = new EcsServices(si).GetTuiHuodanOrders();
            if (orders != null && orders.Count > 0)
            {
                Raldalin.Business.SyncDo.Interface.IOrder order = Raldalin.Business.SyncDo.ECSyncFactory.GetOrder();
                // Return orders go through ImportTuiHuodanOrder, which takes no prefix, and their
                // write-back goes to RebackImportedTuiHuodan.
                string strWriteBack = order.ImportTuiHuodanOrder(db, orders, si);
                if (!ValidationHelper.IsNullOrEmpty(strWriteBack) && strWriteBack != "")
                {
                    new EcsServices(si).RebackImportedTuiHuodan(strWriteBack);
                }
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
    }
}
