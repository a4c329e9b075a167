using System;
using System.IO;
using System.Linq;
using JallaNix.AI;
using RentaRel.Prams;
using ryCommonDb;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// The SQLite table sets and settings, each in a database file of a temporary folder.
    /// </summary>
    public class LocalDbTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, and the new GUID keeps tests from sharing database
        /// files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "jallanix-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Running finalizers first gives objects still holding the files a chance to let go.
            // An IOException from the delete leaves the folder behind rather than failing the
            // test.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private static string[] Columns(string conn, string table)
        {
            var db = new SQLiteDataProvider();
            Assert.Equal(1, db.ConnDb(conn));
            var ds = db.ReadData("PRAGMA table_info(" + table + ")");
            db.Free();
            return ds.Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r["name"].ToString()).ToArray();
        }

        [Fact]
        public void ObvitecSettingsAndDbVer()
        {
            string conn = dir + "\\config.dat|";
            Obvitec_Db.CreateTable(DataProvider.DataProviderType.SQLite, conn);
            Assert.Equal(new[] { "id", "Name", "Path", "RunPram", "Des", "sortindex", "editTime", "addTime" }, Columns(conn, "Runs"));
            Assert.Equal(new[] { "id", "sName", "sValue" }, Columns(conn, "Setting"));

            Assert.Equal(1, Obvitec_Db.SetSetting(conn, "theme", "dark"));
            // Setting an existing name overwrites its value and still returns 1.
            Assert.Equal(1, Obvitec_Db.SetSetting(conn, "theme", "light"));
            Assert.Equal("light", Obvitec_Db.GetSetting(conn, "theme", "none"));
            Assert.Equal("none", Obvitec_Db.GetSetting(conn, "lang", "none"));

            string old = Obvitec_Db.SQLConnStr;
            Obvitec_Db.SQLConnStr = conn;
            try
            {
                // A newly created database reports version 1. GetDbVer and SetDbVer take no
                // connection argument and use the static SQLConnStr, which is why it is swapped in
                // here and restored in finally.
                Assert.Equal(1, Obvitec_Db.GetDbVer());
                Obvitec_Db.SetDbVer(3);
                Assert.Equal(3, Obvitec_Db.GetDbVer());
            }
            finally
            {
                Obvitec_Db.SQLConnStr = old;
            }
            // Without the table nothing is written.
            Assert.Equal(-1, Obvitec_Db.SetSetting(dir + "\\empty.dat|", "theme", "dark"));
        }

        [Fact]
        public void AiDbCreatesBothTables()
        {
            // SQLite_AI_Db keeps its connection string in a static field. It is pointed into the
            // temporary folder and restored afterwards, so other tests still see the old value.
            string old = SQLite_AI_Db.SQLConnStr;
            SQLite_AI_Db.SQLConnStr = dir + "\\MyDb.dat|";
            try
            {
                SQLite_AI_Db.CreateTable();
                Assert.Equal(new[] { "id", "cid", "apptype", "name", "keywords", "sorts", "min_price", "addTime" }, Columns(SQLite_AI_Db.SQLConnStr, "artice"));
                Assert.Equal(new[] { "id", "zoneId", "name", "pathxml", "important", "sorts", "addTime" }, Columns(SQLite_AI_Db.SQLConnStr, "zone"));
            }
            finally
            {
                SQLite_AI_Db.SQLConnStr = old;
            }
        }
    }
}
