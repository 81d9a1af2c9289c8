using System;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model.BO;
using Raldalin.Models.Model.Code;
using Raldalin.Infrastructure.Utilities.SqlServerDAL;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH131
{
	/// <summary>
	/// 商品业务逻辑类
	/// </summary>
	public class Product : Version.HuiHuang.HH2128.Product
	{

        /// <summary>
        /// Empty on purpose: HH131 product sync is exactly the HH2128 behaviour, reached through
        /// the Version chain.
        /// </summary>
        public Product()
        {



        }


    }
}
