/*
 * Looks up Android apps on apkpure: GetResList scrapes the site's search page, GetRes narrows that
 * list to the first exact name match, and GetResByPkgName queries the site's JSON app-detail API.
 * Search requests can carry a cookie read from a file, and detail requests carry client headers
 * rebuilt for each attempt. Both kinds of request go through the proxy set on the shared QuickWeb
 * instance. AppApkCombo creates an instance of this class to borrow release notes, so
 * GetResByPkgName turns HTML notes into plain text before returning them.
 */
using System;
using System.Collections.Generic;
using DotNet4.Utilities;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System.IO;
using ryCommon;
using RyWeb;

namespace Interface.TargetGet
{
    public class AppApkPure : ITargetGet
    {
        public string Id { get; } = "apkpure";
        public string Name { get; } = "apkpure";
        public string Desc { get; } = "扫描apkpure网获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;
        public bool LittleGet { get; set; } = false;
        public int IsAbroadSite { get; set; } = 2;
        public int ResType { get; set; } = 0;
        /// <summary>
        /// When set, GetResByPkgName translates the release notes with GetNewFeatureChs.
        /// </summary>
        public bool UseTran { get; set; } = false;

        /// <summary>
        /// Shared client; its ProxyIp and HeadText settings persist between calls.
        /// </summary>
        QuickWeb web = new QuickWeb();

        private static DateTime Last_google_trans_time = DateTime.MinValue;

        /// <summary>
        /// The keyword is URL-encoded as it stands, without the hyphen replacement the apkcombo
        /// search uses.
        /// </summary>
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            TargetResResult result = new TargetResResult();
            web.ProxyIp = "192.168.1.253:1089";

            //https://apkpure.net/cn/search?q=QQ
            string cookie = "";
            // The cookie file is named after Id, so "apkpure.cookie" is looked for first under the
            // Cookies folder beside the executable and then in a fixed absolute folder; if neither
            // exists, an empty cookie is sent.
            if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\Cookies\\" + Id + ".cookie"))
            {
                cookie = File.ReadAllText(System.Windows.Forms.Application.StartupPath + "\\Cookies\\" + Id + ".cookie");
            }
            else if (File.Exists("D:\\pelreNia\\Datas\\Cookies\\" + Id + ".cookie")) 
            {
                cookie = File.ReadAllText("D:\\pelreNia\\Datas\\Cookies\\" + Id + ".cookie");
            }
            HttpResult response = web.Get("https://apkpure.net/cn/search?q=" + web.UrlEncode(keyword),cookie);
            result.Html = response.Html;
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                result.SiteOk = true;
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(response.Html);
                // Each result is an apk-item anchor inside a container whose class contains
                // apk-list.
                HtmlNodeCollection items = doc.DocumentNode.SelectNodes("//div[contains(@class,'apk-list')]//a[@class='apk-item']");
                if (items != null && items.Count > 0)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        var item = items[i];
                        // Same last-segment rule as the apkcombo search: a trailing slash is
                        // removed, and an href with no slash after index 0 gives an empty package
                        // name.
                        string pkgname = item.GetAttr("//a", "href", "").TrimEnd('/');
                        int tmp_int = pkgname.LastIndexOf("/");
                        if (tmp_int > 0)
                        {
                            pkgname = pkgname.Substring(tmp_int + 1);
                        }
                        else
                        {
                            pkgname = "";
                        }

