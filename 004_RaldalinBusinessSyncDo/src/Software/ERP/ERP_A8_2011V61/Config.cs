
/*
 * Derives Config from Base.BaseConfig with no added members; the empty constructor only runs the
 * base parameterless constructor.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011V61
{
    public class Config : Base.BaseConfig
    {
        public Config()
        {
        }
    }
}
