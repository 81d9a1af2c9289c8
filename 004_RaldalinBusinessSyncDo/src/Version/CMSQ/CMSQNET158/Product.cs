using System;
using Raldalin.Business.SyncDo.Software.CMSQ.Base;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Version.CMSQ.CMSQNET158
{
    /// <summary>
    /// Uses the CMSQNET148 Product, so stock counts come from GoodsStocks.
    /// </summary>
    public class Product : Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET148.Product
    {
    }
}
