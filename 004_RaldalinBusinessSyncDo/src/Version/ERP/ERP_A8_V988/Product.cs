
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V988
{
    /// <summary>
    /// A8-V98.8 指着版本号递增
    /// </summary>
    public class Product : ERP_A8_V98.Product
    {

    }
}
