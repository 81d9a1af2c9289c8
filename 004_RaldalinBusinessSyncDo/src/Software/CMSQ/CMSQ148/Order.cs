namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ148
{
    /// <summary>
    /// Orders sync exactly as in CMSQ145.
    /// </summary>
    public class Order : CMSQ145.Order
    {
    }
}
