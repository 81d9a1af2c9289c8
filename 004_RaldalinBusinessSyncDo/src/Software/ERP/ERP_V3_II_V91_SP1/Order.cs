/*
 * Writes web-shop records into accounting tables. Top-ups go into BillIndex plus gatheringBill,
 * returns into BillIndex plus saleBackBill, and orders into either OrderIndex plus OrderBill or
 * BillIndex plus SaleBill, depending on the shop's softordertype. Each record is first checked
 * against its bill code, then written in its own transaction on the shared db object. A failed
 * step raises a rollback flag, and a thrown exception is logged and rolled back. Private helpers
 * supply unit, cargo and account ids with fixed fallbacks. Top-up and return imports return a
 * comma-joined id list; order imports return an XML status document.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V91_SP1
{
    /// <summary>
    /// ERP v3. II V91 SP1 SQL版网店订单与赠送单之间的操作
    /// </summary>
    public class Order : Base.BaseOrder
    {
        #region 存预存款
        /// <summary>
        /// 存预存款
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportWebUserChargeLog(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, List<Raldalin.Models.Model.WebUserChargeLog> li, Raldalin.Models.Model.ShopInfo si)
        {
            // A null db falls back to the soft database from DatabaseContext. Every query, insert
            // and per-log transaction below then runs on that one object, with the parameters for
            // each statement added through AddInParam just before the statement that binds them.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int errorcount = 0;
            // Collects the UID of each log that is committed here or found already present, with a
            // comma after each. A log that is rolled back or throws is left out, so it does not
            // appear in the returned string.
            string sucids = "";

            // The fixed bill type 4 is used by the existence check, the header insert and the id
            // readback. Together with the bill code it identifies a top-up bill, so changing it in
            // only one of those places would hide existing bills from the check.
            string billtype = "4";

            foreach (Raldalin.Models.Model.WebUserChargeLog log in li)
            {
                // Set only once BeginTransaction has run, so the catch block rolls back only a
                // transaction that was actually opened. A failure during the existence check
                // reaches the catch with no transaction to undo.
                bool inTran = false;
                try
                {
                    // Counts failed steps in the gatheringBill part despite its name. Any count
                    // above zero is turned into the rollback flag further down.
                    int tran_isSucceed = 0;

                    //IMPORTANT:判断是否插入预存款是通过billcode+billtype
                    db.AddInParam("billcode", "gallelia_UC_" + log.UserID + "-" + log.SerialNumber + "_" + log.UID);
                    db.AddInParam("BillType", billtype);
                    // Binds the bill code built above from the fixed prefix, UserID, a dash,
                    // SerialNumber, an underscore and UID. For UserID 7, SerialNumber 12 and UID 5
                    // the tail after the prefix is 7-12_5. The same string is rebuilt for the
                    // insert and the id readback, so all three must change together.
                    DataTable dtexist = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // No row means the top-up is new and gets written. A row means it was imported
                    // earlier, so the else branch only reports the UID as done. A null table from
                    // GetDataTable is treated the same as an empty one.
                    if (dtexist == null || dtexist.Rows.Count == 0)//order not exist
                    {
                        // Rollback flag for this log. Any failing step below sets it, and it is
                        // read once at the end to choose between RollbackTransaction and
                        // CommitTransaction.
                        bool hadTran = false;

                        // The transaction opens only after the existence check, so the check
                        // itself runs outside it. The header insert and the gatheringBill insert
                        // that follow are committed or undone together.
                        db.BeginTransaction();//begin transaction 
                        inTran = true;

                        string btypeid = "";
                        bool b = false;
                        // A top-up is written only when the log's UserCode matches a local
                        // customer. Unlike the order imports, there is no fallback to the shop's
                        // default customer. A null UserCode makes ToString throw, which the catch
                        // block logs and rolls back.
                        if (ValidationHelper.IsNullOrEmpty(log.UserCode.ToString()))
                        {
                            b = false;
                        }
                        else
                        {
                            //根据UserCode查询本地客户资料,如果有相同客户编码 则保存btypeid
                            Raldalin.Models.Model.BtypeInfo localbtypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, log.UserCode.ToString());
                            if (localbtypeinfo == null)
                            {
                                b = false;
                            }
                            else
                            {
                                b = true;
                                // The matched customer's BtypeID is bound as BtypeId. Through the
                                // same @btypeid placeholder it also fills DealBTypeID in the
                                // header insert.
                                btypeid = localbtypeinfo.BtypeID;
                            }
                        }
                        // With b false nothing has been written yet. The else branch rolls back
                        // the empty transaction and leaves this UID out of the result.
                        if (b)
                        {
                            // The accounting period is read inside the open transaction and stored
                            // on the header.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);

                            // Department, stype, employee and store ids all come straight from the
                            // shop settings. Top-ups do not look up employee or store by code, as
                            // the order and return imports do.
                            string _dtypeid = si.DtypeID;
                            string _stypeid = si.StypeID;
                            string _etypeid = si.EtypeID;
                            string _ktypeid = si.KtypeID;


                            db.AddInParam("BillCode", "gallelia_UC_" + log.UserID + "-" + log.SerialNumber + "_" + log.UID);

                            // Only the date part of Createtime is stored, formatted as yyyy-MM-dd;
                            // the time of day is dropped.
                            db.AddInParam("BillDate", log.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", billtype);
                            // Explain and Comment both receive Description cut to at most 150
                            // characters. A 200-character description keeps its first 150, and a
                            // 40-character one is kept whole. A null Description throws here and
                            // ends in the catch block.
                            db.AddInParam("Explain", log.Description.Length > 150 ? log.Description.Substring(0, 150) : log.Description);
                            db.AddInParam("Comment", log.Description.Length > 150 ? log.Description.Substring(0, 150) : log.Description);
                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", _etypeid);
                            db.AddInParam("Ktypeid", _ktypeid);
                            db.AddInParam("STypeID", _stypeid);
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", _dtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", "");
                            db.AddInParam("PackWay", "");
                            // Tax falls back to the string 0 when the shop's importordertax is
                            // null or empty. Otherwise the shop value is stored unchanged.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", "");
                            // totalmoney and NTotalMoney both carry the top-up amount BMoney.
                            // Quantity and in-money are bound as zero because no item lines are
                            // written for a top-up.
                            db.AddInParam("totalmoney", log.BMoney);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("totalqty", 0);
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);
                            // checkTime is the time of the import run, not the log's Createtime.
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", "");
                            db.AddInParam("OtherInOutType", "-1");
                            db.AddInParam("CID", 1);
                            db.AddInParam("rate", 1);
                            db.AddInParam("NTotalMoney", log.BMoney);

                            // alertday is written as the literal 9999 and atypeid as an empty
                            // string in the VALUES list rather than through parameters.
                            // DealBTypeID reuses @btypeid, so it always equals the customer
                            // column.
                            string insertstr = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId], STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,rate,NTotalMoney,DealBTypeID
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
                                                          @DtypeId, @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@rate,@NTotalMoney,@btypeid
                                                        )";

                            //插入BillIndex主表
                            bool flag0 = db.ExecSQL(insertstr);

                            // A failed header insert skips the readback and gatheringBill steps
                            // entirely. The flag makes the end of this branch roll back.
                            if (!flag0)
                            {
                                hadTran = true;
                            }
                            else
                            {
                                string billNumberId = "";
                                db.AddInParam("billcode", "gallelia_UC_" + log.UserID + "-" + log.SerialNumber + "_" + log.UID);
                                db.AddInParam("BillType", billtype);
                                // Reads back the new header's billNumberId by bill code and type,
                                // taking the highest one if several rows match. That id is the key
                                // tying the gatheringBill row to this header.
                                DataTable billNumberIdDataTable = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                if (billNumberIdDataTable == null || billNumberIdDataTable.Rows.Count == 0)
                                {
                                    // The rollback flag is set here, yet the account lookup and
                                    // gatheringBill insert below still run with an empty
                                    // billNumberId. The rollback at the end discards whatever they
                                    // write.
                                    hadTran = true;
                                }
                                else
                                {
                                    billNumberId = billNumberIdDataTable.Rows[0]["billNumberId"].ToString();
                                }
                                #region
                                string atypeid = "";
                                // GetDefaultAtype supplies the account row, and its nid column
                                // becomes the AtypeId of the gatheringBill line. No row counts as
                                // a failed step and therefore forces a rollback.
                                DataTable dtAtype = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                if (dtAtype == null || dtAtype.Rows.Count == 0)
                                {
                                    tran_isSucceed = tran_isSucceed + 1;
                                }
                                else
                                {
                                    atypeid = dtAtype.Rows[0]["nid"].ToString();

                                    // The gatheringBill line mirrors the header. It uses the same
                                    // 150-character Description cut, BMoney as both total and
                                    // ntotal, the shop's stype, and vipcardid -1.
                                    db.AddInParam("BillNumberId", billNumberId);
                                    db.AddInParam("Comment", log.Description.Length > 150 ? log.Description.Substring(0, 150) : log.Description);
                                    db.AddInParam("AtypeId", atypeid);
                                    db.AddInParam("total", log.BMoney);
                                    db.AddInParam("TeamNo", "");
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("Stypeid", _stypeid);
                                    db.AddInParam("ntotal", log.BMoney);
                                    db.AddInParam("vipcardid", -1);

                                    bool flag1 = db.ExecSQL(@"insert into gatheringBill(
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
                                    // A failed gatheringBill insert counts as a failed step, so
                                    // the header inserted above is undone with it.
                                    if (!flag1)
                                    {
                                        tran_isSucceed = tran_isSucceed + 1;
                                    }
                                    else
                                    {
                                        if (tran_isSucceed <= 0)
                                        {
                                            errorcount++;
                                        }
                                    }
                                }
                                // Turns any failed step in this region into the rollback flag. A
                                // missing account row or a failed line insert therefore undoes the
                                // header too.
                                if (tran_isSucceed > 0)
                                {
                                    hadTran = true;
                                }



                                #endregion
                            }
                            // The single decision point for the whole top-up: the header and its
                            // gatheringBill line are either both committed or both rolled back.
                            if (hadTran)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                // The UID is added only when the transaction was committed.
                                sucids += log.UID.ToString() + ",";
                            }
                        }
                        else
                        {
                            // Reached when no local customer matched. Nothing was inserted, so the
                            // rollback only closes the transaction, and the UID stays out of the
                            // result.
                            db.RollbackTransaction();
                        }

                    }
                    else //order has exist
                    {
                        // An already-imported top-up counts as done. Rerunning the import with the
                        // same logs reports the same UIDs without writing a second bill.
                        sucids += log.UID.ToString() + ",";
                    }




                }
                catch (Exception exp)
                {
                    // Any exception in this iteration, from a database call or a null field, rolls
                    // back only if a transaction was opened. The message is then logged and the
                    // loop moves on to the next log without adding this UID.
                    if (inTran) db.RollbackTransaction();
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(exp.Message);
                    logger.WriteLog(LogType.Error);
                }


            }
            // The comma-joined UID list passes through StringHelper.LostStr with the comma
            // separator before it is returned to the caller.
            sucids = Raldalin.Infrastructure.Utilities.StringHelper.LostStr(sucids, ",");
            return sucids;
        }
        #endregion

        #region 导入退货订单
        /// <summary>
        /// 导入退货订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, List<Raldalin.Models.Model.OrderInfo> li, Raldalin.Models.Model.ShopInfo si)
        {
            // Uses the same null-db fallback as the top-up import. Each return order below gets
            // its own existence check and its own transaction on this db.
            if (db == null) db = DatabaseContext.GetSoftDB();
            int errorcount = 0;
            // Collects RID values, not OrderID, for returns that were committed or found already
            // present.
            string sucids = "";

            // Return bills use the fixed bill type 45 for the existence check, the header insert,
            // the id readback and the GetAtypeid lookup. All four must agree.
            string billtype = "45";

            foreach (Raldalin.Models.Model.OrderInfo o in li)
            {
                // Set after BeginTransaction so the catch block only rolls back when a transaction
                // exists for this return.
                bool inTran = false;
                try
                {
                    int tran_isSucceed = 0;
                    // The return bill code is "galleliaTH_" + OrderID + "_" + RID. For example,
                    // order 9001 with RID 3 gives "galleliaTH_9001_3". The same string is rebuilt
                    // for the insert, the id lookup and the success record, so all of them must
                    // stay in step.
                    db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                    db.AddInParam("BillType", billtype);
                    // The existence check looks in BillIndex for the return bill code under bill
                    // type 45. A null or empty table means the return is new.
                    DataTable dtexist = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dtexist == null || dtexist.Rows.Count == 0)//order not exist
                    {
                        bool hadTran = false;

                        // The transaction opens after the existence check and covers the header,
                        // every line insert, the success records passed this db and the final
                        // total update.
                        db.BeginTransaction();//begin transaction 
                        inTran = true;

                        string period = ECSyncFactory.GetConfig().GetPeriod(db);

                        #region 计算字段
                        // Department and stype start from the shop settings. The stype may be
                        // replaced below when the order's store code matches a local store.
                        string _dtypeid = si.DtypeID;
                        string _stypeid = si.StypeID;
                        //如果客户名称在客户资料里存在，则使用以前的用户

                        string _btypeid = "";
                        // Customer resolution: an empty MemberCode, or one with no local match,
                        // falls back to the shop's BtypeID, so every return gets a customer. A
                        // null MemberCode makes ToString throw and ends in the catch block.
                        if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                        {
                            _btypeid = si.BtypeID;
                        }
                        else
                        {
                            Raldalin.Models.Model.BtypeInfo localbtypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                            if (localbtypeinfo == null)
                            {
                                _btypeid = si.BtypeID;
                            }
                            else
                            {
                                _btypeid = localbtypeinfo.BtypeID;
                            }
                        }

                        string _etypeid = "";
                        // Employee resolution works the same way. The order's Employee value is
                        // looked up as a user code, and an empty value or no match uses the shop's
                        // EtypeID.
                        if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                        {
                            _etypeid = si.EtypeID;
                        }
                        else
                        {
                            Raldalin.Models.Model.EmployeeInfo localEmployeeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                            if (localEmployeeinfo == null)
                            {
                                _etypeid = si.EtypeID;
                            }
                            else
                            {
                                _etypeid = localEmployeeinfo.EtypeID;
                            }
                        }

                        string _ktypeid = "";
                        // Store resolution by KUserCode. A match replaces both the store id and
                        // the stype id, so GetAtypeid and every line use the matched store's stype
                        // rather than the shop's.
                        if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                        {
                            _ktypeid = si.KtypeID;
                        }
                        else
                        {
                            Raldalin.Models.Model.KtypeInfo localKtypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                            if (localKtypeinfo == null)
                            {
                                _ktypeid = si.KtypeID;
                            }
                            else
                            {
                                _ktypeid = localKtypeinfo.KtypeID;
                                _stypeid = localKtypeinfo.StypeID;
                            }
                        }

                        // Must run after the store lookup because it takes the possibly replaced
                        // stype. If BillAtype has no row for bill type 45 and that stype, the
                        // result is an empty string, which is stored as ATypeID1.
                        string _atypeid = GetAtypeid(db, _stypeid, billtype);
                        // Cargo id for the resolved store, defaulting to 1 when CargoType has no
                        // row. All lines of this return get the same value.
                        string currentcargo = GetCurrentCargoID(db, _ktypeid);
                        #endregion

                        db.AddInParam("BillCode", "galleliaTH_" + o.OrderID + "_" + o.RID);

                        // Only the date of CreateTime is kept, in yyyy-MM-dd form.
                        db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", billtype);
                        // BuyerMemo is cut to 150 characters for Explain. A null BuyerMemo throws
                        // on Length and ends the return in the catch block.
                        string explain50 = o.BuyerMemo;
                        if (explain50.Length > 150) explain50 = explain50.Substring(0, 150);
                        db.AddInParam("Explain", explain50);

                        // The header comment starts with a fixed prefix. Each shop flag equal to
                        // the string 1 appends a labelled segment followed by a space; any other
                        // value, including null, adds nothing. With only orderno set, order 9001
                        // gives the prefix, the order-number label, 9001 and a trailing space.
                        string comment200 = "gallelia:";
                        if (si.payname == "1")
                        {
                            comment200 += "付款方式：" + o.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            comment200 += "订单号：" + o.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment200 += "收货人：" + o.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment200 += "手机：" + o.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment200 += "电话：" + o.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment200 += "收货地址：" + o.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            // The delivery segment joins DlyName and DeliveryTime with no
                            // separator between them.
                            comment200 += "配送方式：" + o.DlyName + o.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment200 += "物流配送费：" + o.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment200 += "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment200 += "经手人：" + o.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment200 += "运单号：" + o.TravelNo + " ";
                        }
                        if (ValidationHelper.IsNullOrEmpty(comment200))
                        {
                            comment200 = "网店销售订货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee + "";
                        }
                        // The assembled comment passes through SubOrderCommentLength with a limit
                        // of 250 before it is bound. The same limited text is reused on every line
                        // below.
                        comment200 = SubOrderCommentLength(comment200, 250);
                        db.AddInParam("Comment", comment200);

                        db.AddInParam("BtypeId", _btypeid);
                        db.AddInParam("EtypeId", _etypeid);
                        db.AddInParam("Ktypeid", _ktypeid);
                        db.AddInParam("STypeID", _stypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", _dtypeid);
                        db.AddInParam("draft", true);
                        // TEL is bound to DlyName and waybillcode to TravelNo, taken from the
                        // order as they are.
                        db.AddInParam("TEL", o.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", o.TravelNo);
                        db.AddInParam("totalinmoney", 0);
                        // totalmoney starts as FinalFee. When every line succeeds, it is replaced
                        // after the loop by the sum of the lines' tax-inclusive totals, while
                        // Ntotalmoney keeps FinalFee.
                        db.AddInParam("totalmoney", o.FinalFee);
                        db.AddInParam("totalqty", o.ItemsQty);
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
                        // DealBTypeID receives the same resolved customer id as BtypeId.
                        db.AddInParam("DealBTypeID", _btypeid);
                        db.AddInParam("Ntotalmoney", o.FinalFee);
                        db.AddInParam("ATypeID1", _atypeid);
                        db.AddInParam("Rate", "1");

                        // In this header alertday is the literal 3 and atypeid an empty literal.
                        // The account from GetAtypeid goes to ATypeID1, Rate is bound as the
                        // string 1, and packway gets the empty PackWay parameter.
                        string insertstr = @"
INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate],
                           [Billcode], [billtype], [totalmoney],
                           [totalinmoney], [totalqty], [period], [Checke],
                           [RedWord], [comment], [explain], [Tax], [OrderId],
                           [waybillcode], [TEL], [DtypeId], STypeID, ifcheck,
                           ptypeid, ktypeid2, vipCZMoney, ktypeid3, checkTime,
                           IfAudit, Assessor, Audit_explain, OtherInOutType,
                           alertday, atypeid, draft, CID, DealBTypeID,
                           Ntotalmoney, ATypeID1,Rate,packway)
VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype,
          @totalmoney, @totalinmoney, @totalqty, @period, @Checke, @RedWord,
          @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId,
          @STypeID, @ifcheck, @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3,
          @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType, 3,
          '', @draft, @CID, @DealBTypeID, @Ntotalmoney, @ATypeID1,@Rate,@PackWay
        )
";

                        bool flag0 = db.ExecSQL(insertstr);
                        if (!flag0)
                        {
                            // A failed header insert skips the readback and all lines; the flag
                            // rolls the return back at the end.
                            hadTran = true;
                        }
                        else
                        {
                            string billNumberId = "";
                            db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                            db.AddInParam("BillType", billtype);
                            // Reads back the new header's id by bill code and bill type 45, taking
                            // the highest billNumberId when several match. Every saleBackBill line
                            // is keyed by it.
                            DataTable billNumberIdDataTable = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (billNumberIdDataTable == null || billNumberIdDataTable.Rows.Count == 0)
                            {
                                // The flag is set, but the item loop still runs with an empty
                                // billNumberId. The final rollback discards those writes.
                                hadTran = true;
                            }
                            else
                            {
                                billNumberId = billNumberIdDataTable.Rows[0]["billNumberId"].ToString();
                            }
                            List<Raldalin.Models.Model.OrderItemInfo> items = o.OrderItems;
                            // A return with no items sets the rollback flag, so a header without
                            // lines is never committed.
                            if (items == null || items.Count == 0)
                            {
                                hadTran = true;
                            }
                            else
                            {
                                // Running sum of the tax-inclusive totals of lines whose insert
                                // succeeded. It becomes the header totalmoney only when the whole
                                // return succeeds.
                                decimal alltotal = 0;
                                foreach (Raldalin.Models.Model.OrderItemInfo i in items)
                                {
                                    string itemptypeid = "";

                                    //根据商品ProductNo查询本地商品资料,如果有相同商品编码 则保存ptypeid
                                    Raldalin.Models.Model.ProductInfo localproductinfo = ECSyncFactory.GetProduct().GetProductInfo(db, i.Goods.ProductNo);
                                    // An item whose ProductNo has no local product counts as a
                                    // failure and is reported through InsertIntoNotSucOrders with
                                    // the order, goods, product and shop key. The loop continues,
                                    // so each missing product in the return is reported, but the
                                    // return as a whole is rolled back later.
                                    if (localproductinfo == null)
                                    {
                                        tran_isSucceed = tran_isSucceed + 1;
                                        new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID,
                                            i.Goods.GoodsID.ToString(), i.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + i.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", o.CreateTime.ToString("yyyy-MM-dd"));
                                    }
                                    else
                                    {
                                        // The local ProductID becomes the ptypeid used by both
                                        // unit lookups and by the line insert.
                                        itemptypeid = localproductinfo.ProductID.ToString();

                                        // Two unit lookups are made. The default unit from
                                        // PType_Units_Ext is always bound as UnitID, and the sale
                                        // unit with its rate feeds the M fields.
                                        string ptypeUnitid = GetCurrentPtypeUnitID(db, itemptypeid);
                                        DataTable ptypeuniifo = GetCurrentPtypeMUnitID(db, itemptypeid);
                                        string unitId = "0";
                                        string mqty = "1";
                                        string mrate = "1";
                                        // Without a sale-unit row, the M fields use the default
                                        // unit, the item quantity unchanged and rate 1. With one,
                                        // MQty is Qty divided by the rate, formatted to two
                                        // decimals: Qty 12 at rate 6 gives 2.00, and Qty 10 at
                                        // rate 3 gives 3.33. A rate of 0 throws on the division
                                        // and ends the return in the catch block.
                                        if (ptypeuniifo == null || ptypeuniifo.Rows.Count == 0)
                                        {
                                            unitId = ptypeUnitid;
                                            mqty = i.Qty.ToString(); ;
                                        }
                                        else
                                        {
                                            unitId = ptypeuniifo.Rows[0]["unitsid"].ToString();
                                            mqty = (i.Qty / decimal.Parse(ptypeuniifo.Rows[0]["rate"].ToString())).ToString("0.00");
                                            mrate = (ptypeuniifo.Rows[0]["rate"].ToString());
                                        }
                                        db.AddInParam("MUnitID", unitId);
                                        db.AddInParam("MQty", mqty);
                                        db.AddInParam("MUnitRate", mrate);

                                        db.AddInParam("billNumberID", billNumberId);
                                        db.AddInParam("ptypeid", itemptypeid);
                                        db.AddInParam("qty", i.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);

                                        decimal pricetaxs = 0.00M;
                                        decimal totaltax = 0.00M;
                                        string itemtax = i.Tax;
                                        // The line tax rate comes from the item. An empty, 0 or
                                        // 0.00 value falls back to the shop's importordertax, and
                                        // to 0 when that is also empty or 0.
                                        if (ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                itemtax = "0";
                                            }
                                            else
                                            {
                                                itemtax = si.importordertax;
                                            }
                                        }
                                        // At zero tax, the tax-inclusive price and total equal the
                                        // untaxed ones and no tax money is bound. Otherwise the
                                        // rate is a percentage: Price 100 and Total 200 at tax 13
                                        // give tax price 113, tax total 226 and tax money 26.
                                        // Returns always derive these from the rate; the item's
                                        // own PriceTax and TotalTax are not read here.
                                        if (ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                        {
                                            pricetaxs = i.Price;
                                            totaltax = i.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            pricetaxs = i.Price + i.Price * decimal.Parse(itemtax) / 100;
                                            totaltax = i.Total + i.Total * decimal.Parse(itemtax) / 100;
                                            db.AddInParam("TaxMoney", i.Total * decimal.Parse(itemtax) / 100);
                                            db.AddInParam("NTaxMoney", i.Total * decimal.Parse(itemtax) / 100);
                                        }

                                        // The untaxed price fills the sale, discount, N and M
                                        // price fields alike. With discount bound as 1, the
                                        // discount price equals the sale price.
                                        db.AddInParam("total", i.Total);
                                        db.AddInParam("DiscountPrice", i.Price);
                                        db.AddInParam("SalePrice", i.Price);
                                        db.AddInParam("NSalePrice", i.Price);
                                        db.AddInParam("NSaleTotal", i.Total);
                                        db.AddInParam("NDiscountPrice", i.Price);
                                        db.AddInParam("NTotal", i.Total);
                                        db.AddInParam("NTaxPrice", pricetaxs);
                                        db.AddInParam("NTaxTotal", totaltax);
                                        db.AddInParam("MSalePrice", i.Price);
                                        db.AddInParam("MDiscountPrice", i.Price);
                                        db.AddInParam("MTaxPrice", pricetaxs);

                                        decimal mqtys = 0.00M;
                                        decimal mtaxprices = 0.00M;
                                        // The Cur M prices scale the untaxed and tax-inclusive
                                        // unit prices by the sale-unit rate. Rate 6 with price 10
                                        // gives 60, and with tax price 11.3 gives 67.8. If the
                                        // rate string does not parse, both fall back to 0 instead
                                        // of failing the line.
                                        try
                                        {
                                            mqtys = decimal.Parse(mrate) * i.Price;
                                            mtaxprices = decimal.Parse(mrate) * pricetaxs;
                                        }
                                        catch
                                        {
                                            mqtys = 0.00M;
                                            mtaxprices = 0.00M;
                                        }
                                        db.AddInParam("CurMSalePrice", mqtys);
                                        db.AddInParam("CurMDiscountPrice", mqtys);
                                        db.AddInParam("CurMTaxPrice", mtaxprices);
                                        db.AddInParam("TaxPrice", pricetaxs);
                                        db.AddInParam("TaxTotal", totaltax);

                                        // Each return line repeats the header comment, again
                                        // limited through SubOrderCommentLength to 250.
                                        db.AddInParam("Comment", SubOrderCommentLength(comment200, 250));

                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal",  i.Total) ;
                                        db.AddInParam("Tax", itemtax);
                                        db.AddInParam("KTypeID", _ktypeid);
                                        db.AddInParam("Stypeid", _stypeid);
                                        // OutFactoryDate is the time of the import run for every
                                        // line.
                                        db.AddInParam("OutFactoryDate", DateTime.Now);

                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);
                                        db.AddInParam("CargoID", currentcargo);
                                        // UnitID is always the default unit, while MUnitID may be
                                        // the sale unit chosen above. A product with no default
                                        // unit row gets the string 0 here.
                                        db.AddInParam("UnitID", ptypeUnitid);

                                        bool flag2 = db.ExecSQL(@"insert into saleBackBill(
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
                                        // A failed line insert counts as a failed step. The loop
                                        // still goes on to the remaining items, and the rollback
                                        // happens after it.
                                        if (!flag2)
                                        {
                                            tran_isSucceed = tran_isSucceed + 1;
                                        }
                                        else
                                        {
                                            // Only lines whose insert succeeded add their
                                            // tax-inclusive total to the running sum.
                                            alltotal = alltotal + totaltax;
                                            //插入成功后 插入文档 供明细查询用
                                            if (new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + o.OrderID + "_" + o.RID,
                                                i.Goods.GoodsID.ToString(), i.Goods.ProductID.ToString(), si.AppKey, o.RID))
                                            {
                                                if (tran_isSucceed <= 0)
                                                {
                                                    errorcount++;
                                                }
                                            }
                                            else
                                            {
                                                // A false result from InsertIntoSucTuiHuoOrders
                                                // counts as a failed step just like a failed line
                                                // insert, so the whole return is rolled back.
                                                tran_isSucceed = tran_isSucceed + 1;
                                            }
                                        }
                                    }

                                }
                                // After the loop, any failed line or success record rolls back the
                                // whole return. On success, the header totalmoney is overwritten
                                // with the sum: lines with tax totals 226 and 113 give 339,
                                // whatever FinalFee was.
                                if (tran_isSucceed > 0)
                                {
                                    hadTran = true;
                                }
                                else
                                {
                                    db.AddInParam("_alltotal", alltotal);
                                    db.AddInParam("billNumberId", billNumberId);
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal where billNumberId=@billNumberId");
                                }
                            }
                        }

                        // The header, all saleBackBill lines and the total update are committed or
                        // rolled back together.
                        if (hadTran)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            // The RID is reported only when the transaction was committed.
                            sucids += o.RID + ",";
                        }
                    }
                    else //order has exist
                    {
                        // A return already in BillIndex counts as done, so its RID is reported
                        // again without writing anything.
                        sucids += o.RID + ",";
                    }


                }
                catch (Exception exp)
                {
                    // Any exception rolls back an opened transaction, logs the message and
                    // continues with the next return. Its RID is not reported.
                    if (inTran) db.RollbackTransaction();
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(exp.Message);
                    logger.WriteLog(LogType.Error);
                }


            }
            // The RID list passes through StringHelper.LostStr with the comma separator before it
            // is returned.
            sucids = Raldalin.Infrastructure.Utilities.StringHelper.LostStr(sucids, ",");
            return sucids;
        }
        #endregion

        #region 导入或导出订单(软件选择是导出赠送单还是出库单)
        /// <summary>
        /// 导入或导出订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public override string ImportOrder(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, List<Raldalin.Models.Model.OrderInfo> li, Raldalin.Models.Model.ShopInfo si, string source)
        {
            // Same null-db fallback as the other imports. The db is then shared with
            // InsertOrderZengSongDan_ERP or InsertOrderChuKuDan_ERP1 when the work is handed over
            // to them.
            if (db == null) db = DatabaseContext.GetSoftDB();
            // A softordertype of 1 keeps processing here and writes order bills to OrderIndex and
            // OrderBill. Any other value, including null, hands the whole list to
            // InsertOrderChuKuDan_ERP1, which writes sale bills to BillIndex and SaleBill.
            if (si.softordertype == "1")//赠送单
            {
                string sucids = "";
                int errorcount = 0;
                // The result is an XML document with one Order element per processed order,
                // carrying its OrderID and a status code. body wraps all accumulated elements once
                // the loop ends.
                string body = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string bodysub = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder sb = new StringBuilder();

                // The bill type comes from GetVchType for this shop rather than from a fixed
                // value. It is used for the existence check, the header insert and the id
                // readback.
                string billtype = ECSyncFactory.GetConfig().GetVchType(si);
                //剔除已经存在的
                li = InterruptOrders(li);
                // Iterates over the list returned by InterruptOrders, which replaces the caller's
                // list before any order is written.
                foreach (Raldalin.Models.Model.OrderInfo o in li)
                {
                    // Orders whose OrderType is rede go to InsertOrderZengSongDan_ERP, and
                    // whatever string it returns is appended to the same builder. A null OrderType
                    // throws here, outside any try block, so the exception leaves this method.
                    if (o.OrderType.ToString() == "rede")
                    {
                        sb.Append(InsertOrderZengSongDan_ERP(db, o, si, source));
                    }
                    else
                    {
                        // Status for this order. It starts at 1 and is replaced as failures occur:
                        // 5 for a failed or missing header and for a thrown exception, 6 for an
                        // order with no items, 2 for failed lines. A later failure overwrites an
                        // earlier code, so a missing header followed by no items ends as 6.
                        string tempstr = "1";
                        bool inTran = false;
                        #region 插入订货单
                        try
                        {
                            int tran_isSucceed = 0;

                            db.AddInParam("billcode", source + o.OrderID);
                            db.AddInParam("BillType", billtype);
                            // Existence is checked in OrderIndex by source followed by OrderID:
                            // source S and order 9001 give S9001. The same string is rebuilt for
                            // the insert, the readback and the success records.
                            DataTable dtexist = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            if (dtexist == null || dtexist.Rows.Count == 0)//order not exist
                            {
                                bool hadTran = false;

                                // The transaction covers the OrderIndex header, every OrderBill
                                // line, the InsertIntoSucOrders records made on this db and the
                                // final TotalMoney update.
                                db.BeginTransaction();//begin transaction 
                                inTran = true;

                                string period = ECSyncFactory.GetConfig().GetPeriod(db);

                                #region 计算字段
                                // Department and stype start from the shop settings. A matched
                                // local store below replaces the stype as well as the store.
                                string _dtypeid = si.DtypeID;
                                string _stypeid = si.StypeID;

                                //如果客户名称在客户资料里存在，则使用以前的用户
                                string _btypeid = "";
                                // An empty or unmatched MemberCode falls back to the shop's
                                // BtypeID, so every order bill has a customer. A null MemberCode
                                // throws on ToString and yields status 5.
                                if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                                {
                                    _btypeid = si.BtypeID;
                                }
                                else
                                {
                                    Raldalin.Models.Model.BtypeInfo localbtypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                    if (localbtypeinfo == null)
                                    {
                                        _btypeid = si.BtypeID;
                                    }
                                    else
                                    {
                                        _btypeid = localbtypeinfo.BtypeID;
                                    }
                                }

                                string _etypeid = "";
                                // An empty Employee value, or one with no local employee for that
                                // user code, uses the shop's EtypeID. The resolved id is bound
                                // both as EtypeId and as Checke.
                                if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                                {
                                    _etypeid = si.EtypeID;
                                }
                                else
                                {
                                    Raldalin.Models.Model.EmployeeInfo localEmployeeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                    if (localEmployeeinfo == null)
                                    {
                                        _etypeid = si.EtypeID;
                                    }
                                    else
                                    {
                                        _etypeid = localEmployeeinfo.EtypeID;
                                    }
                                }

                                string _ktypeid = "";
                                // A store matched by KUserCode supplies both the store id and the
                                // stype id used by the header and every line.
                                if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                                {
                                    _ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    Raldalin.Models.Model.KtypeInfo localKtypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                    if (localKtypeinfo == null)
                                    {
                                        _ktypeid = si.KtypeID;
                                    }
                                    else
                                    {
                                        _ktypeid = localKtypeinfo.KtypeID;
                                        _stypeid = localKtypeinfo.StypeID;
                                    }
                                }

                                // Cargo id for the resolved store, or 1 when CargoType has no row.
                                // It is shared by all lines of the order.
                                string currentcargo = GetCurrentCargoID(db, _ktypeid);
                                #endregion

                                db.AddInParam("BillCode", source + o.OrderID);

                                db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", billtype);
                                // BuyerMemo is cut to 150 characters for Explain. A null BuyerMemo
                                // throws here and the order ends with status 5.
                                string explain50 = o.BuyerMemo;
                                if (explain50.Length > 150) explain50 = explain50.Substring(0, 150);
                                db.AddInParam("Explain", explain50);

                                // The header comment is built from the fixed prefix plus one
                                // labelled, space-terminated segment for each shop flag equal to
                                // the string 1. With only orderno and whichshop set, the order
                                // number and then the shop name follow the prefix.
                                string comment200 = "gallelia:";
                                if (si.payname == "1")
                                {
                                    comment200 += "付款方式：" + o.PayName + " ";
                                }
                                if (si.orderno == "1")
                                {
                                    comment200 += "订单号：" + o.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    comment200 += "收货人：" + o.AddName + " ";

                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    comment200 += "手机：" + o.AddMobile + " ";

                                }
                                if (si.shouhuorentel == "1")
                                {
                                    comment200 += "电话：" + o.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    comment200 += "收货地址：" + o.AddAddr + " ";

                                }
                                if (si.peisong == "1")
                                {
                                    comment200 += "配送方式：" + o.DlyName + o.DeliveryTime + " ";

                                }
                                if (si.wuliufee == "1")
                                {
                                    comment200 += "物流配送费：" + o.DlyFee + " ";

                                }
                                if (si.whichshop == "1")
                                {
                                    comment200 += "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    comment200 += "经手人：" + o.Employee + " ";

                                }
                                if (si.yundanhao == "1")
                                {
                                    comment200 += "运单号：" + o.TravelNo + " ";
                                }
                                if (ValidationHelper.IsNullOrEmpty(comment200))
                                {
                                    comment200 = "网店销售订货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee + "";
                                }
                                //判断是否是积分换购单
                                if (o.BuyerMemo.Contains("积分换购"))
                                {
                                    // When BuyerMemo contains the exchange marker text, a
                                    // bracketed tag is appended after the flag segments. This
                                    // happens before the 250 limit is applied.
                                    comment200 += "【积分换购】";
                                }
                                comment200 = SubOrderCommentLength(comment200, 250);
                                db.AddInParam("Comment", comment200);

                                db.AddInParam("BtypeId", _btypeid);
                                db.AddInParam("EtypeId", _etypeid);
                                db.AddInParam("Ktypeid", _ktypeid);
                                db.AddInParam("STypeID", _stypeid);
                                // The order bill is stored unchecked, with BillStatus 0 and
                                // ReachDate set to the import day in yyyy-MM-dd form.
                                db.AddInParam("Checked", "0");
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", _dtypeid);
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("TEL", o.DlyName);
                                db.AddInParam("Checke", _etypeid);
                                db.AddInParam("PackWay", "");
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("BillStatus", 0);
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", o.TravelNo);

                                // TotalMoney starts as FinalFee and is replaced by the sum of
                                // tax-inclusive line totals when every line succeeds; Ntotalmoney
                                // keeps FinalFee.
                                db.AddInParam("TotalMoney", o.FinalFee);
                                db.AddInParam("TotalQty", o.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);
                                db.AddInParam("CID", 1);
                                db.AddInParam("DealBTypeID", _btypeid);
                                db.AddInParam("Ntotalmoney", o.FinalFee);

                                string insertstr = @"INSERT INTO [OrderIndex] 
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
                                //插入OrderIndex主表
                                bool flag0 = db.ExecSQL(insertstr);

                                // A failed header insert sets status 5 and skips all lines.
                                if (!flag0)
                                {
                                    tempstr = "5";
                                    hadTran = true;
                                }
                                else
                                {
                                    string billNumberId = "";
                                    db.AddInParam("billcode", source + o.OrderID);
                                    db.AddInParam("BillType", billtype);
                                    // Reads back the new OrderIndex id by bill code and type,
                                    // taking the highest billNumberId if several match. Every
                                    // OrderBill line is keyed by it.
                                    DataTable billNumberIdDataTable = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (billNumberIdDataTable == null || billNumberIdDataTable.Rows.Count == 0)
                                    {
                                        // Status 5 and the rollback flag are set here, yet the
                                        // item loop below still runs with an empty billNumberId
                                        // before the final rollback.
                                        tempstr = "5";
                                        hadTran = true;
                                    }
                                    else
                                    {
                                        billNumberId = billNumberIdDataTable.Rows[0]["billNumberId"].ToString();
                                    }

                                    List<Raldalin.Models.Model.OrderItemInfo> items = o.OrderItems;
                                    if (items == null || items.Count == 0)
                                    {
                                        // An order without items is rolled back with status 6, so
                                        // an empty header is never committed.
                                        tempstr = "6";
                                        hadTran = true;
                                    }
                                    else
                                    {
                                        decimal alltotal = 0;
                                        // Comma-joined list of ProductNo values that have no local
                                        // product. A1 followed by B2 gives A1,B2, and the list is
                                        // reported once after the loop.
                                        string notfinditems = "";
                                        foreach (Raldalin.Models.Model.OrderItemInfo i in items)
                                        {
                                            string itemptypeid = "";

                                            //根据商品ProductNo查询本地商品资料,如果有相同商品编码 则保存ptypeid
                                            Raldalin.Models.Model.ProductInfo localproductinfo = ECSyncFactory.GetProduct().GetProductInfo(db, i.Goods.ProductNo);
                                            if (localproductinfo == null)
                                            {
                                                tran_isSucceed = tran_isSucceed + 1;
                                                // The first missing code is added alone; later ones
                                                // are prefixed with a comma. A missing product also
                                                // counts as a failed step.
                                                notfinditems += (notfinditems.Trim().Length == 0 ? i.Goods.ProductNo : "," + i.Goods.ProductNo);
                                            }
                                            else
                                            {
                                                itemptypeid = localproductinfo.ProductID.ToString();

                                                string ptypeUnitid = GetCurrentPtypeUnitID(db, itemptypeid);
                                                DataTable ptypeuniifo = GetCurrentPtypeMUnitID(db, itemptypeid);
                                                string unitId = "0";
                                                string mqty = "1";
                                                string mrate = "1";
                                                // Without a sale-unit row, the M fields use the
                                                // default unit, the raw quantity and rate 1.
                                                // Otherwise MQty is Qty divided by the rate to two
                                                // decimals: Qty 12 at rate 6 gives 2.00. A zero rate
                                                // throws and the order ends with status 5.
                                                if (ptypeuniifo == null || ptypeuniifo.Rows.Count == 0)
                                                {
                                                    unitId = ptypeUnitid;
                                                    mqty = i.Qty.ToString(); ;
                                                }
                                                else
                                                {
                                                    unitId = ptypeuniifo.Rows[0]["unitsid"].ToString();
                                                    mqty = (i.Qty / decimal.Parse(ptypeuniifo.Rows[0]["rate"].ToString())).ToString("0.00");
                                                    mrate = (ptypeuniifo.Rows[0]["rate"].ToString());
                                                }
                                                db.AddInParam("MUnitID", unitId);
                                                db.AddInParam("MQty", mqty);
                                                db.AddInParam("MUnitRate", mrate);

                                                db.AddInParam("billNumberID", billNumberId);
                                                db.AddInParam("ptypeid", itemptypeid);
                                                db.AddInParam("qty", i.Qty);
                                                db.AddInParam("price", i.Price);
                                                db.AddInParam("ReachQty", 0);

                                                // The line comment is the item memo cut to 100
                                                // characters, or an empty string when the memo is
                                                // null. Order lines do not repeat the header
                                                // comment.
                                                if (i.ItemMemo != null && i.ItemMemo.Length > 100)
                                                {
                                                    db.AddInParam("Comment", i.ItemMemo.Substring(0, 100));
                                                }
                                                else
                                                {
                                                    db.AddInParam("Comment", i.ItemMemo == null ? "" : i.ItemMemo);
                                                }
                                                db.AddInParam("Checked", 0);
                                                db.AddInParam("TeamNO1", "");
                                                db.AddInParam("PassQty", 0);
                                                db.AddInParam("IsUnit2", 0);
                                                db.AddInParam("Discount", 1);

                                                decimal pricetaxs = 0.00M;
                                                decimal totaltax = 0.00M;
                                                string itemtax = i.Tax;
                                                // An empty, 0 or 0.00 item tax falls back to the
                                                // shop's importordertax, and to 0 when that is also
                                                // empty or 0.
                                                if (ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                                {
                                                    if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                    {
                                                        itemtax = "0";
                                                    }
                                                    else
                                                    {
                                                        itemtax = si.importordertax;
                                                    }
                                                }
                                                // At zero tax, the tax-inclusive values equal the
                                                // untaxed ones. With a nonzero rate, the item's own
                                                // PriceTax and TotalTax are used when present and
                                                // nonzero, and only the missing ones are computed:
                                                // Price 50 at tax 6 with PriceTax 0 gives 53.
                                                // TaxMoney is always computed from Total and the
                                                // rate, even when TotalTax comes from the item.
                                                if (ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                                {
                                                    pricetaxs = i.Price;
                                                    totaltax = i.Total;
                                                    db.AddInParam("TaxMoney", 0);
                                                    db.AddInParam("NTaxMoney", 0);
                                                }
                                                else
                                                {
                                                    //“含税单价，含税小计”取订单上的值，如果为0，则插入的值为 (“未税单价，未税小计” + ”未税单价，未税小计“ * 订单税 / 100）
                                                    if (ValidationHelper.IsNullOrEmpty(i.PriceTax) || i.PriceTax == 0)
                                                    {
                                                        pricetaxs = i.Price + i.Price * decimal.Parse(itemtax) / 100;
                                                    }
                                                    else
                                                    {
                                                        pricetaxs = i.PriceTax;
                                                    }
                                                    if (ValidationHelper.IsNullOrEmpty(i.TotalTax) || i.TotalTax == 0)
                                                    {
                                                        totaltax = i.Total + i.Total * decimal.Parse(itemtax) / 100;
                                                    }
                                                    else
                                                    {
                                                        totaltax = i.TotalTax;
                                                    }
                                                    db.AddInParam("TaxMoney", i.Total * decimal.Parse(itemtax) / 100);
                                                    db.AddInParam("NTaxMoney", i.Total * decimal.Parse(itemtax) / 100);
                                                }

                                                // The untaxed price and total fill the sale,
                                                // discount, N and M fields. The tax-inclusive values
                                                // go to the Tax and NTax fields and to MTaxPrice.
                                                db.AddInParam("total", i.Total);
                                                db.AddInParam("DiscountPrice", i.Price);

                                                db.AddInParam("SalePrice", i.Price);
                                                db.AddInParam("NSalePrice", i.Price);
                                                db.AddInParam("NSaleTotal", i.Total);
                                                db.AddInParam("NDiscountPrice", i.Price);
                                                db.AddInParam("NTotal", i.Total);
                                                db.AddInParam("NTaxPrice", pricetaxs);
                                                db.AddInParam("NTaxTotal", totaltax);
                                                db.AddInParam("MSalePrice", i.Price);
                                                db.AddInParam("MDiscountPrice", i.Price);
                                                db.AddInParam("MTaxPrice", pricetaxs);

                                                decimal mqtys = 0.00M;
                                                decimal mtaxprices = 0.00M;
                                                try
                                                {
                                                    // The Cur M prices multiply the unit prices by the
                                                    // sale-unit rate: rate 6 with price 10 gives 60. A
                                                    // rate string that does not parse leaves both at 0.
                                                    mqtys = decimal.Parse(mrate) * i.Price;
                                                    mtaxprices = decimal.Parse(mrate) * pricetaxs;
                                                }
                                                catch
                                                {
                                                    mqtys = 0.00M;
                                                    mtaxprices = 0.00M;
                                                }
                                                db.AddInParam("CurMSalePrice", mqtys);
                                                db.AddInParam("CurMDiscountPrice", mqtys);
                                                db.AddInParam("CurMTaxPrice", mtaxprices);

                                                db.AddInParam("TaxPrice", pricetaxs);
                                                db.AddInParam("TaxTotal", totaltax);
                                                db.AddInParam("SaleTotal", i.Total);
                                                db.AddInParam("Tax", itemtax);
                                                db.AddInParam("KTypeID", _ktypeid);
                                                db.AddInParam("Stypeid", _stypeid);
                                                // The source and request references are bound as 0
                                                // because these lines are not derived from another
                                                // bill.
                                                db.AddInParam("FromBillNumberID", 0);
                                                db.AddInParam("FromBillID", 0);
                                                db.AddInParam("ReachTotal", 0);
                                                db.AddInParam("ReachTaxTotal", 0);
                                                db.AddInParam("RequestBillNumberID", 0);
                                                db.AddInParam("RequestBillID", 0);

                                                db.AddInParam("ItemID", 0);
                                                db.AddInParam("IsCombined", 0);
                                                db.AddInParam("CargoID", currentcargo);
                                                // UnitID is always the default unit; MUnitID carries
                                                // the sale unit when one was found.
                                                db.AddInParam("UnitID", ptypeUnitid);
                                                bool flag2 = db.ExecSQL(@"insert into OrderBill(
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
                                                // A failed OrderBill insert counts as a failed step.
                                                // The remaining items are still attempted before the
                                                // rollback decision.
                                                if (!flag2)
                                                {
                                                    tran_isSucceed = tran_isSucceed + 1;
                                                }
                                                else
                                                {
                                                    //插入成功后 插入文档 供明细查询用
                                                    alltotal += totaltax;
                                                    // After a successful line, its tax-inclusive total
                                                    // is added to the sum and the success is recorded
                                                    // through InsertIntoSucOrders on this db. A false
                                                    // result counts as a failed step and rolls back the
                                                    // order.
                                                    if (new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID,
                                                        i.Goods.GoodsID.ToString(), i.Goods.ProductID.ToString(), si.AppKey))
                                                    {
                                                        if (tran_isSucceed <= 0)
                                                        {
                                                            errorcount++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        tran_isSucceed = tran_isSucceed + 1;
                                                    }
                                                }

                                            }

                                        }//end foreach
                                        // Any failed line rolls the whole order back with status
                                        // 2. Missing products are then reported once through
                                        // InsertIntoNotSucOrders with the joined list and the full
                                        // CreateTime string.
                                        if (tran_isSucceed > 0)
                                        {
                                            tempstr = "2";
                                            hadTran = true;
                                            if (notfinditems.Trim().Length > 0)
                                                new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID,
                                                "", "", si.AppKey, "商品编码为：" + notfinditems + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                        }
                                        else
                                        {
                                            //设置总金额
                                            db.AddInParam("_alltotal", alltotal);
                                            // Only on full success is TotalMoney in OrderIndex
                                            // replaced by the sum of tax-inclusive line totals:
                                            // lines of 53 and 106 give 159.
                                            db.AddInParam("billNumberId", billNumberId);
                                            db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                        }

                                    }




                                }

                                // The header, all lines, the success records and the total update
                                // are committed or rolled back together.
                                if (hadTran)
                                {
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    db.CommitTransaction();
                                }
                                sucids += o.OrderID + ",";
                            }
                            else //order has exist
                            {
                                sucids += o.OrderID + ",";
                            }

                        }
                        catch (Exception exp)
                        {
                            // Any exception rolls back an opened transaction, logs the message and
                            // sets status 5. The loop then continues with the next order.
                            if (inTran) db.RollbackTransaction();
                            ILog logger = LogHelper.GetLogger();
                            logger.Content.AppendNewLine(exp.Message);
                            logger.WriteLog(LogType.Error);
                            tempstr = "5";
                        }

                        // Appends one Order element per order written or skipped here. Order 9001
                        // that committed gives OrderId 9001 and Status 1, and an order already in
                        // OrderIndex also gets Status 1.
                        sb.AppendFormat(bodysub, o.OrderID,
                         tempstr);
                        #endregion
                    }
                }

                // All order elements, including those from InsertOrderZengSongDan_ERP, are wrapped
                // into the single Orders document.
                return string.Format(body, sb.ToString());

            }
            else //导出出库单
            {
                // Here the caller receives the XML from InsertOrderChuKuDan_ERP1 unchanged.
                return InsertOrderChuKuDan_ERP1(db, li, si, source);
            }

        }
        #endregion

        #region 获取商品当前的主计量单位
        /// <summary>
        /// 获取商品当前的主计量单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        private string GetCurrentPtypeUnitID(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string ptypeid)
        {
            // Default unit of a product: the UnitsId of its PType_Units_Ext row with IsDefaultUnit
            // 1, or the string 0 when there is none. If several rows are flagged, the first one
            // returned wins.
            db.AddInParam("ptypeid", ptypeid);
            db.AddInParam("IsDefaultUnit", 1);
            DataTable dt = db.GetDataTable("select UnitsId from PType_Units_Ext where ptypeid=@ptypeid and IsDefaultUnit=@IsDefaultUnit");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            else
            {
                return dt.Rows[0]["UnitsId"].ToString();
            }
        }
        /// <summary>
        /// 获取商品辅助计量单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        private DataTable GetCurrentPtypeMUnitID(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string ptypeid)
        {
            // Joins the product's unit rows with ptype and keeps the row whose UnitsId equals the
            // product's SaleUnitId, returning UnitsId, Rate and saleunitid. Callers read the first
            // row's unitsid and rate. An empty result comes back as null, so a single
            // null-or-empty check covers both cases.
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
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
        /// 获取商品当前的基本计量单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        private string GetCurrentPtypeUnitInfo(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            else
            {
                return dt.Rows[0]["UnitsId"].ToString();
            }
        }
        #endregion
        /// <summary>
        /// 获取Atypeid 单据暂时不考虑付款方式 通过仓库关联到单据类型表处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="_stypeid"></param>
        /// <param name="billtype"></param>
        /// <returns></returns>
        public string GetAtypeid(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string _stypeid, string billtype)
        {
            // Looks up BillAtype by bill type and stype and returns the AtypeId of the first row,
            // or an empty string when none matches. With top 1 and no ORDER BY, any matching row
            // may be the one returned.
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            DataTable dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            else
            {
                return dt.Rows[0]["AtypeId"].ToString();
            }
        }

        #region 从订单导入出库单
        /// <summary>
        /// 从订单导入出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        protected string InsertOrderChuKuDan_ERP1(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, List<Raldalin.Models.Model.OrderInfo> li, Raldalin.Models.Model.ShopInfo si, string source)
        {
            int errorcount = 0;
            string sucids = "";
            // Builds the same XML shape as ImportOrder: one Order element with OrderId and a
            // status code per order, wrapped in Orders.
            string body = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string bodysub = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder sb = new StringBuilder();

            // The bill type comes from GetVchType for this shop and is used for the existence
            // check and the header insert.
            string billtype = ECSyncFactory.GetConfig().GetVchType(si);
            //剔除已经存在的
            li = InterruptOrders(li);
            foreach (Raldalin.Models.Model.OrderInfo o in li)
            {
                // Orders whose OrderType is rede go to InsertOrderZengSongDan_ERP and its string
                // is appended unchanged. A null OrderType throws outside any try block and leaves
                // the method.
                if (o.OrderType.ToString() == "rede") //礼品单
                {
                    sb.Append(InsertOrderZengSongDan_ERP(db, o, si, source));
                }
                else //其他的都导出为出库单
                {
                    // Status for this order, with the same codes as in ImportOrder: 1 by default,
                    // 5 for a header failure or exception, 6 for no items, 2 for failed lines.
                    string tempstr = "1";
                    bool inTran = false;
                    #region 插入出库单
                    try
                    {
                        int tran_isSucceed = 0;

                        db.AddInParam("billcode", source + o.OrderID);
                        db.AddInParam("BillType", billtype);
                        // Existence is checked in BillIndex by source followed by OrderID under
                        // the shop's bill type. An existing bill is reported with status 1 and is
                        // not written again.
                        DataTable dtexist = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                        if (dtexist == null || dtexist.Rows.Count == 0)//order not exist
                        {
                            bool hadTran = false;

                            // The transaction covers the BillIndex header, every SaleBill line and
                            // the InsertIntoSucOrders records made on this db.
                            db.BeginTransaction();//begin transaction 
                            inTran = true;

                            string period = ECSyncFactory.GetConfig().GetPeriod(db);

                            #region 计算字段
                            string _dtypeid = si.DtypeID;
                            string _stypeid = si.StypeID;

                            //如果客户名称在客户资料里存在，则使用以前的用户
                            string _btypeid = "";
                            // Customer, employee and store resolution follow ImportOrder: an empty
                            // or unmatched code falls back to the shop setting, and a matched
                            // store also replaces the stype.
                            if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                            {
                                _btypeid = si.BtypeID;
                            }
                            else
                            {
                                Raldalin.Models.Model.BtypeInfo localbtypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                if (localbtypeinfo == null)
                                {
                                    _btypeid = si.BtypeID;
                                }
                                else
                                {
                                    _btypeid = localbtypeinfo.BtypeID;
                                }
                            }

                            string _etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                            {
                                _etypeid = si.EtypeID;
                            }
                            else
                            {
                                Raldalin.Models.Model.EmployeeInfo localEmployeeinfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                if (localEmployeeinfo == null)
                                {
                                    _etypeid = si.EtypeID;
                                }
                                else
                                {
                                    _etypeid = localEmployeeinfo.EtypeID;
                                }
                            }

                            string _ktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                            {
                                _ktypeid = si.KtypeID;
                            }
                            else
                            {
                                Raldalin.Models.Model.KtypeInfo localKtypeinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                if (localKtypeinfo == null)
                                {
                                    _ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    _ktypeid = localKtypeinfo.KtypeID;
                                    _stypeid = localKtypeinfo.StypeID;
                                }
                            }

                            // Looked up after the store resolution so that it uses the final
                            // stype. The result is bound as atypeid and lands in the ATypeID1
                            // column.
                            string _atypeid = GetAtypeid(db, _stypeid, billtype);
                            string currentcargo = GetCurrentCargoID(db, _ktypeid);
                            #endregion

                            db.AddInParam("BillCode", source + o.OrderID);

                            db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", billtype);
                            // BuyerMemo is cut to 150 characters; a null BuyerMemo throws and
                            // gives status 5.
                            string explain50 = o.BuyerMemo;
                            if (explain50.Length > 150) explain50 = explain50.Substring(0, 150);
                            db.AddInParam("Explain", explain50);
                            // The header comment uses the same flag-driven segments, exchange tag
                            // and 250 limit as ImportOrder.
                            string comment200 = "gallelia:";
                            if (si.payname == "1")
                            {
                                comment200 += "付款方式：" + o.PayName + " ";
                            }
                            if (si.orderno == "1")
                            {
                                comment200 += "订单号：" + o.OrderID + " ";

                            }
                            if (si.shouhuoren == "1")
                            {
                                comment200 += "收货人：" + o.AddName + " ";

                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                comment200 += "手机：" + o.AddMobile + " ";

                            }
                            if (si.shouhuorentel == "1")
                            {
                                comment200 += "电话：" + o.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                comment200 += "收货地址：" + o.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                comment200 += "配送方式：" + o.DlyName + o.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                comment200 += "物流配送费：" + o.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                comment200 += "来源店铺：" + si.ShopName + " ";

                            }
                            if (si.jingshouren == "1")
                            {
                                comment200 += "经手人：" + o.Employee + " ";

                            }
                            if (si.yundanhao == "1")
                            {
                                comment200 += "运单号：" + o.TravelNo + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(comment200))
                            {

                                comment200 = "网店销售订货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee + "";
                            }
                            //判断是否是积分换购单
                            if (o.BuyerMemo.Contains("积分换购"))
                            {
                                comment200 += "【积分换购】";
                            }
                            comment200 = SubOrderCommentLength(comment200, 250);
                            db.AddInParam("Comment", comment200);

                            db.AddInParam("BtypeId", _btypeid);
                            db.AddInParam("EtypeId", _etypeid);
                            db.AddInParam("Ktypeid", _ktypeid);
                            db.AddInParam("STypeID", _stypeid);
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", _dtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", o.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", o.TravelNo);
                            // Header totals add the discounts back to the paid amount. FinalFee 90
                            // with PmtFee 5 and CouponFaceValue 5 gives totalmoney and Ntotalmoney
                            // of 100 and preference money of 10. This totalmoney stays on the
                            // header; no update follows the lines.
                            db.AddInParam("totalmoney", o.FinalFee+o.PmtFee+o.CouponFaceValue);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("preferencemoney", o.PmtFee + o.CouponFaceValue);
                            db.AddInParam("NPreferenceMoney", o.PmtFee + o.CouponFaceValue);//优惠总金额
                            db.AddInParam("totalqty", o.ItemsQty);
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
                            db.AddInParam("Ntotalmoney", o.FinalFee + o.PmtFee + o.CouponFaceValue);
                            db.AddInParam("atypeid", _atypeid);


                            // alertday is the literal 9999, the atypeid column an empty literal
                            // and Rate the literal 1. The looked-up account goes to ATypeID1
                            // through @atypeid.
                            string insertstr = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId], STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1,Rate,preferencemoney,NPreferenceMoney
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
                                                          @DtypeId, @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@atypeid,1,@preferencemoney,@NPreferenceMoney
                                                        )";

                            //插入BillIndex主表
                            bool flag0 = db.ExecSQL(insertstr);

                            // A failed header insert sets status 5 and skips the lines.
                            if (!flag0)
                            {
                                tempstr = "5";
                                hadTran = true;
                            }
                            else
                            {
                                string billNumberId = "";
                                db.AddInParam("billcode", source + o.OrderID);
                                // The id readback filters on bill code only, not on bill type, and
                                // takes the highest billNumberId among matching rows.
                                DataTable billNumberIdDataTable = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                                if (billNumberIdDataTable == null || billNumberIdDataTable.Rows.Count == 0)
                                {
                                    // Status 5 and the rollback flag are set, yet the item loop
                                    // still runs with an empty billNumberId before the final
                                    // rollback.
                                    tempstr = "5";
                                    hadTran = true;
                                }
                                else
                                {
                                    billNumberId = billNumberIdDataTable.Rows[0]["billNumberId"].ToString();
                                }

                                List<Raldalin.Models.Model.OrderItemInfo> items = o.OrderItems;
                                if (items == null || items.Count == 0)
                                {
                                    // An order without items is rolled back with status 6.
                                    hadTran = true; tempstr = "6";
                                }
                                else
                                {
                                    decimal alltotal = 0;
                                    // Collects missing ProductNo values comma-joined, for example
                                    // A1,B2, so they can be reported once after the loop.
                                    string notfinditems = "";
                                    foreach (Raldalin.Models.Model.OrderItemInfo i in items)
                                    {
                                        string itemptypeid = "";

                                        //根据商品ProductNo查询本地商品资料,如果有相同商品编码 则保存ptypeid
                                        Raldalin.Models.Model.ProductInfo localproductinfo = ECSyncFactory.GetProduct().GetProductInfo(db, i.Goods.ProductNo);
                                        if (localproductinfo == null)
                                        {
                                            tran_isSucceed = tran_isSucceed + 1;
                                            notfinditems += (notfinditems.Trim().Length == 0 ? i.Goods.ProductNo : "," + i.Goods.ProductNo);
                                        }
                                        else
                                        {
                                            itemptypeid = localproductinfo.ProductID.ToString();

                                            string ptypeUnitid = GetCurrentPtypeUnitID(db, itemptypeid);
                                            DataTable ptypeuniifo = GetCurrentPtypeMUnitID(db, itemptypeid);
                                            string unitId = "0";
                                            string mqty = "1";
                                            string mrate = "1";
                                            // Unit handling matches the other imports. Without a
                                            // sale-unit row, the quantity is used as is with rate
                                            // 1; otherwise Qty 12 at rate 6 gives MQty 2.00, and a
                                            // zero rate throws.
                                            if (ptypeuniifo == null || ptypeuniifo.Rows.Count == 0)
                                            {
                                                unitId = ptypeUnitid;
                                                mqty = i.Qty.ToString(); ;
                                            }
                                            else
                                            {
                                                unitId = ptypeuniifo.Rows[0]["unitsid"].ToString();
                                                mqty = (i.Qty / decimal.Parse(ptypeuniifo.Rows[0]["rate"].ToString())).ToString("0.00");
                                                mrate = (ptypeuniifo.Rows[0]["rate"].ToString());
                                            }
                                            db.AddInParam("MUnitID", unitId);
                                            db.AddInParam("MQty", mqty);
                                            db.AddInParam("MUnitRate", mrate);

                                            db.AddInParam("billNumberID", billNumberId);
                                            db.AddInParam("ptypeid", itemptypeid);
                                            db.AddInParam("qty", i.Qty);
                                            db.AddInParam("discount", 1);
                                            db.AddInParam("costprice", 0);
                                            db.AddInParam("goodsno", 0);

                                            decimal pricetaxs = 0.00M;
                                            decimal totaltax = 0.00M;
                                            string itemtax = i.Tax;
                                            // Falls back from the item tax to the shop's
                                            // importordertax, then to 0, when the value is empty,
                                            // 0 or 0.00.
                                            if (ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                            {
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    itemtax = "0";
                                                }
                                                else
                                                {
                                                    itemtax = si.importordertax;
                                                }
                                            }
                                            // With a nonzero rate, nonzero PriceTax and TotalTax
                                            // on the item are used as they are, and missing ones
                                            // are computed: Total 200 at tax 13 gives 226.
                                            // TaxMoney is always Total times the rate over 100,
                                            // here 26.
                                            if (ValidationHelper.IsNullOrEmpty(itemtax) || itemtax == "0" || itemtax == "0.00")
                                            {
                                                pricetaxs = i.Price;
                                                totaltax = i.Total;
                                                db.AddInParam("TaxMoney", 0);
                                                db.AddInParam("NTaxMoney", 0);
                                            }
                                            else
                                            {
                                                //“含税单价，含税小计”取订单上的值，如果为0，则插入的值为 (“未税单价，未税小计” + ”未税单价，未税小计“ * 订单税 / 100）
                                                if (ValidationHelper.IsNullOrEmpty(i.PriceTax) || i.PriceTax == 0)
                                                {
                                                    pricetaxs = i.Price + i.Price * decimal.Parse(itemtax) / 100;
                                                }
                                                else
                                                {
                                                    pricetaxs = i.PriceTax;
                                                }
                                                if (ValidationHelper.IsNullOrEmpty(i.TotalTax) || i.TotalTax == 0)
                                                {
                                                    totaltax = i.Total + i.Total * decimal.Parse(itemtax) / 100;
                                                }
                                                else
                                                {
                                                    totaltax = i.TotalTax;
                                                }
                                                db.AddInParam("TaxMoney", i.Total * decimal.Parse(itemtax) / 100);
                                                db.AddInParam("NTaxMoney", i.Total * decimal.Parse(itemtax) / 100);
                                            }

                                            db.AddInParam("total", i.Total);
                                            db.AddInParam("DiscountPrice", i.Price);
                                            db.AddInParam("SalePrice", i.Price);
                                            db.AddInParam("NSalePrice", i.Price);
                                            db.AddInParam("NSaleTotal", i.Total);
                                            db.AddInParam("NDiscountPrice", i.Price);
                                            db.AddInParam("NTotal", i.Total);
                                            db.AddInParam("NTaxPrice", pricetaxs);
                                            db.AddInParam("NTaxTotal", totaltax);
                                            db.AddInParam("MSalePrice", i.Price);
                                            db.AddInParam("MDiscountPrice", i.Price);
                                            db.AddInParam("MTaxPrice", pricetaxs);

                                            decimal mqtys = 0.00M;
                                            decimal mtaxprices = 0.00M;
                                            try
                                            {
                                                mqtys = decimal.Parse(mrate) * i.Price;
                                                // Cur M prices are the unit prices times the
                                                // sale-unit rate, for example rate 6 and price 10
                                                // give 60. They are 0 if the rate string does not
                                                // parse.
                                                mtaxprices = decimal.Parse(mrate) * pricetaxs;
                                            }
                                            catch
                                            {
                                                mqtys = 0.00M;
                                                mtaxprices = 0.00M;
                                            }
                                            db.AddInParam("CurMSalePrice", mqtys);
                                            db.AddInParam("CurMDiscountPrice", mqtys);
                                            db.AddInParam("CurMTaxPrice", mtaxprices);

                                            db.AddInParam("TaxPrice", pricetaxs);
                                            db.AddInParam("TaxTotal", totaltax);

                                            // The line comment comes from GetOrderitemsComment for
                                            // this item rather than from the header comment.
                                            string comment100 = GetOrderitemsComment(i);
                                            db.AddInParam("Comment", comment100);

                                            // Sale lines are bound with OrderID -1, BackQty 0 and
                                            // ShareFee 0, and with the default unit as UnitID.
                                            db.AddInParam("OrderID", -1);
                                            db.AddInParam("IsUnit2", 0);
                                            db.AddInParam("InputCostPrice", 0);
                                            db.AddInParam("GoodsOrder", -1);
                                            db.AddInParam("BackQty", 0);
                                            db.AddInParam("GoodsCostPrice", -1);
                                            db.AddInParam("GoodsCostTotal", 0);
                                            db.AddInParam("SaleTotal", i.Total);
                                            db.AddInParam("Tax", itemtax);
                                            db.AddInParam("KTypeID", _ktypeid);
                                            db.AddInParam("Stypeid", _stypeid);
                                            db.AddInParam("ShareFee", 0);
                                            db.AddInParam("OutFactoryDate", DateTime.Now);

                                            db.AddInParam("ItemID", 0);
                                            db.AddInParam("IsCombined", 0);
                                            db.AddInParam("CargoID", currentcargo);
                                            db.AddInParam("UnitID", ptypeUnitid);

                                            bool flag2 = db.ExecSQL(@"insert into SaleBill(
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
                                            // A failed SaleBill insert counts as a failed step.
                                            // The remaining items are still attempted before the
                                            // rollback decision.
                                            if (!flag2)
                                            {
                                                tran_isSucceed = tran_isSucceed + 1;
                                            }
                                            else
                                            {
                                                alltotal += totaltax;
                                                //插入成功后 插入文档 供明细查询用
                                                if (new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID,
                                                    i.Goods.GoodsID.ToString(), i.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    if (tran_isSucceed <= 0)
                                                    {
                                                        errorcount++;
                                                    }
                                                }
                                                else
                                                {
                                                    tran_isSucceed = tran_isSucceed + 1;
                                                }
                                            }
                                        }
                                    }//end foreach

                                    // Any failed line or success record rolls back the whole sale
                                    // bill with status 2. Missing products are reported once with
                                    // the joined list and the full CreateTime string.
                                    if (tran_isSucceed > 0)
                                    {
                                        tempstr = "2";
                                        hadTran = true;
                                        if (notfinditems.Trim().Length > 0)
                                            new Raldalin.Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID,
                                            "", "", si.AppKey, "商品编码为：" + notfinditems + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                    }
                                }




                            }

                            // The header, the lines and the success records are committed or
                            // rolled back together.
                            if (hadTran)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            sucids += o.OrderID + ",";
                        }
                        else //order has exist
                        {
                            sucids += o.OrderID + ",";
                        }

                    }
                    catch (Exception exp)
                    {
                        // Any exception rolls back an opened transaction, logs the message and
                        // sets status 5 for this order.
                        if (inTran) db.RollbackTransaction();
                        ILog logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(exp.Message);
                        logger.WriteLog(LogType.Error);
                        tempstr = "5";
                    }

                    // Appends this order's element with its final status. Committed and
                    // already-present orders both show 1.
                    sb.AppendFormat(bodysub, o.OrderID,
                     tempstr);
                    #endregion
                }
            }

            // Returns the complete Orders document, including any fragments appended from
            // InsertOrderZengSongDan_ERP.
            return string.Format(body, sb.ToString());
        }

        /// <summary>
        /// Cargo id for a store: the CargoID of the first CargoType row for that KtypeID, or the
        /// string 1 when none exists. With top 1 and no ordering, any matching row may be returned.
        /// </summary>
        private string GetCurrentCargoID(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            DataTable dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";
            }
            else
            {
                return dt.Rows[0]["CargoID"].ToString();
            }
        }
        #endregion
    }
}
