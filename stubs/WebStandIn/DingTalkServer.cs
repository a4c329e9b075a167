// Stand-in for DingTalk's open API oapi.dingtalk.com as JallaNix.API.DingTalk calls it: gettoken,
// topapi/v2/department/listsub, topapi/v2/user/list and topapi/attendance/getcolumnval, answered
// from the catalogue's "staff" (app key and secret, token lifetime, departments, users, daily attendance columns).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using ryCommon;

namespace WebStandIn
{
    public class DingTalkServer : IHostHandler
    {
        private static readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();

        public bool Serves(string host, int port) => host == "oapi.dingtalk.com";

        public Response Handle(Request r)
        {
            var staff = Catalogue.Data["staff"] as JObject ?? new JObject();
            if (r.Path == "/gettoken")
            {
                if (r.Query["appkey"] != (string)staff["appkey"] || r.Query["appsecret"] != (string)staff["appsecret"])
                {
                    return Response.Json(new JObject { { "errcode", 40089 }, { "errmsg", "不合法的appKey或appSecret" } });
                }
                // Every call here issues a new random token. DingTalk instead returns the same
                // access_token while it is still valid and extends its lifetime, and issues a new
                // one only after it expires. Each token here keeps its own expiry, so earlier
                // tokens stay usable until their own time runs out.
                string token = Guid.NewGuid().ToString("N");
                int seconds = (int?)staff["expires_in"] ?? 7200;
                lock (tokens) tokens.Add(token, DateTime.Now.AddSeconds(seconds));
                return Response.Json(new JObject { { "errcode", 0 }, { "errmsg", "ok" }, { "access_token", token }, { "expires_in", seconds } });
            }
            lock (tokens)
            {
                if (!tokens.TryGetValue(r.Query["access_token"] ?? "", out DateTime expires)) return Response.Json(new JObject { { "errcode", 40014 }, { "errmsg", "不合法的access_token" } });
                if (expires < DateTime.Now) return Response.Json(new JObject { { "errcode", 42001 }, { "errmsg", "access_token超时" } });
            }
            JObject body = r.Json;
            if (r.Path == "/topapi/v2/department/listsub")
            {
                int parent = (int?)body["dept_id"] ?? r.Query["dept_id"].ToInt(1);
                return Ok(new JArray(Catalogue.List(staff, "departments").Where(x => (int)x["parent_id"] == parent)));
            }
            if (r.Path == "/topapi/v2/user/list")
            {
                int cursor = (int?)body["cursor"] ?? 0, size = (int?)body["size"] ?? 100;
                var users = Catalogue.List(staff, "users").Where(u => (int)u["dept_id"] == (int?)body["dept_id"]).ToList();
                var page = users.Skip(cursor).Take(size).Select(u =>
                {
                    var o = new JObject(u.Properties().Where(p => p.Name != "dept_id" && p.Name != "hired_date"));
                    o["dept_id_list"] = new JArray(u["dept_id"]);
                    o["hired_date"] = Day((string)u["hired_date"]).ToJsTime();
                    return o;
                });
                return Ok(new JObject { { "has_more", cursor + size < users.Count }, { "next_cursor", cursor + size }, { "list", new JArray(page) } });
            }
            if (r.Path == "/topapi/attendance/getcolumnval")
            {
                DateTime from = DateTime.Parse((string)body["from_date"], CultureInfo.InvariantCulture), to = DateTime.Parse((string)body["to_date"], CultureInfo.InvariantCulture);
                var days = Catalogue.List(staff, "attendance").Where(a => (string)a["userid"] == (string)body["userid"] && Day((string)a["date"]) >= from && Day((string)a["date"]) <= to).ToList();
                var columns = ((string)body["column_id_list"] ?? "").Split(',').Select(id => new JObject
                {
                    { "column_vo", new JObject { { "id", long.Parse(id) } } },
                    { "column_vals", new JArray(days.Select(a => new JObject { { "date", (string)a["date"] + " 00:00:00" }, { "value", ((double?)a[(string)staff["columns"]?[id] ?? ""] ?? 0).ToString(CultureInfo.InvariantCulture) } })) },
                });
                return Ok(new JObject { { "column_vals", new JArray(columns) } });
            }
            return null;
        }

        private static DateTime Day(string date) => DateTime.Parse(date, CultureInfo.InvariantCulture);
        private static Response Ok(JToken result) => Response.Json(new JObject { { "errcode", 0 }, { "errmsg", "ok" }, { "result", result } });
    }
}
