// Stand-in for the maker's ryCommon JSON and HTML readers (JsonExt, HtmlExt), written from the
// project's calls.
using System;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace ryCommon
{
    public static class JsonExt
    {
        /// <summary>
        /// The named value of a JSON object as T; defValue when it is missing or of another kind.
        /// </summary>
        public static T GetJsonValue<T>(this JToken jo, string name, T defValue)
        {
            if (!(jo is JObject obj)) return defValue;
            JToken token = obj[name];
            if (token == null || token.Type == JTokenType.Null) return defValue;
            if (token is T same) return same;
            if (token is JContainer) return typeof(T) == typeof(string) ? (T)(object)token.ToString() : defValue;
            try
            {
                if (typeof(T) == typeof(bool) && token.Type == JTokenType.String)
                {
                    string s = token.ToString();
                    return (T)(object)(s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase));
                }
                return token.ToObject<T>();
            }
            catch
            {
                return defValue;
            }
        }

        public static string GetJsonValue(this JToken jo, string name)
        {
            return jo.GetJsonValue(name, "");
        }
    }

    public static class HtmlExt
    {
        /// <summary>
        /// The first node that xpath selects inside this node ("//" counts from the node itself):
        /// its attribute, its text when attr is "", its inner HTML when attr is "-1".
        /// </summary>
        public static string GetAttr(this HtmlNode node, string xpath, string attr, string defValue)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(node.OuterHtml);
            return doc.GetAttr(xpath, attr, defValue);
        }

        public static string GetAttr(this HtmlDocument doc, string xpath, string attr, string defValue)
        {
            HtmlNode found = doc.DocumentNode.SelectSingleNode(xpath);
            if (found == null) return defValue;
            if (attr.Length == 0) return found.InnerText;
            if (attr == "-1") return found.InnerHtml;
            return found.GetAttributeValue(attr, defValue);
        }

        public static string GetAttr(this HtmlDocument doc, string xpath)
        {
            return doc.GetAttr(xpath, "", "");
        }

        /// <summary>
        /// The node's text with its HTML entities decoded.
        /// </summary>
        public static string GetInnerText(this HtmlNode node)
        {
            return HtmlEntity.DeEntitize(node.InnerText);
        }
    }
}
