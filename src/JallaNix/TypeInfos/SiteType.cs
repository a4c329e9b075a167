using JallaNix.SearchEngine;
using JallaNix.TypeInfos;

namespace JallaNix.TypeInfos
{
    /// <summary>
    /// 网址类型
    /// </summary>
    public enum SiteType
    {
        /// <summary>
        /// These members have no descriptions. Only their names and order, which fix the values 0,
        /// 1 and 2, are defined here.
        /// </summary>
        Tj3H3,
        Tj87G,
        Smart
    }

    /// <summary>
    /// 来源类型
    /// </summary>
    public enum TjType
    {
        /// <summary>
        /// 从下载链接来源
        /// </summary>
        Url,
        /// <summary>
        /// 从单词来源
        /// </summary>
        Word
    }
}
