
/*
 * Inherits all configuration from FZ_S_II_J_top_55 unchanged, adding no members.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_551
{
	public class Config : FZ_S_II_J_top_55.Config
    {
    }
}
