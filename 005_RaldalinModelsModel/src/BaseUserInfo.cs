namespace Raldalin.Models.Model
{
    /// <summary>
    /// 授权服务器 UserLogin 的回复
    /// </summary>
    public class BaseUserInfo
    {
        /// <summary>
        /// success 为登录成功
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// 失败原因
        /// </summary>
        public string msg { get; set; }
    }
}
