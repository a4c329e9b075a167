/*
 * Scrapes a store's HTML search and detail pages with HtmlAgilityPack. GetResList reads each li of
 * the search list into a TargetRes, and GetRes runs it with the exact-name filter and keeps the
 * first hit. GetResByPkgName opens the detail page built from an appid and reads fields from
 * labelled dt/dd pairs. All requests use the one QuickWeb field; SiteOk marks a 200 or 404 reply,
 * GetError a non-200 reply, a missing appid or a parse exception on the detail page, and IsOk
 * usable data.
 */
using System;
using ryCommon;

namespace Interface.TargetGet
{
    /// <summary>
    /// 扫描九游网获取资源信息
    /// </summary>
    public class App9U : ITargetGet
    {
        RyWeb.QuickWeb web = new RyWeb.QuickWeb();

        public string Id { get; } = "9u";
        public string Name { get; } = "九游";
        public string Desc { get; } = "扫描九游获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;
        public bool LittleGet { get; set; } = false;
        public int IsAbroadSite { get; set; } = 0;
        public int ResType { get; set; } = 0;

        public bool UseTran { get; set; } = false;

        /// <summary>
        /// 获取资源列表
        /// <param name="keyword">资源的关键字</param>
        /// </summary>
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            TargetResResult ret = new TargetResResult();
            string url = "https://www.9game.cn/search/?keyword=" + web.UrlEncode(keyword);
            ret.CurUrl = url;
            var hr = web.Get(url);
            ret.Html = hr.Html;
            if (hr.StatusCode == System.Net.HttpStatusCode.OK)
            {
                ret.SiteOk = true;
                var doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(hr.Html);
                // The XPath needs the ul class to equal search-list exactly; SelectNodes yields
                // null when nothing matches, which the check turns into an empty list and the
                // no-match message.
                var nodes = doc.DocumentNode.SelectNodes("//ul[@class='search-list']/li");
                if (nodes != null && nodes.Count > 0)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        // With only_samename an item is skipped as soon as its trimmed name
                        // differs in any character or case, before any other field is read.
                        string ResName = nodes[i].GetAttr(".//p[@class='name']/a", "", "").Trim();
                        if (only_samename)
                        {
                            if (ResName != keyword)
                                continue;
                        }
                        // 详情页地址形如 https://www.9game.cn/{appid}/，appid 取最后一段
                        string appUrl = web.ConvertUrl(nodes[i].GetAttr(".//p[@class='name']/a", "href", "").Trim(), "https://www.9game.cn/").TrimEnd('/');
                        string appid = "";
                        // LastIndexOf gives -1 when the URL holds no slash, and pos > 0 then
                        // leaves appid empty.
                        int pos = appUrl.LastIndexOf("/");
                        if (pos > 0)
                        {
                            appid = appUrl.Substring(pos + 1);
                        }

                        TargetRes curApp = new TargetRes();
                        curApp.SiteOk = true;
                        curApp.ResName = ResName;
                        curApp.pkgName = nodes[i].GetAttr(".//a[@class='btn-down']", "data-pkg", "").Trim();
                        curApp.ApkDownUrl = nodes[i].GetAttr(".//a[@class='btn-down']", "href", "").Trim();
                        curApp.ResVer = nodes[i].GetAttr(".//p[@class='version']", "", "").Trim();
                        curApp.NewFeature = "";
                        curApp.authorName = "";
                        curApp.IconUrl = nodes[i].GetAttr(".//img", "src", "").Trim();
                        curApp.PrivacyAgreement = "";
                        curApp.ApkPublishTime = 0;
                        curApp.appId = appid;
                        // Size is parsed from its display text; search items carry no publish
                        // time, author or changelog, so those stay zero or empty until
                        // GetResByPkgName fills them.
                        curApp.FileSize = RyFiles.GetFileSizeBySizeStr(nodes[i].GetAttr(".//p[@class='size']", "", "").Trim());
                        curApp.TargetUrl = "https://www.9game.cn/" + appid + "/";
                        // An item with an empty name is still added, only with IsOk false, so the
                        // list count and the overall IsOk can include unnamed entries.
                        if (curApp.ResName.Length > 0)
                            curApp.IsOk = true;
                        ret.List.Add(curApp);
                    }
                }

                if (ret.List.Count > 0)
                    ret.IsOk = true;

