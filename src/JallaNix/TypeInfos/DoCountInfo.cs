/*
 * Counters of adds and edits for news, resources, ZhuanJi and Special_News, each starting at 0,
 * with an error code defaulting to OK and a message.
 */
namespace JallaNix.TypeInfos
{
    public class DoCountInfo
    {
        public Common.ErrorCode ErrCode { get; set; } = Common.ErrorCode.OK;
        public string ErrMsg { get; set; } = "";

        public int News_Add { get; set; } = 0;
        public int News_Edit { get; set; } = 0;
        public int Res_Add { get; set; } = 0;
        public int Res_Edit { get; set; } = 0;
        public int ZhuanJi_Add { get; set; } = 0;
        public int ZhuanJi_Edit { get; set; } = 0;
        public int Special_News_Add { get; set; } = 0;
        public int Special_News_Edit { get; set; } = 0;
    }
}
