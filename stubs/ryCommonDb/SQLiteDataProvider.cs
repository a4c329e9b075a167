// Stand-in for the maker's ryCommonDb SQLite provider, on Mono.Data.Sqlite. A connection string is
// "file|password"; "<app>" stands for the program's folder and "<mydoc>" for the user's documents.
using System;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace ryCommonDb
{
    public class SQLiteDataProvider : DbProviderBase
    {
        protected override DbConnection CreateConnection(string connStr)
        {
            string[] parts = connStr.Split('|');
            string path = parts[0].Replace("<app>", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'))
                .Replace("<mydoc>", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments))
                .Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var builder = new SqliteConnectionStringBuilder { DataSource = path };
            if (parts.Length > 1 && parts[1].Length > 0) builder.Password = parts[1];
            return new SqliteConnection(builder.ConnectionString);
        }

        protected override DbDataAdapter CreateAdapter(DbCommand cmd)
        {
            return new SqliteDataAdapter((SqliteCommand)cmd);
        }

        protected override string TableExistsSql => "select 1 from sqlite_master where type='table' and name=@name";

        protected override string IdColumn => "id integer primary key autoincrement";

        protected override string ColumnType(object sample)
        {
            switch (sample)
            {
                case int _: case long _: case bool _: return "integer";
                case double _: case float _: case decimal _: return "real";
                case DateTime _: return "datetime";
                default: return "text";
            }
        }
    }
}
