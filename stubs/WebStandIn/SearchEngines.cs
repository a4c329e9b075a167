// Stand-in for the search engines that JallaNix.SearchEngine.Engines query: Baidu (www.baidu.com, its
// tn=json form and its HTML page), mobile Baidu (m.baidu.com), mobile Sogou (wap.sogou.com), Shenma
// (m.sm.cn), Toutiao (m.toutiao.com) and 360 (www.so.com). Each lists the catalogue pages whose titles
// hold the words, paged as that engine pages, in the markup its caller reads; a query holding a word
// of "pages_refused" is answered with that word's status.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using ryCommon;

namespace WebStandIn
{
    /// <summary>
    /// Handle maps each engine's host and path to that engine's query keys and passes Search a
    /// zero-based offset, turning the one-based page numbers of Sogou, Shenma and 360 into offsets
    /// of ten per page (p=3 gives 20). Search answers a refused word with its status at once;
    /// otherwise it takes the title matches from Pages.Match, cuts out the requested page, and
    /// hands the Render delegate the offset of the next page, or -1 when no hit lies past this one.
    /// The renderers that page by number turn that offset back into a page (20 gives 3). Any other
    /// path gives null, so the dispatcher returns 404.
    /// </summary>
    public class SearchEngines : IHostHandler
    {
        /// <summary>
        /// Renders one page: the query, all its hits, the hits on this page, the offset of the next page (-1: none).
        /// </summary>
        private delegate string Render(string word, List<JObject> hits, List<JObject> shown, int next);

        public bool Serves(string host, int port)
        {
            return new[] { "www.baidu.com", "m.baidu.com", "wap.sogou.com", "m.sm.cn", "m.toutiao.com", "www.so.com" }.Contains(host);
        }

        public Response Handle(Request request)
        {
            var q = request.Query;
            switch (request.Host + request.Path)
            {
                case "www.baidu.com/s":
                    if (q["tn"] == "json") return Search(q["wd"], q["pn"].ToInt(0), Math.Min(q["rn"].ToInt(10), 50), BaiduJson, "application/json; charset=utf-8");
                    return Search(q["wd"], q["pn"].ToInt(0), Math.Min(q["rn"].ToInt(10), 50), BaiduHtml);
                case "m.baidu.com/s":
                    return Search(q["word"], q["pn"].ToInt(0), 10, MBaidu);
                case "wap.sogou.com/web/searchList.jsp":
                    return Search(q["keyword"], (q["p"].ToInt(1) - 1) * 10, 10, Sogou);
                case "m.sm.cn/s":
                    return Search(q["q"], (q["page"].ToInt(1) - 1) * 10, 10, Shenma);
                case "m.toutiao.com/search":
                    return Search(q["keyword"], q["offset"].ToInt(0), 10, Toutiao);
                case "www.so.com/s":
                    return Search(q["q"], (q["pn"].ToInt(1) - 1) * 10, 10, So360);
            }
            return null;
        }

        private static Response Search(string word, int start, int size, Render render, string contentType = "text/html; charset=utf-8")
        {
            word = word ?? "";
            int refused = Pages.Refused(word);
            if (refused != 0) return Response.Text("<html><body><h1>" + refused + "</h1></body></html>", status: refused);
            List<JObject> hits = Pages.Match(word);
            start = Math.Max(start, 0);
            List<JObject> shown = hits.Skip(start).Take(size).ToList();
            return Response.Text(render(word, hits, shown, hits.Count > start + size ? start + size : -1), contentType);
        }

        private static string H(string text) => Pages.Html(text);

        private static string U(string text) => HttpUtility.UrlEncode(text, Encoding.UTF8);

        private static string Show(string url) => url.Substring(url.IndexOf("//", StringComparison.Ordinal) + 2);

