/*
 * Stores the sections of scraped articles in a SQL Server sections table and later assembles an
 * article from them. InsertDb takes the section-name-to-text dictionary from an Artice and tags
 * each section with a custom_section id found by substring match. It then updates or inserts a row
 * keyed by section name, source URL and project. GetArtice reads one random stored section for
 * each of six fixed custom section ids and joins them into one text. Both sides open their own
 * connection from Static_Config.Process_SQLCon.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ryc;
using ryCommon;
using ryCommonDb;
using JallaNix.Common;
using JallaNix.API;
namespace JallaNix.AI
{
    /// <summary>
    /// 自定义规则
    /// </summary>
    public class SetMSSqlDb
    {
        /// <summary>
        /// 章节入库
        /// </summary>
        /// <param name="project_id">对应的任务分类ID</param>
        /// <param name="project_name">对应的任务分类名</param>
        /// <param name="info">词条信息</param>
        /// <param name="ai"></param>
        public static void InsertDb(string project_id,string project_name,SearchInfo info,Artice ai)
        {
            // Sections come from the supplied Artice; the other overload differs only in building
            // the Artice from info.url itself.
            Dictionary<string, string> dict = ai.GetSection();
            IDbInterface db = new SqlDataProvider();
            if (db.ConnDb(Static_Config.Process_SQLCon) == 1)
            {
                foreach(var item in dict)
                {
                    // Entries whose name or text is blank after trimming are skipped; the values
                    // that are stored are not trimmed.
                    if (item.Value.Trim().Length == 0)
                    {
                        continue;
                    }
                    if(item.Key.Trim().Length==0)
                    {
                        continue;
                    }
                    RyQuickSQL rs = new RyQuickSQL("sections");
                    rs.AddField("project_id", project_id);
                    rs.AddField("project_name", project_name);
                    rs.AddField("section_name", item.Key);
                    rs.AddField("section_text", item.Value);
                    rs.AddField("site_name", info.site_name);
                    rs.AddField("from_name", info.name);
                    rs.AddField("from_url", info.url);
                    // The whole custom_section table is read again for every section, so ten
                    // sections cause ten identical selects.
                    DataSet ds = db.ReadData("select * from custom_section");
                    int custom_section_id = 0;
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = ds.Tables[0].Rows[i];
                        // Each custom_section row lists match words separated by |, and empty
                        // pieces from a leading, trailing or doubled | are skipped. The first row,
                        // in the order the select returns rows (no ORDER BY is given), that has a
                        // piece IndexOfEx finds in the section name wins. Example: rows id 1
                        // "功能|特色" and id 2 "更新" with section name 软件特色 give id 1.
                        string[] list = dr["section_list"].ToString().Split('|');
                        for (int j = 0; j < list.Length; j++)
                        {
                            if (list[j].Length == 0)
                            {
                                continue;
                            }

                            if (item.Key.IndexOfEx(list[j]) >= 0)
                            {
                                custom_section_id = dr["id"].ToInt();
                                break;
                            }
                        }
                        if(custom_section_id!=0)
                        {
                            break;
                        }
                    }
                    // The id stays 0 when no row matches; GetArtice never asks for id 0, so such
                    // sections are stored but never used there.
                    rs.AddField("custom_section_id", custom_section_id);
                    // The update is filtered on section name, source URL and project, and a new
                    // row is inserted only when ExecuteNonQuery reports zero affected rows.
                    // Running InsertDb again on the same article therefore refreshes the existing
                    // rows.
                    if(db.ExecuteNonQuery(rs.GetUpdateSQL()+ $" where section_name=@section_name and from_url=@from_url and project_id=@project_id",rs)==0)
                    {
                        db.ExecuteNonQuery(rs.GetInsertSQL(), rs);
                    }
                }
            }
            db.Free();
        }


        /// <summary>
        /// Follows the same flow as the overload above, except that it builds the Artice from
        /// info.url, so a caller passes only the search hit.
        /// </summary>
        public static void InsertDb(string project_id, string project_name, SearchInfo info)
        {
           
            Artice ai = new Artice(info.url);
            Dictionary<string, string> dict = ai.GetSection();
            IDbInterface db = new SqlDataProvider();
            if (db.ConnDb(Static_Config.Process_SQLCon) == 1)
            {
                foreach (var item in dict)
                {
                    if (item.Value.Trim().Length == 0)
                    {
                        continue;
                    }
                    if (item.Key.Trim().Length == 0)
                    {
                        continue;
                    }
                    RyQuickSQL rs = new RyQuickSQL("sections");
                    rs.AddField("project_id", project_id);
                    rs.AddField("project_name", project_name);
                    rs.AddField("section_name", item.Key);
                    rs.AddField("section_text", item.Value);
                    rs.AddField("site_name", info.site_name);
                    rs.AddField("from_name", info.name);
                    rs.AddField("from_url", info.url);
                    DataSet ds = db.ReadData("select * from custom_section");
                    int custom_section_id = 0;
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = ds.Tables[0].Rows[i];
                        string[] list = dr["section_list"].ToString().Split('|');
                        for (int j = 0; j < list.Length; j++)
                        {
                            if (list[j].Length == 0)
                            {
                                continue;
                            }

                            if (item.Key.IndexOfEx(list[j]) >= 0)
                            {
                                custom_section_id = dr["id"].ToInt();
                                break;
                            }
                        }
                        if (custom_section_id != 0)
                        {
                            break;
                        }
                    }
                    rs.AddField("custom_section_id", custom_section_id);
                    if (db.ExecuteNonQuery(rs.GetUpdateSQL() + $" where section_name=@section_name and from_url=@from_url and project_id=@project_id", rs) == 0)
                    {
                        db.ExecuteNonQuery(rs.GetInsertSQL(), rs);
                    }
                }
            }
            db.Free();
        }

        /// <summary>
        /// 获取最新文章
        /// </summary>
        /// <param name="project_id">分类ID</param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetArtice(string project_id, out List<SearchInfo> list)
        {
            DataProvider mydb = new DataProvider();
            IDbInterface db = new SqlDataProvider();
            // The list is created before the connection attempt, so a failed connection leaves the
            // caller with an empty list and an empty string.
            list = new List<SearchInfo>();
            if (db.ConnDb(Static_Config.Process_SQLCon) == 1)
            {
                string _text = "";
                // The calls set the order of the text: headings 总览, 功能介绍, 使用方法, 常见问题, 更新日志, 小编点评
                // map to custom section ids 3, 1, 4, 5, 2, 6. The list always receives six items,
                // and a section with no stored rows contributes an empty SearchInfo.
                list.Add(GetSection("总览", 3, project_id, db, mydb, ref _text));
                list.Add(GetSection("功能介绍", 1, project_id, db, mydb, ref _text));
                list.Add(GetSection("使用方法", 4, project_id, db, mydb, ref _text));
                list.Add(GetSection("常见问题", 5, project_id, db, mydb, ref _text));
                list.Add(GetSection("更新日志", 2, project_id, db, mydb, ref _text));
                list.Add(GetSection("小编点评", 6, project_id, db, mydb, ref _text));
                db.Free();
                return _text;
            }
            return "";
        }

        /// <summary>
        /// Appends a non-empty result to the shared text after trimming it, inserting a blank line
        /// only when text already exists. Example: 总览\r\nA followed by 功能介绍\r\nB gives
        /// 总览\r\nA\r\n\r\n功能介绍\r\nB.
        /// </summary>
        private static SearchInfo GetSection(string section_name, int custom_section_id, string project_id, IDbInterface db, DataProvider mydb, ref string _text)
        {
            
            SearchInfo search_info;
            string section_text = GetSection(custom_section_id, out search_info,project_id,db,mydb);
            if (section_text != "")
            {
                if (_text.Length != 0)
                {
                    _text = _text + "\r\n\r\n";
                }
                _text = _text + section_text.Trim();
            }
            return search_info;
        }

        /// <param name="custom_section_id">自定义章节id</param>
        /// <param name="search_info"></param>
        /// <returns></returns>
        static string GetSection(int custom_section_id, out SearchInfo search_info, string project_id,IDbInterface db, DataProvider mydb)
        {
            // When HaveData accepts the rows, r.Next(0, count) picks an index from 0 to count-1
            // among the rows for this project and section id. Otherwise the result stays empty and
            // search_info keeps blank fields and id 0.
            string result = "";
            search_info = new SearchInfo();
            RyQuickSQL rs = new RyQuickSQL("sections");
            rs.AddParameter("project_id", project_id);
            rs.AddParameter("custom_section_id", custom_section_id);
            DataSet ds = db.ReadData("select * from sections where project_id=@project_id and custom_section_id=@custom_section_id", rs);
            if (mydb.HaveData(ds))
            {
                Random r = new Random();
                var dr = ds.Tables[0].Rows[r.Next(0, ds.Tables[0].Rows.Count)];
                // The returned text is the stored heading, a line break, then the body, so each
                // section keeps its original heading.
                result = dr["section_name"].ToString()+"\r\n"+ dr["section_text"].ToString();
                search_info.name = dr["from_name"].ToString();
                search_info.url = dr["from_url"].ToString();
                search_info.site_name = dr["site_name"].ToString();
                search_info.section_name = dr["section_name"].ToString();
                search_info.section_text = dr["section_text"].ToString();
                search_info.custom_section_id = custom_section_id;
                search_info.section_id= dr["id"].ToString();
            }
            return result;
        }
    }
}
