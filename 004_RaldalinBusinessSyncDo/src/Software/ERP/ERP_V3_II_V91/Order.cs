/*
 * Writes web-shop data into ERP tables through one IDataBase handle. Member top-ups become receipt
 * bills, return orders become sale-return bills, and orders become either order bills or sale-out
 * bills, chosen by a shop setting. Each entry point loops over its input and first checks whether
 * a bill with the derived bill code already exists. If it does not, it opens one transaction per
 * record that inserts a header row, reads back the generated billNumberId, inserts the detail
 * rows, and then commits or rolls back as a unit. Customer, employee, warehouse, account, unit and
 * cargo ids come from ECSyncFactory config lookups and the private helpers at the end, with
 * ShopInfo values as fallbacks. Every statement gets its parameters through AddInParam immediately
 * before it runs, so the call order within each step matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V91
{
    /// <summary>
    /// Order-import implementation for this ERP schema that overrides the BaseOrder entry points.
    /// It declares no fields, so all working state lives in method locals and in the IDataBase
    /// handle that each method receives or fetches. Several inherited members are used by the
    /// imports, among them InterruptOrders, SubOrderCommentLength, GetOrderitemsComment and
    /// InsertOrderZengSongDan_ERP.
    /// </summary>
    public class Order : Raldalin.Business.SyncDo.Software.ERP.Base.BaseOrder
    {
        /// <summary>
        /// 导入网店会员充值
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li,ShopInfo si)
        {
            // A null handle is replaced by the one from DatabaseContext.GetSoftDB. From then on
            // every existence check, lookup, insert and transaction in this call runs on that
            // single handle.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            int imp = 0;
            //成功导入的会员充值单ID
            string rechargeranks = "";
            // The same type value is bound in the duplicate check, the header insert and the id
            // read-back. All three queries must agree, or a committed bill would not be found on
            // the next run.
            string vchtype = "4";//ERP默认充值单类型为4
            foreach (WebUserChargeLog log in li)
            {
                // Each log gets its own try block. An exception rolls back only the current log's
                // work, is written to the error log, and the loop continues with the next log
                // without listing that UID.
                try
                {
                    int hasErr = 0;//出错计数

                    #region 判断单据是否存在
                    // The bill code joins a fixed prefix, UserID, a dash, SerialNumber, an
                    // underscore and UID. For example, UserID 12, SerialNumber A7 and UID 300 give
                    // the prefix followed by 12-A7_300. The same expression is rebuilt for the
                    // insert and the read-back, so all three copies must stay identical.
                    db.AddInParam("billcode", "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                    db.AddInParam("BillType", vchtype);
                    // Looks for an existing receipt bill with this code and type. Any returned row
                    // means the top-up was imported earlier, and the else branch further down only
                    // lists its UID.
                    DataTable dtB = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    #endregion

                    if (dtB == null || dtB.Rows.Count == 0)
                    {
                        // Set by any failing step and never cleared afterwards. Once it is true,
                        // the transaction for this log ends in a rollback even if later statements
                        // succeed.
                        bool rollback = false;
                        // The transaction begins before the customer lookup, so the lookup, the
                        // header insert, the read-back and the detail insert all happen after
                        // BeginTransaction on the same db handle. Each path through the branch
                        // below ends in exactly one commit or rollback.
                        db.BeginTransaction();
                        #region 获取单据信息
                        string CustomerGuid = "";
                        bool hasCus = false;
                        // A top-up is imported only for a known customer. An empty UserCode, or a
                        // code that GetBtypeInfoByUserCode cannot resolve, leaves hasCus false.
                        // Unlike the order imports, there is no fallback to the shop's default
                        // customer here.
                        if (ValidationHelper.IsNullOrEmpty(log.UserCode.ToString()))
                        {
                            hasCus = false;
                        }
                        else
                        {
                            // The config lookup receives db and runs inside the open transaction.
                            // A null result is the only signal that the user code is unknown.
                            BtypeInfo bi =
                               ECSyncFactory.GetConfig().
                               GetBtypeInfoByUserCode(db, log.UserCode.ToString());
                            if (bi == null)
                            {
                                hasCus = false;
                            }
                            else
                            {
                                hasCus = true;
                                // The resolved BtypeID is bound once as BtypeId and is used by the
                                // insert for both the btypeid column and, through the @Btypeid
                                // placeholder, the DealBTypeID column.
                                CustomerGuid = bi.BtypeID;
                            }
                        }
                        #endregion

                        #region 插入单据
                        if (hasCus)
                        {
                            // Period comes from config, and department and branch come straight
                            // from the shop settings. The employee and warehouse bound below are
                            // also the shop values, with no per-log lookup.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string _dtypeid = si.DtypeID;
                            string _stypeid = si.StypeID;


                            db.AddInParam("BillCode", "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                            // Only the date part of Createtime is stored, formatted as yyyy-MM-dd,
                            // so the time of day of the top-up is not kept on the bill.
                            db.AddInParam("BillDate", log.Createtime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", vchtype);
                            // Description is cut to its first 150 characters for both Explain and
                            // Comment. A 200-character text keeps characters 0 to 149, and a
                            // shorter one is stored unchanged. A null Description throws on the
                            // Length call, and the catch block then rolls the log back.
                            db.AddInParam("Explain", log.Description.Length > 150 ? log.Description.Substring(0, 150):log.Description);


                            db.AddInParam("Comment", log.Description.Length > 150 ? log.Description.Substring(0, 150) : log.Description);
                            db.AddInParam("BtypeId", CustomerGuid);
                            db.AddInParam("EtypeId", si.EtypeID);
                            db.AddInParam("Ktypeid", si.KtypeID);
                            db.AddInParam("STypeID", _stypeid);
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", _dtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", "");
                            db.AddInParam("PackWay", "");
                            // The header tax rate is the shop's importordertax, with null or empty
                            // replaced by "0". The top-up itself carries no rate.
                            db.AddInParam("Tax", (string.IsNullOrEmpty(si.importordertax)?"0":si.importordertax));
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", "");
                            // BMoney is stored as totalmoney here and as NTotalMoney below, while
                            // received money and quantity are zero. The same BMoney later becomes
                            // both totals of the gatheringBill row, so header and line amounts
                            // match.
                            db.AddInParam("totalmoney", log.BMoney);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("totalqty", 0);
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);
                            // checkTime records the moment of import, not the top-up's Createtime,
                            // so two imports of similar logs differ only in this field and their
                            // codes.
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", "");
                            db.AddInParam("OtherInOutType", "-1");
                            db.AddInParam("CID", 1);
                            db.AddInParam("rate", 1);
                            db.AddInParam("NTotalMoney", log.BMoney);
                            // alertday is written as the literal 9999 and atypeid as an empty
                            // string directly in the statement, while DealBTypeID reuses the
                            // customer parameter. The column list and the VALUES list must stay in
                            // the same order when either is edited.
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@rate,@NTotalMoney,@Btypeid
                                                        )";

                            // ExecSQL reports failure through its boolean result rather than by
                            // throwing. A false result marks the log for rollback and skips the
                            // read-back and the detail insert.
                            if (!db.ExecSQL(sql))
                            {
                                rollback = true;
                            }
                            else
                            {

                                #region 获取订单ID
                                string orderid = "";
                                // The generated billNumberId is fetched by code and type, and the
                                // highest id wins when several rows match. The detail row below is
                                // keyed by this id.
                                db.AddInParam("billcode", "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                                db.AddInParam("BillType", vchtype);
                                DataTable dtBill = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                if (dtBill == null || dtBill.Rows.Count == 0)
                                {
                                    // Without a header id the log is marked for rollback. The
                                    // account and detail steps still run, but they cannot change
                                    // the final rollback decision.
                                    rollback = true;
                                }
                                else
                                {
                                    // The id is kept as text and bound as BillNumberId for the
                                    // gatheringBill row.
                                    orderid = dtBill.Rows[0]["billNumberId"].ToString();
                                }
                                #endregion

                                #region 插入子订单
                                string atypeid = "";
                                // The config's default account table supplies the nid stored as
                                // AtypeId on the receipt line. If there is no row, an error is
                                // counted, nothing is inserted, and the log is rolled back.
                                DataTable dtAtype = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                if (dtAtype == null || dtAtype.Rows.Count == 0)
                                {
                                    hasErr++;
                                }
                                else
                                {
                                    // Only the first row of the account table is used, whatever
                                    // its size.
                                    atypeid = dtAtype.Rows[0]["nid"].ToString();
                                    db.AddInParam("BillNumberId", orderid);
                                    // The receipt line repeats the 150-character cut of
                                    // Description and uses BMoney for both total and ntotal. The
                                    // line amount therefore always equals the header amount for a
                                    // top-up.
                                    db.AddInParam("Comment", log.Description.Length > 150 ? log.Description.Substring(0, 150) : log.Description);
                                    db.AddInParam("AtypeId", atypeid);
                                    db.AddInParam("total", log.BMoney);
                                    db.AddInParam("TeamNo", "");
                                    db.AddInParam("TeamNO1", "");
                                    db.AddInParam("Stypeid", _stypeid);
                                    db.AddInParam("ntotal", log.BMoney);
                                    db.AddInParam("vipcardid", -1);
                                    // A false result counts an error. A success increases imp only
                                    // when no earlier error was recorded for this log.
                                    if (!db.ExecSQL(@"insert into gatheringBill(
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
                                                                )"))
                                    {
                                        hasErr++;
                                    }
                                    else
                                    {
                                        if (hasErr <= 0)
                                        {
                                            imp++;
                                        }
                                    }
                                }
                                // Any counted error turns into a rollback here, for example a
                                // missing default account or a failed gatheringBill insert.
                                if (hasErr > 0)
                                {
                                    rollback = true;
                                }
                                #endregion
                            }
                        // This final decision covers the header and the detail row together, so a
                        // receipt bill is committed only with its line.
                        if (rollback)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            // The UID is listed only after a commit.
                            rechargeranks += log.UID.ToString() + ",";
                        }
                        }
                        else
                        {
                            db.RollbackTransaction();
                            // A top-up with no matching customer is not inserted, and its UID is
                            // not returned.
                        }
                        
                        #endregion
                    }
                    else
                    {
                        // An existing bill counts as imported, so its UID is listed without
                        // opening a transaction. If a log appears twice in one call, the first
                        // copy is inserted and committed, and the second copy is found by the
                        // existence check and listed from here.
                        rechargeranks += log.UID.ToString() + ",";
                    }
                }
                catch (Exception e)
                {
                    // Any exception lands here, such as a null UserCode or Description or a
                    // database error. The current transaction is rolled back, and only the
                    // exception message is written to the error log.
                    db.RollbackTransaction();
                    // A logger is fetched for each failure; its content receives the message as a
                    // new line before WriteLog is called with the Error type.
                    Raldalin.Infrastructure.Utilities.ILog logger = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                    logger.Content.AppendNewLine(e.Message);
                    logger.WriteLog(LogType.Error);
                }


            }



            // Every entry was added with a trailing comma, and LostStr is applied with that same
            // separator to the whole list before it is returned.
            rechargeranks = StringHelper.LostStr(rechargeranks, ",");
            return rechargeranks;
        }



        /// <summary>
        /// 导入退货单
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="pq">订单集合</param>
        /// <param name="si">店铺信息</param>
        /// <returns></returns>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            int imp = 0;
            //成功导入的退货单ID
            string orderids = "";
            string vchtype = "45";//ERP销售退货单类型为45
            foreach (OrderInfo order in pq)
            {
                // Each return gets its own try block, so a failure in one return leaves the others
                // unaffected and only drops that RID from the result.
                try
                {
                    int hasErr = 0;//出错计数

                    #region 判断单据是否存在
                    // Return bill codes are a fixed prefix followed by OrderID, an underscore and
                    // RID. OrderID 5001 with RID 9 gives the prefix followed by 5001_9, so several
                    // returns on one order get separate bills.
                    db.AddInParam("billcode", "366ecTH_" + order.OrderID + "_" + order.RID);
                    db.AddInParam("BillType", vchtype);
                    DataTable dtB = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    #endregion

                    // Only a return without an existing bill of this code and type goes through
                    // the insert path; otherwise the else branch lists its RID directly.
                    if (dtB == null || dtB.Rows.Count == 0)
                    {
                        bool rollback = false;
                        // Opened before any lookup, so every config lookup and insert below
                        // follows BeginTransaction on the same handle and ends in one commit or
                        // rollback.
                        db.BeginTransaction();

                        #region 获取单据信息

                        // Header context starts from the shop defaults. The warehouse lookup below
                        // may replace the branch id, so every use of _stypeid must come after that
                        // step.
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string _dtypeid = si.DtypeID;
                        string _stypeid = si.StypeID;

                        #region 判断客户，客户名称为会员名
                        string CustomerGuid = "";
                        // An empty MemberCode or an unknown code both fall back to the shop's
                        // BtypeID, so this step always yields a customer id. A missing member
                        // therefore does not block a return.
                        if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                        {
                            CustomerGuid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo bi =
                               ECSyncFactory.GetConfig().
                               GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                            if (bi == null)
                            {
                                CustomerGuid = si.BtypeID;
                            }
                            else
                            {
                                CustomerGuid = bi.BtypeID;
                            }
                        }
                        #endregion

                        #region 判断经手人，如果对应不到店员，就使用默认配置的那个店员
                        string _etypeid = "";
                        // Uses the mapped EtypeID when Employee matches a known code, and
                        // otherwise the shop's default employee. The raw Employee text may still
                        // appear in the comment below.
                        if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                        {
                            _etypeid = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo ei =
                                ECSyncFactory.GetConfig().
                                GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                            if (ei == null)
                            {
                                _etypeid = si.EtypeID;
                            }
                            else
                            {
                                _etypeid = ei.EtypeID;
                            }
                        }
                        #endregion

                        #region 判断仓库
                        string kt_id = "";
                        // A known KUserCode supplies both the warehouse and that warehouse's own
                        // StypeID, overriding the shop branch. An empty or unknown code keeps both
                        // shop defaults. For example, a code mapped to a warehouse with StypeID
                        // 0002 makes the account lookup and every line row use 0002 instead of
                        // si.StypeID.
                        if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                        {
                            kt_id = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo ki =
                                ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                            if (ki == null)
                            {
                                kt_id = si.KtypeID;
                            }
                            else
                            {
                                kt_id = ki.KtypeID;
                                _stypeid = ki.StypeID;
                            }
                        }
                        #endregion
                        // Both lookups run after warehouse resolution, so they use the possibly
                        // overridden branch and warehouse. GetAtypeid yields an empty string when
                        // nothing matches, and GetCurrentCargoID yields "1".
                        string atypeid = GetAtypeid(db, _stypeid, vchtype);
                        string CID = this.GetCurrentCargoID(db, kt_id);

                        // The code bound here must match the existence check above and the
                        // read-back below character for character.
                        db.AddInParam("BillCode", "366ecTH_" + order.OrderID + "_" + order.RID);
                        db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                        db.AddInParam("BillType", vchtype);
                        // BuyerMemo goes into Explain, cut to 150 characters. A null memo throws
                        // on the Length call, and the return is then rolled back by the catch
                        // block.
                        string BillExplain = order.BuyerMemo;
                        if (BillExplain.Length > 150) BillExplain=BillExplain.Substring(0, 150);
                        db.AddInParam("Explain", BillExplain);

                        #region 备注用于区分ERP软件和Pos软件的单据
                        // The comment always starts with a fixed prefix. Each shop flag equal to
                        // "1" then appends one labelled segment followed by a space, in the fixed
                        // order below. With only orderno and yundanhao set to "1", the comment is
                        // the prefix, the order number segment and the waybill segment.
                        string comment = "366ec:";

                        #region 判断备注设置
                        // Flags are compared with the exact string "1", so null, empty or any
                        // other value leaves a segment out.
                        if (si.payname == "1")
                        {
                            comment = comment + "付款方式：" + order.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            comment = comment + "订单号：" + order.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment = comment + "收货人：" + order.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment = comment + "手机：" + order.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment = comment + "电话：" + order.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment = comment + "收货地址：" + order.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            // The delivery segment concatenates DlyName and DeliveryTime with no
                            // separator between them.
                            comment = comment + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment = comment + "物流配送费：" + order.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment = comment + "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment = comment + "经手人：" + order.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment = comment + "运单号：" + order.TravelNo + " ";
                        }
                        #endregion
                        //默认
                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            // Fallback text built from receiver, phones, delivery name and freight
                            // fee. It is used only when ValidationHelper.IsNullOrEmpty reports the
                            // assembled comment as empty.
                            comment = "网店销售订货单:给【" + order.AddName + "】,【电话："
                                + order.AddMobile + " " + order.AddTel + "】,配送方式："
                                + order.DlyName + ",物流配送费：" + order.DlyFee;
                        }
                        // The assembled comment goes through the inherited SubOrderCommentLength
                        // with 250 as the limit before it is bound to the header, and the result
                        // is reused for each line.
                        comment = this.SubOrderCommentLength(comment, 250);//备注最大长度设置
                        #endregion

                        // The parameters below feed the header insert; their names must match the
                        // placeholders in the statement that follows.
                        db.AddInParam("Comment", comment);
                        db.AddInParam("BtypeId", CustomerGuid);
                        db.AddInParam("EtypeId", _etypeid);
                        db.AddInParam("Ktypeid", kt_id);
                        db.AddInParam("STypeID",_stypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", _dtypeid);
                        db.AddInParam("draft", true);
                        // The TEL column receives the delivery name and waybillcode receives
                        // TravelNo. The order-bill and sale-out imports below use the same
                        // mapping.
                        db.AddInParam("TEL", order.DlyName);
                        db.AddInParam("PackWay", "");
                        // Header tax again comes from the shop setting, with null or empty read as
                        // "0". The line tax is resolved separately for each item.
                        db.AddInParam("Tax", (string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax));
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", order.TravelNo);
                        db.AddInParam("totalinmoney", 0);
                        // totalmoney starts as FinalFee and totalqty as ItemsQty. totalmoney is
                        // overwritten by the summed line totals once every item has been written
                        // without error.
                        db.AddInParam("totalmoney", order.FinalFee);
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

                        // DealBTypeID repeats the resolved customer, and ATypeID1 carries the
                        // account from GetAtypeid, which may be empty.
                        db.AddInParam("DealBTypeID", CustomerGuid);
                        db.AddInParam("Ntotalmoney", order.FinalFee);
                        db.AddInParam("ATypeID1", atypeid);
                        db.AddInParam("Rate", "1");
                        // In this statement alertday is the literal 3 and atypeid an empty string,
                        // while ATypeID1, Rate and packway are bound from parameters. Column and
                        // value order must stay aligned when columns are added.
                        string sql = @"
INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate],
                           [Billcode], [billtype], [totalmoney],
                           [totalinmoney], [totalqty], [period], [Checke],
                           [RedWord], [comment], [explain], [Tax], [OrderId],
                           [waybillcode], [TEL], [DtypeId], STypeID, ifcheck,
                           ptypeid, ktypeid2, vipCZMoney, ktypeid3, checkTime,
                           IfAudit, Assessor, Audit_explain, OtherInOutType,
                           alertday, atypeid, draft, CID, DealBTypeID,
                           Ntotalmoney, ATypeID1 ,Rate,packway)
VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype,
          @totalmoney, @totalinmoney, @totalqty, @period, @Checke, @RedWord,
          @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId,
          @STypeID, @ifcheck, @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3,
          @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType, 3,
          '', @draft, @CID, @DealBTypeID, @Ntotalmoney, @ATypeID1,@Rate,@PackWay )
";
                        #endregion

                        // A false result marks the return for rollback and skips the read-back and
                        // all item work.
                        if (!db.ExecSQL(sql))
                        {
                            rollback = true;
                        }
                        else
                        {

                            #region 获取订单ID
                            string orderid = "";
                            db.AddInParam("billcode", "366ecTH_" + order.OrderID + "_" + order.RID);
                            db.AddInParam("BillType", vchtype);
                            // The id is read back by code and type, and the highest billNumberId
                            // wins. An empty result marks the return for rollback.
                            DataTable dtBill = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            if (dtBill == null || dtBill.Rows.Count == 0)
                            {
                                rollback = true;
                            }
                            else
                            {
                                orderid = dtBill.Rows[0]["billNumberId"].ToString();
                            }
                            #endregion

                            #region 插入子订单

                            #region 校验 订单项不能为空
                            // A return with a null or empty item list is rolled back, so a
                            // sale-return header is never committed without detail rows.
                            if (order.OrderItems == null || order.OrderItems.Count == 0)
                            {
                                rollback = true;
                            }
                            else
                            {
                            #endregion
                                #region 订单总金额（商品金额+物流费）
                                // Accumulates the NSaleTotal of each written line, which includes
                                // tax when a rate applies. Only line totals are added; no freight
                                // is included.
                                decimal alltotal = new decimal(0);//存放商品总金额
                                #endregion

                                // Items are processed in list order. A failed item does not stop
                                // the loop, so every remaining item is still attempted and logged
                                // before the rollback.
                                foreach (OrderItemInfo orderitem in order.OrderItems)
                                {
                                    string ptypeid = "";

                                    // Each item is matched to an ERP product by Goods.ProductNo
                                    // through GetProduct().GetProductInfo. A null result counts as
                                    // an error for the whole return.
                                    ProductInfo ptype;
                                    #region 根据货号查询商品
                                    //根据货号查询商品信息
                                    ptype = ECSyncFactory.GetProduct().GetProductInfo(db, orderitem.Goods.ProductNo);
                                    #endregion

                                    #region 判断商品是否正确对应
                                    //没有正确对应的记录错误信息
                                    if (ptype == null)
                                    {
                                        hasErr++;
                                        // An unmatched product is recorded at once through
                                        // InsertIntoNotSucOrders, with the goods and product ids,
                                        // the shop AppKey and the return's CreateTime as
                                        // yyyy-MM-dd. The item is then skipped, and the counted
                                        // error makes the whole return roll back after the loop.
                                        new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, orderitem.Goods.GoodsID.ToString(), orderitem.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + orderitem.Goods.ProductNo + "的商品在管家婆软件里不存在,退货单插入失败", order.CreateTime.ToString("yyyy-MM-dd"));
                                        //错误的商品，可以直接跳过此次循环
                                        continue;//------------跳过本次循环
                                    }
                                    #endregion
                                    // From here on the product is identified only by the text form
                                    // of ProductID, which keys both unit lookups and the line row.
                                    ptypeid = ptype.ProductID.ToString();

                                    // Two unit lookups are made for each item. The default unit
                                    // id, or "0", goes into UnitID, and the sale-unit row, if
                                    // there is one, supplies MUnitID and its rate.
                                    string ptypeLastUnitID = this.GetCurrentPtypeUnitID(db, ptypeid);
                                    DataTable dt = this.GetCurrentPtypeMUnitID(db, ptypeid);
                                    string MUnitID = "0";
                                    string MQty = "1";
                                    string MUnitRate = "1";
                                    if (dt == null || dt.Rows.Count == 0)
                                    {
                                        // Without a sale-unit row the line is expressed in the
                                        // default unit at rate 1, so MQty is the raw quantity and
                                        // the per-unit prices below equal the item price.
                                        MUnitID = ptypeLastUnitID;
                                        MQty = orderitem.Qty.ToString();
                                        MUnitRate = "1";
                                    }
                                    else
                                    {
                                        MUnitID = dt.Rows[0]["unitsid"].ToString();
                                        // MQty converts the quantity to the sale unit and keeps
                                        // two decimals. Qty 12 at rate 6 gives "2.00", and Qty 10
                                        // at rate 3 gives "3.33". A rate of 0 throws
                                        // DivideByZeroException, and the outer catch then rolls
                                        // the whole return back and logs it.
                                        MQty = (orderitem.Qty / decimal.Parse(dt.Rows[0]["rate"].ToString())).ToString("0.00");
                                        MUnitRate = dt.Rows[0]["rate"].ToString();
                                    }

                                    #region 插入订单子项
                                    db.AddInParam("MUnitID", MUnitID);
                                    db.AddInParam("MQty", MQty);
                                    db.AddInParam("MUnitRate", MUnitRate);

                                    db.AddInParam("billNumberID", orderid);
                                    db.AddInParam("ptypeid", ptypeid);
                                    db.AddInParam("qty", orderitem.Qty);
                                    db.AddInParam("costprice", 0);
                                    db.AddInParam("goodsno", 0);

                                    // The discount rate is fixed at 1, so the discount price
                                    // columns below always carry the undiscounted item price.
                                    db.AddInParam("discount", 1);//折扣率


                                    #region 税率判断
                                    decimal SalePrice = new decimal(0);
                                    decimal NSaleTotal = new decimal(0);
                                    string itax = orderitem.Tax;
                                    //如果订单没有税率就用默认的
                                    if (ValidationHelper.IsNullOrEmpty(itax) || itax == "0" || itax == "0.00")
                                    {
                                        // The item's own Tax is used unless it is empty, "0" or
                                        // "0.00". In those cases the shop's importordertax is
                                        // used, and an empty or "0" shop value yields "0". Other
                                        // zero spellings such as "0.0" pass through the taxed
                                        // branch and produce zero tax by arithmetic.
                                        if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                        {
                                            itax = "0";
                                        }
                                        else
                                        {
                                            itax = si.importordertax;
                                        }

                                    }
                                    //如果税率为0，价格无税单价=商品价格
                                    if (ValidationHelper.IsNullOrEmpty(itax) || itax == "0" || itax == "0.00")
                                    {
                                        // Untaxed case: the tax-inclusive price and total equal
                                        // the plain Price and Total, and both tax amount
                                        // parameters are 0.
                                        SalePrice = orderitem.Price;
                                        NSaleTotal = orderitem.Total;
                                        db.AddInParam("TaxMoney", 0);//税额
                                        db.AddInParam("NTaxMoney", 0);//原币税额
                                    }
                                    else
                                    {
                                        // Taxed case: price and total are raised by the rate in
                                        // percent. Price 100, Total 200 and itax "13" give
                                        // SalePrice 113, NSaleTotal 226 and TaxMoney 26. A
                                        // non-numeric rate makes decimal.Parse throw, which rolls
                                        // back the whole return.
                                        SalePrice = orderitem.Price + orderitem.Price * decimal.Parse(itax) / 100;
                                        NSaleTotal = orderitem.Total + orderitem.Total * decimal.Parse(itax) / 100;
                                        db.AddInParam("TaxMoney", orderitem.Total * decimal.Parse(itax) / 100);//税额
                                        db.AddInParam("NTaxMoney", orderitem.Total * decimal.Parse(itax) / 100);//原币税额
                                    }
                                    #endregion

                                    #region 备注最大长度设置
                                    // The header comment is passed through the same 250 limit
                                    // again and stored unchanged on every return line.
                                    comment = this.SubOrderCommentLength(comment, 250);
                                    #endregion

                                    // The plain Price and Total fill the base, discount and
                                    // N-prefixed price columns, including the SalePrice parameter.
                                    // The tax-inclusive values computed above go only to the
                                    // NTaxPrice, NTaxTotal, MTaxPrice, TaxPrice and TaxTotal
                                    // columns.
                                    db.AddInParam("total", orderitem.Total);
                                    db.AddInParam("DiscountPrice", orderitem.Price);
                                    db.AddInParam("SalePrice", orderitem.Price);
                                    db.AddInParam("NSalePrice", orderitem.Price);
                                    db.AddInParam("NSaleTotal", orderitem.Total);
                                    db.AddInParam("NDiscountPrice", orderitem.Price);
                                    db.AddInParam("NTotal", orderitem.Total);
                                    db.AddInParam("NTaxPrice", SalePrice);
                                    db.AddInParam("NTaxTotal", NSaleTotal);

                                    db.AddInParam("MSalePrice", orderitem.Price);
                                    db.AddInParam("MDiscountPrice", orderitem.Price);
                                    db.AddInParam("MTaxPrice", SalePrice);
                                    decimal CurMSalePrice = new decimal(0);
                                    decimal CurMTaxPrice = new decimal(0);
                                    try
                                    {
                                        // Prices per sale unit are the base price times the unit
                                        // rate: rate 6 and Price 10 give CurMSalePrice 60, and
                                        // with SalePrice 11.3 they give CurMTaxPrice 67.8. An
                                        // unparsable rate resets both to 0 instead of failing the
                                        // line.
                                        CurMSalePrice = decimal.Parse(MUnitRate) * orderitem.Price;
                                        CurMTaxPrice = decimal.Parse(MUnitRate) * SalePrice;
                                    }
                                    catch
                                    {
                                        CurMSalePrice = new decimal(0);
                                        CurMTaxPrice = new decimal(0);
                                    }
                                    db.AddInParam("CurMSalePrice", CurMSalePrice);
                                    db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                    db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                    db.AddInParam("TaxPrice", SalePrice);
                                    db.AddInParam("TaxTotal", NSaleTotal);

                                    // The line comment is the header comment from above, not an
                                    // item memo.
                                    db.AddInParam("Comment", comment);
                                    db.AddInParam("IsUnit2", 0);
                                    db.AddInParam("InputCostPrice", 0);
                                    db.AddInParam("GoodsOrder", -1);
                                    db.AddInParam("GoodsCostPrice", -1);
                                    db.AddInParam("GoodsCostTotal", 0);
                                    db.AddInParam("SaleTotal", orderitem.Total);
                                    // The resolved rate string is stored as-is on the line, so a
                                    // fallback to the shop rate shows up in the Tax column.
                                    db.AddInParam("Tax",itax);
                                    db.AddInParam("KTypeID", kt_id);
                                    db.AddInParam("Stypeid",_stypeid);
                                    // OutFactoryDate is the time of import. CargoID comes from the
                                    // warehouse's cargo lookup and UnitID from the default-unit
                                    // lookup.
                                    db.AddInParam("OutFactoryDate", DateTime.Now);
                                    db.AddInParam("ItemID", 0);
                                    db.AddInParam("IsCombined", 0);
                                    db.AddInParam("CargoID", CID);
                                    db.AddInParam("UnitID", ptypeLastUnitID);

                                    // A false result counts an error and skips the running total
                                    // and the success record, so the return is rolled back after
                                    // the loop.
                                    if (!db.ExecSQL(@"insert into saleBackBill(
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
                                                                )"))
                                    {
                                        hasErr++;
                                        continue;
                                    }
                                    #region 插入成功
                                    else
                                    {
                                        // Only lines that were written add to the running total,
                                        // and they are added before the success record is
                                        // attempted.
                                        alltotal += NSaleTotal;
                                        #region 插入子订单信息
                                        // A success record is written on the same db handle, keyed
                                        // by the return's bill code, goods id, product id, shop
                                        // AppKey and RID. If it fails, the error count rises. If
                                        // an earlier item already failed, the return is marked for
                                        // rollback right here.
                                        if(new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "366ecTH_" + order.OrderID + "_" + order.RID, orderitem.Goods.GoodsID.ToString(), orderitem.Goods.ProductID.ToString(), si.AppKey,order.RID))
                                        {
                                            if (hasErr <= 0)
                                            {
                                                imp++;
                                            }
                                            else
                                            {
                                                rollback = true;
                                            }
                                        }
                                        else
                                        {
                                            hasErr++;
                                        }
                                        #endregion
                                    }
                                    #endregion
                                    #endregion
                                }

                                #region 有错误的订单回滚
                                //如果循环到有问题的，回滚 继续下一个循环
                                if (hasErr > 0)
                                {
                                    // Any counted error rolls back the whole return, discarding
                                    // every line already written in this transaction.
                                    rollback = true;
                                }
                                #endregion
                                #region 插入子订单没有错误
                                else
                                {
                                    #region 改变订单总金额
                                    // With no errors the header totalmoney is replaced by
                                    // alltotal. Two lines with tax-inclusive totals 226 and 56.5
                                    // set it to 282.5, whatever FinalFee was.
                                    db.AddInParam("_alltotal", alltotal); //订单总金额
                                    db.AddInParam("billNumberId", orderid);
                                    db.ExecSQL("update BillIndex set totalmoney=@_alltotal where billNumberId=@billNumberId");
                                    #endregion
                                }
                                #endregion
                            #region 校验 订单项不能为空 的 节
                            }
                            #endregion
                            #endregion
                        }

                        // One decision covers the header, every line and every success record
                        // written for this return.
                        if (rollback)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            // The RID is listed only after a commit, so a rolled-back return can
                            // be fetched again.
                            orderids += order.RID + ",";
                        }
                    }
                    else
                    {
                        // An existing return bill is reported as done without being rewritten or
                        // compared with the incoming data.
                        orderids += order.RID + ",";
                    }
                }
                catch (Exception e)
                {
                    // Parse failures, null memos and database exceptions all land here. The
                    // current return's transaction is rolled back, the message is logged, and its
                    // RID is left out of the result.
                    db.RollbackTransaction();
                    Raldalin.Infrastructure.Utilities.ILog logger = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                    logger.Content.AppendNewLine(e.Message);
                    logger.WriteLog(LogType.Error);
                }


            }
            orderids = StringHelper.LostStr(orderids, ",");
            return orderids;
        }

        /// <summary>
        /// 插入订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            
            // Only the exact string "1" selects order bills. Null, empty or any other value goes
            // to the sale-out path.
            if (si.softordertype == "1")//销售订货单
            {
                #region 插入销售订货单
                //成功导入的订单ID
                string orderids = "";
                int imp = 0;//订单处理计数器
                // The header template wraps all per-order fragments, and the item template is
                // filled with OrderID and s_status. Order 5001 with status 2 yields an Order
                // element with OrderId 5001 and Status 2.
                string header = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string item = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                //返回xml拼接
                StringBuilder s = new StringBuilder();

                // The bill type comes from config for this shop. It is bound in the existence
                // check, the header insert and the id read-back.
                string vchtype = ECSyncFactory.GetConfig().GetVchType(si);

                // The inherited InterruptOrders replaces the input list before the loop, so only
                // the orders it returns are processed and reported.
                pq = InterruptOrders(pq);

                foreach (OrderInfo order in pq)
                {
                    // Orders of type "rede" are handed whole to InsertOrderZengSongDan_ERP, and
                    // the text it returns is appended directly to the report. They bypass this
                    // method's try block, transaction and status line.
                    if (order.OrderType.ToString() == "rede")
                    {
                        s.Append(InsertOrderZengSongDan_ERP(db, order, si, source));//插入赠送订单
                    }
                    else
                    {
                        #region 下载状态暂时设置为成功
                        // Status starts as "1". It changes to "5" for a header insert or read-back
                        // failure or an exception, to "6" for an order with no items, and to "2"
                        // for item errors. An order that already exists keeps "1".
                        string s_status = "1";
                        #endregion

                        // The try block covers the whole import of one order, so an exception
                        // affects only that order's transaction and its reported status.
                        try
                        {
                            int hasErr = 0;//出错计数

                            #region 判断单据是否存在
                            // Order bill codes are the caller's source prefix followed by OrderID,
                            // so source S and OrderID 5001 give S5001. They are checked against
                            // OrderIndex rather than BillIndex.
                            db.AddInParam("billcode", source + order.OrderID);
                            db.AddInParam("BillType", vchtype);
                            DataTable dtB = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                            #endregion

                            if (dtB == null || dtB.Rows.Count == 0)
                            {
                                bool rollback = false;
                                // The transaction begins before the customer, employee and
                                // warehouse lookups, which all follow it on the same handle.
                                db.BeginTransaction();

                                #region 获取单据信息

                                string period = ECSyncFactory.GetConfig().GetPeriod(db);
                                string _dtypeid = si.DtypeID;
                                string _stypeid = si.StypeID;

                                #region 判断客户，客户名称为会员名
                                string CustomerGuid = "";
                                // Customer, employee and warehouse are resolved exactly as in the
                                // return import, each falling back to the shop value when a code
                                // is empty or unknown.
                                if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                                {
                                    CustomerGuid = si.BtypeID;
                                }
                                else
                                {
                                    BtypeInfo bi =
                                       ECSyncFactory.GetConfig().
                                       GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                                    if (bi == null)
                                    {
                                        CustomerGuid = si.BtypeID;
                                    }
                                    else
                                    {
                                        CustomerGuid = bi.BtypeID;
                                    }
                                }
                                #endregion

                                #region 判断经手人，如果对应不到店员，就使用默认配置的那个店员
                                string _etypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                                {
                                    _etypeid = si.EtypeID;
                                }
                                else
                                {
                                    EmployeeInfo ei =
                                        ECSyncFactory.GetConfig().
                                        GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                                    if (ei == null)
                                    {
                                        _etypeid = si.EtypeID;
                                    }
                                    else
                                    {
                                        _etypeid = ei.EtypeID;
                                    }
                                }
                                #endregion

                                #region 判断仓库
                                string kt_id = "";
                                if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                                {
                                    kt_id = si.KtypeID;
                                }
                                else
                                {
                                    KtypeInfo ki =
                                        ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                                    if (ki == null)
                                    {
                                        kt_id = si.KtypeID;
                                    }
                                    else
                                    {
                                        kt_id = ki.KtypeID;
                                        // A mapped warehouse also replaces the branch id, which
                                        // the order lines below then carry in Stypeid.
                                        _stypeid = ki.StypeID;
                                    }
                                }
                                #endregion

                                // The cargo id is looked up from the resolved warehouse and
                                // defaults to "1". No account id is fetched for order bills.
                                string CID = this.GetCurrentCargoID(db, kt_id);

                                db.AddInParam("BillCode", source + order.OrderID);
                                db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("BillType", vchtype);
                                // BuyerMemo is cut to 150 characters for Explain. It is also
                                // searched below, so a null memo throws and the order is reported
                                // with status 5.
                                string BillExplain = order.BuyerMemo;
                                if (BillExplain.Length > 150) BillExplain = BillExplain.Substring(0, 150);
                                db.AddInParam("Explain", BillExplain);

                                #region 备注用于区分ERP软件和Pos软件的单据
                                // The comment is built from the same prefix and flag-controlled
                                // segments as the return import, before the tag check and the
                                // length limit that follow.
                                string comment = "366ec:";

                                #region 判断备注设置
                                if (si.payname == "1")
                                {
                                    comment = comment + "付款方式：" + order.PayName + " ";
                                }
                                if (si.orderno == "1")
                                {
                                    comment = comment + "订单号：" + order.OrderID + " ";
                                }
                                if (si.shouhuoren == "1")
                                {
                                    comment = comment + "收货人：" + order.AddName + " ";
                                }
                                if (si.shouhuorenmobile == "1")
                                {
                                    comment = comment + "手机：" + order.AddMobile + " ";
                                }
                                if (si.shouhuorentel == "1")
                                {
                                    comment = comment + "电话：" + order.AddTel + " ";
                                }
                                if (si.shouhuorenaddress == "1")
                                {
                                    comment = comment + "收货地址：" + order.AddAddr + " ";
                                }
                                if (si.peisong == "1")
                                {
                                    comment = comment + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                                }
                                if (si.wuliufee == "1")
                                {
                                    comment = comment + "物流配送费：" + order.DlyFee + " ";
                                }
                                if (si.whichshop == "1")
                                {
                                    comment = comment + "来源店铺：" + si.ShopName + " ";
                                }
                                if (si.jingshouren == "1")
                                {
                                    comment = comment + "经手人：" + order.Employee + " ";
                                }
                                if (si.yundanhao == "1")
                                {
                                    comment = comment + "运单号：" + order.TravelNo + " ";
                                }
                                #endregion
                                //默认
                                if (ValidationHelper.IsNullOrEmpty(comment))
                                {
                                    comment = "网店销售订货单:给【" + order.AddName + "】,【电话："
                                        + order.AddMobile + " " + order.AddTel + "】,配送方式："
                                        + order.DlyName + ",物流配送费：" + order.DlyFee;
                                }

                                #region 积分换购
                                // When BuyerMemo contains the points-exchange marker text, a
                                // bracketed tag is appended before the length helper runs.
                                if (order.BuyerMemo.Contains("积分换购"))
                                {
                                    comment += "【积分换购】";
                                }
                                #endregion

                                // The limit of 250 is applied after the tag is added, so the tag
                                // is subject to the same limit as the rest of the comment.
                                comment = SubOrderCommentLength(comment, 250);//备注最大长度设置
                                #endregion

                                db.AddInParam("Comment", comment);
                                db.AddInParam("BtypeId", CustomerGuid);
                                db.AddInParam("EtypeId", _etypeid);
                                db.AddInParam("Ktypeid", kt_id);
                                db.AddInParam("STypeID", _stypeid);
                                // Order bills use Checked "0", put the resolved employee into
                                // Checke, and set ReachDate to today's date as yyyy-MM-dd. The
                                // BillIndex imports instead use a fixed Checke value.
                                db.AddInParam("Checked", "0");
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", _dtypeid);
                                db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("TEL", order.DlyName);
                                db.AddInParam("Checke", _etypeid);
                                db.AddInParam("PackWay", "");
                                db.AddInParam("Tax", (string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax));
                                db.AddInParam("BillStatus", 0);
                                db.AddInParam("GoodsNumber", "");
                                db.AddInParam("etypeid2", "");
                                db.AddInParam("WayMode", "");
                                // WayBillCode carries TravelNo, and TEL carries the delivery name,
                                // as in the other imports.
                                db.AddInParam("WayBillCode", order.TravelNo);
                                // TotalMoney starts as FinalFee and TotalQty as ItemsQty.
                                // TotalMoney is recalculated from the lines only when every item
                                // succeeds.
                                db.AddInParam("TotalMoney", order.FinalFee);
                                db.AddInParam("TotalQty", order.ItemsQty);
                                db.AddInParam("CustomerTotal", 0);
                                db.AddInParam("CID", 1);
                                db.AddInParam("DealBTypeID", CustomerGuid);
                                // DealBTypeID repeats the resolved customer, and Ntotalmoney
                                // mirrors the initial TotalMoney.
                                db.AddInParam("Ntotalmoney", order.FinalFee);
                                // Both parameter names and column order must match the
                                // placeholders. reachDate, Checke and BillStatus are bound here,
                                // while totalinmoney and the draft flag from BillIndex are not
                                // part of this table's insert.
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
                                #endregion

                                // A failed header insert reports status 5 and rolls back.
                                if (!db.ExecSQL(sql))
                                {
                                    s_status = "5";
                                    rollback = true;
                                }
                                else
                                {

                                    #region 获取订单ID
                                    string orderid = "";
                                    db.AddInParam("billcode", source + order.OrderID);
                                    db.AddInParam("BillType", vchtype);
                                    // The generated billNumberId is read back from OrderIndex by
                                    // code and type, and the highest id wins. A missing row gives
                                    // status 5 and a rollback.
                                    DataTable dtBill = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    if (dtBill == null || dtBill.Rows.Count == 0)
                                    {
                                        s_status = "5";
                                        rollback = true;
                                    }
                                    else
                                    {
                                        orderid = dtBill.Rows[0]["billNumberId"].ToString();
                                    }
                                    #endregion

                                    #region 插入子订单

                                    #region 校验 订单项不能为空
                                    // An order without items is rolled back and reported with
                                    // status 6.
                                    if (order.OrderItems == null || order.OrderItems.Count == 0)
                                    {
                                        s_status = "6";
                                        rollback = true;
                                    }
                                    else
                                    {
                                    #endregion

                                        #region 订单总金额（商品金额+物流费）
                                        // Holds the sum of the tax-inclusive totals of the written
                                        // lines. It replaces the header total only if no error
                                        // occurs.
                                        decimal alltotal = new decimal(0);//存放商品总金额
                                        #endregion

                                        #region 商品编码列表，存储没有对应到的商品编码
                                        // Collects unmatched ProductNo values into a comma list;
                                        // P1 and then P2 give "P1,P2". The list is logged once
                                        // after the loop.
                                        string nohaveproducts = "";
                                        #endregion

                                        foreach (OrderItemInfo orderitem in order.OrderItems)
                                        {
                                            string ptypeid = "";

                                            ProductInfo ptype;
                                            #region 根据货号查询商品
                                            //根据货号查询商品信息
                                            ptype = ECSyncFactory.GetProduct().GetProductInfo(db, orderitem.Goods.ProductNo);
                                            #endregion

                                            #region 判断商品是否正确对应
                                            //没有正确对应的记下该商品的货号，sku
                                            if (ptype == null)
                                            {
                                                hasErr++;

                                                // The first code is added bare and later codes with
                                                // a leading comma. The Trim check treats a list that
                                                // holds only spaces as empty.
                                                nohaveproducts += nohaveproducts.Trim().Length == 0 ? orderitem.Goods.ProductNo : "," + orderitem.Goods.ProductNo;
                                                //错误的商品，可以直接跳过此次循环
                                                continue;//------------跳过本次循环
                                            }
                                            #endregion
                                            ptypeid = ptype.ProductID.ToString();

                                            string ptypeLastUnitID = this.GetCurrentPtypeUnitID(db, ptypeid);
                                            DataTable dt = this.GetCurrentPtypeMUnitID(db, ptypeid);
                                            string MUnitID = "0";
                                            string MQty = "1";
                                            string MUnitRate = "1";
                                            if (dt == null || dt.Rows.Count == 0)
                                            {
                                                MUnitID = ptypeLastUnitID;
                                                // Without a sale-unit row, MQty keeps the raw
                                                // quantity at rate 1.
                                                MQty = orderitem.Qty.ToString();
                                                MUnitRate = "1";
                                            }
                                            else
                                            {
                                                MUnitID = dt.Rows[0]["unitsid"].ToString();
                                                // qty keeps the raw item quantity, while MQty is
                                                // rounded to two decimals in sale units. Qty 5 at
                                                // rate 2 stores qty 5 and MQty "2.50".
                                                MQty = (orderitem.Qty / decimal.Parse(dt.Rows[0]["rate"].ToString())).ToString("0.00");
                                                MUnitRate = dt.Rows[0]["rate"].ToString();
                                            }

                                            #region 插入订单子项
                                            db.AddInParam("MUnitID", MUnitID);
                                            db.AddInParam("MQty", MQty);
                                            db.AddInParam("MUnitRate", MUnitRate);

                                            db.AddInParam("billNumberID", orderid);
                                            db.AddInParam("ptypeid", ptypeid);
                                            db.AddInParam("qty", orderitem.Qty);
                                            // Order lines store the untaxed Price in price.
                                            // ReachQty and PassQty start at 0.
                                            db.AddInParam("price", orderitem.Price);
                                            db.AddInParam("ReachQty", 0);

                                            //明细备注最长100个字符
                                            string itemMemo = orderitem.ItemMemo == null ? "" : orderitem.ItemMemo;
                                            if (itemMemo.Length > 100) itemMemo = itemMemo.Substring(0, 100);
                                            db.AddInParam("Comment", itemMemo);
                                            db.AddInParam("Checked", 0);
                                            db.AddInParam("TeamNO1", "");
                                            db.AddInParam("PassQty", 0);
                                            db.AddInParam("IsUnit2", 0);
                                            // The discount rate is fixed at 1, as in the other
                                            // line inserts.
                                            db.AddInParam("Discount", 1);//折扣率

                                            #region 税率判断
                                            decimal NTaxPrice = new decimal(0);
                                            decimal NTaxTotal = new decimal(0);
                                            string itax = orderitem.Tax;
                                            //如果订单没有税率就用默认的
                                            if (ValidationHelper.IsNullOrEmpty(itax) || itax == "0" || itax == "0.00")
                                            {
                                                // The item rate falls back to the shop's
                                                // importordertax when empty, "0" or "0.00", and
                                                // becomes "0" when that setting is also empty or
                                                // "0".
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    itax = "0";
                                                }
                                                else
                                                {
                                                    itax = si.importordertax;
                                                }

                                            }
                                            //如果税率为0，价格无税单价=商品价格
                                            if (ValidationHelper.IsNullOrEmpty(itax) || itax == "0" || itax == "0.00")
                                            {
                                                // Untaxed case: the tax-inclusive price and total
                                                // equal Price and Total, and both tax amounts are 0.
                                                NTaxPrice = orderitem.Price;
                                                NTaxTotal = orderitem.Total;
                                                db.AddInParam("TaxMoney", 0);//税额
                                                db.AddInParam("NTaxMoney", 0);//原币税额
                                            }
                                            else
                                            {
                                                // A tax-inclusive price or total supplied by the
                                                // source is used as-is, and only a zero or empty
                                                // value is computed from the rate. With PriceTax 0,
                                                // Price 50 and itax "6", NTaxPrice is 53, while a
                                                // supplied TotalTax of 110 is taken unchanged.
                                                if (ValidationHelper.IsNullOrEmpty(orderitem.PriceTax) || orderitem.PriceTax == 0)
                                                {
                                                    NTaxPrice = orderitem.Price + orderitem.Price * decimal.Parse(itax) / 100;
                                                }
                                                else
                                                {
                                                    NTaxPrice = orderitem.PriceTax;
                                                }
                                                if (ValidationHelper.IsNullOrEmpty(orderitem.TotalTax) || orderitem.TotalTax == 0)
                                                {
                                                    NTaxTotal = orderitem.Total + orderitem.Total * decimal.Parse(itax) / 100;
                                                }
                                                else
                                                {
                                                    NTaxTotal = orderitem.TotalTax;
                                                }
                                                // The tax amount is always computed from the untaxed
                                                // Total and the rate, even when TotalTax was
                                                // supplied. Total 100 at "6" gives 6.
                                                db.AddInParam("TaxMoney", orderitem.Total * decimal.Parse(itax) / 100);//税额
                                                db.AddInParam("NTaxMoney", orderitem.Total * decimal.Parse(itax) / 100);//原币税额
                                            }
                                            #endregion

                                            db.AddInParam("total", orderitem.Total);
                                            db.AddInParam("DiscountPrice", orderitem.Price);
                                            db.AddInParam("SalePrice", orderitem.Price);
                                            db.AddInParam("NSalePrice", orderitem.Price);
                                            db.AddInParam("NSaleTotal", orderitem.Total);
                                            db.AddInParam("NDiscountPrice", orderitem.Price);
                                            db.AddInParam("NTotal", orderitem.Total);
                                            db.AddInParam("NTaxPrice", NTaxPrice);
                                            db.AddInParam("NTaxTotal", NTaxTotal);

                                            db.AddInParam("MSalePrice", orderitem.Price);
                                            db.AddInParam("MDiscountPrice", orderitem.Price);
                                            db.AddInParam("MTaxPrice", NTaxPrice);
                                            decimal CurMSalePrice = new decimal(0);
                                            decimal CurMTaxPrice = new decimal(0);
                                            try
                                            {
                                                // Per-sale-unit prices are the unit rate times the
                                                // price. Rate 2 with Price 50 and NTaxPrice 53 give
                                                // 100 and 106, and a rate that cannot be parsed
                                                // gives 0 for both.
                                                CurMSalePrice = decimal.Parse(MUnitRate) * orderitem.Price;
                                                CurMTaxPrice = decimal.Parse(MUnitRate) * NTaxPrice;
                                            }
                                            catch
                                            {
                                                CurMSalePrice = new decimal(0);
                                                CurMTaxPrice = new decimal(0);
                                            }
                                            db.AddInParam("CurMSalePrice", CurMSalePrice);
                                            db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                            db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                            db.AddInParam("TaxPrice", NTaxPrice);
                                            db.AddInParam("TaxTotal", NTaxTotal);
                                            // SaleTotal is the untaxed Total, while TaxTotal holds
                                            // the tax-inclusive value.
                                            db.AddInParam("SaleTotal", orderitem.Total);
                                            db.AddInParam("Tax", itax);
                                            db.AddInParam("KTypeID", kt_id);
                                            db.AddInParam("Stypeid", _stypeid);
                                            // All from, request and reach links start at 0 on a
                                            // newly imported order line.
                                            db.AddInParam("FromBillNumberID", 0);
                                            db.AddInParam("FromBillID", 0);
                                            db.AddInParam("ReachTotal", 0);
                                            db.AddInParam("ReachTaxTotal", 0);
                                            db.AddInParam("RequestBillNumberID", 0);
                                            db.AddInParam("RequestBillID", 0);
                                            db.AddInParam("ItemID", 0);
                                            db.AddInParam("IsCombined", 0);
                                            // CargoID and UnitID come from the per-order cargo
                                            // lookup and the per-item default-unit lookup.
                                            db.AddInParam("CargoID", CID);
                                            db.AddInParam("UnitID", ptypeLastUnitID);

                                            if (!db.ExecSQL(@"insert into OrderBill(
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
                                                                )"))
                                            {
                                                // A false result counts an error and skips both the
                                                // running total and the success record.
                                                hasErr++;
                                                continue;
                                            }
                                            else
                                            {
                                                // The running total adds the tax-inclusive NTaxTotal
                                                // of each written line.
                                                alltotal += NTaxTotal;
                                                // A success record is written on the same handle,
                                                // keyed by the order's bill code, goods id, product
                                                // id and AppKey. A false result counts as an error
                                                // and rolls the order back after the loop.
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, orderitem.Goods.GoodsID.ToString(), orderitem.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    if (hasErr <= 0)
                                                    {
                                                        imp++;
                                                    }
                                                }
                                                else
                                                {
                                                    hasErr++;
                                                }
                                            }
                                            #endregion
                                        }

                                        #region 有错误的订单记录订单号已经错误信息
                                        //如果循环到有问题的的 记下订单id和错误品的编码，回滚 继续下一个循环
                                        if (hasErr > 0)
                                        {
                                            // Item errors give status 2 and a rollback. If any
                                            // ProductNo was unmatched, one failure record listing
                                            // all of them is written with the full CreateTime
                                            // text.
                                            rollback = true;
                                            s_status = "2";
                                            //如果订单中有没有对应的商品
                                            if (nohaveproducts.Trim().Length > 0)
                                            {
                                                //记录错误信息
                                                new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + nohaveproducts + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                            }
                                        }
                                        #endregion
                                        #region 插入子订单没有错误
                                        else
                                        {
                                            #region 改变订单总金额
                                            db.AddInParam("_alltotal", alltotal); //订单总金额
                                            db.AddInParam("billNumberId", orderid);
                                            // When all lines are written, the header TotalMoney
                                            // becomes the sum of the tax-inclusive line totals,
                                            // for example 53 + 110 = 163, in place of FinalFee.
                                            db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal  where billNumberId=@billNumberId");
                                            #endregion
                                        }
                                        #endregion
                                    #region 校验 订单项不能为空 的 节
                                    }
                                    #endregion
                                    #endregion
                                }

                                // One decision covers the header, all lines and all success
                                // records of this order.
                                if (rollback)
                                {
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    db.CommitTransaction();
                                }

                                orderids += order.OrderID + ",";
                            }
                            else
                            {
                                orderids += order.OrderID + ",";
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception rolls back, logs only its message and sets status 5.
                            db.RollbackTransaction();
                            Raldalin.Infrastructure.Utilities.ILog logger = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                            logger.Content.AppendNewLine(e.Message);
                            logger.WriteLog(LogType.Error);

                            s_status = "5";
                        }
                        // Runs after both the try and the catch, so every order that is not "rede"
                        // produces exactly one Order element.
                        s.AppendFormat(item, order.OrderID, s_status);
                    }
                }
                // Fragments appear in input order inside the Orders root, and an empty list yields
                // the root with no children.
                return string.Format(header, s.ToString());
                #endregion
            }
            else//销售出库单
            {
                #region 插入销售出库单
                // Sale-out bills go through InsertOrderChuKuDan_ERP1 with pq as received. That
                // method applies InterruptOrders itself.
                return this.InsertOrderChuKuDan_ERP1(db, pq, si, source);
                #endregion
            }
        }

        #region 获取商品的计量单位和含量

        /// <summary>
        /// 获取商品的计量单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        private string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            db.AddInParam("IsDefaultUnit", 1);
            DataTable dt = db.GetDataTable("select UnitsId from PType_Units_Ext where ptypeid=@ptypeid and IsDefaultUnit=@IsDefaultUnit");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            return dt.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// 根据商品id获取基本计量单位id与数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        private DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// 根据商品id获取最小计量单位id与数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        private string GetCurrentPtypeUnitInfo(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            return dt.Rows[0]["UnitsId"].ToString();

        }
        #endregion

        #region 获取销售方向
        /// <summary>
        /// 获取销售方向
        /// </summary>
        /// <param name="db"></param>
        /// <param name="_stypeid"></param>
        /// <param name="billtype"></param>
        /// <returns></returns>
        public string GetAtypeid(IDataBase db, string _stypeid,string billtype)
        {
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            DataTable dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            return dt.Rows[0]["AtypeId"].ToString();
        } 

        #endregion







        /// <summary>
        /// 导入销售出库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="si"></param>
        /// <param name="source"></param>
        /// <returns>订单处理结果</returns>
        protected string InsertOrderChuKuDan_ERP1(IDataBase db, List<OrderInfo> pq, ShopInfo si, string source)
        {
            int imp = 0;//订单处理计数器
            //成功导入的订单ID
            string orderids = "";
            string header = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string item = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            //返回xml拼接
            StringBuilder s = new StringBuilder();

            string vchtype = ECSyncFactory.GetConfig().GetVchType(si);

            pq = InterruptOrders(pq);

            foreach (OrderInfo order in pq)
            {
                if (order.OrderType.ToString() == "rede")
                {
                    s.Append(InsertOrderZengSongDan_ERP(db, order, si, source));//插入赠送订单
                }
                else
                {
                    #region 下载状态暂时设置为成功
                    // Status codes follow the order-bill path: "1" for success or an existing
                    // bill, "5" for a header failure or exception, "6" for no items and "2" for
                    // item errors.
                    string s_status = "1";
                    #endregion

                    try
                    {
                        int hasErr = 0;//出错计数

                        #region 判断单据是否存在
                        db.AddInParam("billcode", source + order.OrderID);
                        db.AddInParam("BillType", vchtype);
                        // Existence is checked in BillIndex by code and bill type, so an order
                        // already imported as an order bill in OrderIndex is not detected here.
                        DataTable dtB = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                        #endregion

                        if (dtB == null || dtB.Rows.Count == 0)
                        {
                            bool rollback = false;
                            // The transaction begins before the lookups. From here on every path
                            // ends in one commit or rollback.
                            db.BeginTransaction();
                            
                            #region 获取单据信息

                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string _dtypeid = si.DtypeID;
                            string _stypeid = si.StypeID;

                            #region 判断客户，客户名称为会员名
                            string CustomerGuid = "";
                            if (ValidationHelper.IsNullOrEmpty(order.MemberCode.ToString()))
                            {
                                CustomerGuid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo bi =
                                   ECSyncFactory.GetConfig().
                                   GetBtypeInfoByUserCode(db, order.MemberCode.ToString());
                                if (bi == null)
                                {
                                    CustomerGuid = si.BtypeID;
                                }
                                else
                                {
                                    CustomerGuid = bi.BtypeID;
                                }
                            }
                            #endregion

                            #region 判断经手人，如果对应不到店员，就使用默认配置的那个店员
                            string _etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(order.Employee.ToString()))
                            {
                                _etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo ei =
                                    ECSyncFactory.GetConfig().
                                    GetEmployeeInfoByUserCode(db, order.Employee.ToString());
                                if (ei == null)
                                {
                                    _etypeid = si.EtypeID;
                                }
                                else
                                {
                                    _etypeid = ei.EtypeID;
                                }
                            }
                            #endregion

                            #region 判断仓库
                            string kt_id = "";
                            if (ValidationHelper.IsNullOrEmpty(order.KUserCode.ToString()))
                            {
                                kt_id = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo ki =
                                    ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, order.KUserCode.ToString());
                                if (ki == null)
                                {
                                    kt_id = si.KtypeID;
                                }
                                else
                                {
                                    kt_id = ki.KtypeID;
                                    _stypeid = ki.StypeID;
                                }
                            }
                            #endregion

                            // The account id is resolved after the warehouse, so a
                            // warehouse-specific branch picks its own BillAtype row. The result is
                            // bound for ATypeID1.
                            string atypeid = GetAtypeid(db, _stypeid, vchtype);
                            string CID = this.GetCurrentCargoID(db, kt_id);

                            db.AddInParam("BillCode", source + order.OrderID);
                            db.AddInParam("BillDate", order.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", vchtype);
                            string BillExplain = order.BuyerMemo;
                            if (BillExplain.Length > 150) BillExplain = BillExplain.Substring(0, 150);
                            db.AddInParam("Explain", BillExplain);

                            #region 备注用于区分ERP软件和Pos软件的单据
                            // The comment is built and tagged like the order-bill comment, then
                            // passed through the 250 limit.
                            string comment = "366ec:";

                            #region 判断备注设置
                            if (si.payname == "1")
                            {
                                comment = comment + "付款方式：" + order.PayName + " ";
                            }
                            if (si.orderno == "1")
                            {
                                comment = comment + "订单号：" + order.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                comment = comment + "收货人：" + order.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                comment = comment + "手机：" + order.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                comment = comment + "电话：" + order.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                comment = comment + "收货地址：" + order.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                comment = comment + "配送方式：" + order.DlyName + order.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                comment = comment + "物流配送费：" + order.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                comment = comment + "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                comment = comment + "经手人：" + order.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                comment = comment + "运单号：" + order.TravelNo + " ";
                            }
                            #endregion
                            //默认
                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = "网店销售订货单:给【" + order.AddName + "】,【电话："
                                    + order.AddMobile + " " + order.AddTel + "】,配送方式："
                                    + order.DlyName + ",物流配送费：" + order.DlyFee;
                            }

                            #region 积分换购
                            if (order.BuyerMemo.Contains("积分换购"))
                            {
                                comment += "【积分换购】";
                            }
                            #endregion

                            comment = SubOrderCommentLength(comment,250);//备注最大长度设置
                            #endregion

                            db.AddInParam("Comment", comment);
                            db.AddInParam("BtypeId", CustomerGuid);
                            db.AddInParam("EtypeId", _etypeid);
                            db.AddInParam("Ktypeid", kt_id);
                            db.AddInParam("STypeID", _stypeid);
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", _dtypeid);
                            // The draft flag and the fixed Checke value match the receipt and
                            // return bills.
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", order.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", (string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax));
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", order.TravelNo);
                            // The header total adds discount and coupon face value back. FinalFee
                            // 90, PmtFee 8 and CouponFaceValue 2 give totalmoney and Ntotalmoney
                            // of 100, with preferencemoney and NPreferenceMoney of 10.
                            db.AddInParam("totalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("preferencemoney", order.PmtFee + order.CouponFaceValue);
                            db.AddInParam("NPreferenceMoney", order.PmtFee + order.CouponFaceValue);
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

                            db.AddInParam("DealBTypeID", CustomerGuid);
                            db.AddInParam("Ntotalmoney", order.FinalFee + order.PmtFee + order.CouponFaceValue);
                            db.AddInParam("atypeid", atypeid);
                            // Here alertday is the literal 9999 and atypeid an empty string,
                            // ATypeID1 takes the @atypeid parameter, and Rate is the literal 1.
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

                            if (!db.ExecSQL(sql))
                            {
                                s_status = "5";
                                rollback = true;
                            }
                            else
                            {

                                #region 获取订单ID
                                string orderid = "";
                                db.AddInParam("billcode", source + order.OrderID);
                                // This read-back filters on the bill code only and takes the
                                // highest billNumberId, so a bill of any type with the same code
                                // is a candidate.
                                DataTable dtBill = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                                if (dtBill == null || dtBill.Rows.Count == 0)
                                {
                                    s_status = "5";
                                    rollback = true;
                                }
                                else
                                {
                                    orderid = dtBill.Rows[0]["billNumberId"].ToString();
                                }
                                #endregion

                                #region 插入子订单

                                #region 校验 订单项不能为空
                                // An order with no items is rolled back and reported with status
                                // 6.
                                if (order.OrderItems == null || order.OrderItems.Count == 0)
                                {
                                    rollback = true;
                                    s_status = "6";
                                }
                                else
                                {
                                    #endregion

                                    #region 订单总金额（商品金额+物流费）
                                    decimal alltotal = new decimal(0);//存放商品总金额
                                    #endregion

                                    #region 商品编码列表，存储没有对应到的商品编码
                                    string nohaveproducts = "";
                                    #endregion

                                    // Each item is mapped, converted and inserted in turn. An
                                    // unmatched product adds its code to nohaveproducts and skips
                                    // the item.
                                    foreach (OrderItemInfo orderitem in order.OrderItems)
                                    {
                                        string ptypeid = "";

                                        ProductInfo ptype;
                                        #region 根据货号查询商品
                                        //根据货号查询商品信息
                                        ptype = ECSyncFactory.GetProduct().GetProductInfo(db, orderitem.Goods.ProductNo);
                                        #endregion

                                        #region 判断商品是否正确对应
                                        //没有正确对应的记下该商品的货号，sku
                                        if (ptype == null)
                                        {
                                            hasErr++;

                                            nohaveproducts += nohaveproducts.Trim().Length == 0 ? orderitem.Goods.ProductNo : "," + orderitem.Goods.ProductNo;
                                            //错误的商品，可以直接跳过此次循环
                                            continue;//------------跳过本次循环
                                        }
                                        #endregion
                                        ptypeid = ptype.ProductID.ToString();

                                        string ptypeLastUnitID = this.GetCurrentPtypeUnitID(db, ptypeid);
                                        // Units follow the same rule as order lines: the default
                                        // unit goes into UnitID, and the sale-unit row, if any,
                                        // gives MUnitID, MQty and the rate.
                                        DataTable dt = this.GetCurrentPtypeMUnitID(db, ptypeid);
                                        string MUnitID = "0";
                                        string MQty = "1";
                                        string MUnitRate = "1";
                                        if (dt == null || dt.Rows.Count == 0)
                                        {
                                            MUnitID = ptypeLastUnitID;
                                            MQty = orderitem.Qty.ToString();
                                            MUnitRate = "1";
                                        }
                                        else
                                        {
                                            MUnitID = dt.Rows[0]["unitsid"].ToString();
                                            MQty = (orderitem.Qty / decimal.Parse(dt.Rows[0]["rate"].ToString())).ToString("0.00");
                                            MUnitRate = dt.Rows[0]["rate"].ToString();
                                        }

                                        #region 插入订单子项
                                        db.AddInParam("MUnitID", MUnitID);
                                        db.AddInParam("MQty", MQty);
                                        db.AddInParam("MUnitRate", MUnitRate);

                                        db.AddInParam("billNumberID", orderid);
                                        db.AddInParam("ptypeid", ptypeid);
                                        db.AddInParam("qty", orderitem.Qty);
                                        db.AddInParam("costprice", 0);
                                        db.AddInParam("goodsno", 0);

                                        db.AddInParam("discount", 1);//折扣率


                                        #region 税率判断
                                        decimal NTaxPrice = new decimal(0);
                                        decimal NTaxTotal = new decimal(0);
                                        // Rate fallback and the tax-inclusive figures follow the
                                        // order-bill rules, including use of PriceTax and TotalTax
                                        // when they are non-zero.
                                        string itax = orderitem.Tax;
                                        //如果订单没有税率就用默认的
                                        if (ValidationHelper.IsNullOrEmpty(itax) || itax == "0" || itax == "0.00")
                                        {
                                            if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                            {
                                                itax = "0";
                                            }
                                            else
                                            {
                                                itax = si.importordertax;
                                            }

                                        }
                                        //如果税率为0，价格无税单价=商品价格
                                        if (ValidationHelper.IsNullOrEmpty(itax) || itax == "0" || itax == "0.00")
                                        {
                                            NTaxPrice = orderitem.Price;
                                            NTaxTotal = orderitem.Total;
                                            db.AddInParam("TaxMoney", 0);//税额
                                            db.AddInParam("NTaxMoney", 0);//原币税额
                                        }
                                        else
                                        {
                                            if (ValidationHelper.IsNullOrEmpty(orderitem.PriceTax) || orderitem.PriceTax == 0)
                                            {
                                                NTaxPrice = orderitem.Price + orderitem.Price * decimal.Parse(itax) / 100;
                                            }
                                            else
                                            {
                                                NTaxPrice = orderitem.PriceTax;
                                            }
                                            if (ValidationHelper.IsNullOrEmpty(orderitem.TotalTax) || orderitem.TotalTax == 0)
                                            {
                                                NTaxTotal = orderitem.Total + orderitem.Total * decimal.Parse(itax) / 100;
                                            }
                                            else
                                            {
                                                NTaxTotal = orderitem.TotalTax;
                                            }
                                            db.AddInParam("TaxMoney", orderitem.Total * decimal.Parse(itax) / 100);//税额
                                            db.AddInParam("NTaxMoney", orderitem.Total * decimal.Parse(itax) / 100);//原币税额
                                        }
                                        #endregion


                                        db.AddInParam("total", orderitem.Total);
                                        db.AddInParam("DiscountPrice", orderitem.Price);
                                        db.AddInParam("SalePrice", orderitem.Price);
                                        db.AddInParam("NSalePrice", orderitem.Price);
                                        db.AddInParam("NSaleTotal", orderitem.Total);
                                        db.AddInParam("NDiscountPrice", orderitem.Price);
                                        db.AddInParam("NTotal", orderitem.Total);
                                        db.AddInParam("NTaxPrice", NTaxPrice);
                                        db.AddInParam("NTaxTotal", NTaxTotal);

                                        db.AddInParam("MSalePrice", orderitem.Price);
                                        db.AddInParam("MDiscountPrice", orderitem.Price);
                                        db.AddInParam("MTaxPrice", NTaxPrice);
                                        decimal CurMSalePrice = new decimal(0);
                                        decimal CurMTaxPrice = new decimal(0);
                                        try
                                        {
                                            CurMSalePrice = decimal.Parse(MUnitRate) * orderitem.Price;
                                            CurMTaxPrice = decimal.Parse(MUnitRate) * NTaxPrice;
                                        }
                                        catch
                                        {
                                            CurMSalePrice = new decimal(0);
                                            CurMTaxPrice = new decimal(0);
                                        }
                                        db.AddInParam("CurMSalePrice", CurMSalePrice);
                                        db.AddInParam("CurMDiscountPrice", CurMSalePrice);
                                        db.AddInParam("CurMTaxPrice", CurMTaxPrice);
                                        db.AddInParam("TaxPrice", NTaxPrice);
                                        db.AddInParam("TaxTotal", NTaxTotal);

                                        // The line comment comes from the inherited
                                        // GetOrderitemsComment, not from the item memo used on
                                        // order lines.
                                        string TeamNO1 = GetOrderitemsComment(orderitem);

                                        db.AddInParam("Comment", TeamNO1);
                                        // OrderID -1, BackQty 0, ShareFee 0 and GoodsCostPrice -1
                                        // are fixed for every sale line.
                                        db.AddInParam("OrderID", -1);
                                        db.AddInParam("IsUnit2", 0);
                                        db.AddInParam("InputCostPrice", 0);
                                        db.AddInParam("GoodsOrder", -1);
                                        db.AddInParam("BackQty", 0);
                                        db.AddInParam("GoodsCostPrice", -1);
                                        db.AddInParam("GoodsCostTotal", 0);
                                        db.AddInParam("SaleTotal", orderitem.Total);
                                        db.AddInParam("Tax",itax);
                                        db.AddInParam("KTypeID", kt_id);
                                        db.AddInParam("Stypeid", _stypeid);
                                        db.AddInParam("ShareFee", 0);
                                        db.AddInParam("OutFactoryDate", DateTime.Now);
                                        db.AddInParam("ItemID", 0);
                                        db.AddInParam("IsCombined", 0);
                                        db.AddInParam("CargoID", CID);
                                        db.AddInParam("UnitID", ptypeLastUnitID);

                                        // A false result counts an error and skips the running
                                        // total and the success record.
                                        if (!db.ExecSQL(@"insert into SaleBill(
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
                                                                )"))
                                        {
                                            hasErr++;
                                            continue;
                                        }
                                        else
                                        {
                                            alltotal += NTaxTotal;
                                            // The success record uses the same key as the
                                            // order-bill path. A false result counts as an error
                                            // and rolls the order back.
                                            if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + order.OrderID, orderitem.Goods.GoodsID.ToString(), orderitem.Goods.ProductID.ToString(), si.AppKey))
                                            {
                                                if (hasErr <= 0)
                                                {
                                                    imp++;
                                                }
                                            }
                                            else
                                            {
                                                hasErr++;
                                            }

                                        }
                                        #endregion
                                    }

                                    #region 有错误的订单记录订单号已经错误信息
                                    //如果循环到有问题的的 记下订单id和错误品的编码，回滚 继续下一个循环
                                    if (hasErr > 0)
                                    {
                                        // Item errors give status 2 and roll back all lines.
                                        // Unmatched codes are logged once, with the full
                                        // CreateTime text.
                                        rollback = true;
                                        s_status = "2";
                                        //如果订单中有没有对应的商品
                                        if (nohaveproducts.Trim().Length > 0)
                                        {
                                            //记录错误信息
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(order.OrderID, "", "", si.AppKey, "商品编码为：" + nohaveproducts + "的商品在管家婆软件里不存在", order.CreateTime.ToString());
                                        }
                                    }
                                    #endregion
                                    #region 校验 订单项不能为空 的 节
                                }
                                #endregion
                                #endregion
                            }

                            // One decision covers the header, all sale lines and their success
                            // records.
                            if (rollback)
                            {
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }




                            orderids += order.OrderID + ",";
                        }
                        else
                        {
                            orderids += order.OrderID + ",";
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception rolls back, logs its message and sets status 5. The status
                        // line below still runs.
                        db.RollbackTransaction();
                        Raldalin.Infrastructure.Utilities.ILog logger = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                        logger.Content.AppendNewLine(e.Message);
                        logger.WriteLog(LogType.Error);

                        s_status = "5";
                    }
                    // Appended for every order that is not "rede", whether it was committed,
                    // rolled back, already present or failed.
                    s.AppendFormat(item, order.OrderID, s_status);
                }
            }
            // The document holds, in input order, one Order element per order that is not "rede"
            // plus whatever text each "rede" order produced.
            return string.Format(header, s.ToString());

        }









        /// <summary>
        /// 根据仓库id获取货位CargoID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        private string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);

            DataTable dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";
            }
            return dt.Rows[0]["CargoID"].ToString();
        }
    }
}
