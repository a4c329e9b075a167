// Stand-in for the maker's ryCommon file helpers (RyFiles), written from the project's calls.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ryCommon
{
    public static class RyFiles
    {
        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path, Encoding.Default);
        }

        public static void WriteAllText(string path, string text, Encoding encoding)
        {
            string dir = Path.GetDirectoryName(path);
            if (dir.Length > 0) Directory.CreateDirectory(dir);
            File.WriteAllText(path, text, encoding);
        }

        public static void AppendAllText(string path, string text)
        {
            File.AppendAllText(path, text, Encoding.UTF8);
        }

        /// <summary>
        /// Opens a web address in the default browser.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    System.Diagnostics.Process.Start("xdg-open", "\"" + url.Replace("\"", "%22") + "\"");
                else
                    System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Bytes of a size text such as "12.5MB", "300 KB" or "1G"; 0 when it cannot be read.
        /// </summary>
        public static long GetFileSizeBySizeStr(this string sizeStr)
        {
            var m = Regex.Match(sizeStr ?? "", @"([\d.]+)\s*([KMGT]?)(i?B)?", RegexOptions.IgnoreCase);
            if (!m.Success || !double.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return 0;
            int power = "BKMGT".IndexOf(m.Groups[2].Value.Length == 0 ? "B" : m.Groups[2].Value.ToUpper());
            return (long)(d * Math.Pow(1024, power));
        }
    }
}
