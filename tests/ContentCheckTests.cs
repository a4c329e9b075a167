/*
 * Calls HtRes's network checks on catalogue records: IsHaveContentLink reads a page's link and
 * title, and CheckError collects rule hits from images, icons, previews and download files. Each
 * CheckError result is read with Names and Datas from HtResTestBase, which list the rule names hit
 * and the data rows for one rule. Records are fetched fresh through Res, so changing a returned
 * ResInfo does not affect later lookups, while the hand-built ResInfo in the width test is shared
 * by its local helpers and changed step by step.
 */
using System.Linq;
using System.Net;
using JallaNix.API;
using JallaNix.TypeInfos;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// HtRes's content checks that go over the network: pages, images, icons and download files of the
    /// catalogue's CMS records (stand-in data in catalogue.json's "cms").
    /// </summary>
    public class ContentCheckTests : HtResTestBase
    {
        /// <summary>
        /// Single() fails the test if the id does not give exactly one record.
        /// </summary>
        private static ResInfo Res(int id) => ht.GetRes(G87, id).List.Single();

        [Fact]
        public void IsHaveContentLinkReadsTheContentPart()
        {
            // A result of 1 means the content part holds the link; the page title and HTTP status
            // come back through the out parameters.
            Assert.Equal(1, ht.IsHaveContentLink("https://www.portal-two.example/game/1001.html", out string title, out HttpStatusCode code));
            Assert.Equal(("星辰远航手机版下载", HttpStatusCode.OK), (title, code));
            // 1002's page links only from its tag block.
            Assert.Equal(0, ht.IsHaveContentLink("https://www.portal-two.example/game/1002.html", out _, out _));
            // -1 is the result for a page with no content part, such as the home page.
            Assert.Equal(-1, ht.IsHaveContentLink("https://www.portal-two.example/", out _, out _));
            // For a missing page the result is -10404 and the out status is NotFound, so callers
            // can tell it apart from the 0 and -1 cases.
            Assert.Equal(-10404, ht.IsHaveContentLink("https://www.portal-two.example/game/9999.html", out _, out code));
            Assert.Equal(HttpStatusCode.NotFound, code);
        }

        [Fact]
        public void CheckErrorMeasuresImagesIconsAndPreviews()
        {
            var a = ht.CheckError(G87, Res(1001));
            Assert.Equal(new[] { "http://pic.soldavel.com/upload/sv_shot1.png" }, Datas(a, "图片超宽").Select(d => (string)d["img_url"]));
            Assert.Equal(new[] { "http://img.elsewhere.example/sv_fan.png" }, Datas(a, "使用外站图片").Select(d => (string)d["uri"]));
            Assert.Equal(new[] { "http://img.elsewhere.example/sv_p2.png" }, Datas(a, "预览图使用外站图片").Select(d => (string)d["uri"]));
            // A record with a correct icon, uploaded previews and a matching size hits none of
            // these rules.
            Assert.Empty(Names(a).Intersect(new[] { "图标大小错误", "图标未传/传错", "未上传预览图", "大小与实际大小相差太大" }));

            var b = Res(1002);
            var rb = ht.CheckError(G87, b);
            // The data row gives the icon's measured width and height as ints.
            Assert.Equal((100, 100), ((int)Datas(rb, "图标大小错误")[0]["img_width"], (int)Datas(rb, "图标大小错误")[0]["img_height"]));
            Assert.Contains("未上传预览图", Names(rb));
            // b is a copy this test owns, since Res fetches a new record each time, so changing
            // its icon URL only affects the next check.
            b.ResIconUrl = "http://img.elsewhere.example/sv_fan.png";
            Assert.Contains("图标使用外站地址", Names(ht.CheckError(G87, b)));
            b.ResIconUrl = "http://pic.soldavel.com/upload/none.png";
            Assert.Contains("图标未传/传错", Names(ht.CheckError(G87, b)));
        }

        [Fact]
        public void CheckErrorProbesDownloadsUnlessAPartnerServesThem()
        {
            // Record 1001's file matches its listed size, so neither download rule is hit.
            Assert.Empty(Names(ht.CheckError(G87, Res(1001), false)).Intersect(new[] { "大小与实际大小相差太大", "下载地址错误,找不到文件" }));
            var r = ht.CheckError(G87, Res(1002), false);
            // The size rule is ScoreList rule 220.
            Assert.Equal(220, r.ScoreList.Single(s => s.ScoreName == "大小与实际大小相差太大").RuleId);
            var size = Datas(r, "大小与实际大小相差太大")[0];
            // The file measures 2097152 bytes (2 MiB), while the page lists 8388608 (8 MiB), a
            // factor of four.
            Assert.Equal((2097152L, 8388608L), ((long)size["realsize"], (long)size["htmlsize"]));

            var missing = Res(1003);
            // Rule 221 is hit only when the extra arguments ask for the download probe.
            Assert.Equal(221, ht.CheckError(G87, missing, false, true, 1).ScoreList.Single(s => s.ScoreName == "下载地址错误,找不到文件").RuleId);
            // 1004 is listed in a partner site's soft_ids; 1003 gets an enabled autoupdate_task.
            Assert.DoesNotContain("下载地址错误,找不到文件", Names(ht.CheckError(G87, Res(1004), false, true, 1)));
            // Both a disabled and an enabled row are inserted for 1003; with them in place, the
            // missing file is no longer reported.
            TestEnv.Sql("Process_MySQLCon", "insert into autoupdate_task(Did,ResId,Enabled) values(1,1003,0),(1,1003,1)");
            try
            {
                Assert.DoesNotContain("下载地址错误,找不到文件", Names(ht.CheckError(G87, missing, false, true, 1)));
            }
            finally
            {
                // Deletes both rows in finally, so the missing file is reported again in later
                // runs.
                TestEnv.Sql("Process_MySQLCon", "delete from autoupdate_task where Did=1 and ResId=1003");
            }
        }

        [Fact]
        public void CheckErrorTakesEachSitesWidthLimitAndPreviewCategories()
        {
            // The content holds a relative image path and two absolute ones, so the per-site width
            // rule can be compared on the same content.
            var res = new ResInfo
            {
                ResUrl = "https://www.pelnedex.com/game/1.html",
                Content = "<p><strong>像素</strong><img src=\"/upload/x.png\"><img src=\"http://img.pelnedex.com/upload/wide550.png\"><img src=\"http://img.pelnedex.com/upload/wide700.png\"></p>",
            };
            int Wide(DidAPI.DidEnum did)
            {
                var r = ht.CheckError(did, res);
                // Each wide image adds one data row, so the count is the number of images over
                // that site's width limit.
                return Names(r).Contains("图片超宽") ? Datas(r, "图片超宽").Length : 0;
            }
            // gDownWn flags two images, gMileDex one and gPelneDex none.
            Assert.Equal((2, 1, 0), (Wide(DidAPI.DidEnum.gDownWn), Wide(DidAPI.DidEnum.gMileDex), Wide(DidAPI.DidEnum.gPelneDex)));

            bool NeedsPreview(DidAPI.DidEnum did, int cat)
            {
                // Changes the shared res in place, so every later check sees the last category
                // set.
                res.CatId = cat;
                return Names(ht.CheckError(did, res)).Contains("未上传预览图");
            }
            var pelne = DidAPI.DidEnum.gPelneDex;
            // gPelneDex asks for previews in categories 210 and 400 but not 300, and gMileDex
            // (next) in 190 and 177 but not 191.
            Assert.Equal(new[] { true, true, false }, new[] { 210, 400, 300 }.Select(c => NeedsPreview(pelne, c)));
            var mile = DidAPI.DidEnum.gMileDex;
            Assert.Equal(new[] { true, true, false }, new[] { 190, 177, 191 }.Select(c => NeedsPreview(mile, c)));
            // gDownWn asks for previews in category 191, where gMileDex does not.
            Assert.True(NeedsPreview(DidAPI.DidEnum.gDownWn, 191));

            // A blank preview entry with no <img> in the content is reported, not thrown.
            res.Content = "<p>无图</p>";
            // PreviewImgs is already a list on a new ResInfo, so the blank entry can be added
            // directly.
            res.PreviewImgs.Add(" ");
            Assert.Equal(218, ht.CheckError(DidAPI.DidEnum.gDownWn, res).ScoreList.Single(s => s.ScoreName == "预览图未传").RuleId);
        }
    }
}
