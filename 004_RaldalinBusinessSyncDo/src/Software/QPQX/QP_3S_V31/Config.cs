
namespace Raldalin.Business.SyncDo.Software.QPQX.QP_3S_V31
{
    /// <summary>
    /// 软件同步具体实现类
    /// </summary>
    public class Config : Base.BaseConfig
    {
    }
}
