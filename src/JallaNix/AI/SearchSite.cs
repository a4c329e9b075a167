/*
 * Looks a software name up on eight download sites and keeps only the first result link from each.
 * Search calls the site methods in a fixed order and joins their lists, so the result holds zero
 * to eight SearchInfo items in call order. Each site method builds a search URL from the encoded
 * name, fetches it with a new QuickWeb, parses the HTML with HtmlAgilityPack and selects result
 * items by XPath. It then reparses the first item alone and reads its first anchor. The section
 * fields are left empty.
 */
using System.Collections.Generic;
using System.Text;
using RyWeb;
using ryCommonDb;
using ryc;
using JallaNix.Common;
namespace JallaNix.AI
{
    public class SearchSite
    {
        /// <summary>
        /// The sites are queried one after another on the calling thread, and the call order here,
        /// not the order of the declarations below, sets the order of the returned items. A site
        /// with no match adds an empty list.
        /// </summary>
        public static List<SearchInfo> Search(string name)
        {
            List<SearchInfo> list = new List<SearchInfo>();

            list.AddRange(Search_cr173(name));//西西软件园
            list.AddRange(Search_pc6(name));//PC6
            list.AddRange(Search_3322cc(name));//3322软件下载站
            list.AddRange(Search_orsoon(name));//软件先锋
            list.AddRange(Search_ddooo(name));//多多软件站
            list.AddRange(Search_9553(name));//9553下载
            list.AddRange(Search_sdbeta(name));//闪电下载吧
            list.AddRange(Search_DownKuai(name));//当快软件园
            return list;
        }


        /// <summary>
        /// 当快软件园
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<SearchInfo> Search_DownKuai(string name)
        {
            // The list holds one item when a result and an anchor are found and is empty
            // otherwise; every site method in this class returns this same zero-or-one shape.
            List<SearchInfo> list = new List<SearchInfo>();
            QuickWeb qw = new QuickWeb();
            // The name goes through UrlEncode with UTF-8 before it is appended as the keyword
            // query value.
            DotNet4.Utilities.HttpResult HR = qw.Get("https://search.downkuai.com/Search.html?keyword=" + qw.UrlEncode(name, Encoding.UTF8));
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(HR.Html);
            // Entries are the li elements under a ul whose class attribute equals exactly
            // sf_inneList. HtmlAgilityPack returns null rather than an empty collection when
            // nothing matches, which is why null is checked first.
            var nodes = doc.DocumentNode.SelectNodes("//ul[@class='sf_inneList']//li");
            if (nodes != null && nodes.Count > 0)
            {
                // The first entry is reparsed as its own document because in HtmlAgilityPack an
                // XPath starting with // searches the whole document even when run from a node;
                // without this, //a could return an anchor from the page header.
                var doc1 = new HtmlAgilityPack.HtmlDocument();
                doc1.LoadHtml(nodes[0].InnerHtml);
                var nodes1 = doc1.DocumentNode.SelectNodes("//a");
                if (nodes1 != null && nodes1.Count > 0)
                {
                    // The title is the anchor's inner HTML converted to text. The url is the raw
                    // href, or an empty string when href is absent, so a relative link is kept
                    // exactly as written.
                    list.Add(new SearchInfo()
                    {
                        site_name = "当快软件园",
                        name = HtmlToText.ConvertHtml(nodes1[0].InnerHtml),
                        url = nodes1[0].GetAttributeValue("href", "")
                    });
                }
            }

            return list;
        }


        /// <summary>
        /// 闪电下载吧
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<SearchInfo> Search_sdbeta(string name)
        {
            List<SearchInfo> list = new List<SearchInfo>();
            QuickWeb qw = new QuickWeb();
            // Besides the encoded name, the query fixes pd=soft, and the request goes over plain
            // http.
            DotNet4.Utilities.HttpResult HR = qw.Get("http://www.sd124.com/plus/search.php?q=" + qw.UrlEncode(name, Encoding.UTF8) + "&pd=soft");
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(HR.Html);
            // The class test is an exact string comparison, so only a div whose class is precisely
            // "list sort" matches; the same classes in another order or with an extra class would
            // yield no hits.
            var nodes = doc.DocumentNode.SelectNodes("//div[@class='list sort']//h1");
            if (nodes != null && nodes.Count > 0)
            {
                var doc1 = new HtmlAgilityPack.HtmlDocument();
                doc1.LoadHtml(nodes[0].InnerHtml);
                var nodes1 = doc1.DocumentNode.SelectNodes("//a");
                if (nodes1 != null && nodes1.Count > 0)
                {
                    list.Add(new SearchInfo()
                    {
                        site_name = "闪电下载吧",
                        name = HtmlToText.ConvertHtml(nodes1[0].InnerHtml),
                        url = nodes1[0].GetAttributeValue("href", "")
                    });
                }
            }

            return list;
        }


