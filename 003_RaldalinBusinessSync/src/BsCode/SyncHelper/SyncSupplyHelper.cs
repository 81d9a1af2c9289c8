/*
 * Uploads ERP suppliers and employees to the online shop on a timer and mirrors the outcome into
 * the local tables EcShopSupply and EcShopEmployee. TimeCallBack reads the shop settings and
 * fetches pending records through the config from ECSyncFactory. It sends them with EcsServices
 * and picks a local writer by the reply: a reply that parses as XML goes to the XDocument
 * overloads, which upsert or delete one row per User element. Other replies go to the list or
 * string overloads. A delete pass, gated on the shop's key and secret, then removes locally what
 * the shop returns from its delete calls. All SQL runs on the one IDataBase from
 * DatabaseContext.GetSoftDB, with values bound by AddInParam before each ExecSQL or GetDataTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using System.Xml.Linq;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;

namespace Raldalin.Business.Sync.BsCode.SyncHelper
{
    /// <summary>
    /// 上传ERP供应商和职员到网店
    /// </summary>
    public class SyncSupplyHelper : BaseSyncHelper
    {
        /// <summary>
        /// Writes one statement per User element of the shop's reply, keyed on CardID plus stypeid.
        /// All seven parameters are bound even when the statement is the delete, which uses only
        /// CardID and Stypeid.
        /// </summary>
        public void SyncSupplyHelperInsertChanged(IDataBase db, List<UserInfo> li, XDocument XMLResult)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var xe in XMLResult.Descendants("User"))
            {
                //CardID,UserCode,UserName,UserMoney,UserCreade,PriceType
                string CardID = xe.Element("BtypeID").Value;
                // Only BtypeID and Status are read from the reply; every stored value comes from
                // the matching in-memory UserInfo, so a UserMoney zeroed before upload is also
                // stored as 0.
                UserInfo supp = li.Find(x => x.UserID == CardID);
                // The default is written back onto the UserInfo itself, so that object in li keeps
                // "00001" after this method returns.
                supp.Stypeid = string.IsNullOrEmpty(supp.Stypeid) ? "00001" : supp.Stypeid;
                // Only Status "1" gives the upsert; any other value, including an empty one,
                // deletes the row.
                bool isUpdate = xe.Element("Status").Value == "1";

                // A new builder per element means ExecSQL sees only this element's statement, not
                // the ones before it.
                sb = new StringBuilder();
                if (isUpdate)
                {
                    // The upsert runs as one batch keyed on CardID plus stypeid, so there is no
                    // separate select round trip. Both the update and the insert take
                    // @UserCode.
                    sb.AppendFormat(@"
                        IF EXISTS ( 
                            SELECT * 
                            FROM EcShopSupply 
                            WHERE CardID = @CardID AND stypeid = @Stypeid )  
                        UPDATE EcShopSupply 
                        SET UserCode = @UserCode , UserName = @UserName , UserMoney = @UserMoney , UserCreade = @UserCreade , PriceType = @PriceType 
                        WHERE CardID = @CardID AND stypeid = @Stypeid;
                        ELSE  
                        INSERT INTO EcShopSupply ( CardID , UserCode , UserName , UserMoney , UserCreade , PriceType , stypeid ) 
                        VALUES (@CardID , @UserCode , @UserName , @UserMoney , @UserCreade , @PriceType , @Stypeid );");
                }
                else
                {
                    // This delete is limited to the one stypeid, whereas SyncSupplyHelperDelete
                    // removes every row of the CardID.
                    sb.AppendFormat(@"delete from EcShopSupply where CardID=@CardID and stypeid=@Stypeid;");
                }

                db.AddInParam("CardID", CardID);
                db.AddInParam("UserCode", supp.UserCode);
                db.AddInParam("UserName", supp.UserName);
                db.AddInParam("UserMoney", supp.UserMoney);
                db.AddInParam("UserCreade", supp.UserCreade);
                db.AddInParam("PriceType", supp.PriceType);
                db.AddInParam("Stypeid", supp.Stypeid);

                // One ExecSQL round trip per User element.
                db.ExecSQL(sb.ToString());
            }
        }
        /// <summary>
        /// Used when the upload reply is not XML but contains "ok". Records whose UserID appears in
        /// notsucbtypeids are deleted from EcShopSupply, and all others are upserted. For example,
        /// with UserIDs 12 and 34 in li and notsucbtypeids holding only 34, the row for 12 is
        /// inserted or updated and the row for 34 is deleted.
        /// </summary>
        public void SyncSupplyHelperInsertChanged(IDataBase db, List<UserInfo> li, string notsucbtypeids)
        {
            List<UserInfo> _ecsShopSuccessList = new List<UserInfo>();
            List<UserInfo> _ecsShopfailList = new List<UserInfo>();

            // With nothing listed, li itself becomes the success list, so every record is upserted
            // and none is deleted.
            if (ValidationHelper.IsNullOrEmpty(notsucbtypeids) || notsucbtypeids == "" || notsucbtypeids.Length == 0)
            {
                _ecsShopSuccessList = li;
            }
            else
            {
                foreach (UserInfo us in li)
                {
                    // An id counts as failed only as a whole id of the list, not inside a
                    // longer id (for example "12" inside "123").
                    if (!SyncUserHelper.ContainsId(notsucbtypeids, us.UserID))
                    {
                        _ecsShopSuccessList.Add(us);
                    }
                    else
                    {
                        _ecsShopfailList.Add(us);
                    }
                }
            }

            if (_ecsShopSuccessList != null && _ecsShopSuccessList.Count > 0)
            {
                // Each record is upserted in two round trips: a select by CardID and stypeid, then
                // an insert or an update. The parameters are bound again right before each
                // statement.
                foreach (UserInfo us in _ecsShopSuccessList)
                {
                    //判断供应商是否已经存在
                    if (ValidationHelper.IsNullOrEmpty(us.Stypeid) || us.Stypeid == "")
                    {
                        // An empty Stypeid falls back to "00001", the same default as the XML
                        // path, but here the UserInfo object is left unchanged.
                        db.AddInParam("stypeid", "00001");
                    }
                    else
                    {
                        db.AddInParam("stypeid", us.Stypeid);
                    }

                    db.AddInParam("CardID", us.UserID);


                    DataTable dtECS = db.GetDataTable("select * from EcShopSupply where CardID=@CardID and stypeid=@stypeid");
                    // A null table is treated like an empty one, so the record is inserted.
                    if (dtECS == null || dtECS.Rows.Count == 0)
                    {
                        db.AddInParam("CardID", us.UserID);
                        db.AddInParam("UserCode", us.UserCode);
                        db.AddInParam("UserName", us.UserName);
                        db.AddInParam("UserMoney", us.UserMoney);
                        db.AddInParam("UserCreade", us.UserCreade);
                        db.AddInParam("PriceType", us.PriceType);

                        if (ValidationHelper.IsNullOrEmpty(us.Stypeid) || us.Stypeid == "")
                        {
                            db.AddInParam("stypeid", "00001");
                        }
                        else
                        {
                            db.AddInParam("stypeid", us.Stypeid);
                        }

                        db.ExecSQL(@"insert into EcShopSupply(CardID,UserCode,UserName,UserMoney,UserCreade,stypeid,PriceType)values(@CardID,@UserCode,@UserName,@UserMoney,@UserCreade,@stypeid,@PriceType)");
                    }
                    else
                    {
                        db.AddInParam("CardID", us.UserID);
                        db.AddInParam("UserCode", us.UserCode);
                        db.AddInParam("UserName", us.UserName);
                        db.AddInParam("UserMoney", us.UserMoney);
                        db.AddInParam("UserCreade", us.UserCreade);
                        db.AddInParam("PriceType", us.PriceType);

                        if (ValidationHelper.IsNullOrEmpty(us.Stypeid) || us.Stypeid == "")
                        {
                            db.AddInParam("stypeid", "00001");
                        }
                        else
                        {
                            db.AddInParam("stypeid", us.Stypeid);
                        }

                        // The update touches only the row matching both CardID and stypeid, so
                        // other stypeid rows of the same supplier stay as they are.
                        db.ExecSQL("update EcShopSupply set UserCode=@UserCode,UserName=@UserName,UserMoney=@UserMoney,UserCreade=@UserCreade,PriceType=@PriceType where CardID=@CardID and stypeid=@stypeid");
                    }

                }
            }

            if (_ecsShopfailList != null && _ecsShopfailList.Count > 0)
            {
                // Failed ids use the same "00001" fallback, so the delete targets the row the
                // success path would have written for that supplier.
                foreach (UserInfo us in _ecsShopfailList)
                {
                    db.AddInParam("CardID", us.UserID);

                    if (ValidationHelper.IsNullOrEmpty(us.Stypeid) || us.Stypeid == "")
                    {
                        db.AddInParam("stypeid", "00001");
                    }
                    else
                    {
                        db.AddInParam("stypeid", us.Stypeid);
                    }

                    db.ExecSQL("delete from  EcShopSupply where CardID=@CardID and stypeid=@stypeid");
                }
            }

        }
        /// <summary>
        /// Mirrors employees from the XML reply into EcShopEmployee, storing Etypeid in the CardID
        /// column. Unlike the supplier overload, UserCode and UserName are read from the reply
        /// itself, not from the uploaded list. The three parameters are bound before the branch,
        /// and the delete uses only Etypeid.
        /// </summary>
        public void SyncEmployeeHelperInsertChanged(IDataBase db, XDocument XMLResult)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var xe in XMLResult.Descendants("User"))
            {
                sb = new StringBuilder();
                var Etypeid = xe.Element("Etypeid").Value;
                // Status "1" upserts; any other value deletes the employee row.
                bool isUpdate = xe.Element("Status").Value == "1";
                var UserCode = xe.Element("UserCode").Value;
                var UserName = xe.Element("UserName").Value;
                db.AddInParam("Etypeid", Etypeid);
                db.AddInParam("UserCode", UserCode);
                db.AddInParam("UserName", UserName);
                if (isUpdate)
                {
                    sb.AppendFormat(@"
                    if exists(select * from EcShopEmployee where CardID=@Etypeid) 
                        update EcShopEmployee set UserCode=@UserCode,UserName=@UserName where CardID=@Etypeid; 
                    else 
                        insert into EcShopEmployee(CardID,UserCode,UserName)values(@Etypeid,@UserCode,@UserName)");
                }
                else
                {
                    sb.AppendFormat(@"delete from EcShopEmployee where CardID=@Etypeid;");
                }
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    db.ExecSQL(sb.ToString());
                }
            }
        }
        /// <summary>
        /// Fallback used when the employee reply is empty or not XML: every uploaded employee is
        /// inserted or updated by EtypeID, with EFullName stored as UserName. Nothing is deleted
        /// here.
        /// </summary>
        private void SyncEmployeeHelperInsertChanged(IDataBase db, List<EmployeeInfo> li)
        {
            foreach (EmployeeInfo em in li)
            {

                db.AddInParam("CardID", em.EtypeID);


                // An existing row picks the update; a null or empty table picks the insert.
                DataTable dtECS = db.GetDataTable("select * from EcShopEmployee where CardID=@CardID");
                if (dtECS == null || dtECS.Rows.Count == 0)
                {
                    db.AddInParam("CardID", em.EtypeID);
                    db.AddInParam("UserCode", em.EUserCode);
                    db.AddInParam("UserName", em.EFullName);
                    db.ExecSQL("insert into EcShopEmployee(CardID,UserCode,UserName)values(@CardID,@UserCode,@UserName)");
                }
                else
                {
                    db.AddInParam("CardID", em.EtypeID);
                    db.AddInParam("UserCode", em.EUserCode);
                    db.AddInParam("UserName", em.EFullName);
                    db.ExecSQL("update EcShopEmployee set UserCode=@UserCode,UserName=@UserName where CardID=@CardID");
                }


            }
        }

        /// <summary>
        /// Only entries with Status "11" are deleted; all others in the list are skipped.
        /// </summary>
        public void SyncEmployeeHelperDelete(IDataBase db, List<EmployeeInfo> li)
        {
            foreach (EmployeeInfo em in li)
            {
                if (em.Status == "11")
                {
                    db.AddInParam("CardID", em.EtypeID);
                    db.ExecSQL("delete from  EcShopEmployee where CardID=@CardID");
                }

            }
        }
        /// <summary>
        /// Only Status "11" entries are removed, and the delete matches CardID alone, so every
        /// stypeid row of that supplier goes.
        /// </summary>
        public void SyncSupplyHelperDelete(IDataBase db, List<UserInfo> li)
        {
            foreach (UserInfo us in li)
            {
                if (us.Status == "11")
                {
                    db.AddInParam("CardID", us.UserID);
                    db.ExecSQL("delete from  EcShopSupply where CardID=@CardID");
                }
            }
        }
        #region 计划任务回调函数
        /// <summary>
        /// Holding _syncLocker for the whole run means callbacks that lock the same object never
        /// overlap. The supplier stage runs before the employee stage. Each stage's upload and
        /// delete pass has its own catch, so a failure is logged and the next step still runs.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            lock (_syncLocker)
            {
                try
                {
                    IDataBase db = DatabaseContext.GetSoftDB();
                    if (db != null)
                    {
                        ShopInfo _ecsShop = new RaldalinSqlDo().GetShopInfo(db);
                        if (_ecsShop != null)
                        {

                            // This one setting gates both the supplier upload and the supplier
                            // delete pass.
                            if (_ecsShop.uploadsupply == "1")
                            {
                                try
                                {
                                    var _ecsplys = new List<UserInfo>();
                                    IConfig _ibll = ECSyncFactory.GetConfig();
                                    _ecsplys = _ibll.Sync_Supplys(db, _ecsShop);
                                    if (_ecsplys != null && _ecsplys.Count > 0)
                                    {
                                        // Unless downyushoukuandan is "1", money is zeroed before
                                        // upload. A supplier with UserMoney 250 is sent as 0, and
                                        // because the same objects are written locally afterwards,
                                        // EcShopSupply also stores 0.
                                        if (_ecsShop.downyushoukuandan != "1")
                                        {
                                            foreach (var e in _ecsplys)
                                            {
                                                e.UserMoney = 0;
                                            }
                                        }
                                        string res = new EcsServices(_ecsShop).UpLoadUser(_ecsplys);
                                        XDocument XMLResult = null;
                                        // Only a non-empty reply that parses as XML takes this
                                        // path; anything else goes to the string-based handling
                                        // below.
                                        if (!string.IsNullOrEmpty(res) && XmlHelper.TryParse(res, out XMLResult))
                                        {
                                            SyncSupplyHelperInsertChanged(db, _ecsplys, XMLResult);
                                        }
                                        else
                                        {
                                            // A non-XML reply must contain "ok" to be applied;
                                            // otherwise no local row is written.
                                            if (res.Contains("ok"))
                                            {
                                                // For example, "ok|12" splits into ["ok", "12"], so
                                                // "12" is passed as the ids to delete. A plain "ok"
                                                // yields one part, so "" is passed and every
                                                // supplier is upserted.
                                                string[] result = res.Split(new char[] { '|' });
                                                if (result.Length > 1)
                                                {
                                                    // Only the second part is used, so "ok|12|34" passes
                                                    // just "12".
                                                    SyncSupplyHelperInsertChanged(db, _ecsplys, result[1]);
                                                }
                                                else
                                                {
                                                    SyncSupplyHelperInsertChanged(db, _ecsplys, "");
                                                }
                                            }

                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ILog logger = LogHelper.GetLogger();
                                    logger.Caption = "Winform服务之自动上传供应商出错";
                                    logger.Content.Append(ex.Message);
                                    logger.WriteLog(LogType.All);
                                }

                                //删除
                                if (_ecsShop.AppKey != "YOUR_ECS_APP_KEY" && _ecsShop.AppSecret != "YOUR_ECS_APP_SECRET") //企业版才有删除功能
                                {
                                    // The delete pass has its own try, so it still runs after a
                                    // failed upload.
                                    try
                                    {
                                        var _ecsplys = new List<UserInfo>();
                                        IConfig _ibll = ECSyncFactory.GetConfig();
                                        _ecsplys = _ibll.GetAllSoftWareDeleteSupplys(db);
                                        if (_ecsplys != null && _ecsplys.Count > 0)
                                        {
                                            // The list returned by DeleteSupplys, not the list
                                            // sent, drives local deletion, and
                                            // SyncSupplyHelperDelete then acts only on its Status
                                            // "11" entries.
                                            List<UserInfo> _deleteSup = new EcsServices(_ecsShop).DeleteSupplys(_ecsplys);
                                            if (!(_deleteSup.Count < 1))
                                            {
                                                SyncSupplyHelperDelete(db, _deleteSup);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ILog logger = LogHelper.GetLogger();
                                        logger.Caption = "Winform服务之自动上传供应商出错";
                                        logger.Content.Append(ex.Message);
                                        logger.WriteLog(LogType.All);
                                    }
                                }
                            }

                            // The employee stage depends only on uploademployee, whatever the
                            // supplier setting is.
                            if (_ecsShop.uploademployee == "1")
                            {
                                //职员上传
                                var _ecsEmployee = new List<EmployeeInfo>();
                                // Created outside the inner try, so an exception here reaches the
                                // outer catch and ends this run. The same instance serves both the
                                // upload and the delete pass.
                                IConfig _ibll = ECSyncFactory.GetConfig();
                                try
                                {
                                    _ecsEmployee = _ibll.Sync_Employees(db);
                                    if (_ecsEmployee != null && _ecsEmployee.Count > 0)
                                    {
                                        string res = new EcsServices(_ecsShop).UpLoadEmployee(_ecsEmployee);
                                        XDocument XMLResult = null;
                                        if (!string.IsNullOrEmpty(res) && XmlHelper.TryParse(res, out XMLResult))
                                        {
                                            SyncEmployeeHelperInsertChanged(db, XMLResult);
                                        }
                                        else
                                        {
                                            // Unlike the supplier stage, there is no "ok" check:
                                            // any reply that is empty or not XML upserts every
                                            // uploaded employee.
                                            SyncEmployeeHelperInsertChanged(db, _ecsEmployee);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ILog logger = LogHelper.GetLogger();
                                    logger.Caption = "Winform服务之自动上传职员出错";
                                    logger.Content.AppendNewLine(ex.Message);
                                    logger.WriteLog(LogType.Error);
                                }
                                //同步删除ERP已停用或删除经手人
                                if (_ecsShop.AppKey != "YOUR_ECS_APP_KEY" && _ecsShop.AppSecret != "YOUR_ECS_APP_SECRET") //企业版才有删除功能
                                {
                                    try
                                    {
                                        _ecsEmployee = new List<EmployeeInfo>();
                                        _ecsEmployee = _ibll.GetAllSoftWareDeleteEmployees(db);
                                        if (_ecsEmployee != null && _ecsEmployee.Count > 0)
                                        {
                                            // Local deletion follows the list DeleteOper returns,
                                            // and SyncEmployeeHelperDelete keeps only its Status
                                            // "11" entries.
                                            List<EmployeeInfo> _deleteSup = new EcsServices(_ecsShop).DeleteOper(_ecsEmployee);
                                            if (_deleteSup.Count > 0)
                                            {
                                                SyncEmployeeHelperDelete(db, _deleteSup);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ILog logger = LogHelper.GetLogger();
                                        logger.Caption = "Winform服务之自动同步删除ERP已停用或删除经手人出错";
                                        logger.Content.AppendNewLine(ex.Message);
                                        logger.WriteLog(LogType.Error);
                                    }
                                }

                            }


                        }
                    }
                    else
                    {
                        // Without a database nothing is synced; the run only logs and returns.
                        ILog logger = LogHelper.GetLogger();
                        logger.Caption = "Winform服务之SyncSupplyHelper出错";
                        logger.Content.AppendNewLine("new BaseDFC().GetSoftDB()为空");
                        logger.WriteLog(LogType.All);
                    }


                }
                catch (Exception ex)
                {
                    // Catches what the inner handlers don't cover: GetSoftDB, GetShopInfo, the
                    // shop settings checks and the employee-stage GetConfig.
                    ILog logger = LogHelper.GetLogger();
                    logger.Caption = "Winform服务之SyncSupplyHelper出错";
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                }
            }
        }
        #endregion
    }
}
