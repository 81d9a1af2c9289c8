using System;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;


namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V991
{
    /// <summary>
    /// Order handling is identical to ERP_A8_V988.
    /// </summary>
    public class Order : ERP_A8_V988.Order
    {
    }
}
