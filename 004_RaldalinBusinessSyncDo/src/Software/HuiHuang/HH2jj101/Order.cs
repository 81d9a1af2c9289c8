/*
 * Version-specific order class that inherits all behaviour from the shared HuiHuang base.
 */
#region


#endregion

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj101
{
    public class Order : Raldalin.Business.SyncDo.Software.HuiHuang.Base.BaseOrder
    {
     
    }
}
