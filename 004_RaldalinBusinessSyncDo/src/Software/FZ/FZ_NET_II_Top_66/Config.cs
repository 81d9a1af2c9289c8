
/*
 * Config type for this namespace, inheriting everything from Base.BaseConfig unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_66
{
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// Only the implicit base constructor call runs here.
        /// </summary>
        public Config()
        {
        }
    }
}
