/*
 * Runs every app store from TargetResResult's factory against a catalogue served on this machine.
 * The factory is checked first: each id must map to a store, and the full GetTargets set must
 * match those ids. A theory then takes each store through a search by name, list searches with and
 * without the same-name filter, and lookups by package and id, and Check compares the results
 * field by field with one of two fixed App records. The store's IsAbroadSite flag picks the
 * record. Further facts cover the partner-record store, the LittleGet shortcut and lookups that
 * lack an id.
 */
using System.Linq;
using Interface.TargetGet;
using ryCommon;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// The app stores through the stand-in, on the catalogue's apps (stubs/WebStandIn/catalogue.json).
    /// AppApkPure, AppApkPure_Old, AppApkCombo's lookups and AppKeysAnaly's lookup set a fixed proxy and
    /// are never called here.
    /// </summary>
    public class StoreTests
    {
        /// <summary>
        /// Holds the values one catalogue app must produce. Near is a name close to Name that must
        /// still fail GetRes, so each store is held to an exact-name match.
        /// </summary>
        private class App
        {
            public string Name, Near, Pkg, Ver, Dev, Date, Icon, New, Mod;
            /// <summary>
            /// Size is in bytes and compared with FileSize as is; for example, 62914560 is 60 ×
            /// 1024 × 1024.
            /// </summary>
            public long Size;
        }

        /// <summary>
        /// Expected by stores whose IsAbroadSite is nonzero; its Mod is non-empty, so a "mod" check
        /// proves that ModInfo was actually filled.
        /// </summary>
        private static readonly App Spotify = new App { Name = "Spotify", Near = "Spotify Li", Pkg = "com.spotify.music", Ver = "8.9.10.616", Size = 62914560, Dev = "Spotify AB", Date = "2024-02-03", Icon = "https://cdn.example/icon/spotify.png", New = "Bug fixes and performance improvements.", Mod = "Premium unlocked" };
        /// <summary>
        /// Expected by stores whose IsAbroadSite is 0; its Mod is empty, so a "mod" check against
        /// this record would expect an empty ModInfo.
        /// </summary>
        private static readonly App Weixin = new App { Name = "微信", Near = "微信读", Pkg = "com.tencent.mm", Ver = "8.0.47", Size = 268435456, Dev = "深圳市腾讯计算机系统有限公司", Date = "2024-01-25", Icon = "https://cdn.example/icon/weixin.png", New = "修复了一些已知问题。", Mod = "" };

        [Fact]
        public void FactoryPicksEachStore()
        {
            // Every store the factory must know; the list is checked id by id and again as the
            // whole GetTargets set, so a new store needs an entry here.
            string[] ids = { "appbao", "9u", "hz", "huawei", "vivo", "keys", "apkcombo", "apkpure", "liteapks", "getmodsapk", "gamekillerapp", "androeed", "magicmodapk", "7723", "3839app", "app5play", "wandoujia" };
            foreach (string id in ids)
            {
                Assert.Equal(id, TargetResResult.GetTargetGet(id).Id);
            }
            // An empty id falls back to AppBaoNew instead of null, while an unknown id gives null.
            Assert.IsType<AppBaoNew>(TargetResResult.GetTargetGet(""));
            Assert.Null(TargetResResult.GetTargetGet("nosuchstore"));
            var all = TargetResResult.GetTargets();
            // Sorting both sides turns this into a set comparison, and because the counts must
            // match, an extra or doubled store in GetTargets also fails.
            Assert.Equal(ids.OrderBy(x => x), all.Select(t => t.Id).OrderBy(x => x));
            // AppApkPure_Old can be created, but it must not appear among all the stores.
            Assert.DoesNotContain(all, t => t is AppApkPure_Old);
        }

        /// <summary>
        /// A program's way through a store: GetRes by name, the lists with and without only_samename for a
        /// name that two apps hold, the lookup by the package and the id the search gave (and by the
        /// package alone where the store can), an unknown name, a part name whose only hit is another
        /// app, an unknown id. Fields name what each result must give: pkg ver size icon dev date new
        /// mod down fname shots.
        /// </summary>
        [Theory]
        [InlineData("appbao", 2, 1, "pkg ver size icon dev date fname", "pkg ver size icon dev date new fname", true, "没有搜索到应用")]
        [InlineData("9u", 2, 1, "pkg ver size icon down", "pkg ver size icon dev date new down", false, "404[Not Found]")]
        [InlineData("huawei", 2, 1, "pkg ver size icon down", "pkg ver size icon dev date new down shots", true, "没有找到完全匹配项")]
        [InlineData("vivo", 2, 1, "pkg ver size icon dev date down", "pkg ver size icon dev date new down shots", true, "没有找到完全匹配项")]
        [InlineData("7723", 2, 1, "pkg ver size icon dev date down", "pkg ver size icon dev date down shots", false, "")]
        [InlineData("3839app", 2, 1, "pkg ver size icon dev date down", "pkg ver size icon dev date new down shots", true, "没有找到完全匹配项")]
        [InlineData("wandoujia", 1, 1, "pkg ver size icon down", "pkg ver size icon dev date new down", false, "404[Not Found]")]
        [InlineData("apkcombo", 2, 1, "pkg size icon dev", null, false, null)]
        [InlineData("liteapks", 2, 1, "ver size icon", "pkg ver size icon dev date new mod down", false, "404[Not Found]")]
        [InlineData("getmodsapk", 2, 1, "ver size icon", "pkg ver size icon dev date new mod down", false, "404[Not Found]")]
        [InlineData("gamekillerapp", 2, 1, "icon", "pkg ver size icon dev date new mod down", false, "404[Not Found]")]
        [InlineData("androeed", 2, 1, "ver size icon date", "pkg ver size icon dev date new mod down shots", false, "404 Not Found")]
        [InlineData("magicmodapk", 2, 1, "ver size icon", "pkg ver size icon dev date mod down", true, "404 Not Found")]
        [InlineData("app5play", 2, 1, "pkg ver size icon date down", "pkg ver size icon date down", false, "404 Not Found")]
        public void StoreFindsAndLooksUpCatalogueApps(string id, int listed, int samename, string listFields, string lookupFields, bool byPackage, string unknownIdMsg)
        {
            // IsAbroadSite 0 selects the Chinese-named record; any other value selects the other
            // record.
            ITargetGet store = TargetResResult.GetTargetGet(id);
            App app = store.IsAbroadSite == 0 ? Weixin : Spotify;
            // The appId from this search is reused below for the id lookup, so every lookup
            // depends on this search succeeding.
            TargetRes res = store.GetRes(app.Name);
            Check(res, app, listFields);
            // For example, appbao lists 2 apps for the name but keeps only 1 when only_samename is
            // set.
            Assert.Equal(listed, store.GetResList(app.Name).List.Count);
            Assert.Equal(samename, store.GetResList(app.Name, true).List.Count);
            TargetRes none = store.GetRes("NoSuchApp");
            Assert.False(none.IsOk);
            Assert.Equal("没有找到完全匹配项", none.StateMsg);
            Assert.False(store.GetRes(app.Near).IsOk);
            // A null lookupFields (apkcombo) ends the test here, after the name searches, so that
            // store's lookups never run.
            if (lookupFields == null) return;

            Check(store.GetResByPkgName(app.Pkg, res.appId), app, lookupFields);
            if (byPackage)
            {
                // byPackage marks the stores that can look up with an empty id and the package
                // alone.
                Check(store.GetResByPkgName(app.Pkg, ""), app, lookupFields);
            }
            // The id "0" matches nothing. unknownIdMsg is checked with Contains, so the empty
            // string given for 7723 accepts any message.
            TargetRes unknown = store.GetResByPkgName("com.no.such", "0");
            Assert.False(unknown.IsOk);
            Assert.Contains(unknownIdMsg, unknown.StateMsg);
        }

        /// <summary>
        /// Check first requires IsOk, reporting StateMsg if it fails, and the exact name; it then
        /// asserts only the fields listed. A word the switch does not know is skipped.
        /// </summary>
        private static void Check(TargetRes r, App app, string fields)
        {
            Assert.True(r.IsOk, r.StateMsg);
            Assert.Equal(app.Name, r.ResName);
            foreach (string field in fields.Split(' '))
            {
                switch (field)
                {
                    case "pkg": Assert.Equal(app.Pkg, r.pkgName); break;
                    case "ver": Assert.Equal(app.Ver, r.ResVer); break;
                    case "size": Assert.Equal(app.Size, r.FileSize); break;
                    case "icon": Assert.Equal(app.Icon, r.IconUrl); break;
                    case "dev": Assert.Equal(app.Dev, r.authorName); break;
                    // The catalogue's date string is parsed and turned into the same Int64 form
                    // that ApkPublishTime holds.
                    case "date": Assert.Equal(app.Date.ToDateTime().ToInt64(), r.ApkPublishTime); break;
                    case "new": Assert.Equal(app.New, r.NewFeature); break;
                    case "mod": Assert.Equal(app.Mod, r.ModInfo); break;
                    // The download URL only needs to be an absolute http or https address with no
                    // spaces.
                    case "down": Assert.Matches("^https?://[^ ]+$", r.ApkDownUrl); break;
                    // The package name must appear as the fname query value and be followed by
                    // another parameter.
                    case "fname": Assert.Contains("?fname=" + app.Pkg + ".apk&", r.ApkDownUrl); break;
                    case "shots": Assert.NotEmpty(r.PreviewImgs); break;
                }
            }
        }

        /// <summary>
        /// "hz" hands on the partner records of the CMS portals (catalogue "cms"), read through
        /// HtCooper.CooperList on each site with a back end; appId is "did_id".
        /// </summary>
        [Fact]
        public void PartnerStoreReadsEachSitesRecords()
        {
            ITargetGet hz = TargetResResult.GetTargetGet("hz");
            TargetRes res = hz.GetRes("蓝海下载合作");
            Assert.True(res.IsOk, res.StateMsg);
            // The appId "7_9" has the form did_id: the 7 selects the site and the 9 is the
            // record's id on that site.
            Assert.Equal(("7_9", "https://bluesea.partner.example/", 1796083200L), (res.appId, res.ApkDownUrl, res.ApkPublishTime));
            Assert.Equal(new[] { "1_17", "2_5" }, hz.GetResList("星河").List.Select(r => r.appId));
            // Both records only contain the searched text, so the same-name filter drops them all.
            Assert.Empty(hz.GetResList("星河", true).List);
            Assert.Equal("没有找到完全匹配项", hz.GetRes("NoSuchApp").StateMsg);

            // Lookups here ignore the package and use the id alone.
            res = hz.GetResByPkgName("", "1_17");
            Assert.Equal(("星河游戏合作", "https://coop.starriver.example/"), (res.ResName, res.TargetUrl));
            Assert.Equal("https://coop.starriver.example/pelne/", hz.GetResByPkgName("", "2_5").TargetUrl);
            // A bare record id with no site part still resolves, here to "7_9".
            Assert.Equal("7_9", hz.GetResByPkgName("", "9").appId);
            Assert.Equal("没有找到完全匹配项", hz.GetResByPkgName("", "999").StateMsg);
            // A numeric id that matches nothing gets the no-match message, while a non-numeric id
            // is treated as a missing id.
            Assert.Equal("必须输入appid", hz.GetResByPkgName("", "x").StateMsg);
        }

        [Fact]
        public void LittleGetSkipsTheDownloadPages()
        {
            // Each of these stores is switched to LittleGet and then looked up by an id taken from
            // a name search; the package argument is just a placeholder.
            foreach (string id in new[] { "liteapks", "getmodsapk", "gamekillerapp", "androeed", "magicmodapk", "app5play" })
            {
                ITargetGet store = TargetResResult.GetTargetGet(id);
                store.LittleGet = true;
                TargetRes r = store.GetResByPkgName("vid.0.0", store.GetRes("Spotify").appId);
                Assert.True(r.IsOk, id);
                // With LittleGet set, the lookup still succeeds but ApkDownUrl stays empty.
                Assert.Equal("", r.ApkDownUrl);
            }
        }

        [Fact]
        public void LookupWithoutIdSaysWhatIsMissing()
        {
            // Each of these stores answers an empty id with the must-give-appid message, even when
            // a package is given.
            Assert.Equal("必须输入appid", new AppWandoujia().GetResByPkgName("com.tencent.mm", "").StateMsg);
            Assert.Equal("必须输入appid", new App9U().GetResByPkgName("com.tencent.mm", "").StateMsg);
            Assert.Equal("必须输入appid", new AppVivo().GetResByPkgName("", "").StateMsg);
            Assert.Equal("必须输入appid", new App3839app().GetResByPkgName("", "").StateMsg);
            // AppLiteapks answers an empty id with a different message, its no-data message.
            Assert.Equal("当前没有数据", new AppLiteapks().GetResByPkgName("vid.0.0", "").StateMsg);
        }
    }
}
