namespace Raldalin.Models.Model
{
    /// <summary>
    /// 由店铺的 appkey 得出定制客户
    /// </summary>
    public static class CustomerCast
    {
        /// <summary>
        /// 这里没有定制客户名单，每个店铺都是通用(TongYong)。
        /// </summary>
        public static CustomizedEnum GetEnumByAppkey(string appkey, string appsecret)
        {
            return CustomizedEnum.TongYong;
        }
    }
}