        private static string BaiduJson(string word, List<JObject> hits, List<JObject> shown, int next)
        {
            var entry = new JArray(shown.Select(p => new JObject { { "title", Pages.Title(p) }, { "url", Pages.Url(p) }, { "abs", "" } }));
            return new JObject { { "feed", new JObject { { "all", hits.Count.ToString() }, { "entry", entry } } } }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static string BaiduHtml(string word, List<JObject> hits, List<JObject> shown, int next)
        {
            var sb = new StringBuilder("<html><head><title>" + H(word) + "_百度搜索</title></head><body>\n");
            sb.Append(hits.Count > 0 ? "<div class=\"nums\"><span class=\"nums_text\">百度为您找到相关结果约" + hits.Count.ToString("N0", CultureInfo.InvariantCulture) + "个</span></div>\n"
                : "<div class=\"nors\"><p>抱歉没有找到与“" + H(word) + "”相关的网页。</p></div>\n");
            sb.Append("<div id=\"content_left\">\n");
            foreach (var p in shown)
            {
                sb.Append("<div class=\"result c-container\" mu=\"" + H(Pages.Url(p)) + "\"><h3 class=\"t\"><a href=\"" + H(Pages.Url(p)) + "\">" + H(Pages.Title(p))
                    + "</a></h3><div class=\"f13\"><a class=\"c-showurl\">" + H(Show(Pages.Url(p))) + "</a></div></div>\n");
            }
            sb.Append("</div>\n<div id=\"page\">");
            if (next >= 0) sb.Append("<a class=\"n\" href=\"/s?wd=" + U(word) + "&amp;pn=" + next + "\">下一页 &gt;</a>");
            return sb.Append("</div></body></html>").ToString();
        }

        private static string MBaidu(string word, List<JObject> hits, List<JObject> shown, int next)
        {
            var sb = new StringBuilder("<html><head><title>" + H(word) + " - 百度</title></head><body><div id=\"results\">\n");
            foreach (var p in shown)
            {
                sb.Append("<div class=\"c-result result\" data-log=\"{'mu':'" + H(Pages.Url(p)) + "'}\"><article rl-link-href=\"" + H(Pages.Url(p))
                    + "\"><div data-module=\"title\"><span class=\"c-title-text\">" + H(Pages.Title(p)) + "</span></div></article></div>\n");
            }
            sb.Append("</div>\n");
            if (next >= 0) sb.Append("<div class=\"new-pagenav\"><a href=\"/s?word=" + U(word) + "&amp;pn=" + next + "\">下一页</a></div>");
            return sb.Append("</body></html>").ToString();
        }

        private static string Sogou(string word, List<JObject> hits, List<JObject> shown, int next)
        {
            var sb = new StringBuilder("<html><head><title>" + H(word) + " - 搜狗搜索</title></head><body><div class=\"results\">\n");
            foreach (var p in shown)
            {
                sb.Append("<div class=\"vrResult\"><h3 class=\"vr-tit\"><a href=\"" + H(Pages.Url(p)) + "\">" + H(Pages.Title(p))
                    + "</a></h3><div class=\"clickurl\">" + H(new Uri(Pages.Url(p)).Host) + "</div></div>\n");
            }
            sb.Append("</div>\n");
            if (next >= 0) sb.Append("<a id=\"ajax_next_page\" href=\"/web/searchList.jsp?keyword=" + U(word) + "&amp;p=" + (next / 10 + 1) + "\">加载更多</a>");
            return sb.Append("</body></html>").ToString();
        }

        private static string Shenma(string word, List<JObject> hits, List<JObject> shown, int next)
        {
            var sb = new StringBuilder("<html><head><title>" + H(word) + " - 神马搜索</title></head><body><div id=\"results\">\n");
            for (int i = 0; i < shown.Count; i++)
            {
                sb.Append("<div id=\"sc_" + i + "\" class=\"sc c-container\"><a href=\"" + H(Pages.Url(shown[i])) + "\"><span c-bind=\"data.text\">"
                    + H(Pages.Title(shown[i])) + "</span></a></div>\n");
            }
            sb.Append("</div>\n");
            if (next >= 0) sb.Append("<div class=\"pager\"><a href=\"/s?q=" + U(word) + "&amp;page=" + (next / 10 + 1) + "\">下一页</a></div>");
            return sb.Append("</body></html>").ToString();
        }

        private static string Toutiao(string word, List<JObject> hits, List<JObject> shown, int next)
        {
            var sb = new StringBuilder("<html><head><title>" + H(word) + " - 头条搜索</title></head><body><div id=\"results\">\n");
            foreach (var p in shown)
            {
                string crParams = new JObject { { "url", Pages.Url(p) }, { "title", Pages.Title(p) } }.ToString(Newtonsoft.Json.Formatting.None);
                sb.Append("<div class=\"result-content\" cr-params=\"" + H(crParams) + "\"><div class=\"word-line\">" + H(Pages.Title(p)) + "</div></div>\n");
            }
            sb.Append("</div>\n");
            if (next >= 0) sb.Append("<a class=\"more\" href=\"/search?keyword=" + U(word) + "&amp;offset=" + next + "\">加载更多</a>");
            return sb.Append("</body></html>").ToString();
        }

        private static string So360(string word, List<JObject> hits, List<JObject> shown, int next)
        {
            var sb = new StringBuilder("<html><head><title>" + H(word) + "_360搜索</title></head><body><div id=\"main\"><ul class=\"result\">\n");
            foreach (var p in shown)
            {
                sb.Append("<li class=\"res-list\"><h3 class=\"res-title\"><a href=\"" + H(Pages.Url(p)) + "\" data-mdurl=\"" + H(Pages.Url(p)) + "\">"
                    + H(Pages.Title(p)) + "</a></h3></li>\n");
            }
            sb.Append("</ul>\n<div id=\"page\">");
            if (next >= 0) sb.Append("<a id=\"snext\" href=\"/s?q=" + U(word) + "&amp;pn=" + (next / 10 + 1) + "\">下一页</a>");
            return sb.Append("</div></div></body></html>").ToString();
        }
    }
}
