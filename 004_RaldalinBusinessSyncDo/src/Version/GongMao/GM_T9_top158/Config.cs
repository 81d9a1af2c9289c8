
/*
 * Reuses the GM_T9_Top111 Config as is; the constructor only chains to it.
 */
namespace Raldalin.Business.SyncDo.Version.GongMao.GM_T9_top158
{
    public class Config : Software.GongMao.GM_T9_Top111.Config
    {
        public Config()
            : base()
        {
        }
    }
}
