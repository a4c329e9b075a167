/// <summary>
/// DyV2是升级后的API接口
/// 是TJ服务器的api访问中间件
/// 当然也可以访问其他服务器
/// 使用的是POST 发送
/// 原来的API是GET 发送内容到WEB服务器。
/// </summary>
using DotNet4.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ryCommon;
using System.Data;
using System.Net;

namespace JallaNix.API
{
    /// <summary>
    /// DyV2是升级后的API接口
    /// 是TJ服务器的api访问中间件
    /// 当然也可以访问其他服务器
    /// 使用的是POST 发送
    /// 原来的API是GET 发送内容到WEB服务器。
    /// </summary>
    public static class BribeDex
    {
        /// <summary>
        /// V2的服务器项目访问地址为http://127.0.0.1/BribeDex.aspx
        /// 服务器端代码You/JALLANIX/BribeDex.aspx.cs
        /// 响应方法:GetResponse
        /// </summary>
        public static string BribeDex_Url { get; set; }=Static_Config.WebServerSite + "/BribeDex.aspx";

        /// <summary>
        /// V2的服务器项目访问地址为http://127.0.0.1/BribeDex.aspx
        /// 服务器端代码You/JALLANIX/BribeDex.aspx.cs
        /// 响应方法:GetResponse
        /// 格式如：api=user.who&amp;user_id=1&amp;grouping=test
        /// 将字符串中的内容POST到WEB服务器进行解析。
        /// 返回值类型是DyV2Return类型。
        /// </summary>
        public static DyV2Return Post(string api_name, string postdata)
        {
            // The api name is prefixed as the first form field. postdata is appended unencoded, so
            // it must already be URL-encoded, for example "user_id=1&grouping=test".
            return Post("api=" + api_name + "&" + postdata);
        }

        /// <summary>
        /// V2的服务器项目访问地址为http://127.0.0.1/BribeDex.aspx
        /// 服务器端代码You/JALLANIX/BribeDex.aspx.cs
        /// 响应方法:GetResponse
        /// 格式如：api=user.who&amp;user_id=1&amp;grouping=test
        /// 将字符串中的内容POST到WEB服务器进行解析。
        /// 返回值类型是DyV2Return类型。
        /// </summary>
        public static DyV2Return Post( string postdata)
        {
            DyV2Return bribedex = new DyV2Return();
            HttpResult hr = Static_Config.web.Post(BribeDex.BribeDex_Url, postdata);
            //为了更好的确保访问，第一次为状态OK其他都尝试再访问一次。
            if (hr.StatusCode != HttpStatusCode.OK)
                hr = Static_Config.web.Post(BribeDex.BribeDex_Url, postdata);
            bribedex.Html = hr.Html;
            // Only an OK response is parsed. Code comes from the JSON and defaults to 0 when
            // absent, which IsOK treats as failure.
            if (hr.StatusCode == HttpStatusCode.OK)
            {
                Json json = new Json(bribedex.Html);
                bribedex.Json = json;//存储返回的内容
                bribedex.Code = json.GetJsonValue("code", 0);
                bribedex.Msg = json.GetJsonValue("msg", "");
                bribedex.Datas = json.GetJsonValue("datas", "");
            }
            else
            {
                // On failure Json is an empty object, not null, so the Get helpers return their
                // defaults. Code is the negated HTTP status; for example, 500 becomes -500, which
                // never satisfies IsOK.
                bribedex.Json = new Json();
                bribedex.Code = -(int)hr.StatusCode;
                bribedex.Msg = "访问异常=>" + hr.Html;
            }
            return bribedex;
        }
    }

    /// <summary>
    /// DyV2的返回类型
    /// </summary>
    public class DyV2Return
    {
        /// <summary>
        /// 返回的html
        /// </summary>
        public string Html { get; set; } = "";
        /// <summary>
        /// 返回的Json
        /// </summary>
        public Json Json { get; set; } = null;
        /// <summary>
        /// 返回的Code
        /// </summary>
        public int Code { get; set; } = -1;
        /// <summary>
        /// 返回的Msg
        /// </summary>
        public string Msg { get; set; } = "";
        /// <summary>
        /// 返回的Datas
        /// </summary>
        public string Datas { get; set; } = "";
        /// <summary>
        /// Code=1或200就是OK了
        /// </summary>
        public bool IsOK { get { return Code == 1 || Code == Json_CodeResult.Success; } }
        /// <summary>
        /// 直接使用字符串从返回的Json中取得own字段的内容，没有则返回defValue
        /// </summary>
        /// <param name="name">字段名</param>
        /// <param name="defValue">默认值</param>
        /// <returns>取得得值</returns>
        public string Get(string name, string defValue) { if (Json == null) return defValue; else return Json.GetJsonValue(name, defValue); }
        /// <summary>
        /// 直接使用自动识别类型从返回的Json中取得own字段的内容，没有则返回defValue
        /// </summary>
        /// <param name="name">字段名</param>
        /// <param name="defValue">默认值</param>
        /// <returns>取得得值</returns>
        public int Get(string name, int defValue) { if (Json == null) return defValue; else return Json.GetJsonValue(name, defValue); }
        /// <summary>
        /// 直接使用自动识别类型从返回的Json中取得own字段的内容，没有则返回defValue
        /// </summary>
        /// <param name="name">字段名</param>
        /// <param name="defValue">默认值</param>
        /// <returns>取得得值</returns>
        public double Get(string name, double defValue) { if (Json == null) return defValue; else return Json.GetJsonValue(name, defValue); }
        /// <summary>
        /// 直接使用自动识别类型从返回的Json中取得own字段的内容，没有则返回defValue
        /// </summary>
        /// <param name="name">字段名</param>
        /// <param name="defValue">默认值</param>
        /// <returns>取得得值</returns>
        public bool Get(string name, bool defValue) { if (Json == null) return defValue; else return Json.GetJsonValue(name, defValue); }
        /// <summary>
        /// 直接使用自动识别类型从返回的Json中取得own字段的内容，没有则返回defValue
        /// </summary>
        /// <param name="name">字段名</param>
        /// <param name="defValue">默认值</param>
        /// <returns>取得得值</returns>
        public decimal Get(string name, decimal defValue) { if (Json == null) return defValue; else return Json.GetJsonValue(name, defValue); }
        /// <summary>
        /// 直接使用自动识别类型从返回的Json中取得own字段的内容，没有则返回defValue
        /// </summary>
        /// <param name="name">字段名</param>
        /// <param name="defValue">默认值</param>
        /// <returns>取得得值</returns>
        public long Get(string name, long defValue) { if (Json == null) return defValue; else return Json.GetJsonValue(name, defValue); }
        /// <summary>
        /// 获得返回的Json中的Total
        /// </summary>
        public int Total { get { return Get("total", 0); } }

        /// <summary>
        /// 网站返回的是DataTable转Json，在这里转回DataTable
        /// </summary>
        public DataTable TableDatas
        {
            get
            {
                // Datas is the DataTable serialised as a JSON string. Empty or unparsable data
                // gives an empty table, so callers cannot tell "no rows" apart from "bad data".
                if (Datas == null || Datas.Length == 0) return new DataTable();
                else
                {
                    try
                    {
                        return (DataTable)JsonConvert.DeserializeObject(Datas, typeof(DataTable));
                    }
                    catch
                    {
                        return new DataTable();
                    }
                }
            }
        }
    }
}
