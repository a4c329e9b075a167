/*
 * Runs a Baidu web search for one word and result page and turns the response into a SearchResult
 * of titles, click URLs, site URLs and a result count. GetWord builds the query URL and picks a
 * path: in Directly mode it asks for JSON and calls GetByJson; in other modes it requests the HTML
 * page and calls Get, going through the gotourl endpoint of the configured WinServerSite for
 * Headless and HttpServer. GetByJson and Get share one QuickWeb client and the same retry loop.
 * That loop waits RetryTime minutes between attempts unless NoRetry is set, and stops when an
 * OnCancel handler reports cancel. Get passes each page to GetHtml, and a SafeVerify result makes
 * Get try again, while progress, state and log events report each step.
 */
using JallaNix.SearchEngine.Types;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using RyWeb;
using ryCommon;
using System;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace JallaNix.SearchEngine.Engines
{
    public class Baidu : ISearchEngine
    {
        #region 结构
        /// <summary>
        /// One client is shared by every request in this class. GetByJson and Get set its UserAgent
        /// and Referer before fetching, and GetHtml uses it to resolve result links against the
        /// page URL.
        /// </summary>
        private readonly QuickWeb web = new QuickWeb(30000);
        #endregion

        #region 属性
        public string Name { get; set; } = "百度搜索";
        public string Id { get; set; } = "Baidu";
        /// <summary>
        /// Directly makes GetWord use the JSON query and GetByJson; any other value uses the HTML
        /// page and Get.
        /// </summary>
        public UrlGetMode UrlMode { get; set; } = UrlGetMode.Directly;
        /// <summary>
        /// Minutes to wait before each retry: the wait is 60*1000*RetryTime ms, so the default of 2
        /// gives 120000 ms per retry.
        /// </summary>
        public int RetryTime { get; set; } = 2;
        /// <summary>
        /// When true, the first failed attempt ends the search and a 302 response is not requested
        /// again.
        /// </summary>
        public bool NoRetry { get; set; } = false;
        /// <summary>
        /// Sent with the main request of every attempt.
        /// </summary>
        public string Cookie { get; set; } = "";
        public int GetPageCount { get; set; } = 2;
        #endregion

        #region 事件

        [Description("在进度变化时激发")]
        public event Event.ProgressHandler OnProgress;
        [Description("在状态变化时激发")]
        public event Event.StateHandler OnStateChange;
        [Description("在日志变化时激发")]
        public event Event.StateHandler OnLogChange;
        /// <summary>
        /// Handlers set the out flag to true to stop. Wait and both fetch loops poll it, so a
        /// cancel takes effect during a wait or before the next request, not while a request is in
        /// flight.
        /// </summary>
        [Description("是否取消执行")]
        public event Event.CancelHandler OnCancel;
        #endregion

        #region 方法
        /// <summary>
        /// Busy-waits until the deadline, calling Application.DoEvents on each pass so the UI keeps
        /// handling messages. A cancel returns early without telling the caller, but the fetch
        /// loops poll OnCancel again right after, so the search then ends too.
        /// </summary>
        public void Wait(int Milliseconds)
        {
            DateTime dtStop = DateTime.Now.AddMilliseconds(Milliseconds);
            while (dtStop > DateTime.Now)
            {
                var Cancel = false;
                OnCancel?.Invoke(this, out Cancel);
                if(Cancel)
                {
                    return;
                }
                Application.DoEvents();
            }
        }
        /// <summary>
        /// Page is zero-based and each page holds 50 results (rn=50): page 0 adds no pn, while page
        /// 2 adds &amp;pn=100. The word is URL-encoded as UTF-8.
        /// </summary>
        public SearchResult GetWord(int Page, string Word)
        {
            if(UrlMode==UrlGetMode.Directly)
            {
                // tn=json asks Baidu for the JSON form that GetByJson parses.
                string url = $"https://www.baidu.com/s?ie=utf-8&f=8&rsv_bp=1{(Page == 0 ? "" : "&pn=" + (Page * 50).ToString())}&rn=50&wd={web.UrlEncode(Word, Encoding.UTF8)}&tn=json";
                return GetByJson(new Uri(url));
            }
            else
            {
                string url = $"https://www.baidu.com/s?ie=utf-8&f=8&rsv_bp=1{(Page == 0 ? "" : "&pn=" + (Page * 50).ToString())}&rn=50&wd={web.UrlEncode(Word, Encoding.UTF8)}";
                switch (UrlMode)
                {
                    case UrlGetMode.Headless:
                        // The complete Baidu URL is encoded again so it survives as the single url
                        // parameter of the proxy endpoint.
                        url = API.Static_Config.WinServerSite + "/gotourl?url=" + web.UrlEncode(url, Encoding.UTF8);
                        break;
                    case UrlGetMode.HttpServer:
                        url = API.Static_Config.WinServerSite + "/gotourl?url=" + web.UrlEncode(url, Encoding.UTF8);
                        break;
                    default:
                        break;
                }
                return Get(new Uri(url));
            }
        }
        /// <summary>
        /// Fetches the JSON result for Url and fills rs from it. Try counts failed attempts: at 1
        /// to 3 the loop waits RetryTime minutes and tries again, and at 4 (or at 1 with NoRetry)
        /// it leaves with rs holding the last error code. With the default RetryTime of 2, that is
        /// at most four requests and six minutes of waiting.
        /// </summary>
        public SearchResult GetByJson(Uri Url)
        {
            var rs = new SearchResult();
            var UrlString = Url.AbsoluteUri;
            int Try = 0;

            web.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/78.0.3904.108 Safari/537.36";
            // Progress always goes from 0 of 1 here to 1 of 1 at the end, whether the search
            // succeeded, failed or was cancelled.
            OnProgress?.Invoke(this, 0, 1);
            OnStateChange?.Invoke(this, "正在进行百度搜索...");
            while (true)
            {
                if (Try > 0)
                {
                    if (Try <= 3 && !NoRetry)
                    {
                        OnLogChange?.Invoke(this, $"({UrlString}){RetryTime.ToString()}分钟后进行第{Try.ToString()}次重试.");
                        this.Wait(60 * 1000 * RetryTime);
                        OnLogChange?.Invoke(this, $"({UrlString})正在进行第{Try.ToString()}次重试.");
                    }
                    else
                    {
                        break;
                    }
                }

                // Polled before every request, the first included. A cancel returns rs as it
                // stands, with whatever result code the last failure left.
                var Cancel = false;
                OnCancel?.Invoke(this, out Cancel);

                if (Cancel)
                {
                    break;
                }
                web.Referer = "https://www.baidu.com";
                DotNet4.Utilities.HttpResult hr = web.Get(UrlString, Cookie);
                // A 302 makes the loop wait 10 seconds and repeat the request once inside the same
                // attempt. If the repeat is still not 200, the attempt falls to the failure branch
                // and counts toward Try.
                if (hr.StatusCode == HttpStatusCode.Found && !NoRetry)
                {
                    OnLogChange?.Invoke(this, $"({UrlString}){hr.StatusDescription}");
                    OnStateChange?.Invoke(this, $"({UrlString}){hr.StatusDescription}=>正在等待重试...");
                    this.Wait(10000);
                    OnLogChange?.Invoke(this, $"({UrlString})正在进行重试");
                    hr = web.Get(UrlString);
                }
                // Lets the UI process messages queued during the blocking request.
                Application.DoEvents();
                if (hr.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // Reads feed.all as the result count ("0" if absent) and feed.entry as the
                        // hit list. Entries without a title are skipped, and the entry url fills
                        // both SiteUrl and ClickUrl.
                        var jo = JObject.Parse(hr.Html);
                        var feed = ryCommon.JsonExt.GetJsonValue(jo, "feed", new JObject());
                        rs.ResultCount = ryCommon.JsonExt.GetJsonValue(feed, "all", "0");
                        var ja = ryCommon.JsonExt.GetJsonValue(feed, "entry", new JArray());
                        for (int i = 0; i < ja.Count; i++)
                        {
                            string title = ryCommon.JsonExt.GetJsonValue(ja[i], "title", "");
                            if (title.Length == 0) continue;
                            rs.List.Add(new SearchResultList()
                            {
                                Title = title,
                                SiteUrl = ryCommon.JsonExt.GetJsonValue(ja[i], "url", ""),
                                ClickUrl = ryCommon.JsonExt.GetJsonValue(ja[i], "url", ""),
                            });
                        }
                        rs.ResultCode = JallaNix.Common.StateCode.OK;
                        break;
                    }
                    catch (Exception err)
                    {
                        // A body that does not parse counts as a failed attempt with result code
                        // -1000; continue goes back to the retry check.
                        Try++;
                        OnLogChange?.Invoke(this, $"({UrlString})({err.Message})您的访问出错了.");
                        rs.ResultCode = -1000;
                        continue;
                    }
                }
                else
                {
                    Try++;
                    // Any other status becomes the result code, e.g. 403 for Forbidden, so the
                    // caller sees the last HTTP status if retries run out.
                    rs.ResultCode = hr.StatusCode.ToInt();
                    OnLogChange?.Invoke(this, $"({UrlString})({hr.StatusCode.ToString()}){hr.StatusDescription}  页面读取失败.");
                }
            }
            OnProgress?.Invoke(this, 1, 1);
            OnStateChange?.Invoke(this, "搜索百度完成...");
            return rs;
        }
        /// <summary>
        /// This follows the same retry rules as GetByJson.
        /// </summary>
        public SearchResult Get(Uri Url)
        {
            var rs = new SearchResult();
            var UrlString = Url.AbsoluteUri;
            int Try = 0;

            web.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/78.0.3904.108 Safari/537.36";
            OnProgress?.Invoke(this, 0, 1);
            OnStateChange?.Invoke(this, "正在进行百度搜索...");
            while (true)
            {
                if (Try > 0)
                {
                    if (Try <= 3 && !NoRetry)
                    {
                        OnLogChange?.Invoke(this, $"({UrlString}){RetryTime.ToString()}分钟后进行第{Try.ToString()}次重试.");
                        this.Wait(60 * 1000 * RetryTime);
                        OnLogChange?.Invoke(this, $"({UrlString})正在进行第{Try.ToString()}次重试.");
                    }
                    else
                    {
                        break;
                    }
                }

                var Cancel = false;
                OnCancel?.Invoke(this, out Cancel);

                if (Cancel)
                {
                    break;
                }
                web.Referer = "https://www.baidu.com";
                DotNet4.Utilities.HttpResult hr = web.Get(UrlString, Cookie);
                if (hr.StatusCode == HttpStatusCode.Found && !NoRetry)
                {
                    OnLogChange?.Invoke(this, $"({UrlString}){hr.StatusDescription}");
                    OnStateChange?.Invoke(this, $"({UrlString}){hr.StatusDescription}=>正在等待重试...");
                    this.Wait(10000);
                    OnLogChange?.Invoke(this, $"({UrlString})正在进行重试");
                    hr = web.Get(UrlString);
                }
                Application.DoEvents();
                if (hr.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 response carrying this error heading counts as a failed attempt and is
                    // retried without changing rs.
                    if (hr.Html.IndexOfEx("<div id=\"intitle\">您的访问出错了</div>") >= 0)
                    {
                        Try++;
                        OnLogChange?.Invoke(this, $"({UrlString})({hr.StatusCode.ToString()})您的访问出错了.");
                        continue;
                    }

                    // A SafeVerify result from GetHtml is retried like a failure; any other result
                    // ends the loop and is returned.
                    rs = GetHtml(hr.Html, UrlString);
                    if(rs.ResultCode==JallaNix.Common.StateCode.SafeVerify)
                    {
                        Try++;
                        continue;
                    }
                    break;
                }
                else
                {
                    Try++;
                    rs.ResultCode = hr.StatusCode.ToInt();
                    OnLogChange?.Invoke(this, $"({UrlString})({hr.StatusCode.ToString()}){hr.StatusDescription}  页面读取失败.");
                }
            }
            OnProgress?.Invoke(this, 1, 1);
            OnStateChange?.Invoke(this, "搜索百度完成...");
            return rs;
        }
        /// <summary>
        /// Parses one Baidu result page. A verification page returns SafeVerify with an empty list
        /// at once; otherwise the code is OK and the count, hits and next-page flag are read
        /// independently, so a page missing one part still yields the rest. referUrl is used only
        /// in log text and to resolve relative links.
        /// </summary>
        public SearchResult GetHtml(string html, string referUrl = "")
        {
            var rs = new SearchResult();
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);
            var ls = doc.DocumentNode.SelectNodes("//title");
            // HtmlAgilityPack's SelectNodes returns null, not an empty collection, when nothing
            // matches, which is why each result is checked before indexing.
            if (ls != null && ls.Count > 0)
            {
                if (ls[0].InnerText == "百度安全验证")
                {
                    rs.ResultCode = JallaNix.Common.StateCode.SafeVerify;
                    OnLogChange?.Invoke(this, (referUrl.Length == 0 ? "" : $"({referUrl})") + "百度安全验证,获取失败");
                    return rs;
                }
            }
            rs.ResultCode = JallaNix.Common.StateCode.OK;
            ls = doc.DocumentNode.SelectNodes("//div[contains(@class,'nums')]//span[@class='nums_text']");
            if (ls != null)
            {
                // Strips the label text, commas and the unit character, so "百度为您找到相关结果约1,230,000个"
                // becomes "1230000". The count stays a string.
                rs.ResultCount = ls[0].InnerText.Replace("搜索工具", "").Replace("百度为您找到相关结果约", "").Replace(",", "").Replace("个", "");
            }
            else
            {
                // Fallback for pages whose count sits in a span with a hint_ class.
                ls = doc.DocumentNode.SelectNodes("//span[contains(@class,'hint_')]");
                if (ls != null)
                {
                    rs.ResultCount = ls[0].InnerText.Replace("搜索工具", "").Replace("百度为您找到相关结果约", "").Replace(",", "").Replace("个", "");
                }
                else
                {
                    OnLogChange?.Invoke(this, (referUrl.Length == 0 ? "" : $"({referUrl})") + "没有找到搜索结果.");
                }
            }

            // Both ordinary result blocks and result-op blocks inside content_left count as hits.
            ls = doc.DocumentNode.SelectNodes("//div[@id='content_left']//div[contains(@class,'result c-container') or contains(@class,'result-op c-container')]");
            if (ls != null && ls.Count > 0)
            {
                for (int i = 0; i < ls.Count; i++)
                {
                    HtmlAgilityPack.HtmlDocument nd = new HtmlAgilityPack.HtmlDocument();
                    // Each hit is reloaded as its own document so the //a and //div XPaths below
                    // search only within that hit.
                    nd.LoadHtml(ls[i].InnerHtml);

                    var title = JallaNix.Common.Html.GetAttr(nd, "//a", "").Replace("\r", "").Replace("\n", "");
                    // The href is made absolute against referUrl and becomes ClickUrl.
                    var url = web.ConvertUrl(JallaNix.Common.Html.GetAttr(nd, "//a", "href"), referUrl);
                    var pageUrl = JallaNix.Common.Html.GetAttr(nd, "//div[starts-with(@class,'f13')]//a | //a[starts-with(@class,'siteLink_')]", "");
                    // A non-empty mu attribute on the hit block overrides the displayed site text.
                    var pageUrlEx = ls[i].GetAttributeValue("mu", "");
                    if(pageUrlEx.Length>0)
                    {
                        pageUrl = pageUrlEx;
                    }
                    // Display text that is not a URL is cleaned: three known site names map to
                    // fixed host names, and otherwise only the text after the last ";}" is kept,
                    // e.g. "x;}example.com" gives "example.com". A ";}" at position 0 is left as
                    // is.
                    if(!pageUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        if(pageUrl.EndsWith("示例游戏站",StringComparison.OrdinalIgnoreCase))
                        {
                            pageUrl = "games-one.example";
                        }
                        else if(pageUrl.EndsWith("样例游戏网", StringComparison.OrdinalIgnoreCase))
                        {
                            pageUrl = "games-two.example";
                        }
                        else if (pageUrl.EndsWith("演示下载站", StringComparison.OrdinalIgnoreCase))
                        {
                            pageUrl = "downloads.example";
                        }
                        else
                        {
                            int pos = pageUrl.LastIndexOf(";}", StringComparison.OrdinalIgnoreCase);
                            if (pos > 0)
                            {
                                pageUrl = pageUrl.Substring(pos + 2);
                            }
                        }
                    }
                    // Hits without a title or click URL are dropped; an empty SiteUrl is allowed.
                    if (title.Length > 0 && url.Length > 0)
                    {
                        rs.List.Add(new SearchResultList()
                        {
                            ClickUrl = url,
                            SiteUrl = pageUrl,
                            Title = title,
                        });
                    }
                }
            }

            // IsEndPage is set to false only when the pager text contains the next-page label;
            // otherwise it keeps SearchResult's default.
            ls = doc.DocumentNode.SelectNodes("//div[@id='page']");
            if (ls != null && ls.Count > 0)
            {
                if (ls[0].InnerText.Trim().IndexOfEx("下一页") >= 0)
                {
                    rs.IsEndPage = false;
                }
            }

            return rs;
        }
        #endregion
    }
}
