/*
 * Record pairing a resource id with a download name, a download URL and an IosUrl, all strings
 * defaulting to empty.
 */
namespace JallaNix.TypeInfos
{
    public class RemoteUrlResInfo
    {
        public string ResId { get; set; } = "";
        public string DownName { get; set; } = "";
        public string DownUrl { get; set; } = "";
        public string IosUrl { get; set; } = "";
    }
}
