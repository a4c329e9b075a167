/*
 * Queries the vivo app store's H5 JSON API. GetResList sends one search request and maps each item
 * under data.appSearchResponse.value to a TargetRes, and GetRes keeps the first exact-name match.
 * GetResByPkgName fetches one detail record by appid and package name, and also collects the
 * changelog, screenshots and privacy-policy link. Both lookups multiply the size in KB by 1024 to
 * get bytes. A JSON parse failure is caught and reported as GetError with the exception message,
 * while a non-OK HTTP status gives GetError with the status text.
 */
using System;
using Newtonsoft.Json.Linq;
using ryCommon;

namespace Interface.TargetGet
{
    /// <summary>
    /// vivo应用商店
    /// </summary>
    public class AppVivo : ITargetGet
    {
        RyWeb.QuickWeb web = new RyWeb.QuickWeb();

        public string Id { get; } = "vivo";
        public string Name { get; } = "vivo应用商店";
        public string Desc { get; } = "扫描vivo应用商店获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;
        public bool LittleGet { get; set; } = false;
        public int IsAbroadSite { get; set; } = 0;
        public int ResType { get; set; } = 0;

        public bool UseTran { get; set; } = false;

        /// <summary>
        /// 按名称搜索，size的单位是KB
        /// </summary>
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            TargetResResult ret = new TargetResResult();

            // Only page_index 1 with 20 apps per page is requested, so matches beyond those 20 are
            // never seen.
            string url = "https://h5-api.appstore.vivo.com.cn/h5appstore/search/result-list?app_version=2100&page_index=1&apps_per_page=20&target=local&cfrom=2&key=" + web.UrlEncode(keyword);
            ret.CurUrl = url;
            var hr = web.Get(url);
            ret.Html = hr.Html;

            if (hr.StatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    ret.SiteOk = true;
                    var jo = JObject.Parse(hr.Html);
                    // SelectToken returns null when the path is missing, and the as cast returns
                    // null when the token is not an array. Both cases mean "no results", not an
                    // error.
                    var list = jo.SelectToken("data.appSearchResponse.value") as JArray;
                    if (list != null && list.Count > 0)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            var td = list[i];
                            string ResName = td.GetJsonValue("title_zh", "");
                            if (only_samename)
                            {
                                // The exact-name filter compares against title_zh,
                                // case-sensitively.
                                if (ResName != keyword)
                                    continue;
                            }

                            TargetRes curApp = new TargetRes();
                            curApp.SiteOk = true;
                            curApp.ResName = ResName;
                            curApp.pkgName = td.GetJsonValue("package_name", "");
                            curApp.ApkDownUrl = td.GetJsonValue("download_url", "");
                            curApp.ResVer = td.GetJsonValue("version_name", "");
                            curApp.NewFeature = "";
                            curApp.authorName = td.GetJsonValue("developer", "");
                            curApp.IconUrl = td.GetJsonValue("icon_url", "");
                            curApp.PrivacyAgreement = "";
                            // An upload_time that cannot be parsed falls back to DateTime.MinValue
                            // before it is converted.
                            curApp.ApkPublishTime = td.GetJsonValue("upload_time", "").ToDateTime(DateTime.MinValue).ToInt64();
                            // This id is used both for the store page link and for a later
                            // GetResByPkgName call.
                            curApp.appId = td.GetJsonValue("id", "");
                            // For example, a size of 2048 KB becomes 2097152 bytes.
                            curApp.FileSize = td.GetJsonValue("size", 0L) * 1024;
                            curApp.TargetUrl = "https://h5.appstore.vivo.com.cn/#/details?appId=" + curApp.appId;
                            if (curApp.ResName.Length > 0)
                                curApp.IsOk = true;
                            ret.List.Add(curApp);
                        }
                    }

                    if (ret.List.Count > 0)
                        ret.IsOk = true;

                    if (!ret.IsOk)
                    {
                        ret.StateMsg = "没有找到完全匹配项";
                    }
                }
                catch (Exception ex)
                {
                    ret.GetError = true;
                    ret.IsOk = false;
                    ret.StateMsg = ex.Message;
                }
            }
            else
            {
                if (hr.StatusCode == System.Net.HttpStatusCode.NotFound)
                    ret.SiteOk = true;

                ret.GetError = true;
                ret.IsOk = false;
                ret.StateMsg = hr.StatusCode.ToInt().ToString() + "[" + hr.StatusDescription + "]";
            }

            return ret;
        }

        public TargetResResult GetResList(string keyword)
        {
            return GetResList(keyword, false);
        }

        public TargetRes GetRes(string keyword)
        {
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
        /// appid优先，appid为空时按包名查
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes app = new TargetRes();
            // The request needs at least one of the two values; with both empty it fails without
            // any request.
            if (appid.Length == 0 && pkgName.Length == 0)
            {
                app.GetError = true;
                app.IsOk = false;
                app.StateMsg = "必须输入appid";
                return app;
            }

            // appid goes into the path and pkgName into the query string. When appid is empty the
            // path ends in detail/, and only package_name identifies the app.
            var hr = web.Get("https://h5-api.appstore.vivo.com.cn/detail/" + appid + "?frompage=messageh5&app_version=2100&package_name=" + web.UrlEncode(pkgName));
            if (hr.StatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    app.SiteOk = true;
                    // The detail fields are read from the top level of the response, unlike the
                    // nested search response.
                    JObject jo = JObject.Parse(hr.Html);
                    app.ResName = jo.GetJsonValue("title_zh", "");
                    app.pkgName = jo.GetJsonValue("package_name", "");
                    app.ResVer = jo.GetJsonValue("version_name", "");
                    app.ApkDownUrl = jo.GetJsonValue("download_url", "");
                    app.IconUrl = jo.GetJsonValue("icon_url", "");
                    app.authorName = jo.GetJsonValue("developer", "");
                    app.NewFeature = jo.GetJsonValue("update_content", "");
                    app.FileSize = jo.GetJsonValue("size", 0L) * 1024;
                    app.ApkPublishTime = jo.GetJsonValue("upload_time", "").ToDateTime(DateTime.MinValue).ToInt64();
                    app.appId = jo.GetJsonValue("id", "");
                    app.PrivacyAgreement = jo.GetJsonValue("privacy_policy_url", "");
                    app.TargetUrl = "https://h5.appstore.vivo.com.cn/#/details?appId=" + app.appId;

                    // 截图地址以逗号分隔
                    var PreviewImgs = jo.GetJsonValue("screenshot", "").Split(',');
                    for (int i = 0; i < PreviewImgs.Length; i++)
                    {
                        if (PreviewImgs[i].Length == 0)
                        {
                            continue;
                        }
                        app.PreviewImgs.Add(PreviewImgs[i]);
                    }

                    // 名称和版本都有才算找到
                    if (app.ResName.Length > 0 && app.ResVer.Length > 0)
                        app.IsOk = true;

                    if (!app.IsOk)
                    {
                        app.StateMsg = "没有找到完全匹配项";
                    }
                }
                catch (Exception ex)
                {
                    app.GetError = true;
                    app.IsOk = false;
                    app.StateMsg = ex.Message;
                }
            }
            else
            {
                // A 404 counts as the store being reachable but still sets GetError.
                if (hr.StatusCode == System.Net.HttpStatusCode.NotFound)
                    app.SiteOk = true;

                app.GetError = true;
                app.IsOk = false;
                app.StateMsg = hr.StatusCode.ToInt().ToString() + "[" + hr.StatusDescription + "]";
            }

            return app;
        }

    }

}
