/*
 * Pushes ERP data to the online shop through EcsServices and mirrors what the shop accepted into
 * local EcShop tables. The data covers business scopes, members, customers, branch types, branch
 * prices, integrals and prepaid balances. TimeCallBack is the entry point: under a shared lock it
 * loads the shop settings, then runs one section per data kind, each reading records through
 * IConfig or IOrder, uploading them and handing the shop's reply to a write-back method. For
 * members and customers the reply is either an XML document carrying a Status per record, or an
 * "ok" string whose part after '|' lists the IDs that failed. Accepted records are upserted by
 * CardID and rejected ones are deleted. Every SQL statement gets its values from db.AddInParam
 * calls made just before db.ExecSQL or db.GetDataTable on the same IDataBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Raldalin.DESEncrypt;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Models.Model.Orders;
using Raldalin.Models.Model.Software;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;

namespace Raldalin.Business.Sync.BsCode.SyncHelper
{
    /// <summary>
    /// 将ERP上的会员信息写到EcShop数据库上……
    /// </summary>
    public class SyncUserHelper : BaseSyncHelper
    {
       
        /// <summary>
        /// Tells whether id appears in the separated list ids as a whole token rather than as part
        /// of a longer ID. A match counts only if the characters on both sides are absent or are
        /// not letters or digits, so any such character works as a separator. Example: ids "A1,A12"
        /// and id "1": the hit at index 1 follows 'A' and the hit at index 4 follows 'A', so both
        /// are rejected and the result is false. With id "A1", the hit at 0 is followed by ',' and
        /// the result is true.
        /// </summary>
        internal static bool ContainsId(string ids, string id)
        {
            // An empty or null id skips the boundary checks and defers entirely to
            // String.Contains.
            if (string.IsNullOrEmpty(id))
            {
                return ids.Contains(id);
            }
            // Ordinal comparison matches the exact characters, with no culture rules, so IDs are
            // compared as raw codes.
            int i = ids.IndexOf(id, StringComparison.Ordinal);
            while (i >= 0)
            {
                int end = i + id.Length;
                // The start is bounded when the match begins the string or follows a
                // non-alphanumeric character. The end is bounded when it reaches the string's
                // length or precedes one.
                if ((i == 0 || !char.IsLetterOrDigit(ids[i - 1])) && (end == ids.Length || !char.IsLetterOrDigit(ids[end])))
                {
                    return true;
                }
                // Searching again from i + 1, not from end, means a later or overlapping
                // occurrence still gets its own boundary test.
                i = ids.IndexOf(id, i + 1, StringComparison.Ordinal);
            }
            // Reached only when every occurrence had a letter or digit touching at least one side.
            return false;
        }

        /// 将成功写入商城后返回跟新ERP信息(ERP5/6)
        /// <param name="db"></param>
        /// <param name="li"></param>
        public void SyncUserHelperInsertChanged(IDataBase db, List<UserInfo> li, string notsucbtypeids)
        {
            // Handles the plain-text reply: notsucbtypeids is the part of an "ok|..." response
            // after '|', holding the IDs the shop rejected. Users whose UserID is in that list go
            // to resultListdel and are removed from EcShopUser. All others are inserted or updated
            // there by CardID, so EcShopUser ends up holding the accepted users.
            List<UserInfo> resultList = new List<UserInfo>();
            List<UserInfo> resultListdel = new List<UserInfo>();
            // With no rejected-ID list, every user in li counts as accepted and the delete pass
            // has nothing to do. Example: reply "ok" has no '|', so the caller passes "" and every
            // user is upserted.
            if (ValidationHelper.IsNullOrEmpty(notsucbtypeids) || notsucbtypeids == "" || notsucbtypeids.Length == 0)
            {
                resultList = li;
            }
            else
            {
                // Splits li in one pass using whole-token matching. Example: rejected list "U1,U3"
                // with users U1, U2, U3 upserts U2 and deletes U1 and U3.
                foreach (var item in li)
                {
                    if (!ContainsId(notsucbtypeids, item.UserID))
                    {
                        resultList.Add(item);
                    }
                    else
                    {
                        resultListdel.Add(item);
                    }
                }
            }
            if (resultList != null && resultList.Count > 0)
            {
                foreach (UserInfo s in resultList)
                {
                    // UserID from the ERP is stored as CardID, the key that every EcShopUser
                    // statement here matches on.
                    var cardID = s.UserID;
                    db.AddInParam("CardID", cardID);
                    // The existence check decides between the insert and the update below. A null
                    // table is treated like an empty one, so it leads to an insert.
                    DataTable result = db.GetDataTable("select * from EcShopUser where CardID=@CardID");

                    if (result == null || result.Rows.Count == 0)
                    {
                        // CardID is added again together with the other fields because this
                        // statement is a separate command. Its parameter set must carry every name
                        // the SQL uses.
                        db.AddInParam("CardID", s.UserID);
                        db.AddInParam("UserCode", s.UserCode);
                        db.AddInParam("UserName", s.UserName);
                        db.AddInParam("UserMoney", s.UserMoney);
                        db.AddInParam("UserCreade", s.UserCreade);
                        db.AddInParam("PriceType", s.PriceType);
                        db.ExecSQL("insert into EcShopUser(CardID,UserCode,UserName,UserMoney,UserCreade,PriceType)values(@CardID,@UserCode,@UserName,@UserMoney,@UserCreade,@PriceType)");
                    }
                    else
                    {
                        // The update rewrites every column except CardID, which stays the row key.
                        db.AddInParam("CardID", s.UserID);
                        db.AddInParam("UserCode", s.UserCode);
                        db.AddInParam("UserName", s.UserName);
                        db.AddInParam("UserMoney", s.UserMoney);
                        db.AddInParam("UserCreade", s.UserCreade);
                        db.AddInParam("PriceType", s.PriceType);
                        db.ExecSQL("update EcShopUser set UserCode=@UserCode,UserName=@UserName,UserMoney=@UserMoney,UserCreade=@UserCreade,PriceType=@PriceType where CardID=@CardID");
                    }
                }
            }
            if (resultListdel != null && resultListdel.Count > 0)
            {
                foreach (UserInfo s in resultListdel)
                {
                    // Rejected users are removed so EcShopUser does not keep rows for users the
                    // shop refused.
                    db.AddInParam("CardID", s.UserID);
                    db.ExecSQL("delete from  EcShopUser where CardID=@CardID");
                }
            }
        }
        /// 将成功写入商城后返回跟新ERP信息（ERP8）
        /// <param name="db"></param>
        /// <param name="li"></param>
        public void SyncUserHelperInsertChanged(IDataBase db, List<UserInfo> li, XDocument XMLResult)
        {
            // Handles the XML reply: each User element names a record by BtypeID and reports
            // Status. A Status of "1" upserts the matching entry of li into EcShopUser, and any
            // other value deletes its row. Each User element is a precondition: it must have both
            // BtypeID and Status children, or .Value is read on a null element and throws.
            StringBuilder upinsertSqlTwo = new StringBuilder();
            foreach (XElement xele in XMLResult.Descendants("User"))
            {
                // A fresh builder for each element makes each ExecSQL run only that element's
                // statement, not the ones appended before it.
                upinsertSqlTwo = new StringBuilder();
                string CardID = xele.Element("BtypeID").Value;
                // Precondition: each BtypeID in the reply must equal the UserID of an entry in li.
                // Find returns null when nothing matches, and the next line then dereferences it.
                var userinfo = li.Find(x => x.UserID == CardID);
                // Empty Stypeid values are given the default "00001"; non-empty values are kept.
                userinfo.Stypeid = string.IsNullOrEmpty(userinfo.Stypeid) ? "00001" : userinfo.Stypeid;
                // Only the exact text "1" means success, so " 1" or "true" leads to the delete
                // branch.
                var sucessBool = xele.Element("Status").Value == "1";
                // CardID is added before the branch because both the upsert and the delete
                // statements use it.
                db.AddInParam("CardID", CardID);
                if (sucessBool)
                {
                    db.AddInParam("UserCode", userinfo.UserCode);
                    db.AddInParam("UserName", userinfo.UserName);
                    db.AddInParam("UserMoney", userinfo.UserMoney);
                    db.AddInParam("UserCreade", userinfo.UserCreade);
                    db.AddInParam("PriceType", userinfo.PriceType);
                    // One T-SQL batch checks for the CardID and then runs either UPDATE or INSERT.
                    // Unlike the string overload, this needs no separate SELECT round-trip.
                    upinsertSqlTwo.Append(@"
                            IF EXISTS ( 
                                SELECT * 
                                FROM EcShopUser 
                                WHERE CardID = @CardID)  
                            UPDATE EcShopUser 
                            SET UserCode = @UserCode , UserName = @UserName , UserMoney = @UserMoney , UserCreade = @UserCreade , PriceType = @PriceType
                            WHERE CardID = @CardID; 
                            ELSE  
                            INSERT INTO EcShopUser (CardID,UserCode,UserName,UserMoney,UserCreade,PriceType) 
                            VALUES ( @CardID , @UserCode , @UserName , @UserMoney , @UserCreade , @PriceType);
                            ");
                }
                else
                {
                    // A record the shop did not accept is removed from the local mirror.
                    upinsertSqlTwo.Append("delete from EcShopUser where CardID=@CardID ");
                }

                if (!string.IsNullOrEmpty(upinsertSqlTwo.ToString()))
                {
                    db.ExecSQL(upinsertSqlTwo.ToString());
                }
            }
        }


        /// 将成功写入商城后返回跟新ERP信息
        /// <param name="db"></param>
        /// <param name="li"></param>
        public void SyncCustomerHelperInsertChanged(IDataBase db, List<UserInfo> li, string notsucbtypeids)
        {
            // Customer version of the plain-text handler. It partitions li by the rejected-ID list
            // in the same way, then upserts accepted customers into EcShopCustomer and deletes
            // rejected ones. On top of the user fields it writes stypeid, Comment, LinkMan and
            // Tel, but not Mobile or EMail.
            List<UserInfo> resultList = new List<UserInfo>();
            List<UserInfo> resultListdel = new List<UserInfo>();
            // An empty rejected list means every customer is upserted. Example: reply "ok|" splits
            // into "ok" and "", so nothing is deleted.
            if (ValidationHelper.IsNullOrEmpty(notsucbtypeids) || notsucbtypeids == "" || notsucbtypeids.Length == 0)
            {
                resultList = li;
            }
            else
            {
                foreach (var item in li)
                {
                    if (!ContainsId(notsucbtypeids, item.UserID))
                    {
                        resultList.Add(item);
                    }
                    else
                    {
                        resultListdel.Add(item);
                    }
                }
            }
            if (resultList != null && resultList.Count > 0)
            {
                foreach (UserInfo s in resultList)
                {

                    if (ValidationHelper.IsNullOrEmpty(s.Stypeid) || s.Stypeid == "")
                    {
                        db.AddInParam("stypeid", "00001");
                    }
                    else
                    {
                        db.AddInParam("stypeid", s.Stypeid);
                    }
                    db.AddInParam("CardID", s.UserID);
                    db.AddInParam("stypeid", s.Stypeid);
                    // The existence check by CardID picks between INSERT and UPDATE on
                    // EcShopCustomer. A null result counts as "no row".
                    DataTable result = db.GetDataTable("select * from EcShopCustomer where CardID=@CardID ");
                    if (result == null || result.Rows.Count == 0)
                    {
                        db.AddInParam("CardID", s.UserID);
                        db.AddInParam("UserCode", s.UserCode);
                        db.AddInParam("UserName", s.UserName);
                        db.AddInParam("UserMoney", s.UserMoney);
                        db.AddInParam("UserCreade", s.UserCreade);
                        db.AddInParam("PriceType", s.PriceType);

                        // An empty Stypeid is written as "00001". Example: Stypeid "" is stored as
                        // "00001", while "00012" is stored unchanged.
                        if (ValidationHelper.IsNullOrEmpty(s.Stypeid) || s.Stypeid == "")
                        {
                            db.AddInParam("stypeid", "00001");
                        }
                        else
                        {
                            db.AddInParam("stypeid", s.Stypeid);
                        }
                        // Comment, LinkMan and Tel are written only on this path and the update
                        // below; the XML overload also writes Mobile and EMail.
                        db.AddInParam("Comment", s.Comment);
                        db.AddInParam("LinkMan", s.LinkMan);
                        db.AddInParam("Tel", s.Tel);
                        db.ExecSQL("insert into EcShopCustomer(CardID,UserCode,UserName,UserMoney,UserCreade,stypeid,PriceType,Comment,LinkMan,Tel)values(@CardID,@UserCode,@UserName,@UserMoney,@UserCreade,@stypeid,@PriceType,@Comment,@LinkMan,@Tel)");
                    }
                    else
                    {
                        db.AddInParam("CardID", s.UserID);
                        db.AddInParam("UserCode", s.UserCode);
                        db.AddInParam("UserName", s.UserName);
                        db.AddInParam("UserMoney", s.UserMoney);
                        db.AddInParam("UserCreade", s.UserCreade);
                        db.AddInParam("PriceType", s.PriceType);
                        if (ValidationHelper.IsNullOrEmpty(s.Stypeid) || s.Stypeid == "")
                        {
                            db.AddInParam("stypeid", "00001");
                        }
                        else
                        {
                            db.AddInParam("stypeid", s.Stypeid);
                        }
                        db.AddInParam("Comment", s.Comment);
                        db.AddInParam("LinkMan", s.LinkMan);
                        db.AddInParam("Tel", s.Tel);
                        // The update rewrites all customer fields, stypeid included, and keeps
                        // CardID as the key.
                        db.ExecSQL("update EcShopCustomer set UserCode=@UserCode,UserName=@UserName,UserMoney=@UserMoney,UserCreade=@UserCreade,PriceType=@PriceType,stypeid=@stypeid,Comment=@Comment,Tel=@Tel,LinkMan=@LinkMan where CardID=@CardID");
                    }
                }
            }
            if (resultListdel != null && resultListdel.Count > 0)
            {
                foreach (UserInfo s in resultListdel)
                {

                    if (ValidationHelper.IsNullOrEmpty(s.Stypeid) || s.Stypeid == "")
                    {
                        db.AddInParam("stypeid", "00001");
                    }
                    else
                    {
                        db.AddInParam("stypeid", s.Stypeid);
                    }
                    // Deletion matches on CardID alone.
                    db.AddInParam("CardID", s.UserID);
                    db.ExecSQL("delete from  EcShopCustomer where CardID=@CardID");
                }
            }
        }


        /// 将成功写入商城后返回跟新ERP信息（ERP8）
        /// <param name="db"></param>
        /// <param name="li"></param>
        public void SyncCustomerHelperInsertChanged(IDataBase db, List<UserInfo> li, XDocument XMLResult)
        {
            // Customer version of the XML handler. For each User element it finds the entry in li
            // whose UserID equals BtypeID. Status "1" then upserts all customer fields, including
            // Mobile and EMail, and any other value deletes the EcShopCustomer row. The
            // preconditions are the same as for the user XML handler: BtypeID and Status must be
            // present, and each BtypeID must match an entry in li.
            StringBuilder upinsertSql = new StringBuilder();
            foreach (XElement xele in XMLResult.Descendants("User"))
            {
                // A new builder for each element keeps each ExecSQL call limited to that element's
                // statement.
                upinsertSql = new StringBuilder();
                string CardID = xele.Element("BtypeID").Value;
                // Find returns null when no entry in li has this UserID, and the following line
                // then dereferences it.
                var userinfo = li.Find(x => x.UserID == CardID);
                userinfo.Stypeid = string.IsNullOrEmpty(userinfo.Stypeid) ? "00001" : userinfo.Stypeid;

                // All parameters are added before the status check, so the same set is in place
                // whichever statement runs.
                db.AddInParam("CardID", CardID);
                db.AddInParam("UserCode", userinfo.UserCode);
                db.AddInParam("UserName", userinfo.UserName);
                db.AddInParam("UserMoney", userinfo.UserMoney);
                db.AddInParam("UserCreade", userinfo.UserCreade);
                db.AddInParam("PriceType", userinfo.PriceType);
                db.AddInParam("Stypeid", userinfo.Stypeid);
                db.AddInParam("Comment", userinfo.Comment);
                db.AddInParam("Tel", userinfo.Tel);
                db.AddInParam("LinkMan", userinfo.LinkMan);
                db.AddInParam("Mobile", userinfo.Mobile);
                db.AddInParam("EMail", userinfo.EMail);
                // Only the exact text "1" in Status counts as accepted.
                var sucessBool = xele.Element("Status").Value == "1";
                if (sucessBool)
                {
                    // The upsert checks EcShopCustomer for the CardID, then updates every field or
                    // inserts a full row, in one batch.
                    upinsertSql.AppendFormat(@"
                            IF EXISTS ( 
                                SELECT * 
                                FROM EcShopCustomer 
                                WHERE CardID = @CardID)  
                            UPDATE EcShopCustomer 
                            SET UserCode = @UserCode , UserName =@UserName, UserMoney =@UserMoney , UserCreade = @UserCreade , PriceType = @PriceType,stypeid=@Stypeid,
                            Comment=@Comment, Tel=@Tel, LinkMan=@LinkMan ,Mobile=@Mobile,EMail=@EMail
                            WHERE CardID = @CardID; 
                            ELSE  
                            INSERT INTO EcShopCustomer ( CardID , UserCode , UserName , UserMoney , UserCreade , PriceType , stypeid, Comment ,Tel, LinkMan,Mobile,EMail) 
                            VALUES ( @CardID , @UserCode , @UserName, @UserMoney , @UserCreade , @PriceType ,@Stypeid, @Comment,@Tel ,@LinkMan,@Mobile,@EMail);
                            ");
                }
                else
                {
                    // A customer the shop did not accept is deleted from the mirror by CardID.
                    upinsertSql.AppendFormat("delete from EcShopCustomer where CardID=@CardID ");
                }
               
                if (!string.IsNullOrEmpty(upinsertSql.ToString()))
                {
                    // Runs the single statement built for this element with the parameters added
                    // above.
                    db.ExecSQL(upinsertSql.ToString());
                }
               

            }
        }

        /// <summary>
        /// Applies the branch-type list the shop returned to EcShopStype. Status "10" inserts or
        /// updates the row keyed by typeId, and "11" deletes it. Entries with any other Status are
        /// skipped. Precondition: StypeID, SUserCode, SFullName, Soncount and ParID must be
        /// non-null, since each is trimmed.
        /// </summary>
        public void SyncStypeHelperInsertChanged(IDataBase db, List<StypeInfo> resultList)
        {
            // Uses COUNT(1) = 0 to choose INSERT, otherwise UPDATE. This makes the statement safe
            // to repeat for the same typeId.
            string insertSql = @"
                IF(SELECT COUNT(1) FROM EcShopStype WHERE typeid=@typeId)=0
                BEGIN
	                INSERT INTO [EcShopStype]
	                ([typeId],[UserCode],[FullName],[soncount],[parid])
	                VALUES
	                (@typeId,@UserCode,@FullName,@soncount,@parid)
                END
                ELSE
                BEGIN
	                UPDATE [EcShopStype]
	                SET [UserCode] = @UserCode,[FullName] = @FullName,[soncount] = @soncount,[parid] = @parid
                 WHERE typeid=@typeId
                END";
            string deleteSql = " delete from EcShopStype where typeId=@typeId;";
            foreach (StypeInfo branch in resultList)
            {
                // Status is compared as text, so "10" matches but " 10" or 10 formatted
                // differently does not.
                if (branch.Status == "10")
                {
                    // Values are trimmed before writing, so padded ERP codes such as "0001  " are
                    // stored as "0001".
                    db.AddInParam("typeId", branch.StypeID.Trim());
                    db.AddInParam("UserCode", branch.SUserCode.Trim());
                    db.AddInParam("FullName", branch.SFullName.Trim());
                    db.AddInParam("soncount", branch.Soncount.Trim());
                    db.AddInParam("parid", branch.ParID.Trim());
                    db.ExecSQL(insertSql);
                }
                else if (branch.Status == "11")
                {
                    // A delete needs only the trimmed typeId.
                    db.AddInParam("typeId", branch.StypeID.Trim());
                    db.ExecSQL(deleteSql);
                }
            }
        }

        /// <summary>
        /// Applies the returned branch-price list to EcShopStypeProductPrice, whose rows are keyed
        /// by the pair stypeid and ptypeid. Status "10" writes price through price10, "11" deletes
        /// the pair, and other values are skipped. Each field used for the chosen status is
        /// trimmed, so it must be non-null.
        /// </summary>
        public void SyncStypeHelperInsertChanged(IDataBase db, List<StypePrice> resultList)
        {
            // Inserts when no row exists for this stypeid and ptypeid pair; otherwise it
            // overwrites all eleven price columns.
            string insertSql = @"
                IF (SELECT COUNT(1) FROM EcShopStypeProductPrice  WHERE [stypeid] = @stypeid AND [ptypeid] = @ptypeid)=0
	                BEGIN
		                INSERT INTO [EcShopStypeProductPrice]
		                ([stypeid],[ptypeid],[price],[price1],[price2],[price3],[price4],[price5]
		                ,[price6],[price7],[price8],[price9],[price10])
		                VALUES
		                (@stypeid,@ptypeid,@price,@price1,@price2,@price3,@price4,@price5
		                ,@price6,@price7,@price8,@price9,@price10)
	                END
                ELSE
	                BEGIN
		                UPDATE [EcShopStypeProductPrice]
		                SET [price] = @price,[price1] = @price1,[price2] = @price2,[price3] = @price3,[price4] = @price4,[price5] = @price5
		                ,[price6] = @price6,[price7] = @price7,[price8] = @price8,[price9] = @price9,[price10] = @price10
		                WHERE [stypeid] = @stypeid AND [ptypeid] = @ptypeid
	                END";
            string deleteSql = " delete FROM EcShopStypeProductPrice  WHERE [stypeid] = @stypeid AND [ptypeid] = @ptypeid;";
            foreach (StypePrice branch in resultList)
            {
                if (branch.Status == "10")
                {
                    // StypeID and ProductID together identify the row. One branch type can have
                    // many product prices, and the same product can be priced per branch.
                    db.AddInParam("stypeid", branch.StypeID.Trim());
                    db.AddInParam("ptypeid", branch.ProductID.Trim());
                    db.AddInParam("price", branch.Price.Trim());
                    db.AddInParam("price1", branch.Price1.Trim());
                    db.AddInParam("price2", branch.Price2.Trim());
                    db.AddInParam("price3", branch.Price3.Trim());
                    db.AddInParam("price4", branch.Price4.Trim());
                    db.AddInParam("price5", branch.Price5.Trim());
                    db.AddInParam("price6", branch.Price6.Trim());
                    db.AddInParam("price7", branch.Price7.Trim());
                    db.AddInParam("price8", branch.Price8.Trim());
                    db.AddInParam("price9", branch.Price9.Trim());
                    db.AddInParam("price10", branch.Price10.Trim());
                    db.ExecSQL(insertSql);
                }
                else if (branch.Status == "11")
                {
                    // A delete targets the single row for this branch and product pair.
                    db.AddInParam("stypeid", branch.StypeID.Trim());
                    db.AddInParam("ptypeid", branch.ProductID.Trim());
                    db.ExecSQL(deleteSql);
                }
            }
        }

        /// <summary>
        /// 将成功写入商城后返回跟新ERP信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        public void SyncCustomerHelperDelete(IDataBase db, List<UserInfo> li)
        {
            // Deletes from EcShopCustomer only the entries of li whose Status is "11". The list is
            // the one DeleteUsers returns, so other statuses leave the local row in place.
            foreach (var users in li)
            {
                // Any Status other than "11" leaves the row untouched.
                if (users.Status == "11")
                {
                    db.AddInParam("CardID", users.UserID);
                    db.ExecSQL("delete from  EcShopCustomer where CardID=@CardID");
                }
            }
        }
        /// <summary>
        /// 将成功写入商城后返回跟新ERP信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        public void SyncUserTestHelperDelete(IDataBase db, List<UserInfo> li)
        {
            // Same as SyncCustomerHelperDelete but for EcShopUser. Only entries with Status "11"
            // are removed.
            foreach (var users in li)
            {
                // Any other Status leaves the user row in place.
                if (users.Status == "11")
                {
                    db.AddInParam("CardID", users.UserID);
                    db.ExecSQL("delete from  EcShopUser where CardID=@CardID");
                }
            }
        }


        /// <summary>
        /// Runs a whole sync pass. The order is business scopes, then scope relations for
        /// customers, products and employees, members, customers, customer deletions,
        /// comment-selected customers, prepaid balances, integrals, branch types and branch prices.
        /// Most sections have their own try/catch, so a failure in one logs its message and the
        /// next section still runs.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            // Calls that share _syncLocker run one at a time. A tick that fires while a pass is
            // still running waits instead of uploading the same records at once.
            lock (_syncLocker)
            {
                try
                {
                    // When no database is returned, the pass logs at Info level and does nothing
                    // else.
                    var db = DatabaseContext.GetSoftDB();
                    if (db != null)
                    {
                        // When GetShopInfo returns null, the pass ends here and nothing is logged.
                        // Every section below reads its switches and keys from shop.
                        var shop = new RaldalinSqlDo().GetShopInfo(db);
                        if (shop != null)
                        {

                            #region 将ERP中的经营范围同步到商城
                            //将ERP中的经营范围同步到商城
                            try
                            {
                                // The scope list is uploaded and the raw reply is handed to
                                // ReBackBusinessScope with the same list, which matches the reply
                                // to the records sent. An empty or null list skips both calls.
                                IConfig configDo = ECSyncFactory.GetConfig();
                                List<BusinessScopeInfo> li = new List<BusinessScopeInfo>();
                                li = configDo.GetBusinessScope(db);
                                if (li != null && li.Count > 0)
                                {
                                    String responeStr = new EcsServices(shop).UpLoadBusinessScope(li);
                                    new EcsServices(shop).ReBackBusinessScope(db, li, responeStr);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only ex.Message is logged, not the stack trace. The pass then
                                // continues with the customer scope section.
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之自动上传经营范围出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }
                            #endregion

                            #region  将ERP的客户经营范围同步到商城
                            //将ERP的客户经营范围同步到商城
                            try
                            {
                                // Same upload-then-write-back pattern as the business scope
                                // section, here for customer-to-scope relations.
                                IConfig configDo = ECSyncFactory.GetConfig();
                                List<BusinessScopeRelation> li = new List<BusinessScopeRelation>();
                                li = configDo.GetCustomerBusinessScope(db);
                                if (li != null && li.Count > 0)
                                {
                                    String responeStr = new EcsServices(shop).UpLoadCustomerBusinessScope(li);
                                    new EcsServices(shop).ReBackCustomerBusinessScope(db, li, responeStr);
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之自动上传客户经营范围关系出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }
                            #endregion

                            #region  将ERP的商品经营范围同步到商城
                            //将ERP的商品经营范围同步到商城
                            try
                            {
                                // Same pattern for product-to-scope relations.
                                IConfig configDo = ECSyncFactory.GetConfig();
                                List<BusinessScopeRelation> li = new List<BusinessScopeRelation>();
                                li = configDo.GetProductBusinessScope(db);
                                if (li != null && li.Count > 0)
                                {
                                    String responeStr = new EcsServices(shop).UpLoadProductBusinessScope(li);
                                    new EcsServices(shop).ReBackProductBusinessScope(db, li, responeStr);
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之自动上传商品经营范围关系出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }
                            #endregion

                            #region  将ERP的经手人经营范围同步到商城
                            //将ERP的经手人经营范围同步到商城
                            try
                            {
                                // Same pattern for employee-to-scope relations.
                                IConfig configDo = ECSyncFactory.GetConfig();
                                List<BusinessScopeRelation> li = new List<BusinessScopeRelation>();
                                li = configDo.GetEmployeeBusinessScope(db);
                                if (li != null && li.Count > 0)
                                {
                                    String responeStr = new EcsServices(shop).UpLoadEmployeeBusinessScope(li);
                                    new EcsServices(shop).ReBackEmployeeBusinessScope(db, li, responeStr);
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之自动上传经手人经营范围关系出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }
                            #endregion

                            #region 同步会员信息到商城
                            // Member upload runs only when shop.uploaduser is "1". The limit
                            // check, the upload and the cleanup of deleted test users all share
                            // this one try, so an exception in any step skips the rest of the
                            // member section.
                            try
                            {
                                if (shop.uploaduser == "1")
                                {
                                    //同步会员信息到商城 
                                    List<UserInfo> uiList = new List<UserInfo>();
                                    IConfig configDo = ECSyncFactory.GetConfig();
                                    // Asks the shop for its user count record. Status 1 means the
                                    // count is available; otherwise an error is logged and the
                                    // upload is skipped.
                                    UserCount count = new EcsServices(shop).GetUserCount();
                                    if (count.Status == 1)
                                    {
                                        // The decrypted dealerLimit is read as two '|'-separated
                                        // parts: an app key, then an integer limit.
                                        string Str = DESEncrypt.DESEncrypt.Decrypt(count.dealerLimit, "YOUR_DES_KEY");
                                        // The limit is used only if the first part equals this
                                        // shop's AppKey; otherwise the mismatch is logged and
                                        // nothing is uploaded.
                                        if (Str.Split('|')[0] == shop.AppKey)
                                        {
                                            // int.Parse throws on non-numeric text, and indexing
                                            // [1] throws when there is no '|'. Either one lands in
                                            // the member catch.
                                            int count1 = int.Parse(Str.Split('|')[1]);
                                            new EcsServices(shop).UpdateEcshopsUserCount(db, count1);
                                            int count2 = count.existingUser;
                                            // Passes the remaining allowance to Sync_Users,
                                            // meaning the limit minus existingUser. Example: a
                                            // decoded limit of 100 with existingUser 40 asks for
                                            // up to 60 users.
                                            uiList = configDo.Sync_Users(db, shop, count1 - count2);
                                            if (uiList != null && uiList.Count > 0)
                                            {
                                                // Unless downyushoukuandan is "1", UserMoney is set
                                                // to 0 before upload. The same zero is then written
                                                // into EcShopUser by the write-back below.
                                                if (shop.downyushoukuandan != "1")
                                                {
                                                    foreach (UserInfo ui in uiList)
                                                    {
                                                        ui.UserMoney = 0;
                                                    }
                                                }
                                                // An XML reply selects the per-record Status
                                                // handler. A reply containing "ok" selects the
                                                // rejected-ID handler. Any other reply changes
                                                // nothing locally.
                                                String responeStr = new EcsServices(shop).UpLoadUser(uiList);
                                                XDocument xmlResult = null;
                                                if (!string.IsNullOrEmpty(responeStr) && XmlHelper.TryParse(responeStr, out xmlResult))  //ERP8
                                                {
                                                    SyncUserHelperInsertChanged(db, uiList, xmlResult);
                                                }
                                                else if (responeStr.Contains("ok"))   //ERP5/6
                                                {
                                                    // Example: "ok|U7,U9" splits into "ok" and "U7,U9",
                                                    // so U7 and U9 are deleted from EcShopUser and the
                                                    // rest are upserted.
                                                    string[] resLi = responeStr.Split('|');
                                                    if (resLi.Length > 1)
                                                    {
                                                        SyncUserHelperInsertChanged(db, uiList, resLi[1]);
                                                    }
                                                    else
                                                    {
                                                        // A bare "ok" has no ID list, so every uploaded user
                                                        // is treated as accepted.
                                                        SyncUserHelperInsertChanged(db, uiList, "");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var log = LogHelper.GetLogger();
                                            log.Caption = "查询商城用户数时，APPKEY不匹配！";
                                            log.WriteLog(LogType.Error);
                                        }
                                    }
                                    else
                                    {
                                        var log = LogHelper.GetLogger();
                                        log.Caption = "未查询出商城用户数，请查询商城Config是否有数据！";
                                        log.WriteLog(LogType.Error);
                                    }

                                    // Runs whenever uploaduser is "1", whether or not the limit
                                    // check passed. It gathers users to delete, asks the shop to
                                    // delete them, and removes locally only those whose returned
                                    // Status is "11".
                                    uiList = configDo.GetAllSoftWareDeleteUserTest(db);
                                    if (uiList != null && uiList.Count > 0)
                                    {
                                        List<UserInfo> resultList = new EcsServices(shop).DeleteUsers(uiList);
                                        if (resultList.Count >= 0)
                                        {
                                            new SyncUserHelper().SyncUserTestHelperDelete(db, resultList);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之自动上传会员出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }
                            #endregion


                            #region 同步客户信息到商城
                            //同步客户信息到商城
                            if (shop.uploadcustomer == "1")
                            {
                                // Customer upload follows the member flow: limit check, remaining
                                // allowance, optional zeroing of UserMoney, then the upload
                                // through UpLoadUser. The write-back goes to EcShopCustomer
                                // instead of EcShopUser.
                                try
                                {
                                    List<UserInfo> uiList = new List<UserInfo>();
                                    IConfig configDo = ECSyncFactory.GetConfig();
                                    // The customer section reads the count again, so the allowance
                                    // reflects any members uploaded just before.
                                    UserCount count = new EcsServices(shop).GetUserCount();
                                    if (count.Status == 1)
                                    {
                                        string Str = DESEncrypt.DESEncrypt.Decrypt(count.dealerLimit, "YOUR_DES_KEY");
                                        if (Str.Split('|')[0] == shop.AppKey)
                                        {
                                            int count1 = int.Parse(Str.Split('|')[1]);
                                            new EcsServices(shop).UpdateEcshopsUserCount(db, count1);
                                            int count2 = count.existingUser;
                                            // Sync_Customers receives the remaining allowance.
                                            // Example: a limit of 100 with existingUser 70 asks
                                            // for up to 30 customers.
                                            uiList = configDo.Sync_Customers(db, shop, count1 - count2);
                                            if (uiList != null && uiList.Count > 0)
                                            {
                                                if (shop.downyushoukuandan != "1")
                                                {
                                                    foreach (UserInfo ui in uiList)
                                                    {
                                                        ui.UserMoney = 0;
                                                    }
                                                }
                                                // Customers go through the same UpLoadUser call as
                                                // members; only the local write-back differs.
                                                String responeStr = new EcsServices(shop).UpLoadUser(uiList);
                                                XDocument xmlResult = null;
                                                if (!string.IsNullOrEmpty(responeStr) && XmlHelper.TryParse(responeStr, out xmlResult))  //ERP8
                                                {
                                                    // The write-back chosen here writes Mobile and EMail
                                                    // as well as the other customer fields.
                                                    SyncCustomerHelperInsertChanged(db, uiList, xmlResult);
                                                }
                                                else if (responeStr.Contains("ok"))   //ERP5/6
                                                {
                                                    string[] resLi = responeStr.Split('|');
                                                    if (resLi.Length > 1)
                                                    {
                                                        SyncCustomerHelperInsertChanged(db, uiList, resLi[1]);
                                                    }
                                                    else
                                                    {
                                                        SyncCustomerHelperInsertChanged(db, uiList, "");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var log = LogHelper.GetLogger();
                                            log.Caption = "查询商城用户数时，APPKEY不匹配！";
                                            log.WriteLog(LogType.Error);
                                        }
                                    }
                                    else
                                    {
                                        var log = LogHelper.GetLogger();
                                        log.Caption = "未查询出商城用户数，请查询商城Config是否有数据！";
                                        log.WriteLog(LogType.Error);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    var log = LogHelper.GetLogger();
                                    log.Caption = "Winform服务之自动上传客户出错";
                                    log.Content.AppendNewLine(ex.Message);
                                    log.WriteLog(LogType.Error);
                                }
                            }
                            #endregion


                            // Deletes customers removed in the ERP. It runs only when
                            // uploadcustomer is "1" and both the AppKey and the AppSecret differ
                            // from the configured constants.
                            try
                            {
                                if (shop.AppKey != "YOUR_ERP_APP_KEY" && shop.AppSecret != "YOUR_ERP_APP_SECRET")
                                {
                                    //同步客户信息到商城
                                    if (shop.uploadcustomer == "1")
                                    {
                                        #region 供应商，删除 更新
                                        //供应商 
                                        List<UserInfo> uiList = new List<UserInfo>();
                                        IConfig configDo = ECSyncFactory.GetConfig();
                                        uiList = configDo.GetAllSoftWareDeleteCustomers(db);
                                        if (uiList != null && uiList.Count > 0)
                                        {
                                            // The shop's delete result comes back as a list, and
                                            // SyncCustomerHelperDelete drops only the entries
                                            // whose Status is "11".
                                            List<UserInfo> resultList = new EcsServices(shop).DeleteUsers(uiList);
                                            if (resultList.Count >= 1)
                                            {
                                                SyncCustomerHelperDelete(db, resultList);
                                            }
                                        }
                                        #endregion
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之自动上传供应商出错";
                                log.Content.Append(ex.Message);
                                // This section logs at Info level and appends the message without
                                // a new line, unlike the other sections.
                                log.WriteLog(LogType.Info);
                            }

                            // Runs only when both the AppKey and the AppSecret equal the
                            // configured pair. It uploads customers chosen by comment and reuses
                            // the customer write-back. It has no try/catch of its own, so an
                            // exception here ends the whole pass in the outer catch and skips
                            // every later section.
                            if (shop.AppKey == "YOUR_APP_KEY_1" && shop.AppSecret == "YOUR_APP_SECRET_1")
                            {
                                List<UserInfo> uiList = new List<UserInfo>();
                                IConfig configDo = ECSyncFactory.GetConfig();
                                uiList = configDo.GetAllSoftWareCustomersByComment(db, shop);
                                if (uiList != null && uiList.Count > 0)
                                {
                                    // The reply is parsed exactly as in the customer section: XML
                                    // first, then "ok" with an optional '|' list of rejected IDs.
                                    String responeStr = new EcsServices(shop).UpLoadUser(uiList);
                                    XDocument xmlResult = null;
                                    if (!string.IsNullOrEmpty(responeStr) && XmlHelper.TryParse(responeStr, out xmlResult))  //ERP8
                                    {
                                        SyncCustomerHelperInsertChanged(db, uiList, xmlResult);
                                    }
                                    else if (responeStr.Contains("ok"))   //ERP5/6
                                    {
                                        string[] resLi = responeStr.Split('|');
                                        if (resLi.Length > 1)
                                        {
                                            SyncCustomerHelperInsertChanged(db, uiList, resLi[1]);
                                        }
                                        else
                                        {
                                            SyncCustomerHelperInsertChanged(db, uiList, "");
                                        }
                                    }
                                }
                            }

                            #region  同步预存款 商城到ERP
                            // The version is read outside any section try, so a failure here also
                            // skips all remaining sections.
                            string erpversion = WebConfigHelper.GetVersion();
                            // iscanupdate becomes true when the version text contains any of the
                            // listed markers; the markers are compared with a plain substring
                            // check.
                            bool iscanupdate = erpversion.Contains("ERP_A8_V95") || erpversion.Contains("ERP_V3_II_V95") || erpversion.Contains("ERP_A8_V97") || erpversion.Contains("FZ_NET_II_top_82") || erpversion.Contains("FZ_NET_II_top_90");
                            iscanupdate = false;

                            #region  同步预存款 商城到ERP
                            //同步预存款 商城到ERP
                            try
                            {
                                // Shop-to-ERP prepaid import: needs downyushoukuandan "1" and
                                // iscanupdate. The changes are read from the shop, imported into
                                // the ERP through IOrder, and the returned success text is sent
                                // back to the shop.
                                if (shop.downyushoukuandan == "1")
                                {
                                    if (iscanupdate)
                                    {
                                        //ERP8 才能导入单据
                                        List<WebUserChargeLog> li = new List<WebUserChargeLog>();
                                        li = new EcsServices(shop).GetUserPrestoreMoney();
                                        if (li != null && li.Count > 0)
                                        {
                                            IOrder iOrderDo = ECSyncFactory.GetOrder();
                                            // The write-back runs only when the import returns
                                            // non-empty text, so the shop is not told about
                                            // records the ERP did not import.
                                            string success = iOrderDo.ImportWebUserPrestoreMoney(db, li, shop);
                                            if (!ValidationHelper.IsNullOrEmpty(success) && success != "")
                                            {
                                                new EcsServices(shop).WriteBackUserPrestoreMoney(success);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之商城同步到ERP预存款变动单信息出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }

                            #endregion

                            #region  同步预存款 到商城
                            //同步预存款 到商城
                            try
                            {
                                // ERP-to-shop prepaid upload, under the same two conditions in the
                                // reverse order. The ERP balances are uploaded, and the shop's
                                // reply is handed to ReBackUserPrestoreMoney together with the
                                // same list.
                                if (iscanupdate)
                                {
                                    if (shop.downyushoukuandan == "1") //全部使用到商城端预存款模块
                                    {
                                        IOrder iOrderDo = ECSyncFactory.GetOrder();

                                        List<Raldalin.Models.Model.Orders.PrestoreMoney> li = new List<Raldalin.Models.Model.Orders.PrestoreMoney>();
                                        li = iOrderDo.GetERPPrestoreMoney(db, shop);
                                        if (li != null && li.Count > 0)
                                        {
                                            string response = new EcsServices(shop).UpLoadUserPrestoreMoney(li);
                                            new EcsServices(shop).ReBackUserPrestoreMoney(db, li, response);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之ERP同步到商城预存款过账后预收款单信息出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }

                            #endregion

                            #region 批量导入差额临时表数据
                            try
                            {
                                // VIP prepaid import: like the shop-to-ERP block, but it also
                                // requires the version to contain "ERP_A8_V97". It uses the VIP
                                // read and import calls and the same WriteBackUserPrestoreMoney.
                                if (shop.downyushoukuandan == "1")
                                {
                                    if (iscanupdate)
                                    {
                                        if (erpversion.Contains("ERP_A8_V97"))
                                        {
                                            //ERP8 才能导入单据
                                            List<WebUserChargeLog> li = new List<WebUserChargeLog>();
                                            li = new EcsServices(shop).GetVipUserPrestoreMoney();
                                            if (li != null && li.Count > 0)
                                            {
                                                IOrder iOrderDo = ECSyncFactory.GetOrder();
                                                string success = iOrderDo.ImportWebVipUserPrestoreMoney(db, li, shop);
                                                if (!ValidationHelper.IsNullOrEmpty(success) && success != "")
                                                {
                                                    new EcsServices(shop).WriteBackUserPrestoreMoney(success);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之商城同步到ERP预存款变动单信息出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }

                            #endregion
                            #region 同步差额临时表数据到商城
                            //同步差额临时表数据到商城
                            try
                            {
                                // VIP prepaid upload to the shop, under the same three conditions
                                // as the VIP import.
                                if (iscanupdate)
                                {
                                    if (erpversion.Contains("ERP_A8_V97"))
                                    {
                                        if (shop.downyushoukuandan == "1") //全部使用到商城端预存款模块
                                        {
                                            IOrder iOrderDo = ECSyncFactory.GetOrder();

                                            List<Raldalin.Models.Model.Orders.PrestoreMoney> li = new List<Raldalin.Models.Model.Orders.PrestoreMoney>();
                                            li = iOrderDo.GetERPVipPrestoreMoney(db, shop);
                                            if (li != null && li.Count > 0)
                                            {
                                                string response = new EcsServices(shop).UpLoadVipUserPrestoreMoney(li);
                                                new EcsServices(shop).ReBackVipUserPrestoreMoney(db, li, response);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之ERP同步到商城预存款过账后预收款单信息出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }

                            #endregion
                            #endregion

                            #region 同步会员积分信息到商城  --------2016.04.05
                            // Integral upload needs uploaduser "1", and the AppKey and AppSecret
                            // must both equal the second configured pair. The reply is passed to
                            // ReBackUserIntegral with the list that was sent.
                            try
                            {
                                if (shop.uploaduser == "1")
                                {
                                    if (shop.AppKey == "YOUR_APP_KEY_2" && shop.AppSecret == "YOUR_APP_SECRET_2")
                                    {
                                        List<UserInfo> uiList = new List<UserInfo>();
                                        uiList = Raldalin.Business.SyncDo.ECSyncFactory.GetConfig().GetUserIntegral(db);
                                        if (uiList != null && uiList.Count > 0)
                                        {
                                            String responeStr = new EcsServices(shop).UpLoadUserIntegral(uiList);
                                            new EcsServices(shop).ReBackUserIntegral(db, uiList, responeStr);
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之商城同步会员积分信息出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }

                            #endregion

                            #region  同步分支机构信息到商城
                            //分支机构
                            try
                            {
                                // Branch-type upload runs when isUploadStype is "1". UpLoadStype
                                // returns a list of StypeInfo whose Status values decide what
                                // SyncStypeHelperInsertChanged writes.
                                if (shop.isUploadStype == "1")
                                {
                                    List<StypeInfo> li = new List<StypeInfo>();
                                    IConfig configDo = ECSyncFactory.GetConfig();
                                    li = configDo.GetStypeInfoList(db);
                                    if (li != null && li.Count > 0)
                                    {
                                        var responeStr = new EcsServices(shop).UpLoadStype(li);
                                        if (responeStr != null && responeStr.Count > 0)
                                        {
                                            SyncStypeHelperInsertChanged(db, responeStr);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之上传分支机构信息出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }
                            #endregion
                            #region  同步分支机构价格信息到商城
                            //分支机构 价格
                            try
                            {
                                // Branch prices are fetched and uploaded in three batches, by type
                                // 1, then 3, then 2, and each reply is applied before the next
                                // batch. An exception in one batch skips the batches after it.
                                if (shop.isUploadStypePrice == "1")
                                {
                                    List<StypePrice> li = new List<StypePrice>();
                                    IConfig configDo = ECSyncFactory.GetConfig();
                                    li = configDo.GetStypePriceListByTypeID(db, 1);
                                    if (li != null && li.Count > 0)
                                    {
                                        var responeStr = new EcsServices(shop).UpLoadStypePrice(li);
                                        if (responeStr != null && responeStr.Count > 0)
                                        {
                                            SyncStypeHelperInsertChanged(db, responeStr);
                                        }
                                    }
                                    // Second batch: its reply is applied on its own, through the
                                    // StypePrice overload.
                                    li = configDo.GetStypePriceListByTypeID(db, 3);
                                    if (li != null && li.Count > 0)
                                    {
                                        var responeStr = new EcsServices(shop).UpLoadStypePrice(li);
                                        if (responeStr != null && responeStr.Count > 0)
                                        {
                                            SyncStypeHelperInsertChanged(db, responeStr);
                                        }
                                    }
                                    // Third batch, handled the same way.
                                    li = configDo.GetStypePriceListByTypeID(db, 2);
                                    if (li != null && li.Count > 0)
                                    {
                                        var responeStr = new EcsServices(shop).UpLoadStypePrice(li);
                                        if (responeStr != null && responeStr.Count > 0)
                                        {
                                            SyncStypeHelperInsertChanged(db, responeStr);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之上传分支机构价格信息出错";
                                log.Content.AppendNewLine(ex.Message);
                                log.WriteLog(LogType.Error);
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        // This branch is taken only when GetSoftDB returned null, and it is logged
                        // at Info level.
                        var log = LogHelper.GetLogger();
                        log.Caption = "Winform服务之SyncUserHelper出错";
                        log.Content.AppendNewLine("new BaseDFC().GetSoftDB()为空");
                        log.WriteLog(LogType.Info);
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the per-section handlers, such as the version read
                    // and the comment-selected customer upload, and logs the message at Error
                    // level.
                    var log = LogHelper.GetLogger();
                    log.Caption = "Winform服务之SyncUserHelper出错";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }

        }

    }
}
