/*
 * Lists supplier records from the btype table one page at a time, split by whether each record's
 * typeid already appears as a cardid in EcShopSupply. The two public overrides differ only in the
 * IN or NOT IN filter they pass to the shared helper. The helper sets paging, conditions and
 * columns on the given IDataBase, runs the query and maps each row to a UserInfo.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2j111
{
    public class Config : Base.BaseConfig
    {
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // A supplier counts as synchronized when its typeid is already listed as a cardid in
            // EcShopSupply.
            string filterSQL = " typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        protected virtual List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Page size is fixed at 20 on the shared db object, so current_page, rowCount and
            // pageCount all count in pages of 20 rows.
            db.PageSize = 20;
            StringHelper cols = new StringHelper();
            cols.Append(" btype b");
            StringHelper columns = new StringHelper();
            // Maps the preprice code to pricetype: '2' to '6' pass through unchanged, '7' becomes
            // '0', and any other value, such as '1' or NULL, becomes '-1'.
            columns.Append("typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,case  when preprice='2' then '2' when preprice='3' then '3' when preprice='4' then '4' when preprice='5' then '5' when preprice='6' then '6' when preprice='7' then '0' else '-1' end as pricetype");
            db.AddSelect(cols.ToString(), "b.typeid");
            // Only undeleted leaf records that are not flagged as clients are listed.
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("isclient", "0");
            db.SortColumnNames = "b.typeId desc";
            //子节点
            db.AddFilter("parid<>'0'");
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.ColumnNames = columns.ToString();
            //筛选
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> list = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                info.UserID = dt.Rows[i]["typeid"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserType = dt.Rows[i]["UserType"].ToString();
                info.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                info.PriceType = dt.Rows[i]["pricetype"].ToString();
                // Contains relies on UserInfo's Equals, so a row is dropped only when that
                // equality matches one already added.
                if (!list.Contains(info)) list.Add(info);
            }
            return list;
        }
    }
}
