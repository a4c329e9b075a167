// Stand-in for the maker's ryCommonDb data layer (IDbInterface, DataProvider, the providers),
// written from the project's calls. Each provider opens a real ADO.NET connection.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace ryCommonDb
{
    public interface IDbInterface
    {
        /// <summary>
        /// Opens the connection; 1 when connected.
        /// </summary>
        int ConnDb(string connStr);
        DataSet ReadData(string sql);
        DataSet ReadData(string sql, RyQuickSQL quickSQL);
        /// <summary>
        /// Rows changed; -1 on error.
        /// </summary>
        int ExecuteNonQuery(string sql, RyQuickSQL quickSQL);
        int Insert(RyQuickSQL quickSQL);
        /// <summary>
        /// Creates the table of quickSQL's fields, plus an auto-increment id, when it is missing.
        /// </summary>
        int CreateDb(RyQuickSQL quickSQL);
        string GetLastError();
        void Free();
    }

    public class DataProvider
    {
        public enum DataProviderType
        {
            SQLite = 0
        }

        public bool HaveData(DataSet ds)
        {
            return ds.HaveData();
        }
    }

    public static class DataSetExtension
    {
        public static bool HaveData(this DataSet ds)
        {
            return ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0;
        }

        public static int RowCount(this DataSet ds)
        {
            return ds.HaveData() ? ds.Tables[0].Rows.Count : 0;
        }

        public static DataRow GetRow(this DataSet ds, int index)
        {
            return ds.Tables[0].Rows[index];
        }

        /// <summary>
        /// The first cell of the first row as a number; 0 when there is none.
        /// </summary>
        public static int GetFirstRowCellValue(this DataSet ds)
        {
            return ds.HaveData() ? ryCommon.VarExtension.ToInt(ds.Tables[0].Rows[0][0]) : 0;
        }
    }

    /// <summary>
    /// What the providers share: the connection, commands with @-parameters, errors.
    /// </summary>
    public abstract class DbProviderBase : IDbInterface
    {
        protected DbConnection conn;
        private string lastError = "";

        protected abstract DbConnection CreateConnection(string connStr);
        protected abstract DbDataAdapter CreateAdapter(DbCommand cmd);
        /// <summary>
        /// A query that gives a row when the table named @name exists.
        /// </summary>
        protected abstract string TableExistsSql { get; }
        protected abstract string IdColumn { get; }
        protected abstract string ColumnType(object sample);

        public int ConnDb(string connStr)
        {
            try
            {
                Free();
                conn = CreateConnection(connStr);
                conn.Open();
                return 1;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                conn = null;
                return -1;
            }
        }

        private DbCommand Command(string sql, RyQuickSQL quickSQL)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            if (quickSQL != null)
            {
                foreach (var p in quickSQL.AllParameters())
                {
                    DbParameter par = cmd.CreateParameter();
                    par.ParameterName = "@" + p.Key;
                    par.Value = p.Value ?? DBNull.Value;
                    cmd.Parameters.Add(par);
                }
            }
            return cmd;
        }

        public DataSet ReadData(string sql)
        {
            return ReadData(sql, null);
        }

        public DataSet ReadData(string sql, RyQuickSQL quickSQL)
        {
            DataSet ds = new DataSet();
            try
            {
                using (DbCommand cmd = Command(sql, quickSQL))
                {
                    CreateAdapter(cmd).Fill(ds);
                }
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
            }
            return ds;
        }

        public int ExecuteNonQuery(string sql, RyQuickSQL quickSQL)
        {
            try
            {
                using (DbCommand cmd = Command(sql, quickSQL))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                return -1;
            }
        }

        public int Insert(RyQuickSQL quickSQL)
        {
            return ExecuteNonQuery(quickSQL.GetInsertSQL(), quickSQL);
        }

        public int CreateDb(RyQuickSQL quickSQL)
        {
            RyQuickSQL q = new RyQuickSQL(quickSQL.TableName);
            q.AddParameter("name", quickSQL.TableName);
            if (ReadData(TableExistsSql, q).HaveData()) return 0;
            string columns = string.Join(",", quickSQL.Fields.Select(f => f.Key + " " + ColumnType(f.Value)));
            return ExecuteNonQuery("create table " + quickSQL.TableName + "(" + IdColumn + (columns.Length > 0 ? "," + columns : "") + ")", null);
        }

        public string GetLastError()
        {
            return lastError;
        }

        public void Free()
        {
            conn?.Dispose();
            conn = null;
        }
    }
}
