// Stand-in for the web pages of the CMS portals' sites: each download record's page (its "url") shows the
// record's content in <div class="content">, then its keywords as tag links; each page host's "/" is a
// landing page that lists the records. HtRes.IsHaveContentLink reads these pages.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    public class CmsPages : IHostHandler
    {
        /// <summary>
        /// Every published record that has a page.
        /// </summary>
        static IEnumerable<JObject> Records => Cms.Sites.Properties().SelectMany(p => Catalogue.List(p.Value, "content")).Where(r => r["url"] != null && (int?)r["status"] != 0);

        public bool Serves(string host, int port)
        {
            return Catalogue.WithUrl(Records, host).Any();
        }

        public Response Handle(Request request)
        {
            if (request.Path == "/")
            {
                return Response.Text(Page("首页", "<ul>" + string.Concat(Catalogue.WithUrl(Records, request.Host).Select(r => "<li><a href=\"" + r["url"] + "\">" + r["title"] + "</a></li>")) + "</ul>"));
            }
            JObject rec = Catalogue.WithUrl(Records, request.Host, request.Path).FirstOrDefault();
            if (rec == null) return null;
            string tags = "<p class=\"tag\">" + string.Concat(((string)rec["keywords"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => "<a href=\"/tag/" + k + "\">" + k + "</a>")) + "</p>";
            return Response.Text(Page((string)rec["stitle"] ?? (string)rec["title"], "<div class=\"content\">" + rec["content"] + tags + "</div>"));
        }

        static string Page(string title, string body)
        {
            return "<html><head><title>" + title + "</title></head><body><div class=\"nav\"><a href=\"/\">首页</a></div>" + body + "</body></html>";
        }
    }
}
