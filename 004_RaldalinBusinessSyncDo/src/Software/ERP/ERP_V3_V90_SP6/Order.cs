/*
 * Imports web-shop data into accounting bill tables. Member top-ups go into BillIndex plus
 * gatheringBill, returns into BillIndex plus saleBackBill, and sales orders into either OrderIndex
 * plus OrderBill or BillIndex plus SaleBill, chosen by the shop's softordertype setting. Each
 * import loop handles its records one at a time: it looks up a generated bill code to skip records
 * already written, opens a transaction, inserts one header row, reads back its billNumberId,
 * inserts detail rows keyed on that id, then commits or rolls back the record as a unit. Customer,
 * employee and warehouse ids come from codes on the record and fall back to the ShopInfo defaults,
 * while private helpers look up units, accounts and cargo ids. Top-ups and returns report handled
 * ids as a comma-separated string, and sales orders report an XML document with one status per
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_V90_SP6
{
    /// <summary>
    /// Holds no fields, so every call works only on the IDataBase passed in, or on the one
    /// DatabaseContext.GetSoftDB supplies when the caller passes null. Query parameters are added
    /// to that shared object just before each statement that uses them. Each method therefore
    /// re-adds parameters such as billcode and BillType before every lookup, rather than counting
    /// on values bound for an earlier statement.
    /// </summary>
    public class Order : Raldalin.Business.SyncDo.Software.ERP.Base.BaseOrder
    {
        /// <summary>
        /// Writes each top-up as one BillIndex header and one gatheringBill line, both carrying
        /// BMoney, inside its own transaction. A record whose bill code already exists is only
        /// reported. A new one is written only when its UserCode matches a customer. The result
        /// lists the UIDs that were committed or had already been written, and records that failed
        /// or were skipped are left out of it.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db is replaced by the default software database, so every later statement in
            // this call, transactions included, runs on that connection object.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            
            int addsuccess = 0;

            // Collects UIDs, each followed by a comma, for example "345,346,". The trailing
            // separator is handled by StringHelper.LostStr just before the return.
            string record = "";
            // The same bill type value is used for the duplicate lookup, the header insert and the
            // billNumberId read-back. If these drift apart, a bill written by this method would
            // not be found again, and the same top-up could be inserted twice on a later run.
            string BillType = "4";

            foreach (var itemOrder in li)
            {
                // Becomes true only once BeginTransaction has run for this record. The catch block
                // can then roll back an open transaction without calling RollbackTransaction when
                // none was started, for example when the duplicate lookup itself throws.
                bool inTransaction = false;
                try
                {
                    // Counts failures in the detail stage of this one record: a missing default
                    // account or a failed gatheringBill insert. Any count above zero turns into a
                    // rollback of the header row as well.
                    int integralexchangecount = 0;
                    // The bill code joins UserID, SerialNumber and UID behind a fixed prefix, so
                    // UserID 12, SerialNumber 7 and UID 345 give the prefix followed by
                    // "12-7_345". The same expression is rebuilt for the header insert and the
                    // read-back. All three copies must stay identical, or duplicates are not
                    // detected and the new header is not found.
                    db.AddInParam("billcode", "366ec_UC_"+itemOrder.UserID + "-"+itemOrder.SerialNumber+"_"+itemOrder.UID);
                    db.AddInParam("BillType", BillType);
                    // A returned row means this top-up was written on an earlier run. It then
                    // takes the else branch, which reports the UID without opening a transaction.
                    DataTable billTable = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // A null table and an empty one are treated alike, as "not yet imported".
                    if (billTable == null || billTable.Rows.Count == 0)
                    {
                        #region 插入订单数据
                        // Set by a failed header insert or a failed billNumberId read-back. It is
                        // checked together with ishasMemberCode when the record is finished.
                        bool rollback = false;

                        //插入单头表
                        db.BeginTransaction();
                        // Marked right after opening, so an exception thrown by any later lookup
                        // or insert leads the catch block to roll back.
                        inTransaction = true;

                        #region 获取相关资料【①单头表数据】
                        // Stays empty unless a customer is found. In that case ishasMemberCode is
                        // false and nothing is inserted, so the empty value is never written.
                        string btypeid = "";
                        bool ishasMemberCode = false;
                        // Top-ups are written only for members whose UserCode maps to an existing
                        // customer (btype). Unmatched members get no bill, the empty transaction
                        // is rolled back and the UID is not reported.
                        if (ValidationHelper.IsNullOrEmpty(itemOrder.UserCode.ToString()))
                        {
                            ishasMemberCode = false;
                        }
                        else
                        {
                            // The customer lookup runs on db after BeginTransaction, so it takes
                            // part in the same transaction as the inserts that follow.
                            BtypeInfo currentbtype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, itemOrder.UserCode.ToString());
                            if (currentbtype == null)
                            {
                                ishasMemberCode = false;
                            }
                            else
                            {
                                ishasMemberCode = true;
                                btypeid = currentbtype.BtypeID;
                            }
                        }
                        #endregion

                        // Without a matched member nothing is inserted, and the transaction is
                        // rolled back below.
                        if (ishasMemberCode)
                        {
                            #region 单头表数据
                            //期间
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            // Department, store, employee and warehouse ids come straight from the
                            // shop settings. Unlike the order and return imports, a top-up never
                            // overrides them per record.
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;
                            string etypeid = si.EtypeID;
                            string ktypeid = si.KtypeID;

                            // Long descriptions are cut to their first 150 characters, so a
                            // 200-character Description keeps characters 0 to 149. The same text
                            // goes into both Explain and Comment. A null Description throws here,
                            // and the outer catch logs the error and rolls back.
                            string Explain = itemOrder.Description.Length > 150 ? itemOrder.Description.Substring(0, 150) : itemOrder.Description;

                            db.AddInParam("BillCode", "366ec_UC_"
                                + itemOrder.UserID + "-"
                                + itemOrder.SerialNumber + "_"
                                + itemOrder.UID);
                            // Only the calendar date of Createtime is stored, formatted as
                            // yyyy-MM-dd. The time of day is dropped.
                            db.AddInParam("BillDate", itemOrder.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", BillType);
                            db.AddInParam("Explain", Explain);
                            //单头大字段
                            db.AddInParam("Comment", Explain);
                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            db.AddInParam("Checke", "00001");
                                
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", "");
                            db.AddInParam("PackWay", "");//快递方式
                            //下载参数配置,默认0
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);//用于标记在售出单自动产生的发货单														  
                            db.AddInParam("waybillcode", "");
                            // Both totalmoney and NTotalMoney carry the top-up amount BMoney.
                            // totalqty and totalinmoney are zero because the bill has no item
                            // lines.
                            db.AddInParam("totalmoney", itemOrder.BMoney);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("totalqty", 0);
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);
                            // Stamped with the local clock of the process at import time, not with
                            // the record's Createtime.
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", "");
                            db.AddInParam("OtherInOutType", "-1");
                            db.AddInParam("CID", 1);
                            db.AddInParam("rate", 1);
                            db.AddInParam("NTotalMoney", itemOrder.BMoney);
                            // The DealBTypeID column is fed from @BtypeId, so it receives the same
                            // matched customer as btypeid. The alertday and atypeid columns take
                            // values written directly in the SQL text instead of parameters.
                            string sqlInsert = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],
                                                          STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,
                                                          Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,rate,NTotalMoney,DealBTypeID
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
                                                          @DtypeId,
                                                          @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit
                                                          ,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@rate,@NTotalMoney,@BtypeId
                                                        )";
                            // ExecSQL reports success as a bool. On false the detail stage is
                            // skipped, and the rollback flag discards the transaction at the end.
                            bool insertOrder1Result = db.ExecSQL(sqlInsert);
                            if (!insertOrder1Result)
                            {
                                rollback = true;
                            }
                            else
                            {
                                #endregion

                                #region 单身表数据

                                string currentbillnumberid = "";
                                //因为储值余额是BillIndex，不是PosBillIndex
                                
                                    db.AddInParam("billcode", "366ec_UC_"
                                + itemOrder.UserID + "-"
                                + itemOrder.SerialNumber + "_"
                                + itemOrder.UID);
                                    db.AddInParam("BillType", BillType);
                                    // Reads back the header just inserted. The existence check
                                    // found no row with this code and type before the insert, and
                                    // TOP 1 with a descending sort picks the highest billNumberId
                                    // if several exist.
                                    DataTable dtBillNumberID = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    // A failed read-back sets the rollback flag but does not stop
                                    // the detail insert, which then runs with an empty id. The
                                    // whole transaction is discarded anyway when the flag is
                                    // checked.
                                    if (dtBillNumberID == null || dtBillNumberID.Rows.Count == 0)
                                    {
                                        rollback = true;
                                    }
                                    else
                                    {
                                        currentbillnumberid = dtBillNumberID.Rows[0]["billNumberId"].ToString();
                                    }
                              
                                string atypeid = "";
                                // The gathering line needs a default account. Without one the
                                // record counts as failed, and the header written above is rolled
                                // back.
                                DataTable atypeTable = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                if (atypeTable == null || atypeTable.Rows.Count == 0)
                                {
                                    integralexchangecount++;
                                }
                                else
                                {
                                    // The account id comes from the nid column of the first row
                                    // returned by GetDefaultAtype.
                                    atypeid = atypeTable.Rows[0]["nid"].ToString();
                                    db.AddInParam("BillNumberId", currentbillnumberid);

                                    db.AddInParam("Comment", Explain);
                                    db.AddInParam("AtypeId", atypeid);
                                    db.AddInParam("total", itemOrder.BMoney);
                                    db.AddInParam("TeamNo", "");
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("Stypeid", stypeid);
                                    db.AddInParam("ntotal", itemOrder.BMoney);
                                    db.AddInParam("vipcardid", -1);
                                    // One gathering line per top-up. total and ntotal both repeat
                                    // BMoney, so the line amount equals the header totalmoney.
                                    bool insertOrder2Result = db.ExecSQL(@"insert into gatheringBill(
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
                                    if (!insertOrder2Result)
                                    {
                                        integralexchangecount++;
                                    }
                                    else
                                    {
                                        // Counts a success only if no earlier failure was recorded
                                        // for this record.
                                        if (integralexchangecount <= 0)
                                        {
                                            addsuccess++;
                                        }
                                    }

                                }

                                // Any detail failure turns into a full rollback, so a top-up is
                                // never left as a header without its gathering line.
                                if (integralexchangecount > 0)
                                {
                                    rollback = true;
                                }
                                #endregion
                            }
                        }
                        // The no-member case also opened a transaction, with nothing written.
                        // Rolling it back closes it, and the UID stays out of the result.
                        if (rollback || !ishasMemberCode)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            // The UID is reported only when the top-up was committed.
                            record += itemOrder.UID.ToString() + ",";
                        }
                        #endregion
                    }
                    else
                    {//销售流水号已经同步过
                        // Already imported on an earlier run, so it is reported as handled again.
                        // No new rows are written.
                        record += itemOrder.UID.ToString() + ",";
                    }

                }
                catch (Exception e)
                {
                    // On an exception the message is logged and any open transaction rolled
                    // back. The UID is not added to record, so the caller can retry that record.
                    if (inTransaction)
                    {
                        db.RollbackTransaction();
                    }
                    // Only the exception message is written to the error log. The failed record is
                    // left out of the returned list.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(e.Message);
                    logger.WriteLog(LogType.Error);
                }
            }
            
            // The trailing comma from the last UID is handled here. With no UID collected at all,
            // record is still the empty string when LostStr is called.
            record = StringHelper.LostStr(record, ",");
            return record;
        }
       
       
       
        /// <summary>
        /// Writes each return as one BillIndex header and one saleBackBill line per item, all in
        /// one transaction per return. The bill code is built from OrderID and RID. The return is
        /// rolled back if any item has no matching product or any line or success record fails, so
        /// returns are all-or-nothing. The result lists the RIDs that were committed or had already
        /// been written.
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> orderList, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            
            int addsuccess = 0;

            string record = "";
            // One bill type value drives the duplicate lookup, the header insert, the billNumberId
            // read-back and the GetAtypeid account lookup. Changing it in one place only would
            // break the match between these steps.
            string BillType = "45";

            foreach (var itemOrder in orderList)
            {
                bool inTransaction = false;
                try
                {
                    // Counts item-level failures for this return: missing products, failed line
                    // inserts and failed success-log writes. Any count above zero rolls back the
                    // whole return.
                    int integralexchangecount = 0;
                    #region 【1】判断是否同步过
                    // The bill code is the fixed prefix followed by OrderID, an underscore and
                    // RID, so OrderID 1001 and RID 3 end in "1001_3". It is rebuilt for the
                    // insert, the read-back and the success log, and all copies must match.
                    db.AddInParam("billcode", "366ecTH_" + itemOrder.OrderID + "_" + itemOrder.RID);
                    db.AddInParam("BillType", BillType);
                    DataTable billTable = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    #endregion
                    if (billTable == null || billTable.Rows.Count == 0)
                    {
                        #region 插入订单数据
                        bool rollback = false;

                        //插入单头表
                        db.BeginTransaction();
                        inTransaction = true;

                        #region 获取相关资料【①单头表数据】
                        //期间
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;

                        // Customer resolution uses MemberCode: an empty code or an unknown code
                        // falls back to si.BtypeID. Unlike top-ups, a return without a matched
                        // member is still written, under the shop's default customer.
                        string btypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(itemOrder.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo currentbtype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, itemOrder.MemberCode.ToString());
                            if (currentbtype == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = currentbtype.BtypeID;
                            }
                        }

                        //销售订单EtypeID经手人
                        string etypeid = "";
                        // Employee resolution follows the same pattern: a matched employee code
                        // wins, otherwise the shop's EtypeID is used.
                        if (ValidationHelper.IsNullOrEmpty(itemOrder.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo currentetype = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, itemOrder.Employee.ToString());
                            if (currentetype == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = currentetype.EtypeID;
                            }
                        }

                        //查找仓库默认管理员
                        string ktypeid = "";


                        // A matched warehouse replaces both ktypeid and stypeid. The store is
                        // taken from the warehouse, and the shop's StypeID is used only when no
                        // warehouse matches.
                        if (ValidationHelper.IsNullOrEmpty(itemOrder.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo currentktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, itemOrder.KUserCode.ToString());
                            if (currentktype == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = currentktype.KtypeID;
                                stypeid = currentktype.StypeID;
                            }
                        }
                        // Must run after the warehouse step because it reads the possibly
                        // overridden stypeid. If moved earlier, it would look up the account for
                        // the shop's default store instead. The empty string comes back when
                        // BillAtype has no row for this store and bill type.
                        string atypeid = GetAtypeid(db, stypeid, BillType);
                        // Uses the resolved warehouse. When that warehouse has no CargoType row,
                        // the helper returns "1".
                        string CargoID = GetCurrentCargoID(db, ktypeid);
                        #endregion
                        
                        #region 单头表数据
                        db.AddInParam("BillCode", "366ecTH_" + itemOrder.OrderID + "_" + itemOrder.RID);
                        db.AddInParam("BillDate", itemOrder.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", BillType);

                        #region 单头表获取相关数据
                        // BuyerMemo is cut to 150 characters for Explain. A null BuyerMemo throws
                        // at Length, and the outer catch then logs and rolls back.
                        string Comment = itemOrder.BuyerMemo;
                        if (Comment.Length > 150)
                            Comment = Comment.Substring(0, 150);
                        //备注
                        db.AddInParam("Explain", Comment);
                       
                        // Starts with a fixed prefix. Each shop flag set to "1" appends a labelled
                        // segment ending in a space. With only payname and orderno set, the result
                        // is the prefix, the payment label and PayName, a space, the order label
                        // and OrderID, and a space. Flags with any other value add nothing.
                        string Express = "366ec:";
                        #region 运费
                        //设置
                        if (si.payname == "1")
                        {
                            Express += "付款方式：" + itemOrder.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            Express += "订单号：" + itemOrder.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            Express += "收货人：" + itemOrder.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            Express += "手机：" + itemOrder.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            Express += "电话：" + itemOrder.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            Express += "收货地址：" + itemOrder.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            Express += "配送方式：" + itemOrder.DlyName + itemOrder.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            Express += "物流配送费：" + itemOrder.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            Express += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            Express += "经手人：" + itemOrder.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            Express += "运单号：" + itemOrder.TravelNo + " ";
                        }


                        if (ValidationHelper.IsNullOrEmpty(Express))
                        {
                            Express = "网店销售订货单:给【" + itemOrder.AddName
                            + "】,【电话：" + itemOrder.AddMobile + " " + itemOrder.AddTel + "】,配送方式："
                            + itemOrder.DlyName + ",物流配送费：" + itemOrder.DlyFee;
                        }
                       
                    
                        // The combined header comment is passed through SubOrderCommentLength with
                        // a limit of 250. The resulting string is bound as Comment here and reused
                        // for every item line.
                        Express = SubOrderCommentLength(Express, 250);
                        #endregion
                        #endregion

                        db.AddInParam("Comment", Express);
                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", "00001");
                        
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        // The TEL column receives the delivery method name, and waybillcode
                        // receives TravelNo.
                        db.AddInParam("TEL", itemOrder.DlyName);
                        db.AddInParam("PackWay", "");//快递方式
                        //下载参数配置,默认0
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);//用于标记在售出单自动产生的发货单														  
                        db.AddInParam("waybillcode", itemOrder.TravelNo);
                        db.AddInParam("totalinmoney", 0);
                        // totalmoney starts as FinalFee. If every line succeeds, it is replaced by
                        // the sum of the tax-inclusive line totals before commit.
                        db.AddInParam("totalmoney", itemOrder.FinalFee);
                        db.AddInParam("totalqty", itemOrder.ItemsQty);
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
                        // DealBTypeID repeats the resolved customer. ATypeID1 carries the account
                        // from GetAtypeid, which may be the empty string.
                        db.AddInParam("DealBTypeID", btypeid);
                        db.AddInParam("Ntotalmoney", itemOrder.FinalFee);
                        db.AddInParam("ATypeID1", atypeid);
                        db.AddInParam("Rate", "1");

                        // Unlike the top-up header, this statement binds PackWay and Rate. The
                        // alertday and atypeid columns get values written directly in the SQL
                        // text.
                        string sqlstr = @"
INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate],
                           [Billcode], [billtype], [totalmoney],
                           [totalinmoney], [totalqty], [period], [Checke],
                           [RedWord], [comment], [explain], [Tax], [OrderId],
                           [waybillcode], [TEL], [DtypeId], STypeID, ifcheck,
                           ptypeid, ktypeid2, vipCZMoney, ktypeid3, checkTime,
                           IfAudit, Assessor, Audit_explain, OtherInOutType,
                           alertday, atypeid, draft, CID, DealBTypeID,
                           Ntotalmoney, ATypeID1,Rate,packway )
VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype,
          @totalmoney, @totalinmoney, @totalqty, @period, @Checke, @RedWord,
          @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId,
          @STypeID, @ifcheck, @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3,
          @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType, 3,
          '', @draft, @CID, @DealBTypeID, @Ntotalmoney, @ATypeID1,@Rate,@PackWay )
";
                        bool insertOrder1Result = db.ExecSQL(sqlstr);

                        if (!insertOrder1Result)
                        {
                            rollback = true;
                        }
                        else
                        {
                            #endregion

                            #region 单身表数据

                            string currentbillnumberid = "";

                            db.AddInParam("billcode", "366ecTH_" + itemOrder.OrderID + "_" + itemOrder.RID);
                            db.AddInParam("BillType", BillType);
                            // The highest billNumberId for this code and type is taken as the
                            // header just inserted. Every saleBackBill row below is keyed on it.
                            DataTable dtBillNumberID = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dtBillNumberID == null || dtBillNumberID.Rows.Count == 0)
                            {
                                rollback = true;
                            }
                            else
                            {
                                currentbillnumberid = dtBillNumberID.Rows[0]["billNumberId"].ToString();
                            }
                            // A return without items is rolled back entirely. Its RID is not
                            // reported in record.
                            if (itemOrder.OrderItems == null || itemOrder.OrderItems.Count == 0)
                            {
                                rollback = true;
                            }

                            else
                            {
                                // Sums pretotal, the tax-inclusive total, of each line that was
                                // inserted. The sum later becomes the header totalmoney.
                                decimal allsaletatal = 0;//必须加，不然有促销的金额匹配不上

                                foreach (var itemproductinfo in itemOrder.OrderItems)
                                {
                                    string PtypeID = "";

                                    //针对没有绑定商品的订单项,我们认为这是非法订单，不需要传递给管家婆
                                    ProductInfo currentproduct = ECSyncFactory.GetProduct().GetProductInfo(db, itemproductinfo.Goods.ProductNo);
                                    if (currentproduct == null)
                                    {
                                        integralexchangecount++;
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(itemOrder.OrderID + "", itemproductinfo.Goods.GoodsID.ToString(), itemproductinfo.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + itemproductinfo.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", itemOrder.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {

                                        PtypeID = currentproduct.ProductID.ToString();
                                        // The default unit fills UnitID. The sale unit table, if
                                        // any, decides MUnitID, MQty and MUnitRate.
                                        string PtypeUnitID = GetCurrentPtypeUnitID(db, PtypeID);
                                        DataTable ptypemunitidtable = GetCurrentPtypeMUnitID(db, PtypeID);
                                        // Defaults used until the unit branch below replaces them.
                                        // Both branches assign all three values.
                                        string munitid = "0";
                                        string mqty = "1";
                                        string munitrate = "1";
                                        //处理下单位及换算率
                                        if (ptypemunitidtable == null || ptypemunitidtable.Rows.Count == 0)
                                        {
                                            munitid = PtypeUnitID;
                                            mqty = itemproductinfo.Qty.ToString();
                                            munitrate = "1";
                                        }
                                        else
                                        {
                                            munitid = ptypemunitidtable.Rows[0]["unitsid"].ToString();
                                            // The return quantity is converted from the base unit
                                            // into the sale unit, rounded to two decimals. For
                                            // example, 12 at rate 6 gives "2.00". A zero rate
                                            // throws, and the outer catch logs the error and rolls back.
                                            mqty = (itemproductinfo.Qty / decimal.Parse(ptypemunitidtable.Rows[0]["rate"].ToString())).ToString("0.00");
                                            // The rate is kept as the text read from the table,
                                            // and CurMSalePrice parses it again below.
                                            munitrate = ptypemunitidtable.Rows[0]["rate"].ToString();
                                        }

                                        #region  处理SaleBill单身
                                        db.AddInParam("MUnitID", munitid);
                                        db.AddInParam("MQty", mqty);
                                        db.AddInParam("MUnitRate", munitrate);
                                        db.AddInParam("billNumberID", currentbillnumberid);
                                        db.AddInParam("ptypeid", PtypeID);
                                        //数量
                                        db.AddInParam("qty", itemproductinfo.Qty);

                                        db.AddInParam("Discount", 1);

                                        decimal pretax = 0;
                                        decimal pretotal = 0;
                                        // The tax rate is a percentage held as text. A blank, "0"
                                        // or "0.00" on the item falls back to the shop's
                                        // importordertax, and to "0" when that is also blank or
                                        // "0". Item "" with shop "13" gives "13", and item "6"
                                        // keeps "6" whatever the shop says.
                                        string currenttax = itemproductinfo.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(currenttax) || currenttax == "0" || currenttax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                currenttax = "0";
                                            }
                                            else
                                            {
                                                currenttax = si.importordertax;
                                            }
                                        }
                                        // A zero rate makes the tax-inclusive price and total
                                        // equal to the plain ones, and both tax amounts zero.
                                        if (ValidationHelper.IsNullOrEmpty(currenttax) || currenttax == "0" || currenttax == "0.00")
                                        {
                                            //如果没有税率，在以下运算
                                            pretax = itemproductinfo.Price;
                                            pretotal = itemproductinfo.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);

                                        }
                                        else
                                        {
                                            // Price 100 at rate "13" gives 100 + 100 × 13 / 100 =
                                            // 113. Total 200 gives 226 and TaxMoney 26. Here both
                                            // values are always computed from the rate, while the
                                            // sales-order paths prefer a supplied PriceTax or
                                            // TotalTax. A rate that is not numeric makes
                                            // decimal.Parse throw, and the outer catch rolls back.
                                            pretax = itemproductinfo.Price + itemproductinfo.Price * decimal.Parse(currenttax) / 100;
                                            pretotal = itemproductinfo.Total + itemproductinfo.Total * decimal.Parse(currenttax) / 100;
                                            db.AddInParam("TaxMoney", itemproductinfo.Total * decimal.Parse(currenttax) / 100);
                                            db.AddInParam("NTaxMoney", itemproductinfo.Total * decimal.Parse(currenttax) / 100);
                                        }
                                        //原币合计
                                        db.AddInParam("total", itemproductinfo.Total);
                                        //商城店铺里的管家婆适用
                                        db.AddInParam("DiscountPrice", itemproductinfo.Price);
                                        db.AddInParam("SalePrice", itemproductinfo.Price);
                                        db.AddInParam("NSalePrice", itemproductinfo.Price);
                                        db.AddInParam("NSaleTotal", itemproductinfo.Total);
                                        db.AddInParam("NDiscountPrice", itemproductinfo.Price);
                                        db.AddInParam("NTotal", itemproductinfo.Total);

                                        db.AddInParam("NTaxPrice", pretax);
                                        db.AddInParam("NTaxTotal", pretotal);
                                        db.AddInParam("MSalePrice", itemproductinfo.Price);
                                        db.AddInParam("MDiscountPrice", itemproductinfo.Price);
                                        db.AddInParam("MTaxPrice", pretax);


                                        // Sale-unit prices are the base price times the unit rate.
                                        // Rate "6" with price 10 and pretax 11.3 gives 60 and
                                        // 67.8. If the rate text cannot be parsed, the inner catch
                                        // sets both to 0 and the line is still inserted.
                                        decimal curmsaleprice = 0;
                                        decimal curmtaxprice = 0;
                                        try
                                        {
                                            curmsaleprice = decimal.Parse(munitrate) * itemproductinfo.Price;
                                            curmtaxprice = decimal.Parse(munitrate) * pretax;
                                        }
                                        catch
                                        {
                                            curmsaleprice = 0;
                                            curmtaxprice = 0;
                                        }
                                        db.AddInParam("CurMSalePrice", curmsaleprice);
                                        db.AddInParam("CurMDiscountPrice", curmsaleprice);
                                        db.AddInParam("CurMTaxPrice", curmtaxprice);
                                        db.AddInParam("TaxPrice", pretax);
                                        db.AddInParam("TaxTotal", pretotal);
                                        //备注
                                        db.AddInParam("Comment", SubOrderCommentLength(Express, 250));
                                        //商品成本价
                                        db.AddInParam("costprice", 0);
                                        //是否辅助单位
                                        db.AddInParam("IsUnit2", 0);
                                        //录入成本价格
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        //原币合计
                                        db.AddInParam("SaleTotal", itemproductinfo.Total);
                                        db.AddInParam("Tax", currenttax);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        // OutFactoryDate is the import time, not a value from the
                                        // return.
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);
                                        db.AddInParam("CargoID", CargoID);
                                        db.AddInParam("UnitID", PtypeUnitID);
                                        bool insertOrder2Result = db.ExecSQL(@"insert into saleBackBill(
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
                                        #endregion

                                        // A failed line insert counts as a failure. Its amount is
                                        // not added to the running total.
                                        if (!insertOrder2Result)
                                        {
                                            integralexchangecount++;
                                        }
                                        else
                                        {
                                            // Only lines that inserted add to the total. Any
                                            // failure rolls the return back, so a committed return
                                            // includes every line.
                                            allsaletatal += pretotal;
                                            // The success log gets db, the bill code, the goods
                                            // and product ids, the shop AppKey and RID. A false
                                            // result counts as a failure, so the whole return is
                                            // rolled back.
                                            bool sendlogResult = new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "366ecTH_" + itemOrder.OrderID + "_" + itemOrder.RID, itemproductinfo.Goods.GoodsID.ToString(), itemproductinfo.Goods.ProductID.ToString(), si.AppKey, itemOrder.RID);
                                            if (!sendlogResult)
                                            {
                                                integralexchangecount++;
                                            }
                                            else
                                            {
                                                // Counts a success only while no failure has been
                                                // recorded for this return.
                                                if (!(integralexchangecount > 0))
                                                {
                                                    addsuccess++;
                                                }

                                            }

                                        }
                                    }
                                }
                                // The header total is rewritten only when every line succeeded.
                                // Line totals of 226 and 113 make totalmoney 339, replacing
                                // FinalFee.
                                if (integralexchangecount > 0)
                                {
                                    rollback = true;
                                }
                                else
                                {
                                    db.AddInParam("_alltotal", allsaletatal);
                                    db.AddInParam("billNumberId", currentbillnumberid);
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal where billNumberId=@billNumberId");
                                }
                            }

                            #endregion
                        }
                        if (rollback)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            // Commit happens only when no rollback flag was set anywhere in the
                            // header or detail stages.
                            db.CommitTransaction();
                            // The RID is reported only after a commit.
                            record += itemOrder.RID + ",";
                        }
                        #endregion
                    }
                    else
                    {
                        // A return written on an earlier run is reported again, with no new rows.
                        record += itemOrder.RID + ",";
                    }

                }
                catch (Exception e)
                {
                    // Rolls back only if this return opened a transaction. The error is then
                    // logged, and the RID stays out of the result.
                    if (inTransaction)
                    {
                        db.RollbackTransaction();
                    }
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(e.Message);
                    logger.WriteLog(LogType.Error);
                }
            }

            // Strips the trailing comma in the same way as the top-up import.
            record = StringHelper.LostStr(record, ",");
           
            return record;
        }

        /// <summary>
        /// Imports sales orders and returns an XML document with one Order element per handled
        /// order, holding OrderId and Status. When softordertype is "1", each order becomes one
        /// OrderIndex header with OrderBill lines. Any other value passes the whole list to
        /// InsertOrderChuKuDan_ERP1, which writes BillIndex and SaleBill instead. Orders whose
        /// OrderType is "rede" go to InsertOrderZengSongDan_ERP on either path.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> orderList, ShopInfo si, string source)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // The string comparison is false for null as well as for any other value, so only an
            // exact "1" selects the OrderIndex path.
            if (si.softordertype == "1")
            {
                string record = "";
                int addsuccess = 0;
                // Format templates: {0} of the outer document receives every Order element joined
                // together. OrderID 88 with status "1" gives one element containing OrderId 88 and
                // Status 1.
                string resultxml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string orderxml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder orderxmlplus = new StringBuilder();
                //********发货单要根据管家婆软件里的参数设置进行区分
                string BillType = ECSyncFactory.GetConfig().GetVchType(si);

                // The list is replaced by whatever InterruptOrders returns, and only that list is
                // imported.
                orderList = InterruptOrders(orderList);

                foreach (var item in orderList)
                {
                    // Gift and points-exchange orders are written by InsertOrderZengSongDan_ERP.
                    // Its returned text is appended to the XML as is, with no status, try block or
                    // transaction added here.
                    if (item.OrderType.ToString() == "rede")//处理赠品订单，处理积分兑换礼品订单
                    {
                        orderxmlplus.Append(InsertOrderZengSongDan_ERP(db, item, si, source));
                    }
                    else
                    {
                        // Starts at "1", and branches below overwrite it. Later assignments win:
                        // if the read-back fails (status "5") and the item list is also empty, the
                        // order ends with "6". A line failure gives "2", and any exception gives
                        // "5".
                        string returnstatus = "1";
                        bool inTransaction = false;
                        try
                        {
                            int integralexchangecount = 0;
                            #region 【1】判断是否同步过
                            // The bill code is source followed directly by OrderID, with no
                            // separator, so source "S" and OrderID 5001 give "S5001". The same
                            // code is looked up in OrderIndex, not in BillIndex.
                            db.AddInParam("billcode", source + item.OrderID);
                            db.AddInParam("BillType", BillType);
                            DataTable billTable = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            #endregion
                            if (billTable == null || billTable.Rows.Count == 0)
                            {

                                #region 插入订单数据
                                bool rollback = false;

                                //插入单头表
                                db.BeginTransaction();
                                inTransaction = true;

                                #region 获取相关资料【①单头表数据】
                                //期间
                                string period = ECSyncFactory.GetConfig().GetPeriod(db);
                                string dtypeid = si.DtypeID;
                                string stypeid = si.StypeID;

                                // Customer falls back to si.BtypeID when MemberCode is empty or
                                // unknown, so every order gets a customer.
                                string btypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(item.MemberCode.ToString()))
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    BtypeInfo currentbtype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, item.MemberCode.ToString());
                                    if (currentbtype == null)
                                    {
                                        btypeid = si.BtypeID;
                                    }
                                    else
                                    {
                                        btypeid = currentbtype.BtypeID;
                                    }
                                }

                                // Employee falls back to si.EtypeID when the code is empty or
                                // unknown.
                                string etypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(item.Employee.ToString()))
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    EmployeeInfo currentetype = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, item.Employee.ToString());
                                    if (currentetype == null)
                                    {
                                        etypeid = si.EtypeID;
                                    }
                                    else
                                    {
                                        etypeid = currentetype.EtypeID;
                                    }
                                }

                                //查找仓库默认管理员
                                string ktypeid = "";


                                // A matched warehouse also supplies the store id, which replaces
                                // si.StypeID for the header and every line.
                                if (ValidationHelper.IsNullOrEmpty(item.KUserCode.ToString()))
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    KtypeInfo currentktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, item.KUserCode.ToString());
                                    if (currentktype == null)
                                    {
                                        ktypeid = si.KtypeID;
                                    }
                                    else
                                    {
                                        ktypeid = currentktype.KtypeID;
                                        stypeid = currentktype.StypeID;
                                    }
                                }
                                // Looked up after the warehouse is resolved. It falls back to "1"
                                // when the warehouse has no CargoType row.
                                string CargoID = GetCurrentCargoID(db, ktypeid);
                                #endregion

                                #region 单头表数据
                                #region 单头表获取相关数据

                                db.AddInParam("BillCode", source + item.OrderID);
                                db.AddInParam("BillDate", item.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", BillType);
                                // BuyerMemo is limited to 150 characters for Explain. A null memo
                                // throws here, and the order is reported with status "5".
                                string Comment = item.BuyerMemo;
                                if (Comment.Length > 150)
                                    Comment = Comment.Substring(0, 150);
                                db.AddInParam("Explain", Comment);
                                // Built from the shop's display flags in the same way as the
                                // return import. Each enabled flag appends a labelled value
                                // followed by a space.
                                string Express = "366ec:";
                                #region 运费
                                //设置
                                if (si.payname == "1")
                                {
                                    Express += "付款方式：" + item.PayName + " ";
                                }
                                if (si.orderno == "1")
                                {
                                    Express += "订单号：" + item.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    Express += "收货人：" + item.AddName + " ";
                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    Express += "手机：" + item.AddMobile + " ";
                                }
                                if (si.shouhuorentel == "1")
                                {
                                    Express += "电话：" + item.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    Express += "收货地址：" + item.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    Express += "配送方式：" + item.DlyName + item.DeliveryTime + " ";
                                }
                                if (si.wuliufee == "1")
                                {
                                    Express += "物流配送费：" + item.DlyFee + " ";
                                }
                                if (si.whichshop == "1")
                                {
                                    Express += "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    Express += "经手人：" + item.Employee + " ";
                                }
                                if (si.yundanhao == "1")
                                {
                                    Express += "运单号：" + item.TravelNo + " ";
                                }


                                if (ValidationHelper.IsNullOrEmpty(Express))
                                {
                                    Express = "网店销售订货单:给【" + item.AddName
                                    + "】,【电话：" + item.AddMobile + " " + item.AddTel + "】,配送方式："
                                    + item.DlyName + ",物流配送费：" + item.DlyFee;
                                }
                                // The marker test reads the full, untruncated BuyerMemo. The tag
                                // is appended before the 250-character limit is applied, so a long
                                // comment may lose it.
                                if (item.BuyerMemo.Contains("积分换购"))
                                {
                                    Express += "【积分换购】";
                                }


                                Express = SubOrderCommentLength(Express, 250);

                                #endregion
                                #endregion

                                //单头大字段
                                db.AddInParam("Comment", Express);
                                db.AddInParam("BtypeId", btypeid);
                                db.AddInParam("EtypeId", etypeid);
                                db.AddInParam("Ktypeid", ktypeid);
                                db.AddInParam("STypeID", stypeid);
                                // In this header, Checked is "0" and the Checke column receives
                                // the resolved employee id. The BillIndex paths use a fixed
                                // literal for Checke instead.
                                db.AddInParam("Checked", "0");
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", dtypeid);
                                // ReachDate is the import day, formatted as yyyy-MM-dd.
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("TEL", item.DlyName);
                                db.AddInParam("Checke", etypeid);
                                db.AddInParam("PackWay", "");
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("BillStatus", 0);
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", item.TravelNo);

                                // TotalMoney and Ntotalmoney start as FinalFee. If every line
                                // succeeds, TotalMoney is replaced by the summed line totals
                                // before commit.
                                db.AddInParam("TotalMoney", item.FinalFee);
                                db.AddInParam("TotalQty", item.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);
                                db.AddInParam("CID", 1);
                                db.AddInParam("DealBTypeID", btypeid);
                                db.AddInParam("Ntotalmoney", item.FinalFee);
                                string sqlstr = @"INSERT INTO [OrderIndex] 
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
                                // A false result skips every detail line and leads to a rollback
                                // with status "5".
                                bool insertOrder1Result = db.ExecSQL(sqlstr);


                                if (!insertOrder1Result)
                                {
                                    returnstatus = "5";//"5表示单头写入失败";
                                    rollback = true;
                                }
                                else
                                {
                                    #endregion

                                    #region 单身表数据

                                    string currentbillnumberid = "";

                                    db.AddInParam("billcode", source + item.OrderID);
                                    db.AddInParam("BillType", BillType);
                                    // The newest header with this code and type supplies the
                                    // billNumberId shared by every OrderBill row.
                                    DataTable dtBillNumberID = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (dtBillNumberID == null || dtBillNumberID.Rows.Count == 0)
                                    {
                                        returnstatus = "5";//"5表示单头写入失败";
                                        rollback = true;
                                    }
                                    else
                                    {
                                        currentbillnumberid = dtBillNumberID.Rows[0]["billNumberId"].ToString();
                                    }
                                    // An order without items is rolled back even though its header
                                    // was just inserted, so no empty header is committed.
                                    if (item.OrderItems == null || item.OrderItems.Count == 0)
                                    {
                                        returnstatus = "6";//"6表示订单商品为零件跳过";
                                        rollback = true;
                                    }
                                    else
                                    {
                                        decimal allsaletatal = 0;//必须加，不然有促销的金额匹配不上
                                        // Collects the unknown product codes, separated by commas,
                                        // for one not-success entry. Codes A1 then B2 give
                                        // "A1,B2".
                                        string error = "";
                                        foreach (var itemproductinfo in item.OrderItems)
                                        {
                                            string PtypeID = "";

                                            //针对没有绑定商品的订单项,我们认为这是非法订单，不需要传递给管家婆
                                            ProductInfo currentproduct = ECSyncFactory.GetProduct().GetProductInfo(db, itemproductinfo.Goods.ProductNo);
                                            // A missing product adds a failure, and the loop goes
                                            // on so that every unknown code is collected before
                                            // the rollback.
                                            if (currentproduct == null)
                                            {
                                                integralexchangecount++;
                                                error += error.Trim().Length == 0 ? itemproductinfo.Goods.ProductNo : "," + itemproductinfo.Goods.ProductNo;
                                            }
                                            else
                                            {
                                                PtypeID = currentproduct.ProductID.ToString();
                                                string PtypeUnitID = GetCurrentPtypeUnitID(db, PtypeID);
                                                DataTable ptypemunitidtable = GetCurrentPtypeMUnitID(db, PtypeID);
                                                string munitid = "0";
                                                string mqty = "1";
                                                string munitrate = "1";
                                                //处理下单位及换算率
                                                if (ptypemunitidtable == null || ptypemunitidtable.Rows.Count == 0)
                                                {
                                                    munitid = PtypeUnitID;
                                                    mqty = itemproductinfo.Qty.ToString();
                                                    munitrate = "1";
                                                }
                                                else
                                                {
                                                    munitid = ptypemunitidtable.Rows[0]["unitsid"].ToString();
                                                    // The quantity is converted from the base unit into
                                                    // the sale unit and rounded to two places. Quantity
                                                    // 10 at rate 4 gives "2.50". A zero rate throws
                                                    // DivideByZeroException, and the order is reported
                                                    // with status "5".
                                                    mqty = (itemproductinfo.Qty / decimal.Parse(ptypemunitidtable.Rows[0]["rate"].ToString())).ToString("0.00");
                                                    munitrate = ptypemunitidtable.Rows[0]["rate"].ToString();
                                                }

                                                #region  处理SaleBill单身
                                                db.AddInParam("MUnitID", munitid);
                                                db.AddInParam("MQty", mqty);
                                                db.AddInParam("MUnitRate", munitrate);
                                                db.AddInParam("billNumberID", currentbillnumberid);
                                                db.AddInParam("ptypeid", PtypeID);
                                                //数量
                                                db.AddInParam("qty", itemproductinfo.Qty);
                                                //单价
                                                db.AddInParam("price", itemproductinfo.Price);
                                                db.AddInParam("ReachQty", 0);
                                                // An empty ItemMemo becomes an empty comment. Memos
                                                // over 100 characters keep only their first 100.
                                                if (ValidationHelper.IsNullOrEmpty(itemproductinfo.ItemMemo))
                                                {
                                                    db.AddInParam("Comment", "");
                                                }
                                                else
                                                {
                                                    if (itemproductinfo.ItemMemo.Length > 100)
                                                    {
                                                        db.AddInParam("Comment", itemproductinfo.ItemMemo.Substring(0, 100));
                                                    }
                                                    else
                                                    {
                                                        db.AddInParam("Comment", itemproductinfo.ItemMemo);
                                                    }
                                                }

                                                db.AddInParam("Checked", 0);

                                                db.AddInParam("TeamNO1", "");

                                                db.AddInParam("PassQty", 0);
                                                db.AddInParam("IsUnit2", 0);

                                                db.AddInParam("Discount", 1);

                                                decimal pretax = 0;
                                                decimal pretotal = 0;
                                                string currenttax = itemproductinfo.Tax;
                                                // Rate resolution: the item's Tax first, then the
                                                // shop's importordertax, and "0" when both are blank
                                                // or zero.
                                                if (ValidationHelper.IsNullOrEmpty(currenttax) || currenttax == "0" || currenttax == "0.00")
                                                {
                                                    if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                    {
                                                        currenttax = "0";
                                                    }
                                                    else
                                                    {
                                                        currenttax = si.importordertax;
                                                    }
                                                }
                                                if (ValidationHelper.IsNullOrEmpty(currenttax) || currenttax == "0" || currenttax == "0.00")
                                                {
                                                    //如果没有税率，在以下运算
                                                    pretax = itemproductinfo.Price;
                                                    pretotal = itemproductinfo.Total;
                                                    db.AddInParam("TaxMoney", 0);
                                                    db.AddInParam("NTaxMoney", 0);
                                                }
                                                else
                                                {
                                                    //如果有税率，优先使用已有的税率；
                                                    if (ValidationHelper.IsNullOrEmpty(itemproductinfo.PriceTax) || itemproductinfo.PriceTax == 0)
                                                    {
                                                        pretax = itemproductinfo.Price + itemproductinfo.Price * decimal.Parse(currenttax) / 100;
                                                    }
                                                    else
                                                    {
                                                        pretax = itemproductinfo.PriceTax;
                                                    }
                                                    // TotalTax follows the same rule. A supplied 530 is
                                                    // kept, while an empty value with Total 500 at rate
                                                    // "6" gives 530 by computation.
                                                    if (ValidationHelper.IsNullOrEmpty(itemproductinfo.TotalTax) || itemproductinfo.TotalTax == 0)
                                                    {
                                                        pretotal = itemproductinfo.Total + itemproductinfo.Total * decimal.Parse(currenttax) / 100;
                                                    }
                                                    else
                                                    {
                                                        pretotal = itemproductinfo.TotalTax;
                                                    }
                                                    // TaxMoney is always Total × rate / 100, even when
                                                    // TotalTax was supplied. Total 500 at rate "6" gives
                                                    // 30 in either case.
                                                    db.AddInParam("TaxMoney", itemproductinfo.Total * decimal.Parse(currenttax) / 100);
                                                    db.AddInParam("NTaxMoney", itemproductinfo.Total * decimal.Parse(currenttax) / 100);
                                                }


                                                db.AddInParam("total", itemproductinfo.Total);
                                                //商城店铺里的管家婆适用
                                                db.AddInParam("DiscountPrice", itemproductinfo.Price);
                                                db.AddInParam("SalePrice", itemproductinfo.Price);
                                                db.AddInParam("NSalePrice", itemproductinfo.Price);
                                                db.AddInParam("NSaleTotal", itemproductinfo.Total);
                                                db.AddInParam("NDiscountPrice", itemproductinfo.Price);
                                                db.AddInParam("NTotal", itemproductinfo.Total);

                                                db.AddInParam("NTaxPrice", pretax);
                                                db.AddInParam("NTaxTotal", pretotal);
                                                db.AddInParam("MSalePrice", itemproductinfo.Price);
                                                db.AddInParam("MDiscountPrice", itemproductinfo.Price);
                                                db.AddInParam("MTaxPrice", pretax);


                                                decimal curmsaleprice = 0;
                                                decimal curmtaxprice = 0;

                                                try
                                                {
                                                    // Sale-unit prices scale the base prices by the unit
                                                    // rate. If the rate text cannot be parsed, both fall
                                                    // back to 0.
                                                    curmsaleprice = decimal.Parse(munitrate) * itemproductinfo.Price;
                                                    curmtaxprice = decimal.Parse(munitrate) * pretax;
                                                }
                                                catch
                                                {
                                                    curmsaleprice = 0;
                                                    curmtaxprice = 0;
                                                }
                                                db.AddInParam("CurMSalePrice", curmsaleprice);
                                                db.AddInParam("CurMDiscountPrice", curmsaleprice);
                                                db.AddInParam("CurMTaxPrice", curmtaxprice);

                                                db.AddInParam("TaxPrice", pretax);
                                                db.AddInParam("TaxTotal", pretotal);
                                                //原币合计
                                                db.AddInParam("SaleTotal", itemproductinfo.Total);
                                                db.AddInParam("Tax", currenttax);

                                                db.AddInParam("KTypeID", ktypeid);
                                                db.AddInParam("Stypeid", stypeid);
                                                // The source and request bill ids are set to zero,
                                                // so each line is written without a reference to
                                                // another bill.
                                                db.AddInParam("FromBillNumberID", 0);
                                                db.AddInParam("FromBillID", 0);
                                                db.AddInParam("ReachTotal", 0);
                                                db.AddInParam("ReachTaxTotal", 0);
                                                db.AddInParam("RequestBillNumberID", 0);
                                                db.AddInParam("RequestBillID", 0);
                                                db.AddInParam("ItemID", 0);
                                                db.AddInParam("IsCombined", 0);
                                                db.AddInParam("CargoID", CargoID);
                                                db.AddInParam("UnitID", PtypeUnitID);
                                                // One OrderBill row per matched product, carrying
                                                // quantity, unit conversion, tax and cargo values,
                                                // all keyed on the header's billNumberId.
                                                bool insertOrder2Result = db.ExecSQL(@"insert into OrderBill(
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
                                                #endregion

                                                if (!insertOrder2Result)
                                                {
                                                    integralexchangecount++;
                                                }
                                                else
                                                {
                                                    // Each inserted line adds its tax-inclusive total
                                                    // and writes a success record under the order's bill
                                                    // code. A false result from that write fails the
                                                    // whole order.
                                                    allsaletatal += pretotal;
                                                    bool sendlogResult = new RaldalinTableLogic().InsertIntoSucOrders(db, source + item.OrderID, itemproductinfo.Goods.GoodsID.ToString(), itemproductinfo.Goods.ProductID.ToString(), si.AppKey);
                                                    if (!sendlogResult)
                                                    {
                                                        integralexchangecount++;
                                                    }
                                                    else
                                                    {
                                                        if (!(integralexchangecount > 0))
                                                        {
                                                            addsuccess++;
                                                        }

                                                    }

                                                }
                                            }
                                        }
                                        // Any line failure rolls back the whole order with status
                                        // "2". The not-success entry is written only when unknown
                                        // products were found, and it names all of them together
                                        // with CreateTime in its default string form.
                                        if (integralexchangecount > 0)
                                        {
                                            returnstatus = "2";
                                            rollback = true;
                                            if (error.Trim().Length > 0)
                                                new RaldalinTableLogic().InsertIntoNotSucOrders(item.OrderID, "", "", si.AppKey, "商品编码为：" + error + "的商品在管家婆软件里不存在", item.CreateTime.ToString());
                                        }
                                        else
                                        {
                                            // On full success the header TotalMoney becomes the
                                            // sum of the line totals, so lines of 53 and 530 give
                                            // 583 in place of FinalFee.
                                            db.AddInParam("_alltotal", allsaletatal);
                                            db.AddInParam("billNumberId", currentbillnumberid);
                                            db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                        }
                                    }
                                    #endregion
                                }

                                // Commit or rollback always closes the transaction this order
                                // opened, before the next order starts its own.
                                if (rollback)
                                {
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    db.CommitTransaction();
                                }
                                #endregion

                                // OrderID is appended after both commit and rollback.
                                record += item.OrderID + ",";
                            }
                            else
                            {
                                record += item.OrderID + ",";
                            }

                        }
                        catch (Exception e)
                        {
                            // Logs the exception message first, then closes any open transaction.
                            // The order still gets an XML element, with status "5".
                            ILog logger = LogHelper.GetLogger();
                            logger.Content.AppendNewLine(e.Message);
                            logger.WriteLog(LogType.Error);
                            // An exception anywhere in the order reports status 5. The transaction
                            // opened for this order is rolled back in this block.
                            if (inTransaction)
                            {
                                db.RollbackTransaction();
                            }
                            returnstatus = "5";//"5表示异常未知原因，需要附近异常日志进行分类统计"
                        }
                        // Every order that is not "rede" adds exactly one element, including
                        // orders that failed or threw.
                        orderxmlplus.AppendFormat(orderxml, item.OrderID, returnstatus);
                    }
                }
                return string.Format(resultxml, orderxmlplus.ToString());

            }
            else
            {
                // Any softordertype other than "1" writes outbound sale bills directly, using the
                // same source prefix and order list.
                return InsertOrderChuKuDan_ERP1(db, orderList, si, source);
            }
        }

        /// <summary>
        /// Returns the UnitsId of the product's default unit, taken from the first row flagged
        /// IsDefaultUnit = 1. Returns "0" when no such row exists, and that value is then written
        /// as UnitID and possibly as MUnitID.
        /// </summary>
        private string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            db.AddInParam("IsDefaultUnit", 1);
            DataTable ptypeunits = db.GetDataTable("select UnitsId from PType_Units_Ext where ptypeid=@ptypeid and IsDefaultUnit=@IsDefaultUnit");
            if (ptypeunits == null || ptypeunits.Rows.Count == 0)
            {
                return "0";
            }
            else
            {
                return ptypeunits.Rows[0]["UnitsId"].ToString();
            }
        }

        /// <summary>
        /// Returns the unit rows whose id equals the product's SaleUnitId, with UnitsId, Rate and
        /// saleunitid. Returns null when there are none. Callers read the columns as unitsid and
        /// rate, and a DataRow name lookup falls back to a case-insensitive match, so these resolve
        /// to UnitsId and Rate.
        /// </summary>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {

            db.AddInParam("ptypeid", ptypeid);
            DataTable ptypeunits = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
            if (ptypeunits == null || ptypeunits.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return ptypeunits;
            }
        }

        /// <summary>
        /// Returns the UnitsId of the unit matching the product's baseUnitId, found by joining
        /// PType_Units_Ext with ptype. Returns "0" when no row matches.
        /// </summary>
        private string GetCurrentPtypeUnitInfo(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);

            DataTable ptypeunits = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (ptypeunits == null || ptypeunits.Rows.Count == 0)
            {
                return "0";
            }
            else
            {
                return ptypeunits.Rows[0]["UnitsId"].ToString();
            }
        }

        /// <summary>
        /// Returns the AtypeId of a BillAtype row for the given bill type and store, or the empty
        /// string when none exists. The query has no ORDER BY, so when several rows match, the
        /// database decides which one is first.
        /// </summary>
        public string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {

            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            DataTable ptypeunits = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (ptypeunits == null || ptypeunits.Rows.Count == 0)
            {
                return "";
            }
            else
            {
                return ptypeunits.Rows[0]["AtypeId"].ToString();
            }
        }

        //直接生成销售出库单（BillIndex + SaleBill）
        protected string InsertOrderChuKuDan_ERP1(IDataBase db, List<OrderInfo> orderList, ShopInfo si, string source)
        {
            // Writes each non-"rede" order directly as a BillIndex header with SaleBill lines, one
            // transaction per order, and reports one status per order in the same XML shape as
            // ImportOrder. Unlike the OrderIndex path, the header totalmoney is FinalFee plus the
            // discount and coupon amounts, which are also stored as preferencemoney. A missing
            // product, failed line insert or failed success log rolls back the order with status
            // "2".
            int addsuccess = 0;
            string record = "";
            string resultxml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string orderxml = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder orderxmlplus = new StringBuilder();
            // The same GetVchType bill type is used for the BillIndex duplicate check and the
            // header insert.
            string BillType = ECSyncFactory.GetConfig().GetVchType(si);

            // Works on the list returned by InterruptOrders, as ImportOrder does.
            orderList = InterruptOrders(orderList);

            foreach (var order in orderList)
            {
                // A "rede" order's text is appended as is, and continue skips the status element,
                // so such orders add nothing else to the XML.
                if (order.OrderType.ToString() == "rede")
                {
                    orderxmlplus.Append(InsertOrderZengSongDan_ERP(db, order, si, source));
                    continue;
                }

                string returnstatus = "1";
                bool inTransaction = false;
                try
                {
                    // Counts missing products, failed line inserts and failed success-log writes
                    // for this order. Any count above zero ends with status "2" and a rollback.
                    int failcount = 0;
                    // Computed once and reused for the lookup, the header, the read-back and the
                    // success log, so all of them agree on source followed by OrderID.
                    string billcode = source + order.OrderID;

                    db.AddInParam("billcode", billcode);
                    db.AddInParam("BillType", BillType);
                    DataTable existTable = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // An order already in BillIndex under this code and type keeps status "1" and
                    // gets no transaction.
                    if (existTable != null && existTable.Rows.Count > 0)
                    {
                        record += order.OrderID + ",";
                    }
                    else
                    {
                        bool rollback = false;
                        db.BeginTransaction();
                        inTransaction = true;

                        #region 单头相关资料
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;

                        // Defaults are assigned first and replaced only on a successful match.
                        // This gives the same result as the if/else chains in the other imports.
                        string btypeid = si.BtypeID;
                        if (!ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                        {
                            BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                            if (btype != null)
                                btypeid = btype.BtypeID;
                        }

                        string etypeid = si.EtypeID;
                        if (!ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                        {
                            EmployeeInfo etype = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                            if (etype != null)
                                etypeid = etype.EtypeID;
                        }

                        // A matched warehouse replaces both the warehouse and the store. The
                        // account and cargo lookups below depend on these values, so they must run
                        // after this step.
                        string ktypeid = si.KtypeID;
                        if (!ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                        {
                            KtypeInfo ktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                            if (ktype != null)
                            {
                                ktypeid = ktype.KtypeID;
                                stypeid = ktype.StypeID;
                            }
                        }
                        string atypeid = GetAtypeid(db, stypeid, BillType);
                        string CargoID = GetCurrentCargoID(db, ktypeid);
                        #endregion

                        #region 单头表数据
                        db.AddInParam("BillCode", billcode);
                        db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", BillType);

                        // BuyerMemo is limited to 150 characters for Explain. A null memo throws,
                        // and the order reports status "5".
                        string buyerMemo = order.BuyerMemo;
                        if (buyerMemo.Length > 150)
                            buyerMemo = buyerMemo.Substring(0, 150);
                        db.AddInParam("Explain", buyerMemo);

                        // The comment is built from the shop flags in the same way as ImportOrder,
                        // including the marker tag, and then limited to 250 through
                        // SubOrderCommentLength.
                        string Express = "366ec:";
                        if (si.payname == "1")
                            Express += "付款方式：" + order.PayName + " ";
                        if (si.orderno == "1")
                            Express += "订单号：" + order.OrderID + " ";
                        if (si.shouhuoren == "1")
                            Express += "收货人：" + order.AddName + " ";
                        if (si.shouhuorenmobile == "1")
                            Express += "手机：" + order.AddMobile + " ";
                        if (si.shouhuorentel == "1")
                            Express += "电话：" + order.AddTel + " ";
                        if (si.shouhuorenaddress == "1")
                            Express += "收货地址：" + order.AddAddr + " ";
                        if (si.peisong == "1")
                            Express += "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                        if (si.wuliufee == "1")
                            Express += "物流配送费：" + order.DlyFee + " ";
                        if (si.whichshop == "1")
                            Express += "来源店铺：" + si.ShopName + " ";
                        if (si.jingshouren == "1")
                            Express += "经手人：" + order.Employee + " ";
                        if (si.yundanhao == "1")
                            Express += "运单号：" + order.TravelNo + " ";
                        if (ValidationHelper.IsNullOrEmpty(Express))
                        {
                            Express = "网店销售订货单:给【" + order.AddName
                            + "】,【电话：" + order.AddMobile + " " + order.AddTel + "】,配送方式："
                            + order.DlyName + ",物流配送费：" + order.DlyFee;
                        }
                        if (order.BuyerMemo.Contains("积分换购"))
                            Express += "【积分换购】";
                        Express = SubOrderCommentLength(Express, 250);

                        // The discount is PmtFee plus CouponFaceValue, and the header total adds
                        // it back to FinalFee. FinalFee 90, PmtFee 5 and coupon 5 give preference
                        // 10 and totalmoney 100.
                        decimal preference = order.PmtFee + order.CouponFaceValue;
                        decimal billtotal = order.FinalFee + preference;

                        db.AddInParam("Comment", Express);
                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        db.AddInParam("TEL", order.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", order.TravelNo);
                        // totalmoney and Ntotalmoney hold the amount before discounts.
                        // preferencemoney and NPreferenceMoney hold the discount, so total minus
                        // discount equals FinalFee.
                        db.AddInParam("totalmoney", billtotal);
                        db.AddInParam("totalinmoney", 0);
                        db.AddInParam("preferencemoney", preference);
                        db.AddInParam("NPreferenceMoney", preference);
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
                        db.AddInParam("DealBTypeID", btypeid);
                        db.AddInParam("Ntotalmoney", billtotal);
                        db.AddInParam("atypeid", atypeid);
                        // The atypeid column gets an empty literal, while ATypeID1 receives the
                        // account from GetAtypeid through @atypeid. Rate and alertday are literals
                        // in the SQL text.
                        string headSql = @"INSERT INTO [BillIndex] 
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
                        #endregion

                        // A failed header insert skips all lines and reports status "5".
                        if (!db.ExecSQL(headSql))
                        {
                            returnstatus = "5";
                            rollback = true;
                        }
                        else
                        {
                            #region 单身表数据
                            string billnumberid = "";
                            db.AddInParam("billcode", billcode);
                            // Unlike the other read-backs, this one filters on bill code only and
                            // takes the highest billNumberId carrying that code.
                            DataTable numberTable = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                            if (numberTable == null || numberTable.Rows.Count == 0)
                            {
                                returnstatus = "5";
                                rollback = true;
                            }
                            else
                            {
                                billnumberid = numberTable.Rows[0]["billNumberId"].ToString();
                            }

                            // Set after the read-back check, so an empty item list reports "6"
                            // even when the read-back has already set "5".
                            if (order.OrderItems == null || order.OrderItems.Count == 0)
                            {
                                rollback = true;
                                returnstatus = "6";
                            }
                            else
                            {
                                decimal alltotal = 0;
                                string missingCodes = "";
                                // Filled per line from GetOrderitemsComment. Each SaleBill row
                                // gets its own item comment instead of the header comment.
                                string itemComment = "";
                                foreach (var orderItem in order.OrderItems)
                                {
                                    // An unknown product is recorded and skipped. continue keeps
                                    // the rest of the loop from running for that item.
                                    ProductInfo product = ECSyncFactory.GetProduct().GetProductInfo(db, orderItem.Goods.ProductNo);
                                    if (product == null)
                                    {
                                        failcount++;
                                        missingCodes += missingCodes.Trim().Length == 0 ? orderItem.Goods.ProductNo : "," + orderItem.Goods.ProductNo;
                                        continue;
                                    }

                                    string ptypeId = product.ProductID.ToString();
                                    string unitId = GetCurrentPtypeUnitID(db, ptypeId);
                                    DataTable saleUnitTable = GetCurrentPtypeMUnitID(db, ptypeId);
                                    string munitid;
                                    string mqty;
                                    string munitrate;
                                    if (saleUnitTable == null || saleUnitTable.Rows.Count == 0)
                                    {
                                        munitid = unitId;
                                        mqty = orderItem.Qty.ToString();
                                        munitrate = "1";
                                    }
                                    else
                                    {
                                        munitid = saleUnitTable.Rows[0]["unitsid"].ToString();
                                        // Converts from the base unit into the sale unit with two
                                        // decimals: 10 at rate 4 gives "2.50". A zero rate throws,
                                        // and the order reports "5".
                                        mqty = (orderItem.Qty / decimal.Parse(saleUnitTable.Rows[0]["rate"].ToString())).ToString("0.00");
                                        munitrate = saleUnitTable.Rows[0]["rate"].ToString();
                                    }

                                    db.AddInParam("MUnitID", munitid);
                                    db.AddInParam("MQty", mqty);
                                    db.AddInParam("MUnitRate", munitrate);
                                    db.AddInParam("billNumberID", billnumberid);
                                    db.AddInParam("ptypeid", ptypeId);
                                    db.AddInParam("qty", orderItem.Qty);
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("costprice", 0);
                                    db.AddInParam("goodsno", 0);

                                    //税率：明细优先，其次店铺设置
                                    decimal pretax;
                                    decimal pretotal;
                                    string taxRate = orderItem.Tax;
                                    if (ValidationHelper.IsNullOrEmpty(taxRate) || taxRate == "0" || taxRate == "0.00")
                                    {
                                        // The shop rate replaces a blank or zero item rate. When
                                        // the shop rate is also blank or "0", the result is "0".
                                        taxRate = (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax)) ? "0" : si.importordertax;
                                    }
                                    if (ValidationHelper.IsNullOrEmpty(taxRate) || taxRate == "0" || taxRate == "0.00")
                                    {
                                        pretax = orderItem.Price;
                                        pretotal = orderItem.Total;
                                        db.AddInParam("TaxMoney", 0);
                                        db.AddInParam("NTaxMoney", 0);
                                    }
                                    else
                                    {
                                        // Parsed once for all the tax figures of the line. Text
                                        // that is not numeric throws FormatException, which the
                                        // outer catch turns into status "5".
                                        decimal rate = decimal.Parse(taxRate);
                                        // A supplied non-zero PriceTax or TotalTax is kept.
                                        // Otherwise the value is computed, so Price 20 at rate 13
                                        // gives 22.6.
                                        if (ValidationHelper.IsNullOrEmpty(orderItem.PriceTax) || orderItem.PriceTax == 0)
                                            pretax = orderItem.Price + orderItem.Price * rate / 100;
                                        else
                                            pretax = orderItem.PriceTax;
                                        if (ValidationHelper.IsNullOrEmpty(orderItem.TotalTax) || orderItem.TotalTax == 0)
                                            pretotal = orderItem.Total + orderItem.Total * rate / 100;
                                        else
                                            pretotal = orderItem.TotalTax;
                                        // TaxMoney is Total × rate / 100 whatever TotalTax holds,
                                        // so Total 40 at rate 13 gives 5.2.
                                        db.AddInParam("TaxMoney", orderItem.Total * rate / 100);
                                        db.AddInParam("NTaxMoney", orderItem.Total * rate / 100);
                                    }

                                    db.AddInParam("total", orderItem.Total);
                                    db.AddInParam("DiscountPrice", orderItem.Price);
                                    db.AddInParam("SalePrice", orderItem.Price);
                                    db.AddInParam("NSalePrice", orderItem.Price);
                                    db.AddInParam("NSaleTotal", orderItem.Total);
                                    db.AddInParam("NDiscountPrice", orderItem.Price);
                                    db.AddInParam("NTotal", orderItem.Total);
                                    db.AddInParam("NTaxPrice", pretax);
                                    db.AddInParam("NTaxTotal", pretotal);
                                    db.AddInParam("MSalePrice", orderItem.Price);
                                    db.AddInParam("MDiscountPrice", orderItem.Price);
                                    db.AddInParam("MTaxPrice", pretax);

                                    // Unit-rate scaling as in the other paths. A rate that cannot
                                    // be parsed sets both values to 0 instead of failing the line.
                                    decimal curmsaleprice;
                                    decimal curmtaxprice;
                                    try
                                    {
                                        curmsaleprice = decimal.Parse(munitrate) * orderItem.Price;
                                        curmtaxprice = decimal.Parse(munitrate) * pretax;
                                    }
                                    catch
                                    {
                                        curmsaleprice = 0;
                                        curmtaxprice = 0;
                                    }
                                    db.AddInParam("CurMSalePrice", curmsaleprice);
                                    db.AddInParam("CurMDiscountPrice", curmsaleprice);
                                    db.AddInParam("CurMTaxPrice", curmtaxprice);
                                    db.AddInParam("TaxPrice", pretax);
                                    db.AddInParam("TaxTotal", pretotal);

                                    itemComment = GetOrderitemsComment(orderItem);
                                    db.AddInParam("Comment", itemComment);
                                    db.AddInParam("OrderID", -1);
                                    db.AddInParam("IsUnit2", 0);
                                    db.AddInParam("InputCostPrice", 0);
                                    db.AddInParam("GoodsOrder", -1);
                                    db.AddInParam("BackQty", 0);
                                    db.AddInParam("GoodsCostPrice", -1);
                                    db.AddInParam("GoodsCostTotal", 0);
                                    db.AddInParam("SaleTotal", orderItem.Total);
                                    db.AddInParam("Tax", taxRate);
                                    db.AddInParam("KTypeID", ktypeid);
                                    db.AddInParam("Stypeid", stypeid);
                                    db.AddInParam("ShareFee", 0);
                                    db.AddInParam("OutFactoryDate", DateTime.Now);
                                    db.AddInParam("ItemID", 0);
                                    db.AddInParam("IsCombined", 0);
                                    db.AddInParam("CargoID", CargoID);
                                    db.AddInParam("UnitID", unitId);
                                    // One SaleBill row per matched product, keyed on the header's
                                    // billNumberId and carrying the resolved warehouse, store,
                                    // cargo and unit conversion.
                                    bool detailResult = db.ExecSQL(@"insert into SaleBill(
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
                                    // A failed insert counts as a failure and skips both the
                                    // running total and the success record for that line.
                                    if (!detailResult)
                                    {
                                        failcount++;
                                        continue;
                                    }

                                    alltotal += pretotal;
                                    // Writes a success record under the shared bill code. A false
                                    // result fails the order, while a true one counts a success
                                    // only if nothing failed earlier.
                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db, billcode, orderItem.Goods.GoodsID.ToString(), orderItem.Goods.ProductID.ToString(), si.AppKey))
                                    {
                                        if (!(failcount > 0))
                                            addsuccess++;
                                    }
                                    else
                                    {
                                        failcount++;
                                    }
                                }

                                // Any failure discards the whole order. The not-success entry is
                                // written only when unknown product codes were collected, and it
                                // names all of them together.
                                if (failcount > 0)
                                {
                                    returnstatus = "2";
                                    rollback = true;
                                    if (missingCodes.Trim().Length > 0)
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + missingCodes + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                }
                            }
                            #endregion
                        }

                        // Exactly one of these calls closes the transaction opened for this order.
                        if (rollback)
                            db.RollbackTransaction();
                        else
                            db.CommitTransaction();

                        // OrderID is appended whether the order was committed or rolled back. The
                        // XML status is what tells the two apart.
                        record += order.OrderID + ",";
                    }
                }
                catch (Exception e)
                {
                    // Logs only the exception message, then rolls back if a transaction is open,
                    // and reports status "5".
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(e.Message);
                    logger.WriteLog(LogType.Error);
                    // Any exception reports status 5. The message is logged, and the open
                    // transaction is rolled back here.
                    if (inTransaction)
                    {
                        db.RollbackTransaction();
                    }
                    returnstatus = "5";
                }
                // Every order that reaches the try block, failed or not, adds exactly one Order
                // element.
                orderxmlplus.AppendFormat(orderxml, order.OrderID, returnstatus);
            }
            return string.Format(resultxml, orderxmlplus.ToString());
        }

        /// <summary>
        /// Parameterless constructor with an empty body. All work happens in the import methods,
        /// which get their database per call.
        /// </summary>
        public Order()
        {
        }

        /// <summary>
        /// Returns the CargoID of the first CargoType row for the warehouse, or "1" when the
        /// warehouse has none. The return and sales-order imports write this value on every detail
        /// line.
        /// </summary>
        private string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);

            DataTable cargotype = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (cargotype == null || cargotype.Rows.Count == 0)
            {
                return "1";
            }
            else
            {
                return cargotype.Rows[0]["CargoID"].ToString();
            }
        }
    }
}
