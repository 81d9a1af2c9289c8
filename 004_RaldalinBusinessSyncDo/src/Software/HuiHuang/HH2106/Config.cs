
/*
 * Declares the HH2106 Config, inheriting HH2j1051.Config unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2106
{
    public class Config : Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1051.Config
    {
      }

}
