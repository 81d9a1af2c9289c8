
/*
 * Reuses the HH2128 version's product logic unchanged and adds no members.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH131
{
	/// <summary>
	/// 商品业务逻辑类
	/// </summary>
	public class Product : Version.HuiHuang.HH2128.Product
	{

        public Product()
        {



        }


    }
}
