/*
 * MSTest tests that push local records to the web shop service through EcsServices and write the
 * outcome back to the local database, covering members, customers, deletions, stype data, prepaid
 * money, integral and business scope. Before each test, InitSource opens the database and loads
 * the ShopInfo that every EcsServices instance is built from. Most tests follow the same steps:
 * read pending rows locally, send or fetch them through EcsServices, then pass the service's reply
 * to a helper that updates local state. They use live data, so most of them end as Inconclusive
 * when there is nothing to process.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.Sync.BsCode.SyncHelper;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Models.Model.Orders;
using Raldalin.Models.Model.Software;
using System.Collections.Generic;
using System.Xml.Linq;
namespace UnitTest
{
    /// <summary>
    /// The tests share no state apart from the two fields below, so they can run in any order. Each
    /// one changes real rows both locally and on the service.
    /// </summary>
    [TestClass]
    public class UserTest
    {
        /// <summary>
        /// Shop settings reloaded before every test. They supply AppKey, AppSecret and the
        /// downyushoukuandan flag, and every EcsServices instance is constructed from them.
        /// </summary>
        private ShopInfo si = null;
        /// <summary>
        /// Connection returned by DatabaseContext.GetSoftDB. All reads and write-backs in the tests
        /// go through it.
        /// </summary>
        private IDataBase db = null;
        [TestInitialize]
        public void InitSource()
        {
            // The database must be assigned first, because GetShopInfo reads the shop row through
            // it.
            this.db = DatabaseContext.GetSoftDB();
            this.si = new RaldalinSqlDo().GetShopInfo(this.db, null);
        }
        /// <summary>
        /// 会员信息上传
        /// </summary>
        [TestMethod]
        public void UpLoadUserTest()
        {
            List<UserInfo> userInfoList = new List<UserInfo>();
            var config = ECSyncFactory.GetConfig();
            XDocument upDoc = null;
            // Asks the service for the member count and for dealerLimit. If Status is anything
            // other than 1, the test ends without an assertion and counts as passed.
            UserCount count = new EcsServices(si).GetUserCount();
            if (count.Status == 1)
            {
                // DES-decrypts dealerLimit into text that the following lines split on '|'. Part 0
                // must equal the shop's AppKey and part 1 must be an integer.
                string strOrderNumForm = Raldalin.DESEncrypt.DESEncrypt.Decrypt(count.dealerLimit, "KEY_HERE");
                // If part 0 differs from AppKey, nothing is uploaded and the test passes silently.
                // If the decrypted text has no '|', the index 1 lookup below throws.
                if (strOrderNumForm.Split('|')[0] == si.AppKey)
                {

                    // For text such as "k|500" with AppKey "k", maxcan is 500. int.Parse throws a
                    // FormatException when part 1 is not numeric.
                    int maxcan = int.Parse(strOrderNumForm.Split('|')[1]);
                    // Stores maxcan through the service before any users are selected, so the
                    // stored limit changes even when the list later turns out to be empty.
                    new EcsServices(si).UpdateEcshopsUserCount(db, maxcan);
                    int existing=count.existingUser;
                    // Sync_Users gets the remaining allowance. With maxcan 500 and existingUser
                    // 120 it is called with 380. If existingUser is larger than maxcan, the
                    // argument is negative.
                    userInfoList = config.Sync_Users(db, si,maxcan-existing);
                    if (userInfoList != null && userInfoList.Count > 0)
                    {
                        // Unless downyushoukuandan is exactly "1", every user's UserMoney is
                        // zeroed before upload. This changes the in-memory objects that are later
                        // passed to the write-back helper.
                        if (si.downyushoukuandan != "1")
                        {
                            foreach (UserInfo userInfo in userInfoList)
                            {
                                userInfo.UserMoney = 0;
                            }
                        }
                        string xml = new EcsServices(si).UpLoadUser(userInfoList);
                        // The helper records per-user results only when the reply is non-empty and
                        // parses as XML. Otherwise upDoc stays null and the first assertion fails.
                        if (!string.IsNullOrEmpty(xml) && XmlHelper.TryParse(xml, out upDoc))
                        {
                            new SyncUserHelper().SyncUserHelperInsertChanged(db, userInfoList, upDoc);
                        }
                        Assert.IsTrue(upDoc != null);
                        // A reply counts as successful only if its XML text contains no
                        // "ErrorCode". The message passed to the assertion is the whole reply.
                        Assert.IsTrue(upDoc.ToString().IndexOf("ErrorCode") == -1, upDoc.ToString());
                    }
                    else
                    {
                        Assert.Inconclusive("没有数据");
                    }
                }
            }
        }

        /// <summary>
        /// Same licence check and upload flow as UpLoadUserTest, but for customers. The rows come
        /// from Sync_Customers and are written back with SyncCustomerHelperInsertChanged.
        /// </summary>
        [TestMethod]
        public void UpLoadCustoms()
        {
            List<UserInfo> userInfoList = new List<UserInfo>();
            XDocument upDoc = null;
            var config = ECSyncFactory.GetConfig();
            UserCount count = new EcsServices(si).GetUserCount();
            if (count.Status == 1)
            {
                string strOrderNumForm = Raldalin.DESEncrypt.DESEncrypt.Decrypt(count.dealerLimit, "KEY_HERE");
                if (strOrderNumForm.Split('|')[0] == si.AppKey)
                {

                    int maxcan = int.Parse(strOrderNumForm.Split('|')[1]);
                    new EcsServices(si).UpdateEcshopsUserCount(db, maxcan);
                    int existing = count.existingUser;
                    // The allowance is worked out as in the member test, for example 500 - 120 =
                    // 380 customers requested.
                    userInfoList = config.Sync_Customers(db, si, maxcan - existing);
                    if (userInfoList != null && userInfoList.Count > 0)
                    {
                        if (si.downyushoukuandan != "1")
                        {
                            foreach (UserInfo userInfo in userInfoList)
                            {
                                userInfo.UserMoney = 0;
                            }
                        }
                        string xml = new EcsServices(si).UpLoadUser(userInfoList);
                        if (!string.IsNullOrEmpty(xml) && XmlHelper.TryParse(xml, out upDoc))
                        {
                            new SyncUserHelper().SyncCustomerHelperInsertChanged(db, userInfoList, upDoc);
                        }
                        Assert.IsTrue(upDoc != null);
                        Assert.IsTrue(upDoc.ToString().IndexOf("ErrorCode") == -1, upDoc.ToString());
                    }
                    else
                    {
                        Assert.Inconclusive("没有数据");
                    }
                }
            }
        }

        [TestMethod]
        public void UpLoadCustoms1()
        {
            List<UserInfo> userInfoList = new List<UserInfo>();
            XDocument upDoc = null;
            var config = ECSyncFactory.GetConfig();
            // This variant skips GetUserCount and the dealerLimit check entirely. It asks
            // Sync_Customers for a fixed 100 rows.
            userInfoList = config.Sync_Customers(db, si,100);
            if (userInfoList != null && userInfoList.Count > 0)
            {
                if (si.downyushoukuandan != "1")
                {
                    foreach (UserInfo userInfo in userInfoList)
                    {
                        userInfo.UserMoney = 0;
                    }
                }
                string xml = new EcsServices(si).UpLoadUser(userInfoList);
                if (!string.IsNullOrEmpty(xml) && XmlHelper.TryParse(xml, out upDoc))
                {
                    new SyncUserHelper().SyncCustomerHelperInsertChanged(db, userInfoList, upDoc);
                }
                Assert.IsTrue(upDoc != null);
                Assert.IsTrue(upDoc.ToString().IndexOf("ErrorCode") == -1, upDoc.ToString());
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        [TestMethod]
        public void UpDateDeletedCustoms()
        {
            // The test runs only when the AppKey and the AppSecret both differ from the literals
            // shown. If either one matches, the test passes without asserting anything.
            if (si.AppKey != "APP_KEY_PLACEHOLDER" && si.AppSecret != "APP_SECRET_PLACEHOLDER")
            {
                List<UserInfo> customers = new List<UserInfo>();
                var config = ECSyncFactory.GetConfig();
                // Lists the customers flagged as deleted in the local software database.
                customers = config.GetAllSoftWareDeleteCustomers(db);
                if (customers != null && customers.Count > 0)
                {
                    // The local delete helper receives the list returned by the service, not the
                    // input list. Because the assertion comes first, an empty reply fails the test
                    // before anything is changed locally.
                    List<UserInfo> ls = new EcsServices(si).DeleteCustoms(customers);
                    Assert.IsTrue(ls.Count > 0);
                    new SyncUserHelper().SyncCustomerHelperDelete(db, ls);
                }
                else
                {
                    Assert.Inconclusive("没有数据");
                }
            }
        }

        [TestMethod]
        public void UpDateDeletedUserTest()
        {
            List<UserInfo> customers = new List<UserInfo>();
            var config = ECSyncFactory.GetConfig();
            // Deleted members are handled the same way, through DeleteUsers and
            // SyncUserTestHelperDelete.
            customers = config.GetAllSoftWareDeleteUserTest(db);
            if (customers != null && customers.Count > 0)
            {
                List<UserInfo> ls = new EcsServices(si).DeleteUsers(customers);
                Assert.IsTrue(ls.Count > 0);
                new SyncUserHelper().SyncUserTestHelperDelete(db, ls);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        [TestMethod]
        public void UpLoadStype()
        {
            List<StypeInfo> styleInfoList = new List<StypeInfo>();
            var config = ECSyncFactory.GetConfig();
            styleInfoList = config.GetStypeInfoList(db);
            if (styleInfoList != null && styleInfoList.Count > 0)
            {
                // Uploads the stype list. The returned list, not the original one, is what gets
                // written back, and it must be non-null and non-empty.
                List<StypeInfo> styleInfoListTo = new EcsServices(si).UpLoadStype(styleInfoList);
                Assert.IsTrue(styleInfoListTo != null && styleInfoListTo.Count > 0);
                new SyncUserHelper().SyncStypeHelperInsertChanged(db, styleInfoListTo);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        [TestMethod]
        public void UpLoadStypePrice()
        {
            List<StypePrice> stypePriceList = new List<StypePrice>();
            var config = ECSyncFactory.GetConfig();
            // Runs the same upload and write-back for type IDs 1, 3 and 2, in that order. Each
            // block queries its own list independently.
            stypePriceList = config.GetStypePriceListByTypeID(db, 1);
            if (stypePriceList != null && stypePriceList.Count > 0)
            {
                List<StypePrice> stypePriceListTo = new EcsServices(si).UpLoadStypePrice(stypePriceList);
                Assert.IsTrue(stypePriceListTo != null && stypePriceListTo.Count > 0);
                new SyncUserHelper().SyncStypeHelperInsertChanged(db, stypePriceListTo);
            }
            stypePriceList = config.GetStypePriceListByTypeID(db, 3);
            if (stypePriceList != null && stypePriceList.Count > 0)
            {
                List<StypePrice> stypePriceListTo = new EcsServices(si).UpLoadStypePrice(stypePriceList);
                Assert.IsTrue(stypePriceListTo != null && stypePriceListTo.Count > 0);
                new SyncUserHelper().SyncStypeHelperInsertChanged(db, stypePriceListTo);
            }
            // The else branch belongs only to this type 2 block. The test is Inconclusive only
            // when the type 2 list is empty, whatever the outcome for types 1 and 3.
            stypePriceList = config.GetStypePriceListByTypeID(db, 2);
            if (stypePriceList != null && stypePriceList.Count > 0)
            {
                List<StypePrice> stypePriceListTo = new EcsServices(si).UpLoadStypePrice(stypePriceList);
                Assert.IsTrue(stypePriceListTo != null && stypePriceListTo.Count > 0);
                new SyncUserHelper().SyncStypeHelperInsertChanged(db, stypePriceListTo);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        [TestMethod]
        public void DownLoadChargeLog()
        {
            var userChargeLogList = new List<WebUserChargeLog>();
            // The download direction: prepaid-money logs are fetched from the service and imported
            // locally.
            userChargeLogList = new EcsServices(si).GetUserPrestoreMoney();
            if (userChargeLogList != null && userChargeLogList.Count > 0)
            {
                var order = ECSyncFactory.GetOrder();
                // The import returns an ids string, and WriteBackUserPrestoreMoney sends it back
                // to the service. No assertion is made, so the test passes unless one of the calls
                // throws.
                string ids = order.ImportWebUserPrestoreMoney(db, userChargeLogList, si);
                new EcsServices(si).WriteBackUserPrestoreMoney(ids);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        [TestMethod]
        public void UpLoadChargeLog()
        {
            var order = ECSyncFactory.GetOrder();
            List<PrestoreMoney> prestoreMonneyList = new List<PrestoreMoney>();
            // The upload direction: ERP prepaid-money rows for the shop are sent, and the ids
            // string returned by the service is passed to ReBackUserPrestoreMoney together with
            // the same list.
            prestoreMonneyList = order.GetERPPrestoreMoney(db, si);
            if (prestoreMonneyList != null && prestoreMonneyList.Count > 0)
            {
                string ids = new EcsServices(si).UpLoadUserPrestoreMoney(prestoreMonneyList);
                new EcsServices(si).ReBackUserPrestoreMoney(db, prestoreMonneyList, ids);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        #region 会员的充值记录
        /// <summary>
        /// 加载会员充值信息
        /// </summary>
        [TestMethod]
        public void DownLoadUserChargeLog()
        {
            var userChargeLogList = new List<WebUserChargeLog>();
            // Same download, import and write-back sequence as DownLoadChargeLog, but with the Vip
            // variants of the fetch and import calls. It still uses the same
            // WriteBackUserPrestoreMoney.
            userChargeLogList = new EcsServices(si).GetVipUserPrestoreMoney();
            if (userChargeLogList != null && userChargeLogList.Count > 0)
            {
                var order = ECSyncFactory.GetOrder();
                string ids = order.ImportWebVipUserPrestoreMoney(db, userChargeLogList, si);
                new EcsServices(si).WriteBackUserPrestoreMoney(ids);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        /// <summary>
        /// 分销商会员充值记录
        /// </summary>
        [TestMethod]
        public void UpLoadUserChargeLog()
        {
            var order = ECSyncFactory.GetOrder();
            List<PrestoreMoney> prestoreMonneyList = new List<PrestoreMoney>();
            // Vip counterpart of UpLoadChargeLog. It reads GetERPVipPrestoreMoney and writes back
            // through ReBackVipUserPrestoreMoney.
            prestoreMonneyList = order.GetERPVipPrestoreMoney(db, si);
            if (prestoreMonneyList != null && prestoreMonneyList.Count > 0)
            {
                string ids = new EcsServices(si).UpLoadVipUserPrestoreMoney(prestoreMonneyList);
                new EcsServices(si).ReBackVipUserPrestoreMoney(db, prestoreMonneyList, ids);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        /// <summary>
        /// 会员的积分
        /// </summary>
        [TestMethod]
        public void UpLoadUserIntegral()
        {
            var erp = ECSyncFactory.GetConfig();
            List<UserInfo> userList = new List<UserInfo>();
            // Reads users with integral to report. The ids returned by UpLoadUserIntegral are
            // written back with the same list, and nothing is asserted.
            userList = erp.GetUserIntegral(db);
            if (userList != null && userList.Count > 0)
            {
                string ids = new EcsServices(si).UpLoadUserIntegral(userList);
                new EcsServices(si).ReBackUserIntegral(db, userList, ids);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }
        #endregion



        #region 经营范围
        /// <summary>
        /// 上传经营范围
        /// </summary>
        [TestMethod]
        public void UpLoadBusinessScope()
        {
            var erp = ECSyncFactory.GetConfig();
            List<BusinessScopeInfo> userList = new List<BusinessScopeInfo>();
            // The business-scope tests all follow one pattern: local rows are uploaded, and the
            // ids string the service returns is handed to the matching ReBack call with the
            // original list.
            userList = erp.GetBusinessScope(db);
            if (userList != null && userList.Count > 0)
            {
                string ids = new EcsServices(si).UpLoadBusinessScope(userList);
                ///上传接收返回值
                new EcsServices(si).ReBackBusinessScope(db, userList, ids);
            }
            else
            {
                Assert.Inconclusive("没有数据");
               
            }
        }

        /// <summary>
        /// 会员上传经营范围
        /// </summary>
        [TestMethod]
        public void UpLoadCustomerBusinessScope()
        {
            var erp = ECSyncFactory.GetConfig();
            List<BusinessScopeRelation> userList = new List<BusinessScopeRelation>();
            // Customer-to-scope relations, read with GetCustomerBusinessScope.
            userList = erp.GetCustomerBusinessScope(db);
            if (userList != null && userList.Count > 0)
            {
                string ids = new EcsServices(si).UpLoadCustomerBusinessScope(userList);
                ///上传接收返回值
                new EcsServices(si).ReBackCustomerBusinessScope(db, userList, ids);
            }
            else
            {
                Assert.Inconclusive("没有数据");
                
            }
        }

        /// <summary>
        /// 商品上传经营范围
        /// </summary>
        [TestMethod]
        public void UpLoadProductBusinessScope()
        {
            var erp = ECSyncFactory.GetConfig();
            List<BusinessScopeRelation> userList = new List<BusinessScopeRelation>();
            // Product-to-scope relations go through the same upload and write-back pair, using the
            // Product variants.
            userList = erp.GetProductBusinessScope(db);
            if (userList != null && userList.Count > 0)
            {
                string ids = new EcsServices(si).UpLoadProductBusinessScope(userList);
                ///上传接收返回值
                new EcsServices(si).ReBackProductBusinessScope(db, userList, ids);
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }
        }

        /// <summary>
        /// 业务员上传与会员经营范围对应关系
        /// </summary>
        [TestMethod]
        public void UpLoadEmployeeBusinessScope()
        {
            var erp = ECSyncFactory.GetConfig();
            List<BusinessScopeRelation> userList = new List<BusinessScopeRelation>();
            // Employee-to-scope relations. Like the other scope tests, this one makes no assertion
            // when the upload succeeds.
            userList = erp.GetEmployeeBusinessScope(db);
            if (userList != null && userList.Count >0)
            {
                string ids = new EcsServices(si).UpLoadEmployeeBusinessScope(userList);
                ///上传接收返回值
                new EcsServices(si).ReBackEmployeeBusinessScope(db, userList, ids);
            }
            else
            {
                Assert.Inconclusive("没有数据");
                
            }
        }
        #endregion
    }
}
