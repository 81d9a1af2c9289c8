/*
 * Test class that works against the database handle from DatabaseContext.GetSoftDB, which
 * InitSource reloads before every test method. One test seeds or refreshes the shop configuration
 * in EcShops. Another runs a table script batch by batch, then may start a services pool held in
 * _services. A third passes a decimal cell through ToDecimal into an XElement.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Raldalin.Business.Sync;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
namespace UnitTest
{
    [TestClass()]
    public class CreateTable
    {
        IDataBase db = null;

        [TestInitialize()]
        public void InitSource()
        {
            db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();
        }

        /// <summary>
        /// 创建数据表
        /// </summary>
        [TestMethod()]
        public void CreateTableTest()
        {
        }

        /// <summary>
        /// 添加店铺设置
        /// </summary>
        [TestMethod()]
        public void InertConfigDataByYXD()
        {
            // IDENTITY_INSERT is switched on so the INSERT can give shopid the explicit value 1,
            // and switched off at the end because SQL Server allows it for only one table per
            // session. An empty EcShops gets one complete shop row; otherwise the UPDATE has no
            // WHERE clause and rewrites shopurl, appkey and appsecret on every row.
            string strSql = @"
            SET IDENTITY_INSERT [EcShops] ON

                IF Not Exists(select * from EcShops)
                Begin
                    INSERT [EcShops] ( [shopid] , [shopcode] , [shopname] , [shopurl] , [appkey] , [appsecret] , [etypeid] , 
                    [btypeid] , [ktypeid] , [dtypeid] , [stypeid] , [downorderstatus1] , [downorderstatus2] , [downorderstatus3] , [checkarr] ,
                    [softordertype] , [downloadorder] , [rewriteorder] , [uploaduser] , [uploadcustomer] , [uploadsupply] , [uploademployee] , 
                    [syncstocksmount] , [jingshouren] , [orderno] , [peisong] , [shouhuoren] , [shouhuorenaddress] , [shouhuorenmobile] ,
                    [shouhuorentel] , [whichshop] , [wuliufee] , [yundanhao] , [uploadproduct] , [uploadstock] , [synccuxiaoprice] , 
                    [syncpricetrack] , [newuser] , [newcustomer] , [newsupply] , [newproduct] , [newstockmount] , [newcuxiaoprice] , 
                    [newpricetrack] , [downloadtuihuodan] , [rebacktuihuodan] , [downyushoukuandan] , [syncprice] , [importordertax] , 
                    [payname] , [isUploadStype] , [isUploadStypePrice] ) VALUES ( 1 , '' , '示例店铺测试' , 'http://127.0.0.1:810' , 
                    'YOUR_APP_KEY' , 'YOUR_APP_SECRET' , '00001' , '0000100001' , '00001' , '00001' , '00001' , '1' , '1' , '1' , 
                    '2' , '2' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , '1' , 
                    '1' , '1' , '1' , '1' , '2' , '2' , '2' , '2' , '2' , '2' , '2' , '1' , '1' , '1' , '1' , '0' , '0' , '0' , '0' )
                end
                else
                begin
                update ecshops set shopurl='http://127.0.0.1:810',appkey='YOUR_APP_KEY',appsecret='YOUR_APP_SECRET'
                end

            SET IDENTITY_INSERT [EcShops] OFF
            ";
            // ExecSQL reports failure through its return value, so false makes the test
            // inconclusive.
            if (!db.ExecSQL(strSql))
            {
                Assert.Inconclusive("执行SQL出错！");
            }
        }

        /// <summary>
        /// 压缩xml
        /// </summary>
        [TestMethod()]
        public void DeCompressXML()
        {
            DataTable dtTemp = new DataTable();
            dtTemp.Columns.Add("money", typeof(decimal));
            DataRow dr = dtTemp.NewRow();
            dr[0] = "0.4200";
            dtTemp.Rows.Add(dr);
            var number = ToDecimal(dtTemp.Rows[0][0]);
            XElement xe = new XElement("ProductName", number);
            string strTemp = xe.ToString(SaveOptions.DisableFormatting);
        }
        /// <summary>
        /// Returns 0 in three cases: data that ValidationHelper.IsNullOrEmpty reports empty,
        /// anything Convert.ToDecimal cannot convert (the catch swallows the exception), and a zero
        /// value. Otherwise it returns the converted decimal. The zero branch returns the literal
        /// 0, so 0.00 comes back without its scale, while 0.4200 comes back unchanged.
        /// </summary>
        public static decimal ToDecimal(object data)
        {
            try
            {
                if (ValidationHelper.IsNullOrEmpty(data))
                {
                    return 0;
                }
                if (Convert.ToDecimal(data) == 0)
                {
                    return 0;
                }
                return Convert.ToDecimal(data);
            }
            catch
            {
                return 0;
            }
        }

        [TestMethod()]
        public void SyncHelperTest()
        {
            // ExcuteScript returns only after the connection check succeeds or after logging an
            // exception. The pool is created only when the IsShopSetting app setting is exactly
            // "1".
            ExcuteScript();
            string strShopConfigSetting = WebConfigHelper.GetAppSetting("IsShopSetting");
            if (strShopConfigSetting == "1")
            {
                _services = new ServicesPool<IServicesWorking>();
                _services.Add(new Raldalin.Business.Sync.BsCode.SyncHelper.SyncStockHelper());
                _services.Begin();
            }
            // Holds the test method open after Begin instead of letting it return at once.
            ThreadHelper.Sleep(1000000);
        }

        /// <summary>
        /// Any exception ends the method in the catch, where it is logged as an exception entry
        /// with the inner exception's message and stack trace when present; the caller never sees
        /// it.
        /// </summary>
        public void ExcuteScript()
        {
            try
            {
                #region 检查数据库
                IDataBase database = Raldalin.Infrastructure.Utilities.DataBase.DataFactory.CreateDataBase(true);
                // Polls CheckConnection every 800 ms with no retry limit.
                while (true)
                {
                    if (database.CheckConnection())
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(800);
                } 
                #endregion
                #region 扫描执行目录数据库脚本
                string _sqlPath = AppDomain.CurrentDomain.BaseDirectory;
                string strDirectory = "table.sql";
                string _sqlFile = Path.Combine("D:\\", strDirectory);
                if (File.Exists(_sqlFile))
                {
                    string _sql = File.ReadAllText(_sqlFile, Encoding.Default);
                    // Splits at lines holding only GO, in any case and with optional whitespace;
                    // the GO lines are dropped. For example, "CREATE TABLE A (x int)", a GO line
                    // and "CREATE TABLE B (y int)" yield two batches.
                    string[] ssArray = Regex.Split(_sql, "^\\s*GO\\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    foreach (string s in ssArray)
                    {
                        // Whitespace-only pieces, such as text after a trailing GO, are skipped.
                        // ExecSQL's result is not checked, so a failing batch does not stop later
                        // ones.
                        if (s.Trim() != "")
                        {
                            database.ExecSQL(s);
                        }
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                Raldalin.Infrastructure.Utilities.ILog _log = LogHelper.GetLogger();
                _log.Caption = "同步服务执行Table脚本异常";
                _log.Content.AppendNewLine(e.Message);
                if (e.InnerException != null)
                {
                    _log.Content.AppendNewLine(e.InnerException.Message);
                    _log.Content.AppendNewLine(e.InnerException.StackTrace);
                }
                _log.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Exception);
            }
        }
        /// <summary>
        /// Stays null unless SyncHelperTest takes the IsShopSetting branch.
        /// </summary>
        private ServicesPool<IServicesWorking> _services = null;
    }
}
