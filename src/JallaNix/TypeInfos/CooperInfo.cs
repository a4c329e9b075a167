using System.Collections.Generic;

namespace JallaNix.TypeInfos
{
    /// <summary>
    /// A resource record with its download counts for each period.
    /// </summary>
    public class CooperInfo
    {
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; } = "";
        /// <summary>
        /// 文件下载地址
        /// </summary>
        public string Url { get; set; } = "";
        /// <summary>
        /// 文件名称
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// 频道ID
        /// </summary>
        public int ChannelId { get; set; } = 0;
        /// <summary>
        /// 总下载数
        /// </summary>
        public int DownTotal { get; set; } = 0;
        /// <summary>
        /// 月下载数
        /// </summary>
        public int DownMonth { get; set; } = 0;
        /// <summary>
        /// 周下载数
        /// </summary>
        public int DownWeek { get; set; } = 0;
        /// <summary>
        /// 日下载数
        /// </summary>
        public int DownToday { get; set; } = 0;
        /// <summary>
        /// 分类ID
        /// </summary>
        public List<int> SoftIds { get; set; } = new List<int>();
        /// <summary>
        /// 更新时间 UnixTime 
        /// </summary>
        public long UpdateTime { get; set; } = 0;
        /// <summary>
        /// 创建时间 UnixTime 
        /// </summary>
        public long CreateTime { get; set; } = 0;
    }
}
