using DotNet4.Utilities;
using JallaNix.SearchEngine;
namespace JallaNix.SearchEngine.Types
{
    /// <summary>
    /// URL获取的方式，默认直接获取
    /// </summary>
    public enum UrlGetMode
    {
        /// <summary>
        /// 直接访问
        /// </summary>
        Directly,
        /// <summary>
        /// 使用Headless获取
        /// </summary>
        Headless,
        /// <summary>
        /// 使用Web_Server获取
        /// </summary>
        HttpServer
    }
}
