/*
 * Fetches site statistics by POSTing form data to a single endpoint on the 87g site API and turns
 * the JSON reply into TjResult rows. Every public GetTj overload funnels into the seven-argument
 * version, which fills in the defaults: maxCount 0, SiteType.Smart, or one calcTime used as both
 * ends of the range. Progress goes out through OnStateChange and failures through OnLogAdd, so
 * handlers must be attached before a call to see anything. Init posts two site-list requests and
 * keeps their replies in json_3h3 and json_87g; GetTj does not depend on Init having run.
 */
using DotNet4.Utilities;
using JallaNix.Common;
using JallaNix.Common.Events;
using JallaNix.TypeInfos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ryCommon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;

namespace JallaNix.API
{
    /// <summary>
    /// 自己的百度统计API，2023-11-9改为附件API
    /// </summary>
    public class BaiduTj
    {
        /// <summary>
        /// 在状态变化时激发
        /// </summary>
        [Description("在状态变化时激发")]
        public event StringHandler OnStateChange;
        /// <summary>
        /// 在添加日志时激发
        /// </summary>
        [Description("在添加日志时激发")]
        public event LogHandler OnLogAdd;
        /// <summary>
        /// Both AddLogs overloads raise OnLogAdd only when a handler is attached; this one leaves
        /// LogInfo.Color at its default.
        /// </summary>
        private void AddLogs(string state)
        {
            this.OnLogAdd?.Invoke(this, new LogInfo { LogText = state });
        }
        private void AddLogs(string state, Color color)
        {
            this.OnLogAdd?.Invoke(this, new LogInfo { LogText = state, Color = color });
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            this.OnStateChange?.Invoke(this, "正在初始化站点信息,这可能需要一点时间...");
            // The two requests run one after the other on the shared Static_Config.web client, so
            // Init blocks for both round trips.
            HttpResult sr_3h3 = Static_Config.web.Post(DidAPI.GetSiteApi(DidAPI.DidEnum.g87G) + "tongji-api-demo/api_toppage.php", "site=3h3&issite=1");
            HttpResult sr_87g = Static_Config.web.Post(DidAPI.GetSiteApi(DidAPI.DidEnum.g87G) + "tongji-api-demo/api_toppage.php", "site=87g&issite=1");
            // A non-OK status is only logged; the body is still wrapped in Json below.
            if (sr_3h3.StatusCode != HttpStatusCode.OK)
            {
                AddLogs("读取账号来源3h3时发生错误-->" + sr_3h3.StatusCode.ToString() + ":" +
                    sr_3h3.StatusDescription);
            }
            if (sr_87g.StatusCode != HttpStatusCode.OK)
            {
                AddLogs("读取账号来源87g时发生错误-->" + sr_87g.StatusCode.ToString() + ":" +
                    sr_87g.StatusDescription);
            }
            // The fields are replaced with whatever body came back, including the body of a failed
            // request.
            json_3h3 = new Json(sr_3h3.Html);
            json_87g = new Json(sr_87g.Html);
            this.OnStateChange?.Invoke(this, "初始化站点信息完成...");
        }

        /// <summary>
        /// 获得某个具体站点的统计数据。
        /// </summary>
        /// <param name="site">站点类型</param>
        /// <param name="tjType">统计类型</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="site_id">百度统计站点ID</param>
        /// <param name="site_name">百度统计站点名称</param>
        /// <returns>统计结果</returns>
        public TjResult GetTj(SiteType site, TjType tjType, DateTime startTime, DateTime endTime,
            string site_id, string site_name)
        {
            // maxCount 0 means no row limit, because the row loop only counts rows when maxCount
            // is positive.
            return this.GetTj(site, tjType, startTime, endTime, site_id, site_name, 0);
        }
        /// <summary>
        /// 获得某个具体站点的统计数据。
        /// 使用智能识别服务器类型。
        /// </summary>
        /// <param name="tjType">统计类型</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="site_id">百度统计站点ID</param>
        /// <param name="site_name">百度统计站点名称</param>
        /// <returns>统计结果</returns>
        public TjResult GetTj(TjType tjType, DateTime startTime, DateTime endTime,
            string site_id, string site_name)
        {
            // SiteType.Smart first sends site=3h3 and switches to site=87g only when the first
            // reply carries failure code 91021601.
            return this.GetTj(SiteType.Smart, tjType, startTime, endTime, site_id, site_name, 0);
        }


