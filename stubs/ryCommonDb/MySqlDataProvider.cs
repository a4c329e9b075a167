// Stand-in for the maker's ryCommonDb MySQL provider, on MySqlConnector.
using System;
using System.Data.Common;
using MySqlConnector;

namespace ryCommonDb
{
    public class MySqlDataProvider : DbProviderBase
    {
        protected override DbConnection CreateConnection(string connStr)
        {
            return new MySqlConnection(connStr);
        }

        protected override DbDataAdapter CreateAdapter(DbCommand cmd)
        {
            return new MySqlDataAdapter((MySqlCommand)cmd);
        }

        protected override string TableExistsSql => "select 1 from information_schema.tables where table_schema=database() and table_name=@name";

        protected override string IdColumn => "id int auto_increment primary key";

        protected override string ColumnType(object sample)
        {
            switch (sample)
            {
                case int _: case bool _: return "int";
                case long _: return "bigint";
                case double _: case float _: return "double";
                case decimal _: return "decimal(18,4)";
                case DateTime _: return "datetime";
                default: return "text";
            }
        }
    }

    /// <summary>
    /// Stand-in for the maker's SQL Server provider: SQL Server cannot be had here, so it keeps the
    /// SQL-Server-style connection string (Data Source, Initial Catalog, User ID) and reaches the
    /// MariaDB server, which MySqlConnector reads those keys for.
    /// </summary>
    public class SqlDataProvider : MySqlDataProvider
    {
    }
}
