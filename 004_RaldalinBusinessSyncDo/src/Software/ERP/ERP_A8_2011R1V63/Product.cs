using System.Data.Common;
using Raldalin.Business.SyncDo.Enums;
using Raldalin.Business.SyncDo.Interfaces;
using Raldalin.Business.SyncDo.MemberApi;
using Raldalin.Business.SyncDo.Software.ERP.Base;
using Raldalin.Models.Model;
using Raldalin.Models.System;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011R1V63
{
    /// <summary>
    /// Overrides nothing; product handling for this ERP release runs entirely through BaseProduct,
    /// so release-specific product rules would be added here.
    /// </summary>
    public class Product : BaseProduct
    {
        public Product()
        {
        }
    }
}