        /// <summary>
        /// 获得某个具体站点的统计数据。
        /// </summary>
        /// <param name="site">站点类型</param>
        /// <param name="tjType">统计类型</param>
        /// <param name="calcTime">计算时间</param>
        /// <param name="site_id">百度统计站点ID</param>
        /// <param name="site_name">百度统计站点名称</param>
        /// <returns>统计结果</returns>
        public TjResult GetTj(SiteType site, TjType tjType, DateTime calcTime,
            string site_id, string site_name)
        {
            // Passing calcTime as both start and end gives a one-day range; a day D in yyyyMMdd
            // form is sent as time=D-D.
            return this.GetTj(site, tjType, calcTime, calcTime, site_id, site_name, 0);
        }
        /// <summary>
        /// 获得某个具体站点的统计数据。
        /// 使用智能识别服务器类型。
        /// </summary>
        /// <param name="tjType">统计类型</param>
        /// <param name="calcTime">计算时间</param>
        /// <param name="site_id">百度统计站点ID</param>
        /// <param name="site_name">百度统计站点名称</param>
        /// <returns>统计结果</returns>
        public TjResult GetTj(TjType tjType, DateTime calcTime,
            string site_id, string site_name)
        {
            return this.GetTj(SiteType.Smart, tjType, calcTime, calcTime, site_id, site_name, 0);
        }

