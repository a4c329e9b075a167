/*
 * Looks apps up through a store's JSON API and maps the replies into TargetRes objects. GetResList
 * sends one search request for the first page and turns each entry of result.data into a result.
 * GetRes reuses it with the exact-name filter and takes the first hit. GetResByPkgName asks a
 * detail endpoint for one app by id and package, and also collects the update log and screenshots.
 * Every request goes through the one QuickWeb field, and outcome is reported through flags, not
 * exceptions: SiteOk for a 200 or 404 reply, GetError for a failed request or parse, IsOk when
 * usable data came back.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using ryCommon;

namespace Interface.TargetGet
{
    //https://www.3839.com
    /// <summary>
    /// 扫描好游快爆获取资源信息
    /// </summary>
    public class App3839app : ITargetGet
    {
        public string Id { get; } = "3839app";
        public string Name { get; } = "好游快爆";
        public string Desc { get; } = "扫描好游快爆获取资源信息";
        public string Author { get; } = "welvitra";
        public int Interface_Ver { get; } = 1;
        /// <summary>
        /// 是否构建小号请求，以便少发流量请求数据，一般用于搜索时
        /// </summary>
        public bool LittleGet { get; set; } = false;
        /// <summary>
        /// 0-国内站，1-国外站，2-国内国外都有
        /// </summary>
        public int IsAbroadSite { get; set; } = 0;
        /// <summary>
        /// 资源类型，0-应用资源，1-游戏资源
        /// </summary>
        public int ResType { get; set; } = 0;
        public bool UseTran { get; set; } = false;
        /// <summary>
        /// Shared client for every request this instance sends, so GetRes and GetResByPkgName reach
        /// the network only through it.
        /// </summary>
        RyWeb.QuickWeb web = new RyWeb.QuickWeb();

        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            TargetResResult targetResResult = new TargetResResult();
            // Only page 1 is requested, so matches further down the search results are never seen;
            // the keyword is URL-encoded so spaces and non-ASCII text stay intact in the query.
            string url = "https://api.3839app.com/android/search?kw=" + web.UrlEncode(keyword) + "&page=1";
            // CurUrl and Html are stored before the status check, so a caller can inspect the raw
            // reply even when the request failed.
            targetResResult.CurUrl = url;
            var response = web.Get(url);
            targetResResult.Html = response.Html;
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    // SiteOk is set before parsing, so a 200 reply holding malformed JSON still
                    // reports a reachable site while the catch below sets GetError.
                    targetResResult.SiteOk = true;
                    var mJson = JObject.Parse(response.Html);
                    // code为100表示成功
                    if (mJson.GetJsonValue("code", 0) == 100)
                    {
                        // The null-conditional access and the as-cast leave games null when result
                        // or data is missing or is not an array; the loop is then skipped and the
                        // no-match message follows.
                        var games = mJson["result"]?["data"] as JArray;
                        if (null != games)
                        {
                            for (var i = 0; i < games.Count; i++)
                            {
                                var itemData = games[i];
                                // Each mapped entry is marked IsOk up front; GetJsonValue is given
                                // empty or zero defaults for missing keys, and updatetime is
                                // converted with DateTime.MinValue passed as the fallback to
                                // ToDateTime.
                                var targetRes = new TargetRes()
                                {
                                    SiteOk = true,
                                    IsOk = true,
                                    ResName = itemData.GetJsonValue("appname", ""),
                                    ResVer = itemData.GetJsonValue("version", ""),
                                    pkgName = itemData.GetJsonValue("packag", ""),
                                    appId = itemData.GetJsonValue("id", ""),
                                    IconUrl = itemData.GetJsonValue("icopath", ""),
                                    FileSize = itemData.GetJsonValue("size_byte", 0L),
                                    ApkDownUrl = itemData.GetJsonValue("apkurl", ""),
                                    authorName = itemData.GetJsonValue("dev_name", ""),
                                    ApkPublishTime = itemData.GetJsonValue("updatetime", "").ToDateTime(DateTime.MinValue).ToInt64(),
                                };
                                // 页面地址由游戏ID拼出
                                targetRes.TargetUrl = "https://www.3839.com/a/" + targetRes.appId + ".htm";
                                // The comparison is exact and case-sensitive: with only_samename,
                                // keyword "abc" keeps an entry named "abc" but drops "ABC" and
                                // "abc 2".
                                if (only_samename && targetRes.ResName != keyword)
                                {
                                    continue;
                                }
                                // 没有名称的项丢弃
                                if (targetRes.ResName.Length > 0)
                                {
                                    targetResResult.List.Add(targetRes);
                                }
                            }
                        }
                    }
                    // A JSON code other than 100 only leaves the list empty; it does not set
                    // GetError, so callers see SiteOk true, IsOk false and the no-match message.
                    if (targetResResult.List.Count > 0)
                    {
                        targetResResult.IsOk = true;
                    }
                    if (!targetResResult.IsOk)
                    {
                        targetResResult.StateMsg = "没有找到完全匹配项";
                    }
                }
                catch (Exception ex)
                {
                    targetResResult.GetError = true;
                    targetResResult.IsOk = false;
                    targetResResult.StateMsg = ex.Message;
                }
            }
            else
            {
                // A 404 still means the site answered, so SiteOk tells a missing page apart from
                // an unreachable site; in both cases GetError is set and StateMsg holds the
                // numeric status followed by its description in brackets.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    targetResResult.SiteOk = true;
                }
                targetResResult.GetError = true;
                targetResResult.IsOk = false;
                targetResResult.StateMsg = response.StatusCode.ToInt() + "[" + response.StatusDescription + "]";
            }
            return targetResResult;
        }

        public TargetResResult GetResList(string keyword)
        {
            return GetResList(keyword, false);
        }

        public TargetRes GetRes(string keyword)
        {
            // Only the first exact match in API order is returned; on no match or any failure a
            // new TargetRes keeps just SiteOk, and the HTTP or parse message from the list call is
            // replaced by the no-match message.
            var result = GetResList(keyword, true);
            if (result.IsOk && result.List.Count > 0)
            {
                return result.List[0];
            }
            return new TargetRes { SiteOk = result.SiteOk, IsOk = false, StateMsg = "没有找到完全匹配项" };
        }

        /// <summary>
        /// 按游戏ID或包名取详情，两者都给时以ID为准
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes targetRes = new TargetRes();
            // Either identifier suffices and both go into the URL path, so an empty one leaves its
            // segment blank: appid "123" with no package gives ...-id-123-packag--level-2.htm.
            if (appid.Length == 0 && pkgName.Length == 0)
            {
                targetRes.GetError = true;
                targetRes.IsOk = false;
                targetRes.StateMsg = "必须输入appid";
                return targetRes;
            }
            var response = web.Get("https://api.3839app.com/cdn/android/gameintro-home-1546-id-" + appid + "-packag-" + pkgName + "-level-2.htm");
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    targetRes.SiteOk = true;
                    var mJson = JObject.Parse(response.Html);
                    var result = mJson["result"];
                    var downinfo = result?["downinfo"];
                    if (mJson.GetJsonValue("code", 0) == 100 && null != downinfo)
                    {
                        // This replaces the object created above, so only SiteOk is carried over;
                        // app fields come from result.downinfo, while update_log and screenpath
                        // are read from result itself.
                        targetRes = new TargetRes()
                        {
                            SiteOk = true,
                            ResName = downinfo.GetJsonValue("appname", ""),
                            ResVer = downinfo.GetJsonValue("version", ""),
                            pkgName = downinfo.GetJsonValue("packag", ""),
                            appId = downinfo.GetJsonValue("id", ""),
                            IconUrl = downinfo.GetJsonValue("icopath", ""),
                            FileSize = downinfo.GetJsonValue("size_byte", 0L),
                            ApkDownUrl = downinfo.GetJsonValue("apkurl", ""),
                            authorName = downinfo.GetJsonValue("dev_name", ""),
                            ApkPublishTime = downinfo.GetJsonValue("updatetime", "").ToDateTime(DateTime.MinValue).ToInt64(),
                        };
                        // 页面地址由游戏ID拼出
                        targetRes.TargetUrl = "https://www.3839.com/a/" + targetRes.appId + ".htm";
                        targetRes.NewFeature = result.GetJsonValue("update_log", "");
                        // 名称和版本都有才算找到
                        if (targetRes.ResName.Length > 0 && targetRes.ResVer.Length > 0)
                        {
                            targetRes.IsOk = true;
                        }
                        // Screenshot URLs are appended in API order and empty entries are skipped;
                        // without a screenpath array PreviewImgs is left unchanged.
                        var PreviewImgs = result["screenpath"] as JArray;
                        if (null != PreviewImgs)
                        {
                            for (var i = 0; i < PreviewImgs.Count; i++)
                            {
                                if (PreviewImgs[i].ToString().Length == 0)
                                {
                                    continue;
                                }
                                targetRes.PreviewImgs.Add(PreviewImgs[i].ToString());
                            }
                        }
                    }
                    // Reached both when the code or downinfo check fails and when name or version
                    // is empty, so each of these ends with the same no-match message.
                    if (!targetRes.IsOk)
                    {
                        targetRes.StateMsg = "没有找到完全匹配项";
                    }
                }
                catch (Exception ex)
                {
                    targetRes.GetError = true;
                    targetRes.IsOk = false;
                    targetRes.StateMsg = ex.Message;
                }
            }
            else
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    targetRes.SiteOk = true;
                }
                targetRes.GetError = true;
                targetRes.IsOk = false;
                targetRes.StateMsg = response.StatusCode.ToInt() + "[" + response.StatusDescription + "]";
            }
            return targetRes;
        }
    }
}
