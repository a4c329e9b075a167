/*
 * Stores key/value settings and creates tables in a SQLite database through ryCommonDb.
 * CreateDataProvider turns the provider type into an IDbInterface and returns null for any type
 * other than SQLite. SetSetting upserts by first updating the Setting row whose sName matches,
 * then inserting when no row changed; GetSetting returns the first matching row's sValue or the
 * default. Overloads take a connection string and connect and free their own provider, take an
 * open IDbInterface owned by the caller, or take neither and use the static SQLConnStr. GetDbVer
 * and SetDbVer keep the schema version under the "dbVer" setting.
 */
using System;
using ryCommon;
using ryCommonDb;

namespace RentaRel.Prams
{
    public class Obvitec_Db
    {
        /// <summary>
        /// 数据库连接参数
        /// </summary>
        public static string SQLConnStr = "<mydoc>\\ZALDATIX\\Common\\UserDb\\config.dat|";
        /// <summary>
        /// 数据库类型
        /// </summary>
        public static ryCommonDb.DataProvider.DataProviderType dataType = ryCommonDb.DataProvider.DataProviderType.SQLite;

        /// <summary>
        /// 创建数据接口
        /// </summary>
        /// <param name="dataProviderType"></param>
        /// <returns></returns>
        public static ryCommonDb.IDbInterface CreateDataProvider(ryCommonDb.DataProvider.DataProviderType dataProviderType)
        {
            ryCommonDb.IDbInterface db;
            switch (dataProviderType)
            {
                case ryCommonDb.DataProvider.DataProviderType.SQLite:
                    db = new ryCommonDb.SQLiteDataProvider();
                    break;
                default:
                    // Provider types other than SQLite yield null.
                    return null;
            }

            return db;
        }


        #region  存取设置 SetSetting GetSetting
        /// <summary>
        /// 存入数据
        /// </summary>
        /// <param name="_SQLConnStr"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int SetSetting(string _SQLConnStr, string name, string value)
        {
            var db = CreateDataProvider(dataType);
            // ConnDb returning 1 means connected; any other value makes this overload return
            // -1000.
            if (db.ConnDb(_SQLConnStr) == 1)
            {
                RyQuickSQL sql = new RyQuickSQL("Setting");
                sql.AddField("sName", name);
                sql.AddField("sValue", value);
                    // Update first; zero affected rows means the name is new, so an insert
                    // follows, and the affected-row count is returned.
                    int res = db.ExecuteNonQuery(sql.GetUpdateSQL() + " where sName=@sName", sql);
                    if (res == 0)
                    {
                        res = db.ExecuteNonQuery(sql.GetInsertSQL(), sql);
                    }
                    db.Free();
                    return res;
            }
            else
            {
                db.Free();
                return -1000;
            }
        }


        /// <summary>
        /// 存入数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int SetSetting(ryCommonDb.IDbInterface db,string name, string value)
        {
            RyQuickSQL sql = new RyQuickSQL("Setting");
            sql.AddField("sName", name);
            sql.AddField("sValue", value);
            // This overload neither connects nor frees; the caller passes an open db and releases
            // it afterwards.
            int res = db.ExecuteNonQuery(sql.GetUpdateSQL() + " where sName=@sName", sql);
            if (res == 0)
            {
                res = db.ExecuteNonQuery(sql.GetInsertSQL(), sql);
            }
            return res;
        }

        /// <summary>
        /// 存入数据
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int SetSetting(string name, string value)
        {
            return SetSetting(SQLConnStr,name, value);
        }

