/*
 * Record for one downloaded file: a numeric id, a resource name-and-version string, a file name
 * and an Md5 string.
 */
namespace JallaNix.TypeInfos
{
    /// <summary>
    /// 下载的资源信息
    /// </summary>
    public class DownFileInfo
    {
        public int Id { get; set; } = 0;
        public string ResNameVer { get; set; } = "";
        public string FileName { get; set; } = "";
        public string Md5 { get; set; } = "";
    }
}
