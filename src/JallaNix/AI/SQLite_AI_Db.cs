/*
 * Creates the artice and zone tables in the local SQLite database named by SQLConnStr, using the
 * provider that CreateDataProvider returns for dataType.
 */
using ryCommon;
using ryCommonDb;

namespace JallaNix.AI
{
    /// <summary>
    /// SQLite方式
    /// </summary>
    public class SQLite_AI_Db
    {
        /// <summary>
        /// 文章数据库名
        /// </summary>
        public static string SQLConnStr = "<app>\\UserDb\\MyDb.dat|";

        public static DataProvider.DataProviderType dataType = DataProvider.DataProviderType.SQLite;

        /// <summary>
        /// 创建数据库接口
        /// </summary>
        /// <param name="dataProviderType">数据库类型</param>
        /// <returns></returns>
        public static IDbInterface CreateDataProvider(DataProvider.DataProviderType dataProviderType)
        {
            // Only the SQLite type is mapped to a provider; every other type falls through to
            // null.
            switch (dataProviderType)
            {
                case DataProvider.DataProviderType.SQLite:
                    return new SQLiteDataProvider();
            }
            return null;
        }

        /// <summary>
        /// 初始化创建表
        /// </summary>
        public static void CreateTable()
        {
            // CreateTable depends on dataType being SQLite, because the provider returned here is
            // used without a null check.
            IDbInterface db = CreateDataProvider(dataType);
            // Tables are created only when ConnDb returns 1; Free below runs whether or not the
            // connection succeeded.
            if (db.ConnDb(SQLConnStr) == 1)
            {
                RyQuickSQL rs = new RyQuickSQL("artice");
                rs.AddField("cid", "");//任务分类ID
                rs.AddField("apptype", "");//软件类型ID
                rs.AddField("name", "");//名称
                rs.AddField("keywords", "");//关键词
                rs.AddField("sorts", 0);//排序
                rs.AddField("min_price", 0.0);//最低生成价格
                rs.AddField("addTime", System.DateTime.Now);//时间
                db.CreateDb(rs);

                // The same builder is reused for the second table: Clear empties the fields from
                // the first one and TableName switches the target to zone.
                rs.Clear();
                rs.TableName = "zone";
                rs.AddField("zoneId", "");//分类ID
                rs.AddField("name", "");//分类标题
                rs.AddField("pathxml", "");//任务完成生成的文件保存到该文件目录下
                rs.AddField("important", 1);//分类重要性，1-9，9最重要
                rs.AddField("sorts", 0);//排序
                rs.AddField("addTime", System.DateTime.Now);//时间
                db.CreateDb(rs);
            }
            db.Free();
        }
    }
}
