/*
 * Imports web-shop records into the accounting database as vouchers: user top-ups and sales
 * returns go into Dlyndx with rows in Bakdly/bakdly, and sales orders go either into DlyNdxOrder
 * with rows in bakdlyorder or into Dlyndx with rows in bakdly, depending on the shop setting. Each
 * import method loops over its records and skips any whose voucher number already exists. For a
 * new record it opens one transaction, inserts the header row, reads back the header's Vchcode,
 * and inserts detail rows keyed by that Vchcode. It commits only when every step succeeded and
 * rolls back otherwise. Every statement goes through the single IDataBase passed in (or
 * DatabaseContext.GetSoftDB() when null), with values bound by AddInParam just before the
 * statement that uses them. GetFinishTuiHuodanOrders reads back imported return vouchers with
 * draft 2 so their RIDs can be matched.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.Base
{
    using Raldalin.Infrastructure.Utilities;
    using Raldalin.Infrastructure.Utilities.DataBase;
    using Raldalin.Business.SyncDo.BsCode;
    using Raldalin.Models.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    /// <summary>
    /// Overrides five members of the Software-level BaseOrder: the top-up import, the return
    /// import, the finished-return query, the order import and the protected outbound-voucher
    /// import it delegates to. Helpers such as GetDTypeId, GetOrderComment and
    /// SubOrderCommentLength are called here without qualification.
    /// </summary>
    public class BaseOrder : Raldalin.Business.SyncDo.Software.BaseOrder
    {

        /// <summary>
        /// Turns each WebUserChargeLog into a voucher of type "4": one Dlyndx header and one Bakdly
        /// detail row, inside a per-record transaction. The result is a comma-separated list of the
        /// UIDs that are now present in Dlyndx, whether they were committed in this call or
        /// imported before. Records that were skipped, rolled back or threw are left out, so the
        /// caller can send them again.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db falls back to the soft database from DatabaseContext, so every later query
            // and insert in the loop shares that one connection object.
            if (db == null) db = DatabaseContext.GetSoftDB();
            // strrowno collects reported UIDs, each followed by a comma. For example, UIDs 12 and
            // 15 give "12,15," before the final trim.
            int NoRow = 0; string strrowno = "";
            // The same VchType string is used for the duplicate lookup, the header insert and the
            // detail insert, so the lookup matches only vouchers this method writes.
            string VchType = "4";
            // Each record has its own try block, so an exception on one top-up is logged and the
            // loop moves on to the next record.
            foreach (WebUserChargeLog c in li)
            {
                // Records whether BeginTransaction ran for this record, so the catch block rolls
                // back only a transaction that was actually opened.
                bool tranOpen = false;
                //查询是否已经同步过
                try
                {
                    // Counts failed detail inserts for this record; any non-zero value forces a
                    // rollback.
                    int AllNoRow = 0;
                    // Voucher number format: "gallelia_UC_" + UserID + "-" + SerialNumber + "_" +
                    // UID. UserID 7, SerialNumber "A9" and UID 31 give "gallelia_UC_7-A9_31". The
                    // identical string is rebuilt for the insert and the read-back, so all three
                    // must stay in step.
                    db.AddInParam("billcode", "gallelia_UC_" + c.UserID.ToString() + "-" + c.SerialNumber + "_" + c.UID.ToString());
                    db.AddInParam("BillType", VchType);
                    // The duplicate check runs before any transaction is opened. A null or empty
                    // result means the top-up has not been imported yet.
                    DataTable ds = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    if (ds == null || ds.Rows.Count == 0)
                    {
                        // startused is set by any failed step and decides between rollback and
                        // commit at the end of this record.
                        bool startused = false;
                        #region 主表
                        //查询客户
                        string btypeid = "";
                        bool bool_btypeid = false;
                        // A top-up is imported only when UserCode maps to an existing customer.
                        // Otherwise it is skipped without a transaction, and its UID is not
                        // reported, so it is sent again.
                        if (ValidationHelper.IsNullOrEmpty(c.UserCode.ToString()))
                        {
                            bool_btypeid = false;
                        }
                        else
                        {
                            // The customer is looked up through the config object with the same
                            // db. A null result leaves bool_btypeid false, so the record is
                            // skipped.
                            BtypeInfo bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, c.UserCode.ToString());
                            if (bi == null)
                            {
                                bool_btypeid = false;
                            }
                            else
                            {
                                bool_btypeid = true;
                                btypeid = bi.BtypeID;
                            }
                        }

                        // Only a matched customer reaches the insert path. The else branch below
                        // skips the record without opening a transaction.
                        if (bool_btypeid)
                        {
                            // The transaction starts only after the customer lookup, so skipped
                            // records have nothing to roll back. From here on, a failure either
                            // sets startused or throws into the catch block, which rolls back.
                            db.BeginTransaction();
                            tranOpen = true;
                            // The accounting period is read through the same db while the
                            // transaction is open and is bound to the header's period column.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            // Department, stype, employee and warehouse ids come from the shop
                            // settings, not from the top-up record.
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;
                            string etypeid = si.EtypeID;
                            string ktypeid = si.KtypeID;
                            // The voucher date is the day the top-up was created, formatted
                            // yyyy-MM-dd. GatheringDate below is set to the day of import instead.
                            db.AddInParam("Date", c.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("Number", "gallelia_UC_" + c.UserID.ToString() + "-" + c.SerialNumber + "_" + c.UID.ToString());
                            db.AddInParam("VchType", VchType);
                            // Summary and Comment are cut to their first 100 characters. A
                            // 130-character description keeps characters 0–99. A null Description
                            // throws here, and the catch block logs it and rolls back.
                            db.AddInParam("Summary", c.Description.Length>100? c.Description.Substring(0, 100):c.Description);
                            db.AddInParam("Comment", c.Description.Length > 100 ? c.Description.Substring(0, 100) : c.Description);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            db.AddInParam("ktypeid2", "");
                            // The header is written with ifcheck "f", draft 1 and redword "F".
                            // GetFinishTuiHuodanOrders relies on draft changing to 2 for return
                            // vouchers, so these literals matter to later reads.
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("checke", "");
                            db.AddInParam("Period", period);
                            db.AddInParam("accounte", "");
                            // inputno is bound to the shop's employee id, the same value bound as
                            // etypeid.
                            db.AddInParam("inputno", etypeid);
                            db.AddInParam("draft", 1);
                            db.AddInParam("DefDiscount", 0);
                            db.AddInParam("redword", "F");
                            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                            // The header Total is the top-up amount BMoney. The single detail row
                            // below carries the same amount.
                            db.AddInParam("nTotal", c.BMoney);
                            db.AddInParam("nYearPeriod", 1);
                            // Parameter names in VALUES must match the AddInParam names bound
                            // above, e.g. @szGatheringDate feeds the GatheringDate column and
                            // @nTotal feeds Total.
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
		                                                     [accounte],
		                                                     [inputno],
		                                                     [draft],
		                                                     [DefDiscount],
		                                                     [redword],
		                                                     [GatheringDate],
		                                                     [Total],
		                                                     [YearPeriod]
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
		                                                     @accounte,	
		                                                     @inputno,
		                                                     @draft,
		                                                     @DefDiscount,
		                                                     @redword,
		                                                     @szGatheringDate,
		                                                     @nTotal,
		                                                     @nYearPeriod
                                                    )";
                            // A failed header insert sets startused. No detail row is attempted,
                            // and the record is rolled back.
                            bool master = db.ExecSQL(sql);
                            if (!master)
                            {
                                startused = true;
                            }
                            else
                            {
                                string billNumberId = "";

                                // The lookup parameters are bound again here, with the same
                                // voucher number as the insert, so the new header's Vchcode can be
                                // read back.
                                db.AddInParam("billcode", "gallelia_UC_" + c.UserID.ToString() + "-" + c.SerialNumber + "_" + c.UID.ToString());
                                db.AddInParam("BillType", VchType);

                                // Reads the Vchcode the database assigned to the header just
                                // inserted. That value links the Bakdly detail row to its header.
                                DataTable dtbillNumberId = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                                // IsWriteLog is switched on for the shared db object at this point
                                // and is not switched off again in this method.
                                db.IsWriteLog = true;
                                // If the read-back finds nothing, startused is set. The detail
                                // insert below still runs with an empty Vchcode, but the record is
                                // rolled back regardless.
                                if (dtbillNumberId == null || dtbillNumberId.Rows.Count == 0)
                                {
                                    startused = true;
                                }
                                else
                                {
                                    billNumberId = dtbillNumberId.Rows[0]["Vchcode"].ToString();
                                }
                                #endregion
                                #region 从表一
                                // gatypeId is bound to the detail row's AtypeId column.
                                string gatypeId = "0000100003";
                                string satypeId = "0000200005";
                                db.AddInParam("BillNumberId", billNumberId);
                                db.AddInParam("BillType", VchType);
                                // The detail comment allows 150 characters, unlike the 100 used
                                // for the header's Summary and Comment.
                                db.AddInParam("Comment", c.Description.Length > 150 ? c.Description.Substring(0, 150) : c.Description);
                                db.AddInParam("gatypeId", gatypeId);
                                db.AddInParam("satypeId", satypeId);
                                db.AddInParam("total", c.BMoney);
                                db.AddInParam("btypeid", btypeid);
                                db.AddInParam("etypeid", etypeid);
                                // The detail row is dated on the day of import, while the header
                                // keeps the top-up's creation date.
                                db.AddInParam("date", System.DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("redword", "F");
                                db.AddInParam("usedtype", "1");
                                db.AddInParam("Dtypeid", dtypeid);
                                // usedtype is written as the literal '1' in the SQL text, and
                                // @DtypeID fills the DeptID column from the shop's department id.
                                string sql1 = @"insert into [Bakdly]
                                                               ([vchcode],
                                                                [vchtype],
                                                                [Comment],
                                                                [AtypeId],
                                                                [total],
                                                                [btypeid],
                                                                [etypeid],
                                                                [date],
                                                                [redword],
                                                                [usedtype],
                                                                [DeptID]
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
                                                                @redword,
                                                                '1',
                                                                @DtypeID
                                                                )";

                                // With a single detail row, AllNoRow ends at 1 exactly when this
                                // insert failed and at 0 otherwise.
                                bool ok = db.ExecSQL(sql1);
                                if (!ok)
                                {
                                    AllNoRow = AllNoRow + 1;
                                }
                                else
                                {
                                    if (!(AllNoRow > 0))
                                    {
                                        NoRow = NoRow + 1;
                                    }

                                }
                                // A failed detail insert turns into startused, which rolls the
                                // header back too, so no header is left without its detail row.
                                if (AllNoRow > 0)
                                {
                                    startused = true;
                                }
                            }
                            #endregion
                            // Commit or rollback always happens on this path. A top-up that needed
                            // a rollback is left out of strrowno.
                            if (startused)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                strrowno += c.UID.ToString() + ",";
                            }
                            // The UID is reported only after commit, so rolled-back top-ups are
                            // sent again.
                        }
                        else
                        {
                            // An unmatched customer skips straight to the next record. No
                            // transaction is open at this point.
                            continue;
                        }
                    }
                    else
                    {
                        // An existing voucher with this number counts as done, so its UID is
                        // reported to stop it from being sent again.
                        strrowno += c.UID.ToString() + ",";
                    }

                }
                catch (Exception ex)
                {
                    // The exception message is written to the error log. The record's UID is not
                    // added to strrowno, so the top-up is not reported as done.
                    Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                    // Rollback runs only when BeginTransaction was reached, e.g. not for an
                    // exception thrown by the UserCode lookup.
                    if (tranOpen) db.RollbackTransaction();
                }                
            }
            // StringHelper.LostStr is applied with the same comma separator appended after each
            // UID before the list is returned. An empty input list returns whatever LostStr yields
            // for "".
            strrowno = StringHelper.LostStr(strrowno, ",");
            return strrowno;
        }

        /// <summary>
        /// 导入管家婆退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si)
        {
            #region 判断信息完整性
            // A null db falls back to the soft database, and that one object serves every record
            // in the batch.
            if (db == null) db = DatabaseContext.GetSoftDB();
            #endregion
            // Declared outside the loop but reset to 0 at the start of each record, so failures of
            // one return never affect the next.
            int AllNoRow = 0;
            int NoRow = 0;
            string strrowno = "";
            // Return vouchers use type "45". GetFinishTuiHuodanOrders filters on the same value.
            string VchType = "45";//退货单
            // Each OrderInfo here is one return record. OrderID and RID together identify it, and
            // RID is what gets reported.
            foreach (OrderInfo o in pq)
            {
                bool tranOpen = false;
                //查询是否已经同步过
                try
                {
                    // Reset per record so the AllNoRow > 0 check below counts only this return's
                    // failed items.
                    AllNoRow = 0;
                    // Return voucher number is "galleliaTH_" + OrderID + "_" + RID, so each return
                    // record of the same order gets its own voucher.
                    db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                    db.AddInParam("BillType", VchType);
                    // The duplicate check runs before the transaction. Any row with this number
                    // and type 45 counts the return as already imported.
                    DataTable ds = db.GetDataTable("select vchcode from Dlyndx where Number=@billcode and vchtype=@BillType");
                    if (ds == null || ds.Rows.Count == 0)
                    {
                        bool startused = false;
                        // The transaction is opened right after the duplicate check. Every path
                        // that follows either commits, rolls back, or throws into a catch that
                        // rolls back.
                        db.BeginTransaction();
                        tranOpen = true;
                        //准备主表信息
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);//期初
                        // Department, stype, customer, employee and warehouse ids are resolved by
                        // helper methods from the order and shop, using the same db inside the
                        // transaction.
                        string DTypeId = GetDTypeId(db, o, si);
                        string STypeId = GetSTypeId(db, o, si);
                        string BTypeId = GetBTypeId(db, o, si);
                        string ETypeId = GetETypeId(db, o, si);
                        string KTypeId = GetKTypeId(db, o, si);
                        // BillCode repeats the voucher number used in the duplicate check, so a
                        // second run finds this voucher.
                        db.AddInParam("BillCode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                        db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", VchType);
                        // The buyer memo, limited by SubOrderCommentLength to 250, goes into the
                        // header's summary column through @Explain.
                        db.AddInParam("Explain", SubOrderCommentLength(o.BuyerMemo, 250));
                        // GetOrderComment supplies the header comment. Only when it returns empty
                        // is the fixed return text with the recipient's name, phones, delivery
                        // method and fee used instead.
                        string comment = GetOrderComment(o, si);
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售退货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee;
                        }
                        // The same 250-limited comment is later bound to each detail row as well.
                        db.AddInParam("Comment", SubOrderCommentLength(comment, 250));
                        db.AddInParam("BtypeId", BTypeId);
                        db.AddInParam("EtypeId", ETypeId);
                        db.AddInParam("Ktypeid", KTypeId);
                        db.AddInParam("STypeID", STypeId);
                        // Checke is fixed at "00001", unlike the empty string used by the top-up
                        // and order imports.
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "F");
                        db.AddInParam("DtypeId", DTypeId);
                        db.AddInParam("draft", "1");
                        db.AddInParam("TEL", o.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", o.TravelNo);
                        // The header Total is the order's FinalFee. It is not recalculated from
                        // the items.
                        db.AddInParam("totalmoney", o.FinalFee);
                        db.AddInParam("accounte", "");
                        db.AddInParam("DefDiscount", 0);
                        db.AddInParam("totalqty", o.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        // The import day is bound as checkTime and lands in the GatheringDate
                        // column.
                        db.AddInParam("checkTime", DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("inputno", ETypeId);
                        // atypeid is bound here but the header SQL does not use it. The detail SQL
                        // writes the same literal directly.
                        db.AddInParam("atypeid", "0000100001");
                        db.AddInParam("nYearPeriod", 1);
                        // The header carries summary, comment, the resolved type ids and totals.
                        // draft is bound as "1", and GetFinishTuiHuodanOrders looks for draft=2.
                        string sql = @"
INSERT  INTO [DlyNdx] ( [Date], [Number], [VchType], [summary], [Comment], [btypeid], [etypeid], [ktypeid], [ifcheck],
                        [checke], [period], [accounte], [inputno], [draft], [DefDiscount], [redword], [GatheringDate],
                        [Total], [YearPeriod] )
VALUES  ( @BillDate, @BillCode, @BillType, @Explain, @Comment, @BtypeId, @EtypeId, @Ktypeid, @ifcheck, @Checke, @Period,
          @accounte, @inputno, @draft, @DefDiscount, @RedWord, @checkTime, @totalmoney, @nYearPeriod )";

                        // A failed header insert marks the return for rollback and skips the
                        // read-back and all detail rows.
                        bool ok = db.ExecSQL(sql);
                        if (!ok)
                        {
                            startused = true;
                        }
                        else//主表插入成功,再插入
                        {
                            //获取刚刚插入成功的订单code
                            string billNumberId = "";
                            db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                            db.AddInParam("BillType", VchType);

                            // Reads back the new header's vchcode by its number, aliased as
                            // billNumberId, so that column name is used to read it below.
                            DataTable dtbillNumberId = db.GetDataTable("select top 1 vchcode as billNumberId from Dlyndx where Number=@billcode and vchtype=@BillType order by vchcode desc");
                            // No row found sets startused. The detail loop still runs with an
                            // empty id, but the return is rolled back.
                            if (dtbillNumberId == null || dtbillNumberId.Rows.Count == 0)
                            {
                                startused = true;
                            }
                            else
                            {
                                billNumberId = dtbillNumberId.Rows[0]["billNumberId"].ToString();
                            }
                            //获取刚刚插入成功的订单code---------------结束
                            //获取子表插入
                            List<OrderItemInfo> itemArray = o.OrderItems;
                            // A return with no items is rolled back, so it is never reported and
                            // will come again.
                            if (itemArray == null || itemArray.Count == 0)
                            {
                                startused = true;
                            }
                            else
                            {
                                decimal totalprice = 0;
                                
                                // Each item becomes one bakdly row. A failed item does not stop
                                // the loop, so all problems are recorded before the rollback.
                                foreach (OrderItemInfo item in itemArray)
                                {
                                    string ptypeid = "";
                                    
                                    // Matches the web product number to a local product. A missing
                                    // product makes the whole return fail.
                                    ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                    if (p == null)
                                    {
                                        AllNoRow = AllNoRow + 1;
                                        // Records why this item failed, keyed by order, goods,
                                        // product and shop AppKey. This call is not given db.
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + item.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", o.CreateTime.ToString("yyyy-MM-dd"));
                                        // Skips the insert for this item. AllNoRow is already
                                        // raised, so the return rolls back after the loop.
                                        continue;
                                    }
                                    else
                                    {
                                        ptypeid = p.ProductID.ToString();
                                        db.AddInParam("billNumberID", billNumberId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("date", System.DateTime.Now.ToString("yyyy-MM-dd"));
                                        // Quantity, price and total come straight from the item.
                                        // discount is fixed at 1, so DiscountPrice equals Price.
                                        db.AddInParam("qty", item.Qty);
                                        db.AddInParam("SalePrice", item.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", item.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", item.Total);
                                        db.AddInParam("Comment", SubOrderCommentLength(comment, 250));
                                        decimal _taxPrice = 0;
                                        decimal _taxTotal = 0;
                                        // TaxPrice is the plain price and TaxTotal is bound as 0,
                                        // while tax_total and discounttotal carry item.Total. A 2
                                        // × 15 item writes 30 to both of those.
                                        db.AddInParam("TaxPrice", item.Price);
                                        db.AddInParam("TaxTotal", _taxTotal);
                                        db.AddInParam("tax_total", item.Total);
                                        db.AddInParam("Tax", 0);
                                        db.AddInParam("KTypeID", KTypeId);
                                        db.AddInParam("Stypeid",STypeId);
                                        db.AddInParam("btypeid", BTypeId);
                                        db.AddInParam("VchType", VchType);
                                        db.AddInParam("comment", comment);
                                        db.AddInParam("discounttotal", item.Total);
                                        db.AddInParam("AssQty", item.Qty);
                                        db.AddInParam("AssPrice", item.Price);
                                        db.AddInParam("AssDiscountPrice", item.Price);
                                        db.AddInParam("AssTaxPrice", item.Price);
                                        db.AddInParam("UnitRate", "1");
                                        // Items priced at zero get PStutas 1 and all others 0. For
                                        // example, a 0.00 gift line writes 1.
                                        db.AddInParam("PStutas", item.Price == 0 ? 1 : 0);
                                        // When GetVersion returns one of the five listed strings,
                                        // unit is bound as 1. Any other value, including an
                                        // unrecognised one, gives 0.
                                        string _v = WebConfigHelper.GetVersion();
                                        if (_v == "HH2++92" || _v == "HH2++1001" || _v == "HH2+92" || _v == "HH2+101" || _v == "HH2Top1001")
                                        {
                                            db.AddInParam("unit", 1);
                                        }
                                        else
                                        {
                                            db.AddInParam("unit", 0);
                                        }
                                        // Detail SQL for the return. atypeid and usedtype are
                                        // literals in the statement, and vchcode ties each row to
                                        // the header read back above.
                                        string sql1 = @"
INSERT  INTO bakdly ( [date], [vchcode], [atypeid], [btypeid], [ptypeid], [ktypeid], [qty], [price], [total], [comment],
                      [TaxPrice], [TaxTotal], [Tax], [VchType], [usedtype], [tax_total], [discounttotal], [AssQty],
                      [AssPrice], [AssDiscountPrice], [AssTaxPrice], [UnitRate], [unit],[PStutas] )
VALUES  ( @date, @billNumberID, '0000100001', @btypeid, @ptypeid, @KTypeID, @qty, @SalePrice, @total, @comment,
          @TaxPrice, @TaxTotal, @Tax, @VchType, '1', @tax_total, @discounttotal, @AssQty, @AssPrice, @AssDiscountPrice,
          @AssTaxPrice, @UnitRate, @unit,@PStutas ) ;";

                                        // A failed detail insert raises AllNoRow. The loop goes on
                                        // to the remaining items.
                                        bool ok1 = db.ExecSQL(sql1);
                                        if (!ok1)
                                        {
                                            AllNoRow = AllNoRow + 1;
                                        }
                                        else
                                        {
                                            totalprice = totalprice + item.Price;
                                            // After each inserted item, a success record is
                                            // written through the same db, using the voucher
                                            // number and RID. GetFinishTuiHuodanOrders later joins
                                            // EcShopSyncTuiHuoOrder.orderid against that same
                                            // voucher number.
                                            bool OK = new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db,"galleliaTH_" + o.OrderID + "_" + o.RID,
                                                item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(),
                                                si.AppKey, o.RID);
                                            // NoRow counts successful items only while no earlier
                                            // failure has occurred. If writing the success record
                                            // fails, the whole return fails.
                                            if (OK)
                                            {
                                                if (!(AllNoRow > 0))
                                                {
                                                    NoRow = NoRow + 1;
                                                }
                                            }
                                            else
                                            {
                                                AllNoRow = AllNoRow + 1;
                                            }
                                        }

                                    }

                                }
                                // Any missing product, failed insert or failed success record
                                // rolls back the header and every detail row written for this
                                // return.
                                if (AllNoRow > 0)
                                {
                                    startused = true;
                                }
                                else
                                {

                                }
                            }
                        }
                        // Commit happens only when nothing set startused, which needs a header, a
                        // read-back id, at least one item and no failed item.
                        if (startused)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            strrowno += o.RID + ",";
                        }
                        // RID is reported only after commit, so rolled-back returns are sent
                        // again. Already-imported returns are also reported.
                    }
                    else
                    {
                        // A return whose voucher already exists is reported by RID without being
                        // touched.
                        strrowno += o.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                    // The exception is logged and the return's transaction rolled back. Its RID is
                    // left out, so it will be sent again.
                    if (tranOpen) db.RollbackTransaction();
                }
            }

            // RIDs are comma-joined, e.g. "R1,R2,", and passed through LostStr with the comma
            // before returning.
            strrowno = StringHelper.LostStr(strrowno, ",");
            return strrowno;
        }
        /// <summary>
        /// Returns number/rid pairs for return vouchers imported by this tool whose draft is 2. It
        /// returns null, never an empty table, when nothing matches, so callers must check for
        /// null.
        /// </summary>
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            // Falls back to the soft database when no db is passed.
            if (db == null) db = DatabaseContext.GetSoftDB();
            // Matches return vouchers of type 45 with draft 2 that were imported by this tool,
            // identified by the galleliaTH_ number, and joins them to the given shop's tracking
            // rows to get the RID.
            string sql = "select a.Number,b.rid  from Dlyndx a,EcShopSyncTuiHuoOrder b where a.Number like '%galleliaTH_%' and a.vchtype=45 and a.draft=2 and a.Number = b.orderid and b.appkey=@appkey";
            // appkey limits the join to tracking rows of one shop, so returns of other shops with
            // the same voucher number are not returned.
            db.AddInParam("appkey", appkey);
            // In the LIKE pattern the underscore is a single-character wildcard. The exact pairing
            // comes from a.Number = b.orderid.
            DataTable dt = db.GetDataTable(sql);
            // Both a null result and zero rows turn into null.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        #region 导入管家婆订单
        /// <summary>
        /// 导入管家婆订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // Imports sales orders and returns an XML document with one Order element per input
            // order, holding its OrderId and a status code. A null db falls back to the soft
            // database for the whole batch.
            if (db == null) db = DatabaseContext.GetSoftDB();
            // softordertype "1" writes order vouchers into DlyNdxOrder and bakdlyorder here. Any
            // other value, including null, delegates to InsertOrderChuKuDan_HH, which writes
            // Dlyndx and bakdly instead.
            if (si.softordertype == "1")
            {
                // NoRow and strrowno are filled in this branch, but the method returns the XML
                // built in Results.
                int NoRow = 0; string strrowno = "";
                StringBuilder Results = new StringBuilder();
                // StatusString wraps all Order nodes. StatusNode is filled once per order with its
                // OrderID and _status, e.g.
                // <Order><OrderId>1001</OrderId><Status>2</Status></Order>.
                string StatusString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string StatusNode = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";

                // The voucher type comes from configuration per shop, so the duplicate check,
                // header and detail rows all use that one value.
                string VchType = ECSyncFactory.GetConfig().GetVchType(si);//销售单
                foreach (OrderInfo o in pq)
                {
                    // Status codes used below: "1" committed or already present, "5" header or
                    // read-back failure or exception, "6" no items, "2" item-level failure. Later
                    // checks can overwrite an earlier code, e.g. a failed read-back (5) followed
                    // by an empty item list reports 6.
                    string _status = "1";
                    bool tranOpen = false;
                    //查询是否已经同步过
                    try
                    {
                        int AllNoRow = 0;
                        // The voucher number is source + OrderID. Source "TB" and order "1001"
                        // give "TB1001", so the same order from two sources gives two vouchers.
                        db.AddInParam("Number", source + o.OrderID);
                        db.AddInParam("VchType", VchType);
                        // The duplicate check uses DlyNdxOrder, the table this branch writes to.
                        // An existing number leaves status "1".
                        DataTable ds = db.GetDataTable("select Number from DlyNdxOrder where Number=@Number and VchType=@VchType");
                        if (ds == null || ds.Rows.Count == 0)
                        {
                            bool startused = false;
                            // One transaction per order, opened after the duplicate check.
                            // tranOpen lets the catch block roll it back.
                            db.BeginTransaction();
                            tranOpen = true;
                            #region 主表
                            // The period is read through the same db and goes into both the header
                            // and each detail row.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);//期初

                            //查询客户
                            string btypeid = "";
                            // Customer resolution: an empty MemberCode or one with no match falls
                            // back to the shop's default BtypeID. A null MemberCode throws on
                            // ToString and ends in the catch block with status 5.
                            if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                if (bi == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = bi.BtypeID;
                                }
                            }
                            //根据经手人查询经手人编号
                            string etypeid = "";
                            // The employee is resolved the same way: a lookup by the order's
                            // Employee code, with the shop's EtypeID as fallback.
                            if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo bi = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                if (bi == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = bi.EtypeID;
                                }

                            }
                            string ktypeid = "";//默认仓库编码
                            // The warehouse follows the same pattern, using KUserCode with the
                            // shop's KtypeID as fallback.
                            if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo bi = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                if (bi == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = bi.KtypeID;
                                }
                            }
                            // The voucher date is the order's creation day. ToDate below gets the
                            // import day.
                            db.AddInParam("Date", o.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("Number", source + o.OrderID);
                            db.AddInParam("VchType", VchType);
                            // The buyer memo, limited to 250 by SubOrderCommentLength, becomes the
                            // header summary.
                            db.AddInParam("Summary", SubOrderCommentLength(o.BuyerMemo, 250));
                            // mc always starts with the "gallelia:" prefix, so the fallback text
                            // below it is never used.
                            string mc = "gallelia:";
                            // Each shop flag equal to "1" appends one labelled field to the
                            // comment, in the fixed order of these checks. For example, orderno
                            // and yundanhao set gives "gallelia:订单号：1001 运单号：SF123 ".
                            if (si.orderno == "1")
                            {
                                mc = mc + "订单号：" + o.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                mc = mc + "收货人：" + o.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                mc = mc + "手机：" + o.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                mc = mc + "电话：" + o.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                mc = mc + "收货地址：" + o.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                // Delivery method and delivery time are joined with no separator
                                // between them.
                                mc = mc + "配送方式：" + o.DlyName + o.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                mc = mc + "物流配送费：" + o.DlyFee + " ";
                            }
                            if (si.whichshop == "1")//来源店铺
                            {
                                mc = mc + "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")//经手人
                            {
                                mc = mc + "经手人：" + o.Employee + " ";
                            }
                            if (si.yundanhao == "1")//运单号
                            {
                                mc = mc + "运单号：" + o.TravelNo + " ";
                            }
                            if (si.payname == "1")//支付方式
                            {
                                mc = mc + "付款方式：" + o.PayName + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(mc))
                            {
                                mc = "网店销售订货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee;
                            }
                            // The built comment is limited to 250 by SubOrderCommentLength before
                            // the points-redemption marker is considered.
                            mc = SubOrderCommentLength(mc, 250);
                            // The marker is added after the 250 limit, so it is not counted
                            // against that limit. A null BuyerMemo throws here.
                            if (o.BuyerMemo.Contains("积分换购"))
                            {
                                mc += "【积分换购】";
                            }
                            db.AddInParam("Comment", mc);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", "");
                            db.AddInParam("checke", "");
                            db.AddInParam("Period", period);
                            db.AddInParam("accounte", "");
                            // inputno repeats the resolved employee id, which may be the shop
                            // default.
                            db.AddInParam("inputno", etypeid);
                            db.AddInParam("draft", 1);
                            db.AddInParam("DefDiscount", 0);
                            db.AddInParam("redword", "F");
                            // In this table the import day goes into ToDate, where the Dlyndx
                            // inserts use GatheringDate.
                            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                            // Total starts as FinalFee and is replaced after the items with the
                            // sum of the tax-inclusive item totals when every item succeeds.
                            db.AddInParam("nTotal", o.FinalFee);
                            db.AddInParam("nYearPeriod", 1);

                            // Inserts the DlyNdxOrder header as a draft (draft 1). Its Vchcode is
                            // read back below to key the bakdlyorder rows.
                            string sql = @"INSERT INTO [DlyNdxOrder] 
		                                                     (	 
		                                                     [Date],
		                                                     [number],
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
		                                                     [accounte],
		                                                     [inputno],
		                                                     [draft],
		                                                     [DefDiscount],
		                                                     [redword],
		                                                     [ToDate],
		                                                     [Total],
		                                                     [YearPeriod]
                                                    ) 
                                                    VALUES 
		                                                    (	 
		                                                     @Date,
		                                                     @number,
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
		                                                     @accounte,	
		                                                     @inputno,
		                                                     @draft,
		                                                     @DefDiscount,
		                                                     @redword,
		                                                     @szGatheringDate,
		                                                     @nTotal,
		                                                     @nYearPeriod
                                                    )";
                            // A failed header insert reports status 5 and skips the item rows.
                            bool master = db.ExecSQL(sql);
                            if (!master)
                            {
                                _status = "5";
                                startused = true;
                            }
                            else
                            {
                                string billNumberId = "";
                                db.AddInParam("Number", source + o.OrderID);
                                db.AddInParam("VchType", VchType);

                                // Finds the header just inserted by its number and type. With
                                // several matches, the highest Vchcode is taken.
                                DataTable dtbillNumberId = db.GetDataTable("select top 1 Vchcode from DlyNdxOrder where Number=@Number and VchType=@VchType order by Vchcode desc");
                                // A missing Vchcode reports 5 and forces rollback, though the item
                                // loop below still runs with an empty id.
                                if (dtbillNumberId == null || dtbillNumberId.Rows.Count == 0)
                                {
                                    _status = "5";
                                    startused = true;
                                }
                                else
                                {
                                    billNumberId = dtbillNumberId.Rows[0]["Vchcode"].ToString();
                                }
                                List<OrderItemInfo> itemArray = o.OrderItems;
                                // An order with no items reports 6 and is rolled back.
                                if (itemArray == null || itemArray.Count == 0)
                                {
                                    startused = true;
                                    _status = "6";
                                }
                                else
                                {
                                    // Sums the tax-inclusive totals of inserted items. On success
                                    // this sum overwrites the header Total.
                                    decimal totalprice = 0;
                                    // Collects the product numbers not found locally,
                                    // comma-separated, for one failure record per order.
                                    string prostr = "";
                                    foreach (OrderItemInfo item in itemArray)
                                    {
                                        // A null ItemMemo is replaced by a single space on the
                                        // item object itself, so the change is visible to the
                                        // caller's list.
                                        item.ItemMemo = item.ItemMemo == null ? " " : item.ItemMemo;
                                        string ptypeid = "";
                                        // Maps the web product number to a local product using the
                                        // same db.
                                        ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                        if (p == null)
                                        {
                                            AllNoRow = AllNoRow + 1;
                                            // The first missing code is added bare and later ones
                                            // with a leading comma. Missing "A1" then "B2" gives
                                            // "A1,B2".
                                            prostr += prostr.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                        }
                                        else
                                        {
                                            // Only items with a local product are inserted. The
                                            // remaining items still run even after a failure, so
                                            // prostr lists every missing code.
                                            ptypeid = p.ProductID.ToString();
                                            db.AddInParam("vchcode", billNumberId);
                                            db.AddInParam("atypeid", "0000100001");
                                            db.AddInParam("btypeid", btypeid);
                                            db.AddInParam("etypeid", etypeid);
                                            db.AddInParam("ktypeid", ktypeid);
                                            db.AddInParam("ktypeid2", "");
                                            db.AddInParam("PtypeId", ptypeid);
                                            db.AddInParam("Qty", item.Qty);
                                            db.AddInParam("discount", 1);
                                            db.AddInParam("DiscountPrice", item.Price);
                                            db.AddInParam("CostTotal", 0);
                                            db.AddInParam("CostPrice", 0);
                                            db.AddInParam("Blockno", "");
                                            db.AddInParam("goodsno", 0);
                                            db.AddInParam("Price", item.Price);
                                            db.AddInParam("total", item.Total);
                                            db.AddInParam("Prodate", "");

                                            decimal _taxPrice = 0;
                                            decimal _taxTotal = 0;
                                            // Tax rate selection: the item's own Tax is used
                                            // unless it is empty, "0" or "0.00". In that case the
                                            // shop's importordertax applies, unless that is also
                                            // "0" or empty, which leaves "0".
                                            string _tax = item.Tax;
                                            if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                            {
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    _tax = "0";
                                                }
                                                else
                                                {
                                                    _tax = si.importordertax;
                                                }
                                            }
                                            // A zero-like rate keeps the plain price and total.
                                            // Any other string is parsed as a percentage, and a
                                            // non-numeric value throws, which rolls back with
                                            // status 5.
                                            if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                            {
                                                _taxPrice = item.Price;
                                                _taxTotal = item.Total;
                                            }
                                            else
                                            {
                                                // Price 10.00 with tax "13" gives 10 + 10 × 13 / 100
                                                // = 11.30. Total 20.00 gives 22.60.
                                                _taxPrice = item.Price + item.Price * decimal.Parse(_tax) / 100;
                                                _taxTotal = item.Total + item.Total * decimal.Parse(_tax) / 100;
                                            }
                                            // The rate is stored as the string chosen above, so an
                                            // item with no rate but a shop rate of "13" stores
                                            // "13".
                                            db.AddInParam("tax", _tax);
                                            db.AddInParam("TaxPrice", _taxPrice);
                                            db.AddInParam("TaxTotal", _taxTotal);
                                            db.AddInParam("Tax_total", _taxTotal);
                                            // The item memo is cut to 100 characters. After the
                                            // earlier replacement it is never null here, so an
                                            // empty memo is stored as a single space.
                                            db.AddInParam("Comment", item.ItemMemo != null ? (item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo) : "");
                                            db.AddInParam("date", o.CreateTime.ToString("yyyy-MM-dd"));
                                            db.AddInParam("usedtype", 1);
                                            db.AddInParam("period", period);
                                            db.AddInParam("discounttotal", item.Total);
                                            // The AssQty and AssPrice values repeat quantity and
                                            // plain price with unit rate 1. AssTaxPrice is the
                                            // plain price here, while InsertOrderChuKuDan_HH uses
                                            // the tax-inclusive price.
                                            db.AddInParam("dAssQty", item.Qty);
                                            db.AddInParam("dAssPrice", item.Price);
                                            db.AddInParam("dAssDiscountPrice", item.Price);
                                            db.AddInParam("dAssTaxPrice", item.Price);
                                            db.AddInParam("dUnitRate", 1);
                                            db.AddInParam("vchtype", VchType);
                                            db.AddInParam("nCostMode", 0);
                                            // The unit flag is 1 only for the five version strings
                                            // listed and 0 for every other value, the same rule as
                                            // the return import.
                                            string _v = WebConfigHelper.GetVersion();
                                            if (_v == "HH2++92" || _v == "HH2++1001" || _v == "HH2+92" || _v == "HH2+101" || _v == "HH2Top1001")
                                            {
                                                db.AddInParam("unit", 1);
                                            }
                                            else
                                            {
                                                db.AddInParam("unit", 0);
                                            }

                                            // Zero-priced items are flagged with Pstutas 1.
                                            db.AddInParam("nPstatus", item.Price == 0 ? 1 : 0);
                                            db.AddInParam("nYearPeriod", 1);
                                            db.AddInParam("SideQty", 0);
                                            db.AddInParam("pgholqty", 0);
                                            db.AddInParam("dpgholInqty", 0);
                                            // Detail row for bakdlyorder. redword is the literal
                                            // 'F', and the remaining columns come from the
                                            // parameters bound above.
                                            string sql1 = @"INSERT INTO  [bakdlyorder] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [goodsno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @goodsno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,		
	                                                                         @dpgholInqty
                                                                        )";

                                            // A failed item insert raises AllNoRow but does not
                                            // stop the loop.
                                            bool ok = db.ExecSQL(sql1);
                                            if (!ok)
                                            {
                                                AllNoRow = AllNoRow + 1;
                                            }
                                            else
                                            {
                                                // Only inserted items add to the total. Two items of
                                                // 22.60 and 11.30 give 33.90.
                                                totalprice = totalprice + _taxTotal;
                                                // The success record is written through the same db
                                                // inside the transaction, keyed by the voucher
                                                // number and the shop AppKey. If writing it fails,
                                                // the item counts as failed.
                                                bool OK = new RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID,
                                                    item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(),
                                                    si.AppKey);
                                                if (OK)
                                                {
                                                    if (!(AllNoRow > 0))
                                                    {
                                                        NoRow = NoRow + 1;
                                                    }
                                                }
                                                else
                                                {
                                                    AllNoRow = AllNoRow + 1;
                                                }

                                            }

                                        }
                                    }


                                    // Any failure reports status 2 and rolls the whole order back.
                                    // Missing products are logged once per order with the
                                    // collected codes.
                                    if (AllNoRow > 0)
                                    {
                                        _status = "2";
                                        startused = true;
                                        // The failure record uses the order's full creation time
                                        // string, not the yyyy-MM-dd form used elsewhere.
                                        if (prostr.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + prostr + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                    }
                                    else
                                    {
                                        // Runs only when every item succeeded. It replaces the
                                        // header Total set from FinalFee with the summed
                                        // tax-inclusive totals, inside the same transaction.
                                        db.AddInParam("_alltotal", totalprice);
                                        db.AddInParam("billNumberId", billNumberId);
                                        db.ExecSQL("update DlyNdxOrder set Total=@_alltotal where Vchcode=@billNumberId");
                                    }
                                }
                                #endregion
                            }
                            // Rollback discards header, items, success records and the total
                            // update together.
                            if (startused)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                strrowno += o.OrderID + ",";
                            }
                        }
                        else
                        {
                            // An order already present in DlyNdxOrder keeps status "1" without any
                            // writes.
                            strrowno += o.OrderID + ",";
                        }

                    }
                    catch (Exception ex)
                    {
                        Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);
                        // An exception reports status 5. The transaction opened for this order is
                        // rolled back here.
                        if (tranOpen) db.RollbackTransaction();
                        // Whatever status was set before the exception is replaced with 5.
                        _status = "5";
                    }
                    // Every input order gets exactly one status node, including duplicates and
                    // failures, in input order.
                    Results.AppendFormat(StatusNode, o.OrderID, _status);
                }
                // An empty input list produces an Orders element with no children.
                return string.Format(StatusString, Results.ToString());
            }
            else
            {
                // The other voucher mode: the same order input is written as Dlyndx/bakdly
                // vouchers and the same kind of XML status document is returned.
                return InsertOrderChuKuDan_HH(db, pq, si, source);
            }
        }

        /// <summary>
        /// Writes each order as a Dlyndx voucher with bakdly item rows. It adds a discount row when
        /// promotion plus coupon is positive, and, for one specific AppKey/AppSecret pair, an
        /// extra-field row and a delivery-fee item. Status codes and the XML result match
        /// ImportOrder.
        /// </summary>
        protected override string InsertOrderChuKuDan_HH(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            // Falls back to the soft database when no db is passed, so a direct call also works.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int NoRow = 0; string strrowno = "";
            StringBuilder Results = new StringBuilder();
            string StatusString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string StatusNode = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";

            // The voucher type comes from shop configuration, as in ImportOrder, but here it is
            // checked and written against Dlyndx.
            string VchType = ECSyncFactory.GetConfig().GetVchType(si);//销售单
            foreach (OrderInfo o in pq)
            {
                string _status = "1";
                bool tranOpen = false;
                //查询是否已经同步过
                try
                {
                    int AllNoRow = 0;
                    // The voucher number is again source + OrderID. The duplicate check therefore
                    // does not see orders written to DlyNdxOrder by the other mode.
                    db.AddInParam("Number", source + o.OrderID);
                    db.AddInParam("VchType", VchType);
                    DataTable ds = db.GetDataTable("select Number from Dlyndx where Number=@Number and VchType=@VchType");
                    if (ds == null || ds.Rows.Count == 0)
                    {
                        bool startused = false;
                        // One transaction per order. A failure in any later step, including the
                        // discount and delivery-fee rows, rolls back the whole order.
                        db.BeginTransaction();
                        tranOpen = true;
                        #region 主表
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);//期初

                        //查询客户
                        string btypeid = "";
                        // Customer, employee and warehouse ids fall back to the shop defaults when
                        // the code is empty or has no match, exactly as in ImportOrder.
                        if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo bi = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                            if (bi == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = bi.BtypeID;
                            }
                        }
                        //根据经手人查询经手人编号
                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo bi = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                            if (bi == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = bi.EtypeID;
                            }

                        }
                        string ktypeid = "";//默认仓库编码
                        if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo bi = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                            if (bi == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = bi.KtypeID;
                            }
                        }
                        db.AddInParam("Date", o.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("Number", source + o.OrderID);
                        db.AddInParam("VchType", VchType);
                        db.AddInParam("Summary", SubOrderCommentLength(o.BuyerMemo, 250));
                        // The comment is built from the same shop flags and in the same order as
                        // ImportOrder, starting with "gallelia:".
                        string mc = "gallelia:";
                        if (si.orderno == "1")
                        {
                            mc = mc + "订单号：" + o.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            mc = mc + "收货人：" + o.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            mc = mc + "手机：" + o.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            mc = mc + "电话：" + o.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            mc = mc + "收货地址：" + o.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            mc = mc + "配送方式：" + o.DlyName + o.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            mc = mc + "物流配送费：" + o.DlyFee + " ";
                        }
                        if (si.whichshop == "1")//来源店铺
                        {
                            mc = mc + "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")//经手人
                        {
                            mc = mc + "经手人：" + o.Employee + " ";
                        }
                        if (si.yundanhao == "1")//运单号
                        {
                            mc = mc + "运单号：" + o.TravelNo + " ";
                        }
                        if (si.payname == "1")//支付方式
                        {
                            mc = mc + "付款方式：" + o.PayName + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(mc))
                        {
                            mc = "网店销售订货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee;
                        }
                        // Limited to 250, with the points-redemption marker appended afterwards
                        // when the buyer memo contains it.
                        mc = SubOrderCommentLength(mc, 250);
                        if (o.BuyerMemo.Contains("积分换购"))
                        {
                            mc += "【积分换购】";
                        }
                        db.AddInParam("Comment", mc);
                        db.AddInParam("btypeid", btypeid);
                        db.AddInParam("etypeid", etypeid);
                        db.AddInParam("ktypeid", ktypeid);
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ifcheck", "");
                        db.AddInParam("checke", "");
                        db.AddInParam("Period", period);
                        db.AddInParam("accounte", "");
                        db.AddInParam("inputno", etypeid);
                        db.AddInParam("draft", 1);
                        db.AddInParam("DefDiscount", 0);
                        db.AddInParam("redword", "F");
                        // Here the import day goes into GatheringDate, not ToDate.
                        db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        // Total stays at FinalFee. There is no later update from the item totals
                        // in this method.
                        db.AddInParam("Total", o.FinalFee);
                        db.AddInParam("YearPeriod", 1);
                        string sql = @"INSERT INTO [Dlyndx] 
		                                                     (	 
		                                                     [Date],
		                                                     [number],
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
		                                                     [accounte],
		                                                     [inputno],
		                                                     [draft],
		                                                     [DefDiscount],
		                                                     [redword],
		                                                     [GatheringDate],
		                                                     [Total],
		                                                     [YearPeriod]
                                                    ) 
                                                    VALUES 
		                                                    (	 
		                                                     @Date,
		                                                     @number,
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
		                                                     @accounte,	
		                                                     @inputno,
		                                                     @draft,
		                                                     @DefDiscount,
		                                                     @redword,
		                                                     @szGatheringDate,
		                                                     @Total,
		                                                     @YearPeriod
                                                    )";
                        // A failed header insert reports 5 and skips every detail row.
                        bool master = db.ExecSQL(sql);
                        if (!master)
                        {
                            _status = "5";
                            startused = true;
                        }
                        else
                        {
                            string billNumberId = "";
                            db.AddInParam("Number", source + o.OrderID);
                            db.AddInParam("VchType", VchType);

                            // Reads back the new header's Vchcode, taking the highest one when
                            // several share the number.
                            DataTable dtbillNumberId = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@Number and VchType=@VchType order by Vchcode desc");
                            if (dtbillNumberId == null || dtbillNumberId.Rows.Count == 0)
                            {
                                _status = "5";
                                startused = true;

                            }
                            else
                            {
                                billNumberId = dtbillNumberId.Rows[0]["Vchcode"].ToString();

                            }
                            // Only when the shop's AppKey and AppSecret both equal these literals
                            // is the order ID, recipient name, mobile, address and delivery name
                            // written to Xw_ndxVsf against the new Vchcode.
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                db.AddInParam("d1", o.OrderID);
                                db.AddInParam("d2", o.AddName);
                                db.AddInParam("d3", o.AddMobile);
                                db.AddInParam("d4", o.AddAddr);
                                db.AddInParam("d5", o.DlyName);
                                db.AddInParam("Vchcode", billNumberId);
                                db.AddInParam("vchtype", VchType);
                                // A failed insert here marks the order for rollback. The item rows
                                // are still attempted.
                                if (!db.ExecSQL("insert into Xw_ndxVsf(Vchcode,vchtype,Xw_Vsf1,Xw_Vsf2,Xw_Vsf3,Xw_Vsf4,Xw_Vsf5)values(@Vchcode,@vchtype,@d1,@d2,@d3,@d4,@d5)"))
                                {
                                    startused = true;
                                }
                            }
                            List<OrderItemInfo> itemArray = o.OrderItems;
                            // No items reports status 6 and rolls back. The discount and
                            // delivery-fee rows are not written in that case.
                            if (itemArray == null || itemArray.Count == 0)
                            {
                                startused = true;
                                _status = "6";
                            }
                            else
                            {
                                decimal totalprice = 0;
                                string prostr = "";
                                // Item rows follow the same lookup, tax and failure rules as
                                // ImportOrder, but are inserted into bakdly.
                                foreach (OrderItemInfo item in itemArray)
                                {
                                    string ptypeid = "";
                                    ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                    if (p == null)
                                    {
                                        AllNoRow = AllNoRow + 1;
                                        prostr += prostr.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                    }
                                    else
                                    {
                                        ptypeid = p.ProductID.ToString();
                                        db.AddInParam("vchcode", billNumberId);
                                        db.AddInParam("atypeid", "0000100001");
                                        db.AddInParam("btypeid", btypeid);
                                        db.AddInParam("etypeid", etypeid);
                                        db.AddInParam("ktypeid", ktypeid);
                                        db.AddInParam("ktypeid2", "");
                                        db.AddInParam("PtypeId", ptypeid);
                                        db.AddInParam("Qty", item.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", item.Price);
                                        db.AddInParam("CostTotal", 0);
                                        db.AddInParam("CostPrice", 0);
                                        db.AddInParam("Blockno", "");
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("Price", item.Price);
                                        db.AddInParam("total", item.Total);
                                        db.AddInParam("Prodate", "");

                                        decimal _taxPrice = 0;
                                        decimal _taxTotal = 0;
                                        // Same fallback chain as ImportOrder: item rate first,
                                        // then the shop's importordertax, then "0".
                                        string _tax = item.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                _tax = "0";
                                            }
                                            else
                                            {
                                                _tax = si.importordertax;
                                            }
                                        }
                                        if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                        {
                                            _taxPrice = item.Price;
                                            _taxTotal = item.Total;
                                        }
                                        else
                                        {
                                            // Rate "6" on price 50 gives 50 + 50 × 6 / 100 = 53.
                                            // The same factor applies to the total.
                                            _taxPrice = item.Price + item.Price * decimal.Parse(_tax) / 100;
                                            _taxTotal = item.Total + item.Total * decimal.Parse(_tax) / 100;
                                        }
                                        db.AddInParam("TaxPrice", _taxPrice);
                                        db.AddInParam("TaxTotal", _taxTotal);
                                        db.AddInParam("Tax_total", _taxTotal);
                                        db.AddInParam("tax", _tax);
                                        db.AddInParam("Comment", item.ItemMemo != null ? (item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo) : "");
                                        db.AddInParam("date", o.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("usedtype", 1);
                                        db.AddInParam("period", period);
                                        db.AddInParam("discounttotal", item.Total);
                                        db.AddInParam("dAssQty", item.Qty);
                                        db.AddInParam("dAssPrice", item.Price);
                                        db.AddInParam("dAssDiscountPrice", item.Price);
                                        // The assisted tax price is the tax-inclusive price, 53 in
                                        // the example above.
                                        db.AddInParam("dAssTaxPrice", _taxPrice);
                                        db.AddInParam("dUnitRate", 1);
                                        db.AddInParam("vchtype", VchType);
                                        db.AddInParam("nCostMode", 0);
                                        string _v = WebConfigHelper.GetVersion();
                                        if (_v == "HH2++92" || _v == "HH2++1001" || _v == "HH2+92" || _v == "HH2+101" || _v == "HH2Top1001")
                                        {
                                            db.AddInParam("unit", 1);
                                        }
                                        else
                                        {
                                            db.AddInParam("unit", 0);
                                        }

                                        db.AddInParam("nPstatus", item.Price == 0 ? 1 : 0);
                                        db.AddInParam("nYearPeriod", 1);
                                        db.AddInParam("SideQty", 0);
                                        db.AddInParam("pgholqty", 0);
                                        db.AddInParam("dpgholInqty", 0);
                                        // Same column list as the bakdlyorder insert, written into
                                        // bakdly under the Dlyndx header's Vchcode.
                                        string sql1 = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [goodsno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @goodsno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,		
	                                                                         @dpgholInqty
                                                                        )";

                                        bool ok = db.ExecSQL(sql1);
                                        if (!ok)
                                        {
                                            AllNoRow = AllNoRow + 1;
                                        }
                                        else
                                        {
                                            // The running sum is kept, but this method does not
                                            // write it to the header.
                                            totalprice = totalprice + _taxTotal;
                                            // The success record uses the voucher number and shop
                                            // AppKey through the same db, so it is rolled back
                                            // together with the order.
                                            bool OK = new RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID,
                                                item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(),
                                                si.AppKey);
                                            if (OK)
                                            {
                                                if (!(AllNoRow > 0))
                                                {
                                                    NoRow = NoRow + 1;
                                                }
                                            }
                                            else
                                            {
                                                AllNoRow = AllNoRow + 1;
                                            }

                                        }

                                    }

                                }
                                // The discount row is added only when every item succeeded.
                                if (!(AllNoRow > 0))
                                {
                                    // Promotion fee plus coupon value. PmtFee 5 and
                                    // CouponFaceValue 10 give a single row with total 15. A sum of
                                    // zero or less adds no row.
                                    if ((o.PmtFee + o.CouponFaceValue) > 0)
                                    {
                                        db.AddInParam("vchcode", billNumberId);
                                        // The discount row uses its own atypeid literal and
                                        // usedtype 2, and has no product, quantity or price
                                        // columns.
                                        db.AddInParam("atypeid", "000040000390000");
                                        db.AddInParam("btypeid", btypeid);
                                        db.AddInParam("etypeid", etypeid);
                                        db.AddInParam("ktypeid", ktypeid);
                                        db.AddInParam("total", (o.PmtFee + o.CouponFaceValue));
                                        db.AddInParam("date", o.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("usedtype", 2);
                                        db.AddInParam("vchtype", VchType);
                                        db.AddInParam("dUnitRate", 1);
                                        db.AddInParam("discount", 0);
                                        db.AddInParam("unit", 0);
                                        string sql1 = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [total],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [vchtype],
                                                                             [UnitRate],discount,unit
                                                                        ) 
                                                                        VALUES(@vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,@total,@date,@usedtype,@vchtype,@dUnitRate,@discount,@unit)";
                                        // A failed discount row counts as an order failure,
                                        // leading to status 2 and rollback.
                                        if (!db.ExecSQL(sql1))
                                        {
                                            AllNoRow = AllNoRow + 1;
                                        }
                                    }
                                }
                                // The delivery-fee item is attempted only if the items and the
                                // discount row all succeeded.
                                if (!(AllNoRow > 0))
                                {
                                    // The same AppKey/AppSecret pair as the Xw_ndxVsf insert
                                    // enables this step. Other shops never get a delivery-fee
                                    // item.
                                    if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                                    {
                                        // A fee of zero or less adds nothing.
                                        if (o.DlyFee > 0)
                                        {
                                            string _ptypeid = "";
                                            db.AddInParam("fullname", o.DlyName);
                                            db.AddInParam("ptypeid", o.OrderID);
                                            // Looks up a product whose full name equals the
                                            // delivery method name. If one exists, that product's
                                            // ptypeid is reused.
                                            DataTable dds = db.GetDataTable("select ptypeid,pfullname from ptype where pfullname=@fullname ");
                                            // With no match, a product is created whose ptypeid
                                            // and user code are the OrderID and whose full name is
                                            // the delivery name, together with a price row and a
                                            // unit row.
                                            if (dds == null || dds.Rows.Count == 0)
                                            {
                                                db.AddInParam("ptypeid", o.OrderID);
                                                db.AddInParam("fullname", o.DlyName);
                                                // keyid is a new GUID in upper case wrapped in
                                                // braces, e.g.
                                                // {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}.
                                                db.AddInParam("keyid", "{" + Guid.NewGuid().ToString().ToUpper() + "}");
                                                db.ExecSQL("insert into ptype(ptypeid,parid,leveal,psonnum,soncount,pusercode,pfullname,deleted,isStop,ParRec)" +
                                                    "values(@ptypeid,'00000',1,0,0,@ptypeid,@fullname,0,0,1);" +
                                                    "insert into xw_P_PtypePrice(PTypeId,UnitID,PRTypeId,Price)values(@ptypeid,0,'0001',1);" +
                                                    "insert into xw_PtypeUnit(PTypeId,URate,IsBase,Ordid,keyid)values(@ptypeid,1,1,0,@keyid)");
                                                // A newly created product is referenced by the
                                                // OrderID used as its ptypeid.
                                                _ptypeid = o.OrderID;
                                            }
                                            else
                                            {
                                                _ptypeid = dds.Rows[0]["ptypeid"].ToString();
                                            }
                                            db.AddInParam("vchcode", billNumberId);
                                            db.AddInParam("atypeid", "0000100001");
                                            db.AddInParam("btypeid", btypeid);
                                            db.AddInParam("etypeid", etypeid);
                                            db.AddInParam("ktypeid", ktypeid);
                                            db.AddInParam("ktypeid2", "");
                                            db.AddInParam("PtypeId", _ptypeid);
                                            // The fee is entered as quantity at unit price 1. A
                                            // fee of 8 gives Qty 8, Price 1 and total 8, with tax
                                            // 0.
                                            db.AddInParam("Qty", o.DlyFee);
                                            db.AddInParam("discount", 1);
                                            db.AddInParam("DiscountPrice", 1);
                                            db.AddInParam("CostTotal", 0);
                                            db.AddInParam("CostPrice", 0);
                                            db.AddInParam("Blockno", "");
                                            db.AddInParam("goodsno", 0);
                                            db.AddInParam("Price", 1);
                                            db.AddInParam("total", o.DlyFee);
                                            db.AddInParam("Prodate", "");

                                            db.AddInParam("TaxPrice", 1);
                                            db.AddInParam("TaxTotal", o.DlyFee);
                                            db.AddInParam("Tax_total", o.DlyFee);
                                            db.AddInParam("tax", 0);
                                            db.AddInParam("Comment", "");
                                            db.AddInParam("date", o.CreateTime.ToString("yyyy-MM-dd"));
                                            db.AddInParam("usedtype", 1);
                                            db.AddInParam("period", period);
                                            db.AddInParam("discounttotal", o.DlyFee);
                                            db.AddInParam("dAssQty", o.DlyFee);
                                            db.AddInParam("dAssPrice", 1);
                                            db.AddInParam("dAssDiscountPrice", 1);
                                            db.AddInParam("dAssTaxPrice", 1);
                                            db.AddInParam("dUnitRate", 1);
                                            db.AddInParam("vchtype", VchType);
                                            db.AddInParam("nCostMode", 0);
                                            string _v = WebConfigHelper.GetVersion();
                                            if (_v == "HH2++92" || _v == "HH2++1001" || _v == "HH2+92" || _v == "HH2+101" || _v == "HH2Top1001")
                                            {
                                                db.AddInParam("unit", 1);
                                            }
                                            else
                                            {
                                                db.AddInParam("unit", 0);
                                            }

                                            // Pstutas is fixed at 0 for the fee line, whatever the
                                            // fee amount.
                                            db.AddInParam("nPstatus", 0);
                                            db.AddInParam("nYearPeriod", 1);
                                            db.AddInParam("SideQty", 0);
                                            db.AddInParam("pgholqty", 0);
                                            db.AddInParam("dpgholInqty", 0);
                                            // The fee item uses the same bakdly column list as the
                                            // product rows.
                                            string sql1 = @"INSERT INTO  [bakdly] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [goodsno],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @goodsno,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,		
	                                                                         @dpgholInqty
                                                                        )";
                                            // A successful fee row adds the fee to the running
                                            // sum. A failure counts against the order.
                                            if (db.ExecSQL(sql1))
                                            {
                                                totalprice = totalprice + o.DlyFee;
                                            }
                                            else
                                            {
                                                AllNoRow = AllNoRow + 1;
                                            }
                                        }
                                    }
                                }
                                // Any failure from items, discount or fee reports status 2 and
                                // rolls back. Missing product codes are logged once per order.
                                if (AllNoRow > 0)
                                {
                                    _status = "2";
                                    startused = true;
                                    if (prostr.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + prostr + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                }
                                else
                                {
                                }

                            }

                        }
                        #endregion

                        // Commit needs a header, a read-back id, at least one item and no failure
                        // in any extra row.
                        if (startused)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        // The order ID is added to strrowno after both commit and rollback. The
                        // value returned is the XML built in Results.
                        strrowno += o.OrderID + ",";
                    }
                    else
                    {
                        strrowno += o.OrderID + ",";
                    }

                }
                catch (Exception ex)
                {
                    // The exception is logged, an open transaction rolled back, and status 5
                    // reported for this order.
                    Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                    if (tranOpen) db.RollbackTransaction();
                    _status = "5";
                }
                // One status node is added per input order, in input order.
                Results.AppendFormat(StatusNode, o.OrderID, _status);
            }
            // The XML lists every input order with its final status code.
            return string.Format(StatusString, Results.ToString());
        }
        #endregion
    }
}
