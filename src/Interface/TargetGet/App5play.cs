/*
 * Searches the 5play.org site by keyword and reads one app's detail page, filling TargetResResult
 * and TargetRes objects for the ITargetGet interface. GetResList loads the search results page and
 * derives an appId from each result link. For the first two result nodes it calls GetResByPkgName
 * to fetch the full app page, while later nodes get a lighter entry built from the search HTML
 * alone. GetResByPkgName parses name, version, package, date, size and icon from the app page and,
 * unless LittleGet is set, makes a second request to the download page for the APK link. GetRes
 * and the one-argument GetResList only fix the exact-title flag.
 */
using JallaNix.TargetGet;
using HtmlAgilityPack;
using ryCommon;
using System;
using System.Net;
using System.Collections.Generic;

namespace Interface.TargetGet
{
    public class App5play : ITargetGet
    {
        /// <summary>
        /// Shared client used by GetResByPkgName, so detail requests made from GetResList go
        /// through this instance rather than through the local client that GetResList builds for
        /// the search.
        /// </summary>
        private readonly RyWeb.QuickWeb web = new RyWeb.QuickWeb();

        public string Id { get; } = "app5play";
        public string Name { get; } = "app5play";
        public string Desc { get; } = "扫描app5play获取资源信息";
        public string Author { get; } = "welvitra";
        public int Interface_Ver { get; } = 1;
        
        /// <summary>
        /// 是否构建小号请求，以便少发流量请求数据，一般用于搜索时
        /// </summary>
        public bool LittleGet { get; set; } = false;
        
        /// <summary>
        /// 0-国内站，1-国外站，2-国内国外都有
        /// </summary>
        public int IsAbroadSite { get; set; } = 1;
        
        /// <summary>
        /// 资源类型，0-应用资源，1-游戏资源
        /// </summary>
        public int ResType { get; set; } = 1;
        
        public bool UseTran { get; set; } = false;

        /// <summary>
        /// Returns the last path segment of a URL, ignoring one trailing slash, or "" when the only
        /// slash is at index 0 or absent. For "/a/abc/" (length 7) the search starts at index 5 and
        /// finds the slash at 2, so Substring(3, 3) gives "abc". For "/a/abc.html" the result is
        /// "abc.html", with the extension kept.
        /// </summary>
        private string GetAppId(string url)
        {
            if (url.EndsWith("/"))
            {
                // Starting the backward search at Length - 2 skips the trailing slash, so the
                // slash found is the one before the last segment.
                int n1 = url.LastIndexOf("/", url.Length - 2);
                if (n1 > 0)
                {
                    return url.Substring(n1 + 1, url.Length - 1 - n1 - 1);
                }
            }
            else
            {
                int n1 = url.LastIndexOf("/");
                if (n1 > 0)
                {
                    return url.Substring(n1 + 1);
                }
            }
            return "";
        }

        /// <summary>
        /// Builds a result list from the 5play search page. SiteOk is set only on an HTTP 200
        /// response, and IsOk only when at least one entry was added. With only_samename, a node is
        /// kept only when its link text equals the keyword exactly, using a case-sensitive ordinal
        /// comparison.
        /// </summary>
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            // A separate client is created here and its ProxyIp is cleared before the search
            // request.
            RyWeb.QuickWeb web = new RyWeb.QuickWeb();
            TargetResResult targetResResult = new TargetResResult();
            string url = "https://5play.org/index.php?story=" + web.UrlEncode(keyword) + "&lang=en&do=search&subaction=search&titleonly=0";
            // CurUrl and the raw Html are stored before the status check, so a caller can inspect
            // them even when the request fails.
            targetResResult.CurUrl = url;
            web.ProxyIp = "";

