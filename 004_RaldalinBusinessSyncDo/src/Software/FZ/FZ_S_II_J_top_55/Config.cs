
/*
 * Inherits all configuration from FZ_S_II_J_top_541 unchanged, adding no members.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_55
{
	public class Config : FZ_S_II_J_top_541.Config
    {
    }
}
