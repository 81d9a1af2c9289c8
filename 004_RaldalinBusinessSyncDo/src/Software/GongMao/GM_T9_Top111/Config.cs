
/*
 * Adds no members to BaseConfig, so its behavior matches the GM_T8_Top111 Config.
 */
namespace Raldalin.Business.SyncDo.Software.GongMao.GM_T9_Top111
{
    public class Config : Software.GongMao.Base.BaseConfig
    {
        public Config()
            : base()
        {
        }
    }
}
