/*
 * Adds nothing to BaseOrder; its constructor only runs the base constructor.
 */
namespace Raldalin.Business.SyncDo.Software.GRASP.GRASPV41
{
    public class Order : BaseOrder
    {
        public Order()
            : base()
        { 
        }
    }
}
