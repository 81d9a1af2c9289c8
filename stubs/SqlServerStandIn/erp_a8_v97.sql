-- Stands in for the ERP database of version ERP_A8_V97 (SQL Server): its tables with only the columns the code of
-- that version (V97 -> V96 -> V95 -> V94 -> V93 -> ERP Base -> Software base) reads or writes, and a few rows. T-SQL; run with
-- mono bin/SqlServerStandIn.exe ERPDB erp_a8_v97.sql (stubs/setup.sh does it). Ids follow the ERP's 5-digit tree codes.
CREATE TABLE [dbo].[billindex] (
    [orderid] int NULL, [ptypeid] varchar(50) NULL, [posttime] datetime NULL,
    [alertday] int NULL, [assessor] int NULL, [atypeid] varchar(50) NULL, [atypeid1] nvarchar(200) NULL,
    [audit_explain] nvarchar(200) NULL, [billcode] varchar(50) NULL, [billdate] datetime NULL, [billnumberid] [int]
    IDENTITY(1,1) NOT NULL PRIMARY KEY, [billtime] datetime NULL, [billtype] int NULL, [btypeid] varchar(50) NULL,
    [checke] nvarchar(200) NULL, [checktime] datetime NULL, [cid] int NULL, [comment] nvarchar(200) NULL,
    [dealbtypeid] varchar(50) NULL, [deleted] int NULL, [draft] int NULL, [dtypeid] varchar(50) NULL,
    [ec_orderid_ecweb] nvarchar(200) NULL, [etypeid] varchar(50) NULL, [explain] nvarchar(200) NULL, [ifaudit] int
    NULL, [ifcheck] nvarchar(200) NULL, [ktypeid] varchar(50) NULL, [ktypeid2] nvarchar(200) NULL, [ktypeid3]
    nvarchar(200) NULL, [ncompletetotal] decimal(18,4) NULL, [npreferencemoney] decimal(18,4) NULL, [ntotalinmoney]
    decimal(18,4) NULL, [ntotalmoney] decimal(18,4) NULL, [nvipczmoney] decimal(18,4) NULL, [otherinouttype]
    nvarchar(200) NULL, [packway] nvarchar(200) NULL, [period] int NULL, [preferencemoney] decimal(18,4) NULL, [rate]
    decimal(18,4) NULL, [reconciliation] int NULL, [redword] int NULL, [stypeid] varchar(50) NULL, [tax] decimal(18,4)
    NULL, [tel] nvarchar(200) NULL, [totalinmoney] decimal(18,4) NULL, [totalmoney] decimal(18,4) NULL, [totalqty]
    decimal(18,4) NULL, [uploaded] int NULL, [vipcardid] varchar(50) NULL, [vipczmoney] decimal(18,4) NULL,
    [waybillcode] nvarchar(200) NULL)
GO
CREATE TABLE [dbo].[orderindex] (
    [billcode] varchar(50) NULL, [billdate] datetime NULL, [billnumberid] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [billstatus] int NULL, [billtype] int NULL, [btypeid] varchar(50) NULL, [checke] nvarchar(200) NULL, [checked] int
    NULL, [cid] int NULL, [comment] nvarchar(200) NULL, [customertotal] decimal(18,4) NULL, [dealbtypeid] varchar(50)
    NULL, [dtypeid] varchar(50) NULL, [etypeid] varchar(50) NULL, [etypeid2] nvarchar(200) NULL, [explain]
    nvarchar(200) NULL, [goodsnumber] nvarchar(200) NULL, [ktypeid] varchar(50) NULL, [ntotalmoney] decimal(18,4)
    NULL, [orderstate] int NULL, [packway] nvarchar(200) NULL, [period] int NULL, [rate] decimal(18,4) NULL,
    [reachdate] datetime NULL, [redword] int NULL, [stypeid] varchar(50) NULL, [tax] decimal(18,4) NULL, [tel]
    nvarchar(200) NULL, [totalmoney] decimal(18,4) NULL, [totalqty] decimal(18,4) NULL, [waybillcode] nvarchar(200)
    NULL, [waymode] nvarchar(200) NULL)
