
/*
 * Inherits HH131 order logic as it is, adding no overrides or fields.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH132
{
	/// <summary>
	/// 订单主业务逻辑类
	/// </summary>
	public class Order : Software.HuiHuang.HH131.Order
	{

		public Order()
		{
		}
	}
}
