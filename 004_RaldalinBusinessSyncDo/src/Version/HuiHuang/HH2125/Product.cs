
/*
 * Extends HH2111 product logic without changing it or adding any members.
 */
namespace Raldalin.Business.SyncDo.Version.HuiHuang.HH2125
{
	/// <summary>
	/// 商品业务逻辑类
	/// </summary>
	public class Product : Version.HuiHuang.HH2111.Product
	{


        public Product()
        {


        }
    }
}
