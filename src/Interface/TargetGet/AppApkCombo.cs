/*
 * Scrapes the apkcombo site for Android app listings and details and fills the shared TargetRes
 * and TargetResResult types. GetResList fetches a search page through a relay endpoint on the
 * configured server and turns each result link into a TargetRes; GetRes and the one-argument
 * GetResList are thin wrappers over it. GetResByPkgName loads an app page directly, follows a
 * permanent redirect or retries through the relay on 403, and then, unless LittleGet is set, reads
 * the download page to pick a link and may borrow release notes from AppApkPure. GetDown reads
 * only the download page and returns its first plain APK entry. Most requests share one QuickWeb
 * instance, so its ProxyIp and AllowAutoRedirect settings carry over from one call to the next.
 */
using System;
using System.Collections.Generic;
using DotNet4.Utilities;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using ryCommon;
using RyWeb;

namespace Interface.TargetGet
{
    public class AppApkCombo : ITargetGet
    {
        public string Id { get; } = "apkcombo";
        public string Name { get; } = "apkcombo";
        public string Desc { get; } = "扫描apkcombo网获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;
        /// <summary>
        /// When true, GetResByPkgName skips the download page and the AppApkPure lookup, leaving
        /// the download link empty and the size taken from the app page.
        /// </summary>
        public bool LittleGet { get; set; } = false;
        public int IsAbroadSite { get; set; } = 2;
        public int ResType { get; set; } = 0;
        /// <summary>
        /// Lets GetResByPkgName query AppApkPure for release notes when LittleGet is off.
        /// </summary>
        public bool CrossAppGet { get; set; } = true;
        /// <summary>
        /// Only affects release notes borrowed from AppApkPure; see the cross-site lookup in
        /// GetResByPkgName.
        /// </summary>
        public bool UseTran { get; set; } = false;

        /// <summary>
        /// Shared by all methods here; each method sets ProxyIp itself before its first request.
        /// </summary>
        private readonly QuickWeb web = new QuickWeb();

        /// <summary>
        /// Spaces in the keyword become hyphens before URL encoding, so "file manager" requests
        /// "/zh/search/file-manager"; with only_samename set, only entries whose name equals the
        /// keyword exactly and case-sensitively are kept.
        /// </summary>
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            TargetResResult result = new TargetResResult();
            
            string reqUrl = "https://apkcombo.com/zh/search/" + web.UrlEncode(keyword.Replace(" ", "-"));


            // The site is not requested directly here. The relay endpoint takes the real URL,
            // encoded as its url query parameter, and is asked without the proxy that a lookup
            // on this shared client may have set.
            web.ProxyIp = "";
            HttpResult response = web.Get(JallaNix.API.Static_Config.WinServerSite + "/gotourl2?url=" + web.UrlEncode(reqUrl));
            // Raw HTML is kept whatever the status, so callers can inspect a failed page.
            result.Html = response.Html;
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                result.SiteOk = true;
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(response.Html);
                // Each result is an anchor of class l_item inside a container whose class contains
                // content-apps.
                HtmlNodeCollection items = doc.DocumentNode.SelectNodes("//div[contains(@class,'content-apps')]//a[@class='l_item']");
                if (items != null && items.Count > 0)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        var item = items[i];
                        // The package name is the last path segment:
                        // "/zh/some-app/com.example.app/" is trimmed to
                        // "/zh/some-app/com.example.app" and yields "com.example.app"; a slash at
                        // index 0 or no slash leaves an empty package name.
                        string pkgname = item.GetAttributeValue("href", "").TrimEnd('/');
                        int tmp_int = pkgname.LastIndexOf("/");
                        if (tmp_int > 0)
                        {
                            pkgname = pkgname.Substring(tmp_int + 1);
                        }
                        else
                        {
                            pkgname = "";
                        }

                        // Lazy-loaded icons keep their address in data-src, so src is only the
                        // fallback.
                        string iconUrl = item.GetAttr("//img", "data-src", "");
                        if (iconUrl.Length == 0)
                        {
                            iconUrl = item.GetAttr("//img", "src", "");
                        }
                        // Icon and target links are resolved against the search URL; the size text
                        // under the description span is parsed by RyFiles into a number.
                        TargetRes node = new TargetRes()
                        {
                            appId = "",
                            SiteOk=true,
                            ResName = item.GetAttr("//p[@class='info']//span[@class='name']", "", ""),
                            pkgName = pkgname,
                            ApkDownUrl = "",
                            ResVer = "",
                            NewFeature = "",
                            authorName = item.GetAttr("//p[@class='info']//span[@class='author']", "", ""),
                            IconUrl = web.ConvertUrl(iconUrl, reqUrl),
                            PrivacyAgreement = "",
                            ApkPublishTime = 0,
                            FileSize = RyFiles.GetFileSizeBySizeStr(item.GetAttr("//p[@class='info']//span[@class='description']//span[@class='ltr']", "", "")),
                            TargetUrl = web.ConvertUrl(item.GetAttributeValue("href", ""), reqUrl)
                        };
                        // Filtering happens after the node is built, so unmatched items still cost
                        // the parsing work but never reach the list.
                        if (only_samename && node.ResName != keyword)
                        {
                            continue;
                        }
                        // Entries with an empty name are still added, only without IsOk, so the
                        // list count below can include unnamed entries.
                        if (node.ResName.Length > 0)
                        {
                            node.IsOk = true;
                        }

