IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShops]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShops] (
    [shopid] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [shopcode] [nvarchar](50) NULL,
    [shopname] [nvarchar](100) NULL,
    [shopurl] [nvarchar](100) NULL,
    [appkey] [nvarchar](100) NULL,
    [appsecret] [nvarchar](100) NULL,
    [etypeid] [nvarchar](50) NULL,
    [btypeid] [nvarchar](50) NULL,
    [ktypeid] [nvarchar](50) NULL,
    [dtypeid] [nvarchar](50) NULL,
    [stypeid] [nvarchar](50) NULL,
    [downorderstatus1] [nvarchar](50) NULL,
    [downorderstatus2] [nvarchar](50) NULL,
    [downorderstatus3] [nvarchar](50) NULL,
    [checkarr] [nvarchar](50) NULL,
    [lastsynctime] [nvarchar](50) NULL,
    [softordertype] [nvarchar](50) NULL,
    [downloadorder] [nvarchar](50) NULL,
    [rewriteorder] [nvarchar](50) NULL,
    [uploaduser] [nvarchar](50) NULL,
    [uploadcustomer] [nvarchar](50) NULL,
    [uploadsupply] [nvarchar](50) NULL,
    [uploademployee] [nvarchar](50) NULL,
    [syncstocksmount] [nvarchar](50) NULL,
    [jingshouren] [nvarchar](50) NULL,
    [orderno] [nvarchar](50) NULL,
    [peisong] [nvarchar](50) NULL,
    [shouhuoren] [nvarchar](50) NULL,
    [shouhuorenaddress] [nvarchar](50) NULL,
    [shouhuorenmobile] [nvarchar](50) NULL,
    [shouhuorentel] [nvarchar](50) NULL,
    [whichshop] [nvarchar](50) NULL,
    [wuliufee] [nvarchar](50) NULL,
    [yundanhao] [nvarchar](50) NULL,
    [uploadproduct] [nvarchar](50) NULL,
    [uploadstock] [nvarchar](50) NULL,
    [synccuxiaoprice] [nvarchar](50) NULL,
    [syncpricetrack] [nvarchar](50) NULL,
    [newuser] [nvarchar](50) NULL,
    [newcustomer] [nvarchar](50) NULL,
    [newsupply] [nvarchar](50) NULL,
    [newemployee] [nvarchar](50) NULL,
    [newproduct] [nvarchar](50) NULL,
    [newstock] [nvarchar](50) NULL,
    [newstockmount] [nvarchar](50) NULL,
    [newcuxiaoprice] [nvarchar](50) NULL,
    [newpricetrack] [nvarchar](50) NULL,
    [downyushoukuandan] [nvarchar](50) NULL,
    [downloadtuihuodan] [nvarchar](50) NULL,
    [rebacktuihuodan] [nvarchar](50) NULL,
    [downloadtuikuandan] [nvarchar](50) NULL,
    [rebacktuikuandan] [nvarchar](50) NULL,
    [downloadhuanhuodan] [nvarchar](50) NULL,
    [rebackhuanhuodan] [nvarchar](50) NULL,
    [productclassids] [nvarchar](4000) NULL,
    [stockbranchids] [nvarchar](4000) NULL,
    [syncprice] [nvarchar](50) NULL,
    [importordertax] [nvarchar](50) NULL,
    [payname] [nvarchar](100) NULL,
    [isUploadStype] [nvarchar](50) NULL,
    [isUploadStypePrice] [nvarchar](50) NULL,
    [UserCount] [int] NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncOrder]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncOrder] (
    [orderid] [nvarchar](100) NULL,
    [goodsid] [nvarchar](50) NULL,
    [productid] [nvarchar](50) NULL,
    [createtime] [datetime] NULL,
    [appkey] [nvarchar](100) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncNotSucOrder]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncNotSucOrder] (
    [orderid] [nvarchar](100) NULL,
    [goodsid] [nvarchar](50) NULL,
    [productid] [nvarchar](50) NULL,
    [createtime] [datetime] NULL,
    [appkey] [nvarchar](100) NULL,
    [description] [nvarchar](500) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncTuiHuoOrder]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncTuiHuoOrder] (
    [orderid] [nvarchar](100) NULL,
    [goodsid] [nvarchar](50) NULL,
    [productid] [nvarchar](50) NULL,
    [createtime] [datetime] NULL,
    [appkey] [nvarchar](100) NULL,
    [rid] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncOrderTemp]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncOrderTemp] (
    [orderid] [nvarchar](100) NULL,
    [billnumid] [nvarchar](100) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopRENREVIKOrderMoney]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopRENREVIKOrderMoney] (
    [orderid] [nvarchar](100) NULL,
    [ordermoney] [decimal](18, 4) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncUpLoadProducts]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncUpLoadProducts] (
    [PtypeID] [nvarchar](50) NULL,
    [ProductNo] [nvarchar](100) NULL,
    [ProductName] [nvarchar](200) NULL,
    [Unit] [nvarchar](50) NULL,
    [BigUnit] [nvarchar](50) NULL,
    [UnitRate] [decimal](18, 4) NULL,
    [Price] [decimal](18, 4) NULL,
    [PrePrice1] [decimal](18, 4) NULL,
    [PrePrice2] [decimal](18, 4) NULL,
    [PrePrice3] [decimal](18, 4) NULL,
    [PrePrice4] [decimal](18, 4) NULL,
    [PrePrice5] [decimal](18, 4) NULL,
    [PrePrice6] [decimal](18, 4) NULL,
    [PrePrice7] [decimal](18, 4) NULL,
    [PrePrice8] [decimal](18, 4) NULL,
    [PrePrice9] [decimal](18, 4) NULL,
    [PrePrice10] [decimal](18, 4) NULL,
    [Type] [nvarchar](100) NULL,
    [Area] [nvarchar](100) NULL,
    [BarCode] [nvarchar](100) NULL,
    [Standard] [nvarchar](100) NULL,
    [BigUnit2] [nvarchar](50) NULL,
    [BigUnit3] [nvarchar](50) NULL,
    [UnitRate2] [decimal](18, 4) NULL,
    [UnitRate3] [decimal](18, 4) NULL,
    [MktPrice] [decimal](18, 4) NULL,
    [MemberPrice] [decimal](18, 4) NULL,
    [CostPrice] [decimal](18, 4) NULL,
    [ColorIdList] [nvarchar](500) NULL,
    [SizeIdList] [nvarchar](500) NULL,
    [UploadTime] [datetime] NULL,
    [PyCode] [nvarchar](100) NULL,
    [batchDate] [nvarchar](50) NULL,
    [IsSetRelational] [int] NULL DEFAULT 0
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncUpLoadProducts_SyncDelete]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncUpLoadProducts_SyncDelete] (
    [PtypeID] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncUpLoadProductsPrice]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncUpLoadProductsPrice] (
    [PtypeID] [nvarchar](50) NULL,
    [ProductNo] [nvarchar](100) NULL,
    [ProductName] [nvarchar](200) NULL,
    [Price] [decimal](18, 4) NULL,
    [PrePrice1] [decimal](18, 4) NULL,
    [PrePrice2] [decimal](18, 4) NULL,
    [PrePrice3] [decimal](18, 4) NULL,
    [PrePrice4] [decimal](18, 4) NULL,
    [PrePrice5] [decimal](18, 4) NULL,
    [PrePrice6] [decimal](18, 4) NULL,
    [PrePrice7] [decimal](18, 4) NULL,
    [PrePrice8] [decimal](18, 4) NULL,
    [PrePrice9] [decimal](18, 4) NULL,
    [PrePrice10] [decimal](18, 4) NULL,
    [MktPrice] [decimal](18, 4) NULL,
    [MemberPrice] [decimal](18, 4) NULL,
    [CostPrice] [decimal](18, 4) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncProductStockCounts]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncProductStockCounts] (
    [PtypeID] [nvarchar](50) NULL,
    [ProductNo] [nvarchar](100) NULL,
    [ProductName] [nvarchar](200) NULL,
    [KtypeID] [nvarchar](50) NULL,
    [KUserCode] [nvarchar](100) NULL,
    [KFullName] [nvarchar](100) NULL,
    [Qty] [decimal](18, 4) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncUpLoad_PM_Products]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncUpLoad_PM_Products] (
    [ptypeid] [nvarchar](50) NULL,
    [productname] [nvarchar](200) NULL,
    [productno] [nvarchar](100) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSyncUpLoad_PM_FinishData]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSyncUpLoad_PM_FinishData] (
    [salebillid] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopUser]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopUser] (
    [CardID] [nvarchar](50) NULL,
    [UserCode] [nvarchar](100) NULL,
    [UserName] [nvarchar](100) NULL,
    [UserMoney] [decimal](18, 4) NULL,
    [UserCreade] [decimal](18, 4) NULL,
    [PriceType] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopCustomer]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopCustomer] (
    [CardID] [nvarchar](50) NULL,
    [UserCode] [nvarchar](100) NULL,
    [UserName] [nvarchar](100) NULL,
    [UserMoney] [decimal](18, 4) NULL,
    [UserCreade] [decimal](18, 4) NULL,
    [PriceType] [nvarchar](50) NULL,
    [stypeid] [nvarchar](50) NULL,
    [Comment] [nvarchar](500) NULL,
    [LinkMan] [nvarchar](100) NULL,
    [Tel] [nvarchar](100) NULL,
    [Mobile] [nvarchar](100) NULL,
    [EMail] [nvarchar](100) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSupply]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSupply] (
    [CardID] [nvarchar](50) NULL,
    [UserCode] [nvarchar](100) NULL,
    [UserName] [nvarchar](100) NULL,
    [UserMoney] [decimal](18, 4) NULL,
    [UserCreade] [decimal](18, 4) NULL,
    [PriceType] [nvarchar](50) NULL,
    [stypeid] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopEmployee]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopEmployee] (
    [CardID] [nvarchar](50) NULL,
    [UserCode] [nvarchar](100) NULL,
    [UserName] [nvarchar](100) NULL,
    [UserMoney] [decimal](18, 4) NULL,
    [UserCreade] [decimal](18, 4) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopSelectCustomer]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopSelectCustomer] (
    [CardID] [nvarchar](50) NULL,
    [UserCode] [nvarchar](100) NULL,
    [UserName] [nvarchar](100) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopStock]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopStock] (
    [KtypeID] [nvarchar](50) NULL,
    [KUserCode] [nvarchar](100) NULL,
    [KFullName] [nvarchar](100) NULL,
    [stypeid] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopStockBranch]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopStockBranch] (
    [stockbranchid] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopProductClass]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopProductClass] (
    [ProductClassid] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopPriceTrack]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopPriceTrack] (
    [BtypeID] [nvarchar](50) NULL,
    [PtypeID] [nvarchar](50) NULL,
    [Stypeid] [nvarchar](50) NULL,
    [PUserCode] [nvarchar](100) NULL,
    [BUserCode] [nvarchar](100) NULL,
    [SalePrice] [decimal](18, 4) NULL,
    [costprice] [decimal](18, 4) NULL,
    [UnitID] [nvarchar](50) NULL,
    [UnitName] [nvarchar](50) NULL,
    [UnitRate] [decimal](18, 4) NULL,
    [UpdateTime] [datetime] NULL,
    [Status] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopCXPrice]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopCXPrice] (
    [BtypeID] [nvarchar](50) NULL,
    [PtypeID] [nvarchar](50) NULL,
    [StartDate] [datetime] NULL,
    [EndDate] [datetime] NULL,
    [PromotePrice] [decimal](18, 4) NULL,
    [EtypeId] [nvarchar](50) NULL,
    [KtypeId] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopStype]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopStype] (
    [typeId] [nvarchar](50) NULL,
    [UserCode] [nvarchar](100) NULL,
    [FullName] [nvarchar](100) NULL,
    [soncount] [int] NULL,
    [parid] [nvarchar](50) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopStypeProductPrice]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopStypeProductPrice] (
    [stypeid] [nvarchar](50) NULL,
    [ptypeid] [nvarchar](50) NULL,
    [price] [decimal](18, 4) NULL,
    [price1] [decimal](18, 4) NULL,
    [price2] [decimal](18, 4) NULL,
    [price3] [decimal](18, 4) NULL,
    [price4] [decimal](18, 4) NULL,
    [price5] [decimal](18, 4) NULL,
    [price6] [decimal](18, 4) NULL,
    [price7] [decimal](18, 4) NULL,
    [price8] [decimal](18, 4) NULL,
    [price9] [decimal](18, 4) NULL,
    [price10] [decimal](18, 4) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopUserBalanceMoney]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopUserBalanceMoney] (
    [ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Btype] [nvarchar](50) NULL,
    [UserCode] [nvarchar](100) NULL,
    [UserName] [nvarchar](100) NULL,
    [UserType] [nvarchar](50) NULL,
    [BalanceNumber] [nvarchar](100) NULL,
    [Type] [nvarchar](50) NULL,
    [Description] [nvarchar](500) NULL,
    [Comment] [nvarchar](500) NULL,
    [Money] [decimal](18, 4) NULL,
    [CreateTime] [datetime] NULL,
    [IsSuccess] [int] NULL,
    [FailureReasons] [nvarchar](1000) NULL,
    [StypeID] [nvarchar](50) NULL,
    [AtypeId] [nvarchar](50) NULL,
    [UpdateTime] [datetime] NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopPayChange]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopPayChange] (
    [ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ErpPayCode] [nvarchar](50) NULL,
    [EcsPayID] [nvarchar](50) NULL,
    [EcsPayName] [nvarchar](100) NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopIntegral]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopIntegral] (
    [ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [cardID] [nvarchar](50) NULL,
    [userCode] [nvarchar](100) NULL,
    [userName] [nvarchar](100) NULL,
    [cardTypeID] [nvarchar](50) NULL,
    [cardTypeName] [nvarchar](100) NULL,
    [integral] [decimal](18, 4) NULL,
    [createTime] [datetime] NULL,
    [updateTime] [datetime] NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopIntegralLog]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopIntegralLog] (
    [cardID] [nvarchar](50) NULL,
    [userCode] [nvarchar](100) NULL,
    [beforeIntegral] [decimal](18, 4) NULL,
    [afterIntegral] [decimal](18, 4) NULL,
    [difference] [decimal](18, 4) NULL,
    [createTime] [datetime] NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopBusinessScope]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopBusinessScope] (
    [ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LtypeID] [nvarchar](50) NULL,
    [Code] [nvarchar](100) NULL,
    [Name] [nvarchar](100) NULL,
    [TypeCode] [nvarchar](100) NULL,
    [TypeName] [nvarchar](100) NULL,
    [CreateTime] [datetime] NULL,
    [UpdateTime] [datetime] NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopCustomerBusinessScope]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopCustomerBusinessScope] (
    [BRec] [nvarchar](50) NULL,
    [PtypeClassID] [nvarchar](50) NULL,
    [CreateTime] [datetime] NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopProductBusinessScope]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopProductBusinessScope] (
    [PRec] [nvarchar](50) NULL,
    [PtypeClassID] [nvarchar](50) NULL,
    [CreateTime] [datetime] NULL
)
GO

IF NOT EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[EcShopEmployeeBusinessScope]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
CREATE TABLE [dbo].[EcShopEmployeeBusinessScope] (
    [eRec] [nvarchar](50) NULL,
    [PtypeClassID] [nvarchar](50) NULL,
    [CreateTime] [datetime] NULL
)
GO
