/*
 * Queries the 7723 mobile gateway API for app search results and single-app details, mapping the
 * JSON onto TargetResResult and TargetRes for the ITargetGet interface. Each request builds a
 * parameter dictionary and a header dictionary, and GetSign signs their merged, sorted contents
 * with MD5 plus a salt. The signed headers are then written into the shared web client as
 * CRLF-separated "key:value" text before the GET. Success requires HTTP 200 and a public_response
 * code of 20000, and JSON parse failures are caught and reported through GetError and StateMsg.
 * GetRes and the one-argument GetResList only fix the exact-title flag.
 */
using JallaNix.TargetGet;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using ryCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Interface.TargetGet
{
    //https://www.7723.cn
    public class App7723 : ITargetGet
    {
        public string Id { get; } = "7723";
        public string Name { get; } = "7723";
        public string Desc { get; } = "";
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
        //使用中转链接访问
        public bool UseTran { get; set; } = false;
        /// <summary>
        /// Client shared by both request methods. Each call overwrites HeadText and UserAgent
        /// before sending, so the headers always belong to the most recent call on this instance.
        /// </summary>
        RyWeb.QuickWeb web = new RyWeb.QuickWeb();
        private string GetUnicode(string text)
        {
            var ret = "";
            for (int i = 0; i < text.Length; i++)
            {
                ret += string.Format("\\u{0:x4}", (int)text[i]);
            }
            return ret;
        }
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            // This assignment is static on ServicePointManager, so it switches every later request
            // in the process to TLS 1.2 only.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            TargetResResult targetResResult = new TargetResResult();
            //调用7723的api
            //参数
            string time_stamp = DateTime.Now.ToInt64().ToString();
            // MD5Encrypt always returns 32 hex characters, so Substring(0, 32) keeps the whole
            // digest of the timestamp as the nonce.
            string nonceStr = MD5Encrypt(time_stamp).Substring(0, 32);
            // These values repeat the path segments of the request URL below. They enter the
            // signature only, and data holds the raw keyword, not the URL-encoded one.
            var data = new Dictionary<string, object>
            {
                ["list_rows"] = "40",
                ["params_version_code"] = "393",
                ["key_word"] = keyword,
                ["page"] = "1",
            };

            var headers = new Dictionary<string, string>
            {
                ["time-stamp"] = time_stamp,
                ["sign"] = "YOUR_DEFAULT_SIGN",
                ["enable-base64"] = "1",
                ["method"] = "game.gst",
                ["sign-type"] = "md5",
                ["vers-code"] = "393",
                ["did"] = "null",
                ["wwwid"] = "0",
                ["app-id"] = "YOUR_APP_ID",
                ["format"] = "json",
                ["agent-code"] = "baidu",
                ["charset"] = "utf8",
                ["version"] = "3.2.0",
                ["nonce-str"] = nonceStr,
            };

            // 生成签名
            string sign = GetSign(data, headers);
            // The placeholder sign is replaced only after signing. GetSign excludes the "sign"
            // key, so the placeholder never affects the digest.
            headers["sign"] = sign;
            // The headers are joined in dictionary enumeration order, one "key:value" per line
            // with no trailing CRLF.
            string headtxt = "";
            foreach (var item in headers)
            {
                if (headtxt.Length > 0)
                {
                    headtxt += "\r\n";
                }
                headtxt += item.Key + ":" + item.Value;
            }

            web.HeadText = headtxt;
            web.UserAgent = "okhttp/3.11.0";
            // The keyword is URL-encoded into the path, while the signature was computed over its
            // unencoded form.
            var response = web.Get("http://m.gateway.7723api.com/v3/game/gs/list_rows/40/params_version_code/393/key_word/" + web.UrlEncode(keyword) + "/page/1");
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    targetResResult.SiteOk = true;
                    var mJson = JObject.Parse(response.Html);
                    var public_response = mJson["public_response"];
                    // Only a public_response code of 20000 is treated as success. A missing or
                    // different code leaves the list empty, so the no-match message is set below.
                    if (null != public_response && public_response.GetJsonValue("code", 0) == 20000)
                    {
                        var games = mJson["game_gs_response"] as JArray;
                        if (null != games)
                        {
                            for (var i = 0; i < games.Count; i++)
                            {
                                var itemData = games[i];
                                // Each JSON item maps field by field, with "" or 0 as the default
                                // when a key is missing. The size text is converted to a number by
                                // RyFiles.GetFileSizeBySizeStr.
                                var targetRes = new TargetRes()
                                {
                                    SiteOk = true,
                                    IsOk = true,
                                    ResName = itemData.GetJsonValue("title", ""),
                                    ResVer = itemData.GetJsonValue("version", ""),
                                    pkgName = itemData.GetJsonValue("apk_pkg", ""),
                                    appId = itemData.GetJsonValue("id", ""),
                                    IconUrl = itemData.GetJsonValue("newicon", ""),
                                    FileSize = RyFiles.GetFileSizeBySizeStr(itemData.GetJsonValue("size", "")),
                                    ApkDownUrl = itemData.GetJsonValue("localdownloadUrl", ""),
                                    authorName = itemData.GetJsonValue("developers", ""),
                                    ApkPublishTime = itemData.GetJsonValue("up_time", 0L),
                                };
                                targetRes.TargetUrl = "https://www.7723.cn/apps/" + targetRes.appId;
                                // newicon is preferred, and icon is the fallback when newicon is
                                // empty.
                                if (targetRes.IconUrl.Length == 0)
                                {
                                    targetRes.IconUrl = itemData.GetJsonValue("icon", "");
                                }
                                // The package format is judged only by the suffix of the download
                                // URL.
                                if (targetRes.ApkDownUrl.EndsWith(".xapk"))
                                {
                                    targetRes.IsXApk = true;
                                }
                                // Entries without a title are dropped. With only_samename, only
                                // titles that equal the keyword exactly are kept.
                                if (only_samename && targetRes.ResName != keyword)
                                {
                                    continue;
                                }
                                if (targetRes.ResName.Length > 0)
                                {
                                    targetResResult.List.Add(targetRes);
                                }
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
                catch (Exception ex)
                {
                    // Any exception while parsing or mapping, such as a non-JSON body, turns the
                    // whole result into an error carrying the exception message. Entries added
                    // before the failure stay in List, but IsOk is false.
                    targetResResult.GetError = true;
                    targetResResult.IsOk = false;
                    targetResResult.StateMsg = ex.Message;
                }
            }
            else
            {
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
        /// <summary>
        /// This returns the first search hit whose title equals the keyword exactly.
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
        /// Fetches one game from the gateway by appid alone. pkgName only influences a local url
        /// variable here, while the package name, icon and the rest are all taken from the API
        /// response.
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            TargetRes targetRes = new TargetRes();
            var url = "https://www.7723.cn/apps/" + appid;
            if (pkgName.StartsWith("vid.", StringComparison.OrdinalIgnoreCase))
            {
                if (pkgName == "vid.0.0")
                {
                    url = "https://www.7723.cn/apps/" + appid;
                }
                else
                {
                    url = VirtualPkgName.GetVUrl(pkgName);
                    if (url.Length == 0)
                    {
                        url = "https://www.7723.cn/apps/" + appid;
                    }
                }
            }
            //调用7723的api
            //参数
            string time_stamp = DateTime.Now.ToInt64().ToString();
            string nonceStr = MD5Encrypt(time_stamp).Substring(0, 32);
            // Only params_version_code and game_id are signed, matching the segments of the si
            // request path.
            var data = new Dictionary<string, object>
            {
                ["params_version_code"] = "393",
                ["game_id"] = appid,
            };

            var headers = new Dictionary<string, string>
            {
                ["time-stamp"] = time_stamp,
                ["sign"] = "YOUR_DEFAULT_SIGN",
                ["enable-base64"] = "1",
                ["method"] = "game.si",
                ["sign-type"] = "md5",
                ["vers-code"] = "393",
                ["did"] = "null",
                ["wwwid"] = "0",
                ["app-id"] = "YOUR_APP_ID",
                ["format"] = "json",
                ["agent-code"] = "baidu",
                ["charset"] = "utf8",
                ["version"] = "3.7.0",
                ["nonce-str"] = nonceStr,
            };

            // 生成签名
            string sign = GetSign(data, headers);
            headers["sign"] = sign;
            string headtxt = "";
            foreach (var item in headers)
            {
                if (headtxt.Length > 0)
                {
                    headtxt += "\r\n";
                }
                headtxt += item.Key + ":" + item.Value;
            }

            web.HeadText = headtxt;
            web.UserAgent = "okhttp/3.11.0";
            var response = web.Get("http://m.gateway.7723api.com/v3/game/si/game_id/" + appid + "/params_version_code/393");
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    var mJson = JObject.Parse(response.Html);
                    var public_response = mJson["public_response"];
                    if (null != public_response && public_response.GetJsonValue("code", 0) == 20000)
                    {
                        // If game_si_response is missing, the method returns a TargetRes with IsOk
                        // false and no error flag or message.
                        var game = mJson["game_si_response"];
                        if (null != game)
                        {
                            targetRes.IsOk = true;
                            targetRes.appId = game.GetJsonValue("id", "");
                            targetRes.authorName = game.GetJsonValue("author_name", "");
                            targetRes.pkgName = game.GetJsonValue("apk_pkg", "");
                            targetRes.ApkDownUrl = game.GetJsonValue("localdownloadUrl", "");
                            if (targetRes.ApkDownUrl.EndsWith(".xapk"))
                            {
                                targetRes.IsXApk = true;
                            }
                            targetRes.ApkPublishTime = game.GetJsonValue("up_time", 0L);
                            targetRes.FileSize = RyFiles.GetFileSizeBySizeStr(game.GetJsonValue("size", ""));
                            targetRes.IconUrl = game.GetJsonValue("newicon", "");
                            if(targetRes.IconUrl.Length == 0)
                            {
                                targetRes.IconUrl = game.GetJsonValue("icon", "");
                            }
                            // The name comes from simple_name here, while the search uses title,
                            // so the same app can carry different names on the two paths.
                            targetRes.ResName = game.GetJsonValue("simple_name", "");
                            targetRes.ResVer = game.GetJsonValue("version", "");
                            targetRes.TargetUrl = "https://www.7723.cn/apps/" + appid;

                            // screencap is a '|'-separated list, and empty pieces are skipped. For
                            // example, "a.jpg||b.jpg" adds two preview images.
                            var PreviewImgs = game.GetJsonValue("screencap", "").Split('|');
                            if (null != PreviewImgs)
                            {
                                for (var i = 0; i < PreviewImgs.Length; i++)
                                {
                                    if (PreviewImgs[i].Length == 0)
                                    {
                                        continue;
                                    }
                                    targetRes.PreviewImgs.Add(PreviewImgs[i]);
                                }
                            }
                        }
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
                targetRes.GetError = true;
                targetRes.IsOk = false;
                targetRes.StateMsg = response.StatusCode.ToInt() + "[" + response.StatusDescription + "]";
            }
            return targetRes;
        }

        /// <summary>
        /// 生成 m.gateway.7723api.com 请求签名
        /// </summary>
        /// <param name="data">请求参数</param>
        /// <param name="headers">请求头，包含time-stamp, nonce-str等</param>
        public string GetSign(Dictionary<string, object> data, Dictionary<string, string> headers)
        {
            // 定义必须排除的干扰项Keys
            var excludeKeys = new HashSet<string> { "vers-code", "agent-code",
                               "wwwid", "Content-Type", "Host", "Connection",
                               "Accept-Encoding", "User-Agent", "Content-Length","sign"};

            // 创建truc字典：包含Headers(过滤后) 和 data参数
            var truc = new Dictionary<string, string>();

            // 填充合并参数
            foreach (var kvp in headers)
            {
                // Headers in the exclusion set, including "sign" itself, stay out of the signed
                // string. Every other header is signed.
                if (!excludeKeys.Contains(kvp.Key))
                {
                    truc[kvp.Key] = kvp.Value;
                }
            }
            foreach (var d in data)
            {
                // Data values overwrite a header with the same key, and a null value is signed as
                // "".
                truc[d.Key] = d.Value?.ToString() ?? "";
            }

            // 排序：按 Key 字母顺序 a-z 排序
            var sortedKeys = truc.Keys.OrderBy(key => key).ToList();

            // 拼接字符串 C
            var strBuilder = new StringBuilder();
            foreach (var key in sortedKeys)
            {
                // 拼接规则: key=value&
                strBuilder.Append($"{key}={truc[key]}&");
            }
            // 去掉末尾多余的 &
            if (strBuilder.Length > 0) strBuilder.Length--;

            // 拼接盐值 (Salt)
            string str = "YOUR_SIGN_SALT";

            // 最终待加密字符串: C + str
            string finalStr = strBuilder.ToString() + str;
            // 计算 MD5 (小写)
            return MD5Encrypt(finalStr);
        }
        /// <summary>
        /// MD5 加密（32位小写）
        /// </summary>
        private string MD5Encrypt(string input)
        {
            // The input is hashed as UTF-8 bytes. The 16-byte digest is written as 32 lowercase
            // hex characters, two per byte.
            using (var md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                foreach (var b in hashBytes)
                {
                    sb.Append(b.ToString("x2")); // x2=小写，X2=大写
                }
                return sb.ToString();
            }
        }

    }
}
