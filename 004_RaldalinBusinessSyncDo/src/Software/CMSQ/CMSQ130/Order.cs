/*
 * Imports web-shop data into accounting tables through one shared IDataBase. Top-up records become
 * a DlyNdx header plus one Bakdly line. Return orders become a DlyNdx header with one Bakdly line
 * per item. Sales orders become either a DlyndxOrder header (when the shop's softordertype is "1")
 * or a DlyNdx header through InsertOrderChuKuDan_CMSQ120, each with BakDly item lines. Each method
 * loops over its input and skips records whose bill key already exists. Otherwise it opens a
 * transaction, inserts the header, reads back the new Vchcode, writes detail rows against it, then
 * commits or rolls back. The charge and return imports return a comma-joined ID list, while
 * ImportOrder returns XML with one status per order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ130
{
    /// <summary>
    /// Overrides three import methods of BaseOrder and adds InsertOrderChuKuDan_CMSQ120. The class
    /// declares no fields, so all state lives in the db object passed to each call and in method
    /// locals. In every method, statement parameters are added with AddInParam immediately before
    /// the statement that uses them, so that order of calls must be kept.
    /// </summary>
    public class Order:Raldalin.Business.SyncDo.Software.BaseOrder
    {
        /// <summary>
        /// 导入充值记录生成充值单
        /// </summary>
        /// <param name="li">充值记录列表</param>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li,ShopInfo si)
        {
            // A null db is replaced by DatabaseContext.GetSoftDB() before anything else runs. li
            // is enumerated directly with foreach, so a null list throws before any record is read
            // and before any transaction is opened.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int count = 0;
            // Collects each handled UID followed by a comma; for example, UIDs 42 and 43 give
            // "42," then "42,43," before the LostStr call at the end. A UID is added for a record
            // that was committed now or found already imported, never for one that was rolled back
            // or skipped.
            string billAllID = "";
            // The same voucher type is used for the duplicate lookup and for the header's VchType.
            // That way a record imported under this type on an earlier run is recognised on the
            // next one.
            string BillType = "4";
            // Each record gets its own duplicate check and its own transaction. A rolled-back or
            // skipped record leaves no rows and no UID in the result. An exception, however, is
            // rethrown by the catch below and ends the whole loop.
            foreach (Raldalin.Models.Model.WebUserChargeLog item in li)
            {
                try
                {
                    // Counts failed Bakdly inserts for the current record. Any nonzero value is
                    // turned into exctionerror, so the header written in the same transaction is
                    // rolled back too.
                    int f = 0;
                    //判断订单是否已经存在
                    db.AddInParam("billcode", "gallelia_UC_" + item.UserID.ToString() + "-" + item.SerialNumber + "_" + item.UID.ToString());
                    // The bill key is built from the fixed prefix, UserID, a dash, SerialNumber,
                    // an underscore and UID; for example, UserID 7, SerialNumber S1 and UID 42
                    // give the prefix followed by 7-S1_42. Together with VchType it identifies a
                    // top-up voucher, and the identical string is later written as the header's
                    // Number.
                    db.AddInParam("BillType", BillType);
                    // This lookup runs before BeginTransaction. A null table or zero rows means
                    // the record has not been imported yet. Any existing row sends control to the
                    // else branch further down, which reports the UID without writing.
                    DataTable ordt = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    if (ordt == null || ordt.Rows.Count == 0)
                    {
                        // Set by any failing step inside the transaction. At the end of the record
                        // it alone decides between RollbackTransaction and CommitTransaction.
                        bool exctionerror = false;
                        // The transaction is opened before the customer is resolved. Even a record
                        // whose customer can't be found therefore passes through
                        // RollbackTransaction, in the else branch of the dbtemp test.
                        db.BeginTransaction();
                        ///单据号为单据类别+日期+订单ID
                        ///客户ID解析顺序：客户编码--客户名称--网店ID--默认客户编码
                        ///经手人解析顺序：经手人编码--经手人名称--默认经手人编码
                        ///仓库解析顺序：仓库编码--仓号--默认仓库编码
                        #region db
                        //客户信息解析
                        string aClientID = "";
                        // dbtemp becomes true only when UserCode is non-empty and
                        // GetBtypeInfoByUserCode returns a match; the matched BtypeID is then the
                        // customer. There is no fallback to a shop default here, unlike the order
                        // and return imports.
                        bool  dbtemp = false;
                        if (ValidationHelper.IsNullOrEmpty(item.UserCode.ToString()))
                        {
                            dbtemp = false;
                        }
                        else
                        {
                            // The lookup goes through the same db as the open transaction, so it
                            // runs inside it.
                            BtypeInfo bInfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, item.UserCode.ToString());
                            if (bInfo==null)
                            {
                                dbtemp = false;
                            }
                            else
                            {
                                dbtemp = true;
                                aClientID = bInfo.BtypeID;
                            }
                        }
                        // Top-up records have no default customer. A record whose code is empty or
                        // unknown is skipped without writing anything, and its UID is not
                        // returned, so it is sent again.
                        if (dbtemp)
                        {
                            // The accounting period is read once per record, inside the
                            // transaction. Department, employee and warehouse IDs are taken
                            // straight from the shop settings with no per-record override, unlike
                            // the order imports, which resolve employee and warehouse codes first.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeId = si.DtypeID;
                            string sTypeID = si.StypeID;
                            string etypeId = si.EtypeID;
                            string ktypeId = si.KtypeID;
                       
                            //添加主表
                            db.AddInParam("Date", item.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("Number", "gallelia_UC_" + item.UserID.ToString() + "-" + item.SerialNumber + "_" + item.UID.ToString());
                            db.AddInParam("VchType", BillType);
                            // Summary keeps at most the first 100 characters of Description, while
                            // the Bakdly Comment below keeps up to 150. A 130-character
                            // description is cut to 100 here and kept whole there. A null
                            // Description would throw on Length and send control to the catch.
                            db.AddInParam("Summary", item.Description.Length > 100 ? item.Description.Substring(0, 100) : item.Description);
                            db.AddInParam("btypeid", aClientID);
                            db.AddInParam("etypeid", etypeId);
                            db.AddInParam("ktypeid", ktypeId);
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("Period", period);
                            // inputno receives the shop's employee ID, the same value as etypeid.
                            db.AddInParam("inputno", etypeId);
                            db.AddInParam("draft", 1);
                            db.AddInParam("redword", "F");
                            // GatheringDate is the day of import, not the record's Createtime;
                            // Createtime only sets the header Date above.
                            db.AddInParam("szGatheringDate", System.DateTime.Now.ToString("yyyy-MM-dd"));
                            // Both the header total and the Bakdly line total come from BMoney, so
                            // the two rows carry the same amount.
                            db.AddInParam("nTotal",item.BMoney);
                            // Dtypeid fills the projectid column. The INSERT matches columns to
                            // VALUES by position, so the parameter names need not match the column
                            // names.
                            db.AddInParam("Dtypeid", dtypeId);
                            // Vchcode is not supplied in this insert; it is read back after a
                            // successful insert so the Bakdly line can point to this header.
                            string sql = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
                                                         [Number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [period],
	                                                     [inputno],
	                                                     [draft],
	                                                     [redword],
	                                                     [GatheringDate],
	                                                     [Total],
                                                         [projectid]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
                                                         @Number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @Period,
	                                                     @inputno,
	                                                     @draft,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @nTotal,
                                                         @Dtypeid
                                                    )";
                            // ExecSQL reports failure through its return value rather than an
                            // exception here. A false result skips the Vchcode lookup and the line
                            // insert and leads straight to the rollback below.
                            bool suc = db.ExecSQL(sql);
                            if (!suc)
                            {
                                exctionerror = true;
                            }
                            else
                            {
                                string billnumberId = "";
                                // The key and type parameters are added again for the read-back
                                // query, which runs inside the same transaction and so can see the
                                // header just inserted.
                                db.AddInParam("billcode", "gallelia_UC_" + item.UserID.ToString() + "-" + item.SerialNumber + "_" + item.UID.ToString());
                                db.AddInParam("BillType", BillType);
                                DataTable numdt = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                                // If the header can't be found again, the error is flagged. The
                                // Bakdly insert below still runs, with an empty vchcode, before
                                // the rollback discards everything for this record.
                                if (numdt == null || numdt.Rows.Count == 0)
                                {
                                    exctionerror = true;
                                }
                                else
                                {
                                    billnumberId = numdt.Rows[0]["Vchcode"].ToString();
                                }

                                string gatypeId = "0000100003";//应收账款-客户货款
                                string satypeId = "0000200005";//资金类别-微信支付（暂定）
                                //添加收款单(收款)
                                db.AddInParam("BillNumberId", billnumberId);
                                db.AddInParam("BillType", BillType);
                                db.AddInParam("Comment", item.Description.Length > 150 ? item.Description.Substring(0, 150) : item.Description);
                                db.AddInParam("gatypeId", gatypeId);
                                db.AddInParam("satypeId", satypeId);
                                db.AddInParam("total", item.BMoney);
                                db.AddInParam("btypeid", aClientID);
                                db.AddInParam("etypeid", etypeId);
                                // The line date is the day of import, matching GatheringDate on
                                // the header rather than the record's Createtime.
                                db.AddInParam("date", System.DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("redword", "F");
                                db.AddInParam("usedtype", "1");

                                string sqlPaymentList2 = @"insert into [Bakdly]
                                                               ([vchcode],
                                                                [vchtype],
                                                                [Comment],
                                                                [AtypeId],
                                                                [total],
                                                                [btypeid],
                                                                [etypeid],
                                                                [date],
                                                                [redword],
                                                                [usedtype]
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
                                                                '1'
                                                                )";
                                // A failed line insert raises f, and f is turned into exctionerror
                                // right after. Header and line are therefore kept or discarded
                                // together, and a failed record is neither stored nor reported.
                                bool boolPaymentList2 = db.ExecSQL(sqlPaymentList2);
                                if (!boolPaymentList2)
                                {
                                    f += 1;
                                }
                                else
                                {
                                    if (!(f > 0))
                                    {
                                        count++;
                                    }
                                }
                                if (f > 0)
                                {
                                    exctionerror = true;
                                }
                                
                            }
                            // Commit or rollback happens once per record, after all of its
                            // statements, so the header and its line are stored together or not at
                            // all.
                            if (exctionerror)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }

                            // The UID is appended only when the transaction was committed.
                            if (!exctionerror) billAllID += item.UID.ToString() + ",";
                         
                        }
                        else
                        {
                            // Rolling back here closes the transaction opened before the customer
                            // lookup, even though nothing was written. continue then moves to the
                            // next record without reaching the UID append.
                            db.RollbackTransaction();
                            continue;
                        }
                        #endregion
                    }
                    else
                    {
                        // Already present under this key and type: the UID is reported as handled
                        // with no rows written, so a record sent twice is imported only once.
                        billAllID += item.UID.ToString() + ",";
                    }

                }
                catch (Exception e)
                {
                    // Any exception rolls back the open transaction and is rethrown, which ends
                    // the loop. No list is returned for the batch, including UIDs of records
                    // already committed earlier in it.
                    db.RollbackTransaction();
                    throw e;
                }

            }
            // Every appended UID ends with a comma, and LostStr is called with that same separator
            // before the list is returned. When li is empty or no record qualified, the list is
            // still the initial empty string.
            billAllID = StringHelper.LostStr(billAllID, ",");
            return billAllID;
        }
        /// <summary>
        /// 导入退货订单之退货单
        /// </summary>
        /// <param name="orders">订单列表</param>
        /// <param name="si">店铺信息</param>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> orders, ShopInfo si)
        {
            // Each return order becomes a DlyNdx header of voucher type 45 with one Bakdly line
            // per item. The method returns the RIDs of orders committed now or found already
            // imported. A null db is first replaced by DatabaseContext.GetSoftDB().
            if (db == null) db = DatabaseContext.GetSoftDB();
            int count = 0;
            // RIDs of handled orders, each followed by a comma. An order that is rolled back or
            // throws is left out, so its RID is not returned.
            string orderids = "";
            // Voucher type used for both duplicate lookups, for the header VchType and for each
            // item line's VchType.
            string BillType = "45";
            foreach (OrderInfo or in orders)
            {
                try
                {
                    // Counts item-level failures for the current order: unknown product, failed
                    // line insert, or a false result from InsertIntoSucTuiHuoOrders. Any nonzero
                    // value rolls back the whole order.
                    int f = 0;
                    //判断订单是否已经存在
                    db.AddInParam("billcode", "galleliaTH_" + or.OrderID + "_" + or.RID);
                    // The key is the fixed prefix, OrderID, an underscore and RID; for example,
                    // OrderID A1 and RID 3 give the prefix followed by A1_3. It is looked up first
                    // as Number in DlyNdx with this voucher type.
                    db.AddInParam("BillType", BillType);
                    DataTable ordt = db.GetDataTable("select Number from DlyNdx where Number=@billcode and VchType=@BillType");
                    // The second lookup uses the distinct names BillType1 and billcode1 to search
                    // DlyndxOrder.UserDefined03 for the same key and type.
                    db.AddInParam("BillType1", BillType);
                    db.AddInParam("billcode1", "galleliaTH_" + or.OrderID + "_" + or.RID);
                    DataTable ord = db.GetDataTable("select UserDefined03 from DlyndxOrder where UserDefined03=@billcode1 and VchType=@BillType1");
                    // The order is imported only when neither table holds the key. A hit in either
                    // table counts as already done.
                    if ((ordt == null || ordt.Rows.Count == 0) && (ord == null || ord.Rows.Count == 0))
                    {
                        bool exctionerror = false;
                        // The transaction is opened before the period and code lookups, so those
                        // reads go through the same transaction.
                        db.BeginTransaction();
                        #region buzhou
                        ///单据号为单据类别+日期+订单ID
                        ///客户ID解析顺序：客户编码--客户名称--网店ID--默认客户编码
                        ///经手人解析顺序：经手人编码--经手人名称--默认经手人编码
                        ///仓库解析顺序：仓库编码--仓号--默认仓库编码


                        //客户信息解析

                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeId = si.DtypeID;
                        string sTypeID = si.StypeID;                     
                        // Customer, employee and warehouse IDs each follow the same fallback. An
                        // empty code, or a code with no match, uses the shop default (BtypeID,
                        // EtypeID, KtypeID); otherwise the matched record's ID is used.
                        string clientId = "";
                        if (ValidationHelper.IsNullOrEmpty(or.MemberCode.ToString()))
                        {
                            clientId = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo bInfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, or.MemberCode.ToString());
                            if (bInfo == null)
                            {
                                clientId = si.BtypeID;
                            }
                            else
                            {
                                clientId = bInfo.BtypeID;
                            }
                        }
                        
                        // The employee resolved here fills both etypeid and inputno on the header.
                        string etypeId = "";
                        if (ValidationHelper.IsNullOrEmpty(or.Employee.ToString()))
                        {
                            etypeId = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo empinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, or.Employee.ToString());
                            if (empinfo == null)
                            {
                                etypeId = si.EtypeID;
                            }
                            else
                            {
                                etypeId = empinfo.EtypeID;
                            }
                        }
                        
                        // The warehouse resolved here is written to the header and to every item
                        // line.
                        string ktypeId = "";
                        if (ValidationHelper.IsNullOrEmpty(or.KUserCode.ToString()))
                        {
                            ktypeId = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo kInfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, or.KUserCode.ToString());
                            if (kInfo == null)
                            {
                                ktypeId = si.KtypeID;
                            }
                            else
                            {
                                ktypeId = kInfo.KtypeID;
                            }
                        }

                        //添加主表
                        db.AddInParam("BillCode", "galleliaTH_" + or.OrderID + "_" + or.RID);
                        // The header Date is the order's creation day, while the GatheringDate
                        // column receives @checkTime, which is the day of import.
                        db.AddInParam("BillDate", or.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", BillType);
                        // The buyer memo is passed through SubOrderCommentLength with a 250 limit
                        // and fills the summary column.
                        db.AddInParam("Explain", SubOrderCommentLength(or.BuyerMemo, 250));
                        string comment = "";
                        // comment is initialised to an empty string just above, so this condition
                        // always holds and the descriptive text is always built.
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售退货单:给【" + or.AddName + "】,【电话：" + or.AddMobile + " " + or.AddTel + "】,配送方式：" + or.DlyName + ",物流配送费：" + or.DlyFee;
                        }
                        db.AddInParam("Comment", SubOrderCommentLength(comment,250));
                        db.AddInParam("BtypeId", clientId);
                        db.AddInParam("EtypeId", etypeId);
                        db.AddInParam("Ktypeid", ktypeId);
                        db.AddInParam("STypeID", sTypeID);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "F");
                        db.AddInParam("DtypeId", dtypeId);
                        db.AddInParam("draft", "1");
                        db.AddInParam("TEL", or.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", or.TravelNo);
                        // The header total starts as FinalFee. Once every item succeeds, it is
                        // replaced by the sum of the item gross totals.
                        db.AddInParam("totalmoney", or.FinalFee);                        
                        db.AddInParam("accounte", "");
                        db.AddInParam("totalqty", or.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("checkTime", System.DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("inputno", etypeId);
                        db.AddInParam("atypeid", "0000100001");
                        // The key is written into UserDefined03 as well as Number, so the new
                        // header holds it in both columns.
                        db.AddInParam("UserDefined03", "galleliaTH_" + or.OrderID + "_" + or.RID);
                        string sql = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
                                                         [Number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ifcheck],
	                                                     [period],
	                                                     [inputno],
	                                                     [draft],
	                                                     [redword],
	                                                     [GatheringDate],
	                                                     [Total],
                                                         [projectid],
                                                         [UserDefined03]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @BillDate,
                                                         @BillCode,
	                                                     @BillType,
	                                                     @Explain,
	                                                     @BtypeId,
	                                                     @EtypeId,
	                                                     @Ktypeid,
	                                                     @ifcheck,
	                                                     @Period,
	                                                     @inputno,
	                                                     @draft,
	                                                     @RedWord,
	                                                     @checkTime,
	                                                     @totalmoney,
                                                         @DtypeId,
                                                         @UserDefined03
                                                    )";
                        // A false result flags the error and skips the vchcode lookup and item
                        // lines, so the order is rolled back and its RID is left out.
                        bool suc = db.ExecSQL(sql);
                        if (!suc)
                        {
                            exctionerror = true;
                        }
                        else
                        {
                            string billnumberId = "";
                            db.AddInParam("billcode", "galleliaTH_" + or.OrderID + "_" + or.RID);
                            db.AddInParam("BillType", BillType);
                            // The new header's vchcode is read back, taking the highest one if
                            // several rows share the key, and is aliased as billNumberId. Each
                            // item line uses it as its vchcode.
                            DataTable numdt = db.GetDataTable("select top 1 vchcode as billNumberId from Dlyndx where Number=@billcode and vchtype=@BillType order by vchcode desc");
                            if (numdt == null || numdt.Rows.Count == 0)
                            {
                                // A failed read-back is flagged, but the item loop below still
                                // runs with an empty billnumberId before the rollback.
                                exctionerror = true;
                            }
                            else
                            {
                                billnumberId = numdt.Rows[0]["billNumberId"].ToString();
                            }

                            List<OrderItemInfo> orderitems = or.OrderItems;
                            // An order with a null or empty item list is flagged and rolled back,
                            // so its RID is not returned.
                            if (orderitems == null || orderitems.Count == 0)
                            {
                                exctionerror = true;
                            }
                            else
                            {
                                // Running sum of the gross line totals (TaxTotal in the loop
                                // below). It is added only for lines that fully succeed.
                                decimal alltotal = 0;
                                foreach (OrderItemInfo oI in orderitems)
                                {

                                    string ptypeId = "";

                                    #region 库存记录的插入

                                    // The product is looked up by oI.Goods.ProductNo through the
                                    // same db; a null result means the code is unknown.
                                    Raldalin.Models.Model.ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, oI.Goods.ProductNo);
                                    if (pinfo == null)
                                    {
                                        // An unknown code raises f and writes a failure entry
                                        // through InsertIntoNotSucOrders, which is called without
                                        // db, unlike InsertIntoSucTuiHuoOrders below. There is no
                                        // continue, but the else branch is skipped and the loop
                                        // goes on, so each missing item gets its own entry.
                                        f += 1;
                                        new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(or.OrderID, oI.Goods.GoodsID.ToString(), oI.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + oI.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", or.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        ptypeId = pinfo.ProductID.ToString();
                                        decimal TaxPrice = 0, TaxTotal = 0;
                                        #region ifex
                                        // The line's date is the day of import, unlike sales-order
                                        // lines, which use the order's CreateTime.
                                        db.AddInParam("billNumberID", billnumberId);
                                        db.AddInParam("ptypeid", ptypeId);
                                        db.AddInParam("date", System.DateTime.Now.ToString("yyyy-MM-dd"));
                                        db.AddInParam("qty", oI.Qty);
                                        // The price column receives @SalePrice, which is oI.Price;
                                        // the total column receives oI.Total.
                                        db.AddInParam("SalePrice", oI.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", oI.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", oI.Total);
                                        // Tax rate resolution: an item tax that is empty, "0" or
                                        // "0.00" falls back to the shop's importordertax, and to
                                        // "0" if that is also "0" or empty. For example, item tax
                                        // "" with shop rate "6" gives "6", and item tax "13" is
                                        // kept. An item tax of "0.0" matches none of these checks,
                                        // keeps its value and then produces zero tax through the
                                        // formula below.
                                        string tax = oI.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                tax = "0";
                                            }
                                            else
                                            {
                                                tax = si.importordertax;
                                            }
                                        }
                                        // With zero tax, TaxPrice equals Price and TaxTotal equals
                                        // Total, so the TaxTotal parameter below, TaxTotal minus
                                        // oI.Total, comes to 0.
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            TaxPrice = oI.Price;
                                            TaxTotal = oI.Total;
                                        }
                                        else
                                        {
                                            // The TaxTotal variable is the gross value. For
                                            // example, Price 10, Total 20 and tax "13" give
                                            // TaxPrice 11.3 and TaxTotal 22.6. Both tax_total and
                                            // the summed header total use this gross figure, while
                                            // the TaxTotal column takes only the tax amount, 2.6,
                                            // as in sales orders.
                                            TaxPrice = oI.Price + oI.Price * decimal.Parse(tax) / 100;
                                            // decimal.Parse throws on a rate that isn't a number.
                                            // The catch then logs the message, rolls back and
                                            // leaves this RID out of the result.
                                            TaxTotal = oI.Total + oI.Total * decimal.Parse(tax) / 100;
                                        }
                                        db.AddInParam("Tax", tax);
                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal - oI.Total);
                                        db.AddInParam("tax_total", TaxTotal);
                                        db.AddInParam("KTypeID", ktypeId);
                                        db.AddInParam("Stypeid", sTypeID);
                                        db.AddInParam("btypeid", clientId);
                                        db.AddInParam("VchType", BillType);
                                        db.AddInParam("comment", "");
                                        // discounttotal takes the net oI.Total, while tax_total
                                        // carries the gross amount.
                                        db.AddInParam("discounttotal",oI.Total);

                                        // usedtype is written as the literal '1', and the comment
                                        // column is always an empty string for return lines.
                                        string sql2 = @"insert into bakdly([date],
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
                                                                                        [discounttotal]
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
                                                                                        @discounttotal
                                                                                        );";
                                        // Only a line that is inserted and then accepted by
                                        // InsertIntoSucTuiHuoOrders adds its gross TaxTotal to
                                        // alltotal. Either failure raises f instead.
                                        bool suc2 = db.ExecSQL(sql2);
                                        if (!suc2)
                                        {
                                            f += 1;
                                        }
                                        else
                                        {
                                            alltotal += TaxTotal;
                                            // InsertIntoSucTuiHuoOrders runs on the same db with
                                            // the key, goods ID, product ID, shop AppKey and RID.
                                            // A false result counts as a line failure.
                                            if (new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + or.OrderID + "_" + or.RID, oI.Goods.GoodsID.ToString(), oI.Goods.ProductID.ToString(), si.AppKey, or.RID))
                                            {
                                                if (!(f > 0))
                                                {
                                                    count++;
                                                }
                                            }
                                            else
                                            {
                                                f += 1;
                                            }
                                        }
                                        #endregion
                                    }

                                    #endregion
                                }

                                // After all items, any failure rolls back the whole order.
                                // Otherwise the header total is overwritten with alltotal; for
                                // example, lines of 20 and 30 at tax "13" give 22.6 + 33.9 = 56.5,
                                // whatever FinalFee was.
                                if (f > 0)
                                {
                                    exctionerror = true;
                                }
                                else
                                {
                                    //更新退货单主表订单花费金额
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", billnumberId);
                                    // The update runs inside the same transaction, before the
                                    // commit below.
                                    db.ExecSQL("update Dlyndx set total=@_alltotal where vchcode=@billNumberId");
                                }
                            }
                        }
                        #endregion
                        // One commit or rollback per order, after the header, all lines and the
                        // total update.
                        if (exctionerror)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        // The RID is appended only after a commit.
                        if (!exctionerror) orderids += or.RID + ",";
                    }
                    else
                    {
                        // Found in DlyNdx or DlyndxOrder already: the RID is reported with no rows
                        // written.
                        orderids += or.RID + ",";
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged with its message only, the transaction is rolled
                    // back, and the loop continues with the next order. The RID is not added, so
                    // unlike the top-up import, one bad order does not stop the batch.
                    Raldalin.Infrastructure.Utilities.ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(e.Message);
                    log.WriteLog(LogType.ERROR);
                    db.RollbackTransaction();
                }
            }

            // Every RID was appended with a trailing comma; LostStr is called with that separator
            // before returning. An empty input yields the initial empty string.
            orderids = StringHelper.LostStr(orderids, ",");

            return orderids;
        }

        /// <summary>
        /// 导入订单之出库单
        /// </summary>
        /// <param name="orders">订单列表</param>
        /// <param name="shopinfo">店铺信息</param>
        public override string ImportOrder(IDataBase db, List<OrderInfo> orders, ShopInfo shopinfo, string source)
        {
            // A null db is replaced by DatabaseContext.GetSoftDB() before the route is chosen.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Only a softordertype of exactly "1" takes the DlyndxOrder route handled inline. Any
            // other value, including null, goes to InsertOrderChuKuDan_CMSQ120 with the same
            // arguments.
            if (shopinfo.softordertype == "1")
            {
                string orderids = "";
                int count = 0;
                // Result format: each order adds an Order element with OrderId and Status, and all
                // of them are wrapped in one Orders root after the XML declaration. OrderID is
                // inserted by AppendFormat as it is.
                string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string orderxml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // The voucher type comes from the shop settings once per batch. It is used in the
                // duplicate lookup, the header and each line.
                string BillType = ECSyncFactory.GetConfig().GetVchType(shopinfo);
                foreach (OrderInfo or in orders)
                {
                    // status starts as "1" and stays "1" for an order committed now or already
                    // imported. "5", "6" and "2" overwrite it on failures; when several apply, the
                    // last assignment wins.
                    string status = "1";
                    try
                    {                    
                        // Counts item failures for this order: unknown product, failed line
                        // insert, or a false result from InsertIntoSucOrders.
                        int f = 0;
                        //判断订单是否已经存在

                        db.AddInParam("VchType1", BillType);
                        db.AddInParam("Number1", source + or.OrderID);
                        DataTable ord = db.GetDataTable("select UserDefined03 from DlyndxOrder where UserDefined03=@Number1 and VchType=@VchType1");

                        if (ord == null || ord.Rows.Count == 0)
                        {
                            bool exctionerror = false;
                            // The transaction covers the period and code lookups, the header, all
                            // lines and the total update.
                            db.BeginTransaction();
                            #region buzhou
                            ///单据号为单据类别+日期+订单ID
                            ///客户ID解析顺序：客户编码--客户名称--网店ID--默认客户编码
                            ///经手人解析顺序：经手人编码--经手人名称--默认经手人编码
                            ///仓库解析顺序：仓库编码--仓号--默认仓库编码

                            #region

                            //客户信息解析
                          
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            // As in the return import, customer, employee and warehouse each fall
                            // back to the shop default when the code is empty or has no match.
                            string clientId = "";
                            if (ValidationHelper.IsNullOrEmpty(or.MemberCode.ToString()))
                            {
                                clientId = shopinfo.BtypeID;
                            }
                            else
                            {
                                BtypeInfo bInfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, or.MemberCode.ToString());
                                if (bInfo == null)
                                {
                                    clientId = shopinfo.BtypeID;
                                }
                                else
                                {
                                    clientId = bInfo.BtypeID;
                                }
                            }

                            string etypeId = "";
                            if (ValidationHelper.IsNullOrEmpty(or.Employee.ToString()))
                            {
                                etypeId = shopinfo.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo empinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, or.Employee.ToString());
                                if (empinfo == null)
                                {
                                    etypeId = shopinfo.EtypeID;
                                }
                                else
                                {
                                    etypeId = empinfo.EtypeID;
                                }
                            }
                            string ktypeId = "";
                            if (ValidationHelper.IsNullOrEmpty(or.KUserCode.ToString()))
                            {
                                ktypeId = shopinfo.KtypeID;
                            }
                            else
                            {
                                KtypeInfo kInfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, or.KUserCode.ToString());
                                if (kInfo == null)
                                {
                                    ktypeId = shopinfo.KtypeID;
                                }
                                else
                                {
                                    ktypeId = kInfo.KtypeID;
                                }
                            }
                            #endregion
                            //添加主表
                            db.AddInParam("Date", or.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("Number", source + or.OrderID);
                            db.AddInParam("VchType", BillType);
                            // The summary starts with a fixed prefix. It then appends one labelled
                            // segment, each followed by a space, for every shop flag equal to
                            // exactly "1". For example, with only orderno and yundanhao set,
                            // OrderID 1001 and TravelNo T9 give the prefix, the order-number
                            // segment with 1001, then the waybill segment with T9.
                            string comment = "gallelia:";
                            if (shopinfo.orderno == "1") comment = comment + "订单号：" + or.OrderID + " ";
                            if (shopinfo.shouhuoren == "1") comment = comment + "收货人：" + or.AddName + " ";
                            if (shopinfo.shouhuorenmobile == "1") comment = comment + "手机：" + or.AddMobile + " ";
                            if (shopinfo.shouhuorentel == "1") comment = comment + "电话：" + or.AddTel + " ";
                            if (shopinfo.shouhuorenaddress == "1") comment = comment + "收货地址：" + or.AddAddr + " ";
                            // The delivery segment joins DlyName and DeliveryTime with no
                            // separator between them.
                            if (shopinfo.peisong == "1") comment = comment + "配送方式：" + or.DlyName + or.DeliveryTime + " ";
                            if (shopinfo.wuliufee == "1") comment = comment + "物流配送费：" + or.DlyFee + " ";
                            if (shopinfo.whichshop == "1") comment = comment + "来源店铺：" + shopinfo.ShopName + " ";
                            if (shopinfo.jingshouren == "1") comment = comment + "经手人：" + or.Employee + " ";
                            if (shopinfo.yundanhao == "1") comment = comment + "运单号：" + or.TravelNo + " ";
                            if (shopinfo.payname == "1") comment = comment + "付款方式：" + or.PayName + " ";
                            // comment already holds the "gallelia:" prefix, so this fallback text
                            // is never used while that prefix is kept.
                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = "网店销售订货单:给【" + or.AddName + "】,【电话：" + or.AddMobile + " " + or.AddTel + "】,配送方式：" + or.DlyName + ",物流配送费：" + or.DlyFee;
                            }
                            //SubOrderCommentLength 用于截取订单的备注信息不能超过250个字符
                            db.AddInParam("Summary", SubOrderCommentLength(comment,250));
                            db.AddInParam("btypeid", clientId);
                            db.AddInParam("etypeid", etypeId);
                            db.AddInParam("ktypeid", ktypeId);
                            db.AddInParam("Period", period);
                            db.AddInParam("inputno", etypeId);
                            db.AddInParam("draft", 1);
                            db.AddInParam("orderover", 0);
                            db.AddInParam("userover", 0);
                            db.AddInParam("todate", System.DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("Custom1", "");
                            db.AddInParam("Custom2", "");
                            db.AddInParam("Custom3", "");
                            db.AddInParam("Custom4", "");
                            db.AddInParam("Custom5", "");
                            db.AddInParam("Projectid", "00001");
                            // The header total starts as FinalFee. If every item succeeds, it is
                            // replaced by the sum of the gross line totals.
                            db.AddInParam("total", or.FinalFee);
                            db.AddInParam("UserDefined01", or.DlyName);
                            db.AddInParam("UserDefined02", "");
                            // Storing the key in UserDefined03 is what lets the duplicate check
                            // above find this order on a later run.
                            db.AddInParam("UserDefined03", source + or.OrderID);
                            db.AddInParam("AuditLeveal", 0);
                            // SaveTime uses DateTime.Now.ToString() with no format, so its text
                            // follows the current culture, unlike the yyyy-MM-dd dates above.
                            db.AddInParam("SaveTime", System.DateTime.Now.ToString());

                            string sql = @"INSERT INTO [DlyndxOrder] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                               
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 
	                                                                 [period],
	                                                                 
	                                                                 [inputno],
	                                                                 [draft],
	                                                                
	                                                                 [orderover],
	                                                                 [userover],
	                                                                 [projectid],
	                                                                 [Custom1],
	                                                                 [Custom2],
 	                                                                 [Custom3],
	                                                                 [Custom4],
	                                                                 [Custom5],
	                                                                 [todate],
	                                                                 [total],
	                                                                 
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [SaveTime]
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                 @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                                
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                
	                                                                 @Period,
	                                                                
	                                                                 @inputno,
	                                                                 @draft,
	                                                               
	                                                                 @orderover,
	                                                                 @userover,
	                                                                 @projectid,
	                                                                 @Custom1,
	                                                                 @Custom2,
 	                                                                 @Custom3,
	                                                                 @Custom4,
	                                                                 @Custom5,
	                                                                 @todate,
	                                                                 @total,
	                                                                 
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @SaveTime
                                                                )";
                            // A failed header insert sets status "5" and skips the lines, so the
                            // order is rolled back.
                            bool suc = db.ExecSQL(sql);
                            if (!suc)
                            {
                                exctionerror = true;
                                status = "5";
                            }
                            else
                            {
                                string billNumberId = "";
                                //获取单据ID
                                db.AddInParam("Number", source + or.OrderID);
                                db.AddInParam("VchType", BillType);
                                // The new header's Vchcode is read back from DlyndxOrder, taking
                                // the highest if several rows share the key, and becomes vchcode
                                // on every BakDly line.
                                DataTable billNuberIdDt = db.GetDataTable("select top 1 Vchcode from DlyndxOrder where Number=@Number and VchType=@VchType order by Vchcode desc");


                                // A failed read-back sets "5", but the items are still processed
                                // with an empty vchcode. An empty item list or a failing item then
                                // replaces the status with "6" or "2".
                                if (billNuberIdDt == null || billNuberIdDt.Rows.Count == 0)
                                {
                                    status = "5";
                                    exctionerror = true;
                                }
                                else
                                {
                                    billNumberId = billNuberIdDt.Rows[0]["Vchcode"].ToString();
                                }

                                List<OrderItemInfo> orderitems = or.OrderItems;
                                // A null or empty item list sets status "6" and rolls back.
                                if (orderitems == null || orderitems.Count == 0)
                                {
                                    exctionerror = true;
                                    status = "6";
                                }
                                else
                                {
                                    decimal alltotal = 0;
                                    // Collects unknown product codes: the first is added bare and
                                    // later ones after a comma, so P1 then P3 give "P1,P3".
                                    string notdefine = "";
                                    foreach (OrderItemInfo oI in orderitems)
                                    {

                                        string ptypeId = "";
                                        // An unknown product raises f, adds its code to notdefine,
                                        // and continue skips its line. The loop still checks the
                                        // remaining items, so every missing code of the order
                                        // appears in one log entry.
                                        Raldalin.Models.Model.ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, oI.Goods.ProductNo);
                                        if (pinfo == null)
                                        {
                                            f += 1;
                                            notdefine += notdefine.Trim().Length == 0 ? oI.Goods.ProductNo : ("," + oI.Goods.ProductNo);                                        
                                            continue;
                                        }
                                        else
                                        {
                                            ptypeId = pinfo.ProductID.ToString();
                                            #region ifex//写入单据明细表信息
                                            db.AddInParam("vchcode", billNumberId);
                                            db.AddInParam("atypeid", "0000100001");
                                            db.AddInParam("btypeid", clientId);
                                            db.AddInParam("etypeid", etypeId);
                                            db.AddInParam("ktypeid", ktypeId);
                                            db.AddInParam("ptypeId", ptypeId);
                                            db.AddInParam("Qty", oI.Qty);
                                            db.AddInParam("discount", 1);
                                            db.AddInParam("DiscountPrice", oI.Price);
                                            // Discounttotal and CostTotal take oI.Total, CostPrice
                                            // takes oI.Price, and discount is fixed at 1.
                                            db.AddInParam("Discounttotal", oI.Total);
                                            db.AddInParam("CostTotal", oI.Total);
                                            db.AddInParam("CostPrice", oI.Price);
                                            db.AddInParam("Blockno", "");
                                            db.AddInParam("goodsno", 0);
                                            db.AddInParam("Price", oI.Price);
                                            db.AddInParam("total", oI.Total);
                                            decimal TaxPrice = 0, TaxTotal = 0, Tax_total = 0;
                                            // The tax rate is resolved as in the return import: an
                                            // empty, "0" or "0.00" item tax falls back to the
                                            // shop's importordertax, or to "0".
                                            string tax = oI.Tax;
                                            if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                            {
                                                if (shopinfo.importordertax == "0" || ValidationHelper.IsNullOrEmpty(shopinfo.importordertax))
                                                {
                                                    tax = "0";
                                                }
                                                else
                                                {
                                                    tax = shopinfo.importordertax;
                                                }
                                            }
                                            // Here TaxTotal holds only the tax amount and
                                            // Tax_total the gross. Price 10 and Total 20 at tax
                                            // "13" give TaxPrice 11.3, TaxTotal 2.6 and Tax_total
                                            // 22.6; at zero tax they are 10, 0 and 20.
                                            if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                            {
                                                TaxPrice = oI.Price;
                                                TaxTotal = 0;
                                                Tax_total = oI.Total;
                                            }
                                            else
                                            {
                                                TaxPrice = oI.Price + oI.Price * decimal.Parse(tax) / 100;
                                                TaxTotal = oI.Total * decimal.Parse(tax) / 100;
                                                Tax_total = oI.Total + oI.Total * decimal.Parse(tax) / 100;
                                            }
                                            db.AddInParam("tax", tax);
                                            db.AddInParam("TaxPrice", TaxPrice);
                                            db.AddInParam("TaxTotal", TaxTotal);
                                            db.AddInParam("Tax_total", Tax_total);
                                            // A null ItemMemo becomes an empty comment, and a
                                            // longer one keeps its first 100 characters.
                                            string Comment = oI.ItemMemo == null ? "" : (oI.ItemMemo.Length > 100 ? oI.ItemMemo.Substring(0, 100) : oI.ItemMemo);
                                            db.AddInParam("Comment", Comment);
                                            // Line date and period follow the order's creation day
                                            // and the period read for this order.
                                            db.AddInParam("date", or.CreateTime.ToString("yyyy-MM-dd"));
                                            db.AddInParam("usedtype", 1);
                                            db.AddInParam("period", period);
                                            db.AddInParam("vchtype", BillType);
                                            db.AddInParam("Projectid", "00001");
                                            db.AddInParam("Costmode", 0);
                                            db.AddInParam("Redword", "F");
                                            db.AddInParam("unit", 1);
                                            string sql3 = @"insert into BakDly
                                                            (
                                                                vchcode,
                                                                atypeid,
                                                                btypeid,
                                                                etypeid,
                                                                ktypeid,
                                                                ptypeId,
                                                                Qty,
                                                                discount,
                                                                DiscountPrice,
                                                                Discounttotal,
                                                                CostTotal,
                                                                CostPrice,
                                                                Blockno,
                                                                goodsno,
                                                                Price,
                                                                total,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                Comment,
                                                                date,
                                                                usedtype,
                                                                period,
                                                                Tax_total,
                                                                tax,
                                                                vchtype,
                                                                Projectid,
                                                                Costmode,
                                                                Redword,
                                                                unit
                                                              )values(
                                                                @vchcode,
                                                                @atypeid,
                                                                @btypeid,
                                                                @etypeid,
                                                                @ktypeid,
                                                                @ptypeId,
                                                                @Qty,
                                                                @discount,
                                                                @DiscountPrice,
                                                                @Discounttotal,
                                                                @CostTotal,
                                                                @CostPrice,
                                                                @Blockno,
                                                                @goodsno,
                                                                @Price,
                                                                @total,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @Comment,
                                                                @date,
                                                                @usedtype,
                                                                @period,
                                                                @Tax_total,
                                                                @tax,
                                                                @vchtype,
                                                                @Projectid,
                                                                @Costmode,
                                                                @Redword,
                                                                @unit)";
                                            bool suc3 = db.ExecSQL(sql3);
                                            if (!suc3)
                                            {
                                                f += 1;
                                            }
                                            else
                                            {
                                                // A successful line adds its gross Tax_total to
                                                // alltotal. It is then recorded through
                                                // InsertIntoSucOrders on the same db, and a false
                                                // result raises f.
                                                alltotal += Tax_total;

                                                //更新中间表记录        
                                                if (new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + or.OrderID, oI.Goods.GoodsID.ToString(), oI.Goods.ProductID.ToString(), shopinfo.AppKey))
                                                {
                                                    if (!(f > 0))
                                                    {
                                                        count++;
                                                    }
                                                }
                                                else
                                                {
                                                    f += 1;
                                                }
                                            }
                                            #endregion
                                        }
                                    }
                                    // Any item failure sets status "2" and rolls back. The
                                    // missing-code entry is written once per order, only when
                                    // notdefine is non-empty, without db and with a date-and-time
                                    // string. An order whose failures were only insert errors gets
                                    // no such entry.
                                    if (f > 0)
                                    {
                                        status = "2";
                                        exctionerror = true;
                                        if(notdefine.Trim().Length>0)new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(or.OrderID, "", "", shopinfo.AppKey, "商品编码为：" + notdefine + "的商品在管家婆软件里不存在", or.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                    else
                                    {
                                        //更新出库单主表订单花费金额
                                        db.AddInParam("_alltotal", alltotal);
                                        db.AddInParam("billNumberId", billNumberId);
                                        db.ExecSQL("update DlyndxOrder set total=@_alltotal  where Vchcode=@billNumberId");
                                    }
                                }
                            }
                            #endregion
                            // One commit or rollback per order, after the header, lines and total
                            // update.
                            if (exctionerror)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            orderids += or.OrderID + ",";

                        }
                        else
                        {
                            orderids += or.OrderID + ",";
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is logged with its message, status becomes "5", and the
                        // transaction is rolled back. The loop then continues, so one bad order
                        // does not stop the others.
                        Raldalin.Infrastructure.Utilities.ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(e.Message);
                        log.WriteLog(LogType.ERROR);
                        status = "5";
                        db.RollbackTransaction();
                    }
                    // Runs after both the try and the catch, so duplicates, committed orders and
                    // failed ones each appear in the XML with their final status.
                    sb.AppendFormat(orderxml, or.OrderID, status);
                }
                // An empty orders list gives the declaration followed by an empty Orders element.
                return string.Format(xml, sb.ToString());
            }
            else
            {
                // Returns the XML produced by InsertOrderChuKuDan_CMSQ120 unchanged.
                return InsertOrderChuKuDan_CMSQ120(db, orders, shopinfo, source);
            }


        }

        /// <summary>
        /// Writes each order as a DlyNdx header with BakDly lines and returns the same per-order
        /// XML as ImportOrder. It differs in which table the duplicate check reads, in how the
        /// header total is built, and in keeping that total as first inserted.
        /// </summary>
        protected string InsertOrderChuKuDan_CMSQ120(IDataBase db, List<OrderInfo> orders, ShopInfo shopinfo, string source)
        {
            // Repeated here so that a direct call with a null db also gets a connection.
            if (db == null) db = DatabaseContext.GetSoftDB();
            string orderids = "";
            int count = 0;
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string orderxml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            string BillType = ECSyncFactory.GetConfig().GetVchType(shopinfo);
            foreach (OrderInfo or in orders)
            {
                // The status rules are the same as in ImportOrder: "1" for committed or already
                // present, "5" for a header, read-back or exception failure, "6" for no items, "2"
                // for item failures.
                string status = "1";
                try
                {
                    int f = 0;
                    //判断订单是否已经存在
                    db.AddInParam("Number", source + or.OrderID);
                    db.AddInParam("VchType", BillType);
                    DataTable ordt = db.GetDataTable("select Number from DlyNdx where Number=@Number and VchType=@VchType");
                    if (ordt == null || ordt.Rows.Count == 0)
                    {
                        bool exctionerror = false;
                        db.BeginTransaction();
                        #region buzhou
                        ///单据号为单据类别+日期+订单ID
                        ///客户ID解析顺序：客户编码--客户名称--网店ID--默认客户编码
                        ///经手人解析顺序：经手人编码--经手人名称--默认经手人编码
                        ///仓库解析顺序：仓库编码--仓号--默认仓库编码

                        #region

                        //客户信息解析
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        // Customer, employee and warehouse each fall back to the shop default when
                        // the code is empty or unmatched.
                        string clientId = "";
                        if (ValidationHelper.IsNullOrEmpty(or.MemberCode.ToString()))
                        {
                            clientId = shopinfo.BtypeID;
                        }
                        else
                        {
                            BtypeInfo bInfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, or.MemberCode.ToString());
                            if (bInfo == null)
                            {
                                clientId = shopinfo.BtypeID;
                            }
                            else
                            {
                                clientId = bInfo.BtypeID;
                            }
                        }

                        string etypeId = "";
                        if (ValidationHelper.IsNullOrEmpty(or.Employee.ToString()))
                        {
                            etypeId = shopinfo.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo empinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, or.Employee.ToString());
                            if (empinfo == null)
                            {
                                etypeId = shopinfo.EtypeID;
                            }
                            else
                            {
                                etypeId = empinfo.EtypeID;
                            }
                        }
                        string ktypeId = "";
                        if (ValidationHelper.IsNullOrEmpty(or.KUserCode.ToString()))
                        {
                            ktypeId = shopinfo.KtypeID;
                        }
                        else
                        {
                            KtypeInfo kInfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, or.KUserCode.ToString());
                            if (kInfo == null)
                            {
                                ktypeId = shopinfo.KtypeID;
                            }
                            else
                            {
                                ktypeId = kInfo.KtypeID;
                            }
                        }
                        #endregion
                        //添加主表
                        db.AddInParam("Date", or.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("Number", source + or.OrderID);
                        db.AddInParam("VchType", BillType);
                        // The summary is built as in ImportOrder, except there is no
                        // payment-method segment on this route.
                        string comment = "gallelia:";
                        if (shopinfo.orderno == "1") comment = comment + "订单号：" + or.OrderID + " ";
                        if (shopinfo.shouhuoren == "1") comment = comment + "收货人：" + or.AddName + " ";
                        if (shopinfo.shouhuorenmobile == "1") comment = comment + "手机：" + or.AddMobile + " ";
                        if (shopinfo.shouhuorentel == "1") comment = comment + "电话：" + or.AddTel + " ";
                        if (shopinfo.shouhuorenaddress == "1") comment = comment + "收货地址：" + or.AddAddr + " ";
                        if (shopinfo.peisong == "1") comment = comment + "配送方式：" + or.DlyName + or.DeliveryTime + " ";
                        if (shopinfo.wuliufee == "1") comment = comment + "物流配送费：" + or.DlyFee + " ";
                        if (shopinfo.whichshop == "1") comment = comment + "来源店铺：" + shopinfo.ShopName + " ";
                        if (shopinfo.jingshouren == "1") comment = comment + "经手人：" + or.Employee + " ";
                        if (shopinfo.yundanhao == "1") comment = comment + "运单号：" + or.TravelNo + " ";

                        // As in the other sales import, the "gallelia:" prefix keeps comment
                        // non-empty, so this fallback is not reached.
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + or.AddName + "】,【电话：" + or.AddMobile + " " + or.AddTel + "】,配送方式：" + or.DlyName + ",物流配送费：" + or.DlyFee;
                        }
                        //SubOrderCommentLength 用于截取订单的备注信息不能超过250个字符
                        db.AddInParam("Summary", SubOrderCommentLength(comment,250));
                        db.AddInParam("btypeid", clientId);
                        db.AddInParam("etypeid", etypeId);
                        db.AddInParam("ktypeid", ktypeId);
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("Period", period);
                        db.AddInParam("inputno", etypeId);
                        db.AddInParam("draft", 1);
                        db.AddInParam("redword", "F");
                        db.AddInParam("RedOld", "F");
                        // Total adds PmtFee and CouponFaceValue back onto FinalFee, while
                        // BillTotal keeps FinalFee alone. For example, FinalFee 90, PmtFee 5 and
                        // coupon 5 give Total 100 and BillTotal 90. Because 5 + 5 > 0, ifcheck and
                        // DifAtype take the discounted pair; with no discount, ifcheck is empty
                        // and DifAtype "0".
                        db.AddInParam("Total", or.FinalFee + or.PmtFee + or.CouponFaceValue);
                        if (or.PmtFee + or.CouponFaceValue > 0)
                        {
                            db.AddInParam("ifcheck", "0000400006");
                            db.AddInParam("DifAtype", "1");
                        }
                        else
                        {
                            db.AddInParam("ifcheck", "");
                            db.AddInParam("DifAtype", "0");
                        }
                        //微商城订单>上门自提（dlyid = 0000200031）统一取当天的时间为gatheringdate
                        db.AddInParam("GatheringDate", System.DateTime.Now.ToString("yyyy-MM-dd"));
                        db.AddInParam("Projectid", "00001");
                        db.AddInParam("ETypeID2", "");
                        // Source voucher code and type are both 0, so the header is not linked to
                        // another voucher.
                        db.AddInParam("SourceVchcode", 0);
                        db.AddInParam("SourceVchtype",0);
                        db.AddInParam("BillTotal",or.FinalFee);
                        db.AddInParam("UserDefined01", or.DlyName);
                        db.AddInParam("UserDefined02", "");
                        db.AddInParam("UserDefined03", source + or.OrderID);
                        db.AddInParam("AuditLeveal", 0);
                        db.AddInParam("BTypeID2","");
                        // Acc is fixed at 1, and ETypeID2 and BTypeID2 are empty for every order
                        // on this route.
                        db.AddInParam("Acc", 1);
                        string sql = @"INSERT INTO [DlyNdx] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [ktypeid2],
	                                                                 [ifcheck],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [redword],
                                                                     [redold],
	                                                                 [GatheringDate],
	                                                                 [projectid],
	                                                                 [ETypeID2],
	                                                                 [sourcevchcode],
	                                                                 [sourcevchtype],
	                                                                 [BillTotal],
	                                                                 [Total],
	                                                                 [Acc],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [BTypeID2],
                                                                     [DifAtype]
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                 @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                           
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @ktypeid2,
	                                                                 @ifcheck,
	                                                                 
	                                                                 @Period,
	                                                                 
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @redword,@redold,
	                                                                  
	                                                                 @GatheringDate,
	                                                                 @projectid, @ETypeID2,
	                                                                 
	                                                                 
	                                                                 @SourceVchcode,
	                                                                 @SourceVchtype,
	                                                                 @BillTotal,
	                                                                 @Total,
	                                                                 @Acc,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @BTypeID2,
                                                                     @DifAtype
                                                                )";
                        // A failed header insert sets "5" and skips the lines, so the order rolls
                        // back.
                        bool suc = db.ExecSQL(sql);
                        if (!suc)
                        {
                            exctionerror = true;
                            status = "5";
                        }
                        else
                        {
                            string billNumberId = "";
                            //获取单据ID
                            db.AddInParam("Number", source + or.OrderID);
                            db.AddInParam("VchType", BillType);
                            // The Vchcode is read back from DlyNdx, highest first, to link each
                            // BakDly line; a miss sets "5" while the loop below still runs.
                            DataTable billNuberIdDt = db.GetDataTable("select top 1 Vchcode from DlyNdx where Number=@Number and VchType=@VchType order by Vchcode desc");


                            if (billNuberIdDt == null || billNuberIdDt.Rows.Count == 0)
                            {
                                status = "5";
                                exctionerror = true;
                            }
                            else
                            {
                                billNumberId = billNuberIdDt.Rows[0]["Vchcode"].ToString();
                            }

                            List<OrderItemInfo> orderitems = or.OrderItems;
                            // A null or empty item list sets "6" and rolls back.
                            if (orderitems == null || orderitems.Count == 0)
                            {
                                exctionerror = true;
                                status = "6";
                            }
                            else
                            {
                                decimal alltotal = 0;
                                // Missing product codes are gathered as in ImportOrder, so all of
                                // them appear in a single failure entry.
                                string notdefine = "";
                                foreach (OrderItemInfo oI in orderitems)
                                {
                                    string ptypeId = "";
                                    Raldalin.Models.Model.ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, oI.Goods.ProductNo);
                                    if (pinfo == null)
                                    {
                                        f += 1;
                                        notdefine += notdefine.Trim().Length == 0 ? oI.Goods.ProductNo : ("," + oI.Goods.ProductNo);
                                        continue;//不存在的话跳出本次，继续循环
                                    }
                                    else
                                    {
                                        ptypeId = pinfo.ProductID.ToString();
                                        decimal TaxPrice = 0, TaxTotal = 0, Tax_total = 0;

                                        string tax = oI.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            if (shopinfo.importordertax == "0" || ValidationHelper.IsNullOrEmpty(shopinfo.importordertax))
                                            {
                                                tax = "0";
                                            }
                                            else
                                            {
                                                tax = shopinfo.importordertax;
                                            }
                                        }
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            TaxPrice = oI.Price;
                                            TaxTotal = 0;
                                            Tax_total = oI.Total;
                                        }
                                        else
                                        {
                                            //不含税 TaxPrice=GoodsPrice G
                                            //含税 Taxprice = G+G*tax/100 
                                            TaxPrice = oI.Price + oI.Price * decimal.Parse(tax) / 100;
                                            // TaxTotal is the tax amount and Tax_total the gross:
                                            // Total 20 at tax "13" gives 2.6 and 22.6, with
                                            // TaxPrice 11.3 from Price 10.
                                            TaxTotal = oI.Total * decimal.Parse(tax) / 100;
                                            Tax_total = oI.Total + oI.Total * decimal.Parse(tax) / 100;
                                        }

                                        #region ifex//写入单据明细表信息
                                        db.AddInParam("vchcode", billNumberId);
                                        db.AddInParam("atypeid", "0000100001");
                                        db.AddInParam("btypeid", clientId);
                                        db.AddInParam("etypeid", etypeId);
                                        db.AddInParam("ktypeid", ktypeId);
                                        db.AddInParam("ptypeId", ptypeId);
                                        db.AddInParam("Qty", oI.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", oI.Price);
                                        db.AddInParam("Discounttotal",oI.Total);
                                        db.AddInParam("CostTotal", oI.Total);
                                        db.AddInParam("CostPrice", oI.Price);
                                        db.AddInParam("Blockno", "");
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("Price", oI.Price); 
                                        db.AddInParam("total", oI.Total); 
                                        db.AddInParam("TaxPrice", TaxPrice);
                                        db.AddInParam("TaxTotal", TaxTotal);
                                        db.AddInParam("Tax_total", Tax_total);
                                        // The line comment comes from GetOrderitemsComment rather
                                        // than from trimming ItemMemo inline.
                                        string Comment = GetOrderitemsComment(oI);
                                        db.AddInParam("Comment", Comment);
                                        // Line date is the order's creation day, not the import
                                        // day.
                                        db.AddInParam("date", or.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("usedtype", 1);
                                        db.AddInParam("period", period);
                                        db.AddInParam("tax", tax);
                                        db.AddInParam("vchtype", BillType);
                                        db.AddInParam("Projectid", "00001");
                                        db.AddInParam("Costmode", 0);
                                        db.AddInParam("Redword", "F");
                                        db.AddInParam("unit", 1);
                                        string sql3 = @"insert into BakDly
                                                            (
                                                                vchcode,
                                                                atypeid,
                                                                btypeid,
                                                                etypeid,
                                                                ktypeid,
                                                                ptypeId,
                                                                Qty,
                                                                discount,
                                                                DiscountPrice,
                                                                Discounttotal,
                                                                CostTotal,
                                                                CostPrice,
                                                                Blockno,
                                                                goodsno,
                                                                Price,
                                                                total,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                Comment,
                                                                date,
                                                                usedtype,
                                                                period,
                                                                Tax_total,
                                                                tax,
                                                                vchtype,
                                                                Projectid,
                                                                Costmode,
                                                                Redword,
                                                                unit
                                                              )values(
                                                                @vchcode,
                                                                @atypeid,
                                                                @btypeid,
                                                                @etypeid,
                                                                @ktypeid,
                                                                @ptypeId,
                                                                @Qty,
                                                                @discount,
                                                                @DiscountPrice,
                                                                @Discounttotal,
                                                                @CostTotal,
                                                                @CostPrice,
                                                                @Blockno,
                                                                @goodsno,
                                                                @Price,
                                                                @total,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @Comment,
                                                                @date,
                                                                @usedtype,
                                                                @period,
                                                                @Tax_total,
                                                                @tax,
                                                                @vchtype,
                                                                @Projectid,
                                                                @Costmode,
                                                                @Redword,
                                                                @unit)";
                                        bool suc3 = db.ExecSQL(sql3);
                                        if (!suc3)
                                        {
                                            f += 1;
                                        }
                                        else
                                        {
                                            alltotal += TaxTotal;
                                            // InsertIntoSucOrders runs on the same db with the
                                            // key, goods ID, product ID and AppKey; a false result
                                            // counts as a line failure.
                                            if (new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + or.OrderID, oI.Goods.GoodsID.ToString(), oI.Goods.ProductID.ToString(), shopinfo.AppKey))
                                            {
                                                if (!(f > 0))
                                                {
                                                    count++;
                                                }
                                            }
                                            else
                                            {
                                                f += 1;
                                            }
                                        }
                                        #endregion
                                    }
                                }
                                // On failure the order rolls back with status "2" and the
                                // missing-code entry as in ImportOrder. There is no else branch,
                                // so a committed header keeps the Total computed from FinalFee,
                                // PmtFee and CouponFaceValue.
                                if (f > 0)
                                {
                                    status = "2";
                                    exctionerror = true;
                                    if (notdefine.Trim().Length > 0) new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(or.OrderID, "", "", shopinfo.AppKey, "商品编码为：" + notdefine + "的商品在管家婆软件里不存在", or.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                            }
                        }
                        #endregion
                        // One commit or rollback per order, after the header and all lines.
                        if (exctionerror)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        orderids += or.OrderID + ",";

                    }
                    else
                    {
                        orderids += or.OrderID + ",";
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged, status becomes "5", and the transaction is rolled
                    // back; the loop continues with the next order.
                    Raldalin.Infrastructure.Utilities.ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(e.Message);
                    log.WriteLog(LogType.ERROR);
                    status = "5";
                    db.RollbackTransaction();
                }
                // Runs after both the try and the catch, so each input order gets one element with
                // its final status.
                sb.AppendFormat(orderxml, or.OrderID, status);
            }
            // An empty orders list returns the declaration and an empty Orders element.
            return string.Format(xml, sb.ToString());
        }
    }
}
