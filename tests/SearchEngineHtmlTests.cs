/*
 * Feeds hand-written result pages to each engine's GetHtml and checks the parsed SearchResult:
 * ResultCode, ResultCount, IsEndPage, and each result's title, click URL and site URL. In every
 * page shown, results without a link are dropped. Relative links are resolved against the page URL
 * when one is passed. The error and verification pages give -1000.
 */
using System.IO;
using System.Linq;
using JallaNix.SearchEngine;
using JallaNix.SearchEngine.Engines;
using JallaNix.SearchEngine.Types;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// Each engine's GetHtml on a result page written in that engine's markup.
    /// </summary>
    public class SearchEngineHtmlTests
    {
        /// <summary>
        /// These are minimal error and verification pages, which each engine must recognise from
        /// their content alone.
        /// </summary>
        private const string ErrorPage = "<html><body><div id=\"intitle\">您的访问出错了</div></body></html>";
        private const string VerifyPage = "<html><head><title>百度安全验证</title></head><body></body></html>";

        /// <summary>
        /// Joining the three fields gives one string per result, so a whole list compares in one
        /// assertion, and an empty field shows as nothing between the bars.
        /// </summary>
        private static string[] Rows(SearchResult rs)
        {
            return rs.List.Select(r => r.Title + "|" + r.ClickUrl + "|" + r.SiteUrl).ToArray();
        }

        [Fact]
        public void BaiduReadsResultsCountAndPager()
        {
            var page = "<html><head><title>x_百度搜索</title></head><body>"
                + "<div class=\"nums\"><span class=\"nums_text\">百度为您找到相关结果约1,230个</span></div>"
                + "<div id=\"content_left\">"
                + "<div class=\"result c-container\" mu=\"https://a.example/one\"><h3><a href=\"https://www.baidu.com/link?url=1\">App\r\nOne</a></h3>"
                + "<div class=\"f13\"><a>a.example/...</a></div></div>"
                + "<div class=\"result-op c-container\"><h3><a href=\"/link?url=2\">Game <em>Two</em></a></h3><a class=\"siteLink_x\">示例游戏站</a></div>"
                + "<div class=\"result c-container\"><h3><a href=\"/link?url=3\">Three</a></h3><div class=\"f13\"><a>.c-icon{display:none;}www.three.example</a></div></div>"
                + "<div class=\"result c-container\"><h3>No link</h3></div>"
                + "</div><div id=\"page\"><a>2</a><a>下一页&gt;</a></div></body></html>";
            var rs = new Baidu().GetHtml(page, "https://www.baidu.com/s?wd=x");
            Assert.Equal(200, rs.ResultCode);
            // The count text loses its thousands separator, so 1,230 becomes 1230.
            Assert.Equal("1230", rs.ResultCount);
            // Line breaks in titles are dropped (App\r\nOne gives AppOne) and em tags unwrapped.
            // The site URL comes from mu, which wins over the f13 text, from a site name mapped to
            // a host, or from f13 text with its leading CSS removed.
            Assert.Equal(new[]
            {
                "AppOne|https://www.baidu.com/link?url=1|https://a.example/one",
                "Game Two|https://www.baidu.com/link?url=2|games-one.example",
                "Three|https://www.baidu.com/link?url=3|www.three.example",
            }, Rows(rs));
            // A next-page link in the page div means more pages follow.
            Assert.False(rs.IsEndPage);
        }

        [Fact]
        public void MBaiduReadsResultsAndPager()
        {
            var page = "<html><body><div id=\"results\">"
                + "<div class=\"c-result result\" data-log=\"{'mu':'https://a.example/one','order':1}\"><article rl-link-href=\"https://m.baidu.com/from=1/a\"><div data-module=\"title\">App One</div></article></div>"
                + "<div class=\"c-result result\" data-log=\"{&quot;mu&quot;:&quot;https://b.example/two&quot;}\"><article rl-link-href=\"https://m.baidu.com/from=1/b\"><span class=\"c-title-text\">Game Two</span></article></div>"
                + "<div class=\"c-result result\"><article><div data-module=\"title\">No link</div></article></div>"
                + "</div><div class=\"new-pagenav\"><a>下一页</a></div></body></html>";
            // The site URL is mu from data-log, whether it is written with single quotes or as
            // HTML-encoded JSON. The title comes from the title module or from c-title-text.
            var rs = new MBaidu().GetHtml(page);
            Assert.Equal(200, rs.ResultCode);
            Assert.Equal(new[]
            {
                "App One|https://m.baidu.com/from=1/a|https://a.example/one",
                "Game Two|https://m.baidu.com/from=1/b|https://b.example/two",
            }, Rows(rs));
            Assert.False(rs.IsEndPage);
        }

        [Fact]
        public void MSGReadsResultsWithLinksMadeAbsolute()
        {
            var page = "<html><body><div class=\"results\">"
                + "<div class=\"vrResult\"><h3 class=\"vr-tit\"><a href=\"/web/link?u=1\">App One</a></h3><div class=\"clickurl\">a.example</div></div>"
                + "<div class=\"vrResult-x\"><h3 class=\"vr-title\"><a href=\"https://b.example/two\">Game Two</a></h3></div>"
                + "<div class=\"vrResult\"><h3 class=\"vr-tit\">No link</h3></div>"
                + "</div><a id=\"ajax_next_page\">更多</a></body></html>";
            // The relative /web/link?u=1 becomes absolute on the page URL's host. A result without
            // a clickurl div gets an empty site URL.
            var rs = new MSG().GetHtml(page, "https://m.sogou.com/web/searchList.jsp?keyword=x");
            Assert.Equal(200, rs.ResultCode);
            Assert.Equal(new[]
            {
                "App One|https://m.sogou.com/web/link?u=1|a.example",
                "Game Two|https://b.example/two|",
            }, Rows(rs));
            // The ajax_next_page link marks further pages.
            Assert.False(rs.IsEndPage);
        }

        [Fact]
        public void MSMReadsResults()
        {
            var page = "<html><body><div id=\"results\">"
                + "<div id=\"sc_1\"><a href=\"https://a.example/one\"><span c-bind=\"data.text\">App One</span></a></div>"
                + "<div id=\"sc_2\"><span c-bind=\"data.text\">No link</span></div>"
                + "<div id=\"other\"><a href=\"https://c.example/\"><span c-bind=\"data.text\">Not a result</span></a></div>"
                + "</div></body></html>";
            // Only divs whose ids start with sc_ count as results, and their link serves as both
            // click and site URL. With no pager, this page is the last.
            var rs = new MSM().GetHtml(page);
            Assert.Equal(200, rs.ResultCode);
            Assert.Equal(new[] { "App One|https://a.example/one|https://a.example/one" }, Rows(rs));
            Assert.True(rs.IsEndPage);
        }

        [Fact]
        public void MTTReadsLinksFromCrParams()
        {
            var page = "<html><body><div id=\"results\">"
                + "<div class=\"result-content x\" cr-params=\"{&quot;url&quot;:&quot;https://a.example/one&quot;,&quot;pos&quot;:1}\"><div class=\"word-line\">App One</div></div>"
                + "<div class=\"result-content\" cr-params=\"{&quot;pos&quot;:2}\"><div class=\"word-line\">No link</div></div>"
                + "</div></body></html>";
            // The link is read from the url key of the HTML-encoded JSON in cr-params; a result
            // without one is dropped.
            var rs = new MTT().GetHtml(page);
            Assert.Equal(200, rs.ResultCode);
            Assert.Equal(new[] { "App One|https://a.example/one|https://a.example/one" }, Rows(rs));
            Assert.True(rs.IsEndPage);
        }

        [Fact]
        public void PC360ReadsResults()
        {
            var page = "<html><body><div id=\"main\"><ul class=\"result\">"
                + "<li class=\"res-list\"><h3 class=\"res-title\"><a href=\"https://www.so.com/link?m=1\" data-mdurl=\"https://a.example/one\">App One</a></h3></li>"
                + "<li class=\"res-list\"><h3 class=\"res-title\"><a href=\"https://www.so.com/link?m=2\">Game Two</a></h3></li>"
                + "<li class=\"res-list\"><h3 class=\"res-title\"><a>No link</a></h3></li>"
                + "</ul></div></body></html>";
            // GetHtml also dumps each page it reads into a file beside the program; those are removed.
            string dir = System.Windows.Forms.Application.StartupPath;
            // The .txt files are listed before parsing, so only the files that GetHtml creates are
            // deleted.
            var before = Directory.GetFiles(dir, "*.txt");
            var rs = new PC360().GetHtml(page);
            foreach (var f in Directory.GetFiles(dir, "*.txt").Except(before)) File.Delete(f);
            Assert.Equal(200, rs.ResultCode);
            // The site URL comes from data-mdurl and is empty without it.
            Assert.Equal(new[]
            {
                "App One|https://www.so.com/link?m=1|https://a.example/one",
                "Game Two|https://www.so.com/link?m=2|",
            }, Rows(rs));
        }

        [Fact]
        public void ErrorPagesAndBaiduFallbacks()
        {
            foreach (ISearchEngine engine in new ISearchEngine[] { new MBaidu(), new MSG(), new MSM(), new MTT(), new PC360() })
            {
                var rs = engine.GetHtml(ErrorPage);
                // -1000 marks a page that the engine cannot read as results.
                Assert.Equal(-1000, rs.ResultCode);
                Assert.Empty(rs.List);
            }
            // A page with the verification title also gives -1000, for both Baidu engines.
            Assert.Equal(-1000, new MBaidu().GetHtml(VerifyPage).ResultCode);
            var baidu = new Baidu();
            Assert.Equal(-1000, baidu.GetHtml(VerifyPage).ResultCode);

            // Without the nums block the count comes from the hint_ span; site names map to hosts;
            // no pager leaves the last page.
            var page = "<html><body><span class=\"hint_abc\">百度为您找到相关结果约56个</span><div id=\"content_left\">"
                + "<div class=\"result c-container\"><h3><a href=\"https://l.example/2\">B</a></h3><div class=\"f13\"><a>样例游戏网</a></div></div>"
                + "<div class=\"result c-container\"><h3><a href=\"https://l.example/3\">C</a></h3><div class=\"f13\"><a>演示下载站</a></div></div>"
                + "</div></body></html>";
            var rs2 = baidu.GetHtml(page, "https://www.baidu.com/s?wd=x");
            Assert.Equal("56", rs2.ResultCount);
            Assert.Equal(new[] { "games-two.example", "downloads.example" }, rs2.List.Select(r => r.SiteUrl));
            Assert.True(rs2.IsEndPage);
        }
    }
}
