// Stand-in for the maker's ryc article reader (Artice), written from the project's calls: it fetches
// a page and splits it into sections under its headings.
using System.Collections.Generic;
using HtmlAgilityPack;

namespace ryc
{
    public class Artice
    {
        private readonly string html;

        /// <summary>
        /// Fetches the page at url.
        /// </summary>
        public Artice(string url)
        {
            html = new RyWeb.QuickWeb().Get(url).Html;
        }

        /// <summary>
        /// Heading → the text under it up to the next heading, in page order.
        /// </summary>
        public Dictionary<string, string> GetSection()
        {
            var dict = new Dictionary<string, string>();
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            var body = doc.DocumentNode.SelectSingleNode("//body") ?? doc.DocumentNode;
            string heading = null;
            foreach (HtmlNode node in body.Descendants())
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(node.Name, "^h[1-6]$"))
                {
                    heading = HtmlEntity.DeEntitize(node.InnerText).Trim();
                    if (!dict.ContainsKey(heading)) dict[heading] = "";
                }
                else if (heading != null && node.NodeType == HtmlNodeType.Text && !InHeading(node))
                {
                    string text = HtmlEntity.DeEntitize(node.InnerText).Trim();
                    if (text.Length > 0) dict[heading] = (dict[heading] + "\n" + text).Trim();
                }
            }
            return dict;
        }

        private static bool InHeading(HtmlNode node)
        {
            for (HtmlNode p = node.ParentNode; p != null; p = p.ParentNode)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(p.Name, "^h[1-6]$") || p.Name == "script" || p.Name == "style") return true;
            }
            return false;
        }
    }
}
