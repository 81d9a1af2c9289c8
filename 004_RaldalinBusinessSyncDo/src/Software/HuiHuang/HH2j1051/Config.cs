
/*
 * Declares the HH2j1051 Config, inheriting HH2j105.Config unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1051
{
    public class Config : Raldalin.Business.SyncDo.Software.HuiHuang.HH2j105.Config
    {
      }

}
