/*
 * Serves keyword-traffic records from the BribeDex API as TargetRes entries through the ITargetGet
 * contract. GetResList queries by name and maps each row; it strips a leading "v" from the version
 * and cuts the version text off the end of the title. GetRes takes the first exact-name match.
 * GetResByPkgName queries by package name and id, and it rejects a row whose package name has
 * changed. Unless LittleGet is set, it also asks AppApkPure for the same package and borrows its
 * update notes when the versions match, translating them when UseTran is on and the APKPure
 * instance did not translate.
 */
using System;
using System.Collections.Generic;
using ryCommon;

namespace Interface.TargetGet
{
    /// <summary>
    /// 流量关键词
    /// </summary>
    public class AppKeysAnaly : ITargetGet
    {
        /// <summary>
        /// Used here only for URL encoding of query values.
        /// </summary>
        RyWeb.QuickWeb web = new RyWeb.QuickWeb();

        public string Id { get; } = "keys";
        public string Name { get; } = "流量词";
        public string Desc { get; } = "扫描流量词列表获取资源信息";
        public string Author { get; } = "示例作者";
        public int Interface_Ver { get; } = 1;
        /// <summary>
        /// When true, GetResByPkgName skips the extra APKPure lookup for update notes.
        /// </summary>
        public bool LittleGet { get; set; } = false;
        public int IsAbroadSite { get; set; } = 0;
        public int ResType { get; set; } = 0;

        /// <summary>
        /// When true, update notes borrowed from APKPure are translated through GetNewFeatureChs,
        /// unless that APKPure instance already has UseTran set.
        /// </summary>
        public bool UseTran { get; set; } = false;

