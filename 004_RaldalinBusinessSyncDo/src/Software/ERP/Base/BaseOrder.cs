/*
 * Imports online records into bill tables and reads finished bills back out. Returns, normal
 * orders, gift orders and sales-out orders share one path per record: check for a bill with the
 * generated code and type, open a transaction, resolve customer, staff, stock and store IDs with
 * the shop settings as fallback, insert a header, read back its billNumberId, insert one detail
 * row per line, then commit or roll back. Charge logs follow a shorter form of that path. Import
 * methods answer with a comma-joined list of handled IDs or with an XML status per order. Query
 * methods build paged or temp-table SQL and return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.ERP.Base
{
    /// <summary>
    /// 库存订单基础类 支持表 BillIndex SaleBill GiveBill,BillType=139 GiveBill==》赠送单 BillType=11--销售出库单
    /// 备注：对应的有枚举 GetVchType 返回 11 139
    /// </summary>
    public class BaseOrder : Raldalin.Business.SyncDo.Software.BaseOrder
    {
        /// <summary>
        /// 导入线上帐号充值日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db is replaced with the connection from DatabaseContext.GetSoftDB(). Every
            // lookup, insert and transaction call in the loop below goes through this one object,
            // so the per-record transactions run strictly one after another.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            int flag = 0;
            string logNos = "";//记录日志ID
            // This BillType value is used in three places that must agree: the duplicate check,
            // the header insert and the billNumberId read-back. If it changes in only one place,
            // the same record could be imported twice, or the new header would not be found after
            // its insert.
            string orderType = "4";
            // errNum counts detail-level failures of the current record. Any value above zero
            // turns into a rollback after the detail step.
            int errNum = 0;
            foreach (var re in li)
            {
                try
                {

                    // Resetting the counter for each record keeps a failure in one charge log from
                    // forcing a rollback of the next one.
                    errNum = 0;
                    // The bill code is the fixed prefix followed by UserID, "-", SerialNumber, "_"
                    // and UID. For UserID 12, SerialNumber 7 and UID 3 the code ends in "12-7_3".
                    // The same expression is rebuilt for the insert and for the read-back, and all
                    // copies must stay identical.
                    db.AddInParam("billcode", "366ec_UC_" + re.UserID + "-" + re.SerialNumber + "_" + re.UID);
                    db.AddInParam("BillType", orderType);
                    // A row with this code and type means the record was imported in an earlier
                    // run. It then skips the transaction entirely and is still reported as handled
                    // by the else branch further down.
                    DataTable checkTable = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (checkTable == null || checkTable.Rows.Count == 0)
                    {
                        // appExc gathers every failure from the header and detail steps. The
                        // choice between commit and rollback is made once, after both steps have
                        // run.
                        bool appExc = false;//表示应用外部异常
                        // The transaction opens before the customer lookup, so every branch after
                        // this point must end in a commit or a rollback. That includes the branch
                        // where no customer matched and nothing was written.
                        db.BeginTransaction();
                        #region 获取新单号
                        string btypeid = "";
                        bool isexsit = false;
                        // The customer is found through UserCode. An empty code skips the lookup,
                        // and isexsit stays false unless a customer record is actually returned.
                        if (ValidationHelper.IsNullOrEmpty(re.UserCode.ToString()))
                        {
                            isexsit = false;
                        }
                        else
                        {
                            // The lookup runs on the same db, inside the open transaction. A null
                            // result means no customer carries this code, and the record is then
                            // dropped without writing anything.
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, re.UserCode.ToString());
                            if (btypeinfo == null)
                            {
                                isexsit = false;
                            }
                            else
                            {
                                isexsit = true;
                                btypeid = btypeinfo.BtypeID;
                            }
                        }
                        #endregion
                        // Unmatched members are not listed in logNos, so they can be sent again.
                        if (isexsit)
                        {
                            #region 表头逻辑
                            // The period comes from the configuration and is read inside the
                            // transaction. Store, department, staff and stock IDs are taken
                            // straight from the shop settings, without the per-record overrides
                            // that the order imports apply.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;
                            string etypeid = si.EtypeID;
                            string ktypeid = si.KtypeID;
                            #endregion
                            // The header is dated with the record's Createtime in yyyy-MM-dd form,
                            // while checkTime below is the moment of import. totalmoney is the
                            // charged BMoney. totalinmoney and totalqty stay 0 because the bill
                            // carries no goods.
                            db.AddInParam("BillCode", "366ec_UC_" + re.UserID + "-" + re.SerialNumber + "_" + re.UID);
                            db.AddInParam("BillDate", re.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", orderType);
                            // Explain and Comment both keep at most the first 100 characters of
                            // Description, so a 130-character text is stored as characters 0 to
                            // 99. A null Description throws here, and the catch turns that into a
                            // logged rollback for this record only.
                            db.AddInParam("Explain", re.Description.Length > 100 ? re.Description.Substring(0, 100) : re.Description);
                            db.AddInParam("Comment", re.Description.Length > 100 ? re.Description.Substring(0, 100) : re.Description);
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
                            db.AddInParam("PackWay", "");
                            // Tax falls back to "0" when the shop's importordertax is null or
                            // empty. Any other shop value is stored unchanged.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", "");
                            db.AddInParam("totalmoney", re.BMoney);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("totalqty", 0);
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
                            // alertday and atypeid are written as literal values inside VALUES
                            // rather than bound as parameters, so changing them means editing the
                            // statement text itself.
                            string sql = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft 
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft 
                                                        )";
                            // ExecSQL reports its outcome as a bool. A false result marks the
                            // record for rollback and skips the read-back and detail steps.
                            bool result = db.ExecSQL(sql);
                            if (!result)
                            {
                                appExc = true;
                            }
                            else
                            {
                                string billNumberId = "";
                                db.AddInParam("billcode", "366ec_UC_" + re.UserID + "-" + re.SerialNumber + "_" + re.UID);
                                db.AddInParam("BillType", orderType);
                                // The insert does not hand back the new billNumberId, so it is
                                // read by code and type, newest first. Inside the same transaction
                                // this finds the header just written, because the duplicate check
                                // found no earlier one.
                                DataTable billIndexDT = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                // If no header row comes back, appExc marks the record for
                                // rollback.
                                if (billIndexDT == null || billIndexDT.Rows.Count == 0)
                                {
                                    appExc = true;
                                }
                                else
                                {
                                    billNumberId = billIndexDT.Rows[0]["billNumberId"].ToString();
                                }
                                #region 表体逻辑
                                string atype = "";
                                // The gathering bill needs an account ID, taken from the nid
                                // column of the first row returned by GetDefaultAtype. A null or
                                // empty table counts as a detail error, and the record is rolled
                                // back without a detail row.
                                DataTable atypeTable = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                if (atypeTable == null || atypeTable.Rows.Count == 0)
                                {
                                    errNum++;
                                }
                                else
                                {
                                    atype = atypeTable.Rows[0]["nid"].ToString();
                                    //首先插入一个表头，表示这个支出单或者收入单的基本情况
                                    db.AddInParam("BillNumberId", billNumberId);
                                    // VipCardID and the team numbers are fixed values, and the
                                    // store comes from the shop settings. total repeats BMoney, so
                                    // the detail amount equals the header total.
                                    db.AddInParam("VipCardID", -1);
                                    db.AddInParam("Comment", re.Description.Length > 100 ? re.Description.Substring(0, 100) : re.Description);
                                    db.AddInParam("AtypeId", atype);
                                    db.AddInParam("total", re.BMoney);
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("TeamNo", "");
                                    db.AddInParam("Stypeid", stypeid);
                                    // Exactly one gatheringBill row is written per charge record,
                                    // linked to the header through BillNumberId. A false result
                                    // counts as a detail error.
                                    bool insertGbHeadTable = db.ExecSQL(@"insert into gatheringBill(
                                                                BillNumberId,
                                                                VipCardID,
                                                                Comment,
                                                                AtypeId,
                                                                total,
                                                                TeamNO1,
                                                                Stypeid,TeamNo 
                                                                )
                                                                values(
                                                                @BillNumberId,
                                                                @VipCardID,
                                                                @Comment,
                                                                @AtypeId,
                                                                @total,
                                                                @TeamNo1,
                                                                @Stypeid,@TeamNo 
                                                                )");
                                    if (!insertGbHeadTable)
                                    {
                                        errNum++;
                                    }
                                    else
                                    {
                                        if (errNum <= 0)//如果处理成功
                                        {
                                            flag++;//表示运行成功的订单数
                                        }
                                    }
                                }
                                #endregion
                                // Any detail error also rolls back the header, so a charge log is
                                // either written as header plus gathering row or not written at
                                // all.
                                if (errNum > 0)
                                {
                                    appExc = true;
                                }
                            }
                            // Commit happens only when neither the header step nor the detail step
                            // has set appExc.
                            if (appExc) { db.RollbackTransaction(); }//没有剩余的数量处理
                            else
                            {
                                db.CommitTransaction();

                                #region 记录日志ID
                                // The UID is listed only when the bill committed. The returned
                                // list is comma-joined with the trailing comma removed, for
                                // example "3,5,9".
                                logNos += re.UID.ToString() + ",";
                                #endregion
                            }
                        }
                        else
                        {
                            // No customer matched. The empty transaction is closed here so the
                            // next record can open its own.
                            db.RollbackTransaction();
                        }
                    }
                    else//如果单据存在
                    {
                        // A bill that already exists is reported exactly like a fresh import.
                        // Repeating the same list after a partial run therefore lists every record
                        // that has a bill, not only the new ones.
                        logNos += re.UID.ToString() + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, for example from a lookup or a null field, rolls back, is
                    // logged with its message only, and leaves the UID out of the list. The loop
                    // then continues with the next record.
                    db.RollbackTransaction();
                    var logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog();
                }
            }
            #region 记录日志ID
            //去掉最后一个","号
            logNos = StringHelper.LostStr(logNos, ",");
            #endregion
            return logNos;
        }
        /// <summary>
        /// 倒入退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pCollection"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pCollection, ShopInfo si)
        {
            #region 逻辑说明
            /*
             1.判断单据是否存在
             2.表头逻辑
                a.获取新单据号
                b.插入表头
                 
             3.表体逻辑
                 *  a.循环表体，取出商品编号，根据商品编号获取管家婆系统里对应的商品ID,
                 *  b.插入表体信息
                      
              */
            #endregion
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            int flag = 0;
            string logNos = "";//记录退货单ID
            // Returns written here are found again by GetFinishTuiHuodanOrders through this same
            // BillType 45 and the return code prefix, so the two methods must stay in step.
            string orderType = "45";//退货单类型
            int errNum = 0;
            foreach (OrderInfo orderindex in pCollection)
            {
                try
                {

                    // Resetting for each return keeps line errors of one return from rolling back
                    // the next.
                    errNum = 0;
                    // The return code is the return prefix, OrderID, "_" and RID, so OrderID 5001
                    // and RID 8 give a code ending in "5001_8". The same string is rebuilt for the
                    // read-back and passed to InsertIntoSucTuiHuoOrders, and all copies must
                    // match.
                    db.AddInParam("billcode", "366ecTH_" + orderindex.OrderID + "_" + orderindex.RID);
                    db.AddInParam("BillType", orderType);
                    // An existing bill with this code and type means the return was imported
                    // earlier. It is reported as handled without opening a transaction.
                    DataTable checkTable = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (checkTable == null || checkTable.Rows.Count == 0)
                    {
                        bool appExc = false;//表示应用外部异常
                        // The transaction opens before any lookup, so the period, customer, staff
                        // and stock queries below all run inside it.
                        db.BeginTransaction();
                        #region 判断是否启用分库以及获取新单号
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        #endregion
                        #region 表头逻辑
                        // Department and store start as shop defaults. The store is replaced below
                        // whenever the stock code resolves, so a found stock always comes with its
                        // own store.
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;
                        // etypeid ends up bound to @BtypeId. It holds the customer found by
                        // MemberCode, or the shop's BtypeID when the code is empty or unknown.
                        string etypeid = "";
                        if (ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                        {
                            etypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                            if (btypeinfo == null)
                            {
                                etypeid = si.BtypeID;
                            }
                            else
                            {
                                etypeid = btypeinfo.BtypeID;
                            }
                        }
                        string stuffid = "";
                        // stuffid ends up bound to @EtypeId. It holds the employee found by the
                        // order's Employee code, or the shop's EtypeID when that code is empty or
                        // unknown.
                        if (ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                        {
                            stuffid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo employeeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                            if (employeeinfo == null)
                            {
                                stuffid = si.EtypeID;
                            }
                            else
                            {
                                stuffid = employeeinfo.EtypeID;
                            }
                        }
                        string ktypeid = "";
                        // A known KUserCode sets both the stock and the store from the stock
                        // record. An empty or unknown code keeps both the shop's stock and the
                        // shop's store, so a found stock is never paired with the default store.
                        if (ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                            if (ktypeinfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = ktypeinfo.KtypeID;
                                stypeid = ktypeinfo.StypeID;
                            }
                        }
                        db.AddInParam("BillCode", "366ecTH_" + orderindex.OrderID + "_" + orderindex.RID);
                        // BillDate is the order's CreateTime in yyyy-MM-dd form. checkTime below
                        // is the time of import.
                        db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", orderType);
                        // Explain holds the buyer memo after it passes through
                        // SubOrderCommentLength with a limit of 250.
                        db.AddInParam("Explain", SubOrderCommentLength(orderindex.BuyerMemo, 250));
                        // The comment starts with a fixed prefix. It gains one labelled segment,
                        // each ending in a space, for every shop flag equal to "1", always in this
                        // order: order number, receiver, mobile, phone, address, delivery,
                        // freight, shop, handler, waybill, payment. With only orderno and
                        // shouhuoren set, order 1001 for receiver X gives the prefix plus
                        // "订单号：1001 收货人：X ".
                        string comment = "366ec:";
                        if (si.orderno == "1")
                        {
                            comment += "订单号：" + orderindex.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment += "收货人：" + orderindex.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment += "手机：" + orderindex.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment += "电话：" + orderindex.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment += "收货地址：" + orderindex.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment += "物流配送费：" + orderindex.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment += "经手人：" + orderindex.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment += "运单号：" + orderindex.TravelNo + " ";
                        }
                        if (si.payname == "1")
                        {
                            comment += "付款方式：" + orderindex.PayName + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + orderindex.AddName + "】,【电话：" + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式："
                                          + orderindex.DlyName + ",物流配送费：" + orderindex.DlyFee;
                        }
                        // The limit of 250 is applied before the points-exchange marker is
                        // appended. A memo containing 积分换购 therefore makes the stored comment
                        // longer than the limited text by the length of that marker.
                        comment = SubOrderCommentLength(comment, 250);
                        if (orderindex.BuyerMemo.Contains("积分换购"))
                        {
                            comment = comment + "【积分换购】";
                        }
                        db.AddInParam("Comment", comment);
                        db.AddInParam("BtypeId", etypeid);
                        db.AddInParam("EtypeId", stuffid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        // TEL receives the order's DlyName, and waybillcode receives its TravelNo.
                        db.AddInParam("TEL", orderindex.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", orderindex.TravelNo);
                        // Both totals start at FinalFee. After the lines, they are overwritten
                        // with the sum of the tax-inclusive line totals, but only when every line
                        // succeeded. totalqty keeps ItemsQty.
                        db.AddInParam("totalmoney", orderindex.FinalFee);
                        db.AddInParam("totalinmoney", orderindex.FinalFee);
                        db.AddInParam("totalqty", orderindex.ItemsQty);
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
                        db.AddInParam("atypeid", "0000100001");

                        // Compared with the charge-log insert, this statement writes alertday 3,
                        // takes atypeid from its parameter and sets Rate to 1.
                        string sql = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,Rate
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,3,@atypeid,@draft,1
                                                        )";
                        #endregion
                        // A false result marks the return for rollback and skips the read-back and
                        // the lines.
                        bool result = db.ExecSQL(sql);
                        if (!result)
                        {
                            appExc = true;
                        }
                        else
                        {
                            string billNumberId = "";
                            db.AddInParam("billcode", "366ecTH_" + orderindex.OrderID + "_" + orderindex.RID);
                            db.AddInParam("BillType", orderType);
                            // The new billNumberId is read back by code and type, newest first,
                            // inside the same transaction that inserted the header.
                            DataTable billIndexDT = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (billIndexDT == null || billIndexDT.Rows.Count == 0)
                            {
                                appExc = true;
                            }
                            else
                            {
                                billNumberId = billIndexDT.Rows[0]["billNumberId"].ToString();
                            }
                            #region 表体逻辑
                            // A return without lines is rolled back, so this method never commits
                            // a header that has no details.
                            List<OrderItemInfo> oiCollection = orderindex.OrderItems;
                            if (oiCollection == null || oiCollection.Count == 0)
                            {
                                appExc = true;
                            }
                            else
                            {
                                // bTotal sums the taxtotal of every line that inserted. It is
                                // written to the header only when the loop ends without errors.
                                decimal bTotal = 0;
                                foreach (OrderItemInfo oi in oiCollection)
                                {
                                    //进库商品编号
                                    string ptypeid = "";
                                    // Each line's ProductNo is matched against the product table.
                                    // A miss records a failure note through RaldalinTableLogic
                                    // naming that product code, counts an error and skips the
                                    // line. After the loop, that error rolls back the whole
                                    // return.
                                    ProductInfo product = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                    if (product == null)
                                    {
                                        errNum++;
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, oi.Goods.GoodsID.ToString(),
                                            oi.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + oi.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单下载失败",
                                            orderindex.CreateTime.ToString("yyyy-MM-dd"));
                                        continue;
                                    }
                                    ptypeid = product.ProductID.ToString();
                                    // SalePrice and DiscountPrice both take the line price with
                                    // discount 1 and costprice 0. total is the line total before
                                    // tax.
                                    db.AddInParam("billNumberID", billNumberId);
                                    db.AddInParam("ptypeid", ptypeid);
                                    db.AddInParam("qty", oi.Qty);
                                    db.AddInParam("SalePrice", oi.Price);
                                    db.AddInParam("discount", 1);
                                    db.AddInParam("DiscountPrice", oi.Price);
                                    db.AddInParam("costprice", 0);
                                    db.AddInParam("goodsno", 0);
                                    db.AddInParam("total", oi.Total);
                                    decimal taxprice = 0;
                                    decimal taxtotal = 0;

                                    // Rate resolution: a line tax that is empty, "0" or "0.00" is
                                    // replaced by the shop's importordertax, or by "0" when that
                                    // is also empty or "0". A line tax such as "6" is kept as it
                                    // is.
                                    var tax = oi.Tax;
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
                                    // A zero rate keeps price and total as they are. Otherwise
                                    // both are grossed up: Price 100 and Total 200 at rate "13"
                                    // give TaxPrice 100 + 100 × 13 / 100 = 113 and TaxTotal 226. A
                                    // rate that decimal.Parse cannot read throws, and the catch
                                    // rolls the return back.
                                    if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                    {
                                        taxprice = oi.Price;
                                        taxtotal = oi.Total;
                                    }
                                    else
                                    {
                                        taxprice = oi.Price + oi.Price * decimal.Parse(tax) / 100;
                                        taxtotal = oi.Total + oi.Total * decimal.Parse(tax) / 100;
                                    }
                                    db.AddInParam("TaxPrice", taxprice);
                                    db.AddInParam("TaxTotal", taxtotal);
                                    // Each detail row repeats the header comment, including the
                                    // points-exchange marker when the memo contains it.
                                    db.AddInParam("Comment", comment);
                                    db.AddInParam("IsUnit2", 0);
                                    db.AddInParam("InputCostPrice", 0);
                                    db.AddInParam("GoodsOrder", -1);
                                    db.AddInParam("GoodsCostPrice", -1);
                                    db.AddInParam("GoodsCostTotal", 0);
                                    db.AddInParam("SaleTotal", oi.Total);
                                    // Tax stores the resolved rate string, so a line without its
                                    // own rate shows the shop rate here.
                                    db.AddInParam("Tax", tax);
                                    db.AddInParam("KTypeID", ktypeid);
                                    db.AddInParam("Stypeid", stypeid);
                                    db.AddInParam("OutFactoryDate", DateTime.Now);
                                    bool insertrecord = db.ExecSQL(@"insert into saleBackBill(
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
                                                                OutFactoryDate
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
                                                                @IsUnit2,
                                                                @InputCostPrice,
                                                                @GoodsOrder,
                                                                @GoodsCostPrice,
                                                                @GoodsCostTotal,
                                                                @SaleTotal,
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,
                                                                @OutFactoryDate
                                                                )");
                                    // A failed detail insert counts an error. It also skips both
                                    // the running total and the success record for that line.
                                    if (!insertrecord)
                                    {
                                        errNum++;
                                        continue;
                                    }
                                    bTotal += taxtotal;
                                    //插入下载成功的单据表体表
                                    Boolean operok = new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "366ecTH_" + orderindex.OrderID + "_" + orderindex.RID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey, orderindex.RID);
                                    if (operok)
                                    {
                                        if (errNum <= 0)//如果处理成功
                                        {
                                            flag++;//表示运行成功的订单数
                                        }
                                    }
                                    else
                                    {
                                        // A false result from the success record also counts as an
                                        // error and leads to rollback.
                                        errNum++;
                                    }
                                }
                                // Any error in any line (unknown product, failed insert or failed
                                // success record) rolls back the header and every line already
                                // written for this return.
                                if (errNum > 0)//如果商品不存在
                                {
                                    appExc = true;
                                }
                                else
                                {
                                    //表头汇总
                                    db.AddInParam("_alltotal", bTotal);
                                    db.AddInParam("billNumberId", billNumberId);
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal,totalinmoney=@_alltotal where billNumberId=@billNumberId");
                                }
                            }
                            #endregion
                        }
                        if (appExc) { db.RollbackTransaction(); }//没有剩余的数量处理
                        else
                        {
                            db.CommitTransaction();

                            #region 记录日志ID
                            // The RID is listed only when the return committed. Returns that are
                            // rolled back or throw are left out, so the caller will retry them.
                            logNos += orderindex.RID + ",";
                            #endregion
                        }
                    }
                    else//如果单据存在
                    {
                        // A return that already has its bill is listed as handled again, so it
                        // appears in the result of every run that includes it.
                        logNos += orderindex.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions roll back, are logged by message, and leave the RID out of the
                    // result. The loop goes on to the next return.
                    db.RollbackTransaction();
                    var logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog();
                }
            }
            #region 记录退货单ID
            //去掉最后一个","号
            logNos = StringHelper.LostStr(logNos, ",");
            #endregion
            return logNos;
        }
        /// <summary>
        /// 导入线上订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pCollection"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pCollection, ShopInfo si, string source)
        {
            #region 逻辑说明
            /*版本号:ERP6.0
             1.判断打开的软件是出库单网订确认单还是库存订货单
              ==>订货单通过XML返回给前端，出库单通过Excel返回给前端
             
             2.判断数据库是否已经下载过该单号的库存订货单
             3.表头逻辑
                a.获取新单据号
                b.插入表头
                 
             4.表体逻辑
                 *  a.循环表体，取出商品编号，根据商品编号获取管家婆系统里对应的商品ID,
                 *  b.插入表体信息
                 */

            #endregion
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // softordertype "1" selects the order-bill path below, which writes OrderIndex and
            // OrderBill rows and answers with XML. Any other value passes the whole list to
            // InsertOrderChuKuDan_ERP, which writes sales bills into BillIndex and SaleBill.
            if (si.softordertype == "1")
            {
                string logNos = "";//记录订单ID
                int flag = 0;
                // The reply is the XML declaration followed by an Orders element holding one Order
                // element per processed order. For example, order 1001 written and order 1002 with
                // a line error give two Order elements, with OrderId 1001 and Status 1, then
                // OrderId 1002 and Status 2.
                string result = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";//验证XML格式
                string orderstr = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";//订单验证格式
                StringBuilder orderresult = new StringBuilder();//订单验证内容
                // GetVchType(si) supplies the BillType used for the duplicate check, the header
                // insert and the billNumberId read-back in OrderIndex. All three must use the same
                // value.
                string orderType = Raldalin.Business.SyncDo.ECSyncFactory.GetConfig().GetVchType(si);//单据类型名称，例如库存订货单
                //过滤掉异常订单
                pCollection = InterruptOrders(pCollection);
                foreach (OrderInfo orderindex in pCollection)
                {
                    // Status values set below: "1" stays for a written or already present order;
                    // "5" marks a failed header insert, a missing header row or any exception; "6"
                    // marks an order without lines; "2" marks any line error.
                    string status = "1";
                    // Orders whose OrderType is "rede" are written as gift bills by
                    // InsertOrderZengSongDan_ERP, which returns a complete Order element of its
                    // own. They get no second element from this loop.
                    if (orderindex.OrderType.ToString() == "rede")//如果是积分兑换订单或赠送单
                    {
                        orderresult.Append(InsertOrderZengSongDan_ERP(db, orderindex, si, source));
                    }
                    else
                    {
                        // tranOpen tells the catch whether a transaction is still open. It is
                        // cleared just before commit or rollback, so an exception thrown by those
                        // calls, or after them, does not lead to a second rollback.
                        bool tranOpen = false;
                        try
                        {
                            int errNum = 0;
                            // The order code is source followed by OrderID, so source "S_" and
                            // order 1001 give "S_1001". The same string is rebuilt for the
                            // read-back and passed to InsertIntoSucOrders.
                            db.AddInParam("billcode", source + orderindex.OrderID);
                            db.AddInParam("BillType", orderType);
                            // This path checks OrderIndex rather than BillIndex, because these
                            // orders are stored as order bills.
                            DataTable checkTable = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            if (checkTable == null || checkTable.Rows.Count == 0)
                            {
                                bool appExc = false;//表示应用外部异常
                                db.BeginTransaction();
                                tranOpen = true;
                                #region 判断是否启用分库以及获取新单号

                                string period = Raldalin.Business.SyncDo.ECSyncFactory.GetConfig().GetPeriod(db);

                                #endregion
                                #region 表头逻辑
                                // Customer, staff and stock follow the same rules as in the return
                                // import. An empty or unknown code falls back to the shop default,
                                // and a known stock code also replaces the store with the stock's
                                // own store.
                                string dtypeid = si.DtypeID;
                                string stypeid = si.StypeID;
                                string etypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                                {
                                    etypeid = si.BtypeID;
                                }
                                else
                                {
                                    BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                                    if (btypeinfo == null)
                                    {
                                        etypeid = si.BtypeID;
                                    }
                                    else
                                    {
                                        etypeid = btypeinfo.BtypeID;
                                    }
                                }
                                string stuffid = "";
                                if (ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                                {
                                    stuffid = si.EtypeID;
                                }
                                else
                                {
                                    EmployeeInfo employeeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                                    if (employeeinfo == null)
                                    {
                                        stuffid = si.EtypeID;
                                    }
                                    else
                                    {
                                        stuffid = employeeinfo.EtypeID;
                                    }
                                }
                                string ktypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                                    if (ktypeinfo == null)
                                    {
                                        ktypeid = si.KtypeID;
                                    }
                                    else
                                    {
                                        ktypeid = ktypeinfo.KtypeID;
                                        stypeid = ktypeinfo.StypeID;
                                    }
                                }
                                db.AddInParam("BillCode", source + orderindex.OrderID);
                                db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", orderType);
                                db.AddInParam("Explain",SubOrderCommentLength(orderindex.BuyerMemo, 250));
                                // The comment is assembled with the same flags, labels and order
                                // as in the return import, so the two read alike for the same
                                // order and settings.
                                string comment = "366ec:";
                                if (si.orderno == "1")
                                {
                                    comment += "订单号：" + orderindex.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    comment += "收货人：" + orderindex.AddName + " ";
                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    comment += "手机：" + orderindex.AddMobile + " ";
                                }
                                if (si.shouhuorentel == "1")
                                {
                                    comment += "电话：" + orderindex.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    comment += "收货地址：" + orderindex.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    comment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                                }
                                if (si.wuliufee == "1")
                                {
                                    comment += "物流配送费：" + orderindex.DlyFee + " ";
                                }
                                if (si.whichshop == "1")
                                {
                                    comment += "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    comment += "经手人：" + orderindex.Employee + " ";
                                }
                                if (si.yundanhao == "1")
                                {
                                    comment += "运单号：" + orderindex.TravelNo + " ";
                                }
                                if (si.payname == "1")
                                {
                                    comment += "付款方式：" + orderindex.PayName + " ";
                                }
                                if (ValidationHelper.IsNullOrEmpty(comment))
                                {
                                    comment = "网店销售订货单:给【" + orderindex.AddName + "】,【电话：" + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式："
                                                  + orderindex.DlyName + ",物流配送费：" + orderindex.DlyFee;
                                }
                                // As in the return import, the points-exchange marker is appended
                                // after the 250 limit has been applied.
                                comment = SubOrderCommentLength(comment, 250);
                                if (orderindex.BuyerMemo.Contains("积分换购"))
                                {
                                    comment = comment + "【积分换购】";
                                }
                                db.AddInParam("Comment", comment);
                                db.AddInParam("BtypeId", etypeid);
                                db.AddInParam("EtypeId", stuffid);
                                db.AddInParam("Ktypeid", ktypeid);
                                db.AddInParam("STypeID", stypeid);
                                // Checked is "0", and Checke receives the resolved staff ID. The
                                // BillIndex imports instead store a fixed value in Checke.
                                db.AddInParam("Checked", "0");
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", dtypeid);
                                // ReachDate is the day of import, while BillDate is the day the
                                // order was created.
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("TEL", orderindex.DlyName);
                                db.AddInParam("Checke", stuffid);
                                db.AddInParam("PackWay", "");
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("BillStatus", 0);
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", orderindex.TravelNo);
                                // TotalMoney starts as FinalFee and is replaced by the sum of the
                                // line tax totals when every line succeeded. TotalQty keeps
                                // ItemsQty.
                                db.AddInParam("TotalMoney", orderindex.FinalFee);
                                db.AddInParam("TotalQty", orderindex.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);
                                string sql = @"INSERT INTO [OrderIndex] 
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
                                                          CustomerTotal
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
                                                          @CustomerTotal
                                                        )";
                                #endregion
                                // A failed header insert gives status "5" and a rollback, and no
                                // lines are attempted.
                                bool execResult = db.ExecSQL(sql);
                                if (!execResult)
                                {
                                    status = "5";//订单库存下载表头失败
                                    appExc = true;
                                }
                                else
                                {
                                    string billNumberId = "";
                                    db.AddInParam("billcode", source + orderindex.OrderID);
                                    db.AddInParam("BillType", orderType);
                                    // The new billNumberId is read back from OrderIndex by code
                                    // and type, newest first, inside the same transaction.
                                    DataTable billIndexDT = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (billIndexDT == null || billIndexDT.Rows.Count == 0)
                                    {
                                        status = "5";
                                        appExc = true;
                                    }
                                    else
                                    {
                                        billNumberId = billIndexDT.Rows[0]["billNumberId"].ToString();
                                    }
                                    #region 表体逻辑
                                    // An order without lines gets status "6" and is rolled back.
                                    List<OrderItemInfo> oiCollection = orderindex.OrderItems;
                                    if (oiCollection == null || oiCollection.Count == 0)
                                    {
                                        status = "6";//订单为空
                                        appExc = true;
                                    }
                                    else
                                    {
                                        decimal orderTotal = 0;//记录订单总金额
                                        // errMsg joins unknown product numbers with commas, so P1
                                        // followed by P7 gives "P1,P7". It is written once after
                                        // the loop as a single failure note for the order.
                                        string errMsg = "";//记录订单的问题
                                        foreach (OrderItemInfo oi in oiCollection)
                                        {
                                            //进库商品编号
                                            string ptypeid = "";
                                            // An unknown ProductNo counts an error, is added to
                                            // errMsg and skips the line. The order is rolled back
                                            // after the loop.
                                            ProductInfo product = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                            if (product == null)
                                            {
                                                errNum++;
                                                errMsg += (errMsg.Trim().Length == 0 ? oi.Goods.ProductNo : "," + oi.Goods.ProductNo);
                                                continue;
                                            }

                                            ptypeid = product.ProductID.ToString();
                                            db.AddInParam("billNumberID", billNumberId);
                                            db.AddInParam("ptypeid", ptypeid);
                                            db.AddInParam("qty", oi.Qty);
                                            db.AddInParam("price", oi.Price);
                                            db.AddInParam("total", oi.Total);
                                            db.AddInParam("ReachQty", 0);
                                            // ItemMemo is cut to its first 100 characters, and a
                                            // null memo is stored as an empty string.
                                            db.AddInParam("Comment", oi.ItemMemo != null && oi.ItemMemo.Length > 100 ? oi.ItemMemo.Substring(0, 100) : (oi.ItemMemo == null ? "" : oi.ItemMemo));
                                            db.AddInParam("Checked", 0);
                                            db.AddInParam("TeamNO1", "");
                                            db.AddInParam("PassQty", 0);
                                            db.AddInParam("IsUnit2", 0);
                                            // Discount is 1 with DiscountPrice equal to the price.
                                            // ReachQty, PassQty and Checked all start at 0.
                                            db.AddInParam("Discount", 1);
                                            db.AddInParam("DiscountPrice", oi.Price);
                                            decimal taxprice = 0;
                                            decimal taxtotal = 0;
                                            // The line rate is resolved as in the return import.
                                            // An empty, "0" or "0.00" rate falls back to the
                                            // shop's importordertax, or to "0" when the shop rate
                                            // is also empty or zero.
                                            var tax = oi.Tax;
                                            if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                            {
                                                //当订单的税率为零的时候，用设置的税率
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
                                                taxprice = oi.Price;
                                                taxtotal = oi.Total;
                                            }
                                            else
                                            {
                                                // Price 50 and Total 150 at rate "6" give TaxPrice
                                                // 53 and TaxTotal 159. An unreadable rate throws,
                                                // and the catch reports status "5" for the order.
                                                taxprice = oi.Price + oi.Price * decimal.Parse(tax) / 100;
                                                taxtotal = oi.Total + oi.Total * decimal.Parse(tax) / 100;
                                            }
                                            // Tax holds the resolved rate string, and SaleTotal
                                            // holds the pre-tax line total.
                                            db.AddInParam("Tax", tax);
                                            db.AddInParam("TaxPrice", taxprice);
                                            db.AddInParam("TaxTotal", taxtotal);
                                            db.AddInParam("SaleTotal", oi.Total);
                                            db.AddInParam("KTypeID", ktypeid);
                                            db.AddInParam("Stypeid", stypeid);
                                            // The source and request link fields and the reach
                                            // totals are all stored as 0.
                                            db.AddInParam("FromBillNumberID", 0);
                                            db.AddInParam("FromBillID", 0);
                                            db.AddInParam("ReachTotal", 0);
                                            db.AddInParam("ReachTaxTotal", 0);
                                            db.AddInParam("RequestBillNumberID", 0);
                                            db.AddInParam("RequestBillID", 0);
                                            bool insertrecord = db.ExecSQL(@"insert into OrderBill(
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
                                                                RequestBillID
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
                                                                @RequestBillID
                                                                )");
                                            // A failed line insert counts an error. It skips both
                                            // the running total and the success record for that
                                            // line.
                                            if (!insertrecord)
                                            {
                                                errNum++;
                                                continue;
                                            }
                                            // orderTotal sums the tax-inclusive line totals. It
                                            // replaces the header TotalMoney only when no error
                                            // was counted.
                                            orderTotal = orderTotal + taxtotal;
                                            //插入下载成功的单据表体表
                                            Boolean operok = new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + orderindex.OrderID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey);
                                            if (operok)
                                            {
                                                if (errNum <= 0)//如果处理成功
                                                {
                                                    flag++;//表示运行成功的订单数
                                                }
                                            }
                                            else
                                            {
                                                errNum++;
                                            }
                                        }
                                        // Any line error gives status "2" and a rollback. The
                                        // failure note is written only when errMsg holds unknown
                                        // product numbers, so a failed insert alone leaves no
                                        // note.
                                        if (errNum > 0)//如果商品不存在
                                        {
                                            if (errMsg.Trim().Length > 0)
                                                new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "",
                                                    si.AppKey, "商品编码为：" + errMsg + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());//记录下载失败的表体数据
                                            status = "2";//商品编码不存在
                                            appExc = true;
                                        }

                                        else
                                        {
                                            //表头汇总
                                            db.AddInParam("_alltotal", orderTotal);
                                            db.AddInParam("billNumberId", billNumberId);
                                            // Only TotalMoney is updated here. TotalQty keeps the
                                            // ItemsQty written with the header.
                                            db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                        }
                                    }
                                    #endregion
                                }
                                tranOpen = false;
                                if (appExc) { db.RollbackTransaction(); }//没有剩余的数量处理
                                else
                                    db.CommitTransaction();

                                #region 记录日志ID
                                logNos += orderindex.OrderID + ",";
                                #endregion
                            }
                            else//如果单据存在
                            {
                                logNos += orderindex.OrderID + ",";
                            }
                        }
                        catch (Exception ex)
                        {
                            var logger = LogHelper.GetLogger();
                            logger.Content.AppendNewLine(ex.Message);
                            logger.WriteLog();
                            // Any exception, even one thrown after the header was written, reports
                            // status "5". The rollback below runs only while the transaction is
                            // still open.
                            status = "5";//订单库存下载表头失败
                            if (tranOpen)
                            {
                                tranOpen = false;
                                db.RollbackTransaction();
                            }
                        }
                        // Every non-gift order gets exactly one element. It is appended after the
                        // try/catch, so failed orders are reported too.
                        orderresult.AppendFormat(orderstr, orderindex.OrderID, status);
                    }

                }
                // The collected elements are placed inside the Orders element. An empty list gives
                // the declaration and an empty Orders element.
                return string.Format(result, orderresult.ToString());
            }
            else
            {
                // In this mode the reply has the same XML form, built by InsertOrderChuKuDan_ERP.
                return InsertOrderChuKuDan_ERP(db, pCollection, si, source);
            }
        }
        /// <summary>
        /// ERP六表赠送单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderindex"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        protected string InsertOrderZengSongDan_ERP(IDataBase db, OrderInfo orderindex, ShopInfo si, string source)
        {
            #region 逻辑说明
            /*版本号:ERP6.0
             1.判断打开的软件是出库单网订确认单还是库存订货单
              ==>订货单通过XML返回给前端，出库单通过Excel返回给前端
             
             2.判断数据库是否已经下载过该单号的库存订货单
             3.表头逻辑
                a.获取新单据号
                b.插入表头
                 
             4.表体逻辑
                 *  a.循环表体，取出商品编号，根据商品编号获取管家婆系统里对应的商品ID,
                 *  b.插入表体信息
                 */

            #endregion
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string logNos = "";//记录订单ID
            int flag = 0;
            string orderstr = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";//订单验证格式
            StringBuilder orderresult = new StringBuilder();//订单验证内容
            // GetFinishOrders selects gift bills through billtype 139, so this value must stay in
            // step with its scripts.
            string orderType = "139";//积分兑换或赠送单必须于零售单价一致,赠送单为139
            // status starts as "1" and stays there for a written or already present gift order.
            // The method returns one Order element carrying it.
            string status = "1";
            // Any exception is logged and turned into status 5 for this one order. The transaction
            // is rolled back in the catch block.
            try
            {
                int errNum = 0;
                // The gift bill uses the same code form as a normal order, source followed by
                // OrderID, and is kept apart only by its BillType.
                db.AddInParam("billcode", source + orderindex.OrderID);
                db.AddInParam("BillType", orderType);
                // An existing gift bill with this code is reported with status "1", and nothing is
                // written.
                DataTable checkTable = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                if (checkTable == null || checkTable.Rows.Count == 0)
                {
                    bool appExc = false;//表示应用外部异常
                    db.BeginTransaction();
                    // The three SYSCOLUMNS checks find out whether optional columns exist:
                    // DealBTypeID on BillIndex, and CargoID and KTypeId on GiveBill. The inserts
                    // below are chosen from these flags, so the same code writes to both table
                    // layouts. The checks run inside the transaction, before any write.
                    bool hasDealBTypeID = db.HasData("SELECT * FROM SYSCOLUMNS WHERE ID=OBJECT_ID('BillIndex') AND NAME='DealBTypeID'");
                    bool hasGiveBillCargoID = db.HasData("SELECT * FROM SYSCOLUMNS  WHERE  ID= OBJECT_ID('GiveBill') AND NAME= 'CargoID'");
                    bool hasKtypeID = db.HasData("SELECT * FROM SYSCOLUMNS  WHERE  ID= OBJECT_ID('GiveBill') AND NAME= 'KTypeId'");
                    #region 判断 分库以及获取新单号
                    string period = ECSyncFactory.GetConfig().GetPeriod(db);
                    #endregion
                    #region 表头逻辑
                    // Customer, staff, stock and store resolve by the same fallback rules as in
                    // the other imports.
                    string dtypeid = si.DtypeID;
                    string stypeid = si.StypeID;
                    string etypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                    {
                        etypeid = si.BtypeID;
                    }
                    else
                    {
                        BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                        if (btypeinfo == null)
                        {
                            etypeid = si.BtypeID;
                        }
                        else
                        {
                            etypeid = btypeinfo.BtypeID;
                        }
                    }
                    string stuffid = "";
                    if (ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                    {
                        stuffid = si.EtypeID;
                    }
                    else
                    {
                        EmployeeInfo employeeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                        if (employeeinfo == null)
                        {
                            stuffid = si.EtypeID;
                        }
                        else
                        {
                            stuffid = employeeinfo.EtypeID;
                        }
                    }
                    string ktypeid = "";
                    if (ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                    {
                        ktypeid = si.KtypeID;
                    }
                    else
                    {
                        KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                        if (ktypeinfo == null)
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            ktypeid = ktypeinfo.KtypeID;
                            stypeid = ktypeinfo.StypeID;
                        }
                    }
                    db.AddInParam("BillCode", source + orderindex.OrderID);
                    db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                    db.AddInParam("BillType", orderType);
                    db.AddInParam("Explain", SubOrderCommentLength(orderindex.BuyerMemo, 250));
                    // The comment segments are the same as in ImportOrder. Here the
                    // points-exchange marker goes in front, and the limit of 220 is applied after
                    // the marker is added.
                    string comment = "366ec:";
                    if (si.orderno == "1")
                    {
                        comment += "订单号：" + orderindex.OrderID + " ";
                    }
                    if (si.shouhuoren == "1")
                    {
                        comment += "收货人：" + orderindex.AddName + " ";
                    }
                    if (si.shouhuorenmobile == "1")
                    {
                        comment += "手机：" + orderindex.AddMobile + " ";
                    }
                    if (si.shouhuorentel == "1")
                    {
                        comment += "电话：" + orderindex.AddTel + " ";
                    }
                    if (si.shouhuorenaddress == "1")
                    {
                        comment += "收货地址：" + orderindex.AddAddr + " ";
                    }
                    if (si.peisong == "1")
                    {
                        comment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                    }
                    if (si.wuliufee == "1")
                    {
                        comment += "物流配送费：" + orderindex.DlyFee + " ";
                    }
                    if (si.whichshop == "1")
                    {
                        comment += "来源店铺：" + si.ShopName + " ";
                    }
                    if (si.jingshouren == "1")
                    {
                        comment += "经手人：" + orderindex.Employee + " ";
                    }
                    if (si.yundanhao == "1")
                    {
                        comment += "运单号：" + orderindex.TravelNo + " ";
                    }
                    if (si.payname == "1")
                    {
                        comment += "付款方式：" + orderindex.PayName + " ";
                    }
                    if (ValidationHelper.IsNullOrEmpty(comment))
                    {
                        comment = "积分换购|赠送单:给【" + orderindex.AddName + "】,【电话：" + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式："
                                      + orderindex.DlyName + ",物流配送费：" + orderindex.DlyFee;
                    }
                    if (orderindex.BuyerMemo.Contains("积分换购"))
                    {
                        comment = "【积分换购】" + comment;
                    }
                    comment = SubOrderCommentLength(comment, 220);
                    db.AddInParam("Comment", comment);
                    db.AddInParam("BtypeId", etypeid);
                    db.AddInParam("EtypeId", stuffid);
                    db.AddInParam("Ktypeid", ktypeid);
                    db.AddInParam("STypeID", stypeid);
                    db.AddInParam("Checke", "00001");//插入一个固定值
                    db.AddInParam("Period", period);
                    db.AddInParam("RedWord", "0");
                    db.AddInParam("DtypeId", dtypeid);
                    db.AddInParam("draft", "1");//积分兑换设置为草稿，标红色
                    db.AddInParam("TEL", orderindex.DlyName);
                    db.AddInParam("PackWay", "");
                    db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                    db.AddInParam("OrderId", 0);
                    db.AddInParam("waybillcode", orderindex.TravelNo);
                    // Gift bills carry no money: both totals are 0, and totalqty keeps ItemsQty.
                    db.AddInParam("totalmoney", 0);
                    db.AddInParam("totalinmoney", 0);
                    db.AddInParam("totalqty", orderindex.ItemsQty);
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
                    // CID is used only by the DealBTypeID form of the insert below.
                    db.AddInParam("CID", "1");
                    #region 读取单据insert的模板
                    string InsertBillindex = string.Empty;
                    // With DealBTypeID present, the header stores the customer a second time in
                    // DealBTypeID, CID from its parameter, and Rate 1. Without that column, all
                    // three are left out.
                    if (hasDealBTypeID)
                    {
                        InsertBillindex = @"INSERT INTO [BillIndex] ([btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney], [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax], [OrderId], [waybillcode], [TEL], [DtypeId], STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,DealBTypeID,CID,Rate ) VALUES (@btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period, @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@btypeid,@CID,1 )";
                    }
                    else
                    {
                        InsertBillindex = @"INSERT INTO [BillIndex] ([btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney], [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax], [OrderId], [waybillcode], [TEL], [DtypeId], STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft ) VALUES (@btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period, @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft )";
                    }
                    #endregion
                    #endregion
                    // A false result gives status "5" and a rollback.
                    bool result = db.ExecSQL(InsertBillindex);
                    if (!result)
                    {
                        status = "5";//订单库存下载表头失败
                        appExc = true;
                    }
                    else
                    {
                        string billNumberId = "";
                        db.AddInParam("billcode", source + orderindex.OrderID);
                        db.AddInParam("BillType", orderType);
                        // The new billNumberId is read back from BillIndex by code and type,
                        // newest first, inside the same transaction.
                        DataTable billIndexDT = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                        if (billIndexDT == null || billIndexDT.Rows.Count == 0)
                        {
                            status = "5";//订单库存下载表头失败
                            appExc = true;
                        }
                        else
                        {
                            billNumberId = billIndexDT.Rows[0]["billNumberId"].ToString();
                        }
                        #region 表体逻辑
                        // A gift order without lines gets status "6" and is rolled back.
                        List<OrderItemInfo> oiCollection = orderindex.OrderItems;
                        if (oiCollection == null || oiCollection.Count == 0)
                        {
                            status = "6";//订单为空
                            appExc = true;
                        }
                        else
                        {
                            // errMsg joins unknown product numbers with commas, for one failure
                            // note written after the loop.
                            string errMsg = "";//记录订单的问题
                            foreach (OrderItemInfo oi in oiCollection)
                            {
                                #region erp新订单
                                //进库商品编号
                                string ptypeid = "";
                                // An unknown ProductNo counts an error and skips the line. The
                                // gift bill is rolled back after the loop.
                                ProductInfo product = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                if (product == null)
                                {
                                    errNum++;
                                    errMsg += (errMsg.Trim().Length == 0 ? oi.Goods.ProductNo : "," + oi.Goods.ProductNo);
                                    continue;
                                }

                                ptypeid = product.ProductID.ToString();
                                // GiveBill lines have no price fields. Only quantity, store,
                                // stock, fixed cost values and the memo are written; the memo is
                                // cut to 100 characters and a null memo is stored as an empty
                                // string.
                                db.AddInParam("billNumberID", billNumberId);
                                db.AddInParam("ptypeid", ptypeid);
                                db.AddInParam("qty", oi.Qty);
                                db.AddInParam("goodsno", 0);
                                db.AddInParam("OutFactoryDate", DateTime.Now);
                                db.AddInParam("Comment", oi.ItemMemo != null && oi.ItemMemo.Length > 100 ? oi.ItemMemo.Substring(0, 100) : (oi.ItemMemo == null ? "" : oi.ItemMemo));
                                db.AddInParam("IsUnit2", 0);
                                db.AddInParam("InputCostPrice", 0);
                                db.AddInParam("GoodsOrder", -1);
                                db.AddInParam("GoodsCostPrice", -1);
                                db.AddInParam("GoodsCostTotal", 0);
                                db.AddInParam("Stypeid", stypeid);
                                db.AddInParam("Ktypeid", ktypeid);
                                bool insertrecord = false;
                                string InsertGiveBill = string.Empty;
                                // With CargoID present, the insert also fills nqty and mqty with
                                // qty. It sets CargoID to the first CargoType row for the stock,
                                // or to 1 through ISNULL when there is none. The placeholders {0}
                                // and {1} add the KTypeId column and its value only when that
                                // column exists as well.
                                if (hasGiveBillCargoID)
                                {
                                    InsertGiveBill = @"
INSERT INTO GiveBill(itemid,iscombined,billNumberID,ptypeid,qty,nqty,mqty,goodsno,OutFactoryDate,Comment,IsUnit2,InputCostPrice,GoodsOrder,GoodsCostPrice,GoodsCostTotal,Stypeid,CargoID{0})
VALUES(0,0,@billNumberID,@ptypeid,@qty,@qty,@qty,@goodsno,@OutFactoryDate,@Comment,
@IsUnit2,@InputCostPrice,@GoodsOrder,@GoodsCostPrice,@GoodsCostTotal,@Stypeid,
    ISNULL((
        SELECT TOP 1 cargoid
        FROM   CargoType
        WHERE  KtypeID = @Ktypeid
    ),1){1})";
                                    // With KTypeId present, the column list ends
                                    // "Stypeid,CargoID,KTypeId" and the values end with
                                    // ",@Ktypeid". Without it, both placeholders become empty
                                    // strings.
                                    InsertGiveBill = string.Format(InsertGiveBill, hasKtypeID ? ",KTypeId" : "", hasKtypeID ? ",@Ktypeid" : "");
                                    insertrecord = db.ExecSQL(InsertGiveBill);
                                }
                                else
                                {
                                    // This layout has none of nqty, mqty, CargoID or KTypeId, so
                                    // only the common columns are written.
                                    insertrecord = db.ExecSQL(@" 
INSERT INTO GiveBill(itemid,iscombined,billNumberID,ptypeid,qty,goodsno,OutFactoryDate,Comment,IsUnit2,InputCostPrice,GoodsOrder,GoodsCostPrice,GoodsCostTotal,Stypeid)
VALUES(0,0,@billNumberID,@ptypeid,@qty,@goodsno,@OutFactoryDate,@Comment,@IsUnit2,@InputCostPrice,@GoodsOrder,@GoodsCostPrice,@GoodsCostTotal,@Stypeid)");
                                }
                                #endregion
                                // A failed line insert counts an error and skips the success
                                // record for that line.
                                if (!insertrecord)
                                {
                                    errNum++;
                                    continue;
                                }
                                //插入下载成功的单据表体表
                                Boolean operok = new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + orderindex.OrderID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey);
                                if (operok)
                                {
                                    if (errNum <= 0)//如果处理成功
                                    {
                                        flag++;//表示运行成功的订单数
                                    }
                                }
                                else
                                {
                                    errNum++;
                                }
                            }
                            // Any line error gives status "2" and a rollback. One failure note is
                            // written when unknown product numbers were collected.
                            if (errNum > 0)//如果商品不存在
                            {
                                status = "2";//商品编码不存在
                                appExc = true;
                                if (errMsg.Trim().Length > 0)
                                    new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "",
                                        si.AppKey, "商品编码为：" + errMsg + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());//记录下载失败的表体数据
                            }
                        }
                        #endregion
                    }
                    if (appExc) { db.RollbackTransaction(); }//没有剩余的数量处理
                    else
                        db.CommitTransaction();

                    #region 记录日志ID
                    logNos += orderindex.OrderID + ",";
                    #endregion
                }
                else//如果单据存在
                {
                    logNos += orderindex.OrderID + ",";
                }
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                var logger = LogHelper.GetLogger();
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog();
                status = "5";//订单库存下载表头失败
            }
            // The element is built after the try/catch, so the caller always gets exactly one
            // element for this gift order.
            orderresult.AppendFormat(orderstr, orderindex.OrderID, status);
            return orderresult.ToString();
        }
        /// <summary>
        /// ERP六表出库单 只有奇门系统才用到此方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pCollection"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        protected string InsertOrderChuKuDan_ERP(IDataBase db, List<OrderInfo> pCollection, ShopInfo si, string source)
        {
            // As in the other imports, a null db falls back to GetSoftDB().
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string logNos = "";//记录订单ID
            int flag = 0;
            string result = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";//验证XML格式
            string orderstr = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";//订单验证格式
            StringBuilder orderresult = new StringBuilder();//订单验证内容
            // GetVchType(si) supplies the BillType used for the duplicate check, the header insert
            // and the read-back in BillIndex.
            string orderType = Raldalin.Business.SyncDo.ECSyncFactory.GetConfig().GetVchType(si);//单据类型名称，例如销售出库单
            //过滤掉异常订单
            pCollection = InterruptOrders(pCollection);
            foreach (OrderInfo orderindex in pCollection)
            {
                string status = "1";
                // Orders whose OrderType is "rede" go to InsertOrderZengSongDan_ERP, whose Order
                // element is appended as it is.
                if (orderindex.OrderType.ToString() == "rede")//如果是积分兑换订单或赠送单
                {
                    orderresult.Append(InsertOrderZengSongDan_ERP(db, orderindex, si, source));
                }
                else
                {
                    try
                    {
                        #region 逻辑说明
                        /*版本号:ERP6.0
                         1.判断打开的软件是出库单还是库存订货单
                          ==>订货单通过XML返回给前端，出库单通过Excel返回给前端
                         
                         2.判断数据库是否已经下载过该单号的销售出库单
                         3.表头逻辑
                            a.获取新单据号
                            b.插入表头
                             
                         4.表体逻辑
                             *  a.循环表体，取出商品编号，根据商品编号获取管家婆系统里对应的商品ID,
                             *  b.插入表体信息
                         
                             =>BillType为11
                              *BillIndex：[etypeid],[ktypeid],[Btypeid],[checked]，[comment]，[explain]除这4个不能为空
                              *Period 
                              *PackWay发票类型，费方式ID，可为空
                              *Tel客户手机
                              *orderindex.Status:订单状态,orderindex.Consignee:承运人,orderindex.Phone:交货电话,orderindex.Address:交货地址,orderindex.Post:邮编
                              orderindex.Remark:客户备注
                         */

                        #endregion
                        int errNum = 0;
                        // The code is source followed by OrderID, the same form ImportOrder uses,
                        // but it is checked against BillIndex with this path's BillType.
                        db.AddInParam("billcode", source + orderindex.OrderID);
                        db.AddInParam("BillType", orderType);
                        DataTable checkTable = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                        if (checkTable == null || checkTable.Rows.Count == 0)
                        {
                            bool appExc = false;//表示应用外部异常
                            // The transaction opens before the period and reference lookups, so
                            // they all run inside it.
                            db.BeginTransaction();
                            #region 判断是否启用分库以及获取新单号
                            string period = Raldalin.Business.SyncDo.ECSyncFactory.GetConfig().GetPeriod(db);
                            #endregion
                            #region 表头逻辑
                            // Customer, staff, stock and store use the same fallbacks as the other
                            // imports. A known stock code also sets the store.
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;
                            string etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(orderindex.MemberCode.ToString()))
                            {
                                etypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                                if (btypeinfo == null)
                                {
                                    etypeid = si.BtypeID;
                                }
                                else
                                {
                                    etypeid = btypeinfo.BtypeID;
                                }
                            }
                            string stuffid = "";
                            if (ValidationHelper.IsNullOrEmpty(orderindex.Employee.ToString()))
                            {
                                stuffid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo employeeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                                if (employeeinfo == null)
                                {
                                    stuffid = si.EtypeID;
                                }
                                else
                                {
                                    stuffid = employeeinfo.EtypeID;
                                }
                            }
                            string ktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(orderindex.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo ktypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                                if (ktypeinfo == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = ktypeinfo.KtypeID;
                                    stypeid = ktypeinfo.StypeID;
                                }
                            }
                            db.AddInParam("BillCode", source + orderindex.OrderID);
                            db.AddInParam("BillDate", orderindex.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", orderType);
                            db.AddInParam("Explain", SubOrderCommentLength(orderindex.BuyerMemo, 250));
                            // The segments match ImportOrder except for payment method, which this
                            // path never adds.
                            string comment = "366ec:";
                            if (si.orderno == "1")
                            {
                                comment += "订单号：" + orderindex.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                comment += "收货人：" + orderindex.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                comment += "手机：" + orderindex.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                comment += "电话：" + orderindex.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                comment += "收货地址：" + orderindex.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                comment += "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                comment += "物流配送费：" + orderindex.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                comment += "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                comment += "经手人：" + orderindex.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                comment += "运单号：" + orderindex.TravelNo + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = "网店销售订货单:给【" + orderindex.AddName + "】,【电话：" + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式："
                                              + orderindex.DlyName + ",物流配送费：" + orderindex.DlyFee;
                            }
                            comment = SubOrderCommentLength(comment, 250);
                            if (orderindex.BuyerMemo.Contains("积分换购"))
                            {
                                comment = comment + "【积分换购】";
                            }
                            db.AddInParam("Comment", comment);
                            db.AddInParam("BtypeId", etypeid);
                            db.AddInParam("EtypeId", stuffid);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dtypeid);
                            // The header is stored as a draft, and Checke gets a fixed value, not
                            // the resolved staff ID.
                            db.AddInParam("draft",  true);
                            db.AddInParam("TEL", orderindex.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", orderindex.TravelNo);
                            // The totals add the discounts back: FinalFee 90, PmtFee 5 and
                            // CouponFaceValue 5 give totalmoney and totalinmoney 100 and
                            // preferencemoney 10.
                            db.AddInParam("totalmoney", orderindex.FinalFee + orderindex.PmtFee + orderindex.CouponFaceValue);
                            db.AddInParam("totalinmoney", orderindex.FinalFee + orderindex.PmtFee + orderindex.CouponFaceValue);
                            db.AddInParam("preferencemoney", orderindex.PmtFee + orderindex.CouponFaceValue);//优惠券面值+促销优惠金额
                            db.AddInParam("totalqty", orderindex.ItemsQty);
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
                            // Compared with the return insert, this statement adds preferencemoney
                            // and writes alertday 9999 and an empty atypeid as literals.
                            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft,preferencemoney )
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, '', @draft,@preferencemoney )";
                            #endregion
                            // A false result gives status "5" and a rollback.
                            bool execResult = db.ExecSQL(sql);
                            if (!execResult)
                            {
                                status = "5";//订单库存下载表头失败
                                appExc = true;
                            }
                            else
                            {
                                string billNumberId = "";
                                db.AddInParam("billcode", source + orderindex.OrderID);
                                db.AddInParam("BillType", orderType);
                                // The new billNumberId is read back by code and type, newest
                                // first, inside the same transaction.
                                DataTable billIndexDT = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                if (billIndexDT == null || billIndexDT.Rows.Count == 0)
                                {
                                    status = "5";//订单库存下载表头失败
                                    appExc = true;
                                }
                                else
                                {
                                    billNumberId = billIndexDT.Rows[0]["billNumberId"].ToString();
                                }
                                #region 表体逻辑
                                // An order without lines gets status "6" and is rolled back.
                                List<OrderItemInfo> oiCollection = orderindex.OrderItems;
                                if (oiCollection == null || oiCollection.Count == 0)
                                {
                                    status = "6";//订单为空
                                    appExc = true;
                                }
                                else
                                {
                                    decimal orderTotal = 0;//记录订单总金额
                                    // errMsg joins unknown product numbers with commas for one
                                    // failure note after the loop.
                                    string errMsg = "";//记录订单的问题
                                    // orderitemcomment is replaced for every line by
                                    // GetOrderitemsComment(oi), so each SaleBill row gets its own
                                    // text.
                                    string orderitemcomment = "";
                                    foreach (OrderItemInfo oi in oiCollection)
                                    {
                                        //进库商品编号
                                        string ptypeid = "";
                                        // An unknown ProductNo counts an error, is added to errMsg
                                        // and skips the line.
                                        ProductInfo product = ECSyncFactory.GetProduct().GetProductInfo(db, oi.Goods.ProductNo);
                                        if (product == null)
                                        {
                                            errNum++;
                                            errMsg += (errMsg.Trim().Length == 0 ? oi.Goods.ProductNo : "," + oi.Goods.ProductNo);
                                            continue;
                                        }

                                        ptypeid = product.ProductID.ToString();
                                        db.AddInParam("billNumberID", billNumberId);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", oi.Qty);
                                        // SalePrice and DiscountPrice both take the line price
                                        // with discount 1 and costprice 0. total is the pre-tax
                                        // line total.
                                        db.AddInParam("SalePrice", oi.Price);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("DiscountPrice", oi.Price);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        db.AddInParam("total", oi.Total);
                                        decimal taxprice = 0;
                                        decimal taxtotal = 0;

                                        // The line rate is resolved as in the other imports:
                                        // empty, "0" or "0.00" falls back to the shop's
                                        // importordertax, or to "0".
                                        var tax = oi.Tax;
                                        if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                        {
                                            //当订单的税率为零的时候，用设置的税率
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
                                            taxprice = oi.Price;
                                            taxtotal = oi.Total;
                                        }
                                        else
                                        {
                                            taxprice = oi.Price + oi.Price * decimal.Parse(tax) / 100;
                                            taxtotal = oi.Total + oi.Total * decimal.Parse(tax) / 100;
                                        }
                                        // The Tax column stores the shop's importordertax, or "0"
                                        // when it is empty, while TaxPrice and TaxTotal use the
                                        // resolved rate. A line rate of "13" with an empty shop
                                        // rate stores Tax "0" and a TaxPrice of 113 for a price of
                                        // 100.
                                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                        db.AddInParam("TaxPrice", taxprice);
                                        db.AddInParam("TaxTotal", taxtotal);
                                        orderitemcomment =GetOrderitemsComment(oi);
                                        db.AddInParam("Comment", orderitemcomment);
                                        // OrderID -1, BackQty 0 and ShareFee 0 are fixed values
                                        // for every line.
                                        db.AddInParam("OrderID", -1);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("BackQty", 0);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", oi.Total);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        db.AddInParam("ShareFee",  0);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        // One SaleBill row is written per resolved line, linked to
                                        // the header through billNumberID.
                                        bool insertrecord = db.ExecSQL(@"insert into SaleBill(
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
                                                                ShareFee,OutFactoryDate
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
                                                                @ShareFee,@OutFactoryDate
                                                                )");
                                        // A failed line insert counts an error and skips the
                                        // success record.
                                        if (!insertrecord)
                                        {
                                            errNum++;
                                            continue;
                                        }
                                        orderTotal = orderTotal + taxtotal;
                                        //插入下载成功的单据表体表
                                        Boolean operok = new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + orderindex.OrderID, oi.Goods.GoodsID.ToString(), oi.Goods.ProductID.ToString(), si.AppKey);
                                        if (operok)
                                        {
                                            if (errNum <= 0)//如果处理成功
                                            {
                                                flag++;//表示运行成功的订单数
                                            }
                                        }
                                        else
                                        {
                                            errNum++;
                                        }
                                    }
                                    // Any line error gives status "2" and a rollback, plus one
                                    // failure note when unknown product numbers were collected.
                                    if (errNum > 0)//如果商品不存在
                                    {
                                        status = "2";//商品编码不存在
                                        appExc = true;
                                        if (errMsg.Trim().Length > 0)
                                            new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "",
                                                si.AppKey, "商品编码为：" + errMsg + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());//记录下载失败的表体数据
                                    }
                                }
                                #endregion
                            }
                            // Commit happens only when neither the header step nor the line step
                            // has set appExc.
                            if (appExc) { db.RollbackTransaction(); }//没有剩余的数量处理
                            else
                                db.CommitTransaction();

                            #region 记录日志ID
                            logNos += orderindex.OrderID + ",";
                            #endregion
                        }
                        else//如果单据存在
                        {
                            logNos += orderindex.OrderID + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions roll back, are logged by message, and report status "5" for
                        // this order.
                        db.RollbackTransaction();
                        var logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog();
                        status = "5";//订单库存下载表头失败
                    }
                    // Every non-gift order gets exactly one element, appended after the try/catch.
                    orderresult.AppendFormat(orderstr, orderindex.OrderID, status);
                }
            }
            // The elements are wrapped in the Orders element after the XML declaration, in the
            // same shape as ImportOrder's reply.
            return string.Format(result, orderresult.ToString());

        }
        /// <summary>
        /// 已完成订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override DataTable GetFinishOrders(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Both scripts fill temp tables and keep at most three distinct Numbers from the gift
            // part and three from the order part. They return both parts as one table and then
            // drop the temp tables. Each row is one bill line with stock and product user codes,
            // qty, TEL as dlyname, the waybill number and a tempSQL text column. Which three
            // Numbers are kept is not fixed, because the TOP 3 has no ORDER BY.
            string strsql = "";
            // With softordertype "1", #giveTemp takes checked gift bills of type 139 whose code is
            // listed in EcShopSyncOrder and whose code pair is not yet in EcShopSyncOrderTemp.
            // Number is the code without "ZS_", and TotalMoney is 0. tempSQL deletes both sync
            // rows when the matching order in OrderIndex has OrderState 1, and otherwise inserts
            // the pair into EcShopSyncOrderTemp.
            if (si.softordertype=="1")
            {
                // In this script, #orderTemp traces checked sales bills through salebill.orderid
                // and orderbill to an OrderIndex row of billtype 300. Number is that order's code,
                // and TotalMoney is the sales bill's. tempSQL deletes the sync rows when the order
                // has OrderState 1 and its gift bill is checked or absent; otherwise it inserts
                // the (order code, sales bill code) pair. The left join on EcShopSyncOrderTemp
                // skips pairs that already exist.
                strsql = @"
                    declare @zeromoney decimal(18,4) = 0.0000
                    SELECT   a1.TEL AS dlyname, @zeromoney AS TotalMoney,
                        a1.WayBillCode AS dlyno,
                        REPLACE(a1.billcode, 'ZS_', '') AS Number,
                        ( SELECT TOP 1
                                    usercode
                          FROM      stock
                          WHERE     typeid = a1.ktypeid ) AS kusercode,
                        ( SELECT TOP 1
                                    usercode
                          FROM      ptype
                          WHERE     typeid = b1.ptypeid ) AS pusercode,
                        b1.qty AS qty,
                        CASE WHEN EXISTS ( SELECT TOP 1
                                                    1
                                           FROM     dbo.OrderIndex
                                           WHERE    Billcode = REPLACE(a1.Billcode,
                                                              '366ec_ZS_',
                                                              '366ec_')
                                                    AND dbo.OrderIndex.OrderState = '1' )
                             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                                  + a1.billcode + ''' or orderid='''
                                  + REPLACE(a1.billcode, '366ec_ZS_', '366ec_')
                                  + ''' or billnumid=''' + a1.billcode + ''';
delete from [EcShopSyncOrder] where orderid=''' + a1.billcode
                                  + ''' or orderid=''' + REPLACE(a1.billcode,
                                                              '366ec_ZS_',
                                                              '366ec_')
                                  + ''';'
                             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                                  + a1.billcode + ''','''
                                  + REPLACE(a1.billcode, 'ZS_', '') + ''');'
                        END AS tempSQL
               into #giveTemp
               FROM     billindex a1
                        LEFT JOIN dbo.GiveBill b1 ON a1.billnumberid = b1.billnumberid
               WHERE    a1.ifcheck = 't'
                        AND a1.ktypeid IS NOT NULL
                        AND a1.billtype = 139
                        AND a1.billcode IN ( SELECT DISTINCT
                                                    orderid
                                             FROM   [EcShopSyncOrder] )
                        AND a1.billcode + REPLACE(a1.billcode, 'ZS_', '') NOT IN (
                        SELECT  orderid + billnumid AS num
                        FROM    EcShopSyncOrderTemp )
                        AND ( a1.billcode LIKE '%366ec_%'
                              OR a1.Comment LIKE '%366ec_%'
                            );
        SELECT   a1.TEL AS dlyname, a1.TotalMoney AS TotalMoney,
                        a1.WayBillCode AS dlyno, d1.billcode AS Number,
                        ( SELECT    usercode
                          FROM      stock
                          WHERE     typeid = b1.ktypeid ) AS kusercode,
                        ( SELECT    usercode
                          FROM      ptype
                          WHERE     typeid = b1.ptypeid ) AS pusercode,
                        b1.qty AS qty,
                        CASE WHEN ( d1.OrderState = 1
                                    AND ( EXISTS ( SELECT   1
                                                   FROM     dbo.BillIndex
                                                   WHERE    BillCode = REPLACE(( SELECT TOP 1
                                                              Billcode
                                                              FROM
                                                              dbo.OrderIndex
                                                              JOIN SALEBILL ON REPLACE(dbo.SaleBill.comment,
                                                              ':', '') = dbo.OrderIndex.Billcode
                                                              WHERE
                                                              dbo.OrderIndex.OrderState = '1'
                                                              AND dbo.SaleBill.BillNumberId = a1.billnumberid ),
                                                              '366ec_',
                                                              '366ec_ZS_')
                                                            AND ifcheck = 't'
                                                            AND BillType = 139 )
                                          OR NOT EXISTS ( SELECT
                                                              1
                                                          FROM
                                                              dbo.BillIndex
                                                          WHERE
                                                              BillCode = REPLACE(( SELECT TOP 1
                                                              Billcode
                                                              FROM
                                                              dbo.OrderIndex
                                                              JOIN SALEBILL ON REPLACE(dbo.SaleBill.comment,
                                                              ':', '') = dbo.OrderIndex.Billcode
                                                              WHERE
                                                              dbo.OrderIndex.OrderState = '1'
                                                              AND dbo.SaleBill.BillNumberId = a1.billnumberid ),
                                                              '366ec_',
                                                              '366ec_ZS_')
                                                              AND BillType = 139 )
                                        )
                                  )
                             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                                  + d1.billcode + ''' or billnumid='''
                                  + d1.billcode + ''';
delete from [EcShopSyncOrder] where orderid=''' + d1.billcode
                                  + ''' or orderid=''' + REPLACE(d1.billcode,
                                                              '366ec_',
                                                              '366ec_ZS_')
                                  + ''';'
                             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                                  + d1.billcode + ''',''' + a1.BillCode
                                  + ''');'
                        END AS tempSQL
               into #orderTemp
               FROM     billindex a1
                        LEFT JOIN salebill b1 ON a1.billnumberid = b1.billnumberid
                        LEFT JOIN orderbill c1 ON b1.orderid = c1.orderid
                        LEFT JOIN OrderIndex d1 ON c1.billNumberID = d1.billNumberId
                        left join EcShopSyncOrderTemp e1 on e1.orderid=d1.Billcode and e1.billnumid=a1.BillCode
               WHERE    a1.ifcheck = 't'
                        AND c1.ktypeid IS NOT NULL
                        and e1.orderid is null
                        AND d1.billtype = 300
                        AND d1.billcode IN ( SELECT DISTINCT
                                                    orderid
                                             FROM   [EcShopSyncOrder] )
                        AND ( d1.billcode LIKE '%366ec_%'
                              OR d1.Comment LIKE '%366ec_%'
                            )
    SELECT  #giveTemp.*
    into #resultdata
    FROM    #giveTemp
    WHERE   #giveTemp.Number IN ( SELECT TOP 3
                                        #giveTemp.Number
                                 FROM   #giveTemp
                                 GROUP BY #giveTemp.Number )
    --UNION ALL
    --select COUNT(1) from #orderTemp
    insert into #resultdata
    SELECT  #orderTemp.*
    FROM    #orderTemp
    WHERE   #orderTemp.Number IN ( SELECT TOP 3
                                            #orderTemp.Number
                                  FROM      #orderTemp
                                  GROUP BY  #orderTemp.Number )
    select * from #resultdata
    drop table #giveTemp
    drop table #orderTemp
    drop table #resultdata";
            }
            else
            {
                // In the other mode, #orderTemp reads type-11 bills directly, with Number equal to
                // the bill code. tempSQL deletes the sync rows when the matching gift bill is
                // checked or missing, and otherwise inserts the code with billNumberId. #giveTemp
                // reads type-139 bills with Number stripped of "ZS_" and money 0, and deletes when
                // the matching type-11 bill is checked. Pairs already in EcShopSyncOrderTemp are
                // excluded.
                strsql = @"
                    declare @zeromoney decimal(18,4) = 0.0000
                    SELECT a1.billcode    AS Number
                          ,a1.TotalMoney  AS TotalMoney
                          ,a1.TEL         AS dlyname
                          ,a1.WayBillCode AS dlyno
                          ,(
                               SELECT usercode
                               FROM   stock
                               WHERE  typeid = b1.ktypeid
                           )              AS kusercode
                          ,(
                               SELECT usercode
                               FROM   ptype
                               WHERE  typeid = b1.ptypeid
                           )              AS pusercode
                          ,b1.qty         AS qty
                          ,CASE 
                                WHEN (
                                         EXISTS (
                                             SELECT 1
                                             FROM   dbo.BillIndex
                                             WHERE  BillCode = REPLACE(a1.billcode ,'366ec_' ,'366ec_ZS_')
                                                    AND ifcheck = 't'
                                                    AND BillType = 139
                                         )
                                         OR NOT EXISTS (
                                                SELECT 1
                                                FROM   dbo.BillIndex
                                                WHERE  BillCode = REPLACE(a1.billcode ,'366ec_' ,'366ec_ZS_')
                                                       AND BillType = 139
                                            )
                                     ) THEN 
                                     'delete from [EcShopSyncOrderTemp] where orderid='''
                                    +a1.billcode+''' or orderid='''+REPLACE(a1.billcode ,'366ec_' ,'366ec_ZS_')
                                    +''' or billnumid='''+a1.billcode+
                                     ''';
delete from [EcShopSyncOrder] where orderid='''+a1.billcode
                                    +''' or orderid='''+REPLACE(a1.billcode ,'366ec_' ,'366ec_ZS_') 
                                    +''';'
                                ELSE 
                                     'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                                    +a1.billcode+''','''+CONVERT(VARCHAR ,b1.BillNumberId)
                                    +''');'
                           END            AS tempSQL

                    into #orderTemp
                    FROM   billindex a1
                           LEFT JOIN salebill b1
                                ON  a1.billnumberid = b1.billnumberid
                           left join EcShopSyncOrderTemp e1 on e1.orderid=a1.billcode and e1.billnumid=b1.billnumberid
                    WHERE  a1.ifcheck = 't'
                           AND b1.ktypeid IS NOT NULL
                           AND a1.billtype = 11
                           and e1.orderid is null
                           AND a1.billcode IN (SELECT DISTINCT
                                                      orderid
                                               FROM   [EcShopSyncOrder])
                           AND (a1.billcode LIKE '%366ec_%' OR a1.Comment LIKE '%366ec_%')
                           AND a1.BillCode IN (SELECT k.BillCode
                                               FROM   dbo.BillIndex k
                                               WHERE  k.ifcheck = 't'
                                                      AND k.ktypeid IS NOT NULL
                                                      AND k.billcode IN (SELECT 
                                                                                DISTINCT
                                                                                orderid
                                                                         FROM   
                                                                                [EcShopSyncOrder])
                                                      AND k.billtype = 11
                                                      AND (k.billcode LIKE '%366ec_%' OR k.Comment LIKE '%366ec_%'))

    SELECT REPLACE(a1.billcode ,'ZS_' ,'') AS Number
          ,@zeromoney  AS TotalMoney
          ,a1.TEL          AS dlyname
          ,a1.WayBillCode  AS dlyno
          ,(
               SELECT usercode
               FROM   stock
               WHERE  typeid = a1.ktypeid
           )               AS kusercode
          ,(
               SELECT usercode
               FROM   ptype
               WHERE  typeid = b1.ptypeid
           )               AS pusercode
          ,b1.qty          AS qty
          ,CASE 
                WHEN EXISTS (
                         SELECT TOP 1
                                1
                         FROM   billindex
                         WHERE  Billcode = REPLACE(a1.Billcode ,'366ec_ZS_' ,'366ec_')
                                AND billindex.ifcheck = 't'
                                AND billindex.BillType = 11
                     ) THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                    +a1.billcode+''' or billnumid='''+a1.billcode+
                     ''';
delete from [EcShopSyncOrder] where orderid='''+a1.billcode
                    +''' or orderid='''+REPLACE(a1.billcode ,'366ec_ZS_' ,'366ec_') 
                    +''';'
                ELSE 
                     'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                    +a1.billcode+''','''+CONVERT(VARCHAR ,b1.BillNumberId)
                    +''');'
           END             AS tempSQL
    into #giveTemp
    FROM   billindex a1
           LEFT JOIN dbo.GiveBill b1
                ON  a1.billnumberid = b1.billnumberid
           left join EcShopSyncOrderTemp e1 on e1.orderid=a1.billcode and e1.billnumid=b1.billnumberid
    WHERE  a1.ifcheck = 't'
           AND a1.ktypeid IS NOT NULL
           AND a1.billtype = 139
           AND e1.orderid is null
           AND a1.billcode IN (SELECT DISTINCT
                                      orderid
                               FROM   [EcShopSyncOrder])
           AND (a1.billcode LIKE '%366ec_%' OR a1.Comment LIKE '%366ec_%')
           AND a1.BillCode IN (SELECT k.BillCode
                               FROM   dbo.BillIndex k
                               WHERE  k.ifcheck = 't'
                                      AND k.ktypeid IS NOT NULL
                                      AND k.billcode IN (SELECT DISTINCT
                                                                orderid
                                                         FROM   
                                                                [EcShopSyncOrder])
                                      AND k.billtype = 139
                                      AND (k.billcode LIKE '%366ec_%' OR k.Comment LIKE '%366ec_%')
            )
            SELECT  #giveTemp.*
            into #resultdata
            FROM    #giveTemp
            WHERE   #giveTemp.Number IN ( SELECT TOP 3
                                                #giveTemp.Number
                                            FROM   #giveTemp
                                            GROUP BY #giveTemp.Number )
            --UNION ALL
            --select COUNT(1) from #orderTemp
            insert into #resultdata
            SELECT  #orderTemp.*
            FROM    #orderTemp
            WHERE   #orderTemp.Number IN ( SELECT TOP 3
                                                        #orderTemp.Number
                                              FROM      #orderTemp
                                              GROUP BY  #orderTemp.Number )
            select * from #resultdata
            drop table #giveTemp
            drop table #orderTemp
            drop table #resultdata
