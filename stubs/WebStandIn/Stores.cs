// Stand-in for the Chinese app stores that src/Interface/TargetGet reads: 应用宝 (yybadaccess.3g.qq.com,
// jsonproxy.3g.qq.com), 豌豆荚 (www.wandoujia.com), 华为 (web-drcn/store-drcn.hispace.dbankcloud.cn),
// vivo (h5-api.appstore.vivo.com.cn), 九游 (www.9game.cn), 7723 (m.gateway.7723api.com) and 好游快爆
// (api.3839app.com). A search lists the catalogue "apps" whose name holds the keyword; a detail page or
// API renders the app asked for; each answers in the shape its store class reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;
using ryCommon;
using static WebStandIn.Apps;

namespace WebStandIn
{
    /// <summary>
    /// The catalogue's apps, and what the store stand-ins share in showing them.
    /// </summary>
    public static class Apps
    {
        public static IEnumerable<JObject> All => Catalogue.List("apps");

        /// <summary>
        /// A store search: the apps whose name holds the keyword (any case) or whose package it is,
        /// exact names first.
        /// </summary>
        public static List<JObject> Find(string keyword)
        {
            keyword = (keyword ?? "").Trim();
            return All.Where(a => keyword.Length > 0 && (S(a, "name").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0 || S(a, "package") == keyword))
                .OrderBy(a => S(a, "name") == keyword ? 0 : 1).ToList();
        }

        /// <summary>
        /// The app whose field has the value; null when none has.
        /// </summary>
        public static JObject By(string field, string value)
        {
            return All.FirstOrDefault(a => (value ?? "").Length > 0 && S(a, field) == value);
        }

        public static string S(JObject a, string field) => a.GetJsonValue(field);
        public static long Size(JObject a) => (long)a["size"];
        /// <summary>
        /// The size as pages print it, e.g. "60 MB".
        /// </summary>
        public static string SizeText(JObject a) => (Size(a) / 1048576.0).ToString("0.##", CultureInfo.InvariantCulture) + " MB";
        /// <summary>
        /// The update day as Unix seconds.
        /// </summary>
        public static long Time(JObject a) => DateTime.Parse(S(a, "updated"), CultureInfo.InvariantCulture).ToInt64();
        public static string H(JObject a, string field) => HttpUtility.HtmlEncode(S(a, field));
        /// <summary>
        /// The mod sites' title: the name with a [MOD] tag when the app has mod features.
        /// </summary>
        public static string ModTitle(JObject a, string gap) => S(a, "name") + (S(a, "modInfo").Length > 0 ? gap + "[MOD]" : "");
        public static Response Page(string body, string bodyAttr = "") => Response.Text("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body" + bodyAttr + ">" + body + "</body></html>");
        public static Response Page(IEnumerable<JObject> apps, Func<JObject, string> item, string open, string close) => Page(open + string.Concat(apps.Select(item)) + close);
    }

    /// <summary>
    /// 应用宝: the search card API (JSON post, keyword as \u escapes) and the detail forward API.
    /// </summary>
    public class YingYongBao : IHostHandler
    {
        public bool Serves(string host, int port) => host == "yybadaccess.3g.qq.com" || host == "jsonproxy.3g.qq.com";

