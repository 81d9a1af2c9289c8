
/*
 * Configuration for this software variant; it adds nothing and inherits every member from
 * Base.BaseConfig.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1001
{
    public class Config : Base.BaseConfig
    {

        public Config()
        {
        }
    }
}
