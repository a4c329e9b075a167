using System.IO;
using HtmlAgilityPack;

namespace ryc
{
    /// <summary>
    /// HTML片段转为可见文本
    /// </summary>
    public static class HtmlToText
    {
        /// <summary>
        /// 转换HTML片段为文本：标签去掉，实体解码，空白合并，块元素换行
        /// </summary>
        /// <param name="html">HTML片段</param>
        /// <returns></returns>
        public static string ConvertHtml(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            StringWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw, new PreceedingDomTextInfo(false));
            return sw.ToString().Trim();
        }

        private static void ConvertTo(HtmlNode node, TextWriter outText, PreceedingDomTextInfo textInfo)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    break;
                case HtmlNodeType.Document:
                    foreach (HtmlNode child in node.ChildNodes)
                    {
                        ConvertTo(child, outText, textInfo);
                    }
                    break;
                case HtmlNodeType.Text:
                    string parent = node.ParentNode.Name;
                    if (parent == "script" || parent == "style")
                        break;
                    string text = HtmlEntity.DeEntitize(((HtmlTextNode)node).Text);
                    if (text.Trim().Length == 0)
                    {
                        textInfo.WritePrecedingWhiteSpace = textInfo.IsFirstTextOfDocWritten && text.Length > 0;
                        break;
                    }
                    if (textInfo.WritePrecedingWhiteSpace && !textInfo.LastCharWasSpace || char.IsWhiteSpace(text[0]) && textInfo.IsFirstTextOfDocWritten && !textInfo.LastCharWasSpace)
                    {
                        outText.Write(' ');
                    }
                    string collapsed = System.Text.RegularExpressions.Regex.Replace(text.Trim(), @"\s+", " ");
                    outText.Write(collapsed);
                    textInfo.LastCharWasSpace = false;
                    textInfo.WritePrecedingWhiteSpace = char.IsWhiteSpace(text[text.Length - 1]);
                    textInfo.IsFirstTextOfDocWritten.Value = true;
                    break;
                case HtmlNodeType.Element:
                    bool isBlock = false;
                    switch (node.Name)
                    {
                        case "br":
                            outText.Write("\r\n");
                            textInfo.LastCharWasSpace = true;
                            return;
                        case "li":
                            if (textInfo.ListIndex > 0)
                            {
                                outText.Write("\r\n" + textInfo.ListIndex++ + ". ");
                            }
                            else
                            {
                                outText.Write("\r\n* ");
                            }
                            textInfo.LastCharWasSpace = true;
                            break;
                        case "ol":
                        case "ul":
                        case "p":
                        case "div":
                        case "table":
                        case "tr":
                        case "h1":
                        case "h2":
                        case "h3":
                        case "h4":
                        case "h5":
                        case "h6":
                            isBlock = true;
                            break;
                    }
                    if (isBlock && textInfo.IsFirstTextOfDocWritten)
                    {
                        outText.Write("\r\n");
                        textInfo.LastCharWasSpace = true;
                    }
                    PreceedingDomTextInfo childInfo = textInfo;
                    if (node.Name == "ol" || node.Name == "ul")
                    {
                        childInfo = new PreceedingDomTextInfo(textInfo.IsFirstTextOfDocWritten)
                        {
                            ListIndex = node.Name == "ol" ? 1 : 0,
                            LastCharWasSpace = true
                        };
                    }
                    foreach (HtmlNode child in node.ChildNodes)
                    {
                        ConvertTo(child, outText, childInfo);
                    }
                    if (isBlock && textInfo.IsFirstTextOfDocWritten)
                    {
                        textInfo.WritePrecedingWhiteSpace = false;
                        textInfo.LastCharWasSpace = true;
                        if (node.Name != "ol" && node.Name != "ul")
                            outText.Write("\r\n");
                    }
                    break;
            }
        }
    }
}
