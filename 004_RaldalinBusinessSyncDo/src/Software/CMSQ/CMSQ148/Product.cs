namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ148
{
    /// <summary>
    /// Products sync exactly as in CMSQ145.
    /// </summary>
    public class Product : CMSQ145.Product
    {
    }
}
