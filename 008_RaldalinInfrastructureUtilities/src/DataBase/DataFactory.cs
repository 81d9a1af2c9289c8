using System.Configuration;
using System.Data.Common;

namespace Raldalin.Infrastructure.Utilities.DataBase
{
    /// <summary>
    /// 按 Web.config 的连接串 SyncToolDB（providerName 决定 ADO.NET 提供程序）创建数据库访问对象
    /// </summary>
    public static class DataFactory
    {
        /// <summary>
        /// 连接串名称
        /// </summary>
        private const string ConnectionName = "SyncToolDB";

        /// <summary>
        /// 创建数据库访问对象；isSQLServer2000 为 true 时分页用 TOP/NOT IN，否则用 ROW_NUMBER()
        /// </summary>
        public static IDataBase CreateDataBase(bool isSQLServer2000)
        {
            ConnectionStringSettings settings = WebConfigHelper.GetConnectionString(ConnectionName);
            if (settings == null) throw new ConfigurationErrorsException("Web.config 中没有连接串 " + ConnectionName);
            string providerName = string.IsNullOrEmpty(settings.ProviderName) ? "System.Data.SqlClient" : settings.ProviderName;
            return new AdoDataBase(DbProviderFactories.GetFactory(providerName), settings.ConnectionString, isSQLServer2000);
        }
    }
}
