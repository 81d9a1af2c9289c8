namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_815
{
    /// <summary>
    /// 易飞_ERP
    /// V3_II 8.15
    /// </summary>
    public class Config : ERP_A8_V82.Config
    {
    }
}
