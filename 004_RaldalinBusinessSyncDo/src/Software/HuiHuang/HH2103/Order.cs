namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2103
{
    /// <summary>
    /// Orders sync exactly as in the HuiHuang base.
    /// </summary>
    public class Order : Base.BaseOrder
    {
    }
}
