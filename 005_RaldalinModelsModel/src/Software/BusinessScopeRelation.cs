namespace Raldalin.Models.Model.Software
{
    /// <summary>
    /// 客户、商品或职员与经营范围的对应
    /// </summary>
    public class BusinessScopeRelation
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int Rec { get; set; }
        /// <summary>
        /// 客户、商品或职员ID
        /// </summary>
        public string TypeID { get; set; }
        /// <summary>
        /// 经营范围ID
        /// </summary>
        public int PtypeClassID { get; set; }
        /// <summary>
        /// 变动类型(3为删除)
        /// </summary>
        public int Record { get; set; }
    }
}
