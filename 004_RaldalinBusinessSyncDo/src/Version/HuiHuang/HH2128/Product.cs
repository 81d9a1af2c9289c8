using System;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model.BO;
using Raldalin.Models.Model.Code;
using Raldalin.Infrastructure.Utilities.SqlServerDAL;
using Raldalin.Business.SyncDo.Software.HuiHuang.HH131;

namespace Raldalin.Business.SyncDo.Version.HuiHuang.HH2128
{
	/// <summary>
	/// 商品业务逻辑类
	/// </summary>
	public class Product : Raldalin.Business.SyncDo.Version.HuiHuang.HH2125.Product
	{


        /// <summary>
        /// Empty on purpose: HH2128 behaves exactly like HH2125, and everything it inherits still
        /// runs through that chain.
        /// </summary>
        public Product()
        {


        }
    }
}
