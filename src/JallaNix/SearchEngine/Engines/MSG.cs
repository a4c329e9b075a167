/*
 * Fetches one page of mobile Sogou results for a keyword and turns the HTML into a SearchResult
 * holding titles, click links and site addresses. GetWord builds the search address and calls Get.
 * Get requests that address, with up to three timed retries, and hands each 200 page to GetHtml.
 * GetHtml reports SafeVerify when it finds the error-page marker, and Get treats that as a failed
 * attempt. Wait pauses between retries while keeping the Windows Forms message loop running and
 * polling OnCancel.
 */
using JallaNix.Common;
using JallaNix.SearchEngine.Types;
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using ryCommon;
using RyWeb;
using System;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace JallaNix.SearchEngine.Engines
{
    /// <summary>
    /// 移动搜狗搜索引擎
    /// 支持基于关键词的搜索，自动进行页面抓取和分析
    /// </summary>
    public class MSG : ISearchEngine
    {
        #region 构造函数
        /// <summary>
        /// 默认构造函数
        /// 创建QuickWeb实例用于网络请求
        /// </summary>
        public MSG() { }
        #endregion

        #region 实现接口成员
        /// <summary>
        /// 进度条
        /// </summary>
        [Description("在进度变化时激发")]
        public event Event.ProgressHandler OnProgress;
        /// <summary>
        /// 状态变化
        /// </summary>
        [Description("在状态变化时激发")]
        public event Event.StateHandler OnStateChange;
        /// <summary>
        /// 日志输出
        /// </summary>
        [Description("在日志变化时激发")]
        public event Event.StateHandler OnLogChange;

        /// <summary>
        /// 是否取消
        /// </summary>
        [Description("是否取消执行")]
        public event Event.CancelHandler OnCancel;


        /// <summary>
        /// 等待
        /// </summary>
        /// <param name="Milliseconds"></param>
        public void Wait(int Milliseconds)
        {
            // The loop polls the clock and pumps UI messages until the deadline passes, and a
            // non-positive duration skips the loop entirely.
            var dtStop = DateTime.Now.AddMilliseconds(Milliseconds);

            while (dtStop > DateTime.Now)
            {
                bool Cancel = false;
                // The wait is cut short as soon as any OnCancel handler sets Cancel to true.
                OnCancel?.Invoke(this, out Cancel);

                if (Cancel)
                {
                    return;
                }

                Application.DoEvents();
            }
        }
        /// <summary>
        /// 根据页码和关键词获取搜索结果
        /// 构建搜索URL并执行搜索请求
        /// </summary>
        /// <param name="Page">页码 从0开始</param>
        /// <param name="Word">关键词</param>
        /// <returns>搜索结果</returns>
        public SearchResult GetWord(int Page, string Word)
        {
            // The keyword is sent UTF-8 encoded. Page 0 leaves out p; any other zero-based Page is
            // sent as p = Page + 1.
            return Get(new Uri("https://wap.sogou.com/web/searchList.jsp?keyword=" + web.UrlEncode(Word, Encoding.UTF8) + (Page == 0 ? "" : "&p=" + (Page + 1).ToString())));
        }
        /// <summary>
        /// 根据给定URL进行搜索
        /// 包含重试机制和页面解析功能
        /// </summary>
        /// <param name="Url">搜索URL</param>
        /// <returns>搜索结果</returns>
        public SearchResult Get(Uri Url)
        {
            // Result stays a fresh, empty SearchResult if the search is cancelled before the first
            // page arrives.
            var Result = new SearchResult();
            var URL = Url.AbsoluteUri;

            //循环重试
            int times = 0;
            // A desktop Chrome user agent is set on the shared QuickWeb before each search, even
            // though the address points at the mobile site.
            web.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/78.0.3904.108 Safari/537.36";

            // The start and end progress calls always bracket the loop, so listeners see 0 of 1
            // and then 1 of 1 however the search ends.
            OnProgress?.Invoke(this, 0, 1);
            OnStateChange?.Invoke(this, "正在进行移动搜狗搜索...");

            while (true)
            {
                // With times at 1, 2 or 3 the loop logs, waits RetryTime minutes and tries again.
                // With times at 4, or at any failure when NoRetry is true, it gives up and returns
                // the last Result.
                if (times > 0)
                {
                    if (times <= 3 && !NoRetry)
                    {
                        OnLogChange?.Invoke(this, "(" + URL + ")" + RetryTime.ToString() + "分钟后进行第" + times.ToString() + "次重试.");
                        Wait(60000 * RetryTime);
                        OnLogChange?.Invoke(this, "(" + URL + ")正在进行第" + times.ToString() + "次重试.");
                    }
                    else
                    {
                        break;
                    }
                }

                bool Cancel = false;
                // Cancellation is checked before every request, including right after a retry wait
                // that a cancel may have ended early.
                OnCancel?.Invoke(this, out Cancel);

                if (Cancel)
                {
                    break;
                }

                var httpresult = web.Get(URL, Cookie);

                // On a 302 the engine waits 10 seconds and requests the same address once more,
                // unless NoRetry is set. That second response is the one judged below.
                if (httpresult.StatusCode == HttpStatusCode.Found)
                {
                    if (!NoRetry)
                    {
                        OnLogChange?.Invoke(this, "(" + URL + ")" + httpresult.StatusDescription);
                        Wait(10000);
                        OnLogChange?.Invoke(this, "(" + URL + ")正在进行重试");
                        httpresult = web.Get(URL);
                    }
                }
                Application.DoEvents();
                if (httpresult.StatusCode == HttpStatusCode.OK)
                {
                    Result = GetHtml(httpresult.Html, URL);
                    // SafeVerify sends the loop back to its top as a failed attempt. Any other
                    // outcome of GetHtml ends the search, even one with no entries.
                    if (Result.ResultCode == StateCode.SafeVerify)
                    {
                        times++;
                        continue;
                    }
                    break;
                }
                else
                {
                    times++;
                    // The failing HTTP status is kept as a number in ResultCode, so after the last
                    // retry the caller sees that status.
                    Result.ResultCode = httpresult.StatusCode.ToInt();
                    OnLogChange?.Invoke(this, "(" + URL + ")(" + httpresult.StatusCode.ToString() + ")" + httpresult.StatusDescription + "  页面读取失败.");
                }
            }

            OnProgress?.Invoke(this, 1, 1);
            OnStateChange?.Invoke(this, "搜索移动搜狗完成...");

            return Result;
        }
        /// <summary>
        /// 解析搜索结果HTML页面
        /// 从HTML中提取搜索结果信息，包括标题、URL和站点地址
        /// </summary>
        /// <param name="html">页面HTML</param>
        /// <param name="referUrl">页面来源地址</param>
        /// <returns>搜索结果</returns>
        public SearchResult GetHtml(string html, string referUrl = "")
        {
            var Result = new SearchResult();

            // Finding the error-page marker skips parsing and returns SafeVerify with no entries,
            // which makes Get retry.
            if (html.IndexOfEx(@"<div id=""intitle"">您的访问出错了</div>") >= 0)
            {
                Result.ResultCode = StateCode.SafeVerify;
                OnLogChange?.Invoke(this, (referUrl.Length == 0 ? "" : "(" + referUrl + ")") + "您的访问出错了.");
                return Result;
            }

            var htmldoc = new HtmlDocument();
            htmldoc.LoadHtml(html);

            // Past the marker check the result is marked OK with an empty ResultCount, even if no
            // entries are found below.
            Result.ResultCode = StateCode.OK;
            Result.ResultCount = "";

            // Entries are divs whose class starts with vrResult, inside a div whose class is
            // exactly 'results'.
            var nodes = htmldoc.DocumentNode.SelectNodes(@"//div[@class='results']//div[starts-with(@class,'vrResult')]");
            if (nodes != null && nodes.Count > 0)
            {
                for (int n = 0; n < nodes.Count; n++)
                {
                    // Each entry is loaded again as its own document, so '//' queries match only
                    // inside that entry.
                    HtmlDocument htmldoc1 = new HtmlDocument();
                    htmldoc1.LoadHtml(nodes[n].OuterHtml);

                    var title = Html.GetAttr(htmldoc1, "//h3[starts-with(@class,'vr-tit')]//a", "");
                    // Title and link both come from the anchor in the vr-tit heading, and the href
                    // is passed to ConvertUrl together with the page address referUrl before it is
                    // stored.
                    var clickurl = web.ConvertUrl(Html.GetAttr(htmldoc1, "//h3[starts-with(@class,'vr-tit')]//a", "href"), referUrl);
                    // SiteUrl comes from the clickurl div and may be empty; only a title and a
                    // link are required for an entry.
                    var SiteUrl = Html.GetAttr(htmldoc1, "//div[starts-with(@class,'clickurl')]", "");
                    if (title.Length > 0 && clickurl.Length > 0)
                    {
                        Result.List.Add(new SearchResultList
                        {
                            ClickUrl = clickurl,
                            SiteUrl = SiteUrl,
                            Title = title,
                        });
                    }
                }
            }

            // A link whose id contains ajax_next_page means more results exist and clears
            // IsEndPage; otherwise IsEndPage is left as initialised.
            var pagenodes = htmldoc.DocumentNode.SelectNodes(@"//a[contains(@id,'ajax_next_page')]");

            if (pagenodes != null && pagenodes.Count > 0)
            {
                Result.IsEndPage = false;
            }

            return Result;
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = "移动搜狗搜索";
        /// <summary>
        /// 搜索引擎的唯一标识
        /// </summary>
        public string Id { get; set; } = "MSG";
        /// <summary>
        /// 重试等待时间(分钟)
        /// </summary>
        public int RetryTime { get; set; } = 2;
        /// <summary>
        /// 不进行重试
        /// </summary>
        public bool NoRetry { get; set; } = false;
        /// <summary>
        /// 请求使用的Cookie信息
        /// </summary>
        public string Cookie { get; set; } = "";
        /// <summary>
        /// 获取页数
        /// </summary>
        public int GetPageCount { get; set; } = 5;

        /// <summary>
        /// Each engine instance uses a single QuickWeb for all of its requests, and Get sets its
        /// UserAgent before each search.
        /// </summary>
        private readonly QuickWeb web = new QuickWeb();
        #endregion
    }
}
