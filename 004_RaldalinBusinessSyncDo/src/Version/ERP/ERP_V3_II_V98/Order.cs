using System;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V98 
{
    /// <summary>
    /// Reuses the ERP_A8_V98 Order without changes.
    /// </summary>
    public class Order : Business.SyncDo.Version.ERP.ERP_A8_V98.Order
    {
    }
}
