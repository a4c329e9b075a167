/*
 * Looks up Android apps by scraping apkpure web pages. A search page gives a list of candidate
 * entries, and a per-package download page gives one detailed entry. GetResList parses the search
 * HTML into TargetRes items: a featured first hit is read from data-dt-* attributes, and the
 * remaining hits come from the app list. GetRes narrows this to an exact name match and returns
 * the first one. GetResByPkgName reads the download page, flags XAPK packages and, unless
 * LittleGet is set, extracts the change log and passes its lines that are not Chinese through
 * translation engines in turn. All requests go through the one QuickWeb instance in the web field,
 * and its proxy is set before each request.
 */
using DotNet4.Utilities;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RyWeb;
using ryCommon;
using System;
using System.Collections.Generic;

using JallaNix;
using JallaNix.API;
using System.Web;
using System.ServiceProcess;
using System.Web.UI;
using System.Net;

namespace Interface.TargetGet
{
    /// <summary>
    /// 扫描apkpure网获取资源信息
    /// </summary>
    public class AppApkPure_Old : ITargetGet
    {
        /// <summary>
        /// Fixed identity values exposed through ITargetGet.
        /// </summary>
        public string Id { get; } = "apkpure";
        public string Name { get; } = "apkpure";
        public string Desc { get; } = "扫描apkpure网获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;

        /// <summary>
        /// When true, GetResByPkgName skips the change-log extraction and translation, so
        /// NewFeature is left unset.
        /// </summary>
        public bool LittleGet { get; set; } = false;

