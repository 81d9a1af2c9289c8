using System;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model.BO;
using Raldalin.Models.Model.Code;
using Raldalin.Infrastructure.Utilities.SqlServerDAL;
using Raldalin.Business.SyncDo.Software.HuiHuang.HH131;

namespace Raldalin.Business.SyncDo.Version.HuiHuang.HH2125
{
	/// <summary>
	/// 商品业务逻辑类
	/// </summary>
	public class Product : Version.HuiHuang.HH2111.Product
	{


        /// <summary>
        /// Empty on purpose: this release reuses every HH2111 product behaviour unchanged, so
        /// callers can still pick HH2125.
        /// </summary>
        public Product()
        {


        }
    }
}