        public Response Handle(Request r)
        {
            JObject body = r.Json;
            if (r.Path == "/v2/dynamicard_yybhome")
            {
                var items = Find((string)body.SelectToken("body.listS.keyword.repStr[0]")).Take((int?)body.SelectToken("body.size") ?? 10).Select(a => new JObject
                {
                    { "name", S(a, "name") }, { "pkg_name", S(a, "package") }, { "version_name", S(a, "version") }, { "download_url", Down(a) },
                    { "icon", S(a, "icon") }, { "apk_size", Size(a).ToString() }, { "developer", S(a, "developer") },
                    { "privacy_agreement", S(a, "privacy") }, { "update_time", Time(a) },
                });
                var card = new JObject { { "cardId", "yybn_search_result_list" }, { "data", new JObject { { "itemData", new JArray(items) } } } };
                return Response.Json(new JObject { { "ret", 0 }, { "data", new JObject { { "components", new JArray(card) } } } });
            }
            if (r.Path == "/forward" && r.Query["cmdid"] == "2695")
            {
                JObject a = By("package", (string)body.SelectToken("req.pkgName")), resp = new JObject();
                if (a != null)
                {
                    resp["appDetail"] = new JObject
                    {
                        { "appName", S(a, "name") }, { "pkgName", S(a, "package") }, { "versionName", S(a, "version") }, { "apkUrl", Down(a) },
                        { "newFeature", S(a, "newFeature") }, { "authorName", S(a, "developer") }, { "iconUrl", S(a, "icon") },
                        { "privacyAgreement", S(a, "privacy") }, { "apkPublishTime", Time(a) }, { "fileSize", Size(a) },
                    };
                }
                return Response.Json(new JObject { { "ret", 0 }, { "data", new JObject { { "resp", resp } } } });
            }
            return null;
        }

        private static string Down(JObject a) => "https://imtt.dd.qq.com/sjy.10001/16891/apk/" + S(a, "slug") + ".apk?fsname=" + S(a, "package") + "_" + S(a, "version") + ".apk";
    }

    /// <summary>
    /// 豌豆荚: search suggestions (JSON) and the app page by app id.
    /// </summary>
    public class Wandoujia : IHostHandler
    {
        public bool Serves(string host, int port) => host == "www.wandoujia.com";

        public Response Handle(Request r)
        {
            if (r.Path == "/search/sugs")
            {
                var list = Find(r.Query["key"]).Select(a => new JObject
                {
                    { "q", S(a, "name") }, { "pkn", S(a, "package") }, { "dlk", Down(a) }, { "vn", S(a, "version") },
                    { "ico", S(a, "icon") }, { "aid", S(a, "id") }, { "size", Size(a) },
                });
                return Response.Json(new JObject { { "r", new JArray(list) } });
            }
            if (!r.Path.StartsWith("/apps/")) return null;
            JObject b = By("id", r.Path.Substring(6));
            if (b == null) return Response.NotFound();
            return Page("<div class=\"app-icon\"><img src=\"" + H(b, "icon") + "\"></div><p class=\"app-name\"><span class=\"title\">" + H(b, "name") + "</span></p>" +
                "<div class=\"qr-info\"><a href=\"" + HttpUtility.HtmlEncode(Down(b)) + "\">下载</a></div><dl class=\"infos-list\">" +
                "<dt>大小</dt><dd><meta itemprop=\"fileSize\" content=\"" + SizeText(b) + "\">" + SizeText(b) + "</dd><dt>版本</dt><dd>" + H(b, "version") + "</dd>" +
                "<dt>开发者</dt><dd><span>" + H(b, "developer") + "</span></dd><dt>更新</dt><dd itemprop=\"datePublished\" datetime=\"" + H(b, "updated") + "\">" + H(b, "updated") + "</dd></dl>" +
                "<div class=\"desc-info\"><h2 class=\"block-title\">更新内容</h2><div>" + H(b, "newFeature") + "</div></div><a class=\"privacy-link\" href=\"" + H(b, "privacy") + "\">隐私政策</a>",
                " data-pn=\"" + H(b, "package") + "\"");
        }

        private static string Down(JObject a) => "https://www.wandoujia.com/apps/" + S(a, "id") + "/download/dot?ch=detail_normal_dl";
    }

    /// <summary>
    /// 华为应用市场: the web search (asked through the relay with an Interface-Code header that
    /// getInterfaceCode issued) and the client API's app page by app id or package.
    /// </summary>
    public class Huawei : IHostHandler
    {
        private static readonly HashSet<string> codes = new HashSet<string>();

        public bool Serves(string host, int port) => host == "web-drcn.hispace.dbankcloud.cn" || host == "store-drcn.hispace.dbankcloud.cn";

