/*
 * Data record for one resource, with ids, names, URLs, category, check and time fields that mostly
 * default to empty strings, 0 or -1. Three read-only properties are derived from the stored
 * fields: ResNameVer joins name and version for display, and IsDaiShen and IsRelease test Status
 * for 1 and 99.
 */
using ryCommon;
using System.Collections.Generic;

namespace JallaNix.TypeInfos
{
    /// <summary>
    /// 资源信息
    /// </summary>
    public class ResInfo
    {
        /// <summary>
        /// 资源名+版本
        /// </summary>
        public string ResNameVer
        {
            get
            {
                // An empty version gives the bare name. A name that already contains the version,
                // e.g. "Foo 2.1" with ResVer "2.1", is returned unchanged rather than as "Foo 2.1
                // 2.1". Otherwise name and version are joined with a space, so "Foo" and "2.1"
                // give "Foo 2.1".
                if (ResVer.Length == 0)
                {
                    return ResName;
                }
                else
                {
                    if(ResName.IndexOfEx(ResVer)>=0)
                    {
                        return ResName;
                    }
                    else
                    {
                        return $"{ResName} {ResVer}";
                    }
                }

            }
        }
        /// <summary>
        /// 待审
        /// </summary>
        public bool IsDaiShen => Status == 1;
        /// <summary>
        /// 是否发布
        /// </summary>
        public bool IsRelease => Status == 99;
        public string ResId { get; set; } = "";
        public string ResName { get; set; } = "";
        public string ResVer { get; set; } = "";
        public string PackageName { get; set; } = "";
        public string SoftName { get; set; } = "";
        public string ResSTitle { get; set; } = "";

        public string ResIconUrl { get; set; } = "";
        public string ResUrl { get; set; } = "";
        public string DownUrl { get; set; } = "";
        public string IosUrl { get; set; } = "";
        public string DownAddress { get; set; } = "";
        public string Keywords { get; set; } = "";

        public string ResDesc { get; set; } = "";
        /// <summary>
        /// These int flags start at -1, not 0, so the default can be told apart from a stored 0;
        /// ContentHaveUrl below follows the same rule.
        /// </summary>
        public int IsSubscribe { get; set; } = -1;
        public int IsStopGm { get; set; } = -1;
        public int TrueCrack { get; set; } = -1;

        public long UpdateTime { get; set; } = 0;
        public long RealUpdateTime { get; set; } = 0;
        public long CreateTime { get; set; } = 0;

        public string CreateNickName { get; set; } = "";
        public int CreateUserId { get; set; } = 0;
        public string UpdateNickName { get; set; } = "";
        public int UpdateUserId { get; set; } = 0;
        /// <summary>
        /// -1 marks a size never set, distinct from an empty file.
        /// </summary>
        public long FileSize { get; set; } = -1;

        public int RootId { get; set; } = 0;
        public int CatId { get; set; } = 0;

        /// <summary>
        /// Status 1 makes IsDaiShen true and 99 makes IsRelease true; any other value makes both
        /// false.
        /// </summary>
        public int Status { get; set; } = 0;

        public string CatName { get; set; } = "";
        public int ParentCatId { get; set; } = 0;
        public string ParentCatName { get; set; } = "";
        public int IsMGC { get; set; } = 0;
        public long MGC_Time { get; set; } = 0;

        public long CheckUpdatetime { get; set; } = 0;

        public string CheckFinalScoreName { get; set; } = "";

        public string CheckReason { get; set; } = "";

        public string CheckQualityType { get; set; } = "";

        public string Content { get; set; } = "";

        public int ContentHaveUrl { get; set; } = -1;


        public string ExpMemo { get; set; } = "";

        public string UpdateLogs { get; set; } = "";
        public string Beian { get; set; } = "";
        public string CompanyName { get; set; } = "";

        /// <summary>
        /// Starts as an empty list so callers can add images without a null check.
        /// </summary>
        public List<string> PreviewImgs { get; set; } = new List<string>();


    }
}
