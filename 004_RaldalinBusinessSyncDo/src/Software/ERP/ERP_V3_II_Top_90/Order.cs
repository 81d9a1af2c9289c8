/*
 * Imports prepaid top-up records as receipt bills, one transaction per record. Each record's
 * derived bill code is first looked up in BillIndex with the receipt bill type. Only a new record
 * opens a transaction. The transaction resolves the customer unit from the record's user code,
 * writes one BillIndex header, reads back its generated billNumberId and writes one gatheringBill
 * line against the default account. Any failed step rolls the record back. An exception is logged,
 * rolls back the open transaction, and the loop moves on to the next record.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_Top_90
{
    /// <summary>
    ///     订单处理公共方法
    /// </summary>
    public partial class Order : Base.BaseOrder
    {
        /// <summary>
        ///     导入店铺预付款充值明细表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // With no handle passed in, the soft database from DatabaseContext is used. That one
            // handle carries the parameters and the transaction for every record in the loop.
            if (db == null) db = DatabaseContext.GetSoftDB();
            var iCount = 0;
            var _Str = "";
            const string strBillType = "4"; // 收款单
            // Each record gets its own try block and its own transaction, so a failure in one
            // record does not undo records committed earlier in the loop.
            foreach (var item in li)
            {
                // Tracks whether this record's transaction is still open. The catch block then
                // rolls back only when BeginTransaction has run and neither commit nor rollback
                // has followed.
                var inTran = false;
                try
                {
                    // Counts failures in the account lookup and the gatheringBill insert. Any
                    // value above zero later becomes err_flag and a rollback.
                    var bi = 0;

                    #region 检验订单重复性

                    // The bill code is "gallelia_UC_" + UserID + "-" + SerialNumber + "_" + UID;
                    // for example, user 12, serial 7 and UID 35 give "gallelia_UC_12-7_35". The
                    // same string is built again for the insert and the id read-back, so all three
                    // places must change together.
                    db.AddInParam("billcode", string.Concat("gallelia_UC_", item.UserID, "-", item.SerialNumber, "_", item.UID));
                    db.AddInParam("BillType", strBillType);
                    // The duplicate check runs before any transaction is opened, so an already
                    // imported record costs a single query.
                    var ds = db.GetDataTable(@"select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // No matching row means the record is new. A found row sends the record to the
                    // else branch at the end, where its UID is still reported.
                    if (ds == null || ds.Rows.Count == 0)
                    {
                        var err_flag = false;
                        #region 基础数据

                        // The transaction opens before the customer lookup. The lookup, header
                        // insert, id read-back, account lookup and line insert therefore all run
                        // inside the same transaction.
                        db.BeginTransaction();
                        inTran = true;

                        //往来单位
                        var strBtypeid = "";
                        var getbtypebool = false;
                        // When the user code is empty, or has no matching customer unit,
                        // getbtypebool stays false. The record is then rolled back with nothing
                        // written and its UID is left out of the result.
                        if (ValidationHelper.IsNullOrEmpty(item.UserCode.ToString()))
                        {
                            getbtypebool = false;
                        }
                        else
                        {
                            var model = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, item.UserCode.ToString());
                            if (model == null)
                            {
                                getbtypebool = false;
                            }
                            else
                            {
                                getbtypebool = true;
                                strBtypeid = model.BtypeID;
                            }
                        }

                        #endregion 基础数据

                        // Department, salesperson, employee and warehouse all come from the shop
                        // settings. Only the customer unit depends on the record itself.
                        if (getbtypebool)
                        {
                            //1:获取会计月份编核
                            var strPeriod = ECSyncFactory.GetConfig().GetPeriod(db);

                            //2:部门
                            var strDtypeid = si.DtypeID;

                            //3:业务员
                            var strStypeid = si.StypeID;

                            //4:职员
                            var strEtypeid = si.EtypeID;

                            //5:仓库
                            var strKtypeid = si.KtypeID;

                            #region 写表

                            db.AddInParam("BillCode", String.Concat("gallelia_UC_", item.UserID, "-", item.SerialNumber, "_", item.UID));
                            db.AddInParam("BillDate", item.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", strBillType);
                            // Explain and Comment both receive the description cut to its first
                            // 150 characters. For example, a 200-character description keeps
                            // characters 0 to 149. The same cut is applied again to the
                            // gatheringBill comment.
                            db.AddInParam("Explain", item.Description.Length > 150 ? item.Description.Substring(0, 150) : item.Description);
                            db.AddInParam("Comment", item.Description.Length > 150 ? item.Description.Substring(0, 150) : item.Description);
                            db.AddInParam("BtypeId", strBtypeid);
                            db.AddInParam("EtypeId", strEtypeid);
                            db.AddInParam("Ktypeid", strKtypeid);
                            db.AddInParam("STypeID", strStypeid);
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", strPeriod);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", strDtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", "");
                            db.AddInParam("PackWay", "");
                            // An empty shop tax setting is stored as "0". Any other value of the
                            // setting is passed through as it is.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", "");
                            db.AddInParam("totalmoney", item.BMoney);        // 回款金额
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
                            db.AddInParam("CID", 1);
                            db.AddInParam("rate", 1);
                            // totalmoney and NTotalMoney carry the same record amount with rate 1.
                            // totalinmoney and totalqty stay zero because this bill has no goods
                            // lines.
                            db.AddInParam("NTotalMoney", item.BMoney);
                            // Some listed columns are filled without their own parameter: alertday
                            // gets the literal 9999 and atypeid an empty string. DealBTypeID
                            // reuses @btypeid, so the dealing unit is always the same as the
                            // customer unit.
                            const string strBillSql = @"INSERT INTO [BillIndex] 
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

                            #endregion 写表

                            // A failed header insert sets err_flag and skips the read-back and the
                            // gatheringBill step completely.
                            if (!db.ExecSQL(strBillSql))
                            {
                                err_flag = true;
                            }
                            else
                            {
                                var orderbillid = "";
                                db.AddInParam("billcode", string.Concat("gallelia_UC_", item.UserID, "-", item.SerialNumber, "_", item.UID));
                                db.AddInParam("BillType", strBillType);
                                // The new header's id is read back by the same bill code and bill
                                // type, taking the highest billNumberId if several rows match.
                                // That id becomes the BillNumberId of the gatheringBill line.
                                var dsbn = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                // An empty read-back sets err_flag here and nothing clears it
                                // later. The record therefore ends in a rollback even though the
                                // account lookup and line insert below still run.
                                if (dsbn == null || dsbn.Rows.Count == 0)
                                {
                                    err_flag = true;
                                }
                                else
                                {
                                    orderbillid = dsbn.Rows[0]["billNumberId"].ToString();
                                }

                                #region 写收款明细表

                                var defaultatypeid = "";
                                // The default account comes from GetDefaultAtype. A null or empty
                                // result is counted as a failure through bi, so the record is
                                // rolled back rather than written without an account.
                                var dtatype = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                if (dtatype == null || dtatype.Rows.Count == 0)
                                {
                                    bi++;
                                }
                                else
                                {
                                    // The account id is taken from the nid column of the first row
                                    // returned.
                                    defaultatypeid = dtatype.Rows[0]["nid"].ToString();
                                    db.AddInParam("BillNumberId", orderbillid);
                                    db.AddInParam("Comment", item.Description.Length > 150 ? item.Description.Substring(0, 150) : item.Description);
                                    db.AddInParam("AtypeId", defaultatypeid);
                                    db.AddInParam("total", item.BMoney);
                                    db.AddInParam("TeamNo", "");
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("Stypeid", strStypeid);
                                    db.AddInParam("ntotal", item.BMoney);
                                    db.AddInParam("vipcardid", -1);
                                    // The line repeats the record amount in total and ntotal, so
                                    // the header and its single line carry the same amount.
                                    var blog1 = db.ExecSQL(@"insert into gatheringBill(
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
                                    if (!blog1)
                                    {
                                        bi++;
                                    }
                                    else
                                    {
                                        // iCount rises only when no failure has been counted for
                                        // this record. Its value does not feed into the returned
                                        // string.
                                        if (bi <= 0)
                                        {
                                            iCount++;
                                        }
                                    }
                                }

                                #endregion 写收款明细表

                                // bi folds the account and line failures into err_flag, which is
                                // the single switch for commit or rollback below.
                                if (bi > 0)
                                {
                                    err_flag = true;
                                }
                            }

                            // Both outcomes clear inTran afterwards, so the catch block will not
                            // call RollbackTransaction a second time for this record.
                            if (err_flag)
                                db.RollbackTransaction();
                            else
                            {
                                db.CommitTransaction();
                                // The UID is listed only when the bill was committed.
                                _Str += item.UID + ",";
                            }
                            inTran = false;
                        }
                        else
                        {
                            // No customer unit was resolved. The transaction is rolled back having
                            // written nothing, and the UID is not added.
                            db.RollbackTransaction();
                            inTran = false;
                        }
                    }
                    else
                    {
                        // An already imported record is reported in the same way as a newly
                        // committed one, with no write of any kind.
                        _Str += item.UID + ",";
                    }

                    #endregion 检验订单重复性
                }
                catch (Exception ex)
                {
                    // Only the exception message is written to the log; neither the UID nor a
                    // stack trace is included.
                    var logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog();
                    if (inTran)
                        db.RollbackTransaction();
                }
            }
            _Str = StringHelper.LostStr(_Str, ",");
            // The result is a comma-separated list of handled UIDs. Items that were rolled back
            // or whose processing threw an exception are left out.
            return _Str;
        }
    }
}
