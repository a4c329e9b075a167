/*
 * Holds one search hit or one stored section; SearchSite fills only site_name, name and url, while
 * SetMSSqlDb.GetSection fills every field.
 */
using ryc;

namespace JallaNix.AI
{
    /// <summary>
    /// 搜索数据
    /// </summary>
    public class SearchInfo
    {
        public string section_id = "";
        public string name = "";
        public string site_name = "";
        public string url = "";
        public string section_name = "";
        public string section_text = "";
        /// <summary>
        /// 对应分类的章节，原网站本身分类可能与我们的不统一
        /// </summary>
        public int custom_section_id = 0;
    }
}
