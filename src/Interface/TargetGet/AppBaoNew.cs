/*
 * Looks up apps through two JSON endpoints. GetResList posts a search request and turns each item
 * of the first component's itemData array into a TargetRes. GetResByPkgName posts a package name
 * and maps the returned appDetail object. Both set TLS 1.2 for the whole process before their
 * request, and both make sure the download link carries an fname parameter that names the file
 * after the package. Fields are read through helpers that turn a missing key into an empty string.
 * GetRes runs the search with exact-name filtering and returns the first match.
 */
using DotNet4.Utilities;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RyWeb;
using ryCommon;
using System;
using System.Collections.Generic;
using System.Net;

using JallaNix;

namespace Interface.TargetGet
{
    /// <summary>
    /// 扫描应用宝网获取资源信息
    /// </summary>
    public class AppBaoNew : ITargetGet
    {
        public string Id { get; } = "appbao";
        public string Name { get; } = "应用宝";
        public string Desc { get; } = "扫描应用宝获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;

        public bool LittleGet { get; set; } = false;

        private QuickWeb web = new QuickWeb();

        public int IsAbroadSite { get; set; } = 0;
        public int ResType { get; set; } = 0;
        public bool UseTran { get; set; } = false;

        private string GetUnicode(string text)
        {
            string strResult = "";
            for (int i = 0; i < text.Length; i++)
            {
                strResult += String.Format(@"\u{0:x4}", (int)text[i]);
            }
            // retuen: \u7684\u65b9\u6cd5
            return strResult;
        }