        /// <summary>
        /// One HTTP client is shared by every request of this instance, so a proxy set by one
        /// method stays in place for the next call.
        /// </summary>
        private QuickWeb web = new QuickWeb();

        
        public int IsAbroadSite { get; set; } = 0;
        public int ResType { get; set; } = 0;
        public bool UseTran { get; set; } = false;
        /// <summary>
        /// 获取资源列表
        /// <param name="keyword">资源的关键字</param>
        /// </summary>
        public TargetResResult GetResList(string keyword,bool only_samename) {
            TargetResResult rt = new TargetResResult();
            web.ProxyIp = "192.168.1.253:1088";
            // The keyword is URL-encoded so that spaces and non-ASCII characters survive in the
            // query string.
            HttpResult html = web.Get("https://apkpure.net/cn/search?q=" + web.UrlEncode(keyword));
            // Only a 200 response is parsed. Any other status goes to the error branch below.
            if (html.StatusCode == System.Net.HttpStatusCode.OK)
            {
                rt.SiteOk = true;
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(html.Html);
                // The featured first result is a div carrying both the 'first' and 'sa-all-div'
                // classes. Its package, version and size come from data-dt-* attributes rather
                // than from child text.
                var node_first = doc.DocumentNode.SelectNodes("//div[contains(@class,'first') and contains(@class,'sa-all-div')]");
                if (node_first != null && node_first.Count > 0)
                {
                    // The package name from data-dt-app also builds the download link, e.g.
                    // package a.b gives .../b/APK/a.b?version=latest. An empty attribute gives a
                    // link with no package in it.
                    var pkg= node_first[0].GetAttributeValue("data-dt-app", "");
                    TargetRes first= new TargetRes()
                    {
                        appId = "",
                        SiteOk = true,
                        ResName = node_first[0].GetAttr("//div[@class='brand-info-top']//p[@class='p1']/text()[2] | //div[@class='info']//p[@class='p1']/text()","", "").Trim(),
                        pkgName = pkg,
                        ApkDownUrl = "https://d.apkpure.com/b/APK/" + pkg + "?version=latest",
                        ResVer = node_first[0].GetAttributeValue("data-dt-version", ""),
                        NewFeature = "",
                        authorName = node_first[0].GetAttr("//div[@class='brand-info-top' or @class='info']//p[@class='p2']/text()", "", ""),
                        IconUrl = node_first[0].GetAttr("//img[@class='icon' or @class='first-info-img']", "src",""),
                        PrivacyAgreement = "",
                        ApkPublishTime =0,
                        FileSize = node_first[0].GetAttributeValue("data-dt-filesize","0").ToInt64(),
                        TargetUrl =web.ConvertUrl(node_first[0].GetAttr("//a","href",""), "https://apkpure.com/cn")
                    };
                    // The first hit is added to the list (with only_samename, only when its name
                    // equals the keyword), but it is only marked IsOk when a name was found.
                    if (first.ResName.Length > 0)
                    {
                        first.IsOk = true;
                    }
                    if (!only_samename || first.ResName == keyword)
                    {
                        rt.List.Add(first);
                    }
                }

                // The other results are li items under any element whose class contains
                // 'app-list'. Their package name is taken from the last segment of their link
                // path.
                var nodes = doc.DocumentNode.SelectNodes("//div[contains(@class,'app-list')]//li");
                if (nodes != null && nodes.Count > 0)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        HtmlNode node = nodes[i];
                        // Trailing slashes are removed first so the last segment is the package,
                        // e.g. '/cn/name/com.x.y/' gives 'com.x.y'.
                        string pkgname = node.GetAttr("//a", "href", "").TrimEnd('/');
                        int n = pkgname.LastIndexOf("/");
                        // n > 0 needs a slash after the first character. A href with no slash, or
                        // with only a leading one, gives an empty package.
                        if (n > 0)
                        {
                            pkgname = pkgname.Substring(n + 1);
                        }
                        else
                        {
                            pkgname = "";
                        }
                        // Lazy-loaded images keep their address in data-src. src is used only when
                        // data-src is missing or empty.
                        string iconurl = node.GetAttr("//img","data-src","");
                        if (iconurl.Length == 0)
                        {
                            iconurl = node.GetAttr("//img", "src", "");
                        }

                        // List items get no version or size here. GetResByPkgName reads those from
                        // the package page.
                        TargetRes one = new TargetRes
                        {
                            appId = "",
                            SiteOk = true,
                            ResName = node.GetAttr("//div[@class='r']//p[@class='p1']/text()","","").Trim(),
                            pkgName = pkgname,
                            ApkDownUrl = "https://d.apkpure.com/b/APK/" + pkgname + "?version=latest",
                            ResVer = "",
                            NewFeature = "",
                            authorName = node.GetAttr("//div[@class='r']//p[@class='p2']/text()", "", "").Trim(),
                            IconUrl = web.ConvertUrl(iconurl, "https://apkpure.com/cn"),
                            PrivacyAgreement = "",
                            ApkPublishTime =0 ,
                            FileSize = 0,
                            TargetUrl = web.ConvertUrl(node.GetAttr("//a", "href", ""), "https://apkpure.com/cn"),
                        };
                        // With only_samename, any entry whose trimmed name differs from the
                        // keyword is skipped, and that includes a difference in letter case alone.
                        if (only_samename && one.ResName != keyword)
                        {
                            continue;
                        }
                        // Unlike the first hit, list items without a name are not added at all.
                        if (one.ResName.Length > 0)
                        {
                            one.IsOk = true;
                            rt.List.Add(one);
                        }
                    }
                    // The list may already hold the first hit, so IsOk becomes true if either the
                    // first hit or the list items added an entry.
                    if (rt.List.Count > 0)
                    {
                        rt.IsOk = true;
                    }
                    if (!rt.IsOk)
                    {
                        rt.StateMsg = "没有找到完全匹配项";
                    }
                }
            }
            else
            {
                // A 404 means the site answered, so SiteOk is set while GetError still marks the
                // lookup as failed.
                if (html.StatusCode == HttpStatusCode.NotFound)
                {
                    rt.SiteOk = true;
                }
                rt.GetError = true;
                rt.IsOk = false;
                rt.StateMsg = html.StatusDescription;
            }
            return rt;
        }
        /// <summary>
        /// Overload that keeps every match regardless of name.
        /// </summary>
        public TargetResResult GetResList(string keyword)
        {

            return this.GetResList(keyword,false);
        }

        /// <summary>
        /// Runs the exact-name search and returns its first entry, which is the featured hit
        /// whenever that one matched.
        /// </summary>
        public TargetRes GetRes(string keyword) {
            TargetResResult resList=GetResList(keyword,true);
            if (resList.IsOk&& resList.List.Count>0)
            {
                return resList.List[0];
            }
            // The failure entry carries SiteOk from the search, so a caller can tell an
            // unreachable site from a missing app.
            return new TargetRes() { IsOk = false, SiteOk = resList.SiteOk, StateMsg = "没有找到完全匹配项" };
        }

        /// <summary>
        /// The download page URL is built from the package name alone. appid is not used in the
        /// request and is only copied into the result.
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName,string appid)
        {
            TargetRes rt = new TargetRes();
            web.ProxyIp = "192.168.1.253:1088";
            string url = "https://apkpure.net/cn/"+pkgName+"/download";
            
            HttpResult html = web.Get(url);
            if (html.StatusCode == System.Net.HttpStatusCode.OK)
            {
                rt.SiteOk = true;
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(html.Html);
                // When the body's data-dt-apkid value contains /XAPK/, the package is flagged as
                // XAPK and no APK link is built below.
                string apkId= doc.GetAttr("//body[@class='down-pos-bottom']", "data-dt-apkid","");
                if (apkId.IndexOfEx("/XAPK/") >= 0)
                {
                    rt.IsXApk = true;
                }

                // Spaces are stripped from the size attribute before it is converted to a number.
                rt.FileSize = doc.GetAttr("//body[@class='down-pos-bottom']", "data-dt-filesize","").Replace(" ","").ToInt64();

                rt.appId = appid;
                rt.ResName = doc.GetAttr("//h1[@class='info-title']", "", "");
                // The XPath union covers two page layouts for the version text.
                rt.ResVer = doc.GetAttr("//span[@class='info-sdk']//span | //p[@class='details_sdk']//span", "", "");
                rt.pkgName = pkgName;
                if (!rt.IsXApk)
                {
                    // Only packages that are not XAPK get an APK link, so XAPK results keep
                    // ApkDownUrl at its default.
                    rt.ApkDownUrl = "https://d.cdnpure.com/b/APK/" + pkgName + "?version=latest";
                }
                if (!LittleGet)
                {
                    try
                    {
                        // The change-log block is read with '-1' in place of an attribute name and
                        // then reparsed below as HTML.
                        rt.NewFeature = doc.GetAttr("//div[@class='module change-log']//div[@class='show-more-content']", "-1", "");
                        HtmlAgilityPack.HtmlDocument doc1 = new HtmlAgilityPack.HtmlDocument();
                        // Every form of the br tag gets a CRLF in front before reparsing, so
                        // InnerText keeps the line breaks the tags stood for.
                        doc1.LoadHtml(rt.NewFeature.Replace("<br>", "\r\n<br>").Replace("<br/>", "\r\n<br>").Replace("<br />", "\r\n<br>"));
                        // Date and time paragraphs are removed so they don't end up in the
                        // change-log text.
                        var nodes1 = doc1.DocumentNode.SelectNodes("//p[@class='date' or @class='time']");
                        if (nodes1 != null)
                        {
                            for (int i = 0; i < nodes1.Count; i++)
                            {
                                nodes1[i].Remove();
                            }
                        }
                        // Entities are decoded and line breaks normalised: each CR is dropped
                        // first, then each LF becomes CRLF, so mixed endings all end as CRLF.
                        rt.NewFeature = HttpUtility.HtmlDecode(doc1.DocumentNode.InnerText).Trim().Replace("\r", "").Replace("\n", "\r\n");
                        string[] lines = rt.NewFeature.Replace("\r", "").Split('\n');
                        if (lines != null && lines.Length > 0)
                        {
                            // Translation runs only when the last line has at most two Han
                            // characters or is judged Japanese. Otherwise the CRLF text from above
                            // is kept as it is.
                            if (StrCount.GetLength(lines[lines.Length - 1]).HanziCount <= 2 || lines[lines.Length - 1].IsJapanese())
                            {
                                string reqstr = "";
                                // With start = 1 the first line is kept out of the translation and
                                // reattached in front of it later. It joins the translation (start
                                // = 0) only when it also has at most two Han characters or is
                                // Japanese.
                                int start = 1;
                                if (StrCount.GetLength(lines[0]).HanziCount <= 2 || lines[0].IsJapanese())
                                {
                                    start = 0;
                                }
                                for (int l = start; l < lines.Length; l++)
                                {
                                    if (lines[l].Length == 0)
                                    {
                                        continue;
                                    }
                                    // Lines containing 'Update Version' are left out of the text
                                    // sent for translation.
                                    if (lines[l].IndexOfEx("Update Version") >= 0)
                                    {
                                        continue;
                                    }
                                    int n=lines[l].IndexOfEx("@");
                                    if (n > 0)
                                    {
                                        if (  lines[l].IndexOfEx(".c", n) >= 0
                                            || lines[l].IndexOfEx(".top", n) >= 0
                                            || lines[l].IndexOfEx(".net", n) >= 0
                                            || lines[l].IndexOfEx(".edu", n) >= 0
                                            || lines[l].IndexOfEx(".gov", n) >= 0
                                            || lines[l].IndexOfEx(".info", n) >= 0
                                            || lines[l].IndexOfEx(".o", n) >= 0
                                            )
                                        {
                                            continue;
                                        }
                                        
                                    }
                                    // Kept lines are joined with CRLF, with no separator before
                                    // the first one.
                                    if (reqstr.Length > 0)
                                    {
                                        reqstr += "\r\n";
                                    }
                                    reqstr += lines[l];
                                }
                                if (reqstr.Length > 0)
                                {
                                    // Engines are tried in this order. The first non-empty
                                    // translation is used and ends the loop.
                                    string[] tarnset = { "youdao2", "youdao", "baidu" };
                                    for (int i = 0; i < tarnset.Length; i++)
                                    {
                                        string chs = JallaNix.API.Trans.Instance.ToChs(tarnset[i], reqstr, out string errmsg);
                                        if (chs != null && chs.Length > 0)
                                        {
                                            // When start is 1 the untranslated first line is put
                                            // in front. ASCII and full-width question marks are
                                            // stripped from the translation.
                                            rt.NewFeature = (start == 1 ? lines[0] + "\r\n" : "") + chs.Replace("?", "").Replace("？", "");
                                            break;
                                        }
                                        else
                                        {
                                            // A failed engine clears NewFeature and records its
                                            // error. If every engine fails, NewFeature ends empty
                                            // and StateMsg holds the last engine's message.
                                            rt.NewFeature = "";
                                            rt.StateMsg = errmsg;
                                            try
                                            {
                                                // Each failure is appended to trans.log. The log
                                                // goes beside the executable when its startup path
                                                // contains 'D:', and to a fixed path otherwise. Any
                                                // logging error is swallowed so it can't change the
                                                // result.
                                                if (System.Windows.Forms.Application.StartupPath.IndexOfEx("D:") >= 0)
                                                {
                                                    RyFiles.AppendAllText(System.Windows.Forms.Application.StartupPath + "\\trans.log", "时间:" + DateTime.Now.ToString() + "\r\n" + "翻译引擎:" + tarnset[i] + "\t" + "包名:" + pkgName + "\r\n" + "待翻译:\r\n" + reqstr + "\r\n" + "错误:\r\n" + errmsg + "\r\n");
                                                }
                                                else
                                                {
                                                    RyFiles.AppendAllText("D:\\pelreNia\\wwwroot\\webapi\\Bin\\trans.log", "时间:" + DateTime.Now.ToString() + "\r\n" + "翻译引擎:" + tarnset[i] + "\t" + "包名:" + pkgName + "\r\n" + "待翻译:\r\n" + reqstr + "\r\n" + "错误:\r\n" + errmsg + "\r\n");
                                                }
                                            }
                                            catch
                                            {

                                            }
                                            continue;
                                        }
                                    }

                                }
                                else
                                {
                                    // If filtering leaves nothing, no change-log text is kept.
                                    rt.NewFeature = "";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception in the change-log handling only sets StateMsg. The
                        // remaining fields are still filled below.
                        rt.StateMsg = ex.Message;
                    }
                }
                
                rt.authorName = doc.GetAttr("//span[@class='info-sdk']/text()", "", "").Trim();
                // A leading 'by ' in any letter case is removed, e.g. 'by Foo' becomes 'Foo'.
                if (rt.authorName.StartsWith("by ", StringComparison.OrdinalIgnoreCase))
                {
                    rt.authorName=rt.authorName.Substring(3);
                }
                // The icon address prefers data-src over src and is resolved against the page URL.
                string icon = doc.GetAttr("//img[@class='app-icon'] | //div[@class='apk_info']//img", "data-src", "");
                if (icon.Length == 0)
                {
                    icon = doc.GetAttr("//img[@class='app-icon'] | //div[@class='apk_info']//img", "src", "");
                }
                rt.IconUrl = web.ConvertUrl(icon, url);
                rt.PrivacyAgreement = "";
                // The publish date text is converted to a DateTime and then to a number.
                rt.ApkPublishTime = doc.GetAttr("//span[@class='date'] | //p[@class='date']", "", "").ToDateTime().ToInt64();
                rt.TargetUrl = url;
                // Success depends only on a title being found. Version, size and icon may still be
                // empty.
                if (rt.ResName.Length > 0)
                {
                    rt.IsOk = true;
                }
            }
            else
            {
                if (html.StatusCode == HttpStatusCode.NotFound)
                {
                    rt.SiteOk = true;
                }
                rt.GetError = true;
                rt.IsOk = false;
                rt.StateMsg = html.StatusDescription;
            }
            return rt;
        }
        private static DateTime Last_google_trans_time = DateTime.MinValue;
    }
}
