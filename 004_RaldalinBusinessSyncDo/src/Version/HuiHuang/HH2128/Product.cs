
/*
 * Passes HH2125 product logic through unchanged, and HH131's product class builds on this one.
 */
namespace Raldalin.Business.SyncDo.Version.HuiHuang.HH2128
{
	/// <summary>
	/// 商品业务逻辑类
	/// </summary>
	public class Product : Raldalin.Business.SyncDo.Version.HuiHuang.HH2125.Product
	{


        public Product()
        {


        }
    }
}
