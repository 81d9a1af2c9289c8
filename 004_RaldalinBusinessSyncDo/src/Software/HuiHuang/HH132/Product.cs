
/*
 * Inherits HH131 product logic unchanged, and its constructor is empty.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH132
{
	/// <summary>
	/// 商品业务逻辑类
	/// </summary>
	public class Product : Software.HuiHuang.HH131.Product
	{

        public Product()
        {


        }
    }
}
