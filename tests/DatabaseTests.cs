/*
 * Runs the jobs that read and write the database: virtual package ids, the names stored in
 * Division, and the bad-word lookups with their click log. Each test gets a new instance; the
 * constructor points the config at the local servers, and Dispose deletes the rows that BadRow and
 * the virtual-package test recorded, along with the fixed Division ids. BadRow stores one word row
 * for a site bit, a range, an English flag, an enabled flag and a white list, and the bad-word
 * tests read those rows back through HaveBadWordListPro and HaveBadWordPro, checking positions,
 * joined text and the JSON fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JallaNix.API;
using JallaNix.TargetGet;
using Newtonsoft.Json.Linq;
using ryCommonDb;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// The jobs that read and write MariaDB (process: virtual_pkgname, dids_badwords, click_badword;
    /// qoData: Division). Each test adds its own rows; Dispose deletes them.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// Ids of dids_badwords rows this test added; their click_badword rows are deleted through
        /// FromWordId.
        /// </summary>
        private readonly List<int> badIds = new List<int>();
        private readonly List<int> vids = new List<int>();

        public DatabaseTests()
        {
            TestEnv.Local();
        }

        public void Dispose()
        {
            // Run again here because a test may have pointed Static_Config at another host.
            TestEnv.Local();
            // DefaultIfEmpty(0) keeps the in (...) list from being empty, which would make the SQL
            // invalid when a test added no rows.
            string bad = string.Join(",", badIds.DefaultIfEmpty(0));
            TestEnv.Sql("Process_MySQLCon", "delete from dids_badwords where id in (" + bad + ");delete from click_badword where FromWordId in (" + bad + ")");
            TestEnv.Sql("Process_MySQLCon", "delete from virtual_pkgname where id in (" + string.Join(",", vids.DefaultIfEmpty(0)) + ")");
            // Division rows are deleted by the fixed dIds used in DidNamesComeFromDivisionRows,
            // not by recorded ids.
            TestEnv.Sql("Process_SQLCon", "delete from Division where dId in (1,6,8,7001)");
        }

        private int BadRow(int did, string word, int range = 7, int engWord = 0, int enabled = 1, string white = "")
        {
            // The values fill @p0 to @p5 in order; LAST_INSERT_ID runs in the same batch, so it
            // returns the id of this row.
            int id = TestEnv.Sql("Process_MySQLCon", "insert into dids_badwords(did,word,WhiteList,WordRange,IsEngWord,Enabled,level,Des,WordType) " +
                "values(@p0,@p1,@p2,@p3,@p4,@p5,3,'危险品','违禁;');select LAST_INSERT_ID()", did, word, white, range, engWord, enabled).GetFirstRowCellValue();
            badIds.Add(id);
            return id;
        }

        private static string[] Words(int did, string content, int range)
        {
            // With the last argument true every matching word is collected; without it the count
            // stops at one (see the MatchCount check that passes no flag).
            return BadWord.HaveBadWordListPro(did, content, range, true).Datas.Select(d => d.BadWord).ToArray();
        }

        [Fact]
        public void VirtualPkgNameGivesOneIdPerUrl()
        {
            string url = "https://mods.example/app/" + Guid.NewGuid().ToString("N");
            int id = VirtualPkgName.Add(url);
            vids.Add(id);
            Assert.True(id > 0);
            // A URL that is already stored returns its existing id, and the count query below
            // confirms no second row was added.
            Assert.Equal(id, VirtualPkgName.Add(url));
            int id2 = VirtualPkgName.Add(url + "/2");
            vids.Add(id2);
            Assert.True(id2 > id);
            Assert.Equal(1, TestEnv.Sql("Process_MySQLCon", "select count(*) from virtual_pkgname where url=@p0", url).GetFirstRowCellValue());
            // The prefix is matched in either case ("vid." and "VID."), and the id after it
            // selects the URL.
            Assert.Equal(url, VirtualPkgName.GetVUrl("vid." + id));
            Assert.Equal(url + "/2", VirtualPkgName.GetVUrl("VID." + id2));
            // A bare id, another prefix, an empty or non-numeric id, or an id with no row all give
            // an empty string.
            foreach (var name in new[] { id.ToString(), "pkg." + id, "vid.", "vid.x" + id, "vid." + (id2 + 1000) })
                Assert.Equal("", VirtualPkgName.GetVUrl(name));
        }

        [Fact]
        public void DidNamesComeFromDivisionRows()
        {
            TestEnv.Sql("Process_SQLCon", "insert into Division(dId,Name) values(1,@p0),(6,@p1),(8,@p2),(7001,@p3)", "87G下载", "技术部", "下载王", "编辑部");
            // The lookup takes a dId as a string, a site alias such as "downwn", an enum value or
            // an int, and resolves each to the Name of the matching Division row.
            Assert.Equal("编辑部", DidAPI.GetDidName("7001"));
            Assert.Equal("下载王", DidAPI.GetDidName("downwn"));
            Assert.Equal("技术部", DidAPI.GetDidName(DidAPI.DidEnum.gJiShu));
            Assert.Equal("", DidAPI.GetDidName(7002));
            // Separators ;, | and , are all accepted, a trailing one is ignored, and the names
            // come back in input order joined by commas.
            Assert.Equal("87G下载,编辑部,技术部", DidAPI.GetDidListName("87g;7001|6,"));

            Assert.Equal("7001", DidAPI.GetDivisionInfo("7001", "dId", "?"));
            Assert.Equal("?", DidAPI.GetDivisionInfo("7002", "Name", "?"));
            // A field name that is not letters, digits or underscore never reaches the SQL.
            Assert.Equal("?", DidAPI.GetDivisionInfo("7001", "Name from Division where dId=1 -- ", "?"));
            Assert.Equal("?", DidAPI.GetDivisionInfo("7001", "Name,dId", "?"));
            Assert.Equal("?", DidAPI.GetDivisionInfo("7001", "", "?"));
        }

        [Fact]
        public void BadWordProFindsTheWordsOfASite()
        {
            // One row holds two words separated by CRLF; both are reported and logged against the
            // same FromWordId.
            int id = BadRow(2, "炸弹\r\n枪支");
            string content = "出售炸弹和枪支，炸弹很多";
            var all = BadWord.HaveBadWordListPro(1, content, 1, true);
            Assert.True(all.Match);
            Assert.Equal(2, all.MatchCount);
            Assert.Equal("炸弹,枪支", all.BadWord);
            Assert.Equal("炸弹(违禁),枪支(违禁)", all.MatchText);
            // Positions are character indexes: in the content, 炸弹 starts at 2 and 8 and 枪支 at 5.
            Assert.Equal(new[] { 2, 8 }, all.Datas[0].MatchList.Select(m => m.Pos));
            Assert.Equal(new[] { 5 }, all.Datas[1].MatchList.Select(m => m.Pos));
            // HaveBadWordListPro writes one click_badword row per word found.
            Assert.Equal(new[] { "炸弹", "枪支" }, TestEnv.Sql("Process_MySQLCon", "select word from click_badword where FromWordId=@p0 order by id", id)
                .Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()));

            var one = JObject.Parse(BadWord.HaveBadWordPro(1, content, 1));
            Assert.Equal(1, (int)one["code"]);
            Assert.Equal(1, (int)one["MatchCount"]);
            Assert.Equal("炸弹", (string)one["badword"]);
            Assert.Equal(3, (int)one["level"]);
            Assert.Equal("危险品", (string)one["desc"]);
            // The single-result call adds one more row for 炸弹, making three.
            Assert.Equal(3, TestEnv.Sql("Process_MySQLCon", "select count(*) from click_badword where FromWordId=@p0", id).GetFirstRowCellValue());
        }

        [Fact]
        public void BadWordProRulesOfSitesRangesAndMatching()
        {
            // Sites: did holds the and-id bits of the sites (87g 2, downxia 4); -1 is every site.
            BadRow(2, "甲词");
            BadRow(4, "乙词");
            BadRow(6, "丙词");
            BadRow(-1, "丁词");
            BadRow(-1, "戊词", enabled: 0);
            BadRow(-1, "己词", range: 1);
            string text = "甲词乙词丙词丁词戊词己词";
            // Site argument 1 matches rows with bit 2 (甲词), 2 matches bit 4 (乙词), row 6 holds both
            // bits, -1 rows match every site, and site 3 matches only those; the disabled 戊词 never
            // appears.
            Assert.Equal(new[] { "甲词", "丙词", "丁词", "己词" }, Words(1, text, 1));
            Assert.Equal(new[] { "乙词", "丙词", "丁词", "己词" }, Words(2, text, 1));
            Assert.Equal(new[] { "丁词", "己词" }, Words(3, text, 1));
            // With range 3, the row stored with WordRange 1 (己词) is left out, while the rows
            // stored with the default 7 stay.
            Assert.Equal(new[] { "甲词", "丙词", "丁词" }, Words(1, text, 3));
            Assert.Equal(1, BadWord.HaveBadWordListPro(1, text, 1).MatchCount);
            // Disables every row added so far, so only the rows below take part in the next
            // checks.
            foreach (var id in badIds.ToArray())
                TestEnv.Sql("Process_MySQLCon", "update dids_badwords set Enabled=0 where id=@p0", id);

            // English words match whole words only (case ignored, a digit is a boundary); other
            // words match inside words; white-listed text around a hit clears it; a "*" rule is a
            // case-sensitive lazy pattern with its other characters taken literally.
            int ass = BadRow(-1, "ass", engWord: 1);
            BadRow(-1, "cat");
            BadRow(-1, "赌博", white: "禁止赌博\r\n");
            BadRow(-1, "www.*.com", white: "www.good.com");
            var r = BadWord.HaveBadWordListPro(0, "class ass, Ass1 bass concat 禁止赌博，网上赌博 www.good.com www.a.com www.b.com wwwxbxcom WWW.C.COM", 1, true);
            // In the text, ass is hit at 6 and at 11 (Ass1: case ignored, digit as boundary), but
            // not inside class or bass.
            Assert.Equal(new[] { 6, 11 }, r.Datas.Single(d => d.BadWord == "ass").MatchList.Select(m => m.Pos));
            Assert.Equal(new[] { 24 }, r.Datas.Single(d => d.BadWord == "cat").MatchList.Select(m => m.Pos));
            // The hit at 30 lies inside the white-listed 禁止赌博 and is dropped; the one at 35 stays.
            Assert.Equal(new[] { 35 }, r.Datas.Single(d => d.BadWord == "赌博").MatchList.Select(m => m.Pos));
            var wild = r.Datas.Single(d => d.BadWord == "www.*.com");
            Assert.Equal("www.a.com,www.b.com", wild.MatchText);
            Assert.Equal(new[] { 51, 61 }, wild.MatchList.Select(m => m.Pos));
            Assert.False(BadWord.HaveBadWordListPro(0, "禁止赌博 www.good.com", 1, true).Match);
            // A real hit stays found when a white-listed one follows it.
            TestEnv.Sql("Process_MySQLCon", "update dids_badwords set IsEngWord=0,WhiteList=@p1 where id=@p0", ass, "class\r\npassword");
            // In this text ass is found at "kick ass" although class, later, is white-listed.
            Assert.Equal(new[] { "ass", "www.*.com" }, Words(1, "kick ass in first class at www.a.com, not www.good.com", 1));

            // No server: code -1000 with the provider's error.
            Static_Config.MySQL_Host = "127.0.0.2";
            try
            {
                var down = JObject.Parse(BadWord.HaveBadWordPro(1, text, 1));
                Assert.Equal(-1000, (int)down["code"]);
                Assert.StartsWith("内部数据库错误=>", (string)down["msg"]);
                // The prefix is 9 characters long, so a longer message shows the provider's error
                // text follows it.
                Assert.True(((string)down["msg"]).Length > 9);
                // The list call reports no match instead of throwing when the database cannot be
                // reached.
                Assert.False(BadWord.HaveBadWordListPro(1, text, 1).Match);
            }
            finally
            {
                TestEnv.Local();
            }
        }
    }
}
