namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_81
{
    /// <summary>
    /// 把ERP中的数据同步到存储库
    /// </summary>
    public class Product : Base.BaseProduct
    {
    }
}
