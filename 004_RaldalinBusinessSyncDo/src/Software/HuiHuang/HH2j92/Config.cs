
/*
 * Declares the HH2j92 Config, inheriting Base.BaseConfig without adding members.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j92
{
    public class Config:Base.BaseConfig
    {
       
    }
}
