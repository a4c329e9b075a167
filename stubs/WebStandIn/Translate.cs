// Stand-in for the translation services the library calls: Google Translate's translate_a/single
// (ProAPI.GoogleTran), 有道智云 openapi.youdao.com/api, 有道 fanyi.youdao.com/translate and 百度翻译
// fanyi-api.baidu.com (JallaNix.API.Trans). A plain lookup in the catalogue's "glossary" (text ->
// Simplified Chinese, read backwards for Chinese -> other) stands in for translating, line by line; a
// line it does not hold, or one not in the source language asked for, comes back as it is.
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    public class Translate : IHostHandler
    {
        // The accounts registered with the stand-in (Trans's placeholders).
        private const string YoudaoKey = "YOUR_YOUDAO_APP_KEY", YoudaoSecret = "YOUR_YOUDAO_APP_SECRET", BaiduId = "YOUR_BAIDU_APPID", BaiduSecret = "YOUR_BAIDU_SECRET_KEY";
        private static readonly string[] languages = { "auto", "en", "ja", "zh-CN" };

        public bool Serves(string host, int port) => host == "translate.googleapis.com" || host == "openapi.youdao.com" || host == "fanyi.youdao.com" || host == "fanyi-api.baidu.com";

        public Response Handle(Request r)
        {
            var f = r.Method == "POST" ? r.Form : r.Query;
            string q = f["q"] ?? f["i"] ?? "";
            string[] lines = q.Split('\n');
            if (r.Host == "translate.googleapis.com" && r.Path == "/translate_a/single")
            {
                if (!languages.Contains(f["sl"]) || !languages.Contains(f["tl"]) || f["tl"] == "auto")
                {
                    return Response.Text("<html><title>Error 400 (Bad Request)!!1</title><p>Your client has issued a malformed or illegal request.</p></html>", status: 400);
                }
                var segments = lines.Select((l, i) => new JArray(To(l, f["sl"], f["tl"]) + (i < lines.Length - 1 ? "\n" : ""), l, null, null, 10));
                return Response.Json(new JArray(new JArray(segments), null, Detect(q)));
            }
            if (r.Host == "openapi.youdao.com" && r.Path == "/api")
            {
                string input = q.Length <= 20 ? q : q.Substring(0, 10) + q.Length + q.Substring(q.Length - 10);
                string sign = string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(YoudaoKey + input + f["salt"] + f["curtime"] + YoudaoSecret)).Select(b => b.ToString("x2")));
                string error = f["appKey"] != YoudaoKey ? "108" : f["signType"] != "v3" || f["sign"] != sign ? "202" : "0";
                if (error != "0") return Response.Json(new JObject { { "errorCode", error } });
                return Response.Json(new JObject { { "errorCode", "0" }, { "query", q }, { "translation", new JArray(string.Join("\n", lines.Select(l => To(l, "auto", "zh-CN")))) } });
            }
            if (r.Host == "fanyi.youdao.com" && r.Path == "/translate")
            {
                var paras = lines.Select(l => new JArray(new JObject { { "src", l }, { "tgt", To(l, "auto", "zh-CN") } }));
                return Response.Json(new JObject { { "type", Detect(q).ToUpper() + "2ZH_CN" }, { "errorCode", 0 }, { "translateResult", new JArray(paras) } });
            }
            if (r.Host == "fanyi-api.baidu.com" && r.Path == "/api/trans/vip/translate")
            {
                if (f["appid"] != BaiduId) return Response.Json(new JObject { { "error_code", "52003" }, { "error_msg", "UNAUTHORIZED USER" } });
                if (f["sign"] != rySafe.MD5Sha1.GetMD5(f["appid"] + q + f["salt"] + BaiduSecret)) return Response.Json(new JObject { { "error_code", "54001" }, { "error_msg", "Invalid Sign" } });
                var results = lines.Select(l => new JObject { { "src", l }, { "dst", To(l, f["from"], "zh-CN") } });
                return Response.Json(new JObject { { "from", Detect(q) }, { "to", f["to"] }, { "trans_result", new JArray(results) } });
            }
            return null;
        }

        /// <summary>
        /// The language of a text: Japanese when it holds kana, Chinese when it holds Hanzi, else English.
        /// </summary>
        private static string Detect(string text)
        {
            return Regex.IsMatch(text, "[\u3040-\u30ff]") ? "ja" : Regex.IsMatch(text, "[\u4e00-\u9fff]") ? "zh-CN" : "en";
        }

        /// <summary>
        /// One line from source to target language through the glossary.
        /// </summary>
        private static string To(string line, string source, string target)
        {
            var glossary = Catalogue.Data["glossary"] as JObject ?? new JObject();
            string lang = Detect(line);
            if (source != "auto" && source != lang || lang == target) return line;
            string chinese = lang == "zh-CN" ? line : (string)glossary[line.Trim()];
            if (chinese == null) return line;
            if (target == "zh-CN") return chinese;
            return glossary.Properties().Where(p => (string)p.Value == chinese && Detect(p.Name) == target).Select(p => p.Name).FirstOrDefault() ?? line;
        }
    }
}
