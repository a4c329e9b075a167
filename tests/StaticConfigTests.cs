using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JallaNix.API;
using Newtonsoft.Json.Linq;
using ryCommon;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// The config file: SaveConfig's file read back by InitConfig, and the data block it chooses.
    /// InitConfig reads a local file only by a drive path ("C:\..."), which this system has none of,
    /// and fetches anything else over HTTP; so the tests serve their files from 127.0.0.1, as the
    /// config server serves dconfig.txt.
    /// </summary>
    public class StaticConfigTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> files = new Dictionary<string, string>();
        private readonly string site;
        private readonly IDisposable config = TestEnv.KeepConfig();

        public StaticConfigTests()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            site = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            listener.Prefixes.Add(site);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.GetContext();
                        if (files.TryGetValue(c.Request.Url.AbsolutePath, out string text))
                        {
                            byte[] b = Encoding.UTF8.GetBytes(text);
                            c.Response.OutputStream.Write(b, 0, b.Length);
                        }
                        else c.Response.StatusCode = 404;
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
            config.Dispose();
        }

        private string Serve(string name, string text)
        {
            files["/" + name] = text;
            return site + name;
        }

        private static string Encode(JObject config)
        {
            return "#D001#" + rySafe.AES.Encode("#001#" + config.ToString(), "YOUR_CONFIG_KEY") + "#DD00#";
        }

        private static JObject Hosts(string name)
        {
            return new JObject { { "mssql_host", name + "-ms" }, { "mysql_host", name + "-my" }, { "server_host", name + "-srv" }, { "WinServerSite", "http://" + name + ".example" } };
        }

        [Fact]
        public void SavedConfigLoadsBack()
        {
            Static_Config.SaveConfig();
            string saved = System.Windows.Forms.Application.StartupPath + "\\dconfig.db";
            string text = File.ReadAllText(saved);
            File.Delete(saved);
            Static_Config.InitConfig(Serve("OnlineUpgrade/dconfig.txt", text));
            Assert.Equal(new[] { "192.168.1.188", "192.168.1.198", "192.168.1.188" }, new[] { Static_Config.MsSQL_Host, Static_Config.MySQL_Host, Static_Config.Server_Host });
            Assert.Equal("http://config.example:9081", Static_Config.WebServerSite);
            Assert.Equal("http://config.example:9081", Static_Config.AutoTaskWebServerSite);
            Assert.Equal("http://config.example:2881", Static_Config.WinServerSite);
            // A config fetched over the network is kept beside the library.
            Assert.Equal(text, File.ReadAllText(TestEnv.ConfigCache));
        }

        [Fact]
        public void TimeWindowsChooseTheDataBlock()
        {
            long now = DateTime.Now.ToInt64();
            void Load(string data1Time, string data2Time)
            {
                var config = new JObject { { "data", Hosts("data") }, { "data1", Hosts("data1") }, { "data2", Hosts("data2") }, { "data1_time", data1Time }, { "data2_time", data2Time } };
                Static_Config.InitConfig(Serve("c.txt", Encode(config)));
            }
            Load((now - 100) + "-" + (now + 100), (now - 100) + "-" + (now + 100));
            Assert.Equal("data1-ms", Static_Config.MsSQL_Host);
            // The start of a window is inside it, the end is not.
            Load((now - 100) + "-" + now, now + "-" + (now + 100));
            Assert.Equal("data2-ms", Static_Config.MsSQL_Host);
            Load((now + 50) + "-" + (now + 100), "abc-def");
            Assert.Equal(new[] { "data-ms", "data-my", "data-srv" }, new[] { Static_Config.MsSQL_Host, Static_Config.MySQL_Host, Static_Config.Server_Host });
            Assert.Equal("http://data.example", Static_Config.WinServerSite);
            // A key missing from the chosen block goes back to the built-in value.
            Assert.Equal("http://config.example:8081", Static_Config.WebServerSite);
        }

        [Fact]
        public void SourcesWithoutAValidConfigAreSkipped()
        {
            TestEnv.Local();
            string web = Static_Config.WebServerSite;
            string plain = Serve("plain.txt", "{\"data\":{\"mssql_host\":\"plain\"}}");
            Static_Config.InitConfig(plain);
            Assert.Equal("127.0.0.1", Static_Config.MsSQL_Host);
            Assert.Equal(web, Static_Config.WebServerSite);
            Assert.False(File.Exists(TestEnv.ConfigCache));

            // Sources are tried in turn: a missing file, one not made with "#001#", then a valid
            // one that has text before its marker.
            string unsigned = Serve("unsigned.txt", "#D001#" + rySafe.AES.Encode(new JObject { { "data", Hosts("unsigned") } }.ToString(), "YOUR_CONFIG_KEY") + "#DD00#");
            string valid = Serve("valid.txt", "<!-- config -->" + Encode(new JObject { { "data", Hosts("valid") } }));
            Static_Config.InitConfig(new List<string> { site + "missing.txt", plain, unsigned, valid });
            Assert.Equal("valid-ms", Static_Config.MsSQL_Host);
        }
    }
}
