/*
 * Adds no members, so every behaviour comes unchanged from QF_II_top_V711.Config.
 */
namespace Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V741
{
    public class Config : QF_II_top_V711.Config
    {
    }
}
