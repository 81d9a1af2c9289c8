/*
 * Imports web-shop top-ups, sales orders, returns and gift orders into the accounting tables, and
 * reads delivery and sync status back out. Each import follows the same path for every record. It
 * looks for a bill with the same built Number, opens a transaction and writes a header row. It
 * then reads back the header's generated key, writes line and detail rows carrying that key, and
 * commits or rolls back. ImportOrder chooses the order-header path or the delivery-bill path from
 * ShopInfo.softordertype, and orders of type "rede" go to the gift stock-bill import. Every query
 * takes its named parameters from AddInParam calls made just before it, so the order of those
 * calls and the SQL they feed matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.FZ.Base
{
    /// <summary>
    /// Overrides the shared order-sync base for this schema. Each line row here gets a detail row
    /// that holds colour and size ids, and GetColorID, GetSizeID and GetComment support the import
    /// methods.
    /// </summary>
    public class BaseOrder : Raldalin.Business.SyncDo.Software.BaseOrder
    {
        #region 充值导入
        /// <summary>
        /// 导入充值记录
        /// </summary>
        /// <returns></returns>
        public override string ImportWebUserChargeLog(IDataBase db, List<WebUserChargeLog> li, ShopInfo si)
        {
            // Writes each top-up as a draft bill of type "4" with one Bakdly row and returns a
            // comma-joined list of UIDs. The list holds records committed in this call and records
            // already present from earlier runs. Each record gets its own transaction, and a null
            // db is replaced with the soft database before the first query.
            db = db ?? DatabaseContext.GetSoftDB();
            int im = 0;
            // rid_s gets each accepted UID followed by a comma, e.g. "3,5," for UIDs 3 and 5, and
            // the trailing comma is trimmed just before returning.
            string rid_s = "";

            // The type "4" feeds both the duplicate lookup and the inserted header, so the two
            // stay in step. A record written under another type would not be found by the check on
            // a later run.
            string billtype = "4";
            foreach (WebUserChargeLog l in li)
            {
                try
                {
                    int re = 0;
                    #region 判断是否充值过
                    // The bill Number joins UserID, SerialNumber and UID. For example UserID 7,
                    // SerialNumber "A1" and UID 9 give "366ec_UC_7-A1_9". The same string is built
                    // again for the insert and for the read-back, and all three must stay
                    // identical or the duplicate check stops matching.
                    db.AddInParam("billcode", "366ec_UC_" + l.UserID.ToString() + "-" + l.SerialNumber +"_"+l.UID);
                    db.AddInParam("BillType", billtype);
                    // A single matching row is enough to treat the top-up as imported, so a second
                    // run over the same list writes nothing new and still reports the UID.
                    DataTable dt = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType");
                    #endregion
                    // A null result and an empty table are handled alike here: the record is
                    // imported fresh.
                    if (dt==null || dt.Rows.Count == 0)
                    {
                        bool hasError = false;
                        // The transaction opens before the customer lookup, so that lookup runs
                        // inside it. The branch that finds no customer closes it again with a
                        // rollback.
                        db.BeginTransaction();
                        #region 参数准备
                        string btypeid = "";
                        bool hasbtypeid = false;
                        // A top-up is saved only when UserCode resolves to a Btype. Otherwise
                        // nothing is written and the UID is not returned, so it is sent again.
                        if (ValidationHelper.IsNullOrEmpty(l.UserCode.ToString()))
                        {
                            hasbtypeid = false;
                        }
                        else
                        {
                            // The customer is found through the config's Btype lookup by UserCode.
                            // Its BtypeID is the only per-record party id on this bill, while
                            // employee and warehouse come from the shop defaults. A null UserCode
                            // throws on ToString() above and reaches the catch.
                            BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, l.UserCode.ToString());
                            if (btype == null)
                                hasbtypeid = false;
                            else
                            {
                                hasbtypeid = true;
                                btypeid = btype.BtypeID;
                            }
                        }
                        #endregion
                        #region 保存数据
                        //保存充值单信息
                        if (hasbtypeid)
                        {
                            // The current accounting period is read inside the open transaction
                            // and written to the header's period column.
                            string period = ECSyncFactory.GetConfig().GetPeriod(db);
                            #region 默认资料
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;
                            // etypeId is written twice on the header, as etypeid and as inputno,
                            // and again as etypeid on the Bakdly row.
                            string etypeId = si.EtypeID;
                            string ktypeId = si.KtypeID;
                            #endregion
                            #region 保存资料
                            //保存充值单资料
                            db.AddInParam("Date", l.Createtime.ToString("yyyy-MM-dd"));
                            // This Number must equal the one used by the duplicate check above and
                            // the read-back below.
                            db.AddInParam("Number", "366ec_UC_" + l.UserID.ToString() + "-" + l.SerialNumber + "_" + l.UID);
                            db.AddInParam("VchType", billtype);
                            // Summary keeps at most the first 100 characters of Description. A
                            // 150-character description is cut to 100 and a shorter one passes
                            // unchanged. A null Description throws here and reaches the catch.
                            db.AddInParam("Summary", l.Description.Length > 100 ? l.Description.Substring(0, 100) : l.Description);
                            db.AddInParam("Comment", 0);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeId);
                            db.AddInParam("ktypeid", ktypeId);
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", "f");
                            db.AddInParam("checke", "");
                            db.AddInParam("Period", period);
                            db.AddInParam("inputno", etypeId);
                            db.AddInParam("draft", 1);
                            db.AddInParam("redword", "F");
                            // The header total is the top-up amount BMoney, and the Bakdly row
                            // below carries the same amount, so header and line agree.
                            db.AddInParam("nTotal", l.BMoney);
                            db.AddInParam("redword", "F");
                            // The column list and the VALUES list pair up by position: Total takes
                            // @nTotal, and accounte is commented out of the columns only. Adding a
                            // column means adding its value at the same position.
                            string _script = @"INSERT INTO [DlyNdx] 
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
	                                                     --[accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [Total],
                                                         [redword]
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
	                                                     @inputno,
	                                                     @draft,
	                                                     @nTotal,
	                                                     @redword
                                                    )";
                            // The bool from ExecSQL decides the path. False skips the read-back
                            // and the Bakdly insert and marks the record for rollback.
                            bool exec = db.ExecSQL(_script);
                            #endregion
                            if (exec)
                            {
                                #region 查询单据
                                string BillNumberId = "";
                                db.AddInParam("billcode", "366ec_UC_" + l.UserID.ToString() + "-" + l.SerialNumber + "_" + l.UID);
                                db.AddInParam("BillType", billtype);
                                // The generated Vchcode is read back by the same Number and type
                                // inside the open transaction, because the Bakdly row needs it as
                                // its vchcode to point at this header.
                                DataTable dtf = db.GetDataTable("select top 1 Vchcode from Dlyndx where Number=@billcode and Vchtype=@BillType order by Number desc");
                                // When nothing comes back, hasError is set but the Bakdly insert
                                // below still runs with an empty BillNumberId. The rollback after
                                // it discards that row.
                                if (dtf == null || dtf.Rows.Count == 0)
                                {
                                    //dlyndx表保存不成功
                                    hasError = true;
                                }
                                else
                                {
                                    // Vchcode is converted to text and becomes @BillNumberId on
                                    // the Bakdly row.
                                    BillNumberId = dtf.Rows[0]["Vchcode"].ToString();
                                }
                                #endregion


                                // Both account ids are fixed literals. gatypeId is the value
                                // written to the Bakdly AtypeId column.
                                string gatypeId = "000010000300001";//收款类型
                                string satypeId = "0000200005";//现金账户

                                //保存收付款单Gatheringbill
                                db.AddInParam("BillNumberId", BillNumberId);
                                db.AddInParam("BillType", billtype);
                                // The Bakdly Comment gets the same 100-character cut of
                                // Description as the header Summary.
                                db.AddInParam("Comment", l.Description.Length > 100 ? l.Description.Substring(0, 100) : l.Description);
                                db.AddInParam("gatypeId", gatypeId);
                                db.AddInParam("satypeId", satypeId);
                                db.AddInParam("total", l.BMoney);
                                db.AddInParam("btypeid", btypeid);
                                db.AddInParam("etypeid", etypeId);
                                // The Bakdly row is dated today, while the header uses the
                                // record's Createtime, so the two dates differ for top-ups created
                                // on an earlier day.
                                db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("usedtype", "1");

                                #region insert脚本
                                // In this insert, usedtype is the literal '1' in the VALUES list.
                                // redword and DeptID are commented out of both lists, which keeps
                                // the remaining columns and values aligned.
                                string _script2 = @"insert into [Bakdly]
                                                               ([vchcode],
                                                                [vchtype],
                                                                [Comment],
                                                                [AtypeId],
                                                                [total],
                                                                [btypeid],
                                                                [etypeid],
                                                                [date],
                                                                --[redword],
                                                                [usedtype]
                                                                --[DeptID]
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
                                                                --@redword,
                                                                '1'
                                                                --@DtypeID
                                                                )";
                                #endregion
                                //执行插入数据库
                                bool _gathe = db.ExecSQL(_script2);
                                //监测是否成功
                                if (!_gathe)
                                {
                                    // re is reset to zero for each record and can reach at most 1
                                    // here. Its only effect is to turn a failed Bakdly insert into
                                    // hasError below.
                                    re++;
                                }
                                else
                                {
                                    // The success counter moves only when no failure has been
                                    // counted for this record.
                                    if (re <= 0)
                                    {
                                        im++;
                                    }
                                }
                                if (re > 0)
                                {
                                    hasError = true;
                                }
                            }
                            else
                            {
                                hasError = true;
                            }
                            #region 提交或者回滚事务
                            // Only a committed record's UID is added to rid_s, so a rolled-back
                            // top-up is absent from the returned list.
                            if (hasError)
                            {
                                //回滚
                                db.RollbackTransaction();
                            }
                            else
                            {
                                //提交
                                db.CommitTransaction();
                                //成功的订单记录
                                rid_s += l.UID.ToString() + ",";
                            }
                            #endregion
                        }
                        else
                        {
                            // Rolling back here closes the transaction opened before the customer
                            // lookup. Nothing had been written in it.
                            db.RollbackTransaction();
                        }
                        #endregion
                    }
                    else
                    {
                        #region 此充值单已导入
                        //记录已充值成功的充值单
                        rid_s += l.UID.ToString() + ",";
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // Any exception rolls back the current record and is rethrown. That ends the
                    // loop, so the UIDs gathered so far are never returned, while records
                    // committed before the failure stay in the database.
                    db.RollbackTransaction();
                    throw ex;
                }
            }
            //删除记录中最后一个逗号
            rid_s = StringHelper.LostStr(rid_s, ",");
            // The returned text holds only UIDs, e.g. "3,5".
            return rid_s;
        }
        #endregion
        public override string ImportTuiHuodanOrder(IDataBase db, List<OrderInfo> pe, ShopInfo si)
        {
            // Imports each return order as a draft bill of type "45", with one bakdly line row and
            // one bakdlydetail row per item. When every item succeeds, the header total is reset
            // to the sum of the tax-inclusive line totals. Each order has its own transaction, and
            // the method returns the RIDs of orders committed now or found from earlier runs,
            // comma-joined.
            db = db ?? DatabaseContext.GetSoftDB();
            int im = 0;
            // oid_s gets each accepted RID followed by a comma, and the trailing comma is trimmed
            // before returning.
            string oid_s = "";

            // Type "45" is shared by the duplicate check, the header, every line row and both
            // read-back queries.
            string billtype = "45";//引用类退货单
            {
                // An order that throws is logged and skipped. The loop goes on with the next
                // order, and the failed order's RID is not returned.
                foreach (OrderInfo o in pe)
                {
                    // tranOpen records whether this order's transaction is still open. The catch
                    // rolls back only between BeginTransaction and the commit or rollback below.
                    bool tranOpen = false;
                    try
                    {
                        // ip counts failed items for this order. Any nonzero value rolls the whole
                        // order back after the item loop.
                        int ip = 0;
                        #region 判断是否有导入此订单
                        // The Number joins OrderID and RID, e.g. OrderID "A100" with RID 7 gives
                        // "366ecTH_A100_7". Each return of the same order therefore gets its own
                        // bill and its own duplicate check.
                        db.AddInParam("billcode", "366ecTH_" + o.OrderID + "_" + o.RID);
                        db.AddInParam("BillType", billtype);
                        DataTable dt = db.GetDataTable("select vchcode from Dlyndx where Number=@billcode and vchtype=@BillType");
                        #endregion
                        // Only an unseen Number opens a transaction. A known one adds its RID
                        // without writing anything.
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            #region 保存订单
                            bool hasError = false;
                            db.BeginTransaction();
                            tranOpen = true;
                            #region 参数准备
                            //帐期
                            string Period = ECSyncFactory.GetConfig().GetPeriod(db);
                            // dtypeid and stypeid come straight from the shop settings, with no
                            // per-order lookup.
                            string dtypeid = si.DtypeID;
                            string stypeid = si.StypeID;
                            //部门类别
                            string btypeId = "";
                            // Customer, employee and warehouse each use the order's code when it
                            // resolves and fall back to the shop default when the code is empty or
                            // not found. For example, a MemberCode with no Btype match gives
                            // si.BtypeID. A null MemberCode, Employee or KUserCode throws on
                            // ToString() and sends the order to the catch.
                            if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                            {
                                btypeId = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                if (btype == null)
                                    btypeId = si.BtypeID;
                                else
                                    btypeId = btype.BtypeID;
                            }
                            //收货人类别
                            string etypeId = "";
                            if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                            {
                                etypeId = si.EtypeID;
                            }
                            else
                            {
                                // The Employee text is used both as a lookup code here and as a
                                // display value in the comment below.
                                EmployeeInfo etype = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                if (etype == null)
                                    etypeId = si.EtypeID;
                                else
                                    etypeId = etype.EtypeID;
                            }
                            //仓库类型
                            string ktypeId = "";
                            if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                            {
                                ktypeId = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo ktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                if (ktype == null)
                                    ktypeId = si.KtypeID;
                                else
                                    ktypeId = ktype.KtypeID;
                            }
                            #endregion
                            #region 保存资料
                            //保存订单资料
                            db.AddInParam("BillCode", "366ecTH_" + o.OrderID + "_" + o.RID);
                            db.AddInParam("BillDate", o.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("BillType", billtype);
                            // The buyer memo goes to the header's summary through
                            // SubOrderCommentLength with a limit of 250. The comment assembled
                            // below goes to the line rows instead.
                            db.AddInParam("Explain", SubOrderCommentLength(o.BuyerMemo, 250));//250字节，对应db.NdxSumId.Comment长度
                            //摘要内容
                            string comment = "366ec:";
                            // Each shop flag equal to "1" appends one labelled field followed by a
                            // space, in the fixed order below, after the "366ec:" prefix. With
                            // only orderno set, order "A100" yields the prefix, the order-number
                            // label, "A100" and a space.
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
                            // In this method the payment method is the last field appended.
                            if (si.payname == "1")
                            {
                                comment = comment + "付款方式：" + o.PayName + " ";
                            }
                            if (ValidationHelper.IsNullOrEmpty(comment))
                            {
                                comment = "网店销售退货单:给【" + o.AddName + "】,【电话：" + o.AddMobile + " " + o.AddTel + "】,配送方式：" + o.DlyName + ",物流配送费：" + o.DlyFee;
                            }
                            // The header's Comment column receives 0, not the text built above.
                            db.AddInParam("Comment", 0);
                            db.AddInParam("BtypeId", btypeId);
                            db.AddInParam("EtypeId", etypeId);
                            db.AddInParam("Ktypeid", ktypeId);
                            db.AddInParam("STypeID", stypeid);
                            // checke is a fixed literal here, and inputno repeats the chosen
                            // employee id.
                            db.AddInParam("Checke", "00001");
                            db.AddInParam("Period", Period);
                            db.AddInParam("RedWord", "F");
                            db.AddInParam("DtypeId", dtypeid);
                            db.AddInParam("draft", "1");
                            db.AddInParam("TEL", o.DlyName);
                            db.AddInParam("PackWay", "");
                            db.AddInParam("OrderId", 0);
                            db.AddInParam("waybillcode", o.TravelNo);
                            // Total starts as the order's FinalFee. Once every item succeeds it is
                            // overwritten with the summed tax-inclusive line totals, so FinalFee
                            // survives only until then.
                            db.AddInParam("totalmoney", o.FinalFee);
                            //总数量
                            db.AddInParam("totalqty", o.ItemsQty);
                            db.AddInParam("ifcheck", "0");
                            db.AddInParam("ptypeid", "");
                            // LimitTime is today's date, while Date on the header is the order's
                            // creation date.
                            db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("inputno", etypeId);
                            db.AddInParam("atypeid", "0000100001");
                            // Qty on the header is the order's ItemsQty as sent, not a sum of the
                            // item quantities written below.
                            db.AddInParam("Qty", o.ItemsQty);
                            // The column and VALUES lists pair by position: summary takes
                            // @Explain, Total takes @totalmoney and Qty takes @Qty. A new column
                            // needs its value in the same slot.
                            string script = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
                                                         [Number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [inputno],
	                                                     [draft],
	                                                     [redword],
	                                                     [Total],
                                                         [LimitTime],
                                                         [Qty]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @BillDate,
                                                         @BillCode,
	                                                     @BillType,
	                                                     @Explain,
	                                                     @Comment,
	                                                     @BtypeId,
	                                                     @EtypeId,
	                                                     @Ktypeid,
	                                                     @ifcheck,
	                                                     @Checke,
	                                                     @Period,
	                                                     @inputno,
	                                                     @draft,
	                                                     @RedWord,
	                                                     @totalmoney,
                                                         @LimitTime,
                                                         @Qty
                                                    )";
                            bool exec = db.ExecSQL(script);
                            #endregion
                            // A failed header insert skips all item work. The order is rolled back
                            // and its RID is left out.
                            if (!exec)
                            {
                                hasError = true;
                            }
                            else
                            {
                                string BillNumberId = "";
                                #region 查询单据
                                db.AddInParam("billcode", "366ecTH_" + o.OrderID + "_" + o.RID);
                                db.AddInParam("BillType", billtype);
                                // The newest vchcode for this Number and type is taken. The
                                // duplicate check found none before the insert, so this is the
                                // header just written.
                                DataTable dtf = db.GetDataTable("select top 1 vchcode as billNumberId from Dlyndx where Number=@billcode and vchtype=@BillType order by vchcode desc");
                                // When the read-back finds nothing, hasError is set but the item
                                // loop still runs with an empty BillNumberId. The rollback at the
                                // end discards whatever it writes.
                                if (dtf == null || dtf.Rows.Count == 0)
                                {
                                    //dlyndx表保存不成功
                                    hasError = true;
                                }
                                else
                                {
                                    BillNumberId = dtf.Rows[0]["billNumberId"].ToString();
                                }
                                #endregion

                                List<OrderItemInfo> list = o.OrderItems;
                                // A return with a null or empty item list counts as a failure and
                                // is rolled back, so its RID is not returned.
                                if (list == null || list.Count == 0)
                                {
                                    //保存不成功
                                    hasError = true;
                                }
                                else
                                {
                                    // al sums tax_total of every item whose detail row was
                                    // inserted, and becomes the header Total after the loop.
                                    decimal al = 0;
                                    foreach (OrderItemInfo i in list)
                                    {
                                        #region 参数准备
                                        string ptypeId = "";
                                        // Id "1" is the colour and size fallback used throughout.
                                        // GetColorID and GetSizeID also return it when a name is
                                        // not found.
                                        string colorid = "1";//使用默认颜色
                                        string sizeid = "1";//使用默认尺码
                                        //获取货品资料
                                        ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, i.Goods.ProductNo.Split('~')[0]);//解析拼接的商品编号
                                        //解析拼接的商品编号
                                        string[] pro = i.Goods.ProductNo.Split('~');
                                        #endregion
                                        //判断是否存在货品
                                        if (p == null)
                                        {
                                            ip = ip + 1;
                                            // A missing product is logged and counted. The order
                                            // is then rolled back and the RID is not returned.
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, i.Goods.GoodsID.ToString(), i.Goods.ProductID.ToString(), si.AppKey, "商品编码为：" + i.Goods.ProductNo + "的商品在管家婆软件里不存在", o.CreateTime.ToString("yyyy-MM-dd"));
                                        }
                                        else
                                        {
                                            // A null Props throws on Split here and sends the
                                            // order to the catch.
                                            string props = i.Goods.Props;
                                            string[] pps = props.Split(';');
                                            // Colour and size are looked up only when Props is
                                            // non-empty and ProductNo has at least three segments.
                                            // "P01~Red" has two, so both ids stay "1" even when
                                            // Props is filled.
                                            if (ValidationHelper.IsNullOrEmpty(props) || pro.Length < 3)// 没有多属性
                                            {
                                                colorid = "1";
                                                sizeid = "1";
                                            }
                                            else// 有多属性
                                            {
                                                //获取货品的 绑定关系
                                                string las = p.CSPZ;
                                                // The product's CSPZ value picks the attributes to
                                                // resolve: "0" colour and size, "1" colour only, "2"
                                                // size only, and "3" or any other value neither. For
                                                // example, CSPZ "1" with "P01~Red~XL" looks up Red
                                                // and leaves size at "1".
                                                switch (las)
                                                {
                                                    case "0":
                                                        colorid = GetColorID(db, pro[1].ToString());
                                                        sizeid = GetSizeID(db, pro[2].ToString());
                                                        break;
                                                    case "1":
                                                        colorid = GetColorID(db, pro[1].ToString());
                                                        sizeid = "1";
                                                        break;
                                                    case "2":
                                                        colorid = "1";
                                                        sizeid = GetSizeID(db, pro[2].ToString());
                                                        break;
                                                    case "3":
                                                        colorid = "1";
                                                        sizeid = "1";
                                                        break;
                                                    default:
                                                        colorid = "1";
                                                        sizeid = "1";
                                                        break;
                                                }
                                            }

                                            //库存ID
                                            ptypeId = p.ProductID.ToString();

                                            #region insert脚本
                                            db.AddInParam("billNumberID", BillNumberId);
                                            db.AddInParam("ptypeid", ptypeId);
                                            db.AddInParam("date", DateTime.Now.ToString("yyyy-MM-dd"));
                                            db.AddInParam("qty", i.Qty);
                                            // price and total take the item's untaxed Price and
                                            // Total. The taxed values go to TaxPrice, TaxTotal and
                                            // tax_total.
                                            db.AddInParam("SalePrice", i.Price);
                                            db.AddInParam("discount", 1);
                                            db.AddInParam("DiscountPrice", i.Price);
                                            db.AddInParam("costprice", 0);
                                            db.AddInParam("goodsno", 0);
                                            db.AddInParam("total", i.Total);

                                            db.AddInParam("Comment", SubOrderCommentLength(comment, 250));
                                            decimal tax_price = 0;//含税单价
                                            decimal tax_total = 0;//含税金额

                                            // The tax rate is a percentage held as text. An item
                                            // rate that is empty, "0" or "0.00" is replaced by the
                                            // shop's importordertax, and becomes "0" when that is
                                            // also empty or "0".
                                            string ifstax = i.Tax;
                                            if (ValidationHelper.IsNullOrEmpty(ifstax) || ifstax == "0" || ifstax == "0.00")
                                            {
                                                //门市价不为空 税率为空，则取出配置的导入订单默认税率
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    ifstax = "0";
                                                }
                                                else
                                                {
                                                    ifstax = si.importordertax;
                                                }
                                            }
                                            // With rate 0 the taxed values equal the untaxed ones.
                                            // Otherwise Price 50, Total 100 and rate "13" give
                                            // TaxPrice 56.5 and TaxTotal 113.
                                            if (ValidationHelper.IsNullOrEmpty(ifstax) || ifstax == "0" || ifstax == "0.00")
                                            {
                                                tax_price = i.Price;
                                                tax_total = i.Total;
                                            }
                                            else
                                            {
                                                // decimal.Parse must accept the rate text. A value
                                                // such as "13%" throws, sending the whole return to
                                                // the catch and rollback.
                                                tax_price = i.Price + i.Price * decimal.Parse(ifstax) / 100;

                                                tax_total = i.Total + i.Total * decimal.Parse(ifstax) / 100;
                                            }

                                            db.AddInParam("Tax", ifstax);
                                            db.AddInParam("TaxPrice", tax_price);
                                            db.AddInParam("TaxTotal", tax_total);
                                            db.AddInParam("Tax_total", tax_total);
                                            // The line's warehouse comes from the KTypeID
                                            // parameter. Its atypeid is the literal in the VALUES
                                            // list, not a parameter.
                                            db.AddInParam("KTypeID", ktypeId);
                                            db.AddInParam("Stypeid", stypeid);
                                            db.AddInParam("btypeid", btypeId);
                                            db.AddInParam("VchType", billtype);
                                            db.AddInParam("comment", comment);
                                            db.AddInParam("discounttotal", i.Total);
                                            db.AddInParam("colorid", colorid);
                                            db.AddInParam("sizeid", sizeid);
                                            db.AddInParam("bargaintotal", i.Total);
                                            db.AddInParam("salemoney", i.Total);
                                            // This insert pairs columns and values by position.
                                            // usedtype is the literal '1' and atypeid a fixed
                                            // literal, and the line is keyed to the header by
                                            // @billNumberID.
                                            string _script2 = @"insert into bakdly(
                                                                                        [date],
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
                                                                                        [discounttotal],
                                                                                        [colorid]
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
                                                                                        @discounttotal,
                                                                                        @colorid
                                                                                        );";

                                            #endregion
                                            // A failed line insert counts as a failed item but
                                            // does not stop the loop. Later items are still
                                            // written before the order is rolled back.
                                            bool exec2 = db.ExecSQL(_script2);
                                            if (!exec2)
                                            {
                                                ip = ip + 1;
                                            }
                                            else
                                            {
                                                //查询出保存入表的订单号
                                                string dlyorder = "";
                                                db.AddInParam("vchcode", BillNumberId);
                                                db.AddInParam("vchtype", billtype);
                                                // The newest dlyorder for this vchcode and type is
                                                // the line just inserted. It links the detail row to
                                                // that line.
                                                DataTable vtf = db.GetDataTable("select top 1 dlyorder from bakdly where vchcode=@vchcode and vchtype=@vchtype order by dlyorder desc");
                                                if (vtf == null || vtf.Rows.Count == 0)
                                                {
                                                    hasError = true;
                                                    // The failure is counted here, and the whole return
                                                    // is rolled back once after the item loop.
                                                    ip = ip + 1;
                                                }
                                                else
                                                {
                                                    dlyorder = vtf.Rows[0]["dlyorder"].ToString();
                                                }
                                                #region 参数
                                                // Each line gets one detail row repeating qty and
                                                // the totals for its single colour and size.
                                                db.AddInParam("dlyorder", dlyorder);
                                                db.AddInParam("qty", i.Qty);
                                                db.AddInParam("total", i.Total);
                                                db.AddInParam("Tax_total", tax_total);
                                                db.AddInParam("discounttotal", i.Total);
                                                db.AddInParam("colorid", colorid);
                                                db.AddInParam("sizeid", sizeid);
                                                db.AddInParam("bargaintotal", i.Total);
                                                db.AddInParam("salemoney", i.Total);
                                                #endregion
                                                //插入订单详情表
                                                string bakdlydetailscript = @"insert into bakdlydetail(
                                                                                        [dlyorder],
                                                                                        [sizeid],
                                                                                        [colorid],
                                                                                        [qty],
                                                                                        [total],
                                                                                        [tax_total],
                                                                                        [bargaintotal],
                                                                                        [discounttotal],
                                                                                        [salemoney]
                                                                                        )
                                                                                values(
                                                                                        @dlyorder,
                                                                                        @sizeid,
                                                                                        @colorid,
                                                                                        @qty,
                                                                                        @total,
                                                                                        @tax_total,
                                                                                        @bargaintotal,
                                                                                        @discounttotal,
                                                                                        @salemoney
                                                                                        );";
                                                // A failed detail insert counts against the order
                                                // and also sets hasError directly.
                                                bool iscugcid = db.ExecSQL(bakdlydetailscript);
                                                if (!iscugcid)
                                                {
                                                    ip = ip + 1;
                                                    hasError = true;
                                                }
                                                else
                                                {
                                                    //累计订单总价格
                                                    al = al + tax_total;

                                                    //保存成功插入到sql中
                                                    if (new RaldalinTableLogic().InsertIntoSucTuiHuoOrders(db, "366ecTH_" + o.OrderID + "_" + o.RID, i.Goods.GoodsID.ToString(), i.Goods.ProductID.ToString(), si.AppKey, o.RID))
                                                    {
                                                        // The import counter rises only while no item of
                                                        // this order has failed. A failure in a later item
                                                        // still rolls back the order.
                                                        if (ip <= 0)
                                                        {
                                                            //记录导入成功数量加一
                                                            im = im + 1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A failed success-record write counts as a failed
                                                        // item, so the order is rolled back.
                                                        ip = ip + 1;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    // Three items with the second product missing give ip 1, so
                                    // the order is rolled back even though items one and three
                                    // were written.
                                    if (ip > 0)
                                    {
                                        hasError = true;
                                    }
                                    else
                                    {
                                        //修改订单累计价格
                                        db.AddInParam("_alltotal", al);
                                        db.AddInParam("billNumberId", BillNumberId);
                                        // This update replaces the FinalFee written with the
                                        // header. Line tax totals 113 and 50 make the header Total
                                        // 163. Its result is not checked.
                                        db.ExecSQL("update Dlyndx set total =@_alltotal  where vchcode=@billNumberId");
                                    }
                                }
                            }
                            #endregion

                            #region 提交或者回滚事务
                            if (hasError)
                            {
                                //回滚
                                db.RollbackTransaction();
                            }
                            else
                            {
                                //提交
                                db.CommitTransaction();
                                //成功的订单记录
                                oid_s += o.RID + ",";
                            }
                            #endregion
                            // Cleared after commit or rollback, so the catch below cannot roll
                            // back a transaction that is already closed.
                            tranOpen = false;
                        }
                        else
                        {
                            //订单已导入
                            oid_s += o.RID + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged. The order's transaction is rolled
                        // back only while tranOpen shows it open.
                        ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);
                        if (tranOpen)
                            db.RollbackTransaction();
                    }
                }
            }
            //删除记录中最后一个逗号
            oid_s = StringHelper.LostStr(oid_s, ",");
            // The result lists RIDs, not order ids, e.g. "7,12".
            return oid_s;
        }
        /// <summary>
        /// 导入订单
        /// </summary>
        /// <returns></returns>
        public override string ImportOrder(IDataBase db, List<OrderInfo> pe, ShopInfo si, string source)
        {
            // With softordertype "1", each order becomes an order-header bill in DlyNdxOrder with
            // bakdlyorder and BakDlyOrderDetail rows. Any other setting hands the whole list to
            // InsertOrderChuKuDan_FZ. The result is XML with one Order element per order holding
            // its id and a status: "1" imported or already present, "2" an item failed, "5" header
            // failure or exception, "6" no items.
            db = db ?? DatabaseContext.GetSoftDB();
            if (si.softordertype == "1")
            {
                int im = 0;
                string oid_s = "";
                // An imported order "A1" gives the declaration followed by
                // <Orders><Order><OrderId>A1</OrderId><Status>1</Status></Order></Orders>.
                string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
                string m = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
                string reply = "";//完整的回复信息
                StringBuilder sb = new StringBuilder();
                // The voucher type comes from the shop settings through the config. It feeds the
                // duplicate check, the header and every line row.
                string bt = ECSyncFactory.GetConfig().GetVchType(si);
                //过滤掉中断订单
                pe = InterruptOrders(pe);
                // The loop walks the list returned by InterruptOrders, which replaces pe.
                foreach (OrderInfo o in pe)
                {
                    //保存订单
                    reply = "1";
                    // reply was reset to "1" just above, so a status never carries over from the
                    // previous order. tranOpen plays the same role as in the return import.
                    bool tranOpen = false;
                    try
                    {
                        // Gift orders of type "rede" go to the stockbill import, which appends its
                        // own status line. The common AppendFormat below is skipped for them.
                        if (o.OrderType.ToString() == "rede")
                        {
                            // The gift import opens and closes its own transaction. tranOpen stays
                            // false for such orders, so the catch here does not roll anything back
                            // for them.
                            sb.Append(this.InsertOrderZengSongDan_FZ(db, o, si, source));
                            continue;
                        }
                        else
                        {
                            // ip counts failed items for this order and decides status "2" after
                            // the loop.
                            int ip = 0;
                            #region 判断是否有导入此订单
                            // The Number is source followed by OrderID, e.g. source "S" and
                            // OrderID "A1" give "SA1". The duplicate check looks in DlyNdxOrder,
                            // not DlyNdx.
                            db.AddInParam("Number", source + o.OrderID);
                            db.AddInParam("VchType", bt);
                            DataTable dt = db.GetDataTable("select Number from DlyNdxOrder where Number=@Number and VchType=@VchType");
                            #endregion
                            // An order already present with this Number and type keeps status "1"
                            // and writes nothing.
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                #region 保存订单
                                bool hasError = false;
                                db.BeginTransaction();
                                tranOpen = true;

                                #region 参数准备
                                //帐期
                                string Period = ECSyncFactory.GetConfig().GetPeriod(db);
                                //部门类别
                                string btypeid = "";
                                // Customer, employee and warehouse fall back to the shop defaults
                                // when the order's code is empty or unresolved. A null code throws
                                // on ToString() and the order reports "5".
                                if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                                {
                                    btypeid = si.BtypeID;
                                }
                                else
                                {
                                    BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                    if (btype == null)
                                        btypeid = si.BtypeID;
                                    else
                                        btypeid = btype.BtypeID;
                                }
                                //收货人类别
                                string etypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                                {
                                    etypeid = si.EtypeID;
                                }
                                else
                                {
                                    EmployeeInfo etype = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                    if (etype == null)
                                        etypeid = si.EtypeID;
                                    else
                                        etypeid = etype.EtypeID;
                                }
                                //仓库类型
                                string ktypeid = "";
                                if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                                {
                                    ktypeid = si.KtypeID;
                                }
                                else
                                {
                                    KtypeInfo ktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                    if (ktype == null)
                                        ktypeid = si.KtypeID;
                                    else
                                        ktypeid = ktype.KtypeID;
                                }
                                #endregion

                                #region 保存资料
                                //保存订单资料
                                db.AddInParam("Number", source + o.OrderID);
                                db.AddInParam("Date", o.CreateTime.ToString("yyyy-MM-dd"));
                                db.AddInParam("VchType", bt);
                                // Summary takes the buyer memo through SubOrderCommentLength with
                                // limit 250.
                                db.AddInParam("Summary", SubOrderCommentLength(o.BuyerMemo, 250));//250字节，对应db.NdxSumId.Comment长度
                                //摘要内容
                                string comment = "366ec:";
                                // This path puts the payment method first, while the return import
                                // and GetComment add it last.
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
                                // The comment is cut to 250 before the points-exchange marker is
                                // appended, so the stored text can exceed 250 by the marker's
                                // length.
                                comment = SubOrderCommentLength(comment, 250);
                                // A null BuyerMemo throws on Contains and the order reports "5".
                                if (o.BuyerMemo.Contains("积分换购"))
                                {
                                    comment = comment + "【积分换购】";
                                }
                                db.AddInParam("Comment", comment);
                                db.AddInParam("btypeid", btypeid);
                                db.AddInParam("etypeid", etypeid);
                                db.AddInParam("ktypeid", ktypeid);
                                db.AddInParam("ktypeid2", "");
                                // Every imported order header gets ifcheck 0, an empty checke,
                                // IfAudit "2" and account "".
                                db.AddInParam("ifcheck", 0);
                                db.AddInParam("checke", "");
                                db.AddInParam("account", "");
                                db.AddInParam("inputno", etypeid);
                                // ToDate is today's date, while Date is the order's creation date.
                                db.AddInParam("ToDate", DateTime.Now.ToString("yyyy-MM-dd"));
                                db.AddInParam("SiteId", 0);
                                db.AddInParam("BranchId", "0000100001");
                                db.AddInParam("BranchId2", "");
                                db.AddInParam("IfAudit", "2");
                                // period is the literal 1, billtype is 2 and dtypeid a fixed
                                // literal. The Period read above reaches only the line rows, and
                                // columns and values pair by position.
                                string ndxordersript = @"INSERT INTO [DlyNdxOrder] 
	                                                                     (	 
	                                                                     [Date],
	                                                                     number,
	                                                                     VchType,
	                                                                     summary,
	                                                                     Comment,
	                                                                     btypeid,
	                                                                     etypeid,
	                                                                     ktypeid,
	                                                                     ktypeid2,
	                                                                     ifcheck,
	                                                                     checke,
	                                                                     period,
	                                                                     account,
  	                                                                     inputno,	 
                                                                         ToDate,
	                                                                     SiteId,
                                                                         billtype,
                                                                         BranchId,
                                                                         BranchId2,IfAudit,dtypeid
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
	                                                                     1,
	                                                                     @account,	
	                                                                     @inputno,	 
                                                                         @ToDate,
	                                                                     @Siteid,
                                                                         2,
                                                                         @BranchId,
                                                                         @BranchId2,@IfAudit,'00001'
                                                                    )";
                                bool exec = db.ExecSQL(ndxordersript);
                                #endregion
                                // A failed header insert reports "5" and skips the item loop.
                                if (!exec)
                                {
                                    reply = "5";
                                    hasError = true;
                                }
                                else
                                {
                                    string vchcode = "";
                                    #region 查询单据
                                    db.AddInParam("number", source + o.OrderID);
                                    db.AddInParam("VchType", bt);
                                    // The newest Vchcode for this Number and type is the header
                                    // just inserted, because the duplicate check found none before
                                    // the insert.
                                    DataTable dtf = db.GetDataTable("select top 1 Vchcode from DlyNdxOrder where number=@number and VchType=@VchType order by Vchcode desc");
                                    // When the read-back finds nothing, reply becomes "5" but the
                                    // item loop still runs with an empty vchcode. If every item
                                    // then succeeds, the reply stays "5" and the order is still
                                    // rolled back, because hasError is set.
                                    if (dtf == null || dtf.Rows.Count == 0)
                                    {
                                        //dlyndx表保存不成功
                                        reply = "5";
                                        hasError = true;
                                    }
                                    else
                                    {
                                        vchcode = dtf.Rows[0]["Vchcode"].ToString();
                                    }
                                    #endregion

                                    List<OrderItemInfo> list = o.OrderItems;
                                    // A null or empty item list reports "6" and rolls back.
                                    if (list == null || list.Count == 0)
                                    {
                                        //保存不成功
                                        reply = "6";
                                        hasError = true;
                                    }
                                    else
                                    {
                                        // errorpro collects missing product numbers. "A1" and then
                                        // "B2" give "A1,B2", which is logged once after the loop.
                                        string errorpro = "";
                                        foreach (OrderItemInfo i in list)
                                        {
                                            #region 参数准备
                                            string billid = "";
                                            string colorid = "1";//使用默认颜色
                                            string sizeid = "1";//使用默认尺码
                                            //获取货品资料

                                            ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, i.Goods.ProductNo.Split('~')[0]);//解析拼接的商品编号
                                            //解析拼接的商品编号
                                            string[] pro = i.Goods.ProductNo.Split('~');
                                            #endregion
                                            //判断是否存在货品
                                            if (p == null)
                                            {
                                                ip = ip + 1;
                                                // A missing product is counted and its number
                                                // collected. The other items are still written
                                                // before the order is rolled back.
                                                errorpro = errorpro + (errorpro.Trim().Length == 0 ? i.Goods.ProductNo : "," + i.Goods.ProductNo);
                                            }
                                            else
                                            {
                                                string props = i.Goods.Props;
                                                string[] pps = props.Split(';');
                                                // The same attribute rule as in the return import:
                                                // colour and size lookups need non-empty Props and
                                                // at least three segments, and CSPZ picks which
                                                // apply.
                                                if (ValidationHelper.IsNullOrEmpty(props) || pro.Length < 3)// 没有多属性
                                                {
                                                    colorid = "1";
                                                    sizeid = "1";
                                                }
                                                else// 有多属性
                                                {
                                                    string las = p.CSPZ;
                                                    switch (las)
                                                    {
                                                        case "0":
                                                            colorid = GetColorID(db, pro[1].ToString());
                                                            sizeid = GetSizeID(db, pro[2].ToString());
                                                            break;
                                                        case "1":
                                                            colorid = GetColorID(db, pro[1].ToString());
                                                            sizeid = "1";
                                                            break;
                                                        case "2":
                                                            colorid = "1";
                                                            sizeid = GetSizeID(db, pro[2].ToString());
                                                            break;
                                                        case "3":
                                                            colorid = "1";
                                                            sizeid = "1";
                                                            break;
                                                        default:
                                                            colorid = "1";
                                                            sizeid = "1";
                                                            break;
                                                    }
                                                }

                                                //库存ID
                                                billid = p.ProductID.ToString();

                                                #region insert脚本
                                                db.AddInParam("vchcode", vchcode);
                                                db.AddInParam("atypeid", "0000100001");
                                                db.AddInParam("btypeid", btypeid);
                                                db.AddInParam("etypeid", etypeid);
                                                db.AddInParam("ktypeid", ktypeid);
                                                db.AddInParam("ktypeid2", "");
                                                db.AddInParam("PtypeId", billid);
                                                db.AddInParam("Qty", i.Qty);
                                                // On order-header lines the discount is 100 and the
                                                // costs are zero. The delivery-bill path writes the
                                                // item Total and Price as costs instead.
                                                db.AddInParam("discount", 100);
                                                db.AddInParam("DiscountPrice", i.Price);
                                                db.AddInParam("CostTotal", 0);
                                                db.AddInParam("CostPrice", 0);
                                                db.AddInParam("Blockno", 0);
                                                db.AddInParam("goodsno", 0);
                                                db.AddInParam("Price", i.Price);
                                                db.AddInParam("total", i.Total);
                                                db.AddInParam("Prodate", "");
                                                decimal tax_price = 0;//含税单价
                                                decimal tax_total = 0;//含税金额

                                                // The rate fallback matches the other imports. An
                                                // empty or zero item rate takes importordertax, else
                                                // "0".
                                                string ifstax = i.Tax;
                                                if (ValidationHelper.IsNullOrEmpty(ifstax) || ifstax == "0" || ifstax == "0.00")
                                                {
                                                    //门市价不为空 税率为空，则取出配置的导入订单默认税率
                                                    if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                    {
                                                        ifstax = "0";
                                                    }
                                                    else
                                                    {
                                                        ifstax = si.importordertax;
                                                    }
                                                }
                                                if (ValidationHelper.IsNullOrEmpty(ifstax) || ifstax == "0" || ifstax == "0.00")
                                                {
                                                    tax_price = i.Price;
                                                    tax_total = i.Total;
                                                }
                                                else
                                                {
                                                    // Total 200 at rate "10" gives tax_total 220. A rate
                                                    // text that decimal.Parse rejects throws, and the
                                                    // order reports "5".
                                                    tax_price = i.Price + i.Price * decimal.Parse(ifstax) / 100;
                                                    tax_total = i.Total + i.Total * decimal.Parse(ifstax) / 100;
                                                }
                                                db.AddInParam("TaxPrice", tax_price);
                                                // TaxTotal and Tax_total both receive the
                                                // tax-inclusive line total. The detail row below
                                                // follows the same pairing.
                                                db.AddInParam("TaxTotal", tax_total);
                                                db.AddInParam("Tax_total", tax_total);
                                                // The item memo becomes "" when null and keeps its
                                                // first 100 characters when longer. A 120-character
                                                // memo is cut to 100.
                                                db.AddInParam("Comment", i.ItemMemo == null ? "" : (i.ItemMemo.Length > 100 ? i.ItemMemo.Substring(0, 100) :(i.ItemMemo== null)?"": i.ItemMemo));//100字节，对应db.NdxSumId.Comment长度
                                                // Line rows use the order's creation date, matching
                                                // the header Date.
                                                db.AddInParam("date", o.CreateTime.ToString("yyyy-MM-dd"));
                                                db.AddInParam("period", Period);
                                                db.AddInParam("tax", ifstax);
                                                db.AddInParam("discounttotal", i.Total);
                                                // nCostMode supplies the costmode column.
                                                db.AddInParam("nCostMode", 0);
                                                db.AddInParam("vchtype", bt);
                                                db.AddInParam("unit", 0);
                                                db.AddInParam("nOrderCode", 0);
                                                db.AddInParam("nOrderDlyCode", 0);
                                                db.AddInParam("isover", 0);
                                                db.AddInParam("iscomplement", 0);
                                                db.AddInParam("colorid", colorid);
                                                db.AddInParam("ifsupply", 0);
                                                db.AddInParam("bargainTotal", i.Total);
                                                db.AddInParam("convert", 0);
                                                // The trailing values are fixed: BillType 2,
                                                // unitrate 1 and a literal branchid. Columns and
                                                // values pair by position, so isover takes @isover
                                                // and colorid takes @colorid.
                                                string _iii = @"INSERT INTO  [bakdlyorder] 
	                                                                 ([vchcode],
	                                                                 [atypeId],
	                                                                 [btypeId],
	                                                                 [etypeId],
	                                                                 [ktypeId],
	                                                                 [PtypeId],
	                                                                 [Qty],
	                                                                 [discount],
	                                                                 [discountprice],
	                                                                 [costtotal],
	                                                                 [costPrice],
	                                                                 [price],
	                                                                 [total],
	                                                                 [TaxPrice],
	                                                                 [TaxTotal],
	                                                                 [comment],
	                                                                 [date],
	                                                                 [period],
	                                                                 [tax_total],
	                                                                 [tax],
	                                                                 [discounttotal],
	                                                                 [costmode],
	                                                                 [vchtype],
	                                                                 [unit],
                                                                     [isover],
                                                                     [colorid],
                                                                     ifsupply,
                                                                     bargainTotal,
                                                                     [convert],
                                                                      BillType,unitrate,branchid
                                                                ) 
 
                                                                VALUES 
	                                                                (@vchcode,
	                                                                 @atypeId,
	                                                                 @btypeId,
	                                                                 @etypeId,
	                                                                 @ktypeId,
	                                                                 @PtypeId,
	                                                                 @Qty,
	                                                                 @discount,
	                                                                 @discountprice,
	                                                                 @costtotal,
	                                                                 @costprice,
	                                                                 @price,
	                                                                 @total,
	                                                                 @TaxPrice,
	                                                                 @TaxTotal,
	                                                                 @Comment,
	                                                                 @date,
	                                                                 @period,
	                                                                 @tax_total,
	                                                                 @tax,
	                                                                 @discounttotal,
	                                                                 @nCostMode,
	                                                                 @vchtype,
	                                                                 @unit,
                                                                     @isover,
                                                                     @colorid,
	                                                                 @ifsupply,
                                                                     @bargainTotal,
                                                                     @convert,
	                                                                 2,1,'0000100001'
                                                                )";
                                                #endregion
                                                bool exec2 = db.ExecSQL(_iii);
                                                // A failed line insert counts as a failed item. The
                                                // loop continues and the order is rolled back at the
                                                // end.
                                                if (!exec2)
                                                {
                                                    ip = ip + 1;
                                                }
                                                else
                                                {
                                                    //查询出保存入表的订单号
                                                    string dlyorder = "";
                                                    db.AddInParam("vchcode", vchcode);
                                                    // The newest DlyOrder for this vchcode is the line
                                                    // just written and keys the detail row. If none is
                                                    // found, the detail insert is still attempted with
                                                    // an empty dlyorder, but ip already forces a
                                                    // rollback.
                                                    DataTable vtf = db.GetDataTable("select top 1 DlyOrder from BakDlyOrder where vchcode=@vchcode order by DlyOrder desc");
                                                    if (vtf == null || vtf.Rows.Count == 0)
                                                    {
                                                        ip = ip + 1;
                                                    }
                                                    else
                                                    {
                                                        dlyorder = vtf.Rows[0]["DlyOrder"].ToString();
                                                    }
                                                    #region 参数
                                                    db.AddInParam("dlyorder", dlyorder);
                                                    db.AddInParam("sizeid", sizeid);
                                                    db.AddInParam("colorid", colorid);
                                                    db.AddInParam("qty", i.Qty);
                                                    db.AddInParam("toqty", 0);
                                                    db.AddInParam("costtotal", 0);
                                                    db.AddInParam("convert", 0);
                                                    db.AddInParam("bargaintotal", i.Total);
                                                    db.AddInParam("discounttotal", i.Total);
                                                    db.AddInParam("tax_total", tax_total);
                                                    db.AddInParam("taxtotal", tax_total);
                                                    db.AddInParam("total", i.Total);
                                                    #endregion
                                                    //插入订单详情表
                                                    string iscugcidddd = "insert into BakDlyOrderDetail(dlyorder,sizeid,colorid,qty,toqty,costtotal,discounttotal,[convert],bargaintotal,tax_total,taxtotal,total)values(@dlyorder,@sizeid,@colorid,@qty,@toqty,@costtotal,@discounttotal,@convert,@bargaintotal,@tax_total,@taxtotal,@total)";
                                                    // The detail row carries colour, size and the same
                                                    // totals as its line. toqty, costtotal and convert
                                                    // start at zero.
                                                    bool iscugcid = db.ExecSQL(iscugcidddd);
                                                    if (!iscugcid)
                                                    {
                                                        ip = ip + 1;
                                                    }
                                                    else
                                                    {
                                                        //保存成功插入到sql中
                                                        if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID, i.Goods.GoodsID.ToString(), i.Goods.ProductID.ToString(), si.AppKey))
                                                        {
                                                            // The import counter rises only while no item of
                                                            // this order has failed.
                                                            if (ip <= 0)
                                                            {
                                                                //记录导入成功数量加一
                                                                im = im + 1;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ip = ip + 1;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Any failed item sets status "2" and rolls back the
                                        // order. The missing-product log goes through a new
                                        // RaldalinTableLogic that is not given this db.
                                        if (ip > 0)
                                        {
                                            reply = "2";
                                            hasError = true;
                                            if (errorpro.Trim().Length > 0)
                                                new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + errorpro + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                        }
                                    }
                                }
                                #endregion
                                #region 提交或者回滚事务
                                if (hasError)
                                {
                                    //回滚
                                    db.RollbackTransaction();
                                }
                                else
                                {
                                    //提交
                                    db.CommitTransaction();
                                }
                                #endregion
                                // Cleared after commit or rollback, so the catch cannot roll back
                                // a transaction that is already closed.
                                tranOpen = false;
                                //成功的订单记录
                                oid_s += o.OrderID + ",";
                            }
                            else
                            {
                                //订单已导入
                                oid_s += o.OrderID + ",";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);
                        // An exception reports "5" for this order and processing moves on to the
                        // next one. The transaction opened for it is rolled back here.
                        if (tranOpen)
                            db.RollbackTransaction();
                        // The status stays "5" for this order, and the loop continues with the
                        // next one.
                        reply = "5";
                    }
                    // Each non-gift order appends exactly one Order element with its final status.
                    sb.AppendFormat(m, o.OrderID, reply);
                }
                // With an empty list after InterruptOrders, the Orders root is returned with no
                // children.
                return string.Format(xml, sb.ToString());
            }
            else
            {
                // Any softordertype other than "1", including an empty value, takes the
                // delivery-bill path.
                return this.InsertOrderChuKuDan_FZ(db, pe, si, source);
            }
        }
        /// <summary>
        /// 导入出库单
        /// </summary>
        /// <returns></returns>
        protected string InsertOrderChuKuDan_FZ(IDataBase db, List<OrderInfo> pe, ShopInfo si, string source)
        {
            // Writes each order as a draft delivery bill in DlyNdx, with BakDly line rows and
            // BakDlyDetaiL detail rows and one transaction per order. Returns the same Orders XML
            // and status codes as ImportOrder. It is reached from ImportOrder whenever
            // softordertype is not "1".
            db = db ?? DatabaseContext.GetSoftDB();
            int im = 0;
            string oid_s = "";
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Orders>{0}</Orders>";
            string m = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            string reply = "";//完整的回复信息
            StringBuilder sb = new StringBuilder();
            // The voucher type from the config feeds the duplicate check, the header and every
            // line row.
            string bt = ECSyncFactory.GetConfig().GetVchType(si);
            //过滤掉中断订单
            pe = InterruptOrders(pe);
            foreach (OrderInfo o in pe)
            {
                // Gift orders are delegated, and their element is appended as returned. The
                // AppendFormat for other orders sits inside the else branch, so a gift order is
                // listed once.
                if (o.OrderType.ToString() == "rede")
                {
                    sb.Append(this.InsertOrderZengSongDan_FZ(db, o, si, source));
                }
                else
                {//保存订单
                    // reply is reset to "1" for every non-gift order.
                    reply = "1";
                    try
                    {
                        // ip counts failed items for the current order.
                        int ip = 0;
                        #region 判断是否有导入此订单
                        db.AddInParam("Number", source + o.OrderID);
                        db.AddInParam("VchType", bt);
                        // Duplicates are checked in DlyNdx here, so an order imported only through
                        // the order-header path is not seen as imported on this path.
                        DataTable dt = db.GetDataTable("select Number from DlyNdx where Number=@Number and VchType=@VchType");
                        #endregion
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            #region 保存订单
                            bool hasError = false;
                            db.BeginTransaction();

                            #region 参数准备
                            //帐期
                            string Period = ECSyncFactory.GetConfig().GetPeriod(db);
                            //部门类别
                            string btypeid = "";
                            // Customer, employee and warehouse fall back to the shop defaults when
                            // the order's code is empty or not found. A null code throws on
                            // ToString().
                            if (ValidationHelper.IsNullOrEmpty(o.MemberCode.ToString()))
                            {
                                btypeid = si.BtypeID;
                            }
                            else
                            {
                                BtypeInfo btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, o.MemberCode.ToString());
                                if (btype == null)
                                    btypeid = si.BtypeID;
                                else
                                    btypeid = btype.BtypeID;
                            }
                            //收货人类别
                            string etypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(o.Employee.ToString()))
                            {
                                etypeid = si.EtypeID;
                            }
                            else
                            {
                                EmployeeInfo etype = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, o.Employee.ToString());
                                if (etype == null)
                                    etypeid = si.EtypeID;
                                else
                                    etypeid = etype.EtypeID;
                            }
                            //仓库类型
                            string ktypeid = "";
                            if (ValidationHelper.IsNullOrEmpty(o.KUserCode.ToString()))
                            {
                                ktypeid = si.KtypeID;
                            }
                            else
                            {
                                KtypeInfo ktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, o.KUserCode.ToString());
                                if (ktype == null)
                                    ktypeid = si.KtypeID;
                                else
                                    ktypeid = ktype.KtypeID;
                            }
                            #endregion

                            #region 保存资料
                            //保存订单资料
                            db.AddInParam("Number", source + o.OrderID);
                            db.AddInParam("Date", o.CreateTime.ToString("yyyy-MM-dd"));
                            db.AddInParam("VchType", bt);
                            // Summary takes the buyer memo through SubOrderCommentLength with
                            // limit 250, as in ImportOrder.
                            db.AddInParam("Summary", SubOrderCommentLength(o.BuyerMemo, 250));//250字节，对应db.NdxSumId.Comment长度
                            //摘要内容
                            string comment = "366ec:";
                            // The comment fields follow the same order as ImportOrder, with
                            // payment method first.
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
                            // The marker is appended after the cut to 250, so it is never
                            // truncated away.
                            comment = SubOrderCommentLength(comment, 250);
                            if (o.BuyerMemo.Contains("积分换购"))
                            {
                                comment = comment + "【积分换购】";
                            }
                            db.AddInParam("Comment", comment);
                            db.AddInParam("btypeid", btypeid);
                            db.AddInParam("etypeid", etypeid);
                            db.AddInParam("ktypeid", ktypeid);
                            db.AddInParam("ktypeid2", "");
                            db.AddInParam("ifcheck", 0);
                            // checke and inputno both take the chosen employee id here. The
                            // order-header path leaves checke empty.
                            db.AddInParam("checke", etypeid);
                            db.AddInParam("account", "");
                            db.AddInParam("inputno", etypeid);

                            db.AddInParam("SiteId", 0);
                            db.AddInParam("BranchId", "0000100001");
                            db.AddInParam("BranchId2", "");
                            // The header is a draft (Draft 1) with RedWord "F". Qty is ItemsQty
                            // and Total is FinalFee as sent by the shop.
                            db.AddInParam("Draft", 1);
                            db.AddInParam("RedWord", "F");
                            db.AddInParam("Qty", o.ItemsQty);
                            db.AddInParam("Total", o.FinalFee);
                            // Preferential adds the promotion discount and the coupon face value,
                            // e.g. PmtFee 5 and CouponFaceValue 10 give 15.
                            db.AddInParam("Preferential", o.PmtFee + o.CouponFaceValue);
                            // VipDiscount and ZdDiscount are 100, IfOut and SkipFlag false, and
                            // LimitTime today.
                            db.AddInParam("VipDiscount", 100);
                            db.AddInParam("IfOut", false);
                            db.AddInParam("LimitTime", DateTime.Now.ToString("yyyy-MM-dd"));
                            db.AddInParam("SkipFlag", false);
                            db.AddInParam("ZdDiscount", 100);
                            // Values pair with columns by position. After @VipDiscount come
                            // literal 0s for BarterType and CheckAndAccept, then @IfOut and
                            // @LimitTime, then literal 0s for DlyVchcode and Flag, then @SkipFlag,
                            // @Draft, @ZdDiscount and @Preferential. period is the literal 1 and
                            // billtype 2.
                            string ndxordersript = @"INSERT INTO [DlyNdx] 
	                                                     (	 
	                                                     [Date],
	                                                     number,
	                                                     VchType,
	                                                     summary,
	                                                     Comment,
	                                                     btypeid,
	                                                     etypeid,
	                                                     ktypeid,
	                                                     ktypeid2,
	                                                     ifcheck,
	                                                     checke,
	                                                     period,
	                                                     account,
  	                                                     inputno,	 
	                                                     SiteId,
                                                         billtype,
                                                         BranchId,
                                                         BranchId2,RedWord,Qty,Total,VipDiscount,BarterType,CheckAndAccept,IfOut,LimitTime,DlyVchcode,Flag,SkipFlag,Draft,ZdDiscount,Preferential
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
	                                                     1,
	                                                     @account,	
	                                                     @inputno,	 
	                                                     @Siteid,
                                                         2,
                                                         @BranchId,
                                                         @BranchId2,@RedWord,@Qty,@Total,@VipDiscount,0,0,@IfOut,@LimitTime,0,0,@SkipFlag,@Draft,@ZdDiscount,@Preferential)";
                            bool exec = db.ExecSQL(ndxordersript);
                            #endregion
                            // A failed header insert reports "5" and skips the items.
                            if (!exec)
                            {
                                reply = "5";
                                hasError = true;
                            }
                            else
                            {
                                //插入订单总表成功则开始插入订单详细表
                                //获取刚刚插入的原单的帐套号
                                string vchcode = "";
                                #region 查询单据
                                db.AddInParam("number", source + o.OrderID);
                                db.AddInParam("VchType", bt);
                                // The newest Vchcode for this Number and type is the header just
                                // inserted. It keys every BakDly row.
                                DataTable dtf = db.GetDataTable("select top 1 Vchcode from DlyNdx where number=@number and VchType=@VchType order by Vchcode desc");
                                // An empty read-back sets "5", but the items still run with an
                                // empty vchcode and are discarded by the rollback.
                                if (dtf == null || dtf.Rows.Count == 0)
                                {
                                    //dlyndx表保存不成功
                                    reply = "5";
                                    hasError = true;
                                }
                                else
                                {
                                    vchcode = dtf.Rows[0]["Vchcode"].ToString();
                                }
                                #endregion

                                List<OrderItemInfo> list = o.OrderItems;
                                // A null or empty item list reports "6".
                                if (list == null || list.Count == 0)
                                {
                                    //保存不成功
                                    reply = "6";
                                    hasError = true;
                                }
                                else
                                {
                                    // totalcost adds the tax-inclusive total of each line whose
                                    // detail row was written.
                                    Decimal totalcost = 0;
                                    string errorpro = "";//不存在的货品编号
                                    foreach (OrderItemInfo i in list)
                                    {
                                        #region 参数准备
                                        string billid = "";
                                        string colorid = "1";//使用默认颜色
                                        string sizeid = "1";//使用默认尺码
                                        //获取货品资料

                                        ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, i.Goods.ProductNo.Split('~')[0]);//解析拼接的商品编号
                                        //解析拼接的商品编号
                                        string[] pro = i.Goods.ProductNo.Split('~');
                                        #endregion
                                        //判断是否存在货品
                                        if (p == null)
                                        {
                                            ip = ip + 1;
                                            // Missing product numbers are joined with commas and
                                            // logged once for the order after the loop.
                                            errorpro = errorpro + (errorpro.Trim().Length == 0 ? i.Goods.ProductNo : "," + i.Goods.ProductNo);
                                        }
                                        else
                                        {
                                            string props = i.Goods.Props;
                                            string[] pps = props.Split(';');
                                            // Colour and size lookups need non-empty Props and at
                                            // least three ProductNo segments. CSPZ then chooses
                                            // which of the two are resolved.
                                            if (ValidationHelper.IsNullOrEmpty(props) || pro.Length < 3)
                                            {
                                                colorid = "1";
                                                sizeid = "1";
                                            }
                                            else// 多属性
                                            {
                                                string las = p.CSPZ;
                                                switch (las)
                                                {
                                                    case "0":
                                                        colorid = GetColorID(db, pro[1].ToString());
                                                        sizeid = GetSizeID(db, pro[2].ToString());
                                                        break;
                                                    case "1":
                                                        colorid = GetColorID(db, pro[1].ToString());
                                                        sizeid = "1";
                                                        break;
                                                    case "2":
                                                        colorid = "1";
                                                        sizeid = GetSizeID(db, pro[2].ToString());
                                                        break;
                                                    case "3":
                                                        colorid = "1";
                                                        sizeid = "1";
                                                        break;
                                                    default:
                                                        colorid = "1";
                                                        sizeid = "1";
                                                        break;
                                                }
                                            }

                                            //库存ID
                                            billid = p.ProductID.ToString();

                                            #region insert脚本
                                            db.AddInParam("vchcode", vchcode);
                                            db.AddInParam("atypeid", "0000100001");
                                            db.AddInParam("btypeid", btypeid);
                                            db.AddInParam("etypeid", etypeid);
                                            db.AddInParam("ktypeid", ktypeid);
                                            db.AddInParam("ktypeid2", "");
                                            // billid is the product's ProductID as text, written
                                            // as PtypeId.
                                            db.AddInParam("PtypeId", billid);
                                            db.AddInParam("Qty", i.Qty);
                                            db.AddInParam("discount", 100);
                                            db.AddInParam("DiscountPrice", i.Price);
                                            // CostTotal and CostPrice take the item's Total and
                                            // Price, so each line's cost equals its selling value.
                                            // The discount stays 100.
                                            db.AddInParam("CostTotal", i.Total);
                                            db.AddInParam("CostPrice", i.Price);
                                            db.AddInParam("Price", i.Price);
                                            db.AddInParam("total", i.Total);
                                            decimal tax_price = 0;//含税单价
                                            decimal tax_total = 0;//含税金额

                                            // The rate fallback is the same as in the other
                                            // imports: an empty or zero item rate uses
                                            // importordertax, else "0".
                                            string ifstax = i.Tax;
                                            if (ValidationHelper.IsNullOrEmpty(ifstax) || ifstax == "0" || ifstax == "0.00")
                                            {
                                                //门市价不为空 税率为空，则取出配置的导入订单默认税率
                                                if (si.importordertax == "0" || ValidationHelper.IsNullOrEmpty(si.importordertax))
                                                {
                                                    ifstax = "0";
                                                }
                                                else
                                                {
                                                    ifstax = si.importordertax;
                                                }
                                            }
                                            if (ValidationHelper.IsNullOrEmpty(ifstax) || ifstax == "0" || ifstax == "0.00")
                                            {
                                                tax_price = i.Price;
                                                tax_total = i.Total;
                                            }
                                            else
                                            {
                                                // Price 40 at rate "5" gives TaxPrice 42. The line
                                                // total is scaled the same way.
                                                tax_price = i.Price + i.Price * decimal.Parse(ifstax) / 100;

                                                tax_total = i.Total + i.Total * decimal.Parse(ifstax) / 100;
                                            }
                                            db.AddInParam("TaxPrice", tax_price);
                                            db.AddInParam("TaxTotal", tax_total);
                                            db.AddInParam("Tax_total", tax_total);
                                            // The item memo is "" when null and the first 100
                                            // characters when longer.
                                            db.AddInParam("Comment", i.ItemMemo == null ? "" : (i.ItemMemo.Length > 100 ? i.ItemMemo.Substring(0, 100) : (i.ItemMemo== null)?"": i.ItemMemo));
                                            db.AddInParam("date", o.CreateTime.ToString("yyyy-MM-dd"));
                                            // usedtype 1 goes in as a parameter and closes the
                                            // VALUES list after the literal BillType 2.
                                            db.AddInParam("usedtype", 1);
                                            db.AddInParam("period", Period);
                                            db.AddInParam("tax", ifstax);
                                            db.AddInParam("discounttotal", i.Total);
                                            db.AddInParam("CostMode", 0);
                                            db.AddInParam("vchtype", bt);
                                            db.AddInParam("unit", 0);
                                            db.AddInParam("colorid", colorid);
                                            db.AddInParam("ifsupply", 0);
                                            db.AddInParam("nOrderCode", 0);
                                            db.AddInParam("nOrderDlyCode", 0);
                                            db.AddInParam("iscomplement", 0);
                                            db.AddInParam("colorid", colorid);
                                            db.AddInParam("bargainTotal", i.Total);
                                            db.AddInParam("convert", 0);
                                            // costmode receives @nCostMode, which is 0.
                                            db.AddInParam("nCostMode", 0);
                                            // Columns and values pair by position. costmode takes
                                            // @nCostMode, BillType the literal 2 and usedtype
                                            // @usedtype.
                                            string _iii = @"INSERT INTO  [BakDly] 
	                                                                 ([vchcode],
	                                                                 [atypeId],
	                                                                 [btypeId],
	                                                                 [etypeId],
	                                                                 [ktypeId],
	                                                                 [PtypeId],
	                                                                 [Qty],
	                                                                 [discount],
	                                                                 [discountprice],
	                                                                 [costtotal],
	                                                                 [costPrice],
	                                                                 [price],
	                                                                 [total],
	                                                                 [TaxPrice],
	                                                                 [TaxTotal],
	                                                                 [comment],
	                                                                 [date],
	                                                                 [period],
	                                                                 [tax_total],
	                                                                 [tax],
	                                                                 [discounttotal],
	                                                                 [costmode],
	                                                                 [vchtype],
	                                                                 [unit],
                                                                   
                                                                     [colorid],
                                                                     ifsupply,
                                                                     bargainTotal,
                                                                     [convert],
                                                                      BillType,usedtype
                                                                ) 
 
                                                                VALUES 
	                                                                (@vchcode,
	                                                                 @atypeId,
	                                                                 @btypeId,
	                                                                 @etypeId,
	                                                                 @ktypeId,
	                                                                 @PtypeId,
	                                                                 @Qty,
	                                                                 @discount,
	                                                                 @discountprice,
	                                                                 @costtotal,
	                                                                 @costprice,
	                                                                 @price,
	                                                                 @total,
	                                                                 @TaxPrice,
	                                                                 @TaxTotal,
	                                                                 @Comment,
	                                                                 @date,
	                                                                 @period,
	                                                                 @tax_total,
	                                                                 @tax,
	                                                                 @discounttotal,
	                                                                 @nCostMode,
	                                                                 @vchtype,
	                                                                 @unit,
                                                                   
                                                                     @colorid,
	                                                                 @ifsupply,
                                                                     @bargainTotal,
                                                                     @convert,
	                                                                 2,@usedtype
                                                                )";
                                            #endregion
                                            // A failed line insert counts as a failed item. Later
                                            // items are still tried before the rollback.
                                            bool exec2 = db.ExecSQL(_iii);
                                            if (!exec2)
                                            {
                                                ip = ip + 1;
                                            }
                                            else
                                            {
                                                //查询出保存入表的订单号
                                                string dlyorder = "";
                                                db.AddInParam("vchcode", vchcode);
                                                // The newest DlyOrder in bakdly for this vchcode is
                                                // the line just inserted. It keys the detail row.
                                                DataTable vtf = db.GetDataTable("select top 1 DlyOrder from bakdly  where vchcode=@vchcode order by DlyOrder desc");
                                                if (vtf == null || vtf.Rows.Count == 0)
                                                {
                                                    // Without a DlyOrder, the detail insert still runs
                                                    // with an empty key, but ip now forces the rollback.
                                                    ip = ip + 1;
                                                }
                                                else
                                                {
                                                    dlyorder = vtf.Rows[0]["DlyOrder"].ToString();
                                                }
                                                #region 参数
                                                db.AddInParam("dlyorder", dlyorder);
                                                db.AddInParam("sizeid", sizeid);
                                                db.AddInParam("colorid", colorid);
                                                db.AddInParam("qty", i.Qty);
                                                db.AddInParam("costtotal", 0);
                                                db.AddInParam("discounttotal", i.Total);
                                                db.AddInParam("convert", 0);
                                                db.AddInParam("bargaintotal", i.Total);
                                                db.AddInParam("discounttotal", i.Total);
                                                db.AddInParam("tax_total", tax_total);
                                                db.AddInParam("taxtotal", tax_total);
                                                db.AddInParam("total", i.Total);
                                                // SaleMoney is the untaxed item total. CostTotal and
                                                // JoinCostTotal are zero on the detail row, although
                                                // the line row carries costs.
                                                db.AddInParam("SaleMoney", i.Total);
                                                db.AddInParam("JoinCostTotal", 0);
                                                #endregion
                                                // The detail columns and values follow the same
                                                // order: Total takes @total, TaxTotal @taxtotal and
                                                // Tax_Total @tax_total.
                                                string _script3 = @"INSERT INTO [BakDlyDetaiL]
           ([DlyOrder]
           ,[SizeId]
           ,[ColorID]
           ,[Qty]
           ,[CostTotal]
           ,[Total]
           ,[TaxTotal]
           ,[Tax_Total]
           ,[BargainTotal]
           ,[Convert]
           ,[DiscountTotal]
           ,[SaleMoney]
           ,[JoinCostTotal])
values(
    @dlyorder,@sizeid,@colorid,@qty,@costtotal,@total,@taxtotal,@tax_total,@bargaintotal,@convert,@discounttotal,@SaleMoney,@JoinCostTotal
)";
                                                bool iscugcid = db.ExecSQL(_script3);
                                                if (!iscugcid)
                                                {
                                                    ip = ip + 1;
                                                }
                                                else
                                                {
                                                    // Only lines whose detail row was written add to
                                                    // totalcost.
                                                    totalcost += tax_total;
                                                    //保存成功插入到sql中
                                                    if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + o.OrderID, i.Goods.GoodsID.ToString(), i.Goods.ProductID.ToString(), si.AppKey))
                                                    {
                                                        // The import counter rises only while no item of
                                                        // this order has failed.
                                                        if (ip <= 0)
                                                        {
                                                            //记录导入成功数量加一
                                                            im = im + 1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ip = ip + 1;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Any failed item gives "2" and rolls the order back. The
                                    // missing products are logged once for the order.
                                    if (ip > 0)
                                    {
                                        reply = "2";
                                        hasError = true;
                                        //记录没有成功导入的货号
                                        if (errorpro.Trim().Length > 0)
                                            new RaldalinTableLogic().InsertIntoNotSucOrders(o.OrderID, "", "", si.AppKey, "商品编码为：" + errorpro + "的商品在管家婆软件里不存在", o.CreateTime.ToString());
                                    }
                                }
                            }
                            #endregion

                            #region 提交或者回滚事务
                            if (hasError)
                            {
                                //回滚
                                db.RollbackTransaction();
                            }
                            else
                            {
                                //提交
                                db.CommitTransaction();
                            }
                            #endregion
                            //成功的订单记录
                            oid_s += o.OrderID + ",";
                        }
                        else
                        {
                            //订单已导入
                            oid_s += o.OrderID + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged, the transaction rolled back and the order
                        // reported as "5". The loop continues with the next order.
                        ILog log = LogHelper.GetLogger();
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);
                        db.RollbackTransaction();
                        reply = "5";
                    }
                    // One element per non-gift order, carrying its final status.
                    sb.AppendFormat(m, o.OrderID, reply);
                }
            }
            // The Orders root holds elements from both this loop and the gift imports, in list
            // order.
            return string.Format(xml, sb.ToString());
        }
        /// <summary>
        /// 导入赠送单
        /// </summary>
        /// <param name="orderindex">订单信息实体类</param>
        /// <param name="si">网店信息实体类</param>
        /// <returns>导入成功或失败</returns>
        protected virtual string InsertOrderZengSongDan_FZ(IDataBase db, OrderInfo orderindex, ShopInfo si, string source)
        {
            // Writes a gift order as a stock bill of type "139" in stockbill, with one
            // stockbilldata row and one stockbilldatadetail row per item, all in one transaction.
            // Quantities are stored negated. Returns a single Order element, not an Orders
            // document, so callers append it to their own builder. Status is "1" when written or
            // already present, "2" when any item failed, "5" on header failure or exception, and
            // "6" when there are no items.
            db = db ?? DatabaseContext.GetSoftDB();
            //业务单据类型
            string bvl = "139";
            StringBuilder sb = new StringBuilder();
            //响应标示 默认1成功
            string reply = "1";
            //二次响应数据模板
            string m = "<Order><OrderId>{0}</OrderId><Status>{1}</Status></Order>";
            // dt starts as a time-based string from StringHelper and becomes this bill's Vchcode
            // below. The same value keys the header, every item row and every detail row.
            string dt = StringHelper.DateTimeRandomString;
            // ip counts failed items. Any nonzero value ends in status "2" and a rollback.
            int ip = 0;
            #region 赠送单导入
            try
            {
                #region 判断是否有导入此订单
                db.AddInParam("Number", source + orderindex.OrderID);
                db.AddInParam("VchType", bvl);
                // HasData finds an earlier import by type and Number. The order then reports "1"
                // and no transaction is opened.
                bool _re = db.HasData("select 1 from stockbill where vchtype=@VchType and number=@Number");
                #endregion
                if (_re)
                {
                    reply = "1";
                }
                else
                {
                    #region 保存订单
                    bool hasError = false;
                    // One transaction covers the header and all item rows of this gift order.
                    db.BeginTransaction();
                    #region 参数准备
                    //默认资料
                    string dtypeid = si.DtypeID;
                    // Ids start at the shop defaults and are replaced only when the order's code
                    // resolves. Unlike the other imports, an empty code skips the lookup and
                    // ToString() is not reached.
                    string stypeId = si.StypeID;
                    string btypeId = si.BtypeID;
                    string etypeId = si.EtypeID;
                    string ktypeId = si.KtypeID;
                    //获取帐期
                    string period = ECSyncFactory.GetConfig().GetPeriod(db);
                    //部门
                    if (!ValidationHelper.IsNullOrEmpty(orderindex.MemberCode))
                    {
                        // A found Btype replaces the default customer id, and a miss keeps
                        // si.BtypeID.
                        BtypeInfo _btype = ECSyncFactory.GetConfig().GetBtypeInfoByUserCode(db, orderindex.MemberCode.ToString());
                        if (_btype != null)
                            btypeId = _btype.BtypeID;
                    }
                    //经办人
                    if (!ValidationHelper.IsNullOrEmpty(orderindex.Employee))
                    {
                        // A found employee replaces the default etypeId, and a miss keeps
                        // si.EtypeID.
                        EmployeeInfo _etype = ECSyncFactory.GetConfig().GetEmployeeInfoByUserCode(db, orderindex.Employee.ToString());
                        if (_etype != null)
                            etypeId = _etype.EtypeID;
                    }
                    //仓库
                    if (!ValidationHelper.IsNullOrEmpty(orderindex.KUserCode))
                    {
                        // A found warehouse also replaces stypeId, which is later written as
                        // BranchId.
                        KtypeInfo _ktype = ECSyncFactory.GetConfig().GetKtypeInfoByUserCode(db, orderindex.KUserCode.ToString());
                        if (_ktype != null)
                        {
                            ktypeId = _ktype.KtypeID;
                            stypeId = _ktype.StypeID;
                        }
                    }
                    #endregion
                    #region 保存数据
                    //保存资料
                    db.AddInParam("BillType", "3");
                    // The stock-bill type "139" also feeds the duplicate check above and every
                    // item row below.
                    db.AddInParam("VchType", bvl);
                    //转成对应的资料类型的唯一编号
                    dt = dt.Replace("-", "").Substring(2);
                    // Hyphens are removed and the first two characters dropped before the value is
                    // used as Vchcode. Fewer than two characters left would throw
                    // ArgumentOutOfRangeException, and the order reports "5".
                    db.AddInParam("Vchcode", dt);
                    db.AddInParam("Draft", "1");
                    // The header date uses ToShortDateString, which follows the current culture's
                    // short date pattern.
                    db.AddInParam("Date", orderindex.CreateTime.Date.ToShortDateString());
                    db.AddInParam("Number", source + orderindex.OrderID);
                    db.AddInParam("BtypeId", btypeId);
                    db.AddInParam("BranchId", stypeId);
                    db.AddInParam("EtypeId", etypeId);
                    db.AddInParam("KtypeId", ktypeId);
                    db.AddInParam("Period", period);
                    db.AddInParam("Qty", orderindex.ItemsQty);
                    // The gift bill's Total is 0, and its Qty is the order's ItemsQty.
                    db.AddInParam("Total", 0);
                    db.AddInParam("Dtypeid", dtypeid);
                    db.AddInParam("ifTally", 0);
                    db.AddInParam("ZdDiscount", 0);
                    db.AddInParam("AcceptState", "");
                    db.AddInParam("Summary", orderindex.BuyerMemo);
                    db.AddInParam("SkipFlag", 0);
                    // The comment comes from GetComment, which applies the same shop flags as the
                    // order imports but places the marker in front.
                    db.AddInParam("Comment", GetComment(si, orderindex));

                    // Columns and values are listed in the same order, one parameter each.
                    string _sbreceiving = @"
INSERT INTO stockbill ( BillType, VchType, Vchcode, Draft, [Date], Number, BtypeId, BranchId, EtypeId, KtypeId, Period, Qty, Total, Dtypeid, ifTally, ZdDiscount, AcceptState, Summary, SkipFlag, Comment) 
VALUES(@BillType,@VchType,@Vchcode,@Draft,@Date,@Number,@BtypeId,@BranchId,@EtypeId,@KtypeId,@Period,@Qty,@Total,@Dtypeid,@ifTally,@ZdDiscount,@AcceptState,@Summary,@SkipFlag,@Comment)
";
                    #endregion
                    bool _imperting = db.ExecSQL(_sbreceiving);
                    #endregion
                    // Header failure skips the items and leads to status "5" and a rollback.
                    if (_imperting)
                    {
                        List<OrderItemInfo> li = orderindex.OrderItems;
                        // A null or empty item list leads to status "6" and a rollback.
                        if (li != null && li.Count > 0)
                        {
                            string colorid = "1";//颜色ID
                            string sizeid = "1";//尺寸ID
                            // errpros collects missing product numbers, comma-joined, for one log
                            // entry after the loop.
                            string errpros = "";
                            foreach (OrderItemInfo i in li)
                            {
                                // The product is looked up by the first '~' segment of ProductNo.
                                ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, i.Goods.ProductNo.Split('~')[0]);
                                //解析拼接的商品编号
                                string[] pro = i.Goods.ProductNo.Split('~');

                                if (p != null)
                                {
                                    string props = i.Goods.Props;
                                    string[] pps = props.Split(';');
                                    // Colour and size lookups need non-empty Props and at least
                                    // three segments. CSPZ then picks which of them to resolve.
                                    if (!ValidationHelper.IsNullOrEmpty(props) && pro.Length >= 3)// 多属性
                                    {
                                        #region 货品绑定属性
                                        //获取货品的 绑定关系
                                        string cspz = p.CSPZ;
                                        switch (cspz)
                                        {
                                            case "0":
                                                colorid = GetColorID(db, pro[1].ToString());
                                                sizeid = GetSizeID(db, pro[2].ToString());
                                                break;
                                            case "1":
                                                colorid = GetColorID(db, pro[1].ToString());
                                                sizeid = "1";
                                                break;
                                            case "2":
                                                colorid = "1";
                                                sizeid = GetSizeID(db, pro[2].ToString());
                                                break;
                                            case "3":
                                                colorid = "1";
                                                sizeid = "1";
                                                break;
                                            default:
                                                colorid = "1";
                                                sizeid = "1";
                                                break;
                                        }
                                        #endregion
                                    }
                                    #region 保存细节的参数
                                    // BillType "3", the stock-bill type and the Vchcode repeat on
                                    // every item row, and AtypeId is a fixed literal.
                                    db.AddInParam("BillType", "3");
                                    db.AddInParam("Vchcode", dt);
                                    db.AddInParam("Vchtype", bvl);
                                    db.AddInParam("Draft", "1");
                                    db.AddInParam("AtypeId", "0000100001");
                                    db.AddInParam("BtypeId", btypeId);
                                    db.AddInParam("BranchId", stypeId);
                                    db.AddInParam("EtypeId", etypeId);
                                    db.AddInParam("KtypeId", ktypeId);
                                    // p is non-null in this branch, so ProductID is safe to read
                                    // here.
                                    db.AddInParam("PtypeId", p.ProductID);
                                    // Quantity is stored negated, e.g. an item of 2 becomes -2, on
                                    // both the item row and its detail row.
                                    db.AddInParam("Qty", -i.Qty);
                                    db.AddInParam("Discount", 100m);
                                    // Item rows are dated today, not with the order's creation
                                    // date used on the header.
                                    db.AddInParam("Date", DateTime.Now.Date.ToShortDateString());
                                    db.AddInParam("Usedtype", "1");
                                    db.AddInParam("Period", period);
                                    // Every gift item row gets CostMode 4, Discount 100, PHRows 1
                                    // and UnitRate 1.
                                    db.AddInParam("CostMode", 4);
                                    db.AddInParam("Colorid", colorid);
                                    db.AddInParam("PHRows", 1);
                                    db.AddInParam("UnitRate", 1);

                                    string _FFF = @"
INSERT INTO stockbilldata( BillType, Vchcode, Vchtype, Draft, AtypeId, BtypeId, BranchId, EtypeId, KtypeId, PtypeId, Qty, Discount, Date, Usedtype, Period, CostMode, Colorid, PHRows, UnitRate) 
VALUES( @BillType, @Vchcode, @Vchtype, @Draft, @AtypeId, @BtypeId, @BranchId, @EtypeId, @KtypeId, @PtypeId, @Qty, @Discount, @Date, @Usedtype, @Period, @CostMode, @Colorid, @PHRows, @UnitRate)
";
                                    #endregion
                                    //执行插入订单细节操作
                                    if (db.ExecSQL(_FFF))
                                    {
                                        #region 查询最新的stockbilldata的dylorder
                                        db.AddInParam("Vchcode", dt);
                                        // GetString returns the newest dlyorder for this Vchcode,
                                        // which is the item row just inserted. An empty result
                                        // counts as a failed item.
                                        string dlyorder = db.GetString("select top 1 dlyorder from stockbilldata where vchcode=@Vchcode order by dlyorder desc");
                                        #endregion

                                        if (!string.IsNullOrEmpty(dlyorder))//对应stockbilldata的单号
                                        {
                                            #region 保存关联表的参数
                                            // The detail row is tied to its item row by DlyOrder
                                            // and to the bill by Vchcode and type.
                                            db.AddInParam("DlyOrder", dlyorder);
                                            db.AddInParam("Draft", 1);
                                            db.AddInParam("SizeID", sizeid);
                                            db.AddInParam("ColorID", colorid);
                                            db.AddInParam("Qty", -i.Qty);
                                            db.AddInParam("Usedtype", 1);
                                            db.AddInParam("PHRows", 1);
                                            db.AddInParam("Vchcode", dt);
                                            db.AddInParam("vchtype", bvl);
                                            string _FGHFG = @"
INSERT INTO stockbilldatadetail( DlyOrder, Draft, SizeID, ColorID, Qty, Usedtype, PHRows, Vchcode, vchtype) 
VALUES( @DlyOrder, @Draft, @SizeID, @ColorID, @Qty, @Usedtype, @PHRows, @Vchcode, @vchtype )
";
                                            #endregion
                                            //执行插入stockbilldatadetail
                                            if (db.ExecSQL(_FGHFG))
                                            {
                                                //保存成功插入到sql中
                                                if (new RaldalinTableLogic().InsertIntoSucOrders(db, source + orderindex.OrderID, i.Goods.GoodsID.ToString(), i.Goods.ProductID.ToString(), si.AppKey))
                                                {
                                                    // An item's success sets "1", but a failure in any
                                                    // item still ends as "2", because that failure has
                                                    // already raised ip.
                                                    reply = "1";
                                                }
                                                else
                                                {
                                                    ip = ip + 1;
                                                }
                                            }
                                            else
                                            {
                                                ip = ip + 1;
                                            }
                                        }
                                        else
                                        {
                                            ip = ip + 1;
                                        }
                                    }
                                    else
                                    {
                                        ip = ip + 1;
                                        // Status "6" for a failed item insert does not last. ip is
                                        // now nonzero, so the check after the loop replaces it
                                        // with "2".
                                        reply = "6";
                                    }
                                }
                                else
                                {
                                    // A missing product is collected and counted, and the loop
                                    // moves on to the next item.
                                    errpros += errpros.Trim().Length == 0 ? i.Goods.ProductNo : "," + i.Goods.ProductNo;
                                    ip = ip + 1;
                                    reply = "6";
                                }
                            }

                            // Two items with the second product missing give ip 1 and reply "2",
                            // so the whole stock bill is rolled back.
                            if (ip > 0)
                            {
                                reply = "2";
                                hasError = true;
                                //记录没有成功导入的货号
                                if (errpros.Trim().Length > 0)
                                {
                                    // The missing-product log is written through a new
                                    // RaldalinTableLogic without this db. Whether it survives the
                                    // rollback below depends on that class.
                                    new RaldalinTableLogic().InsertIntoNotSucOrders(orderindex.OrderID, "", "", si.AppKey, "商品编码为：" + errpros + "的商品在管家婆软件里不存在", orderindex.CreateTime.ToString());
                                }
                            }
                        }
                        else
                        {
                            // No items: status "6" and a rollback of the lone header.
                            reply = "6";
                            hasError = true;
                        }
                    }
                    else
                    {
                        // A failed header insert: status "5" and a rollback.
                        reply = "5";
                        hasError = true;
                    }
                    #region 提交或者回滚事务
                    if (hasError)
                    {
                        //回滚
                        db.RollbackTransaction();
                    }
                    else
                    {
                        //提交
                        db.CommitTransaction();
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                // The exception message is logged, the transaction rolled back and status "5"
                // reported for this order.
                db.RollbackTransaction();
                reply = "5";
            }
            #endregion
            // One Order element with this order's id and final status is produced.
            sb.AppendFormat(m, orderindex.OrderID, reply);
            return sb.ToString();
        }

        /// <summary>
        /// 生成赠品单的摘要
        /// </summary>
        /// <param name="si"></param>
        /// <param name="orderindex"></param>
        /// <returns></returns>
        protected string GetComment(ShopInfo si, OrderInfo orderindex)
        {
            // Builds the gift bill's Comment from the shop flags equal to "1", in fixed order,
            // each field labelled and followed by a space, with payment method last. The text is
            // cut with SubOrderCommentLength to 250, and the points-exchange marker is then put in
            // front when BuyerMemo contains it, so a marked comment can exceed 250 by the marker's
            // length. A null BuyerMemo throws on Contains.
            string comment = "366ec:";
            if (si.orderno == "1")
            {
                comment = comment + "订单号：" + orderindex.OrderID + " ";
            }
            if (si.shouhuoren == "1")
            {
                comment = comment + "收货人：" + orderindex.AddName + " ";
            }
            if (si.shouhuorenmobile == "1")
            {
                comment = comment + "手机：" + orderindex.AddMobile + " ";
            }
            if (si.shouhuorentel == "1")
            {
                comment = comment + "电话：" + orderindex.AddTel + " ";
            }
            if (si.shouhuorenaddress == "1")
            {
                comment = comment + "收货地址：" + orderindex.AddAddr + " ";
            }
            if (si.peisong == "1")
            {
                comment = comment + "配送方式：" + orderindex.DlyName + orderindex.DeliveryTime + " ";
            }
            if (si.wuliufee == "1")
            {
                comment = comment + "物流配送费：" + orderindex.DlyFee + " ";
            }
            if (si.whichshop == "1")
            {
                comment = comment + "来源店铺：" + si.ShopName + " ";
            }
            if (si.jingshouren == "1")
            {
                comment = comment + "经手人：" + orderindex.Employee + " ";
            }
            if (si.yundanhao == "1")
            {
                comment = comment + "运单号：" + orderindex.TravelNo + " ";
            }
            if (si.payname == "1")
            {
                comment = comment + "付款方式：" + orderindex.PayName + " ";
            }
            if (ValidationHelper.IsNullOrEmpty(comment))
            {
                comment = "积分换购|赠送单:给【" + orderindex.AddName + "】,【电话：" + orderindex.AddMobile + " " + orderindex.AddTel + "】,配送方式：" + orderindex.DlyName + ",物流配送费：" + orderindex.DlyFee;
            }
            comment = SubOrderCommentLength(comment, 250);
            if (orderindex.BuyerMemo.Contains("积分换购"))
            {
                // Here the marker is prefixed, while ImportOrder and InsertOrderChuKuDan_FZ append
                // it.
                comment = "【积分换购】" + comment;
            }
            return comment;
        }
        #region 获取颜色和尺码的ID号
        public string GetColorID(IDataBase db, string cname)
        {
            // Matches Color.Name exactly after trimming the input, so " Red " looks up "Red". The
            // first row's ColorID is returned as text, and "1" when nothing matches, the same
            // default the imports use. A null name throws on Trim.
            db.AddInParam("cname", cname.Trim());
            DataTable tf = db.GetDataTable("select top 1 ColorID from Color where  Name=@cname");
            if (tf == null || tf.Rows.Count == 0)
            {
                return "1";
            }
            else
            {
                return tf.Rows[0]["ColorID"].ToString();
            }
        }
        public string GetSizeID(IDataBase db, string cname)
        {
            // Works like GetColorID against Size.Name, returning SizeId as text, or "1" when no
            // size has that name.
            db.AddInParam("cname", cname.Trim());
            DataTable tf = db.GetDataTable("select top 1 SizeId from Size where  Name=@cname");
            if (tf == null || tf.Rows.Count == 0)
            {
                return "1";
            }
            else
            {
                return tf.Rows[0]["SizeId"].ToString();
            }
        }
        #endregion

        #region 发货数据
        public override DataTable GetFinishOrders(IDataBase db, ShopInfo si)
        {
            // Returns delivered lines for reporting back to the shop, or null when the query finds
            // no rows. Each row carries the order number, a product key of code, colour and size
            // joined by '~', negated quantity and money, the warehouse code and a tempSQL column
            // holding SQL text built for that line.
            db = db ?? DatabaseContext.GetSoftDB();
            // The first query joins each delivery bill to the order header named first in its
            // OrderList. For "105,106", charindex finds the comma at 4 in "105,106,", and
            // SUBSTRING from 0 for 4 characters yields "105". A list without commas is used whole.
            string sql = "";
            // The first query drops lines whose orderid plus billnumid already sits in
            // EcShopSyncOrderTemp. For example, order "X1" with key "P1~Red~M" is checked as
            // "X1P1~Red~M". Its tempSQL deletes the sync rows when the header's IsOver is 1 and
            // otherwise inserts that key. The second half adds bills matched to EcShopSyncOrder by
            // their own Number, with "_ZS" removed and a delete-only tempSQL.
            if (si.softordertype == "1")
            {
                //出库单发货数据
                sql = @"
SELECT  c.number, '0' dlyName, '' dlyNo, -e.Total AS totalMoney,
        st.usercode AS kusercode,
        CASE c.IsOver
          WHEN 1
          THEN 'delete from [EcShopSyncOrderTemp] where orderid=''' + c.Number
               + ''';delete from [EcShopSyncOrder] where orderid='''
               + c.Number + ''';'
          ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
               + c.Number + ''',''' + p.UserCode + '~' + cc.Name + '~'
               + ss.name + ''');'
        END AS tempSQL,
        p.UserCode + '~' + cc.Name + '~' + ss.name AS pusercode, -e.Qty AS qty,
        cc.Name AS colortext, ss.name AS sizetext
FROM    dlyndx a
        JOIN dbo.DlyNdxOrder c ON substring(a.OrderList,0,charindex(',',a.OrderList+',')) = c.Vchcode
        JOIN dbo.EcShopSyncOrder b ON c.number = b.orderid
        JOIN DlyData d ON a.Vchcode = d.Vchcode
        JOIN DlyDataDetail e ON d.DlyOrder = e.DlyOrder
        JOIN dbo.Ptype p ON d.PtypeId = p.TypeID
        JOIN color cc ON cc.ColorID = e.ColorID
        JOIN size ss ON ss.SizeId = e.SizeID
        JOIN dbo.Stock st ON st.TypeID = a.KtypeId
WHERE   NOT EXISTS ( SELECT 1
                     FROM   EcShopSyncOrderTemp
                     WHERE  orderid + billnumid = c.Number + p.UserCode + '~'
                            + cc.Name + '~' + SS.Name )
UNION ALL
SELECT  REPLACE(a.Number, '_ZS', '') AS number, '0' dlyName, '' dlyNo,
        -e.Total AS totalMoney, st.usercode AS kusercode,
        'delete from [EcShopSyncOrderTemp] where orderid=''' + a.Number
        + ''';delete from [EcShopSyncOrder] where orderid=''' + a.Number
        + ''';' AS tempSQL,
        p.UserCode + '~' + cc.Name + '~' + ss.name AS pusercode, -e.Qty AS qty,
        cc.Name AS colortext, ss.name AS sizetext
FROM    dlyndx a
        JOIN dbo.EcShopSyncOrder b ON a.number = b.orderid
        JOIN DlyData d ON a.Vchcode = d.Vchcode
        JOIN DlyDataDetail e ON d.DlyOrder = e.DlyOrder
        JOIN dbo.Ptype p ON d.PtypeId = p.TypeID
        JOIN color cc ON cc.ColorID = e.ColorID
        JOIN size ss ON ss.SizeId = e.SizeID
        JOIN dbo.Stock st ON st.TypeID = a.KtypeId";
            }
            else
            {
                //销售单的发货数据
                sql = @"
declare @zeromoney decimal(18,4) = 0.0000
SELECT  '0' AS dlyname, @zeromoney AS TotalMoney, '' AS dlyno,
        REPLACE(a.Number, 'ZS_', '') AS Number, st.UserCode AS kusercode,
        p.usercode + '~' + c.Name + '~' + s.Name AS pusercode, -f.Qty AS qty,
        CASE WHEN (EXISTS ( SELECT TOP 1
                                    1
                            FROM    DlyNdx
                            WHERE   Number = REPLACE(a.number, '366ec_ZS_',
                                                     '366ec_')
                                    AND DlyNdx.Draft = '2' )
                   OR NOT EXISTS ( SELECT TOP 1
                                            1
                                   FROM     dbo.dlyndx
                                   WHERE    Number = REPLACE(a.Number,
                                                             '366ec_ZS_',
                                                             '366ec_')
                                            AND (DlyNdx.Draft = '2'
                                                 OR DlyNdx.Draft = '1'
                                                )
                                            AND VchType = 11 )
                  )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + a.number + ''' or orderid=''' + REPLACE(a.number,
                                                            '366ec_ZS_
                                  ', '366ec_') + ''' or billnumid='''
                  + a.number + ''';
delete from [EcShopSyncOrder] where orderid=''' + a.number
                  + ''' or orderid=''' + REPLACE(a.number, '366ec_ZS_',
                                                 '366ec_') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + a.number + ''',''ZSD'');'
        END AS tempSQL, c.name AS colortext, s.name AS sizetext
INTO    #giveTemp
FROM    DlyNdx a
        LEFT JOIN dlydata b ON a.Vchcode = b.Vchcode
        LEFT JOIN ptype p ON b.ptypeid = p.typeid
        LEFT JOIN Stock st ON st.TypeID = a.KtypeId
        LEFT JOIN color c ON b.colorid = c.colorid
        JOIN dlydatadetail f ON b.DlyOrder = f.DlyOrder
        LEFT JOIN dbo.Size s ON s.SizeId = f.SizeID
WHERE   LEN(b.ptypeid) > 0
        AND a.VchType = 139
        AND a.Number IN (SELECT DISTINCT
                                orderid
                         FROM   [EcShopSyncOrder])
        AND a.number + 'ZSD' NOT IN (
        SELECT  orderid + 'ZSD' AS num
        FROM    EcShopSyncOrderTemp)
        AND (a.number LIKE '%366ec_%'
             OR a.Comment LIKE '%366ec_%'
            )
SELECT  '0' AS dlyname, -c1.Total AS TotalMoney, '' AS dlyno, a1.Number,
        (SELECT usercode
         FROM   stock
         WHERE  typeid = b1.ktypeid) AS kusercode,
        (SELECT usercode
         FROM   ptype
         WHERE  typeid = b1.ptypeid) + '~' + (SELECT    name
                                              FROM      color
                                              WHERE     colorid = c1.colorid)
        + '~' + (SELECT name
                 FROM   size
                 WHERE  sizeid = c1.sizeid) AS pusercode, -c1.qty AS qty,
        CASE WHEN (EXISTS ( SELECT  1
                            FROM    DlyNdx
                            WHERE   Number = REPLACE(a1.Number, '366ec_',
                                                     '366ec_ZS_')
                                    AND Draft = '2'
                                    AND BillType = 139 )
                   OR NOT EXISTS ( SELECT   1
                                   FROM     DlyNdx
                                   WHERE    Number = REPLACE(a1.Number,
                                                             '366ec_',
                                                             '366ec_ZS_')
                                            AND BillType = 139 )
                  )
             THEN 'delete from [EcShopSyncOrderTemp] where orderid='''
                  + a1.Number + ''' or orderid=''' + REPLACE(a1.Number,
                                                             '366ec_',
                                                             '366ec_ZS_')
                  + ''' or billnumid=''' + a1.Number + ''';
delete from [EcShopSyncOrder] where orderid=''' + a1.Number
                  + ''' or orderid=''' + REPLACE(a1.Number, '366ec_',
                                                 '366ec_ZS_') + ''';'
             ELSE 'insert into EcShopSyncOrderTemp(orderid,billnumid) values('''
                  + a1.Number + ''',''' + CONVERT(VARCHAR, b1.DlyOrder)
                  + ''');'
        END AS tempSQL, (SELECT name
                         FROM   color
                         WHERE  colorid = c1.colorid) AS colortext,
        (SELECT name
         FROM   size
         WHERE  sizeid = c1.sizeid) AS sizetext
INTO    #saleTemp
FROM    dlyndx a1
        LEFT JOIN dlydata b1 ON a1.vchcode = b1.vchcode
        LEFT JOIN DlyDataDetail c1 ON b1.dlyorder = c1.dlyorder
WHERE   b1.ktypeid IS NOT NULL
        AND a1.vchtype = 11
        AND a1.Number IN (SELECT DISTINCT
                                    orderid
                          FROM      [EcShopSyncOrder])
        AND (a1.Number LIKE '%366ec_%'
             OR a1.Comment LIKE '%366ec_%'
            )
        AND a1.Number IN (
        SELECT 
                a2.number
        FROM    dbo.DlyNdx a2
        WHERE   a2.vchtype = 11
                AND a2.Number IN (SELECT DISTINCT
                                            orderid
                                  FROM      [EcShopSyncOrder])
                AND (a2.Number LIKE '%366ec_%'
                     OR a2.Comment LIKE '%366ec_%'
                    )
        GROUP BY a2.Number)
SELECT  #giveTemp.*
FROM    #giveTemp
WHERE   #giveTemp.Number IN (SELECT TOP 3
                                    #giveTemp.Number
                             FROM   #giveTemp
                             GROUP BY #giveTemp.Number)
UNION ALL
SELECT  #saleTemp.*
FROM    #saleTemp
WHERE   #saleTemp.Number IN (SELECT TOP 3
                                    #saleTemp.Number
                             FROM   #saleTemp
                             GROUP BY #saleTemp.Number)                                 
DROP TABLE #saleTemp
DROP TABLE #giveTemp
";
            }
            // The other query fills #giveTemp from type 139 bills and #saleTemp from type 11
            // bills. Both keep only Numbers listed in EcShopSyncOrder and matching the prefix
            // pattern in Number or Comment. Gift rows report TotalMoney as zero. Only rows for at
            // most three distinct Numbers from each table are returned, and with no ORDER BY the
            // server decides which three.
            DataTable dt = db.GetDataTable(sql);
            // UNION ALL matches columns by position, which is why both halves of each query list
            // the same columns in the same order. An empty result comes back as null, so callers
            // test for null rather than for zero rows.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        #endregion
        #region 下单情况
        public override DataTable GetDownloadOrders(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Pages DlyNdxOrder headers, page size 20, whose Number contains either prefix
            // pattern, newest date first. In LIKE the underscore matches any single character. db
            // is used without a null fallback, so the caller must pass one.
            db.PageSize = 20;
            db.AddSelect("DlyNdxOrder a", "a.Number");
            db.AddFilter("(a.Number  like '%366ec_%' or a.Number  like '%taobao_%')");
            // Total money and quantity are summed from bakdlyorder rows with the same Vchcode.
            // isover 0 shows one status text and any other value the other, and the aliases are
            // the display column names.
            db.ColumnNames = "a.Number as 订单编号,(select SUM(total) from  BakDlyOrder where Vchcode=a.Vchcode) as 总金额,a.Date as 订单日期,(SELECT SUM(ISNULL(c.qty,0)) FROM bakdlyorder c WHERE a.Vchcode=c.Vchcode) as 数量,case when a.isover=0 then '未处理' else '已完成' end as 订单状态,a.Comment as 订单摘要";
            // The no text narrows the list by a LIKE on Number.
            db.AddWhereByTextBox("a.Number", no, QueryOperator.Like);
            db.SortColumnNames = "a.Date desc";
            // rowCount and pageCount come from GetResultToTable, and an empty page still returns
            // null.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount); 
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        public override DataTable GetFinishTuiHuodanOrders(IDataBase db, string appkey)
        {
            // Returns Number and rid for type 45 return bills whose draft is now 2, since the
            // import writes draft 1. The Number must match a row in EcShopSyncTuiHuoOrder for this
            // appkey. Returns null when none match.
            db = db ?? DatabaseContext.GetSoftDB();
            //删除表记录引用类退货单
            string sql = @"select a.Number,b.rid  from Dlyndx a,EcShopSyncTuiHuoOrder b where a.Number like '%366ecTH_%' and a.vchtype=45 and a.draft=2 and a.Number = b.orderid and b.appkey=@appkey";
            // appkey is the only bound parameter. The type, draft and prefix filters are literals
            // in the SQL.
            db.AddInParam("appkey", appkey);
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        public override DataTable GetDownloadOrdersCKD(IDataBase db, string no, int current_page, out int rowCount, out int pageCount)
        {
            // Uses the same paging, prefix filter and search as GetDownloadOrders, but on DlyNdx,
            // where total and qty are read straight from the header instead of summed from line
            // rows.
            db.PageSize = 20;
            db.AddSelect("DlyNdx a", "a.Number");
            db.AddFilter("(a.Number  like '%366ec_%' or a.Number  like '%taobao_%')");
            db.ColumnNames = "a.Number as 订单编号,a.total as 总金额,a.date as 订单日期,a.qty as 数量 ,a.Comment as 订单摘要";
            db.AddWhereByTextBox("a.Number", no, QueryOperator.Like);
            db.SortColumnNames = "a.date desc";
            // An empty page returns null, as in the other page readers.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount); 
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        #endregion

        public override DataTable GetOutOrderNoReturn(IDataBase db, string orderid, int current_page, out int rowCount, out int pageCount)
        {
            // Pages type 11 bills, page size 20, with draft 2 that are listed in EcShopSyncOrder
            // but absent from EcShopSyncOrderTemp, ordered by Number.
            db.PageSize = 20;
            db.AddSelect("dlyndx a", "a.Vchcode");
            db.ColumnNames = "a.Number as orderid,a.AccountTime as ordertime";
            // An empty orderid adds no Number filter and lists every bill passing the fixed
            // filters.
            if (orderid != "")
            {
                db.AddWhereByTextBox("a.Number", orderid, QueryOperator.Like);
            }
            db.AddFilter("a.Number in (select orderid from EcShopSyncOrder)");
            db.AddFilter("a.Number not in (select orderid from EcShopSyncOrderTemp)");
            db.AddFilter("a.vchtype=11");
            db.AddFilter("a.Draft=2");
            db.AddFilter("a.Number LIKE '%366ec_%' OR a.Comment LIKE '%366ec_%'");
            db.SortColumnNames = "a.Number asc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
        public override DataTable GetOrderNoReturn(IDataBase db, string orderid, int current_page, out int rowCount, out int pageCount)
        {
// Pages delivery lines, page size 20, joined back to their order headers through the first
// OrderList entry, using the same joins as the first GetFinishOrders query. Rows are keyed by the
// delivery Vchcode and report the order header's Number.
db.PageSize = 20;
            db.AddSelect(@"dlyndx a
        JOIN dbo.DlyNdxOrder c ON substring(a.OrderList,0,charindex(',',a.OrderList+',')) = c.Vchcode
        JOIN dbo.EcShopSyncOrder b ON c.number = b.orderid
        JOIN DlyData d ON a.Vchcode = d.Vchcode
        JOIN DlyDataDetail e ON d.DlyOrder = e.DlyOrder
        JOIN dbo.Ptype p ON d.PtypeId = p.TypeID
        JOIN color cc ON cc.ColorID = e.ColorID
        JOIN size ss ON ss.SizeId = e.SizeID
        JOIN dbo.Stock st ON st.TypeID = a.KtypeId", "a.vchcode");
            db.ColumnNames = "c.Number as orderid,a.AccountTime as ordertime";
            if (orderid != "")
            {
                // The search applies to the order header's Number, not to the delivery bill's own
                // Number.
                db.AddWhereByTextBox("c.Number", orderid, QueryOperator.Like);
            }
            db.AddFilter("c.Number IN ( SELECT orderid FROM   [EcShopSyncOrder] )");
            // A line drops out once its order number plus product key is in EcShopSyncOrderTemp,
            // the same key the tempSQL of GetFinishOrders inserts.
            db.AddFilter("c.Number + p.UserCode + '~'+ cc.Name + '~' + SS.Name NOT IN (SELECT  orderid + billnumid AS num FROM    EcShopSyncOrderTemp )");
            db.AddFilter("c.Number LIKE '%366ec_%'");
            // The oldest AccountTime comes first, so the earliest deliveries that are still
            // unreported fill the first page.
            db.SortColumnNames = "a.AccountTime asc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount); 
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
    }
}
