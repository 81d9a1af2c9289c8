using System.Collections.Generic;

namespace Raldalin.Models.Model.Products
{
    /// <summary>
    /// 商品的颜色和尺码
    /// </summary>
    public class ColorSize
    {
        /// <summary>
        /// 颜色
        /// </summary>
        public List<Color> Colors { get; set; } = new List<Color>();
        /// <summary>
        /// 尺码
        /// </summary>
        public List<Size> Sizes { get; set; } = new List<Size>();
    }
}
