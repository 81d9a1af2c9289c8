using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj92
{
    /// <summary>
    /// Version-specific order handling; adds nothing, so every behaviour comes from BaseOrder.
    /// </summary>
    public class Order : Base.BaseOrder
    {
       
        public Order()
        { 
        }
    }
}
