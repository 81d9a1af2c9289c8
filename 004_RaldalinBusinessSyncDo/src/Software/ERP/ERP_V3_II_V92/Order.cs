/*
 * Turns shop-side records into accounting bills through a shared IDataBase. Member top-up logs
 * become a BillIndex header with one gatheringBill row, and returns become a BillIndex header with
 * saleBackBill rows. Sales orders become either an OrderIndex header with OrderBill rows, or a
 * BillIndex header with SaleBill rows. Each record follows one path: check its bill code for an
 * earlier import, begin a transaction, and resolve customer, employee and warehouse IDs, falling
 * back to ShopInfo defaults. Then it inserts the header, reads back its newest billNumberId,
 * inserts the detail rows keyed by that number, and commits or rolls back. Parameters are staged
 * with AddInParam just before the query that uses them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Raldalin.Infrastructure.Utilities;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V92
{
    /// <summary>
    /// 订单模块的构造者
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// Imports member top-up logs as receipts: a BillIndex header of type "4" plus one
        /// gatheringBill row on the default account. It returns the UIDs committed or already
        /// present, separated by commas; logs that were rolled back or threw are left out.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // With no connection passed in, the soft database from DatabaseContext is used. Every
            // lookup, insert and transaction call below then runs on this one object, so the
            // parameters staged for a query and the open transaction both live on it.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // The counter is raised only when a gathering row is written with no earlier error for
            // that log. It is not part of the returned string.
            var count = 0;
            // Each reported UID is followed by a comma, so three successes build "305,306,307,"
            // before the final trim.
            var result = "";
            // The same bill type is used for the duplicate check and for the header insert.
            // Changing one without the other would let an already imported log look new and be
            // inserted twice.
            var billtype = "4";
            // Each log is handled on its own: its own duplicate check, its own transaction and its
            // own try block. A failure in one log does not stop the following ones.
            foreach (var log in li)
            {
                // Any exception inside the body lands in the catch below. There the transaction is
                // rolled back and the message is logged, and the log's UID is left out of the
                // result.
                try
                {
                    // Counts failures found while writing the gathering row. Any value above zero
                    // turns the whole log into a rollback at the end.
                    int allerrorcount = 0;
                    // The bill code joins UserID, SerialNumber and UID. For example, UserID 12,
                    // SerialNumber "A7" and UID 305 give "366ec_UC_12-A7_305". The same expression
                    // is built again for the insert and for the number lookup. All three must stay
                    // identical, or the duplicate check and the read-back would miss the row.
                    db.AddInParam("billcode", "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                    db.AddInParam("BillType", billtype);
                    // This lookup runs before any transaction is opened. It only decides whether
                    // the log is new; it changes nothing.
                    var sql = "select billcode from BillIndex where BillCode=@billcode and BillType=@BillType";
                    // A null or empty table means no bill with this code and type exists yet, so
                    // the log is imported. Otherwise the else branch at the end reports the UID
                    // without writing anything.
                    var dt = db.GetDataTable(sql);
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        // Despite its name, a true value marks a failure. Any step that sets it
                        // makes the transaction roll back instead of commit.
                        var isallright = false;
                        // The transaction opens before the customer lookup, so that lookup and
                        // everything after it run inside it. Every path below ends in either
                        // RollbackTransaction or CommitTransaction.
                        db.BeginTransaction();
                        var btypeid = "";
                        var _dealbtypeid = false;
                        // A top-up log needs a user code that maps to a customer. An empty code
                        // leaves _dealbtypeid false, which rolls back the just-opened transaction
                        // without writing. The UID is then not reported.
                        if (ValidationHelper.IsNullOrEmpty(log.UserCode.ToString()))
                        {
                            _dealbtypeid = false;
                        }
                        else
                        {
                            // The user code is mapped to a customer record. Its BtypeID becomes
                            // both the bill's customer and, through the insert, its DealBTypeID.
                            // There is no fallback to the shop's default customer here, unlike the
                            // order importers.
                            var btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, log.UserCode.ToString());
                            if (btypeinfo == null)
                            {
                                // No customer matches this user code. The log is skipped the same
                                // way as an empty code: rolled back and not reported.
                                _dealbtypeid = false;
                            }
                            else
                            {
                                _dealbtypeid = true;
                                btypeid = btypeinfo.BtypeID;
                            }
                        }
                        // Only a resolved customer leads to writing. Otherwise control drops to
                        // the rollback in the matching else branch.
                        if (_dealbtypeid)
                        {
                            // The period comes from the configuration through the open
                            // transaction. Department, branch, employee and warehouse come
                            // straight from the shop settings; nothing in the log overrides them.
                            var period = ECSyncFactory.GetConfig().GetPeriod(db);
                            var _dtypeid = si.DtypeID;
                            var _Stypeid = si.StypeID;
                            var _etypeid = si.EtypeID;
                            var _ktypeid = si.KtypeID;
                            // The header parameters are staged here, just before the INSERT that
                            // consumes them. The bill code repeats the exact expression used for
                            // the duplicate check.
                            db.AddInParam("BillCode", "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                            // Only the date part of the log's creation time is stored, formatted
                            // as yyyy-MM-dd. For example, a log created on the 5th of a month at
                            // 14:30 is stored as that day with no time.
                            db.AddInParam("BillDate", log.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", billtype);
                            // Both explain and comment receive the first 150 characters of the
                            // description. A 200-character description is cut to 150, and a
                            // 90-character one passes unchanged. A null Description would throw on
                            // .Length and end in the catch block.
                            db.AddInParam("Explain", log.Description.Length > 150 ? log.Description.Substring(0, 150) : log.Description);
                            db.AddInParam("Comment", log.Description.Length > 150 ? log.Description.Substring(0, 150) : log.Description);
                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", _etypeid);
                            db.AddInParam("Ktypeid", _ktypeid);
                            db.AddInParam("STypeID", _Stypeid);
                            // The checker code, RedWord "0", draft true and ifcheck "f" are fixed
                            // values for every top-up receipt.
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", _dtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", "");
                            db.AddInParam("PackWay", "");
                            // The header tax is the shop's importordertax, or "0" when that
                            // setting is null or empty.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", "");
                            // The top-up amount BMoney is the bill's only money figure. It fills
                            // totalmoney here, NTotalMoney below, and total and ntotal on the
                            // gathering row. Quantity and incoming money stay zero.
                            db.AddInParam("totalmoney", log.BMoney);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("totalqty", 0);
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);
                            // checkTime is stamped with the current clock, not with the log's
                            // creation time used for BillDate.
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", "");
                            db.AddInParam("OtherInOutType", "-1");
                            db.AddInParam("CID", 1);
                            db.AddInParam("rate", 1);
                            db.AddInParam("NTotalMoney", log.BMoney);

                            // The column list and VALUES list are matched by position. Adding a
                            // column means adding its value at the same place. Alertday is the
                            // literal 9999 and atypeid is an empty literal. DealBTypeID takes
                            // @btypeid again, so it always equals the customer.
                            sql = @"INSERT INTO [BillIndex] 
                                                          ([btypeid],
                                                          [etypeid],
                                                          [ktypeid],
                                                          [BillDate],
                                                          [Billcode],
                                                          [billtype],
                                                          [totalmoney],
                                                          [totalinmoney],
                                                          [totalqty],
                                                          [period],
                                                          [Checke],
                                                          [RedWord],
                                                          [comment],
                                                          [explain],
                                                          [Tax],
                                                          [OrderId],
                                                          [waybillcode],
                                                          [TEL],
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,rate,NTotalMoney,DealBTypeID
                                                        ) 
                                                        VALUES 
                                                         (@btypeid,
                                                          @etypeid,
                                                          @ktypeid,
                                                          @BillDate,
                                                          @Billcode,
                                                          @billtype,
                                                          @totalmoney,
                                                          @totalinmoney,
                                                          @totalqty,
                                                          @period,
                                                          @Checke,
                                                          @RedWord,
                                                          @Comment,
                                                          @explain,
                                                          @Tax,
                                                          @OrderId,
                                                          @WayBillCode,
                                                          @TEL,
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@rate,@NTotalMoney,@btypeid
                                                        )";
                            // ExecSQL reports success as a bool. A false result skips the detail
                            // step and rolls back.
                            var sqlresult = db.ExecSQL(sql);
                            //生成BillIndex
                            if (!sqlresult)
                            {
                                isallright = true;
                            }
                            else
                            {
                                // Stays empty if the read-back finds nothing. It is what links the
                                // gathering row to its header.
                                var BillNumberId = "";
                                //当发生修改时，会将原来的billnumberid更改，  billnumberid是流水型自增列，抓取最新日期的一个SN
                                db.AddInParam("billcode", "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                                db.AddInParam("BillType", billtype);
                                // Ordering by billNumberId descending and taking the top row
                                // yields the newest header carrying this code and type. That is
                                // the row just inserted in this transaction.
                                var bt = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                // With no number found, the failure flag is set. The gathering
                                // insert below is still attempted with an empty BillNumberId, but
                                // the flag forces a rollback.
                                if (bt == null || bt.Rows.Count == 0)
                                {
                                    isallright = true;
                                }
                                else
                                {
                                    BillNumberId = bt.Rows[0]["billNumberId"].ToString();
                                }
                                //生成GatheringBill
                                var atypeid = "";
                                // The default account comes from the configuration as a table. The
                                // first row's nid column is used as the gathering account.
                                var defaultatype = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                // Without a default account no gathering row can be written. The
                                // error count makes the whole log roll back, header included.
                                if (defaultatype == null || defaultatype.Rows.Count == 0)
                                {
                                    allerrorcount++;
                                }
                                else
                                {
                                    atypeid = defaultatype.Rows[0]["nid"].ToString();
                                    // These parameters feed the gathering row. Total and ntotal
                                    // repeat BMoney, vipcardid is -1, and both team numbers are
                                    // empty.
                                    db.AddInParam("BillNumberId", BillNumberId);
                                    db.AddInParam("Comment", log.Description.Length > 150 ? log.Description.Substring(0, 150) : log.Description);
                                    db.AddInParam("AtypeId", atypeid);
                                    db.AddInParam("total", log.BMoney);
                                    db.AddInParam("TeamNo", "");
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("Stypeid", _Stypeid);
                                    db.AddInParam("ntotal", log.BMoney);
                                    db.AddInParam("vipcardid", -1);
                                    // Exactly one gathering row is written per top-up log, on the
                                    // default account. It is tied to the header through
                                    // BillNumberId.
                                    var gatedresult = db.ExecSQL(@"insert into gatheringBill(
                                                                BillNumberId,
                                                                
                                                                Comment,
                                                                AtypeId,
                                                                total,
                                                                TeamNo,
                                                                TeamNO1,
                                                                Stypeid,
                                                                ntotal,
                                                                vipcardid 
                                                                )
                                                                values(
                                                                @BillNumberId,
                                                               
                                                                @Comment,
                                                                @AtypeId,
                                                                @total,
                                                                @TeamNo,
                                                                @TeamNO1,
                                                                @Stypeid,
                                                                @ntotal,
                                                                @vipcardid 
                                                                )");
                                    // A failed gathering insert counts as an error. That rolls
                                    // back the header written earlier in the same transaction.
                                    if (!gatedresult)
                                    {
                                        allerrorcount++;
                                    }
                                    else
                                    {
                                        // The counter only moves when no earlier error was counted
                                        // for this log.
                                        if (allerrorcount <= 0)
                                        {
                                            count++;
                                        }
                                    }
                                }
                                // Any counted error, whether a missing account or a failed insert,
                                // flags the log for rollback.
                                if (allerrorcount > 0)
                                {
                                    isallright = true;
                                } 
                            }

                            // Commit happens only when every step succeeded. A header without its
                            // gathering row, or the reverse, is never kept.
                            if (isallright)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                // The UID is reported only when the transaction was committed.
                                result += log.UID.ToString() + ",";
                            }
                        }
                        else
                        {
                            // This else branch handles the unresolved customer. The transaction
                            // begun above still has to be closed, so it is rolled back.
                            db.RollbackTransaction();
                        }
                    }
                    else
                    {
                        // A log whose bill code already exists is reported just like a newly
                        // committed one. The caller therefore sees it as handled.
                        result += log.UID.ToString() + ",";
                    }
                }
                catch (Exception ex)
                {
                    // The rollback also runs when the exception came from the duplicate lookup,
                    // before BeginTransaction. Only the exception message is written to the error
                    // log.
                    db.RollbackTransaction();
                    var logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.ERROR);
                }
            } 

            // The comma-separated list is passed through StringHelper.LostStr with "," before it
            // is returned.
            result = StringHelper.LostStr(result, ",");
            return result;
        }
        /// <summary>
        /// 插入订单到数据库（退货单）
        /// </summary>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> li, ShopInfo si)
        {
            // A null connection falls back to the soft database, as in the top-up import.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Raised once per successfully written detail row while no error has been counted. It
            // is not returned.
            var TuiHuodanNo = 0;
            // Collects the RID of each return that was committed or already present, each followed
            // by a comma.
            var TuiHuodanNoList = "";
            // All returns use bill type "45". It is used for the duplicate check, the header
            // insert, the number lookup and the GetAtypeid account lookup.
            var billtype = "45";  //退货单
            foreach (var order in li)
            {
                try
                {
                    // Counts failed products, failed detail inserts and failed success-record
                    // writes for this return.
                    int allerrorcount = 0;
                    // The return's bill code joins OrderID and RID. For example, OrderID "1001"
                    // and RID 7 give "366ecTH_1001_7", so several returns of one order get
                    // distinct codes.
                    db.AddInParam("billcode", "366ecTH_" + order.OrderID + "_" + order.RID);
                    db.AddInParam("BillType", billtype);
                    var sql = "select billcode from BillIndex where BillCode=@billcode and BillType=@BillType";
                    var dt = db.GetDataTable(sql);
                    // An empty result means the return is new. An existing code goes to the else
                    // branch near the end and is reported without writing.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        var isallright = false;
                        // Everything from the period lookup to the detail rows and the total
                        // update runs in this one transaction.
                        db.BeginTransaction();
                         
                        // Defaults from the shop settings seed department and branch. The branch
                        // can be replaced below by the warehouse's own branch.
                        var period = ECSyncFactory.GetConfig().GetPeriod(db);
                        var _dtypeid = si.DtypeID;
                        var _Stypeid = si.StypeID;
                        var _btypeid = "";
                        // The customer falls back to the shop's BtypeID when MemberCode is empty
                        // or unknown. So a return always gets a customer, unlike a top-up log.
                        if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                        {
                            _btypeid = si.BtypeID;
                        }
                        else
                        {
                            var btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                            if (btypeinfo == null)
                            {
                                _btypeid = si.BtypeID;
                            }
                            else
                            {
                                _btypeid = btypeinfo.BtypeID;
                            }
                        }
                        var _etypeid = "";
                        // The employee comes from the order's Employee code when it matches a
                        // record. Otherwise, or when the code is empty, the shop's EtypeID is
                        // used.
                        if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                        {
                            _etypeid = si.EtypeID;
                        }
                        else
                        {
                            var etypeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                            if (etypeinfo == null)
                            {
                                _etypeid = si.EtypeID;
                            }
                            else
                            {
                                _etypeid = etypeinfo.EtypeID;
                            }
                        }
                        var _ktypeid = "";
                        // The warehouse comes from KUserCode when it matches. Otherwise the shop's
                        // KtypeID is used.
                        if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                        {
                            _ktypeid = si.KtypeID;
                        }
                        else
                        {
                            var ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                            if (ktypeinfo == null)
                            {
                                _ktypeid = si.KtypeID;
                            }
                            else
                            {
                                // A matched warehouse also brings its own StypeID. That replaces
                                // the shop branch for the header, every detail row and the account
                                // lookup below.
                                _ktypeid = ktypeinfo.KtypeID;
                                _Stypeid = ktypeinfo.StypeID;
                            }
                        }
                        // The account lookup must come after warehouse resolution, because it keys
                        // on the possibly replaced branch. It also keys on bill type "45". An
                        // empty string comes back when BillAtype has no match.
                        var atypeid = GetAtypeid(db, _Stypeid, billtype);
                        // The warehouse's first cargo location is used, or "1" when it has none.
                        // Every detail row of this return gets the same CargoID.
                        var CargoID = GetCurrentCargoID(db, _ktypeid);
                         
                        db.AddInParam("BillCode", "366ecTH_" + order.OrderID + "_" +order.RID);
                        db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", billtype);
                        // The buyer's memo becomes the explain text, cut to 150 characters. A null
                        // BuyerMemo would throw on .Length and end in the catch block.
                        string _explain = order.BuyerMemo;
                        if (_explain.Length > 150) _explain = _explain.Substring(0, 150);
                        db.AddInParam("Explain", _explain);
                        // The comment starts with a fixed prefix. Each shop flag equal to "1" adds
                        // one labelled segment with a trailing space. For example, with only
                        // payname and orderno set, the result is the prefix, then the pay name
                        // segment, then the order number segment.
                        string _comment = "366ec:";
                        if (si.payname=="1")
                        {
                            _comment = _comment + "付款方式：" + order.PayName + " "; 
                        }
                        if (si.orderno=="1")
                        {
                            _comment = _comment + "订单号：" + order.OrderID + " ";
                        }
                        if (si.shouhuoren=="1")
                        {
                            _comment = _comment + "收货人：" + order.AddName + " ";
                        }
                        if (si.shouhuorenmobile=="1")
                        {
                            _comment = _comment + "手机：" + order.AddMobile + " ";
                        }
                        if (si.shouhuorentel=="1")
                        {
                            _comment = _comment + "电话：" + order.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            _comment = _comment + "收货地址：" + order.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            _comment = _comment + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            _comment = _comment + "物流配送费：" + order.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            _comment = _comment + "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            _comment = _comment + "经手人：" + order.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            _comment = _comment + "运单号：" + order.TravelNo + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(_comment))
                        {
                            _comment = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " " 
                               + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                        } 
                        // The assembled comment is capped through SubOrderCommentLength at 250.
                        // The capped text becomes the header comment and is reused on every detail
                        // row.
                        _comment= SubOrderCommentLength(_comment,250);  //对comment做长度判断
                        db.AddInParam("Comment", _comment);
                        db.AddInParam("BtypeId", _btypeid);
                        db.AddInParam("EtypeId", _etypeid);
                        db.AddInParam("Ktypeid", _ktypeid);
                        db.AddInParam("STypeID", _Stypeid);
                        // The checker "00001", RedWord "0", draft true and ifcheck "f" are fixed
                        // values, as in the top-up import.
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", _dtypeid);
                        db.AddInParam("draft", true);
                        db.AddInParam("TEL", order.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        // The waybill code carries the order's TravelNo.
                        db.AddInParam("waybillcode", order.TravelNo);
                        db.AddInParam("totalinmoney", 0);
                        // FinalFee is only the opening header total. After all detail rows
                        // succeed, totalmoney is overwritten with the sum of the rows'
                        // tax-inclusive totals.
                        db.AddInParam("totalmoney", order.FinalFee);
                        // Total quantity comes from the order's ItemsQty, not from summing the
                        // detail rows.
                        db.AddInParam("totalqty", order.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);
                        db.AddInParam("checkTime", DateTime.Now);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        db.AddInParam("Audit_explain", "");
                        db.AddInParam("OtherInOutType", "-1");
                        db.AddInParam("CID", 1); 
                        // DealBTypeID repeats the resolved customer, and ATypeID1 receives the
                        // account from GetAtypeid.
                        db.AddInParam("DealBTypeID", _btypeid);
                        db.AddInParam("Ntotalmoney", order.FinalFee);
                        db.AddInParam("ATypeID1", atypeid);
                        // Columns and values are matched by position. Alertday is the literal 3
                        // and atypeid is an empty literal. The looked-up account goes only into
                        // ATypeID1.
                        sql = @"INSERT INTO [BillIndex] 
                                                          ([btypeid],
                                                          [etypeid],
                                                          [ktypeid],
                                                          [BillDate],
                                                          [Billcode],
                                                          [billtype],
                                                          [totalmoney],
                                                          [totalinmoney],
                                                          [totalqty],
                                                          [period],
                                                          [Checke],
                                                          [RedWord],
                                                          [comment],
                                                          [explain],
                                                          [Tax],
                                                          [OrderId],
                                                          [waybillcode],
                                                          [TEL],
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1
                                                        ) 
                                                        VALUES 
                                                         (@btypeid,
                                                          @etypeid,
                                                          @ktypeid,
                                                          @BillDate,
                                                          @Billcode,
                                                          @billtype,
                                                          @totalmoney,
                                                          @totalinmoney,
                                                          @totalqty,
                                                          @period,
                                                          @Checke,
                                                          @RedWord,
                                                          @Comment,
                                                          @explain,
                                                          @Tax,
                                                          @OrderId,
                                                          @WayBillCode,
                                                          @TEL,
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,3,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@ATypeID1
                                                        )";
                        // A false result from the header insert flags the return for rollback, and
                        // no detail rows are attempted.
                        var sqlresult = db.ExecSQL(sql);
                        //生成BillIndex
                        if (!sqlresult)
                        {
                            isallright = true;
                        }
                        else
                        {
                            var BillNumberId = "";
                            //当发生修改时，会将原来的billnumberid更改，  billnumberid是流水型自增列，抓取最新日期的一个SN
                            db.AddInParam("billcode", "366ecTH_" + order.OrderID + "_" + order.RID);
                            db.AddInParam("BillType", billtype);
                            // The newest billNumberId for this code and type identifies the header
                            // just inserted. The detail rows need it as their foreign key.
                            var bt = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            // With no number found, the failure flag is set. Detail inserts still
                            // run with an empty number, but the transaction ends in rollback.
                            if (bt == null || bt.Rows.Count == 0)
                            {
                                isallright = true;
                            }
                            else
                            {
                                BillNumberId = bt.Rows[0]["billNumberId"].ToString();
                            }

                            var orderItems = order.OrderItems;
                            // A return with no items is flagged and rolled back, and its RID is
                            // not reported.
                            if (orderItems == null || orderItems.Count == 0)
                            {
                                isallright = true;
                            }
                            else
                            {
                                // Accumulates the tax-inclusive total of each saleBackBill row
                                // that was written. It later replaces the header's totalmoney.
                                var alltotal = 0M;
                                foreach (var item in orderItems)
                                {
                                    var ptypeid = "";
                                    // Each item is matched to a product by its ProductNo.
                                    var prod = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                    if (prod == null)
                                    {
                                        // A missing product counts an error and is recorded right
                                        // away through InsertIntoNotSucOrders, one call per
                                        // missing item, without the db connection. The loop goes
                                        // on, so every missing product of the return is recorded.
                                        allerrorcount++;
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey,"商品编码为：" + item.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败",order.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        ptypeid = prod.ProductID.ToString();
                                        // The product's default unit, or "0" when it has none.
                                        var UnitID = GetCurrentPtypeUnitID(db, ptypeid); 
                                        // Looks up the product's sale unit together with its rate
                                        // to the base unit.
                                        var MUnitIDdr = GetCurrentPtypeMUnitID(db, ptypeid);  //系统规定的多单位
                                        var MUnitID = "0";
                                        var MQty = "1";
                                        var RATE = "1";
                                        // Without a sale-unit row, the multi-unit fields mirror
                                        // the base unit. MUnitID is UnitID, MQty is the plain
                                        // quantity, and the rate is "1".
                                        if (MUnitIDdr == null || MUnitIDdr.Rows.Count == 0)
                                        {
                                            MUnitID = UnitID;  //系统规定的多单位,
                                            MQty = item.Qty.ToString();
                                            RATE = "1";
                                        }
                                        else
                                        {
                                            MUnitID = MUnitIDdr.Rows[0]["unitsid"].ToString();  //系统规定的多单位,
                                            // The multi-unit quantity is the base quantity divided
                                            // by the sale unit's rate, formatted to two decimals.
                                            // For example, Qty 24 with rate 12 gives "2.00", and
                                            // Qty 7 with rate 5 gives "1.40". A rate of 0 throws
                                            // DivideByZeroException, which fails the whole return
                                            // through the outer catch.
                                            MQty = (item.Qty / decimal.Parse(MUnitIDdr.Rows[0]["rate"].ToString())).ToString("0.00");
                                            RATE = MUnitIDdr.Rows[0]["rate"].ToString();
                                        }
                                        db.AddInParam("MUnitID", MUnitID);
                                        db.AddInParam("MQty", MQty);
                                        // The rate is stored as the text read from the unit row,
                                        // or "1" when there was no sale unit.
                                        db.AddInParam("MUnitRate", RATE);
                                        db.AddInParam("billNumberID", BillNumberId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", item.Qty);
                                        // Discount is fixed at 1 and cost price at 0 for every
                                        // return row.
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        var taxprice = 0M;
                                        var taxtotal = 0M;
                                        var tax = item.Tax;
                                        // An item tax that is empty, "0" or "0.00" falls back to
                                        // the shop's importordertax. If that setting is also empty
                                        // or "0", the tax becomes "0". A non-zero item tax is kept
                                        // as is.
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
                                        // A zero-like tax makes the tax-inclusive price and total
                                        // equal the plain price and total, with zero tax money.
                                        // Other spellings such as "0.0" take the taxed branch, but
                                        // multiplying by zero gives the same figures.
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            taxprice = item.Price;
                                            taxtotal = item.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            // A tax percentage is added on top of price and total.
                                            // For example, Price 10, Total 20 and tax "13" give
                                            // taxprice 11.3, taxtotal 22.6 and TaxMoney 2.6. A
                                            // non-numeric tax makes decimal.Parse throw, failing
                                            // the return. Any tax-inclusive price or total on the
                                            // item is ignored in this method.
                                            taxprice = item.Price + item.Price * decimal.Parse(tax) / 100;
                                            taxtotal = item.Total + item.Total * decimal.Parse(tax) / 100;
                                            db.AddInParam("TaxMoney", item.Total *  decimal.Parse(tax) / 100);
                                            db.AddInParam("NTaxMoney", item.Total * decimal.Parse(tax) / 100);
                                        }
                                        // The plain total and price are repeated into the N- and
                                        // M-prefixed columns. Only the tax-inclusive columns carry
                                        // taxprice and taxtotal.
                                        db.AddInParam("total", item.Total);
                                        db.AddInParam("DiscountPrice", item.Price);

                                        db.AddInParam("SalePrice", item.Price);
                                        db.AddInParam("NSalePrice", item.Price);
                                        db.AddInParam("NSaleTotal", item.Total);
                                        db.AddInParam("NDiscountPrice", item.Price);
                                        db.AddInParam("NTotal", item.Total);
                                        db.AddInParam("NTaxPrice", taxprice);
                                        db.AddInParam("NTaxTotal", taxtotal);
                                        db.AddInParam("MSalePrice", item.Price);
                                        db.AddInParam("MDiscountPrice", item.Price);
                                        db.AddInParam("MTaxPrice", taxprice);

                                        //多单位系统数量赋值
                                        var CurMSaleprice = 0M;
                                        var CurMTaxprice = 0M;
                                        try
                                        {
                                            // The current multi-unit prices are the per-base-unit
                                            // prices scaled by the rate. For example, rate 12 and
                                            // Price 10 give 120, and taxprice 11.3 gives 135.6. If
                                            // the rate text cannot be parsed, both fall back to 0
                                            // instead of failing the row.
                                            CurMSaleprice = decimal.Parse(RATE) * item.Price;
                                            CurMTaxprice = decimal.Parse(RATE) * taxprice;
                                        }
                                        catch
                                        {
                                            CurMSaleprice = 0;
                                            CurMTaxprice = 0;
                                        }

                                        db.AddInParam("CurMSalePrice", CurMSaleprice);  //Cur MSalePrice
                                        db.AddInParam("CurMDiscountPrice", CurMSaleprice);
                                        db.AddInParam("CurMTaxPrice", CurMTaxprice);

                                        db.AddInParam("TaxPrice", taxprice);
                                        db.AddInParam("TaxTotal", taxtotal);
                                        // The capped order comment is repeated on every return
                                        // row.
                                        db.AddInParam("Comment", SubOrderCommentLength(_comment,250));
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", item.Total);
                                        // The tax stored on the row is the final value after the
                                        // shop fallback.
                                        db.AddInParam("Tax", tax);
                                        db.AddInParam("KTypeID", _ktypeid);
                                        db.AddInParam("Stypeid", _Stypeid);  
                                        // OutFactoryDate is stamped with the current clock.
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);
                                        // All rows of one return share the warehouse's CargoID and
                                        // the product's base UnitID.
                                        db.AddInParam("CargoID", CargoID);
                                        db.AddInParam("UnitID", UnitID);
                                        // One saleBackBill row is written per item and tied to the
                                        // header through billNumberID. The column and value lists
                                        // are matched by position.
                                        var resulttemp = db.ExecSQL(@"insert into saleBackBill(
                                                                billNumberID,
                                                                ptypeid,
                                                                qty,
                                                                SalePrice,
                                                                Discount,
                                                                DiscountPrice,
                                                                costprice,
                                                                total,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                Comment,
                                                                IsUnit2,
                                                                InputCostPrice,
                                                                GoodsOrder,
                                                                GoodsCostPrice,
                                                                GoodsCostTotal,
                                                                SaleTotal,
                                                                Tax,
                                                                KTypeID,
                                                                Stypeid,
OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate)
                                                                values(
                                                                @billNumberID,
                                                                @ptypeid,
                                                                @qty,
                                                                @SalePrice,
                                                                @Discount,
                                                                @DiscountPrice,
                                                                @costprice,
                                                                @total,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @Comment,
                                                                @IsUnit2,
                                                                @InputCostPrice,
                                                                @GoodsOrder,
                                                                @GoodsCostPrice,
                                                                @GoodsCostTotal,
                                                                @SaleTotal,
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,@OutFactoryDate,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate
                                                                )");
                                        // A failed row insert counts an error, so the whole return
                                        // is rolled back.
                                        if (!resulttemp)
                                        {
                                            allerrorcount++;
                                        }
                                        else
                                        {
                                            // Only rows that were actually written add to the
                                            // running total.
                                            alltotal += taxtotal;
                                            // Each written row is also recorded through
                                            // InsertIntoSucTuiHuoOrders with the bill code, goods
                                            // ID, product ID, shop AppKey and RID. A false result
                                            // counts as an error and rolls back the return.
                                            if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db,
                                               "366ecTH_" + order.OrderID + "_" + order.RID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(),
                                               si.AppKey,
                                               order.RID))
                                            {
                                                if (allerrorcount <= 0)
                                                {
                                                    TuiHuodanNo++;
                                                }
                                            }
                                            else
                                            {
                                                allerrorcount++;
                                            } 
                                        } 
                                    }
                                }
                                // Any counted error flags the return for rollback, so no partial
                                // set of rows is ever committed.
                                if (allerrorcount > 0)
                                {
                                    isallright = true;
                                }
                                else
                                {
                                    // When every row succeeded, the header's totalmoney becomes
                                    // the sum of the rows' tax-inclusive totals. For example, rows
                                    // of 22.6 and 11.3 give 33.9, replacing the FinalFee stored at
                                    // insert.
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", BillNumberId);
                                  db.ExecSQL(
                                         @"update BillIndex set totalmoney=@_alltotal where billNumberId=@billNumberId"
                                     );
                                }
                            }
                        }

                        // The header, all rows and the total update are kept or discarded
                        // together.
                        if (isallright)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            // The RID is reported only after a commit.
                            TuiHuodanNoList += order.RID + ",";
                        }
                    }
                    else
                    {
                        // An already imported return is reported as handled, without any write.
                        TuiHuodanNoList += order.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // The catch rolls back, writes the exception message to the error log, and
                    // leaves the RID out of the result.
                    db.RollbackTransaction();
                    var logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.ERROR);
                }
            }
            // The RID list goes through StringHelper.LostStr with "," before it is returned.
            TuiHuodanNoList = StringHelper.LostStr(TuiHuodanNoList, ",");
            return TuiHuodanNoList;
        }
        /// <summary>
        /// 插入订单到数据库
        /// </summary>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            // A null connection falls back to the soft database.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // The shop's softordertype picks the target tables. A value of "1" writes OrderIndex
            // and OrderBill here. Any other value delegates to InsertOrderChuKuDan_ERP1, which
            // writes BillIndex and SaleBill.
            if (si.softordertype == "1")
            {
                #region  插入订单到Order表
                // The trade counter is raised per successful row while no error has been counted.
                // It is not returned.
                var tradecount = 0;
                var tradelist = "";
                // The reply is an XML envelope holding one Order element per processed order, each
                // with the order ID and a status. Status "1" means committed or already present,
                // "5" a header or number-lookup failure or an exception, "6" an order without
                // items, and "2" a failed item.
                var key = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                var tradebackxml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder strxml = new StringBuilder();
                //如果订单号已经导入到原始单据表，则跳过
                var billtype = ECSyncFactory.GetConfig().GetVchType(si);   //配置插入单据类型
                // The list is replaced by whatever InterruptOrders returns, so the loop processes
                // only that list.
                li = InterruptOrders(li);

                var result = "";
                foreach (var order in li)
                {
                    // Orders whose OrderType reads "rede" are handed to
                    // InsertOrderZengSongDan_ERP. Its returned text is appended to the XML as is,
                    // and no status element is added for them here.
                    if (order.OrderType.ToString() == "rede")
                    {
                        strxml.Append(InsertOrderZengSongDan_ERP(db, order, si, source));
                    }
                    else
                    {
                        // The status is reset to "1" for each order. The steps below overwrite it
                        // on failure.
                        result = "1";
                        try
                        {
                            // Counts failed products, failed row inserts and failed success-record
                            // writes for this order.
                            int allerrorcount = 0;
                            // The bill code is the source prefix followed by the order ID. For
                            // example, source "S" and order "1001" give "S1001". The same
                            // expression is used again for the insert and for the number lookup.
                            db.AddInParam("billcode", source + order.OrderID);
                            db.AddInParam("BillType", billtype);
                            // The duplicate check here searches OrderIndex, because that is where
                            // this branch writes.
                            var sql = "select billcode from OrderIndex where billcode=@billcode and BillType=@BillType";
                            var dt = db.GetDataTable(sql);
                            // New orders are imported. Existing ones fall through to the else
                            // branch, keeping status "1".
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                var isallright = false;
                                // All writes for this order share this transaction. If an
                                // exception occurs, the catch below rolls it back.
                                db.BeginTransaction();
                                var period = ECSyncFactory.GetConfig().GetPeriod(db);
                                var _dtypeid = si.DtypeID;
                                var _Stypeid = si.StypeID;
                                var _btypeid = "";
                                // The customer falls back to the shop's BtypeID when MemberCode is
                                // empty or does not match a customer.
                                if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                                {
                                    _btypeid = si.BtypeID;
                                }
                                else
                                {
                                    var btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                                    if (btypeinfo == null)
                                    {
                                        _btypeid = si.BtypeID;
                                    }
                                    else
                                    {
                                        _btypeid = btypeinfo.BtypeID;
                                    }
                                }
                                var _etypeid = "";
                                // The employee falls back to the shop's EtypeID when the order's
                                // Employee code is empty or unknown.
                                if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                                {
                                    _etypeid = si.EtypeID;
                                }
                                else
                                {
                                    var etypeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                                    if (etypeinfo == null)
                                    {
                                        _etypeid = si.EtypeID;
                                    }
                                    else
                                    {
                                        _etypeid = etypeinfo.EtypeID;
                                    }
                                }
                                var _ktypeid = "";
                                // The warehouse falls back to the shop's KtypeID. When a warehouse
                                // is found, its StypeID also replaces the shop's branch for the
                                // header and every row.
                                if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                                {
                                    _ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    var ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                                    if (ktypeinfo == null)
                                    {
                                        _ktypeid = si.KtypeID;
                                    }
                                    else
                                    {
                                        _ktypeid = ktypeinfo.KtypeID;
                                        _Stypeid = ktypeinfo.StypeID;
                                    }
                                }
                                // The first cargo location of the chosen warehouse is used, or "1"
                                // when it has none. All rows of this order share it.
                                var CargoID = GetCurrentCargoID(db, _ktypeid);  //当前ktype下的默认货位


                                db.AddInParam("BillCode", source + order.OrderID);
                                db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", billtype);
                                // The buyer's memo is cut to 150 characters for the explain text.
                                // A null memo would throw here and the order would get status "5".
                                string _explain = order.BuyerMemo;
                                if (_explain.Length > 150) _explain = _explain.Substring(0, 150);
                                db.AddInParam("Explain", _explain);
                                // The comment starts with a fixed prefix, and each shop flag equal
                                // to "1" appends one labelled segment.
                                string _comment = "366ec:";
                                if (si.payname == "1")
                                {
                                    _comment = _comment + "付款方式：" + order.PayName + " ";
                                }
                                if (si.orderno == "1")
                                {
                                    _comment = _comment + "订单号：" + order.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    _comment = _comment + "收货人：" + order.AddName + " ";
                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    _comment = _comment + "手机：" + order.AddMobile + " ";
                                }
                                if (si.shouhuorentel == "1")
                                {
                                    _comment = _comment + "电话：" + order.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    _comment = _comment + "收货地址：" + order.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    _comment = _comment + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                                }
                                if (si.wuliufee == "1")
                                {
                                    _comment = _comment + "物流配送费：" + order.DlyFee + " ";
                                }
                                if (si.whichshop == "1")
                                {
                                    _comment = _comment + "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    _comment = _comment + "经手人：" + order.Employee + " ";
                                }
                                if (si.yundanhao == "1")
                                {
                                    _comment = _comment + "运单号：" + order.TravelNo + " ";
                                }
                                if (ValidationHelper.IsNullOrEmpty(_comment))
                                {
                                    _comment = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " "
                                       + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                                }
                                // A buyer memo containing this phrase adds the bracketed marker to
                                // the comment before the length cap. That way the marker survives
                                // only if the text stays under 250 characters.
                                if (order.BuyerMemo.Contains("积分换购"))
                                {
                                    _comment += "【积分换购】";
                                }  
                                // SubOrderCommentLength caps the header comment at 250. Detail
                                // rows in this branch use each item's own memo instead.
                                _comment= SubOrderCommentLength(_comment,250);  //对comment做长度判断
                                db.AddInParam("Comment", _comment);
                                db.AddInParam("BtypeId", _btypeid);
                                db.AddInParam("EtypeId", _etypeid);
                                db.AddInParam("Ktypeid", _ktypeid);
                                db.AddInParam("STypeID", _Stypeid);
                                // The Checked column is fixed at "0" on both the header and every
                                // OrderBill row.
                                db.AddInParam("Checked", "0");//如果要审核单据，这个值也要改
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", _dtypeid);
                                // ReachDate is today's date, while BillDate is the order's
                                // creation date.
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("TEL", order.DlyName);
                                // In OrderIndex the Checke column carries the resolved employee,
                                // while the BillIndex importers use the fixed "00001".
                                db.AddInParam("Checke", _etypeid);
                                db.AddInParam("PackWay", "");
                                // The header tax is the shop's importordertax, or "0" when that
                                // setting is empty.
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);

                                // Every imported order starts with BillStatus 0.
                                db.AddInParam("BillStatus", 0); //订单状态：  0  未执行 
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", order.TravelNo);
                                // FinalFee is the opening total. It is replaced after the rows by
                                // the sum of their tax-inclusive totals.
                                db.AddInParam("TotalMoney", order.FinalFee);
                                // Quantity comes from ItemsQty on the order.
                                db.AddInParam("TotalQty", order.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);
                                db.AddInParam("CID", 1);
                                db.AddInParam("DealBTypeID", _btypeid);
                                db.AddInParam("Ntotalmoney", order.FinalFee);

                                // Columns and values are matched by position. This header has no
                                // draft, alertday or account columns, unlike the BillIndex inserts
                                // in this class.
                                sql = @"INSERT INTO [OrderIndex] 
                                                          ([btypeid],
                                                          [etypeid],
                                                          [ktypeid],
                                                          [BillDate],
                                                          [Billcode],
                                                          [billtype],
                                                          [totalmoney],
                                                          [totalqty],
                                                          [period],
                                                          [checked],
                                                          [redWord],
                                                          [comment],
                                                          [explain],
                                                          [reachDate],
                                                          [Checke],
                                                          [Tax],
                                                          [BillStatus],
                                                          [etypeid2],
                                                          [WayMode],
                                                          [WayBillCode],
                                                          [GoodsNumber],
                                                          [PackWay],
                                                          [TEL],
                                                          [DtypeId],
                                                          STypeID,
                                                          CustomerTotal,CID,DealBTypeID,Ntotalmoney
                                                        ) 
                                                        VALUES 
                                                         (@btypeid,
                                                          @etypeid,
                                                          @ktypeid,
                                                          @BillDate,
                                                          @Billcode,
                                                          @billtype,
                                                          @totalmoney,
                                                          @totalqty,
                                                          @period,
                                                          @checked,
                                                          @redWord,
                                                          @comment,
                                                          @explain,
                                                          @ReachDate,
                                                          @Checke,
                                                          @Tax,
                                                          @BillStatus,
                                                          @etypeid2,
                                                          @WayMode,
                                                          @WayBillCode,
                                                          @GoodsNumber,
                                                          @PackWay,
                                                          @TEL,
                                                          @DtypeId,
                                                          @STypeID,
                                                          @CustomerTotal,@CID,@DealBTypeID,@Ntotalmoney
                                                        )";
                                // ExecSQL returns a bool. False sets status "5" and skips the
                                // rows.
                                var sqlresult = db.ExecSQL(sql);


                                //生成BillIndex
                                if (!sqlresult)
                                {
                                    result = "5";
                                    isallright = true;
                                }
                                else
                                {
                                    var BillNumberId = "";
                                    //当发生修改时，会将原来的billnumberid更改，  billnumberid是流水型自增列，抓取最新日期的一个SN
                                    db.AddInParam("billcode", source + order.OrderID);
                                    db.AddInParam("BillType", billtype);
                                    // The newest billNumberId for this code and type identifies
                                    // the new OrderIndex row. Every OrderBill row is keyed to it.
                                    var bt = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    // Without a number the status becomes "5" and rollback is
                                    // forced. The item loop still runs and may overwrite the
                                    // status with "6" or "2".
                                    if (bt == null || bt.Rows.Count == 0)
                                    {
                                        result = "5";
                                        isallright = true;
                                    }
                                    else
                                    {
                                        BillNumberId = bt.Rows[0]["billNumberId"].ToString();
                                    }

                                    #region  插入到OrderBill表
                                    var orderItems = order.OrderItems;
                                    // An order with no items gets status "6" and is rolled back.
                                    if (orderItems == null || orderItems.Count == 0)
                                    {
                                        result = "6";
                                        isallright = true;
                                    }
                                    else
                                    {
                                        // Sums the tax-inclusive totals of the rows written, to
                                        // replace the header total.
                                        var alltotal = 0M;
                                        // Collects the ProductNo values that did not match,
                                        // separated by commas. For example, two misses give
                                        // "P1,P2". The list is recorded once after the loop
                                        // instead of once per item.
                                        var notfoundproducts = "";
                                        foreach (var item in orderItems)
                                        {
                                            var ptypeid = "";
                                            // Each item is matched to a product by its ProductNo.
                                            var prod = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                            if (prod == null)
                                            {
                                                // A missing product counts an error, and the loop
                                                // continues so that every missing code is collected.
                                                allerrorcount++;
                                                notfoundproducts += notfoundproducts.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                            }
                                            else
                                            {
                                                ptypeid = prod.ProductID.ToString();
                                                // The product's default unit, or "0" when none is
                                                // marked.
                                                var UnitID = GetCurrentPtypeUnitID(db, ptypeid); //基本单位
                                                var MUnitIDdr = GetCurrentPtypeMUnitID(db, ptypeid);  //系统规定的多单位
                                                var MUnitID = "0";
                                                var MQty = "1";
                                                var RATE = "1";
                                                // Without a sale-unit row, the multi-unit fields
                                                // repeat the base unit and quantity with rate "1".
                                                if (MUnitIDdr == null || MUnitIDdr.Rows.Count == 0)
                                                {
                                                    MUnitID = UnitID;  //系统规定的多单位,
                                                    MQty = item.Qty.ToString();
                                                    RATE = "1";
                                                }
                                                else
                                                {
                                                    MUnitID = MUnitIDdr.Rows[0]["unitsid"].ToString();  //系统规定的多单位,
                                                    // The sale-unit quantity is Qty divided by the rate,
                                                    // formatted to two decimals. For example, Qty 30
                                                    // with rate 12 gives "2.50". A zero rate throws and
                                                    // ends in the catch with status "5".
                                                    MQty = (item.Qty / decimal.Parse(MUnitIDdr.Rows[0]["rate"].ToString())).ToString("0.00");
                                                    RATE = MUnitIDdr.Rows[0]["rate"].ToString();
                                                }
                                                db.AddInParam("MUnitID", MUnitID);
                                                db.AddInParam("MQty", MQty);
                                                db.AddInParam("MUnitRate", RATE);

                                                db.AddInParam("billNumberID", BillNumberId);
                                                db.AddInParam("ptypeid", ptypeid);
                                                db.AddInParam("qty", item.Qty);
                                                db.AddInParam("price", item.Price);
                                                db.AddInParam("ReachQty", 0);
                                                // The row comment is the item's own memo. Null
                                                // becomes empty, and memos longer than 100
                                                // characters keep their first 100.
                                                db.AddInParam("Comment", item.ItemMemo == null || item.ItemMemo.Length <= 100 ? (item.ItemMemo == null ? "" : item.ItemMemo) : item.ItemMemo.Substring(0, 100));
                                                db.AddInParam("Checked", 0);//如果要审核单据，这个值也要改
                                                db.AddInParam("TeamNO1", "");
                                                db.AddInParam("PassQty", 0);
                                                db.AddInParam("IsUnit2", 0);
                                                // Discount is fixed at 1, and the reached and passed
                                                // quantities start at 0.
                                                db.AddInParam("Discount", 1);
                                                var taxprice = 0M;
                                                var taxtotal = 0M;
                                                var tax = item.Tax;
                                                // An empty or zero-like item tax falls back to the
                                                // shop's importordertax, and to "0" when that
                                                // setting is empty or "0".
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
                                                // With no tax, the tax-inclusive price and total
                                                // repeat the plain ones and tax money is zero.
                                                if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                                {
                                                    taxprice = item.Price;
                                                    taxtotal = item.Total;
                                                    db.AddInParam("TaxMoney", 0);
                                                    db.AddInParam("NTaxMoney", 0);
                                                }
                                                else
                                                {
                                                    // A non-zero PriceTax on the item takes precedence
                                                    // over the computed figure. For example, PriceTax
                                                    // 11.5 is used as is even when price 10 at 13
                                                    // percent would give 11.3. Only a null or zero
                                                    // PriceTax triggers the calculation.
                                                    if (ValidationHelper.IsNullOrEmpty(item.PriceTax) || item.PriceTax == 0)
                                                    {
                                                        taxprice = item.Price + item.Price * decimal.Parse(tax) / 100;
                                                    }
                                                    else
                                                    {
                                                        taxprice = item.PriceTax;
                                                    }
                                                    // TotalTax works the same way. A supplied non-zero
                                                    // value wins; otherwise the total is grossed up by
                                                    // the rate, for example 20 at 13 percent giving
                                                    // 22.6.
                                                    if (ValidationHelper.IsNullOrEmpty(item.TotalTax) || item.TotalTax == 0)
                                                    {
                                                        taxtotal = item.Total + item.Total * decimal.Parse(tax) / 100;
                                                    }
                                                    else
                                                    {
                                                        taxtotal = item.TotalTax;
                                                    }
                                                    // Tax money is always computed as Total times the
                                                    // rate, even when the tax-inclusive total was taken
                                                    // from the item. With Total 20, rate 13 and TotalTax
                                                    // 23, TaxMoney is 2.6, not 3.
                                                    db.AddInParam("TaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                    db.AddInParam("NTaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                }
                                                // The N- and M-prefixed price columns repeat the
                                                // plain price and total. Only the tax-inclusive ones
                                                // carry taxprice.
                                                db.AddInParam("total", item.Total);
                                                db.AddInParam("DiscountPrice", item.Price);

                                                db.AddInParam("SalePrice", item.Price);
                                                db.AddInParam("NSalePrice", item.Price);
                                                db.AddInParam("NSaleTotal", item.Total);
                                                db.AddInParam("NDiscountPrice", item.Price);
                                                db.AddInParam("NTotal", item.Total);
                                                db.AddInParam("NTaxPrice", taxprice);
                                                db.AddInParam("NTaxTotal", taxtotal);
                                                db.AddInParam("MSalePrice", item.Price);
                                                db.AddInParam("MDiscountPrice", item.Price);
                                                db.AddInParam("MTaxPrice", taxprice);

                                                //多单位系统数量赋值
                                                var CurMSaleprice = 0M;
                                                var CurMTaxprice = 0M;
                                                try
                                                {
                                                    // The current multi-unit prices scale the per-unit
                                                    // prices by the rate. For example, rate 12 and Price
                                                    // 10 give 120. A rate that cannot be parsed leaves
                                                    // both at 0.
                                                    CurMSaleprice = decimal.Parse(RATE) * item.Price;
                                                    CurMTaxprice = decimal.Parse(RATE) * taxprice;
                                                }
                                                catch
                                                {
                                                    CurMSaleprice = 0;
                                                    CurMTaxprice = 0;
                                                }

                                                db.AddInParam("CurMSalePrice", CurMSaleprice);  //Cur MSalePrice
                                                db.AddInParam("CurMDiscountPrice", CurMSaleprice);
                                                db.AddInParam("CurMTaxPrice", CurMTaxprice);

                                                db.AddInParam("TaxPrice", taxprice);
                                                db.AddInParam("TaxTotal", taxtotal);
                                                db.AddInParam("SaleTotal", item.Total);
                                                db.AddInParam("Tax", tax);
                                                db.AddInParam("KTypeID", _ktypeid);
                                                db.AddInParam("Stypeid", _Stypeid);
                                                // The source and request links are all zero, and
                                                // ItemID and IsCombined are zero on every row.
                                                db.AddInParam("FromBillNumberID", 0);
                                                db.AddInParam("FromBillID", 0);
                                                db.AddInParam("ReachTotal", 0);
                                                db.AddInParam("ReachTaxTotal", 0);
                                                db.AddInParam("RequestBillNumberID", 0);
                                                db.AddInParam("RequestBillID", 0);
                                                db.AddInParam("ItemID", 0);
                                                db.AddInParam("IsCombined", 0);
                                                // All rows share the warehouse's cargo location.
                                                // Each row carries its product's base UnitID.
                                                db.AddInParam("CargoID", CargoID);
                                                db.AddInParam("UnitID", UnitID);


                                                // One OrderBill row is written per matched item and
                                                // keyed to the header through billNumberID. Columns
                                                // and values are matched by position.
                                                var resulttemp = db.ExecSQL(@"insert into OrderBill(
                                                                billNumberID,
                                                                ptypeid,
                                                                qty,
                                                                price,
                                                                total,
                                                                ReachQty,
                                                                Comment,
                                                                Checked,
                                                                TeamNO1,
                                                                PassQty,
                                                                IsUnit2,
                                                                Discount,
                                                                DiscountPrice,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                SaleTotal,
                                                                Tax,
                                                                KTypeID,
                                                                Stypeid,
                                                                FromBillNumberID,
                                                                FromBillID,
                                                                ReachTotal,
                                                                ReachTaxTotal,
                                                                RequestBillNumberID,
                                                                RequestBillID,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate
                                                                )
                                                                values(
                                                                @billNumberID,
                                                                @ptypeid,
                                                                @qty,
                                                                @price,
                                                                @total,
                                                                @ReachQty,
                                                                @Comment,
                                                                @Checked,
                                                                @TeamNO1,
                                                                @PassQty,
                                                                @IsUnit2,
                                                                @Discount,
                                                                @DiscountPrice,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @SaleTotal,
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,
                                                                @FromBillNumberID,
                                                                @FromBillID,
                                                                @ReachTotal,
                                                                @ReachTaxTotal,
                                                                @RequestBillNumberID,
                                                                @RequestBillID,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate
                                                                )");
                                                // A failed row insert counts an error, so the order
                                                // is rolled back with status "2".
                                                if (!resulttemp)
                                                {
                                                    allerrorcount++;
                                                }
                                                else
                                                {
                                                    alltotal += taxtotal;
                                                    // Each written row is recorded through
                                                    // InsertIntoSucOrders with the bill code, goods ID,
                                                    // product ID and AppKey. A false result counts as an
                                                    // error.
                                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db,
                                                       source + order.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(),
                                                       si.AppKey))
                                                    {
                                                        if (allerrorcount <= 0)
                                                        {
                                                            tradecount++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        allerrorcount++;
                                                    }
                                                } 
                                            }
                                        }
                                        // Any error gives status "2" and a rollback. Missing
                                        // products, if any, are then recorded once through
                                        // InsertIntoNotSucOrders with the whole code list and the
                                        // order's creation time.
                                        if (allerrorcount > 0)
                                        {
                                            result = "2";
                                            isallright = true;
                                            if (notfoundproducts.Trim().Length > 0)
                                                new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey,"商品编码为：" + notfoundproducts + "的商品在管家婆软件里不存在",order.CreateTime.ToString());

                                        }
                                        else
                                        {
                                            // When every row succeeded, the header TotalMoney
                                            // becomes the sum of the rows' tax-inclusive totals.
                                            // For example, 22.6 plus 11.3 gives 33.9.
                                            db.AddInParam("_alltotal", alltotal);
                                            db.AddInParam("billNumberId", BillNumberId);
                                            db.ExecSQL(
                                                   @"update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId"
                                               );
                                        }
                                    }
                                    #endregion
                                }


                                // The header, rows and total update are kept or discarded
                                // together.
                                if (isallright)
                                {
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    db.CommitTransaction();
                                }
                                tradelist = tradelist + order.OrderID + ",";
                            }
                            else
                            {
                                tradelist = tradelist + order.OrderID + ",";
                            }

                        }
                        catch (Exception ex)
                        {
                            // An exception logs its message, sets status "5" and rolls back, so
                            // the order still gets its status element below.
                            var logger = LogHelper.GetLogger();
                            logger.Content.AppendNewLine(ex.Message);
                            logger.WriteLog(LogType.ERROR);
                            result = "5";
                            db.RollbackTransaction();
                        }
                        // Every order not routed to the "rede" path adds exactly one status
                        // element, including duplicates, which keep "1".
                        strxml.AppendFormat(tradebackxml, order.OrderID, result);

                    }
                }
                // All status elements are placed inside the Orders envelope and returned.
                return string.Format(key, strxml.ToString());
                #endregion
            }
            else
            {

                // Any softordertype other than "1" takes the BillIndex and SaleBill path. It
                // receives the same list, before InterruptOrders runs.
                return InsertOrderChuKuDan_ERP1(db, li, si, source);
            }
        }

        private string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            // Looks up the product's unit row flagged as default.
            db.AddInParam("ptypeid", ptypeid);
            db.AddInParam("IsDefaultUnit", 1);
            var dt = db.GetDataTable("select UnitsId from PType_Units_Ext where ptypeid=@ptypeid and IsDefaultUnit=@IsDefaultUnit");
            if (dt == null || dt.Rows.Count == 0)
            {
                // "0" is returned when no default unit exists. The importers then store it as
                // UnitID, and also as MUnitID when no sale unit is found.
                return "0";
            }
            else
            {
                // Only the first matching row is read.
                return dt.Rows[0]["UnitsId"].ToString();
            }
        }
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            // Joins the product's unit rows with the product itself and keeps only the row whose
            // UnitsId equals the product's SaleUnitId. The importers read its UnitsId as "unitsid"
            // and its Rate as "rate"; DataRow name lookup is case-insensitive.
            var dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                // An empty result becomes null. Callers check for both null and zero rows before
                // using the rate.
                return null;
            }
            else
            {
                return dt;
            }
        }
        //得到进货单单位
        private string GetCurrentPtypeUnitInfo(IDataBase db, string ptypeid)
        {
            // Same join as the sale-unit lookup, but matching the product's baseUnitId instead of
            // the sale unit.
            db.AddInParam("ptypeid", ptypeid);
            var dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                // "0" when the product has no row for its base unit.
                return "0";
            }
            else
            {
                return dt.Rows[0]["UnitsId"].ToString();
            }
        }
        /// <summary>
        /// 通过部门和单据类型得到账户
        /// </summary>
        /// <param name="db">database连接</param>
        /// <param name="_stypeid">部门类型</param>
        /// <param name="billtype">单据类型</param>
        /// <returns></returns>
        public string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            // The branch and bill type select a row in BillAtype, whose AtypeId is the account for
            // that kind of bill.
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            var dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count == 0)
            {
                // An empty string means no account is configured for this branch and bill type.
                // The empty value is then stored as the header account.
                return "";
            }
            else
            {
                // Only the first returned row is used.
                return dt.Rows[0]["AtypeId"].ToString();
            }
        }

        /// <summary>
        /// 插入订单到数据库（出库单）
        /// </summary>
        /// <returns></returns>
        protected string InsertOrderChuKuDan_ERP1(IDataBase db, List<OrderInfo> li, ShopInfo si,string source)
        {
            #region  插入订单到BillIndex表
            // The trade counter is raised per successful row while no error has been counted. It
            // is not returned.
            var tradecount = 0;
            var tradelist = "";
            // Uses the same XML envelope and status codes as ImportOrder: "1" committed or
            // present, "5" header or lookup failure or exception, "6" no items, "2" item failure.
            var key = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            var tradebackxml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder strxml = new StringBuilder();
            //如果订单号已经导入到原始单据表，则跳过
            var billtype = ECSyncFactory.GetConfig().GetVchType(si);   //配置插入单据类型
            // The loop runs over the list returned by InterruptOrders.
            li = InterruptOrders(li);

            var result = "";
            foreach (var order in li)
            {
                // "rede" orders go to InsertOrderZengSongDan_ERP, and its text is appended
                // directly to the XML.
                if (order.OrderType.ToString() == "rede")
                {
                    strxml.Append(InsertOrderZengSongDan_ERP(db, order, si, source));
                }
                else
                {
                    // Each order starts with status "1".
                    result = "1";
                    // Records whether this order opened a transaction, so the catch only rolls
                    // back one that exists.
                    var intran = false;
                    try
                    {
                        int allerrorcount = 0;
                        db.AddInParam("billcode", source + order.OrderID);
                        db.AddInParam("BillType", billtype);
                        // This branch writes to BillIndex, so that is where earlier imports are
                        // looked up.
                        var sql = "select billcode from BillIndex where BillCode=@billcode and BillType=@BillType";
                        var dt = db.GetDataTable(sql);
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            var isallright = false;
                            // The transaction is opened and the flag set together, immediately
                            // before any write.
                            db.BeginTransaction();
                            intran = true;
                            var period = ECSyncFactory.GetConfig().GetPeriod(db);
                            var _dtypeid = si.DtypeID;
                            var _Stypeid = si.StypeID;
                            var _btypeid = "";
                            // The customer falls back to the shop's BtypeID when MemberCode is
                            // empty or unknown.
                            if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                            {
                                _btypeid = si.BtypeID;
                            }
                            else
                            {
                                var btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                                if (btypeinfo == null)
                                {
                                    _btypeid = si.BtypeID;
                                }
                                else
                                {
                                    _btypeid = btypeinfo.BtypeID;
                                }
                            }
                            var _etypeid = "";
                            // The employee falls back to the shop's EtypeID when Employee is empty
                            // or unknown.
                            if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                            {
                                _etypeid = si.EtypeID;
                            }
                            else
                            {
                                var etypeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                                if (etypeinfo == null)
                                {
                                    _etypeid = si.EtypeID;
                                }
                                else
                                {
                                    _etypeid = etypeinfo.EtypeID;
                                }
                            }
                            var _ktypeid = "";
                            // The warehouse falls back to the shop's KtypeID. When found, its
                            // StypeID replaces the shop's branch.
                            if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                            {
                                _ktypeid = si.KtypeID;
                            }
                            else
                            {
                                var ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                                if (ktypeinfo == null)
                                {
                                    _ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    _ktypeid = ktypeinfo.KtypeID;
                                    _Stypeid = ktypeinfo.StypeID;
                                }
                            }
                            // The account is looked up after warehouse resolution, so it uses the
                            // final branch. It is stored in ATypeID1.
                            var atypeid = GetAtypeid(db, _Stypeid, billtype);
                            // The warehouse's first cargo location, or "1", shared by all rows.
                            var CargoID = GetCurrentCargoID(db, _ktypeid);  //当前ktype下的默认货位


                            db.AddInParam("BillCode", source + order.OrderID);
                            db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", billtype);
                            // The buyer's memo is cut to 150 characters. A null memo throws and
                            // gives status "5".
                            string _explain = order.BuyerMemo;
                            if (_explain.Length > 150) _explain = _explain.Substring(0, 150);
                            db.AddInParam("Explain", _explain);
                            // The comment is built from the fixed prefix and the shop flags, as in
                            // the other importers.
                            string _comment = "366ec:";
                            if (si.payname == "1")
                            {
                                _comment = _comment + "付款方式：" + order.PayName + " ";
                            }
                            if (si.orderno == "1")
                            {
                                _comment = _comment + "订单号：" + order.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                _comment = _comment + "收货人：" + order.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                _comment = _comment + "手机：" + order.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                _comment = _comment + "电话：" + order.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                _comment = _comment + "收货地址：" + order.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                _comment = _comment + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                _comment = _comment + "物流配送费：" + order.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                _comment = _comment + "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                _comment = _comment + "经手人：" + order.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                _comment = _comment + "运单号：" + order.TravelNo + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(_comment))
                            {
                                _comment = "网店销售订货单:给【" + order.AddName + "】,【电话：" + order.AddMobile + " "
                                   + order.AddTel + "】,配送方式：" + order.DlyName + ",物流配送费：" + order.DlyFee;
                            }
                            // The memo phrase adds the bracketed marker before the 250-character
                            // cap.
                            if (order.BuyerMemo.Contains("积分换购"))
                            {
                                _comment += "【积分换购】";
                            }  
                            // SubOrderCommentLength caps the header comment at 250. Rows in this
                            // branch get a per-item comment instead.
                            _comment= SubOrderCommentLength(_comment,250);  //对comment做长度判断
                            db.AddInParam("Comment", _comment);
                            db.AddInParam("BtypeId", _btypeid);
                            db.AddInParam("EtypeId", _etypeid);
                            db.AddInParam("Ktypeid", _ktypeid);
                            db.AddInParam("STypeID", _Stypeid);
                            // Fixed checker "00001", draft true, RedWord "0" and ifcheck "f", as
                            // in the other BillIndex inserts.
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", _dtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", order.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", order.TravelNo);
                            // The header total is the gross amount before promotions. For example,
                            // FinalFee 90, PmtFee 5 and CouponFaceValue 5 give totalmoney 100.
                            // Unlike the other importers, this header total is not replaced after
                            // the rows are written.
                            db.AddInParam("totalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);
                            db.AddInParam("totalinmoney", 0);
                            // Promotion and coupon amounts are stored together as the preference
                            // money. With the numbers above that is 10, so 100 less 10 matches the
                            // paid 90.
                            db.AddInParam("preferencemoney", order.PmtFee + order.CouponFaceValue);  //促销金额
                            db.AddInParam("NPreferenceMoney", order.PmtFee + order.CouponFaceValue);  //促销金额

                            // Quantity comes from ItemsQty on the order.
                            db.AddInParam("totalqty", order.ItemsQty);
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", "");
                            db.AddInParam("OtherInOutType", "-1");
                            db.AddInParam("CID", 1);
                            db.AddInParam("DealBTypeID", _btypeid);
                            // Ntotalmoney repeats the same gross figure as totalmoney.
                            db.AddInParam("Ntotalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);

                            db.AddInParam("atypeid", atypeid);
                            // Columns and values are matched by position. Alertday is 9999,
                            // atypeid is an empty literal, ATypeID1 takes the looked-up account,
                            // and Rate is the literal 1.
                            sql = @"INSERT INTO [BillIndex] 
                                                          ([btypeid],
                                                          [etypeid],
                                                          [ktypeid],
                                                          [BillDate],
                                                          [Billcode],
                                                          [billtype],
                                                          [totalmoney],
                                                          [totalinmoney],
                                                          [totalqty],
                                                          [period],
                                                          [Checke],
                                                          [RedWord],
                                                          [comment],
                                                          [explain],
                                                          [Tax],
                                                          [OrderId],
                                                          [waybillcode],
                                                          [TEL],
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1,Rate,preferencemoney,NPreferenceMoney
                                                        ) 
                                                        VALUES 
                                                         (@btypeid,
                                                          @etypeid,
                                                          @ktypeid,
                                                          @BillDate,
                                                          @Billcode,
                                                          @billtype,
                                                          @totalmoney,
                                                          @totalinmoney,
                                                          @totalqty,
                                                          @period,
                                                          @Checke,
                                                          @RedWord,
                                                          @Comment,
                                                          @explain,
                                                          @Tax,
                                                          @OrderId,
                                                          @WayBillCode,
                                                          @TEL,
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@atypeid,1,@preferencemoney,@NPreferenceMoney
                                                        )";
                            // False from the header insert sets status "5" and skips the rows.
                            var sqlresult = db.ExecSQL(sql);

                            //生成BillIndex
                            if (!sqlresult)
                            {
                                result = "5";
                                isallright = true;
                            }
                            else
                            {
                                var BillNumberId = "";
                                //当发生修改时，会将原来的billnumberid更改，  billnumberid是流水型自增列，抓取最新日期的一个SN
                                db.AddInParam("billcode", source + order.OrderID);
                                // The newest billNumberId carrying this bill code identifies the
                                // new header. Every SaleBill row is keyed to it.
                                var bt = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                                // Without a number the status becomes "5" and the order rolls
                                // back. The item loop still runs and may overwrite the status.
                                if (bt == null || bt.Rows.Count == 0)
                                {
                                    result = "5";
                                    isallright = true;
                                }
                                else
                                {
                                    BillNumberId = bt.Rows[0]["billNumberId"].ToString();
                                }

                                #region  插入到SaleBill表
                                var orderItems = order.OrderItems;
                                // An order without items is rolled back with status "6".
                                if (orderItems == null || orderItems.Count == 0)
                                {
                                    isallright = true;
                                    result = "6";
                                }
                                else
                                {
                                    var alltotal = 0M;
                                    // Missing ProductNo values are collected here and recorded
                                    // once after the loop.
                                    var notfoundproducts = "";
                                    // Holds the comment for the current item. It is rebuilt for
                                    // every item.
                                    var itemcomment = "";
                                    foreach (var item in orderItems)
                                    {
                                        var ptypeid = "";
                                        // Each item is matched to a product by ProductNo.
                                        var prod = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                        if (prod == null)
                                        {
                                            allerrorcount++;
                                            // The first miss is stored as is, and later ones are
                                            // added after a comma, for example "P1,P2".
                                            notfoundproducts += notfoundproducts.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                        }
                                        else
                                        {
                                            ptypeid = prod.ProductID.ToString();
                                            // The product's default unit, or "0" when none is
                                            // marked.
                                            var UnitID = GetCurrentPtypeUnitID(db, ptypeid);  //基本单位
                                            var MUnitIDdr = GetCurrentPtypeMUnitID(db, ptypeid);  //系统规定的多单位
                                            var MUnitID = "0";
                                            var MQty = "1";
                                            var RATE = "1";
                                            // Without a sale-unit row, the multi-unit fields
                                            // repeat the base unit and quantity with rate "1".
                                            if (MUnitIDdr == null || MUnitIDdr.Rows.Count == 0)
                                            {
                                                MUnitID = UnitID;  //系统规定的多单位,
                                                MQty = item.Qty.ToString();
                                                RATE = "1";
                                            }
                                            else
                                            {
                                                MUnitID = MUnitIDdr.Rows[0]["unitsid"].ToString();  //系统规定的多单位, 
                                                // The sale-unit quantity is Qty divided by the rate,
                                                // to two decimals. For example, Qty 6 with rate 4
                                                // gives "1.50". A zero rate throws and the order
                                                // gets status "5".
                                                MQty = (item.Qty / decimal.Parse(MUnitIDdr.Rows[0]["rate"].ToString())).ToString("0.00");
                                                RATE = MUnitIDdr.Rows[0]["rate"].ToString();
                                            }

                                            db.AddInParam("MUnitID", MUnitID); 
                                            db.AddInParam("MQty", MQty);    //MQty 实际上为多单位数量
                                            db.AddInParam("MUnitRate", RATE);   

                                            db.AddInParam("billNumberID", BillNumberId);
                                            db.AddInParam("ptypeid", ptypeid);
                                            db.AddInParam("qty", item.Qty);
                                            // Discount 1 and cost price 0 on every row.
                                            db.AddInParam("discount", 1);
                                            db.AddInParam("costprice", 0);
                                            db.AddInParam("goodsno", 0);
                                            var taxprice = 0M;
                                            var taxtotal = 0M;
                                            var tax = item.Tax;
                                            // An empty or zero-like item tax falls back to the
                                            // shop's importordertax, or to "0".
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
                                            // With no tax, the tax-inclusive figures equal the
                                            // plain ones and tax money is zero.
                                            if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                            {
                                                taxprice = item.Price;
                                                taxtotal = item.Total;
                                                db.AddInParam("TaxMoney", 0);
                                                db.AddInParam("NTaxMoney", 0);
                                            }
                                            else
                                            {
                                                // A supplied non-zero PriceTax is used as is.
                                                // Otherwise the price is grossed up by the rate, for
                                                // example 10 at 13 percent giving 11.3.
                                                if (ValidationHelper.IsNullOrEmpty(item.PriceTax) ||item.PriceTax==0)
                                                {
                                                    taxprice = item.Price + item.Price * decimal.Parse(tax) / 100;
                                                }
                                                else
                                                {
                                                    taxprice = item.PriceTax;
                                                }
                                                // A supplied non-zero TotalTax is used as is.
                                                // Otherwise the total is grossed up, for example 20
                                                // at 13 percent giving 22.6.
                                                if (ValidationHelper.IsNullOrEmpty(item.TotalTax) || item.TotalTax==0)
                                                {
                                                    taxtotal = item.Total + item.Total * decimal.Parse(tax) / 100;
                                                }
                                                else
                                                {
                                                    taxtotal = item.TotalTax;
                                                }
                                                // Tax money is always Total times the rate,
                                                // independent of any supplied TotalTax.
                                                db.AddInParam("TaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                db.AddInParam("NTaxMoney", item.Total * decimal.Parse(tax) / 100);
                                            }
                                            // The N- and M-prefixed price columns repeat the plain
                                            // price and total. Only the tax-inclusive columns
                                            // carry taxprice.
                                            db.AddInParam("total", item.Total);
                                            db.AddInParam("DiscountPrice", item.Price);

                                            db.AddInParam("SalePrice", item.Price);
                                            db.AddInParam("NSalePrice", item.Price);
                                            db.AddInParam("NSaleTotal", item.Total);
                                            db.AddInParam("NDiscountPrice", item.Price);
                                            db.AddInParam("NTotal", item.Total);
                                            db.AddInParam("NTaxPrice", taxprice);
                                            db.AddInParam("NTaxTotal", taxtotal);
                                            db.AddInParam("MSalePrice", item.Price);
                                            db.AddInParam("MDiscountPrice", item.Price);
                                            db.AddInParam("MTaxPrice", taxprice);

                                            //多单位系统数量赋值
                                            var CurMSaleprice = 0M;
                                            var CurMTaxprice = 0M;
                                            try
                                            {
                                                // The current multi-unit prices scale by the rate.
                                                // For example, rate 4 with Price 10 gives 40. An
                                                // unparsable rate leaves both at 0.
                                                CurMSaleprice = decimal.Parse(RATE) * item.Price;
                                                CurMTaxprice = decimal.Parse(RATE) * taxprice;
                                            }
                                            catch
                                            {
                                                CurMSaleprice = 0;
                                                CurMTaxprice = 0;
                                            }

                                            db.AddInParam("CurMSalePrice", CurMSaleprice);  //Cur MSalePrice
                                            db.AddInParam("CurMDiscountPrice", CurMSaleprice);
                                            db.AddInParam("CurMTaxPrice", CurMTaxprice);

                                            db.AddInParam("TaxPrice", taxprice);
                                            db.AddInParam("TaxTotal", taxtotal);
                                            // Each row's comment comes from GetOrderitemsComment
                                            // for that item, not from the header comment.
                                            itemcomment = GetOrderitemsComment(item);
                                            db.AddInParam("Comment", itemcomment);
                                            // OrderID -1, GoodsOrder -1, GoodsCostPrice -1, and
                                            // zero BackQty and ShareFee are fixed on every sale
                                            // row.
                                            db.AddInParam("OrderID", -1);
                                            db.AddInParam("IsUnit2", 0);
                                            db.AddInParam("InputCostPrice", 0);
                                            db.AddInParam("GoodsOrder", -1);
                                            db.AddInParam("BackQty", 0);
                                            db.AddInParam("GoodsCostPrice", -1);
                                            db.AddInParam("GoodsCostTotal", 0);
                                            db.AddInParam("SaleTotal", item.Total);
                                            db.AddInParam("Tax", tax);
                                            db.AddInParam("KTypeID", _ktypeid);
                                            db.AddInParam("Stypeid", _Stypeid);
                                            db.AddInParam("ShareFee", 0);
                                            // OutFactoryDate is stamped with the current clock.
                                            db.AddInParam("OutFactoryDate", DateTime.Now);
                                            db.AddInParam("ItemID", 0);
                                            db.AddInParam("IsCombined", 0);
                                            // All rows share the warehouse cargo location. Each
                                            // row carries its product's base unit.
                                            db.AddInParam("CargoID", CargoID);
                                            db.AddInParam("UnitID", UnitID);


                                            // One SaleBill row is written per matched item and
                                            // keyed to the header through billNumberID. Columns
                                            // and values are matched by position.
                                            var resulttemp = db.ExecSQL(@"insert into SaleBill(
                                                                billNumberID,
                                                                ptypeid,
                                                                qty,
                                                                SalePrice,
                                                                Discount,
                                                                DiscountPrice,
                                                                costprice,
                                                                total,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                Comment,
                                                                OrderID,
                                                                IsUnit2,
                                                                InputCostPrice,
                                                                GoodsOrder,
                                                                BackQty,
                                                                GoodsCostPrice,
                                                                GoodsCostTotal,
                                                                SaleTotal,
                                                                Tax,
                                                                KTypeID,
                                                                Stypeid,
                                                                ShareFee,OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate
                                                                )
                                                                values(
                                                                @billNumberID,
                                                                @ptypeid,
                                                                @qty,
                                                                @SalePrice,
                                                                @Discount,
                                                                @DiscountPrice,
                                                                @costprice,
                                                                @total,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @Comment,
                                                                @OrderID,
                                                                @IsUnit2,
                                                                @InputCostPrice,
                                                                @GoodsOrder,
                                                                @BackQty,
                                                                @GoodsCostPrice,
                                                                @GoodsCostTotal,
                                                                @SaleTotal,
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,
                                                                @ShareFee,@OutFactoryDate,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,@MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate
                                                                )");
                                            // A failed row insert counts an error, giving status
                                            // "2" and a rollback.
                                            if (!resulttemp)
                                            {
                                                allerrorcount++;
                                            }
                                            else
                                            {
                                                alltotal += taxtotal;
                                                // Each written row is recorded through
                                                // InsertIntoSucOrders. A false result counts as an
                                                // error.
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db,
                                                   source + order.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(),
                                                   si.AppKey))
                                                {
                                                    if (allerrorcount <= 0)
                                                    {
                                                        tradecount++;
                                                    }
                                                }
                                                else
                                                {
                                                    allerrorcount++;
                                                }
                                            }
                                        }
                                    } 
                                    // Any error gives status "2" and a rollback. Missing product
                                    // codes, if any, are recorded once with the order's creation
                                    // time.
                                    if (allerrorcount > 0)
                                    {
                                        result = "2";
                                        isallright = true;
                                        if (notfoundproducts.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey,"商品编码为：" + notfoundproducts + "的商品在管家婆软件里不存在",order.CreateTime.ToString());

                                    }
                                }
                                #endregion
                            }

                            // The header and all rows are kept or discarded together. There is no
                            // total update step in this branch.
                            if (isallright)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            tradelist = tradelist + order.OrderID + ",";
                        }
                        else
                        {
                            tradelist = tradelist + order.OrderID + ",";
                        } 
                    }
                    catch (Exception ex)
                    {
                        // The exception message is logged and the status set to "5". Rollback runs
                        // only if this order opened a transaction.
                        var logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog(LogType.ERROR);
                        result = "5";
                        if (intran)
                            db.RollbackTransaction();
                    }

                    // Every order not routed to the "rede" path contributes exactly one status
                    // element.
                    strxml.AppendFormat(tradebackxml, order.OrderID, result);
                }
            }
            // The collected status elements are wrapped in the Orders envelope and returned.
            return string.Format(key, strxml.ToString());
            #endregion
        }

        /// <summary>
        /// 得到当前的仓位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        private string GetCurrentCargoID(IDataBase db, string ktypeid)  //当前商品仓位
        {
            // Looks up a cargo location belonging to the given warehouse.
            db.AddInParam("ktypeid", ktypeid);
            // Only the first returned CargoID is used.
            var dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                // "1" is returned when the warehouse has no cargo location, so every detail row
                // still gets a CargoID.
                return "1";
            }
            else
            {
                return dt.Rows[0]["CargoID"].ToString();
            }
        }

    }
}
