/*
 * Unit tests that push supplier and employee records from the local database to the remote service
 * through EcsServices, then record the outcome through SyncSupplyHelper. InitSource runs before
 * each test and fills the shared db and si fields, which every test reads, so the tests depend on
 * it running first. The upload tests read pending rows from the ECSyncFactory config and send
 * them. They fail on an error reply, and write to the temp store only when the reply parses as
 * XML. The delete tests send removed records and pass only the ones the service returned to the
 * local delete step.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.Sync.BsCode.SyncHelper;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace UnitTest
{
    /// <summary>
    ///供应商 单元测试
    /// </summary>
    [TestClass]
    public class SupplyTest
    {
        /// <summary>
        /// Shop settings loaded in InitSource; they supply the downyushoukuandan flag, AppKey and
        /// AppSecret, and configure each EcsServices instance.
        /// </summary>
        ShopInfo si = null;
        IDataBase db = null;
        /// <summary>
        /// 初始化数据源
        /// </summary>
        [TestInitialize()]
        public void InitSource()
        {


            //定义数据源 Top 1
            db = DatabaseContext.GetSoftDB();

            //定义基本信息
            si = new RaldalinTableLogic().GetShopInfo(db, null);
        }
        /// <summary>
        /// 上传供应商
        /// </summary>
        [TestMethod]
        public void UpLoadSupplys()
        {
            //设置变量
            List<UserInfo> userInfo = new List<UserInfo>();
            var config = ECSyncFactory.GetConfig();
            //获取供应商
            userInfo = config.Sync_Supplys(db, si);
            //判断是否有数据需要上传
            if (userInfo != null && userInfo.Count > 0)
            {
                // When downyushoukuandan is exactly "1", each supplier's UserMoney is sent as
                // zero, so a supplier holding 150.00 is uploaded with 0.00; any other value leaves
                // the amounts unchanged.
                if (si.downyushoukuandan == "1")
                {
                    foreach (var item in userInfo)
                    {
                        item.UserMoney = 0.00m;
                    }
                }
                //发送供应商
                string str = new EcsServices(si).UpLoadUser(userInfo);
                // The whole reply is the failure message, so a response containing ErrorCode
                // anywhere fails the test and shows what the service returned.
                Assert.IsTrue(str.IndexOf("ErrorCode") == -1, str);
                //如果在返回中Status变量为0则不存储到临时表中（抛出异常）
                Assert.IsTrue(str.IndexOf("<Status>0</Status>") == -1, str);

                XDocument xml = null;
                // A reply that passes both checks but is not valid XML writes nothing to the temp
                // store, and the test still passes.
                if (XmlHelper.TryParse(str, out xml))
                {
                    //将供应商数据写入临时库中
                    new SyncSupplyHelper().SyncSupplyHelperInsertChanged(db, userInfo, xml);
                }
            }
            else
            {
                // Inconclusive throws, so a null or empty list marks the test inconclusive instead
                // of passing.
                Assert.Inconclusive("没有数据");
            }

        }
        /// <summary>
        /// 上传员工
        /// </summary>
        [TestMethod]
        public void UpLoadEmployee()
        {
            //设置变量
            List<EmployeeInfo> userInfo = new List<EmployeeInfo>();
            var config = ECSyncFactory.GetConfig();
            //获取员工
            userInfo = config.Sync_Employees(db);
            //判断是否有数据需要上传
            if (userInfo != null && userInfo.Count > 0)
            {
                //发送员工
                string str = new EcsServices(si).UpLoadEmployee(userInfo);
                Assert.IsTrue(str.IndexOf("ErrorCode") == -1, str);
                //如果在返回中Status变量为0则不存储到临时表中（抛出异常）
                Assert.IsTrue(str.IndexOf("<Status>0</Status>") == -1, str);

                // Unlike the supplier path, only the parsed reply is handed to the employee
                // helper, not the list that was sent.
                XDocument xml = null;
                if (XmlHelper.TryParse(str, out xml))
                {
                    //将员工数据写入临时库中
                    new SyncSupplyHelper().SyncEmployeeHelperInsertChanged(db, xml);
                }
            }
            else
            {
                Assert.Inconclusive("没有数据");
            }

        }
        /// <summary>
        /// 上传已删除的供应商
        /// </summary>
        [TestMethod]
        public void UpDateDeletedSupplys()
        {
            // Both AppKey and AppSecret must differ from these literals; if either one matches,
            // the body is skipped and the test passes without sending anything.
            if (si.AppKey != "APP_KEY_PLACEHOLDER" && si.AppSecret != "APP_SECRET_PLACEHOLDER")
            {
                //设置变量
                List<UserInfo> userInfo = new List<UserInfo>();
                var config = ECSyncFactory.GetConfig();
                userInfo = config.GetAllSoftWareDeleteSupplys(db);
                //判断是否有数据需要上传
                if (userInfo != null && userInfo.Count > 0)
                {
                    //发送供应商
                    List<UserInfo> userInfo_Success = new EcsServices(si).DeleteSupplys(userInfo);
                    // Only records that the service returned as deleted reach the local delete
                    // step; an empty result leaves the database untouched.
                    if (userInfo_Success.Count >= 1)
                    {
                        new SyncSupplyHelper().SyncSupplyHelperDelete(db, userInfo_Success);
                    }
                }
                else
                {
                    Assert.Inconclusive("没有数据");
                }

            }

        }


        /// <summary>
        /// 上传已删除的员工
        /// </summary>
        [TestMethod]
        public void UpDateDeletedEmployee()
        {
            if (si.AppKey != "APP_KEY_PLACEHOLDER" && si.AppSecret != "APP_SECRET_PLACEHOLDER")
            {
                //设置变量
                List<EmployeeInfo> userInfo = new List<EmployeeInfo>();
                var config = ECSyncFactory.GetConfig();
                userInfo = config.GetAllSoftWareDeleteEmployees(db);
                //判断是否有数据需要上传
                if (userInfo != null && userInfo.Count > 0)
                {
                    //发送员工
                    List<EmployeeInfo> userInfo_Success = new EcsServices(si).DeleteOper(userInfo);
                    if (userInfo_Success.Count > 0)
                    {
                        new SyncSupplyHelper().SyncEmployeeHelperDelete(db, userInfo_Success);
                    }
                }
                else
                {
                    Assert.Inconclusive("没有数据");
                }

            }

        }
    }
}
