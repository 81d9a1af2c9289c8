/*
 * Runs the sync service and each sync job once against the database from
 * DatabaseContext.GetSoftDB, with a Stand fixture for the shop side. A typical test seeds rows
 * with Exec or puts shop input in place with Place. It then fires one helper's TimeCallBack(null)
 * directly and checks database rows through Scalar and the shop calls recorded by Calls. Wait
 * polls for results that another process or thread produces. The service test starts the service
 * under mono-service and drives it with Unix signals. The settings tests edit Web.config under
 * Stand.WebRoot and restore its bytes afterwards.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Raldalin.Business.Sync;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.Sync.BsCode.SyncHelper;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Models.Model.Orders;
using SyncDBtool;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
namespace UnitTest
{
    /// <summary>
    /// 每个任务一个测试：服务、各同步任务（输入放在网店替身 App_Data，结果看数据库和网店日志）、设置工具
    /// </summary>
    [TestClass]
    public class JobTests
    {
        /// <summary>
        /// Format template where {0} is the order id and {1} the RID: one line of 2 items at 55,
        /// totalling 110, for ProductNo P001. It has no other braces; a literal brace would make
        /// string.Format throw. Tests build the failing trade by appending "X" to the id and
        /// replacing the exact text "&lt;ProductNo&gt;P001&lt;". That leaves it identical except
        /// for the id and the product number.
        /// </summary>
        const string Trade = "<Trade><OrderID>{0}</OrderID><RID>{1}</RID><AddAddr>广州</AddAddr><AddMobile>13800000009</AddMobile><AddName>测试</AddName>"
            + "<AddTel/><Buyermemo/><Createtime>2024-05-01 10:00:00</Createtime><FinalFee>110</FinalFee><ItemsFee>110</ItemsFee><ItemsQty>2</ItemsQty>"
            + "<UserCode>KH002</UserCode><IsType>1</IsType><TradeStatus>1</TradeStatus><DlyFee>0</DlyFee><DlyName/><Employee/><TravelNo/><KUserCode/>"
            + "<OrderType>order</OrderType><PayName/><Orders><Order><Price>55</Price><Qty>2</Qty><Total>110</Total><GoodsID>1</GoodsID>"
            + "<ProductName>T恤</ProductName><ProductNo>P001</ProductNo><Props/><ProductID>1</ProductID></Order></Orders></Trade>";

        /// <summary>
        /// 本测试自己的进销存商品 UTP099（类别 00001 下）及其价格、单位、库存
        /// </summary>
        const string OwnProduct = @"INSERT INTO ptype (typeid, parid, usercode, fullname, name, soncount, deleted, unit1, standard) VALUES ('0000100099', '00001', 'UTP099', N'测试商品', N'测试商品', 0, 0, N'件', '')
INSERT INTO ptype_price (ptypeid, retailprice, topsaleprice, prebuyprice1, presaleprice1) VALUES ('0000100099', 10, 12, 5, 9)
INSERT INTO ptype_units_ext (ptypeid, unitsid, rate, isdefaultunit) VALUES ('0000100099', 1, 1, 1)
INSERT INTO goodsstocks (ptypeid, ktypeid, qty) VALUES ('0000100099', '00001', 7)";

        /// <summary>
        /// Asserts that ExecSQL reported success, using the SQL itself as the failure message so a
        /// broken batch shows which statements it held.
        /// </summary>
        static void Exec(string sql)
        {
            Assert.IsTrue(DatabaseContext.GetSoftDB().ExecSQL(sql), sql);
        }

        static string Scalar(string sql, string code)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            db.AddInParam("code", code);
            return db.GetString(sql);
        }

        /// <summary>
        /// Reads shop info from the database and builds the service client; tests use it to ask the
        /// shop what it still returns after write-back.
        /// </summary>
        static EcsServices Shop()
        {
            return new EcsServices(new RaldalinSqlDo().GetShopInfo(DatabaseContext.GetSoftDB()));
        }

        /// <summary>
        /// Checks done up to 150 times, 100 ms apart, so about 15 seconds in all, then checks once
        /// more so the result reflects the state after the last sleep. On timeout it returns false
        /// rather than throwing. If done is already true it is still called twice, so it must have
        /// no side effects.
        /// </summary>
        static bool Wait(Func<bool> done)
        {
            for (int i = 0; i < 150 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        /// <summary>
        /// Runs the system kill command with the signal name and waits for kill to finish; this
        /// needs a Unix kill on the PATH.
        /// </summary>
        static void Signal(int pid, string signal)
        {
            Process.Start("kill", "-" + signal + " " + pid).WaitForExit();
        }

        /// <summary>
        /// 服务：启动（脚本、各任务开始）、暂停、继续（任务重新计时执行）、停止
        /// </summary>
        [TestMethod]
        public void ServiceStartPauseContinueStop()
        {
            string upgradeLog = Path.Combine(Stand.WebRoot, "Log", "RaldalinUpgrade.log");
            // Counts lines in the upgrade log, or 0 if there is none; a rise in the count shows a
            // job ran, since UpgradeJob shows that one upgrade run adds lines.
            Func<int> upgrades = () => File.Exists(upgradeLog) ? File.ReadAllLines(upgradeLog).Length : 0;
            using (Stand s = new Stand())
            {
                // Baseline is taken after the Stand exists and before the service starts, so only
                // lines from this run count.
                int started = upgrades();
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                // Uses a fresh lock file path per run, deleted in finally, so a lock left by
                // another run is not reused.
                string lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
                // --no-daemon keeps mono-service in the foreground, so p.Id is the process that
                // receives the signals and that WaitForExit watches.
                Process p = Process.Start(new ProcessStartInfo("mono-service",
                    "--no-daemon -l:" + lockFile + " -d:" + bin + " " + Path.Combine(bin, "Raldalin.Services.Windows.exe")) { UseShellExecute = false });
                try
                {
                    // Start is proven two ways: the upgrade log grows and the shop has recorded a
                    // GetOrders call.
                    Assert.IsTrue(Wait(() => upgrades() > started && s.Calls("GetOrders") != ""), "启动后任务没有执行");
                    // USR1 pauses the service; the one-second sleep lets a run already in progress
                    // write its line before the paused baseline is read.
                    Signal(p.Id, "USR1");
                    Thread.Sleep(1000);
                    int paused = upgrades();
                    Assert.IsFalse(p.HasExited, "暂停后服务退出了");
                    // USR2 continues the service; new log lines after the paused baseline show the
                    // jobs are timed and run again.
                    Signal(p.Id, "USR2");
                    Assert.IsTrue(Wait(() => upgrades() > paused), "继续后任务没有执行");
                    Signal(p.Id, "TERM");
                    // TERM must end the process within 15 seconds.
                    Assert.IsTrue(p.WaitForExit(15000), "停止后服务没有退出");
                }
                finally
                {
                    // Kills the service if an assertion failed first, so no process outlives the
                    // test, then removes the lock file.
                    if (!p.HasExited) { p.Kill(); p.WaitForExit(); }
                    File.Delete(lockFile);
                }
            }
        }

        /// <summary>
        /// 检查升级：启动升级程序 RaldalinUpgrade.exe -update
        /// </summary>
        [TestMethod]
        public void UpgradeJob()
        {
            string log = Path.Combine(Stand.WebRoot, "Log", "RaldalinUpgrade.log");
            // Counts existing lines so that only a line written by this call satisfies the wait.
            int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            new UpgradeHelper().TimeCallBack(null);
            Assert.IsTrue(Wait(() => File.Exists(log) && File.ReadAllLines(log).Length > before), "升级程序没有启动");
            // The last log line must end with the -update argument the job passes to the upgrade
            // program.
            StringAssert.EndsWith(File.ReadAllLines(log).Last(), "-update");
        }

        /// <summary>
        /// 下载订单：网店订单导入进销存（订单），并回写网店；已下载订单列表列出它，过账后未回写订单列表列出它；商品不存在的订单记入导入失败的订单
        /// </summary>
        [TestMethod]
        public void OrderDownloadJob()
        {
            // Tick-based id makes every run's orders new, so counts of 1 are not thrown off by
            // rows from earlier runs.
            string id = "UT" + DateTime.Now.Ticks;
            using (Stand s = new Stand())
            {
                // Sets softordertype to '1' on every EcShops row; the OrderIndex checks below
                // depend on that import path.
                Exec("UPDATE EcShops SET softordertype='1'");
                // Places one importable trade and one with the unknown product NOPE under id+"X".
                s.Place("Orders", "<Trades>" + string.Format(Trade, id, 1) + string.Format(Trade, id + "X", 1).Replace("<ProductNo>P001<", "<ProductNo>NOPE<") + "</Trades>");
                new SyncOrderHelper().TimeCallBack(null);
                // The imported bill code is "gallelia_" followed by the shop order id.
                Assert.AreEqual("1", Scalar("select count(1) from OrderIndex where billcode=@code", "gallelia_" + id), "订单没有导入进销存");
                StringAssert.Contains(Scalar("select description from EcShopSyncNotSucOrder where orderid=@code", id + "X"), "NOPE", "商品不存在的订单没有记入导入失败的订单");
                StringAssert.Contains(s.Calls("Update_Suc_Orders"), id);
                // Single throws unless exactly one order is left, so this proves the good order
                // was written back and the failed one was not.
                Assert.AreEqual(id + "X", Shop().GetOrders().Single().OrderID, "回写过的订单网店又给了");
                int rows, pages;
                var order = ECSyncFactory.GetOrder();
                // The ?. turns a null result into a failed AreEqual; an empty table still throws
                // at Rows[0].
                Assert.AreEqual("gallelia_" + id, order.GetDownloadOrders(DatabaseContext.GetSoftDB(), id, 1, out rows, out pages)?.Rows[0][0], "已下载订单列表没有它");
                // Simulates posting: it gives the order bill orderid "P"+id, adds a checked
                // billindex row coded "XS-"+id, and adds a salebill row with the same orderid,
                // which links the sale to the order.
                Exec("UPDATE orderbill SET orderid='P" + id + "' WHERE billnumberid IN (SELECT billnumberid FROM OrderIndex WHERE billcode='gallelia_" + id + "')"
                    + "\nINSERT INTO billindex (billcode, billtype, ifcheck, draft, posttime) VALUES ('XS-" + id + "', 11, 't', 0, GETDATE())"
                    + "\nINSERT INTO salebill (billnumberid, orderid) SELECT billnumberid, 'P" + id + "' FROM billindex WHERE billcode='XS-" + id + "'");
                // The posted sale is looked up by its "XS-" bill code.
                Assert.IsNotNull(order.GetOrderNoReturn(DatabaseContext.GetSoftDB(), "XS-" + id, 1, out rows, out pages), "过账后的订单不在未回写订单列表");
            }
        }

        /// <summary>
        /// 下载退货单：网店退货申请导入进销存，并回写网店；商品不存在而回滚的退货单不回写
        /// </summary>
        [TestMethod]
        public void ReturnOrderDownloadJob()
        {
            string id = "UT" + DateTime.Now.Ticks;
            using (Stand s = new Stand())
            {
                // RID is taken from ticks separately; the failing trade gets rid+"9" so the two
                // returns have different RIDs.
                string rid = DateTime.Now.Ticks.ToString();
                s.Place("Returns", "<Trades>" + string.Format(Trade, id, rid) + string.Format(Trade, id + "X", rid + "9").Replace("<ProductNo>P001<", "<ProductNo>NOPE<") + "</Trades>");
                new SyncTuiHuodanHelper().TimeCallBack(null);
                // Return bill codes are "galleliaTH_", then the order id, "_" and the RID.
                Assert.AreEqual("1", Scalar("select count(1) from BillIndex where billcode=@code", "galleliaTH_" + id + "_" + rid), "退货单没有导入进销存");
                // 两件的退货行：M 单价是单价，不是金额
                Assert.AreEqual("1", Scalar("select count(1) from salebackbill s join BillIndex b on s.billnumberid=b.billnumberid where b.billcode=@code"
                    + " and s.qty=2 and s.msaleprice=s.saleprice and s.mdiscountprice=s.saleprice and s.mtaxprice=s.taxprice", "galleliaTH_" + id + "_" + rid), "退货单的 M 单价存成了金额");
                // Write-back is checked by RID, not by order id.
                StringAssert.Contains(s.Calls("Update_Suc_ImportTuiHuodan"), rid);
                // Only the rolled-back return is still offered by the shop; a null list fails
                // through the ?. and Single.
                Assert.AreEqual(id + "X", Shop().GetTuiHuodanOrders()?.Single().OrderID, "退货单没有回写，或回滚的退货单回写了");
            }
        }

        /// <summary>
        /// 上传商品：进销存商品资料和价格上传到网店
        /// </summary>
        [TestMethod]
        public void ProductUploadJob()
        {
            using (Stand s = new Stand())
            {
                // Seeds UTP099 with retail 10, top sale 12, buy 5, sale 9 and stock 7.
                Exec(OwnProduct);
                new SyncUploadProductsHelper().TimeCallBack(null);
                StringAssert.Contains(s.Calls("UploadProductInfo"), "UTP099");
                Assert.AreEqual("1", Scalar("select count(1) from EcShopSyncUpLoadProducts where PtypeID=@code", "0000100099"), "网店确认的商品没有记录");
                // 手动上传（PersonHandUpLoadProducts、ProductNotSuc）：网店配置没选的价格（MemberPrice）记为 NULL
                IDataBase db = DatabaseContext.GetSoftDB();
                // Takes the first row of GetEcShopForDLL as the shop; this throws if no shop is
                // configured.
                var shop = new RaldalinSqlDo().GetShopInfo(db, new RaldalinSqlDo().GetEcShopForDLL(db).Rows[0]["shopid"].ToString());
                // The product ids go in as a quoted SQL literal list, here a single id.
                var list = ECSyncFactory.GetProduct().GetSyncSoftProductsHand(db, shop, "'0000100099'");
                // The shop's answer to the upload is passed straight to the write-back that
                // records changed products.
                new RaldalinSqlDo().SyncUploadProductsHelperInsertChanged(db, list, new EcsServices(shop).UploadProductInfo(list), null);
                // Price 10, MktPrice 12 and CostPrice 5 match retailprice, topsaleprice and
                // prebuyprice1 seeded in OwnProduct.
                Assert.AreEqual("1", Scalar("select count(1) from EcShopSyncUpLoadProducts where PtypeID=@code and Price=10 and MktPrice=12 and CostPrice=5 and MemberPrice is null", "0000100099"), "手动上传的价格不对：网店配置没选的价格应为 NULL");
            }
        }

        /// <summary>
        /// 上传供应商和职员
        /// </summary>
        [TestMethod]
        public void SupplierEmployeeUploadJob()
        {
            using (Stand s = new Stand())
            {
                // Seeds one supplier under parent 00002 and one employee under 00001, both leaves
                // with soncount 0.
                Exec(@"INSERT INTO btype (typeid, parid, usercode, fullname, soncount, deleted, price) VALUES ('0000200099', '00002', 'UTS099', N'测试供应商', 0, 0, 0)
INSERT INTO employee (typeid, parid, usercode, fullname, soncount, deleted) VALUES ('0000100099', '00001', 'UTE099', N'测试职员', 0, 0)");
                // One run of the supply job uploads both suppliers and employees.
                new SyncSupplyHelper().TimeCallBack(null);
                StringAssert.Contains(s.Calls("UpLoadUser"), "UTS099");
                StringAssert.Contains(s.Calls("UpLoadEmployee"), "UTE099");
                Assert.AreEqual("1", Scalar("select count(1) from EcShopSupply where CardID=@code", "0000200099"), "网店确认的供应商没有记录");
                Assert.AreEqual("1", Scalar("select count(1) from EcShopEmployee where CardID=@code", "0000100099"), "网店确认的职员没有记录");
            }
        }

        /// <summary>
        /// 上传供应商回写：已有的供应商记录更新为供应商自己的编号
        /// </summary>
        [TestMethod]
        public void SupplierWriteBackUpdatesUserCode()
        {
            using (new Stand())
            {
                // The existing row carries the old code UTS097; the sent list carries UTS098 for
                // the same CardID.
                Exec("INSERT INTO EcShopSupply (CardID, UserCode, UserName, stypeid) VALUES ('0000200098', 'UTS097', N'测试供应商', '00001')");
                var supplier = new List<UserInfo> { new UserInfo { UserID = "0000200098", UserCode = "UTS098", UserName = "测试供应商" } };
                // The reply marks that BtypeID with Status 1, which is what triggers the update.
                new SyncSupplyHelper().SyncSupplyHelperInsertChanged(DatabaseContext.GetSoftDB(), supplier, XDocument.Parse("<Users><User><BtypeID>0000200098</BtypeID><Status>1</Status></User></Users>"));
                Assert.AreEqual("UTS098", Scalar("select UserCode from EcShopSupply where CardID=@code", "0000200098"));
            }
        }

        /// <summary>
        /// 上传库存
        /// </summary>
        [TestMethod]
        public void StockUploadJob()
        {
            using (Stand s = new Stand())
            {
                // Adds a warehouse on top of the seeded product and stock.
                Exec(OwnProduct + "\nINSERT INTO stock (typeid, parid, usercode, fullname, soncount, deleted, stypeid) VALUES ('00099', '00000', 'UTK099', N'测试仓库', 0, 0, '00001')");
                // The product job runs first, before the stock job uploads warehouses and
                // quantities; UpdateQty is expected to name UTP099.
                new SyncUploadProductsHelper().TimeCallBack(null);
                new SyncStockHelper().TimeCallBack(null);
                StringAssert.Contains(s.Calls("UpLoadStock"), "UTK099");
                StringAssert.Contains(s.Calls("UpdateQty"), "UTP099");
                Assert.AreEqual("1", Scalar("select count(1) from EcShopStock where KtypeID=@code", "00099"), "网店确认的仓库没有记录");
            }
        }

        /// <summary>
        /// 上传会员和客户：网店不给授权（dealerLimit），到此为止，不上传
        /// </summary>
        [TestMethod]
        public void UserUploadJobStopsAtLicence()
        {
            using (Stand s = new Stand())
            {
                // With no licence from the shop, the job must ask GetUserCount and then stop.
                new SyncUserHelper().TimeCallBack(null);
                Assert.AreNotEqual("", s.Calls("GetUserCount"), "没有向网店取授权");
                Assert.AreEqual("", s.Calls("UpLoadUser"), "没有授权却上传了会员或客户");
            }
        }

        /// <summary>
        /// 上传会员回写：没成功的 ID 里含有较短的成功 ID 时，成功的会员照样记下
        /// </summary>
        [TestMethod]
        public void UserWriteBackMatchesWholeIds()
        {
            using (new Stand())
            {
                // "00098" succeeds while the failed-id string "0009800001" starts with it, so a
                // substring match would wrongly treat "00098" as failed.
                var users = new List<UserInfo> { new UserInfo { UserID = "00098", UserCode = "UTU098" }, new UserInfo { UserID = "0009800001", UserCode = "UTU099" } };
                new SyncUserHelper().SyncUserHelperInsertChanged(DatabaseContext.GetSoftDB(), users, "0009800001");
                Assert.AreEqual("1", Scalar("select count(1) from EcShopUser where CardID=@code", "00098"), "上传成功的会员没有记录");
            }
        }

        /// <summary>
        /// 预收款回写：网店对已存的单的回复只改这张单，不改同一客户的别的单
        /// </summary>
        [TestMethod]
        public void PrestoreWriteBackUpdatesOnlyItsBill()
        {
            using (new Stand())
            {
                // Two bills for the same customer, both stored as successful.
                Exec("INSERT INTO EcShopUserBalanceMoney (Btype, BalanceNumber, IsSuccess, FailureReasons) VALUES ('0000100002', 'UTA', 1, '')\n"
                    + "INSERT INTO EcShopUserBalanceMoney (Btype, BalanceNumber, IsSuccess, FailureReasons) VALUES ('0000100002', 'UTB', 1, '')");
                // The reply names only bill UTA, with Status 0 and failure reason F.
                string reply = "<Result><UserPrestoreMoney><BillCode>UTA</BillCode><BtypeID>0000100002</BtypeID><Status>0</Status><FailureReasons>F</FailureReasons>"
                    + "<UserCode>KH002</UserCode><UserName>华南批发部</UserName><EcsPayID>1</EcsPayID></UserPrestoreMoney></Result>";
                Shop().ReBackUserPrestoreMoney(DatabaseContext.GetSoftDB(), new List<PrestoreMoney> { new PrestoreMoney { ID = "UTA" } }, reply);
                Assert.AreEqual("0", Scalar("select IsSuccess from EcShopUserBalanceMoney where BalanceNumber=@code", "UTA"), "这张单没有回写");
                Assert.AreEqual("1", Scalar("select IsSuccess from EcShopUserBalanceMoney where BalanceNumber=@code", "UTB"), "同一客户别的单被改了");
            }
        }

        /// <summary>
        /// 价格跟踪：上传后记入 EcShopPriceTrack
        /// </summary>
        [TestMethod]
        public void PriceTrackJob()
        {
            using (Stand s = new Stand())
            {
                Exec(OwnProduct + @"
INSERT INTO EcShopCustomer (CardID, UserCode, UserName) VALUES ('0000100002', 'KH002', N'华南批发部')
INSERT INTO pricetrack_sale (btypeid, ptypeid, stypeid, price, uid) VALUES ('0000100002', '0000100099', '00001', 9, 1)");
                new SyncUploadProductsHelper().TimeCallBack(null);
                new SyncUploadPriceTrack().TimeCallBack(null);
                // WaitCalls and Wait are used because the upload and its database record appear
                // after TimeCallBack returns.
                StringAssert.Contains(s.WaitCalls("UpLoadPriceTrack"), "UTP099");
                Assert.IsTrue(Wait(() => Scalar("select count(1) from EcShopPriceTrack where PtypeID=@code", "0000100099") == "1"), "价格跟踪没有记录");
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// 价格跟踪回写：网店没确认的（分支机构为空，存为 00001）从 EcShopPriceTrack 删掉
        /// </summary>
        [TestMethod]
        public void PriceTrackWriteBackDeletesUnconfirmed()
        {
            using (new Stand())
            {
                // The stored row has Stypeid 00001 while the sent item has an empty Stypeid;
                // write-back must still match and delete it.
                const string row = "INSERT INTO EcShopPriceTrack (BtypeID, PtypeID, Stypeid, UnitID, SalePrice) VALUES ('0000100002', '0000100099', '00001', '1', 9)";
                var sent = new List<PriceTrack> { new PriceTrack { BtypeID = "0000100002", PtypeID = "0000100099", Stypeid = "", UnitID = "1" } };
                // The same row is inserted before each helper, so each deletion is checked on its
                // own.
                Exec(row);
                new SyncUploadPriceTrack().SyncPriceTrackHelperInsertChanged(DatabaseContext.GetSoftDB(), sent, null);
                Assert.AreEqual("0", Scalar("select count(1) from EcShopPriceTrack where PtypeID=@code", "0000100099"), "价格跟踪任务没删掉");
                Exec(row);
                new SyncUploadProductsHelper().SyncPriceTrackHelperInsertChanged(DatabaseContext.GetSoftDB(), sent, null);
                Assert.AreEqual("0", Scalar("select count(1) from EcShopPriceTrack where PtypeID=@code", "0000100099"), "商品任务没删掉");
            }
        }

        /// <summary>
        /// 设置工具：保存的设置写入网站根目录的 Web.config，服务和网站读到的就是它
        /// </summary>
        [TestMethod]
        public void SettingsToolSavesWebConfig()
        {
            string file = Path.Combine(Stand.WebRoot, "Web.config");
            // Keeps the exact bytes of Web.config so finally can restore it even if an assertion
            // fails.
            byte[] saved = File.ReadAllBytes(file);
            string conn = Tools.GetConnectionString();
            try
            {
                Assert.AreEqual(WebConfigHelper.GetVersion(), Tools.GetAppSetting("Version"));
                Tools.SetAppSetting("ServerIP", "10.0.0.9");
                // Appends a timeout to the current connection string, then checks that the saved
                // string still connects.
                Tools.SetConnectionString(conn + ";Connect Timeout=900");
                Assert.AreEqual("10.0.0.9", WebConfigHelper.GetAppSetting("ServerIP"));
                Assert.IsTrue(DatabaseContext.GetSoftDB().CheckConnection(), "保存后的连接串连不上");
            }
            finally
            {
                File.WriteAllBytes(file, saved);
            }
        }

        /// <summary>
        /// 设置工具：打开时按已存的版本名称选出系列，系列里的每个版本都要选回它自己的系列
        /// </summary>
        [TestMethod]
        public void SettingsToolVersionListsSelectTheirSeries()
        {
            // For every series, each version name must map back to that series; mismatches are
            // collected as "key -> series" so the message lists all of them.
            var wrong = Tools.GetSoftVersionTypes().Keys
                .SelectMany(type => Tools.GetSoftNamesByType(type).Where(v => Tools.GetSoftTypeByVersionName(v.Value) != type).Select(v => v.Key + " -> " + Tools.GetSoftTypeByVersionName(v.Value)))
                .ToList();
            Assert.AreEqual(0, wrong.Count, string.Join(", ", wrong));
        }
    }
}
