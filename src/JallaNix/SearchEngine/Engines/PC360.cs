/*
 * Fetches one page of 360 desktop search results from so.com for a keyword and turns the HTML into
 * a SearchResult holding titles, click links and site addresses. GetWord builds the paged address
 * and calls Get, which requests it with up to three timed retries and passes each 200 page to
 * GetHtml. GetHtml reports SafeVerify on the error-page marker, and Get counts that as a failed
 * attempt. GetHtml never sets IsEndPage. Wait pauses while pumping UI messages and polling
 * OnCancel.
 */
using JallaNix.Common;
using JallaNix.SearchEngine.Types;
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using ryCommon;
using RyWeb;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace JallaNix.SearchEngine.Engines
{
    /// <summary>
    /// 360搜索引擎 - PC端搜索引擎
    /// 支持关键词搜索、分页查询、结果解析等功能
    /// </summary>
    public class PC360 : ISearchEngine
    {
        #region 构造函数
        /// <summary>
        /// 默认构造函数，创建QuickWeb实例用于网络请求
        /// </summary>
        public PC360() { }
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
            // The loop runs until the deadline, pumping the message loop on each pass, and a
            // non-positive duration returns straight away.
            var dtStop = DateTime.Now.AddMilliseconds(Milliseconds);

            while (dtStop > DateTime.Now)
            {
                bool Cancel = false;
                // Any OnCancel handler answering true ends the wait early.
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
            // Page 0 leaves pn out; any other zero-based Page is sent as pn = Page + 1, so Page 1
            // sends pn=2. The keyword is UTF-8 encoded and placed last in the query.
            return Get(new Uri("https://www.so.com/s?ie=utf-8&src=se7_toolbar" + (Page == 0 ? "" : "&pn=" + (Page + 1).ToString()) + "&q=" + web.UrlEncode(Word, Encoding.UTF8)));
        }
        /// <summary>
        /// 根据给定URL进行搜索
        /// 支持重试机制和取消操作
        /// </summary>
        /// <param name="Url">搜索URL</param>
        /// <returns>搜索结果</returns>
        public SearchResult Get(Uri Url)
        {
            // An empty Result is what comes back if a cancel stops the search before any page is
            // read.
            var Result = new SearchResult();
            var URL = Url.AbsoluteUri;

            //循环重试
            int times = 0;
            // The same desktop Chrome user agent is set on the shared QuickWeb at the start of
            // each search.
            web.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/78.0.3904.108 Safari/537.36";

            // Progress 0 of 1 is reported before the loop and 1 of 1 after it, on success, failure
            // or cancel alike.
            OnProgress?.Invoke(this, 0, 1);
            OnStateChange?.Invoke(this, "正在进行360搜索...");

            while (true)
            {
                // The first attempt has no wait. Failures 1 to 3 each wait RetryTime minutes
                // before the next try, and the fourth failure, or any failure with NoRetry set,
                // ends the loop.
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
                // Checking Cancel before each request also catches a cancel that ended a retry
                // wait early.
                OnCancel?.Invoke(this, out Cancel);

                if (Cancel)
                {
                    break;
                }

                var httpresult = web.Get(URL, Cookie);

                // A 302 gets one more request for the same address after 10 seconds, unless
                // NoRetry is set, and the newer response replaces it.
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
                    // SafeVerify sends the loop back for another attempt; any other parse result,
                    // even with no entries, ends the search.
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
                    // A failed read stores its numeric HTTP status in ResultCode before the next
                    // attempt.
                    Result.ResultCode = httpresult.StatusCode.ToInt();
                    OnLogChange?.Invoke(this, "(" + URL + ")(" + httpresult.StatusCode.ToString() + ")" + httpresult.StatusDescription + "  页面读取失败.");
                }
            }

            OnProgress?.Invoke(this, 1, 1);
            OnStateChange?.Invoke(this, "搜索360搜索完成...");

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

            // On the error-page marker, parsing stops and a SafeVerify result with no entries is
            // returned for Get to retry.
            if (html.IndexOfEx(@"<div id=""intitle"">您的访问出错了</div>") >= 0)
            {
                Result.ResultCode = StateCode.SafeVerify;
                OnLogChange?.Invoke(this, (referUrl.Length == 0 ? "" : "(" + referUrl + ")") + "您的访问出错了.");
                return Result;
            }

            var htmldoc = new HtmlDocument();
            htmldoc.LoadHtml(html);
            // Past the marker check the result is OK regardless of how many entries follow.
            Result.ResultCode = StateCode.OK;
            Result.ResultCount = "";

            // The parsed page is written as UTF-8 to pc360.txt in the application folder, and any
            // write error is ignored so parsing continues.
            try { RyFiles.WriteAllText(Application.StartupPath + "\\pc360.txt", htmldoc.DocumentNode.OuterHtml, Encoding.UTF8); } catch { }

            // Entries are li elements whose class contains res-list, inside ul.result, under the
            // element with id main.
            var nodes = htmldoc.DocumentNode.SelectNodes(@"//div[@id='main']//ul[@class='result']//li[contains(@class,'res-list')]");
            if (nodes != null && nodes.Count > 0)
            {
                for (int n = 0; n < nodes.Count; n++)
                {
                    HtmlDocument htmldoc1 = new HtmlDocument();
                    // Only the item's InnerHtml is loaded, so the li itself is left out and the
                    // '//' queries search just its contents.
                    htmldoc1.LoadHtml(nodes[n].InnerHtml);

                    var title = Html.GetAttr(htmldoc1, "//h3[contains(@class,'res-title')]//a", "");
                    var clickurl = Html.GetAttr(htmldoc1, "//h3[contains(@class,'res-title')]//a", "href");
                    // SiteUrl is read from the data-mdurl attribute of the same title anchor that
                    // supplies the title and the link.
                    var SiteUrl = Html.GetAttr(htmldoc1, "//h3[contains(@class,'res-title')]//a", "data-mdurl");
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
            // IsEndPage is not set here, so it keeps whatever SearchResult starts with.
            return Result;
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = "PC360搜索";
        /// <summary>
        /// 搜索引擎的唯一标识
        /// </summary>
        public string Id { get; set; } = "PC360";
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
        /// One QuickWeb per engine instance handles all of its requests, with its UserAgent set in
        /// Get.
        /// </summary>
        private readonly QuickWeb web = new QuickWeb();
        #endregion
    }
}
