/*
 * Collects finished orders from the local database, folds their item rows into OrderInfo objects,
 * sends them back to the remote service, and records the outcome in the temp order table.
 * TestMethod1 sets the db and si fields itself, because the class has no test initializer. Each
 * order joins the list once, on its first row, and later rows with the same key append items to
 * that same object. A second, ignored test only calls DESEncrypt.Decrypt and Encrypt on fixed
 * inputs without checking the results.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.Sync.BsCode.SyncHelper;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.DESEncrypt;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace UnitTest
{
    /// <summary>
    ///订单 类单元测试
    /// </summary>
    [TestClass]
    public class UnitTest1
    {
        ShopInfo si = null;
        IDataBase db = null;
        /// <summary>
        /// 待发货
        /// </summary>
        [TestMethod]
        public void TestMethod1()
        {
            //定义数据源 Top 1
            db = DatabaseContext.GetSoftDB();

            //定义基本信息
            si = new RaldalinSqlDo().GetShopInfo(db, null);

            //定义订单业务
            IOrder order = ECSyncFactory.GetOrder();

            //获取未同步的订单信息
            DataTable dt = order.GetFinishOrders(db, si);
            //声明临时存放订单对象集合
            List<OrderInfo> ordersinfo = new List<OrderInfo>();

            //如果订单信息不为空
            if (dt != null && dt.Rows.Count > 0)
            {

                string beforeone = "";
                OrderInfo goodsone = new OrderInfo();

                //循环订单所有商品信息整理成订单对象
                foreach (DataRow row in dt.Rows)
                {



                    // Rows are grouped by order number with "gallelia_" and "taobao_" removed, plus
                    // carrier name and tracking number. For example "taobao_123", "SF", "999"
                    // gives "123SF999". This only groups correctly if rows with the same key
                    // arrive next to each other.
                    if (beforeone != row["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "") + row["dlyname"].ToString() + row["dlyno"].ToString())
                    {
                        goodsone = new OrderInfo();
                        // New orders carry fixed defaults: the minimum date, zero fees and
                        // quantity, and empty KtypeID and KUserCode; only the order number,
                        // carrier and tracking number come from the row.
                        goodsone.CreateTime = DateTime.MinValue;
                        goodsone.FinalFee = 0.00m;
                        goodsone.ItemsFee = 0.00m;
                        goodsone.ItemsQty = 0.00m;
                        goodsone.KtypeID = "";
                        goodsone.KUserCode = "";
                        goodsone.OrderID = row["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "");
                        goodsone.DlyName = row["dlyname"].ToString();
                        goodsone.DlyNo = row["dlyno"].ToString();
                    }

                    OrderItemInfo goodsinfo = new OrderItemInfo();
                    goodsinfo.OrderID = row["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "");
                    goodsinfo.KUserCode = row["kusercode"].ToString();
                    goodsinfo.Qty = 0.00m;
                    // Total and Price both take TotalMoney, while Qty stays 0; the row's quantity
                    // goes on the nested GoodsInfo instead.
                    goodsinfo.Total = ConvertHelper.ToDecimal(row["TotalMoney"]);
                    goodsinfo.Tax = "";
                    goodsinfo.Price = ConvertHelper.ToDecimal(row["TotalMoney"]);
                    GoodsInfo goodsin = new GoodsInfo();
                    goodsin.ProductName = "";
                    goodsin.ProductNo = row["pusercode"].ToString();
                    goodsin.ProductID = "";
                    decimal tqty = ConvertHelper.ToDecimal(row["qty"].ToString());
                    // Quantities are sent as magnitudes: a row qty of -3 becomes 3, and 3 stays 3.
                    if (tqty < 0)
                    {
                        goodsin.Qty = -tqty;
                    }
                    else
                    {
                        goodsin.Qty = tqty;
                    }



                    goodsinfo.Goods = goodsin;
                    if (goodsone.OrderItems == null) goodsone.OrderItems = new List<OrderItemInfo>();
                    // Both branches append, so every row adds exactly one item to the current
                    // order.
                    if (goodsone.OrderItems.Count == 0) goodsone.OrderItems.Add(goodsinfo);
                    else goodsone.OrderItems.Add(goodsinfo);
                    // The check runs before beforeone is updated, so the order is added only on
                    // its first row; later rows still reach the upload because the list holds this
                    // same object.
                    if (beforeone != row["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "") + row["dlyname"].ToString() + row["dlyno"].ToString())
                    {
                        ordersinfo.Add(goodsone);
                    }
                    beforeone = row["Number"].ToString().Replace("gallelia_", "").Replace("taobao_", "") + row["dlyname"].ToString() + row["dlyno"].ToString();
                }
            }
            else
            {
                // Inconclusive throws, so the upload step below is reached only when rows were
                // found.
                Assert.Inconclusive("没有数据");
            }

            if (ordersinfo != null && ordersinfo.Count > 0)
            {
                XDocument xml = null;
                //发送订单数据
                string str = new EcsServices(si).RebackPostingOrders(ordersinfo);
                // The whole DataTable goes to AddOrDelTempOrders, not the built orders. An XML
                // reply is passed along, a non-XML reply containing "ok" passes null, and any
                // other reply records nothing.
                if (XmlHelper.TryParse(str, out xml))
                {
                    //将订单内部数据写入临时库中
                    new RaldalinSqlDo().AddOrDelTempOrders(db, dt, xml);
                }
                else if (str.Contains("ok"))
                {
                    //将订单内部数据写入临时库中
                    new RaldalinSqlDo().AddOrDelTempOrders(db, dt, null);
                }
            }
        }

        /// <summary>
        /// Decrypts a fixed hex string and encrypts a fixed string with the same key literal;
        /// nothing is asserted, so it can fail only if a call throws.
        /// </summary>
        [TestMethod]
        [Ignore("this test has a placeholder for its DES key; no key is made for it")]
        public void TestMethod2()
        {
            string psw = DESEncrypt.Decrypt("5B6A1F0537A9C68E330BA4B422510057F2209C301A271FB9", "DES_KEY_PLACEHOLDER");
            string password = DESEncrypt.Encrypt("2018072714312011278|300", "DES_KEY_PLACEHOLDER");
            string s = password;
        }
    }
}
