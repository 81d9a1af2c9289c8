using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1011
{
    public class Order : Base.BaseOrder
    {
        public Order()
        { 
        }
    }
}
