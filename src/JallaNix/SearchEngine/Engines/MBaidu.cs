/*
 * Fetches one page of mobile Baidu results for a keyword and turns the HTML into a SearchResult
 * holding titles, click links and site addresses. GetWord builds the search address, wraps it for
 * the configured UrlMode and hands it to Get. Get runs the request, with retries and cancellation,
 * and passes each 200 page to GetHtml for parsing. When GetHtml reports SafeVerify, Get counts the
 * page as a failed attempt and retries after RetryTime minutes, at most three times, or not at all
 * when NoRetry is set. Wait keeps the Windows Forms message loop running during pauses and polls
 * OnCancel.
 */
using JallaNix.API;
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
    /// 移动百度搜索引擎 - 实现搜索接口，用于在移动端百度搜索网站
    /// 支持关键词搜索、分页查询、结果解析等功能
    /// </summary>
    public class MBaidu : ISearchEngine
    {
        #region 构造函数
        /// <summary>
        /// 默认构造函数，创建QuickWeb实例用于网络请求
        /// </summary>
        public MBaidu() { }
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
            // Spins until the deadline and pumps the message loop on each pass so the UI keeps
            // responding; a zero or negative value returns at once because the loop condition is
            // already false.
            var dtStop = DateTime.Now.AddMilliseconds(Milliseconds);

            while (dtStop > DateTime.Now)
            {
                bool Cancel = false;
                // Each pass asks the OnCancel subscribers; a true answer ends the wait early, and
                // with no subscriber Cancel stays false, so only the deadline ends the wait.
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
            // Page is zero-based and pn counts results at ten per page: Page 0 leaves pn out, and
            // Page 2 sends pn=20. The keyword is UTF-8 encoded before it is appended.
            string url = "https://m.baidu.com/s?word=" + web.UrlEncode(Word, Encoding.UTF8) + (Page == 0 ? "" : "&pn=" + (Page * 10).ToString()) + "&sa=tb&ts=7043354&t_kt=0&ie=utf-8&ss=&rqlang=zh";
            // In both Headless and HttpServer modes the finished search address is encoded again
            // and passed as the url parameter of the gotourl endpoint on
            // Static_Config.WinServerSite. In any other mode the search site is requested
            // directly, and HttpServer is the default UrlMode.
            if (UrlMode == UrlGetMode.Headless)
            {
                url = Static_Config.WinServerSite + "/gotourl?url=" + web.UrlEncode(url, Encoding.UTF8);
            }
            else if (UrlMode == UrlGetMode.HttpServer)
            {
                url = Static_Config.WinServerSite + "/gotourl?url=" + web.UrlEncode(url, Encoding.UTF8);
            }
            return Get(new Uri(url));
        }
        /// <summary>
        /// 根据给定URL进行搜索
        /// 支持重试机制和取消操作
        /// </summary>
        /// <param name="Url">搜索URL</param>
        /// <returns>搜索结果</returns>
        public SearchResult Get(Uri Url)
        {
            // Result starts empty and is returned unchanged if a cancel ends the loop before any
            // page is read.
            var Result = new SearchResult();
            var URL = Url.AbsoluteUri;

            //循环重试
            int times = 0;
            //设置为手机抓取
            web.UserAgent = "Mozilla/5.0 (Linux; Android 5.0; SM-G900P Build/LRX21T) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/70.0.3538.25 Mobile Safari/537.36";

            // Progress is reported as 0 of 1 here and as 1 of 1 at the end, whether the search
            // succeeded, failed or was cancelled.
            OnProgress?.Invoke(this, 0, 1);
            OnStateChange?.Invoke(this, "正在进行百度M端搜索...");

            while (true)
            {
                // times counts failed attempts, and 0 means the first request, which runs without
                // waiting. Attempts 1 to 3 first wait RetryTime minutes (the default 2 gives
                // 120000 ms). On the fourth failure, or on the first when NoRetry is set, the loop
                // stops, so at most four regular requests are made.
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
                // Cancel is checked after any retry wait and before each request, so a cancel
                // raised during Wait also stops the loop here.
                OnCancel?.Invoke(this, out Cancel);

                if (Cancel)
                {
                    break;
                }

                // The first request of each attempt sends the Cookie property along with the
                // address.
                var httpresult = web.Get(URL, Cookie);

                // A 302 answer gets one extra request for the same address after a 10-second wait
                // unless NoRetry is set. The new response then replaces the 302 for the checks
                // below.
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
                // Each fetched body is written as UTF-8 to mbaidu.txt in the application folder,
                // and any write error is swallowed so it cannot interrupt the search.
                try { RyFiles.WriteAllText(Application.StartupPath + "\\mbaidu.txt", httpresult.Html, Encoding.UTF8); } catch { }
                if (httpresult.StatusCode == HttpStatusCode.OK)
                {
                    Result = GetHtml(httpresult.Html, URL);
                    // A verification page counts as a failure and goes back to the top of the loop
                    // to wait and retry. Any other parsed page ends the loop, even one with no
                    // entries.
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
                    // A non-200 status is stored as its number in ResultCode, so once the retries
                    // run out the caller sees the last HTTP status.
                    Result.ResultCode = httpresult.StatusCode.ToInt();
                    OnLogChange?.Invoke(this, "(" + URL + ")(" + httpresult.StatusCode.ToString() + ")" + httpresult.StatusDescription + "  页面读取失败.");
                }
            }

            OnProgress?.Invoke(this, 1, 1);
            OnStateChange?.Invoke(this, "搜索百度M端完成...");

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

            // The error-page marker is looked for in the raw text before any parsing. Finding it
            // returns a SafeVerify result with an empty list, which makes Get retry.
            if (html.IndexOfEx(@"<div id=""intitle"">您的访问出错了</div>") >= 0)
            {
                Result.ResultCode = StateCode.SafeVerify;
                OnLogChange?.Invoke(this, (referUrl.Length == 0 ? "" : "(" + referUrl + ")") + "您的访问出错了.");
                return Result;
            }

            var htmldoc = new HtmlDocument();
            htmldoc.LoadHtml(html);
            var nodestitle = htmldoc.DocumentNode.SelectNodes("//title");

            // A page whose first title element carries the verification text is also reported as
            // SafeVerify, with an empty list.
            if (nodestitle != null && nodestitle.Count > 0)
            {
                if (nodestitle[0].InnerText == "百度安全验证")
                {
                    Result.ResultCode = StateCode.SafeVerify;
                    OnLogChange?.Invoke(this, (referUrl.Length == 0 ? "" : "(" + referUrl + ")") + "百度安全验证,获取失败");
                    return Result;
                }
            }
            Result.ResultCode = StateCode.OK;
            Result.ResultCount = "";

            // Result blocks are divs inside the element with id results whose class attribute
            // contains 'c-result ' with the trailing space.
            var nodes = htmldoc.DocumentNode.SelectNodes(@"//div[@id='results']//div[contains(@class,'c-result ')]");
            if (nodes != null && nodes.Count > 0)
            {
                for (int n = 0; n < nodes.Count; n++)
                {
                    // Each block is loaded again as a document of its own, so the '//' queries
                    // below search only that block and not the whole page.
                    HtmlDocument htmldoc1 = new HtmlDocument();
                    htmldoc1.LoadHtml(nodes[n].OuterHtml);

                    var title = Html.GetAttr(htmldoc1, "//div[@data-module='title']", "");
                    // When no title module is present, the c-title-text span is tried instead.
                    if (title.Length == 0)
                    {
                        title = Html.GetAttr(htmldoc1, "//span[@class='c-title-text']", "");
                    }
                    var clickurl = Html.GetAttr(htmldoc1, "//article", "rl-link-href");
                    // Because the block was loaded from its OuterHtml, this query can match the
                    // block's own div to read its data-log attribute. Single quotes are turned
                    // into double quotes before ConvertHtmlInner, so the mu key can be found below
                    // by its double-quoted form.
                    var htmlparams = RyWeb.WebDecode.ConvertHtmlInner(Html.GetAttr(htmldoc1, "//div[contains(@class,'c-result')]", "data-log").Replace("'", "\""));

                    var SiteUrl = htmlparams.GetStr("\"mu\":\"", "\"");
                    // Blocks without a title or an rl-link-href value are skipped, while an empty
                    // SiteUrl is still accepted.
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


            // A pagination div means more pages exist, so IsEndPage is set to false; without one,
            // IsEndPage keeps whatever SearchResult starts with.
            var pagenodes = htmldoc.DocumentNode.SelectNodes(@"//div[contains(@class,'new-pagenav')]");

            if (pagenodes != null && pagenodes.Count > 0)
            {
                Result.IsEndPage = false;
            }

            return Result;
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = "移动百度搜索";
        /// <summary>
        /// 搜索引擎的唯一标识
        /// </summary>
        public string Id { get; set; } = "MBaidu";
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
        /// 抓取页面的模式
        /// </summary>
        public UrlGetMode UrlMode { get; set; } = UrlGetMode.HttpServer;



        /// <summary>
        /// One QuickWeb per engine instance serves every request it makes, and Get sets its
        /// UserAgent to a mobile browser string before each search.
        /// </summary>
        private readonly QuickWeb web = new QuickWeb();
        #endregion
    }
}
