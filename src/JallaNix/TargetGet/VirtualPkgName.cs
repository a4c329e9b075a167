/*
 * Maps URLs to numeric ids in the MySQL table virtual_pkgname and back, using the connection
 * string in API.Static_Config.Process_MySQLCon. Add returns the id for a URL, inserting a row only
 * when an update by url matches nothing. GetVUrl takes a name of the form "vid.<id>" and returns
 * the stored url. Each call opens its own connection and frees it before returning.
 */
using ryCommon;
using ryCommonDb;
using System;
using System.Linq;

namespace JallaNix.TargetGet
{
    public class VirtualPkgName
    {
        /// <summary>
        /// Only names of the form "vid.&lt;n&gt;" with n above 0 reach the database; "VID.12" also
        /// works because the prefix test ignores case, and it looks up row 12. Other input, a
        /// missing row or a failed connection all give "".
        /// </summary>
        public static string GetVUrl(string VirtualPkgName)
        {
            int fid = 0;
            string rs = "";
            if (VirtualPkgName.StartsWith("vid.", StringComparison.OrdinalIgnoreCase))
            {
                fid = VirtualPkgName.Substring(4).ToInt();
            }
            if (fid > 0)
            {
                DataProvider dbn = new DataProvider();
                IDbInterface db = new MySqlDataProvider();
                // Only a return of 1 counts as connected; Free is still called afterwards either
                // way.
                if (db.ConnDb(API.Static_Config.Process_MySQLCon) == 1)
                {
                    var qs = new RyQuickSQL("virtual_pkgname");
                    qs.AddParameter("@id", fid);
                    var ds = db.ReadData("select * from virtual_pkgname where id=@id", qs);
                    if (ds.HaveData())
                    {
                        var dr = ds.Tables[0].Rows[0];
                        rs = dr["url"].ToString();
                    }
                    ds?.Dispose();
                }
                db.Free();
                return rs;
            }
            return "";
        }
        public static int Add(string Url)
        {
            int rs = 0;
            IDbInterface db = new MySqlDataProvider();
            if (db.ConnDb(API.Static_Config.Process_MySQLCon) == 1)
            {
                var qs = new RyQuickSQL("virtual_pkgname");
                qs.AddField("name", Url);
                qs.AddField("url", Url);

                // Upsert by url: the UPDATE rewrites name and url on rows with this url. When it
                // touches none, the row is inserted with addTime, and LAST_INSERT_ID in the same
                // batch returns the new id. The result stays 0 if the connection or read fails.
                if (db.ExecuteNonQuery(qs.GetUpdateSQL() + " where url=@url", qs) == 0)
                {
                    qs.AddField("addTime", DateTime.Now.ToInt64());
                    var ds = db.ReadData(qs.GetInsertSQL() + ";SELECT LAST_INSERT_ID();", qs);
                    if (ds.HaveData())
                    {
                        rs = ds.GetFirstRowCellValue();
                    }
                    ds?.Dispose();
                }
                else
                {
                    // The URL already exists, so its id is read back with the same @url parameter;
                    // with several matching rows, the first row's id is returned.
                    var ds = db.ReadData("select id from virtual_pkgname where url=@url", qs);
                    if (ds.HaveData())
                    {
                        rs = ds.GetFirstRowCellValue();
                    }
                    ds?.Dispose();
                }
            }
            db.Free();
            return rs;
        }
    }
}
