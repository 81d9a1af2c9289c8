namespace Raldalin.Business.SyncDo.Version.HuiHuang.HH2128
{
    /// <summary>
    /// Orders sync exactly as in HH2125; HH131 builds on this class.
    /// </summary>
    public class Order : HH2125.Order
    {
    }
}
