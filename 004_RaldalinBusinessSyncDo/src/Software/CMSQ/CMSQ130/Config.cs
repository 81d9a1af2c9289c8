/*
 * Lists the software's leaf supplier records, one page at a time, and maps each row to a UserInfo.
 * The two public methods differ only in the SQL filter they pass to the shared protected query.
 * One keeps suppliers whose typeid appears as a cardid in EcShopSupply; the other keeps the rest.
 * All query settings are registered on the same db object before the single GetResultToTable call
 * runs the paged query.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ130
{
    using Raldalin.Infrastructure.Utilities;
    using Raldalin.Infrastructure.Utilities.DataBase;
    using Raldalin.Models.Model;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// 配置业务
    /// </summary>
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// 获取软件已同步的供货商
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <param name="name">供货商名称</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">查询结果行数</param>
        /// <param name="pageCount">查询结果页数</param>
        /// <returns>软件已同步的供货商列表</returns>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps only suppliers whose typeid matches a cardid already recorded in EcShopSupply.
            string sqlFilter = " typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, sqlFilter, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软件未同步的供货商
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <param name="name">供货商名称</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">查询结果行数</param>
        /// <param name="pageCount">查询结果页数</param>
        /// <returns>软件未同步的供货商列表</returns>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // This is the complement of the synchronized filter: it keeps suppliers whose typeid
            // matches no cardid in EcShopSupply.
            string sqlFilter = " typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, sqlFilter, current_page, out rowCount, out pageCount);
        }


        /// <summary>
        /// (已/未)同步的供货商
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <param name="name">供货商名称</param>
        /// <param name="filterSQL">过滤的sql语句</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">查询结果行数</param>
        /// <param name="pageCount">查询结果页数</param>
        /// <returns>(已/未)同步的供货商</returns>
        protected override List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Each page holds 20 rows, so current_page selects which block of 20 comes back and
            // pageCount is derived from that size.
            db.PageSize = 20;
            StringHelper sb = new StringHelper();
            sb.Append(" btype b");
            StringHelper sb1 = new StringHelper();
            // The pricetype column passes preprice values 2 to 6 through unchanged, maps 7 to '0'
            // and maps anything else to '-1'. For example, preprice '7' gives '0' and preprice '1'
            // gives '-1'. UserType is the fixed text '供货商' and UserCardType is always an empty
            // string.
            sb1.Append("typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,case " +
                " when preprice='2' then '2'" +
                " when preprice='3' then '3' when preprice='4' then '4' when preprice='5' then '5'" +
                " when preprice='6' then '6' when preprice='7' then '0' else '-1' end as pricetype");
            // Restricts the query to rows with deleted=0, soncount=0 and isclient=0 whose parid is
            // not '0', sorted by typeid descending.
            db.AddSelect(sb.ToString(), "b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("isclient", "0");
            db.SortColumnNames = "b.typeId desc";
            db.AddFilter("parid<>'0'");
            db.ColumnNames = sb1.ToString();
            // The supplier code and full name from the caller are added as Like conditions, and
            // the filter passed in is appended last.
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // The paged query fills rowCount and pageCount from the accumulated conditions.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> uis = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["typeid"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserType = dt.Rows[i]["UserType"].ToString();
                ui.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                // A row is added only when List.Contains finds no equal UserInfo already in the
                // result.
                if (!uis.Contains(ui))
                {
                    uis.Add(ui);
                }
            }

            return uis;
        }
    }
}