        /// <summary>
        /// 获取资源列表
        /// <param name="keyword">资源的关键字</param>
        /// </summary>
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            // ServicePointManager is static, so this replaces the protocol setting for every
            // connection in the process, not just this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            TargetResResult rt = new TargetResResult();
            string url = "https://yybadaccess.3g.qq.com/v2/dynamicard_yybhome";
            // Only the keyword is inserted into the fixed body, escaped by GetUnicode. The request
            // asks for the first 10 results (offset 0, size 10).
            HttpResult html = web.PostJson(url, @"{""head"":{""cmd"":""dynamicard_yybhome"",""authInfo"":{""businessId"":""AuthName""},""deviceInfo"":{""platform"":1},""userInfo"":{""guid"":""00000000-0000-0000-0000-000000000000""},""expSceneIds"":"""",""hostAppInfo"":{""scene"": ""search_result""}},""body"":{""bid"":""yybhome"",""offset"":0,""size"":10,""preview"":false,""listS"":{""region"":{""repStr"":[""CN""]},""keyword"":{""repStr"":[""" + GetUnicode(keyword) + @"""]}},""layout"":""yybn_search_result_list""}}");
            if (html.StatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    JObject json = JObject.Parse(html.Html);

                    // Only the first component's itemData is read. If that path is missing, the
                    // search is reported as finding no app.
                    var result = json.SelectToken(".data.components[0].data.itemData");
                    if (result != null)
                    {
                        // If the token at that path is not an array, the cast throws and the catch
                        // below turns it into an error result.
                        var arr = (JArray)result;
                        if (arr != null)
                        {
                            for (int i = 0; i < arr.Count; i++)
                            {
                                var item = arr[i];
                                // Items are matched by exact name under only_samename. Every kept
                                // item is marked IsOk without any check on its name.
                                var verName = GetItemValue("version_name", ref item);
                                if (only_samename && GetItemValue("name", ref item) != keyword)
                                {
                                    continue;
                                }
                                var pkgname = GetItemValue("pkg_name", ref item);
                                var downurl = GetItemValue("download_url", ref item);
                                // When the link has no fname, fname=<package>.apk is added.
                                // Without '?', it opens a query before the first '&', so 'h/x&k=1'
                                // becomes 'h/x?fname=p.apk&k=1'. With '?', it becomes the first
                                // parameter, so 'h/x?k=1' gives the same result. An empty link
                                // becomes just '?fname=p.apk'.
                                if (downurl.IndexOfEx("fname") < 0)
                                {
                                    if (downurl.IndexOfEx("?") < 0)
                                    {
                                        int s = downurl.IndexOf("&");
                                        if (s < 0)
                                        {
                                            downurl += "?fname=" + pkgname + ".apk";
                                        }
                                        else
                                        {
                                            downurl = downurl.Substring(0, s) + "?fname=" + pkgname + ".apk" + downurl.Substring(s);
                                        }
                                    }
                                    else
                                    {
                                        int s = downurl.IndexOf("?");
                                        downurl = downurl.Substring(0, s) + "?fname=" + pkgname + ".apk&" + downurl.Substring(s + 1);
                                    }
                                }

                                rt.List.Add(new TargetRes
                                {
                                    ResName = GetItemValue("name", ref item),
                                    pkgName = pkgname,
                                    ApkDownUrl = downurl,
                                    ResVer = verName,
                                    NewFeature = "",
                                    IconUrl = GetItemValue("icon", ref item),

                                    FileSize = GetItemValue("apk_size", ref item).ToInt64(),
                                    authorName = GetItemValue("developer", ref item),
                                    PrivacyAgreement = GetItemValue("privacy_agreement", ref item),
                                    ApkPublishTime = GetItemValue("update_time", ref item).ToInt64(),
                                    TargetUrl = "https://sj.qq.com/appdetail/" + pkgname,
                                    IsOk = true
                                });
                            }
                            // IsOk and StateMsg depend only on whether any item passed the name
                            // filter.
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
                        // A missing itemData path is reported as an error, not as an empty
                        // success.
                        rt.GetError = true;
                        rt.IsOk = false;
                        rt.StateMsg = "没有搜索到应用";
                    }

                }
                catch (Exception ex)
                {
                    // Parse errors and cast failures both end here and carry the exception
                    // message.
                    rt.GetError = true;
                    rt.IsOk = false;
                    rt.StateMsg = ex.Message;
                }
            }
            else
            {
                rt.GetError = true;
                rt.IsOk = false;
                // A response other than 200 reports the numeric status with its description, e.g.
                // '500[Internal Server Error]'.
                rt.StateMsg = html.StatusCode.ToInt().ToString() + "[" + html.StatusDescription + "]";
            }
            return rt;
        }
        public TargetResResult GetResList(string keyword)
        {

            return this.GetResList(keyword, false);
        }

        /// <summary>
        /// Returns the first exact-name match, or a new entry with IsOk false and the not-found
        /// message.
        /// </summary>
        public TargetRes GetRes(string keyword)
        {
            TargetResResult resList = GetResList(keyword, true);
            if (resList.IsOk && resList.List.Count > 0)
            {
                return resList.List[0];
            }

            TargetRes rt = new TargetRes();
            rt.IsOk = false;
            rt.StateMsg = "没有找到完全匹配项";
            return rt;
        }

        /// <summary>
        /// 根据包名获取资源信息
        /// </summary>
        /// <param name="pkgName">包名</param>
        /// <param name="appid">应用ID</param>
        /// <returns>资源信息</returns>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            // Same process-wide protocol setting as in GetResList.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            TargetRes rt = new TargetRes();
            string url = "https://jsonproxy.3g.qq.com/forward?cmdid=2695";
            
            // The package name goes into the JSON body as it is, so it must not contain quotes or
            // backslashes.
            HttpResult html = web.Post(url, @"{""req"":{""pkgName"":""" + pkgName + @"""}}");
            if (html.StatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    JObject json = JObject.Parse(html.Html);

                    // Fields come from data.resp.appDetail. When that object is missing, the
                    // result is an error rather than an empty entry.
                    var info = json.SelectToken(".data.resp.appDetail");
                    if (info != null)
                    {
                        var verName = GetDetailValue("versionName", ref info);
                        var pkgname = GetDetailValue("pkgName", ref info);
                        var downurl = GetDetailValue("apkUrl", ref info);
                        // Same fname rewriting as in GetResList, using the package name from the
                        // response.
                        if (downurl.IndexOfEx("fname")<0)
                        {
                            if (downurl.IndexOfEx("?") < 0)
                            {
                                int s=downurl.IndexOf("&");
                                if (s < 0)
                                {
                                    downurl += "?fname=" + pkgname + ".apk";
                                }
                                else
                                {
                                    downurl=downurl.Substring(0,s)+"?fname=" + pkgname + ".apk"+ downurl.Substring(s);
                                }
                            }
                            else
                            {
                                int s=downurl.IndexOf("?");
                                downurl=downurl.Substring(0, s) + "?fname=" + pkgname + ".apk&" + downurl.Substring(s + 1);
                            }
                        }

                        rt.ResName = GetDetailValue("appName", ref info);
                        rt.pkgName = pkgname;
                        rt.ApkDownUrl = downurl;
                        rt.ResVer = verName;
                        rt.NewFeature = GetDetailValue("newFeature", ref info);
                        rt.authorName = GetDetailValue("authorName", ref info);
                        rt.IconUrl = GetDetailValue("iconUrl", ref info);
                        rt.PrivacyAgreement = GetDetailValue("privacyAgreement", ref info);
                        rt.ApkPublishTime = GetDetailValue("apkPublishTime", ref info).ToInt64();
                        rt.FileSize = GetDetailValue("fileSize", ref info).ToInt64();
                        rt.TargetUrl = "https://sj.qq.com/appdetail/" + GetDetailValue("pkgName", ref info);
                        // IsOk needs a non-empty app name.
                        if (rt.ResName.Length > 0)
                        {
                            rt.IsOk = true;
                        }
                    }
                    else
                    {
                        rt.GetError = true;
                        rt.IsOk = false;
                        rt.StateMsg = "没有搜索到应用";
                    }

                }
                catch (Exception ex)
                {
                    rt.GetError = true;
                    rt.IsOk = false;
                    rt.StateMsg = ex.Message;
                }
            }
            else
            {
                rt.GetError = true;
                rt.IsOk = false;
                rt.StateMsg = html.StatusCode.ToInt().ToString() + "[" + html.StatusDescription + "]";
            }
            return rt;
        }

        /// <summary>
        /// Indexing with a missing key returns null, which maps to an empty string. Present values
        /// go through ToString, so a nested object comes back as JSON text.
        /// </summary>
        private static string GetItemValue(string id, ref JToken e)
        {
            if (e[id] == null)
            {
                return "";
            }
            return e[id].ToString();
        }
        /// <summary>
        /// Same lookup as GetItemValue, used on the detail object.
        /// </summary>
        private static string GetDetailValue(string id, ref JToken e)
        {
            if (e[id] == null)
            {
                return "";
            }
            return e[id].ToString();
        }
    }
}
