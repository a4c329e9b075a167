/*
 * Looks up apps through a suggestion endpoint and an app detail page. GetResList sends the keyword
 * with a fixed cookie header, parses the JSON reply and turns only the first suggestion into a
 * TargetRes, so the list holds at most one entry. GetResByPkgName needs the app id rather than the
 * package name, because the detail URL is built from the id. It then reads name, version, package,
 * size, developer and other fields from the HTML. A download link pointing at one fixed store
 * address marks the app as removed. GetRes is the exact-name form of the search.
 */
using DotNet4.Utilities;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RyWeb;
using ryCommon;
using System;
using System.Collections.Generic;
using JallaNix;
using JallaNix.API;

namespace Interface.TargetGet
{
    /// <summary>
    /// 扫描豌豆荚网获取资源信息
    /// </summary>
    public class AppWandoujia : ITargetGet
    {
        public string Id { get; } = "wandoujia";
        public string Name { get; } = "豌豆荚";
        public string Desc { get; } = "扫描豌豆荚获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;

        public bool LittleGet { get; set; } = false;

        private QuickWeb web = new QuickWeb();
        public int IsAbroadSite { get; set; } = 0;
        public int ResType { get; set; } = 0;
        public bool UseTran { get; set; } = false;

        private string code = "";
        private DateTime last_getcode = DateTime.MinValue;

        /// <summary>
        /// 获取资源列表
        /// <param name="keyword">资源的关键字</param>
        /// </summary>
        public TargetResResult GetResList(string keyword,bool only_samename)
        {
            TargetResResult rt = new TargetResResult();
            string url = "https://www.wandoujia.com/search/sugs?key=" + web.UrlEncode(keyword);
            // Every search sends the same fixed cookie header along with the request.
            HttpResult html = web.Get(url, "arms_uid=YOUR_ARMS_UID; cna=YOUR_CNA; xlly_s=1; x5sec=YOUR_X5SEC; ctoken=YOUR_CTOKEN; sid=YOUR_SID; sid.sig=YOUR_SID_SIG; isg=YOUR_ISG; tfstk=YOUR_TFSTK");
            if (html.StatusCode == System.Net.HttpStatusCode.OK)
            {
                rt.SiteOk = true;
                // A response that is not JSON, such as a verification page, ends as an error.
                JObject json;
                try
                {
                    json = JObject.Parse(html.Html);
                }
                catch (Exception ex)
                {
                    rt.GetError = true;
                    rt.IsOk = false;
                    rt.StateMsg = ex.Message;
                    return rt;
                }
                
                // The 'r' array holds the suggestions. Only its first element is read, so the list
                // never holds more than one entry.
                var arr = json.GetJsonValue("r", new JArray());
                if (arr != null && arr.Count > 0)
                {
                    var item = arr[0];
                    TargetRes one = new TargetRes();
                    one.SiteOk = true;
                    one.ResName = item.GetJsonValue("q", "");
                    // Under only_samename, a mismatch on the first suggestion returns at once with
                    // an empty list and the not-found message. Later suggestions are never
                    // checked.
                    if (only_samename)
                    {
                        if (one.ResName!=keyword)
                        {
                            rt.StateMsg = "没有找到完全匹配项";
                            return rt;
                        }
                    }
                    one.pkgName = item.GetJsonValue("pkn", "");
                    one.ApkDownUrl = item.GetJsonValue("dlk", "");
                    one.ResVer = item.GetJsonValue("vn", "");
                    one.NewFeature = "";
                    one.authorName = "";
                    one.IconUrl = item.GetJsonValue("ico", "");
                    one.PrivacyAgreement = "";
                    one.ApkPublishTime = 0;
                    // The app id read here is what GetResByPkgName needs to fetch the detail page.
                    one.appId = item.GetJsonValue("aid", "");
                    one.FileSize = item.GetJsonValue("size", 0L);

                    one.TargetUrl = "https://www.wandoujia.com/apps/" + item.GetJsonValue("aid", "");
                    if (one.ResName.Length > 0)
                    {
                        one.IsOk = true;
                    }
                    // The entry is added even when it has no name. In that case it stays without
                    // IsOk, while the result as a whole still becomes IsOk.
                    rt.List.Add(one);
                }
                if (rt.List.Count > 0)
                {
                    rt.IsOk = true;
                }
                if (!rt.IsOk)
                {
                    rt.StateMsg = "没有找到完全匹配项";
                }
            }
            else
            {
                if (html.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    rt.SiteOk = true;
                }
                rt.GetError = true;
                rt.IsOk = false;
                // The status code is joined with the raw response body instead of the status
                // description, e.g. '403[...body...]'.
                rt.StateMsg = html.StatusCode.ToInt().ToString() + "[" + html.Html + "]";
            }
            return rt;
        }
        public TargetResResult GetResList(string keyword)
        {
            return this.GetResList(keyword,false);
        }

