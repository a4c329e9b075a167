// Stand-in for the download portals that JallaNix.AI.SearchSite searches (cr173, pc6, 32r, macxf,
// ddooo, 9553, sd124, downkuai). A portal's search page lists the catalogue pages of its own site whose
// titles hold the name first, in its own markup (the name highlighted where the portal does so, links
// relative where it gives them so), then a list of the site's other downloads.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    public class Portals : IHostHandler
    {
        private class Portal
        {
            public string Host, Domain;
            /// <summary>
            /// The search path: the query key after '?', or a pattern whose group 1 is the name.
            /// </summary>
            public string Search;
            /// <summary>
            /// The result list ({0}: its items) and one item ({0}: link, {1}: title).
            /// </summary>
            public string List, Item;
            public string Highlight = "{0}";
            public bool Relative;
        }

        private static readonly Portal[] portals =
        {
            new Portal { Host = "so.cr173.com", Domain = "cr173.com", Search = "/sousuo/pc/?k", Highlight = "<em>{0}</em>",
                List = "<div id=\"result\">{0}</div>", Item = "<dl class=\"down\"><dt><a href=\"{0}\" target=\"_blank\">{1}</a></dt></dl>" },
            new Portal { Host = "s.pc6.com", Domain = "pc6.com", Search = "/?k", List = "<dl id=\"result\">{0}</dl>", Item = "<dt><a href=\"{0}\">{1}</a></dt>" },
            new Portal { Host = "s.32r.com", Domain = "32r.com", Search = "/search?wd", List = "<div class=\"srch_rsltbox\"><ul>{0}</ul></div>", Item = "<li><a href=\"{0}\">{1}</a></li>" },
            new Portal { Host = "soft.macxf.com", Domain = "macxf.com", Search = "^/search/(.+)_1_1\\.html$",
                List = "<section class=\"result-wrap\"><div class=\"box-bg\"><ul>{0}</ul></div></section>", Item = "<li><a href=\"{0}\">{1}</a></li>" },
            new Portal { Host = "search.ddooo.com", Domain = "ddooo.com", Search = "^/pc/(.+)_1_1_1\\.html$", Relative = true,
                List = "<div id=\"dnrj\"><ul>{0}</ul></div>", Item = "<li><a href=\"{0}\">{1}</a></li>" },
            new Portal { Host = "www.9553.com", Domain = "9553.com", Search = "^/search/all/(.+)\\.html$", Relative = true, Highlight = "<font color=\"red\">{0}</font>",
                List = "<ul id=\"li-change-color\">{0}</ul>", Item = "<li><a href=\"{0}\">{1}</a></li>" },
            new Portal { Host = "www.sd124.com", Domain = "sd124.com", Search = "/plus/search.php?q", List = "<div class=\"list sort\">{0}</div>", Item = "<h1><a href=\"{0}\">{1}</a></h1>" },
            new Portal { Host = "search.downkuai.com", Domain = "downkuai.com", Search = "/Search.html?keyword", List = "<ul class=\"sf_inneList\">{0}</ul>", Item = "<li><a href=\"{0}\">{1}</a></li>" },
        };

        public bool Serves(string host, int port)
        {
            return portals.Any(p => p.Host == host);
        }

        public Response Handle(Request request)
        {
            Portal portal = portals.First(p => p.Host == request.Host);
            string name;
            int q = portal.Search.IndexOf('?');
            if (q > 0)
            {
                if (request.Path != portal.Search.Substring(0, q)) return null;
                name = request.Query[portal.Search.Substring(q + 1)] ?? "";
            }
            else
            {
                Match m = Regex.Match(request.Path, portal.Search);
                if (!m.Success) return null;
                name = HttpUtility.UrlDecode(m.Groups[1].Value, Encoding.UTF8);
            }
            name = name.Trim();
            var own = Pages.All.Where(p => new Uri(Pages.Url(p)).Host.EndsWith(portal.Domain)).ToList();
            var hits = own.Where(p => name.Length > 0 && Pages.Title(p).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            string items = string.Concat(hits.Select(p => string.Format(portal.Item, Link(portal, p), Mark(portal, Pages.Title(p), name))));
            string others = string.Concat(own.Except(hits).Take(5).Select(p => "<li><a href=\"" + Link(portal, p) + "\">" + Pages.Html(Pages.Title(p)) + "</a></li>"));
            return Response.Text("<html><head><meta charset=\"utf-8\"><title>" + Pages.Html(name) + " 搜索结果</title></head><body>\n"
                + string.Format(portal.List, items) + "\n<div class=\"hot\"><h3>热门下载</h3><ul>" + others + "</ul></div></body></html>");
        }

        /// <summary>
        /// The page's link as the portal writes it: absolute, or relative to its search page.
        /// </summary>
        private static string Link(Portal portal, JObject page)
        {
            var uri = new Uri(Pages.Url(page));
            if (!portal.Relative) return Pages.Html(uri.AbsoluteUri);
            return Pages.Html(uri.Host == portal.Host ? uri.PathAndQuery : "//" + uri.Host + uri.PathAndQuery);
        }

        private static string Mark(Portal portal, string title, string name)
        {
            int i = title.IndexOf(name, StringComparison.OrdinalIgnoreCase);
            return Pages.Html(title.Substring(0, i)) + string.Format(portal.Highlight, Pages.Html(title.Substring(i, name.Length))) + Pages.Html(title.Substring(i + name.Length));
        }
    }
}