GO
CREATE TABLE [dbo].[ptype] (
    [baseunitid] int NULL, [saleunitid] int NULL,
    [area] nvarchar(200) NULL, [coloridlist] nvarchar(200) NULL, [comment] nvarchar(200) NULL, [deleted] int NULL,
    [entrycode] nvarchar(200) NULL, [fullname] varchar(50) NULL, [name] varchar(50) NULL, [parid] varchar(50) NULL,
    [pycode] nvarchar(200) NULL, [sizeidlist] nvarchar(200) NULL, [soncount] int NULL, [standard] nvarchar(200) NULL,
    [type] nvarchar(200) NULL, [typeid] varchar(50) NULL, [unit1] nvarchar(200) NULL, [unit2] nvarchar(200) NULL,
    [unitrate1] decimal(18,4) NULL, [usercode] varchar(50) NULL)
GO
CREATE TABLE [dbo].[ptype_price] (
    [prebuyprice1] decimal(18,4) NULL, [presaleprice1] decimal(18,4) NULL, [presaleprice10] decimal(18,4) NULL,
    [presaleprice2] decimal(18,4) NULL, [presaleprice3] decimal(18,4) NULL, [presaleprice4] decimal(18,4) NULL,
    [presaleprice5] decimal(18,4) NULL, [presaleprice6] decimal(18,4) NULL, [presaleprice7] decimal(18,4) NULL,
    [presaleprice8] decimal(18,4) NULL, [presaleprice9] decimal(18,4) NULL, [ptypeid] varchar(50) NULL, [retailprice]
    decimal(18,4) NULL, [topsaleprice] decimal(18,4) NULL)
GO
CREATE TABLE [dbo].[btype] (
    [arlimit] decimal(18,4) NULL, [comment] nvarchar(200) NULL, [deleted] int NULL, [email] nvarchar(200) NULL, [isclient] int NULL,
    [fullname] varchar(50) NULL, [linkman1] nvarchar(200) NULL, [linkman2] nvarchar(200) NULL, [parid] varchar(50)
    NULL, [price] int NULL, [soncount] int NULL, [tel1] nvarchar(200) NULL, [tel2] nvarchar(200) NULL, [typeid]
    varchar(50) NULL, [usercode] varchar(50) NULL)
GO
CREATE TABLE [dbo].[btype_araptotal] (
    [aptotal] decimal(18,4) NULL, [artotal] decimal(18,4) NULL, [btypeid] varchar(50) NULL, [ystotal] decimal(18,4)
    NULL)
GO
CREATE TABLE [dbo].[stock] (
    [branchid] varchar(50) NULL, [deleted] int NULL, [fullname] varchar(50) NULL, [parid] varchar(50) NULL, [soncount] int NULL, [stypeid]
    varchar(50) NULL, [typeid] varchar(50) NULL, [usercode] varchar(50) NULL)
GO
CREATE TABLE [dbo].[employee] (
    [deleted] int NULL, [fullname] varchar(50) NULL, [parid] varchar(50) NULL, [soncount] int NULL, [typeid]
    varchar(50) NULL, [usercode] varchar(50) NULL)
GO
CREATE TABLE [dbo].[department] (
    [deleted] int NULL, [fullname] varchar(50) NULL, [parid] varchar(50) NULL, [soncount] int NULL, [typeid]
    varchar(50) NULL, [usercode] varchar(50) NULL)
GO
CREATE TABLE [dbo].[stype] (
    [deleted] int NULL, [fullname] varchar(50) NULL, [parid] varchar(50) NULL, [soncount] int NULL, [typeid]
    varchar(50) NULL, [usercode] varchar(50) NULL)
GO
CREATE TABLE [dbo].[ac_items] (
    [fullname] varchar(50) NULL, [isbank] int NULL, [nid] int NULL, [soncount] int NULL, [sysrow] int NULL, [usercode]
    varchar(50) NULL)