                        string iconUrl = item.GetAttr("//img", "data-src", "");
                        if (iconUrl.Length == 0)
                        {
                            iconUrl = item.GetAttr("//img", "src", "");
                        }
                        TargetRes node = new TargetRes()
                        {
                            appId = "",
                            SiteOk=true,
                            ResName = item.GetAttr("//div[@class='title']", "","").Trim(),
                            pkgName = pkgname,
                            ApkDownUrl = "https://d.apkpure.com/b/APK/"+pkgname+"?version=latest",
                            ResVer = "",
                            NewFeature = "",
                            authorName = item.GetAttr("//div[@class='dev']", "","").Trim(),
                            IconUrl = web.ConvertUrl(iconUrl, "https://apkpure.com/cn"),
                            PrivacyAgreement = "",
                            ApkPublishTime = 0,
                            FileSize = 0,
                            TargetUrl = web.ConvertUrl(item.GetAttr("//a", "href", ""), "https://apkpure.com/cn")
                        };
                        if (only_samename && node.ResName != keyword)
                        {
                            continue;
                        }
                        // Unlike the apkcombo search, unnamed entries are dropped, so a true IsOk
                        // below means at least one named entry.
                        if (node.ResName.Length > 0)
                        {
                            node.IsOk = true;
                            result.List.Add(node);
                        }
                    }

