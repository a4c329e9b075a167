/*
 * Ties a plugin executable to the installed process manager. GetProcessPath finds the manager's
 * folder through SoftRegedit and caches it. DllInitialization, the plugin entry point, keeps one
 * instance per SoftId with a named mutex, wakes an already running instance instead of starting
 * again, records the plugin in the registry, and hooks AssemblyResolve so missing assemblies are
 * loaded from the folders GetDllPath searches. SendToProcess and OpenFuns talk to the manager over
 * local HTTP.
 */
using Microsoft.Win32;
using ryCommon;
using System;
using System.Windows.Forms;

namespace JallaNix.API
{
	/// <summary>
	/// 流程相关API
	/// </summary>
	public class ProcessAPI
	{
		/// <summary>
		/// This cache is filled by a successful GetProcessPath. The assembly resolver reads it
		/// first and only looks the path up again while it is empty.
		/// </summary>
		static string ProcessPath { get; set; }=""; 

		public static string GetProcessPath()
		{
			// Trailing backslashes are trimmed so the file name below joins with a single
			// separator. The folder counts only if ryProcessManager.exe is in it.
			string path = JallaNix.Common.SoftRegedit.GetPath("process").TrimEnd('\\');
			if (System.IO.Directory.Exists(path))
			{
				if (System.IO.File.Exists(path + "\\ryProcessManager.exe"))
				{
					ProcessPath = path;
					return path;
				}
			}
			return "";
		}
		/// <summary>
		/// 过程插件入口
		/// </summary>
		/// <param name="MustProcess"></param>
		/// <param name="SoftId"></param>
		public static bool DllInitialization(bool MustProcess,string SoftId)
		{
			bool createdNew;
			string processPath;
			if (MustProcess)
			{
				// The mutex is kept in a static field so it stays owned for the life of the
				// process. createdNew being false means another instance already holds this
				// SoftId.
				run = new System.Threading.Mutex(true, SoftId, out createdNew);
				if (!createdNew)
				{
					RegistryKey r = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
					RegistryKey soft = r.CreateSubKey(@"SOFTWARE\ZALDATIX\ProcessPlugin\" + SoftId);
					try
					{
						if (soft != null)
						{
							// Reads the window handle that the running instance's PluginExe stored
							// and sends it the show request, then returns false so this launch
							// stops.
							var mainHwnd = soft.GetValue("mainhwnd", 0);
							if (mainHwnd != null)
							{
								SendMessage(new IntPtr(Convert.ToInt64(mainHwnd)), 17189, 100, 100);
							}
							soft.Close();
						}
					}
					catch { }
					r.Close();
					return false;
				}
				processPath = ProcessAPI.GetProcessPath();
				if (processPath.Length == 0)
				{
					System.Windows.Forms.MessageBox.Show("当前电脑没有安装流程软件V9.6或以上版本,无法运行本软件。", "提示",
						System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
					return false;
				}
				RegistryKey r1 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
				try
				{
					String path = System.Windows.Forms.Application.ExecutablePath.Replace("/", "\\");
					var v = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
					// The executable path is stored both as a value named SoftId and inside a
					// subkey with product name, path and version. A failure is shown in a message
					// box, and startup still goes on.
					RegistryKey rk = r1.CreateSubKey(@"SOFTWARE\ZALDATIX\ProcessPlugin");
					rk.SetValue(SoftId, path);

					RegistryKey soft = rk.CreateSubKey(SoftId);
					soft.SetValue("ProductName", v.ProductName);
					soft.SetValue("path", path);
					soft.SetValue("ver", v.ProductVersion);
					soft.Close();
					rk.Close();
				}
				catch (Exception ex)
				{
					//用于排除错误注册
					System.Windows.Forms.MessageBox.Show(ex.Message, "提示",
						System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
				}
				r1.Close();
			}
			// The resolver is added even when MustProcess is false, and each call adds one more
			// handler.
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => 
			{
				try
				{
					System.Reflection.AssemblyName a = new System.Reflection.AssemblyName(args.Name);
					string path = ProcessAPI.ProcessPath;
					if (path.Length == 0)
					{
						path = ProcessAPI.GetProcessPath();
					}
					if (path.Length > 0)
					{
						String dllspath = ProcessAPI.GetDllPath(path, a.Name + ".dll");
						if(dllspath.Length>0)
							return System.Reflection.Assembly.LoadFrom(dllspath);
					}
					// When no DLL is found, or on any error, null lets other handlers or the
					// runtime answer.
					return null;
				}
				catch (Exception)
				{
					return null;
				}
			};
			return true;
		}

		[System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SendMessage")]
		static extern int SendMessage(IntPtr hwnd, int msg, int wp, int lp);
		static System.Threading.Mutex run;
		/// <summary>
		/// 获取过流程中插件路径
		/// </summary>
		/// <param name="process_path"></param>
		/// <param name="dllname"></param>
		/// <returns></returns>
		public static string GetDllPath(string process_path, string dllname)
		{
			// Looks in the program folder and its SysDb\dlls. Then, when a manager path is given,
			// it looks in that folder, its SysDb\dlls and its Bin\dlls. The first existing file
			// wins, and an empty string means none was found.
			string path = Application.StartupPath + "\\" + dllname;
			if (System.IO.File.Exists(path))//本程序目录
			{
				return path;
			}
			path = Application.StartupPath + "\\SysDb\\dlls\\" + dllname;
			if (System.IO.File.Exists(path))
			{
				return path;
			}
			if (process_path.Length > 0)
			{
				path = process_path + "\\" + dllname;
				if (System.IO.File.Exists(path))
				{
					return path;
				}
				path = process_path + "\\SysDb\\dlls\\" + dllname;
				if (System.IO.File.Exists(path))
				{
					return path;
				}
				path = process_path + "\\Bin\\dlls\\" + dllname;
				if (System.IO.File.Exists(path))
				{
					return path;
				}
			}

			return "";
		}

		/// <summary>
		/// 唤醒菜单项
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static bool OpenFuns(String name)
		{
			String r = ProcessAPI.SendToProcess("api=open&name=" + RyWeb.WebDecode.UrlEncode(name));
			if (r.Length == 0)
				return false;
			Json j = new Json(r);
			// Returns true only when the manager's reply has a code equal to
			// Json_CodeResult.Success. An empty reply from a failed request gives false.
			if (j.GetJsonValue("code", 0) == Json_CodeResult.Success)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// 发送到过程管理器
		/// </summary>
		/// <param name="postdata"></param>
		/// <returns></returns>
		public static string SendToProcess(string postdata)
		{
			// Posts to the manager's local HTTP listener with a timeout argument of 1000, and
			// returns an empty string for any status other than OK.
			var r = new RyWeb.QuickWeb(1000).Post("http://127.0.0.1:19955", postdata);
			if (r.StatusCode != System.Net.HttpStatusCode.OK)
				return "";
			return r.Html;
		}
		public static string SendToProcess(string api,string postdata)
		{
			// Prefixes the api field, so ("open", "name=x") sends "api=open&name=x".
			return SendToProcess("api="+api+"&"+postdata);
		}
	}
}
