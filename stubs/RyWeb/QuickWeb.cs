// Stand-in for the maker's RyWeb library (QuickWeb, WebDecode, WebGet), written from the project's
// calls. QuickWeb sends real requests through DotNet4.Utilities.HttpHelper.
using System;
using System.Text;
using System.Web;
using DotNet4.Utilities;

namespace RyWeb
{
    /// <summary>
    /// Short-hand web client that keeps its settings between requests.
    /// </summary>
    public class QuickWeb
    {
        private readonly int timeout = 30000;
        private readonly int tries = 1;

        public QuickWeb()
        {
        }

        public QuickWeb(int timeout)
        {
            this.timeout = timeout;
        }

        /// <summary>
        /// <paramref name="tries"/>: how often a request that got no answer at all is sent.
        /// </summary>
        public QuickWeb(int timeout, int tries) : this(timeout)
        {
            this.tries = Math.Max(1, tries);
        }

        public string UserAgent { get; set; } = new HttpItem().UserAgent;
        public string Referer { get; set; } = "";
        /// <summary>
        /// "host:port" of a proxy; empty uses the process's proxy settings.
        /// </summary>
        public string ProxyIp { get; set; } = "";
        public bool AllowAutoRedirect { get; set; } = true;
        /// <summary>
        /// Extra header lines sent with each request.
        /// </summary>
        public string HeadText { get; set; } = "";

        public HttpResult Get(string url)
        {
            return Get(url, "");
        }

        public HttpResult Get(string url, string cookie)
        {
            return Send(url, "GET", "", "", cookie);
        }

        public HttpResult Post(string url, string postdata)
        {
            return Post(url, postdata, "");
        }

        public HttpResult Post(string url, string postdata, string cookie)
        {
            return Send(url, "POST", postdata, "application/x-www-form-urlencoded", cookie);
        }

        /// <summary>
        /// Posts a JSON text or JSON object.
        /// </summary>
        public HttpResult PostJson(string url, object json, string cookie = "")
        {
            return Send(url, "POST", json.ToString(), "application/json", cookie);
        }

        public HttpResult Head(string url)
        {
            return Send(url, "HEAD", "", "", "");
        }

        private HttpResult Send(string url, string method, string postdata, string contentType, string cookie)
        {
            HttpItem item = new HttpItem()
            {
                URL = url,
                Method = method,
                Postdata = postdata,
                ContentType = contentType,
                Cookie = cookie,
                UserAgent = UserAgent,
                Referer = Referer,
                ProxyIp = ProxyIp,
                Allowautoredirect = AllowAutoRedirect,
                HeadText = HeadText,
                Timeout = timeout,
                ReadWriteTimeout = timeout,
            };
            HttpResult result = null;
            for (int i = 0; i < tries && (result == null || result.StatusCode == 0); i++)
            {
                result = new HttpHelper().GetHtml(item);
            }
            return result;
        }

        public string UrlEncode(string text)
        {
            return WebDecode.UrlEncode(text);
        }

        public string UrlEncode(string text, Encoding encoding)
        {
            return HttpUtility.UrlEncode(text ?? "", encoding);
        }

        /// <summary>
        /// Makes a link absolute against the page it was found on.
        /// </summary>
        public string ConvertUrl(string url, string baseUrl)
        {
            if (string.IsNullOrEmpty(url)) return "";
            try
            {
                return new Uri(new Uri(baseUrl), url.Trim()).ToString();
            }
            catch
            {
                return url;
            }
        }
    }

    public static class WebGet
    {
        /// <summary>
        /// Size in bytes of the file at url, following redirects; -1 when it is not found, 0 when it
        /// cannot be read. finalUrl is the address the redirects ended at.
        /// </summary>
        public static long GetFileSize(string url, string referer, out string finalUrl)
        {
            finalUrl = "";
            HttpResult r = new QuickWeb(30000) { Referer = referer }.Head(url);
            finalUrl = r.ResponseUri;
            if (r.StatusCode == System.Net.HttpStatusCode.NotFound) return -1;
            if (r.StatusCode != System.Net.HttpStatusCode.OK) return 0;
            long.TryParse(r.Header[System.Net.HttpResponseHeader.ContentLength], out long size);
            return size;
        }
    }

    public static class WebDecode
    {
        public static string UrlEncode(string text)
        {
            return HttpUtility.UrlEncode(text ?? "", Encoding.UTF8);
        }

        /// <summary>
        /// Decodes the HTML entities of an attribute's inner text.
        /// </summary>
        public static string ConvertHtmlInner(string html)
        {
            return HttpUtility.HtmlDecode(html ?? "");
        }
    }
}
