/*
 * Serves resource lookups from the cooperation-site records kept by every site id that
 * DidAPI.GetAll_HaveHt_Did returns, read through HtCooper.CooperList. GetResList searches all
 * those sites by name, and GetRes keeps only exact-name hits and takes the first. GetResByPkgName
 * ignores the package name and finds a record by its id. ToRes builds every result with an appId
 * of the form did_recordId, which GetResByPkgName splits back so that only that site is queried. A
 * failing site is skipped, and GetError is raised only when no site answered at all.
 */
using System;
using JallaNix.API;
using JallaNix.Common;
using ryCommon;

namespace Interface.TargetGet
{
    /// <summary>
    /// 合作站资源：读取各个有后台的网站里登记的合作站记录(HtCooper)，不访问外部网站
    /// </summary>
    public class AppHezuo : ITargetGet
    {
        public string Id { get; } = "hz";
        public string Name { get; } = "合作站";
        public string Desc { get; } = "读取后台合作站记录获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;
        public bool LittleGet { get; set; } = false;
        public int IsAbroadSite { get; set; } = 0;
        public int ResType { get; set; } = 0;

        public bool UseTran { get; set; } = false;

        /// <summary>
        /// 按名称查询每个有后台网站的合作站记录，appId为“网站did_记录id”
        /// </summary>
        public TargetResResult GetResList(string keyword, bool only_samename)
        {
            TargetResResult ret = new TargetResResult();
            HtCooper hc = new HtCooper();
            int[] dids = DidAPI.GetAll_HaveHt_Did();
            for (int d = 0; d < dids.Length; d++)
            {
                var cooper = hc.CooperList(dids[d], keyword);
                // A failing site does not stop the loop, but its message overwrites StateMsg, so
                // StateMsg ends up holding the last failing site's message even when other sites
                // returned results.
                if (cooper.ErrCode != ErrorCode.OK)
                {
                    ret.StateMsg = cooper.ErrMsg;
                    continue;
                }
                // Set once any site answers, so that a search with no results is reported as "not
                // found" rather than as a connection error.
                ret.SiteOk = true;
                for (int i = 0; i < cooper.List.Count; i++)
                {
                    var cf = cooper.List[i];
                    if (only_samename)
                    {
                        if (cf.Name != keyword)
                            continue;
                    }

                    ret.List.Add(ToRes(dids[d], cf));
                }
            }

            if (ret.List.Count > 0)
                ret.IsOk = true;

            if (!ret.IsOk)
            {
                // 全部网站都没有连上时报错
                if (!ret.SiteOk)
                {
                    // Also reached when the site id list is empty; StateMsg then stays empty.
                    ret.GetError = true;
                }
                else
                {
                    ret.StateMsg = "没有找到完全匹配项";
                }
            }

            return ret;
        }

        public TargetResResult GetResList(string keyword)
        {
            return GetResList(keyword, false);
        }

        public TargetRes GetRes(string keyword)
        {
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
        /// 合作站记录没有包名，只按appid查：“网站did_记录id”只查该网站，只有记录id时依次查每个有后台的网站
        /// </summary>
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes app = new TargetRes();

            int[] dids = DidAPI.GetAll_HaveHt_Did();
            string id = appid;
            // For appid "3_15", pos is 1, so only site 3 is queried, for record "15". A bare "15"
            // has no underscore and is tried on every site in turn.
            int pos = appid.IndexOf("_");
            if (pos > 0)
            {
                dids = new int[] { appid.Substring(0, pos).ToInt() };
                id = appid.Substring(pos + 1);
            }
            if (id.ToInt() <= 0)
            {
                app.GetError = true;
                app.IsOk = false;
                app.StateMsg = "必须输入appid";
                return app;
            }

            HtCooper hc = new HtCooper();
            for (int d = 0; d < dids.Length; d++)
            {
                var cooper = hc.CooperList(dids[d], id.ToInt());
                if (cooper.ErrCode != ErrorCode.OK)
                {
                    app.StateMsg = cooper.ErrMsg;
                    continue;
                }
                app.SiteOk = true;
                for (int i = 0; i < cooper.List.Count; i++)
                {
                    var cf = cooper.List[i];
                    if (cf.Id != id)
                        continue;

                    TargetRes found = ToRes(dids[d], cf);
                    // ToRes marks a record OK only when its name is non-empty, so an unnamed match
                    // is passed over and the search goes on to later records and sites.
                    if (found.IsOk)
                        return found;
                }
            }

            if (!app.SiteOk)
            {
                app.GetError = true;
            }
            else
            {
                app.StateMsg = "没有找到完全匹配项";
            }

            return app;
        }

        /// <summary>
        /// 合作站记录转为资源：名称、地址、更新时间，appId为“网站did_记录id”
        /// </summary>
        private static TargetRes ToRes(int did, JallaNix.TypeInfos.CooperInfo cf)
        {
            TargetRes res = new TargetRes();
            res.SiteOk = true;
            res.ResName = cf.Name;
            res.ApkDownUrl = cf.Url;
            res.TargetUrl = cf.Url;
            res.ApkPublishTime = cf.UpdateTime;
            res.appId = did + "_" + cf.Id;
            res.IsOk = res.ResName.Length > 0;
            return res;
        }
    }

}
