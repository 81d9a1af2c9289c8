/*
 * Empty Config and Product subclasses, so this ERP variant uses the shared base behaviour
 * unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V82
{
    /// <summary>
    /// 配置参数
    /// </summary>
    public class Config : Base.BaseConfig
    {
        public Config()
        { }
    }

    public class Product : Base.BaseProduct
    {
        public Product()
        { }
    }
}
