namespace Interface.TargetGet
{
    /// <summary>
    /// 目标收集类接口模型
    /// 有这些规定，注释中写有标明返回数据不足的情况为分情况
    /// 重大升级由程序员重新添加相应的接口方法
    /// </summary>
    public interface ITargetGet
    {
        /// <summary>
        /// 网站ID
        /// </summary>
        string Id { get; }

        /// <summary>
        /// 网站名称
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 网站作用说明
        /// </summary>
        string Desc { get; }

        /// <summary>
        /// 网站作者
        /// </summary>
        string Author { get; }

        /// <summary>
        /// 接口版本号
        /// </summary>
        int Interface_Ver { get; }

        /// <summary>
        /// 输入框输入词语获取数据，0-不重试
        /// </summary>
        bool LittleGet { get; set; }

        /// <summary>
        /// 0-搜索引擎，1-境外搜索引擎，2-境内搜索引擎
        /// </summary>
        int IsAbroadSite { get; set; }

        /// <summary>
        /// 网站来自于“不同搜索引擎的GetResType结果。0-页面返回URL，1-页面返回文件，2-页面返回磁力”
        /// </summary>
        int ResType { get; set; }

        /// <summary>
        /// 是否对结果进行转码
        /// </summary>
        bool UseTran { get; set; }



        /// <summary>
        /// 输入词语获取字典目标列表
        /// </summary>
        /// <param name="keyword">要搜索的关键词</param>
        /// <param name="only_samename">关于获取的资源中是否只保留包含搜索目标的目标</param>
        /// <returns>资源列表，查询失败会返回null</returns>
        TargetResResult GetResList(string keyword, bool only_samename);

        /// <summary>
        /// 输入词语获取字典目标列表，同GetResList(keyword, true)
        /// </summary>
        /// <param name="keyword">要搜索的关键词</param>
        /// <returns>资源列表，查询失败会返回null</returns>
        TargetResResult GetResList(string keyword);

        /// <summary>
        /// 输入词语获取最适合的目标
        /// </summary>
        /// <param name="keyword">要搜索的关键词</param>
        /// <returns>目标对象，查询失败会返回null</returns>
        TargetRes GetRes(string keyword);

        /// <summary>
        /// 输入包名App获取最适合的目标
        /// </summary>
        /// <param name="pkgName">要搜索的包名</param>
        /// <param name="appid">输入给API的开搜游戏ID</param>
        /// <returns>目标对象，查询失败会返回null</returns>
        TargetRes GetResByPkgName(string pkgName, string appid);
    }
}
