using System;
using System.Linq;
using JallaNix.API;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// DingTalk through the stand-in, on the catalogue's staff.
    /// </summary>
    public class DingTalkTests
    {
        [Fact]
        public void DepartmentsUsersAndAttendance()
        {
            var ding = new DingTalk();
            Assert.Equal(new[] { "101 编辑部 1", "102 技术部 1" }, ding.GetDidList().Select(d => d.dept_id + " " + d.name + " " + d.parent_id));

            var users = ding.GetUsersList(101);
            Assert.Equal(new[] { "u1001", "u1002" }, users.Select(u => u.userid));
            var chief = users[0];
            Assert.Equal(("张敏", "主编", true, false, "13800000001", 101), (chief.name, chief.title, chief.leader, chief.boss, chief.mobile, chief.dept_id));
            Assert.Equal(new DateTime(2019, 3, 1), chief.hired_date);

            var kaoqin = ding.GetKaoqin("u1001", new DateTime(2024, 3, 1), new DateTime(2024, 3, 4, 23, 59, 59));
            Assert.Equal(1.5, kaoqin.WorkDays);
            Assert.Equal(2, kaoqin.ShouldAttendanceDays);

            // The stand-in's tokens last the catalogue's expires_in (2 s): a used instance fetches a new one.
            System.Threading.Thread.Sleep(2200);
            Assert.Equal(2, ding.GetDidList().Count);
        }
    }
}
