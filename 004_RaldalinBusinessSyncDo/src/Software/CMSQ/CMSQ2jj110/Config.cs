
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2jj110
{
    /// <summary>
    /// 配置
    /// </summary>
    public class Config : Base.BaseConfig
    {

    }
}
