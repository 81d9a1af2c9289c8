/*
 * Writes web-shop top-up records and shop orders into the accounting database through an IDataBase
 * connection, giving each record its own transaction. Every method first looks for an existing
 * voucher header under a number built from the record. If one is found it writes nothing;
 * otherwise it inserts a header, reads back its Vchcode and inserts detail rows keyed by that
 * Vchcode, committing only when no step flagged an error. ImportOrder sends orders to the order
 * tables (DlyNdxOrder, bakdlyorder) when the shop's softordertype is "1", and otherwise delegates
 * to InsertOrderChuKuDan_HH, which writes Dlyndx and bakdly. Top-ups return joined UIDs; both
 * order paths return XML with one status per order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j103
{
    /// <summary>
    /// Overrides three operations of Base.BaseOrder: top-up import, order import and the Dlyndx
    /// voucher insert. All state is kept in locals, so no data is carried between calls except what
    /// is in the database. Every statement takes its parameters from AddInParam calls made on the
    /// shared db object just before it runs.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// 网店充值记录导入数据库
        /// </summary>
        /// <param name="si"></param>
        /// <param name="li"></param>
        /// <returns>充值记录的id，用，分隔</returns>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db is replaced by DatabaseContext.GetSoftDB(), so callers may pass null. Each
            // top-up record is handled in its own try block and its own transaction. A failure in
            // one record is logged and the loop moves on, so a bad record never stops the rest of
            // the list. The result names only the records that are now present in the database,
            // whether they were written by this call or by an earlier one.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            int successCount = 0;
            // Collects one "UID," piece per finished record. For example, UIDs 3 and 7 build
            // "3,7," here before the final StringHelper.LostStr call with the separator.
            string returnValue = "";
            // The same voucher type value is used for the duplicate lookup, the header insert, the
            // read-back and the detail row. Changing it in only one of these places would make the
            // lookup miss records written earlier and allow them to be written a second time.
            string DiyType = "4";

            foreach (WebUserChargeLog rv in li)
            {
                // Tells the catch block whether a rollback is owed. It becomes true only after
                // BeginTransaction, so an exception thrown by the duplicate lookup, which runs
                // before any transaction, never triggers a rollback.
                bool tranOpen = false;
                try
                {
                    // Counts failed detail inserts for the current record only. It is reset for
                    // every record, so an earlier failure does not mark later records as failed.
                    int errorCount = 0;  


                    // The number joins user ID, serial number and record UID, e.g. user 12, serial
                    // "A7" and UID 3 give "gallelia_UC_12-A7_3".
                    db.AddInParam("billcode", "gallelia_UC_" + rv.UserID.ToString() + "-" + rv.SerialNumber + "_" + rv.UID.ToString());
                    // The lookup needs both the number and the voucher type. A record with the
                    // same number under another type is not treated as a duplicate.
                    db.AddInParam("BillType", DiyType);
                    // When a header with this number and type already exists, the record was
                    // imported earlier. No rows are written, and its UID is reported again so the
                    // caller can mark it as done. This check runs outside any transaction.
                    DataTable dtBillNumberId = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    if (dtBillNumberId == null || dtBillNumberId.Rows.Count == 0)
                    {
                        bool error = false;
                        // A transaction is opened only for records that are not yet present. From
                        // here on, every path either commits, rolls back, or reaches the catch
                        // block, which rolls back through tranOpen.
                        db.BeginTransaction();


                        string btypeid = "";
                        bool isbc = false;
                        tranOpen = true;



                        // The customer comes only from UserCode. Unlike the order imports, there
                        // is no fallback to the shop's default customer, so an empty or unknown
                        // code leaves isbc false.
                        if (ValidationHelper.IsNullOrEmpty(rv.UserCode.ToString()))
                        {
                            isbc = false;
                        }
                        else
                        {
                            // The customer lookup runs on the same db inside the open transaction.
                            // A null result is treated the same as an empty code.
                            BtypeInfo btif = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, rv.UserCode.ToString());
                            if (btif == null)
                            {
                                isbc = false;
                            }
                            else
                            {
                                isbc = true;
                                btypeid = btif.BtypeID;
                            }
                        }


                        // Only top-ups whose UserCode maps to a known customer (btype) get a
                        // voucher. Others produce no records, and their UID is not returned, so
                        // they are sent again.
                        if (isbc)
                        {
                            // The accounting period is read once per record inside the
                            // transaction. The department, employee and store ids come from the
                            // shop settings rather than from the record.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeid = si.DtypeID;
                            string staypeid = si.StypeID;
                            string etypeid = si.EtypeID;
                            string ktypeid = si.KtypeID;

                            // The header Date is the record's own creation date formatted as
                            // yyyy-MM-dd, while GatheringDate (szGatheringDate) is the date of the
                            // import run.
                            db.AddInParam("Date", rv.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("Number", "gallelia_UC_" + rv.UserID.ToString() + "-" + rv.SerialNumber + "_" + rv.UID.ToString());
                            db.AddInParam("VchType", DiyType);
                            // Summary and Comment both hold the description cut to its first 100
                            // characters. A 130-character description keeps characters 0 to 99,
                            // and a shorter one is stored unchanged.
                            db.AddInParam("Summary", rv.Description.Length > 100 ? rv.Description.Substring(0, 100) : rv.Description);
                            db.AddInParam("Comment", rv.Description.Length > 100 ? rv.Description.Substring(0, 100) : rv.Description);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("checke", "");
                            db.AddInParam("Period", period);
                            db.AddInParam("accounte", "");
                            // The shop's employee id fills both etypeid and inputno on the header.
                            db.AddInParam("inputno", etypeid);
                            db.AddInParam("draft", 1);
                            db.AddInParam("DefDiscount", 0);
                            db.AddInParam("redword", "F");
                            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                            // BMoney is the header total, and the detail row below repeats the
                            // same amount. The two rows therefore always carry equal totals.
                            db.AddInParam("nTotal", rv.BMoney);
                            db.AddInParam("nYearPeriod", 1);


                            // The placeholders on the right must match the AddInParam names above:
                            // GatheringDate takes @szGatheringDate, Total takes @nTotal and
                            // YearPeriod takes @nYearPeriod.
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

                            // A false result from the header insert sets error. This skips the
                            // read-back and the detail row and leads straight to the rollback
                            // below.
                            bool ok = db.ExecSQL(sql);
                            if (!ok)
                            {
                                error = true;
                            }
                            else
                            {

                                // Stays empty if the read-back finds no row. The detail insert
                                // then runs with an empty vchcode inside a transaction that is
                                // already marked for rollback.
                                string BillNumberId = "";

                                // The lookup parameters are registered again because this is a new
                                // statement after the insert. The values are built exactly as in
                                // the duplicate check, so the same number is found.
                                db.AddInParam("billcode", "gallelia_UC_" + rv.UserID.ToString() + "-" + rv.SerialNumber + "_" + rv.UID.ToString());
                                db.AddInParam("BillType", DiyType);
                                // The header's Vchcode is read back inside the same transaction
                                // because the detail row must carry it to link to the header.
                                DataTable dtBillNumberId2 = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                                db.IsWriteLog = true;
                                // If the header just written cannot be found, the record is
                                // marked for rollback. The code then continues to the Bakdly insert
                                // with an empty vchcode, which is rolled back with the header.
                                if (dtBillNumberId2 == null || dtBillNumberId2.Rows.Count == 0)
                                {
                                    error = true;
                                }
                                else
                                    BillNumberId = dtBillNumberId2.Rows[0]["Vchcode"].ToString();

                                //预收款登记果，生成流水明细
                                string gatypeId = "000010000300001";//预收款
                                string satypeId = "0000200005";//银行存款
                                // The detail row links to the header through vchcode. Its AtypeId
                                // is gatypeId, its total is BMoney, its employee and customer
                                // match the header, and its DeptID is the shop's DtypeID.
                                db.AddInParam("BillNumberId", BillNumberId);
                                db.AddInParam("BillType", DiyType);
                                // The detail comment allows 150 characters, more than the 100 used
                                // on the header. A 130-character description is therefore stored
                                // whole here but cut on the header.
                                db.AddInParam("Comment", rv.Description.Length > 150 ? rv.Description.Substring(0, 150) : rv.Description);
                                db.AddInParam("gatypeId", gatypeId);
                                db.AddInParam("satypeId", satypeId);
                                db.AddInParam("total", rv.BMoney);
                                db.AddInParam("btypeid", btypeid);
                                db.AddInParam("etypeid", etypeid);

                                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));//主要是为了满足财务流水的视图
                                db.AddInParam("redword", "F");
                                db.AddInParam("usedtype", "1");
                                db.AddInParam("Dtypeid", dtypeid);
                                string sql2 = @"insert into [Bakdly]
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

                                // A failed detail insert raises errorCount. The check further down
                                // then turns that into error, which discards the header written
                                // earlier in this transaction.
                                bool ok2 = db.ExecSQL(sql2);
                                if (!ok2)
                                {
                                    errorCount++;
                                }
                                else
                                {

                                    if (errorCount <= 0)
                                    {
                                        successCount++;
                                    }

                                }


                                // error gathers all three failure points: the header insert, the
                                // read-back and the detail insert. Any one of them rolls back both
                                // rows together.
                                if (errorCount > 0)
                                {
                                    error = true;
                                }


                            }
                            if (error)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                // Only after a commit does the UID join the result. A record that
                                // is rolled back is left out and can be offered again on a later
                                // call.
                                db.CommitTransaction();
                                returnValue += rv.UID.ToString() + ",";
                            }
                            // The UID is reported only when the transaction was committed.
                        }
                        else
                        { db.RollbackTransaction(); continue; }
                    }
                    else
                    {
                        // The record already exists, so its UID is reported without any write. A
                        // repeated call over the same list therefore keeps returning these UIDs.
                        returnValue += rv.UID.ToString() + ",";
                    }






                }
                catch (Exception ex)
                {
                    // Rolls back only if this record began a transaction. The exception message is
                    // written to the error log, and the UID is not added, so the record is treated
                    // as not imported.
                    if (tranOpen)
                        db.RollbackTransaction();
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                }
            }

            // returnValue holds a separator after each UID at this point. It is passed to
            // StringHelper.LostStr with that separator before being returned.
            returnValue = StringHelper.LostStr(returnValue, ",");
            return returnValue;
        }


        /// <summary>
        /// 订单入库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            // source is placed in front of each OrderID to form the voucher number. For example,
            // source "TB" and OrderID "1001" give "TB1001", the key used for duplicate detection.
            // A null db is replaced before the branch, so InsertOrderChuKuDan_HH receives the
            // replacement connection.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Only the exact value "1" selects the order-table path. Any other value, including
            // null, goes to InsertOrderChuKuDan_HH in the else branch.
            if (si.softordertype == "1")
            {
            #region
            int successCount = 0;
            string returnValue = "";
            // Each order yields one child element inside a single Orders root. For example, order
            // 1001 with status 1 gives <Order><OrderId>1001</OrderId><Status>1</Status></Order>.
            // OrderID is formatted into the template as is.
            string XMLTem = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string XMLTemChild = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder xmlChilds = new StringBuilder();

            // The voucher type is fetched once for the whole list. It is used in the duplicate
            // lookup, the header, the read-back and every item row of every order.
            string VchType = ECSyncFactory.GetConfig().GetVchType(si);

            foreach (OrderInfo oi in li)
            {
                // Status codes: "1" means the order already existed or was committed; "5" means
                // the header insert or read-back failed, or an exception occurred; "6" means the
                // order had no items; "2" means an item failed. Later branches can overwrite
                // earlier ones: a failed read-back followed by an empty item list ends as "6".
                string status = "1";
                // Set only after BeginTransaction, so the catch block rolls back only transactions
                // that this order opened.
                bool tranOpen = false;
                try
                {


                    // Counts item-level failures for this order only: a missing product, a failed
                    // item insert, or a failed success-record insert.
                    int errorCount = 0;

                    db.AddInParam("Number", source + oi.OrderID);
                    db.AddInParam("VchType", VchType);
                    // An order already present in DlyNdxOrder under this number and type is not
                    // written again. It keeps status "1", so the caller sees it as done.
                    DataTable dtBillNumberId = db.GetDataTable("select Number from DlyNdxOrder where Number=@Number and VchType=@VchType");
                    if (dtBillNumberId == null || dtBillNumberId.Rows.Count == 0)
                    {
                        bool error = false;
                        // One transaction covers the header, all item rows and the success records
                        // for this order. A failure in any of them discards them all together.
                        db.BeginTransaction();


                        tranOpen = true;
                        // The period is read once per order and shared by the header and every
                        // item row.
                        string XDperiod = ECSyncFactory.GetConfig().GetPeriod(db);

                        #region xdbmodel
                        string btypeid = "";
                        // The customer comes from MemberCode when a match exists. An empty code or
                        // an unknown code both fall back to the shop's default BtypeID, so an
                        // order always gets a customer.
                        if (ValidationHelper.IsNullOrEmpty(oi.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btif = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, oi.MemberCode.ToString());
                            if (btif == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = btif.BtypeID;
                            }
                        }


                        string etypeid = "";
                        // The employee is resolved the same way from Employee, falling back to the
                        // shop's EtypeID. The result fills etypeid on the header and items and
                        // also inputno on the header.
                        if (ValidationHelper.IsNullOrEmpty(oi.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo etif = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, oi.Employee.ToString());
                            if (etif == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = etif.EtypeID;
                            }
                        }


                        string ktypeid = "";
                        // The store is resolved from KUserCode, falling back to the shop's
                        // KtypeID. The chosen store is used on the header and on every item row.
                        if (ValidationHelper.IsNullOrEmpty(oi.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ktif = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, oi.KUserCode.ToString());
                            if (ktif == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = ktif.KtypeID;
                            }
                        }

                        #endregion

                        // Date is the order's creation date. The ToDate column receives the import
                        // run's date through szGatheringDate.
                        db.AddInParam("Date", oi.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("Number", source + oi.OrderID);
                        db.AddInParam("VchType", VchType);
                        // The buyer memo becomes the header Summary after SubOrderCommentLength is
                        // applied with a limit of 250.
                        db.AddInParam("Summary", SubOrderCommentLength(oi.BuyerMemo, 250));

                        // Each shop flag set to "1" appends a labelled field and a space, in the
                        // fixed order below. For example, with orderno and shouhuoren set, the
                        // text becomes the prefix, then "订单号：1001 ", then "收货人：" followed by
                        // AddName and a space.
                        string xsddxx = "gallelia:";
                        if (si.orderno == "1")
                        {
                            xsddxx += "订单号：" + oi.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            xsddxx += "收货人：" + oi.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            xsddxx += "手机：" + oi.AddMobile + " ";

                        }
                        if (si.shouhuorentel == "1")
                        {
                            xsddxx += "电话：" + oi.AddTel + " ";

                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            xsddxx += "收货地址：" + oi.AddAddr + " ";

                        }
                        if (si.peisong == "1")
                        {
                            // Delivery name and delivery time are joined without a separator
                            // between them.
                            xsddxx += "配送方式：" + oi.DlyName + oi.DeliveryTime + " ";
                        }

                        if (si.wuliufee == "1")
                        {
                            xsddxx += "物流配送费：" + oi.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            // This field comes from the shop's name, not from the order.
                            xsddxx += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            xsddxx += "经手人：" + oi.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            xsddxx += "运单号：" + oi.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            xsddxx += "付款方式：" + oi.PayName + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(xsddxx))
                        {
                            xsddxx = "网店销售订货单:给【" + oi.AddName + "】,【电话：" + oi.AddMobile + " " + oi.AddTel + "】,配送方式：" + oi.DlyName + ",物流配送费：" + oi.DlyFee;
                        }
                        // The comment is limited to 250 through SubOrderCommentLength before the
                        // exchange marker is checked.
                        xsddxx = SubOrderCommentLength(xsddxx, 250);


                        // The marker is added after the length limit, so it is kept even when the
                        // text was cut. The final comment can therefore be longer than 250 by the
                        // marker's length.
                        if (oi.BuyerMemo.Contains("积分换购"))
                        {
                            xsddxx += "【积分换购】";
                        }
                        db.AddInParam("Comment", xsddxx);
                        db.AddInParam("btypeid", btypeid);
                        db.AddInParam("etypeid", etypeid);
                        db.AddInParam("ktypeid", ktypeid);
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ifcheck", "");
                        db.AddInParam("checke", "");
                        db.AddInParam("Period", XDperiod);
                        db.AddInParam("accounte", "");
                        db.AddInParam("inputno", etypeid);
                        db.AddInParam("draft", 1);
                        db.AddInParam("DefDiscount", 0);
                        db.AddInParam("redword", "F");
                        db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        // FinalFee is only the initial header total. After all items succeed, the
                        // header Total is overwritten with the sum of the item tax totals.
                        db.AddInParam("nTotal", oi.FinalFee);

                        db.AddInParam("nYearPeriod", 1);

                        // Column number takes @number, which matches the Number parameter
                        // registered above. ToDate takes @szGatheringDate and Total takes @nTotal.
                        string sqlXD = @"INSERT INTO [DlyNdxOrder] 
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

                        // If the header insert fails, status becomes "5" and error is set. No
                        // items are processed and the transaction is rolled back.
                        bool okXD = db.ExecSQL(sqlXD);
                        if (!okXD)
                        {
                            status = "5";
                            error = true;
                        }
                        else
                        {

                            string billNumberId = "";

                            db.AddInParam("Number", source + oi.OrderID);
                            db.AddInParam("VchType", VchType);
                            // Picks the highest Vchcode for this number and type, that is, the
                            // header just inserted in this transaction, so the item rows can
                            // reference it.
                            DataTable dtBillNumberId2 = db.GetDataTable("select top 1 Vchcode from DlyNdxOrder where Number=@Number and VchType=@VchType order by Vchcode desc");
                            // If the read-back fails, billNumberId stays empty. The item loop
                            // still runs, but error is already true, so everything is rolled back.
                            if (dtBillNumberId2 == null || dtBillNumberId2.Rows.Count == 0)
                            {
                                status = "5";
                                error = true;
                            }
                            else
                                billNumberId = dtBillNumberId2.Rows[0]["Vchcode"].ToString();

                            List<OrderItemInfo> li2 = oi.OrderItems;
                            // An order with a null or empty item list is rolled back with status
                            // "6", so its header is not kept.
                            if (li2 == null || li2.Count == 0)
                            {
                                error = true;
                                status = "6";
                            }
                            else
                            {
                                // Sums taxTotal over the item rows that were inserted. Only that
                                // sum reaches the header in the update near the end.
                                decimal alltotal = 0;//全部的金额
                                string notexistpno = "";
                                foreach (OrderItemInfo oiitem in li2)
                                {
                                    // A null item memo becomes a single space, so the item comment
                                    // stored below is " " rather than empty.
                                    oiitem.ItemMemo = oiitem.ItemMemo == null ? " " : oiitem.ItemMemo;
                                    #region
                                    string PtypeId = "";
                                    // The product is matched by ProductNo. A missing product
                                    // counts as an error and is skipped with continue, so the
                                    // remaining items are still checked and every missing number
                                    // is collected in one pass.
                                    ProductInfo proif = ECSyncFactory.GetProduct().GetProductInfo(db, oiitem.Goods.ProductNo);


                                    if (proif == null)
                                    {
                                        errorCount++;
                                        // Missing numbers are joined with commas. For example,
                                        // "P1" and then "P2" build "P1,P2".
                                        notexistpno += notexistpno.Trim().Length == 0 ? oiitem.Goods.ProductNo : "," + oiitem.Goods.ProductNo;
                                        continue;
                                    }



                                    PtypeId = proif.ProductID.ToString();

                                    // vchcode ties each item row to the header read back above.
                                    // Quantity and price come from the item, with discount 1 and
                                    // zero cost.
                                    db.AddInParam("vchcode", billNumberId);
                                    //进入赊销商品
                                    db.AddInParam("atypeid", "0000100001");//销售存货账户0000100001
                                    db.AddInParam("btypeid", btypeid);
                                    db.AddInParam("etypeid", etypeid);
                                    db.AddInParam("ktypeid", ktypeid);
                                    db.AddInParam("ktypeid2", "");
                                    db.AddInParam("PtypeId", PtypeId);
                                    db.AddInParam("Qty", oiitem.Qty);
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("DiscountPrice", oiitem.Price);
                                    db.AddInParam("CostTotal", 0);
                                    db.AddInParam("CostPrice", 0);
                                    db.AddInParam("Blockno", "");
                                    db.AddInParam("goodsno", 0);
                                    db.AddInParam("Price", oiitem.Price);
                                    db.AddInParam("total", oiitem.Total);
                                    db.AddInParam("Prodate", "");
                                    decimal taxPrice = 0;
                                    decimal taxTotal = 0;
                                    string tax = oiitem.Tax;
                                    // An item tax that is empty, "0" or "0.00" is replaced by the
                                    // shop's importordertax. If that is also "0" or empty, the tax
                                    // stays "0".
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
                                    // A zero tax keeps the taxed price and total equal to the
                                    // untaxed ones. Otherwise both are raised by the percentage.
                                    // For example, price 10, total 20 and tax "13" give taxPrice
                                    // 11.3 and taxTotal 22.6.
                                    if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                    {
                                        taxPrice = oiitem.Price;
                                        taxTotal = oiitem.Total;
                                    }
                                    else
                                    {
                                        taxPrice = oiitem.Price + oiitem.Price * decimal.Parse(tax) / 100;
                                        taxTotal = oiitem.Total + oiitem.Total * decimal.Parse(tax) / 100;
                                    }
                                    // The tax is stored as a fraction with two decimals: "13"
                                    // becomes "0.13" and "0" becomes "0.00". A value that
                                    // decimal.Parse cannot read throws, and the catch block turns
                                    // that into status "5" with a rollback.
                                    db.AddInParam("tax", (decimal.Parse(tax) / 100).ToString("0.00"));
                                    db.AddInParam("TaxPrice", taxPrice);
                                    db.AddInParam("TaxTotal", taxTotal);
                                    db.AddInParam("Tax_total", taxTotal);
                                    // The item comment keeps at most the first 100 characters of
                                    // the memo.
                                    db.AddInParam("Comment", oiitem.ItemMemo != null && oiitem.ItemMemo.Length > 100 ? oiitem.ItemMemo.Substring(0, 100) : oiitem.ItemMemo == null ? "" : oiitem.ItemMemo);
                                    db.AddInParam("date", oi.CreateTime.ToString("yyyy-MM-dd"));
                                    db.AddInParam("usedtype", 1);
                                    db.AddInParam("period", XDperiod);
                                    // discounttotal equals the untaxed line total, which matches
                                    // the discount of 1 set above.
                                    db.AddInParam("discounttotal", oiitem.Total);

                                    //到辅助数量、辅助单价、辅助折扣后单价、辅助含税单价
                                    db.AddInParam("dAssQty", oiitem.Qty);
                                    // The auxiliary price fields repeat the untaxed item price
                                    // with a unit rate of 1. On this path, even dAssTaxPrice
                                    // carries the untaxed price.
                                    db.AddInParam("dAssPrice", oiitem.Price);
                                    db.AddInParam("dAssDiscountPrice", oiitem.Price);
                                    db.AddInParam("dAssTaxPrice", oiitem.Price);
                                    db.AddInParam("dUnitRate", 1);
                                    db.AddInParam("vchtype", VchType);
                                    db.AddInParam("nCostMode", 0);
                                    string version = WebConfigHelper.GetVersion();

                                    db.AddInParam("unit", 0);

                                    // A line priced at zero is written with status 1, and any
                                    // other price with 0.
                                    db.AddInParam("nPstatus", oiitem.Price == 0 ? 1 : 0);
                                    db.AddInParam("nYearPeriod", 1);
                                    db.AddInParam("SideQty", 0);
                                    db.AddInParam("pgholqty", 0);
                                    db.AddInParam("dpgholInqty", 0);
                                    // redword is written as the literal 'F' here. Pstutas takes
                                    // @nPstatus, and AssQty through UnitRate take the dAss and
                                    // dUnitRate parameters.
                                    string sql2 = @"INSERT INTO  [bakdlyorder] 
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

                                    // A failed item insert raises errorCount but does not leave
                                    // the loop, so later items are still written before the
                                    // rollback.
                                    bool ok = db.ExecSQL(sql2);
                                    if (!ok)
                                    {
                                        errorCount++;
                                    }
                                    else
                                    {
                                        // After a successful insert, the line's taxed total is
                                        // added to alltotal, and a success record holding the
                                        // voucher number, goods id, product id and AppKey is
                                        // written through the same db. If that write fails, it
                                        // counts as an item error.
                                        alltotal += taxTotal;
                                        if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + oi.OrderID, oiitem.Goods.GoodsID.ToString(), oiitem.Goods.ProductID.ToString(), si.AppKey))
                                        {

                                            if (errorCount <= 0)
                                            {
                                                successCount++;
                                            }

                                        }

                                        else
                                        {
                                            errorCount++;
                                        }
                                    }

                                    #endregion
                                    
                                }
                                // Any item error gives status "2" and a rollback of the whole
                                // order. When products were missing, a not-success record with the
                                // order id, AppKey, a message listing the numbers and the creation
                                // time is written.
                                if (errorCount > 0)
                                {
                                    error = true;
                                    status = "2";
                                    if(notexistpno.Trim().Length>0)
                                    new RaldalinTableLogic().InsertIntoNotSucOrders(oi.OrderID, "", "", si.AppKey, "商品编码为：" + notexistpno + "的商品在管家婆软件里不存在",oi.CreateTime.ToString());
                                }
                                else
                                {
                                    #region
                                    // The header Total is replaced by the sum of the item tax
                                    // totals. For example, items with taxTotal 22.6 and 10 give
                                    // 32.6, whatever FinalFee was.
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", billNumberId);
                                    db.ExecSQL("update DlyNdxOrder set Total=@_alltotal where Vchcode=@billNumberId");


                                    #endregion
                                }
                            }
                        }
                        // A commit keeps the header, items and success records together. A
                        // rollback discards all of them, and the order keeps whatever status was
                        // set earlier.
                        if (error)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            returnValue += oi.OrderID + ",";
                        }



                    }
                    else
                    {
                        returnValue += oi.OrderID + ",";
                    }





                }
                catch (Exception ex)
                {
                    // The transaction is rolled back first, then the message is logged. Status "5"
                    // then replaces any earlier status for this order.
                    if (tranOpen)
                        db.RollbackTransaction();
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                    status = "5";
                }


                // Runs for every order, whether it was written, skipped as already present, rolled
                // back or failed with an exception. The XML therefore has exactly one element per
                // input order.
                xmlChilds.AppendFormat(XMLTemChild, oi.OrderID, status);
            }

            // The caller receives only the XML status list. The comma-joined ids in returnValue
            // are not part of the result.
            return string.Format(XMLTem, xmlChilds.ToString());
            #endregion
            }
            else
            {
                // Any softordertype other than "1" routes the whole list here with the same
                // connection and source.
                return this.InsertOrderChuKuDan_HH(db, li, si, source);
            }
        }

        /// <summary>
        /// Writes each order as a voucher in Dlyndx with item rows in bakdly. It uses the same
        /// duplicate check, fallbacks, tax rules and status codes as the order-table path. It also
        /// writes a discount row, and, for one fixed key pair, extra order fields and a
        /// delivery-fee row. The header Total is never recalculated here and keeps FinalFee.
        /// </summary>
        protected override string InsertOrderChuKuDan_HH(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            // A null db is replaced by GetSoftDB, so the method also works when called directly
            // rather than through ImportOrder.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            int successCount = 0;
            string returnValue = "";
            string XMLTem = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string XMLTemChild = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder xmlChilds = new StringBuilder();

            // The voucher type is computed once per call and shared by every order and row written
            // below.
            string VchType = ECSyncFactory.GetConfig().GetVchType(si);

            foreach (OrderInfo oi in li)
            {
                // Status starts at "1". It changes to "5", "6" or "2" under the same conditions as
                // in the order-table path.
                string status = "1";
                bool tranOpen = false;
                try
                {


                    int errorCount = 0;

                    db.AddInParam("Number", source + oi.OrderID);
                    db.AddInParam("VchType", VchType);
                    // The duplicate check looks in Dlyndx, not DlyNdxOrder. An order already
                    // written to the order tables is therefore written again here.
                    DataTable dtBillNumberId = db.GetDataTable("select Number from Dlyndx where Number=@Number and VchType=@VchType");
                    if (dtBillNumberId == null || dtBillNumberId.Rows.Count == 0)
                    {
                        bool error = false;
                        // One transaction per order covers the header, the extra fields, the
                        // items, the discount row and the delivery-fee row.
                        db.BeginTransaction();


                        tranOpen = true;
                        // The period is read inside the transaction and used on the header and on
                        // each item row.
                        string XDperiod = ECSyncFactory.GetConfig().GetPeriod(db);
                        #region model
                        string btypeid = "";
                        // The customer is resolved from MemberCode, falling back to the shop
                        // default when the code is empty or unknown, as in the order-table path.
                        if (ValidationHelper.IsNullOrEmpty(oi.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btif = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, oi.MemberCode.ToString());
                            if (btif == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = btif.BtypeID;
                            }
                        }


                        string etypeid = "";
                        // The employee is resolved from Employee, with the shop's EtypeID as
                        // fallback. It also fills inputno.
                        if (ValidationHelper.IsNullOrEmpty(oi.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo etif = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, oi.Employee.ToString());
                            if (etif == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = etif.EtypeID;
                            }
                        }


                        string ktypeid = "";
                        // The store is resolved from KUserCode, with the shop's KtypeID as
                        // fallback.
                        if (ValidationHelper.IsNullOrEmpty(oi.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ktif = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, oi.KUserCode.ToString());
                            if (ktif == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = ktif.KtypeID;
                            }
                        }

                        #endregion
                        db.AddInParam("Date", oi.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("Number", source + oi.OrderID);
                        db.AddInParam("VchType", VchType);
                        // The buyer memo becomes Summary after SubOrderCommentLength with a limit
                        // of 250.
                        db.AddInParam("Summary", SubOrderCommentLength(oi.BuyerMemo, 250));

                        // The comment is assembled from the same shop flags, in the same order, as
                        // in the order-table path.
                        string xsddxx = "gallelia:";
                        if (si.orderno == "1")
                        {
                            xsddxx += "订单号：" + oi.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            xsddxx += "收货人：" + oi.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            xsddxx += "手机：" + oi.AddMobile + " ";

                        }
                        if (si.shouhuorentel == "1")
                        {
                            xsddxx += "电话：" + oi.AddTel + " ";

                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            xsddxx += "收货地址：" + oi.AddAddr + " ";

                        }
                        if (si.peisong == "1")
                        {
                            xsddxx += "配送方式：" + oi.DlyName + oi.DeliveryTime + " ";
                        }

                        if (si.wuliufee == "1")
                        {
                            xsddxx += "物流配送费：" + oi.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            xsddxx += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            xsddxx += "经手人：" + oi.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            xsddxx += "运单号：" + oi.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            xsddxx += "付款方式：" + oi.PayName + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(xsddxx))
                        {
                            xsddxx = "网店销售订货单:给【" + oi.AddName + "】,【电话：" + oi.AddMobile + " " + oi.AddTel + "】,配送方式：" + oi.DlyName + ",物流配送费：" + oi.DlyFee;
                        }

                        // The length limit is applied before the exchange marker is added, so the
                        // marker always survives.
                        xsddxx = SubOrderCommentLength(xsddxx, 250);


                        if (oi.BuyerMemo.Contains("积分换购"))
                        {
                            xsddxx += "【积分换购】";
                        }
                        db.AddInParam("Comment", xsddxx);
                        db.AddInParam("btypeid", btypeid);
                        db.AddInParam("etypeid", etypeid);
                        db.AddInParam("ktypeid", ktypeid);
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ifcheck", "");
                        db.AddInParam("checke", "");
                        db.AddInParam("Period", XDperiod);
                        db.AddInParam("accounte", "");
                        db.AddInParam("inputno", etypeid);
                        db.AddInParam("draft", 1);
                        db.AddInParam("DefDiscount", 0);
                        db.AddInParam("redword", "F");
                        db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        // The header keeps FinalFee as its total, since no later statement on this
                        // path updates it.
                        db.AddInParam("Total", oi.FinalFee);

                        db.AddInParam("YearPeriod", 1);

                        // GatheringDate takes @szGatheringDate, the run date. Total and YearPeriod
                        // take parameters whose names match their columns.
                        string sqlXD = @"INSERT INTO [Dlyndx] 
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

                        // If the header insert fails, status becomes "5" and the order is rolled
                        // back without processing items.
                        bool okXD = db.ExecSQL(sqlXD);
                        if (!okXD)
                        {
                            status = "5"; error = true;
                        }
                        else
                        {

                            string billNumberId = "";

                            db.AddInParam("Number", source + oi.OrderID);
                            db.AddInParam("VchType", VchType);
                            // Reads back the newest Vchcode for this number and type, which is the
                            // header just inserted, for use on every detail row.
                            DataTable dtBillNumberId2 = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@Number and VchType=@VchType order by Vchcode desc");
                            if (dtBillNumberId2 == null || dtBillNumberId2.Rows.Count == 0)
                            {
                                status = "5"; error = true;
                            }
                            else
                                billNumberId =dtBillNumberId2.Rows[0]["Vchcode"].ToString();

                            //添加到订单备份表

                            if (si.AppKey == "APP_KEY_PLACEHOLDER" && si.AppSecret == "APP_SECRET_PLACEHOLDER")
                            {
                                // Only when the shop's AppKey and AppSecret equal the pair
                                // compared above are five order fields stored against the voucher
                                // in Xw_ndxVsf: order id, receiver name, mobile, address and
                                // delivery name. A failed insert sets error and rolls back the
                                // whole order.
                                db.AddInParam("d1", oi.OrderID);
                                db.AddInParam("d2", oi.AddName);
                                db.AddInParam("d3", oi.AddMobile);
                                db.AddInParam("d4", oi.AddAddr);
                                db.AddInParam("d5", oi.DlyName);
                                db.AddInParam("Vchcode", billNumberId);
                                db.AddInParam("vchtype", VchType);
                                string sqlBakOrderXw = "insert into Xw_ndxVsf(Vchcode,vchtype,Xw_Vsf1,Xw_Vsf2,Xw_Vsf3,Xw_Vsf4,Xw_Vsf5)values(@Vchcode,@vchtype,@d1,@d2,@d3,@d4,@d5)";
                                bool okBakOrderXw = db.ExecSQL(sqlBakOrderXw);
                                if (!okBakOrderXw)
                                {
                                    error = true;
                                }
                            }
                            #region
                            List<OrderItemInfo> li2 = oi.OrderItems;
                            // With no items, status becomes "6" and everything, including the
                            // extra-field row, is rolled back.
                            if (li2 == null || li2.Count == 0)
                            {
                                error = true;
                                status = "6";
                            }
                            else
                            {
                                decimal alltotal = 0;//全部的金额
                                string notexistpno = "";
                                foreach (OrderItemInfo oiitem in li2)
                                {
                                    string PtypeId = "";
                                    // A missing product is counted and collected, then skipped.
                                    // The loop goes on so that every missing ProductNo ends up in
                                    // notexistpno.
                                    ProductInfo proif = ECSyncFactory.GetProduct().GetProductInfo(db, oiitem.Goods.ProductNo);


                                    if (proif == null)
                                    {
                                        errorCount++;
                                        notexistpno += notexistpno.Trim().Length == 0 ? oiitem.Goods.ProductNo : "," + oiitem.Goods.ProductNo;
                                        continue;
                                    }



                                    PtypeId = proif.ProductID.ToString();

                                    db.AddInParam("vchcode", billNumberId);
                                    //进入赊销商品
                                    db.AddInParam("atypeid", "0000100001");//销售存货账户0000100001
                                    db.AddInParam("btypeid", btypeid);
                                    db.AddInParam("etypeid", etypeid);
                                    db.AddInParam("ktypeid", ktypeid);
                                    db.AddInParam("ktypeid2", "");
                                    db.AddInParam("PtypeId", PtypeId);
                                    db.AddInParam("Qty", oiitem.Qty);
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("DiscountPrice", oiitem.Price);
                                    db.AddInParam("CostTotal", 0);
                                    db.AddInParam("CostPrice", 0);
                                    db.AddInParam("Blockno", "");
                                    db.AddInParam("goodsno", 0);
                                    db.AddInParam("Price", oiitem.Price);
                                    db.AddInParam("total", oiitem.Total);
                                    db.AddInParam("Prodate", "");
                                    decimal taxPrice = 0;
                                    decimal taxTotal = 0;
                                    string tax = oiitem.Tax;
                                    // The tax fallback is the same as in the order-table path. For
                                    // example, item tax "0" with shop importordertax "6" and price
                                    // 50 gives taxPrice 53.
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
                                    if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                    {
                                        taxPrice = oiitem.Price;
                                        taxTotal = oiitem.Total;
                                    }
                                    else
                                    {
                                        taxPrice = oiitem.Price + oiitem.Price * decimal.Parse(tax) / 100;
                                        taxTotal = oiitem.Total + oiitem.Total * decimal.Parse(tax) / 100;
                                    }
                                    db.AddInParam("TaxPrice", taxPrice);
                                    db.AddInParam("TaxTotal", taxTotal);
                                    db.AddInParam("Tax_total", taxTotal);
                                    // The rate is stored as a two-decimal fraction, so "6" becomes
                                    // "0.06".
                                    db.AddInParam("tax", (decimal.Parse(tax) / 100).ToString("0.00"));
                                    db.AddInParam("Comment", oiitem.ItemMemo != null && oiitem.ItemMemo.Length > 100 ? oiitem.ItemMemo.Substring(0, 100) : oiitem.ItemMemo == null ? "" : oiitem.ItemMemo);
                                    db.AddInParam("date", oi.CreateTime.ToString("yyyy-MM-dd"));
                                    db.AddInParam("usedtype", 1);
                                    db.AddInParam("period", XDperiod);
                                    db.AddInParam("discounttotal", oiitem.Total);

                                    //到辅助数量、辅助单价、辅助折扣后单价、辅助含税单价
                                    db.AddInParam("dAssQty", oiitem.Qty);
                                    db.AddInParam("dAssPrice", oiitem.Price);
                                    db.AddInParam("dAssDiscountPrice", oiitem.Price);
                                    // On this path the auxiliary tax price is the taxed price.
                                    db.AddInParam("dAssTaxPrice", taxPrice);
                                    db.AddInParam("dUnitRate", 1);
                                    db.AddInParam("vchtype", VchType);
                                    db.AddInParam("nCostMode", 0);
                                    string version = WebConfigHelper.GetVersion();
                                    // unit is 1 only when the configured version string equals one
                                    // of the five listed values exactly. Any other value gives 0.
                                    if (version == "HH2++92" || version == "HH2++1001" || version == "HH2+92" || version == "HH2+101" || version == "HH2Top1001")
                                    {
                                        db.AddInParam("unit", 1);
                                    }
                                    else
                                    {
                                        db.AddInParam("unit", 0);
                                    }
                                    // A zero-priced line is written with status 1, and any other
                                    // price with 0.
                                    db.AddInParam("nPstatus", oiitem.Price == 0 ? 1 : 0);
                                    db.AddInParam("nYearPeriod", 1);
                                    db.AddInParam("SideQty", 0);
                                    db.AddInParam("pgholqty", 0);
                                    db.AddInParam("dpgholInqty", 0);
                                    string sql2 = @"INSERT INTO  [bakdly] 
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

                                    bool ok = db.ExecSQL(sql2);
                                    if (!ok)
                                    {
                                        errorCount++;
                                    }
                                    else
                                    {
                                        // The line's taxed total is added to alltotal, and a
                                        // success record is written through the same db. If that
                                        // write fails, it counts as an item error.
                                        alltotal += taxTotal;
                                        if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + oi.OrderID, oiitem.Goods.GoodsID.ToString(), oiitem.Goods.ProductID.ToString(), si.AppKey))
                                        {

                                            if (errorCount <= 0)
                                            {
                                                successCount++;
                                            }

                                        }

                                        else
                                        {
                                            errorCount++;
                                        }
                                    }

                                }
                                //优惠金额
                                if (errorCount <= 0)
                                {
                                    // Runs only when every item succeeded. The promotion fee and
                                    // coupon value are added together, and if the sum is positive
                                    // one extra bakdly row with usedtype 2 is written. For
                                    // example, PmtFee 5 and CouponFaceValue 10 give a row with
                                    // total 15.
                                    if (oi.PmtFee + oi.CouponFaceValue > 0)
                                    {
                                        db.AddInParam("vchcode", billNumberId);
                                        db.AddInParam("atypeid", "000040000390000");//进入营业费用-广告费
                                        db.AddInParam("btypeid", btypeid);
                                        db.AddInParam("etypeid", etypeid);
                                        db.AddInParam("ktypeid", ktypeid);
                                        db.AddInParam("total", oi.PmtFee + oi.CouponFaceValue);
                                        db.AddInParam("date", oi.CreateTime.ToString("yyyy-MM-dd"));
                                        db.AddInParam("usedtype", 2);
                                        db.AddInParam("vchtype", VchType);
                                        db.AddInParam("dUnitRate", 1);
                                        db.AddInParam("discount", 0);
                                        db.AddInParam("unit", 0);

                                        // This row fills only the columns listed. It has no
                                        // product, quantity or price, and its account id is the
                                        // fixed value set above.
                                        string sql2 = @"INSERT INTO  [bakdly] 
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
                                        // A failed discount row raises errorCount. This skips the
                                        // delivery-fee block and ends with status "2".
                                        bool ok = db.ExecSQL(sql2);
                                        if (!ok)
                                        {
                                            errorCount++;
                                        }
                                    }
                                }
                                // The delivery-fee row is attempted only when the items and the
                                // discount row all succeeded.
                                if (errorCount <= 0)
                                {
                                    #region 增加快递数据
                                    // Applies only to the same fixed AppKey and AppSecret pair
                                    // used for the extra fields, and only when the order's
                                    // delivery fee is above zero.
                                    if (si.AppKey == "APP_KEY_PLACEHOLDER" && si.AppSecret == "APP_SECRET_PLACEHOLDER")
                                    {
                                        if (oi.DlyFee > 0)
                                        {
                                            string returnpno = "";
                                            db.AddInParam("fullname", oi.DlyName);
                                            db.AddInParam("ptypeid", oi.OrderID);
                                            // The delivery method is matched to a product by its
                                            // full name alone. A ptypeid parameter is registered,
                                            // but the query does not use it.
                                            DataTable dtDly = db.GetDataTable("select ptypeid,pfullname from ptype where pfullname=@fullname ");
                                            if (dtDly == null || dtDly.Rows.Count == 0)
                                            {
                                                // When no product has this delivery name, one is
                                                // created whose id and user code are the OrderID. A
                                                // price row and a base-unit row with a new braced
                                                // upper-case GUID key are created with it. For
                                                // example, order 1001 with an unknown delivery name
                                                // creates product 1001, and later orders with the
                                                // same name reuse it.
                                                db.AddInParam("ptypeid", oi.OrderID);
                                                db.AddInParam("fullname", oi.DlyName);
                                                db.AddInParam("keyid", "{" + Guid.NewGuid().ToString().ToUpper() + "}");
                                                db.ExecSQL("insert into ptype(ptypeid,parid,leveal,psonnum,soncount,pusercode,pfullname,deleted,isStop,ParRec)" +
                                                    "values(@ptypeid,'00000',1,0,0,@ptypeid,@fullname,0,0,1);" +
                                                    "insert into xw_P_PtypePrice(PTypeId,UnitID,PRTypeId,Price)values(@ptypeid,0,'0001',1);" +
                                                    "insert into xw_PtypeUnit(PTypeId,URate,IsBase,Ordid,keyid)values(@ptypeid,1,1,0,@keyid)");
                                                returnpno = oi.OrderID;
                                            }
                                            else
                                            {
                                                // An existing product with this delivery name is
                                                // reused. Its id becomes the row's PtypeId.
                                                returnpno = dtDly.Rows[0]["ptypeid"].ToString();
                                            }




                                            db.AddInParam("vchcode", billNumberId);
                                            //进入赊销商品
                                            db.AddInParam("atypeid", "0000100001");//销售存货账户0000100001
                                            db.AddInParam("btypeid", btypeid);
                                            db.AddInParam("etypeid", etypeid);
                                            db.AddInParam("ktypeid", ktypeid);
                                            db.AddInParam("ktypeid2", "");
                                            db.AddInParam("PtypeId", returnpno);
                                            // The fee is written as a quantity at unit price 1.
                                            // For example, a fee of 8 gives quantity 8, price 1
                                            // and total 8, with no tax.
                                            db.AddInParam("Qty", oi.DlyFee);
                                            db.AddInParam("discount", 1);
                                            db.AddInParam("DiscountPrice", 1);
                                            db.AddInParam("CostTotal", 0);
                                            db.AddInParam("CostPrice", 0);
                                            db.AddInParam("Blockno", "");
                                            db.AddInParam("goodsno", 0);
                                            db.AddInParam("Price", 1);
                                            db.AddInParam("total", oi.DlyFee);
                                            db.AddInParam("Prodate", "");
                                            db.AddInParam("TaxPrice", 1);
                                            db.AddInParam("TaxTotal", oi.DlyFee);
                                            db.AddInParam("Tax_total", oi.DlyFee);
                                            db.AddInParam("tax", 0);
                                            db.AddInParam("Comment", "");
                                            db.AddInParam("date", oi.CreateTime.ToString("yyyy-MM-dd"));
                                            db.AddInParam("usedtype", 1);
                                            db.AddInParam("period", XDperiod);
                                            db.AddInParam("discounttotal", oi.DlyFee);

                                            //到辅助数量、辅助单价、辅助折扣后单价、辅助含税单价
                                            db.AddInParam("dAssQty", oi.DlyFee);
                                            db.AddInParam("dAssPrice", 1);
                                            db.AddInParam("dAssDiscountPrice", 1);
                                            db.AddInParam("dAssTaxPrice", 1);
                                            db.AddInParam("dUnitRate", 1);
                                            db.AddInParam("vchtype", VchType);
                                            db.AddInParam("nCostMode", 0);
                                            string version = WebConfigHelper.GetVersion();
                                            db.AddInParam("unit", 0);

                                            db.AddInParam("nPstatus", 0);
                                            db.AddInParam("nYearPeriod", 1);
                                            db.AddInParam("SideQty", 0);
                                            db.AddInParam("pgholqty", 0);
                                            db.AddInParam("dpgholInqty", 0);
                                            string sql2 = @"INSERT INTO  [bakdly] 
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

                                            // A failed fee row raises errorCount, which the check
                                            // below turns into status "2" and a rollback.
                                            bool ok = db.ExecSQL(sql2);
                                            if (!ok)
                                            {
                                                errorCount++;
                                            }
                                            else
                                            {
                                                alltotal += oi.DlyFee;
                                            }
                                        }

                                    }
                                    #endregion
                                }
                                #endregion
                                // Any counted error marks the order as status "2" and rolls it
                                // back. Missing product numbers, if any, are written to the
                                // not-success record with the order id, AppKey and creation time.
                                if (errorCount > 0)
                                {
                                    error = true;
                                    status = "2";
                                    if (notexistpno.Trim().Length > 0)
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(oi.OrderID, "", "", si.AppKey, "商品编码为：" + notexistpno + "的商品在管家婆软件里不存在", oi.CreateTime.ToString());
                                }
                            }
                        }
                        // A commit keeps every row written for this order. A rollback removes them
                        // all, including any delivery product created above.
                        if (error)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();

                        }
                        returnValue += oi.OrderID + ",";



                    }
                    else
                    {
                        returnValue += oi.OrderID + ",";
                    }





                }
                catch (Exception ex)
                {
                    // The exception is logged first, and then the transaction is rolled back if
                    // this order opened one. Status "5" replaces any earlier status.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                    if (tranOpen)
                        db.RollbackTransaction();
                    status = "5";
                }


                // One status element is appended per order, whatever happened to it, so the output
                // lines up one to one with the input list.
                xmlChilds.AppendFormat(XMLTemChild, oi.OrderID, status);
            }

            // The caller receives only the XML status list built in the loop.
            return string.Format(XMLTem, xmlChilds.ToString());
        }
    }
}