        /// <summary>
        /// 西西软件园
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<SearchInfo> Search_cr173(string name)
        {
            List<SearchInfo> list = new List<SearchInfo>();
            QuickWeb qw = new QuickWeb();
            DotNet4.Utilities.HttpResult HR = qw.Get("https://so.cr173.com/sousuo/pc/?k=" + qw.UrlEncode(name, Encoding.UTF8));
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(HR.Html);
            // Only dl elements with class down inside the element with id result are taken, and
            // only the first of them is used, so the pick follows the site's own ranking.
            var nodes = doc.DocumentNode.SelectNodes("//div[@id='result']//dl[@class='down']");
            if (nodes != null && nodes.Count > 0)
            {
                var doc1 = new HtmlAgilityPack.HtmlDocument();
                doc1.LoadHtml(nodes[0].InnerHtml);
                var nodes1 = doc1.DocumentNode.SelectNodes("//a");
                if (nodes1 != null && nodes1.Count > 0)
                {
                    list.Add(new SearchInfo()
                    {
                        site_name = "西西软件园",
                        name = HtmlToText.ConvertHtml(nodes1[0].InnerHtml),
                        url = nodes1[0].GetAttributeValue("href", "")
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// PC6下载
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<SearchInfo> Search_pc6(string name)
        {
            List<SearchInfo> list = new List<SearchInfo>();
            QuickWeb qw = new QuickWeb();
            // Unlike the other sites, the name is encoded with Encoding.Default, which is the
            // system ANSI code page on .NET Framework and UTF-8 on .NET Core, so the bytes sent
            // for a Chinese name depend on the runtime.
            DotNet4.Utilities.HttpResult HR = qw.Get("https://s.pc6.com/?k=" + qw.UrlEncode(name, Encoding.Default));
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(HR.Html);
            // Entries are the dt elements of the dl whose id is result; the first dt's first
            // anchor supplies both title and link.
            var nodes = doc.DocumentNode.SelectNodes("//dl[@id='result']//dt");
            if (nodes != null && nodes.Count > 0)
            {
                var doc1 = new HtmlAgilityPack.HtmlDocument();
                doc1.LoadHtml(nodes[0].InnerHtml);
                var nodes1 = doc1.DocumentNode.SelectNodes("//a");
                if (nodes1 != null && nodes1.Count > 0)
                {
                    list.Add(new SearchInfo()
                    {
                        site_name = "PC6下载站",
                        name = HtmlToText.ConvertHtml(nodes1[0].InnerHtml),
                        url = nodes1[0].GetAttributeValue("href", "")
                    });
                }
            }

            return list;
        }


        /// <summary>
        /// 3322软件下载站
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<SearchInfo> Search_3322cc(string name)
        {
            List<SearchInfo> list = new List<SearchInfo>();
            QuickWeb qw = new QuickWeb();
            DotNet4.Utilities.HttpResult HR = qw.Get("https://s.32r.com/search?wd=" + qw.UrlEncode(name, Encoding.UTF8));
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(HR.Html);
            // The path matches li elements at any depth below any ul inside the result box, so a
            // nested list could also contribute items and change which li comes first.
            var nodes = doc.DocumentNode.SelectNodes("//div[@class='srch_rsltbox']//ul//li");
            if (nodes != null && nodes.Count > 0)
            {
                var doc1 = new HtmlAgilityPack.HtmlDocument();
                doc1.LoadHtml(nodes[0].InnerHtml);
                var nodes1 = doc1.DocumentNode.SelectNodes("//a");
                if (nodes1 != null && nodes1.Count > 0)
                {
                    list.Add(new SearchInfo()
                    {
                        site_name = "3322软件下载站",
                        name = HtmlToText.ConvertHtml(nodes1[0].InnerHtml),
                        url = nodes1[0].GetAttributeValue("href", "")
                    });
                }
            }
            return list;
        }



        /// <summary>
        /// 软件先锋
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<SearchInfo> Search_orsoon(string name)
        {
            List<SearchInfo> list = new List<SearchInfo>();
            QuickWeb qw = new QuickWeb();
            // The encoded name is placed in the URL path with the fixed suffix _1_1.html rather
            // than in a query string.
            DotNet4.Utilities.HttpResult HR = qw.Get("https://soft.macxf.com/search/" + qw.UrlEncode(name, Encoding.UTF8) + "_1_1.html");
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(HR.Html);
            // Hits are li elements inside a div with class box-bg, which must itself lie inside
            // the section with class result-wrap.
            var nodes = doc.DocumentNode.SelectNodes("//section[@class='result-wrap']//div[@class='box-bg']//li");
            if (nodes != null && nodes.Count > 0)
            {
                var doc1 = new HtmlAgilityPack.HtmlDocument();
                doc1.LoadHtml(nodes[0].InnerHtml);
                var nodes1 = doc1.DocumentNode.SelectNodes("//a");
                if (nodes1 != null && nodes1.Count > 0)
                {
                    list.Add(new SearchInfo()
                    {
                        site_name = "软件先锋",
                        name = HtmlToText.ConvertHtml(nodes1[0].InnerHtml),
                        url = nodes1[0].GetAttributeValue("href", "")
                    });
                }
            }
            return list;
        }


        /// <summary>
        /// 多多软件站
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<SearchInfo> Search_ddooo(string name)
        {
            List<SearchInfo> list = new List<SearchInfo>();
            QuickWeb qw = new QuickWeb();
            // The search URL is kept in a variable because it is passed again below as the second
            // argument to ConvertUrl.
            string url = "http://search.ddooo.com/pc/" + qw.UrlEncode(name, Encoding.UTF8) + "_1_1_1.html";
            DotNet4.Utilities.HttpResult HR = qw.Get(url);
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(HR.Html);
            var nodes = doc.DocumentNode.SelectNodes("//div[@id='dnrj']//li");
            if (nodes != null && nodes.Count > 0)
            {
                var doc1 = new HtmlAgilityPack.HtmlDocument();
                doc1.LoadHtml(nodes[0].InnerHtml);
                var nodes1 = doc1.DocumentNode.SelectNodes("//a");
                if (nodes1 != null && nodes1.Count > 0)
                {
                    // Unlike the first six site methods, this one passes the href through
                    // ConvertUrl together with the search page URL before storing it.
                    list.Add(new SearchInfo()
                    {
                        site_name = "多多软件站",
                        name = HtmlToText.ConvertHtml(nodes1[0].InnerHtml),
                        url = qw.ConvertUrl(nodes1[0].GetAttributeValue("href", ""), url)
                    });
                }
            }
            return list;
        }


        /// <summary>
        /// 9553下载
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<SearchInfo> Search_9553(string name)
        {
            List<SearchInfo> list = new List<SearchInfo>();
            QuickWeb qw = new QuickWeb();
            // The encoded name sits in the path under /search/all/ with a .html suffix, and the
            // same URL is handed to ConvertUrl below.
            string url = "http://www.9553.com/search/all/" + qw.UrlEncode(name, Encoding.UTF8) + ".html";
            DotNet4.Utilities.HttpResult HR = qw.Get(url);
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(HR.Html);
            var nodes = doc.DocumentNode.SelectNodes("//ul[@id='li-change-color']//li");
            if (nodes != null && nodes.Count > 0)
            {
                var doc1 = new HtmlAgilityPack.HtmlDocument();
                doc1.LoadHtml(nodes[0].InnerHtml);
                var nodes1 = doc1.DocumentNode.SelectNodes("//a");
                if (nodes1 != null && nodes1.Count > 0)
                {
                    list.Add(new SearchInfo()
                    {
                        site_name = "9553下载",
                        name = HtmlToText.ConvertHtml(nodes1[0].InnerHtml),
                        url = qw.ConvertUrl(nodes1[0].GetAttributeValue("href", ""), url)
                    });
                }
            }
            return list;
        }
    }
}
