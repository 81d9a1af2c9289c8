namespace Raldalin.Business.SyncDo.Version.HuiHuang.HH2125
{
    /// <summary>
    /// Orders sync exactly as in HH2111.
    /// </summary>
    public class Order : HH2111.Order
    {
    }
}