                        result.List.Add(node);
                    }

                    if (result.List.Count > 0)
                    {
                        result.IsOk = true;
                    }

                    // The no-exact-match message is set only when the result XPath found items but
                    // none survived; if it found nothing, IsOk stays false and StateMsg is left
                    // unset.
                    if (!result.IsOk)
                    {
                        result.StateMsg = "没有找到完全匹配项";
                    }
                }
            }
            else
            {
                // A 404 means the site answered, so SiteOk is true even though the lookup is still
                // reported as an error.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound) { result.SiteOk = true; }
                result.GetError = true;
                result.IsOk = false;
                result.StateMsg = response.StatusDescription;
            }

            return result;
        }
        public TargetResResult GetResList(string keyword)
        {
            return GetResList(keyword, false);
        }
        /// <summary>
        /// Returns only the first exact-name match; on failure it builds a fresh TargetRes that
        /// keeps the list's SiteOk and carries the no-exact-match message.
        /// </summary>
        public TargetRes GetRes(string keyword)
        {
            TargetResResult resultSet = GetResList(keyword, true); 
            TargetRes result;
            if (resultSet.IsOk && resultSet.List.Count > 0)
            {
                result = resultSet.List[0];
            }
            else
            {
                result = new TargetRes() { IsOk = false,SiteOk=resultSet.SiteOk,StateMsg="没有找到完全匹配项" };
            }
            return result;
        }
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes result = new TargetRes();
            // This proxy setting stays on the shared client until GetResList clears it again.
            web.ProxyIp = "192.168.1.253:1089";
            web.AllowAutoRedirect = true;
            //https://apkcombo.com/xx/com.ghotel.affinity
            string req_url = "https://apkcombo.com/xx/" + pkgName + "/";

            HttpResult response = web.Get(req_url);
            if (response.StatusCode == System.Net.HttpStatusCode.MovedPermanently)
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(response.Html);
                string tmp_url = doc.DocumentNode.GetAttr("//a", "href", "");
                if (tmp_url.Length > 0 && tmp_url.StartsWith("/"))
                {
                    req_url = "https://apkcombo.com" + tmp_url;
                    response = web.Get(req_url);
                }

            }
            else if (response.StatusCode == System.Net.HttpStatusCode.OK) 
            {
                // The final address after redirects replaces req_url, so the download page and the
                // icon are built from the real app path.
                var tmp_uri= response.ResponseUri;
                if (tmp_uri.Length > 0)
                {
                    req_url = tmp_uri;
                }
            }
            // A 403 from either the first or the followed request gets one retry through the
            // relay, still with the proxy set above.
            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                response=web.Get(JallaNix.API.Static_Config.WinServerSite + "/gotourl2?url=" + web.UrlEncode(req_url));
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                result.SiteOk = true;
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(response.Html);

                // Screenshot images without a src attribute are skipped rather than falling back
                // to data-src.
                HtmlNodeCollection screenshot_node = doc.DocumentNode.SelectNodes("//div[@id='gallery-screenshots']//img");

                if (screenshot_node != null && screenshot_node.Count > 0)
                {
                    for (int i = 0; i < screenshot_node.Count; i++)
                    {
                        if (screenshot_node[i].GetAttributeValue("src", "").Length == 0)
                        {
                            continue;
                        }

                      result.PreviewImgs.Add(screenshot_node[i].GetAttributeValue("src", ""));
                    }
                }

                // Name and version come from the app page; ResVer may be replaced later by the
                // version of the chosen download entry.
                result.ResName = doc.GetAttr("//div[@class='app_name']//a", "", "");
                result.ResVer = doc.GetAttr("//div[@class='version']", "", "");

                string down_url = "";
                // Spaces are stripped before parsing, so "25.3 MB" is read as "25.3MB"; this page
                // size survives only if no download entries are found.
                long file_size = RyFiles.GetFileSizeBySizeStr(doc.GetAttr("//span[@class='fsize']//span", "", "").Replace(" ",""));

                if (!LittleGet)
                {
                    // Up to five attempts; the loop ends early only once a download URL is found,
                    // so an OK page with no usable entry is fetched again.
                    int timeOutCount = 0;
                    // The download page uses its own client, without the proxy set on the shared
                    // one.
                    QuickWeb down_web = new QuickWeb();
                    while (timeOutCount < 5)
                    {
                        // The download page is always fetched through the relay, at the app page
                        // address plus "/download/apk".
                        HttpResult down_response = down_web.Get(JallaNix.API.Static_Config.WinServerSite+"/gotourl2?url=" + down_web.UrlEncode(req_url+ "/download/apk"));
                        if (down_response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            result.SiteOk = true;
                            HtmlDocument down_doc = new HtmlDocument();
                            down_doc.LoadHtml(down_response.Html);
                            HtmlNodeCollection down_node = down_doc.DocumentNode.SelectNodes("//ul[@class='file-list']//li");
                            if (down_node != null && down_node.Count > 0)
                            {
                                string down_ver = "";
                                string down_durl = "";
                                long down_fsize = 0;
                                string down_type = "";
                                for (int i = 0; i < down_node.Count; i++)
                                {
                                    // Each list entry's first anchor gives its link, and the loop
                                    // keeps one entry using the version comparison below.
                                    down_url = down_node[i].GetAttr("//a", "href", "");

                                    // The ip and fp query flags are appended only when absent, so
                                    // "…?token=abc" becomes "…?token=abc&ip=1&fp=1".
                                    if (down_url.IndexOfEx("&ip=") < 0)
                                    {
                                        down_url = down_url + "&ip=1";
                                    }

                                    if (down_url.IndexOfEx("&fp=") < 0)
                                    {
                                        down_url = down_url + "&fp=1";
                                    }
                                    
                                    down_url = down_web.ConvertUrl(down_url, "https://apkcombo.com/");
                                    file_size = RyFiles.GetFileSizeBySizeStr(down_node[i].GetAttr("//div[@class='description']//span[1]", "", "").Replace(" ",""));
                                    string tmp_ver = down_node[i].GetAttr("//span[@class='vername']", "", "");
                                    // The first entry with version text seeds the choice; a later
                                    // entry replaces it whenever RySoft.CompareVer(kept,
                                    // candidate) returns 1, taking its link, size and type
                                    // together.
                                    if (down_ver.Length == 0)
                                    {
                                        down_ver = tmp_ver;
                                        down_durl = down_url;
                                        down_fsize = file_size;
                                         down_type = down_node[i].GetAttr("//span[@class='type-apk']", "", "");
                                    }
                                    else if (RySoft.CompareVer(down_ver, tmp_ver) == 1)
                                    {
                                        down_ver = tmp_ver;
                                        down_durl = down_url;
                                        down_fsize = file_size;
                                        down_type = down_node[i].GetAttr("//span[@class='type-apk']", "", "");
                                    }
                                    
                                }
                                // The size of the chosen entry replaces the size read from the app
                                // page.
                                file_size = down_fsize;

                                // down_ver stays empty only when every entry lacked version text;
                                // then the link is cleared so the loop tries again, and when the
                                // chosen version differs from the page version, ResVer takes the
                                // normalized download version.
                                if (down_ver.Length == 0) { down_url = ""; }
                                else if (RySoft.CompareVer(down_ver, result.ResVer) != 0)
                                {
                                    result.ResVer = RySoft.GetVer(down_ver);
                                    down_url = down_durl;
                                }
                                else { down_url = down_durl; }

                                // Any type text other than exactly "APK", including an empty one,
                                // marks the result as XAPK; unlike GetDown, the text is not
                                // trimmed first.
                                if (down_type != "APK")
                                {
                                    result.IsXApk = true;
                                }
                            }

                            // A found link is resolved once more against the download page URL and
                            // stops the retries.
                            if (down_url.Length > 0)
                            {
                                 down_url = down_web.ConvertUrl(down_url, req_url+ "/download/apk");
                                break;
                            }
                        }
                        else
                        {
                            // A failed attempt clears SiteOk, so the outcome of the last attempt
                            // overrides the true set when the app page loaded.
                            result.SiteOk = false;
                        }
                        timeOutCount++;
                    }
                }
                



                result.FileSize = file_size;
                result.appId = appid;
                result.pkgName = pkgName;
                // The final link gets "&fp=1" appended once more after the flags added in the
                // loop.
                result.ApkDownUrl = down_url.Length == 0 ? "" : down_url;
                if (down_url.Length > 0)
                {
                    result.ApkDownUrl=down_url+"&fp=1";
                }
                // Costs one more request, to the other site; its notes are used only when both
                // versions compare equal under RySoft.CompareVer.
                if (!LittleGet && CrossAppGet)
                {
                    AppApkPure pure = new AppApkPure();
                    TargetRes tmp_node= pure.GetResByPkgName(pkgName,"");
                    if (tmp_node.IsOk)
                    {
                        if (RySoft.CompareVer(result.ResVer, tmp_node.ResVer) == 0)
                        {
                            result.NewFeature = tmp_node.NewFeature;
                            // A new AppApkPure has UseTran false, so its notes come back
                            // untranslated and are translated here whenever this class has UseTran
                            // set.
                            if (UseTran == true && pure.UseTran==false)
                            {
                                result.NewFeature = result.GetNewFeatureChs();
                            }
                        }
                    }
                }

                result.authorName = doc.GetAttr("//div[@class='author']//a", "", "");
                string iconUrl = doc.GetAttr("//div[@class='avatar']//img", "data-src", "");
                if (iconUrl.Length == 0)
                {
                    iconUrl = doc.GetAttr("//div[@class='avatar']//img", "src", "");
                }
                result.IconUrl = web.ConvertUrl(iconUrl,req_url);

                result.PrivacyAgreement = "";
                // The publish time is the value in the second item of the information table,
                // turned into a number by the ToDateTime and ToInt64 helpers.
                result.ApkPublishTime = (doc.GetAttr("//div[@class='information-table']/div[@class='item'][2]//div[@class='value']", "", "").ToDateTime().ToInt64());

                result.TargetUrl = req_url;
                // Success depends only on the name being found; a missing download link does not
                // clear IsOk.
                if (result.ResName.Length > 0)
                {
                    result.IsOk = true;
                }
            }
            else
            {
                // A 404 counts as the site answering; any other non-OK status leaves SiteOk false.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound) { result.SiteOk = true; }
                result.GetError = true;
                result.IsOk = false;
                result.StateMsg = response.StatusDescription;
            }
            return result;
        }

        /// <summary>
        /// Reads the download page directly with the proxy set and no relay fallback, keeping the
        /// first entry whose trimmed type text is "APK" and ignoring the others.
        /// </summary>
        public TargetRes GetDown(string pkgName, string appid)
        {
            TargetRes result = new TargetRes();
            string down_url = "";
            long file_size = 0;
            web.ProxyIp = "192.168.1.253:1089";
            web.AllowAutoRedirect = true;
            HttpResult response = web.Get("https://apkcombo.com/xx/" + pkgName + "/download/apk");
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                result.SiteOk = true;
                HtmlDocument down_doc = new HtmlDocument();
                down_doc.LoadHtml(response.Html);
                HtmlNodeCollection down_node = down_doc.DocumentNode.SelectNodes("//ul[@class='file-list']//li");
                if (down_node != null && down_node.Count > 0)
                {
                    for (int i = 0; i < down_node.Count; i++)
                    {
                        if (down_node[i].GetAttr("//span[@class='type-apk']", "", "").Trim() == "APK")
                        {
                            down_url = down_node[i].GetAttr("//a", "href", "");
                            if (down_url.IndexOfEx("&ip=") < 0)
                            {
                                down_url = down_url + "&ip=1";
                            }
                            if (down_url.IndexOfEx("&fp=") < 0)
                            {
                                down_url = down_url + "&fp=1";
                            }
                            down_url = web.ConvertUrl(down_url, "https://apkcombo.com/");
                            
                            file_size = RyFiles.GetFileSizeBySizeStr(down_node[i].GetAttr("//div[@class='description']//span[1]", "", "").Replace(" ",""));
                            string tmp_ver = down_node[i].GetAttr("//span[@class='vername']", "", "");
                            // The entry's version text is normalized by RySoft.GetVer before being
                            // stored.
                            result.ResVer = RySoft.GetVer(tmp_ver);
                            break;
                        }
                    }

                    // The link stays empty only when no entry is a plain APK, which is reported as
                    // a likely XAPK-only download.
                    if (down_url.Length == 0)
                    {
                        result.IsXApk = true;
                        result.StateMsg = "当前目标站没有APK下载,可能是XAPK下载。";
                    }
                    else
                    {
                        result.ApkDownUrl = down_url;
                        result.FileSize = file_size;
                    }
                }
                else
                {
                    result.ApkDownUrl = "";
                }
                
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound) { result.SiteOk = true; }
            // IsOk is true only when a plain APK link was found.
            if (result.ApkDownUrl.Length > 0)
            {
                result.IsOk = true;
            }
            return result;
        }

        
    }
}
