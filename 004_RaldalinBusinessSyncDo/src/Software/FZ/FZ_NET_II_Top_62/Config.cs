
/*
 * Configuration type that adds nothing to the inherited base configuration.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_62 {
    public class Config : Base.BaseConfig {
    }
}
