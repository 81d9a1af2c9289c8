
/*
 * Reuses the V823 scope queries unchanged by inheriting their configuration.
 */
namespace Raldalin.Business.SyncDo.Version.QF.QF_II_top_V825
{
    public class Config : QF_II_top_V823.Config
    {
    }
}
