// Stand-in for the maker's ryCommon helpers: string, number, date and object conversions, written
// from the project's calls.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ryCommon
{
    public static class VarExtension
    {
        private static readonly DateTime UnixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Case-insensitive IndexOf; -1 for a null text.
        /// </summary>
        public static int IndexOfEx(this string text, string value, int startIndex = 0)
        {
            if (text == null || value == null || startIndex > text.Length) return -1;
            return text.IndexOf(value, startIndex, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whole number, optionally signed.
        /// </summary>
        public static bool IsInt(this string text)
        {
            return text != null && Regex.IsMatch(text, @"^-?\d+$");
        }

        public static int ToInt(this string text, int defValue = 0)
        {
            if (text == null) return defValue;
            if (int.TryParse(text.Trim(), out int i)) return i;
            if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d >= int.MinValue && d <= int.MaxValue) return (int)d;
            return defValue;
        }

        public static int ToInt(this object value, int defValue = 0)
        {
            if (value == null || value is DBNull) return defValue;
            if (value is Enum) return Convert.ToInt32(value);
            if (value is bool b) return b ? 1 : 0;
            return value.ToString().ToInt(defValue);
        }

        /// <summary>
        /// The value, or defValue when it lies outside min..max.
        /// </summary>
        public static int ToInt(this object value, int min, int max, int defValue)
        {
            int i = value.ToInt(defValue);
            return i < min || i > max ? defValue : i;
        }

        public static long ToInt64(this string text, long defValue = 0)
        {
            if (text == null) return defValue;
            if (long.TryParse(text.Trim(), out long l)) return l;
            if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d >= long.MinValue && d <= long.MaxValue) return (long)d;
            return defValue;
        }

        public static long ToInt64(this object value, long defValue = 0)
        {
            if (value == null || value is DBNull) return defValue;
            return value.ToString().ToInt64(defValue);
        }

        public static long ToInt64(this double value)
        {
            return (long)Math.Round(value);
        }

        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public static long ToInt64(this DateTime time)
        {
            if (time == DateTime.MinValue) return 0;
            return (long)(time.ToUniversalTime() - UnixStart).TotalSeconds;
        }

        /// <summary>
        /// Unix time in milliseconds, as JavaScript counts it.
        /// </summary>
        public static long ToJsTime(this DateTime time)
        {
            return (long)(time.ToUniversalTime() - UnixStart).TotalMilliseconds;
        }

        /// <summary>
        /// Local time of a Unix time in seconds.
        /// </summary>
        public static DateTime ToDateTime(this long unixTime)
        {
            return UnixStart.AddSeconds(unixTime).ToLocalTime();
        }

        public static DateTime ToDateTime(this string text)
        {
            return text.ToDateTime(DateTime.MinValue);
        }

        public static DateTime ToDateTime(this string text, DateTime defValue)
        {
            if (string.IsNullOrWhiteSpace(text)) return defValue;
            if (DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime d)) return d;
            if (DateTime.TryParse(text.Trim(), out d)) return d;
            return defValue;
        }

        public static double ToDouble(this string text, double defValue = 0)
        {
            if (text != null && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            return defValue;
        }

        public static double ToDouble(this object value, double defValue = 0)
        {
            if (value == null || value is DBNull) return defValue;
            return value.ToString().ToDouble(defValue);
        }

        public static decimal ToDecimal(this string text, decimal defValue = 0)
        {
            if (text != null && decimal.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d)) return d;
            return defValue;
        }

        public static decimal ToDecimal(this object value, decimal defValue = 0)
        {
            if (value == null || value is DBNull) return defValue;
            return value.ToString().ToDecimal(defValue);
        }

        /// <summary>
        /// The value, or defValue when it lies outside min..max.
        /// </summary>
        public static decimal ToDecimal(this object value, decimal min, decimal max, decimal defValue)
        {
            decimal d = value.ToDecimal(defValue);
            return d < min || d > max ? defValue : d;
        }

        public static string ToNString(this double value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "yyyy-MM-dd 星期X".
        /// </summary>
        public static string ToDateWeekStr(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd") + " " + "星期" + "日一二三四五六"[(int)time.DayOfWeek];
        }

        /// <summary>
        /// The text between start and end; an empty start means from the beginning, an empty end
        /// to the end. "" when a marker is missing.
        /// </summary>
        public static string GetStr(this string text, string start, string end)
        {
            if (string.IsNullOrEmpty(text)) return "";
            int s = 0;
            if (start.Length > 0)
            {
                s = text.IndexOf(start, StringComparison.Ordinal);
                if (s < 0) return "";
                s += start.Length;
            }
            if (end.Length == 0) return text.Substring(s);
            int e = text.IndexOf(end, s, StringComparison.Ordinal);
            return e < 0 ? "" : text.Substring(s, e - s);
        }

        public static string Replace(this string text, string oldValue, string newValue, bool ignoreCase)
        {
            if (!ignoreCase) return text.Replace(oldValue, newValue);
            return Regex.Replace(text, Regex.Escape(oldValue), (newValue ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Only English letters.
        /// </summary>
        public static bool IsEng(this string text)
        {
            return text != null && Regex.IsMatch(text, "^[A-Za-z]+$");
        }

        /// <summary>
        /// Only English letters and digits.
        /// </summary>
        public static bool IsEngOrNum(this string text)
        {
            return text != null && Regex.IsMatch(text, "^[A-Za-z0-9]+$");
        }

        /// <summary>
        /// Holds Japanese kana.
        /// </summary>
        public static bool IsJapanese(this string text)
        {
            return text != null && Regex.IsMatch(text, @"[\u3040-\u30FF]");
        }

        /// <summary>
        /// Whether the text holds the pattern, where * stands for any run of characters.
        /// </summary>
        public static bool IsMatchStr(this string text, string pattern)
        {
            if (text == null || pattern == null) return false;
            return Regex.IsMatch(text, Regex.Escape(pattern).Replace(@"\*", ".*"), RegexOptions.IgnoreCase);
        }

        public static CountInfo GetLength(this string text)
        {
            return StrCount.GetLength(text);
        }

        public static CountInfo GetCountInfo(this string text)
        {
            return StrCount.GetLength(text);
        }

        /// <summary>
        /// The text without control characters and, with removeSpace, without white space.
        /// </summary>
        public static string GetVisibleString(this string text, bool removeSpace)
        {
            if (text == null) return "";
            var sb = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                if (char.IsControl(c) || (removeSpace && char.IsWhiteSpace(c))) continue;
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A byte count as "1.5MB".
        /// </summary>
        public static string GetFileSizeStr(this long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double d = size;
            int u = 0;
            while (Math.Abs(d) >= 1024 && u < units.Length - 1)
            {
                d /= 1024;
                u++;
            }
            return Math.Round(d, 2).ToString(CultureInfo.InvariantCulture) + units[u];
        }

        /// <summary>
        /// Loads a picture from a URL; null when it cannot be had.
        /// </summary>
        public static System.Drawing.Image LoadPic(this string url, string referer, int timeout)
        {
            try
            {
                var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                request.Timeout = timeout;
                if (referer.Length > 0) request.Referer = referer;
                using (var response = request.GetResponse())
                using (var ms = new System.IO.MemoryStream())
                {
                    response.GetResponseStream().CopyTo(ms);
                    ms.Position = 0;
                    return System.Drawing.Image.FromStream(new System.IO.MemoryStream(ms.ToArray()));
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
