/*
 * Runs the API classes that call the company's servers (ProAPI, HtRes, HtCooper, BadWord, the
 * traffic-statistics reader, BribeDex, AppKeysAnaly and ProcessAPI) against the catalogue data and
 * pins the exact values each lookup returns. Most tests share ht and G87 from HtResTestBase, and
 * the record ids 1001 to 1010 and partner ids 17 and 18 must agree with that data. Some tests
 * change shared state: one saves a partner row, one rewrites the static DidAPI.DefaultAPIUrl_g87G
 * and puts it back in a finally block, and the last one compiles a plugin into a temporary process
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Interface.TargetGet;
using JallaNix.API;
using JallaNix.Common;
using JallaNix.TypeInfos;
using ryCommon;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// The jobs that call the company's own servers (the stand-in plays them from catalogue.json's "cms"):
    /// the config server, Dy.aspx, BribeDex.aspx, the CMS portals and the process manager.
    /// </summary>
    public class CompanyServerTests : HtResTestBase
    {
        /// <summary>
        /// Builds midnight UTC before ToInt64, so the range bounds sent to the server do not shift
        /// with the test machine's time zone.
        /// </summary>
        private static long Unix(int y, int m, int d) => new DateTime(y, m, d, 0, 0, 0, DateTimeKind.Utc).ToInt64();

        /// <summary>
        /// Keeps the ids in the order the server returned them, so the assertions that use this
        /// helper check the order as well as the set.
        /// </summary>
        private static string[] Ids(ResResult r) => r.List.Select(x => x.ResId).ToArray();

        [Fact]
        public void GetServerTimeGivesTheServersClock()
        {
            DateTime t = ProAPI.GetServerTime(out bool ok);
            Assert.True(ok);
            // Allows 30 seconds either way, to cover drift between the two clocks and the time the
            // request takes.
            Assert.InRange((t - DateTime.Now).TotalSeconds, -30, 30);
        }

        [Fact]
        public void ProAPIPostSendsToTheDidsApiSite()
        {
            var jk = new Json_KY(ProAPI.Post(1, "index.php?m=content&c=api&a=getParentCatid", "catid=12").Html);
            Assert.True(jk.IsOK);
            Assert.Equal("游戏", jk.GetData("catname"));
        }

        [Fact]
        public void HtResFindsRecordsByEachField()
        {
            var r = ht.GetRes(G87, 1001).List.Single();
            // Assert.Equal compares object arrays element by element with Equals, so each expected
            // value must have the property's exact type: 2560L matches the long FileSize / 1024
            // (2621440 / 1024 = 2560), while the ids and the status are plain ints.
            Assert.Equal(new object[] { "星辰远航 2.1.0", "com.example.starvoyage", "星辰远航", "http://pic.soldavel.com/upload/sv_icon.png", 2560L, "角色扮演", 1, "游戏", 11, 99 },
                new object[] { r.ResName, r.PackageName, r.SoftName, r.ResIconUrl, r.FileSize / 1024, r.CatName, r.ParentCatId, r.ParentCatName, r.CatId, r.Status });
            Assert.Equal(new[] { "http://pic.soldavel.com/upload/sv_p1.png", "http://img.elsewhere.example/sv_p2.png" }, r.PreviewImgs);
            Assert.Equal(new[] { 1796083200L, 1796860800L, 1796428800L }, new[] { r.CreateTime, r.UpdateTime, r.RealUpdateTime });

            // Searching by name with site argument 1 finds the same record as the G87 lookups.
            Assert.Equal(new[] { "1001" }, Ids(ht.GetRes(1, "星辰远航 2.1.0")));
            Assert.Equal(new[] { "1001" }, Ids(ht.GetResBySoftName(G87, "星辰远航")));
            // The soft-name search does not match the subtitle text, but GetResBySTitle on the
            // next line does.
            Assert.Empty(ht.GetResBySoftName(G87, "手机版下载").List);
            Assert.Equal(new[] { "1001" }, Ids(ht.GetResBySTitle(1, "手机版下载")));
            Assert.Equal(new[] { "1001" }, Ids(ht.GetResByPkgName(G87, "com.example.starvoyage")));
            var all = new HtRes { ShowContainsSoftDeleted = true };
            // With ShowContainsSoftDeleted on, the package search also returns 1005, which ht's
            // search leaves out.
            Assert.Equal(new[] { "1001", "1005" }, Ids(all.GetResByPkgName(1, "com.example.starvoyage")));
            // MaxCount = 2 limits the result to the first two matches, in the order the server
            // returns them.
            Assert.Equal(new[] { "1001", "1003" }, Ids(new HtRes { MaxCount = 2 }.GetRes(G87, "下载")));
        }

        [Fact]
        public void HtResListsAutoUpdatesDownHitsAndWorkCounts()
        {
            Assert.Equal(new[] { "1001", "1003" }, Ids(ht.GetAutoUpdateRes(G87)));
            // The second argument changes between the two calls (10, then 1), and so do the hit
            // threshold and the period name, so record 1003 drops out of the weekly list.
            Assert.Equal(new[] { "1001", "1003" }, Ids(ht.GetDownHitsRes(G87, 10, 50, "Today")));
            Assert.Equal(new[] { "1001" }, Ids(ht.GetDownHitsRes(G87, 1, 400, "Week")));
            // A period name other than the ones the server accepts comes back as OtherError, not
            // as an empty list.
            Assert.Equal(ErrorCode.OtherError, ht.GetDownHitsRes(G87, 10, 50, "Year").ErrCode);

            var c = ht.GetDoCount(G87, "editor01", new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 11, 0, 0, 0, DateTimeKind.Utc));
            Assert.Equal(ErrorCode.OK, c.ErrCode);
            // The order is the four add counters (news, resource, special topic, special news)
            // followed by the four edit counters in the same order.
            Assert.Equal(new[] { 1, 2, 1, 0, 1, 1, 0, 0 }, new[] { c.News_Add, c.Res_Add, c.ZhuanJi_Add, c.Special_News_Add, c.News_Edit, c.Res_Edit, c.ZhuanJi_Edit, c.Special_News_Edit });
        }

        [Fact]
        public void HtResReadsCategories()
        {
            var p = ht.GetParentCatid(1, 11).List.Single();
            // ArrChildId is the comma list of the category and its children, and ChildCount agrees
            // with it: 11 and 12 are the two below category 1.
            Assert.Equal(new object[] { 1, 0, "游戏", "1,11,12", 2, "https://www.portal-two.example/game/" }, new object[] { p.CatId, p.ParentId, p.CatName, p.ArrChildId, p.ChildCount, p.Url });
            Assert.Equal(new[] { "游戏" }, ht.GetResCats(G87, 0).List.Select(x => x.CatName));
            Assert.Equal(new[] { "游戏", "资讯" }, ht.GetAllCats(G87, 0).List.Select(x => x.CatName));
            // With site argument 1, level 1 gives the child categories 11 and 12, while level 0 on
            // G87 gives only the top category.
            Assert.Equal(new[] { 11, 12 }, ht.GetResCats(1, 1).List.Select(x => x.CatId));
            Assert.Empty(ht.GetResCats(G87, 2).List);
            Assert.Empty(ht.GetParentCatid(G87, 99).List);
        }

        [Fact]
        public void HtResLooksUpDownloads()
        {
            var remote = ht.GetRemoteUrlRes(1).List.Single();
            Assert.Equal(new[] { "1006", "极光相机", "https://apps.store.example/app/aurora-camera", "https://apps.apple.example/app/id100200" }, new[] { remote.ResId, remote.DownName, remote.DownUrl, remote.IosUrl });
            // Between these two bounds there are no records with a remote URL, so the list is
            // empty and no error is reported.
            Assert.Empty(ht.GetRemoteUrlRes(G87, Unix(2026, 12, 1), Unix(2026, 12, 5)).List);

            // The lookup takes a full URL but returns the path part in DownUrl and the full
            // address in FullDownUrl.
            var d = ht.GetDownInfoByPath(G87, "http://down.soldavel.com/apk/starvoyage_2.1.0.apk").List.Single();
            Assert.Equal(new object[] { "1001", "/apk/starvoyage_2.1.0.apk", "http://down.soldavel.com/apk/starvoyage_2.1.0.apk", "https://www.portal-two.example/game/1001.html", 52000, 900 },
                new object[] { d.Id, d.DownUrl, d.FullDownUrl, d.ResUrl, d.HitsTotal, d.HitsWeek });

            // With mode 1 the text is treated as an MD5, and with mode 0 (used below) it is
            // treated as a file name.
            var f = ht.GetDownByNameOrMd5(G87, 1, "3f2a9c1e8b7d6a5f4e3d2c1b0a998877").List.Single();
            Assert.Equal(new object[] { 1001, "星辰远航 2.1.0", "http://down.soldavel.com/apk/starvoyage_2.1.0.apk" }, new object[] { f.Id, f.ResNameVer, f.FileName });
            Assert.Equal("花园物语 1.4", ht.GetDownByNameOrMd5(G87, 0, "gardentale.apk").List.Single().ResNameVer);
            Assert.Empty(ht.GetDownByNameOrMd5(G87, 0, "none.apk").List);
            // The Get... method returns a single record, while GetAllDownByNameOrMd5 returns every
            // record with that file, here 1003 and 1004, whichever way it is searched.
            Assert.Equal(new[] { 1003, 1004 }, ht.GetAllDownByNameOrMd5(G87, 0, "pixelracer.apk").List.Select(x => x.Id));
            Assert.Equal(new[] { 1003, 1004 }, ht.GetAllDownByNameOrMd5(G87, 1, "aa11bb22cc33dd44ee55ff6677889900").List.Select(x => x.Id));
        }

        [Fact]
        public void HtResReportsBadRepliesAndUnsupportedSites()
        {
            var aiDown = DidAPI.DidEnum.gAiDown;
            // For gAiDown the replies are set up to fail: an answer that is not JSON gives UnJson,
            // and a database error text is passed through in ErrMsg with the error code UnGetUrl.
            Assert.Equal(ErrorCode.UnJson, ht.GetDoCount(aiDown, "editor01", DateTime.Now.AddDays(-1), DateTime.Now).ErrCode);
            var res = ht.GetRes(aiDown, 1);
            Assert.Equal(ErrorCode.UnGetUrl, res.ErrCode);
            Assert.Equal("数据库连接失败", res.ErrMsg.Trim());
            Assert.Equal(ErrorCode.OtherError, ht.GetAllCats(aiDown, 0).ErrCode);
            // The empty user name is rejected before any request, and the message is returned as
            // it stands.
            var noUser = ht.GetDoCount(G87, "", DateTime.Now.AddDays(-1), DateTime.Now);
            Assert.Equal(ErrorCode.OtherError, noUser.ErrCode);
            Assert.Equal("用户名不能为空", noUser.ErrMsg);

            var renShi = DidAPI.DidEnum.gRenShi;
            // Every method tried for gRenShi returns SiteUnSupport instead of calling a server.
            Assert.Equal(ErrorCode.SiteUnSupport, ht.GetDoCount(renShi, "editor01", DateTime.Now, DateTime.Now).ErrCode);
            Assert.Equal(ErrorCode.SiteUnSupport, ht.GetRes(renShi, 1001).ErrCode);
            Assert.Equal(ErrorCode.SiteUnSupport, ht.GetResCats(renShi, 0).ErrCode);
            Assert.Equal(ErrorCode.SiteUnSupport, ht.GetDownHitsRes(renShi, 10, 1, "Today").ErrCode);
            Assert.Equal(ErrorCode.SiteUnSupport, ht.GetDownByNameOrMd5(renShi, 1, "x").ErrCode);
        }

        [Fact]
        public void HtCooperReadsAndSavesPartnerSites()
        {
            var hc = new HtCooper();
            var info = hc.CooperInfo(G87, 17);
            // DataInt carries the status (200) and DataStr the partner's name.
            Assert.Equal((200, "星河游戏合作"), (info.DataInt, info.DataStr));
            Assert.Equal(17, hc.IsAtCooperLink(1, 1004).DataInt);
            // IsAtCooperLink returns the partner id that links the resource, or 0 when no partner
            // does.
            Assert.Equal(0, hc.IsAtCooperLink(G87, 1002).DataInt);
            // This check returns 1 for a listed resource and -1 for a resource that is not listed.
            Assert.Equal((1, -1), (hc.Is360Cooper(G87, 1004).DataInt, hc.Is360Cooper(1, 1002).DataInt));

            var c = hc.CooperList(G87, 17).List.Single();
            Assert.Equal(new object[] { "星河游戏合作", "https://coop.starriver.example/", 3, 5200, 1795132800L }, new object[] { c.Name, c.Url, c.ChannelId, c.DownTotal, c.CreateTime });
            Assert.Equal(new[] { 1004, 1010 }, c.SoftIds);
            Assert.Equal("17", hc.CooperListByResId(G87, 1010).List.Single().Id);
            // A name search returns every partner whose name contains the text, and a different
            // site argument (2) finds a different partner row.
            Assert.Equal(new[] { "17", "18" }, hc.CooperList(1, "合作").List.Select(x => x.Id));
            Assert.Equal(new[] { "5" }, hc.CooperList(2, "星河").List.Select(x => x.Id));
            Assert.Equal(420, hc.GetDownHits(1, 17, Unix(2026, 12, 1), Unix(2026, 12, 5)).DataInt);
            // With 0 for both bounds, the partner's full DownTotal (5200) is returned instead of
            // the count for the date range.
            Assert.Equal(5200, hc.GetDownHits(G87, 17, 0, 0).DataInt);

            // A random suffix keeps each run's new row from clashing with rows saved by earlier
            // runs, because the name search below expects exactly one match.
            string name = "晨光合作" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var saved = hc.SaveSoftCooper(G87, 7, name, "https://dawn.partner.example/?a=1&b=2", "备注");
            Assert.Equal(200, saved.DataInt);
            var found = hc.CooperList(G87, name).List.Single();
            // The URL comes back with its query string intact, &, ? and = included.
            Assert.Equal((7, "https://dawn.partner.example/?a=1&b=2"), (found.ChannelId, found.Url));
            // Site 3 is not supported for partner lists, even for a name that exists.
            Assert.Equal(ErrorCode.SiteUnSupport, hc.CooperList(3, name).ErrCode);
        }

        [Fact]
        public void BadWordChecksWordsAgainstTheSitesList()
        {
            var bw = new BadWord();
            // IsBadWord returns 1 when the text contains a listed word, -1 when it does not, and 0
            // for gAiDown, whose reply is set up to fail.
            Assert.Equal(1, bw.IsBadWord(G87, "星辰远航外挂下载"));
            Assert.Equal(-1, bw.IsBadWord(1, "星辰远航"));
            Assert.Equal(0, bw.IsBadWord(DidAPI.DidEnum.gAiDown, "外挂"));

            var w = bw.GetBadWord(G87, "外挂").List.Single();
            Assert.Equal(new object[] { 2, 2, "游戏违规", "title", true, false, false, false }, new object[] { w.Id, w.Level, w.Des, w.Range, w.UseRes, w.UseNews, w.UseZt, w.Patrol });
            var all = bw.GetBadWord(1, "").List;
            Assert.Equal(3, all.Count);
            // In the unfiltered list the first word is switched on for resources, news, topics and
            // patrol all at once, unlike the entry for the G87 word above.
            Assert.True(all[0].UseRes && all[0].UseNews && all[0].UseZt && all[0].Patrol);
            var intl = bw.GetPhpBadWordList("https://www.intl-site.example/", "casino").List.Single();
            Assert.Equal((true, true, false), (intl.UseRes, intl.UseNews, intl.UseZt));

            var have = bw.HaveBadWord(G87, "赌博外挂大全");
            // Two hits are joined with a comma in Name, and Level is 3 although the G87 word above
            // has level 2.
            Assert.Equal(("赌博,外挂", 3), (have.Name, have.Level));
            Assert.Equal("", bw.HaveBadWord(1, "破解版大全").Name);
        }

        [Fact]
        public void BaiduTjReadsTheSitesTopPagesAndWords()
        {
            var tj = new BaiduTj();
            int states = 0, logs = 0;
            tj.OnStateChange += (s, text) => states++;
            tj.OnLogAdd += (s, log) => logs++;
            tj.Init();
            // Init raises two state changes and writes no log lines; the handlers only count the
            // events.
            Assert.Equal((2, 0), (states, logs));

            DateTime from = new DateTime(2026, 12, 1), to = new DateTime(2026, 12, 10);
            // Smart asks the 3h3 account first; it does not hold the site, so the 87g account is asked.
            var pages = tj.GetTj(TjType.Url, from, to, "16850001", "87G");
            Assert.Equal(ErrorCode.OK, pages.ErrCode);
            Assert.Equal(new[] { "https://www.portal-two.example/game/1001.html", "https://www.portal-two.example/game/1002.html" }, pages.List.Select(x => x.Url));
            // The order is PV, visitors, IP count, then the record id 1001 taken from the page
            // URL.
            Assert.Equal(new[] { 900, 600, 560, 1001 }, new[] { pages.List[0].PVCount, pages.List[0].VisitorCount, pages.List[0].IPCount, pages.List[0].Id });
            var words = tj.GetTj(SiteType.Tj87G, TjType.Word, from, to, "16850001", "87G", 1);
            Assert.Equal(("星辰远航", "", 220), (words.List.Single().Word, words.List[0].Url, words.List[0].PVCount));
            // Asking the 3h3 account directly, rather than in Smart mode, returns NoAuth for this
            // site instead of trying the other account.
            Assert.Equal(ErrorCode.NoAuth, tj.GetTj(SiteType.Tj3H3, TjType.Url, from, to, "16850001", "87G").ErrCode);
            // This overload takes only a start date.
            Assert.Equal(new[] { 80 }, tj.GetTj(TjType.Url, from, "16850002", "3H3").List.Select(x => x.PVCount));

            // An address that answers with the site's home page instead of the relay's JSON is an error.
            string api = DidAPI.DefaultAPIUrl_g87G;
            // DefaultAPIUrl_g87G is a static field, so the change is seen by every test that reads
            // it until it is put back.
            DidAPI.DefaultAPIUrl_g87G = api + "?";
            try
            {
                Assert.Equal(ErrorCode.UnJson, tj.GetTj(TjType.Url, from, to, "16850001", "87G").ErrCode);
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave the changed
                // address in place for the tests that run later.
                DidAPI.DefaultAPIUrl_g87G = api;
            }
        }

        [Fact]
        public void BribeDexKeywordRowsFeedAppKeysAnaly()
        {
            var r = BribeDex.Post("GetKeysAnalyApk", "name=" + HttpUtility.UrlEncode("星辰远航"));
            Assert.True(r.IsOK);
            Assert.Equal(3, r.Total);
            // TableDatas is a DataTable, and the rows keep the server's order.
            Assert.Equal(new[] { "星辰远航", "星辰远航下载", "星辰远航攻略" }, r.TableDatas.Rows.Cast<System.Data.DataRow>().Select(x => (string)x["word"]));
            // An unknown method name gives a result that is not OK instead of an exception.
            Assert.False(BribeDex.Post("NoSuchApi", "").IsOK);

            // LittleGet is set on this instance only; the assertions below depend on it together
            // with the catalogue rows.
            var keys = new AppKeysAnaly { LittleGet = true };
            var list = keys.GetResList("星辰远航");
            // Rows 301 and 302 share one Url, so one of them is kept.
            Assert.Equal(new[] { "301", "303" }, list.List.Select(x => x.appId));
            var first = list.List[0];
            // The trailing space in ResName is part of the expected value.
            Assert.Equal(new object[] { "星辰远航 ", "2.1.0", "com.example.starvoyage", "https://market.example/dl/starvoyage.apk", 2621440L, "星际工作室" },
                new object[] { first.ResName, first.ResVer, first.pkgName, first.ApkDownUrl, first.FileSize, first.authorName });
            Assert.Equal("303", keys.GetRes("星辰远航攻略").appId);
            // A word with no matching row gives a result whose IsOk is false, not null.
            Assert.False(keys.GetRes("星辰").IsOk);

            var app = keys.GetResByPkgName("com.example.starvoyage", "301");
            Assert.True(app.IsOk);
            Assert.Equal(("https://market.example/icon/starvoyage.png", "星际工作室"), (app.IconUrl, app.authorName));
            // With an empty id the package name alone selects the row.
            Assert.Equal("303", keys.GetResByPkgName("com.example.starguide", "").appId);
            var moved = keys.GetResByPkgName("com.example.gardentale", "304");
            Assert.True(moved.GetError);
            // When the app id given points to a row whose package name differs, GetError is set
            // and StateMsg carries the server's message.
            Assert.Equal("目标网站包名已经改动", moved.StateMsg);
        }

        [Fact]
        public void ProcessManagerOpensTheFunctionsItKnows()
        {
            Assert.True(ProcessAPI.OpenFuns("违禁词检测"));
            Assert.False(ProcessAPI.OpenFuns("没有的功能"));
        }

        [Fact]
        public void DllInitializationLoadsPluginsFromTheProcessFolder()
        {
            string start = System.Windows.Forms.Application.StartupPath;
            string name = "Plugin" + Guid.NewGuid().ToString("N");
            // Recorded first, so cleanup deletes the startup SysDb folder only if this test
            // created it.
            bool hadSysDb = Directory.Exists(start + "/SysDb");
            using (TestEnv.ProcessFolder(out string dir))
            {
                try
                {
                    // An empty file with this name is enough for GetProcessPath to take dir as the
                    // process folder.
                    File.WriteAllText(Path.Combine(dir, "ryProcessManager.exe"), "");
                    // The resolver reads the folder that GetProcessPath found last.
                    ProcessAPI.GetProcessPath();

                    // Compiles an empty public class into Bin/dlls under a unique assembly name,
                    // so Assembly.Load can find it only through the folders DllInitialization
                    // searches.
                    var cp = new System.CodeDom.Compiler.CompilerParameters { OutputAssembly = Path.Combine(dir, "Bin", "dlls", name + ".dll") };
                    Directory.CreateDirectory(Path.GetDirectoryName(cp.OutputAssembly));
                    Assert.False(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(cp, "public class PluginMark { }").Errors.HasErrors);
                    Assert.True(ProcessAPI.DllInitialization(false, "test-soft"));
                    Assert.NotNull(Assembly.Load(name).GetType("PluginMark"));

                    // Each folder laid out later in this list is searched before the ones laid out before it.
                    foreach (string folder in new[] { dir + "\\Bin\\dlls\\", dir + "\\SysDb\\dlls\\", dir + "\\", start + "\\SysDb\\dlls\\", start + "\\" })
                    {
                        // Backslashes are changed to slashes only to create the folder; the
                        // expected path keeps them, because GetDllPath's result is compared as
                        // text.
                        Directory.CreateDirectory(folder.Replace('\\', '/'));
                        File.WriteAllText(folder + "x.dll", "");
                        // The x.dll files in earlier folders are still there, so each step shows
                        // that the folder just added wins.
                        Assert.Equal(folder + "x.dll", ProcessAPI.GetDllPath(dir, "x.dll"));
                    }
                    // A file found in none of the folders gives an empty string, not null.
                    Assert.Equal("", ProcessAPI.GetDllPath(dir, "y.dll"));
                }
                finally
                {
                    // This x.dll lies in the startup folder, outside dir, so it is deleted by
                    // hand.
                    File.Delete(start + "\\x.dll");
                    if (!hadSysDb && Directory.Exists(start + "/SysDb")) Directory.Delete(start + "/SysDb", true);
                }
            }
        }
    }
}
