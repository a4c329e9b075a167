/*
 * Plain data holders for search-engine results and score checks: SearchResult wraps a list of
 * SearchResultList items with a result count, a code and an end-of-page flag, and CheckResult
 * pairs a code with ScoreInfo entries.
 */
using System.Collections.Generic;

namespace JallaNix.SearchEngine.Types
{
    /// <summary>
    /// 搜索结果
    /// </summary>
    public class SearchResultList
    {
        public string Title { get; set; } = "";
        public string ClickUrl { get; set; } = "";
        public string SiteUrl { get; set; } = "";
    }

    /// <summary>
    /// 搜索结果
    /// </summary>
    public class SearchResult
    {
        public List<SearchResultList> List { get; set; } = new List<SearchResultList>();
        /// <summary>
        /// The result count is kept as text, not as a number.
        /// </summary>
        public string ResultCount { get; set; } = "";
        public int ResultCode { get; set; } = 0;
        /// <summary>
        /// Defaults to true, so a result counts as the last page unless set otherwise.
        /// </summary>
        public bool IsEndPage { get; set; } = true;
    }

    /// <summary>
    /// 返回
    /// </summary>
    public class CheckResult
    {
        public int Code { get; set; } = 200;
        public List<ScoreInfo> ScoreList { get; set; } = new List<ScoreInfo>();
    }

    /// <summary>
    /// 评分
    /// </summary>
    public class ScoreInfo
    {
        public string ScoreJson { get; set; } = "";
        public string Title { get; set; } = "";
        public string ScoreName { get; set; } = "";
        public string ScoreDes { get; set; } = "";
        public string MsgHtml { get; set; } = "";
        public int RuleId { get; set; } = 0;
    }
}