GO
CREATE TABLE [dbo].[atype] (
    [fullname] varchar(50) NULL, [soncount] int NULL, [sysflag] int NULL, [typeid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[salebill] (
    [backqty] decimal(18,4) NULL, [billnumberid] int NULL, [cargoid] varchar(50) NULL, [comment] nvarchar(200) NULL,
    [costprice] decimal(18,4) NULL, [curmdiscountprice] decimal(18,4) NULL, [curmsaleprice] decimal(18,4) NULL,
    [curmtaxprice] decimal(18,4) NULL, [discount] decimal(18,4) NULL, [discountprice] decimal(18,4) NULL,
    [goodscostprice] decimal(18,4) NULL, [goodscosttotal] decimal(18,4) NULL, [goodsorder] int NULL, [id] [int]
    IDENTITY(1,1) NOT NULL PRIMARY KEY, [inputcostprice] decimal(18,4) NULL, [iscombined] int NULL, [isunit2] int
    NULL, [itemid] int NULL, [ktypeid] varchar(50) NULL, [mdiscountprice] decimal(18,4) NULL, [mqty] decimal(18,4)
    NULL, [msaleprice] decimal(18,4) NULL, [mtaxprice] decimal(18,4) NULL, [munitid] int NULL, [munitrate]
    decimal(18,4) NULL, [ndiscountprice] decimal(18,4) NULL, [nsaleprice] decimal(18,4) NULL, [nsaletotal]
    decimal(18,4) NULL, [ntaxmoney] decimal(18,4) NULL, [ntaxprice] decimal(18,4) NULL, [ntaxtotal] decimal(18,4)
    NULL, [ntotal] decimal(18,4) NULL, [orderid] varchar(50) NULL, [outfactorydate] datetime NULL, [parid] varchar(50)
    NULL, [ptypeid] varchar(50) NULL, [qty] decimal(18,4) NULL, [saleprice] decimal(18,4) NULL, [saletotal]
    decimal(18,4) NULL, [sharefee] decimal(18,4) NULL, [stypeid] varchar(50) NULL, [tax] decimal(18,4) NULL,
    [taxmoney] decimal(18,4) NULL, [taxprice] decimal(18,4) NULL, [taxtotal] decimal(18,4) NULL, [total] decimal(18,4)
    NULL, [unitid] int NULL)
GO
CREATE TABLE [dbo].[salebackbill] (
    [oldbillnumberid] int NULL,
    [billnumberid] int NULL, [cargoid] varchar(50) NULL, [comment] nvarchar(200) NULL, [costprice] decimal(18,4) NULL,
    [curmdiscountprice] decimal(18,4) NULL, [curmsaleprice] decimal(18,4) NULL, [curmtaxprice] decimal(18,4) NULL,
    [discount] decimal(18,4) NULL, [discountprice] decimal(18,4) NULL, [goodscostprice] decimal(18,4) NULL,
    [goodscosttotal] decimal(18,4) NULL, [goodsorder] int NULL, [inputcostprice] decimal(18,4) NULL, [iscombined] int
    NULL, [isunit2] int NULL, [itemid] int NULL, [ktypeid] varchar(50) NULL, [mdiscountprice] decimal(18,4) NULL,
    [mqty] decimal(18,4) NULL, [msaleprice] decimal(18,4) NULL, [mtaxprice] decimal(18,4) NULL, [munitid] int NULL,
    [munitrate] decimal(18,4) NULL, [ndiscountprice] decimal(18,4) NULL, [nsaleprice] decimal(18,4) NULL, [nsaletotal]
    decimal(18,4) NULL, [ntaxmoney] decimal(18,4) NULL, [ntaxprice] decimal(18,4) NULL, [ntaxtotal] decimal(18,4)
    NULL, [ntotal] decimal(18,4) NULL, [outfactorydate] datetime NULL, [ptypeid] varchar(50) NULL, [qty] decimal(18,4)
    NULL, [saleprice] decimal(18,4) NULL, [saletotal] decimal(18,4) NULL, [stypeid] varchar(50) NULL, [tax]
    decimal(18,4) NULL, [taxmoney] decimal(18,4) NULL, [taxprice] decimal(18,4) NULL, [taxtotal] decimal(18,4) NULL,
    [total] decimal(18,4) NULL, [unitid] int NULL)
GO
CREATE TABLE [dbo].[orderbill] (
    [billnumberid] int NULL, [cargoid] varchar(50) NULL, [checked] int NULL, [comment] nvarchar(200) NULL,
    [curmdiscountprice] decimal(18,4) NULL, [curmsaleprice] decimal(18,4) NULL, [curmtaxprice] decimal(18,4) NULL,
    [discount] decimal(18,4) NULL, [discountprice] decimal(18,4) NULL, [frombillid] int NULL, [frombillnumberid] int
    NULL, [iscombined] int NULL, [isunit2] int NULL, [itemid] int NULL, [ktypeid] varchar(50) NULL, [mdiscountprice]
    decimal(18,4) NULL, [mqty] decimal(18,4) NULL, [msaleprice] decimal(18,4) NULL, [mtaxprice] decimal(18,4) NULL,
    [munitid] int NULL, [munitrate] decimal(18,4) NULL, [ndiscountprice] decimal(18,4) NULL, [nsaleprice]
    decimal(18,4) NULL, [nsaletotal] decimal(18,4) NULL, [ntaxmoney] decimal(18,4) NULL, [ntaxprice] decimal(18,4)
    NULL, [ntaxtotal] decimal(18,4) NULL, [ntotal] decimal(18,4) NULL, [orderid] varchar(50) NULL, [passqty]
    decimal(18,4) NULL, [price] int NULL, [ptypeid] varchar(50) NULL, [qty] decimal(18,4) NULL, [reachqty]
    decimal(18,4) NULL, [reachtaxtotal] decimal(18,4) NULL, [reachtotal] decimal(18,4) NULL, [requestbillid] int NULL,
    [requestbillnumberid] int NULL, [saletotal] decimal(18,4) NULL, [stypeid] varchar(50) NULL, [tax] decimal(18,4)
    NULL, [taxmoney] decimal(18,4) NULL, [taxprice] decimal(18,4) NULL, [taxtotal] decimal(18,4) NULL, [teamno1] int
    NULL, [total] decimal(18,4) NULL, [unitid] int NULL)
GO
CREATE TABLE [dbo].[givebill] (
    [billnumberid] int NULL, [comment] nvarchar(200) NULL, [goodscostprice] decimal(18,4) NULL, [goodscosttotal]
    decimal(18,4) NULL, [goodsno] nvarchar(200) NULL, [goodsorder] int NULL, [inputcostprice] decimal(18,4) NULL,
    [iscombined] int NULL, [isunit2] int NULL, [itemid] int NULL, [ktypeid] varchar(50) NULL, [mqty] decimal(18,4)
    NULL, [nqty] decimal(18,4) NULL, [oldbillnumberid] int NULL, [outfactorydate] datetime NULL, [ptypeid] varchar(50)
    NULL, [qty] decimal(18,4) NULL, [stypeid] varchar(50) NULL, [taxprice] decimal(18,4) NULL, [taxtotal]
    decimal(18,4) NULL, [unitid] int NULL)
GO
CREATE TABLE [dbo].[ptype_units] (
    [fullname] varchar(50) NULL, [unitsid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[ptype_units_ext] (
    [isdefaultunit] int NULL, [ptypeid] varchar(50) NULL, [rate] decimal(18,4) NULL, [unitsid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[goodsstocks] (
    [ktypeid] varchar(50) NULL, [ptypeid] varchar(50) NULL, [qty] decimal(18,4) NULL)
GO
CREATE TABLE [dbo].[ptype_stypeprice] (
    [presaleprice1] decimal(18,4) NULL, [presaleprice10] decimal(18,4) NULL, [presaleprice2] decimal(18,4) NULL,
    [presaleprice3] decimal(18,4) NULL, [presaleprice4] decimal(18,4) NULL, [presaleprice5] decimal(18,4) NULL,
    [presaleprice6] decimal(18,4) NULL, [presaleprice7] decimal(18,4) NULL, [presaleprice8] decimal(18,4) NULL,
    [presaleprice9] decimal(18,4) NULL, [ptypeid] varchar(50) NULL, [retailprice] decimal(18,4) NULL, [stypeid]
    varchar(50) NULL)
GO
CREATE TABLE [dbo].[pricetrack] (
    [btypeid] varchar(50) NULL, [costprice] decimal(18,4) NULL, [ptypeid] varchar(50) NULL, [saleprice] decimal(18,4)
    NULL, [stypeid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[pricetrack_sale] (
    [discountprice] decimal(18,4) NULL, [btypeid] varchar(50) NULL, [price] int NULL, [ptypeid] varchar(50) NULL, [stypeid] varchar(50) NULL, [uid] int
    NULL)
GO
CREATE TABLE [dbo].[promoteprice] (
    [btypeid] varchar(50) NULL, [enddate] datetime NULL, [promoteprice] decimal(18,4) NULL, [ptypeid] varchar(50)
    NULL, [startdate] datetime NULL)
GO
CREATE TABLE [dbo].[nvipcardsign] (
    [begincent] decimal(18,4) NULL, [bname] nvarchar(200) NULL, [createdate] datetime NULL, [czyemoney] decimal(18,4)
    NULL, [deleted] int NULL, [totalcent] decimal(18,4) NULL, [vipcardcode] nvarchar(200) NULL, [vipcardid]
    varchar(50) NULL, [vipcardtypeid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[nvipcardset] (
    [typename] nvarchar(200) NULL, [vipcardtypeid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[billmulaccount] (
    [atypeid] varchar(50) NULL, [billnumberid] int NULL, [comment] nvarchar(200) NULL, [ntotalmoney] decimal(18,4)
    NULL, [total] decimal(18,4) NULL, [vipcardid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[gatheringbill] (
    [atypeid] varchar(50) NULL, [billnumberid] int NULL, [comment] nvarchar(200) NULL, [ntotal] decimal(18,4) NULL,
    [stypeid] varchar(50) NULL, [teamno] int NULL, [teamno1] int NULL, [total] decimal(18,4) NULL, [vipcardid]
    varchar(50) NULL)
GO
CREATE TABLE [dbo].[prebill] (
    [atypeid] varchar(50) NULL, [billnumberid] int NULL, [billtype] int NULL, [comment] nvarchar(200) NULL, [id] [int]
    IDENTITY(1,1) NOT NULL PRIMARY KEY, [ntotal] decimal(18,4) NULL, [stypeid] varchar(50) NULL, [teamno] int NULL,
    [teamno1] int NULL, [total] decimal(18,4) NULL, [vipcardid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[custombilldetailcolumns] (
    [billnumberid] int NULL, [billtype] int NULL, [costom1] decimal(18,4) NULL, [costom2] decimal(18,4) NULL,
    [costom3] decimal(18,4) NULL, [costom4] decimal(18,4) NULL, [costom5] decimal(18,4) NULL, [detailid] int NULL,
    [ptypeid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[cargotype] (
    [cargoid] varchar(50) NULL, [ktypeid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[color] (
    [barcode] nvarchar(200) NULL, [colorid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[size] (
    [barcode] nvarchar(200) NULL, [sizeid] varchar(50) NULL)
GO
CREATE TABLE [dbo].[sysdata] (
    [subname] nvarchar(200) NULL, [subvalue] nvarchar(200) NULL)
GO
CREATE TABLE [dbo].[auditingflowset] (
    [billtype] int NULL, [ifuse] int NULL
)
GO
CREATE TABLE [dbo].[auditingbill] (
    [billnumberid] int NULL, [ifaudit] int NULL)
GO
CREATE TABLE [dbo].[branch] (
    [branchid] varchar(50) NULL, [deleted] int NULL, [fullname] varchar(50) NULL, [parid] varchar(50) NULL,
    [soncount] int NULL)
GO
CREATE TABLE [dbo].[billatype] (
    [billtypeid] int NULL, [stypeid] varchar(50) NULL)
GO
INSERT INTO sysdata (subname, subvalue) VALUES ('period', '1')
INSERT INTO ptype (typeid, parid, usercode, fullname, name, soncount, deleted, unit1, unit2, unitrate1, standard, type, area, comment, pycode, entrycode)
SELECT '00001', '00000', 'C01', N'服装', N'服装', 2, 0, '', '', 0, '', '', '', '', 'FZ', '' UNION ALL
SELECT '0000100001', '00001', 'P001', N'T恤', N'T恤', 0, 0, N'件', N'箱', 10, 'M', N'夏装', N'广州', N'纯棉', 'TX', 'P001' UNION ALL
SELECT '0000100002', '00001', 'P002', N'牛仔裤', N'牛仔裤', 0, 0, N'条', '', 0, 'L', N'秋装', N'上海', '', 'NZK', 'P002' UNION ALL
SELECT '00002', '00000', 'P003', N'帽子', N'帽子', 0, 0, N'顶', '', 0, '', '', '', '', 'MZ', 'P003'
INSERT INTO ptype_price (ptypeid, retailprice, topsaleprice, prebuyprice1, presaleprice1, presaleprice2, presaleprice3, presaleprice4,
    presaleprice5, presaleprice6, presaleprice7, presaleprice8, presaleprice9, presaleprice10)
SELECT '0000100001', 59, 79, 30, 55, 50, 48, 0, 0, 0, 0, 0, 0, 0 UNION ALL
SELECT '0000100002', 129, 159, 70, 120, 110, 100, 0, 0, 0, 0, 0, 0, 0 UNION ALL
SELECT '00002', 25, 35, 10, 22, 20, 18, 0, 0, 0, 0, 0, 0, 0
UPDATE ptype SET baseunitid = 1, saleunitid = 1 WHERE typeid = '0000100001'
UPDATE ptype SET baseunitid = 3, saleunitid = 3 WHERE typeid = '0000100002'
INSERT INTO ptype_units (unitsid, fullname) SELECT 1, N'件' UNION ALL SELECT 2, N'箱' UNION ALL SELECT 3, N'条'
INSERT INTO ptype_units_ext (ptypeid, unitsid, rate, isdefaultunit) SELECT '0000100001', 1, 1, 1 UNION ALL SELECT '0000100001', 2, 10, 0 UNION ALL SELECT '0000100002', 3, 1, 1
INSERT INTO branch (branchid, parid, fullname, soncount, deleted)
SELECT '00001', '00000', N'总部', 1, 0 UNION ALL SELECT '0000100001', '00001', N'库存分支', 0, 0
INSERT INTO stype (typeid, parid, usercode, fullname, soncount, deleted) SELECT '00001', '00000', 'S01', N'总部', 0, 0 UNION ALL
SELECT '00003', '00000', 'S03', N'分部', 1, 0 UNION ALL SELECT '0000300001', '00003', 'S0301', N'华南', 1, 0 UNION ALL
SELECT '000030000100001', '0000300001', 'S030101', N'广州', 0, 0
INSERT INTO stock (typeid, parid, usercode, fullname, soncount, deleted, stypeid, branchid)
SELECT '00001', '00000', 'K01', N'主仓库', 0, 0, '00001', '0000100001' UNION ALL SELECT '00002', '00000', 'K02', N'分仓库', 0, 0, '00001', '0000100001'
INSERT INTO cargotype (ktypeid, cargoid) SELECT '00001', '0' UNION ALL SELECT '00002', '0'
INSERT INTO goodsstocks (ptypeid, ktypeid, qty)
SELECT '0000100001', '00001', 100 UNION ALL SELECT '0000100001', '00002', 20 UNION ALL
SELECT '0000100002', '00001', 35 UNION ALL SELECT '00002', '00002', 8
INSERT INTO btype (typeid, parid, usercode, fullname, soncount, deleted, price, arlimit, comment, email, tel1, tel2, linkman1, linkman2)
SELECT '00001', '00000', 'KH', N'客户', 3, 0, 0, 0, '', '', '', '', '', '' UNION ALL
SELECT '0000100001', '00001', 'KH001', N'网店散客', 0, 0, 1, 0, N'网店默认客户', 'guest@example.com', '13800000001', '', N'张三', '' UNION ALL
SELECT '0000100002', '00001', 'KH002', N'华南批发部', 0, 0, 2, 5000, N'月结', 'hn@example.com', '13800000002', '020-1234567', N'李四', '' UNION ALL
SELECT '0000100003', '00001', 'hyklskh', N'会员卡零售客户', 0, 0, 1, 0, N'会员订单的客户', '', '', '', '', '' UNION ALL
SELECT '00002', '00000', 'GYS', N'供应商', 1, 0, 0, 0, '', '', '', '', '', '' UNION ALL
SELECT '0000200001', '00002', 'GYS001', N'广州服装厂', 0, 0, 0, 0, N'主要供应商', 'gz@example.com', '13900000001', '', N'王五', ''
UPDATE btype SET isclient = CASE WHEN typeid LIKE '00001%' THEN 1 ELSE 0 END
INSERT INTO btype_araptotal (btypeid, artotal, aptotal, ystotal) SELECT '0000100002', 800, 0, 300 UNION ALL SELECT '0000200001', 0, 1200, 0
INSERT INTO employee (typeid, parid, usercode, fullname, soncount, deleted)
SELECT '00001', '00000', 'E', N'员工', 2, 0 UNION ALL
SELECT '0000100001', '00001', 'E01', N'网店客服', 0, 0 UNION ALL SELECT '0000100002', '00001', 'E02', N'销售员', 0, 0
INSERT INTO department (typeid, parid, usercode, fullname, soncount, deleted)
SELECT '00001', '00000', 'D01', N'电商部', 0, 0 UNION ALL SELECT '00002', '00000', 'D02', N'门店', 0, 0 UNION ALL
SELECT '00003', '00000', 'D03', N'仓配部', 1, 0 UNION ALL SELECT '0000300001', '00003', 'D0301', N'打包组', 1, 0 UNION ALL
SELECT '000030000100001', '0000300001', 'D030101', N'打包一班', 0, 0
INSERT INTO atype (typeid, fullname, soncount, sysflag) SELECT '00001', N'现金', 0, 0
INSERT INTO ac_items (nid, usercode, fullname, soncount, isbank, sysrow) SELECT 39, '1001', N'现金', 0, 0, 0 UNION ALL SELECT 40, '1002', N'银行存款', 0, 1, 0
INSERT INTO ptype_stypeprice (stypeid, ptypeid, retailprice, presaleprice1, presaleprice2, presaleprice3, presaleprice4, presaleprice5,
    presaleprice6, presaleprice7, presaleprice8, presaleprice9, presaleprice10)
SELECT '00001', '0000100001', 58, 54, 49, 47, 0, 0, 0, 0, 0, 0, 0
INSERT INTO pricetrack_sale (btypeid, ptypeid, stypeid, price, uid, discountprice) SELECT '0000100002', '0000100001', '00001', 52, 1, 52
INSERT INTO pricetrack (btypeid, ptypeid, stypeid, saleprice, costprice) SELECT '0000100002', '0000100001', '00001', 52, 30
INSERT INTO promoteprice (ptypeid, btypeid, startdate, enddate, promoteprice)
SELECT '0000100002', '0000100001', '2024-01-01', '2030-12-31', 99
INSERT INTO nvipcardset (vipcardtypeid, typename) SELECT '1', N'普通会员'
INSERT INTO nvipcardsign (vipcardid, vipcardcode, bname, vipcardtypeid, begincent, totalcent, czyemoney, deleted, createdate)
SELECT '1', 'VIP0001', N'赵六', '1', 100, 50, 200, 0, '2024-01-01' UNION ALL
SELECT '2', 'VIP0002', N'钱七', '1', 0, 30, 0, 0, '2024-02-01'
GO
INSERT INTO billindex (billcode, billdate, billtype, btypeid, etypeid, ktypeid, dtypeid, stypeid, totalmoney, ntotalmoney, totalqty,
    period, redword, draft, ifcheck, deleted, comment, explain)
SELECT 'XS-2024-0001', '2024-03-01', 11, '0000100002', '0000100002', '00001', '00002', '00001', 110, 110, 2, 1, 0, 0, 't', 0, N'门店销售', ''
INSERT INTO salebill (billnumberid, ptypeid, ktypeid, stypeid, qty, saleprice, total, ntotal, unitid, itemid, comment)
SELECT 1, '0000100001', '00001', '00001', 2, 55, 110, 110, 1, 1, ''
GO
