namespace Raldalin.Models.Model.Software
{
    /// <summary>
    /// 会员积分
    /// </summary>
    public class IntegralModel
    {
    }
}
