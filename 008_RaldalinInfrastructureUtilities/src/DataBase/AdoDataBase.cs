/*
 * Runs SQL through an ADO.NET provider factory, opening a connection per call unless a transaction
 * is active, in which case every call shares the transaction's connection. Parameters added with
 * AddInParam accumulate on the instance and are consumed and cleared by the next executed
 * statement, so they belong to whichever call runs next. Every statement goes through Execute,
 * which logs failures and returns a per-method failure value instead of throwing. The paging
 * members collect a table, key, filters and filter parameters; GetResultToTable builds a count
 * query and a page query from them and then resets that state. Instances hold this mutable state
 * without locking.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Raldalin.Infrastructure.Utilities.DataBase
{
    /// <summary>
    /// IDataBase 的 ADO.NET 实现（DbConnection/DbCommand，提供程序由 DataFactory 给出）
    /// </summary>
    internal class AdoDataBase : IDataBase
    {
        /// <summary>
        /// Alias of the ROW_NUMBER() column in the paging query; it is removed from the returned
        /// table.
        /// </summary>
        private const string RowNumberColumn = "RowNumber_";
        private readonly DbProviderFactory factory;
        private readonly string connectionString;
        private readonly bool isSQLServer2000;
        /// <summary>
        /// Pending parameters for the next statement; Execute clears them unless told to keep them.
        /// </summary>
        private readonly List<DbParameter> parameters = new List<DbParameter>();
        /// <summary>
        /// Set only between BeginTransaction and Commit or Rollback; while set, Execute uses this
        /// connection instead of opening one.
        /// </summary>
        private DbConnection tranConnection;
        private DbTransaction transaction;
        /// <summary>
        /// Paging state from AddSelect, AddFilter and the AddWhere methods, consumed and reset by
        /// GetResultToTable.
        /// </summary>
        private string tableName;
        private string keyColumn;
        private readonly List<string> filters = new List<string>();
        private readonly List<DbParameter> filterParameters = new List<DbParameter>();

        public AdoDataBase(DbProviderFactory factory, string connectionString, bool isSQLServer2000)
        {
            this.factory = factory;
            this.connectionString = connectionString;
            this.isSQLServer2000 = isSQLServer2000;
            // Defaults: 20 rows per page and error logging on.
            PageSize = 20;
            IsWriteLog = true;
        }

        public int PageSize { get; set; }
        public bool IsWriteLog { get; set; }
        public string ColumnNames { get; set; }
        public string SortColumnNames { get; set; }

        private DbParameter CreateParameter(string name, object value)
        {
            DbParameter p = factory.CreateParameter();
            // Names get an @ prefix when missing, so "Id" and "@Id" name the same parameter; null
            // is stored as DBNull so it is sent as SQL NULL.
            p.ParameterName = name.StartsWith("@") ? name : "@" + name;
            p.Value = value ?? DBNull.Value;
            return p;
        }

        public void AddInParam(string name, object value)
        {
            DbParameter p = CreateParameter(name, value);
            // Removes an earlier parameter with the same name, compared case-insensitively, so the
            // last value wins.
            parameters.RemoveAll(x => string.Equals(x.ParameterName, p.ParameterName, StringComparison.OrdinalIgnoreCase));
            parameters.Add(p);
        }

        private DbConnection OpenConnection()
        {
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 执行一条语句：有事务时用事务的连接，否则临时打开连接；参数用后清空（keepParameters 时保留）
        /// </summary>
        private T Execute<T>(string sql, CommandType type, Func<DbCommand, T> action, T failed, bool keepParameters = false)
        {
            DbConnection conn = null;
            try
            {
                // Inside a transaction the shared connection is reused; otherwise a new one is
                // opened here and closed in the finally block.
                conn = tranConnection ?? OpenConnection();
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.CommandType = type;
                    // Null outside a transaction; inside one, SqlClient refuses commands on that
                    // connection that do not carry it.
                    cmd.Transaction = transaction;
                    cmd.Parameters.AddRange(parameters.ToArray());
                    try
                    {
                        return action(cmd);
                    }
                    finally
                    {
                        // Detaching the parameter objects lets them be added to another command:
                        // the paging count query keeps them for the page query, and a SqlClient
                        // parameter can belong to only one collection at a time.
                        cmd.Parameters.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a failed open, is logged and turned into the caller's
                // failure value; an active transaction stays open, and rolling it back is left to
                // the caller.
                WriteError(sql, ex);
                return failed;
            }
            finally
            {
                // Runs after the catch, so WriteError still sees the parameters.
                if (!keepParameters) parameters.Clear();
                // Closes only a connection this call opened, never the transaction's.
                if (conn != null && conn != tranConnection) conn.Dispose();
            }
        }

        private void WriteError(string sql, Exception ex)
        {
            // With IsWriteLog false, failures leave no trace beyond the returned failure values.
            if (!IsWriteLog) return;
            ILog log = LogHelper.GetLogger();
            log.Caption = "执行 SQL 出错：" + ex.Message;
            log.Content.AppendNewLine(sql);
            foreach (DbParameter p in parameters)
            {
                log.Content.AppendNewLine(p.ParameterName + " = " + p.Value);
            }
            log.Content.AppendNewLine(ex.ToString());
            log.WriteLog(LogType.DB);
        }

        /// <summary>
        /// 读出全部结果集；重名列加序号，无名列为 Column1、Column2…
        /// </summary>
        private static List<DataTable> ReadTables(DbCommand cmd)
        {
            List<DataTable> tables = new List<DataTable>();
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                do
                {
                    // A result set with no columns, as from an UPDATE in a batch, is skipped:
                    // continue jumps to NextResult in the loop condition.
                    if (reader.FieldCount == 0) continue;
                    DataTable table = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        if (string.IsNullOrEmpty(name)) name = "Column";
                        string unique = name;
                        // Example: columns Id, Id, unnamed, unnamed become Id, Id1, Column1,
                        // Column2; a lone column really named Column also becomes Column1.
                        for (int n = 1; table.Columns.Contains(unique) || unique == "Column"; n++) unique = name + n;
                        // When the provider reports no field type, object is used.
                        table.Columns.Add(unique, reader.GetFieldType(i) ?? typeof(object));
                    }
                    object[] values = new object[reader.FieldCount];
                    // BeginLoadData suspends constraint checks and events while rows load;
                    // LoadDataRow with true marks each row unchanged.
                    table.BeginLoadData();
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        table.LoadDataRow(values, true);
                    }
                    table.EndLoadData();
                    tables.Add(table);
                } while (reader.NextResult());
            }
            return tables;
        }

        public bool ExecSQL(string sql)
        {
            // The affected-row count is discarded; true only means no exception was thrown.
            return Execute(sql, CommandType.Text, cmd => { cmd.ExecuteNonQuery(); return true; }, false);
        }

        public DataTable GetDataTable(string sql)
        {
            return Execute(sql, CommandType.Text, cmd => FirstTable(ReadTables(cmd)), null);
        }

        public DataSet GetDataSet(string sql)
        {
            return Execute(sql, CommandType.Text, cmd =>
            {
                DataSet ds = new DataSet();
                foreach (DataTable table in ReadTables(cmd)) ds.Tables.Add(table);
                return ds;
            }, null);
        }

        public DataTable GetDataTableByProc(string procName)
        {
            return Execute(procName, CommandType.StoredProcedure, cmd => FirstTable(ReadTables(cmd)), null);
        }

        private static DataTable FirstTable(List<DataTable> tables)
        {
            return tables.Count > 0 ? tables[0] : new DataTable();
        }

        public string GetString(string sql)
        {
            return Execute(sql, CommandType.Text, cmd =>
            {
                object value = cmd.ExecuteScalar();
                // No rows and SQL NULL both give an empty string; a failure gives null.
                return value == null || value is DBNull ? string.Empty : value.ToString();
            }, null);
        }

        public int GetInt32(string sql)
        {
            // ToInt32 maps null and empty text to 0, so a failure, no rows and NULL all look like
            // a real 0.
            return ConvertHelper.ToInt32(GetString(sql));
        }

        public bool HasData(string sql)
        {
            return Execute(sql, CommandType.Text, cmd =>
            {
                // True when the first result set has at least one row.
                using (DbDataReader reader = cmd.ExecuteReader()) return reader.Read();
            }, false);
        }

        public bool CheckConnection()
        {
            try
            {
                // Opens and immediately disposes a connection; pending parameters are left
                // untouched.
                using (OpenConnection()) return true;
            }
            catch (Exception ex)
            {
                WriteError("(打开连接)", ex);
                return false;
            }
        }

        public void BeginTransaction()
        {
            // A second call while a transaction is open is ignored, so calls do not nest: the
            // first Commit or Rollback ends the whole transaction.
            if (transaction != null) return;
            tranConnection = OpenConnection();
            transaction = tranConnection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (transaction == null) return;
            try
            {
                transaction.Commit();
            }
            finally
            {
                // EndTransaction runs even when Commit throws, and that exception still reaches
                // the caller, unlike statement errors.
                EndTransaction();
            }
        }

        public void RollbackTransaction()
        {
            if (transaction == null) return;
            try
            {
                transaction.Rollback();
            }
            catch (Exception ex)
            {
                // Rollback errors are logged, not thrown.
                WriteError("ROLLBACK", ex);
            }
            finally
            {
                EndTransaction();
            }
        }

        private void EndTransaction()
        {
            transaction.Dispose();
            tranConnection.Dispose();
            // Clearing the fields sends later statements back to per-call connections.
            transaction = null;
            tranConnection = null;
        }

        #region 分页查询
        public void AddSelect(string tableName, string keyColumn)
        {
            this.tableName = tableName;
            this.keyColumn = keyColumn;
        }

        public void AddFilter(string filter)
        {
            // Parentheses keep an OR inside one filter from mixing with the AND that joins
            // filters: "a=1 OR b=2" becomes "(a=1 OR b=2)".
            if (!string.IsNullOrWhiteSpace(filter)) filters.Add("(" + filter + ")");
        }

        public void AddWhere(string column, string value)
        {
            // The value goes in as a parameter, while the column text is inserted into the SQL as
            // given.
            filters.Add(column + " = " + AddFilterParameter(value));
        }

        public void AddWhereByTextBox(string column, string value, QueryOperator queryOperator = QueryOperator.Like)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            value = value.Trim();
            switch (queryOperator)
            {
                case QueryOperator.Equal:
                    filters.Add(column + " = " + AddFilterParameter(value));
                    break;
                case QueryOperator.In:
                    // Example with no earlier filter parameters: "A, B" adds column IN
                    // (@PageWhere0,@PageWhere1), one parameter per trimmed comma-separated part.
                    filters.Add(column + " IN (" + string.Join(",", value.Split(',').Select(v => AddFilterParameter(v.Trim()))) + ")");
                    break;
                case QueryOperator.LikeRight:
                    // LikeRight matches values starting with the text; the default case, which
                    // covers Like, matches it anywhere.
                    filters.Add(column + " LIKE " + AddFilterParameter(value + "%"));
                    break;
                default:
                    filters.Add(column + " LIKE " + AddFilterParameter("%" + value + "%"));
                    break;
            }
        }

        private string AddFilterParameter(object value)
        {
            // Numbering by the list's count gives each filter value a distinct name within one
            // query.
            DbParameter p = CreateParameter("@PageWhere" + filterParameters.Count, value);
            filterParameters.Add(p);
            return p.ParameterName;
        }

        public DataTable GetResultToTable(int page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            // A PageSize of 0 or less falls back to 20, and pages below 1 become page 1; page 3 at
            // 20 per page skips 40 rows.
            int size = PageSize > 0 ? PageSize : 20;
            if (page < 1) page = 1;
            int skip = (page - 1) * size;
            string where = filters.Count == 0 ? "" : " WHERE " + string.Join(" AND ", filters);
            string columns = string.IsNullOrWhiteSpace(ColumnNames) ? "*" : ColumnNames;
            string order = string.IsNullOrWhiteSpace(SortColumnNames) ? keyColumn : SortColumnNames;
            StringBuilder sql = new StringBuilder();
            if (isSQLServer2000)
            {
                // SQL Server 2000 lacks ROW_NUMBER, so earlier rows are excluded by key. For page
                // 3, size 20, key Id and no filters this gives SELECT TOP 20 * FROM t WHERE Id NOT
                // IN (SELECT TOP 40 Id FROM t ORDER BY Id) ORDER BY Id; any filter is repeated in
                // the subquery with the same parameter names.
                sql.AppendFormat("SELECT TOP {0} {1} FROM {2}{3}", size, columns, tableName, where);
                if (skip > 0)
                {
                    // Chooses WHERE or AND depending on whether the filters already produced a
                    // WHERE clause.
                    sql.AppendFormat("{0} {1} NOT IN (SELECT TOP {2} {1} FROM {3}{4} ORDER BY {5})",
                        where.Length == 0 ? " WHERE" : " AND", keyColumn, skip, tableName, where, order);
                }
                sql.AppendFormat(" ORDER BY {0}", order);
            }
            else
            {
                // Numbers rows in sort order and keeps the window skip+1 to skip+size, for example
                // rows 41 to 60 for page 3 at 20 per page.
                sql.AppendFormat("SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY {0}) AS {1}, {2} FROM {3}{4}) T WHERE {1} BETWEEN {5} AND {6} ORDER BY {1}",
                    order, RowNumberColumn, columns, tableName, where, skip + 1, skip + size);
            }
            // Filter parameters join any AddInParam parameters, so both the count query and the
            // page query bind them.
            parameters.AddRange(filterParameters);
            try
            {
                // keepParameters leaves the parameters for the page query; -1 marks failure, so it
                // differs from an empty result's 0.
                int count = Execute("SELECT COUNT(1) FROM " + tableName + where, CommandType.Text, cmd => Convert.ToInt32(cmd.ExecuteScalar()), -1, true);
                if (count < 0)
                {
                    // The kept parameters are cleared here, because the page query that would
                    // clear them does not run.
                    parameters.Clear();
                    return null;
                }
                // A failed page query returns null, while rowCount and pageCount still receive the
                // count.
                DataTable table = Execute(sql.ToString(), CommandType.Text, cmd => FirstTable(ReadTables(cmd)), null);
                if (table != null && table.Columns.Contains(RowNumberColumn)) table.Columns.Remove(RowNumberColumn);
                rowCount = count;
                // Rounds up: 45 rows at 20 per page gives (45+19)/20 = 3 pages; 0 rows gives 0.
                pageCount = (count + size - 1) / size;
                return table;
            }
            finally
            {
                // Every outcome resets the paging setup, including ColumnNames and
                // SortColumnNames, so each query must call AddSelect and add its filters again;
                // PageSize and IsWriteLog persist.
                tableName = null;
                keyColumn = null;
                ColumnNames = null;
                SortColumnNames = null;
                filters.Clear();
                filterParameters.Clear();
            }
        }
        #endregion
    }
}