        /// <summary>
        /// 获得某个具体站点的统计数据。
        /// </summary>
        /// <param name="site">站点类型</param>
        /// <param name="tjType">统计类型</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="site_id">百度统计站点ID</param>
        /// <param name="site_name">百度统计站点名称</param>
        /// <param name="maxCount">最大返回结果数量。0为全部。</param>
        /// <returns>统计结果</returns>
        public TjResult GetTj(SiteType site, TjType tjType, DateTime startTime, DateTime endTime,
            string site_id, string site_name, int maxCount)
        {
            // tr is returned on every path, with ErrCode and ErrMsg set on failure and List
            // holding any rows already built.
            TjResult tr = new TjResult();
            int count_max = 0;
            try
            {
                //获得查询类型参数
                string types = "3h3";
                // Any SiteType other than Tj87G, including Smart, sends site=3h3 on the first
                // request.
                if (site == SiteType.Tj3H3)
                    types = "3h3";
                else if (site == SiteType.Tj87G)
                    types = "87g";
                //构造查询数据
                //官方API文档：https://tongji.baidu.com/open/api/more?p=getting_started_open_source
                string postdata = "site=" + types + "&time=" + startTime.ToString("yyyyMMdd") + "-" + endTime.ToString("yyyyMMdd") + "&siteid=" + site_id;
                // Only TjType.Word adds a method parameter, URL-encoded as UTF-8; other types send
                // the body without it.
                if (tjType == TjType.Word)
                {
                    postdata += "&method=" + Static_Config.web.UrlEncode("source/searchword/a", Encoding.UTF8);
                }
                this.OnStateChange?.Invoke(this, "正在加载【" + site_id + "】");
                //开始获取数据
                HttpResult sr;
                if (site == SiteType.Smart)
                {
                    sr = Static_Config.web.Post(DidAPI.GetSiteApi(DidAPI.DidEnum.g87G) + "tongji-api-demo/api_toppage.php", postdata);
                    // An empty body skips this failure check here and is rejected by the length
                    // test after this block.
                    if (sr.Html.Length > 0)
                    {
                        //检测是否错误
                        JObject jo = (JObject)JsonConvert.DeserializeObject(sr.Html);
                        // SelectToken returns null when the header has no failures entry, so only
                        // a reply with at least one failure reaches the code comparison.
                        JToken jt = jo.SelectToken("$['header']['failures'][0]['code']");
                        if (jt != null)
                        {
                            String _code = jt.ToString();
                            //没有指定站点权限-->更换成87g
                            //2021-02-03重要修复了智能检测无法使用87g的站点查询数据
                            if (_code == "91021601")
                            {
                                // postdata itself is rebuilt with site=87g, including the Word
                                // method parameter, so every later retry in this method also sends
                                // the 87g form.
                                postdata = "site=87g&time=" + startTime.ToString("yyyyMMdd") + "-" + endTime.ToString("yyyyMMdd") + "&siteid=" + site_id;
                                if (tjType == TjType.Word)
                                {
                                    postdata += "&method=" + Static_Config.web.UrlEncode("source/searchword/a", Encoding.UTF8);
                                }
                                sr = Static_Config.web.Post(DidAPI.GetSiteApi(DidAPI.DidEnum.g87G) + "tongji-api-demo/api_toppage.php", postdata);
                            }
                        }
                    }
                }
                else
                    sr = Static_Config.web.Post(DidAPI.GetSiteApi(DidAPI.DidEnum.g87G) + "tongji-api-demo/api_toppage.php", postdata);

                // The length is checked before the status, so an empty reply returns UnGetUrl
                // without any retry.
                if (sr.Html.Length == 0)
                {
                    tr.ErrCode = ErrorCode.UnGetUrl;
                    tr.ErrMsg = "无法获得百度统计数据";
                    AddLogs("【" + site_name + "】站点" + site_id + "-->" + sr.StatusDescription);
                    return tr;
                }
                // A non-OK status with a body gets exactly one resend of the same postdata; if
                // that also fails, UnGetUrl is returned with the status and body in ErrMsg.
                if (sr.StatusCode != HttpStatusCode.OK)
                {
                    AddLogs("【" + site_name + "】站点" + site_id + "-->" + sr.StatusCode.ToString() + "->" + sr.StatusDescription
                        + ":" + sr.Html + "=>正在重试...");
                    sr = Static_Config.web.Post(DidAPI.GetSiteApi(DidAPI.DidEnum.g87G) + "tongji-api-demo/api_toppage.php", postdata);
                    if (sr.Html.Length == 0)
                    {
                        tr.ErrCode = ErrorCode.UnGetUrl;
                        tr.ErrMsg = "重试时无法获得百度统计数据";
                        AddLogs("【" + site_name + "】站点" + site_id + "-->" + sr.StatusDescription);
                        return tr;
                    }
                    if (sr.StatusCode != HttpStatusCode.OK)
                    {
                        AddLogs("【" + site_name + "】站点" + site_id + "-->" + sr.StatusCode.ToString() + "->" + sr.StatusDescription
                             + ":" + sr.Html + "=>重试依旧出错...", Color.Red);
                        tr.ErrCode = ErrorCode.UnGetUrl;
                        tr.ErrMsg = "无法获得百度统计数据=>" + sr.StatusCode.ToString() + "->" + sr.StatusDescription + ":" + sr.Html;
                        return tr;
                    }
                    else
                    {
                        AddLogs("【" + site_name + "】站点" + site_id + "-->重试成功", Color.Blue);
                    }
                }
                //需要判断是否需要重试
                JObject jo_cl = (JObject)JsonConvert.DeserializeObject(sr.Html);
                // Only the first failure entry is inspected; any later entries in failures are
                // ignored.
                JToken jt_cl = jo_cl.SelectToken("$['header']['failures'][0]['code']");
                if (jt_cl != null)
                {
                    String _code = jt_cl.ToString();
                    JToken jt_cl_msg = jo_cl.SelectToken("$['header']['failures'][0]['message']");
                    // jt_cl_msg is read without a null check; a failure entry without a message
                    // throws, and the catch below returns it as UnJson.
                    AddLogs("【" + site_name + "】站点" + site_id + "-->[错误码" + _code + "]" + jt_cl_msg.ToString());

                    // 88806 is the only failure code that is retried; any other code returns
                    // NoAuth at once, with the service message in ErrMsg.
                    if (_code == "88806")
                    {
                        this.OnStateChange?.Invoke(this, "【" + site_name + "】站点" + site_id + "-->[错误码" + _code + "]正在重试...");
                        AddLogs("【" + site_name + "】站点" + site_id + "-->[错误码" + _code + "]正在重试...");
                        // The resend uses the current postdata, which is the 87g form if the Smart
                        // switch happened earlier.
                        sr = Static_Config.web.Post(DidAPI.GetSiteApi(DidAPI.DidEnum.g87G) + "tongji-api-demo/api_toppage.php", postdata);
                        if (sr.Html.Length == 0)
                        {
                            tr.ErrCode = ErrorCode.UnGetUrl;
                            tr.ErrMsg = "【" + site_name + "】站点" + site_id + "-->" + sr.StatusDescription;
                            AddLogs("【" + site_name + "】站点" + site_id + "-->" + sr.StatusDescription);
                            return tr;
                        }
                        // The status handling mirrors the first request: one more resend, then
                        // UnGetUrl if the status is still not OK.
                        if (sr.StatusCode != HttpStatusCode.OK)
                        {
                            AddLogs("【" + site_name + "】站点" + site_id + "-->" + sr.StatusDescription + ":" + sr.Html + "=>正在重试...", Color.Red);
                            sr = Static_Config.web.Post(DidAPI.GetSiteApi(DidAPI.DidEnum.g87G) + "tongji-api-demo/api_toppage.php", postdata);
                            if (sr.Html.Length == 0)
                            {
                                tr.ErrCode = ErrorCode.UnGetUrl;
                                tr.ErrMsg = "【" + site_name + "】站点" + site_id + "-->" + sr.StatusDescription;
                                AddLogs("【" + site_name + "】站点" + site_id + "-->" + sr.StatusDescription);
                                return tr;
                            }
                            if (sr.StatusCode != HttpStatusCode.OK)
                            {
                                tr.ErrCode = ErrorCode.UnGetUrl;
                                tr.ErrMsg = "【" + site_name + "】站点" + site_id + "-->" + sr.StatusDescription + ":" + sr.Html;
                                AddLogs("【" + site_name + "】站点" + site_id + "-->" + sr.StatusDescription + ":" + sr.Html + "=>重试依旧出错...", Color.Red);
                                return tr;
                            }
                            else
                            {
                                AddLogs("【" + site_name + "】站点" + site_id + "-->重试成功", Color.Blue);
                            }
                        }
                        //需要判断是否需要重试
                        jo_cl = (JObject)JsonConvert.DeserializeObject(sr.Html);
                        jt_cl = jo_cl.SelectToken("$['header']['failures'][0]['code']");
                        if (jt_cl != null)
                        {
                            _code = jt_cl.ToString();
                            jt_cl_msg = jo_cl.SelectToken("$['header']['failures'][0]['message']");
                            AddLogs("【" + site_name + "】站点" + site_id + "-->[错误码" + _code + "]重试依旧错误:" + jt_cl_msg.ToString());
                            tr.ErrCode = ErrorCode.NoAuth;
                            tr.ErrMsg = "【" + site_name + "】站点" + site_id + "数据重试获取错误,错误码-->" + _code + "=>" + jt_cl_msg.ToString();
                            return tr;
                        }
                        else
                        {
                            // _code here still holds 88806, because it is reassigned only in the
                            // failure branch above.
                            AddLogs("【" + site_name + "】站点" + site_id + "-->[错误码" + _code + "]重试成功。");
                        }
                    }
                    else
                    {
                        tr.ErrCode = ErrorCode.NoAuth;
                        tr.ErrMsg = "【" + site_name + "】站点" + site_id + "数据获取错误,错误码-->" + _code + "=>" + jt_cl_msg.ToString();
                        return tr;
                    }
                }
                //显示提示
                this.OnStateChange?.Invoke(this, "【" + site_name + "】站点" + site_id + "-->数据获取完毕,开始加载数据...");
                //这里字典存储的是字段名和对应的顺序，目的呢是后面好取
                Dictionary<string, int> dict_fields = new Dictionary<string, int>();
                // fields lists the column names in order, and each name is mapped to its index so
                // metric values can be looked up by name.
                JToken fields = jo_cl.SelectToken("$['body']['data'][0]['result']['fields']");
                if (fields != null)
                {
                    JArray ja = JArray.Parse(fields.ToString());
                    if (ja != null)
                    {
                        for (int i = 0; i < ja.Count; i++)
                        {
                            // A repeated field name keeps the index of its first occurrence.
                            if (!dict_fields.ContainsKey(ja[i].ToString()))
                                dict_fields.Add(ja[i].ToString(), i);
                        }
                    }
                }

                // items holds two parallel arrays: items[0] has one entry per row whose first
                // element carries the name, and items[1] has the metric values for the same row.
                JToken items = jo_cl.SelectToken("$['body']['data'][0]['result']['items']");
                if (items != null)
                {
                    JArray items_ja = JArray.Parse(items.ToString());
                    if (items_ja != null)
                    {
                        // Fewer than two arrays, or arrays of unequal length, leave List empty
                        // without setting an error code.
                        if (items_ja.Count >= 2)
                        {
                            JArray jar_word = JArray.Parse(items_ja[0].ToString());
                            JArray jar_count = JArray.Parse(items_ja[1].ToString());
                            if (jar_word != null && jar_count != null && jar_word.Count == jar_count.Count)
                            {
                                for (int i = 0; i < jar_word.Count; i++)
                                {
                                    // With maxCount 3, the counter reaches 4 on the fourth row and
                                    // the loop breaks, so three rows are kept.
                                    if (maxCount > 0)
                                    {
                                        count_max++;
                                        if (count_max > maxCount)
                                        {
                                            //超出最大数量后立即停止
                                            break;
                                        }
                                    }
                                    //构造站点数据
                                    int visitor_count = get_value("visitor_count").ToInt();
                                    int ip_count = get_value("ip_count").ToInt();
                                    int pv_count = get_value("pv_count").ToInt();
                                    string name = "";
                                    // A row without a name keeps name empty but still adds a
                                    // TjInfo.
                                    JToken jt_s = jar_word[i].SelectToken("$[0]['name']");
                                    if (jt_s != null)
                                    {
                                        name = jt_s.ToString();
                                    }
                                    // Word reports put the name into Word, and all other types put
                                    // the same value into Url.
                                    tr.List.Add(new TjInfo()
                                    {
                                        Word = tjType == TjType.Word ? name : "",//关键字
                                        Url = tjType == TjType.Word ? "" : name,//Url
                                        IPCount = ip_count,
                                        PVCount = pv_count,
                                        VisitorCount = visitor_count
                                    });

                                    // This local function captures i and jar_count from the loop,
                                    // so it reads the current row. A field at position k in fields
                                    // is read from element k-1 of that row; for example, pv_count
                                    // at position 2 comes from element 1. A missing field or
                                    // element yields an empty string before ToInt.
                                    string get_value(string field)
                                    {
                                        string js_value = "";
                                        if (dict_fields.ContainsKey(field))
                                        {
                                            JToken jt = jar_count[i].SelectToken("$[" + (dict_fields[field] - 1) + "]");
                                            if (jt != null)
                                            {
                                                js_value = jt.ToString();
                                            }
                                        }
                                        return js_value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a non-JSON body, is logged and returned as UnJson with
                // whatever rows were already added.
                tr.ErrCode = ErrorCode.UnJson;
                tr.ErrMsg = "【" + site_name + "】站点" + site_id + "-->[出错]" + ex.Message;
                AddLogs("【" + site_name + "】站点" + site_id + "-->[出错]" + ex.Message);
            }
            // This also runs after the catch block, so the completion message follows both success
            // and exceptions, but not the early returns inside try.
            this.OnStateChange?.Invoke(this, "加载【" + site_id + "】统计信息完成");
            return tr;
        }

        // 变量
        private Json json_3h3 = null;
        /// <summary>
        /// Both fields are set only by Init, from the 3h3 and 87g site-list replies.
        /// </summary>
        private Json json_87g = null;
    }
}
