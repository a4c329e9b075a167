/*
 * Record with a string id, names and URLs, hit counts defaulting to -1 so they differ from a real
 * zero, and long update and create times defaulting to 0; DownResult holds lists of it.
 */
using ryCommon;


/*
*下载信息
*/
namespace JallaNix.TypeInfos
{
    public class DownInfo
    {
        public string Id { get; set; } = "";
        public string ResName { get; set; } = "";
        public string ResUrl { get; set; } = "";
        public string DownUrl { get; set; } = "";
        public string FullDownUrl { get; set; } = "";
        public int HitsTotal { get; set; } = -1;
        public int HitsWeek { get; set; } = -1;
        public long UpdateTime { get; set; } = 0;
        public long CreateTime { get; set; } = 0;
    }
}
