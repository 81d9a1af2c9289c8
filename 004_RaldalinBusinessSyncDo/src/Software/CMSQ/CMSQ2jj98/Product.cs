using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using System.Data.SqlClient;
using System.Data.OleDb;
using Raldalin.Business.SyncDo.Software.CMSQ.Base;
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2jj98
{
    /// <summary>
    /// Uses the base product handling as it stands.
    /// </summary>
    public class Product : BaseProduct
    {
    }
}
