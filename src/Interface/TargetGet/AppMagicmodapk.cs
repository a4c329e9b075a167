/*
 * Scrapes the inmodapk.com site for app listings and app details and maps them onto TargetRes
 * records for ITargetGet. GetResList searches by keyword and keeps the last two URL path segments
 * of each result as appId. GetRes reruns that search with the exact-name filter and returns the
 * first hit. GetResByPkgName turns an appid, a virtual package name or, failing both, a site
 * search on the package name into a detail page and reads its table rows by label. Unless
 * LittleGet is set, it resolves the download link through the downloading page and a POST to the
 * site's verify API. Every request goes through the single QuickWeb held in web.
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
    public class AppMagicmodapk : ITargetGet
    {
        public string Id { get; } = "magicmodapk";

        public string Name { get; } = "Magicmodapk";

        public string Desc { get; } = "扫描Magicmodapk获取资源信息";

        public string Author { get; } = "welvitra";

        public int Interface_Ver { get; } = 1;

        public bool LittleGet { get; set; } = false;//是否快速获取 除了关于/信息与图标

        public int IsAbroadSite { get; set; } = 1;//用于区分国内站点或国外站点或特殊站点（更新日志是英文或中文）

        public int ResType { get; set; } = 1; //是否支持取MOD APK，如果支持，使用 TargetGet.GetResByPkgName 取MOD。0=不支持 1=支持 2=中文版 3=文件框

        public bool UseTran { get; set; } = false;  //是否使用翻译（如无翻译API，请设为FALSE）

        /// <summary>
        /// Shared by every request of this instance; a full GetResByPkgName call can issue up to
        /// four requests on it.
        /// </summary>
        readonly QuickWeb web = new QuickWeb();
        private string GetAppId(string url)
        {
            var items = url.Trim('/').Split('/');
            if (items.Length >= 2)
            {
                return items[items.Length - 2] + "/" + items[items.Length - 1];
            }
            return "";
        }

        /// <summary>
        /// Searches the site and builds one TargetRes per anchor whose class contains app-item,
        /// storing the raw page in r.Html whatever the status. A non-OK status sets GetError with
        /// the body as StateMsg, and an OK page with no kept results leaves IsOk false.
        /// </summary>
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            var r = new TargetResResult();
            var res = web.Get("https://inmodapk.com/search.html?q=" + web.UrlEncode(keyword));
            r.Html = res.Html;
            if (res.StatusCode == System.Net.HttpStatusCode.OK)
            {
                r.SiteOk = true;
                var hd = new HtmlAgilityPack.HtmlDocument();
                hd.LoadHtml(res.Html);
                var nodes = hd.DocumentNode.SelectNodes("//a[contains(@class,'app-item')]");
                if (nodes != null && nodes.Count > 0)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        var resname = nodes[i].GetAttributeValue("title", "");
                        // Cuts a trailing bracket tag off the title, e.g. "Foo [MOD]" becomes "Foo"
                        // without the space. A title that starts with "[" stays unchanged
                        // because i1 must be above 0.
                        int i1 = resname.IndexOf("[");
                        int i2 = resname.IndexOf("]");
                        if (i1 > 0 && i1 < i2)
                        {
                            resname = resname.Substring(0, i1).TrimEnd();
                        }
                        // The exact-name filter compares the trimmed title against the keyword
                        // case-sensitively, so different casing drops the item.
                        if (only_samename)
                        {
                            if (resname != keyword)
                            {
                                continue;
                            }
                        }
                        TargetRes v = new TargetRes();
                        // The href is resolved against the site root and its trailing slash
                        // removed, so GetAppId and the split see the bare path; TargetUrl puts the
                        // slash back.
                        var url = web.ConvertUrl(nodes[i].GetAttributeValue("href", ""), "https://inmodapk.com/").TrimEnd('/');
                        var url_parts = url.Split('/');
                        if (url_parts.Length > 1)
                        {
                            // The last two path segments are kept here, as GetAppId does. This
                            // value becomes the appid that GetResByPkgName joins after the site root.
                            v.appId = GetAppId(url);
                        }

                        v.SiteOk = true;
                        v.ResName = resname;
                        v.pkgName = "vid.0.0";
                        v.ApkDownUrl = "";

                        // Version is the first span of the muted line and size is the second span
                        // of the second muted line, each with bullet characters stripped.
                        var nd_attr1 = nodes[i].GetAttr("//div[contains(@class,'text-muted')]//span[1]", "", "").Replace("•", "").Trim();
                        var nd_attr3 = nodes[i].GetAttr("//div[contains(@class,'text-muted')][2]//span[2]", "", "").Replace("•", "").Trim();
                        v.ResVer = nd_attr1;
                        v.FileSize = ryCommon.RyFiles.GetFileSizeBySizeStr(nd_attr3);

                        v.NewFeature = "";
                        v.authorName = "";
                        // The icon address is read from data-original rather than src and resolved
                        // against the search address.
                        v.IconUrl = web.ConvertUrl(nodes[i].GetAttr("//img", "data-original", "").Trim(), "https://inmodapk.com/search.html?q=");
                        v.PrivacyAgreement = "";
                        // Search cards give no date here, so the publish time is 0.
                        v.ApkPublishTime = 0;
                        v.TargetUrl = url + "/";
                        // Unnamed items are still added with IsOk false; the result is OK whenever
                        // the list is non-empty.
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
            // Parses "number|unit" sizes with unit kb, mb or gb in any case: "2|gb" gives 2 ×
            // 1073741824 = 2147483648. Empty text, no "|" or any other unit gives 0.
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
        /// Returns the first exact-name search hit as is; otherwise a new TargetRes with IsOk false
        /// and the not-found message, also when the request itself failed.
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
        /// Holds the label-to-value map read from the detail page table.
        /// </summary>
        struct xUrlValue
        {
            public Dictionary<string, string> dict_value;
        }

        /// <summary>
        /// Returns "" for any label the page table lacked, so every field read below is a string
        /// even when absent.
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
        /// Any appid builds the page as the site root plus appid plus "/", which matches the
        /// two-segment appId from GetResList. For a "vid." name other than vid.0.0, GetVUrl is
        /// tried first and appid is the fallback.
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes t = new TargetRes();

            string targetUrl = "";
            if (pkgName.StartsWith("vid.", StringComparison.OrdinalIgnoreCase))
            {
                if (pkgName == "vid.0.0")
                {
                    targetUrl = "https://inmodapk.com/" + appid + "/";
                }
                else
                {
                    targetUrl = JallaNix.TargetGet.VirtualPkgName.GetVUrl(pkgName);
                    if (targetUrl.Length == 0)
                    {
                        targetUrl = "https://inmodapk.com/" + appid + "/";
                    }
                }
            }
            else
            {
                // A real package name with a known appid goes straight to the app page without a
                // search.
                if (appid.Length > 0)
                {
                    targetUrl = "https://inmodapk.com/" + appid + "/";
                }
                else
                {
                    //不知道网站时，搜索定义（网站入口）
                    targetUrl = "https://inmodapk.com/search.html?q=" + web.UrlEncode(pkgName);
                    // Only the first search hit is used. A failed request or an empty list sets
                    // targetUrl to "", which the check below reports as no data.
                    var res1 = web.Get(targetUrl);

                    if (res1.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var hd = new HtmlAgilityPack.HtmlDocument();
                        hd.LoadHtml(res1.Html);

                        var nodes = hd.DocumentNode.SelectNodes("//div[@class='game-list']//a[@class='list-item']");
                        if (nodes != null && nodes.Count > 0)
                        {
                            targetUrl = web.ConvertUrl(nodes[0].GetAttributeValue("href", ""), "https://inmodapk.com/");
                        }
                        else
                        {
                            targetUrl = "";
                        }
                    }
                    else
                    {
                        targetUrl = "";
                    }
                }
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
                    var nodes = hd.DocumentNode.SelectNodes("//div[@id='article']//tr");
                    if (nodes != null && nodes.Count > 0)
                    {
                        var xurl_value = new xUrlValue();
                        xurl_value.dict_value = new Dictionary<string, string>();

                        xurl_value.dict_value["ResName"] = hd.DocumentNode.GetAttr("//td[2]", "", "").Trim();//取标题
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            // Each table row stores its second cell under the text of its first
                            // cell; rows with an empty first cell are skipped and a repeated label
                            // keeps the last value.
                            string attr1 = nodes[i].GetAttr("//td[1]", "", "").Trim();
                            string attr2 = nodes[i].GetAttr("//td[2]", "", "").Trim();
                            if (attr1.Length > 0)
                            {
                                xurl_value.dict_value[attr1] = attr2.Trim();
                            }
                        }

                        // When the page was found by search, GetAppId yields the two-segment id
                        // that the downloading address below is built from.
                        t.appId = appid.Length > 0 ? appid : GetAppId(targetUrl);
                        t.ResName = getv("App Name", ref xurl_value);
                        t.pkgName = getv("Package Name", ref xurl_value);
                        var nd1 = hd.DocumentNode.SelectNodes("//div[@id='toc-container']");
                        if (nd1 != null && nd1.Count > 0)
                        {
                            // ModInfo is the text of the contents nav; it stays unset when the
                            // page has no such container.
                            t.ModInfo = hd.DocumentNode.GetAttr("//div[@id='toc-container']//nav", "", "");
                        }

                        t.FileSize = ryCommon.RyFiles.GetFileSizeBySizeStr(getv("Size", ref xurl_value));


                        // Download lookup, skipped when LittleGet is set. The downloading page
                        // carries hidden inputs: url_id fills pkgName when the table had no
                        // Package Name row, and mod_url_id is posted as p_k_n to the verify API.
                        if (!LittleGet)
                        {
                            var rg_url = "https://inmodapk.com/" + t.appId + "/downloading.html";
                            var res2 = web.Get(rg_url);
                            if (res2.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                var hd2 = new HtmlAgilityPack.HtmlDocument();
                                hd2.LoadHtml(res2.Html);
                                var mod_url_id = hd2.DocumentNode.GetAttr("//input[@id='mod_url_id']", "value", "");
                                var url_id = hd2.DocumentNode.GetAttr("//input[@id='url_id']", "value", "");
                                if (t.pkgName.Length == 0)
                                {
                                    t.pkgName = url_id;
                                }

                                // Without a mod_url_id no POST is made. After the POST, only a
                                // non-empty "url" field in the JSON reply is stored as ApkDownUrl.
                                if (mod_url_id.Length > 0)
                                {
                                    res2 = web.Post("https://inmodapk.com/202406/api/verify_api.php", "p_k_n=" + web.UrlEncode(mod_url_id));
                                    if (res2.StatusCode == System.Net.HttpStatusCode.OK)
                                    {
                                        Json j = new Json(res2.Html);
                                        var url_val = j.GetJsonValue("url");
                                        if (url_val.Length > 0)
                                        {
                                            t.ApkDownUrl = url_val;
                                        }
                                    }
                                }
                                
                            }
                        }


                        // The remaining fields come from the labelled rows; "Update" is parsed as
                        // a date with no range check.
                        t.ResVer = getv("Latest Version", ref xurl_value);

                        t.NewFeature = getv("Mod Features", ref xurl_value);
                        t.authorName = getv("Developer", ref xurl_value);
                        t.IconUrl = hd.DocumentNode.GetAttr("//div[@id='primaryimage']//img", "src", "").Trim();
                        t.PrivacyAgreement = "";

                        t.ApkPublishTime = getv("Update", ref xurl_value).ToDateTime().ToInt64();
                        t.TargetUrl = targetUrl;

                        // IsOk needs a non-empty "App Name" row; without it the result stays not
                        // OK even though SiteOk is true.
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
