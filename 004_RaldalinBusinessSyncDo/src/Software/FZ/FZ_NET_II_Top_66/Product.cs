namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_66
{
    /// <summary>
    /// Products sync exactly as in the FZ base.
    /// </summary>
    public class Product : Base.BaseProduct
    {
    }
}
