namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2jj110
{
    /// <summary>
    /// Orders sync exactly as in the shared base, like CMSQ2jj98.
    /// </summary>
    public class Order : Software.BaseOrder
    {
    }
}
