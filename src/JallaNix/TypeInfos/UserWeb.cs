/*
 * WebUserResult wraps a list of WebUserInfo with an error code defaulting to OK and a message.
 * WebUserInfo is a plain user record: userid defaults to -1, login IP, email and names are
 * lower-case string fields, the last login time defaults to DateTime.MinValue, and Enabled
 * defaults to true.
 */
using JallaNix.Common;
using System;
using System.Collections.Generic;
/* 
 * 网站用户信息模型
 */
namespace JallaNix.TypeInfos
{
    public class WebUserResult
    {
        public ErrorCode ErrCode { get; set; } = ErrorCode.OK;
        public string ErrMsg { get; set; } = "";
        public List<WebUserInfo> List = new List<WebUserInfo>();
    }
    public class WebUserInfo
    {
        public int userid { get; set; } = -1;
        public string username { get; set; } = "";
        public string lastloginip { get; set; } = "";
        public DateTime lastlogintime { get; set; } = DateTime.MinValue;
        public string email { get; set; } = "";
        public string realname { get; set; } = "";
        public string nickname { get; set; } = "";
        public bool Enabled { get; set; } = true;
    }
}
