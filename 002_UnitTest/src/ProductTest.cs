/*
 * Tests that read pending product changes through the IProduct from ECSyncFactory, upload them
 * with an EcsServices built from the shop's ShopInfo, and record the outcome locally. Product and
 * price uploads return a response string that must be free of error markers before RaldalinSqlDo
 * records it. Price track, promotion price and deletion uploads are recorded through
 * SyncUploadProductsHelper. Each test is inconclusive when nothing is pending.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Raldalin.Business.Sync;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.Sync.BsCode.SyncHelper;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
namespace UnitTest
{
    /// <summary>
    /// 产品测试
    /// </summary>
    [TestClass]
    public class ProductTest
    {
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
        /// 产品资料增加修改上传
        /// </summary>
        [TestMethod()]
        public void UploadProductTest()
        {
            Raldalin.Business.SyncDo.Interface.IProduct product = Raldalin.Business.SyncDo.ECSyncFactory.GetProduct();
            List<ProductInfo> list = new List<ProductInfo>();
            list = product.Sync_Products(db, si);
            if (list != null && list.Count > 0)
            {
                string strWriteBack = "";
                #region 备份参数
                // olist holds a ShallowCopy of each product taken before the upload, and it is
                // what the recording step receives. Top-level fields the upload call sets on the
                // objects in list therefore do not reach that step.
                List<ProductInfo> olist = new List<ProductInfo>();
                foreach (ProductInfo _info in list)
                {
                    olist.Add(_info.ShallowCopy());
                }
                #endregion

                // The Version setting must exist, or the indexer returns null and ToString throws;
                // a value containing "FZ_" selects FZUploadProducts, any other UploadProductInfo.
                if (ConfigurationManager.AppSettings["Version"].ToString().Contains("FZ_"))
                {
                    strWriteBack = new EcsServices(si).FZUploadProducts(list);
                }
                else
                {
                    strWriteBack = new EcsServices(si).UploadProductInfo(list);
                }
                // "ErrorCode" anywhere in the response fails the test with the response as
                // message, and the failing assert also skips the recording step.
                Assert.IsTrue(strWriteBack.IndexOf("ErrorCode") == -1, strWriteBack);
                new RaldalinSqlDo().SyncUploadProductsHelperInsertChanged(db, olist, strWriteBack, si);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        /// <summary>
        /// 产品价格上传
        /// </summary>
        [TestMethod()]
        public void UploadProductPriceTest()
        {
            Raldalin.Business.SyncDo.Interface.IProduct product = Raldalin.Business.SyncDo.ECSyncFactory.GetProduct();
            List<ProductInfo> list = new List<ProductInfo>();
            list = product.Sync_Price(db, si);
            if (list != null && list.Count > 0)
            {
                #region 参数备份
                List<ProductInfo> olist = new List<ProductInfo>();
                foreach (ProductInfo _info in list)
                {
                    olist.Add(_info.ShallowCopy());
                }
                #endregion
                //上传产品价格
                string strWriteBack = new EcsServices(si).UploadProductPrice(list);
                Assert.IsTrue(strWriteBack.IndexOf("ErrorCode") == -1, strWriteBack);
                // A status of 2 anywhere also fails the test, even if other products succeeded.
                Assert.IsTrue(strWriteBack.IndexOf("<Status>2</Status>") == -1, strWriteBack);

                new RaldalinSqlDo().SyncPriceHelperInsertChanged(db, olist, strWriteBack, si);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        /// <summary>
        /// 价格调整单
        /// </summary>
        [TestMethod()]
        public void UploadProductPriceTrackTest()
        {
            List<PriceTrack> list = new List<PriceTrack>();
            Raldalin.Business.SyncDo.Interface.IProduct product = Raldalin.Business.SyncDo.ECSyncFactory.GetProduct();
            list = product.Sync_PriceTrack(db, si);
            if (list != null && list.Count > 0)
            {
                // The helper receives both the list sent and the list UpLoadPriceTrack returns.
                List<PriceTrack> olist = new EcsServices(si).UpLoadPriceTrack(list);
                new SyncUploadProductsHelper().SyncPriceTrackHelperInsertChanged(db, list, olist);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        /// <summary>
        /// 产品同步上传-促销
        /// </summary>
        [TestMethod()]
        public void UploadProductSalePriceTest()
        {
            List<CXPrice> list = new List<CXPrice>();
            Raldalin.Business.SyncDo.Interface.IProduct product = Raldalin.Business.SyncDo.ECSyncFactory.GetProduct();
            list = product.Sync_CXPrice(db, si);
            if (list != null && list.Count > 0)
            {
                List<CXPrice> olist = new EcsServices(si).UpLoadCXPrice(list);
                new SyncUploadProductsHelper().SyncCXPriceHelperInsertChanged(db, list, olist);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        /// <summary>
        /// 产品同步上传-删除价格调整单
        /// </summary>
        [TestMethod()]
        public void UploadDeletedPriceStrackTest()
        {
            List<PriceTrack> list = new List<PriceTrack>();
            Raldalin.Business.SyncDo.Interface.IProduct product = Raldalin.Business.SyncDo.ECSyncFactory.GetProduct();
            list = product.Sync_DelPriceTrack(db, si);
            if (list != null && list.Count > 0)
            {
                List<PriceTrack> olist = new EcsServices(si).DeletePriceTrack(list);
                // Only the list returned by DeletePriceTrack reaches the delete helper.
                new SyncUploadProductsHelper().SyncPriceTrackHelperDeleteChanged(db, olist);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        /// <summary>
        /// 同步上传下架
        /// </summary>
        [TestMethod()]
        public void UploadSoldOutProductsTest()
        {
            List<ProductInfo> list = new List<ProductInfo>();
            Raldalin.Business.SyncDo.Interface.IProduct product = Raldalin.Business.SyncDo.ECSyncFactory.GetProduct();
            list = product.Sync_DelProducts(db, si);
            if (list != null && list.Count > 0)
            {
                string strWriteBack = new EcsServices(si).DeleteProducts(list);
                Assert.IsTrue(strWriteBack.IndexOf("ErrorCode") == -1, strWriteBack);
                Assert.IsTrue(strWriteBack.IndexOf("<Status>2</Status>") == -1, strWriteBack);
                // Runs only after both error checks pass, and gets the sent list with the raw
                // response.
                new SyncUploadProductsHelper().SyncDeledProductsHelperDeleteChanged(db, list, strWriteBack);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        [TestMethod()]
        public void text()
        {
            string mm = "四川省成都市高薪区让我去恶趣味请问全文村";
            // Takes prefixes of decreasing length: i starts at Length + 1, so the first Substring
            // is the whole string, and the last pass, with i at 2, takes one character. For this
            // 20-character string that is 20 substrings.
            for (int i = mm.Length + 1; i > 1; i--)
            {
                string str1 = mm.Substring(0, i - 1);
            }
        }
        [TestMethod()]
        public void text1()
        {
            // Calls TimeCallBack directly, once, with a null argument on a new
            // SyncUploadPriceTrack.
            new Raldalin.Business.Sync.BsCode.SyncHelper.SyncUploadPriceTrack().TimeCallBack(null);
        }
    }

}
