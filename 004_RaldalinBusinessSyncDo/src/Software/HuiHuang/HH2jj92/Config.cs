
/*
 * Configuration for this variant; it adds nothing and inherits every member from Base.BaseConfig.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj92
{
    public class Config : Base.BaseConfig
    {
       
        public Config()
        { 
        }
    }
}
