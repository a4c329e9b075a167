/*
 * Result wrapper: an error code defaulting to OK, a message, and a DownInfo list that starts empty
 * rather than null.
 */
using JallaNix.Common;
using System.Collections.Generic;

/*
*下载信息结果类
*/
namespace JallaNix.TypeInfos
{
    public class DownResult
    {
        public ErrorCode ErrCode { get; set; } = ErrorCode.OK;
        public string ErrMsg { get; set; } = "";
        public List<DownInfo> List = new List<DownInfo>();
    }
}
