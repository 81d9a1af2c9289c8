/*
 * Derives from the FZ_S_II_J_top_54 Config and inherits all its sync, delete and paging queries.
 * It replaces only the lookup of btype rows under a parent id, which here returns customer-type
 * records.
 */
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Collections.Generic;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_541
{
    public class Config : Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_54.Config
    {
        /// <summary>
        /// 根据父类编号获取客户，供应商分类信息
        /// </summary>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<BtypeInfo> lstBtype = new List<BtypeInfo>();
            // The parameter is added even when the "00000" query below does not use it.
            db.AddInParam("parid", parid);
            string sql = "";
            // The parent id "00000" returns only the btype row with typeid '00002', with no
            // deleted or usertype check.
            if (parid == "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where typeid='00002';";
            }
            else
            {
                // Any other parent id lists the undeleted usertype=2 children of parid, bound
                // through @parid.
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where deleted=0 and usertype=2 and parid=@parid";
            }
            DataTable BtypeDataTable = db.GetDataTable(sql);
            for (int i = 0; i < BtypeDataTable.Rows.Count; i++)
            {
                BtypeInfo btype = new BtypeInfo();
                btype.BtypeID = BtypeDataTable.Rows[i]["typeId"].ToString();
                btype.BFullName = BtypeDataTable.Rows[i]["FullName"].ToString();
                btype.BUserCode = BtypeDataTable.Rows[i]["UserCode"].ToString();
                btype.ParID = BtypeDataTable.Rows[i]["parid"].ToString();
                btype.Soncount = BtypeDataTable.Rows[i]["soncount"].ToString();
                lstBtype.Add(btype);
            }
            return lstBtype;
        }
    }
}
