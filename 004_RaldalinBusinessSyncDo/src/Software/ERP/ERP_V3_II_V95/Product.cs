
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V95
{
    /// <summary>
    /// 3.2二当家优化ERPV95商品
    /// </summary>
    public class Product : ERP_A8_V95.Product
    {
    }
}
