/*
 * Result object with an error code, messages, string and int payloads and an optional internal
 * Json_KY. Both GetData overloads read a named value from that Json and return the given default
 * when it is null.
 */
using JallaNix.Common;
using ryCommon;

namespace JallaNix.TypeInfos
{
    public class BrileBex
    {
        public ErrorCode ErrCode { get; set; } = ErrorCode.OK;
        public string ErrMsg { get; set; } = "";
        public string Msg { get; set; } = "";
        public string DataStr { get; set; } = "";
        internal Json_KY Json { get; set; } = null;
        public int DataInt { get; set; }
        public string GetData(string name, string defValue)
        {
            if (this.Json == null) return defValue;
            return this.Json.GetData(name, defValue);
        }
        public int GetData(string name, int defValue)
        {
            if (this.Json == null) return defValue;
            return this.Json.GetData(name, defValue);
        }
    }
}
