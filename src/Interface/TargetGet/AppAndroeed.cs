/*
 * Scrapes the androeed site for app listings and app details and maps them onto TargetRes records
 * for the ITargetGet interface. GetResList searches by keyword and turns each result card into a
 * TargetRes whose appId is the page name without ".html". GetRes reruns that search with the
 * exact-name filter and returns the first hit. GetResByPkgName rebuilds the detail page URL from
 * that appId, or from a virtual package name, and reads the labelled info rows into a dictionary.
 * Unless LittleGet is set, it also follows one download link to find the direct APK URL. Every
 * request goes through the single QuickWeb instance held in web.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using ryCommon;
using RyWeb;
using DotNet4.Utilities;
using System.Net;
using System.Web;

namespace Interface.TargetGet
{
    /// <summary>
    /// The settable flags are read on later calls. LittleGet decides whether GetResByPkgName makes
    /// the extra download-page request.
    /// </summary>
    public class AppAndroeed : ITargetGet
    {
        public string Id { get; } = "androeed";

        public string Name { get; } = "androeed";

        public string Desc { get; } = "扫描androeed获取资源信息";

        public string Author { get; } = "welvitra";

        public int Interface_Ver { get; } = 1;

        public bool LittleGet { get; set; } = false;//是否快速获取 除了关于/信息与图标

        public int IsAbroadSite { get; set; } = 1;//用于区分国内站点或国外站点或特殊站点（更新日志是英文或中文）

        public int ResType { get; set; } = 1; //是否支持取MOD APK，如果支持，使用 TargetGet.GetResByPkgName 取MOD。0=不支持 1=支持 2=中文版 3=文件框

        public bool UseTran { get; set; } = false;  //是否使用翻译（如无翻译API，请设为FALSE）

        /// <summary>
        /// Shared by every request in this class; one GetResByPkgName call can issue two requests
        /// on it.
        /// </summary>
        RyWeb.QuickWeb web = new RyWeb.QuickWeb();

        private string GetAppId(string url)
        {
            if (url.EndsWith("/"))
            {
                // Searching backwards from Length - 2 skips the trailing slash itself, and the
                // substring length then leaves that slash off the end.
                int i = url.LastIndexOf("/", url.Length - 2);
                if (i > 0)
                {
                    return url.Substring(i + 1, url.Length - 1 - i - 1);
                }
            }
            else
            {
                int i = url.LastIndexOf("/");
                if (i > 0)
                {
                    return url.Substring(i + 1);
                }
            }
            return "";
        }

        /// <summary>
        /// Fetches the site search page for the keyword and builds one TargetRes per link under
        /// div#res. With only_samename set, a result is kept only when its cleaned title equals the
        /// keyword exactly, with case counted. A non-OK status sets GetError and puts the response
        /// body in StateMsg.
        /// </summary>
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            var r = new TargetResResult();
            var res = web.Get("https://androeed.store/index.php?m=search&f=s&w=" + web.UrlEncode(keyword));
            if (res.StatusCode == System.Net.HttpStatusCode.OK)
            {
                r.SiteOk = true;
                var hd = new HtmlAgilityPack.HtmlDocument();
                hd.LoadHtml(res.Html);
                var nodes = hd.DocumentNode.SelectNodes("//div[@id='res']/a");
                if (nodes != null && nodes.Count > 0)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        var resname = nodes[i].GetAttr("//div[@class='title']", "", "");
                        // Cuts a bracketed tag from the title, so "Foo [MOD]" becomes "Foo". The
                        // "[" must sit after index 0 and before the first "]", so a title that
                        // begins with a bracket is kept whole.
                        int i1 = resname.IndexOf("[");
                        int i2 = resname.IndexOf("]");
                        if (i1 > 0 && i1 < i2)
                        {
                            resname = resname.Substring(0, i1).TrimEnd();
                        }
                        if (only_samename)
                        {
                            if (resname != keyword)
                            {
                                continue;
                            }
                        }
                        TargetRes v = new TargetRes();

                        // Relative hrefs are resolved against the search page address.
                        var url = web.ConvertUrl(nodes[i].GetAttr("//a", "href", "").Trim(), "https://androeed.store/index.php?m=search&f=s&w=");

                        // Takes the text after the last slash and drops its last five characters:
                        // ".../files/foo.html" gives appId "foo", which GetResByPkgName turns back
                        // into the same page URL.
                        int ipos = url.LastIndexOf("/");
                        if (ipos > 0)
                        {
                            v.appId = url.Substring(ipos + 1, url.Length - ipos - 6);
                        }

                        v.SiteOk = true;
                        v.ResName = resname;
                        // vid.0.0 tells GetResByPkgName to build the page address from appId.
                        v.pkgName = "vid.0.0";
                        v.ApkDownUrl = "";

                        // Version text is cut before the last "(" and then after the first ":", so
                        // "Version: 1.2 (45)" yields " 1.2 " with its spaces kept.
                        var nd_attr1 = nodes[i].GetAttr("//div[@class='dopy']//div[contains(@class,'version')]", "", "");
                        ipos = nd_attr1.LastIndexOf("(");
                        if (ipos > 0)
                        {
                            nd_attr1 = nd_attr1.Substring(0, ipos);
                        }
                        ipos = nd_attr1.IndexOf(":");
                        if (ipos > 0)
                        {
                            nd_attr1 = nd_attr1.Substring(ipos + 1);
                        }

                        v.ResVer = nd_attr1;

                        v.NewFeature = "";
                        v.authorName = "";
                        v.IconUrl = nodes[i].GetAttr("//img", "src", "").Trim();
                        v.PrivacyAgreement = "";

                        var nd_attr3 = nodes[i].GetAttr("//div[@class='dopy']//div[contains(@class,'date')]", "", "");
                        // The text replacement is applied before the date text is parsed. Any
                        // parsed value not later than 1 Jan 2001 is then stored as 0.
                        nd_attr3 = nd_attr3.Replace("可能是", "May");
                        v.ApkPublishTime = nd_attr3.ToDateTime().ToInt64();
                        if (!(v.ApkPublishTime > new DateTime(2001, 1, 1).ToInt64()))
                        {
                            v.ApkPublishTime = 0;
                        }
                        v.FileSize = ryCommon.RyFiles.GetFileSizeBySizeStr(nodes[i].GetAttr("//div[@class='under_size']", "", ""));
                        v.TargetUrl = url;
                        // Items with an empty name are still added but keep IsOk false; the
                        // result's own IsOk depends only on the list being non-empty.
                        if (v.ResName.Length > 0)
                        {
                            v.IsOk = true;
                        }
                        r.List.Add(v);
                    }
                }
                if (r.List.Count > 0)
                {
                    r.IsOk = true;
                }
                if (!r.IsOk)
                {
                    r.StateMsg = "没有找到完全匹配项";
                }
            }
            else
            {
                r.GetError = true;
                r.IsOk = false;
                r.StateMsg = res.Html;
            }
            return r;

        }

        public TargetResResult GetResList(string keyword)
        {
            return GetResList(keyword, false);
        }


        //转换文件体积体查字符为long型文本
        private long GetHzFileSize(string filesize_str)
        {
            // Parses sizes written as "number|unit" with unit kb, mb or gb in any case, in steps
            // of 1024: "1.5|MB" gives 1.5 × 1048576 = 1572864. Empty text, a missing "|" or any
            // other unit gives 0.
            long r = 0;
            if (filesize_str.Length == 0)
            {
                r = 0;
            }
            else
            {
                var items = filesize_str.Split('|');
                if (items.Length >= 2)
                {
                    var hz = items[1].ToLower();
                    if (hz == "kb")
                    {
                        r = (items[0].ToDouble() * 1024).ToInt64();
                    }
                    else if (hz == "mb")
                    {
                        r = (items[0].ToDouble() * 1024 * 1024).ToInt64();
                    }
                    else if (hz == "gb")
                    {
                        r = (items[0].ToDouble() * 1024 * 1024 * 1024).ToInt64();
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Runs the exact-name search and returns its first entry as is. With no match, or a failed
        /// request, it returns a new TargetRes with IsOk false and the not-found message, so the
        /// request error text is not passed on.
        /// </summary>
        public TargetRes GetRes(string keyword)
        {
            TargetRes r = new TargetRes();
            var res = GetResList(keyword, true);
            if (res.IsOk && res.List.Count > 0)
            {
                r = res.List[0];
            }
            else
            {
                r.IsOk = false;
                r.StateMsg = "没有找到完全匹配项";
            }
            return r;
        }
        /// <summary>
        /// Wraps the label-to-value map filled from a detail page; getv reads it by ref.
        /// </summary>
        struct xUrlValue
        {
            public Dictionary<string, string> dict_value;
        }

        /// <summary>
        /// Returns the value stored under key, or "" when the page had no such label, so absent
        /// fields become empty strings instead of a KeyNotFoundException.
        /// </summary>
        private string getv(string key, ref xUrlValue xurl_value)
        {
            if (!xurl_value.dict_value.ContainsKey(key))
            {
                return "";
            }
            return xurl_value.dict_value[key];
        }

        /// <summary>
        /// Loads one app page and fills a TargetRes from it. A "vid." name other than vid.0.0 is
        /// first looked up through VirtualPkgName.GetVUrl. For vid.0.0, for a real package name, or
        /// when that lookup returns "", the address is the files path plus appid plus ".html".
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes t = new TargetRes();

            string targetUrl = "";
            if (pkgName.StartsWith("vid.", StringComparison.OrdinalIgnoreCase))
            {
                if (pkgName == "vid.0.0")
                {
                    targetUrl = "https://androeed.store/files/" + appid + ".html";
                }
                else
                {
                    targetUrl = JallaNix.TargetGet.VirtualPkgName.GetVUrl(pkgName);
                    if (targetUrl.Length == 0)
                    {
                        targetUrl = "https://androeed.store/files/" + appid + ".html";
                    }
                }
            }
            else
            {
                targetUrl = "https://androeed.store/files/" + appid + ".html";
            }
            if (targetUrl.Length == 0)
            {
                t.GetError = true;
                t.IsOk = false;
                t.StateMsg = "当前没有数据";
            }
            else
            {
                var res = web.Get(targetUrl);
                if (res.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    t.SiteOk = true;
                    var hd = new HtmlAgilityPack.HtmlDocument();
                    hd.LoadHtml(res.Html);
                    // Screenshot images with an empty src are skipped; the others are added in
                    // page order.
                    var nodes = hd.DocumentNode.SelectNodes("//div[@id='screenshotes']//div[@class='item']/img");
                    if (nodes != null && nodes.Count > 0)
                    {
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].GetAttributeValue("src", "").Length == 0)
                            {
                                continue;
                            }
                            t.PreviewImgs.Add(nodes[i].GetAttributeValue("src", ""));
                        }
                    }
                    // Each info row is read as a label (first text node) and a value (second text
                    // node) and stored by label, so a repeated label keeps the last value. The
                    // title from the h1 is stored under "ResName" before the rows are read.
                    var nodes2 = hd.DocumentNode.SelectNodes("//div[@class='dop_info']//div[contains(@class,'item')]");
                    if (nodes2 != null && nodes2.Count > 0)
                    {
                        var xurl_value = new xUrlValue();
                        xurl_value.dict_value = new Dictionary<string, string>();

                        xurl_value.dict_value["ResName"] = hd.DocumentNode.GetAttr("//h1[@itemprop='name']", "", "").Trim();//取标题
                        for (int i = 0; i < nodes2.Count; i++)
                        {
                            string attr1 = nodes2[i].GetAttr("(//child::text())[1]", "", "").Trim();
                            string attr2 = nodes2[i].GetAttr("(//child::text())[2]", "", "").Trim();
                            if (attr1.Length > 0)
                            {
                                xurl_value.dict_value[attr1] = attr2.Trim();
                            }
                        }

                        // A non-empty appid argument is kept; otherwise GetAppId derives one from
                        // the page address.
                        t.appId = appid.Length > 0 ? appid : GetAppId(targetUrl);
                        t.ResName = getv("ResName", ref xurl_value);
                        t.pkgName = getv("Package name", ref xurl_value);
                        // The first h3 inside the mod block is removed from the parsed document
                        // before the block's text is read, so that heading is not part of ModInfo.
                        var nd1 = hd.DocumentNode.SelectNodes("//div[@class='mod_info']");
                        if (nd1 != null && nd1.Count > 0)
                        {
                            var nd2 = hd.DocumentNode.SelectNodes("//div[@class='mod_info']//h3");
                            if (nd2 != null && nd2.Count > 0)
                            {
                                nd2[0].Remove();
                            }
                            t.ModInfo = nd1[0].GetInnerText();
                        }
                        t.FileSize = ryCommon.RyFiles.GetFileSizeBySizeStr(getv("Size", ref xurl_value));


                        // When LittleGet is set this block is skipped, and neither ApkDownUrl nor
                        // IsXApk is assigned here.
                        if (!LittleGet)
                        {
                            // Links come from download fieldsets other than the originals one.
                            // Only the first link that has an apk marker and no original tag in
                            // its title is used, and the loop stops after it whether or not a URL
                            // was found.
                            var nd1a = hd.DocumentNode.SelectNodes("//div[@class='download_div']//fieldset[not(@class='field_set_originals')]//a");
                            if (nd1a != null && nd1a.Count > 0)
                            {
                                for (int i = 0; i < nd1a.Count; i++)
                                {
                                    var aa = nd1a[i].GetAttr("//div[@class='subs']//div[@class='inline apk']", "", "");
                                    if (aa.Length > 0)
                                    {
                                        var titlea = nd1a[i].GetAttr("//div[@class='title']", "", "");
                                        if (titlea.IndexOfEx("[Original Repack]") >= 0 || titlea.IndexOfEx("[Original]") >= 0)//需要排除 下载原版
                                        {
                                            continue;
                                        }

                                        // A positive size from the chosen link replaces the size
                                        // taken from the info rows.
                                        var aaa = nd1a[i].GetAttr("//div[@class='size']", "", "");
                                        var fs = RyFiles.GetFileSizeBySizeStr(aaa);
                                        if (fs > 0)
                                        {
                                            t.FileSize = fs;
                                        }

                                        // Opens the link's own page and takes the href of its
                                        // first is_download anchor as the direct APK URL.
                                        var url = web.ConvertUrl(nd1a[i].GetAttr("//a", "href", ""), targetUrl);
                                        res = web.Get(url);
                                        if (res.StatusCode == System.Net.HttpStatusCode.OK)
                                        {
                                            var hd2 = new HtmlAgilityPack.HtmlDocument();
                                            hd2.LoadHtml(res.Html);
                                            var nd2a = hd2.DocumentNode.SelectNodes("//a[@action='is_download']");
                                            if (nd2a != null && nd2a.Count > 0)
                                            {
                                                t.ApkDownUrl = nd2a[0].GetAttributeValue("href", "");
                                            }
                                        }
                                        break;
                                    }
                                }
                                // Download links existed but no direct APK URL came back, so the
                                // entry is marked as XApk.
                                if (t.ApkDownUrl.Length == 0)
                                {
                                    t.IsXApk = true;
                                }
                            }
                        }


                        t.ResVer = getv("Version", ref xurl_value);

                        t.NewFeature = hd.DocumentNode.GetAttr("//div[@class='whats_new whats_new_div']/h3/following-sibling::p", "", "").Trim();
                        // This overwrites the ModInfo read earlier with the paragraph under the
                        // mod heading (removed above). It gives "" when no such paragraph exists.
                        t.ModInfo = hd.DocumentNode.GetAttr("//div[@class='mod_info']/p", "", "").Trim();
                        t.authorName = getv("Publisher", ref xurl_value);
                        t.IconUrl = hd.DocumentNode.GetAttr("//div[@class='ico']//img", "src", "").Trim();
                        t.PrivacyAgreement = "";

                        // The "Date" row is parsed with no lower bound, unlike the dates in the
                        // search results.
                        t.ApkPublishTime = getv("Date", ref xurl_value).ToDateTime().ToInt64();
                        t.TargetUrl = targetUrl;

                        // IsOk needs a non-empty title from the h1; a page without the info block
                        // leaves it unset while SiteOk is true.
                        if (t.ResName.Length > 0)
                        {
                            t.IsOk = true;
                        }
                    }
                }
                else
                {
                    t.GetError = true;
                    t.IsOk = false;
                    t.StateMsg = res.Html;
                }
            }
            return t;
        }
    }
}
