/*
 * Searches the Huawei app store and fetches details for a single app, mapping the JSON responses
 * into TargetRes records. Search requests go through Get, which posts the target URL to a relay
 * service. Each request carries an Interface-Code header built from the code and last_getcode
 * fields, which are refreshed when the cached code is empty or older than 120 seconds. GetResList
 * collects entries from every dataList node and deduplicates them by appid, and GetRes runs it
 * with exact-name matching and takes the first hit. GetResByPkgName posts straight to the store
 * client API and walks the layoutData blocks to fill screenshots, header fields, developer, update
 * notes, release date and privacy link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNet4.Utilities;
using Newtonsoft.Json.Linq;
using ryCommon;

namespace Interface.TargetGet
{
    /// <summary>
    /// 华为
    /// </summary>
    public class AppHuawei : ITargetGet
    {
        /// <summary>
        /// Shared HTTP helper for URL encoding and for every POST in this class, covering both the
        /// relay calls and the direct client API call.
        /// </summary>
        RyWeb.QuickWeb web = new RyWeb.QuickWeb();

        public string Id { get; } = "huawei";
        public string Name { get; } = "华为应用商店";
        public string Desc { get; } = "扫描华为应用商店获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;
        public bool LittleGet { get; set; } = false;
        public int IsAbroadSite { get; set; } = 0;
        public int ResType { get; set; } = 0;

        public bool UseTran { get; set; } = false;

        /// <summary>
        /// Interface code from the last successful getInterfaceCode fetch; Get appends it with a
        /// timestamp to every search request header, and it stays empty until the first fetch
        /// succeeds.
        /// </summary>
        private string code = "";
        /// <summary>
        /// Time of the last successful code fetch; starting at DateTime.MinValue makes the first
        /// Get fetch a code.
        /// </summary>
        private DateTime last_getcode = DateTime.MinValue;

        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            TargetResResult ret = new TargetResResult();

            // Asks for page 1 with at most 25 results; the URL-encoded keyword follows
            // "searchApp%7C", which is an encoded pipe, so the uri reads searchApp|keyword.
            string url = "https://web-drcn.hispace.dbankcloud.cn/uowap/index?method=internal.getTabDetail&serviceType=20&reqPageNum=1&uri=searchApp%7C" + web.UrlEncode(keyword) + "&maxResults=25&version=10.0.0&zone=&locale=zh";
            // Status and body come from Get, so they are the relay's reported http_code and html,
            // not the relay's own HTTP response, unless the relay failed or answered "False".
            var hr = Get(url);
            ret.Html = hr.Html;

            if (hr.StatusCode == System.Net.HttpStatusCode.OK)
            {
                ret.SiteOk = true;
                // A body that is not a JSON object, such as the relay's "False", ends as an error.
                JObject jo;
                try
                {
                    jo = Newtonsoft.Json.Linq.JObject.Parse(hr.Html);
                }
                catch (Exception ex)
                {
                    ret.GetError = true;
                    ret.IsOk = false;
                    ret.StateMsg = ex.Message;
                    return ret;
                }
                // "..dataList" is a recursive JSONPath descent, so dataList arrays at any depth of
                // the response are gathered, not only top-level ones.
                var list = jo.SelectTokens("..dataList").ToList();
                if(list!=null)
                if (list.Count > 0)
                {
                    // Records appids already added so that an app listed in several dataList
                    // blocks appears once, keeping its first occurrence; two blocks that both hold
                    // appid C100 yield a single TargetRes.
                    Dictionary<string, int> appidHash = new Dictionary<string, int>();
                    for (int di = 0; di < list.Count; di++)
                    {
                        // Each dataList token is indexed as an array of app entries; an entry that
                        // lacks package, name or appid is skipped before any dedup bookkeeping.
                        for (int i = 0; i < list[di].Count(); i++)
                        {
                            var td = list[di][i];

                            var pkgName = td["package"]?.ToString();
                            if (pkgName == null) continue;

                            string ResName = td["name"]?.ToString();
                            if (ResName == null) continue;

                            string appid = td["appid"]?.ToString();
                            if (appid == null) continue;

                            // Exact-name mode keeps only entries whose name equals the keyword
                            // with ordinal, case-sensitive string equality.
                            if (only_samename)
                            {
                                if (ResName != keyword)
                                    continue;
                            }

                            if (appidHash.ContainsKey(appid))
                                continue;

                            appidHash[appid] = 1;

                            TargetRes curApp = new TargetRes();
                            curApp.SiteOk = true;
                            curApp.ResName = ResName;
                            curApp.pkgName = pkgName;
                            // Download and page URLs are built from the appid rather than read
                            // from the response.
                            curApp.ApkDownUrl = "https://appgallery.cloud.huawei.com/appdl/" + appid;
                            curApp.ResVer = td["appVersionName"]?.ToString();
                            curApp.NewFeature = "";
                            curApp.authorName = "";
                            curApp.IconUrl = td["icon"]?.ToString();
                            curApp.PrivacyAgreement = "";
                            curApp.ApkPublishTime = 0;
                            curApp.appId = appid;
                            curApp.FileSize = td["size"].ToInt64();
                            curApp.TargetUrl = "https://appgallery.huawei.com/app/" + appid;
                            // Only entries with a non-empty name are marked IsOk, but entries with
                            // an empty name are still added to the list.
                            if (curApp.ResName.Length > 0)
                                curApp.IsOk = true;
                            ret.List.Add(curApp);
                        }
                    }
                }

                // The whole result counts as OK once any entry was added, even if some of its
                // entries are not IsOk.
                if (ret.List.Count > 0)
                    ret.IsOk = true;

                if (!ret.IsOk)
                {
                    // The same "no exact match" message covers both a keyword with no exact match
                    // and a response with no usable entries.
                    ret.StateMsg = "没有找到完全匹配项";
                }
            }
            else
            {
                // A 404 still counts as the site being reachable, yet the call is flagged as an
                // error; the message joins the numeric status and body, e.g. "404[...]".
                if (hr.StatusCode == System.Net.HttpStatusCode.NotFound)
                    ret.SiteOk = true;

                ret.GetError = true;
                ret.IsOk = false;
                ret.StateMsg = hr.StatusCode.ToInt().ToString() + "[" + hr.Html + "]";
            }

            return ret;
        }

        public TargetResResult GetResList(string keyword)
        {
            return GetResList(keyword, false);
        }

        public TargetRes GetRes(string keyword)
        {
            // Uses exact-name search and returns the first match in response order; on no match, a
            // fresh TargetRes carries only SiteOk and the not-found message.
            TargetResResult ret = GetResList(keyword, true);
            TargetRes app;
            if (ret.IsOk && ret.List.Count > 0)
            {
                app = ret.List[0];
            }
            else
            {
                app = new TargetRes();
                app.SiteOk = ret.SiteOk;
                app.IsOk = false;
                app.StateMsg = "没有找到完全匹配项";
            }

            return app;
        }

        /// <summary>
        /// Fetches url through the relay and repackages the relay's reply as an HttpResult holding
        /// the target's status and body.
        /// </summary>
        private HttpResult Get(string url)
        {
            HttpResult ret = new HttpResult();

            // Refreshes the code when it is empty or at least 120 seconds old. If the refresh
            // fails, code and last_getcode keep their old values, so the next call tries again and
            // this request goes out with the old code.
            if (last_getcode<=DateTime.Now.AddSeconds(-120)||code.Length==0)
            {
                var hr = web.Post("http://relay.example:8081/getHtml.php", "url=" + web.UrlEncode("https://web-drcn.hispace.dbankcloud.cn/webedge/getInterfaceCode"));
                if (hr.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    Json jarry = new Json(hr.Html);
                    // The relay's JSON reply holds the fetched body in its "html" field;
                    // surrounding double quotes are trimmed to get the raw code.
                    code = jarry.GetJsonValue("html").Trim('"');
                    last_getcode = DateTime.Now;
                }
            }


            // The header value is "Interface-Code:" + code + "_" + DateTime.Now.ToJsTime(); with
            // code "abc" and time value T it reads "Interface-Code:abc_T".
            string pp = "url=" + web.UrlEncode(url) + "&headers=" + web.UrlEncode("Interface-Code:" + code + "_" + DateTime.Now.ToJsTime().ToString());

            var hr2 = web.Post("http://relay.example:8081/getHtml.php", pp);
            if (hr2.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // A literal "False" body is passed on unchanged, together with the relay's own
                // status.
                if (hr2.Html == "False")
                {
                    ret.Html = hr2.Html;
                    ret.StatusCode = hr2.StatusCode;
                    ret.StatusDescription = hr2.StatusDescription;
                }
                else
                {
                    // Any other reply is unwrapped: "html" becomes the body and "http_code" (0
                    // when absent) becomes the status, so a 404 from the target surfaces as
                    // NotFound to the caller.
                    Json jarry = new Json(hr2.Html);
                    ret.Html = jarry.GetJsonValue("html");
                    ret.StatusCode = (System.Net.HttpStatusCode)jarry.GetJsonValue("http_code", 0); ;
                    ret.StatusDescription = "";
                }
            }
            else
            {
                ret.Html = hr2.Html;
                ret.StatusCode = hr2.StatusCode;
                ret.StatusDescription = hr2.StatusDescription;
            }

            return ret;
        }


        /// <summary>
        /// Looks up one app's detail data, preferring appid and using pkgName only when appid is
        /// empty; appid must be non-null because its Length is read.
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes app = new TargetRes();

            // Form body for the client API, whose uri is "app|<appid>" or, on the fallback,
            // "package|<pkgName>".
            string body = "deviceId=0&method=client.getTabDetail&sign=f90010&uri=app|" + appid;
            if (appid.Length == 0)
            {
                body = "deviceId=0&method=client.getTabDetail&sign=f90010&uri=package|" + pkgName;
            }


            var hr2 = web.Post("https://store-drcn.hispace.dbankcloud.cn/hwmarket/api/clientApi", body);
            if (hr2.StatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    app.SiteOk = true;
                    JObject jo = JObject.Parse(hr2.Html);
                    // A top-level name containing "已下架" (delisted) ends the lookup early with IsOk
                    // false.
                    if (jo.GetJsonValue("name", "").IndexOfEx("已下架") >= 0)
                    {
                        app.IsOk = false;
                        app.StateMsg = "已下架";
                        return app;
                    }
                    var dataList = jo["layoutData"] as JArray;
                    if (dataList != null && dataList.Count > 0)
                    {
                        //截图片
                        for (int tp = 0; tp < dataList.Count; tp++)
                        {
                            var tj = dataList[tp];
                            var layoutId = tj.GetJsonValue("layoutId", 0);
                            // Only the first block with layoutId 41 is read for screenshots, from
                            // the images array of its first dataList entry; the loop stops there
                            // whether or not any images were found.
                            if (layoutId == 41)
                            {
                                //截取介绍图片
                                var tdataList = tj["dataList"] as JArray;
                                if (tdataList.Count > 0)
                                {
                                    var timages = tdataList[0]["images"] as JArray;
                                    if (timages != null)
                                    {
                                        for (int ti = 0; ti < timages.Count; ti++)
                                        {
                                            app.PreviewImgs.Add(timages[ti].ToString());
                                        }
                                    }
                                }

                                break;
                            }
                        }


                        // The first layout block's first entry is treated as the app header,
                        // supplying name, URLs, package, version, icon, size and appid.
                        var header = dataList[0]["dataList"][0];

                        string titleName = header["name"]?.ToString();
                        // A header titled "相关推荐" (related recommendations) is not the app itself,
                        // so its name is discarded and ResName stays empty.
                        if (titleName == "相关推荐") titleName = "";

                        app.TargetUrl = header.GetJsonValue("portalUrl", "");
                        app.ApkDownUrl = header.GetJsonValue("downurl", "");

                        // ResName is still empty at this point, so any non-empty title is taken.
                        if (titleName != null)
                            if (titleName.Length > 0 && app.ResName.Length == 0)
                            {
                                app.ResName = titleName;
                            }

                        string pkgName1 = header["package"]?.ToString();
                        if (pkgName1 != null)
                            if (pkgName1.Length > 0)
                            {
                                app.pkgName = pkgName1;
                            }

                        string versionName = header["versionName"]?.ToString();
                        if (versionName != null)
                            if (versionName.Length > 0)
                            {
                                app.ResVer = versionName;
                            }

                        // Scans the first entry of every layout block; a later non-empty developer
                        // overwrites an earlier one, and an entry titled "更新" (update) supplies
                        // its body as the new-feature text.
                        for (int i1 = 0; i1 < dataList.Count; i1++)
                        {
                            var license = dataList[i1]["dataList"][0];
                            string developer = license["developer"]?.ToString();
                            if (developer != null)
                                if (developer.Length > 0)
                                {
                                    app.authorName = developer;
                                }
                            string title = license["title"]?.ToString();
                            if (title != null)
                                if (title == "更新")
                                {
                                    string NewFeatureStr = license["body"]?.ToString();
                                    if (NewFeatureStr != null)
                                        if (NewFeatureStr.Length > 0)
                                        {
                                            app.NewFeature = NewFeatureStr;
                                        }
                                }
                        }


                        string icon = header["icon"]?.ToString();
                        if (icon != null)
                            if (icon.Length > 0)
                            {
                                app.IconUrl = icon;
                            }

                        string size1 = header["size"]?.ToString();
                        if (size1 != null)
                            if (size1.Length > 0)
                            {
                                app.FileSize = size1.ToInt64();
                            }


                        app.PrivacyAgreement = "";
                        app.appId = header.GetJsonValue("appid", "");

                        // IsOk requires both a name and a version; a header without versionName
                        // leaves the app not OK.
                        if (app.ResName.Length > 0 && app.ResVer.Length > 0)
                            app.IsOk = true;
                    }

                    // The release date is read from the fourth layout block's first entry and
                    // converted with ToDateTime then ToInt64.
                    if (dataList != null && dataList.Count > 3)
                    {
                        var header3 = dataList[3]["dataList"][0];

                        string v1 = header3["releaseDate"]?.ToString();
                        if (v1 != null)
                            if (v1.Length > 0)
                            {
                                app.ApkPublishTime = v1.ToDateTime().ToInt64();
                            }
                    }


                    // With more than nine layout blocks, the last block's first entry holds a
                    // name/text list, where "开发者" (developer) overrides authorName and "隐私政策"
                    // (privacy policy) fills PrivacyAgreement.
                    if (dataList != null && dataList.Count > 9)
                    {
                        var tlist = dataList[dataList.Count - 1]["dataList"][0]["list"] as JArray;

                        for (int i1 = 0; i1 < tlist.Count; i1++)
                        {
                            string tname = tlist[i1].GetJsonValue("name", "");
                            string tvalue = tlist[i1].GetJsonValue("text", "");
                            if (tname == "开发者")
                            {
                                app.authorName = tvalue;
                            }
                            if (tname == "隐私政策")
                            {
                                app.PrivacyAgreement = tvalue;
                            }
                        }
                    }

                    if (!app.IsOk)
                    {
                        app.StateMsg = "没有找到完全匹配项";
                    }

                    // A download URL equal to the bare store home page marks a delisted app and
                    // overrides any IsOk set above.
                    if (app.ApkDownUrl == "http://appstore.huawei.com")
                    {
                        app.IsOk = false;
                        app.StateMsg = "已下架";
                        return app;
                    }
                }
                catch (Exception ex)
                {
                    // Any parse or indexing failure in the try, such as a missing dataList level,
                    // ends as GetError with the exception text while SiteOk stays true.
                    app.GetError = true;
                    app.IsOk = false;
                    app.StateMsg = ex.Message;
                }
            }
            else
            {
                if (hr2.StatusCode == System.Net.HttpStatusCode.NotFound)
                    app.SiteOk = true;

                app.GetError = true;
                app.IsOk = false;
                // Unlike GetResList, the message here uses the status description rather than the
                // body.
                app.StateMsg = hr2.StatusCode.ToInt().ToString() + "[" + hr2.StatusDescription + "]";

            }

            return app;
        }

    }

}
