/*
 * Plain records with lower-case, underscore-named properties: a department with parent id, name
 * and id, and a user with department, leader and boss flags, avatar, title, user id, name, mobile
 * and hire date. A third record holds work days and should-attend days as doubles. A missing hire
 * date is DateTime.MinValue, since DateTime cannot be null.
 */
using System;

namespace JallaNix.TypeInfos
{
    public class Ding_Did_Info
    {
        public int parent_id { get; set; } = 0;
        public string name { get; set; } = "";
        public int dept_id { get; set; } = 0;
    }
    public class Ding_User_Info
    {
        public int dept_id { get; set; } = 0;
        public bool leader { get; set; } = false;
        public bool boss { get; set; } = false;
        public string avatar { get; set; } = "";
        public string title { get; set; } = "";
        public string userid { get; set; } = "";
        public string name { get; set; } = "";
        public string mobile { get; set; } = "";
        public DateTime hired_date { get; set; } = DateTime.MinValue;

    }
    public class Ding_Kaoqin_Info
    {
        public double WorkDays { get; set; } = 0;
        public double ShouldAttendanceDays { get; set; } = 0;
    }
}
