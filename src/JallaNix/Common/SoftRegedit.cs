using Microsoft.Win32;
using System;

namespace JallaNix.Common
{
    /// <summary>
    /// 软件注册表信息
    /// </summary>
    public static class SoftRegedit
    {
        /// <summary>
        /// 获取软件注册的所在文件夹
        /// </summary>
        /// <param name="name">软件Id，如process</param>
        /// <returns>文件夹路径，未注册时返回空字符串</returns>
        public static string GetPath(string name)
        {
            // ProcessAPI.DllInitialization registers the program path under HKCU (64-bit view)
            // SOFTWARE\ZALDATIX\ProcessPlugin: as "path" in the subkey named by the id, and as the
            // value named by the id. The folder of that path is returned.
            string path = "";
            try
            {
                using (RegistryKey r = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                using (RegistryKey rk = r.OpenSubKey(@"SOFTWARE\ZALDATIX\ProcessPlugin"))
                {
                    if (rk == null)
                        return "";
                    using (RegistryKey soft = rk.OpenSubKey(name))
                    {
                        if (soft != null)
                            path = Convert.ToString(soft.GetValue("path", ""));
                    }
                    if (path.Length == 0)
                        path = Convert.ToString(rk.GetValue(name, ""));
                }
            }
            catch
            {
                return "";
            }
            int i = path.LastIndexOfAny(new char[] { '\\', '/' });
            return i > 0 ? path.Substring(0, i) : "";
        }
    }
}
