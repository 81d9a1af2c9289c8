using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V95
{
    /// <summary>
    /// 3.2二当家优化ERPV95
    /// </summary>
    public class Config : ERP_A8_V95.Config
    {       
        /// <summary>
        /// 不需要
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// 不需要
        /// </summary>
        /// <param name="db"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            return null;
        }

        public Config()
        { }
    }
}
