/*
 * Scrapes liteapks.com for app records. GetResList runs the site search and builds a summary
 * TargetRes from each result card, with the placeholder package name vid.0.0 and an appId cut from
 * the card link by GetAppId. GetRes keeps the first exact-name hit. GetResByPkgName turns a
 * virtual package name or the appid into a detail-page URL and reads the page's info table into a
 * label-to-value dictionary that getv reads from. Unless LittleGet is set, it then opens the
 * linked download page for the file URL. Every request goes through the one QuickWeb field.
 */
using System;
using System.Collections.Generic;
using ryCommon;

namespace Interface.TargetGet
{
    /// <summary>
    /// Plugin for liteapks.com. The list search fills only the summary fields. GetResByPkgName
    /// loads the detail page and, unless LittleGet is set, also opens the download page for the
    /// direct link.
    /// </summary>
    public class AppLiteapks : ITargetGet
    {
        public string Id { get; } = "liteapks";

        public string Name { get; } = "Liteapks";

        public string Desc { get; } = "扫描Liteapks获取资源信息";

        public string Author { get; } = "welvitra";

        public int Interface_Ver { get; } = 1;

        public bool LittleGet { get; set; } = false;//是否快速获取 除了关于/信息与图标

        public int IsAbroadSite { get; set; } = 1;//用于区分国内站点或国外站点或特殊站点（更新日志是英文或中文）

        public int ResType { get; set; } = 1; //是否支持取MOD APK，如果支持，使用 TargetGet.GetResByPkgName 取MOD。0=不支持 1=支持 2=中文版 3=文件框

        public bool UseTran { get; set; } = false;  //是否使用翻译（如无翻译API，请设为FALSE）

        /// <summary>
        /// Shared by the search request and by both detail-page requests that this instance makes.
        /// </summary>
        RyWeb.QuickWeb web = new RyWeb.QuickWeb();

        /// <summary>
        /// 取地址最后一段并去掉.html，如 https://liteapks.com/spotify.html 得到 spotify
        /// </summary>
        private string GetAppId(string url)
        {
            string appid = "";
            // The index is found on the trimmed string and used to cut that same string, so a
            // trailing slash does not produce an empty id. When there is no slash after position
            // 0, the id stays empty.
            int i = url.TrimEnd('/').LastIndexOf("/");
            if (i > 0)
            {
                appid = url.TrimEnd('/').Substring(i + 1);
            }
            if (appid.EndsWith(".html"))
            {
                // 5 is the length of ".html", so "spotify.html" becomes "spotify".
                appid = appid.Substring(0, appid.Length - 5);
            }
            return appid;
        }

        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            var r = new TargetResResult();
            string url = "https://liteapks.com/?s=" + web.UrlEncode(keyword);
            r.CurUrl = url;
            var res = web.Get(url);
            r.Html = res.Html;
            if (res.StatusCode == System.Net.HttpStatusCode.OK)
            {
                r.SiteOk = true;
                var hd = new HtmlAgilityPack.HtmlDocument();
                hd.LoadHtml(res.Html);
                // Each search result is an anchor whose class contains archive-post. SelectNodes
                // returns null rather than an empty collection when nothing matches, which is why
                // the null check is needed.
                var nodes = hd.DocumentNode.SelectNodes("//a[contains(@class,'archive-post')]");
                if (nodes != null && nodes.Count > 0)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        var resname = nodes[i].GetAttr(".//h3", "", "").Trim();
                        if (only_samename)
                        {
                            // The comparison uses the trimmed card title and is exact and
                            // case-sensitive.
                            if (resname != keyword)
                            {
                                continue;
                            }
                        }
                        TargetRes v = new TargetRes();
                        // The link is resolved against the site root before GetAppId runs.
                        // TargetUrl below is rebuilt from the appId instead of reusing this link.
                        var appUrl = web.ConvertUrl(nodes[i].GetAttributeValue("href", "").Trim(), "https://liteapks.com/");
                        v.appId = GetAppId(appUrl);

                        v.SiteOk = true;
                        v.ResName = resname;
                        // "vid.0.0" 表示还不知道真实包名，GetResByPkgName 按 appId 拼详情页地址
                        v.pkgName = "vid.0.0";
                        v.ApkDownUrl = "";
                        v.ResVer = nodes[i].GetAttr(".//div[contains(@class,'version')]", "", "").Trim();
                        v.FileSize = RyFiles.GetFileSizeBySizeStr(nodes[i].GetAttr(".//div[contains(@class,'size')]", "", "").Trim());
                        v.NewFeature = "";
                        v.authorName = "";
                        v.IconUrl = nodes[i].GetAttr(".//img", "src", "").Trim();
                        v.PrivacyAgreement = "";
                        v.ApkPublishTime = 0;
                        v.TargetUrl = "https://liteapks.com/" + v.appId + ".html";
                        if (v.ResName.Length > 0)
                        {
                            v.IsOk = true;
                        }
                        // A card with an empty name is still added, only with IsOk false, so
                        // r.IsOk can be true even when every item in the list is unusable.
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
                // A 404 counts as the site being reachable (SiteOk) but still sets GetError.
                // StateMsg becomes the numeric status followed by its description in brackets, for
                // example 404[...].
                if (res.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    r.SiteOk = true;
                }
                r.GetError = true;
                r.IsOk = false;
                r.StateMsg = res.StatusCode.ToInt() + "[" + res.StatusDescription + "]";
            }
            return r;

        }

        public TargetResResult GetResList(string keyword)
        {
            return GetResList(keyword, false);
        }

