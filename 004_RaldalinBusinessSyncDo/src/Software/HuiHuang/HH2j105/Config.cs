
/*
 * Declares the HH2j105 Config, inheriting HH2j103.Config unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j105
{
    public class Config:HH2j103.Config
    {
    }
}
