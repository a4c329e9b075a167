// Stand-in for the web pages that the search engines and download portals list and that ryc.Artice
// reads: catalogue "pages" (url, title, sections of heading and text). A GET of a page's address renders
// its title and its sections, each text under its heading. Pages also finds the pages whose titles
// hold a query's words, and the status ("pages_refused") of a query that the search hosts refuse.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using ryCommon;

namespace WebStandIn
{
    public static class Pages
    {
        public static IEnumerable<JObject> All => Catalogue.List("pages");

        public static string Url(JObject page) => page.GetJsonValue("url");

        public static string Title(JObject page) => page.GetJsonValue("title");

        /// <summary>
        /// The pages whose titles hold every word of the query, in catalogue order.
        /// </summary>
        public static List<JObject> Match(string query)
        {
            string[] words = (query ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return All.Where(p => words.Length > 0 && words.All(w => Title(p).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
        }

        /// <summary>
        /// The status a search host answers a query holding a refused word with; 0 when none is held.
        /// </summary>
        public static int Refused(string query)
        {
            var refused = Catalogue.Data["pages_refused"] as JObject ?? new JObject();
            return refused.Properties().Where(p => (query ?? "").Contains(p.Name)).Select(p => (int)p.Value).FirstOrDefault();
        }

        public static string Html(string text) => HttpUtility.HtmlEncode(text ?? "");
    }

    public class Articles : IHostHandler
    {
        public bool Serves(string host, int port)
        {
            return Catalogue.WithUrl(Pages.All, host).Any();
        }

        public Response Handle(Request request)
        {
            JObject page = Catalogue.WithUrl(Pages.All, request.Host, request.Path).FirstOrDefault();
            if (page == null) return null;
            string title = Pages.Html(Pages.Title(page));
            var sb = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body><h1>" + title + "</h1>\n<div class=\"content\">\n");
            foreach (JObject section in Catalogue.List(page, "sections"))
            {
                sb.Append("<h2>" + Pages.Html((string)section["heading"]) + "</h2>\n");
                foreach (string line in ((string)section["text"] ?? "").Split('\n'))
                {
                    sb.Append("<p>" + Pages.Html(line) + "</p>\n");
                }
            }
            return Response.Text(sb.Append("</div></body></html>").ToString());
        }
    }
}
