
/*
 * Adds no members, so every behaviour comes unchanged from Base.BaseConfig.
 */
namespace Raldalin.Business.SyncDo.Software.QFBJ.QF_2008_V50
{
    public class Config : Base.BaseConfig
    {
    }
}
