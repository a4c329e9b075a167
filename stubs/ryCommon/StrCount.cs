// Stand-in for the maker's ryCommon text counting (StrCount, CountInfo), written from the project's calls.
namespace ryCommon
{
    /// <summary>
    /// Counts of one text.
    /// </summary>
    public class CountInfo
    {
        /// <summary>
        /// Chinese characters.
        /// </summary>
        public int HanziCount { get; set; }
        /// <summary>
        /// Characters that are not white space or control characters.
        /// </summary>
        public int VisibleTotalCount { get; set; }
        /// <summary>
        /// Bytes, counting a Chinese or other wide character as two.
        /// </summary>
        public int TotalByteCount { get; set; }
    }

    public static class StrCount
    {
        public static CountInfo GetLength(string text)
        {
            CountInfo ci = new CountInfo();
            foreach (char c in text ?? "")
            {
                if (c >= 0x4E00 && c <= 0x9FFF) ci.HanziCount++;
                if (!char.IsWhiteSpace(c) && !char.IsControl(c)) ci.VisibleTotalCount++;
                ci.TotalByteCount += c > 0xFF ? 2 : 1;
            }
            return ci;
        }
    }
}
