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
    /// Overrides nothing; order handling for this ERP release runs entirely through BaseOrder, so
    /// any release-specific order mapping belongs here.
    /// </summary>
    public class Order : BaseOrder
    {
        public Order()
        {
        }
    }
}
