using System.Data;

namespace Raldalin.Infrastructure.Utilities.DataBase
{
    /// <summary>
    /// 数据库访问。AddInParam 加入的参数用于下一条执行的语句，执行后清空。
    /// 出错时写日志：ExecSQL 返回 false，查询返回 null（HasData、CheckConnection 返回 false）。
    /// </summary>
    public interface IDataBase : IQuery
    {
        /// <summary>
        /// 执行语句，失败返回 false
        /// </summary>
        bool ExecSQL(string sql);

        /// <summary>
        /// 查询，返回第一个结果集
        /// </summary>
        DataTable GetDataTable(string sql);

        /// <summary>
        /// 查询，返回全部结果集
        /// </summary>
        DataSet GetDataSet(string sql);

        /// <summary>
        /// 执行存储过程，返回第一个结果集
        /// </summary>
        DataTable GetDataTableByProc(string procName);

        /// <summary>
        /// 第一行第一列的文本，没有行或为 NULL 时为空字符串
        /// </summary>
        string GetString(string sql);

        /// <summary>
        /// 第一行第一列的整数，没有行或不是整数时为 0
        /// </summary>
        int GetInt32(string sql);

        /// <summary>
        /// 查询是否有数据行
        /// </summary>
        bool HasData(string sql);

        /// <summary>
        /// 能否连接数据库
        /// </summary>
        bool CheckConnection();

        /// <summary>
        /// 开始事务：之后的语句共用一个连接和事务，直到提交或回滚
        /// </summary>
        void BeginTransaction();

        /// <summary>
        /// 提交事务（没有事务时不做任何事）
        /// </summary>
        void CommitTransaction();

        /// <summary>
        /// 回滚事务（没有事务时不做任何事）
        /// </summary>
        void RollbackTransaction();
    }

    /// <summary>
    /// 参数和分页查询
    /// </summary>
    public interface IQuery
    {
        /// <summary>
        /// 加入参数（名称可不带 @，同名时替换），null 作为 DBNull
        /// </summary>
        void AddInParam(string name, object value);

        /// <summary>
        /// 每页行数
        /// </summary>
        int PageSize { get; set; }

        /// <summary>
        /// 执行出错时是否写日志，默认 true
        /// </summary>
        bool IsWriteLog { get; set; }

        /// <summary>
        /// 查询的列，默认 *
        /// </summary>
        string ColumnNames { get; set; }

        /// <summary>
        /// 排序，默认按主键列
        /// </summary>
        string SortColumnNames { get; set; }

        /// <summary>
        /// 查询的表（可含连接）及主键列
        /// </summary>
        void AddSelect(string tableName, string keyColumn);

        /// <summary>
        /// 加入一个 SQL 条件（AND 连接），空时忽略
        /// </summary>
        void AddFilter(string filter);

        /// <summary>
        /// 加入条件 列 = 值
        /// </summary>
        void AddWhere(string column, string value);

        /// <summary>
        /// 加入查询框的条件（默认模糊查询），值为空时忽略
        /// </summary>
        void AddWhereByTextBox(string column, string value, QueryOperator queryOperator = QueryOperator.Like);

        /// <summary>
        /// 取第 page 页（从 1 开始），并给出总行数和总页数；之后清空分页查询的设置
        /// </summary>
        DataTable GetResultToTable(int page, out int rowCount, out int pageCount);
    }
}
