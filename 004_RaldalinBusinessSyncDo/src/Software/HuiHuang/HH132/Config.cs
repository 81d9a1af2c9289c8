/*
 * Inherits HH131 configuration behaviour unchanged and declares no members of its own.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH132
{
	/// <summary>
	/// 基础数据配置
	/// </summary>
	public class Config : Software.HuiHuang.HH131.Config
	{
		public Config()
		{

		}
	}
}
