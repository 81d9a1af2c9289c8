namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011V81
{
    /// <summary>
    /// ?????§Ö??????
    /// </summary>
    public class Order : ERP_A8_V82.Order
    {
        #region ????
        /// <summary>
        /// ??????????
        /// </summary>
        public Order() { }
        #endregion

    }
}
