// Stand-in for the company's Baidu Tongji relay, tongji-api-demo/api_toppage.php on the CMS portals (BaiduTj),
// from catalogue.json's cms.tongji (rows of date, page or search word, pv, visitors, ips): site=<account>&issite=1
// lists the account's sites; site=<account>&time=yyyyMMdd-yyyyMMdd&siteid=[&method=source/searchword/a]
// answers the site's pages (or search words) in that time, summed and sorted by pv, in the shape of Baidu
// Tongji's report API. A site that the account does not hold gives failure 91021601.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    public class BaiduTongji : IHostHandler
    {
        public bool Serves(string host, int port)
        {
            return Cms.IsSite(host);
        }

        public Response Handle(Request request)
        {
            if (request.Path != "/tongji-api-demo/api_toppage.php") return null;
            var form = request.Form;
            var sites = ((JArray)Catalogue.Data["cms"]["tongji"]).Cast<JObject>().Where(s => (string)s["account"] == form["site"]);
            if (form["issite"] == "1")
            {
                return Reply(new JObject { { "list", new JArray(sites.Select(s => new JObject { { "site_id", s["site_id"] }, { "domain", s["domain"] } })) } }, null);
            }
            var site = sites.FirstOrDefault(s => (string)s["site_id"] == form["siteid"]);
            if (site == null) return Reply(null, new JObject { { "code", 91021601 }, { "message", "没有站点" + form["siteid"] + "的权限" } });
            string[] time = (form["time"] ?? "").Split('-');
            bool words = form["method"] == "source/searchword/a";
            var rows = ((JArray)site[words ? "words" : "pages"]).Where(r => string.CompareOrdinal((string)r[0], time[0]) >= 0 && string.CompareOrdinal((string)r[0], time[time.Length - 1]) <= 0)
                .GroupBy(r => (string)r[1]).Select(g => Tuple.Create(g.Key, new JArray(Enumerable.Range(2, 3).Select(i => g.Sum(r => (long)r[i])))))
                .OrderByDescending(t => (long)t.Item2[0]).ToList();
            var result = new JObject
            {
                { "total", rows.Count },
                { "fields", new JArray(words ? "searchword" : "visit_page_title", "pv_count", "visitor_count", "ip_count") },
                { "items", new JArray(new JArray(rows.Select(t => new JArray(new JObject { { "name", t.Item1 } }))), new JArray(rows.Select(t => t.Item2)), new JArray(), new JArray()) }
            };
            return Reply(new JObject { { "result", result } }, null);
        }

        static Response Reply(JObject data, JObject failure)
        {
            return Response.Json(new JObject
            {
                { "header", new JObject { { "desc", failure == null ? "success" : "failure" }, { "failures", failure == null ? new JArray() : new JArray(failure) }, { "status", failure == null ? 0 : 3 } } },
                { "body", new JObject { { "data", data == null ? new JArray() : new JArray(data) } } }
            });
        }
    }
}
