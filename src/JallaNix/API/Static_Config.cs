/*
 * Holds the shared web client, the database providers, and the server addresses and connection
 * strings the API classes use, all as static state. InitConfig reads an encrypted configuration
 * from the first source in a list that yields a valid one, saves a downloaded copy next to the
 * assembly, picks a data block by time window and lets get_info overwrite the host and site
 * fields. The connection string properties are built on every read, so they follow any host the
 * configuration loads. SaveConfig writes a file in the same framed form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using rySafe;
using ryCommon;
using RyWeb;

namespace JallaNix.API
{
	/// <summary>
	/// 过程API必须服务配置
	/// </summary>
	public class Static_Config
	{
		/// <summary>
		/// 分隔符
		/// </summary>
		internal readonly static char[] SplitStr = new char[] { ',', ';', '|' };
		/// <summary>
		/// SqlServer数据库
		/// </summary>
		internal static ryCommonDb.IDbInterface DataProvider { get; } = new ryCommonDb.SqlDataProvider();
		/// <summary>
		/// MySQL数据库
		/// </summary>
		internal static ryCommonDb.IDbInterface MySQLDataProvider { get; } = new ryCommonDb.MySqlDataProvider();
		/// <summary>
		/// SqlServer数据库服务器
		/// </summary>
		public static String MsSQL_Host = "192.168.1.193";
		/// <summary>
		/// MySqL数据库服务器
		/// </summary>
		public static String MySQL_Host = "192.168.1.198";
		/// <summary>
		/// MsSql
		/// </summary>
		internal static String Process_SQLCon { get { return "Data Source=" + MsSQL_Host + ";Initial Catalog=qoData;Persist Security Info=False;User ID=sa;Password=YOUR_MSSQL_PASSWORD"; } }
		/// <summary>
		/// 流程插件服务器
		/// </summary>
		public static String Server_Host = "192.168.1.193";
		/// <summary>
		/// 流程数据库
		/// </summary>
		internal static String Process_MySQLCon { get { return "Database=process;Data Source=" + MySQL_Host + ";User Id=root;Password=YOUR_MYSQL_PASSWORD;pooling=false;CharSet=utf8mb4;port=3306;Allow User Variables=True;"; } }
		/// <summary>
		/// 流程数据库-日志
		/// </summary>
		internal static String Process_MySQLCon_logs { get { return "Database=process_logs;Data Source=" + MySQL_Host + ";User Id=root;Password=YOUR_MYSQL_PASSWORD;pooling=false;CharSet=utf8mb4;port=3306;Allow User Variables=True;"; } }
		/// <summary>
		/// 静态WEB
		/// </summary>
		public static RyWeb.QuickWeb web = new RyWeb.QuickWeb(300000, 2);
		/// <summary>
		/// WEB服务器
		/// </summary>
		public static String WebServerSite = "http://config.example:8081";
		/// <summary>
		/// 自动任务服务器
		/// </summary>
		public static String AutoTaskWebServerSite = "http://config.example:8082";
		/// <summary>
		/// 网赚文件服务器
		/// </summary>
		public static String WinServerSite = "http://config.example:1881";
		/// <summary>
		/// 保存配置文件
		/// </summary>
		public static void SaveConfig()
		{
			// Writes fixed values into a single data block, with no time-windowed blocks. The text
			// is prefixed with "#001#", encrypted, then wrapped in "#D001#" and "#DD00#", which is
			// the framing InitConfig checks.
			JObject jo = new JObject();

			JObject jo3 = new JObject();
			jo3["mssql_host"] = "192.168.1.188";
			jo3["mysql_host"] = "192.168.1.198";
			jo3["server_host"] = "192.168.1.188";
			jo3["WebServerSite"] = "http://config.example:9081";
			jo3["AutoTaskWebServerSite"] = "http://config.example:9081";
			jo3["WinServerSite"] = "http://config.example:2881";

			jo["data"] = jo3;
			RyFiles.WriteAllText(System.Windows.Forms.Application.StartupPath + "\\dconfig.db", "#D001#" + AES.Encode("#001#" + jo.ToString(), "YOUR_CONFIG_KEY") + "#DD00#", Encoding.Default);
		}
		/// <summary>
		/// 初始化配置文件头
		/// </summary>
		public static void InitConfig()
		{
			// Two remote copies are tried before the local file; the current time in the query
			// makes each request URL differ.
			List<String> cfgFiles = new List<string>() { "http://config.example:8081/OnlineUpgrade/dconfig.txt?time=" + DateTime.Now.ToInt64().ToString(), "http://config.example:9081/OnlineUpgrade/dconfig.txt?time=" + DateTime.Now.ToInt64().ToString(), System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\dconfig.db" };
			InitConfig(cfgFiles);
		}
		public static void InitLocalConfig()
		{
			InitConfig(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\dconfig.db");
		}
		public static void InitConfig(String url)
		{
			InitConfig(new List<string>() { url });
		}
		public static void InitConfig(List<string> list_server)
		{
			String readstr = "";
			String writestr = "";
			bool islocal = false;
			// Downloads use their own client, with a timeout argument of 4000, rather than the
			// shared one.
			QuickWeb qwb = new RyWeb.QuickWeb(4000);
			for (int i = 0; i < list_server.Count; i++)
			{
				// A colon at index 1, as in a drive path like C:\..., marks a local file; a URL
				// such as http: has its first colon later.
				if (list_server[i].IndexOfEx(":") == 1)
				{
					if (File.Exists(list_server[i]))
					{
						writestr = ryCommon.RyFiles.ReadAllText(list_server[i]);
						islocal = true;
					}
				}
				else
				{
					var r = qwb.Get(list_server[i]);
					if (r.StatusCode == System.Net.HttpStatusCode.OK)
					{
						writestr = r.Html;
						islocal = false;
					}
				}
				// The payload sits between the 6-character start and end markers. With the start
				// at 0 and a 30-character text, Substring takes 18 characters from index 6.
				int s = writestr.IndexOf("#D001#");
				if (writestr.Length > 0 && s >= 0 && writestr.EndsWith("#DD00#"))
				{
					readstr = AES.Decode(writestr.Substring(s + 6, writestr.Length - 6 - 6 - s), "YOUR_CONFIG_KEY");
					// Only a decrypted text starting with "#001#" is accepted. The loop stops at
					// the first such text; otherwise the next source is tried.
					if (readstr.StartsWith("#001#"))
					{
						readstr = readstr.Substring(5);
						break;
					}
					else readstr = "";
				}
			}
			// When no source gives a valid configuration, every field keeps its current value.
			if (readstr.Length == 0)
			{
				return;
			}
			// A configuration fetched from a server is cached to the local file so InitLocalConfig
			// can use it later. One read from that file is not written back.
			if (!islocal)
			{
				ryCommon.RyFiles.WriteAllText(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\dconfig.db", writestr, Encoding.Default);
			}
			Json js = new Json(readstr);
			string data1_time = js.GetJsonValue("data1_time", "");
			// data1 is used while the current time lies inside data1_time, otherwise data2 while
			// it lies inside data2_time, otherwise the plain data block.
			if (Date_TimeStr_nei(data1_time))
			{
				get_info(js.jo["data1"]);
			}
			else
			{
				string data2_time = js.GetJsonValue("data2_time", "");
				if (Date_TimeStr_nei(data2_time))
				{
					get_info(js.jo["data2"]);
				}
				else get_info(js.jo["data"]);
			}
		}
		/// <summary>
		/// A null block changes nothing. A key missing from a block resets that field to the
		/// built-in default rather than keeping its current value.
		/// </summary>
		internal static void get_info(JToken jo)
		{
			if (jo == null)
				return;
			MsSQL_Host = ryCommon.JsonExt.GetJsonValue(jo, "mssql_host", "192.168.1.193");
			MySQL_Host = ryCommon.JsonExt.GetJsonValue(jo, "mysql_host", "192.168.1.198");
			Server_Host = ryCommon.JsonExt.GetJsonValue(jo, "server_host", "192.168.1.193");
			WebServerSite = ryCommon.JsonExt.GetJsonValue(jo, "WebServerSite", "http://config.example:8081");
			AutoTaskWebServerSite = ryCommon.JsonExt.GetJsonValue(jo, "AutoTaskWebServerSite", "http://config.example:8082");
			WinServerSite = ryCommon.JsonExt.GetJsonValue(jo, "WinServerSite", "http://config.example:1881");
		}
		/// <summary>
		/// Expects "from-to" with two integers in the form DateTime.Now.ToInt64 gives; from is
		/// inclusive and to is exclusive. So "100-200" holds at 100 and 199 but not at 200, and an
		/// empty or malformed string gives false.
		/// </summary>
		internal static bool Date_TimeStr_nei(string time_str)
		{
			if (string.IsNullOrEmpty(time_str)) return false;
			string[] sArray = time_str.Split('-');
			if (sArray.Length == 2)
			{
				if (sArray[0].IsInt() && sArray[1].IsInt())
				{
					long from = sArray[0].ToInt64();
					long to = sArray[1].ToInt64();
					if (DateTime.Now.ToInt64() >= from && DateTime.Now.ToInt64() < to)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
