/*
 * Fetches mobile Toutiao search results for a keyword and turns them into a SearchResult holding
 * titles and links. Only one page is ever fetched: GetWord does not use Page, and GetHtml always
 * sets IsEndPage. Get requests the address, retries up to three times after RetryTime-minute
 * waits, and hands each 200 page to GetHtml. A SafeVerify result from GetHtml counts as a failed
 * attempt. Wait pauses while pumping UI messages and polling OnCancel.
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
using System.Web;
using System.Windows.Forms;

namespace JallaNix.SearchEngine.Engines
{
    /// <summary>
    /// 头条搜索引擎
    /// 支持关键词搜索，自动进行页面抓取和分析
    /// </summary>
    public class MTT : ISearchEngine
    {
        #region 构造函数
        /// <summary>
        /// 默认构造函数，创建QuickWeb实例用于网络请求
        /// </summary>
        public MTT() { }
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
            // The method spins until the computed deadline, pumping UI messages on each pass, and
            // returns immediately for zero or negative input.
            var dtStop = DateTime.Now.AddMilliseconds(Milliseconds);

            while (dtStop > DateTime.Now)
            {
                bool Cancel = false;
                // A true Cancel from any OnCancel handler ends the wait before the deadline.
                OnCancel?.Invoke(this, out Cancel);

                if (Cancel)
                {
                    return;
                }

                Application.DoEvents();
            }
        }

        /// <summary>
        /// 根据关键词和页码获取搜索结果
        /// 自动构建搜索URL并执行搜索
        /// </summary>
        /// <param name="Page">页码 从0开始</param>
        /// <param name="Word">关键词</param>
        /// <returns>搜索结果</returns>
        public SearchResult GetWord(int Page, string Word)
        {
            // Page is not used, so only the first results page is requested, with the keyword
            // UTF-8 encoded.
            return Get(new Uri("https://m.toutiao.com/search?keyword=" + web.UrlEncode(Word, Encoding.UTF8)));
        }
        /// <summary>
        /// 根据给定URL进行搜索
        /// 支持重试机制和取消操作
        /// </summary>
        /// <param name="Url">搜索URL</param>
        /// <returns>搜索结果</returns>
        public SearchResult Get(Uri Url)
        {
            // Result remains an empty SearchResult when a cancel stops the search before any page
            // is read.
            var Result = new SearchResult();
            var URL = Url.AbsoluteUri;

            //循环重试
            int times = 0;
            // A desktop Chrome user agent is assigned to the shared QuickWeb at the start of each
            // search.
            web.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/78.0.3904.108 Safari/537.36";

            // Progress goes from 0 of 1 here to 1 of 1 after the loop, on every way out of it.
            OnProgress?.Invoke(this, 0, 1);
            OnStateChange?.Invoke(this, "正在进行头条搜索...");

            while (true)
            {
                // Failed attempts 1 to 3 each wait RetryTime minutes before trying again. The
                // fourth failure, or the first one when NoRetry is true, leaves the loop with the
                // last Result.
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
                // Cancel is consulted before each request, which also covers a cancel that cut a
                // retry wait short.
                OnCancel?.Invoke(this, out Cancel);

                if (Cancel)
                {
                    break;
                }

                var httpresult = web.Get(URL, Cookie);

                // A 302 response leads to a 10-second wait and one more request for the same
                // address unless NoRetry is set, and the newer response is the one checked below.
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
                    // A verification result is treated like a failed read and retried; any other
                    // parsed page ends the loop.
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
                    // The HTTP status number of a failed read is kept in ResultCode for the
                    // caller.
                    Result.ResultCode = httpresult.StatusCode.ToInt();
                    OnLogChange?.Invoke(this, "(" + URL + ")(" + httpresult.StatusCode.ToString() + ")" + httpresult.StatusDescription + "  页面读取失败.");
                }
            }

            OnProgress?.Invoke(this, 1, 1);
            OnStateChange?.Invoke(this, "搜索头条完成...");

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

            // The error-page marker short-circuits parsing with a SafeVerify result and an empty
            // list, which Get then retries.
            if (html.IndexOfEx(@"<div id=""intitle"">您的访问出错了</div>") >= 0)
            {
                Result.ResultCode = StateCode.SafeVerify;
                OnLogChange?.Invoke(this, (referUrl.Length == 0 ? "" : "(" + referUrl + ")") + "您的访问出错了.");
                return Result;
            }

            var htmldoc = new HtmlDocument();
            htmldoc.LoadHtml(html);
            // From here the result is OK, whether or not any entries are found.
            Result.ResultCode = StateCode.OK;
            Result.ResultCount = "";

            // Result blocks are divs whose class starts with result-content, inside the element
            // with id results.
            var nodes = htmldoc.DocumentNode.SelectNodes(@"//div[@id='results']//div[starts-with(@class,'result-content')]");
            if (nodes != null && nodes.Count > 0)
            {
                for (int n = 0; n < nodes.Count; n++)
                {
                    HtmlDocument htmldoc1 = new HtmlDocument();
                    // Each block is loaded from its OuterHtml into its own document, so the
                    // block's div itself can be matched by the query below.
                    htmldoc1.LoadHtml(nodes[n].OuterHtml);

                    var title = Html.GetAttr(htmldoc1, "//div[starts-with(@class,'word-line')]", "");
                    // The cr-params attribute on the block's own div is HTML-decoded first, so its
                    // quoted JSON-like text can be searched for the url key.
                    var crparams = HttpUtility.HtmlDecode(Html.GetAttr(htmldoc1, "//div[starts-with(@class,'result-content')]", "cr-params"));

                    // The link is the text after the url key's opening quote, up to the next
                    // double quote.
                    var clickurl = crparams.GetStr("url\":\"", "\"");
                    // No separate site address is extracted, so SiteUrl repeats the click link.
                    var SiteUrl = clickurl;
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

            // IsEndPage is always true, so every result reports itself as the last page.
            Result.IsEndPage = true;

            return Result;
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = "头条搜索";
        /// <summary>
        /// 搜索引擎的唯一标识
        /// </summary>
        public string Id { get; set; } = "MTT";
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
        /// Every request of this engine instance goes through this one QuickWeb, whose UserAgent is
        /// set in Get.
        /// </summary>
        private readonly QuickWeb web = new QuickWeb();
        #endregion
    }
}
