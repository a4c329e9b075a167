/*
 * TjResult wraps a list of TjInfo with an error code and message. Each TjInfo holds a URL, a word
 * and visitor, IP and PV counts, and derives a numeric Id from the URL's file name.
 */
using ryCommon;
using System;
using System.Collections.Generic;

/*
 * 统计信息
 */
namespace JallaNix.TypeInfos
{
    public class TjResult
    {
        public JallaNix.Common.ErrorCode ErrCode { get; set; } = JallaNix.Common.ErrorCode.OK;
        public string ErrMsg { get; set; } = "";
        public List<TjInfo> List = new List<TjInfo>();
    }
    public class TjInfo
    {
        /// <summary>
        /// 文章ID
        /// </summary>
        public int Id
        {
            get
            {
                // Id is the text between the last '/' and the last ".htm", converted with ToInt:
                // "/news/12345.html" has '/' at 5 and ".htm" at 11, giving "12345" and so 12345.
                // It is 0 when either mark is missing, when ".htm" comes before the last '/', or
                // when that '/' is the first character.
                int p1 = Url.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                int p2 = Url.LastIndexOf(".htm", StringComparison.OrdinalIgnoreCase);
                int rs = 0;
                if (p2 > p1 && p1 > 0)
                {
                    rs = Url.Substring(p1 + 1, p2 - p1 - 1).ToInt();
                }
                return rs;
            }
        }
        /// <summary>
        /// 地址
        /// </summary>
        public string Url { get; set; } = "";
        /// <summary>
        /// 关键词
        /// </summary>
        public string Word { get; set; } = "";
        /// <summary>
        /// 访客数量
        /// </summary>
        public int VisitorCount { get; set; } = 0;
        /// <summary>
        /// Ip数量
        /// </summary>
        public int IPCount { get; set; } = 0;
        /// <summary>
        /// 访问数量
        /// </summary>
        public int PVCount { get; set; } = 0;
    }
}
