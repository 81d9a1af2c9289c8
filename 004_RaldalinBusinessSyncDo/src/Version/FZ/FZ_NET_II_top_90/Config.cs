
/*
 * Config for top_90, inheriting every member from the Top_83 Config unchanged.
 */
namespace Raldalin.Business.SyncDo.Version.FZ.FZ_NET_II_top_90
{
    public class Config : Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_83.Config
    {
        
    }
}