        public Response Handle(Request r)
        {
            if (r.Path == "/webedge/getInterfaceCode")
            {
                string code = Guid.NewGuid().ToString("N");
                lock (codes) codes.Add(code);
                return Response.Json(new JValue(code));
            }
            if (r.Path == "/uowap/index" && r.Query["method"] == "internal.getTabDetail")
            {
                string code = (r.Headers["Interface-Code"] ?? "").Split('_')[0];
                lock (codes) if (!codes.Contains(code)) return Response.Text("{\"error\":\"invalid interface code\"}", "application/json", 403);
                string uri = r.Query["uri"] ?? "";
                string keyword = uri.StartsWith("searchApp|") ? uri.Substring(10) : "";
                var found = Find(keyword);
                // A best-match card for the exact name, then the result list, as the site's tab shows them.
                var cards = new[] { found.Where(a => S(a, "name") == keyword), found }.Select(l => new JObject { { "layoutId", 1 }, { "dataList", new JArray(l.Select(a => new JObject
                {
                    { "appid", AppId(a) }, { "name", S(a, "name") }, { "package", S(a, "package") }, { "appVersionName", S(a, "version") },
                    { "icon", S(a, "icon") }, { "size", Size(a) },
                })) } });
                return Response.Json(new JObject { { "layoutData", new JArray(cards) } });
            }
            if (r.Path == "/hwmarket/api/clientApi" && r.Form["method"] == "client.getTabDetail")
            {
                string uri = r.Form["uri"] ?? "";
                JObject a = uri.StartsWith("app|") ? All.FirstOrDefault(x => AppId(x) == uri.Substring(4)) : uri.StartsWith("package|") ? By("package", uri.Substring(8)) : null;
                if (a == null)
                {
                    return Response.Json(new JObject { { "layoutData", new JArray(Card(0, new JObject { { "name", "相关推荐" } })) } });
                }
                var others = new JArray(All.Where(x => x != a).Select(x => S(x, "name")));
                var license = new JArray(new JObject { { "name", "开发者" }, { "text", S(a, "developer") } }, new JObject { { "name", "隐私政策" }, { "text", S(a, "privacy") } });
                var layouts = new JArray(
                    Card(10, new JObject
                    {
                        { "appid", AppId(a) }, { "name", S(a, "name") }, { "package", S(a, "package") }, { "versionName", S(a, "version") }, { "icon", S(a, "icon") },
                        { "size", Size(a).ToString() }, { "portalUrl", "https://appgallery.huawei.com/app/" + AppId(a) }, { "downurl", "https://appgallery.cloud.huawei.com/appdl/" + AppId(a) },
                    }),
                    Card(41, new JObject { { "images", a["screens"] } }),
                    Card(12, new JObject { { "title", "介绍" }, { "body", S(a, "name") + " - " + S(a, "developer") } }),
                    Card(13, new JObject { { "releaseDate", S(a, "updated") } }),
                    Card(14, new JObject { { "title", "更新" }, { "body", S(a, "newFeature") } }),
                    Card(15, new JObject { { "title", "评论" }, { "body", "" } }),
                    Card(16, new JObject { { "title", "相关推荐" }, { "list", others } }),
                    Card(17, new JObject { { "title", "同开发者" }, { "list", new JArray(All.Where(x => x != a && S(x, "developer") == S(a, "developer")).Select(x => S(x, "name"))) } }),
                    Card(18, new JObject { { "title", "标签" }, { "list", new JArray() } }),
                    Card(19, new JObject { { "title", "应用信息" }, { "list", license } }));
                return Response.Json(new JObject { { "layoutData", layouts } });
            }
            return null;
        }

        private static string AppId(JObject a) => "C" + S(a, "id");
        private static JObject Card(int layoutId, JObject data) => new JObject { { "layoutId", layoutId }, { "dataList", new JArray(data) } };
    }

