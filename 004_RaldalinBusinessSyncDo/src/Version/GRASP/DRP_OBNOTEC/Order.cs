namespace Raldalin.Business.SyncDo.Version.GRASP.DRP_OBNOTEC
{
    /// <summary>
    /// Orders sync exactly as in the shared base.
    /// </summary>
    public class Order : Software.BaseOrder
    {
    }
}
