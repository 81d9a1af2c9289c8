
/*
 * Reuses the V825 configuration unchanged, including the V823 scope queries.
 */
namespace Raldalin.Business.SyncDo.Version.QF.QF_III_top_V93
{
    public class Config:QF_II_top_V825.Config
    {
    }
}
