/*
 * Reads finished orders back from the database as one row per bill detail line. Each row has its
 * quantity and amount negated, plus a stock code and a product~color~size code, and only tallied
 * bills marked with '366ec_' whose id is already listed in EcShopSyncOrder are read. Each row also
 * carries, in tempSQL, generated SQL text that either deletes the order and its '366ec_ZS_'
 * counterpart from both sync tables or inserts a processed-line key into EcShopSyncOrderTemp.
 * Lines already keyed in EcShopSyncOrderTemp are filtered out, so a line keeps coming back until
 * its key is inserted there.
 */
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Version.FZ.FZ_NET_II_top_90
{
    /// <summary>
    /// 订单工作类
    /// </summary>
    public class Order : Software.FZ.FZ_NET_II_Top_83.Order
    {
        #region 旧方法

        #region 生成/读取订单
        //读取订单
        public override DataTable GetFinishOrders(IDataBase db, ShopInfo si)
        {
            // Only db may be null here; si is read below without a check. A missing db falls back
            // to the IDataBase returned by DatabaseContext.GetSoftDB().
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Both branches below assign sql, so the empty starting value never reaches the query.
            string sql = "";
            // A softordertype equal to the string "1" picks the variant that identifies sale bills
            // by their BillSource; any other value, null included, picks the one that identifies
            // them by Number. Both variants return the same columns: Number, TotalMoney, dlyname,
            // dlyno, kusercode, pusercode, qty, colortext, sizetext and tempSQL. Both also filter
            // with LIKE '%366ec_%', where the underscore matches any one character.
            if (si.softordertype == "1")
            {
                #region 对订单进行去重(含业务员)

                // The half before UNION takes tallied sale bills (VchType 11) with their sale
                // detail lines. Requiring c1.ktypeid to be non-null drops lines with no matching
                // SaleBillData row. Each bill gets a counterpart id by replacing '366ec_' with
                // '366ec_ZS_' in BillSource, so '366ec_A1' becomes '366ec_ZS_A1'. If that
                // counterpart is a tallied VchType 139 bill, or no VchType 139 bill has that id,
                // tempSQL deletes both ids from the sync tables. Only a counterpart that exists
                // but is not tallied yields an insert of ('366ec_A1', '_Size:3_Color:5').
                // Concatenated, that insert equals the NOT IN key, so the line is skipped on later
                // runs.
                sql = @"
declare @zeromoney decimal(18,4) = 0.0000
SELECT  a1.BillSource AS Number ,
        -b1.Total AS TotalMoney ,
        '0' AS dlyname ,
        '' AS dlyno ,
        ( SELECT    usercode
          FROM      stock
          WHERE     typeid = c1.ktypeid
        ) AS kusercode ,
        ( SELECT    usercode
          FROM      ptype
          WHERE     typeid = c1.ptypeid
        ) + '~' + ( SELECT  name
                    FROM    color
                    WHERE   colorid = b1.colorid
                  ) + '~' + ( SELECT    name
                              FROM      size
                              WHERE     sizeid = b1.sizeid
                            ) AS pusercode ,
        -b1.qty AS qty ,
        ( SELECT    name
          FROM      color
          WHERE     colorid = b1.colorid
        ) AS colortext ,
        ( SELECT    name
          FROM      size
          WHERE     sizeid = b1.sizeid
        ) AS sizetext ,
        CASE WHEN ( EXISTS ( SELECT 1
                             FROM   dbo.dlyndx
                             WHERE  Number = REPLACE(a1.BillSource, '366ec_',
                                                     '366ec_ZS_')
                                    AND IfTally = '1'
                                    AND VchType = 139 )
                    OR NOT EXISTS ( SELECT  1
                                    FROM    dbo.dlyndx
                                    WHERE   Number = REPLACE(a1.BillSource,
                                                             '366ec_',
                                                             '366ec_ZS_')
                                            AND VchType = 139 )
                  )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + a1.BillSource + ''' or orderid=''' + REPLACE(a1.BillSource,
                                                              '366ec_',
                                                              '366ec_ZS_')
                  + ''' or billnumid=''' + a1.BillSource + ''';
delete from [EcShopSyncOrder] where orderid=''' + a1.BillSource
                  + ''' or orderid=''' + REPLACE(a1.BillSource, '366ec_',
                                                 '366ec_ZS_') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + a1.BillSource + ''',''' + '_Size:'
                  + CONVERT(VARCHAR, b1.SizeID) + '_Color:'
                  + CONVERT(VARCHAR, b1.ColorID) + ''');'
        END AS tempSQL
FROM    dlyndx a1
        LEFT JOIN SaleBillDataDetail b1 ON a1.vchcode = b1.vchcode
        LEFT JOIN SaleBillData c1 on b1.DlyOrder = c1.DlyOrder
WHERE   a1.IfTally = '1'
        AND c1.ktypeid IS NOT NULL
        AND a1.VchType = 11
        AND a1.BillSource + '_Size:' + CONVERT(VARCHAR, b1.SizeID) + '_Color:'
        + CONVERT(VARCHAR, b1.ColorID) NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp )
        AND a1.BillSource IN ( SELECT DISTINCT
                                        orderid
                               FROM     [EcShopSyncOrder] )
        AND ( a1.BillSource LIKE '%366ec_%'
              OR a1.Number LIKE '%366ec_%'
            )
UNION
SELECT  REPLACE(a1.Number, 'ZS_', '') AS Number ,
        @zeromoney AS TotalMoney ,
        '0' AS dlyname ,
        '' AS dlyno ,
        ( SELECT    usercode
          FROM      stock
          WHERE     typeid = c1.ktypeid
        ) AS kusercode ,
        ( SELECT    usercode
          FROM      ptype
          WHERE     typeid = c1.ptypeid
        ) + '~' + ( SELECT  name
                    FROM    color
                    WHERE   colorid = b1.colorid
                  ) + '~' + ( SELECT    name
                              FROM      size
                              WHERE     sizeid = b1.sizeid
                            ) AS pusercode ,
        -b1.qty AS qty ,
        ( SELECT    name
          FROM      color
          WHERE     colorid = b1.colorid
        ) AS colortext ,
        ( SELECT    name
          FROM      size
          WHERE     sizeid = b1.sizeid
        ) AS sizetext ,
        CASE WHEN ( EXISTS ( SELECT TOP 1
                                    1
                             FROM   dbo.dlyndx
                             WHERE  BillSource = REPLACE(a1.Number,
                                                         '366ec_ZS_', '366ec_')
                                    AND IfTally = '1'
                                    AND VchType = 11 )
                     OR NOT EXISTS ( SELECT TOP 1
                                            1
                                   FROM     dbo.dlyndx
                                   WHERE    BillSource = REPLACE(a1.Number,
                                                             '366ec_ZS_',
                                                             '366ec_')
                                            AND (IfTally = 0
                                                 OR IfTally = 1
                                                )
                                            AND VchType = 11 ))
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + a1.Number + ''' or orderid=''' + REPLACE(a1.Number,
                                                             '366ec_ZS_',
                                                             '366ec_')
                  + ''' or billnumid=''' + a1.Number + ''';
delete from [EcShopSyncOrder] where orderid=''' + a1.Number
                  + ''' or orderid=''' + REPLACE(a1.Number, '366ec_ZS_',
                                                 '366ec_') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + a1.Number + ''',''' + '_Size:'
                  + CONVERT(VARCHAR, b1.SizeID) + '_Color:'
                  + CONVERT(VARCHAR, b1.ColorID) + ''');'
        END AS tempSQL
FROM    dlyndx a1
        LEFT JOIN StockBillDataDetail b1 ON a1.vchcode = b1.vchcode
        LEFT JOIN SaleBillData c1 on b1.DlyOrder = c1.DlyOrder
WHERE   a1.IfTally = '1'
        AND c1.ktypeid IS NOT NULL
        AND a1.VchType = 139
        AND a1.Number + '_Size:' + CONVERT(VARCHAR, b1.SizeID) + '_Color:'
        + CONVERT(VARCHAR, b1.ColorID) NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp )
        AND a1.Number IN ( SELECT DISTINCT
                                    orderid
                           FROM     [EcShopSyncOrder] )
        AND ( a1.BillSource LIKE '%366ec_%'
              OR a1.Number LIKE '%366ec_%'
            )
";
                #endregion
            }
            else
            {
                #region 对订单进行去重(不含业务员)

                // In both variants the half after UNION takes tallied VchType 139 bills with their
                // stock detail lines and gives them a zero amount. Its Number column drops every
                // 'ZS_', so '366ec_ZS_A1' becomes '366ec_A1', while tempSQL and the skip key keep
                // '366ec_ZS_A1'. It deletes when the matching VchType 11 bill is tallied or has no
                // row with IfTally 0 or 1. This variant matches everything on Number, that lookup
                // included, where the other uses BillSource in its first half and in the lookup.
                sql = @"
declare @zeromoney decimal(18,4) = 0.0000
SELECT  a1.Number AS Number, -b1.Total AS TotalMoney, '0' AS dlyname,
        '' AS dlyno, (SELECT   usercode
                       FROM     stock
                       WHERE    typeid = c1.ktypeid) AS kusercode,
        (SELECT usercode
         FROM   ptype
         WHERE  typeid = c1.ptypeid) + '~' + (SELECT    name
                                              FROM      color
                                              WHERE     colorid = b1.colorid)
        + '~' + (SELECT name
                 FROM   size
                 WHERE  sizeid = b1.sizeid) AS pusercode, -b1.qty AS qty,
        (SELECT name
         FROM   color
         WHERE  colorid = b1.colorid) AS colortext,
        (SELECT name
         FROM   size
         WHERE  sizeid = b1.sizeid) AS sizetext,
        CASE WHEN (EXISTS ( SELECT  1
                            FROM    dbo.dlyndx
                            WHERE   Number = REPLACE(a1.Number, '366ec_',
                                                     '366ec_ZS_')
                                    AND IfTally = '1'
                                    AND VchType = 139 )
                   OR NOT EXISTS ( SELECT   1
                                   FROM     dbo.dlyndx
                                   WHERE    Number = REPLACE(a1.Number,
                                                             '366ec_',
                                                             '366ec_ZS_')
                                            AND VchType = 139 )
                  )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + a1.Number + ''' or orderid=''' + REPLACE(a1.Number,
                                                             '366ec_',
                                                             '366ec_ZS_')
                  + ''' or billnumid=''' + a1.Number + ''';
delete from [EcShopSyncOrder] where orderid=''' + a1.Number
                  + ''' or orderid=''' + REPLACE(a1.Number, '366ec_',
                                                 '366ec_ZS_') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + a1.Number + ''',''' + '_Size:'
                  + CONVERT(VARCHAR, b1.SizeID) + '_Color:'
                  + CONVERT(VARCHAR, b1.ColorID) + ''');'
        END AS tempSQL
FROM    dlyndx a1
        LEFT JOIN SaleBillDataDetail b1 ON a1.vchcode = b1.vchcode
        LEFT JOIN SaleBillData c1 on b1.DlyOrder = c1.DlyOrder
WHERE   a1.IfTally = '1'
        AND c1.ktypeid IS NOT NULL
        AND a1.VchType = 11
        AND a1.Number + '_Size:' + CONVERT(VARCHAR, b1.SizeID) + '_Color:'
        + CONVERT(VARCHAR, b1.ColorID) NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp)
        AND a1.Number IN (SELECT DISTINCT
                                    orderid
                          FROM      [EcShopSyncOrder])
        AND (a1.BillSource LIKE '%366ec_%'
             OR a1.Number LIKE '%366ec_%'
            )
UNION
SELECT  REPLACE(a1.Number, 'ZS_', '') AS Number, @zeromoney AS TotalMoney,
        '0' AS dlyname, '' AS dlyno,
        (SELECT usercode
         FROM   stock
         WHERE  typeid = c1.ktypeid) AS kusercode,
        (SELECT usercode
         FROM   ptype
         WHERE  typeid = c1.ptypeid) + '~' + (SELECT    name
                                              FROM      color
                                              WHERE     colorid = b1.colorid)
        + '~' + (SELECT name
                 FROM   size
                 WHERE  sizeid = b1.sizeid) AS pusercode, -b1.qty AS qty,
        (SELECT name
         FROM   color
         WHERE  colorid = b1.colorid) AS colortext,
        (SELECT name
         FROM   size
         WHERE  sizeid = b1.sizeid) AS sizetext,
        CASE WHEN (EXISTS ( SELECT TOP 1
                                    1
                            FROM    dbo.dlyndx
                            WHERE   Number = REPLACE(a1.Number, '366ec_ZS_',
                                                     '366ec_')
                                    AND IfTally = '1'
                                    AND VchType = 11 )
                   OR NOT EXISTS ( SELECT TOP 1
                                            1
                                   FROM     dbo.dlyndx
                                   WHERE    Number = REPLACE(a1.Number,
                                                             '366ec_ZS_',
                                                             '366ec_')
                                            AND (IfTally = 0
                                                 OR IfTally = 1
                                                )
                                            AND VchType = 11 )
                  )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + a1.Number + ''' or orderid=''' + REPLACE(a1.Number,
                                                             '366ec_ZS_',
                                                             '366ec_')
                  + ''' or billnumid=''' + a1.Number + ''';
					delete from [EcShopSyncOrder] where orderid=''' + a1.Number
                  + ''' or orderid=''' + REPLACE(a1.Number, '366ec_ZS_',
                                                 '366ec_') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + a1.Number + ''',''' + '_Size:'
                  + CONVERT(VARCHAR, b1.SizeID) + '_Color:'
                  + CONVERT(VARCHAR, b1.ColorID) + ''');'
        END AS tempSQL
FROM    dlyndx a1
        LEFT JOIN StockBillDataDetail b1 ON a1.vchcode = b1.vchcode
        LEFT JOIN SaleBillData c1 on b1.DlyOrder = c1.DlyOrder
WHERE   a1.IfTally = '1'
        AND c1.ktypeid IS NOT NULL
        AND a1.VchType = 139
        AND a1.Number + '_Size:' + CONVERT(VARCHAR, b1.SizeID) + '_Color:'
        + CONVERT(VARCHAR, b1.ColorID) NOT IN (
        SELECT  orderid + billnumid AS num
        FROM    EcShopSyncOrderTemp)
        AND a1.Number IN (SELECT DISTINCT
                                    orderid
                          FROM      [EcShopSyncOrder])
        AND (a1.BillSource LIKE '%366ec_%'
             OR a1.Number LIKE '%366ec_%'
            )
";
                #endregion
            }

            // The whole text runs as one batch, so the declared @zeromoney is in scope for the
            // second half and gives it a decimal(18,4) zero amount. UNION drops rows equal in
            // every column, so detail lines of one bill with the same product, size, color,
            // quantity, amount and stock collapse into a single row.
            DataTable newdt = db.GetDataTable(sql);
            // A null table and one without rows are both reported as null, so callers only need to
            // test for null and never see an empty table.
            if (newdt == null || newdt.Rows.Count == 0)
            {
                // Nothing is left to sync: every matching line is already keyed in
                // EcShopSyncOrderTemp, or no tallied '366ec_' bill is listed in EcShopSyncOrder.
                return null;
            }
            else
            {
                // The query only selects, so each row's tempSQL comes back unexecuted and neither
                // EcShopSyncOrderTemp nor EcShopSyncOrder is changed by this method.
                return newdt;
            }
        }
        #endregion
        #endregion
    }
}
