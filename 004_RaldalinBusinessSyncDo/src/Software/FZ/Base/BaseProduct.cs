/*
 * Reads product, price, promotion, btype-price and stock data from the soft database through
 * IDataBase and turns the rows into model lists, both for syncing and for paged lookup screens.
 * The Sync_ methods compare source tables such as ptype, PtypePrice, PriceTrace, Goodsstockdetail
 * and the promotion tables with the EcShop tracking tables. They return small TOP-limited batches
 * of new, changed or removed items, often by sending two statements in one batch and reading
 * Tables[0] and Tables[1]. Items with colours and sizes are expanded through
 * Common.GetColorSizeByPId into keys of the form usercode~colour~size. The paged Get methods load
 * columns, filters and sort onto db and then call GetResultToTable, so those steps must come
 * before the fetch. The Sync_ methods and GetSyncSoftProductsHand open DatabaseContext.GetSoftDB()
 * when db is null; the other methods use db as given.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Models.Model.Products;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.FZ.Base
{
    /// <summary>
    /// Every public method here overrides a member of Software.BaseProduct. The
    /// usercode~colour~size keys built below have the same form that Sync_Counts builds in SQL,
    /// which lets stored and fresh keys be compared.
    /// </summary>
    public class BaseProduct : Software.BaseProduct
    {
        /// <summary>
        /// Returns promotion prices to send. The first batch holds up to 20 promotion lines whose
        /// ptypeid has no EcShopCXPrice row. The second holds up to 20 lines whose recorded
        /// PromotePrice differs from the current SalePromPrice. Both batches come from one
        /// GetDataSet call, each ordered newest StartDate first, and both are mapped the same way.
        /// </summary>
        public override List<Models.Model.CXPrice> Sync_CXPrice(IDataBase db, Models.Model.ShopInfo si)
        {
            // A null db falls back to the soft database connection, so every query below runs on a
            // non-null instance.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<Models.Model.CXPrice> list = new List<Models.Model.CXPrice>();
            // swhere picks promotions never recorded and uwhere picks recorded ones whose price
            // changed. A ptypeid cannot satisfy both, so the two result tables do not overlap and
            // no deduplication is done between them.
            string swhere = " p3.ptypeid not in (select ptypeid from EcShopCXPrice) ";
            string uwhere = " p3.ptypeid in(select c.ptypeid from EcShopCXPrice c where c.PromotePrice!=p3.SalePromPrice)";

            // Joins the promotion tables to ptype in the WHERE clause, keeping VchTypeID 8 and
            // products whose deleted, stop and soncount are all 0. ColorText is looked up by
            // colorid. If no color row matches, it comes back NULL, ToString gives an empty
            // string, and the key becomes usercode~~size. SizeText is a fixed literal that the
            // mapping does not read, because sizes come from GetColorSizeByPId.
            string ssql = @"
                select top 20 '0' as btypeid,p3.ptypeid,p1.StartDate,p1.OverDate,p3.SalePromPrice as SalePrice,p.usercode,
                (select [name] from [color] where colorid=p3.colorid) as ColorText,
                '均码'  as SizeText
                ,'0' as busercode,p3.colorid from DlyNdxProm p1
                ,DlySaleProm p2 
                ,DlySaleP_CXD p3 
                ,ptype p
                 where p1.projectid=p2.projectid and p2.vchcode=p3.vchcode and p.typeid=p3.ptypeid and p3.ptypeid is not null and p2.VchTypeID=8  and p.deleted=0 and p.stop=0 and p.soncount=0
                 and  " + swhere + " order by p1.StartDate desc ;";

                // The second statement follows a semicolon, so one round trip yields two result
                // tables: Tables[0] holds unrecorded promotions and Tables[1] holds changed ones.
                // The statement order must match the indexes read below.
                ssql += @"
                select top 20 '0' as btypeid,p3.ptypeid,p1.StartDate,p1.OverDate,p3.SalePromPrice as SalePrice,p.usercode,
                (select [name] from [color] where colorid=p3.colorid) as ColorText,
                '均码'  as SizeText
                ,'0' as busercode,p3.colorid from DlyNdxProm p1
                ,DlySaleProm p2 
                ,DlySaleP_CXD p3 
                ,ptype p
                 where p1.projectid=p2.projectid and p2.vchcode=p3.vchcode and p.typeid=p3.ptypeid and p3.ptypeid is not null and p2.VchTypeID=8  and p.deleted=0 and p.stop=0 and p.soncount=0
                 and  " + uwhere + " order by p1.StartDate desc;";

            // Both result sets arrive in one DataSet; each table is checked for null and for rows
            // before it is mapped, so an empty batch adds nothing.
            DataSet dt = db.GetDataSet(ssql);

            DataTable dts = dt.Tables[0];
            if (dts != null && dts.Rows.Count > 0)
            {
                for (int i = 0; i < dts.Rows.Count; i++)
                {
                    string colortext = dts.Rows[i]["ColorText"].ToString();

                    // Sizes come from a separate query per row, while the colour comes from the
                    // promotion row itself. One promotion line therefore fans out into one CXPrice
                    // per size. For usercode A1, ColorText Red and sizes S and M, it yields
                    // A1~Red~S and A1~Red~M with the same price and dates. An empty Sizes list
                    // yields nothing for that row.
                    ColorSize li = Common.GetColorSizeByPId(db, dts.Rows[i]["ptypeid"].ToString());
                    foreach (Size s in li.Sizes)
                    {
                        Models.Model.CXPrice m = new Models.Model.CXPrice();
                        m.PtypeID = dts.Rows[i]["ptypeid"].ToString();
                        m.ProductNo = dts.Rows[i]["usercode"].ToString() + "~" + colortext + "~" + s.Name;
                        m.BUserCode = dts.Rows[i]["busercode"].ToString();
                        m.BtypeID = dts.Rows[i]["btypeid"].ToString();
                        // PromotePrice keeps the raw string form of SalePromPrice; only the two
                        // dates go through ConvertHelper.
                        m.PromotePrice = dts.Rows[i]["SalePrice"].ToString();

                        m.StartDate = ConvertHelper.ToDateTime(dts.Rows[i]["StartDate"].ToString());
                        m.EndDate = ConvertHelper.ToDateTime(dts.Rows[i]["OverDate"].ToString());

                        list.Add(m);
                    }
                }
            }


            // Changed promotions are mapped exactly like new ones, so a field added to one loop
            // needs adding to the other.
            DataTable dts1 = dt.Tables[1];
            if (dts1 != null && dts1.Rows.Count > 0)
            {
                for (int i = 0; i < dts1.Rows.Count; i++)
                {
                    string colortext = dts1.Rows[i]["ColorText"].ToString();

                    ColorSize li = Common.GetColorSizeByPId(db, dts1.Rows[i]["ptypeid"].ToString());
                    foreach (Size s in li.Sizes)
                    {
                        Models.Model.CXPrice m = new Models.Model.CXPrice();
                        m.PtypeID = dts1.Rows[i]["ptypeid"].ToString();
                        m.ProductNo = dts1.Rows[i]["usercode"].ToString() + "~" + colortext + "~" + s.Name;
                        m.BUserCode = dts1.Rows[i]["busercode"].ToString();
                        m.BtypeID = dts1.Rows[i]["btypeid"].ToString();
                        m.PromotePrice = dts1.Rows[i]["SalePrice"].ToString();

                        m.StartDate = ConvertHelper.ToDateTime(dts1.Rows[i]["StartDate"].ToString());
                        m.EndDate = ConvertHelper.ToDateTime(dts1.Rows[i]["OverDate"].ToString());

                        list.Add(m);
                    }
                }
            }

            return list;

        }



        /// <summary>
        /// Returns btype prices to send for the shop's branch. The first statement takes up to 10
        /// distinct PriceTrace rows whose btype typeid starts with 00002 and has deleted, stop and
        /// soncount 0. That btype must also appear in EcShopCustomer, the product must already be
        /// in EcShopSyncUpLoadProducts, and there must be no EcShopPriceTrack row yet, which is
        /// tested with a LEFT JOIN and IS NULL. The second statement takes up to 10 tracked pairs
        /// whose stored SalePrice differs from the PriceTrace price.
        /// </summary>
        public override List<Models.Model.PriceTrack> Sync_PriceTrack(IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<Models.Model.PriceTrack> lp = new List<Models.Model.PriceTrack>();
            string sql = @"
                SELECT DISTINCT
	TOP 10 pp.ptypeid,
	p.usercode,
	pp.btypeid,
	pp.costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	b.usercode AS busercode
FROM
	PriceTrace pp
 	join ptype p on pp.ptypeid = p.typeid
	join btype b on pp.btypeid = b.typeid
  join EcShopCustomer ec on ec.CardID=pp.btypeid
  join EcShopSyncUpLoadProducts esup on esup.PtypeID=pp.ptypeid
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.typeid	AND ept.ptypeid = p.typeid
WHERE
b.typeid LIKE '00002%'
AND b.deleted = 0
AND b.stop = 0
AND b.soncount = 0
AND ept.btypeid is NULL
and pp.BranchID={0}
SELECT DISTINCT
	TOP 10 pp.ptypeid,
	c.PUserCode as usercode,
	pp.btypeid,
	pp.costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	c.busercode
FROM
	PriceTrace pp
  join EcShopPriceTrack c on c.SalePrice != pp.saleprice	AND c.btypeid = pp.btypeid	AND c.ptypeid = pp.ptypeid and pp.BranchID={0}

                ";
            // string.Format writes si.StypeID as literal text into both {0} placeholders, so both
            // statements filter on the same BranchID. si must be non-null, and the SQL must hold
            // no other braces or Format would throw.
            DataSet ds = db.GetDataSet(string.Format(sql, si.StypeID));

            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A new pair is expanded to every colour and size of the product: 2 colours
                    // and 3 sizes give 6 PriceTrack items sharing one SalePrice.
                    ColorSize li = Common.GetColorSizeByPId(db, dt.Rows[i]["ptypeid"].ToString());
                    for (int ci = 0; ci < li.Colors.Count; ci++)
                    {
                        for (int cj = 0; cj < li.Sizes.Count; cj++)
                        {
                            Models.Model.PriceTrack m = new Models.Model.PriceTrack();
                            m.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                            m.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + li.Colors[ci].Name + "~" + li.Sizes[cj].Name;
                            m.BUserCode = dt.Rows[i]["busercode"].ToString();
                            m.BtypeID = dt.Rows[i]["btypeid"].ToString();
                            m.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                            // UnitID, UnitRate and UnitName are fixed values set in code, not read
                            // from the database; the same three values are used in every
                            // PriceTrack built in this class.
                            m.UnitID = "0";
                            m.UnitRate = "1";
                            m.UnitName = "个";
                            lp.Add(m);

                        }
                    }
                }
            }
            DataTable dt1 = ds.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    // usercode is the stored PUserCode, which already carries the colour~size
                    // suffix, so each changed row is sent once as it is.
                    Models.Model.PriceTrack m = new Models.Model.PriceTrack();
                    m.PtypeID = dt1.Rows[i]["ptypeid"].ToString();
                    m.ProductNo = dt1.Rows[i]["usercode"].ToString();
                    m.BUserCode = dt1.Rows[i]["busercode"].ToString();
                    m.BtypeID = dt1.Rows[i]["btypeid"].ToString();
                    m.SalePrice = dt1.Rows[i]["SalePrice"].ToString();
                    m.UnitID = "0";
                    m.UnitRate = "1";
                    m.UnitName = "个";
                    lp.Add(m);
                }
            }
            return lp;
        }

        /// <summary>
        /// Returns tracked btype prices whose source row is gone. It takes up to 10
        /// EcShopPriceTrack rows with no PriceTrace row for the same btypeid and ptypeid, with no
        /// branch filter. The LEFT JOINs keep rows whose ptype or btype no longer exists; their
        /// usercode and busercode then read as empty strings.
        /// </summary>
        public override List<Models.Model.PriceTrack> Sync_DelPriceTrack(IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<Models.Model.PriceTrack> lp = new List<Models.Model.PriceTrack>();
            string sql = @"
                SELECT distinct top 10 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1 FROM PriceTrace a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID )
                ";
            DataTable dt = db.GetDataTable(sql);
            // An empty or missing table skips the loop, so the method returns an empty list rather
            // than null.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each row fans out over colours times sizes, built the same way as in
                    // Sync_PriceTrack.
                    ColorSize li = Common.GetColorSizeByPId(db, dt.Rows[i]["ptypeid"].ToString());
                    foreach (Color c in li.Colors)
                    {
                        foreach (Size s in li.Sizes)
                        {
                            Models.Model.PriceTrack m = new Models.Model.PriceTrack();
                            m.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                            m.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + c.Name + "~" + s.Name;
                            m.BUserCode = dt.Rows[i]["busercode"].ToString();
                            m.BtypeID = dt.Rows[i]["btypeid"].ToString();
                            // The query returns the column as stypeid; the lookup with Stypeid
                            // still works because DataTable column lookup falls back to a
                            // case-insensitive match.
                            m.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                            m.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                            m.UnitID = "0";
                            m.UnitRate = "1";
                            m.UnitName = "个";
                            lp.Add(m);

                        }
                    }
                }
            }
            return lp;
        }

        /// <summary>
        /// Returns products to upload. Tables[0] holds up to 10 products in neither
        /// EcShopSyncUpLoadProducts nor EcShopSyncUpLoadProducts_SyncDelete. Tables[1] holds up to
        /// 10 uploaded products whose usercode, any of the seven price types, or the colour or size
        /// id list differs from the uploaded copy. Both come from the ls_Select template, where {0}
        /// is the selection filter and {1} the optional class filter.
        /// </summary>
        public override List<Models.Model.ProductInfo> Sync_Products(IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            #region 构造查询sql

            string s_ProductClassids = "";
            // Only whether si.productclassids is set matters, since its contents are not inserted.
            // When it is set, products are limited to parents listed in EcShopProductClass. si
            // must be non-null here.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                s_ProductClassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            string ls_ThreeWhere = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";
            // Current prices are looked up per price type with isnull(...,0), so a missing
            // PtypePrice row compares as 0. A stored Price of 10 with no LSSJ1 row gives 10 != 0,
            // and the product is resent. The id lists are wrapped in isnull on both sides, so NULL
            // and an empty list count as equal.
            string ls_ThreeWhere2 = @" 
                            a.typeId in(
                                select c.ptypeid 
                                from EcShopSyncUpLoadProducts c 
                                where (c.productno!=a.usercode or  c.Price!=isnull((select  top 1 price from PtypePrice where PriceTypeid='LSSJ1' and Ptypeid=a.typeid),0) 
                                or c.PrePrice1!=isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ1' and Ptypeid=a.typeid),0) 
                                or c.PrePrice2!=isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ2' and Ptypeid=a.typeid),0) 
                                or c.PrePrice3!=isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ3' and Ptypeid=a.typeid),0) 
                                or c.PrePrice4!=isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ4' and Ptypeid=a.typeid),0) 
                                or c.PrePrice5!=isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ5' and Ptypeid=a.typeid),0) 
                                or c.PrePrice6!=isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ6' and Ptypeid=a.typeid),0)
                                or isnull(c.ColorIdList,'')!=isnull(a.ColorIdList,'')
                                or isnull(c.SizeIdList,'')!=isnull(a.SizeIdList,'')
                                )  and c.ptypeid=a.typeid)";
            // Each price column takes the first PtypePrice row of its type, defaulting to 0. Rows
            // with typeid '00000', deleted, stop or nonzero soncount are excluded. The TOP 10 is
            // taken in usercode order.
            string ls_Select = @"
                            select top 10 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.FormatID,
                            a.comment,a.coloridlist,a.sizeidlist,a.CSPZ,
                            isnull((select  top 1 price from PtypePrice where PriceTypeid='LSSJ1' and Ptypeid=a.typeid),0) as Price,
                            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ1' and Ptypeid=a.typeid),0) as PreSalePrice1,
                            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ2' and Ptypeid=a.typeid),0) as PreSalePrice2,
                            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ3' and Ptypeid=a.typeid),0) as PreSalePrice3,
                            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ4' and Ptypeid=a.typeid),0) as PreSalePrice4,
                            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ5' and Ptypeid=a.typeid),0) as PreSalePrice5,
                            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ6' and Ptypeid=a.typeid),0) as PreSalePrice6               
                            from ptype a 
                            where a.deleted=0 and a.stop=0 and a.soncount=0 and a.typeid!='00000'  
                             and {0} {1} order by a.usercode ";

            #endregion
            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
            // The two formatted statements are joined with a semicolon, so a single GetDataSet
            // call returns new products in Tables[0] and changed ones in Tables[1].
            DataSet ds = db.GetDataSet(string.Format(ls_Select, ls_ThreeWhere, s_ProductClassids) + ";" + string.Format(ls_Select, ls_ThreeWhere2, s_ProductClassids));
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Models.Model.ProductInfo p = new Models.Model.ProductInfo();
                    p.ProductID = dt.Rows[i]["typeid"].ToString();
                    p.ProductNo = dt.Rows[i]["usercode"].ToString();
                    p.ProductName = dt.Rows[i]["fullname"].ToString();
                    p.Area = dt.Rows[i]["area"].ToString();
                    p.PComment = dt.Rows[i]["comment"].ToString();
                    p.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                    p.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                    p.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                    p.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                    p.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                    p.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                    // The query reads only six PreSalePrice columns, so PrePrice7 to PrePrice10
                    // are set to 0 explicitly.
                    p.PrePrice7 = 0;
                    p.PrePrice8 = 0;
                    p.PrePrice9 = 0;
                    p.PrePrice10 = 0;
                    p.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                    p.Standard = dt.Rows[i]["Standard"].ToString();
                    p.Type = dt.Rows[i]["type"].ToString();
                    p.Unit = dt.Rows[i]["unit1"].ToString();
                    p.BigUnit = dt.Rows[i]["unit2"].ToString();
                    p.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                    p.BarCode = dt.Rows[i]["BarCode"].ToString();
                    p.PYCode = dt.Rows[i]["namepy"].ToString();
                    p.ShortName = dt.Rows[i]["name"].ToString();
                    p.ColorIdList = dt.Rows[i]["coloridlist"].ToString();
                    p.SizeIdList = dt.Rows[i]["sizeidlist"].ToString();
                    p.FormatID = ConvertHelper.ToInt32(dt.Rows[i]["FormatID"].ToString());
                    // ColorSize costs one more query per product, on top of the batch query.
                    p.ColorSize = Common.GetColorSizeByPId(db, dt.Rows[i]["typeid"].ToString());
                    p.CSPZ = dt.Rows[i]["CSPZ"].ToString();
                    list.Add(p);
                }
            }
            DataTable dt1 = ds.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    Models.Model.ProductInfo p1 = new Models.Model.ProductInfo();
                    p1.ProductID = dt1.Rows[i]["typeid"].ToString();
                    p1.ProductNo = dt1.Rows[i]["usercode"].ToString();
                    p1.ProductName = dt1.Rows[i]["fullname"].ToString();
                    p1.Area = dt1.Rows[i]["area"].ToString();
                    p1.PComment = dt1.Rows[i]["comment"].ToString();
                    p1.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice1"].ToString());
                    p1.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice2"].ToString());
                    p1.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice3"].ToString());
                    p1.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice4"].ToString());
                    p1.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice5"].ToString());
                    p1.PrePrice6 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice6"].ToString());
                    p1.PrePrice7 = 0;
                    p1.PrePrice8 = 0;
                    p1.PrePrice9 = 0;
                    p1.PrePrice10 = 0;
                    p1.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["Price"].ToString());
                    p1.Standard = dt1.Rows[i]["Standard"].ToString();
                    p1.Type = dt1.Rows[i]["type"].ToString();
                    p1.Unit = dt1.Rows[i]["unit1"].ToString();
                    p1.BigUnit = dt1.Rows[i]["unit2"].ToString();
                    p1.UnitRate = dt1.Rows[i]["UnitRate1"].ToString();
                    p1.BarCode = dt1.Rows[i]["BarCode"].ToString();
                    p1.PYCode = dt1.Rows[i]["namepy"].ToString();
                    p1.ShortName = dt1.Rows[i]["name"].ToString();
                    p1.ColorIdList = dt1.Rows[i]["coloridlist"].ToString();
                    p1.SizeIdList = dt1.Rows[i]["sizeidlist"].ToString();
                    p1.FormatID = ConvertHelper.ToInt32(dt1.Rows[i]["FormatID"].ToString());
                    p1.ColorSize = Common.GetColorSizeByPId(db, dt1.Rows[i]["typeid"].ToString());
                    p1.CSPZ = dt1.Rows[i]["CSPZ"].ToString();
                    // The new and changed sets cannot share a typeid. This check still drops a
                    // changed product whose usercode equals one already listed, keeping the first.
                    if (!list.Exists(x => x.ProductNo == p1.ProductNo))
                    {
                        list.Add(p1);
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// Returns products queued in EcShopSyncUpLoadProducts_SyncDelete that still have deleted
        /// and stop at 0, up to 10 in usercode order. The query selects neither FormatID nor CSPZ.
        /// The mapping leaves ColorIdList, SizeIdList, FormatID and CSPZ at the values a new
        /// ProductInfo starts with.
        /// </summary>
        public override List<Models.Model.ProductInfo> Sync_DelProducts_UnOpenSync(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            #region 构造查询sql

            string ldt_SqlQuery = @"
            select top 10 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,
            a.comment,a.coloridlist,a.sizeidlist,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='LSSJ1' and Ptypeid=a.typeid),0) as Price,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ1' and Ptypeid=a.typeid),0) as PreSalePrice1,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ2' and Ptypeid=a.typeid),0) as PreSalePrice2,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ3' and Ptypeid=a.typeid),0) as PreSalePrice3,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ4' and Ptypeid=a.typeid),0) as PreSalePrice4,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ5' and Ptypeid=a.typeid),0) as PreSalePrice5,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ6' and Ptypeid=a.typeid),0) as PreSalePrice6
            from ptype a 
            where a.deleted=0 and a.stop=0 and a.soncount=0 and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete)
            order by a.usercode ";
            #endregion
            DataTable dt = db.GetDataTable(ldt_SqlQuery);
            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.ProductInfo p = new Models.Model.ProductInfo();
                p.ProductID = dt.Rows[i]["typeid"].ToString();
                p.ProductNo = dt.Rows[i]["usercode"].ToString();
                p.ProductName = dt.Rows[i]["fullname"].ToString();
                p.Area = dt.Rows[i]["area"].ToString();
                p.PComment = dt.Rows[i]["comment"].ToString();
                p.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                p.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                p.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                p.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                p.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                p.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                p.PrePrice7 = 0;
                p.PrePrice8 = 0;
                p.PrePrice9 = 0;
                p.PrePrice10 = 0;
                p.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                p.Standard = dt.Rows[i]["Standard"].ToString();
                p.Type = dt.Rows[i]["type"].ToString();
                p.Unit = dt.Rows[i]["unit1"].ToString();
                p.BigUnit = dt.Rows[i]["unit2"].ToString();
                p.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                p.BarCode = dt.Rows[i]["BarCode"].ToString();
                p.PYCode = dt.Rows[i]["namepy"].ToString();
                p.ShortName = dt.Rows[i]["name"].ToString();
                p.ColorSize = Common.GetColorSizeByPId(db, dt.Rows[i]["typeid"].ToString());
                // Rows with a usercode already in the list are skipped, so the first one in
                // usercode order wins.
                if (!list.Exists(x => x.ProductNo == p.ProductNo))
                {
                    list.Add(p);
                }

            }
            return list;

        }

        /// <summary>
        /// Returns products whose prices need sending, limited to products already in
        /// EcShopSyncUpLoadProducts. Tables[0] holds up to 10 with no EcShopSyncUpLoadProductsPrice
        /// row yet. Tables[1] holds up to 50 whose stored price row differs in any of Price,
        /// CostPrice or PrePrice1 to PrePrice6. Unlike Sync_Products, this also reads CostPrice,
        /// from the CKCB price type.
        /// </summary>
        public override List<Models.Model.ProductInfo> Sync_Price(IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            #region 构造查询sql

            string s_ProductClassids = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                s_ProductClassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            string ls_ThreeWhere = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // The batch first stores the nine current price lookups per product in #ptype, then
            // joins that table to the stored price rows, so each comparison reads plain columns.
            // The class filter {0} is applied while #ptype is filled. The closing DROP TABLE
            // removes #ptype so a later batch on the same session can run SELECT INTO #ptype
            // again, which fails while the table exists.
            string ls_ThreeWhere2 = @" 
                			SELECT a.typeid,a.usercode,a.fullname ,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='LSSJ1' and Ptypeid=a.typeid),0) as Price,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='CKCB' and Ptypeid=a.typeid),0) as CostPrice,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ1' and Ptypeid=a.typeid),0) as PreSalePrice1,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ2' and Ptypeid=a.typeid),0) as PreSalePrice2,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ3' and Ptypeid=a.typeid),0) as PreSalePrice3,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ4' and Ptypeid=a.typeid),0) as PreSalePrice4,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ5' and Ptypeid=a.typeid),0) as PreSalePrice5,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ6' and Ptypeid=a.typeid),0) as PreSalePrice6
                INTO #ptype
                from ptype a 
                where a.deleted=0 and a.stop=0 and a.soncount=0 and a.typeid!='00000'
                and a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) {0}
				SELECT TOP 50 * 
				FROM #ptype AS a 
                INNER JOIN  EcShopSyncUpLoadProductsPrice c 
                    on (c.Price!= a.price 
                        or c.CostPrice!=a.CostPrice
                        or c.PrePrice1!=a.PreSalePrice1
                        or c.PrePrice2!=a.PreSalePrice2
                        or c.PrePrice3!=a.PreSalePrice3
                        or c.PrePrice4!=a.PreSalePrice4
                        or c.PrePrice5!=a.PreSalePrice5
                        or c.PrePrice6!=a.PreSalePrice6)
                        and c.ptypeid=a.typeid 
					order by a.usercode

                DROP TABLE #ptype";

            string ls_Select = @"
                select top 10 a.typeid,a.usercode,a.fullname ,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='LSSJ1' and Ptypeid=a.typeid),0) as Price,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='CKCB' and Ptypeid=a.typeid),0) as CostPrice,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ1' and Ptypeid=a.typeid),0) as PreSalePrice1,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ2' and Ptypeid=a.typeid),0) as PreSalePrice2,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ3' and Ptypeid=a.typeid),0) as PreSalePrice3,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ4' and Ptypeid=a.typeid),0) as PreSalePrice4,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ5' and Ptypeid=a.typeid),0) as PreSalePrice5,
                isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ6' and Ptypeid=a.typeid),0) as PreSalePrice6
                from ptype a 
                where a.deleted=0 and a.stop=0 and a.soncount=0 and a.typeid!='00000'
                 and 
                a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";

            #endregion
            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
            // ls_ThreeWhere2 has a single {0}, so it gets only the class filter, while the first
            // statement gets both the selection filter and the class filter. The semicolon makes
            // one batch that yields two tables.
            DataSet ds = db.GetDataSet(string.Format(ls_Select, ls_ThreeWhere, s_ProductClassids) + ";" + string.Format(ls_ThreeWhere2, s_ProductClassids));
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Models.Model.ProductInfo p = new Models.Model.ProductInfo();
                    p.ProductID = dt.Rows[i]["typeid"].ToString();
                    p.ProductNo = dt.Rows[i]["usercode"].ToString();
                    p.ProductName = dt.Rows[i]["fullname"].ToString();
                    p.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                    p.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                    p.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                    p.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                    p.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                    p.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                    p.PrePrice7 = 0;
                    p.PrePrice8 = 0;
                    p.PrePrice9 = 0;
                    p.PrePrice10 = 0;
                    p.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                    p.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());
                    p.ColorSize = Common.GetColorSizeByPId(db, dt.Rows[i]["typeid"].ToString());
                    if (!list.Exists(x => x.ProductNo == p.ProductNo))
                    {
                        list.Add(p);
                    }
                }
            }
            DataTable dt1 = ds.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    Models.Model.ProductInfo p1 = new Models.Model.ProductInfo();
                    p1.ProductID = dt1.Rows[i]["typeid"].ToString();
                    p1.ProductNo = dt1.Rows[i]["usercode"].ToString();
                    p1.ProductName = dt1.Rows[i]["fullname"].ToString();
                    p1.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice1"].ToString());
                    p1.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice2"].ToString());
                    p1.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice3"].ToString());
                    p1.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice4"].ToString());
                    p1.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice5"].ToString());
                    p1.PrePrice6 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice6"].ToString());
                    p1.PrePrice7 = 0;
                    p1.PrePrice8 = 0;
                    p1.PrePrice9 = 0;
                    p1.PrePrice10 = 0;
                    p1.CostPrice = ConvertHelper.ToDecimal(dt1.Rows[i]["CostPrice"].ToString());
                    p1.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["Price"].ToString());
                    p1.ColorSize = Common.GetColorSizeByPId(db, dt1.Rows[i]["typeid"].ToString());
                    // A product already taken from Tables[0] with the same usercode is not added
                    // again.
                    if (!list.Exists(x => x.ProductNo == p1.ProductNo))
                    {
                        list.Add(p1);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns chosen products on demand, with no TOP limit. ptypeids is a comma-separated list
        /// whose entries may be wrapped in single quotes. An empty value or "-1" drops the id
        /// filter and returns every product with deleted, stop and soncount 0. Returns null, not an
        /// empty list, when nothing matches.
        /// </summary>
        public override List<Models.Model.ProductInfo> GetSyncSoftProductsHand(IDataBase db, Models.Model.ShopInfo si, string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            #region 构造查询sql

         

            string ls_ThreeWhere2 = "";
            // Each id becomes its own bound parameter. For example, "'A01', 'B''2'" is split,
            // trimmed and unquoted to A01 and B'2, bound as ptypeid0 and ptypeid1, and the filter
            // reads and a.typeid in (@ptypeid0,@ptypeid1).
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                List<string> paramNames = new List<string>();
                string[] ids = ptypeids.Split(',');
                for (int k = 0; k < ids.Length; k++)
                {
                    string id = ids[k].Trim();
                    // The length test keeps a lone quote from being treated as a wrapped value,
                    // which would pass -1 to Substring and throw.
                    if (id.Length >= 2 && id.StartsWith("'") && id.EndsWith("'"))
                    {
                        id = id.Substring(1, id.Length - 2).Replace("''", "'");
                    }
                    string paramName = "ptypeid" + k;
                    // Parameters are attached to db before GetDataTable runs, which is why they
                    // are added here ahead of the query. An empty entry, such as one from a
                    // trailing comma, is bound as an empty string.
                    db.AddInParam(paramName, id);
                    paramNames.Add("@" + paramName);
                }
                ls_ThreeWhere2 = "and  a.typeid in (" + string.Join(",", paramNames.ToArray()) + ")";
            }
            string ls_Select = @"select a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,
a.comment,a.coloridlist,a.sizeidlist,a.FormatID,
isnull((select  top 1 price from PtypePrice where PriceTypeid='LSSJ1' and Ptypeid=a.typeid),0) as Price,
isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ1' and Ptypeid=a.typeid),0) as PreSalePrice1,
isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ2' and Ptypeid=a.typeid),0) as PreSalePrice2,
isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ3' and Ptypeid=a.typeid),0) as PreSalePrice3,
isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ4' and Ptypeid=a.typeid),0) as PreSalePrice4,
isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ5' and Ptypeid=a.typeid),0) as PreSalePrice5,
isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ6' and Ptypeid=a.typeid),0) as PreSalePrice6
from ptype a 
where a.deleted=0 and a.stop=0  and a.soncount=0 and a.typeid!='00000'
 
  " + ls_ThreeWhere2 + @" order by a.usercode ";
            #endregion
            DataTable dt = db.GetDataTable(ls_Select);
            if ((dt == null) || (dt.Rows.Count == 0))
            {
                // Callers receive null here instead of an empty list and must check for it.
                return null;
            }

            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.ProductInfo p = new Models.Model.ProductInfo();
                p.ProductID = dt.Rows[i]["typeid"].ToString();
                p.ProductNo = dt.Rows[i]["usercode"].ToString();
                p.ProductName = dt.Rows[i]["fullname"].ToString();
                p.Area = dt.Rows[i]["area"].ToString();
                p.PComment = dt.Rows[i]["comment"].ToString();
                p.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                p.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                p.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                p.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                p.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                p.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                p.PrePrice7 = 0;
                p.PrePrice8 = 0;
                p.PrePrice9 = 0;
                p.PrePrice10 = 0;
                p.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                p.Standard = dt.Rows[i]["Standard"].ToString();
                p.Type = dt.Rows[i]["type"].ToString();
                p.Unit = dt.Rows[i]["unit1"].ToString();
                p.BigUnit = dt.Rows[i]["unit2"].ToString();
                p.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                p.BarCode = dt.Rows[i]["BarCode"].ToString();
                p.PYCode = dt.Rows[i]["namepy"].ToString();
                p.ShortName = dt.Rows[i]["name"].ToString();
                p.FormatID = ConvertHelper.ToInt32(dt.Rows[i]["FormatID"].ToString());
                p.ColorIdList = dt.Rows[i]["coloridlist"].ToString();
                p.SizeIdList = dt.Rows[i]["sizeidlist"].ToString();
                p.ColorSize = Common.GetColorSizeByPId(db, dt.Rows[i]["typeid"].ToString());
                if (!list.Exists(x => x.ProductNo == p.ProductNo))
                {
                    list.Add(p);
                }
            }


            return list;



        }

        /// <summary>
        /// Returns up to 20 uploaded products to remove. These are products whose ptype row now has
        /// deleted or stop set, and products whose PtypeID is not among ptype rows with soncount 0
        /// other than '00000'. Only ProductID and ProductNo are filled. An exception is logged and
        /// null is returned instead of an empty list, so callers must tell the two apart.
        /// </summary>
        public override List<Models.Model.ProductInfo> Sync_DelProducts(IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            try
            {
                List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
                DataTable dt = db.GetDataTable(@"
                    select top 20 * from ( 
                    select  * from EcShopSyncUpLoadProducts 
                    where PtypeID in(select typeid from ptype  where (deleted=1 or stop=1) and  soncount=0 and typeid!='00000')
                    union all
                    select * from EcShopSyncUpLoadProducts 
                    where PtypeID not in(select typeid from ptype  where  soncount=0 and typeid!='00000')
                    ) as c
                ");

                // Rows come from SELECT * on EcShopSyncUpLoadProducts, so only the PtypeID and
                // ProductNo columns are read from them.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Models.Model.ProductInfo p = new Models.Model.ProductInfo();
                    p.ProductID = dt.Rows[i]["PtypeID"].ToString();
                    p.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                    list.Add(p);
                }

                return list;
            }
            catch (Exception e)
            {
                // Only the exception message is written to the log; control then falls through to
                // return null.
                ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                log.Caption = "返回管家婆软件删除或停用的商品信息出错";
                log.Content.AppendNewLine(e.Message);
                log.WriteLog(LogType.Error);
            }
            return null;
        }

        /// <summary>
        /// Returns stock quantities to send, built from three UNION ALL parts. The first gives up
        /// to 100 totals per KtypeId, product, colour and size for uploaded products. It keeps only
        /// totals where EcShopSyncProductStockCounts has no row with the same ProductNo, KtypeID
        /// and Qty, meaning new or changed nonzero quantities. The second and third each give up to
        /// 20 stored nonzero records to reset to 0. The second covers records whose ProductNo no
        /// longer appears in Goodsstockdetail; the third covers records whose total across all
        /// KtypeIds is now 0.
        /// </summary>
        public override List<Models.Model.GoodsInfo> Sync_Counts(IDataBase db, Models.Model.ShopInfo si)
        {

            if (db == null)
                db = DatabaseContext.GetSoftDB();


            db.PageSize = 100;


            string s_ProductClassids = string.Empty;
            // The class filter is inserted after WHERE 1 = 1 in the first part only, so the two
            // reset parts cover all classes.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                s_ProductClassids = " and p.parid in(select ProductClassid from EcShopProductClass)";
            }
            // The first part builds ProductNo in SQL as UserCode + '~' + colour name + '~' + size
            // name, so it can be matched against the stored ProductNo. The reset parts return the
            // stored ProductNo in the usercode column, with empty ColorText and SizeText.
            string ls_Select = @"
--新增和修改的库存记录
SELECT TOP 100 A.TypeID, A.UserCode, A.FullName, A.Qty, A.KtypeId, A.KUserCode,
        A.KFullName, A.ColorText, A.SizeText
FROM    ( SELECT 
                    p.TypeID, P.UserCode, P.FullName, C.Name AS ColorText,
                    S.Name AS SizeText,
                    P.UserCode + '~' + C.Name + '~' + S.Name AS ProductNo,
                    KtypeId, SK.UserCode AS KUserCode,
                    SK.FullName AS KFullName, SUM(Qty) Qty
          FROM      Goodsstockdetail GD
                    JOIN dbo.Stock SK ON SK.TypeID = gd.KtypeId
                    JOIN dbo.Ptype P ON P.TypeID = GD.PtypeId
                    JOIN dbo.Color C ON C.ColorID = GD.ColorId
                    JOIN dbo.Size S ON S.SizeId = GD.SizeId
          WHERE     1 = 1 {0}
GROUP BY            p.TypeID, P.FullName, P.UserCode, C.Name, S.Name,
                    GD.KtypeId, SK.UserCode, SK.FullName ) A
        JOIN dbo.EcShopSyncUpLoadProducts EP ON A.TypeID=EP.PtypeID
        LEFT JOIN dbo.EcShopSyncProductStockCounts EC ON A.ProductNo = EC.ProductNo
                                                         AND A.KtypeId = EC.KtypeID
                                                         AND A.Qty = EC.Qty
WHERE   EC.PtypeID IS NULL and A.Qty<>0
UNION ALL
--库存为0的记录
SELECT TOP 20  EC.PtypeID AS typeid, EC.[ProductNo] AS usercode,
        EC.ProductName AS fullname, 0 AS [Qty], EC.[KtypeID], EC.[KUserCode],
        EC.[KFullName], '' AS ColorText, '' AS SizeText
FROM    EcShopSyncProductStockCounts EC
        LEFT JOIN ( SELECT  C.Name AS ColorText, S.Name AS SizeText,
                            P.UserCode + '~' + C.Name + '~' + S.Name AS ProductNo
                    FROM    Goodsstockdetail GD
                            JOIN dbo.Ptype P ON P.TypeID = GD.PtypeId
                            JOIN dbo.Color C ON C.ColorID = GD.ColorId
                            JOIN dbo.Size S ON S.SizeId = GD.SizeId
                    GROUP BY P.FullName, P.UserCode, C.Name, S.Name ) A ON EC.ProductNo = A.ProductNo 
WHERE   A.ProductNo IS NULL AND EC.Qty<>0
UNION ALL
--库存为0的记录
SELECT TOP 20  EC.PtypeID AS typeid, EC.[ProductNo] AS usercode,
        EC.ProductName AS fullname, 0 AS [Qty], EC.[KtypeID], EC.[KUserCode],
        EC.[KFullName], '' AS ColorText, '' AS SizeText
FROM    EcShopSyncProductStockCounts EC
        LEFT JOIN ( SELECT  C.Name AS ColorText, S.Name AS SizeText,
                            P.UserCode + '~' + C.Name + '~' + S.Name AS ProductNo,sum(qty) as qty
                    FROM    Goodsstockdetail GD
                            JOIN dbo.Ptype P ON P.TypeID = GD.PtypeId
                            JOIN dbo.Color C ON C.ColorID = GD.ColorId
                            JOIN dbo.Size S ON S.SizeId = GD.SizeId
                    GROUP BY P.FullName, P.UserCode, C.Name, S.Name ) A ON EC.ProductNo = A.ProductNo and a.qty=0
WHERE   A.ProductNo IS NOT NULL AND EC.Qty<>0
;";
            DataTable dt = db.GetDataTable(string.Format(ls_Select, s_ProductClassids));

            List<Models.Model.GoodsInfo> list = new List<Models.Model.GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.GoodsInfo p = new Models.Model.GoodsInfo();
                p.ProductID = dt.Rows[i]["typeid"].ToString();
                // Rows that have both ColorText and SizeText get the usercode~colour~size key; for
                // example, A1, Red and M give A1~Red~M. Reset rows have both empty and already
                // carry the full stored key in usercode, so it is used unchanged.
                if (!ValidationHelper.IsNullOrEmpty(dt.Rows[i]["ColorText"].ToString()) && !ValidationHelper.IsNullOrEmpty(dt.Rows[i]["SizeText"].ToString()))
                {
                    p.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + dt.Rows[i]["ColorText"].ToString() + "~" + dt.Rows[i]["SizeText"].ToString();
                }
                else
                {
                    p.ProductNo = dt.Rows[i]["usercode"].ToString();
                }
                p.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                p.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                p.KUserCode = dt.Rows[i]["kusercode"].ToString();
                p.KFullName = dt.Rows[i]["kfullname"].ToString();
                // When ProductNo and KTypeID repeat, the first row returned is kept. A first-part
                // quantity and a reset row for the same key can both appear, and whichever comes
                // first wins.
                if (!list.Exists(x => x.ProductNo == p.ProductNo && x.KTypeID == p.KTypeID))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns a page of 20 products with deleted, stop and soncount 0 that are not yet in
        /// EcShopSyncUpLoadProducts, searched by name and number with LIKE. db must be non-null
        /// because there is no fallback here.
        /// </summary>
        public override List<Models.Model.GoodsInfo> GetSoftNotSucProducts(IDataBase db, Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sql = new StringHelper();
            sql.Append(" ptype a  ");


            StringHelper query_sqlstr = new StringHelper();

            string isPClass = "";
            // This check reads only the first ecshops row and decides the isclass expression for
            // the whole page. When productclassids is unset, every row gets the same fixed value;
            // otherwise each row shows whether its parent is listed in EcShopProductClass.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                isPClass = "(select '是') as isclass";
            }
            else
            {
                isPClass = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }

            query_sqlstr.Append(@"a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + isPClass + "");
            // AddSelect takes the FROM text and the key column, and ColumnNames takes the select
            // list. The filters added next build up on db and are applied when GetResultToTable
            // runs, which also fills rowCount and pageCount.
            db.AddSelect(sql.ToString(), "a.typeid");
            db.ColumnNames = query_sqlstr.ToString();
            db.AddFilter("a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) ");
            db.AddWhere("a.Stop ", "0");//过滤出无效
            db.AddWhere("a.deleted ", "0");//删除的不显示
            db.AddWhere("a.soncount ", "0");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            // A ProductClass of "-1" restricts results to rows with parid '00000'. Any other value
            // matches parid by prefix, so "001" also picks parid 00101. Single quotes are doubled
            // before the value is placed in the LIKE text.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }

            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Models.Model.GoodsInfo> list = new List<Models.Model.GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.GoodsInfo p = new Models.Model.GoodsInfo();
                p.ProductNo = dt.Rows[i]["usercode"].ToString();
                p.ProductName = dt.Rows[i]["fullname"].ToString();
                p.ProductID = dt.Rows[i]["typeid"].ToString();
                p.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                p.IsProductClass = dt.Rows[i]["isclass"].ToString();
                if (!list.Exists(x => x.ProductNo == p.ProductNo))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns a page of 10 products, each expanded to one GoodsInfo per colour and size.
        /// rowCount and pageCount come from the product query, so one page can yield many more
        /// items; for example, 10 products with 2 colours and 3 sizes give 60.
        /// </summary>
        public override List<Models.Model.GoodsInfo> GetSoftProducts(IDataBase db, Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 10;
            StringHelper sql = new StringHelper();
            sql.Append(" ptype a  ");

            StringHelper query_sqlstr = new StringHelper();
            query_sqlstr.Append("a.usercode,a.typeid,a.fullname ");
            db.AddSelect(sql.ToString(), "a.typeid");
            db.ColumnNames = query_sqlstr.ToString();
            db.AddWhere("a.Stop ", "0");//过滤出无效
            db.AddWhere("a.deleted ", "0");//删除的不显示
            db.AddWhere("a.soncount ", "0");
            // Only products with an IsSetRelational=1 row are excluded; uploaded products without
            // that flag still appear.
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }
            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Models.Model.GoodsInfo> list = new List<Models.Model.GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // ColorSize costs one extra query per product on the page.
                ColorSize c = Common.GetColorSizeByPId(db, dt.Rows[i]["typeid"].ToString());
                foreach (Color li in c.Colors)
                {

                    foreach (Size sea in c.Sizes)
                    {
                        Models.Model.GoodsInfo p = new Models.Model.GoodsInfo();
                        p.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + li.Name + "~" + sea.Name;
                        p.ProductName = dt.Rows[i]["fullname"].ToString();
                        p.ProductID = dt.Rows[i]["typeid"].ToString();
                        p.ColorName = li.Name;
                        p.SizeName = sea.Name;
                        if (!list.Exists(x => x.ProductNo == p.ProductNo))
                        {
                            list.Add(p);
                        }
                    }

                }

            }
            return list;
        }

        /// <summary>
        /// Returns a page of 20 rows from EcShopSyncUpLoadProducts, the stored uploaded copies
        /// rather than live ptype data, searched by stored name and number. The class filter
        /// reaches ptype through ptypeid.
        /// </summary>
        public override List<Models.Model.ProductInfo> GetSoftProductBySync(IDataBase db, Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sql = new StringHelper();
            sql.Append(" EcShopSyncUpLoadProducts a  ");

            StringHelper query_sqlstr = new StringHelper();
            query_sqlstr.Append("a.*");
            db.AddSelect(sql.ToString(), "a.ptypeid");
            db.ColumnNames = query_sqlstr.ToString();

            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {

                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {

                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            db.SortColumnNames = "a.ProductNo";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.ProductInfo p = new Models.Model.ProductInfo();
                p.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                p.ProductName = dt.Rows[i]["Productname"].ToString();
                p.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // A DBNull price becomes 0. Other values round-trip through ToString and
                // decimal.Parse, both of which use the current culture.
                p.Price = dt.Rows[i]["Price"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["Price"].ToString());
                p.PrePrice1 = dt.Rows[i]["PrePrice1"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice1"].ToString());
                p.PrePrice2 = dt.Rows[i]["PrePrice2"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice2"].ToString());
                p.PrePrice3 = dt.Rows[i]["PrePrice3"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice3"].ToString());
                p.PrePrice4 = dt.Rows[i]["PrePrice4"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice4"].ToString());
                p.PrePrice5 = dt.Rows[i]["PrePrice5"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice5"].ToString());
                p.PrePrice6 = dt.Rows[i]["PrePrice6"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice6"].ToString());
                p.PrePrice7 = dt.Rows[i]["PrePrice7"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice7"].ToString());
                p.PrePrice8 = dt.Rows[i]["PrePrice8"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice8"].ToString());
                p.PrePrice9 = dt.Rows[i]["PrePrice9"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice9"].ToString());
                p.PrePrice10 = dt.Rows[i]["PrePrice10"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice10"].ToString());
                if (!list.Exists(x => x.ProductNo == p.ProductNo))
                {
                    list.Add(p);
                }

            }
            return list;
        }

        /// <summary>
        /// Returns rows with parid '00000', nonzero soncount and Stop and deleted at 0, keeping one
        /// entry per ClassID.
        /// </summary>
        public override List<Models.Model.ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {

            List<Models.Model.ProductClassInfo> list = new List<Models.Model.ProductClassInfo>();
            DataTable dt = db.GetDataTable("select parid,typeid,fullname from ptype where parid='00000' and soncount<>0 and Stop=0 and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.ProductClassInfo p = new Models.Model.ProductClassInfo();
                p.ClassID = dt.Rows[i]["typeid"].ToString();
                p.ClassName = dt.Rows[i]["fullname"].ToString();
                p.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == p.ClassID))
                {
                    list.Add(p);
                }

            }
            return list;
        }

        /// <summary>
        /// Returns every row with nonzero soncount that is not deleted. Unlike
        /// GetSoftProductFirstClass, it does not filter on Stop, so stopped rows are included.
        /// </summary>
        public override List<Models.Model.ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {

            List<Models.Model.ProductClassInfo> list = new List<Models.Model.ProductClassInfo>();
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.ProductClassInfo p = new Models.Model.ProductClassInfo();
                p.ClassID = dt.Rows[i]["typeid"].ToString();
                p.ClassName = dt.Rows[i]["fullname"].ToString();
                p.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == p.ClassID))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        public override List<Models.Model.ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, String productid)
        {
            List<Models.Model.ProductClassInfo> list = new List<Models.Model.ProductClassInfo>();
            db.AddInParam("parid", productid);
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where parid=@parid and soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.ProductClassInfo p = new Models.Model.ProductClassInfo();
                p.ClassID = dt.Rows[i]["typeid"].ToString();
                p.ClassName = dt.Rows[i]["fullname"].ToString();
                p.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassName == p.ClassName))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// Looks up a non-deleted product by exact usercode through a bound parameter and maps only
        /// the first row if several match. Prices are set to 0 rather than read, ProductNo echoes
        /// the argument, and null is returned when nothing matches.
        /// </summary>
        public override Models.Model.ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            Models.Model.ProductInfo pi = new Models.Model.ProductInfo();
            db.AddInParam("usercode", pusercode);
            DataTable dt1 = db.GetDataTable("select * from ptype where usercode=@usercode and deleted=0");
            if ((dt1 == null) || (dt1.Rows.Count == 0))
            {
                return null;
            }

            pi.Area = dt1.Rows[0]["area"].ToString();
            pi.PComment = dt1.Rows[0]["comment"].ToString();
            pi.PrePrice1 = 0;
            pi.PrePrice2 = 0;
            pi.PrePrice3 = 0;
            pi.Price = 0;
            pi.ProductID = dt1.Rows[0]["typeid"].ToString();
            pi.ProductName = dt1.Rows[0]["fullname"].ToString();
            pi.ProductNo = pusercode;
            pi.Standard = dt1.Rows[0]["standard"].ToString();
            pi.Type = dt1.Rows[0]["type"].ToString();
            pi.Unit = dt1.Rows[0]["unit1"].ToString();
            pi.CSPZ = dt1.Rows[0]["CSPZ"].ToString();
            return pi;
        }

        /// <summary>
        /// Returns a page of 20 stored stock records, searchable by product name, ProductNo,
        /// KFullName and KUserCode. The LEFT JOIN to ptype keeps records whose product row is gone;
        /// their ProductName comes back empty.
        /// </summary>
        public override List<Models.Model.GoodsInfo> GetProductSotckBySync(IDataBase db, Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;

            StringHelper sql = new StringHelper();
            sql.Append(" EcShopSyncProductStockCounts a  ");
            sql.Append(" left join ptype b on a.ptypeid= b.typeid");

            StringHelper query_sqlstr = new StringHelper();
            // ProductName is taken from the live ptype row, while the other columns come from the
            // stored record.
            query_sqlstr.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");
            db.AddSelect(sql.ToString(), "a.PtypeID");
            db.ColumnNames = query_sqlstr.ToString();

            db.AddWhereByTextBox("b.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("a.KFullName", pq.ProductStock, QueryOperator.Like);
            db.AddWhereByTextBox("a.KUserCode", pq.StockCode, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {

                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {

                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            db.SortColumnNames = "a.PtypeID";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Models.Model.GoodsInfo> list = new List<Models.Model.GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.GoodsInfo p = new Models.Model.GoodsInfo();
                p.ProductID = dt.Rows[i]["ptypeid"].ToString();
                p.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                p.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                p.ProductName = dt.Rows[i]["ProductName"].ToString();
                p.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                p.KUserCode = dt.Rows[i]["kusercode"].ToString();
                p.KFullName = dt.Rows[i]["kfullname"].ToString();
                if (!list.Exists(x => x.ProductNo == p.ProductNo && x.KTypeID == p.KTypeID))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// The filter keeps promotion lines whose ptypeid already has an EcShopCXPrice row.
        /// GetSoftUnSynchronizedCXPrice passes the negated form, so each line lands in one of the
        /// two lists.
        /// </summary>
        public override List<Models.Model.CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = "p3.ptypeid in (select ptypeid from EcShopCXPrice e where e.ptypeid=p3.ptypeid)";
            return GetSoftSynchronizCXPrice(db, no, name, sql, current_page, out rowCount, out pageCount);
        }

        public override List<Models.Model.CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = "p3.ptypeid not in (select ptypeid from EcShopCXPrice e where e.ptypeid=p3.ptypeid)";
            return GetSoftSynchronizCXPrice(db, no, name, sql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// e is the LEFT JOINed EcShopPriceTrack. A non-null e.ptypeid means the btype-product pair
        /// is already tracked, and a null one means it is not.
        /// </summary>
        public override List<Models.Model.PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = "e.ptypeid is not null";
            return GetSoftSynchronizPriceTrack(db, no, name, sql, current_page, out rowCount, out pageCount);
        }

        public override List<Models.Model.PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = "e.ptypeid is null";

            return GetSoftSynchronizPriceTrack(db, no, name, sql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Shared by the two PriceTrack lookups. It pages 20 PriceTrace rows whose btype typeid
        /// starts with 00002, with deleted and soncount 0, across all branches, filtered by
        /// usercode and the caller's filterSQL. Each row is then expanded to one PriceTrack per
        /// colour and size.
        /// </summary>
        private List<Models.Model.PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {

            Raldalin.Infrastructure.Utilities.DataBase.IDataBase dbv = DatabaseContext.GetSoftDB();
            var stypeid = dbv.GetString("select StypeID from ecshops");

            db.PageSize = 20;
            StringHelper sql = new StringHelper();


            sql.Append(@"PriceTrace pp join ptype p on pp.ptypeid=p.typeid 
                                             join btype b on pp.btypeid=b.typeid
                                             left join EcShopPriceTrack e on e.btypeid=b.typeid and e.ptypeid=pp.ptypeid");

            StringHelper query_sqlstr = new StringHelper();
            query_sqlstr.Append(@"pp.ptypeid,p.usercode,pp.btypeid,pp.costprice, isnull(pp.SalePrice,0)  as SalePrice,b.usercode as busercode");

            // These fixed filters are added before the caller's filterSQL, and all are combined
            // when GetResultToTable runs.
            db.AddFilter("b.typeid like '00002%'");//过滤出客户
            db.AddWhere("b.deleted", "0");//过滤出未删除的
            db.AddWhere("b.soncount", "0");

            db.AddSelect(sql.ToString(), "pp.ptypeid");
            db.ColumnNames = query_sqlstr.ToString();
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);

            // filterSQL is added as raw SQL text, so it must use the aliases from the FROM text,
            // such as e and pp.
            db.AddFilter(filterSQL);


            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Models.Model.PriceTrack> list = new List<Models.Model.PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ColorSize li = Common.GetColorSizeByPId(db, dt.Rows[i]["ptypeid"].ToString());

                    foreach (Color c in li.Colors)
                    {
                        foreach (Size s in li.Sizes)
                        {
                            Models.Model.PriceTrack m = new Models.Model.PriceTrack();
                            m.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                            m.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + c.Name + "~" + s.Name;
                            m.BUserCode = dt.Rows[i]["busercode"].ToString();
                            m.BtypeID = dt.Rows[i]["btypeid"].ToString();
                            m.SalePrice = dt.Rows[i]["SalePrice"].ToString();

                            m.UnitID = "0";
                            m.UnitRate = "1";
                            m.UnitName = "个";

                            if (!list.Contains(m))
                            {
                                list.Add(m);
                            }

                        }

                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Shared by the two promotion lookups. It repeats the query of Sync_CXPrice through the
        /// paged builder, 20 rows a page, filtering on p.deleted and p.soncount but not p.stop.
        /// Each line is expanded to one CXPrice per size, using the row's colour.
        /// </summary>
        private List<Models.Model.CXPrice> GetSoftSynchronizCXPrice(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {

            db.PageSize = 20;
            StringHelper sql = new StringHelper();
            sql.Append(@"DlyNdxProm p1,DlySaleProm p2,DlySaleP_CXD p3 ,ptype p");

            StringHelper query_sqlstr = new StringHelper();
            query_sqlstr.Append(@"'0' as btypeid,p3.ptypeid,p1.StartDate,p1.OverDate,p3.SalePromPrice as SalePrice,p.usercode,
                (select [name] from [color] where colorid=p3.colorid) as ColorText,
                '均码'  as SizeText
                ,'0' as busercode,p3.colorid");


            // The FROM text lists the four tables separated by commas, so their join conditions
            // are supplied here as a filter.
            db.AddFilter("p1.projectid=p2.projectid and p2.vchcode=p3.vchcode and p.typeid=p3.ptypeid and p3.ptypeid is not null and p2.VchTypeID=8");
            db.AddWhere("p.deleted", "0");//过滤出未删除的
            db.AddWhere("p.soncount", "0");

            db.AddSelect(sql.ToString(), "p3.ptypeid");
            db.ColumnNames = query_sqlstr.ToString();
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);

            db.AddFilter(filterSQL);


            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Models.Model.CXPrice> list = new List<Models.Model.CXPrice>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The colour text is read once per row and reused for every size, so all keys
                    // from one line share the same colour part.
                    string colortext = dt.Rows[i]["ColorText"].ToString();

                    ColorSize li = Common.GetColorSizeByPId(db, dt.Rows[i]["ptypeid"].ToString());
                    foreach (Size s in li.Sizes)
                    {
                        Models.Model.CXPrice m = new Models.Model.CXPrice();
                        m.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                        m.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + colortext + "~" + s.Name;
                        m.BUserCode = dt.Rows[i]["busercode"].ToString();
                        m.BtypeID = dt.Rows[i]["btypeid"].ToString();
                        m.PromotePrice = dt.Rows[i]["SalePrice"].ToString();

                        m.StartDate = ConvertHelper.ToDateTime(dt.Rows[i]["StartDate"].ToString());
                        m.EndDate = ConvertHelper.ToDateTime(dt.Rows[i]["OverDate"].ToString());
                        if (!list.Contains(m))
                        {
                            list.Add(m);
                        }
                    }
                }
            }
            return list;
        }
    }
}
