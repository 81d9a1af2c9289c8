/*
 * Tests that upload local stock data to the web shop service and record the result through
 * SyncStockHelper. InitSource loads the database handle and ShopInfo before each test.
 * UploadStockTest sends KtypeInfo from IConfig.Sync_Stock, and UploadStockCountTest sends goods
 * counts from IProduct.Sync_Counts.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Collections.Generic;
using System.Xml.Linq;
namespace UnitTest
{
    /// <summary>
    /// 旗舰版库存数据同步测试
    /// </summary>
    [TestClass]
    public class StockTest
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
        /// 库存同步测试
        /// </summary>
        [TestMethod()]
        public void UploadStockTest()
        {
            List<KtypeInfo> list = new List<KtypeInfo>();
            Raldalin.Business.SyncDo.Interface.IConfig config = Raldalin.Business.SyncDo.ECSyncFactory.GetConfig();
            list = config.Sync_Stock(db);
            if (list != null && list.Count > 0)
            {
                string strWriteBack = new EcsServices(si).UpLoadStock(list);
                XDocument xmldoc = null;
                // XML goes to the XDocument overload. Text containing "ok" is split on '|' and its
                // second field passed on, so "ok|5" passes "5" and a bare "ok" passes an empty
                // string. Anything else records nothing.
                if (XmlHelper.TryParse(strWriteBack, out xmldoc))
                {
                    new Raldalin.Business.Sync.BsCode.SyncHelper.SyncStockHelper().SyncStockHelperInsertChanged(db, xmldoc, list);

                }
                else if (strWriteBack.Contains("ok"))
                {
                    var data = strWriteBack.Split('|');
                    if (data.Length > 1)
                    {
                        new Raldalin.Business.Sync.BsCode.SyncHelper.SyncStockHelper().SyncStockHelperInsertChanged(db, list, data[1]);
                    }
                    else
                    {
                        new Raldalin.Business.Sync.BsCode.SyncHelper.SyncStockHelper().SyncStockHelperInsertChanged(db, list, "");
                    }
                }
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        /// <summary>
        /// 批量库存上传
        /// </summary> 
        [TestMethod()]
        public void UploadStockCountTest()
        {
            List<GoodsInfo> list = new List<GoodsInfo>();
            Raldalin.Business.SyncDo.Interface.IProduct product = Raldalin.Business.SyncDo.ECSyncFactory.GetProduct();
            list = product.Sync_Counts(db, si);
            if (list != null && list.Count > 0)
            {
                // The raw response is passed on unchecked, so no assertion in this test looks at
                // it.
                string strWriteBack = new EcsServices(si).UploadStorageDetails(list);
                new Raldalin.Business.Sync.BsCode.SyncHelper.SyncStockHelper().SyncProductStockCountHelperInsertChanged(db, list, strWriteBack, si);

            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
    }

}
