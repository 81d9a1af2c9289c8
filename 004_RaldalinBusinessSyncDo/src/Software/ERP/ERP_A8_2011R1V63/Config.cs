using Raldalin.Business.SyncDo.Enums;
using Raldalin.Business.SyncDo.Interfaces;
using Raldalin.Business.SyncDo.Software.ERP.Base;
using Raldalin.Models.System;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011R1V63
{
    /// <summary>
    /// Adds no members, so configuration for this ERP release is exactly the behaviour inherited
    /// from BaseConfig.
    /// </summary>
    public class Config : BaseConfig
    {
        public Config()
        {
        }
    }
}
