/*
 * Imports online-shop member recharge records and return orders into the bill tables DlyNdx,
 * Bakdly and bakdlydetail, giving each record its own database transaction. Both import methods
 * follow the same path. Each builds a bill number from the record's IDs and looks it up in DlyNdx;
 * a record that is already there is skipped but still reported as done. Otherwise the method opens
 * a transaction, resolves the counterpart, employee and warehouse IDs, inserts a header row, reads
 * back that header's Vchcode, and inserts detail rows keyed by it. A per-record failure counter
 * and an isroll flag decide between rollback and commit. Both methods return the IDs of committed
 * or already-present records joined by commas; the recharge import rethrows exceptions, while the
 * return import logs them and continues.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_jia_Top51
{
    /// <summary>
    /// Function:远程购物订单类.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// 导入会员充值单数据.
        /// </summary>
        /// <param name="db">数据操作对象.</param>
        /// <param name="li">会员充值单信息集合.</param>
        /// <param name="si">店铺信息.</param>
        /// <returns>导入成功的会员充值单ID，用逗号分隔开来.</returns>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        { 
            // When no database object is passed, the soft database from DatabaseContext is used
            // instead; every parameter, query, insert and transaction below goes through this one
            // object.
            if (db == null)
            {
               db = DatabaseContext.GetSoftDB();
            }

            // Counts records whose Bakdly row was written while no failure had been recorded for
            // that record.
            int allcount = 0;
            // Collects the UID of each record that was committed or found already imported, each
            // UID followed by a comma.
            string sucWucLID = "";
            // Bill type used both for the duplicate lookup and as the inserted VchType; the two
            // must stay the same, or an imported record would not be found and would be inserted
            // again.
            string btypename = "4";
            foreach (WebUserChargeLog wucl in li)
            {
                try
                {
                    // Failure counter for the current record only; it is reset each iteration, so
                    // one bad record never forces another to roll back.
                    int num = 0;
                    //判断是否已导入
                    db.AddInParam("billcode", "366ec_UC_" + wucl.UserID.ToString() + "-" + wucl.SerialNumber + "_" + wucl.UID.ToString());
                    // The billcode added just above is built the same way as the Number inserted
                    // later; for example, UserID 7, SerialNumber S1 and UID 42 give
                    // 366ec_UC_7-S1_42.
                    db.AddInParam("BillType", btypename);
                    // A row with the same number and bill type means this recharge was imported
                    // before.
                    DataTable _dt = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    // Only a null or empty result leads to an import; a match goes to the
                    // already-imported branch.
                    if (_dt == null || _dt.Rows.Count == 0)
                    {
                        // Set by any failed step; it decides at the end whether the transaction is
                        // rolled back or committed.
                        bool isroll = false;

                        // The transaction opens before the counterpart lookup, so the lookup,
                        // header insert, read-back and Bakdly insert all run inside it.
                        db.BeginTransaction();
                        //业务员指的是平台账户
                        string btypeid = "";
                        // Stays false when UserCode is empty or matches no counterpart; the record
                        // is then rolled back and left out of the returned list.
                        bool ishavebtype = false;
                        if (!ValidationHelper.IsNullOrEmpty(wucl.UserCode.ToString()))
                        {
                            // The counterpart (btype) is found by the record's UserCode through
                            // the configured sync factory; its BtypeID becomes the bill's btypeid.
                            BtypeInfo bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, wucl.UserCode.ToString());
                            if (bi == null)
                            {
                                ishavebtype = false;
                            }
                            else
                            {
                                ishavebtype = true;
                                btypeid = bi.BtypeID;
                            }
                        }

                        //判断客户是否存在
                        if (ishavebtype)
                        {
                            //会计期间
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);

                            // The department, class, employee and warehouse IDs come from the shop
                            // settings, not from the recharge record.
                            string dtypeID = si.DtypeID;
                            string stypeID = si.StypeID;
                            string etypeID = si.EtypeID;
                            string ktypeID = si.KtypeID;

                            //插入会员充值主表

                            db.AddInParam("Date", wucl.Createtime.ToString("yyyy-MM-dd"));//日期
                            // Must match the billcode used in the duplicate check and in the
                            // read-back below.
                            db.AddInParam("Number", "366ec_UC_" + wucl.UserID.ToString() + "-" + wucl.SerialNumber + "_" + wucl.UID.ToString());//单号
                            db.AddInParam("VchType", btypename);//单据类型
                            // Summary keeps at most the first 100 characters of Description; a
                            // 130-character description stores only characters 0 to 99.
                            db.AddInParam("Summary", wucl.Description.Length > 100 ? wucl.Description.Substring(0, 100) : wucl.Description);//摘要
                            db.AddInParam("Comment", 0);//备注
                            db.AddInParam("btypeid", btypeid);//往来单位ID
                            db.AddInParam("etypeid", etypeID);//职员ID
                            db.AddInParam("ktypeid", ktypeID);//仓库ID
                            db.AddInParam("ktypeid2", "");//仓库ID2
                            // The header is written unchecked (ifcheck f), as a draft (draft 1),
                            // and with red-word F.
                            db.AddInParam("ifcheck", "f");//是否审核
                            db.AddInParam("checke", "");//审核人(null)
                            db.AddInParam("Period", period);//期间
                            db.AddInParam("inputno", etypeID);//制单人
                            db.AddInParam("draft", 1);//是否草稿
                            db.AddInParam("redword", "F");//红蓝单
                            // BMoney is bound as nTotal and lands in the Total column.
                            db.AddInParam("nTotal", wucl.BMoney);//商品总额

                            #region --机构与账套

                            db.AddInParam("redword", "F");//红蓝单
                            // PHID and Branchid are fixed values, and Dtypeid comes from the shop;
                            // the same Branchid constant is written to the Bakdly row.
                            db.AddInParam("PHID", "4");//单据来源表
                            db.AddInParam("Branchid", "0000100001");//机构ID
                            db.AddInParam("Dtypeid", dtypeID);//账套ID，可以做统计

                            #endregion

                            // Each VALUES name must match a parameter added above; @nTotal feeds
                            // Total and @Period feeds period.
                            string sql = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
                                                         [Number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [inputno],
	                                                     [draft],
	                                                     [Total],
                                                         [redword],
                                                         [PHID],
                                                         [Branchid],
                                                         [Dtypeid]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
                                                         @Number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @Comment,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @checke,
	                                                     @Period,
	                                                     @inputno,
	                                                     @draft,
	                                                     @nTotal,
	                                                     @redword,
                                                         @PHID,
                                                         @Branchid,
                                                         @Dtypeid
                                                    )";

                            //执行插入sql

                            bool boolResult = db.ExecSQL(sql);
                            // A failed header insert skips all Bakdly work and leads straight to
                            // rollback.
                            if (!boolResult)
                            {
                                isroll = true;
                            }
                            else
                            {
                                string sortNdxID = "";
                                // Uses the same bill number and type as the insert, to find the
                                // header row just written.
                                db.AddInParam("billcode", "366ec_UC_" + wucl.UserID.ToString() + "-" + wucl.SerialNumber + "_" + wucl.UID.ToString());
                                db.AddInParam("BillType", btypename);
                                // Reads back the header's Vchcode, which links the Bakdly row to
                                // this header.
                                DataTable _dsortNdxID = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                                // If the header can't be read back, isroll is set; the Bakdly
                                // insert still runs with an empty vchcode, and the transaction is
                                // rolled back afterwards.
                                if (_dsortNdxID == null || _dsortNdxID.Rows.Count == 0)
                                {
                                    isroll = true;
                                }
                                else
                                {
                                    sortNdxID = _dsortNdxID.Rows[0]["Vchcode"].ToString();
                                }


                                // Fixed account ID written to the Bakdly AtypeId column.
                                string atypeid = "000010000300001";

                                db.AddInParam("BillNumberId", sortNdxID);
                                db.AddInParam("BillType", btypename);
                                // The Bakdly Comment keeps up to 150 characters of Description,
                                // more than the 100 kept in the header summary.
                                db.AddInParam("Comment", wucl.Description.Length > 150 ? wucl.Description.Substring(0, 150) : wucl.Description);//备注
                                db.AddInParam("gatypeId", atypeid);//账户id
                                // The same BMoney as the header total, so the header and the
                                // Bakdly row carry equal amounts.
                                db.AddInParam("total", wucl.BMoney);//商品总额
                                db.AddInParam("btypeid", btypeid);//往来单位
                                db.AddInParam("etypeid", etypeID);//职员ID
                                // The Bakdly date is the import day, unlike the header date, which
                                // comes from the recharge's Createtime.
                                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));//日期
                                db.AddInParam("usedtype", "1");//类型
                                db.AddInParam("Dtypeid", dtypeID);//账套id
                                db.AddInParam("Branchid", "0000100001");//机构ID


                                // usedtype is written as the literal '1' inside the statement.
                                string sqlBanDly = @"insert into [Bakdly]
                                                               ([vchcode],
                                                                [vchtype],
                                                                [Comment],
                                                                [AtypeId],
                                                                [total],
                                                                [btypeid],
                                                                [etypeid],
                                                                [date],
                                                                [usedtype],
                                                                [dtypeid],
                                                                [Branchid]
                                                                )
                                                                values(
                                                                @BillNumberId,
                                                                @BillType,
                                                                @Comment,
                                                                @gatypeId,
                                                                @total,
                                                                @btypeid,
                                                                @etypeid,
                                                                @date,
                                                                '1',
                                                                @Dtypeid,
                                                                @Branchid
                                                                )";

                                bool issucBanDly = db.ExecSQL(sqlBanDly);

                                // A failed Bakdly insert raises num; a successful one adds to
                                // allcount only while num is still zero.
                                if (!issucBanDly)
                                {
                                    num++;
                                }
                                else
                                {
                                    if (num <= 0)
                                    {
                                        allcount++;
                                    }
                                }
                                // Any failure recorded in num becomes a rollback, so a header is
                                // never committed without its Bakdly row.
                                if (num > 0)
                                {
                                    isroll = true;
                                }
                            }

                            // The record is committed only when the header insert, the read-back
                            // and the Bakdly insert all succeeded.
                            if (isroll)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                // Only committed records and already-imported ones appear in the
                                // result.
                                sucWucLID += wucl.UID.ToString() + ",";
                            }
                        }
                        else
                        {
                            // No counterpart was found: the open transaction is closed by
                            // rollback, and the record is skipped without being reported.
                            db.RollbackTransaction();
                            continue;
                        }
                    }
                    else
                    {
                        //已导入
                        sucWucLID += wucl.UID.ToString() + ",";
                        // The UID was appended even though nothing was written, so on a re-run
                        // earlier imports are still reported as successful.
                        continue;
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception rolls back the current record and is rethrown, which ends the
                    // loop. Records committed earlier stay committed, and the IDs gathered so far
                    // are not returned.
                    db.RollbackTransaction();
                    throw ex;
                }
            }
            // At this point the list ends with a comma (UIDs 42 and 43 give "42,43,"); it goes
            // through StringHelper.LostStr with the separator before being returned.
            sucWucLID = StringHelper.LostStr(sucWucLID, ",");
            return sucWucLID;
        }
        /// <summary>
        /// 退货单导入
        /// </summary>
        /// <param name="db">数据操作对象.</param>
        /// <param name="li">订单信息集合.</param>
        /// <param name="si">店铺信息.</param>
        /// <returns>导入成功的订单ID，用逗号分隔开来.</returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> li, ShopInfo si)
        {
            // Same database fallback as the recharge import; each order gets its own transaction,
            // and exceptions are logged rather than rethrown.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }

            int allcount = 0;
            // Collects the RID, not the OrderID, of each order that was committed or found already
            // imported.
            string sucOrderID = "";
            // Return-bill type shared by the duplicate check, the DlyNdx and Bakdly inserts, and
            // the read-backs of Vchcode and dlyorder.
            string btypename = "45";
            foreach (OrderInfo orderinfo in li)
            {
                try
                {
                    int num = 0;
                    //判断是否已导入
                    db.AddInParam("billcode", "366ecTH_" + orderinfo.OrderID + "_" + orderinfo.RID);
                    // Bill number is 366ecTH_ plus OrderID and RID; order A1 with RID 5 gives
                    // 366ecTH_A1_5, so returns that share an OrderID but differ in RID get
                    // different numbers.
                    db.AddInParam("BillType", btypename);
                    // Unlike the recharge check, this lookup has no top 1, but any returned row
                    // still counts as already imported.
                    DataTable _dt = db.GetDataTable("select vchcode from Dlyndx where Number=@billcode and vchtype=@BillType");
                    if (_dt == null || _dt.Rows.Count == 0)
                    {
                        bool isroll = false;


                        // The transaction opens before the period and ID lookups, so everything up
                        // to commit or rollback runs inside it.
                        db.BeginTransaction();

                        //会计期间
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);

                        string dep = si.DtypeID;
                        string stypeID = si.StypeID;
                        // Counterpart is the MemberCode match if one exists, else the shop's
                        // default BtypeID; unlike the recharge import, a missing counterpart does
                        // not abort the order.
                        string bytpeId = "";
                        if (ValidationHelper.IsNullOrEmpty(orderinfo.MemberCode.ToString()))
                        {
                            bytpeId = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderinfo.MemberCode.ToString());
                            if (bi == null)
                            {
                                bytpeId = si.BtypeID;
                            }
                            else
                            {
                                bytpeId = bi.BtypeID;
                            }
                        }
                        // Employee is resolved the same way from Employee, falling back to the
                        // shop's EtypeID; it is also written as the bill's maker (inputno).
                        string etpeyId = "";
                        if (ValidationHelper.IsNullOrEmpty(orderinfo.Employee.ToString()))
                        {
                            etpeyId = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo ppi = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderinfo.Employee.ToString());
                            if (ppi == null)
                            {
                                etpeyId = si.EtypeID;
                            }
                            else
                            {
                                etpeyId = ppi.EtypeID;
                            }
                        }

                        // Warehouse is resolved from KUserCode, falling back to the shop's
                        // KtypeID; it is used for both the header and every Bakdly line.
                        string ktypeID = "";
                        if (ValidationHelper.IsNullOrEmpty(orderinfo.KUserCode.ToString()))
                        {
                            ktypeID = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ki = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderinfo.KUserCode.ToString());
                            if (ki == null)
                            {
                                ktypeID = si.KtypeID;
                            }
                            else
                            {
                                ktypeID = ki.KtypeID;
                            }
                        }

                        //插dlyndx

                        db.AddInParam("BillCode", "366ecTH_" + orderinfo.OrderID + "_" + orderinfo.RID);//单号
                        db.AddInParam("BillDate", orderinfo.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", btypename);//单据类型
                        // The header summary receives the buyer memo cut to 250 characters by
                        // SubOrderCommentLength; the local Explain string built next is written
                        // only to the detail rows.
                        db.AddInParam("Explain", SubOrderCommentLength(orderinfo.BuyerMemo, 250));//备注摘要  
                        // Starts with the 366ec: prefix, and each shop flag equal to "1" appends a
                        // labelled field plus a space; with only orderno on and OrderID A1, it
                        // becomes "366ec:订单号：A1 ".
                        string Explain = "366ec:";
                        if (si.orderno == "1")
                        {
                            Explain += "订单号：" + orderinfo.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            Explain += "收货人：" + orderinfo.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            Explain += "手机：" + orderinfo.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            Explain += "电话：" + orderinfo.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            Explain += "收货地址：" + orderinfo.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            Explain += "配送方式：" + orderinfo.DlyName + orderinfo.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            Explain += "物流配送费：" + orderinfo.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            Explain += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            Explain += "经手人：" + orderinfo.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            Explain += "运单号：" + orderinfo.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            Explain += "付款方式：" + orderinfo.PayName + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(Explain))
                        {
                            Explain = "网店销售退货单:给【" + orderinfo.AddName + "】,【电话："
                                          + orderinfo.AddMobile + " " + orderinfo.AddTel + "】,配送方式："
                                          + orderinfo.DlyName + ",物流配送费：" + orderinfo.DlyFee;
                        }
                        // Comment is bound as 0 and Checke as a fixed ID; the header is a draft
                        // with ifcheck 0 and red-word F.
                        db.AddInParam("Comment", 0);
                        db.AddInParam("BtypeId", bytpeId);//往来单位ID
                        db.AddInParam("EtypeId", etpeyId);//职员ID
                        db.AddInParam("Ktypeid", ktypeID);//仓库ID
                        db.AddInParam("STypeID", stypeID);//类别ID
                        db.AddInParam("Checke", "00001");//审核人id
                        db.AddInParam("Period", period);//会计期间
                        db.AddInParam("RedWord", "F");//红蓝单
                        db.AddInParam("DtypeId", dep);//账套id   
                        db.AddInParam("draft", "1");//草稿

                        db.AddInParam("TEL", orderinfo.DlyName);//配送方式
                        db.AddInParam("PackWay", "");//交货方式   
                        db.AddInParam("OrderId", 0);//订单id
                        db.AddInParam("waybillcode", orderinfo.TravelNo);//运单号     
                        // FinalFee is only the header's first Total; once every line succeeds,
                        // Total is overwritten with the sum of the tax-inclusive line totals.
                        db.AddInParam("totalmoney", orderinfo.FinalFee);//商品总额
                        db.AddInParam("totalqty", orderinfo.ItemsQty);//商品数量  
                        db.AddInParam("ifcheck", "0");//订单审核状态

                        db.AddInParam("ptypeid", "");

                        // LimitTime is the import day, while the header Date is the order's
                        // CreateTime.
                        db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));//有效日期

                        db.AddInParam("inputno", etpeyId);//制单人
                        db.AddInParam("atypeid", "0000100001");

                        // ItemsQty fills both totalqty and Qty, but only Qty is named in the
                        // insert.
                        db.AddInParam("Qty", orderinfo.ItemsQty);//退货数量

                        #region --机构与账套

                        db.AddInParam("Branchid", "0000100001");//机构ID
                        db.AddInParam("Dtypeid", dep);//账套id

                        #endregion

                        // @Explain feeds summary, @totalmoney feeds Total, and @Qty feeds the Qty
                        // column.
                        string sql = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
                                                         [Number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [inputno],
	                                                     [draft],
	                                                     [redword],
	                                                     [Total],
                                                         [LimitTime],
                                                         [Qty],
                                                         [Branchid],
                                                         [Dtypeid]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @BillDate,
                                                         @BillCode,
	                                                     @BillType,
	                                                     @Explain,
	                                                     @Comment,
	                                                     @BtypeId,
	                                                     @EtypeId,
	                                                     @Ktypeid,
	                                                     @ifcheck,
	                                                     @Checke,
	                                                     @Period,
	                                                     @inputno,
	                                                     @draft,
	                                                     @RedWord,
	                                                     @totalmoney,
                                                         @LimitTime,
                                                         @Qty,
                                                         @Branchid,
                                                         @Dtypeid
                                                    )";

                        //执行插入sql
                        bool boolResult = db.ExecSQL(sql);
                        // A failed header insert leaves isroll set and skips the whole detail
                        // section.
                        if (!boolResult)
                        {
                            isroll = true;
                        }
                        else
                        {
                            string sortNdxID = "";
                            db.AddInParam("billcode", "366ecTH_" + orderinfo.OrderID + "_" + orderinfo.RID);
                            db.AddInParam("BillType", btypename);
                            // Reads back the header's Vchcode, taking the highest one if several
                            // rows share the number and type; it keys every Bakdly row of this
                            // order.
                            DataTable _dsortNdxID = db.GetDataTable("select top 1 vchcode as billNumberId from Dlyndx where Number=@billcode and vchtype=@BillType order by vchcode desc");
                            // On a missing read-back isroll is set, but the detail loop still runs
                            // with an empty key before the final rollback.
                            if (_dsortNdxID == null || _dsortNdxID.Rows.Count == 0)
                            {
                                isroll = true;
                            }
                            else
                            {
                                sortNdxID = _dsortNdxID.Rows[0]["billNumberId"].ToString();
                            }

                            #region --插dlx


                            List<OrderItemInfo> listDetail = orderinfo.OrderItems;
                            // An order with no items is rolled back rather than committed as an
                            // empty bill.
                            if (listDetail == null || listDetail.Count == 0)
                            {
                                isroll = true;
                            }
                            else
                            {

                                // Running sum of the tax-inclusive totals of lines whose Bakdly,
                                // bakdlydetail and success-log writes all succeeded; it becomes
                                // the header Total.
                                decimal _alltotal = 0;
                                #region --订单明细

                                foreach (OrderItemInfo orderdetail in orderinfo.OrderItems)
                                {
                                    string goodsid = "";
                                    // Colour and size IDs default to 1; they keep that value
                                    // whenever the spec string or Props don't allow a lookup.
                                    string colorid = "1";
                                    string sizeid="1";
                                    // ProductNo is split on '~': part 0 is the product code to
                                    // look up, and parts 1 and 2 are the colour and size names.
                                    // For example, A100~Red~L looks up A100 with colour Red and
                                    // size L.
                                    ProductInfo pi = ECSyncFactory.GetProduct().GetProductInfo(db, orderdetail.Goods.ProductNo.Split('~')[0]);
                                   string[] specs = orderdetail.Goods.ProductNo.Split('~');
                                    //判断商品是否存在，不存在的跳过，并记录
                                    if (pi == null)
                                    {
                                        // A missing product counts as a failure, so the whole
                                        // order rolls back. The line is also recorded through
                                        // InsertIntoNotSucOrders, a call made without the db
                                        // object.
                                        num++;
                                        //插入未成功订单数据
                                        new BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(orderinfo.OrderID, orderdetail.Goods.GoodsID.ToString(), orderdetail.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + orderdetail.Goods.ProductNo + "的商品在管家婆软件里不存在", orderinfo.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {

                                        string Clrs = orderdetail.Goods.Props;

                                        string[] Clrsz = (Clrs ?? "").Split(';');

                                        

                                        // A lookup needs non-empty Props and at least three spec
                                        // parts; this check also guarantees that specs[1] and
                                        // specs[2] exist for the switch below.
                                        if (ValidationHelper.IsNullOrEmpty(Clrs) || specs.Length<3)
                                        {
                                           
                                                colorid = "1";
                                                sizeid = "1";
                                            
                                        }
                                        else
                                        {

                                        string zu = pi.CSPZ;
                                        // The product's CSPZ value picks what to look up: 0 both
                                        // colour and size, 1 colour only, 2 size only, anything
                                        // else neither. For example, CSPZ 1 with A100~Red~L takes
                                        // colorid from Red and leaves sizeid at 1.
                                        switch (zu)
                                        {
                                            case "0":
                                                 colorid = GetColorID(db, specs[1].ToString());
                                                 sizeid = GetSizeID(db, specs[2].ToString());
                                                 break;
                                                
                                            case "1":
                                                 colorid =GetColorID(db, specs[1].ToString());
                                                 sizeid = "1";
                                               
                                                break;
                                            case "2":
                                                 colorid = "1";
                                                 sizeid = GetSizeID(db, specs[2].ToString());
                                                break;
                                            case "3":
                                                 colorid = "1";
                                                 sizeid = "1";
                                                break;
                                            default:
                                                  colorid = "1";
                                                 sizeid = "1";
                                               break;
                                        }
                                        }
                                      // The Bakdly ptypeid is the found product's ProductID, not
                                      // the code part of ProductNo.
                                      goodsid = pi.ProductID.ToString();
                                        db.AddInParam("billNumberID", sortNdxID);
                                        db.AddInParam("ptypeid", goodsid);//商品id
                                        // The line date is the import day.
                                        db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));//日期
                                        db.AddInParam("qty", orderdetail.Qty);//数量
                                        db.AddInParam("SalePrice", orderdetail.Price);//单价
                                        // Discount is fixed at 1, so the discount price equals the
                                        // unit price; cost price and serial ID are 0.
                                        db.AddInParam("discount", 1);//折扣
                                        db.AddInParam("DiscountPrice", orderdetail.Price);//折扣单价
                                        db.AddInParam("costprice", 0);//成本价
                                        db.AddInParam("goodsno", 0);//序列id
                                        db.AddInParam("total", orderdetail.Total);//小计



                                        decimal texprice = 0;
                                        decimal texttotal = 0;
                                        // Tax rate is chosen in order: the line's own Tax; if that
                                        // is empty or zero, the shop's importordertax when it is
                                        // set and not "0"; otherwise 0.
                                        string RateStr = orderdetail.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(RateStr) || RateStr == "0" || RateStr == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                RateStr = "0";
                                            }
                                            else
                                            {
                                                RateStr = si.importordertax;
                                            }
                                        }
                                        // With a zero rate, the tax-inclusive price and total
                                        // equal the plain ones.
                                        if (ValidationHelper.IsNullOrEmpty(RateStr) || RateStr == "0" || RateStr == "0.00")
                                        {
                                            texprice = orderdetail.Price;
                                            texttotal = orderdetail.Total;
                                        }
                                        else
                                        {
                                            //含税单价，是单价乘以税率然后加上本身
                                            texprice = orderdetail.Price + orderdetail.Price * decimal.Parse(RateStr) / 100;
                                            // The rate is a percentage: Price 100, Total 200 and
                                            // rate 13 give TaxPrice 113 and TaxTotal 226. A rate
                                            // that decimal.Parse can't read throws and ends in the
                                            // catch below.
                                            texttotal = orderdetail.Total + orderdetail.Total * decimal.Parse(RateStr) / 100;
                                        }


                                        db.AddInParam("TaxPrice", texprice);//含税单价
                                        db.AddInParam("TaxTotal", texttotal);//含税总价
                                        db.AddInParam("Comment", SubOrderCommentLength(Explain, 250));//备注
                                        db.AddInParam("Tax", RateStr);//税率
                                        db.AddInParam("KTypeID", ktypeID);//仓库ID
                                        db.AddInParam("Stypeid", stypeID);//类别ID
                                        db.AddInParam("btypeid", bytpeId);//往来ID
                                        db.AddInParam("VchType", btypename);//单据类型
                                        db.AddInParam("comment", Explain);//备注
                                        // tax_total is bound to texttotal, the tax-inclusive
                                        // figure computed above.
                                        db.AddInParam("tax_total", texttotal);//不含税总价                       
                                        db.AddInParam("discounttotal", orderdetail.Total);//折扣总价
                                        db.AddInParam("colorid", colorid);//颜色
                                        db.AddInParam("sizeid", sizeid);//尺码
                                        db.AddInParam("bargaintotal", orderdetail.Total);//成交总价
                                        db.AddInParam("salemoney", orderdetail.Total);//应收金额



                                        //bakdly
                                        string sqlBanDly = @"insert into bakdly(
                                                                                        [date],
                                                                                        [vchcode],
                                                                                        [atypeid],
                                                                                        [btypeid],
                                                                                        [ptypeid],
                                                                                        [ktypeid],
                                                                                        [qty],
                                                                                        [price],
                                                                                        [total],
                                                                                        [comment],
                                                                                        [TaxPrice],
                                                                                        [TaxTotal],
                                                                                        [Tax],
                                                                                        [VchType],
                                                                                        [usedtype],
                                                                                        [tax_total],
                                                                                        [discounttotal],
                                                                                        [colorid]
                                                                                        )
                                                                                VALUES(
                                                                                        @date,
                                                                                        @billNumberID,
                                                                                        '0000100001',
                                                                                        @btypeid,
                                                                                        @ptypeid,
                                                                                        @KTypeID,
                                                                                        @qty,
                                                                                        @SalePrice,
                                                                                        @total,
                                                                                        @comment,
                                                                                        @TaxPrice,
                                                                                        @TaxTotal,
                                                                                        @Tax,
                                                                                        @VchType,
                                                                                        '1',
                                                                                        @tax_total,
                                                                                        @discounttotal,
                                                                                        @colorid
                                                                                        );";

                                        // atypeid and usedtype are literals in this statement, and
                                        // only colorid is written here; the size goes to
                                        // bakdlydetail.
                                        bool b = db.ExecSQL(sqlBanDly);
                                        // A failed Bakdly row counts as a failure and skips its
                                        // bakdlydetail row.
                                        if (!b)
                                        {
                                            num++;
                                        }
                                        else
                                        {
                                            //获取sortid

                                            string dlysort = "";
                                            db.AddInParam("vchcode", sortNdxID);
                                            db.AddInParam("vchtype", btypename);
                                            // Takes the highest dlyorder in Bakdly for this bill
                                            // and type as the row just inserted; it keys the
                                            // bakdlydetail row.
                                            DataTable _sortid = db.GetDataTable("select top 1 dlyorder from bakdly where vchcode=@vchcode and vchtype=@vchtype order by dlyorder desc");
                                            // If no row comes back, isroll is set and the detail
                                            // insert still runs with an empty dlyorder, before the
                                            // final rollback.
                                            if (_sortid == null || _sortid.Rows.Count == 0)
                                            {
                                                isroll = true;
                                            }
                                            else
                                            {
                                                dlysort = _sortid.Rows[0]["dlyorder"].ToString();
                                            }

                                            db.AddInParam("dlyorder", dlysort);
                                            db.AddInParam("qty", orderdetail.Qty);//数量
                                            db.AddInParam("total", orderdetail.Total);//小计
                                            db.AddInParam("tax_total", texttotal);//不含税总价                       
                                            db.AddInParam("discounttotal", orderdetail.Total);//折扣总价
                                            db.AddInParam("colorid", colorid);//颜色
                                            db.AddInParam("sizeid", sizeid);//尺码
                                            db.AddInParam("bargaintotal", orderdetail.Total);//成交总价
                                            db.AddInParam("salemoney", orderdetail.Total);//应收金额

                                            //过账过表
                                            string sqlBakDlyDetail = @"insert into bakdlydetail(
                                                                                        [dlyorder],
                                                                                        [sizeid],
                                                                                        [colorid],
                                                                                        [qty],
                                                                                        [total],
                                                                                        [tax_total],
                                                                                        [bargaintotal],
                                                                                        [discounttotal],
                                                                                        [salemoney]
                                                                                        )
                                                                                values(
                                                                                        @dlyorder,
                                                                                        @sizeid,
                                                                                        @colorid,
                                                                                        @qty,
                                                                                        @total,
                                                                                        @tax_total,
                                                                                        @bargaintotal,
                                                                                        @discounttotal,
                                                                                        @salemoney
                                                                                        );";
                                            // Writes the line's size, colour, quantity and amounts
                                            // under the Bakdly row's dlyorder.
                                            bool banb = db.ExecSQL(sqlBakDlyDetail);
                                            // A failed bakdlydetail insert counts as a failure.
                                            if (!banb)
                                            {
                                                num++;
                                            }
                                            else
                                            {
                                                // Only lines whose bakdlydetail row was written add
                                                // to the header total.
                                                _alltotal += texttotal;
                                                // The line is also recorded through
                                                // InsertIntoSucTuiHuoOrders, this time on the same
                                                // db; a false return counts as a failure.
                                                if (new BsCode.RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "366ecTH_" + orderinfo.OrderID + "_" + orderinfo.RID, orderdetail.Goods.GoodsID.ToString(), orderdetail.Goods.ProductID.ToString(), si.AppKey, orderinfo.RID))
                                                {
                                                    // allcount grows per successful line only while no
                                                    // earlier step of this order has failed.
                                                    if (num <= 0)
                                                    {
                                                        allcount++;
                                                    }
                                                }
                                                else
                                                {
                                                    num++;
                                                }
                                            }


                                        }

                                    }
                                #endregion
                                }
                                // Any failed line rolls back the whole order, including the lines
                                // already written.
                                if (num > 0)
                                {
                                    isroll = true;
                                }
                                else
                                {
                                    // The header Total becomes the summed tax-inclusive line
                                    // totals; lines of 113 and 226 give 339.
                                    db.AddInParam("_alltotal", _alltotal);
                                    db.AddInParam("billNumberId", sortNdxID);
                                    // The result of this update is not checked, so the order
                                    // commits either way.
                                    db.ExecSQL("update DlyNdx set total=@_alltotal where vchcode=@billNumberId");
                                }
                            #endregion
                            }
                        }

                        // isroll is set by a failed header insert, a missing read-back, an empty
                        // item list or any failed line.
                        if (isroll)
                        {
                            db.RollbackTransaction();

                        }
                        else
                        {
                            // Only a committed order has its RID added to the result.
                            db.CommitTransaction();
                            sucOrderID += orderinfo.RID + ",";
                        }

                    }
                    else
                    {
                        //已导入
                        sucOrderID += orderinfo.RID + ",";
                        // Already-imported orders are reported by RID as well, without any writes.
                        continue;
                    }
                }
                catch (System.Exception ex)
                {
                    // An exception is logged with its message only, the order's transaction is
                    // rolled back, and the loop continues. One bad order doesn't stop the batch,
                    // and it is left out of the result.
                    Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Error);
                    db.RollbackTransaction();
                }
            }
            // The comma-joined RID list goes through StringHelper.LostStr with the separator
            // before being returned.
            sucOrderID = StringHelper.LostStr(sucOrderID, ",");
            return sucOrderID;
        }
    }
}
