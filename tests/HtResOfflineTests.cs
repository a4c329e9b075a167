/*
 * Exercises HtRes helpers through the shared ht instance: version comparison and extraction,
 * telling our domains from outside ones, reading resource-page ids, keyword density and
 * CheckError's content rules. Check wraps a content string in a ResInfo with a fixed id, name and
 * page URL and passes it to CheckError, so each case changes only the content, summary, icon and
 * site. The CheckResult it returns is read through Names and Datas.
 */
using System.Linq;
using JallaNix.API;
using JallaNix.SearchEngine.Types;
using JallaNix.TypeInfos;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// HtRes jobs that need no server: versions, our domains, resource links, key density, and the
    /// content checks of CheckError on records with nothing to fetch.
    /// </summary>
    public class HtResOfflineTests : HtResTestBase
    {
        /// <summary>
        /// 301 characters is one more than the 300 that the length rule rejects, so articles built
        /// on it pass that rule.
        /// </summary>
        private static readonly string Long = new string('好', 301);

        /// <summary>
        /// The default icon is on an outside host, which is why even the clean article below
        /// reports the icon error.
        /// </summary>
        private static CheckResult Check(string content, string desc = "", string icon = "https://icon.other.example/i.png", DidAPI.DidEnum did = DidAPI.DidEnum.g3H3)
        {
            var res = new ResInfo { ResId = "1", ResName = "示例", CatId = 1, Content = content, ResDesc = desc, ResIconUrl = icon, ResUrl = "https://www.portal-one.example/game/1.html" };
            return ht.CheckError(did, res);
        }

        [Fact]
        public void CompareVerAndGetVer()
        {
            // The result is 1 when the second version is newer and -1 when it is older, with parts
            // compared as numbers, so 9 is below 10.
            Assert.Equal(1, ht.CompareVer("v1.2.9", "1.10"));
            Assert.Equal(-1, ht.CompareVer("1.10", "1.2.9"));
            // This is asymmetric: extra parts on the first version are ignored and give 0, but
            // extra parts on the second make it newer and give 1. Underscores separate parts the
            // same way dots do.
            Assert.Equal(0, ht.CompareVer("1.2.1", "1.2"));
            Assert.Equal(1, ht.CompareVer("1.2", "1.2.1"));
            Assert.Equal(1, ht.CompareVer("1.0_2", "1.0_3"));
            Assert.Equal(-1, ht.CompareVer("版本2.1", "2.0"));
            Assert.Equal(-1000, ht.CompareVer("abc", "1.0"));
            Assert.Equal(-1000, ht.CompareVer("1.0", "beta"));
            // GetVer returns the last numeric run, dots included, without a trailing dot. It
            // returns the empty string when there is none.
            Assert.Equal("1.2.3", ht.GetVer("abc1.2.3"));
            Assert.Equal("45", ht.GetVer("v1.2 build 45"));
            Assert.Equal("1.2", ht.GetVer("1.2."));
            Assert.Equal("", ht.GetVer("none"));
        }

        [Fact]
        public void IsNoOurUrlKnowsOurDomains()
        {
            Assert.False(ht.IsNoOurUrl("https://img.pelnedex.com/a.png"));
            Assert.False(ht.IsNoOurUrl("https://x.SOLDAVEL.com/a"));
            Assert.True(ht.IsNoOurUrl("https://pelnedex.com/a"));
            Assert.True(ht.IsNoOurUrl("https://other.example/a"));
            // A named site owns only its own domain; others fall back to the whole list.
            Assert.True(ht.IsNoOurUrl(DidAPI.DidEnum.g87G, "https://img.pelnedex.com/a"));
            Assert.False(ht.IsNoOurUrl(DidAPI.DidEnum.g87G, "https://img.soldavel.com/a"));
            Assert.False(ht.IsNoOurUrl(DidAPI.DidEnum.gPelneDex, "https://img.pelnedex.com/a"));
            Assert.True(ht.IsNoOurUrl(DidAPI.DidEnum.gPelneDex, "https://img.soldavel.com/a"));
            Assert.False(ht.IsNoOurUrl(DidAPI.DidEnum.gMileDex, "https://img.fenlebex.com/a"));
            Assert.False(ht.IsNoOurUrl(DidAPI.DidEnum.g3H3, "https://img.miledex.cn/a"));
        }

        [Fact]
        public void IsResUrlGivesTheIdOfAResourcePage()
        {
            // An id is read only from a full URL whose /game/ path ends in digits and .html;
            // anything else gives 0.
            Assert.Equal(12345, ht.IsResUrl("https://www.portal-one.example/game/12345.html"));
            Assert.Equal(0, ht.IsResUrl("https://www.portal-one.example/news/12345.html"));
            Assert.Equal(0, ht.IsResUrl("https://www.portal-one.example/game/list"));
            Assert.Equal(0, ht.IsResUrl("12345.html"));
        }

        [Fact]
        public void GetKeyDensity()
        {
            // Density is matched characters over non-space characters, with each space-separated
            // keyword counted on its own. Two hits of 王者 and two of 荣耀 give 8 of 12. Matching
            // ignores case, so Foo and FOO give 6 of 9.
            Assert.Equal(8.0 / 12, ht.GetKeyDensity("ab 王者荣耀 cd 王者荣耀", "王者 荣耀"), 6);
            Assert.Equal(6.0 / 9, ht.GetKeyDensity("Foo bar FOO", "foo"), 6);
            Assert.Equal(0.75, ht.GetKeyDensity("ab王者", "王者", 8), 6);
            Assert.Equal(0, ht.GetKeyDensity("abc", "x"));
            Assert.Equal(0, ht.GetKeyDensity("abc", ""));
            Assert.Equal(0, ht.GetKeyDensity("abc", "  "));
        }

        [Fact]
        public void CheckErrorPassesACleanArticleAndReportsEachContentFault()
        {
            // The clean article has bold text in its first p, p tags on both sides of each h3, an
            // inside link and an outside link with nofollow. Only the outside default icon is
            // reported.
            var clean = "<p><strong>示例</strong>" + Long + "</p>\r\n<h3>特色</h3>\r\n<p>看<a href=\"https://m.portal-one.example/game/2.html\">内链</a>"
                + "<a href=\"https://other.example/\" rel=\"nofollow\">外链</a></p><h3>说明</h3><table><tr><td>x</td></tr></table>";
            Assert.Equal(new[] { "图标使用外站地址" }, Names(Check(clean)));

            var bad = "<p>首段" + Long + "</p><h3>特色</h3>裸文本<h3>说明</h3><p><a href=\"https://other.example/\">外链</a>"
                + "<a href=\"/index.php?m=content&amp;c=content&amp;a=edit\" rel=\"nofollow\">后台</a></p>"
                + "<div>a</div><div>b</div><h2>c</h2><span style=\"font-family:宋体\">d</span>";
            // Names are compared in sequence, so the order in which CheckError reports its errors
            // matters to the next assertion.
            var r = Check(bad, new string('导', 111), "");
            Assert.Equal(new[] { "首段没有加粗", "资源导读过长", "排版错误", "外站未加nofollow", "放了待审/后台地址", "图标未传/传错", "外站格式未清除" }, Names(r));
            Assert.Equal(new[] { "[特色]标签后面的段落没有P标签", "[说明]标签前面的段落没有P标签" }, Datas(r, "排版错误").Select(d => (string)d["msg"]));
            Assert.Single(Datas(r, "外站未加nofollow"));
            Assert.Contains("内容长度小于等于300字", Names(Check("<p><b>短</b></p>")));
            // Headings inside a wrapper: the checks still see what follows the first heading.
            Assert.Contains("外站未加nofollow", Names(Check("<div><p><b>x</b>" + Long + "</p><h3>特色</h3><p><a href=\"https://other.example/\">外链</a></p></div>")));
        }

        [Fact]
        public void CheckErrorLimits()
        {
            // 300 visible characters is too short, 301 is not.
            Assert.Contains("内容长度小于等于300字", Names(Check("<p><b>x</b>" + new string('字', 299) + "</p>")));
            Assert.DoesNotContain("内容长度小于等于300字", Names(Check("<p><b>x</b>" + new string('字', 300) + "</p>")));
            // A summary may hold 220 bytes, a Chinese character counting two.
            Assert.DoesNotContain("资源导读过长", Names(Check("<p><b>x</b>" + Long + "</p>", new string('导', 110))));
            Assert.Contains("资源导读过长", Names(Check("<p><b>x</b>" + Long + "</p>", new string('导', 110) + "a")));
            // Without headings the first p must hold the bold text.
            Assert.Contains("首段没有加粗", Names(Check("<p>x" + Long + "</p><p><b>y</b></p>")));
            // Leftover formatting is reported from the fourth node on; p with one declaration or
            // only padding/margin, p inside td and tbody inside table do not count.
            var three = "<p><b>x</b>" + Long + "</p><div>1</div><div>2</div><h2>3</h2><table><tbody><tr><td><p style=\"color:red;margin:0\">t</p></td></tr></tbody></table>"
                + "<p style=\"text-align:left\">s</p><p style=\"padding-top:1px;margin:0\">m</p>";
            Assert.DoesNotContain("外站格式未清除", Names(Check(three)));
            // The added p has two declarations, one of them neither padding nor margin. After the
            // two divs and the h2, it is the fourth counted node, and that triggers the report.
            Assert.Contains("外站格式未清除", Names(Check(three + "<p style=\"color:red;margin:0\">c</p>")));
            // Only "nofollow" and "external nofollow" mark an outside link.
            var links = "<p><b>x</b>" + Long + "<a href=\"https://o.example/1\" rel=\"external nofollow\">1</a><a href=\"https://o.example/2\" rel=\"nofollow external\">2</a></p>";
            // The rel value "nofollow external" is neither accepted form, so only link 2 is
            // reported, with its address in the uri field.
            Assert.Equal("https://o.example/2", (string)Datas(Check(links), "外站未加nofollow").Single()["uri"]);
        }
    }
}
