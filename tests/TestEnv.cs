using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using JallaNix.API;
using JallaNix.SearchEngine.Types;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ryCommonDb;
using Xunit;

// Tests share static settings (Static_Config, DidAPI), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JallaNix.Tests
{
    /// <summary>
    /// Points the library's database and server hosts at this machine; the defaults are fixed
    /// 192.168.x addresses that are never contacted. Also the setup that several tests share.
    /// </summary>
    public static class TestEnv
    {
        /// <summary>
        /// The config that InitConfig keeps beside the library.
        /// </summary>
        public static readonly string ConfigCache = Path.GetDirectoryName(typeof(Static_Config).Assembly.Location) + "/dconfig.db";

        public static void Local()
        {
            Static_Config.MsSQL_Host = "127.0.0.1";
            Static_Config.MySQL_Host = "127.0.0.1";
            Static_Config.Server_Host = "127.0.0.1";
        }

        /// <summary>
        /// Runs sql with @p0, @p1, ... on the library's own connection string (named), for setup and checks.
        /// </summary>
        public static DataSet Sql(string con, string sql, params object[] args)
        {
            var cs = (string)typeof(Static_Config).GetProperty(con, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            IDbInterface db = new MySqlDataProvider();
            Assert.Equal(1, db.ConnDb(cs));
            var q = new RyQuickSQL("");
            for (int i = 0; i < args.Length; i++) q.AddParameter("p" + i, args[i]);
            var ds = db.ReadData(sql, q);
            Assert.Equal("", db.GetLastError());
            db.Free();
            return ds;
        }

        /// <summary>
        /// Keeps Static_Config's server sites for a config test and starts it without a kept config;
        /// disposing puts the sites back, points the hosts here again and deletes the kept config.
        /// </summary>
        public static IDisposable KeepConfig()
        {
            string[] sites = { Static_Config.WebServerSite, Static_Config.AutoTaskWebServerSite, Static_Config.WinServerSite };
            File.Delete(ConfigCache);
            return new Undo(() =>
            {
                Static_Config.WebServerSite = sites[0];
                Static_Config.AutoTaskWebServerSite = sites[1];
                Static_Config.WinServerSite = sites[2];
                Local();
                File.Delete(ConfigCache);
            });
        }

        /// <summary>
        /// Registers a new empty folder as the process software's, as DllInitialization registers a
        /// program: its path under the "process" key, with '\' separators. Disposing removes both.
        /// </summary>
        public static IDisposable ProcessFolder(out string dir)
        {
            const string key = @"SOFTWARE\ZALDATIX\ProcessPlugin\process";
            string folder = dir = Path.Combine(Path.GetTempPath(), "process-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            using (var k = hkcu.CreateSubKey(key))
            {
                k.SetValue("path", (folder + "/ryProcessManager.exe").Replace("/", "\\"));
            }
            return new Undo(() =>
            {
                using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    hkcu.DeleteSubKeyTree(key, false);
                }
                Directory.Delete(folder, true);
            });
        }

        private sealed class Undo : IDisposable
        {
            private readonly Action undo;

            public Undo(Action undo)
            {
                this.undo = undo;
            }

            public void Dispose()
            {
                undo();
            }
        }
    }

    /// <summary>
    /// The tests of HtRes: the site most records are on, one HtRes, hosts pointed here, and the
    /// score names and entries of a CheckResult.
    /// </summary>
    public abstract class HtResTestBase
    {
        protected const DidAPI.DidEnum G87 = DidAPI.DidEnum.g87G;
        protected static readonly HtRes ht = new HtRes();

        protected HtResTestBase()
        {
            TestEnv.Local();
        }

        protected static string[] Names(CheckResult r) => r.ScoreList.Select(s => s.ScoreName).ToArray();

        /// <summary>
        /// The entries ("datas") of the score named name.
        /// </summary>
        protected static JToken[] Datas(CheckResult r, string name) => JObject.Parse(r.ScoreList.Single(s => s.ScoreName == name).ScoreJson)["datas"].ToArray();
    }
}
