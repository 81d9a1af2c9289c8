namespace Raldalin.Models.Model
{
    /// <summary>
    /// 授权服务器 CheckAppkey 的回复
    /// </summary>
    public class BaseApiKeyInfo
    {
        /// <summary>
        /// success 为通过
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// 店铺类型
        /// </summary>
        public string shoptype { get; set; }
        /// <summary>
        /// 店铺名称
        /// </summary>
        public string shopname { get; set; }
        /// <summary>
        /// 店铺网址
        /// </summary>
        public string shopurl { get; set; }
    }
}
