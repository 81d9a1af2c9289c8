using Raldalin.Business.SyncDo.Software.FZ.Base;
using System.IO.Ports;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_66
{
    /// <summary>
    /// Configuration descriptor for this analyzer model; everything is inherited from BaseConfig.
    /// </summary>
    public class Config : BaseConfig
    {
        public Config()
        {
        }
    }
}