            var response = web.Get(url);
            targetResResult.Html = response.Html;
            if (response.StatusCode == HttpStatusCode.OK)
            {
                targetResResult.SiteOk = true;

                var doc = new HtmlDocument();
                doc.LoadHtml(response.Html);

                // Each search hit is a div whose class contains "search-item item". A null or
                // empty node set adds nothing, and the result then reports the no-match message.
                var nodes = doc.DocumentNode.SelectNodes("//div[contains(@class,'search-item item')]");
                if (null != nodes && nodes.Count > 0)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        string name = nodes[i].GetAttr("//a[@class='item-link title']", "", "");
                        // Skipped nodes still advance i, so the i < 2 test below counts raw node
                        // positions, not kept entries.
                        if (only_samename && name != keyword)
                        {
                            continue;
                        }

                        TargetRes targetRes = new TargetRes();
                        // The link href is trimmed before the appId is cut from it, because stray
                        // whitespace would hide a trailing slash or the .html suffix.
                        string appUrl = nodes[i].GetAttr("//a[@class='item-link title']", "href", "").Trim();
                        
                        //获取appId
                        if (appUrl.EndsWith("/"))
                        {
                            int n1 = appUrl.LastIndexOf("/", appUrl.Length - 2);
                            if (n1 > 0)
                            {
                                // This is the same slicing as GetAppId. For "/a/abc/" it yields
                                // "abc".
                                targetRes.appId = appUrl.Substring(n1 + 1, appUrl.Length - 1 - n1 - 1);
                            }
                        }
                        else
                        {
                            int n1 = appUrl.LastIndexOf("/");
                            if (n1 > 0)
                            {
                                targetRes.appId = appUrl.Substring(n1 + 1);
                            }
                        }
                        //去掉.html
                        if (targetRes.appId.EndsWith(".html"))
                        {
                            targetRes.appId = targetRes.appId.Substring(0, targetRes.appId.Length - 5);
                        }
                        
                        // Only node positions 0 and 1 pay for a full detail request. Later nodes
                        // are filled from the search markup, with empty version, download URL and
                        // a zero size and time.
                        if (i < 2)
                        {
                            //获取详细信息
                            targetRes = GetResByPkgName("vid.0.0", targetRes.appId);
                            if (targetRes.ResName.Length > 0)
                            {
                                targetRes.IsOk = true;
                            }
                            targetResResult.List.Add(targetRes);
                        }
                        else
                        {
                            targetRes.SiteOk = true;
                            targetRes.ResName = name;
                            // The "vid.0.0" marker lets a later call to GetResByPkgName with this
                            // entry go straight to the appId page URL.
                            targetRes.pkgName = "vid.0.0";
                            targetRes.ApkDownUrl = "";
                            targetRes.ResVer = "";
                            targetRes.NewFeature = "";
                            targetRes.authorName = "";
                            targetRes.IconUrl = nodes[i].GetAttr("//img", "src", "").Trim();
                            targetRes.PrivacyAgreement = "";
                            targetRes.ApkPublishTime = 0;
                            targetRes.FileSize = 0;
                            // TargetUrl keeps the untrimmed-of-.html link from the search page, so
                            // the detail page can be opened later.
                            targetRes.TargetUrl = appUrl;

                            if (targetRes.ResName.Length > 0)
                            {
                                targetRes.IsOk = true;
                            }

                            targetResResult.List.Add(targetRes);
                        }
                    }
                }

                if (targetResResult.List.Count > 0)
                {
                    targetResResult.IsOk = true;
                }

