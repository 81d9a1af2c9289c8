namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_81
{
    /// <summary>
    /// 易飞_ERP
    /// V3_II 8.1
    /// </summary>
    public class Config : Base.BaseConfig
    {
    }
}
