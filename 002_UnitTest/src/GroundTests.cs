/*
 * Tests the pieces the sync tasks rely on: IDataBase parameters and rollback, both paging styles,
 * CommonDo request signing, the ECSyncFactory version map and licence gateway refusals. Each test
 * builds its own IDataBase through DataFactory, whose flag picks the paging style. The database
 * tests expect particular rows in sysdata and ptype. The last test needs CrmGateWay to reach its
 * server.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace UnitTest
{
    /// <summary>
    /// 任务所依靠的部分：数据层（参数、事务回滚、两种分页）、请求签名、版本映射、授权拒绝
    /// </summary>
    [TestClass]
    public class GroundTests
    {
        /// <summary>
        /// 参数只给下一条语句用，之后清空（语句出错时也清空）
        /// </summary>
        [TestMethod]
        public void ParametersBindToNextStatementOnly()
        {
            IDataBase db = DataFactory.CreateDataBase(false);
            db.IsWriteLog = false;
            db.AddInParam("name", "单元测试");
            // The first GetString uses up @name, so the second one runs with nothing bound and
            // cannot echo the text.
            Assert.AreEqual("单元测试", db.GetString("select @name"));
            Assert.AreNotEqual("单元测试", db.GetString("select @name"));
            db.AddInParam("name", "单元测试");
            // A failing statement returns false instead of throwing, and the next assertion shows
            // its parameter was cleared all the same.
            Assert.IsFalse(db.ExecSQL("select no_such_column from sysdata where subname=@name"));
            Assert.AreNotEqual("单元测试", db.GetString("select @name"));
        }

        /// <summary>
        /// 回滚后事务里写入的行不在了
        /// </summary>
        [TestMethod]
        public void RollbackUndoesTransaction()
        {
            IDataBase db = DataFactory.CreateDataBase(false);
            db.BeginTransaction();
            // Parameters clear after every statement, so each query here adds @name again before
            // it runs.
            db.AddInParam("name", "unittest_rollback");
            Assert.IsTrue(db.ExecSQL("insert into sysdata (subname, subvalue) values (@name, '1')"));
            db.AddInParam("name", "unittest_rollback");
            // The count sees the uncommitted insert because it runs inside the same transaction on
            // the same db object.
            Assert.AreEqual("1", db.GetString("select count(1) from sysdata where subname=@name"));
            db.RollbackTransaction();
            db.AddInParam("name", "unittest_rollback");
            Assert.AreEqual("0", db.GetString("select count(1) from sysdata where subname=@name"));
        }

        /// <summary>
        /// 分页：SQL Server 2000（TOP/NOT IN）和 ROW_NUMBER() 两种，带条件参数
        /// </summary>
        [DataTestMethod]
        [DataRow(true)]
        [DataRow(false)]
        public void PagingGivesTheRequestedPage(bool isSQLServer2000)
        {
            IDataBase db = DataFactory.CreateDataBase(isSQLServer2000);
            db.AddSelect("ptype", "typeid");
            db.AddWhere("parid", "00001");
            // One row per page with two matching rows gives 2 / 1 = 2 pages, and page 2 holds only
            // the second row. Both DataRow cases must return that same row.
            db.PageSize = 1;
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(2, out rowCount, out pageCount);
            Assert.AreEqual(2, rowCount);
            Assert.AreEqual(2, pageCount);
            Assert.AreEqual(1, dt.Rows.Count);
            Assert.AreEqual("0000100002", dt.Rows[0]["typeid"].ToString());
        }

        /// <summary>
        /// 签名：MD5(secret + 按键排序的 键值（空值略去，sign 不算）+ secret)，大写十六进制
        /// </summary>
        [TestMethod]
        public void SignCoversSortedNonEmptyParameters()
        {
            var parameters = new Dictionary<string, string> { { "c", "x" }, { "b", "" }, { "sign", "OLD" }, { "a", "1" } };
            // The input mixes unsorted keys, an empty value and a sign entry, so one expected hash
            // checks ordering, dropping of empty values and skipping of sign together.
            Assert.AreEqual("041D311B2B473C2360D76902D576E97D", CommonDo.CreateSign(parameters, "s"));
        }

        /// <summary>
        /// 工厂为映射的每个版本都建得出 Product、Config、Order 三个类
        /// </summary>
        [TestMethod]
        public void FactoryCreatesEachMappedVersionsClasses()
        {
            var asm = typeof(ECSyncFactory).Assembly;
            var kinds = new[] { Tuple.Create(".Product", typeof(IProduct)), Tuple.Create(".Config", typeof(IConfig)), Tuple.Create(".Order", typeof(IOrder)) };
            // For each mapped version and each suffix, a type counts as missing if it is absent,
            // lacks the matching interface or has no public parameterless constructor. Failures
            // are named as version key plus suffix for the assert message.
            var missing = ECSyncFactory.versionAssemblyDic
                .SelectMany(v => kinds.Where(k => { Type t = asm.GetType(v.Value + k.Item1); return t == null || !k.Item2.IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null; })
                .Select(k => v.Key + k.Item1)).ToList();
            Assert.AreEqual(0, missing.Count, string.Join(", ", missing));
            // GetOrder must return an instance of the Order type mapped for the version
            // WebConfigHelper reports.
            Assert.IsInstanceOfType(ECSyncFactory.GetOrder(), asm.GetType(ECSyncFactory.versionAssemblyDic[WebConfigHelper.GetVersion()] + ".Order"));
        }

        /// <summary>
        /// 授权服务拒绝登录和店铺授权
        /// </summary>
        [TestMethod]
        public void LicenceServerRefuses()
        {
            // Each gateway reply is DES-decrypted before it is parsed or searched.
            BaseUserInfo user = WebHelper.JSONToObject<BaseUserInfo>(Raldalin.DESEncrypt.DESEncrypt.Decrypt(new CrmGateWay().Login("admin", "admin")));
            Assert.AreNotEqual("success", user.result.ToString());
            string appkey = Raldalin.DESEncrypt.DESEncrypt.Decrypt(new CrmGateWay().CheckAppkey("standin_appkey", "standin_appsecret", "http://127.0.0.1:8088", "ERP_A8_V97", "", "", "", "", ""));
            StringAssert.Contains(appkey, "\"result\":\"fail\"");
        }
    }
}
