/*
 * Translates text into Simplified Chinese through web translation services. ToChs picks
 * Youdao2ToChs, YoudaoToChs or BaiduToChs by provider name, and AutoToChs calls ProAPI.GoogleTran.
 * Both public methods return an empty string for empty input and turn any exception into the err
 * message. Each provider method posts a form through the shared QuickWeb field, checks the HTTP
 * status with IsOk, checks the service's own error code, and then joins the returned pieces with
 * CRLF. Every provider failure sets err and returns an empty string.
 */
using DotNet4.Utilities;
using Newtonsoft.Json.Linq;
using ryCommon;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace JallaNix.API
{
    /// <summary>
    /// 翻译API
    /// </summary>
    public class Trans
    {
        /// <summary>
        /// 公用实例
        /// </summary>
        public static Trans Instance { get; } = new Trans();

        /// <summary>
        /// 使用指定的翻译接口翻译成简体中文
        /// </summary>
        /// <param name="provider">翻译接口：youdao2(有道智云)、youdao(有道)、baidu(百度)</param>
        /// <param name="text">待翻译的文本</param>
        /// <param name="err">错误信息，成功时为空</param>
        /// <returns>翻译结果，失败时返回空字符串</returns>
        public string ToChs(string provider, string text, out string err)
        {
            err = "";
            if (string.IsNullOrEmpty(text))
                return "";
            try
            {
                // Provider names must match exactly and case-sensitively. An unknown name sets err
                // without sending any request.
                switch (provider)
                {
                    case "youdao2":
                        return Youdao2ToChs(text, out err);
                    case "youdao":
                        return YoudaoToChs(text, out err);
                    case "baidu":
                        return BaiduToChs(text, out err);
                    default:
                        err = "不支持的翻译接口:" + provider;
                        return "";
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// 自动识别语言并翻译成简体中文(谷歌翻译)
        /// </summary>
        /// <param name="text">待翻译的文本</param>
        /// <param name="err">错误信息，成功时为空</param>
        /// <returns>翻译结果</returns>
        public string AutoToChs(string text, out string err)
        {
            err = "";
            if (string.IsNullOrEmpty(text))
                return "";
            try
            {
                string result = ProAPI.GoogleTran(text, "auto", "zh-CN", out err);
                // GoogleTran's err may come back null. It is set to empty here so that the Length
                // check below cannot throw.
                err = err ?? "";
                if (result.Length == 0 && err.Length == 0)
                    err = "谷歌翻译没有返回结果";
                return result;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// 有道智云翻译API(签名v3)
        /// </summary>
        private string Youdao2ToChs(string text, out string err)
        {
            string appKey = "YOUR_YOUDAO_APP_KEY";
            // The "N" format gives 32 hex digits with no hyphens.
            string salt = Guid.NewGuid().ToString("N");
            string curtime = DateTime.Now.ToInt64().ToString();
            // v3 signs the text itself when it has at most 20 characters, otherwise its first 10
            // characters, its length and its last 10 characters.
            string input = text.Length <= 20 ? text : text.Substring(0, 10) + text.Length + text.Substring(text.Length - 10);
            // For a 25-character text, input is its first 10 characters, then "25", then its last
            // 10. The signature is Sha256 of the key, that input, the salt, the time and the
            // secret, in that order.
            string sign = Sha256(appKey + input + salt + curtime + "YOUR_YOUDAO_APP_SECRET");
            // The full text is sent; the shortened form is used only inside the signature.
            string data = "q=" + web.UrlEncode(text, Encoding.UTF8) + "&from=auto&to=zh-CHS&appKey=" + appKey +
                "&salt=" + salt + "&sign=" + sign + "&signType=v3&curtime=" + curtime;
            HttpResult hr = web.Post("https://openapi.youdao.com/api", data);
            if (!IsOk(hr, out err))
                return "";
            Json json = new Json(hr.Html);
            string code = json.GetJsonValue("errorCode", "");
            if (code != "0")
            {
                err = "有道智云翻译错误:" + (code.Length > 0 ? code : hr.Html);
                return "";
            }
            // Each translation is joined with CRLF. A missing array gives an empty result, which
            // is reported below.
            JArray list = json.GetJsonValue("translation", new JArray());
            string result = "";
            for (int i = 0; i < list.Count; i++)
            {
                if (result.Length > 0)
                    result += "\r\n";
                result += list[i].ToString();
            }
            if (result.Length == 0)
                err = "有道智云翻译没有返回结果";
            return result;
        }

        /// <summary>
        /// 有道翻译(免密钥接口，自动识别语言)
        /// </summary>
        private string YoudaoToChs(string text, out string err)
        {
            string data = "doctype=json&type=AUTO&i=" + web.UrlEncode(text, Encoding.UTF8);
            HttpResult hr = web.Post("https://fanyi.youdao.com/translate", data);
            if (!IsOk(hr, out err))
                return "";
            Json json = new Json(hr.Html);
            // -1 is the default for a missing errorCode. In that case the raw response is shown in
            // err instead of a code.
            int code = json.GetJsonValue("errorCode", -1);
            if (code != 0)
            {
                err = "有道翻译错误:" + (code != -1 ? code.ToString() : hr.Html);
                return "";
            }
            // translateResult holds one array per paragraph, each with the sentences' "tgt" text.
            JArray paras = json.GetJsonValue("translateResult", new JArray());
            string result = "";
            for (int i = 0; i < paras.Count; i++)
            {
                if (i > 0)
                    result += "\r\n";
                // A paragraph that is not an array adds nothing but still keeps its line break, so
                // the output's line count matches the paragraph count.
                if (paras[i] is JArray sentences)
                {
                    for (int j = 0; j < sentences.Count; j++)
                    {
                        result += sentences[j].GetJsonValue("tgt", "");
                    }
                }
            }
            if (result.Trim().Length == 0)
            {
                err = "有道翻译没有返回结果";
                return "";
            }
            return result;
        }

        /// <summary>
        /// 百度翻译开放平台API
        /// </summary>
        private string BaiduToChs(string text, out string err)
        {
            string appid = "YOUR_BAIDU_APPID";
            // The salt is a random integer from 10000 up to, but not including, int.MaxValue.
            string salt = new Random().Next(10000, int.MaxValue).ToString();
            // The signature covers the raw text, not the URL-encoded form that is actually posted.
            string sign = rySafe.MD5Sha1.GetMD5(appid + text + salt + "YOUR_BAIDU_SECRET_KEY");
            string data = "q=" + web.UrlEncode(text, Encoding.UTF8) + "&from=auto&to=zh&appid=" + appid +
                "&salt=" + salt + "&sign=" + sign;
            HttpResult hr = web.Post("https://fanyi-api.baidu.com/api/trans/vip/translate", data);
            if (!IsOk(hr, out err))
                return "";
            Json json = new Json(hr.Html);
            string code = json.GetJsonValue("error_code", "");
            // A missing error_code, or one equal to 52000, lets parsing continue.
            if (code.Length > 0 && code != "52000")
            {
                err = "百度翻译错误:" + code + " " + json.GetJsonValue("error_msg", "");
                return "";
            }
            // Each line of the text comes back as one item, in order.
            JArray list = json.GetJsonValue("trans_result", new JArray());
            string result = "";
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                    result += "\r\n";
                result += list[i].GetJsonValue("dst", "");
            }
            if (result.Trim().Length == 0)
            {
                err = "百度翻译没有返回结果";
                return "";
            }
            return result;
        }

        /// <summary>
        /// A non-OK status gives err as the enum name, a colon and the status description, for
        /// example "NotFound:" followed by that description.
        /// </summary>
        private static bool IsOk(HttpResult hr, out string err)
        {
            err = "";
            if (hr.StatusCode == HttpStatusCode.OK)
                return true;
            err = hr.StatusCode.ToString() + ":" + hr.StatusDescription;
            return false;
        }

        /// <summary>
        /// Returns the digest as 64 lowercase hex characters, the form both the hash input order
        /// above and the Youdao v3 sign field use.
        /// </summary>
        private static string Sha256(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// One QuickWeb per Trans object; callers of Trans.Instance all share the same one.
        /// </summary>
        private readonly RyWeb.QuickWeb web = new RyWeb.QuickWeb();
    }
}
