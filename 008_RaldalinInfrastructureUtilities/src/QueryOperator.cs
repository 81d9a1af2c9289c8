namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// 分页查询条件（IDataBase.AddWhereByTextBox）的比较方式
    /// </summary>
    public enum QueryOperator
    {
        /// <summary>
        /// 等于
        /// </summary>
        Equal,
        /// <summary>
        /// 包含：LIKE '%值%'
        /// </summary>
        Like,
        /// <summary>
        /// 包含：LIKE '%值%'
        /// </summary>
        Contains,
        /// <summary>
        /// 包含：LIKE '%值%'（同 Like）
        /// </summary>
        LIKE,
        /// <summary>
        /// 包含：LIKE '%值%'（同 Contains）
        /// </summary>
        Contain,
        /// <summary>
        /// 包含：LIKE '%值%'（同 Contains）
        /// </summary>
        Included,
        /// <summary>
        /// 以值开头：LIKE '值%'
        /// </summary>
        LikeRight,
        /// <summary>
        /// 两边通配：LIKE '%值%'
        /// </summary>
        LikeAll,
        /// <summary>
        /// 包含：LIKE '%值%'（同 Like）
        /// </summary>
        Addition,
        /// <summary>
        /// 模糊：LIKE '%值%'（同 Like）
        /// </summary>
        Fuzzy,
        /// <summary>
        /// 在逗号分隔的值之中：IN (...)
        /// </summary>
        In
    }
}
