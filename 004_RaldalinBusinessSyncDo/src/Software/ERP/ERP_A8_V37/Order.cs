namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V37
{
    /// <summary>
    /// Overrides nothing; order handling for this release runs entirely through BaseOrder.
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
