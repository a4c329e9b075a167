// Stand-in for the maker's ryCommon helpers (RySoft, RyForm, RyDate, UsingLock), written from the
// project's calls.
using System;
using System.Threading;

namespace ryCommon
{
    public static class RySoft
    {
        /// <summary>
        /// 1 when newVer is newer than oldVer, -1 when older, 0 when equal.
        /// </summary>
        public static int CompareVer(string oldVer, string newVer)
        {
            string[] olds = GetVer(oldVer).Split('.');
            string[] news = GetVer(newVer).Split('.');
            for (int i = 0; i < Math.Max(olds.Length, news.Length); i++)
            {
                int o = i < olds.Length ? olds[i].ToInt() : 0;
                int n = i < news.Length ? news[i].ToInt() : 0;
                if (n != o) return n > o ? 1 : -1;
            }
            return 0;
        }

        /// <summary>
        /// The first run of digits and dots in a version text, "v1.2.3 beta" giving "1.2.3".
        /// </summary>
        public static string GetVer(string text)
        {
            return System.Text.RegularExpressions.Regex.Match(text ?? "", @"\d+(\.\d+)*").Value;
        }
    }

    public static class RyForm
    {
        /// <summary>
        /// Shows a form and brings it to the front.
        /// </summary>
        public static void Show(System.Windows.Forms.Form form)
        {
            form.Show();
            if (form.WindowState == System.Windows.Forms.FormWindowState.Minimized) form.WindowState = System.Windows.Forms.FormWindowState.Normal;
            form.Activate();
        }
    }

    public static class RyDate
    {
        /// <summary>
        /// Local time of a JavaScript time (Unix milliseconds).
        /// </summary>
        public static DateTime JSTimeToDateTime(long jsTime)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(jsTime).ToLocalTime();
        }
    }

    /// <summary>
    /// Write lock taken in a using block.
    /// </summary>
    public class UsingLock<T>
    {
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public IDisposable Write()
        {
            rwLock.EnterWriteLock();
            return new Releaser(rwLock.ExitWriteLock);
        }

        private sealed class Releaser : IDisposable
        {
            private Action release;

            public Releaser(Action release)
            {
                this.release = release;
            }

            public void Dispose()
            {
                release?.Invoke();
                release = null;
            }
        }
    }
}