        /// <summary>
        /// Reads keyword rows from the JallaNix API. Rows are deduplicated by their Url column.
        /// </summary>
        public TargetResResult GetResList(string keyword,bool only_samename)
        {
            TargetResResult ret = new TargetResResult();

            // Returned rows are in ret1.TableDatas; on failure the API's Msg becomes the state
            // message.
            var ret1 = JallaNix.API.BribeDex.Post("api=GetKeysAnalyApk&name=" + web.UrlEncode(keyword));
            if (ret1.IsOK)
            {
                ret.SiteOk = true;
                var list = ret1.TableDatas;
                Dictionary<string, int> keysHash = new Dictionary<string, int>();
                if (list!=null)
                if (list.Rows.Count>0)
                {
                   for(int a=0;a<list.Rows.Count;a++)
                    {
                        var row = list.Rows[a];
                        
                        // Exact-name mode compares the row's word column to the keyword with
                        // case-sensitive equality.
                        if (only_samename)
                        {
                            if (row["word"].ToString() != keyword)
                                continue;
                        }


                        if (keysHash.ContainsKey(row["Url"].ToString()))
                        {
                            continue;
                        }
                        keysHash[row["Url"].ToString()] = 1;


                        // The TargetJson column supplies download URL, icon and file size, which
                        // default to "" and 0 when absent.
                        Json jarry = new Json(row["TargetJson"].ToString());
                        string ResName = row["TargetTitle"].ToString();
                        string ResVer = row["TargetVer"].ToString();
                        // A leading "v" or "V" is dropped, so "v2.1.0" becomes "2.1.0" and can
                        // match the version text inside the title.
                        if(ResVer.StartsWith("v", StringComparison.OrdinalIgnoreCase))
                        {
                            ResVer = ResVer.Substring(1);
                        }

                        // Cuts the title at the last case-insensitive occurrence of the version:
                        // "Foo 2.1.0" with version "2.1.0" gives "Foo ", trailing space kept; no
                        // match, or a match at position 0, leaves the title whole.
                        int pos1 = ResName.LastIndexOf(ResVer, StringComparison.OrdinalIgnoreCase);
                        if (pos1 > 0)
                        {
                            ResName = ResName.Substring(0,pos1);
                        }


                        TargetRes curApp = new TargetRes()
                        {
                            appId = row["id"].ToString(),
                            SiteOk =true,
                            ResName = ResName,
                            pkgName = row["TargetPkgName"].ToString(),
                            ApkDownUrl = jarry.GetJsonValue("DownUrl", ""),
                            ResVer = ResVer,
                            NewFeature = "",
                            authorName = row["name"].ToString(),
                            IconUrl = jarry.GetJsonValue("IconUrl", ""),
                            PrivacyAgreement = "",
                            ApkPublishTime = row["TargetUpDate"].ToInt64(),
                            FileSize = jarry.GetJsonValue("FileSize", (long)0),
                            TargetUrl = row["Url"].ToString()
                        };

                        if (curApp.ResName.Length > 0)
                        {
                            curApp.IsOk = true;
                        }

                        ret.List.Add(curApp);
                    }

                    

                    // This check sits inside the non-empty-rows branch, so when the API returns no
                    // rows, IsOk stays false and StateMsg stays empty.
                    if (ret.List.Count > 0)
                        ret.IsOk = true;

                    if (!ret.IsOk)
                    {
                        ret.StateMsg = "没有找到完全匹配项";
                    }

                }
            }
            else
            {
                ret.GetError = true;
                ret.IsOk = false;
                ret.StateMsg = ret1.Msg;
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
            if (ret.IsOk && ret.List.Count>0)
            {
                 app =ret.List[0];
            }
            else
            {
                app = new TargetRes();
                app.IsOk = false;
                app.SiteOk = ret.SiteOk;
                app.StateMsg = "没有找到完全匹配项";
            }

            return app;
        }

        //根据包名获取
        public TargetRes GetResByPkgName(string pkgName, string appid)
        {
            TargetRes app = new TargetRes();

            // Queries by package name and id together; only the first returned row is used.
            var ret1 = JallaNix.API.BribeDex.Post("api=GetKeysAnalyApk&packageName=" + web.UrlEncode(pkgName) + "&id=" + appid);
            if (ret1.IsOK)
            {
                app.SiteOk = true;
                var list = ret1.TableDatas;
                if (list!=null)
                if (list.Rows.Count > 0)
                {
                   var row = list.Rows[0];

                    //包名没有改动
                    if (pkgName.Length > 0 && row["TargetPkgName"].ToString().Length>0)
                    {
                        if (pkgName != row["TargetPkgName"].ToString())
                        {
                            app.GetError = true;
                            app.IsOk = false;
                            app.StateMsg = "目标网站包名已经改动";
                            return app;
                        }
                    }

                    string ResName = row["TargetTitle"].ToString();
                    string ResVer = row["TargetVer"].ToString();

                    // Same title trimming as in GetResList, but the version keeps any leading "v"
                    // here, so a title containing "2.1.0" with version "v2.1.0" is not trimmed.
                    int pos1 = ResName.LastIndexOf(ResVer, StringComparison.OrdinalIgnoreCase);
                    if (pos1 > 0)
                    {
                        ResName = ResName.Substring(0, pos1);
                    }

                    Json jarry = new Json(row["TargetJson"].ToString());

                    app.appId = row["id"].ToString();
                    app.ResName = ResName;
                    app.pkgName = row["TargetPkgName"].ToString();
                    app.ApkDownUrl = jarry.GetJsonValue("DownUrl", "");
                    app.ResVer = ResVer;

                    if (!LittleGet)
                    {
                        AppApkPure targetTmp = new AppApkPure();
                        var p = targetTmp.GetResByPkgName(pkgName, "");
                        if (p.IsOk)
                        {

                            // Notes are copied only when CompareVer reports the two versions as
                            // equal, i.e. returns 0.
                            if (ryCommon.RySoft.CompareVer(app.ResVer, p.ResVer) == 0)
                            {
                                app.NewFeature = p.NewFeature;
                                if(UseTran && !targetTmp.UseTran)
                                {
                                    // Translates the note text just copied from APKPure; on a
                                    // translation error this also sets app.StateMsg.
                                    app.NewFeature = app.GetNewFeatureChs();
                                }
                            }
                        }
                    }

                    // Author comes from the JSON Company field here, while GetResList takes it
                    // from the row's name column.
                    app.authorName = jarry.GetJsonValue("Company", "");
                    app.IconUrl = jarry.GetJsonValue("IconUrl", "");
                    app.PrivacyAgreement = "";
                    app.ApkPublishTime = row["TargetUpDate"].ToInt64();
                    app.FileSize = jarry.GetJsonValue("FileSize", (long)0);
                    app.TargetUrl = row["Url"].ToString();

                    if (app.ResName.Length > 0)
                        app.IsOk = true;

                }
            }
            else
            {
                app.GetError = true;
                app.IsOk = false;
                app.StateMsg = ret1.Msg;

            }

            return app;
        }

    }

}
