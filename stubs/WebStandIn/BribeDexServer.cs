// Stand-in for BribeDex.aspx on the company's web server (BribeDex.Post, AppKeysAnaly): api=GetKeysAnalyApk
// searches the traffic-keyword rows of catalogue.json's cms.keys by word (name=, any part) or looks one up
// by id (id=) or else by package (packageName=); the reply is {code, msg, total, datas} with the table's rows.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    public class BribeDexServer : IHostHandler
    {
        public bool Serves(string host, int port)
        {
            return host == "config.example";
        }

        public Response Handle(Request request)
        {
            if (request.Path != "/BribeDex.aspx") return null;
            var form = request.Form;
            if (form["api"] != "GetKeysAnalyApk")
            {
                return Response.Json(new JObject { { "code", -1 }, { "msg", "未知的api:" + form["api"] }, { "total", 0 }, { "datas", "" } });
            }
            var rows = ((JArray)Catalogue.Data["cms"]["keys"]).Cast<JObject>();
            if (form["name"] != null) rows = rows.Where(r => ((string)r["word"]).IndexOf(form["name"], StringComparison.OrdinalIgnoreCase) >= 0);
            else if (!string.IsNullOrEmpty(form["id"])) rows = rows.Where(r => (string)r["id"] == form["id"]);
            else rows = rows.Where(r => (string)r["TargetPkgName"] == form["packageName"]);
            var datas = new JArray(rows.Select(r =>
            {
                var row = (JObject)r.DeepClone();
                row["TargetJson"] = r["TargetJson"].ToString(Formatting.None);
                return row;
            }));
            return Response.Json(new JObject { { "code", 200 }, { "msg", "获取成功" }, { "total", datas.Count }, { "datas", datas } });
        }
    }
}
