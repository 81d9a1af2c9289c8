/*
 * Config for Top_83, inheriting every member from FZ_NET_II_Top_82.Config unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_83
{
    public class Config : FZ_NET_II_Top_82.Config
    {
    }
}
