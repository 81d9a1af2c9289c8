using System.Collections.Generic;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// 软件商品(ptype)及上传到网店的商品资料
    /// </summary>
    public class ProductInfo
    {
        /// <summary>
        /// 商品ID(ptypeid)
        /// </summary>
        public string ProductID { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string ProductNo { get; set; }
        /// <summary>
        /// 商品全名
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 商品简称
        /// </summary>
        public string ShortName { get; set; }
        /// <summary>
        /// 基本单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 辅助单位1
        /// </summary>
        public string BigUnit { get; set; }
        /// <summary>
        /// 辅助单位2
        /// </summary>
        public string BigUnit2 { get; set; }
        /// <summary>
        /// 辅助单位3
        /// </summary>
        public string BigUnit3 { get; set; }
        /// <summary>
        /// 辅助单位1换算率
        /// </summary>
        public string UnitRate { get; set; }
        /// <summary>
        /// 辅助单位2换算率
        /// </summary>
        public string UnitRate2 { get; set; }
        /// <summary>
        /// 辅助单位3换算率
        /// </summary>
        public string UnitRate3 { get; set; }
        /// <summary>
        /// 基本单位ID
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 预设售价1
        /// </summary>
        public decimal PrePrice1 { get; set; }
        /// <summary>
        /// 预设售价2
        /// </summary>
        public decimal PrePrice2 { get; set; }
        /// <summary>
        /// 预设售价3
        /// </summary>
        public decimal PrePrice3 { get; set; }
        /// <summary>
        /// 预设售价4
        /// </summary>
        public decimal PrePrice4 { get; set; }
        /// <summary>
        /// 预设售价5
        /// </summary>
        public decimal PrePrice5 { get; set; }
        /// <summary>
        /// 预设售价6
        /// </summary>
        public decimal PrePrice6 { get; set; }
        /// <summary>
        /// 预设售价7
        /// </summary>
        public decimal PrePrice7 { get; set; }
        /// <summary>
        /// 预设售价8
        /// </summary>
        public decimal PrePrice8 { get; set; }
        /// <summary>
        /// 预设售价9
        /// </summary>
        public decimal PrePrice9 { get; set; }
        /// <summary>
        /// 预设售价10
        /// </summary>
        public decimal PrePrice10 { get; set; }
        /// <summary>
        /// 市场价
        /// </summary>
        public decimal MktPrice { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public decimal MemberPrice { get; set; }
        /// <summary>
        /// 成本价
        /// </summary>
        public decimal CostPrice { get; set; }
        /// <summary>
        /// 型号
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 产地
        /// </summary>
        public string Area { get; set; }
        /// <summary>
        /// 规格(产品执行的质量标准)
        /// </summary>
        public string Standard { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }
        /// <summary>
        /// 拼音代码
        /// </summary>
        public string PYCode { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string PComment { get; set; }
        /// <summary>
        /// 生产批准文号
        /// </summary>
        public string CSPZ { get; set; }
        /// <summary>
        /// 净重
        /// </summary>
        public string Weight { get; set; }
        /// <summary>
        /// 通用名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 英文名称
        /// </summary>
        public string E_Name { get; set; }
        /// <summary>
        /// 化学名称
        /// </summary>
        public string ChymistryName { get; set; }
        /// <summary>
        /// 保质期(月)
        /// </summary>
        public string UsefulLifeMonth { get; set; }
        /// <summary>
        /// 保质期至
        /// </summary>
        public string PermitNoPeriod { get; set; }
        /// <summary>
        /// 产品批准文号
        /// </summary>
        public string PermitNo { get; set; }
        /// <summary>
        /// 注册证号
        /// </summary>
        public string UseNum { get; set; }
        /// <summary>
        /// 成分
        /// </summary>
        public string Ingredient { get; set; }
        /// <summary>
        /// 生产单位/供应商
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// 产地
        /// </summary>
        public string Place { get; set; }
        /// <summary>
        /// 提前验收单据日期
        /// </summary>
        public string batchDate { get; set; }
        /// <summary>
        /// 变动记录ID
        /// </summary>
        public string ChangeID { get; set; }
        /// <summary>
        /// 软件里的记录ID
        /// </summary>
        public string _ID { get; set; }
        /// <summary>
        /// 包装形式ID
        /// </summary>
        public int FormatID { get; set; }
        /// <summary>
        /// 颜色ID列表(逗号分隔)
        /// </summary>
        public string ColorIdList { get; set; }
        /// <summary>
        /// 尺码ID列表(逗号分隔)
        /// </summary>
        public string SizeIdList { get; set; }
        /// <summary>
        /// 颜色尺码
        /// </summary>
        public Products.ColorSize ColorSize { get; set; }
        /// <summary>
        /// 规格(EcsServices 按属性类型找它, 不可为 null)
        /// </summary>
        public List<GoodsInfo> Goods { get; set; } = new List<GoodsInfo>();
        /// <summary>
        /// 浅复制
        /// </summary>
        public ProductInfo ShallowCopy()
        {
            return (ProductInfo)this.MemberwiseClone();
        }
    }
}