                    if (result.List.Count > 0)
                    {
                        result.IsOk = true;
                    }
                    if (!result.IsOk)
                    {
                        result.StateMsg = "没有找到完全匹配项";
                    }
                }
            }
            else
            {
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
                result = new TargetRes() { IsOk = false, SiteOk = resultSet.SiteOk, StateMsg = "没有找到完全匹配项" };
            }
            return result;
        }
        
        /// <summary>
        /// Reads app details from the JSON API rather than from HTML; the returned package name
        /// replaces the requested one only if the API supplies it.
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes result = new TargetRes();
            //https://apkpure.net/cn/xx/com.pubg.newstate
            web.ProxyIp = "192.168.1.253:1089";
            // Seeding from a GUID hash keeps instances created in the same instant from drawing
            // the same numbers.
            Random r = new Random(Guid.NewGuid().GetHashCode());
            // The signature value is "F" followed by the current time as a number and a random
            // number from 1 to 9999; the business id and device info headers are fixed.
            web.HeadText = "ual-access-signature: F" + DateTime.Now.ToInt64().ToString()+r.Next(1,10000).ToString()+ "\r\n" +
                            "ual-access-businessid: projecta\r\n" +
                            "ual-access-projecta: {\"device_info\":{\"abis\":[\"x86\",\"armeabi-v7a\",\"armeabi\"],\"brand\":\"samsung\",\"country_code\":\"CN\",\"imei\":\"\",\"language\":\"zh-CN\"}}";
            HttpResult response = web.PostJson("https://tapi.pureapk.com/v3/get_app_detail", "{\"package_name\":\"" + pkgName + "\",\"page\":\"Detail\",\"cached_size\":-1}");
            // A 500 gets exactly one retry, with the header rebuilt after a one-millisecond wait
            // so the retry carries a new random part.
            if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError) 
            {
                System.Threading.Thread.Sleep(1);
                web.HeadText = "ual-access-signature: F" + DateTime.Now.ToInt64().ToString() + r.Next(1, 10000).ToString() + "\r\n" +
                            "ual-access-businessid: projecta\r\n" +
                            "ual-access-projecta: {\"device_info\":{\"abis\":[\"x86\",\"armeabi-v7a\",\"armeabi\"],\"brand\":\"samsung\",\"country_code\":\"CN\",\"imei\":\"\",\"language\":\"zh-CN\"}}";
                response = web.PostJson("https://tapi.pureapk.com/v3/get_app_detail", "{\"package_name\":\"" + pkgName + "\",\"page\":\"Detail\",\"cached_size\":-1}");
            }
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                result.SiteOk = true;
                //请求成功
                try
                {
                    // Any exception while reading the body, such as invalid JSON or a missing
                    // app_detail object, is caught below.
                    JObject tmp_obj_data = JObject.Parse(response.Html);
                    // A retcode other than 0, or a missing one read as -1, leaves the result
                    // unfilled, so IsOk stays false and no message is set.
                    if (tmp_obj_data.GetJsonValue("retcode", -1) == 0)
                    {
                        JToken app_detail = tmp_obj_data["app_detail"];

                        // Each screenshot contributes the url of its original entry; entries
                        // without one are skipped.
                        var screenshots = app_detail["screenshots"] as JArray;
                        if (screenshots != null)
                        {
                            for (int i = 0; i < screenshots.Count; i++)
                            {
                                var s = screenshots[i];
                                var originalS = s["original"];
                                if (originalS != null)
                                {
                                    result.PreviewImgs.Add(originalS.GetJsonValue("url", ""));
                                }
                            }
                        }
                        result.ResName = app_detail.GetJsonValue("title", "");
                        result.ResVer = app_detail.GetJsonValue("version_name", "");
                        result.pkgName = app_detail.GetJsonValue("package_name", "");
                        result.IconUrl = app_detail.GetJsonValue("icon_url", "");
                        // When icon_url is empty, the address from icon.original.url is used
                        // instead.
                        if (result.IconUrl.Length == 0)
                        {
                            var appIcon = app_detail["icon"];
                            if (appIcon != null)
                            {
                                result.IconUrl = appIcon["original"].GetJsonValue("url", "");
                            }
                        }
                        result.NewFeature = app_detail.GetJsonValue("whatsnew", "");
                        // Notes that look like HTML are flattened: <br> becomes a line break, the
                        // inner text is taken and entities are decoded, so "Fixes<br>&amp; tweaks"
                        // becomes "Fixes" and "& tweaks" on two lines.
                        if (result.NewFeature.IndexOfEx("<br>") >= 0 || result.NewFeature.IndexOfEx("</p>") >= 0 || result.NewFeature.IndexOfEx("style=") >= 0)
                        {
                            var htmlDoc = new HtmlDocument();
                            htmlDoc.LoadHtml(result.NewFeature.Replace("<br>", "\r\n"));
                            result.NewFeature = System.Web.HttpUtility.HtmlDecode(htmlDoc.DocumentNode.GetInnerText());
                        }
                        if (UseTran )
                        {
                            result.NewFeature= result.GetNewFeatureChs();
                        }
                       
                        result.authorName = app_detail.GetJsonValue("developer", "");
                        // Without an asset object, size and download link stay at their defaults;
                        // a type other than "APK" marks XAPK, and url_seed is preferred over url.
                        var appAsset = app_detail["asset"];
                        if (appAsset != null)
                        {
                            result.FileSize = appAsset.GetJsonValue("size", 0L);
                            string type = appAsset.GetJsonValue("type", "");
                            if (type != "APK")
                            {
                                result.IsXApk = true;
                            }
                            result.ApkDownUrl = appAsset.GetJsonValue("url_seed", "");
                            if (result.ApkDownUrl.Length == 0)
                            {
                                result.ApkDownUrl = appAsset.GetJsonValue("url", "");
                            }
                        }

                        // The page link is built from the URL-encoded label followed by the
                        // requested package name.
                        result.TargetUrl = "https://apkpure.net/cn/" + web.UrlEncode(app_detail.GetJsonValue("label", "")) + "/" + pkgName;
                        result.ApkPublishTime = app_detail.GetJsonValue("update_date", "").ToDateTime().ToInt64();
                    }
                }
                catch (Exception ex)
                {
                    // An exception keeps whatever fields were filled before it, and the name check
                    // below can still set IsOk if the title was already read.
                    result.GetError = true;
                    result.IsOk = false;
                    result.StateMsg = ex.Message;
                }
                if (result.ResName.Length > 0)
                {
                    result.IsOk = true;
                }
            }
            else
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound) { result.SiteOk = true; }
                result.GetError = true;
                result.IsOk = false;
                // The numeric status is prefixed to the description, so a 403 reads
                // "[403]Forbidden".
                result.StateMsg ="["+((int)response.StatusCode).ToString()+"]"+ response.StatusDescription;
            }
            return result;
        }
    }
}
