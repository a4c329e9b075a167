// Stand-in for the web pages of the CMS portals' sites: each download record's page (its "url") shows the
// record's content in the container of the site's template (cms.sites[host].page_template, default
// <div class="content">), then its keywords as tag links; each page host's "/" is a landing page that lists
// the records. HtRes.IsHaveContentLink reads these pages.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    public class CmsPages : IHostHandler
    {
        /// <summary>
        /// (record, its site) for every published record that has a page.
        /// </summary>
        static IEnumerable<Tuple<JObject, JObject>> Records => Cms.Sites.Properties().Select(p => (JObject)p.Value)
            .SelectMany(s => (s["content"] as JArray ?? new JArray()).Cast<JObject>().Where(r => r["url"] != null && (int?)r["status"] != 0).Select(r => Tuple.Create(r, s)));

        static Uri PageUri(JObject r) => new Uri((string)r["url"]);

        public bool Serves(string host, int port)
        {
            return Records.Any(r => PageUri(r.Item1).Host == host);
        }

        public Response Handle(Request request)
        {
            var mine = Records.Where(r => PageUri(r.Item1).Host == request.Host).ToList();
            if (request.Path == "/")
            {
                return Response.Text(Page("首页", "<ul>" + string.Concat(mine.Select(r => "<li><a href=\"" + r.Item1["url"] + "\">" + r.Item1["title"] + "</a></li>")) + "</ul>"));
            }
            var page = mine.FirstOrDefault(r => PageUri(r.Item1).AbsolutePath == request.Path);
            if (page == null) return null;
            JObject rec = page.Item1;
            string tags = "<p class=\"tag\">" + string.Concat(((string)rec["keywords"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => "<a href=\"/tag/" + k + "\">" + k + "</a>")) + "</p>";
            string template = (string)page.Item2["page_template"] ?? "<div class=\"content\">{content}</div>";
            return Response.Text(Page((string)rec["stitle"] ?? (string)rec["title"], template.Replace("{content}", rec["content"] + tags)));
        }

        static string Page(string title, string body)
        {
            return "<html><head><title>" + title + "</title></head><body><div class=\"nav\"><a href=\"/\">首页</a></div>" + body + "</body></html>";
        }
    }
}