        public TargetRes GetRes(string keyword)
        {
            TargetResResult resList = GetResList(keyword,true);
            if (resList.IsOk&& resList.List.Count > 0)
            {
                return resList.List[0];
            }
            TargetRes rt = new TargetRes();
            rt.SiteOk = resList.SiteOk;
            rt.IsOk = false;
            rt.StateMsg = "没有找到完全匹配项";
            return rt;
        }

        /// <summary>
        /// 根据包名和应用ID获取资源信息
        /// </summary>
        /// <param name="pkgName">包名</param>
        /// <param name="appid">应用ID</param>
        /// <returns>资源信息</returns>
        public TargetRes GetResByPkgName(string pkgName,string appid)
        {
            TargetRes rt = new TargetRes();
            // An empty appid fails at once without any request. pkgName is not used; the package
            // name is read from the page's body data-pn attribute instead.
            if (appid.Length == 0)
            {
                rt.GetError = true;
                rt.IsOk = false;
                rt.StateMsg = "必须输入appid";
                return rt;
            }
            string url = "https://www.wandoujia.com/apps/" + appid;

            HttpResult html = web.Get(url);
            if (html.StatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    rt.SiteOk = true;
                    HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                    doc.LoadHtml(html.Html);
                    rt.ResName = doc.GetAttr("//p[@class='app-name']//span[@class='title']", "", "");
                    rt.TargetUrl = "https://www.wandoujia.com/apps/" + appid;
                    rt.ApkDownUrl = doc.GetAttr("//div[@class='qr-info']//a", "href", "");
                    rt.IconUrl = doc.GetAttr("//div[@class='app-icon']//img", "src", "");
                    rt.pkgName = doc.GetAttr("//body", "data-pn", "");
                    // Version, developer and filing number are found by the text of their dt label
                    // and the dd that follows it.
                    rt.ResVer = doc.GetAttr("//dt[text()='版本']/following::dd[1]", "", "").Trim();
                    rt.NewFeature = doc.GetAttr("//div[@class='desc-info']//h2[@class='block-title']/following::div[1]", "-1","");
                    rt.authorName = doc.GetAttr("//dt[text()='开发者']/following::dd[1]//span", "", "").Trim();
                    rt.FileSize = doc.GetAttr("//meta[@itemprop='fileSize']", "content", "").GetFileSizeBySizeStr();
                    rt.appId = appid;
                    rt.PrivacyAgreement = doc.GetAttr("//a[@class='privacy-link']", "href", "");
                    rt.BeiAn = doc.GetAttr("//dt[text()='备案号']/following::dd[1]//span", "", "").Trim();
                    // DateTime.MinValue is passed as the fallback when the datetime attribute is
                    // missing or can't be parsed.
                    rt.ApkPublishTime = doc.GetAttr("//dd[@itemprop='datePublished']", "datetime", "").ToDateTime(DateTime.MinValue).ToInt64();
                    
                    // Success needs both a name and a version.
                    if (rt.ResName.Length > 0 && rt.ResVer.Length > 0)
                    {
                        rt.IsOk = true;
                    }
                    if (!rt.IsOk)
                    {
                        rt.StateMsg = "没有找到完全匹配项";
                    }

                    // A download link equal to this fixed store address marks the app as removed.
                    // This overrides IsOk even when name and version were found.
                    if (rt.ApkDownUrl == "http://appstore.huawei.com")
                    {
                        rt.IsOk = false;
                        rt.StateMsg = "已下架";
                        return rt;
                    }
                }
                catch (Exception ex)
                {
                    // An exception keeps any fields already set but marks the result as failed
                    // with the exception message.
                    rt.GetError = true;
                    rt.IsOk = false;
                    rt.StateMsg = ex.Message;
                }
            }
            else
            {
                // As with the search, a 404 still counts as the site answering.
                if (html.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    rt.SiteOk = true;
                }
                rt.GetError = true;
                rt.IsOk = false;
                rt.StateMsg = html.StatusCode.ToInt().ToString() + "[" + html.StatusDescription + "]";
            }
            return rt;
        }

    }
}