        /// <summary>
        /// Uses the exact-name search and takes its first item. On any miss it returns a fresh
        /// record that carries only SiteOk.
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
                r.SiteOk = res.SiteOk;
                r.IsOk = false;
                r.StateMsg = "没有找到完全匹配项";
            }
            return r;
        }

        /// <summary>
        /// Holds the detail table's label-to-value pairs. getv takes it by ref and returns an empty
        /// string for a missing label, so absent rows read as empty fields.
        /// </summary>
        struct xUrlValue
        {
            public Dictionary<string, string> dict_value;
        }

        private string getv(string key, ref xUrlValue xurl_value)
        {
            if (!xurl_value.dict_value.ContainsKey(key))
            {
                return "";
            }
            return xurl_value.dict_value[key];
        }

        /// <summary>
        /// "vid.0.0" 或普通包名按 appid 拼详情页地址，其他 "vid." 先查虚拟包名表
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes t = new TargetRes();

            string targetUrl = "";
            // vid.0.0, the placeholder set by GetResList, always falls through to the appid URL.
            // Any other name with the vid. prefix (matched case-insensitively) is resolved through
            // VirtualPkgName.GetVUrl.
            if (pkgName.StartsWith("vid.", StringComparison.OrdinalIgnoreCase) && pkgName != "vid.0.0")
            {
                targetUrl = JallaNix.TargetGet.VirtualPkgName.GetVUrl(pkgName);
            }
            if (targetUrl.Length == 0 && appid.Length > 0)
            {
                targetUrl = "https://liteapks.com/" + appid + ".html";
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
                    // Every table row with a non-empty th label is stored. A later row with the
                    // same label overwrites an earlier one.
                    var nodes = hd.DocumentNode.SelectNodes("//table[contains(@class,'table')]//tr");
                    if (nodes != null && nodes.Count > 0)
                    {
                        var xurl_value = new xUrlValue();
                        xurl_value.dict_value = new Dictionary<string, string>();
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            string attr1 = nodes[i].GetAttr(".//th", "", "").Trim();
                            string attr2 = nodes[i].GetAttr(".//td", "", "").Trim();
                            if (attr1.Length > 0)
                            {
                                xurl_value.dict_value[attr1] = attr2;
                            }
                        }

                        // When the URL came from the virtual-name table and appid is empty, the
                        // appId is taken back from that URL.
                        t.appId = appid.Length > 0 ? appid : GetAppId(targetUrl);
                        t.ResName = getv("Name", ref xurl_value);
                        if (t.ResName.Length == 0)
                        {
                            t.ResName = hd.DocumentNode.GetAttr("//h1", "", "").Trim();
                        }
                        // 包名取自 Google Play 链接里 id= 后面的部分
                        t.pkgName = hd.DocumentNode.GetAttr("//table[contains(@class,'table')]//a[contains(@href,'play.google.com')]", "href", "").GetStr("id=", "");
                        if (t.pkgName.IndexOfEx("&") > 0)
                        {
                            t.pkgName = t.pkgName.GetStr("", "&");
                        }
                        t.ResVer = getv("Version", ref xurl_value);
                        t.FileSize = RyFiles.GetFileSizeBySizeStr(getv("Size", ref xurl_value));
                        t.ModInfo = getv("MOD Features", ref xurl_value);
                        t.authorName = getv("Publisher", ref xurl_value);
                        // The Updated row's text is parsed as a date and stored as an Int64.
                        t.ApkPublishTime = getv("Updated", ref xurl_value).ToDateTime().ToInt64();
                        t.NewFeature = hd.DocumentNode.GetAttr("//div[@id='whats-new']", "", "").Trim();
                        t.IconUrl = hd.DocumentNode.GetAttr("//div[contains(@class,'app-icon')]//img", "src", "").Trim();
                        t.PrivacyAgreement = "";
                        t.TargetUrl = targetUrl;

                        // With LittleGet set, the second request is skipped and ApkDownUrl is left
                        // unset.
                        if (!LittleGet)
                        {
                            // 详情页的下载按钮指向下载页，下载页上的 download-link 才是文件地址
                            var downPage = hd.DocumentNode.GetAttr("//a[contains(@class,'download-btn')]", "href", "").Trim();
                            if (downPage.Length > 0)
                            {
                                // The download-page link is resolved against the detail page URL.
                                // If that page fails, the error is not reported, and the record
                                // can still be OK on its name alone.
                                var res2 = web.Get(web.ConvertUrl(downPage, targetUrl));
                                if (res2.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    var hd2 = new HtmlAgilityPack.HtmlDocument();
                                    hd2.LoadHtml(res2.Html);
                                    t.ApkDownUrl = hd2.DocumentNode.GetAttr("//a[@id='download-link']", "href", "").Trim();
                                    // The check is case-sensitive and looks only at the URL's
                                    // ending.
                                    if (t.ApkDownUrl.EndsWith(".xapk"))
                                    {
                                        t.IsXApk = true;
                                    }
                                }
                            }
                        }

                        if (t.ResName.Length > 0)
                        {
                            t.IsOk = true;
                        }
                    }
                    // Also reached when the page has no info table, because IsOk is set only
                    // inside that branch.
                    if (!t.IsOk)
                    {
                        t.StateMsg = "没有找到完全匹配项";
                    }
                }
                else
                {
                    if (res.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        t.SiteOk = true;
                    }
                    t.GetError = true;
                    t.IsOk = false;
                    t.StateMsg = res.StatusCode.ToInt() + "[" + res.StatusDescription + "]";
                }
            }
            return t;
        }
    }
}