    /// <summary>
    /// vivo应用商店: the H5 search list and the detail API (by app id in the path, else by package).
    /// </summary>
    public class Vivo : IHostHandler
    {
        public bool Serves(string host, int port) => host == "h5-api.appstore.vivo.com.cn";

        public Response Handle(Request r)
        {
            if (r.Path == "/h5appstore/search/result-list")
            {
                var list = new JArray(Find(r.Query["key"]).Take(r.Query["apps_per_page"].ToInt(20)).Select(Item));
                return Response.Json(new JObject { { "code", 0 }, { "data", new JObject { { "appSearchResponse", new JObject { { "value", list } } } } } });
            }
            if (!r.Path.StartsWith("/detail/")) return null;
            string id = r.Path.Substring(8);
            JObject a = id.Length > 0 ? By("id", id) : By("package", r.Query["package_name"]);
            if (a == null) return Response.Json(new JObject());
            JObject d = Item(a);
            d["update_content"] = S(a, "newFeature");
            d["screenshot"] = string.Join(",", a["screens"].Values<string>());
            d["privacy_policy_url"] = S(a, "privacy");
            return Response.Json(d);
        }

        private static JObject Item(JObject a) => new JObject
        {
            { "id", (long)a["id"] }, { "title_zh", S(a, "name") }, { "package_name", S(a, "package") }, { "version_name", S(a, "version") },
            { "icon_url", S(a, "icon") }, { "download_url", "https://apkdownload.vivo.com.cn/appstore/app/" + S(a, "id") + ".apk" },
            { "size", Size(a) / 1024 }, { "developer", S(a, "developer") }, { "upload_time", S(a, "updated") },
        };
    }

    /// <summary>
    /// 九游: the search page and the game page https://www.9game.cn/{slug}/.
    /// </summary>
    public class NineGame : IHostHandler
    {
        public bool Serves(string host, int port) => host == "www.9game.cn";

        public Response Handle(Request r)
        {
            if (r.Path == "/search/")
            {
                return Page(Find(r.Query["keyword"]), a => "<li><div class=\"pic\"><img src=\"" + H(a, "icon") + "\"></div><p class=\"name\"><a href=\"/" + H(a, "slug") + "/\">" + H(a, "name") + "</a></p>" +
                    "<p class=\"version\">" + H(a, "version") + "</p><p class=\"size\">" + SizeText(a) + "</p>" + Down(a) + "</li>", "<ul class=\"search-list\">", "</ul>");
            }
            JObject b = By("slug", r.Path.Trim('/'));
            if (b == null) return Response.NotFound();
            return Page("<h1 class=\"name\">" + H(b, "name") + "</h1><div class=\"pic\"><img src=\"" + H(b, "icon") + "\"></div>" + Down(b) +
                "<dl><dt>版本</dt><dd>" + H(b, "version") + "</dd><dt>大小</dt><dd>" + SizeText(b) + "</dd><dt>开发商</dt><dd>" + H(b, "developer") + "</dd>" +
                "<dt>更新时间</dt><dd>" + H(b, "updated") + "</dd></dl><div class=\"update-info\">" + H(b, "newFeature") + "</div>");
        }

        private static string Down(JObject a) => "<a class=\"btn-down\" href=\"https://downali.9game.cn/apk/" + H(a, "slug") + ".apk\" data-pkg=\"" + H(a, "package") + "\">下载</a>";
    }

    /// <summary>
    /// 7723's game gateway: search (game.gst) and game info (game.si), parameters as path pairs, each
    /// request signed over its parameters and signed headers.
    /// </summary>
    public class Gateway7723 : IHostHandler
    {
        private static readonly string[] signedHeaders = { "time-stamp", "enable-base64", "method", "sign-type", "did", "app-id", "format", "charset", "version", "nonce-str" };

        public bool Serves(string host, int port) => host == "m.gateway.7723api.com";

