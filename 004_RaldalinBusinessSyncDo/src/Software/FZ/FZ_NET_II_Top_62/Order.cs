namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_62
{
    /// <summary>
    /// Orders sync exactly as in the FZ base.
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
