/*
 * xUnit tests of the portal search, of storing a page's sections under categories, and of joining
 * them back into one article, with both test tables reached through the "Process_SQLCon"
 * connection. xUnit builds a new instance for each test and disposes it afterwards. The
 * constructor therefore clears this project's rows, then seeds six categories with ids 1 to 6. The
 * storage and join tests use those ids as expected values, and Dispose removes both the stored
 * sections and the seeded categories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JallaNix.AI;
using ryc;
using ryCommonDb;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// Download portals and article sections through the stand-in; sections in qoData (MariaDB).
    /// </summary>
    public class ArticleTests : IDisposable
    {
        /// <summary>
        /// Every stored section row carries this project id, which is what Dispose and Stored
        /// filter on.
        /// </summary>
        private const string Project = "test-artice";
        // Catalogue pages with sections: A on cr173, B on pc6.
        private static readonly SearchInfo PageA = new SearchInfo { site_name = "西西软件园", name = "7-Zip 23.01 官方版下载 - 西西软件园", url = "https://www.cr173.com/soft/31000.html" };
        private static readonly SearchInfo PageB = new SearchInfo { site_name = "PC6下载站", name = "7-Zip下载 23.01 最新版 - PC6下载站", url = "https://www.pc6.com/softview/SoftView_52001.html" };

        /// <summary>
        /// Runs before each test, so every test starts from the same six categories and no sections
        /// of this project.
        /// </summary>
        public ArticleTests()
        {
            TestEnv.Local();
            // Clears rows left by an earlier run that did not reach Dispose, so inserting ids 1 to
            // 6 does not collide with existing rows.
            Dispose();
            // Keywords with empty pieces, which match nothing.
            TestEnv.Sql("Process_SQLCon", "insert into custom_section(id,name,section_list) values(1,'功能介绍','功能|特点'),(2,'更新日志','更新|日志'),(3,'总览','简介|概述|'),"
                + "(4,'使用方法','使用|教程'),(5,'常见问题','问题||FAQ'),(6,'小编点评','点评')");
        }

        public void Dispose()
        {
            // Project is passed as @p0; only this project's rows are deleted, not other sections.
            TestEnv.Sql("Process_SQLCon", "delete from sections where project_id=@p0", Project);
            TestEnv.Sql("Process_SQLCon", "delete from custom_section where id between 1 and 6");
        }

        /// <summary>
        /// Gives "section_name=custom_section_id" per stored row of one page in id order, so
        /// assertions compare both the categories and the insertion order.
        /// </summary>
        private static string[] Stored(string url)
        {
            return TestEnv.Sql("Process_SQLCon", "select section_name,custom_section_id from sections where project_id=@p0 and from_url=@p1 order by id", Project, url)
                .Tables[0].Rows.Cast<DataRow>().Select(r => r[0] + "=" + r[1]).ToArray();
        }

        [Fact]
        public void SearchSiteTakesTheFirstHitOfEachPortalInOrder()
        {
            // Expects one hit from each of six portals, in a fixed portal order rather than by
            // relevance.
            var list = SearchSite.Search("potplayer");
            Assert.Equal(new[] { "西西软件园", "PC6下载站", "3322软件下载站", "多多软件站", "9553下载", "当快软件园" }, list.Select(i => i.site_name));
            Assert.Equal(new[] { "https://www.cr173.com/soft/31007.html", "https://www.pc6.com/softview/SoftView_52008.html", "https://www.32r.com/soft/4109.html",
                "http://www.ddooo.com/softdown/18011.htm", "http://www.9553.com/soft/2612.html", "https://www.downkuai.com/soft/6614.html" }, list.Select(i => i.url));
            Assert.Equal("PotPlayer 1.7.22 官方版下载 - 西西软件园", list[0].name);
            Assert.Equal("PotPlayer下载 1.7.22 电脑版 - 9553下载", list[4].name);
            // A name no portal lists must give an empty list, not null.
            Assert.Empty(SearchSite.Search("Photoshop"));
        }

        [Fact]
        public void InsertDbStoresSectionsUnderTheCategoryTheirHeadingNames()
        {
            TestEnv.Sql("Process_SQLCon", "insert into sections(project_id,section_name,section_text,from_url) values(@p0,'软件简介','旧内容',@p1)", Project, PageA.url);
            // The page's title (no text under it), its empty heading and its empty text are not stored.
            var sectionsA = new[] { "软件简介=3", "功能特点=1", "使用教程=4", "常见问题=5", "更新日志=2", "相关下载=0" };
            SetMSSqlDb.InsertDb(Project, "压缩软件", PageA, new Artice(PageA.url));
            Assert.Equal(sectionsA, Stored(PageA.url));
            // No Artice is passed here; the expectation rests on PageB's own headings, with 软件概述
            // taking 3 through 概述.
            SetMSSqlDb.InsertDb(Project, "压缩软件", PageB);
            Assert.Equal(new[] { "软件概述=3", "功能介绍=1", "更新日志=2", "小编点评=6" }, Stored(PageB.url));
            // Storing PageA a second time must give the same six rows, with no duplicates added.
            SetMSSqlDb.InsertDb(Project, "压缩软件", PageA);
            Assert.Equal(sectionsA, Stored(PageA.url));
            // Rows[0] assumes exactly one 软件简介 row remains for the project.
            DataRow row = TestEnv.Sql("Process_SQLCon", "select * from sections where project_id=@p0 and section_name='软件简介'", Project).Tables[0].Rows[0];
            Assert.Equal("7-Zip 是一款开源的压缩软件，压缩率高。\n支持 7z、ZIP、RAR 等多种格式。", row["section_text"]);
            // The row also keeps the project name, the portal and the page title.
            Assert.Equal(new object[] { "压缩软件", "西西软件园", PageA.name }, new[] { row["project_name"], row["site_name"], row["from_name"] });
        }

        [Fact]
        public void GetArticeJoinsOneSectionOfEachCategoryInItsOrder()
        {
            SetMSSqlDb.InsertDb(Project, "压缩软件", PageA);
            string text = SetMSSqlDb.GetArtice(Project, out List<SearchInfo> list);
            // The uncategorised section comes last with id 0, after the five categorised ones in
            // stored order.
            Assert.Equal(new[] { 3, 1, 4, 5, 2, 0 }, list.Select(i => i.custom_section_id));
            Assert.Equal(new[] { "软件简介", "功能特点", "使用教程", "常见问题", "更新日志", "" }, list.Select(i => i.section_name));
            Assert.Equal(Enumerable.Repeat(PageA.url, 5).Concat(new[] { "" }), list.Select(i => i.url));
            // Only the first five entries form the text: each is heading, CRLF, text, and entries
            // are joined by a blank line. The id-0 entry adds nothing.
            Assert.Equal(string.Join("\r\n\r\n", list.Take(5).Select(i => i.section_name + "\r\n" + i.section_text)), text);

            // Each call frees its connection, so later calls open no more of them.
            int Connections() => TestEnv.Sql("Process_SQLCon", "select count(*) from information_schema.processlist where user='sa'").GetFirstRowCellValue();
            // Taken after the first GetArtice, so a connection that call leaves open would already
            // be counted and the check below would not catch it.
            int open = Connections();
            SetMSSqlDb.GetArtice(Project, out list);
            SetMSSqlDb.GetArtice(Project, out list);
            // Two further calls must leave the number of 'sa' sessions unchanged.
            Assert.Equal(open, Connections());
        }
    }
}
