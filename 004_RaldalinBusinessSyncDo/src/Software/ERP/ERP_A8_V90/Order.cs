/*
 * Moves online-shop records into the ERP's bill tables through one IDataBase object: member
 * top-ups become fee bills with a gathering line, returns become sale-return bills, and orders
 * become either order-book entries or outbound sale bills depending on the shop's softordertype
 * setting. A last query reads product and finished-sale data back out of the ERP. Each import
 * handles one record at a time: it checks for an existing bill with the same code and type, opens
 * a transaction, resolves unit, employee, store and branch IDs, writes the header, reads back its
 * billNumberId, writes the lines, then commits or rolls back. Parameters are staged on the shared
 * db object with AddInParam right before the statement they serve, so each group of AddInParam
 * calls must stay next to its query or ExecSQL. Results go back either as a comma-joined ID list
 * or as an XML document with one status per order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V90
{
    /// <summary>
    /// Overrides of the base order importer for this ERP target. Each public import takes an
    /// optional db and a ShopInfo. The ShopInfo supplies the default trading unit, employee, store,
    /// branch and department IDs, the fallback tax rate, and the switches that decide which order
    /// fields go into the bill remark.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// 导入用户充值记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // A null db is replaced by a new soft-database object from
            // DatabaseContext.GetSoftDB(). A caller that already holds one can pass it in so that
            // every statement and transaction below runs on that same object.
            if (db == null) db = DatabaseContext.GetSoftDB();  //创建数据库对象

            // x counts top-ups whose gathering line went in with no earlier error in that top-up.
            // The value handed back to the caller is built from s, not from x.
            int x = 0;
            // s collects the UIDs reported back, each followed by a comma. A UID is added both for
            // a committed top-up and for one whose bill already exists, so the caller sees both as
            // done.
            string s = "";
            // Bill type 4 is used in the duplicate check, the header insert and the billNumberId
            // read-back. Changing it in only one of those places would make the check miss bills
            // that were already written, and the same top-up would be imported twice.
            string billtype = "4";
            // Every top-up gets its own try block and its own transaction. A failure in one leaves
            // the earlier ones committed, and the loop goes on to the next top-up.
            foreach (WebUserChargeLog o in li)
            {
                // Set to true right after BeginTransaction. The catch block rolls back only when
                // this flag is set, so an exception raised during the duplicate check, before any
                // transaction exists, does not trigger a rollback.
                bool tranbegun = false;
                try
                {
                    // i counts failed steps inside this top-up: a missing default account or a
                    // failed gathering-line insert. Any value above zero turns into a rollback
                    // further down.
                    int i = 0;
                    // The bill code is built from UserID, SerialNumber and UID, so the same top-up
                    // always maps to the same code. For example, UserID 12, serial "A7" and UID
                    // 305 give "gallelia_UC_12-A7_305". Changing this format would let records that
                    // were already imported be imported again.
                    db.AddInParam("billcode", "gallelia_UC_" + o.UserID.ToString() + "-" + o.SerialNumber + "_" + o.UID.ToString());
                    // The duplicate check matches on both code and type, so a bill with the same
                    // code under another bill type does not count as an earlier import.
                    db.AddInParam("BillType", billtype);
                    // A row found here means this top-up was imported in an earlier run. The else
                    // branch at the end then reports its UID without writing anything.
                    DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        // One flag gathers every failure: the header insert, the billNumberId
                        // read-back and the line step. At the end this single flag decides between
                        // commit and rollback.
                        bool havetranerr = false;

                        #region 插入费用调整单

                        // The transaction is opened only after the duplicate check. The check
                        // itself therefore runs outside any transaction.
                        db.BeginTransaction();
                        tranbegun = true;
                        // btypeid stays empty unless the lookup below finds a unit, and the header
                        // is written only in that case.
                        string btypeid = "";  // o.MemberCode
                        bool findbtype = false;
                        // The trading unit comes only from the top-up's UserCode. Unlike the order
                        // and return imports there is no fallback to si.BtypeID, so an empty code
                        // or an unknown code leaves findbtype false and the top-up is skipped.
                        if (!ValidationHelper.IsNullOrEmpty(o.UserCode.ToString()))
                        {
                            // Looks the unit up by user code through the shared config object,
                            // inside the open transaction. A null result means the ERP has no unit
                            // with that code.
                            BtypeInfo _binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.UserCode.ToString());
                            if (_binfo == null)
                            {
                                findbtype = false;
                            }
                            else
                            {
                                findbtype = true;
                                btypeid = _binfo.BtypeID;
                            }

                        }
                        // The branch below runs only when a trading unit was found. Otherwise the
                        // else branch rolls back with nothing written and the UID is not reported.
                        if (findbtype)  // 找到了往来单位
                        {

                            //找到时间段
                            string Period = ECSyncFactory.GetConfig().GetPeriod(db);

                            // Department, branch, employee and store all come from the shop
                            // settings. A top-up record carries no values of its own for these.
                            string DtypeId = si.DtypeID;
                            string stypeid = si.StypeID;
                            string etypeid = si.EtypeID;
                            string ktypeid = si.KtypeID;

                            // The code staged here has to equal the one used in the duplicate
                            // check and in the read-back. If they differed, the read-back would
                            // find nothing and a later run would not recognise the bill as already
                            // imported.
                            db.AddInParam("BillCode", "gallelia_UC_" + o.UserID.ToString() + "-" + o.SerialNumber + "_" + o.UID.ToString());
                            // Only the date part of Createtime is stored, formatted as yyyy-MM-dd,
                            // so the time of day is dropped.
                            db.AddInParam("BillDate", o.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", billtype);
                            string explain = o.Description;
                            // Description is cut to its first 150 characters, and that one text
                            // fills both Explain and Comment. A null Description throws here; the
                            // catch block then logs the error and rolls back, and the UID is not
                            // reported.
                            if (explain.Length > 150) explain = explain.Substring(0, 150);
                            db.AddInParam("Explain", explain);
                            db.AddInParam("Comment", explain);

                            // The unit ID found from UserCode is bound both to btypeid and, in the
                            // statement below, to DealBTypeID.
                            db.AddInParam("BtypeId", btypeid);//btypeid
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            // For these fee bills, Checke is the fixed literal 00001, not the
                            // resolved employee.
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", Period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", DtypeId);
                            // The header is stored as a draft. The ifcheck value 'f' staged below
                            // differs from the 't' that GetOperFinishDataByPM filters on, so these
                            // bills are not picked up by that query.
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", "");
                            db.AddInParam("PackWay", "");
                            // The header tax rate is the shop's importordertax. When that value is
                            // null or empty, the string 0 is stored instead.
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", "");
                            // totalmoney and NTotalMoney both carry the top-up amount BMoney.
                            // Quantity and in-money stay 0 because no goods are involved.
                            db.AddInParam("totalmoney", o.BMoney);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("totalqty", 0);
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);
                            // checkTime is set to the moment of import rather than to any time
                            // taken from the top-up record.
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", "");

                            // OtherInOutType -1, CID 1 and rate 1 are fixed values written on
                            // every header from this method.
                            db.AddInParam("OtherInOutType", "-1");

                            db.AddInParam("CID", 1);
                            db.AddInParam("rate", 1);
                            db.AddInParam("NTotalMoney", o.BMoney);

                            // The statement binds alertday to the literal 9999 and atypeid to an
                            // empty string. It reuses @btypeid for DealBTypeID, so the dealing
                            // unit equals the trading unit. Staged values that the SQL does not
                            // name, such as PackWay, ktypeid and Explain's duplicates, play no
                            // part in this insert.
                            string addsql = @"INSERT INTO [BillIndex] 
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
                            // ExecSQL reports success as a bool. A false result skips the line
                            // step and leads to a rollback.
                            bool rs = db.ExecSQL(addsql);
                            if (!rs)
                            {
                                havetranerr = true;
                            }
                            else
                            {
                                //插入表体
                                string bili_billnumberid = "";
                                // The code and type are staged again for the read-back query,
                                // which needs its own parameters.
                                db.AddInParam("billcode", "gallelia_UC_" + o.UserID.ToString() + "-" + o.SerialNumber + "_" + o.UID.ToString());
                                db.AddInParam("BillType", billtype);
                                // Reads back the new header's billNumberId by code and type,
                                // taking the highest value. Because the duplicate check found no
                                // earlier row, the only match is the row just inserted in this
                                // transaction.
                                DataTable dtbit = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                if (dtbit == null || dtbit.Rows.Count == 0)
                                {
                                    // Without a billNumberId the flag is set. The account step
                                    // below still runs, but the flag already decides that the
                                    // top-up ends in a rollback.
                                    havetranerr = true;
                                }
                                else
                                {
                                    bili_billnumberid = dtbit.Rows[0]["billNumberId"].ToString();
                                }

                                string atypeid = "";
                                // The gathering line uses the config's default account, read from
                                // the nid column of the first row returned.
                                DataTable dt_atype = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                if (dt_atype == null || dt_atype.Rows.Count == 0)
                                {
                                    // A missing default account counts as a failure. The whole
                                    // top-up is then rolled back rather than leaving a header with
                                    // no gathering line.
                                    i++;
                                }
                                else
                                {
                                    atypeid = dt_atype.Rows[0]["nid"].ToString();
                                    db.AddInParam("BillNumberId", bili_billnumberid);
                                    db.AddInParam("Comment", explain);
                                    db.AddInParam("AtypeId", atypeid);
                                    // The single gathering line carries the full BMoney in both
                                    // total and ntotal, so it matches the header amount. For
                                    // example, a top-up of 50 gives a header total of 50 and a
                                    // line total of 50. vipcardid -1 is a fixed value.
                                    db.AddInParam("total", o.BMoney);
                                    db.AddInParam("TeamNo", "");
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("Stypeid", stypeid);
                                    db.AddInParam("ntotal", o.BMoney);
                                    db.AddInParam("vipcardid", -1);

                                    // The gathering line links to the header only through
                                    // BillNumberId. That is why the read-back above must succeed
                                    // before this insert means anything.
                                    bool rs1 = db.ExecSQL(@"insert into gatheringBill(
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
                                    if (!rs1)
                                    {
                                        i++;
                                    }
                                    else
                                    {
                                        // x grows only when no earlier step in this top-up failed.
                                        if (i <= 0)
                                        {
                                            x++;
                                        }
                                    }
                                }
                                // Any counted failure, whether a missing default account or a
                                // failed line insert, becomes a rollback here.
                                if (i > 0)
                                {
                                    havetranerr = true;
                                }
                            }
                            if (havetranerr)
                            {
                                // A rollback discards the header as well. The next run therefore
                                // finds no bill with this code and tries the top-up again.
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                // The UID is appended only after a commit, so a rolled-back
                                // top-up can be sent again.
                                s = s + o.UID.ToString() + ",";
                            }
                        }
                        else
                        {
                            // No trading unit was found. The open transaction is closed with
                            // nothing written, and the UID is left out of the result, so the
                            // top-up is offered again on a later run.
                            db.RollbackTransaction();
                        }

                        #endregion
                    }
                    else
                    {
                        // Already imported: the UID is reported so that the caller marks the
                        // top-up as done and does not send it again.
                        s = s + o.UID.ToString() + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged with its message only. The transaction is rolled
                    // back if it was opened, and the loop continues with the next top-up.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog();
                    if (tranbegun) db.RollbackTransaction();
                }
            }
            // The comma-joined UID list is passed through StringHelper.LostStr with the comma
            // separator before it is returned. When no UID was reported, s is still empty at this
            // point.
            s = StringHelper.LostStr(s, ",");
            return s;
        }

        /// <summary>
        /// 导入退货单
        /// </summary>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> li, ShopInfo si)
        {
            // The same optional-db rule applies as in the top-up import: null means a fresh
            // soft-database object.
            if (db == null) db = DatabaseContext.GetSoftDB();  //创建数据库对象

            int x = 0;
            // s collects return IDs (RID) rather than order IDs, because one order can have
            // several returns and each one is reported separately.
            string s = "";
            // Bill type 45 is used for the duplicate check, the header, the read-back and the
            // account lookup in GetAtypeid. All four must agree.
            string billtype = "45";
            foreach (OrderInfo o in li)
            {
                // The catch block rolls back only when this flag is set, that is, only after
                // BeginTransaction has run for this return.
                bool tranbegun = false;
                try
                {
                    // i counts failed lines in this return: unknown products, failed line inserts
                    // and failed success-record writes. The whole return is committed only when i
                    // is still zero.
                    int i = 0;

                    // The return bill code joins OrderID and RID, so one order can have several
                    // returns, each with its own code. For example, order "9001" with return 3
                    // gives "galleliaTH_9001_3".
                    db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                    // The type is staged next to the code for the duplicate check against
                    // BillIndex.
                    db.AddInParam("BillType", billtype);
                    DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // Only a return with no existing bill gets new rows. An existing one is just
                    // reported by its RID in the else branch.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        bool havetranerr = false;


                        #region 插入单

                        // Every write for this return shares this one transaction, including the
                        // success records that receive db further down.
                        db.BeginTransaction();
                        tranbegun = true;
                        // GetPeriod reads the current accounting period through the same db,
                        // inside the transaction.
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string DtypeId = si.DtypeID;
                        string stypeid = si.StypeID;
                        string btypeid = "";  // o.MemberCode
                        // The trading unit is resolved in two steps. The member code is looked up
                        // first; an empty code or a code with no match falls back to si.BtypeID.
                        // For example, a member code that the ERP does not know still yields a
                        // bill, booked to the shop's default unit.
                        if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo _binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                            if (_binfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = _binfo.BtypeID;
                            }

                        }

                        string etypeid = "";
                        // The employee follows the same two-step rule, falling back to si.EtypeID
                        // when the code is empty or unknown.
                        if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                        {
                            etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo _einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                            if (_einfo == null)
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                etypeid = _einfo.EtypeID;
                            }

                        }

                        string ktypeid = "";
                        // When the store code is found, it supplies both KtypeID and that store's
                        // own StypeID, replacing the shop's branch. When it is not found, the
                        // shop's store is used and the branch stays si.StypeID.
                        if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo _kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                            if (_kinfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = _kinfo.KtypeID;
                                stypeid = _kinfo.StypeID;
                            }

                        }

                        // The account lookup runs after stypeid is final, so a branch taken from
                        // the store decides which account is chosen. An empty string is stored
                        // when none is configured.
                        string atypeid1 = GetAtypeid(db, stypeid, billtype);
                        // One storage location serves every line of this return. GetCurrentCargoID
                        // returns '1' when the store has none.
                        string CargoID = GetCurrentCargoID(db, ktypeid);


                        // The bill code staged here has to equal the duplicate-check code and the
                        // read-back code for this return.
                        db.AddInParam("BillCode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                        db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", billtype);
                        // BuyerMemo is cut to 150 characters for Explain. A null BuyerMemo throws;
                        // the catch block then rolls the return back and leaves its RID
                        // unreported.
                        string explain = o.BuyerMemo;
                        if (explain.Length > 150) explain = explain.Substring(0, 150);
                        db.AddInParam("Explain", explain);



                        //日志备注中加入其他信息
                        string logRemark = "gallelia:";
                        //付款方式
                        if (si.payname == "1")
                        {
                            // Each shop switch equal to "1" adds one labelled field followed by a
                            // space, always in this fixed order. For example, with only payname
                            // and orderno switched on, pay name Card and order 9001, the remark is
                            // the prefix, then the payment label with Card, then the order label
                            // with 9001.
                            logRemark += "付款方式：" + o.PayName + " ";

                        }
                        //订单号
                        if (si.orderno == "1")
                        {
                            logRemark += "订单号：" + o.OrderID + " ";

                        }
                        //收货人
                        if (si.shouhuoren == "1")
                        {
                            logRemark += "收货人：" + o.AddName + " ";

                        }
                        //手机
                        if (si.shouhuorenmobile == "1")
                        {
                            logRemark += "手机：" + o.AddMobile + " ";

                        }
                        //电话
                        if (si.shouhuorentel == "1")
                        {
                            logRemark += "电话：" + o.AddTel + " ";

                        }
                        //收货地址
                        if (si.shouhuorenaddress == "1")
                        {
                            logRemark += "收货地址：" + o.AddAddr + " ";

                        }
                        //配送方式
                        if (si.peisong == "1")
                        {
                            // Delivery name and delivery time are joined with no separator between
                            // them, so "Express" and "9:00" become "Express9:00".
                            logRemark += "配送方式：" + o.DlyName + o.DeliveryTime + " ";

                        }
                        //物流配送方式
                        if (si.wuliufee == "1")
                        {
                            // The delivery fee is added as its default string form.
                            logRemark += "物流配送费：" + o.DlyFee + " ";

                        }
                        //来源店铺
                        if (si.whichshop == "1")
                        {
                            // The shop name comes from the ShopInfo, not from the order.
                            logRemark += "来源店铺：" + si.ShopName + " ";

                        }
                        //经手人
                        if (si.jingshouren == "1")
                        {
                            logRemark += "经手人：" + o.Employee + " ";

                        }
                        //运单号
                        if (si.yundanhao == "1")
                        {
                            logRemark += "运单号：" + o.TravelNo + " ";

                        }

                        if (ValidationHelper.IsNullOrEmpty(logRemark))
                        {
                            logRemark = "网店销售订货单:给【" + o.AddName + "】," + "【电话：" + o.AddMobile + " " + o.AddTel + "】," + "配送方式：" + o.DlyName + "," + "物流配送费：" + o.DlyFee;

                        }

                        // SubOrderCommentLength from the base class limits the remark using the
                        // length 250. The result is stored on the header and on every return line.
                        logRemark = SubOrderCommentLength(logRemark, 250);
                        db.AddInParam("Comment", logRemark);
                        db.AddInParam("BtypeId", btypeid);//btypeid
                        db.AddInParam("EtypeId", etypeid);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", DtypeId);
                        db.AddInParam("draft", true);
                        // In this bill layout, TEL receives the delivery name and waybillcode
                        // receives the tracking number.
                        db.AddInParam("TEL", o.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", o.TravelNo);
                        // The header totals start as FinalFee. Once every line succeeds, the
                        // update after the loop replaces them with the sum of the lines'
                        // tax-inclusive totals.
                        db.AddInParam("totalmoney", o.FinalFee);
                        db.AddInParam("totalinmoney", o.FinalFee);
                        // totalqty is the order's ItemsQty as sent, not a sum computed from the
                        // lines.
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
                        // DealBTypeID repeats the trading unit, and ATypeID1 carries the account
                        // found by GetAtypeid.
                        db.AddInParam("DealBTypeID", btypeid);
                        db.AddInParam("Ntotalmoney", o.FinalFee);

                        db.AddInParam("ATypeID1", atypeid1);    //收款科目

                        // For returns, alertday is bound to the literal 3 and atypeid to an empty
                        // string. The account goes into ATypeID1 instead.
                        string addsql = @"INSERT INTO [BillIndex] 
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
                        // A failed header insert skips every line and leads to a rollback.
                        bool rs = db.ExecSQL(addsql);
                        if (!rs)
                        {
                            havetranerr = true;
                        }
                        else
                        {
                            //插入表体
                            string bi_number = "";
                            db.AddInParam("billcode", "galleliaTH_" + o.OrderID + "_" + o.RID);
                            db.AddInParam("BillType", billtype);
                            // The new bill's billNumberId is read back by code and type, taking
                            // the highest value, and every line is linked to it.
                            DataTable dt1 = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dt1 == null || dt1.Rows.Count == 0)
                            {
                                havetranerr = true;
                            }
                            else
                            {
                                bi_number = dt1.Rows[0]["billNumberId"].ToString();
                            }

                            //配件
                            List<OrderItemInfo> li1 = o.OrderItems;
                            // A return with no items is treated as a failure and rolled back, not
                            // stored as an empty bill.
                            if (li1 == null || li1.Count == 0)
                            {
                                havetranerr = true;
                            }
                            else
                            {

                                // Running sum of the tax-inclusive totals of the inserted lines.
                                // It replaces the header totals once every line has succeeded.
                                decimal bi_total = new decimal(0);

                                // Comma-separated list of product codes that the ERP does not
                                // know. It is written to the failure log after the loop.
                                string _errpnolist = "";

                                foreach (OrderItemInfo o1 in li1)
                                {
                                    string ptypeid = "";
                                    // Products are looked up by the shop's ProductNo. A miss
                                    // counts as a failure, but the loop keeps going so that every
                                    // missing code ends up in the list.
                                    ProductInfo _pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, o1.Goods.ProductNo);
                                    if (_pinfo == null)
                                    {
                                        i++;
                                        // The first code is added bare and each later one with a
                                        // leading comma, so codes A1 then B2 give "A1,B2".
                                        _errpnolist += _errpnolist.Trim().Length == 0 ? o1.Goods.ProductNo : "," + o1.Goods.ProductNo;
                                    }
                                    else
                                    {
                                        // The ERP product ID is converted to a string because it
                                        // becomes the line's ptypeid and the key for both unit
                                        // lookups.
                                        ptypeid = _pinfo.ProductID.ToString();

                                        // Units holds the product's base unit, or "0" when none is
                                        // found. Units1 holds the rows for the unit whose ID
                                        // matches the product's sale unit, or null when there are
                                        // none.
                                        string Units = GetCurrentPtypeUnitID(db, ptypeid);
                                        DataTable Units1 = GetCurrentPtypeMUnitID(db, ptypeid);
                                        string MUnitId = "0";
                                        string MQty = "1";
                                        string MUnitRate = "1";
                                        // With no sale unit, the line stays in base units: MQty
                                        // equals Qty and the rate is 1.
                                        if (Units1 == null || Units1.Rows.Count == 0)
                                        {
                                            MUnitId = Units;
                                            MQty = o1.Qty.ToString();
                                            MUnitRate = "1";
                                        }
                                        else
                                        {
                                            MUnitId = Units1.Rows[0]["unitsid"].ToString();
                                            // With a sale unit, Qty is converted into sale units
                                            // by dividing by that unit's rate and formatting with
                                            // two decimals. Qty 24 at rate 12 gives "2.00"; Qty 5
                                            // at rate 12 gives "0.42". A rate of zero throws, and
                                            // the whole return rolls back.
                                            MQty = (o1.Qty / decimal.Parse(Units1.Rows[0]["rate"].ToString())).ToString("0.00");
                                            MUnitRate = Units1.Rows[0]["rate"].ToString();

                                        }
                                        db.AddInParam("MUnitID", MUnitId);
                                        db.AddInParam("MQty", MQty);
                                        db.AddInParam("MUnitRate", MUnitRate);

                                        // Every line is linked to the header by the billNumberId
                                        // read back above. If that read-back failed, this value is
                                        // empty, but the flag set earlier still forces a rollback.
                                        db.AddInParam("billNumberID", bi_number);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", o1.Qty);
                                        db.AddInParam("discount", 1);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);
                                        decimal taxprice = new decimal(0);
                                        decimal taxtotal = new decimal(0);

                                        // Line tax is resolved in order. The item's own rate comes
                                        // first; an empty, "0" or "0.00" rate falls back to the
                                        // shop's importordertax; if that is also empty or "0", the
                                        // line is untaxed.
                                        string _tax = o1.Tax;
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
                                        // Untaxed lines keep their price and total unchanged and
                                        // record zero in TaxMoney and NTaxMoney.
                                        if (ValidationHelper.IsNullOrEmpty(_tax) || _tax == "0" || _tax == "0.00")
                                        {
                                            taxprice = o1.Price;
                                            taxtotal = o1.Total;
                                            db.AddInParam("TaxMoney", 0);
                                            db.AddInParam("NTaxMoney", 0);
                                        }
                                        else
                                        {
                                            // Taxed lines add the rate as a percentage. Price 100
                                            // at rate "13" gives taxprice 113, and total 200 gives
                                            // taxtotal 226 with TaxMoney 26. A rate that is not a
                                            // number makes decimal.Parse throw, and the catch
                                            // block rolls the return back.
                                            taxprice = o1.Price + o1.Price * decimal.Parse(_tax) / 100;
                                            taxtotal = o1.Total + o1.Total * decimal.Parse(_tax) / 100;
                                            db.AddInParam("TaxMoney", o1.Total * decimal.Parse(_tax) / 100);
                                            db.AddInParam("NTaxMoney", o1.Total * decimal.Parse(_tax) / 100);

                                        }
                                        // The resolved rate string, including any fallback from
                                        // the shop, is stored on the line.
                                        db.AddInParam("Tax", _tax);
                                        db.AddInParam("total", o1.Total);
                                        db.AddInParam("DiscountPrice", o1.Price);
                                        db.AddInParam("SalePrice", o1.Price);
                                        db.AddInParam("NSalePrice", o1.Price);
                                        db.AddInParam("NSaleTotal", o1.Total);
                                        db.AddInParam("NDiscountPrice", o1.Price);
                                        db.AddInParam("NTotal", o1.Total);
                                        db.AddInParam("NTaxPrice", taxprice);
                                        db.AddInParam("NTaxTotal", taxtotal);
                                        db.AddInParam("MSalePrice", o1.Price);
                                        db.AddInParam("MDiscountPrice", o1.Price);
                                        db.AddInParam("MTaxPrice", taxprice);

                                        decimal CurMSalePrice = new decimal(0);
                                        decimal CurMTaxPrice = new decimal(0);
                                        try
                                        {
                                            // Current-unit prices are the base-unit prices
                                            // multiplied by the unit rate: price 5 at rate 12
                                            // gives CurMSalePrice 60. Unlike the other parse
                                            // steps, a failure here only sets these two values to
                                            // zero and does not fail the line.
                                            CurMSalePrice = decimal.Parse(MUnitRate) * o1.Price;
                                            CurMTaxPrice = decimal.Parse(MUnitRate) * taxprice;
                                        }
                                        catch
                                        {
                                            CurMSalePrice = new decimal(0);
                                            CurMTaxPrice = new decimal(0);
                                        }
                                        db.AddInParam("CurMSalePrice", CurMSalePrice);
                                        db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                        db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                        db.AddInParam("TaxPrice", taxprice);
                                        db.AddInParam("TaxTotal", taxtotal);
                                        // Every return line carries the same header remark as its
                                        // Comment.
                                        db.AddInParam("Comment", logRemark);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", o1.Total);
                                        db.AddInParam("KTypeID", ktypeid);
                                        db.AddInParam("Stypeid", stypeid);
                                        // OutFactoryDate is set to the moment of import.
                                        db.AddInParam("OutFactoryDate", DateTime.Now);

                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);
                                        db.AddInParam("CargoID", CargoID);

                                        // UnitID is the base unit from GetCurrentPtypeUnitID, so
                                        // it is "0" when the product has no base-unit row.
                                        db.AddInParam("UnitID", Units);
                                        db.AddInParam("MUnitID", Units);

                                        bool rs1 = db.ExecSQL(@"insert into saleBackBill(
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
                                        if (!rs1)
                                        {
                                            i++;
                                        }
                                        else
                                        {
                                            // Only inserted lines add to the running total, using
                                            // their tax-inclusive amount.
                                            bi_total = bi_total + taxtotal;
                                            // Records the line as imported, keyed by the return's
                                            // bill code, goods ID, product ID, shop AppKey and
                                            // RID. It runs through db inside the same transaction,
                                            // so a rollback removes these records too. A false
                                            // result counts as a failure.
                                            bool p = new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "galleliaTH_" + o.OrderID + "_" + o.RID, o1.Goods.GoodsID.ToString(), o1.Goods.ProductID.ToString(), si.AppKey, o.RID);
                                            if (p)
                                            {
                                                // x grows per line only while no failure has been
                                                // counted in this return.
                                                if (i <= 0)
                                                {
                                                    x++;
                                                }
                                            }
                                            else
                                            {
                                                i++;
                                            }
                                        }

                                    }
                                }
                                // Any failed line rolls the whole return back. Missing product
                                // codes are also written to the failure log; that logging call
                                // takes no db object, unlike the success recorder.
                                if (i > 0)
                                {
                                    havetranerr = true;
                                    if (_errpnolist.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + _errpnolist + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                }
                                else
                                {
                                    // When every line succeeded, totalmoney and totalinmoney are
                                    // both replaced by the summed tax-inclusive totals. Lines of
                                    // 113 and 226 leave the header at 339, whatever FinalFee was.
                                    db.AddInParam("_alltotal", (decimal)bi_total);
                                    db.AddInParam("billNumberId", bi_number);
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal,totalinmoney=@_alltotal where billNumberId=@billNumberId");
                                }


                            }


                        }
                        if (havetranerr)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            // The RID is reported only after a commit.
                            s = s + o.RID + ",";
                        }

                        #endregion



                    }
                    else
                    {
                        // A bill that already exists with this code and type counts as imported,
                        // so its RID is reported and nothing is written.
                        s = s + o.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is logged, and the transaction is rolled back if it
                    // was opened. The loop then moves on to the next return.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog();
                    if (tranbegun) db.RollbackTransaction();
                }
            }
            // Returns the RID list after StringHelper.LostStr. RIDs of returns that failed or were
            // rolled back are absent, so the caller can send them again.
            s = StringHelper.LostStr(s, ",");
            return s;
        }
        /// <summary>
        /// Returns the AtypeId of the first BillAtype row for the given bill type and branch, or an
        /// empty string when none matches. Its parameters are staged right before its own query,
        /// and the imports call it before staging any header parameter.
        /// </summary>
        public string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            DataTable dt_atype = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt_atype == null || dt_atype.Rows.Count == 0)
            {
                return "";
            }
            else
            {
                return dt_atype.Rows[0]["AtypeId"].ToString();
            }
        }


        /// <summary>
        /// 导入订货单
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            // Null db means a fresh soft-database object, as in the other imports.
            if (db == null) db = DatabaseContext.GetSoftDB();  //创建数据库对象

            // When softordertype is "1", orders go into the order book (OrderIndex and OrderBill).
            // Any other value, including null, sends the whole list to InsertOrderChuKuDan_ERP1,
            // which writes outbound sale bills instead.
            if (si.softordertype == "1")
            {

                #region
                // s collects order IDs, but this branch returns the XML built in Orderxml.
                string s = "";
                int x = 0;
                // XML templates: xl wraps every order element in an Orders root, and xl1 is one
                // order with its ID and status code. Order 9001 with status 2 becomes
                // <Order><OrderId>9001</OrderId><Status>2</Status></Order>.
                string xl = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string xl1 = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                StringBuilder Orderxml = new StringBuilder();



                // The bill type comes from the config for this shop. It is used both in the
                // duplicate check and for the header.
                string billtype = ECSyncFactory.GetConfig().GetVchType(si);

                // The order list is replaced by whatever InterruptOrders returns, and only that
                // list is processed.
                li = InterruptOrders(li);

                foreach (OrderInfo o in li)
                {
                    // Orders of type "rede" go to InsertOrderZengSongDan_ERP. The text it returns
                    // is added to the XML unchanged, without the status handling below.
                    if (o.OrderType.ToString() == "rede")
                    {
                        #region 赠品单
                        Orderxml.Append(InsertOrderZengSongDan_ERP(db, o, si, source));
                        #endregion
                    }
                    else
                    {
                        // The status starts as "1" and stays "1" for a new order that commits and
                        // for one already imported. In this method only 1, 2, 5 and 6 are ever
                        // assigned.
                        string _status = "1";  //1 插入订单成功   2商品编码不存在    3往来单位不存在 
                        //4搜索交易单出错  5插入销售订单出错  6插入详情出错

                        bool tranbegun = false;
                        try
                        {
                            // i counts failed lines of this order. Any value above zero ends in
                            // status 2 and a rollback.
                            int i = 0;

                            #region 插入表头

                            // The bill code is the source string followed by the order ID, so
                            // source "TB" and order 9001 give "TB9001". The same order ID arriving
                            // from two sources therefore gets two different codes.
                            db.AddInParam("billcode", source + o.OrderID);
                            db.AddInParam("BillType", billtype);
                            // The duplicate check runs against OrderIndex, the order-book header
                            // table, not against BillIndex.
                            DataTable dt = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                bool havetranerr = false;
                                // The transaction opens only for orders not yet in OrderIndex. An
                                // existing order is reported without one.
                                db.BeginTransaction();
                                tranbegun = true;
                                string period = ECSyncFactory.GetConfig().GetPeriod(db);
                                string DtypeId = si.DtypeID;
                                string stypeid = si.StypeID;
                                string btypeid = "";  // o.MemberCode
                                // The trading unit, employee and store are resolved as in the
                                // return import. Each falls back to the shop's default when the
                                // code is empty or unknown, and a found store also supplies the
                                // branch.
                                if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    BtypeInfo _binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                    if (_binfo == null)
                                    {
                                        btypeid = si.BtypeID;
                                    }
                                    else
                                    {
                                        btypeid = _binfo.BtypeID;
                                    }

                                }

                                string etypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    EmployeeInfo _einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                    if (_einfo == null)
                                    {
                                        etypeid = si.EtypeID;
                                    }
                                    else
                                    {
                                        etypeid = _einfo.EtypeID;
                                    }

                                }

                                string ktypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    KtypeInfo _kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                    if (_kinfo == null)
                                    {
                                        ktypeid = si.KtypeID;
                                    }
                                    else
                                    {
                                        ktypeid = _kinfo.KtypeID;
                                        stypeid = _kinfo.StypeID;
                                    }

                                }

                                // One storage location, from the final store, is shared by every
                                // line of this order.
                                string CargoID = GetCurrentCargoID(db, ktypeid);

                                db.AddInParam("BillCode", source + o.OrderID);
                                // BillDate is the date part of CreateTime.
                                db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", billtype);
                                // BuyerMemo is cut to 150 characters. A null BuyerMemo throws,
                                // which gives status 5 and a rollback.
                                string explain = o.BuyerMemo;
                                if (explain.Length > 150) explain = explain.Substring(0, 150);
                                db.AddInParam("Explain", explain);



                                //备注中加入其他信息
                                string logRemark = "gallelia:";
                                //付款方式
                                if (si.payname == "1")
                                {
                                    logRemark += "付款方式：" + o.PayName + " ";

                                }
                                //订单号
                                if (si.orderno == "1")
                                {
                                    logRemark += "订单号：" + o.OrderID + " ";

                                }
                                //收货人
                                if (si.shouhuoren == "1")
                                {
                                    logRemark += "收货人：" + o.AddName + " ";

                                }
                                //手机
                                if (si.shouhuorenmobile == "1")
                                {
                                    logRemark += "手机：" + o.AddMobile + " ";

                                }
                                //电话
                                if (si.shouhuorentel == "1")
                                {
                                    logRemark += "电话：" + o.AddTel + " ";

                                }
                                //收货地址
                                if (si.shouhuorenaddress == "1")
                                {
                                    logRemark += "收货地址：" + o.AddAddr + " ";

                                }
                                //配送方式
                                if (si.peisong == "1")
                                {
                                    logRemark += "配送方式：" + o.DlyName + o.DeliveryTime + " ";

                                }
                                //物流配送方式
                                if (si.wuliufee == "1")
                                {
                                    logRemark += "物流配送费：" + o.DlyFee + " ";

                                }
                                //来源店铺
                                if (si.whichshop == "1")
                                {
                                    logRemark += "来源店铺：" + si.ShopName + " ";

                                }
                                //经手人
                                if (si.jingshouren == "1")
                                {
                                    logRemark += "经手人：" + o.Employee + " ";

                                }
                                //运单号
                                if (si.yundanhao == "1")
                                {
                                    logRemark += "运单号：" + o.TravelNo + " ";

                                }
                                if (ValidationHelper.IsNullOrEmpty(logRemark))
                                {
                                    logRemark = "网店销售订货单:给【" + o.AddName + "】," + "【电话：" + o.AddMobile + " " + o.AddTel + "】," + "配送方式：" + o.DlyName + "," + "物流配送费：" + o.DlyFee;

                                }

                                // The remark is limited with the length 250 before the
                                // points-exchange tag is considered.
                                logRemark = SubOrderCommentLength(logRemark, 250);
                                // The points-exchange tag is appended after that limit, so it
                                // survives even when the remark was shortened.
                                if (o.BuyerMemo.Contains("积分换购"))
                                {
                                    logRemark += "【积分换购】";
                                }
                                db.AddInParam("Comment", logRemark);




                                db.AddInParam("BtypeId", btypeid);//btypeid
                                db.AddInParam("EtypeId", etypeid);
                                db.AddInParam("Ktypeid", ktypeid);
                                db.AddInParam("STypeID", stypeid);
                                db.AddInParam("Checked", "0");   //0，未审核   1关闭   2已审核   3作废     如果改成2审核等级的不锁表
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", DtypeId);
                                // ReachDate is the day of import, not a date taken from the order.
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("TEL", o.DlyName);
                                // Here Checke is the resolved employee, unlike the outbound and
                                // return bills, which store the fixed value 00001.
                                db.AddInParam("Checke", etypeid);
                                db.AddInParam("PackWay", "");
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("BillStatus", 0);//解决打开订货单出现“”未审核订货单删除前需先将订单置为草稿状态“”
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                db.AddInParam("WayBillCode", o.TravelNo);

                                // TotalMoney starts as FinalFee and is later replaced by the sum
                                // of line totals. Ntotalmoney keeps FinalFee.
                                db.AddInParam("TotalMoney", o.FinalFee);
                                db.AddInParam("TotalQty", o.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);

                                db.AddInParam("CID", 1);
                                db.AddInParam("DealBTypeID", btypeid);
                                db.AddInParam("Ntotalmoney", o.FinalFee);

                                // The order-book header has no draft or alertday columns; Checked
                                // 0 and BillStatus 0 act as its status fields. Parameters named
                                // with different letter case, such as @checked and @redWord, map
                                // to the values staged as Checked and RedWord.
                                string addsql = @"INSERT INTO [OrderIndex] 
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
                                // A failed header insert gives status 5 and a rollback.
                                bool rs = db.ExecSQL(addsql);
                                if (!rs)
                                {
                                    havetranerr = true;
                                    _status = "5";
                                }
                                else
                                {
                                    //插入表体
                                    string billNumberid = "";
                                    db.AddInParam("billcode", source + o.OrderID);
                                    db.AddInParam("BillType", billtype);
                                    // The read-back uses OrderIndex with code and type. When
                                    // nothing comes back, the status is also 5.
                                    DataTable dt1 = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (dt1 == null || dt1.Rows.Count == 0)
                                    {
                                        havetranerr = true;
                                        _status = "5";
                                    }
                                    else
                                    {
                                        billNumberid = dt1.Rows[0]["billNumberId"].ToString();
                                    }

                                    //配件
                                    List<OrderItemInfo> li1 = o.OrderItems;
                                    // An order with no items gets status 6 and is rolled back.
                                    if (li1 == null || li1.Count == 0)
                                    {
                                        havetranerr = true;
                                        _status = "6";
                                    }
                                    else
                                    {

                                        // Running sum of the tax-inclusive totals of inserted
                                        // lines. When no line fails it becomes the header
                                        // TotalMoney.
                                        decimal totalmoney = new decimal(0);

                                        // Collects unknown product codes for one combined
                                        // failure-log entry after the loop.
                                        string _errpnolist = "";
                                        foreach (OrderItemInfo o1 in li1)
                                        {
                                            string ptypeid = "";
                                            ProductInfo _pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, o1.Goods.ProductNo);
                                            if (_pinfo == null)
                                            {
                                                i++;
                                                _errpnolist += _errpnolist.Trim().Length == 0 ? o1.Goods.ProductNo : "," + o1.Goods.ProductNo;
                                            }
                                            else
                                            {
                                                ptypeid = _pinfo.ProductID.ToString();

                                                string Units = GetCurrentPtypeUnitID(db, ptypeid);
                                                DataTable Units1 = GetCurrentPtypeMUnitID(db, ptypeid);
                                                // MUnitId starts as the base unit and is replaced by
                                                // the sale unit when GetCurrentPtypeMUnitID finds
                                                // one.
                                                string MUnitId = Units;
                                                string MQty = "1";
                                                string MUnitRate = "1";
                                                if (Units1 == null || Units1.Rows.Count == 0)
                                                {
                                                    MUnitId = Units;
                                                    MQty = o1.Qty.ToString();
                                                    MUnitRate = "1";
                                                }
                                                else
                                                {
                                                    MUnitId = Units1.Rows[0]["unitsid"].ToString();
                                                    // Qty is converted into sale units with two
                                                    // decimals, for example Qty 10 at rate 4 gives
                                                    // "2.50". A zero rate throws, which gives status 5.
                                                    MQty = (o1.Qty / decimal.Parse(Units1.Rows[0]["rate"].ToString())).ToString("0.00");
                                                    MUnitRate = Units1.Rows[0]["rate"].ToString();

                                                }
                                                db.AddInParam("MUnitID", MUnitId);
                                                db.AddInParam("MQty", MQty);
                                                db.AddInParam("MUnitRate", MUnitRate);


                                                db.AddInParam("billNumberID", billNumberid);
                                                db.AddInParam("ptypeid", ptypeid);
                                                db.AddInParam("qty", o1.Qty);
                                                db.AddInParam("price", o1.Price);
                                                // ReachQty, PassQty and the Reach totals start at 0
                                                // on every new order line.
                                                db.AddInParam("ReachQty", 0);
                                                // The line comment is ItemMemo cut to 100
                                                // characters, or an empty string when ItemMemo is
                                                // null.
                                                db.AddInParam("Comment", o1.ItemMemo != null && o1.ItemMemo.Length > 100 ? o1.ItemMemo.Substring(0, 100) : o1.ItemMemo == null ? "" : o1.ItemMemo);
                                                db.AddInParam("Checked", 0);
                                                db.AddInParam("TeamNO1", "");
                                                db.AddInParam("PassQty", 0);
                                                db.AddInParam("IsUnit2", 0);
                                                db.AddInParam("Discount", 1);
                                                decimal taxprice = new decimal(0);
                                                decimal taxtotal = new decimal(0);

                                                // The tax rate is resolved as in the return import:
                                                // item rate, then the shop's importordertax, then 0.
                                                string _tax = o1.Tax;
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
                                                    taxprice = o1.Price;
                                                    taxtotal = o1.Total;
                                                    db.AddInParam("TaxMoney", 0);
                                                    db.AddInParam("NTaxMoney", 0);
                                                }
                                                else
                                                {
                                                    // The rate is applied as a percentage: price 20 at
                                                    // "6" gives taxprice 21.2, and total 40 gives
                                                    // taxtotal 42.4 with TaxMoney 2.4.
                                                    taxprice = o1.Price + o1.Price * decimal.Parse(_tax) / 100;
                                                    taxtotal = o1.Total + o1.Total * decimal.Parse(_tax) / 100;
                                                    db.AddInParam("TaxMoney", o1.Total * decimal.Parse(_tax) / 100);
                                                    db.AddInParam("NTaxMoney", o1.Total * decimal.Parse(_tax) / 100);

                                                }
                                                db.AddInParam("total", o1.Total);
                                                db.AddInParam("DiscountPrice", o1.Price);
                                                db.AddInParam("SalePrice", o1.Price);
                                                db.AddInParam("NSalePrice", o1.Price);
                                                db.AddInParam("NSaleTotal", o1.Total);
                                                db.AddInParam("NDiscountPrice", o1.Price);
                                                db.AddInParam("NTotal", o1.Total);
                                                db.AddInParam("NTaxPrice", taxprice);
                                                db.AddInParam("NTaxTotal", taxtotal);
                                                db.AddInParam("MSalePrice", o1.Price);
                                                db.AddInParam("MDiscountPrice", o1.Price);
                                                db.AddInParam("MTaxPrice", taxprice);

                                                decimal CurMSalePrice = new decimal(0);
                                                decimal CurMTaxPrice = new decimal(0);
                                                try
                                                {
                                                    // Current-unit prices scale by the unit rate. A rate
                                                    // that cannot be parsed only zeroes these two
                                                    // values.
                                                    CurMSalePrice = decimal.Parse(MUnitRate) * o1.Price;
                                                    CurMTaxPrice = decimal.Parse(MUnitRate) * taxprice;
                                                }
                                                catch
                                                {
                                                    CurMSalePrice = new decimal(0);
                                                    CurMTaxPrice = new decimal(0);
                                                }
                                                db.AddInParam("CurMSalePrice", CurMSalePrice);
                                                db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                                db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                                db.AddInParam("TaxPrice", taxprice);
                                                db.AddInParam("TaxTotal", taxtotal);
                                                db.AddInParam("SaleTotal", o1.Total);
                                                db.AddInParam("Tax", _tax);

                                                db.AddInParam("KTypeID", ktypeid);
                                                db.AddInParam("Stypeid", stypeid);
                                                // FromBill and RequestBill references are 0, so the
                                                // line is not linked to any earlier bill.
                                                db.AddInParam("FromBillNumberID", 0);
                                                db.AddInParam("FromBillID", 0);
                                                db.AddInParam("ReachTotal", 0);
                                                db.AddInParam("ReachTaxTotal", 0);
                                                db.AddInParam("RequestBillNumberID", 0);
                                                db.AddInParam("RequestBillID", 0);

                                                db.AddInParam("ItemID", 0);
                                                db.AddInParam("IsCombined", 0);
                                                db.AddInParam("CargoID", CargoID);

                                                db.AddInParam("UnitID", Units);
                                                db.AddInParam("MUnitID", Units);
                                                bool rs1 = db.ExecSQL(@"insert into OrderBill(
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
                                                if (!rs1)
                                                {
                                                    i++;
                                                }
                                                else
                                                {
                                                    // Only inserted lines add to TotalMoney, using their
                                                    // tax-inclusive amounts.
                                                    totalmoney = totalmoney + taxtotal;
                                                    // Records the line as imported under the order's
                                                    // bill code, goods ID, product ID and AppKey,
                                                    // through db in the same transaction. A false result
                                                    // counts as a failure.
                                                    bool p = new RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID, o1.Goods.GoodsID.ToString(), o1.Goods.ProductID.ToString(), si.AppKey);
                                                    if (p)
                                                    {
                                                        if (i <= 0)
                                                        {
                                                            x++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        i++;
                                                    }
                                                }

                                            }
                                        }
                                        // Status 2 is set for any counted failure: a missing
                                        // product, a failed line insert or a failed success
                                        // record. So status 2 does not by itself mean a product
                                        // code was missing.
                                        if (i > 0)
                                        {
                                            havetranerr = true;
                                            _status = "2";
                                            // The failure log gets one entry per order listing
                                            // every unknown code, with CreateTime in its default
                                            // string form.
                                            if (_errpnolist.Trim().Length > 0) new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + _errpnolist + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                        }
                                        else
                                        {
                                            // Only TotalMoney is replaced by the summed
                                            // tax-inclusive totals. Lines of 21.2 and 42.4 give
                                            // 63.6 while Ntotalmoney keeps FinalFee.
                                            db.AddInParam("_alltotal", (decimal)totalmoney);
                                            db.AddInParam("billNumberId", billNumberid);
                                            db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal where billNumberId=@billNumberId");
                                        }


                                    }


                                }
                                if (havetranerr)
                                {
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    db.CommitTransaction();
                                }
                                // The order ID is added to s after either a commit or a rollback.
                                // The XML status is what tells the two apart.
                                s = s + o.OrderID + ",";
                            }
                            else
                            {
                                // An order already in OrderIndex keeps status "1".
                                s = s + o.OrderID + ",";
                            }

                            #endregion
                        }
                        catch (Exception ex)
                        {
                            ILog logger = LogHelper.GetLogger();
                            logger.Content.AppendNewLine(ex.Message);
                            logger.WriteLog();
                            // Any exception sets status 5, whichever step raised it, and rolls
                            // back if a transaction was opened.
                            _status = "5";
                            if (tranbegun) db.RollbackTransaction();
                        }
                        // One element is written for each non-gift order, whatever the outcome, so
                        // the caller receives a status for every one of them.
                        Orderxml.AppendFormat(xl1, o.OrderID, _status);
                    }
                }
                // All order elements, including any text returned for gift orders, are wrapped in
                // the Orders root and returned as one string.
                return string.Format(xl, Orderxml.ToString());
                #endregion
            }
            else
            {
                // Outbound path: the whole list, unchanged here, is passed on along with db and
                // source.
                return InsertOrderChuKuDan_ERP1(db, li, si, source);
            }

        }

        /// <summary>
        /// Picks one non-default unit for a product and quantity. It returns null when the product
        /// has no non-default unit, a one-row table with UnitsId and Rate when a unit qualifies,
        /// and an empty table with no columns when none does.
        /// </summary>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid, int qty)
        {
            try
            {
                DataTable dt1 = new DataTable();
                db.AddInParam("ptypeid", ptypeid);
                db.AddInParam("IsDefaultUnit", 0);
                // IsDefaultUnit 0 leaves out the default unit, and rates are sorted from largest
                // to smallest.
                DataTable dt = db.GetDataTable("select  UnitsId,Rate from PType_Units_Ext where ptypeid=@ptypeid and IsDefaultUnit=@IsDefaultUnit order by Rate desc");
                if (dt == null || dt.Rows.Count == 0)
                {
                    dt1 = null;
                }
                else
                {
                    for (int k = 0; k < dt.Rows.Count; k++)
                    {
                        // qty is an int divided by a decimal rate, so the result is a decimal.
                        // With qty 5 and rates 12 then 6, 5/12 ≈ 0.42 on the first row is above
                        // zero, so rate 12 is picked. A qty of 0 or below matches no row with a
                        // positive rate.
                        decimal i = qty / decimal.Parse(dt.Rows[k]["Rate"].ToString());
                        if (i > 0)
                        {
                            // Columns are added only here, just before the single row, because the
                            // loop stops right after adding it.
                            DataColumn dc = new DataColumn("UnitsId", typeof(string));
                            dt1.Columns.Add(dc);

                            DataColumn dc5 = new DataColumn("Rate", typeof(string));
                            dt1.Columns.Add(dc5);


                            DataRow dr = dt1.NewRow();
                            dr["UnitsId"] = dt.Rows[k]["UnitsId"].ToString();
                            dr["Rate"] = dt.Rows[k]["Rate"].ToString();

                            dt1.Rows.Add(dr);
                            break;
                        }
                    }
                }
                return dt1;
            }
            catch
            {
                // Any exception, such as a rate that does not parse or a zero rate, gives null.
                return null;
            }
        }



        /// <summary>
        /// Returns the unit rows whose UnitsId equals the product's SaleUnitId, with columns
        /// UnitsId, Rate and saleunitid, or null when none match. The imports read only the first
        /// row, through lowercase column names.
        /// </summary>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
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
        /// Returns the first CargoID found for the store, or "1" when the store has no locations.
        /// </summary>
        private string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            DataTable dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";       //如果此库下没有库位，默认库位为1
            }
            else
            {
                return dt.Rows[0]["CargoID"].ToString();
            }
        }

        /// <summary>
        /// Returns the UnitsId of the product's base unit, matched through ptype.baseUnitId, or "0"
        /// when no such row exists. This value becomes UnitID on every line.
        /// </summary>
        private string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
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

        /// <summary>
        /// 导入订单为出库单
        /// </summary>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        protected string InsertOrderChuKuDan_ERP1(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            // Same result shape as the order-book branch: an XML string with one status per order,
            // plus whatever the gift handler returns.
            int x = 0;
            string s = "";
            string xl = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string xl1 = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            StringBuilder Orderxml = new StringBuilder();



            // The bill type comes from the config for the shop and is used for the duplicate
            // check, the header and the account lookup.
            string billtype = ECSyncFactory.GetConfig().GetVchType(si);

            // Gets its own InterruptOrders pass over the list it receives.
            li = InterruptOrders(li);
            foreach (OrderInfo o in li)
            {
                // Orders of type "rede" are routed to the gift handler here as well.
                if (o.OrderType.ToString() == "rede")
                {
                    #region 赠品单
                    Orderxml.Append(InsertOrderZengSongDan_ERP(db, o, si, source));
                    #endregion
                }
                else
                {
                    string _status = "1";  //1 插入订单成功   2商品编码不存在    3往来单位不存在 
                    //4搜索交易单出错  5插入销售订单出错  6插入详情出错

                    bool tranbegun = false;
                    try
                    {
                        int i = 0;

                        #region 插入表头

                        // The duplicate check looks in BillIndex, where the outbound headers are
                        // stored, matching code and type.
                        db.AddInParam("billcode", source + o.OrderID);
                        db.AddInParam("BillType", billtype);
                        DataTable dt = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            bool havetranerr = false;
                            db.BeginTransaction();
                            tranbegun = true;
                            // Period and the ID fallbacks follow the same rules as in the other
                            // imports, all inside the transaction.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string DtypeId = si.DtypeID;
                            string stypeid = si.StypeID;
                            string btypeid = "";  // o.MemberCode
                            if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo _binfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                if (_binfo == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = _binfo.BtypeID;
                                }

                            }

                            string etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo _einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                if (_einfo == null)
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    etypeid = _einfo.EtypeID;
                                }

                            }

                            string ktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo _kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                if (_kinfo == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = _kinfo.KtypeID;
                                    stypeid = _kinfo.StypeID;
                                }

                            }
                            // The account is looked up after stypeid is final, using this bill
                            // type.
                            string atypeid1 = GetAtypeid(db, stypeid, billtype);
                            string CargoID = GetCurrentCargoID(db, ktypeid);


                            db.AddInParam("BillCode", source + o.OrderID);
                            db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", billtype);
                            // Explain is BuyerMemo cut to 150 characters. A null memo throws and
                            // gives status 5.
                            string explain = o.BuyerMemo;
                            if (explain.Length > 150) explain = explain.Substring(0, 150);
                            db.AddInParam("Explain", explain);


                            //备注中加入其他信息
                            string logRemark = "gallelia:";
                            //付款方式
                            if (si.payname == "1")
                            {
                                logRemark += "付款方式：" + o.PayName + " ";

                            }
                            //订单号
                            if (si.orderno == "1")
                            {
                                logRemark += "订单号：" + o.OrderID + " ";

                            }
                            //收货人
                            if (si.shouhuoren == "1")
                            {
                                logRemark += "收货人：" + o.AddName + " ";

                            }
                            //手机
                            if (si.shouhuorenmobile == "1")
                            {
                                logRemark += "手机：" + o.AddMobile + " ";

                            }
                            //电话
                            if (si.shouhuorentel == "1")
                            {
                                logRemark += "电话：" + o.AddTel + " ";

                            }
                            //收货地址
                            if (si.shouhuorenaddress == "1")
                            {
                                logRemark += "收货地址：" + o.AddAddr + " ";

                            }
                            //配送方式
                            if (si.peisong == "1")
                            {
                                logRemark += "配送方式：" + o.DlyName + o.DeliveryTime + " ";

                            }
                            //物流配送方式
                            if (si.wuliufee == "1")
                            {
                                logRemark += "物流配送费：" + o.DlyFee + " ";

                            }
                            //来源店铺
                            if (si.whichshop == "1")
                            {
                                logRemark += "来源店铺：" + si.ShopName + " ";

                            }
                            //经手人
                            if (si.jingshouren == "1")
                            {
                                logRemark += "经手人：" + o.Employee + " ";

                            }
                            //运单号
                            if (si.yundanhao == "1")
                            {
                                logRemark += "运单号：" + o.TravelNo + " ";

                            }
                            if (ValidationHelper.IsNullOrEmpty(logRemark))
                            {
                                logRemark = "网店销售订货单:给【" + o.AddName + "】," + "【电话：" + o.AddMobile + " " + o.AddTel + "】," + "配送方式：" + o.DlyName + "," + "物流配送费：" + o.DlyFee;

                            }

                            logRemark = SubOrderCommentLength(logRemark, 250);
                            if (o.BuyerMemo.Contains("积分换购"))
                            {
                                logRemark += "【积分换购】";
                            }
                            db.AddInParam("Comment", logRemark);
                            db.AddInParam("BtypeId", btypeid);//btypeid
                            db.AddInParam("EtypeId", etypeid);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            // Checke is the fixed value 00001 on outbound headers.
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", DtypeId);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", o.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", o.TravelNo);
                            // The header amount is the value before discounts: FinalFee plus
                            // PmtFee plus CouponFaceValue. For FinalFee 90, PmtFee 5 and a coupon
                            // of 5, totalmoney, totalinmoney and Ntotalmoney are 100 and
                            // preferencemoney is 10. In this path the header total is not
                            // recomputed from the lines.
                            db.AddInParam("totalmoney", (o.FinalFee + o.PmtFee + o.CouponFaceValue));
                            db.AddInParam("totalinmoney", (o.FinalFee + o.PmtFee + o.CouponFaceValue));
                            db.AddInParam("preferencemoney", (o.PmtFee + o.CouponFaceValue)); //特价优惠
                            db.AddInParam("NPreferenceMoney", (o.PmtFee + o.CouponFaceValue));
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
                            db.AddInParam("DealBTypeID", btypeid);
                            db.AddInParam("Ntotalmoney", (o.FinalFee + o.PmtFee + o.CouponFaceValue));
                            // The account from GetAtypeid is staged under the name atypeid. The
                            // statement binds @atypeid to the ATypeID1 column and writes an empty
                            // string to the atypeid column.
                            db.AddInParam("atypeid", atypeid1);//收款科目


                            // The statement binds Rate to the literal 1 and alertday to 9999, and
                            // stores preferencemoney and NPreferenceMoney from the discount sum.
                            string addsql = @"INSERT INTO [BillIndex] 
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
                            bool rs = db.ExecSQL(addsql);
                            // A failed header insert gives status 5 and a rollback.
                            if (!rs)
                            {
                                havetranerr = true;
                                _status = "5";
                            }
                            else
                            {
                                //插入表体
                                string bi_number = "";
                                db.AddInParam("billcode", source + o.OrderID);
                                // Unlike the other read-backs, this one filters by bill code only.
                                // It takes the highest billNumberId of any BillIndex row with that
                                // code, whatever its type.
                                DataTable dt1 = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                                if (dt1 == null || dt1.Rows.Count == 0)
                                {
                                    havetranerr = true;
                                    _status = "5";
                                }
                                else
                                {
                                    bi_number = dt1.Rows[0]["billNumberId"].ToString();
                                }

                                //配件
                                List<OrderItemInfo> li1 = o.OrderItems;
                                // No items gives status 6 and a rollback.
                                if (li1 == null || li1.Count == 0)
                                {
                                    havetranerr = true;
                                    _status = "6";
                                }
                                else
                                {

                                    // bi_total adds up tax-inclusive line totals, but in this path
                                    // it is not written back to the header.
                                    decimal bi_total = new decimal(0);

                                    foreach (OrderItemInfo o1 in li1)
                                    {
                                        string ptypeid = "";
                                        ProductInfo _pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, o1.Goods.ProductNo);
                                        if (_pinfo == null)
                                        {
                                            i++;
                                            // A missing product is written to the failure log per
                                            // item, with its goods and product IDs and the date
                                            // part of CreateTime, not collected into one list.
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, o1.Goods.GoodsID.ToString(), o1.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + o1.Goods.ProductNo + "的商品在管家婆软件里不存在", o.CreateTime.ToString("yyyy-MM-dd"));
                                        }
                                        else
                                        {
                                            ptypeid = _pinfo.ProductID.ToString();

                                            string Units = GetCurrentPtypeUnitID(db, ptypeid);
                                            DataTable Units1 = GetCurrentPtypeMUnitID(db, ptypeid);
                                            string MUnitId = Units;
                                            string MQty = "1";
                                            string MUnitRate = "1";
                                            if (Units1 == null || Units1.Rows.Count == 0)
                                            {
                                                MUnitId = Units;
                                                MQty = o1.Qty.ToString();
                                                MUnitRate = "1";
                                            }
                                            else
                                            {
                                                MUnitId = Units1.Rows[0]["unitsid"].ToString();
                                                // Qty is converted into sale units by dividing by
                                                // the unit rate and formatting with two decimals, as
                                                // in the other imports.
                                                MQty = (o1.Qty / decimal.Parse(Units1.Rows[0]["rate"].ToString())).ToString("0.00");
                                                MUnitRate = Units1.Rows[0]["rate"].ToString();

                                            }
                                            db.AddInParam("MUnitID", MUnitId);
                                            db.AddInParam("MQty", MQty);
                                            db.AddInParam("MUnitRate", MUnitRate);

                                            db.AddInParam("billNumberID", bi_number);
                                            db.AddInParam("ptypeid", ptypeid);
                                            db.AddInParam("qty", o1.Qty);
                                            db.AddInParam("discount", 1);

                                            db.AddInParam("costprice", 0);
                                            db.AddInParam("goodsno", 0);
                                            decimal taxprice = new decimal(0);
                                            decimal taxtotal = new decimal(0);

                                            // Tax is resolved as elsewhere: item rate first, then
                                            // the shop's importordertax, otherwise 0.
                                            string _tax = o1.Tax;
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
                                                taxprice = o1.Price;
                                                taxtotal = o1.Total;
                                                db.AddInParam("TaxMoney", 0);
                                                db.AddInParam("NTaxMoney", 0);
                                            }
                                            else
                                            {
                                                // With rate "10", price 50 gives taxprice 55 and
                                                // total 100 gives taxtotal 110 with TaxMoney 10.
                                                taxprice = o1.Price + o1.Price * decimal.Parse(_tax) / 100;
                                                taxtotal = o1.Total + o1.Total * decimal.Parse(_tax) / 100;
                                                db.AddInParam("TaxMoney", o1.Total * decimal.Parse(_tax) / 100);
                                                db.AddInParam("NTaxMoney", o1.Total * decimal.Parse(_tax) / 100);
                                            }
                                            db.AddInParam("total", o1.Total);
                                            db.AddInParam("DiscountPrice", o1.Price);
                                            db.AddInParam("SalePrice", o1.Price);
                                            db.AddInParam("NSalePrice", o1.Price);
                                            db.AddInParam("NSaleTotal", o1.Total);
                                            db.AddInParam("NDiscountPrice", o1.Price);
                                            db.AddInParam("NTotal", o1.Total);
                                            db.AddInParam("NTaxPrice", taxprice);
                                            db.AddInParam("NTaxTotal", taxtotal);
                                            db.AddInParam("MSalePrice", o1.Price);
                                            db.AddInParam("MDiscountPrice", o1.Price);
                                            db.AddInParam("MTaxPrice", taxprice);

                                            decimal CurMSalePrice = new decimal(0);
                                            decimal CurMTaxPrice = new decimal(0);
                                            try
                                            {
                                                // Scaling by the unit rate: rate 6 and price 55 give
                                                // CurMTaxPrice 330. A parse failure zeroes both
                                                // values.
                                                CurMSalePrice = decimal.Parse(MUnitRate) * o1.Price;
                                                CurMTaxPrice = decimal.Parse(MUnitRate) * taxprice;
                                            }
                                            catch
                                            {
                                                CurMSalePrice = new decimal(0);
                                                CurMTaxPrice = new decimal(0);
                                            }
                                            db.AddInParam("CurMSalePrice", CurMSalePrice);
                                            db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                            db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                            db.AddInParam("TaxPrice", taxprice);
                                            db.AddInParam("TaxTotal", taxtotal);

                                            // Each line's comment comes from GetOrderitemsComment
                                            // for that item, not from the header remark.
                                            string _msg = GetOrderitemsComment(o1);

                                            db.AddInParam("Comment", _msg);

                                            // OrderID -1, BackQty 0 and ShareFee 0 are fixed on
                                            // every sale line.
                                            db.AddInParam("OrderID", -1);
                                            db.AddInParam("IsUnit2", 0);
                                            db.AddInParam("InputCostPrice", 0);
                                            db.AddInParam("GoodsOrder", -1);
                                            db.AddInParam("BackQty", 0);
                                            db.AddInParam("GoodsCostPrice", -1);
                                            db.AddInParam("GoodsCostTotal", 0);
                                            db.AddInParam("SaleTotal", o1.Total);
                                            db.AddInParam("Tax", _tax);
                                            db.AddInParam("KTypeID", ktypeid);
                                            db.AddInParam("Stypeid", stypeid);
                                            db.AddInParam("ShareFee", 0);
                                            db.AddInParam("OutFactoryDate", DateTime.Now);


                                            db.AddInParam("ItemID", 0);
                                            db.AddInParam("IsCombined", 0);
                                            db.AddInParam("CargoID", CargoID);

                                            db.AddInParam("UnitID", Units);
                                            db.AddInParam("MUnitID", Units);
                                            bool rs1 = db.ExecSQL(@"insert into SaleBill(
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
                                            if (!rs1)
                                            {
                                                i++;
                                            }
                                            else
                                            {
                                                bi_total = bi_total + taxtotal;
                                                // Records each inserted line as imported under the
                                                // bill code, goods ID, product ID and AppKey, within
                                                // the transaction. A false result counts as a
                                                // failure.
                                                bool p = new RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID, o1.Goods.GoodsID.ToString(), o1.Goods.ProductID.ToString(), si.AppKey);
                                                if (p)
                                                {
                                                    if (i <= 0)
                                                    {
                                                        x++;
                                                    }
                                                }
                                                else
                                                {
                                                    i++;
                                                }
                                            }

                                        }
                                    }
                                    // Status 2 is set for any counted failure, including failed
                                    // inserts and failed success records.
                                    if (i > 0)
                                    {
                                        havetranerr = true;
                                        _status = "2";
                                    }


                                }


                            }
                            if (havetranerr)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            // The order ID goes into s whether the order committed or rolled back.
                            // The status in the XML is what tells them apart.
                            s = s + o.OrderID + ",";
                        }
                        else
                        {
                            s = s + o.OrderID + ",";
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        ILog logger = LogHelper.GetLogger();
                        logger.Content.AppendNewLine(ex.Message);
                        logger.WriteLog();
                        // Any exception gives status 5, with a rollback if the transaction had
                        // been opened.
                        _status = "5";
                        if (tranbegun) db.RollbackTransaction();
                    }
                    // One element per non-gift order, appended after its outcome is known.
                    Orderxml.AppendFormat(xl1, o.OrderID, _status);
                }
            }
            // Returns every element wrapped in the Orders root.
            return string.Format(xl, Orderxml.ToString());
        }

        /// <summary>
        /// Runs one batch of two SELECT statements and returns the DataSet holding both result
        /// tables, or null when GetDataSet returns null. The first table lists products to sync and
        /// the second holds up to 20 finished sale lines.
        /// </summary>
        public override DataSet GetOperFinishDataByPM(IDataBase db, ShopInfo si)
        {
            // Null db means a fresh soft-database object, as in the imports.
            if (db == null) db = DatabaseContext.GetSoftDB();  //创建数据库对象
            //同步商品编码
            StringBuilder strSql = new StringBuilder();
            // First query: products not marked deleted whose parent is a direct child of the root
            // "00000", and that are either missing from EcShopSyncUpLoad_PM_Products or differ
            // from it in name or code. Rows come back in typeid order, so a renamed product
            // reappears until its stored name is updated.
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


            // The second query returns at most 20 lines of checked bills (ifcheck 't') of type 11,
            // oldest bill number first. A line qualifies only when at least one Costom column is
            // filled and it has no row in EcShopSyncUpLoad_PM_FinishData. Its ptypeid, productno
            // and productname come from the ptype whose typeid equals the first 10 characters of
            // the line's ptypeid, while the c_ columns describe the line's own product.
            DataSet ds = db.GetDataSet(strSql.ToString());
            if (ds == null)
            {
                return null;
            }
            else
            {
                return ds;
            }
        }
    }
}
