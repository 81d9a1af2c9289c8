/*
 * Product type in this ERP namespace takes all its behaviour from BaseProduct and adds only an
 * empty constructor.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011V81
{
    public class Product : SyncDo.Software.ERP.Base.BaseProduct
    {
        #region ????
        /// <summary>
        /// ??????????
        /// </summary>
        public Product()
        {
        }
        #endregion
    }
}
