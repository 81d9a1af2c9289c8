
/*
 * Inherits every behavior of BaseConfig unchanged; the constructor only calls the base
 * constructor.
 */
namespace Raldalin.Business.SyncDo.Software.GongMao.GM_T8_Top111
{
    public class Config : Software.GongMao.Base.BaseConfig
    {
        public Config()
            : base()
        {
        }
    }
}
