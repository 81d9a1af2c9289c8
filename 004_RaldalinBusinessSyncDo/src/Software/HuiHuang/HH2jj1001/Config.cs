/*
 * Version-specific config class that inherits all behaviour from the shared HuiHuang base.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj1001
{
    public class Config : Raldalin.Business.SyncDo.Software.HuiHuang.Base.BaseConfig
    {
 
      
    }
}
