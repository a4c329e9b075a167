using ryCommon;

namespace JallaNix.Common
{
    /// <summary>
    /// 网页解析
    /// </summary>
    public static class Html
    {
        /// <summary>
        /// 获取第一个符合xpath的节点的属性值
        /// </summary>
        /// <param name="doc">网页文档</param>
        /// <param name="xpath">xpath</param>
        /// <param name="attr">属性名，为空时返回节点的文本</param>
        /// <returns>找不到节点或属性时返回空字符串</returns>
        public static string GetAttr(HtmlAgilityPack.HtmlDocument doc, string xpath, string attr)
        {
            return doc.GetAttr(xpath, attr, "");
        }
    }
}