                if (!targetResResult.IsOk)
                {
                    targetResResult.StateMsg = "没有找到完全匹配项";
                }
            }
            else
            {
                targetResResult.GetError = true;
                targetResResult.IsOk = false;
                // The message combines the numeric status and its description, for example
                // "503[Service Unavailable]".
                targetResResult.StateMsg = response.StatusCode.ToInt() + "[" + response.StatusDescription + "]";

                // A 403 is split into two cases. A page that contains the unable_to_access marker
                // gets Code 402 and a "forbidden" message. Any other 403 keeps Code 403 and is
                // reported as a human-verification challenge that the user should retry later.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    targetResResult.Code = 403;
                    if (response.Html.IndexOfEx("data-translate=\"unable_to_access\"") >= 0)
                    {
                        targetResResult.Code = 402;
                        targetResResult.StateMsg = "禁止访问";
                    }
                    else
                    {
                        targetResResult.StateMsg = "出现人机认证,已推送给编辑处理,请稍后重试。";
                    }
                }
            }
            return targetResResult;
        }

        public TargetResResult GetResList(string keyword)
        {
            return GetResList(keyword, false);
        }

        /// <summary>
        /// Runs the search in exact-title mode and returns the first kept entry. For 5play, that
        /// entry is a fully fetched detail whenever the match sits at node position 0 or 1.
        /// </summary>
        public TargetRes GetRes(string keyword)
        {
            var result = GetResList(keyword, true);
            if (result.IsOk && result.List.Count > 0)
            {
                return result.List[0];
            }
            return new TargetRes { IsOk = false, StateMsg = "没有找到完全匹配项" };
        }

        /// <summary>
        /// Picks the page URL from pkgName. "vid.0.0" and non-vid names use the appId page. Other
        /// "vid." names ask VirtualPkgName for a URL and fall back to the appId page when it
        /// returns "". pkgName is pre-stored for non-vid names and for resolved virtual names, but
        /// the value parsed from the page can overwrite it.
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes targetRes = new TargetRes();
            string url = "";
            if (pkgName.StartsWith("vid.", StringComparison.OrdinalIgnoreCase))
            {
                if (pkgName == "vid.0.0")
                {
                    url = "https://5play.org/en/" + appid + ".html";
                }
                else
                {
                    url = VirtualPkgName.GetVUrl(pkgName);
                    if (url.Length == 0)
                    {
                        url = "https://5play.org/en/" + appid + ".html";
                    }
                    else
                    {
                        targetRes.pkgName = pkgName;
                    }
                }
            }
            else
            {
                targetRes.pkgName = pkgName;
                url = "https://5play.org/en/" + appid + ".html";
            }
            
            if (url.Length == 0)
            {
                targetRes.GetError = true;
                targetRes.IsOk = false;
                targetRes.StateMsg = "当前没有数据";
            }
            else
            {
                var response = web.Get(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    targetRes.SiteOk = true;

                    var doc = new HtmlDocument();
                    doc.LoadHtml(response.Html);

                    // Name, version and date come from schema.org itemprop attributes on the
                    // detail page. If any of these is missing, the GetAttr default "" is used.
                    targetRes.ResName = doc.GetAttr("//h1[@itemprop='name']", "", "");
                    targetRes.ResVer = doc.GetAttr("//span[@itemprop='softwareVersion']", "", "");
                    // appId is set from the argument, not from the page, so it matches what the
                    // caller passed.
                    targetRes.appId = appid;
                    
                    string u1 = doc.GetAttr("//li[@class='specs-item']//meta[@itemprop='url']", "content", "");
                    if (u1.Length > 0)
                    {
                        // The package name is the text after "id=" in the spec meta url, cut at
                        // the first "&" when one follows. For example, "...?id=com.x.y&hl=en"
                        // gives "com.x.y".
                        targetRes.pkgName = u1.GetStr("id=", "");
                        if (targetRes.pkgName.IndexOfEx("&") > 0)
                        {
                            targetRes.pkgName = targetRes.pkgName.GetStr("", "&");
                        }
                    }
                    
                    // The datetime attribute is converted to a DateTime and then to an Int64
                    // through the ryCommon helpers.
                    targetRes.ApkPublishTime = doc.GetAttr("//time[@itemprop='datePublished']", "datetime", "").ToDateTime().ToInt64();
                    targetRes.authorName = "";
                    // The size is the text inside the parentheses of the download link label,
                    // parsed into a number by RyFiles.GetFileSizeBySizeStr.
                    targetRes.FileSize = RyFiles.GetFileSizeBySizeStr(doc.GetAttr("//a[@class='download-line-link']", "", "").GetStr("(", ")"));
                    targetRes.IconUrl = doc.GetAttr("//figure[@class='appicon']//img", "src", "");
                    // IsOk is set once the page loads with status 200, whether or not the
                    // individual fields were found.
                    targetRes.IsOk = true;
                    targetRes.TargetUrl = url;

                    // With LittleGet the second request is skipped, and ApkDownUrl keeps its
                    // default.
                    if (!LittleGet)
                    {
                        // The download-line link leads to an intermediate page. The actual APK
                        // address is the href of its btn-download-cdn anchor.
                        string u2 = doc.GetAttr("//a[@class='download-line-link']", "href", "");
                        var response2 = web.Get(u2);
                        if (response2.StatusCode == HttpStatusCode.OK)
                        {
                            var doc2 = new HtmlDocument();
                            doc2.LoadHtml(response2.Html);
                            targetRes.ApkDownUrl = doc2.GetAttr("//a[@id='btn-download-cdn']", "href", "");
                        }
                    }
                }
                else
                {
                    targetRes.GetError = true;
                    targetRes.IsOk = false;
                    // On a non-200 response, StateMsg receives the response body rather than the
                    // status code.
                    targetRes.StateMsg = response.Html;
                }
            }
            return targetRes;
        }
    }
}
