namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_81
{
    /// <summary>
    /// Orders sync exactly as in the FZ base; FZ_NET_II_Top_82 builds on this class.
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
