
/*
 * Configuration for this ERP version, adding no members beyond what Base.BaseConfig supplies.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011V81
{
    /// <summary>
    /// 用于对ERP的特殊处理
    /// </summary>
    public class Config : Base.BaseConfig
    {
        public Config()
            : base()
        {
        }
    }
}
