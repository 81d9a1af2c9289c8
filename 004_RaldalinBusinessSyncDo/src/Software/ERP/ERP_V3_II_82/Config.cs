
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_82
{
    /// <summary>
    /// 易飞_ERP
    /// V3_II 8.2
    /// </summary>
    public class Config : Base.BaseConfig
    {
    }
}