        public Response Handle(Request r)
        {
            string[] seg = r.Path.Trim('/').Split('/');
            if (seg.Length < 3 || seg[0] != "v3" || seg[1] != "game") return null;
            var args = new SortedDictionary<string, string>(StringComparer.Ordinal);
            for (int i = 3; i + 1 < seg.Length; i += 2) args[seg[i]] = HttpUtility.UrlDecode(seg[i + 1]);
            var signed = new SortedDictionary<string, string>(args, StringComparer.Ordinal);
            foreach (string h in signedHeaders.Where(h => r.Headers[h] != null)) signed[h] = r.Headers[h];
            if (rySafe.MD5Sha1.GetMD5(string.Join("&", signed.Select(p => p.Key + "=" + p.Value)) + "YOUR_SIGN_SALT") != r.Headers["sign"])
            {
                return Response.Json(new JObject { { "public_response", new JObject { { "code", 40001 }, { "msg", "签名错误" } } } });
            }
            if (seg[2] == "gs")
            {
                var games = new JArray(Find(args["key_word"]).Take(int.Parse(args["list_rows"])).Select(a => new JObject
                {
                    { "id", S(a, "id") }, { "title", S(a, "name") }, { "version", S(a, "version") }, { "apk_pkg", S(a, "package") }, { "newicon", S(a, "icon") },
                    { "size", SizeText(a) }, { "localdownloadUrl", Down(a) }, { "developers", S(a, "developer") }, { "up_time", Time(a) },
                }));
                return Response.Json(new JObject { { "public_response", new JObject { { "code", 20000 } } }, { "game_gs_response", games } });
            }
            JObject b = seg[2] == "si" ? By("id", args["game_id"]) : null;
            if (b == null) return Response.Json(new JObject { { "public_response", new JObject { { "code", 40004 }, { "msg", "游戏不存在" } } } });
            var game = new JObject
            {
                { "id", S(b, "id") }, { "simple_name", S(b, "name") }, { "version", S(b, "version") }, { "apk_pkg", S(b, "package") }, { "newicon", S(b, "icon") },
                { "size", SizeText(b) }, { "localdownloadUrl", Down(b) }, { "author_name", S(b, "developer") }, { "up_time", Time(b) },
                { "screencap", string.Join("|", b["screens"].Values<string>()) },
            };
            return Response.Json(new JObject { { "public_response", new JObject { { "code", 20000 } } }, { "game_si_response", game } });
        }

        private static string Down(JObject a) => "https://d.7723.cn/apk/" + S(a, "slug") + ".apk";
    }

    /// <summary>
    /// 好游快爆: the search API and the game intro API (by id, else by package).
    /// </summary>
    public class Api3839 : IHostHandler
    {
        public bool Serves(string host, int port) => host == "api.3839app.com";

        public Response Handle(Request r)
        {
            if (r.Path == "/android/search")
            {
                var data = new JArray(Find(r.Query["kw"]).Select(Item));
                return Response.Json(new JObject { { "code", 100 }, { "result", new JObject { { "data", data } } } });
            }
            Match m = Regex.Match(r.Path, "^/cdn/android/gameintro-home-1546-id-(.*?)-packag-(.*)-level-2\\.htm$");
            if (!m.Success) return null;
            JObject a = m.Groups[1].Value.Length > 0 ? By("id", m.Groups[1].Value) : By("package", m.Groups[2].Value);
            if (a == null) return Response.Json(new JObject { { "code", 101 }, { "msg", "游戏不存在" } });
            var result = new JObject { { "downinfo", Item(a) }, { "update_log", S(a, "newFeature") }, { "screenpath", a["screens"] } };
            return Response.Json(new JObject { { "code", 100 }, { "result", result } });
        }

        private static JObject Item(JObject a) => new JObject
        {
            { "id", (long)a["id"] }, { "appname", S(a, "name") }, { "packag", S(a, "package") }, { "version", S(a, "version") }, { "icopath", S(a, "icon") },
            { "apkurl", "https://d.3839app.com/apk/" + S(a, "slug") + ".apk" }, { "size_byte", Size(a) }, { "dev_name", S(a, "developer") }, { "updatetime", S(a, "updated") },
        };
    }
}
