using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using DotNet4.Utilities;
using System.Web;
using System.ServiceProcess;

namespace JallaNix.Common
{
    /// <summary>
    /// 错误码
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// 没问题
        /// </summary>
        OK = 0,
        /// <summary>
        /// 其它错误
        /// </summary>
        OtherError = -999,
        /// <summary>
        /// 网站不支持
        /// </summary>
        SiteUnSupport = -1000,

        /// <summary>
        /// API的返回值不是标准Json
        /// </summary>
        UnJson = -1001,
        /// <summary>
        /// 无法获取正确的链接
        /// </summary>
        UnGetUrl = -1002,
        /// <summary>
        /// 无权限，如限制了多线程
        /// </summary>
        NoAuth = -1003

    }

    /// <summary>
    /// 返回状态
    /// </summary>
    public static class StateCode
    {
        /// <summary>
        /// 正常
        /// </summary>
        public const int OK = 200;
        /// <summary>
        /// 安全更新
        /// </summary>
        public const int SafeVerify = -1000;
    }
}
