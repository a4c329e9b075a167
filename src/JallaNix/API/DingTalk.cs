/*
 * Reads departments, users and attendance columns from the DingTalk open API, with every request
 * going through one RyWeb.QuickWeb client held by the instance. Each call first gets an access
 * token from GetTokens, which caches it with an expiry, and then checks errcode in the reply. A
 * nonzero errcode yields an empty list or a zero-filled record rather than an exception.
 * GetUnicode is a static helper that uses no instance state.
 */
using DotNet4.Utilities;
using JallaNix.TypeInfos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ryCommon;
using System;
using System.Collections.Generic;

namespace JallaNix.API
{
    /// <summary>
    /// 钉钉API接口
    /// </summary>
    public class DingTalk
    {
        /// <summary>
        /// The token and its expiry are written together, and only after a reply with errcode 0.
        /// </summary>
        private string access_token { get; set; } = "";
        private DateTime access_token_expires = DateTime.MinValue;
        /// <summary>
        /// The token is cached per instance until the expires_in seconds of its reply have passed.
        /// A failed fetch returns an empty string and leaves any earlier token unchanged, so the
        /// next call fetches again.
        /// </summary>
        private string GetTokens(bool ForceUpdate = false)
        {
            // ForceUpdate bypasses the cache, and an empty token also forces a fetch.
            if (this.access_token.Length > 0 && !ForceUpdate && DateTime.Now < this.access_token_expires)
                return this.access_token;
            else
            {
                HttpResult hr = web.Get("https://oapi.dingtalk.com/gettoken?appkey=YOUR_APP_KEY&appsecret=YOUR_APP_SECRET");
                Json json = new Json(hr.Html);
                // A reply with no errcode counts as success, because the default here is 0.
                if (json.GetJsonValue("errcode", 0) == 0)
                {
                    this.access_token = json.GetJsonValue("access_token");
                    // When expires_in is missing it defaults to 7200, so the token is reused for
                    // two hours after the fetch.
                    this.access_token_expires = DateTime.Now.AddSeconds(json.GetJsonValue("expires_in", 7200));
                    return this.access_token;
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// 获得部门表
        /// </summary>
        /// <returns></returns>
        public List<Ding_Did_Info> GetDidList()
        {
            List<Ding_Did_Info> list = new List<Ding_Did_Info>();
            // An empty token from a failed fetch is still appended, and the result then depends on
            // the errcode in the reply.
            HttpResult hr = web.Get("https://oapi.dingtalk.com/topapi/v2/department/listsub?access_token=" + this.GetTokens(false));
            Json json = new Json(hr.Html);
            if (json.GetJsonValue("errcode", 0) == 0)
            {
                JArray ja = json.GetJsonValue("result", new JArray());
                for (int i = 0; i < ja.Count; i++)
                {
                    JToken ja2 = ja[i];
                    Ding_Did_Info dv = new Ding_Did_Info();
                    dv.dept_id = ja2.GetJsonValue("dept_id", 0);
                    dv.name = ja2.GetJsonValue("name", "");
                    dv.parent_id = ja2.GetJsonValue("parent_id", 0);
                    list.Add(dv);
                }
            }
            return list;
        }

        /// <summary>
        /// 获得用户表
        /// </summary>
        /// <param name="dept_id">部门ID</param>
        /// <returns></returns>
        public List<Ding_User_Info> GetUsersList(int dept_id)
        {
            List<Ding_User_Info> list = new List<Ding_User_Info>();
            // Requests one page of up to 100 users starting at cursor 0; no further pages are
            // fetched.
            JObject ja = new JObject
            {
                { "dept_id", dept_id },
                { "cursor", 0 },
                { "size", 100 }
            };
            HttpResult hr = web.PostJson("https://oapi.dingtalk.com/topapi/v2/user/list?access_token=" + this.GetTokens(false),
                ja, "");
            Json json = new Json(hr.Html);
            if (json.GetJsonValue("errcode", 0) == 0)
            {
                JObject json_r = json.GetJsonValue("result", new JObject());
                JArray ja2 = json_r.GetJsonValue("list", new JArray());
                for (int i = 0; i < ja2.Count; i++)
                {
                    JToken jk = ja2[i];
                    Ding_User_Info dv = new Ding_User_Info();
                    dv.dept_id = dept_id;
                    dv.boss = jk.GetJsonValue("boss", false);
                    dv.leader = jk.GetJsonValue("leader", false);
                    dv.title = jk.GetJsonValue("title", "");
                    dv.name = jk.GetJsonValue("name", "");
                    dv.avatar = jk.GetJsonValue("avatar", "");
                    dv.mobile = jk.GetJsonValue("mobile", "");
                    dv.userid = jk.GetJsonValue("userid", "");
                    // A missing hired_date is passed to RyDate.JSTimeToDateTime as 0.
                    dv.hired_date = RyDate.JSTimeToDateTime(jk.GetJsonValue("hired_date", (long)0));
                    list.Add(dv);
                }
            }
            return list;
        }

        /// <summary>
        /// 获得文本的Unicode表示法
        /// </summary>
        /// <param name="text">文本</param>
        /// <returns>带\u的文本</returns>
        public static string GetUnicode(string text)
        {
            string result = "";
            for (int i = 0; i < text.Length; i++)
            {
                result += "\\u" + string.Format("{0:x4}", (int)text[i]);
            }
            return result;
        }

        /// <summary>
        /// 获得某个员工指定时间段的考勤记录
        /// </summary>
        /// <param name="userid">员工ID</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">截止时间</param>
        /// <returns></returns>
        public Ding_Kaoqin_Info GetKaoqin(string userid, DateTime startTime, DateTime endTime)
        {
            Ding_Kaoqin_Info dv = new Ding_Kaoqin_Info();
            // The result loop below depends on the reply listing the two columns in the order
            // requested here.
            JObject ja = new JObject
            {
                { "userid", userid },
                { "column_id_list", "6113060,6113058" },
                { "from_date", startTime.ToString("yyyy-MM-dd HH:mm:ss") },
                { "to_date", endTime.ToString("yyyy-MM-dd HH:mm:ss") }//截止时间
            };
            HttpResult hr = web.PostJson("https://oapi.dingtalk.com/topapi/attendance/getcolumnval?access_token=" + this.GetTokens(false),
                ja, "");
            Json json = new Json(hr.Html);
            dv.WorkDays = 0;
            dv.ShouldAttendanceDays = 0;
            if (json.GetJsonValue("errcode", 0) == 0)
            {
                JObject json_r = json.GetJsonValue("result", new JObject());
                JArray ja2 = json_r.GetJsonValue("column_vals", new JArray());
                // Values in the first column group are summed into WorkDays and those in the
                // second into ShouldAttendanceDays; any further groups are ignored. For example,
                // values 1, 1 and 0.5 in the first group give WorkDays 2.5.
                for (int i = 0; i < ja2.Count; i++)
                {
                    JToken jk = ja2[i];
                    JArray jb = jk.GetJsonValue("column_vals", new JArray());
                    for (int j = 0; j < jb.Count; j++)
                    {
                        if (i == 0)
                        {
                            var work_days = jb[j].GetJsonValue("value", 0.0);
                            dv.WorkDays = dv.WorkDays + work_days;
                        }
                        else if (i == 1)
                        {
                            var should_attendance_days = jb[j].GetJsonValue("value", 0.0);
                            dv.ShouldAttendanceDays = dv.ShouldAttendanceDays + should_attendance_days;
                        }
                    }
                }
            }
            return dv;
        }



        /// <summary>
        /// Shared by every request made through this instance, including token fetches.
        /// </summary>
        private RyWeb.QuickWeb web = new RyWeb.QuickWeb();
    }
}
