/*
 * Runs two database lookups for this ERP sync configuration, each building a SQL batch and
 * returning what db.GetDataTable gives back. GetQwrByBtypeid passes the caller's id into a stored
 * procedure and labels its rows with bill names.
 */
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V92
{
    public class Config : Raldalin.Business.SyncDo.Software.ERP.Base.BaseConfig
    {
        /// <summary>
        /// Returns at most one row (TOP 1); with no ORDER BY, which matching row comes back is not
        /// fixed, and no match gives an empty table.
        /// </summary>
        public override System.Data.DataTable GetDefaultAtype(IDataBase db)
        {
            string sql = "select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0";
            return db.GetDataTable(sql);
        }

        public DataTable GetQwrByBtypeid(IDataBase db, string btypeid)
        {
            // Registered before the query runs so that @btypeid in the batch binds to this value.
            db.AddInParam("btypeid",btypeid);
            // INSERT…EXEC needs #temp's columns to match the procedure's result set in count and
            // order.
            string sql = @"
            IF OBJECT_ID('tempdb..#temp') IS NOT NULL DROP TABLE #temp
            CREATE TABLE #temp
            (
	            billnumberid	INT,
	            billdate		DATETIME,
	            stypeid			VARCHAR(100),
	            billcode		VARCHAR(200),
	            billtype		INT,
	            comment			VARCHAR(1000),
	            addTotal		NUMERIC(18,2),
	            naddTotal       NUMERIC(18,2),
	            recTotal		NUMERIC(18,2),
	            nrecTotal       NUMERIC(18,2),
	            redword			INT,
	            rate            NUMERIC(18,2),
	            cfullname       VARCHAR(200)
            )
            INSERT INTO #temp 
            EXEC Gp_Wldz323 @OperatorID = '00001', @nTYpe = 1, @BtypeID = @btypeid
            ,@StartDate='2010-01-01',@EndDate='2015-01-13',
            @showRedWord=0,@stypeid='00001',@etypeid='',@IncludePre=0,@CID=0

            SELECT a.billdate,a.billcode,b.BillName,a.comment,a.addTotal,a.recTotal
            FROM #temp a INNER JOIN BillName b ON a.billtype=b.Billtype

            ";
            // The inner join drops rows whose billtype has no BillName entry.
            return db.GetDataTable(sql);
        }
    }
}
