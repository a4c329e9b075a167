/*
 * Result wrapper: an error code defaulting to OK, an error message, a plain message and a ResInfo
 * list that starts empty.
 */
using JallaNix.Common;
using System.Collections.Generic;

namespace JallaNix.TypeInfos
{
    public class ResResult
    {
        public ErrorCode ErrCode { get; set; } = ErrorCode.OK;
        public string ErrMsg { get; set; } = "";
        public string Msg { get; set; } = "";
        public List<ResInfo> List = new List<ResInfo>();
    }
}
