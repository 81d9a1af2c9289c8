namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_61
{
    /// <summary>
    /// Orders sync exactly as in the FZ base.
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
