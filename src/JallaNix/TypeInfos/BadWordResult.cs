/*
 * Result wrapper: an error code defaulting to OK, a message, and a BadWordInfo list that starts
 * empty rather than null.
 */
using JallaNix.Common;
using System.Collections.Generic;

namespace JallaNix.TypeInfos
{
    public class BadWordResult
    {
        public ErrorCode ErrCode { get; set; } = ErrorCode.OK;
        public string ErrMsg { get; set; } = "";
        public List<BadWordInfo> List = new List<BadWordInfo>();
    }
}
