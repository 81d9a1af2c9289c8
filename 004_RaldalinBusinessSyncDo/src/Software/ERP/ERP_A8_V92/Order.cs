/*
 * Imports web-shop documents into the ERP's bill tables and reads finished bills back out for
 * syncing. Each import walks its input list one document at a time: it builds a bill code, reports
 * codes that are already present without rewriting them, opens a transaction, resolves customer,
 * employee, warehouse, unit, account and cargo IDs with fallbacks to the shop defaults in
 * ShopInfo, writes one header row and then its line rows, and commits only when no step has set
 * the error flag. Member top-ups go to BillIndex with a gatheringBill line, returns to BillIndex
 * with saleBackBill lines, and orders to OrderIndex/OrderBill or to BillIndex/SaleBill depending
 * on si.softordertype. Every statement runs on the one IDataBase, and the parameters for a
 * statement are added with AddInParam just before it runs. The read-back methods select checked,
 * non-draft or not-yet-synced rows and map them into OrderInfo lists, DataTables or a DataSet, and
 * return null when nothing matches.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Text;
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V92
{
    /// <summary>
    /// Import and read-back overrides of Base.BaseOrder for this ERP schema. The class keeps no
    /// fields, so all working state lives in the db argument, the ShopInfo settings and the local
    /// variables of each call.
    /// </summary>
    public class Order : Base.BaseOrder
    {
        /// <summary>
        /// Returns the UIDs of top-ups that are in BillIndex after this call, whether committed now
        /// or found from an earlier run, joined by commas. A log whose customer is not found, whose
        /// inserts fail or that throws is left out, so absence from the result marks a top-up that
        /// was not written.
        /// </summary>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {

            //执行会员充值单
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            int rowscount = 0;
          string returnresult = "";
            // BillType "4" is used for both the duplicate lookup and the header insert. The two
            // must match, or a top-up imported earlier would not be found and would be written
            // again.
            string ordervchtype = "4";
            foreach (WebUserChargeLog log in li)
            {
                // Set right after BeginTransaction so the catch block rolls back only when a
                // transaction was really opened. An exception in the duplicate lookup happens
                // before this point, leaves tranOpen false and has nothing to undo.
                bool tranOpen = false;
                try
                {

                    // Counts failures in the line part, either no default account or a failed
                    // gatheringBill insert. Any count above zero becomes iserro below and sends
                    // the log to the rollback.
                    int erorcount = 0;
                    #region 单据头和表体数据插入
                    //1.判断此单据是否已经插入过  依据是业务单号
                    //插入订单头
                    db.AddInParam("billcode", "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                    db.AddInParam("BillType", ordervchtype);
                    // The bill code is the fixed prefix followed by UserID, "-", SerialNumber, "_"
                    // and UID, e.g. UserID 12, serial "A7" and UID 305 give prefix + "12-A7_305".
                    // A row with that code and this type means the top-up was imported before.
                    DataTable orderdata = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    // A null table and an empty one both mean the code is new. Only then is a
                    // transaction opened and rows written; otherwise the outer else branch just
                    // reports the UID again.
                    if (orderdata == null || orderdata.Rows.Count == 0)
                    {
                        bool iserro = false;

                            // One transaction per top-up, so a failure in one log rolls back only
                            // that log's rows and the loop goes on with the next log.
                            db.BeginTransaction();
                            tranOpen = true;
                            #region 客户
                            string btypeid = "";
                            //获取客户信息
                            bool useb = false;
                            // A top-up is imported only when its user code matches an existing
                            // customer. Unlike orders, there is no fallback to the shop's default
                            // customer. If there is no match, the transaction is rolled back with
                            // no rows written, and the UID is not reported.
                            if (ValidationHelper.IsNullOrEmpty(log.UserCode.ToString()))
                            {
                                useb = false;
                            }
                            else
                            {
                                // The customer is looked up by the log's UserCode through the
                                // shared config, on the same db after BeginTransaction. A null
                                // result leaves useb false and btypeid empty.
                                BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, log.UserCode.ToString());
                                if (btypeinfo == null)
                                {
                                    useb = false;
                                }
                                else
                                {
                                    useb = true;
                                    btypeid = btypeinfo.BtypeID;
                                }
                            }
                            #endregion

                        
                            // Everything below is skipped when no customer matched. iserro then
                            // stays false, and it is !useb alone that sends the log to the
                            // rollback branch.
                            if (useb)
                            {
                                // The accounting period comes from the config, read through the
                                // same db, and is written to the header's period column.
                                string period = ECSyncFactory.GetConfig().GetPeriod(db);
                                // Department, branch, employee and warehouse IDs come straight
                                // from the shop settings. Unlike the order and return imports,
                                // there is no per-document override here.
                                string dtypeid = si.DtypeID;
                                string stypeid = si.StypeID;
                                string etypeid = si.EtypeID;
                                string ktypeid = si.KtypeID;
                                #region 订单头

                                // This must be the same string as the duplicate check above and
                                // the billNumberId read-back below. All three are built separately
                                // from the same parts, so a change to one has to be made to all of
                                // them.
                                db.AddInParam("BillCode", "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                                // Only the date part of Createtime is kept, formatted as
                                // yyyy-MM-dd.
                                db.AddInParam("BillDate", log.Createtime.ToString("yyyy-MM-dd"));

                                db.AddInParam("BillType", ordervchtype);
                                // Explain and Comment both get Description cut to its first 200
                                // characters, e.g. a 250-character text keeps characters 0 to 199.
                                // A null Description throws here, which lands in the catch block
                                // and rolls the transaction back.
                                db.AddInParam("Explain", log.Description.Length > 200?log.Description.Substring(0,200):log.Description);
                                db.AddInParam("Comment", log.Description.Length > 200 ? log.Description.Substring(0, 200) : log.Description);

                                db.AddInParam("BtypeId", btypeid);
                                db.AddInParam("EtypeId", etypeid);
                                db.AddInParam("Ktypeid", ktypeid);
                                db.AddInParam("STypeID", stypeid);
                                // Checke is the fixed value "00001" for top-ups and returns, while
                                // the two order paths put the resolved employee ID there.
                                db.AddInParam("Checke", "00001");
                                db.AddInParam("Period", period);
                                db.AddInParam("RedWord", "0");
                                db.AddInParam("DtypeId", dtypeid);
                                // The header is written as a draft, with ifcheck "f" set below.
                                // GetSoftFinishOrderList_BJZJC only selects bills with draft 0 and
                                // ifcheck 't', so an imported bill only shows up there after it
                                // has been changed in the ERP.
                                db.AddInParam("draft", true);
                                db.AddInParam("TEL", "");
                                db.AddInParam("PackWay", "");
                                // Tax falls back to "0" when the shop's importordertax is null or
                                // empty. A top-up has no goods lines, so no per-item tax applies.
                                db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                                db.AddInParam("OrderId", 0);
                                db.AddInParam("waybillcode", "");
                                
                                    // totalmoney and, further down, NTotalMoney both take the
                                    // top-up amount BMoney, and the gatheringBill line repeats it
                                    // in total and ntotal, so the header and the line carry the
                                    // same amount.
                                    db.AddInParam("totalmoney", log.BMoney);
                                

                                db.AddInParam("totalinmoney", 0);
                                // A top-up has no goods, so the quantity and the received amount
                                // on the header are both zero.
                                db.AddInParam("totalqty", 0);
                                

                                db.AddInParam("ifcheck", "f");
                                db.AddInParam("ptypeid", "");
                                db.AddInParam("ktypeid2", "");
                                db.AddInParam("ktypeid3", "");
                                db.AddInParam("vipCZMoney", 0);
                                // checkTime is stamped with the local clock at import time, not
                                // with the log's own Createtime.
                                db.AddInParam("checkTime", DateTime.Now);
                                db.AddInParam("IfAudit", "");
                                db.AddInParam("Assessor", "");
                                // Audit_explain repeats the bill code, so a second column carries
                                // the same identifier.
                                db.AddInParam("Audit_explain", "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                                db.AddInParam("OtherInOutType", "-1");
                                db.AddInParam("CID", 1);
                                db.AddInParam("rate", 1);
                                
                                    db.AddInParam("NTotalMoney", log.BMoney);
                                

                                // Columns and values are matched by position. alertday and atypeid
                                // are literals (9999 and an empty string), not parameters, and
                                // DealBTypeID takes @btypeid, so the resolved customer fills both
                                // btypeid and DealBTypeID.
                                string strInsert = @"INSERT INTO [BillIndex] 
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
                                #endregion
                                //插订单头
                                bool bo = db.ExecSQL(strInsert);
                                //返回NO，订单头插入失败
                                if (!bo)
                                {
                                    // A failed header insert skips the line part entirely and goes
                                    // straight to the rollback branch.
                                    iserro = true;
                                }
                                else
                                {
                                    //获取刚插入的订单头单据编号
                                    string billNumberId = "";
                                    db.AddInParam("billcode",  "366ec_UC_" + log.UserID.ToString() + "-" + log.SerialNumber + "_" + log.UID.ToString());
                                    db.AddInParam("BillType", ordervchtype);
                                    // The new header's billNumberId is found by reading back the
                                    // same code and type. If several rows share them, ordering by
                                    // billNumberId descending takes the highest one.
                                    DataTable billdata = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                                    // Not finding the header sets iserro but does not stop the
                                    // line insert below. The line then carries an empty
                                    // BillNumberId, and whatever that insert does, iserro already
                                    // forces the rollback.
                                    if (billdata == null || billdata.Rows.Count == 0)
                                    {
                                        //如果没有取到订单头，退出
                                        iserro = true;
                                    }
                                    else
                                    {
                                        billNumberId = billdata.Rows[0]["billNumberId"].ToString();
                                    }
                                            #region 订单表体
                                            string atypeid = "";
                                            // The gatheringBill line needs an account. The
                                            // config's default account table is read, and the nid
                                            // column of its first row becomes AtypeId.
                                            DataTable atypedata = ECSyncFactory.GetConfig().GetDefaultAtype(db);
                                            if (atypedata == null || atypedata.Rows.Count == 0)
                                            {
                       
                                                // No default account counts as a line failure, so
                                                // the whole top-up is rolled back and its UID is not
                                                // reported.
                                                erorcount++;
                                            }
                                            else
                                            {
                                                atypeid = atypedata.Rows[0]["nid"].ToString();

                                                // BillNumberId ties the line to the header inserted
                                                // above. The line's Stypeid is the shop's branch,
                                                // the same value as the header's STypeID.
                                                db.AddInParam("BillNumberId", billNumberId);
                                                db.AddInParam("Comment", log.Description.Length > 200 ? log.Description.Substring(0, 200) : log.Description);
                                                db.AddInParam("AtypeId", atypeid);
                                                
                                                    db.AddInParam("total", log.BMoney);
                                                

                                                db.AddInParam("TeamNo", "");
                                                db.AddInParam("TeamNO1", "");
                                                db.AddInParam("Stypeid", stypeid);
                                                    db.AddInParam("ntotal", log.BMoney);
                                                

                                                // vipcardid is written as -1 on the gathering line.
                                                db.AddInParam("vipcardid", -1);

                                                //收款单表体
                                                bool gateBill = db.ExecSQL(@"insert into gatheringBill(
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
                                                // The insert's boolean result decides the outcome:
                                                // false adds to erorcount, which becomes iserro
                                                // after the line part.
                                                if (!gateBill)
                                                {
                                                    erorcount++;
                                                }
                                                else
                                                {

                                                    if (erorcount <= 0)
                                                    {

                                                        rowscount++;
                                                    }
                                                }

                                            }

                                            #endregion

                                        //如果订单表体插入失败了，存储出错
                                        if (erorcount > 0)
                                        {
                                            iserro = true;
                                        }
                                }
                               
                            }
                            //如果存储出错，回滚，否则提交
                            #region 回滚或提交
                            if (iserro || !useb)
                            {
                                // The rollback runs both for write failures and for a top-up whose
                                // customer was not found, since in neither case are any rows meant
                                // to stay.
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                                // The UID is reported only when the transaction committed.
                                returnresult = returnresult + log.UID.ToString() + ",";
                            }
                            #endregion
                        }
                        else
                        {
                            // Top-ups found by the duplicate check are reported as well, so a list
                            // sent again after a partial success still returns every UID already
                            // in BillIndex.
                            returnresult = returnresult + log.UID.ToString() + ",";
                        }

                    #endregion

                   
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged. The UID is not appended, and an open
                    // transaction is rolled back so the rows written before the failure are
                    // undone.
                    ILog logger = LogHelper.GetLogger();
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                    if (tranOpen) db.RollbackTransaction();
                }

            }
            // The joined list, e.g. "305,306," for two reported top-ups, goes through
            // StringHelper.LostStr with "," before it is returned.
            returnresult = StringHelper.LostStr(returnresult, ",");
            return returnresult;
        }
        /// <summary>
        /// Imports sales returns as bill type "45". Each return gets a BillIndex header and one
        /// saleBackBill line per item. The returned text lists the RIDs committed or already
        /// imported, joined by commas.
        /// </summary>
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> li, ShopInfo si)
        {


            // With no db passed in, the method uses the soft database from DatabaseContext, like
            // the other imports.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            int rowscount = 0;
            string returnresult = "";
            // BillType "45" is shared by the duplicate lookup, the header insert, the billNumberId
            // read-back and the BillAtype lookup through GetAtypeid.
            string ordervchtype = "45"; //销货退货单
            foreach (OrderInfo docorder in li)
            {
                // As in the other imports, marks that BeginTransaction ran so the catch block
                // knows whether there is a transaction to roll back.
                bool tranOpen = false;
                try
                {
                    // Counts item failures for this return: an unknown product, a failed
                    // saleBackBill insert or a failed success record. Any count above zero rolls
                    // the return back.
                    int erorcount = 0;
                    #region 单据头和表体数据插入
                    //1.判断此单据是否已经插入过
                    //插入订单头
                    db.AddInParam("billcode", "366ecTH_" + docorder.OrderID + "_" + docorder.RID);
                    db.AddInParam("BillType", ordervchtype);
                    // The return's code is the fixed return prefix plus OrderID, "_" and RID, e.g.
                    // OrderID "A100" and RID 7 give prefix + "A100_7". Finding it with type 45
                    // means this return was imported before.
                    DataTable orderdata = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                    if (orderdata == null || orderdata.Rows.Count == 0)
                    {
                        bool iserro = false;
                        db.BeginTransaction();//开启事务
                        tranOpen = true;
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;


                        #region 客户
                        // The customer is looked up by MemberCode. An empty code or no match falls
                        // back to the shop's default BtypeID, so, unlike a top-up, a return is not
                        // dropped for an unknown customer.
                        string btypeid = "";
                        //获取客户信息
                        if (ValidationHelper.IsNullOrEmpty(docorder.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, docorder.MemberCode.ToString());
                            if (btypeinfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = btypeinfo.BtypeID;
                            }
                        }
                        #endregion

                        #region 经办人
                        // The handling employee is resolved by the Employee code with the same
                        // rule, falling back to si.EtypeID.
                        string etypeid1 = "";
                        //获取经手人信息
                        if (ValidationHelper.IsNullOrEmpty(docorder.Employee.ToString()))
                        {
                            etypeid1 = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, docorder.Employee.ToString());
                            if (einfo == null)
                            {
                                etypeid1 = si.EtypeID;
                            }
                            else
                            {
                                etypeid1 = einfo.EtypeID;
                            }
                        }
                        #endregion

                        #region 仓库
                        // A matched warehouse also replaces stypeid with the warehouse's StypeID.
                        // The branch used for the header, the lines and the GetAtypeid lookup then
                        // follows the warehouse, not the shop.
                        string ktypeid = "";
                        //获取仓库
                        if (ValidationHelper.IsNullOrEmpty(docorder.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, docorder.KUserCode.ToString());
                            if (kinfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = kinfo.KtypeID;
                                stypeid = kinfo.StypeID;
                            }
                        }
                        #endregion

                        //对应开票账户
                        string atypeid1 = GetAtypeid(db, stypeid, ordervchtype);
                        // Both lookups have to come after the warehouse step: the account uses the
                        // possibly replaced stypeid, and the cargo ID is the first CargoType row
                        // of ktypeid, or "1" when there is none.
                        string cid = GetCurrentCargoID(db, ktypeid);
                        #region 订单头

                        db.AddInParam("BillCode", "366ecTH_" + docorder.OrderID + "_" + docorder.RID);
                        db.AddInParam("BillDate", docorder.CreateTime.ToString("yyyy-MM-dd"));

                        db.AddInParam("BillType", ordervchtype);
                        // Explain is BuyerMemo cut to 200 characters. A null BuyerMemo throws here
                        // and rolls the return back through the catch block.
                        string explain = docorder.BuyerMemo;
                        if (explain.Length > 200) explain = explain.Substring(0, 200);
                        db.AddInParam("Explain", explain);
                        // The comment starts with a fixed prefix and gets one labelled field
                        // appended for each shop switch set to "1", each followed by a space. With
                        // only orderno and shouhuoren on, it becomes prefix + order-number label +
                        // OrderID + " " + receiver label + AddName + " ".
                        string comment = "366ec:";
                        if (si.payname == "1")
                        {
                            comment = comment + "付款方式：" + docorder.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            comment = comment + "订单号：" + docorder.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment = comment + "收货人：" + docorder.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment = comment + "手机：" + docorder.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment = comment + "电话：" + docorder.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment = comment + "收货地址：" + docorder.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment = comment + "配送方式：" + docorder.DlyName + docorder.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment = comment + "物流配送费：" + docorder.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment = comment + "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment = comment + "经手人：" + docorder.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment = comment + "运单号：" + docorder.TravelNo + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + docorder.AddName + "】,【电话：" + docorder.AddMobile + " " + docorder.AddTel + "】,配送方式：" + docorder.DlyName + ",物流配送费：" + docorder.DlyFee;
                        }
                        // The assembled comment is passed through SubOrderCommentLength with a
                        // limit of 250 before it is bound to the header.
                        comment = SubOrderCommentLength(comment, 250);
                        db.AddInParam("Comment", comment);
                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid1);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        db.AddInParam("Checke", "00001");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        db.AddInParam("draft", true);
                        // TEL receives DlyName and waybillcode the TravelNo.
                        // GetSoftFinishOrderList_BJZJC reads these two columns back as dlyname and
                        // dlyno.
                        db.AddInParam("TEL", docorder.DlyName);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("OrderId", 0);
                        db.AddInParam("waybillcode", docorder.TravelNo);
                        db.AddInParam("totalinmoney", 0);
                        // totalmoney and totalqty start as the order's FinalFee and ItemsQty. Once
                        // every line is written they are overwritten with the sums of the lines'
                        // tax-included totals and quantities.
                        db.AddInParam("totalmoney", docorder.FinalFee);
                        db.AddInParam("totalqty", docorder.ItemsQty);
                        db.AddInParam("ifcheck", "f");
                        db.AddInParam("ptypeid", "");
                        db.AddInParam("ktypeid2", "");
                        db.AddInParam("ktypeid3", "");
                        db.AddInParam("vipCZMoney", 0);
                        db.AddInParam("checkTime", DateTime.Now);
                        db.AddInParam("IfAudit", "");
                        db.AddInParam("Assessor", "");
                        db.AddInParam("Audit_explain", "366ecTH_" + docorder.OrderID + "_" + docorder.RID);
                        db.AddInParam("OtherInOutType", "-1");
                        db.AddInParam("CID", 1);
                        // DealBTypeID repeats the resolved customer, as btypeid does.
                        db.AddInParam("DealBTypeID", btypeid);
                        db.AddInParam("Ntotalmoney", docorder.FinalFee);
                        // ATypeID1 takes the account from GetAtypeid, which is an empty string
                        // when BillAtype has no row for type 45 and this branch.
                        db.AddInParam("ATypeID1", atypeid1);
                        // Unlike the top-up insert, alertday is the literal 3 here, and
                        // DealBTypeID, Ntotalmoney and ATypeID1 come from parameters.
                        string strInsert = @"INSERT INTO [BillIndex] 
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
                        #endregion
                        //插订单头
                        bool bo = db.ExecSQL(strInsert);
                        //返回NO，订单头插入失败
                        if (!bo)
                        {
                            // A failed header insert skips the items and leads to the rollback
                            // below.
                            iserro = true;
                        }
                        else
                        {
                            //获取刚插入的订单头单据编号
                            string billNumberId = "";
                            db.AddInParam("billcode", "366ecTH_" + docorder.OrderID + "_" + docorder.RID);
                            db.AddInParam("BillType", ordervchtype);
                            // Reads the new header's billNumberId back by code and type, taking
                            // the highest billNumberId if several rows match.
                            DataTable billdata = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            // A header that cannot be read back sets iserro, but the item loop
                            // below still runs. The rollback then undoes whatever the loop wrote.
                            if (billdata == null || billdata.Rows.Count == 0)
                            {
                                //如果没有取到订单头，退出
                                iserro = true;
                            }
                            else
                            {
                                //取到了订单头单据编号，准备插订单表体
                                billNumberId = billdata.Rows[0]["billNumberId"].ToString();
                            }
                                //返回无表体数据
                                List<OrderItemInfo> items = docorder.OrderItems;
                                // A return with no items is rolled back, and its RID is not
                                // reported.
                                if (items == null || items.Count == 0)
                                {
                                    iserro = true;
                                }
                                else
                                {
                                    #region 订单表体
                                    //商品合计
                                    decimal alltotal = 0;
                                    // Running sums over the lines actually inserted: alltotal adds
                                    // each line's tax-included total and allqty its quantity. They
                                    // replace the header figures only when no item failed.
                                    decimal allqty = 0;
                                    foreach (OrderItemInfo item in items)
                                    {
                                        string ptypeid = "";
                                        // Each item is matched to an ERP product by its ProductNo,
                                        // and the product's ProductID becomes ptypeid on the line.
                                        ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                        if (pinfo == null)
                                        {
                                            // An unknown product counts as an error and is written
                                            // to the failed-orders record with the order, goods
                                            // and product IDs, a reason text and the order date as
                                            // yyyy-MM-dd. The remaining items are still processed,
                                            // but the whole return will roll back.
                                            erorcount++;
                                             new Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(docorder.OrderID,item.Goods.GoodsID.ToString(),item.Goods.ProductID.ToString(), si.AppKey,"商品编码为："+item.Goods.ProductNo+"的商品在管家婆软件里不存在,退货单插入失败",docorder.CreateTime.ToString("yyyy-MM-dd"));
                                        }
                                        else
                                        {
                                            ptypeid = pinfo.ProductID.ToString();
                                            // unitsId is the product's base unit from
                                            // GetCurrentPtypeUnitID, or "0" when no unit row
                                            // matches; it is written to UnitID.
                                            string unitsId = GetCurrentPtypeUnitID(db, ptypeid);
                                            DataTable table = GetCurrentPtypeMUnitID(db, ptypeid);
                                            string productMunitID = "0";
                                            string productMqty = "1";
                                            string productMRate = "1";
                                            // Without a sale-unit row, the sale unit is the base
                                            // unit, the sale quantity is the item Qty and the rate
                                            // is 1.
                                            if (table == null || table.Rows.Count == 0)
                                            {
                                                productMunitID = unitsId;
                                                productMqty = item.Qty.ToString();
                                                productMRate = "1";
                                            }
                                            else
                                            {
                                                // With a sale-unit row, MQty is Qty divided by that
                                                // unit's rate with two decimals, e.g. Qty 12 at rate
                                                // 6 gives "2.00" and Qty 10 at rate 3 gives "3.33".
                                                // A rate of 0 throws DivideByZeroException and sends
                                                // the return to the catch block.
                                                productMunitID = table.Rows[0]["unitsid"].ToString();
                                                productMqty = (item.Qty/decimal.Parse(table.Rows[0]["rate"].ToString())).ToString("0.00");
                                                productMRate = table.Rows[0]["rate"].ToString();
                                            }
                                            #region 订单表体
                                            db.AddInParam("MUnitID", productMunitID);
                                            db.AddInParam("MQty", productMqty);
                                            db.AddInParam("MUnitRate", productMRate);
                                            db.AddInParam("billNumberID", billNumberId);
                                            db.AddInParam("ptypeid", ptypeid);
                                            db.AddInParam("qty", item.Qty);

                                            //建立以下新字段
                                            db.AddInParam("discount", 1);
                                            // Every return line gets discount 1 and cost price 0.
                                            db.AddInParam("costprice", 0);
                                            db.AddInParam("goodsno", 0); 

                                            #region 含税价处理
                                            decimal productTaxPrice = 0;
                                            decimal productTaxTotal = 0;
                                            string tax = item.Tax;
                                            // A missing or zero item tax ("0" or "0.00") is
                                            // replaced by the shop's importordertax when that is
                                            // set to something other than "0"; otherwise the tax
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
                                            // With a zero tax, the tax-included price and total
                                            // equal the plain ones and both tax amounts are 0. Any
                                            // other value is parsed as a percentage and added on
                                            // top, e.g. Price 100 and Total 200 at "13" give
                                            // TaxPrice 113, TaxTotal 226 and TaxMoney 26. A text
                                            // such as "0.0" fails the string checks but gives the
                                            // same numbers through the else branch, and a
                                            // non-numeric tax makes decimal.Parse throw.
                                            if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                            {
                                                productTaxPrice = item.Price;
                                                productTaxTotal = item.Total;
                                                db.AddInParam("TaxMoney", 0);
                                                db.AddInParam("NTaxMoney", 0);
                                            }
                                            else
                                            {
                                                productTaxPrice = item.Price + item.Price * decimal.Parse(tax) / 100;
                                                productTaxTotal = item.Total + item.Total * decimal.Parse(tax) / 100;
                                                db.AddInParam("TaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                db.AddInParam("NTaxMoney", item.Total * decimal.Parse(tax) / 100);
                                            }
                                            #endregion

                                            // The plain sale, discount and N-prefixed columns all
                                            // take the untaxed item Price and Total. Only
                                            // TaxPrice, TaxTotal, NTaxPrice, NTaxTotal and
                                            // MTaxPrice hold the tax-included figures.
                                            db.AddInParam("total", item.Total);
                                            db.AddInParam("DiscountPrice", item.Price);
                                            db.AddInParam("SalePrice", item.Price);
                                            db.AddInParam("NSalePrice", item.Price);
                                            db.AddInParam("NSaleTotal", item.Total);
                                            db.AddInParam("NDiscountPrice",  item.Price);
                                            db.AddInParam("NTotal", item.Total);
                                            
                                            db.AddInParam("NTaxPrice", productTaxPrice);
                                            db.AddInParam("NTaxTotal", productTaxTotal);

                                            db.AddInParam("MSalePrice", item.Price);
                                            db.AddInParam("MDiscountPrice", item.Price);
                                            db.AddInParam("MTaxPrice", productTaxPrice);
                                            // Prices per sale unit are the rate times the
                                            // per-base-unit price, e.g. rate 6, Price 10 and tax
                                            // 13 give CurMSalePrice 60 and CurMTaxPrice 67.8. If
                                            // productMRate cannot be parsed, both fall back to 0
                                            // instead of failing the line.
                                            decimal curMSalePrice = 0;
                                            decimal curMTaxPrice = 0;
                                                try
                                                {
                                                    curMSalePrice = decimal.Parse(productMRate) * item.Price;
                                                    curMTaxPrice = decimal.Parse(productMRate) * productTaxPrice;
                                                }
                                                catch
                                                {
                                                    curMSalePrice = 0;
                                                    curMTaxPrice = 0;
                                                }
                                                db.AddInParam("CurMSalePrice", curMSalePrice);
                                                db.AddInParam("CurMDiscountPrice", curMSalePrice);
                                                db.AddInParam("CurMTaxPrice", curMTaxPrice);
                                                db.AddInParam("TaxPrice", productTaxPrice);
                                                db.AddInParam("TaxTotal", productTaxTotal);

                                            // Each line's Comment is the header comment cut to 200
                                            // characters, so every line repeats the header text.
                                            db.AddInParam("Comment", comment.Length>200?comment.Substring(0,200):comment);

                                            db.AddInParam("IsUnit2", 0);
                                            db.AddInParam("InputCostPrice", 0);
                                            db.AddInParam("GoodsOrder", -1);
                                            db.AddInParam("GoodsCostPrice", -1);
                                            db.AddInParam("GoodsCostTotal", 0);
                                            db.AddInParam("SaleTotal", item.Total);
                                            db.AddInParam("Tax", tax);
                                            db.AddInParam("KTypeID",  ktypeid);
                                            db.AddInParam("Stypeid",  stypeid);
                                            // OutFactoryDate is the import time, not a value taken
                                            // from the return.
                                            db.AddInParam("OutFactoryDate", DateTime.Now);
                                            db.AddInParam("ItemID", 0);
                                            db.AddInParam("IsCombined", 0);
                                            // CargoID is the warehouse's cargo from
                                            // GetCurrentCargoID and UnitID is the base unit, while
                                            // MUnitID and MUnitRate above carry the sale unit.
                                            db.AddInParam("CargoID", cid);
                                            db.AddInParam("UnitID", unitsId);
                                            // Columns and values are matched by position. Any
                                            // column added here needs a value in the same position
                                            // and a parameter of that name added above.
                                            bool boitem = db.ExecSQL(@"insert into saleBackBill(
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
                                            // A failed line insert only increments erorcount. The
                                            // loop goes on, so later items are still tried before
                                            // the rollback.
                                            if (!boitem)
                                            {
                                                erorcount++;
                                            }
                                            else
                                            {
                                                // The totals grow only for lines that were written
                                                // and use the tax-included total, e.g. lines of 113
                                                // and 226 make alltotal 339.
                                                alltotal += productTaxTotal;
                                                allqty += item.Qty;
                                                // Each written line is also recorded as a successful
                                                // return, through the same db, with the bill code,
                                                // goods ID, product ID, AppKey and RID. If that
                                                // record fails, the line counts as an error and the
                                                // return rolls back.
                                                bool tui = new Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "366ecTH_" + docorder.OrderID + "_" + docorder.RID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey,docorder.RID);
                                                if (tui)
                                                {
                                                    if (erorcount <= 0)
                                                    {
                                                        rowscount++;
                                                    }
                                                }
                                                else
                                                {
                                                    erorcount++;
                                                }
                                            }
                                        }

                                    }
                                    //如果订单表体插入失败了，存储出错
                                    if (erorcount > 0)
                                    {
                                        // Any item error marks the whole return as failed, so a
                                        // return is committed with all of its lines or with none
                                        // of them.
                                        iserro = true;
                                    }
                                    else
                                    {
                                        // With every item written, the header's totalmoney,
                                        // Ntotalmoney and totalqty are replaced by the line sums,
                                        // e.g. alltotal 339 and allqty 3 for lines of 1 and 2
                                        // units. The update runs before the commit, inside the
                                        // same transaction.
                                        db.AddInParam("_alltotal", alltotal);
                                        db.AddInParam("_allqty", allqty);
                                        db.AddInParam("billNumberId", billNumberId);
                                        db.ExecSQL("update BillIndex set totalmoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");
                                    }
                                    #endregion
                                }
                        }
                        //如果存储出错，回滚，否则提交
                        if (iserro)
                        {
                            // An error flag undoes the header, the lines and the success records
                            // written on this db for this return.
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                            // The RID is reported only when the return was committed.
                            returnresult = returnresult + docorder.RID + ",";
                        }
                        #endregion

                    }
                    else
                    {
                        // Returns found by the duplicate check are reported as done without
                        // writing anything again.
                        returnresult = returnresult + docorder.RID + ",";
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. The RID is left out of the result, and an open
                    // transaction is rolled back.
                    ILog log = LogHelper.GetLogger();
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                    if (tranOpen) db.RollbackTransaction();
                }

            }
            // The comma-joined RIDs go through StringHelper.LostStr with "," before being
            // returned.
            returnresult = StringHelper.LostStr(returnresult, ",");
            return returnresult;
        }

        /// <summary>
        /// Finds the account tied to a bill type and branch in BillAtype, taking the first row the
        /// query returns, and returns its AtypeId, or an empty string when there is no row. The
        /// return import and the sales-bill path write the result to ATypeID1.
        /// </summary>
        public string GetAtypeid(IDataBase db,string _stypeid , string billtype )
        {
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


        /// <summary>
        /// Imports web orders and returns an XML document with one Order element per order,
        /// carrying its OrderId and a status code. When si.softordertype is "1", this method writes
        /// order bills to OrderIndex and OrderBill itself. Any other value hands the whole list to
        /// InsertOrderChuKuDan_ERP1, which writes sales bills to BillIndex and SaleBill instead.
        /// </summary>
        public override string ImportOrder(IDataBase db, List<OrderInfo> li, ShopInfo si ,string source)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            if(si.softordertype=="1"){
            string returnresult = "";
            int rowscount = 0;
            // isnrtall wraps the collected Order elements in the XML root, and notrtall formats
            // one element from an order ID and a status.
            string isnrtall = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
            string notrtall = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>"; 
            System.Text.StringBuilder iusert = new System.Text.StringBuilder();
            // The bill type comes from the config for this shop rather than a fixed code, and it
            // is used for both the duplicate check and the header.
            string ordervchtype = ECSyncFactory.GetConfig().GetVchType(si);
             // The loop and the XML follow the list that InterruptOrders returns, not li as it was
             // passed in.
             li = InterruptOrders(li);
            foreach (OrderInfo o in li)
            {
                // Orders whose OrderType is "rede" are written by InsertOrderZengSongDan_ERP, and
                // its returned text is appended as is, with no status element added here.
                if (o.OrderType.ToString() == "rede")
                {
                    iusert.Append( InsertOrderZengSongDan_ERP(db, o, si,source));
                }
                else
                {
                    // Status starts at "1", which is left only for orders committed or already
                    // present. A header failure or exception sets "5", no items "6" and item
                    // errors "2". A later assignment overrides an earlier one, so a header that
                    // cannot be read back followed by item errors ends as "2".
                    string ststus = "1";
                    bool tranOpen = false;
                    try
                    {


                    int erorcount = 0;
                    #region 单据头和表体数据插入
                    //1.判断此单据是否已经插入过
                    //插入订单头
                    db.AddInParam("billcode", source + o.OrderID);
                    // The bill code is the caller's source prefix plus OrderID, e.g. source "S-"
                    // and OrderID "1001" give "S-1001". It is looked up in OrderIndex with the
                    // shop's bill type.
                    db.AddInParam("BillType", ordervchtype);
                    DataTable orderdata = db.GetDataTable("select billcode from OrderIndex where billcode=@billcode and BillType=@BillType");
                    // A null or empty result means the order is new; otherwise it is skipped with
                    // status "1".
                    if (orderdata == null || orderdata.Rows.Count == 0)
                    {
                        

                            bool iserro = false;
                        //基础资料初始化
                        db.BeginTransaction();//开启事务
                        tranOpen = true;
                        string period = ECSyncFactory.GetConfig().GetPeriod(db);
                        string dtypeid = si.DtypeID;
                        string stypeid = si.StypeID;


                        #region 客户
                        // Customer, employee and warehouse are resolved as in the return import:
                        // each code is looked up, and an empty code or no match falls back to the
                        // shop's default.
                        string btypeid = "";
                        //获取客户信息
                        if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                        {
                            btypeid = si.BtypeID;
                        }
                        else
                        {
                            BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                            if (btypeinfo == null)
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                btypeid = btypeinfo.BtypeID;
                            }
                        }
                        #endregion

                        #region 经办人
                        string etypeid1 = "";
                        //获取经手人信息
                        if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                        {
                            etypeid1 = si.EtypeID;
                        }
                        else
                        {
                            EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                            if (einfo == null)
                            {
                                etypeid1 = si.EtypeID;
                            }
                            else
                            {
                                etypeid1 = einfo.EtypeID;
                            }
                        }
                        #endregion

                        #region 仓库
                        string ktypeid = "";
                        //获取仓库
                        if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                        {
                            ktypeid = si.KtypeID;
                        }
                        else
                        {
                            KtypeInfo kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                            if (kinfo == null)
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                ktypeid = kinfo.KtypeID;
                                // A matched warehouse also switches the branch to the warehouse's
                                // StypeID, which is then used for the header and every line.
                                stypeid = kinfo.StypeID;
                            }
                        }
                        #endregion
                        // Read after the warehouse step so that the cargo belongs to the resolved
                        // warehouse; it is "1" when CargoType has none.
                        string cid = GetCurrentCargoID(db, ktypeid);
                        #region 订单头

                        db.AddInParam("BillCode", source + o.OrderID);
                        db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));

                        db.AddInParam("BillType", ordervchtype);

                        // Explain keeps at most 150 characters of BuyerMemo here, against 200 in
                        // the return import.
                        string explain = o.BuyerMemo;
                        if (explain.Length > 150) explain = explain.Substring(0, 150);
                        db.AddInParam("Explain", explain);

                        
                        // Built the same way as in the return import, starting with the payment
                        // field. The order of the fields in the text follows these if blocks.
                        string comment = "366ec:";
                        if (si.payname == "1")
                        {
                            comment = comment + "付款方式：" + o.PayName + " ";
                        }
                        if (si.orderno == "1")
                        {
                            comment = comment + "订单号：" + o.OrderID + " ";
                        }
                        if (si.shouhuoren == "1")
                        {
                            comment = comment + "收货人：" + o.AddName + " ";
                        }
                        if (si.shouhuorenmobile == "1")
                        {
                            comment = comment + "手机：" + o.AddMobile + " ";
                        }
                        if (si.shouhuorentel == "1")
                        {
                            comment = comment + "电话：" + o.AddTel + " ";
                        }
                        if (si.shouhuorenaddress == "1")
                        {
                            comment = comment + "收货地址：" + o.AddAddr + " ";
                        }
                        if (si.peisong == "1")
                        {
                            comment = comment + "配送方式：" + o.DlyName + o.DeliveryTime + " ";
                        }
                        if (si.wuliufee == "1")
                        {
                            comment = comment + "物流配送费：" + o.DlyFee + " ";
                        }
                        if (si.whichshop == "1")
                        {
                            comment = comment + "来源店铺：" + si.ShopName + " ";
                        }
                        if (si.jingshouren == "1")
                        {
                            comment = comment + "经手人：" + o.Employee + " ";
                        }
                        if (si.yundanhao == "1")
                        {
                            comment = comment + "运单号：" + o.TravelNo + " ";
                        }

                        if (ValidationHelper.IsNullOrEmpty(comment))
                        {
                            comment = "网店销售订货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee;
                        }
                        comment = SubOrderCommentLength(comment, 250);
                        //把“积分换购”相关的订单备注到ERP系统的订单备注里面去
                        if (o.BuyerMemo.Contains("积分换购"))
                        {
                            // The marker is appended after SubOrderCommentLength, so a comment
                            // already at the 250 limit grows past it by the marker's length.
                            comment = comment + "【积分换购】";
                        }
                        
                        db.AddInParam("Comment", comment);

                        db.AddInParam("BtypeId", btypeid);
                        db.AddInParam("EtypeId", etypeid1);
                        db.AddInParam("Ktypeid", ktypeid);
                        db.AddInParam("STypeID", stypeid);
                        // New order headers get Checked "0" and BillStatus 0. Checke holds the
                        // resolved employee ID, unlike the top-up and return imports, which write
                        // "00001".
                        db.AddInParam("Checked", "0");
                        db.AddInParam("Period", period);
                        db.AddInParam("RedWord", "0");
                        db.AddInParam("DtypeId", dtypeid);
                        // ReachDate is today's date at import time, formatted as yyyy-MM-dd.
                        db.AddInParam("ReachDate", DateTime.Now.ToString("yyyy-MM-dd"));
                        // TEL holds DlyName and WayBillCode the TravelNo, the same layout the
                        // BillIndex paths use.
                        db.AddInParam("TEL", o.DlyName);
                        db.AddInParam("Checke", etypeid1);
                        db.AddInParam("PackWay", "");
                        db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                        db.AddInParam("BillStatus", 0);
                        db.AddInParam("GoodsNumber", "");
                        db.AddInParam("etypeid2", "");
                        db.AddInParam("WayMode", "");
                        db.AddInParam("WayBillCode", o.TravelNo);
                        db.AddInParam("CustomerTotal", 0);
                        // TotalMoney and TotalQty start from FinalFee and ItemsQty and are
                        // replaced by the line sums after the items are written.
                        db.AddInParam("TotalMoney", o.FinalFee);
                        db.AddInParam("TotalQty", o.ItemsQty);
                        db.AddInParam("CID", 1);
                        db.AddInParam("DealBTypeID", btypeid);
                        db.AddInParam("Ntotalmoney", o.FinalFee);
                        // Columns and values are matched by position. BillStatus, etypeid2,
                        // WayMode, GoodsNumber and CustomerTotal are bound as zeros or empty
                        // strings.
                        string strInsert = @"INSERT INTO [OrderIndex] 
                                                          ([btypeid],
                                                          [etypeId],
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
                        //插订单头
                        bool bo = db.ExecSQL(strInsert);
                        //返回NO，订单头插入失败
                        if (!bo)
                        {
                            // A failed header insert gives status "5" and skips the items.
                            ststus = "5";
                            iserro = true;
                        }
                        else
                        {
                            //获取刚插入的订单头单据编号
                            string billNumberId = "";
                            db.AddInParam("billcode", source + o.OrderID);
                            db.AddInParam("BillType", ordervchtype);
                            // The new header is read back from OrderIndex by code and type,
                            // highest billNumberId first.
                            DataTable billdata = db.GetDataTable("select top 1 billNumberId from OrderIndex where billcode=@billcode and BillType=@BillType order by billNumberId desc");
                            // Not finding it sets status "5" and iserro, but the item loop below
                            // still runs, and its own outcome may overwrite the status.
                            if (billdata == null || billdata.Rows.Count == 0)
                            {
                                //如果没有取到订单头，退出
                                iserro = true;
                                ststus = "5";
                            }
                            else
                            {
                                //取到了订单头单据编号，准备插订单表体
                                billNumberId = billdata.Rows[0]["billNumberId"].ToString();
                            }
                                //返回无表体数据
                                List<OrderItemInfo> items = o.OrderItems;
                                if (items == null || items.Count == 0)
                                {
                                    iserro = true;
                                    // An order with no items is rolled back with status "6", and
                                    // its OrderID still appears in the XML with that status.
                                    ststus = "6";
                                }
                                else
                                {
                                    #region 订单表体
                                    //商品合计
                                    decimal alltotal = 0;
                                    decimal allqty = 0;
                                    // Collects the codes of unknown products, comma-separated,
                                    // e.g. "P1" after the first miss and "P1,P2" after the second,
                                    // for one failure note per order.
                                    string productNoIsnt = "";
                                    foreach (OrderItemInfo item in items)
                                    {
                                        string ptypeid = "";
                                        ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                        if (pinfo == null)
                                        {
                                            erorcount++;
                                            productNoIsnt += productNoIsnt.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                            // continue skips the rest of this item, so an unknown
                                            // product writes no line, but the remaining items are
                                            // still tried.
                                            continue;
                                        }
                                        else
                                        {
                                            ptypeid = pinfo.ProductID.ToString();

                                                // Same unit handling as the return import: the base
                                                // unit goes to UnitID, and the sale unit, when
                                                // present, sets MUnitID and MUnitRate.
                                                string unitsId = GetCurrentPtypeUnitID(db, ptypeid);
                                                DataTable table = GetCurrentPtypeMUnitID(db, ptypeid);
                                                string productMunitID = "0";
                                                string productMqty = "1";
                                                string productMRate = "1";
                                                if (table == null || table.Rows.Count == 0)
                                                {
                                                    productMunitID = unitsId;
                                                    productMqty = item.Qty.ToString();
                                                    productMRate = "1";
                                                }
                                                else
                                                {
                                                    productMunitID = table.Rows[0]["unitsid"].ToString();
                                                    // MQty is Qty over the sale-unit rate with two
                                                    // decimals, e.g. 5 at rate 2 gives "2.50". A rate of
                                                    // 0 throws and gives status "5" through the catch
                                                    // block.
                                                    productMqty = (item.Qty / decimal.Parse(table.Rows[0]["rate"].ToString())).ToString("0.00");
                                                    productMRate = table.Rows[0]["rate"].ToString();
                                                }
                                                #region 订单表体
                                                db.AddInParam("MUnitID", productMunitID);
                                                db.AddInParam("MQty", productMqty);
                                                db.AddInParam("MUnitRate", productMRate);

                                                

                                                db.AddInParam("billNumberID", billNumberId);
                                                db.AddInParam("ptypeid", ptypeid);
                                                db.AddInParam("qty", item.Qty);
                                                db.AddInParam("price", item.Price);
                                                // ReachQty, PassQty, Checked and IsUnit2 start at 0
                                                // for a new order line.
                                                db.AddInParam("ReachQty", 0);
                                                // The line comment is the item's ItemMemo, empty
                                                // when it is null and cut to 100 characters when it
                                                // is longer.
                                                db.AddInParam("Comment", item.ItemMemo == null ? "" : (item.ItemMemo.Length > 100 ? item.ItemMemo.Substring(0, 100) : item.ItemMemo == null ? "" : item.ItemMemo));
                                                db.AddInParam("Checked", 0);
                                                db.AddInParam("TeamNO1", "");
                                                db.AddInParam("PassQty", 0);

                                                db.AddInParam("IsUnit2", 0);

                                                db.AddInParam("Discount", 1);

                                                #region 建立以下新字段
                                                //建立以下新字段                                                                                          

                                                #region 含税价处理
                                                decimal productTaxPrice = 0;
                                                decimal productTaxTotal = 0;
                                                string tax = item.Tax;
                                                // The tax rule matches the return import: an empty
                                                // or zero item tax takes the shop's importordertax
                                                // when that is set, and a non-zero rate is added on
                                                // top of Price and Total as a percentage, e.g. Total
                                                // 50 at "6" gives TaxTotal 53 and TaxMoney 3.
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
                                                    productTaxPrice = item.Price;
                                                    productTaxTotal = item.Total;
                                                    db.AddInParam("TaxMoney", 0);
                                                    db.AddInParam("NTaxMoney", 0);
                                                }
                                                else
                                                {
                                                    productTaxPrice = item.Price + item.Price * decimal.Parse(tax) / 100;
                                                    productTaxTotal = item.Total + item.Total * decimal.Parse(tax) / 100;
                                                    db.AddInParam("TaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                    db.AddInParam("NTaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                }
                                                #endregion


                                                // The plain and N-prefixed price and total columns
                                                // hold the untaxed item values, while NTaxPrice and
                                                // NTaxTotal hold the tax-included ones.
                                                db.AddInParam("total", item.Total);
                                                db.AddInParam("DiscountPrice", item.Price);
                                                db.AddInParam("SalePrice", item.Price);
                                                db.AddInParam("NSalePrice", item.Price);
                                                db.AddInParam("NSaleTotal", item.Total);
                                                db.AddInParam("NDiscountPrice", item.Price);
                                                db.AddInParam("NTotal", item.Total);
                                                db.AddInParam("NTaxPrice", productTaxPrice);
                                                db.AddInParam("NTaxTotal", productTaxTotal);

                                                db.AddInParam("MSalePrice", item.Price);
                                                db.AddInParam("MDiscountPrice",item.Price);
                                                db.AddInParam("MTaxPrice", productTaxPrice);
                                                decimal curMSalePrice = 0;
                                                decimal curMTaxPrice = 0;
                                                    try
                                                    {
                                                        // The per-sale-unit prices scale by the rate as in
                                                        // the return import, e.g. rate 2 and Price 8 give
                                                        // CurMSalePrice 16. A rate that fails to parse
                                                        // leaves both at 0.
                                                        curMSalePrice = decimal.Parse(productMRate) * item.Price;
                                                        curMTaxPrice = decimal.Parse(productMRate) * productTaxPrice;
                                                    }
                                                    catch
                                                    {
                                                        curMSalePrice = 0;
                                                        curMTaxPrice = 0;
                                                    }
                                                    db.AddInParam("CurMSalePrice", curMSalePrice);
                                                    db.AddInParam("CurMDiscountPrice", curMSalePrice);
                                                    db.AddInParam("CurMTaxPrice", curMTaxPrice);
                                                    db.AddInParam("TaxPrice", productTaxPrice);
                                                    db.AddInParam("TaxTotal", productTaxTotal);

                                                #endregion
                                                db.AddInParam("SaleTotal", item.Total);
                                                db.AddInParam("Tax", tax);
                                                db.AddInParam("KTypeID", ktypeid);
                                                db.AddInParam("Stypeid", stypeid);
                                                // The From, Request and Reach link columns are 0, so
                                                // the new line is not tied to any earlier bill.
                                                db.AddInParam("FromBillNumberID", 0);
                                                db.AddInParam("FromBillID", 0);
                                                db.AddInParam("ReachTotal", 0);
                                                db.AddInParam("ReachTaxTotal", 0);
                                                db.AddInParam("RequestBillNumberID", 0);
                                                db.AddInParam("RequestBillID", 0);
                                                db.AddInParam("ItemID", 0);
                                                db.AddInParam("IsCombined", 0);
                                                // CargoID comes from the resolved warehouse and
                                                // UnitID is the base unit from
                                                // GetCurrentPtypeUnitID.
                                                db.AddInParam("CargoID",  cid);
                                                db.AddInParam("UnitID", unitsId);
                                                // Columns and values are matched by position, as in
                                                // the other line inserts.
                                                bool boitem = db.ExecSQL(@"insert into OrderBill(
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
                                                // A failed line insert counts as an item error, and
                                                // the remaining items are still tried.
                                                if (!boitem)
                                                {

                                                    erorcount++;
                                                }
                                                else
                                                {
                                                    // Only written lines add to the totals, using the
                                                    // tax-included line total.
                                                    alltotal += productTaxTotal;
                                                    allqty += item.Qty;
                                                    // Each written line is recorded as a successful
                                                    // order item with the bill code, goods ID, product
                                                    // ID and AppKey. A false result counts as an error
                                                    // and rolls the order back.
                                                    bool ord = new Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey);
                                                    if (ord)
                                                    {
                                                        if (erorcount <= 0)
                                                        {
                                                            rowscount++;

                                                        }
                                                    }
                                                    else
                                                    {
                                                        erorcount++;
                                                    }
                                                }
                                        }
                                    }
                                    //如果订单表体插入失败了，存储出错
                                    if (erorcount > 0)
                                    {
                                        // Item errors give status "2". When some product codes
                                        // were unknown, one failure note lists them all with the
                                        // order ID, AppKey and the order's CreateTime in its
                                        // default string form, and it is written before the
                                        // rollback below.
                                        iserro = true;
                                        ststus = "2";
                                        if (productNoIsnt.Trim().Length > 0) new Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + productNoIsnt + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                    }
                                    else
                                    {
                                        // With no item errors, the header's TotalMoney,
                                        // Ntotalmoney and totalqty are replaced by the sums of the
                                        // written lines, inside the same transaction and before
                                        // the commit.
                                        db.AddInParam("_alltotal", alltotal);
                                        db.AddInParam("_allqty", allqty);
                                        db.AddInParam("billNumberId", billNumberId);
                                        db.ExecSQL("update OrderIndex set TotalMoney=@_alltotal,Ntotalmoney=@_alltotal,totalqty=@_allqty where billNumberId=@billNumberId");
                                    }
                                    #endregion
                                }
                        }
                        //如果存储出错，回滚，否则提交
                        if (iserro)
                        {
                            db.RollbackTransaction();
                        }
                        else
                        {
                            db.CommitTransaction();
                        }
                        returnresult = returnresult + o.OrderID + ",";
                        #endregion

                    }
                    else
                    {
                        returnresult = returnresult + o.OrderID + ",";
                    }
                    }
                    catch (Exception ex)
                    {
                        ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);
                        // After an exception the status is "5". The transaction opened for the
                        // order is rolled back here.
                        ststus = "5";
                        if (tranOpen) db.RollbackTransaction();
                    }
                    // One Order element is appended for each non-"rede" order after its try/catch,
                    // so every such order gets a status whether it was written, skipped, failed or
                    // threw, e.g. <Order><OrderId>1001</OrderId><Status>2</Status></Order>.
                    iusert.AppendFormat(notrtall, o.OrderID, ststus);
                
                }
                
            }
            // The elements are placed inside the <Orders> root after the XML declaration. An empty
            // list gives just the root with no children.
            return string.Format(isnrtall, iusert.ToString());
            }
            else
            {
               // Any other softordertype goes to the sales-bill path. The null fallback above has
               // already run, so the call receives a database.
               return InsertOrderChuKuDan_ERP1(db,li,si,source);
            }
        }

        /// <summary>
        /// Returns the product's base unit: the PType_Units_Ext row whose UnitsId equals
        /// ptype.baseUnitId for this product, or "0" when there is none. Callers write it to UnitID
        /// and use it as the sale unit when no separate sale-unit row exists.
        /// </summary>
        private string GetCurrentPtypeUnitID(IDataBase db,string ptypeid)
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
        /// Returns the product's sale-unit row, the PType_Units_Ext row matching ptype.SaleUnitId,
        /// with its UnitsId and Rate, or null when there is none. Callers read unitsid and rate
        /// from row 0 and divide the item quantity by that rate.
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
        /// Writes each order as a sales bill in BillIndex and SaleBill and returns the same
        /// OrderId/Status XML as ImportOrder. When the shop's AppKey and AppSecret both equal the
        /// literal pair compared throughout, it works in a second mode: it stores the order ID in
        /// EC_OrderID_ECWeb, checks duplicates against that column, writes only the buyer memo as
        /// the comment and treats item prices as tax-included. Unlike the other order path, the
        /// header totals are not rewritten from the lines.
        /// </summary>
        protected string InsertOrderChuKuDan_ERP1(IDataBase db, List<OrderInfo> li, ShopInfo si, string source)
        {
            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
            {
                // Adds the nvarchar(500) column EC_OrderID_ECWeb to BillIndex when sysCOLUMNs has
                // no column of that name for the table, so the later lookup and insert that use it
                // can run. On later calls the IF finds the column and does nothing.
                string addeczdcolumn = @"IF(SELECT count(*) FROM sysCOLUMNs
            WHERE id = (SELECT id FROM sysobjects WHERE type='U' and name='BillIndex') and name = 'EC_OrderID_ECWeb')=0
            BEGIN
            ALTER TABLE BillIndex ADD EC_OrderID_ECWeb nvarchar(500) null
            END";
                db.ExecSQL(addeczdcolumn);
            }
            int rowscount = 0;
            string returnresult = "";
            string isnrtall = @"<?xml version=""1.0"" encoding=""UTF-8""?><Orders>{0}</Orders>";
            string notrtall = @"<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            System.Text.StringBuilder isauslldd = new System.Text.StringBuilder();
            string ordervchtype = ECSyncFactory.GetConfig().GetVchType(si);
            // InterruptOrders runs only when both AppKey and AppSecret differ from the pair. When
            // just one of them matches, the list is used as given, and every other pair check,
            // which needs both to match, takes the normal branch.
            if (si.AppKey != "YOUR_APP_KEY" && si.AppSecret != "YOUR_APP_SECRET")
            {
                li = InterruptOrders(li);
            }
            foreach (OrderInfo o in li)
            {
                if (o.OrderType.ToString() == "rede")
                {
                    isauslldd.Append(InsertOrderZengSongDan_ERP(db, o, si, source));
                }
                else
                {
                    // Status codes follow ImportOrder: "1" for committed or already present, "5"
                    // for a header failure or exception, "6" for no items and "2" for item errors.
                    string ststus = "1";
                    bool tranOpen = false;
                    try
                    {


                        int erorcount = 0;
                        #region 单据头和表体数据插入
                        //1.判断此单据是否已经插入过
                        //插入订单头
                        db.AddInParam("billcode", source + o.OrderID);
                        db.AddInParam("BillType", ordervchtype);
                        DataTable orderdata;
                        // In pair mode an existing bill is found by the stored order ID in
                        // EC_OrderID_ECWeb, otherwise by BillCode. Both use the same source +
                        // OrderID value and the shop's bill type.
                        if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                        {
                            orderdata = db.GetDataTable("select billcode from BillIndex where EC_OrderID_ECWeb=@billcode and BillType=@BillType");
                        }
                        else
                        {
                            orderdata = db.GetDataTable("select billcode from BillIndex where BillCode=@billcode and BillType=@BillType");
                        }

                        if (orderdata == null || orderdata.Rows.Count == 0)
                        {


                            bool iserro = false;
                            //基础资料初始化
                            db.BeginTransaction();//开启事务
                            tranOpen = true;
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;


                            #region 客户
                            // Customer, employee and warehouse are resolved with the same
                            // lookup-then-shop-default rule as the other imports.
                            string btypeid = "";
                            //获取客户信息
                            if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo btypeinfo = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                if (btypeinfo == null)
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    btypeid = btypeinfo.BtypeID;
                                }
                            }
                            #endregion

                            #region 经办人
                            string etypeid1 = "";
                            //获取经手人信息
                            if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                            {
                                etypeid1 = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo einfo = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                if (einfo == null)
                                {
                                    etypeid1 = si.EtypeID;
                                }
                                else
                                {
                                    etypeid1 = einfo.EtypeID;
                                }
                            }
                            #endregion

                            #region 仓库
                            string ktypeid = "";
                            //获取仓库
                            if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo kinfo = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                if (kinfo == null)
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    ktypeid = kinfo.KtypeID;
                                    // A matched warehouse replaces the branch, which then feeds
                                    // GetAtypeid, the header and every line.
                                    stypeid = kinfo.StypeID;
                                }
                            }
                            #endregion

                            //对应开票账户
                            string atypeid = GetAtypeid(db, stypeid, ordervchtype);
                            // GetAtypeid uses the shop's bill type and the branch after the
                            // warehouse step; the result is written to ATypeID1, and the cargo
                            // comes from the resolved warehouse.
                            string cid = GetCurrentCargoID(db, ktypeid);
                            #region 订单头

                            db.AddInParam("BillCode", source + o.OrderID);
                            db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));

                            db.AddInParam("BillType", ordervchtype);

                            string explain = o.BuyerMemo;
                            // BuyerMemo is cut to 150 characters. In pair mode it becomes the
                            // whole comment after the prefix, otherwise it is written to Explain.
                            if (explain.Length > 150) explain = explain.Substring(0, 150);


                            // The same labelled fields as ImportOrder, except that the payment
                            // field comes last here, so the text order differs between the two
                            // paths.
                            string comment = "366ec:";
                            if (si.orderno == "1")
                            {
                                comment = comment + "订单号：" + o.OrderID + " ";
                            }
                            if (si.shouhuoren == "1")
                            {
                                comment = comment + "收货人：" + o.AddName + " ";
                            }
                            if (si.shouhuorenmobile == "1")
                            {
                                comment = comment + "手机：" + o.AddMobile + " ";
                            }
                            if (si.shouhuorentel == "1")
                            {
                                comment = comment + "电话：" + o.AddTel + " ";
                            }
                            if (si.shouhuorenaddress == "1")
                            {
                                comment = comment + "收货地址：" + o.AddAddr + " ";
                            }
                            if (si.peisong == "1")
                            {
                                comment = comment + "配送方式：" + o.DlyName + o.DeliveryTime + " ";
                            }
                            if (si.wuliufee == "1")
                            {
                                comment = comment + "物流配送费：" + o.DlyFee + " ";
                            }
                            if (si.whichshop == "1")
                            {
                                comment = comment + "来源店铺：" + si.ShopName + " ";
                            }
                            if (si.jingshouren == "1")
                            {
                                comment = comment + "经手人：" + o.Employee + " ";
                            }
                            if (si.yundanhao == "1")
                            {
                                comment = comment + "运单号：" + o.TravelNo + " ";
                            }
                            if (si.payname == "1")
                            {
                                comment = comment + "付款方式：" + o.PayName + " ";
                            }

                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = "网店销售订货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee;
                            }
                            comment = SubOrderCommentLength(comment, 250);
                            //把“积分换购”相关的订单备注到ERP系统的订单备注里面去
                            if (o.BuyerMemo.Contains("积分换购"))
                            {
                                comment = comment + "【积分换购】";
                            }
                            // In pair mode Explain is empty and Comment is the fixed prefix plus
                            // the truncated buyer memo, so the labelled comment and the marker
                            // built above are not written. Otherwise Explain and Comment get the
                            // memo and the built comment.
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                db.AddInParam("Explain", "");
                                db.AddInParam("Comment", "366ec:"+explain);
                            }
                            else
                            {
                                db.AddInParam("Explain", explain);
                                db.AddInParam("Comment", comment);
                            }


                            db.AddInParam("BtypeId", btypeid);
                            db.AddInParam("EtypeId", etypeid1);
                            db.AddInParam("Ktypeid", ktypeid);
                            db.AddInParam("STypeID", stypeid);
                            // Checke holds the resolved employee ID, as in ImportOrder.
                            db.AddInParam("Checke", etypeid1);
                            db.AddInParam("Period", period);
                            db.AddInParam("RedWord", "0");
                            db.AddInParam("DtypeId", dtypeid);
                            db.AddInParam("draft", true);
                            db.AddInParam("TEL", o.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("Tax", string.IsNullOrEmpty(si.importordertax) ? "0" : si.importordertax);
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", o.TravelNo);
                            // The header total is FinalFee plus PmtFee plus CouponFaceValue, e.g.
                            // 90 + 6 + 4 = 100, and PmtFee plus CouponFaceValue (10 here) is
                            // stored as preferencemoney and NPreferenceMoney. This figure stays on
                            // the header, because the line sums are not written back in this path.
                            db.AddInParam("totalmoney", o.FinalFee + o.PmtFee + o.CouponFaceValue);
                            db.AddInParam("totalinmoney", 0);
                            db.AddInParam("totalqty", o.ItemsQty);

                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("ptypeid", "");
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ktypeid3", "");
                            db.AddInParam("vipCZMoney", 0);
                            db.AddInParam("checkTime", DateTime.Now);
                            db.AddInParam("IfAudit", "");
                            db.AddInParam("Assessor", "");
                            db.AddInParam("Audit_explain", source + o.OrderID);
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                // The EC_OrderID_ECWeb parameter is only added in pair mode,
                                // matching the insert text below, which lists that column only in
                                // that mode.
                                db.AddInParam("EC_OrderID_ECWeb", source + o.OrderID);
                            }
                            db.AddInParam("OtherInOutType", "-1");
                            db.AddInParam("CID", 1);
                            db.AddInParam("DealBTypeID", btypeid);
                            db.AddInParam("atypeid", atypeid);
                            db.AddInParam("Ntotalmoney", o.FinalFee + o.PmtFee + o.CouponFaceValue);
                            db.AddInParam("preferencemoney", o.PmtFee + o.CouponFaceValue);
                            db.AddInParam("NPreferenceMoney", o.PmtFee + o.CouponFaceValue);
                            string strInsert = "";
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                // Pair-mode insert, with the same columns as the other branch plus
                                // EC_OrderID_ECWeb. Both set alertday to 9999, atypeid to an empty
                                // string, Rate to 1 and ATypeID1 from @atypeid.
                                strInsert = @"INSERT INTO [BillIndex] 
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
                                                          [DtypeId],                                   STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,atypeid,draft,CID,DealBTypeID,Ntotalmoney,ATypeID1,Rate,EC_OrderID_ECWeb,preferencemoney,NPreferenceMoney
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@atypeid,1,@EC_OrderID_ECWeb,@preferencemoney,@NPreferenceMoney)";
                            }
                            else
                            {
                                // Normal insert without EC_OrderID_ECWeb; the values line up with
                                // the column list by position.
                                strInsert = @"INSERT INTO [BillIndex] 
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
                                                          @DtypeId,                              @STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,@checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,9999,'',@draft,@CID,@DealBTypeID,@Ntotalmoney,@atypeid,1,@preferencemoney,@NPreferenceMoney)";
                            }
                            #endregion
                            //插订单头
                            bool bo = db.ExecSQL(strInsert);
                            //返回NO，订单头插入失败
                            if (!bo)
                            {
                                // A failed header insert gives status "5" and skips the items.
                                ststus = "5";
                                iserro = true;
                            }
                            else
                            {
                                //获取刚插入的订单头单据编号
                                string billNumberId = "";
                                db.AddInParam("billcode", source + o.OrderID);
                                // The new header is read back by bill code alone, without the
                                // bill-type filter used in the other imports, and the highest
                                // billNumberId with that code wins.
                                DataTable billdata = db.GetDataTable("select top 1 billNumberId from BillIndex where billcode=@billcode order by billNumberId desc");
                                // Not finding it sets status "5" and iserro, but the items below
                                // are still processed and may overwrite the status.
                                if (billdata == null || billdata.Rows.Count == 0)
                                {
                                    //如果没有取到订单头，退出
                                    iserro = true;
                                    ststus = "5";
                                }
                                else
                                {
                                    //取到了订单头单据编号，准备插订单表体
                                    billNumberId = billdata.Rows[0]["billNumberId"].ToString();
                                }
                                    //返回无表体数据
                                    List<OrderItemInfo> items = o.OrderItems;
                                    // An order with no items is rolled back with status "6".
                                    if (items == null || items.Count == 0)
                                    {
                                        iserro = true;
                                        ststus = "6";
                                    }
                                    else
                                    {
                                        #region 订单表体
                                        //商品合计
                                        decimal alltotal = 0;
                                        decimal allqty = 0;
                                        // Comma-separated list of unknown product codes for this
                                        // order, written as one failure note if the order fails.
                                        string productNoIsnt = "";
                                        string productids = "";
                                        foreach (OrderItemInfo item in items)
                                        {
                                            string ptypeid = "";
                                            ProductInfo pinfo = ECSyncFactory.GetProduct().GetProductInfo(db, item.Goods.ProductNo);
                                            if (pinfo == null)
                                            {
                                                erorcount++;
                                                productNoIsnt += productNoIsnt.Trim().Length == 0 ? item.Goods.ProductNo : "," + item.Goods.ProductNo;
                                                // An unknown product writes no line, and the loop
                                                // moves on to the next item.
                                                continue;
                                            }
                                            else
                                            {
                                                ptypeid = pinfo.ProductID.ToString();

                                                // Same base-unit and sale-unit handling as the other
                                                // imports, e.g. Qty 12 at sale-unit rate 6 gives
                                                // MQty "2.00".
                                                string unitsId = GetCurrentPtypeUnitID(db, ptypeid);
                                                DataTable table = GetCurrentPtypeMUnitID(db, ptypeid);
                                                string productMunitID = "0";
                                                string productMqty = "1";
                                                string productMRate = "1";
                                                if (table == null || table.Rows.Count == 0)
                                                {
                                                    productMunitID = unitsId;
                                                    productMqty = item.Qty.ToString();
                                                    productMRate = "1";
                                                }
                                                else
                                                {
                                                    productMunitID = table.Rows[0]["unitsid"].ToString();
                                                    productMqty = (item.Qty / decimal.Parse(table.Rows[0]["rate"].ToString())).ToString("0.00");
                                                    productMRate = table.Rows[0]["rate"].ToString();
                                                }
                                                #region 订单表体
                                                db.AddInParam("MUnitID", productMunitID);
                                                db.AddInParam("MQty", productMqty);
                                                db.AddInParam("MUnitRate", productMRate);



                                                db.AddInParam("billNumberID", billNumberId);
                                                db.AddInParam("ptypeid", ptypeid);
                                                db.AddInParam("qty", item.Qty);
                                                db.AddInParam("discount", 1);
                                                db.AddInParam("costprice", 0);
                                                db.AddInParam("goodsno", 0);

                                                #region 改过代码
                                                decimal productTaxPrice = 0;
                                                decimal productTaxTotal = 0;
                                                string tax = item.Tax;
                                                // An empty or zero item tax takes the shop's
                                                // importordertax when that is set to something other
                                                // than "0".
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
                                                // Pair mode treats Price and Total as tax-included:
                                                // total is Total / (1 + tax/100) and TaxMoney is
                                                // that amount times tax/100, e.g. Total 113 at "13"
                                                // gives total 100 and TaxMoney 13, while TaxPrice
                                                // and TaxTotal keep 113. The zero-tax test is not
                                                // applied here; a tax of "0" divides by 1 and gives
                                                // TaxMoney 0.
                                                if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                                                {
                                                    //含税价Price,含税总价Total    不含税NPrice, NTotal
                                                    productTaxPrice = item.Price;
                                                    productTaxTotal = item.Total;
                                                    db.AddInParam("TaxMoney", (item.Total / (1 + decimal.Parse(tax) / 100) * decimal.Parse(tax) / 100));
                                                    db.AddInParam("NTaxMoney", (item.Total / (1 + decimal.Parse(tax) / 100) * decimal.Parse(tax) / 100));
                                                    db.AddInParam("total", (item.Total / (1 + decimal.Parse(tax) / 100)));
                                                }
                                                else
                                                {
                                                    // Normal mode adds the tax on top as the other paths
                                                    // do, e.g. Total 100 at "13" gives TaxTotal 113 and
                                                    // TaxMoney 13, and total keeps the untaxed item
                                                    // Total.
                                                    if (ValidationHelper.IsNullOrEmpty(tax) || tax == "0" || tax == "0.00")
                                                    {
                                                        productTaxPrice = item.Price;
                                                        productTaxTotal = item.Total;
                                                        db.AddInParam("TaxMoney", 0);
                                                        db.AddInParam("NTaxMoney", 0);
                                                    }
                                                    else
                                                    {
                                                        productTaxPrice = item.Price + item.Price * decimal.Parse(tax) / 100;
                                                        productTaxTotal = item.Total + item.Total * decimal.Parse(tax) / 100;
                                                        db.AddInParam("TaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                        db.AddInParam("NTaxMoney", item.Total * decimal.Parse(tax) / 100);
                                                    }
                                                    db.AddInParam("total", item.Total);
                                                }

                                                #endregion
                                                // Pair mode strips the tax from each plain price
                                                // column, e.g. Price 11.3 at "13" gives 10 for
                                                // SalePrice, DiscountPrice and the N and M sale
                                                // prices. The tax-included columns keep the item's
                                                // own Price and Total.
                                                if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                                                {
                                                    db.AddInParam("DiscountPrice", (item.Price / (1 + decimal.Parse(tax) / 100)));
                                                    db.AddInParam("SalePrice", (item.Price / (1 + decimal.Parse(tax) / 100)));
                                                    db.AddInParam("NSalePrice", (item.Price / (1 + decimal.Parse(tax) / 100)));
                                                    db.AddInParam("NSaleTotal", (item.Total / (1 + decimal.Parse(tax) / 100)));
                                                    db.AddInParam("NDiscountPrice", (item.Price / (1 + decimal.Parse(tax) / 100)));
                                                    db.AddInParam("NTotal", (item.Total / (1 + decimal.Parse(tax) / 100)));
                                                    db.AddInParam("NTaxPrice", productTaxPrice);
                                                    db.AddInParam("NTaxTotal", productTaxTotal);

                                                    db.AddInParam("MSalePrice", (item.Price / (1 + decimal.Parse(tax) / 100)));
                                                    db.AddInParam("MDiscountPrice", (item.Price / (1 + decimal.Parse(tax) / 100)));
                                                    db.AddInParam("MTaxPrice", productTaxPrice);
                                                }
                                                else
                                                {
                                                    // Normal mode writes the untaxed item values to the
                                                    // plain columns and the tax-added ones to the tax
                                                    // columns.
                                                    db.AddInParam("DiscountPrice", item.Price);
                                                    db.AddInParam("SalePrice", item.Price);
                                                    db.AddInParam("NSalePrice", item.Price);
                                                    db.AddInParam("NSaleTotal", item.Total);
                                                    db.AddInParam("NDiscountPrice", item.Price);
                                                    db.AddInParam("NTotal", item.Total);
                                                    db.AddInParam("NTaxPrice", productTaxPrice);
                                                    db.AddInParam("NTaxTotal", productTaxTotal);

                                                    db.AddInParam("MSalePrice", item.Price);
                                                    db.AddInParam("MDiscountPrice", item.Price);
                                                    db.AddInParam("MTaxPrice", productTaxPrice);
                                                }
                                                decimal curMSalePrice = 0;
                                                decimal curMTaxPrice = 0;
                                                try
                                                {
                                                    // In pair mode CurMSalePrice scales the tax-stripped
                                                    // price, e.g. rate 6 and Price 11.3 at "13" give 60,
                                                    // while CurMTaxPrice uses the tax-included price,
                                                    // 67.8. A parse failure sets both to 0.
                                                    if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                                                    {
                                                        curMSalePrice = decimal.Parse(productMRate) * (item.Price / (1 + decimal.Parse(tax) / 100));
                                                        curMTaxPrice = decimal.Parse(productMRate) * productTaxPrice;
                                                    }
                                                    else
                                                    {
                                                        curMSalePrice = decimal.Parse(productMRate) * item.Price;
                                                        curMTaxPrice = decimal.Parse(productMRate) * productTaxPrice;
                                                    }

                                                }
                                                catch
                                                {
                                                    curMSalePrice = 0;
                                                    curMTaxPrice = 0;
                                                }
                                                db.AddInParam("CurMSalePrice", curMSalePrice);
                                                db.AddInParam("CurMDiscountPrice", curMSalePrice);
                                                db.AddInParam("CurMTaxPrice", curMTaxPrice);
                                                db.AddInParam("TaxPrice", productTaxPrice);
                                                db.AddInParam("TaxTotal", productTaxTotal);

                                                // The line comment comes from GetOrderitemsComment
                                                // for the item, not from the header comment.
                                                string oitemComment = GetOrderitemsComment(item);
                                                db.AddInParam("Comment", oitemComment);

                                                //建立以下新字段
                                                db.AddInParam("OrderID", -1);
                                                // OrderID -1, GoodsOrder -1, GoodsCostPrice -1 and
                                                // zero values for IsUnit2, InputCostPrice, BackQty
                                                // and GoodsCostTotal are fixed on every new sales
                                                // line.
                                                db.AddInParam("IsUnit2", 0);
                                                db.AddInParam("InputCostPrice", 0);
                                                db.AddInParam("GoodsOrder", -1);
                                                db.AddInParam("BackQty", 0);
                                                db.AddInParam("GoodsCostPrice", -1);
                                                db.AddInParam("GoodsCostTotal", 0);
                                                if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                                                {
                                                    // SaleTotal follows total: tax-stripped in pair
                                                    // mode, the plain item Total otherwise.
                                                    db.AddInParam("SaleTotal", (item.Total / (1 + decimal.Parse(tax) / 100)));
                                                }
                                                else
                                                {
                                                    db.AddInParam("SaleTotal", item.Total);
                                                }
                                                db.AddInParam("Tax", tax);
                                                db.AddInParam("KTypeID", ktypeid);
                                                db.AddInParam("Stypeid", stypeid);
                                                db.AddInParam("ShareFee", 0);
                                                db.AddInParam("OutFactoryDate", DateTime.Now);
                                                db.AddInParam("ItemID", 0);
                                                db.AddInParam("IsCombined", 0);
                                                // CargoID comes from the resolved warehouse and
                                                // UnitID is the base unit.
                                                db.AddInParam("CargoID", cid);
                                                db.AddInParam("UnitID", unitsId);
                                                // Columns and values are matched by position;
                                                // ShareFee and OutFactoryDate are bound above as 0
                                                // and the import time.
                                                bool boitem = db.ExecSQL(@"insert into SaleBill(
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
                                                #endregion
                                                // A failed line insert counts as an item error, and
                                                // the remaining items are still tried.
                                                if (!boitem)
                                                {

                                                    erorcount++;
                                                }
                                                else
                                                {
                                                    // Written lines add their tax-included totals and
                                                    // quantities to the running sums.
                                                    alltotal += productTaxTotal;
                                                    allqty += item.Qty;
                                                    // Each written line is recorded as a successful
                                                    // order item with the bill code, goods ID, product
                                                    // ID and AppKey. A false result counts as an error
                                                    // and rolls the order back.
                                                    bool ord = new Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID, item.Goods.GoodsID.ToString(), item.Goods.ProductID.ToString(), si.AppKey);
                                                    if (ord)
                                                    {
                                                        if (erorcount <= 0)
                                                        {
                                                            rowscount++;

                                                        }
                                                    }
                                                    else
                                                    {
                                                        erorcount++;
                                                    }
                                                }
                                            }
                                        }
                                        //如果订单表体插入失败了，存储出错
                                        if (erorcount > 0)
                                        {
                                            // Item errors give status "2" and, when product codes
                                            // were unknown, one failure note listing them, as in
                                            // ImportOrder. With no errors nothing more is written
                                            // before the commit.
                                            iserro = true;
                                            ststus = "2";
                                            if (productNoIsnt.Trim().Length > 0) new Business.SyncDo.BsCode.RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + productNoIsnt + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                        }
                                        #endregion
                                    }
                            }
                            //如果存储出错，回滚，否则提交
                            if (iserro)
                            {
                                // An error flag undoes the header, the lines and the success
                                // records written on this db for this order.
                                db.RollbackTransaction();
                            }
                            else
                            {
                                db.CommitTransaction();
                            }
                            returnresult = returnresult + o.OrderID + ",";
                            #endregion

                        }
                        else
                        {
                            returnresult = returnresult + o.OrderID + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);
                        // An exception gives status "5", and the transaction opened for this order
                        // is rolled back.
                        ststus = "5";
                        if (tranOpen) db.RollbackTransaction();
                    }
                    // One status element per non-"rede" order, in loop order, whatever the
                    // outcome.
                    isauslldd.AppendFormat(notrtall, o.OrderID, ststus);

                }
            }
            // The collected elements are wrapped in the <Orders> root; an empty list gives a root
            // with no children.
            return string.Format(isnrtall, isauslldd.ToString());
        }

        /// <summary>
        /// Returns the CargoID of the first CargoType row for the warehouse, or "1" when there is
        /// none. The import paths call it after the warehouse has been resolved.
        /// </summary>
        private string GetCurrentCargoID(IDataBase db, string ktypeid)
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

        /// <summary>
        /// Reads up to 15 checked, non-draft BillIndex bills whose stored order ID or bill code
        /// appears in EcShopSyncOrder and that carry the fixed prefix in their code, comment or
        /// EC_OrderID_ECWeb, and turns each into an OrderInfo with its SaleBill lines. Returns null
        /// when none match; if mapping throws, the error is logged and the orders built so far are
        /// returned.
        /// </summary>
        public override List<OrderInfo> GetSoftFinishOrderList_BJZJC(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<OrderInfo> orderinfos = new List<OrderInfo>();
            // Number prefers EC_OrderID_ECWeb and falls back to BillCode. TEL and WayBillCode,
            // where the imports store DlyName and TravelNo, come back as dlyname and dlyno, and
            // the warehouse code is taken from stock by ktypeid. Imports write draft set and
            // ifcheck "f", so a bill only appears here after it has been changed to ifcheck 't'
            // and draft 0.
            string SQL = @"select top 15 a1.BillNumberId,a1.Billcode,
isnull(a1.EC_OrderID_ECWeb,a1.BillCode) as Number,a1.ktypeid,a1.TEL AS dlyname,a1.WayBillCode AS dlyno
,a1.btypeid,a1.BillDate,a1.totalmoney,a1.totalqty,a1.ktypeid,(select usercode  from stock where typeid=a1.ktypeid) 
as kusercode    
 from BillIndex a1 
  where 
 (a1.EC_OrderID_ECWeb in (select distinct orderid from [EcShopSyncOrder])
or a1.Billcode in (select distinct orderid from [EcShopSyncOrder])
 )
  and
  a1.ifcheck='t' and
    a1.draft=0  
 and (a1.Billcode like '%366ec_%' or a1.Comment like '%366ec%' or a1.EC_OrderID_ECWeb like '%366ec%')";
            DataTable dt = db.GetDataTable(SQL);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    OrderInfo o = new OrderInfo();
                    o.CreateTime = ConvertHelper.ToDateTime(dt.Rows[i]["BillDate"].ToString());
                    // FinalFee and ItemsFee both take the header totalmoney.
                    o.FinalFee = ConvertHelper.ToDecimal(dt.Rows[i]["totalmoney"].ToString());
                    o.ItemsFee = ConvertHelper.ToDecimal(dt.Rows[i]["totalmoney"].ToString());
                    o.ItemsQty = ConvertHelper.ToDecimal(dt.Rows[i]["totalqty"].ToString());
                    // OrderID is Number with every occurrence of the fixed prefix and its
                    // underscore removed, e.g. a Number made of that prefix and "1001" becomes
                    // "1001".
                    o.OrderID = dt.Rows[i]["Number"].ToString().Replace("366ec_", "");
                    o.DlyName = dt.Rows[i]["dlyname"].ToString();
                    o.DlyNo = dt.Rows[i]["dlyno"].ToString();
                    o.KtypeID = dt.Rows[i]["ktypeid"].ToString();
                    o.KUserCode = dt.Rows[i]["kusercode"].ToString();
                    // The line query is keyed by the header's BillNumberId, bound under the
                    // parameter name Orderid.
                    db.AddInParam("Orderid", dt.Rows[i]["BillNumberId"].ToString());
                    // Lines report CurMTaxPrice as SalePrice, mQty as Qty and ntaxtotal as total,
                    // so prices and quantities are per sale unit and include tax.
                    DataTable items = db.GetDataTable("select a.ptypeid,b.usercode,b.fullname,a.CurMTaxPrice as SalePrice,a.mQty as Qty,a.ntaxtotal as total,a.tax from SaleBill a left join ptype b on a.ptypeid=b.typeid WHERE  a.BillNumberId=@Orderid");
                    List<OrderItemInfo> oitems = new List<OrderItemInfo>();
                    if (items != null && items.Rows.Count > 0)
                    {
                        for (int j = 0; j < items.Rows.Count; j++)
                        {
                            OrderItemInfo orderItemInfo = new OrderItemInfo();
                            orderItemInfo.OrderID = dt.Rows[i]["Number"].ToString().Replace("366ec_", "");
                            orderItemInfo.Price = ConvertHelper.ToDecimal(items.Rows[j]["SalePrice"].ToString());
                            // The item's own Qty is set to 0, and the sale-unit quantity goes into
                            // Goods.Qty instead, e.g. 12 base units imported at rate 6 come back
                            // as Goods.Qty 2.
                            orderItemInfo.Qty = 0;
                            orderItemInfo.Total = ConvertHelper.ToDecimal(items.Rows[j]["total"].ToString());
                            orderItemInfo.Tax = items.Rows[j]["tax"].ToString();
                            GoodsInfo g = new GoodsInfo();
                            g.ProductName = items.Rows[j]["fullname"].ToString();
                            g.ProductNo = items.Rows[j]["usercode"].ToString();
                            g.Qty = ConvertHelper.ToDecimal(items.Rows[j]["Qty"].ToString());
                            g.ProductID = items.Rows[j]["ptypeid"].ToString();
                            orderItemInfo.Goods = g;
                            oitems.Add(orderItemInfo);
                        }
                    }
                    // An order with no lines still gets an empty OrderItems list, not null.
                    o.OrderItems = oitems;
                    orderinfos.Add(o);
                }
            }
            catch (Exception er)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform北京11aaaaazzzzzzzzzzzzzzzzzzzzzzzz";
                log.Content.AppendNewLine(er.Message);
                log.WriteLog(LogType.Error);
            }

            return orderinfos;
        }

        /// <summary>
        /// Returns orders whose received amount has to be sent: up to 100 bills with a prefixed
        /// EC_OrderID_ECWeb, no row in EcShopRENREVIKOrderMoney and NCOMPLETETOTAL plus
        /// totalinmoney above 0, combined with up to 100 bills whose recorded ordermoney differs
        /// from that sum. Among this class's imports, only the pair mode of
        /// InsertOrderChuKuDan_ERP1 fills EC_OrderID_ECWeb.
        /// </summary>
        public override List<OrderInfo> GetOrderReciveMoney_BJZJC(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<OrderInfo> orderinfos = new List<OrderInfo>();
            // The amount is NCOMPLETETOTAL + totalinmoney, e.g. 80 + 20 = 100. The second SELECT
            // has no prefix filter, but its != test is unknown when no recorded row joins, so it
            // only matches bills that already have one; UNION drops rows both parts return.
            string SQL = @"
SELECT DISTINCT TOP 100
        a1.EC_OrderID_ECWeb AS orderid,
        ( a1.NCOMPLETETOTAL + a1.totalinmoney ) AS ordermoney
FROM    BillIndex a1
        LEFT JOIN [EcShopRENREVIKOrderMoney] b1 ON a1.EC_OrderID_ECWeb = b1.orderid
WHERE   b1.orderid IS NULL
        AND a1.EC_OrderID_ECWeb LIKE '366ec_%'
        AND a1.NCOMPLETETOTAL + a1.totalinmoney > 0
UNION 
SELECT DISTINCT TOP 100
        a1.EC_OrderID_ECWeb AS orderid,
        ( a1.NCOMPLETETOTAL + a1.totalinmoney ) AS ordermoney
FROM    BillIndex a1
        LEFT JOIN [EcShopRENREVIKOrderMoney] b1 ON a1.EC_OrderID_ECWeb = b1.orderid
WHERE   b1.ordermoney != ( a1.NCOMPLETETOTAL + a1.totalinmoney )";
            DataTable dt = db.GetDataTable(SQL);
            try
            {
                if (dt == null || dt.Rows.Count == 0)
                {
                    // The null return sits inside the try block. A failure while reading rows is
                    // logged, and the orders mapped so far are returned.
                    return null;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    OrderInfo o = new OrderInfo();
                    o.FinalFee = ConvertHelper.ToDecimal(dt.Rows[i]["ordermoney"].ToString());
                    // OrderID has the fixed prefix and its underscore removed, and FinalFee
                    // carries the computed amount.
                    o.OrderID = dt.Rows[i]["orderid"].ToString().Replace("366ec_", "");
                    orderinfos.Add(o);
                }
            }
            catch (Exception er)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform北京2vvvvvvvv2vvvvvvvvvv";
                log.Content.AppendNewLine(er.Message);
                log.WriteLog(LogType.Error);
            }

            return orderinfos;
        }

        /// <summary>
        /// Pages through prefixed sales bills for display, 20 per page, newest BillDate first,
        /// optionally filtered on Billcode by the sku text through AddWhereByTextBox with
        /// QueryOperator.Included. rowCount and pageCount are set by GetResultToTable, and an empty
        /// page returns null.
        /// </summary>
        public override DataTable GetDownloadOrdersCKD(IDataBase db, string sku, int current_page, out int rowCount, out int pageCount)
        {
            string addeczdcolumn = @"IF(SELECT count(*) FROM sysCOLUMNs
            WHERE id = (SELECT id FROM sysobjects WHERE type='U' and name='BillIndex') and name = 'EC_OrderID_ECWeb')=0
            BEGIN
            ALTER TABLE BillIndex ADD EC_OrderID_ECWeb nvarchar(500) null
            END";
            // Runs the same add-column batch as InsertOrderChuKuDan_ERP1 first, because the filter
            // below refers to EC_OrderID_ECWeb and a query naming a column the table lacks fails.
            db.ExecSQL(addeczdcolumn);
            db.PageSize = 20;
            db.AddSelect("BillIndex a", "a.Billcode");
            db.AddFilter("(a.Billcode like '%366ec_%' or a.EC_OrderID_ECWeb like '%366ec%' or a.Comment like '%366ec%')");
            // The column aliases become the display headers of the result table.
            db.ColumnNames = "a.Billcode as 订单编号,a.totalmoney as 总金额,a.BillDate as 订单日期,a.totalqty as 数量,a.Comment as 订单摘要";
            db.AddWhereByTextBox("a.Billcode", sku, QueryOperator.Included);
            db.SortColumnNames = "a.BillDate desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// Returns finished returns for syncing, or null when there are none. For the literal
        /// AppKey compared below, it lists lines of up to 10 type-45 return bills and up to 10
        /// type-139 bills from GiveBill that are not draft and not yet in EcShopSyncTuiHuoOrder.
        /// For any other AppKey it lists prefixed type-45 non-draft bills that are recorded in
        /// EcShopSyncTuiHuoOrder for that AppKey, with their rid.
        /// </summary>
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string sql = "";
            if (appkey == "YOUR_APP_KEY")
            {
                // Each row carries customer, product and unit names. oldnumber is the
                // EC_OrderID_ECWeb or bill code of the bill that the return line points to through
                // OldBillNumberID, or an empty string, while GiveBill rows get taxprice and
                // taxtotal 0 and oldnumber '0'. The left joins give one row per line, or a single
                // row with null line columns for a bill without lines.
                sql = @"select top 10 a.billcode as number,a.billdate, '销售退货单' as OrderType,
                (select fullname from btype where typeid=a.btypeid) as UserName,
                (select fullname from ptype where typeid=b.ptypeid) as ProductName,
                (select fullname from PType_Units where unitsid=b.unitid) as unit,
                a.btypeid,
                b.qty,b.taxprice,b.taxtotal,
               isnull((select isnull(EC_OrderID_ECWeb,billcode)  from  billindex where BillNumberID= b.OldBillNumberID),'') as oldnumber
                from billindex a left join salebackbill b
                on a.billnumberid=b.billnumberid
                where a.billtype=45   and a.draft=0 and a.billcode not in(select distinct orderid from EcShopSyncTuiHuoOrder)
                UNION ALL
                select top 10 a.billcode as number,a.billdate, '赠送单' as OrderType,
                (select fullname from btype where typeid=a.btypeid) as UserName,
                (select fullname from ptype where typeid=b.ptypeid) as ProductName,
                (select fullname from PType_Units where unitsid=b.unitid) as unit,
                a.btypeid,
                b.qty,0 as taxprice,0 as taxtotal,'0' as oldnumber from billindex a left join GiveBill b
                on a.billnumberid=b.billnumberid
                where a.billtype=139   and a.draft=0 and a.billcode not in(select distinct orderid from EcShopSyncTuiHuoOrder)";
            }
            else
            {
                // This branch keeps only bills already recorded in EcShopSyncTuiHuoOrder for this
                // AppKey, the opposite of the branch above, and returns the recorded rid beside
                // each bill code.
                sql = "select a.Billcode as Number,b.rid  from BillIndex a,EcShopSyncTuiHuoOrder b where a.Billcode like '%366ecTH_%' and a.BillType=45 and a.draft=0 and a.Billcode = b.orderid and b.appkey=@appkey";
                db.AddInParam("appkey", appkey);
            }

            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }

            return dt;
        }


        /// <summary>
        /// Runs two SELECTs in one batch and returns them as a DataSet, or null when GetDataSet
        /// gives null. Table 0 lists non-deleted products whose parent sits directly under parent
        /// '00000' and that are absent from EcShopSyncUpLoad_PM_Products or whose name or code
        /// differs from the stored copy. Table 1 lists up to 20 SaleBill lines of checked type-11
        /// bills that have at least one non-null custom detail column and no row yet in
        /// EcShopSyncUpLoad_PM_FinishData, oldest BillNumberId first.
        /// </summary>
        public override DataSet GetOperFinishDataByPM(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            StringBuilder strSql = new StringBuilder();
            // In table 1, ptypeid, productno and productname describe the product whose typeid
            // equals the first 10 characters of the line's ptypeid, while the c_ columns describe
            // the line's own product. COALESCE over Costom1 to Costom5 is non-null when any one of
            // them is set.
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

            // Only a null DataSet is turned into null; tables with no rows are returned as they
            // are.
            DataSet ds = db.GetDataSet(strSql.ToString());
            if (ds == null)
            {
                return null;
            }
            return ds;
        }


    }
}
