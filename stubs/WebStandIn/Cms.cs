// Stand-in for the company's CMS portals, the hosts that DidAPI.GetSiteApi gives for each did:
// index.php?m=content&c=api|content_api|ajax&a=... as HtRes, HtCooper, BadWord and ProAPI.Post call them,
// answered as {code, msg, data}. Each host's data is catalogue.json's cms.sites[host]: categories,
// content (model download, news, zhuanji, special_news; is_360 marks a 360 partner resource), coopers
// (partner sites), badwords, domains (the site's own hosts; other download hosts are remote links). A saved
// partner site is added to its site's coopers. A site with "error_page" answers every call with that page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using ryCommon;

namespace WebStandIn
{
    public class Cms : IHostHandler
    {
        internal static JObject Sites => (JObject)Catalogue.Data["cms"]["sites"];

        /// <summary>
        /// Whether host is one of the CMS portals.
        /// </summary>
        internal static bool IsSite(string host)
        {
            return Sites[host] != null;
        }

        public bool Serves(string host, int port)
        {
            return IsSite(host);
        }

        public Response Handle(Request request)
        {
            if (request.Path != "/index.php") return null;
            var site = (JObject)Sites[request.Host];
            if (site["error_page"] != null) return Response.Text((string)site["error_page"], status: 500);
            var form = request.Form;
            string P(string name) => form[name] ?? request.Query[name] ?? "";
            long L(string name) => P(name).ToInt64();
            lock (site)
            {
                switch (request.Query["c"] + "." + request.Query["a"])
                {
                    case "api.getDownByTitleOrSoftName": return Ok(new JArray(FindRes(site, P).Select(r => WithCats(site, r))));
                    case "api.getTableCount": return TableCount(site, P("username"), L("starttime"), L("endtime"));
                    case "api.downloadDownHitsList":
                        {
                            string field = "hits_" + P("type").ToLower();
                            var list = Downloads(site, false).Where(r => ((long?)r[field] ?? 0) >= L("hits")).OrderByDescending(r => (long?)r[field] ?? 0);
                            return Ok(new JArray((P("sort") == "asc" ? list.Reverse() : list).Take((int)L("pagesize")).Select(r => WithCats(site, r))));
                        }
                    case "api.getParentCatid":
                        {
                            var cat = Cat(site, L("catid"));
                            if (cat == null) return Fail("栏目不存在");
                            return Ok(CatInfo(site, Cat(site, (long)cat["parentid"]) ?? cat));
                        }
                    case "api.getCategoryByCatid":
                        return Ok(new JArray(Cats(site).Where(c => (long)c["parentid"] == L("catid")).Select(c => CatInfo(site, c))));
                    case "api.getDownRemoteUrl":
                        return Ok(new JArray(Downloads(site, false).Where(r => !Ours(site, (string)r["downurl"]) && InTime(r, "updatetime", L("starttime"), L("endtime")))
                            .Select(r => new JObject { { "id", r["id"] }, { "Name", r["title"] }, { "Url", r["downurl"] }, { "itunes_url", Itunes(r) } })));
                    case "api.getDownInfoByPath":
                        return Ok(new JArray(Downloads(site, false).Where(r => PathOf((string)r["downurl"]) == PathOf(P("url"))).Select(r => new JObject {
                            { "id", r["id"] }, { "title", r["title"] }, { "url", PathOf((string)r["downurl"]) }, { "downurl", r["url"] }, { "downloadurl", r["downurl"] },
                            { "inputtime", r["inputtime"] }, { "updatetime", r["updatetime"] }, { "HitsTotal", r["hits_total"] }, { "HitsWeek", r["hits_week"] } })));
                    case "api.getDownByNameOrMd5":
                        {
                            var files = Downloads(site, false).Where(r => P("md5").Length > 0 ? (string)r["md5"] == P("md5") : PathOf((string)r["downurl"]).EndsWith("/" + P("filename")) && P("filename").Length > 0)
                                .Select(r => new JObject { { "id", r["id"] }, { "md5", r["md5"] }, { "Url", r["downurl"] }, { "Name", ((string)r["title"]).Contains((string)r["version"] ?? "") ? r["title"] : r["title"] + " " + r["version"] } }).ToList();
                            if (P("getall") == "1") return Ok(new JArray(files));
                            return files.Count > 0 ? Ok(files[0]) : Fail("没有找到文件");
                        }
                    case "api.getCooperDownHitsByTimeId":
                        {
                            var cooper = Coopers(site).FirstOrDefault(c => (long)c["id"] == L("cooperid"));
                            if (cooper == null) return Fail("合作站不存在");
                            long hits = L("starttime") > 0 && L("endtime") > 0
                                ? ((JArray)cooper["down_log"]).Where(h => InTime(h, "time", L("starttime"), L("endtime"))).Sum(h => (long)h["hits"]) : (long)cooper["down_total"];
                            return Ok(new JObject { { "down_hits", hits } });
                        }
                    case "api.SaveSoftCooper":
                        {
                            if (P("name").Length == 0) return Fail("名称不能为空");
                            long now = DateTime.Now.ToInt64();
                            var coopers = (JArray)(site["coopers"] ?? (site["coopers"] = new JArray()));
                            coopers.Add(new JObject { { "id", coopers.Select(c => (long)c["id"]).DefaultIfEmpty(0).Max() + 1 }, { "name", P("name") }, { "url", P("url") }, { "note", P("note") },
                                { "cooper", L("cooperid") }, { "soft_ids", "" }, { "inputtime", now }, { "updatetime", now },
                                { "down_total", 0 }, { "down_month", 0 }, { "down_week", 0 }, { "down_today", 0 }, { "down_log", new JArray() } });
                            return Ok(coopers.Last["id"], "保存成功");
                        }
                    case "api.isBadWord":
                        return Response.Text(BadWords(site).Any(b => P("word").IndexOf((string)b["badword"], StringComparison.OrdinalIgnoreCase) >= 0) ? "true" : "false");
                    case "api.getBadWordList":
                        return Ok(new JArray(BadWords(site).Where(b => ((string)b["badword"]).Contains(P("title")))));
                    case "ajax.public_bad_word":
                        {
                            var hit = BadWords(site).Where(b => ((string)b["range"]).Split(',').Contains(P("range")) && P("content").IndexOf((string)b["badword"], StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                            return Ok(new JObject { { "badwords", string.Join(",", hit.Select(b => (string)b["badword"])) }, { "work_level", hit.Select(b => (int)b["level"]).DefaultIfEmpty(0).Max() } });
                        }
                    case "content_api.CooperInfo":
                        {
                            var cooper = Coopers(site).FirstOrDefault(c => (long)c["id"] == L("id"));
                            return cooper == null ? Fail("合作站不存在") : Ok(cooper);
                        }
                    case "content_api.isAtCooperLink":
                        return Ok(FindCoopers(site, P("search_name"), P("keyword")).Select(c => (long)c["id"]).FirstOrDefault());
                    case "content_api.downIsCooper":
                        return Ok(Downloads(site, true).Any(r => (long)r["id"] == L("id") && (int?)r["is_360"] == 1));
                    case "content_api.CooperList":
                        return Ok(new JArray(FindCoopers(site, P("search_name"), P("keyword")).Skip(((int)Math.Max(L("page"), 1) - 1) * 20).Take(20)));
                }
            }
            return Fail("未知的接口");
        }

        /// <summary>
        /// getTableCount: what the user added ("1", by inputtime) and edited ("2", by updatetime) in the time
        /// range, counted per model.
        /// </summary>
        static Response TableCount(JObject site, string user, long start, long end)
        {
            if (user.Length == 0) return Fail("用户名不能为空");
            JObject Count(string who, string time)
            {
                var counts = new JObject();
                foreach (string model in new[] { "news", "download", "zhuanji", "special_news" })
                {
                    counts[model] = Catalogue.List(site, "content").Count(r => ((string)r["model"] ?? "download") == model && (string)r[who] == user && InTime(r, time, start, end));
                }
                return counts;
            }
            return Ok(new JObject { { "1", Count("username", "inputtime") }, { "2", Count("update_username", "updatetime") } });
        }

        static Response Ok(JToken data, string msg = "获取成功")
        {
            return Response.Json(new JObject { { "code", 200 }, { "msg", msg }, { "data", data } });
        }

        static Response Fail(string msg)
        {
            return Response.Json(new JObject { { "code", 0 }, { "msg", msg }, { "data", "" } });
        }

        static IEnumerable<JObject> Cats(JObject site) => Catalogue.List(site, "categories");
        static IEnumerable<JObject> Coopers(JObject site) => Catalogue.List(site, "coopers");
        static IEnumerable<JObject> BadWords(JObject site) => Catalogue.List(site, "badwords");

        /// <summary>
        /// Records of the download model; deleted ones (status 0) only when all is set.
        /// </summary>
        static IEnumerable<JObject> Downloads(JObject site, bool all)
        {
            return Catalogue.List(site, "content").Where(r => ((string)r["model"] ?? "download") == "download" && (all || (int?)r["status"] != 0));
        }

        /// <summary>
        /// getDownByTitleOrSoftName: every criterion sent must hold; title, stitle and softname sent together
        /// match when any of them does.
        /// </summary>
        static IEnumerable<JObject> FindRes(JObject site, Func<string, string> P)
        {
            var texts = new[] { "title", "stitle", "softname" }.Where(f => P(f).Length > 0).ToList();
            var list = Downloads(site, P("is_all_data") == "1").Where(r =>
                (P("id").Length == 0 || (string)r["id"] == P("id"))
                && (texts.Count == 0 || texts.Any(f => ((string)r[f] ?? "").IndexOf(P(f), StringComparison.OrdinalIgnoreCase) >= 0))
                && (P("keys").Length == 0 || ((string)r["keywords"] ?? "").Contains(P("keys")))
                && (P("package").Length == 0 || (string)r["package"] == P("package"))
                && (P("md5").Length == 0 || (string)r["md5"] == P("md5"))
                && (P("contentlen").Length == 0 || Regex.Replace((string)r["content"] ?? "", "<[^>]*>", "").Length < P("contentlen").ToInt64())
                && (P("is_auto_update") != "1" || (int?)r["is_auto_update"] == 1)
                && (P("typelist").Length == 0 || P("typelist").Split(',').Contains((string)r["catid"]))
                && InTime(r, P("isrealtime") == "1" ? "real_updatetime" : "updatetime", P("starttime").ToInt64(), P("endtime").ToInt64()));
            return P("size").Length > 0 ? list.Take((int)P("size").ToInt64()) : list;
        }

        /// <summary>
        /// Whether r[field] lies in [start, end]; any time when the range is not given.
        /// </summary>
        static bool InTime(JToken r, string field, long start, long end)
        {
            return start <= 0 || end <= 0 || ((long?)r[field] >= start && (long?)r[field] <= end);
        }

        /// <summary>
        /// The record with its category's name and parent added, as the portal's list query joins them.
        /// </summary>
        static JObject WithCats(JObject site, JObject r)
        {
            var copy = (JObject)r.DeepClone();
            var cat = Cat(site, (long)r["catid"]);
            var parent = cat == null ? null : Cat(site, (long)cat["parentid"]);
            copy["catname"] = cat?["catname"];
            copy["parent_catid"] = parent?["catid"] ?? 0;
            copy["parent_catname"] = parent?["catname"] ?? "";
            return copy;
        }

        static JObject Cat(JObject site, long catid)
        {
            return Cats(site).FirstOrDefault(c => (long)c["catid"] == catid);
        }

        static JObject CatInfo(JObject site, JObject c)
        {
            var info = (JObject)c.DeepClone();
            info["child"] = Cats(site).Count(k => (long)k["parentid"] == (long)c["catid"]);
            info["arrchildid"] = string.Join(",", Descendants(site, (long)c["catid"]));
            return info;
        }

        static IEnumerable<long> Descendants(JObject site, long catid)
        {
            return new[] { catid }.Concat(Cats(site).Where(k => (long)k["parentid"] == catid).SelectMany(k => Descendants(site, (long)k["catid"])));
        }

        /// <summary>
        /// Partner sites by id, by name (part of it) or by a resource id listed in soft_ids.
        /// </summary>
        static IEnumerable<JObject> FindCoopers(JObject site, string searchName, string keyword)
        {
            return Coopers(site).Where(c =>
                searchName == "id" ? (string)c["id"] == keyword
                : searchName == "soft_ids" ? ((string)c["soft_ids"]).Split(',').Contains(keyword)
                : ((string)c["name"]).IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        static string Itunes(JObject r)
        {
            return Catalogue.List(r, "downaddress").Select(d => (string)d["itunes_url"]).FirstOrDefault(u => !string.IsNullOrEmpty(u)) ?? "";
        }

        static bool Ours(JObject site, string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri u) && site["domains"].Any(d => u.Host == (string)d || u.Host.EndsWith("." + d));
        }

        static string PathOf(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri u) ? u.AbsolutePath : url;
        }
    }
}
