/*
 * Runs each engine class through GetWord for a few words and checks the results, paging, progress
 * and state events, refusal and cancellation. Engines are created by class name with NoRetry set.
 * Baidu is also run with UrlMode set to HttpServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JallaNix.SearchEngine;
using JallaNix.SearchEngine.Engines;
using JallaNix.SearchEngine.Types;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// The engines through the stand-in: "ShareX" is in the titles of three catalogue pages,
    /// "下载" in all 57, "Photoshop" in none; "批量查询" is a word the engines refuse with 403.
    /// </summary>
    public class SearchEngineTests
    {
        /// <summary>
        /// These are the three click URLs every engine must return for ShareX, in this order.
        /// </summary>
        private static readonly string[] ShareX = { "https://www.cr173.com/soft/31042.html", "https://www.32r.com/soft/4144.html", "https://www.downkuai.com/soft/6649.html" };

        private static ISearchEngine Engine(string id)
        {
            // Engines are looked up by class name in Baidu's assembly, so each InlineData id must
            // match a class name exactly.
            var engine = (ISearchEngine)Activator.CreateInstance(typeof(Baidu).Assembly.GetType("JallaNix.SearchEngine.Engines." + id));
            engine.NoRetry = true;
            return engine;
        }

        private static string[] Links(SearchResult rs) => rs.List.Select(r => r.ClickUrl).ToArray();

        /// <summary>
        /// pageSize is results per page and count the expected ResultCount text. endPage says
        /// whether page 0 of 下载 is the last, and pages whether page 1 differs from page 0.
        /// </summary>
        [Theory]
        [InlineData("Baidu", 50, "57", true, true)]
        [InlineData("MBaidu", 10, "", false, true)]
        [InlineData("MSG", 10, "", false, true)]
        [InlineData("MSM", 10, "", true, false)]
        [InlineData("MTT", 10, "", true, false)]
        [InlineData("PC360", 10, "", true, true)]
        public void GetWordListsThePagesWhoseTitlesHoldTheWord(string id, int pageSize, string count, bool endPage, bool pages)
        {
            var engine = Engine(id);
            var events = new List<string>();
            engine.OnProgress += (s, i, n) => events.Add(i + "/" + n);
            engine.OnStateChange += (s, state) => events.Add("state");
            var rs = engine.GetWord(0, "ShareX");
            Assert.Equal(200, rs.ResultCode);
            Assert.Equal(ShareX, Links(rs));
            Assert.All(rs.List, r => Assert.Contains("ShareX", r.Title));
            Assert.True(rs.IsEndPage);
            // One word gives progress 0/1, a state change, progress 1/1 and another state change,
            // in that order.
            Assert.Equal(new[] { "0/1", "state", "1/1", "state" }, events);

            var first = engine.GetWord(0, "下载");
            Assert.Equal(pageSize, first.List.Count);
            Assert.Equal(count, first.ResultCount);
            Assert.Equal(endPage, first.IsEndPage);
            // The engines' debug copy of a page is one file, written over each time.
            int files = Directory.GetFiles(Application.StartupPath).Length;
            var second = engine.GetWord(1, "下载");
            Assert.Equal(files, Directory.GetFiles(Application.StartupPath).Length);
            if (pages)
            {
                // With 57 pages in all, page 1 holds the remainder up to a page size: 7 after
                // Baidu's 50, and 10 after the others' 10.
                Assert.Equal(Math.Min(pageSize, 57 - pageSize), second.List.Count);
                Assert.Empty(Links(second).Intersect(Links(first)));
            }
            else
            {
                // Engines whose pages flag is false return page 0 again when page 1 is asked for.
                Assert.Equal(Links(first), Links(second));
            }

            var none = engine.GetWord(0, "Photoshop");
            Assert.Equal(200, none.ResultCode);
            Assert.Empty(none.List);
            var refused = engine.GetWord(0, "ShareX 批量查询");
            // A refused request gives 403 and an empty list, even when the word also holds ShareX.
            Assert.Equal(403, refused.ResultCode);
            Assert.Empty(refused.List);

            var cancelled = Engine(id);
            cancelled.OnCancel += (object s, out bool cancel) => cancel = true;
            rs = cancelled.GetWord(0, "ShareX");
            // A cancel handler that sets cancel to true makes GetWord return code 0 with no
            // results.
            Assert.Equal(0, rs.ResultCode);
            Assert.Empty(rs.List);
        }

        [Fact]
        public void BaiduReadsItsHtmlPageThroughGotourl()
        {
            // UrlMode HttpServer sends the same Baidu queries another way, and the counts and
            // paging must match the Theory's Baidu row.
            var baidu = new Baidu { NoRetry = true, UrlMode = UrlGetMode.HttpServer };
            var rs = baidu.GetWord(0, "ShareX");
            Assert.Equal(200, rs.ResultCode);
            Assert.Equal("3", rs.ResultCount);
            Assert.Equal(ShareX, Links(rs));
            Assert.True(rs.IsEndPage);
            var first = baidu.GetWord(0, "下载");
            Assert.Equal(50, first.List.Count);
            Assert.Equal("57", first.ResultCount);
            Assert.False(first.IsEndPage);
            var second = baidu.GetWord(1, "下载");
            Assert.Equal(7, second.List.Count);
            Assert.Empty(Links(second).Intersect(Links(first)));
            Assert.True(second.IsEndPage);
            Assert.Equal(403, baidu.GetWord(0, "批量查询").ResultCode);
        }
    }
}