        /// <summary>
        /// 获取设置
        /// </summary>
        /// <param name="_SQLConnStr"></param>
        /// <param name="name"></param>
        /// <param name="def_value"></param>
        /// <returns></returns>
        public static string GetSetting(string _SQLConnStr, string name, string def_value)
        {
            // DataProvider is used only for HaveData, to check that the read returned rows.
            DataProvider dataCheck = new DataProvider();
            var db = CreateDataProvider(dataType);
            string ret = def_value;
            // On a failed connection the default is returned; the provider is freed on both paths.
            if (db.ConnDb(_SQLConnStr) == 1)
            {
                RyQuickSQL sql = new RyQuickSQL("Setting");
                sql.AddField("sName", name);
                var read = db.ReadData("select * from Setting where sName=@sName", sql);

                if (dataCheck.HaveData(read))
                {
                    // If several rows share the name, the first row returned is used.
                    var dr = read.Tables[0].Rows[0];
                    ret = dr["sValue"].ToString();
                }
            }
            db.Free();
            return ret;
        }

        /// <summary>
        /// 获取设置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <param name="def_value"></param>
        /// <returns></returns>
        public static string GetSetting(ryCommonDb.IDbInterface db,string name, string def_value)
        {
            DataProvider dataCheck = new DataProvider();
            string ret = def_value;
            RyQuickSQL sql = new RyQuickSQL("Setting");
            sql.AddField("sName", name);
            var read = db.ReadData("select * from Setting where sName=@sName", sql);
            if (dataCheck.HaveData(read))
            {
                var dr = read.Tables[0].Rows[0];
                ret = dr["sValue"].ToString();
            }
            return ret;
        }

        /// <summary>
        /// 获取设置
        /// </summary>
        /// <param name="name"></param>
        /// <param name="def_value"></param>
        /// <returns></returns>
        public static string GetSetting(string name, string def_value)
        {
            return GetSetting(SQLConnStr, name, def_value);
        }
        #endregion

        #region 获取/设置数据库版本
        /// <summary>
        /// 获取数据库版本
        /// </summary>
        /// <returns></returns>
        public static int GetDbVer()
        {
            // A missing dbVer reads as "1", so a database without the setting counts as version 1.
            return GetSetting("dbVer", "1").ToInt();
        }
        /// <summary>
        /// 设置数据库版本
        /// </summary>
        /// <param name="DbVer"></param>
        /// <returns></returns>
        public static int SetDbVer(int DbVer)
        {
            // Returns the affected-row count from SetSetting, or -1000 when the connection fails.
            return SetSetting("dbVer", DbVer.ToString());
        }
        #endregion

        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="ConnStr"></param>
        public static void CreateTable(ryCommonDb.DataProvider.DataProviderType dataType,string ConnStr)
        {
            var db = CreateDataProvider(dataType);
            if (db.ConnDb(ConnStr) == 1)
            {
                // Fields are added with placeholder values and the builder is passed to CreateDb
                // for the Runs table; Clear and a new TableName then reuse the same builder for
                // Setting.
                RyQuickSQL sql = new RyQuickSQL("Runs");
                sql.AddField("Name", "");
                sql.AddField("Path", "");
                sql.AddField("RunPram", "");
                sql.AddField("Des", "");
                sql.AddField("sortindex", 0);
                sql.AddField("editTime", DateTime.Now);
                sql.AddField("addTime", DateTime.Now);
                db.CreateDb(sql);

                sql.Clear();
                sql.TableName = "Setting";
                sql.AddField("sName", "");
                sql.AddField("sValue", "");
                db.CreateDb(sql);
            }
            db.Free();
        }

        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="ConnStr"></param>
        public static void CreateSoftTable(ryCommonDb.DataProvider.DataProviderType dataType, string ConnStr)
        {
            var db = CreateDataProvider(dataType);
            if (db.ConnDb(ConnStr) == 1)
            {
                // Creates only the Setting table, adding editTime and addTime columns that the
                // Setting table made by CreateTable lacks.
                RyQuickSQL sql = new RyQuickSQL("Setting");
                sql.AddField("sName", "");
                sql.AddField("sValue", "");
                sql.AddField("editTime", DateTime.Now);
                sql.AddField("addTime", DateTime.Now);
                db.CreateDb(sql);
            }
            db.Free();
        }


        /// <summary>
        /// 创建表
        /// </summary>
        public static void CreateTable()
        {
            // Uses the static provider type and connection string.
            CreateTable(dataType,SQLConnStr);
        }


    }
}
