/*
 * Declares the HH2111 Config, Order and Product types as empty subclasses of their HH2106
 * counterparts, so each keeps its base behaviour unchanged.
 */
namespace Raldalin.Business.SyncDo.Version.HuiHuang.HH2111
{
    public class Config:Raldalin.Business.SyncDo.Software.HuiHuang.HH2106.Config
    {
        public Config()
        {
        }
    }
    public class Order:Raldalin.Business.SyncDo.Software.HuiHuang.HH2106.Order
    {
        public Order()
        {
        }
    }
    public class Product : Raldalin.Business.SyncDo.Software.HuiHuang.HH2106.Product
    {
        public Product()
        {
        }
    }
}