                if (!ret.IsOk)
                {
                    ret.StateMsg = "没有找到完全匹配项";
                }
            }
            else
            {
                // A 404 keeps SiteOk true so a missing page is told apart from an unreachable
                // site; StateMsg holds the numeric status and its description in brackets.
                if (hr.StatusCode == System.Net.HttpStatusCode.NotFound)
                    ret.SiteOk = true;

                ret.GetError = true;
                ret.IsOk = false;
                ret.StateMsg = hr.StatusCode.ToInt().ToString() + "[" + hr.StatusDescription + "]";
            }

            return ret;
        }

        public TargetResResult GetResList(string keyword)
        {
            return GetResList(keyword, false);
        }

        public TargetRes GetRes(string keyword)
        {
            // The first exact match in page order is returned; otherwise a fresh TargetRes carries
            // only SiteOk and the no-match message, dropping any HTTP status text.
            TargetResResult ret = GetResList(keyword, true);
            TargetRes app;
            if (ret.IsOk && ret.List.Count > 0)
            {
                app = ret.List[0];
            }
            else
            {
                app = new TargetRes();
                app.SiteOk = ret.SiteOk;
                app.IsOk = false;
                app.StateMsg = "没有找到完全匹配项";
            }

            return app;
        }

        /// <summary>
        /// 根据包名和应用ID获取资源信息，详情页只能按appid打开
        /// </summary>
        /// <param name="pkgName">包名</param>
        /// <param name="appid">应用ID</param>
        /// <returns>资源信息</returns>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes app = new TargetRes();
            // Only appid is checked and used; pkgName never enters the request, so a call with
            // just a package name fails at once with GetError and sends no request.
            if (appid.Length == 0)
            {
                app.GetError = true;
                app.IsOk = false;
                app.StateMsg = "必须输入appid";
                return app;
            }
            string url = "https://www.9game.cn/" + appid + "/";

            var hr = web.Get(url);
            if (hr.StatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    app.SiteOk = true;
                    var doc = new HtmlAgilityPack.HtmlDocument();
                    doc.LoadHtml(hr.Html);
                    app.ResName = doc.GetAttr("//h1[@class='name']", "", "").Trim();
                    app.TargetUrl = url;
                    app.appId = appid;
                    app.ApkDownUrl = doc.GetAttr("//a[@class='btn-down']", "href", "").Trim();
                    app.pkgName = doc.GetAttr("//a[@class='btn-down']", "data-pkg", "").Trim();
                    app.IconUrl = doc.GetAttr("//div[@class='pic']//img", "src", "").Trim();
                    // Version, size, developer and update time come from the dd right after a dt
                    // whose text equals the label exactly, so a changed label on the page leaves
                    // that field without its value.
                    app.ResVer = doc.GetAttr("//dt[text()='版本']/following::dd[1]", "", "").Trim();
                    app.FileSize = doc.GetAttr("//dt[text()='大小']/following::dd[1]", "", "").Trim().GetFileSizeBySizeStr();
                    app.authorName = doc.GetAttr("//dt[text()='开发商']/following::dd[1]", "", "").Trim();
                    app.ApkPublishTime = doc.GetAttr("//dt[text()='更新时间']/following::dd[1]", "", "").Trim().ToDateTime(DateTime.MinValue).ToInt64();
                    app.NewFeature = doc.GetAttr("//div[@class='update-info']", "", "").Trim();
                    app.PrivacyAgreement = "";

                    // Name and version are both required; a page that loads but lacks either
                    // returns SiteOk true, IsOk false and the no-match message without GetError.
                    if (app.ResName.Length > 0 && app.ResVer.Length > 0)
                    {
                        app.IsOk = true;
                    }
                    if (!app.IsOk)
                    {
                        app.StateMsg = "没有找到完全匹配项";
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while parsing or converting sets GetError and puts the
                    // exception text in StateMsg, while fields already read stay filled.
                    app.GetError = true;
                    app.IsOk = false;
                    app.StateMsg = ex.Message;
                }
            }
            else
            {
                if (hr.StatusCode == System.Net.HttpStatusCode.NotFound)
                    app.SiteOk = true;

                app.GetError = true;
                app.IsOk = false;
                app.StateMsg = hr.StatusCode.ToInt().ToString() + "[" + hr.StatusDescription + "]";
            }

            return app;
        }

    }

}