";
            }
           
            // An empty result comes back as null, not as an empty table, so callers test for null.
            DataTable dt = db.GetDataTable(strsql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }

        /// <summary>
        /// 获取已下载的线上订单
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="no">订单编号</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns></returns>
        public override DataTable GetDownloadOrders(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // AuditingFlowSet decides whether audit status is shown. If it has no rows, or the
            // first row's IfUse is "0" or "false", plain OrderIndex rows are listed. Otherwise
            // AuditingBill is joined so that an audited state can appear.
            DataTable dt = db.GetDataTable("select * from AuditingFlowSet ");
            // Each page holds 20 rows. rowCount and pageCount are filled by GetResultToTable from
            // the select, columns, filters and sort set up below.
            db.PageSize = 20;
            if (dt == null || dt.Rows.Count == 0)
            {
                db.AddSelect("OrderIndex a", "a.Billcode");
                db.ColumnNames = @"a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,
                                a.totalqty as 数量,case when a.orderstate=0 then '未处理' when a.orderstate=1 
                                then '已完成' else '未处理' end as 订单状态,a.Comment as 订单摘要";
            }
            else
            {
                // IfUse is compared in lower case, so "False" and "FALSE" also count as off.
                if (dt.Rows[0]["IfUse"].ToString().ToLower() == "0" || dt.Rows[0]["IfUse"].ToString().ToLower() == "false")
                {
                    db.AddSelect("OrderIndex a", "a.Billcode");
                    db.ColumnNames = @"a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,
                                case when a.orderstate=0 then '未处理' when a.orderstate=1 then '已完成' else '未处理'  end as 订单状态,a.Comment as 订单摘要";
                }
                else
                {
                    // In the status expression, orderstate 1 is checked before IfAudit, so a
                    // finished order shows as finished whatever its audit state.
                    db.AddSelect("OrderIndex a left join AuditingBill c on a.billNumberId=c.BillNumberID", "a.Billcode");
                    db.ColumnNames = @"a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,
                                case when a.orderstate=1 then '已完成'  when c.IfAudit=0 then '未处理' when c.IfAudit=1 then '已审核' else '未处理' end as 订单状态,a.comment as 订单摘要";
                }
            }
            // Only orders downloaded by this tool are listed, identified by the "gallelia_" or
            // "taobao_" code markers.
            db.AddFilter("(a.Billcode  like '%gallelia_%' or a.Billcode  like '%taobao_%')");
            // The search text is matched with Like against the bill code.
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.Like);
            // Newest orders come first.
            db.SortColumnNames = "a.BillDate desc";
            // A page without rows is returned as null.
            DataTable customTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (customTable == null || customTable.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return customTable;
            }
        }
        /// <summary>
        /// 出库单查询订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Each page holds 20 rows.
            db.PageSize = 20;
            //处理订单
            db.AddSelect("BillIndex a", "a.Billcode");
            // There is no BillType filter, so every bill whose code or comment carries one of the
            // markers is listed, whatever its type.
            db.AddFilter("(a.Billcode  like '%366ec_%' or a.Billcode  like '%taobao_%' or a.Comment like '%366ec%')");
            db.ColumnNames = @"a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,a.Comment as 订单摘要";
            // The search text is matched with Like against the bill code, and rows are sorted
            // newest first.
            db.AddWhereByTextBox("a.Billcode", no, QueryOperator.Like);
            db.SortColumnNames = "a.BillDate desc";
            DataTable customTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (customTable == null || customTable.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return customTable;
            }

        }
        /// <summary>
        /// 获取已返回已完成退货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="appkey"></param>
        /// <returns></returns>
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Lists return bills of type 45 whose code carries the return prefix, whose draft flag
            // is 0, and which have a matching EcShopSyncTuiHuoOrder row for this appkey. It
            // returns the code as Number plus rid. ImportTuiHuodanOrder inserts returns with draft
            // set, so a return appears here only after its draft flag has become 0.
            string strsql = @"select a.Billcode as Number,b.rid  from BillIndex a,EcShopSyncTuiHuoOrder b where a.Billcode like '%366ecTH_%' and a.BillType=45 and a.draft=0 and a.Billcode = b.orderid and b.appkey=@appkey";
            // appkey is bound as a parameter, so only sync rows of the given shop key are joined.
            db.AddInParam("appkey", appkey);
            DataTable dt = db.GetDataTable(strsql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        /// <summary>
        /// 获取待操作的完成单数据(派秒商品)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override DataSet GetOperFinishDataByPM(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // The batch yields two result sets in one DataSet: first the products to upload, then
            // the finished lines to report.
            StringBuilder strSql = new StringBuilder();
            // The first set lists non-deleted products whose parid is the typeid of a row with
            // ParId '00000', and which are missing from EcShopSyncUpLoad_PM_Products or differ
            // from it in fullname or usercode. The second set lists up to 20 lines of checked
            // type-11 bills that have at least one Costom value and no
            // EcShopSyncUpLoad_PM_FinishData row, in ascending billNumberId order.
            strSql.Append(@"
 SELECT 
        typeid ,
        fullname AS productname ,
        usercode AS productno
 FROM   ptype b
 WHERE  b.parid IN ( SELECT typeid
                     FROM   ptype a
                     WHERE  a.ParId = '00000' )
        AND b.[deleted] = 0
        AND ( b.typeid NOT IN ( SELECT  ptypeid
                                FROM    EcShopSyncUpLoad_PM_Products )
              OR b.fullname <> ( SELECT productname
                                 FROM   EcShopSyncUpLoad_PM_Products c
                                 WHERE  b.typeid = c.ptypeid
                               )
              OR b.usercode <> ( SELECT productno
                                 FROM   EcShopSyncUpLoad_PM_Products c
                                 WHERE  b.typeid = c.ptypeid
                               )
            )
 ORDER BY typeid ASC                
 SELECT TOP 20
        a.ID AS salebillid ,
        ( SELECT    typeid
          FROM      ptype
          WHERE     typeid = SUBSTRING(a.ptypeid, 1, 10)
        ) AS ptypeid ,
        ( SELECT    usercode
          FROM      ptype
          WHERE     typeid = SUBSTRING(a.ptypeid, 1, 10)
        ) AS productno ,
        ( SELECT    fullname
          FROM      ptype
          WHERE     typeid = SUBSTRING(a.ptypeid, 1, 10)
        ) AS productname ,
        a.ptypeid AS c_ptypeid ,
        p.UserCode AS c_productno ,
        p.FullName AS c_productname ,
        a.qty ,
        a.SalePrice AS price ,
        a.total ,
        a.TaxPrice ,
        a.TaxTotal ,
        b.BillDate AS finishdate ,
        b.BillNumberId ,
        b.BillCode ,
        c.Costom1 ,
        c.Costom2 ,
        c.Costom3 ,
        c.Costom4 ,
        c.Costom5
 FROM   salebill a
        LEFT JOIN BillIndex b ON a.BillNumberId = b.BillNumberId  --出库单
        LEFT JOIN CustomBillDetailColumns c ON c.BillNumberId = b.BillNumberId
                                               AND c.BillType = b.BillType
                                               AND c.detailId = a.ID
        LEFT JOIN ptype p ON a.PtypeId = p.typeId
        LEFT JOIN EcShopSyncUpLoad_PM_FinishData pm ON a.id = pm.salebillid
 WHERE  b.ifcheck = 't'
        AND b.billtype = 11
        and COALESCE(c.Costom1,c.Costom2,c.Costom3,c.Costom4,c.Costom5) IS NOT NULL
        AND pm.salebillid IS NULL
 ORDER BY b.BillNumberId ASC;
            ");
            // In the second set, ptypeid, productno and productname come from the ptype row keyed
            // by the first ten characters of the line's ptypeid, while the c_ columns describe the
            // line's own product.
            DataSet ds = db.GetDataSet(strSql.ToString());
            // null is returned only when GetDataSet itself returns null. A DataSet with empty
            // tables is passed back unchanged.
            if (ds == null)
            {
                return null;
            }
            else
            {
                return ds;
            }

        }
        /// <summary>
        /// 写入积分兑换关系表，1.先判断是否为积分兑换订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.Software.IntegralModel> InsertIntegral(IDataBase db, List<Raldalin.Models.Model.Software.IntegralModel> list, ShopInfo si)
        {
            return null;
        }
        /// <summary>
        /// 查找ERP所有的订单和没有完成的退货单（ERP版本不瑜伽存储过程实现）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderid"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override DataTable GetOrderNoReturn(IDataBase db, string orderid, int current_page, out int rowCount, out int pageCount)
        {
            // Each page holds 20 rows. Checked sales bills are traced through salebill and
            // orderbill to an OrderIndex of billtype 300 that is listed in EcShopSyncOrder, and
            // whose (order code, bill code) pair is not in EcShopSyncOrderTemp. Rows are returned
            // oldest posttime first.
            db.PageSize = 20;
            //处理订单
            db.AddSelect(@"billindex a1
                        LEFT JOIN salebill b1 ON a1.billnumberid = b1.billnumberid
                        LEFT JOIN orderbill c1 ON b1.orderid = c1.orderid
                        LEFT JOIN OrderIndex d1 ON c1.billNumberID = d1.billNumberId", "a1.BillNumberId");
            // orderid is the sales bill's code and ordertime its posttime.
            db.ColumnNames = "a1.billcode as orderid,a1.posttime as ordertime";
            // An empty orderid adds no code filter. Any other value is matched with Like against
            // a1.billcode.
            if (orderid != "")
            {
                db.AddWhereByTextBox("a1.billcode", orderid, QueryOperator.Like);
            }
            // Each AddFilter call adds one more condition on top of the joined tables.
            db.AddFilter("a1.ifcheck = 't'");
            db.AddFilter("d1.billtype = 300");
            db.AddFilter("d1.billcode IN ( SELECT orderid FROM   [EcShopSyncOrder] )");
            db.AddFilter("d1.billcode + a1.BillCode NOT IN (SELECT  orderid + billnumid AS num FROM    EcShopSyncOrderTemp )");
            db.AddFilter("d1.billcode LIKE '%gallelia_%' OR d1.Comment LIKE '%gallelia_%'");
            db.SortColumnNames = "a1.posttime asc";
            // A page without rows is returned as null.
            DataTable orderTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (orderTable == null || orderTable.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return orderTable;
            }
        }
        /// <summary>
        /// 出库单模式查询订单（ERP版本不瑜伽存储过程实现）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderid"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override DataTable GetOutOrderNoReturn(IDataBase db, string orderid, int current_page, out int rowCount, out int pageCount)
        {
            // Each page holds 20 rows. This query reads BillIndex alone and lists checked type-11
            // bills whose code is in EcShopSyncOrder and not in EcShopSyncOrderTemp at all, oldest
            // posttime first.
            db.PageSize = 20;
            //处理订单
            db.AddSelect("BillIndex a", "a.BillNumberId");
            db.ColumnNames = "a.billcode as orderid,a.posttime as ordertime";
            // An empty orderid adds no code filter. Any other value is matched with Like against
            // the bill code.
            if (orderid != "")
            {
                db.AddWhereByTextBox("a.billcode", orderid, QueryOperator.Like);
            }
            db.AddFilter("a.billcode in (select orderid from EcShopSyncOrder)");
            db.AddFilter("a.billcode not in (select orderid from EcShopSyncOrderTemp)");
            db.AddFilter("a.billtype=11");
            db.AddFilter("a.ifcheck='t'");
            db.AddFilter("a.billcode LIKE '%gallelia_%' OR a.Comment LIKE '%gallelia_%'");
            db.SortColumnNames = "a.posttime asc";
            // A page without rows is returned as null.
            DataTable orderTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (orderTable == null || orderTable.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return orderTable;
            }
        }
    }
}
