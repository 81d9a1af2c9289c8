namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_Top_52
{
    /// <summary>
    /// Orders sync exactly as in the FZ base.
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
