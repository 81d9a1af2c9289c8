
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V96
{
    /// <summary>
    /// 商品,继承了从ERPA8系统的商品同步
    /// 商品资料同步方法最好都写到这里
    /// A8使用预设价V95版本同步，即：使用3.2同步客户信息
    /// </summary>
    public class Product : ERP_A8_V96.Product
    {
    }
}
