/*
 * Wraps a content-management backend's HTTP API and checks resource pages for quality problems.
 * Lookup methods build form-encoded POST bodies, send them through Static_Config.web to index.php
 * actions on the site chosen by a DidAPI.DidEnum value, and map the JSON replies, read through
 * Json_KY, into ResInfo, CatInfo, DownInfo and similar result records. CheckError takes one
 * ResInfo, fetching its content through GetRes when the record has none, and runs a fixed sequence
 * of HTML, image, link, icon, length, format and download-address checks, each adding a ScoreInfo
 * with a JSON detail payload. The instance properties MaxCount, ShowContainsSoftDeleted and
 * UseRealTime shape every query GetPhpRes builds, and Instance gives callers one shared object
 * that holds them.
 */
using DotNet4.Utilities;
using JallaNix.Common;
using JallaNix.SearchEngine.Types;
using JallaNix.TypeInfos;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using RyWeb;
using rySafe;
using ryCommon;
using ryCommonDb;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace JallaNix.API
{
    /// <summary>
    /// 软件后台接口
    /// 
    /// 如果有直接链接到数据库，也加进来，相关的函数以db开头
    /// 公共函数请加进来
    /// </summary>
    public class HtRes
    {       /// <summary>
            /// 使用天天3H3统计的下载量
            /// </summary>
        public bool UseTj3H3
        {
            get;
            set;
        } = false;

        /// <summary>
        /// 最大输出条数
        /// </summary>
        public int MaxCount
        {
            // Sent as the size parameter on every request GetPhpRes builds, so it caps how many
            // records one query asks the backend for; the default asks for up to 10000.
            get;
            set;
        } = 10000;

        /// <summary>
        /// 显示已删除资源
        /// </summary>
        public bool ShowContainsSoftDeleted
        {
            // When true, GetPhpRes appends is_all_data=1 to every query so that deleted records
            // are requested as well.
            get;
            set;
        } = false;

        /// <summary>
        /// 是否搜索原始更新日期
        /// </summary>
        public bool UseRealTime
        {
            // Only takes effect when GetPhpRes receives both a starttime and an endtime above
            // zero; then true adds isrealtime=1 next to the range.
            get;
            set;
        } = true;
        public HtRes()
        {

        }

        /// <summary>
        /// Shared instance whose settings properties are plain mutable state, so a change made
        /// through Instance applies to every later query any caller makes through it.
        /// </summary>
        public static HtRes Instance = new HtRes();

        /// <summary>
        /// 比较版本号
        ///   oldVer 旧版本号
        ///   newver 新版本号
        /// </summary>
        /// <returns></returns>
        public int CompareVer(string oldVer, string newVer)
        {
            // Returns 1 when newVer is higher, -1 when it is lower, 0 when both are equal and
            // -1000 when either string yields no digits at all. Identical strings return 0 at
            // once, before any parsing.
            if (oldVer == newVer)
            {
                return 0;
            }
            string oldVer2 = oldVer;
            string newVer2 = newVer;
            // A leading v or V is stripped from each side, so "v2.1" and "2.1" are compared as the
            // same version.
            if (oldVer2.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                oldVer2 = oldVer2.Substring(1);
            }
            if (newVer2.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                newVer2 = newVer2.Substring(1);
            }

            // Text that is not digits separated by dots or underscores is cut down by GetVer to
            // its last run of digits and dots; e.g. "build 3.4 beta" becomes "3.4". An empty
            // result means no version could be found on that side.
            if (!(oldVer2.Replace(".", "").Replace("_", "").IsInt()))
            {
                oldVer2 = GetVer(oldVer2);
                if (oldVer2.Length == 0)
                {
                    return -1000;
                }
            }
            if (!(newVer2.Replace(".", "").Replace("_", "").IsInt()))
            {
                newVer2 = GetVer(newVer2);
                if (newVer2.Length == 0)
                {
                    return -1000;
                }
            }

            // Both strings are split on dots and underscores and compared numerically from the
            // left; e.g. old "v1.2.10" and new "1.2.9" give [1,2,10] and [1,2,9], the first two
            // parts tie and 9 < 10 returns -1.
            string[] oldVers = oldVer2.Split("._".ToCharArray());
            string[] newVers = newVer2.Split("._".ToCharArray());
            // The loop runs over the new version's parts; a position past the end of the old array
            // counts as 0, so old "1.2" against new "1.2.1" compares 1 with 0 at the third part
            // and returns 1.
            for (int i = 0; i < newVers.Length; i++)
            {
                int newV = newVers[i].ToInt();
                int oldV = 0;
                if (oldVers.Length > i)
                {
                    oldV = oldVers[i].ToInt();
                }
                if (newV > oldV)
                {
                    return 1;
                }
                else if (newV < oldV)
                {
                    return -1;
                }
            }
            // Every compared part was equal.
            return 0;
        }

        //取出最后面的版本号
        public string GetVer(string text)
        {
            // Scans from the end: characters are skipped until the first digit is met, then digits
            // and dots are prepended until any other character ends the scan. For "app_v3.4-x" it
            // skips "x" and "-", collects "3.4" and stops at "v"; a string with no digit returns
            // empty.
            bool isLast = false;
            string txt = "";
            for (int i = text.Length - 1; i >= 0; i--)
            {
                char c = text[i];
                if (!isLast && c >= '0' && c <= '9')
                {
                    txt = c.ToString();
                    isLast = true;
                }
                else if (isLast)
                {
                    // Underscores are not collected here, so "1_2" yields only "2" even though
                    // CompareVer otherwise treats underscores as separators.
                    if (c >= '0' && c <= '9' || c == '.')
                    {
                        txt = c + txt;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return txt;
        }

        /// <summary>
        /// 不是属于我家域名的
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        public bool IsNoOurUrl(string Url)
        {
            // This is a plain substring match on each domain with a leading dot, so a bare host
            // such as "pelnedex.com" with no subdomain counts as not ours.
            return Url.IndexOfEx(".pelnedex.com") < 0 && Url.IndexOfEx(".soldavel.com") < 0 && Url.IndexOfEx(".miledex.cn") < 0 && Url.IndexOfEx(".fenlebex.com") < 0;
        }
        public bool IsNoOurUrl(DidAPI.DidEnum Did, string Url)
        {
            // For three site ids only that site's own domain counts as ours; any other id falls
            // through to the four-domain test of the other overload.
            if (Did == DidAPI.DidEnum.g87G)
            {
                return Url.IndexOfEx(".soldavel.com") < 0;
            }
            else if (Did == DidAPI.DidEnum.gPelneDex)
            {
                return Url.IndexOfEx(".pelnedex.com") < 0;
            }
            else if (Did == DidAPI.DidEnum.gMileDex)
            {
                return Url.IndexOfEx(".fenlebex.com") < 0;
            }
            return IsNoOurUrl(Url);
        }

        /// <summary>
        /// 进行软件错误检查
        /// </summary>
        /// <param name="res"></param>
        /// <param name="noCheckDownUrl"></param>
        /// <param name="CheckAutoUpUrl">检查自动更新的链接</param>
        /// <returns></returns>
        public CheckResult CheckError(DidAPI.DidEnum Did, ResInfo res, bool NoCheckDownUrl = true, bool noCheckOutUrl = true, int CheckUrlRetryCount = 3, bool CheckAutoUpUrl = false)
        {
            // Every finding becomes a ScoreInfo in re.ScoreList whose ScoreJson holds errType, msg
            // and a datas array of per-item details, and whose RuleId ties it to a scoring rule (0
            // or -1 for some findings). Checks run in a fixed order and several later branches
            // return early; findings added before such a return stay in the result.
            CheckResult re = new CheckResult();

            // homeUrl is the site's API base; it forms the backend edit link used in the
            // size-error message and is passed to the size probe for own-domain addresses.
            string homeUrl = DidAPI.GetSiteApi(Did);
            string edit_url = homeUrl + "index.php?m=content&c=content&a=edit&catid=" + res.CatId + "&id=" + res.ResId;
            // HTML snippet that is appended only to the size-mismatch message, linking to the
            // backend edit page for this record.
            string edit_gm_html = "<br><br><a target=\"_blank\" title=\"请确认您已登录后台\" href=\"" + edit_url + "\">编辑游戏</a>";
            string res_name = res.ResName;


            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
            string cont;
            // Content already on the record is used as is; otherwise the record is fetched again
            // by id and the first hit's content is used, or empty text when that lookup returns
            // nothing.
            if (res.Content.Length > 0)
            {
                cont = res.Content;
            }
            else
            {
                var resRes = GetRes(Did, res.ResId.ToInt());
                cont = resRes.List.Count > 0 ? resRes.List[0].Content : "";
            }
            // htmlDoc is the single parsed tree read by every later content, image, link, length
            // and format check.
            htmlDoc.LoadHtml(cont);

            //p检查,没有首段加粗；
            HtmlNodeCollection first_nodes = htmlDoc.DocumentNode.SelectNodes("//h3 | //h4");
            // With h3 or h4 headings present, the first paragraph is everything before the first
            // heading in document order; without headings, the first p element is used instead.
            if (first_nodes != null && first_nodes.Count > 0)
            {
                //新方式
                for (int i = 0; i < first_nodes.Count; i++)
                {
                    var node = first_nodes[i];
                    // Only the first heading is acted on; the loop body does nothing for later
                    // headings, and the break ends the loop once the finding is added.
                    if (i == 0)
                    {

                        string fistP = "";
                        // get_node collects the HTML before the heading into copies of the
                        // elements it walks, so htmlDoc stays whole for the later checks.
                        fistP = get_node(null, node, ref htmlDoc);
                        // The collected fragment is reparsed on its own so that the b/strong
                        // search cannot match bold text elsewhere in the document; a single b or
                        // strong anywhere inside the fragment satisfies the rule.
                        HtmlAgilityPack.HtmlDocument hd = new HtmlAgilityPack.HtmlDocument();
                        hd.LoadHtml(fistP);
                        HtmlNodeCollection html_B = hd.DocumentNode.SelectNodes("//b | //strong");
                        if (html_B == null || html_B.Count == 0)
                        {
                            var arr = new JArray()
                            {
                                new JObject{{"errType","content"},{"errType2","msg"},{"msg","首段没有加粗"} }
                            };
                            JObject errInfo = new JObject { { "errType", "content" }, { "msg", "首段没有加粗" }, { "datas", arr } };
                            re.ScoreList.Add(new ScoreInfo() { Title = "首段没有加粗", ScoreJson = errInfo.ToString(), ScoreName = "首段没有加粗", RuleId = 241 });
                            break;
                        }
                    }
                }
            }
            else
            {
                // Heading-free layout: the first p in document order is checked together with
                // everything nested inside it.
                first_nodes = htmlDoc.DocumentNode.SelectNodes("//p");
                if (first_nodes != null && first_nodes.Count > 0)
                {
                    HtmlAgilityPack.HtmlDocument hd = new HtmlAgilityPack.HtmlDocument();
                    hd.LoadHtml(first_nodes[0].OuterHtml);
                    HtmlNodeCollection html_B = hd.DocumentNode.SelectNodes("//b | //strong");
                    if (html_B == null || html_B.Count == 0)
                    {
                        var arr = new JArray()
                        {
                            new JObject{{"errType","content"},{"errType2","msg"},{"msg","首段没有加粗"} }
                        };
                        JObject errInfo = new JObject { { "errType", "content" }, { "msg", "首段没有加粗" }, { "datas", arr } };
                        re.ScoreList.Add(new ScoreInfo() { Title = "首段没有加粗", ScoreJson = errInfo.ToString(), ScoreName = "首段没有加粗", RuleId = 241 });
                    }
                }
            }
            //检查资源导读的长度
            if (StrCount.GetLength(res.ResDesc).TotalByteCount > 220)
            {
                // The description limit is measured as TotalByteCount from StrCount.GetLength
                // rather than as a character count, and more than 220 is reported.
                var arr = new JArray()
                {
                    new JObject{{"errType","content"},{"errType2","msg"}, { "msg","资源导读过长" } }
                };
                JObject errInfo = new JObject { { "errType", "content" }, { "msg", "资源导读过长" }, { "datas", arr } };
                re.ScoreList.Add(new ScoreInfo() { Title = "内容错误", ScoreJson = errInfo.ToString(), ScoreName = "资源导读过长", RuleId = 0 });
            }
            //P标签检查
            first_nodes = htmlDoc.DocumentNode.SelectNodes("//h3 | //h4");
            // Each h3/h4 must sit between block paragraphs: the nearest non-blank sibling on each
            // side must be a p or table element. A bare text sibling (named "#text") or any other
            // tag such as div is reported, while a heading with no sibling on one side is not
            // checked on that side.
            if (first_nodes != null && first_nodes.Count > 0)
            {
                JArray arr = new JArray();
                for (int i = 0; i < first_nodes.Count; i++)
                {
                    var node = first_nodes[i];
                    HtmlNode node2 = GetNextNode(node);
                    if (node2 != null)
                    {
                        if (node2.Name.ToLower() != "p" && node2.Name.ToLower() != "table" )
                        {
                            arr.Add(new JObject { { "errType", "content" }, { "errType2", "msg" }, { "msg", "[" + node.InnerText + "]标签后面的段落没有P标签" } });
                        }
                    }
                    HtmlNode node3 = GetPreNode(node);
                    if (node3 != null)
                    {
                        if (node3.Name.ToLower() != "p" && node3.Name.ToLower() != "table")
                        {
                            arr.Add(new JObject { { "errType", "content" }, { "errType2", "msg" }, { "msg", "[" + node.InnerText + "]标签前面的段落没有P标签" } });
                        }
                    }
                }
                // All heading findings are grouped into one ScoreInfo rather than one per heading.
                if (arr.Count > 0)
                {
                    JObject errInfo = new JObject { { "errType", "content" }, { "msg", "无p标签" }, { "datas", arr } };
                    re.ScoreList.Add(new ScoreInfo() { Title = "内容问题", ScoreJson = errInfo.ToString(), ScoreName = "排版错误", RuleId = 194 });
                }
            }
            //图片检查
            int img_limit_width = 500;
            // Width limit for body images: 500 px by default, 600 px for three site ids, and -1
            // for one site, which turns off width probing there altogether.
            if (Did == DidAPI.DidEnum.g87G)
            {
                img_limit_width = 600;
            }
            else if (Did == DidAPI.DidEnum.fgTaoGo || Did == DidAPI.DidEnum.gMileDex)
            {
                img_limit_width = 600;
            }
            else if (Did == DidAPI.DidEnum.gPelneDex)
            {
                img_limit_width = -1;
            }

            HtmlNodeCollection img_nodes = htmlDoc.DocumentNode.SelectNodes("//img");
            if (img_nodes != null && img_nodes.Count > 0)
            {
                JArray arr = new JArray();
                JArray arr_wz = new JArray();
                JArray arr_out_date = new JArray();
                for (int i = 0; i < img_nodes.Count; i++)
                {
                    // Relative src values are resolved against the resource page URL before any
                    // domain test, so a root-relative path is judged by the page's host.
                    string url = Static_Config.web.ConvertUrl(img_nodes[i].GetAttributeValue("src", ""), res.ResUrl);

                    // Each image counts either as external or as own-domain; the folder-date check
                    // only runs for own-domain images, while the width probe below runs for both
                    // kinds.
                    if (IsNoOurUrl(url))
                    {
                        arr_wz.Add(new JObject { { "errType", "wz_url" }, { "errType2", "uri" }, { "uri", url }, { "msg", "使用外站图片" } });
                    }
                    else
                    {
                        // Own upload paths are expected to end in year/MMDD/file; e.g.
                        // ".../2021/0315/a.jpg" gives year "2021" and month "0315", which is
                        // parsed as 2021-03-15. Paths with fewer than four segments or a
                        // non-numeric or non-four-digit folder are skipped.
                        string[] arrUrl = url.Split('/');
                        if (arrUrl.Length >= 4)
                        {
                            string month = arrUrl[arrUrl.Length - 2];
                            string year = arrUrl[arrUrl.Length - 3];
                            if (year.IsInt() && month.IsInt() && month.Length == 4)
                            {
                                // Only the first five images in the document are date-checked;
                                // later ones are only tested for domain and width.
                                if (i < 5)
                                {
                                    DateTime dt;
                                    // A failed parse leaves dt at DateTime.MinValue, which the
                                    // next test filters out.
                                    DateTime.TryParse(year + "-" + month.Substring(0, 2) + "-" + month.Substring(2, 2), out dt);
                                    if (dt != DateTime.MinValue)
                                    {
                                        // An image whose folder date is more than 600 days old is
                                        // reported with its age in whole days; e.g. a folder dated
                                        // 700 days ago gives a message built around 700.
                                        if (dt.AddDays(600) < DateTime.Now)
                                        {
                                            arr_out_date.Add(new JObject { { "errType", "img" }, { "errType2", "uri" }, { "uri", url }, { "text", "图片" + (i + 1) }, { "title", dt.ToDateWeekStr() }, { "msg", "超" + ((DateTime.Now - dt).TotalDays).ToNString("0") + "天没更新" } });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (img_limit_width != -1)
                    {
                        // Each image is downloaded through the LoadPic extension with a 10000
                        // timeout; a null result skips the width test, and a loaded image is
                        // disposed right after measuring.
                        Image img = url.LoadPic("", 10000);
                        if (img != null)
                        {
                            if (img.Width > img_limit_width)
                            {
                                arr.Add(new JObject { { "errType", "img" }, { "errType2", "img_limit_size" }, { "img_url", url }, { "img_width", img.Width }, { "img_height", img.Height }, { "msg", "图片超宽" } });
                            }
                            img.Dispose();
                        }
                    }
                }
                // Body images can produce three separate findings, over-wide, external and stale,
                // each carrying the total image count as imgcount.
                if (arr.Count > 0)
                {
                    JObject errInfo = new JObject { { "errType", "img" }, { "msg", "图片超宽" }, { "imgcount", img_nodes.Count }, { "datas", arr } };
                    re.ScoreList.Add(new ScoreInfo() { Title = "图片问题", ScoreJson = errInfo.ToString(), ScoreName = "图片超宽", RuleId = 219 });

                }
                if (arr_wz.Count > 0)
                {
                    JObject errInfo = new JObject { { "errType", "img" }, { "msg", "使用外站图片" }, { "imgcount", img_nodes.Count }, { "datas", arr_wz } };
                    re.ScoreList.Add(new ScoreInfo() { Title = "图片问题", ScoreJson = errInfo.ToString(), ScoreName = "使用外站图片", RuleId = 228 });
                }
                if (arr_out_date.Count > 0)
                {
                    JObject errInfo = new JObject { { "errType", "img" }, { "msg", "图片超期未更新" }, { "imgcount", img_nodes.Count }, { "datas", arr_out_date } };
                    re.ScoreList.Add(new ScoreInfo() { Title = "图片问题", ScoreJson = errInfo.ToString(), ScoreName = "图片超期未更新", RuleId = -1 });
                }
            }
            // Preview images are checked for every site id except three; for those three only the
            // listed category ranges are checked and every other category skips the preview check.
            bool noCheckPreviewImgs = false;
            if (Did == DidAPI.DidEnum.g3H3)
            {
                if (res.CatId >= 77 && res.CatId <= 89 || res.CatId == 317)//3H3模拟器
                {
                }
                else if (res.CatId >= 91 && res.CatId <= 103)//3H3模拟机（新）
                {
                }
                else
                {
                    noCheckPreviewImgs = true;
                }
            }
            else if (Did == DidAPI.DidEnum.gPelneDex)
            {
                if (res.CatId >= 208 && res.CatId <= 217 || res.CatId == 395)
                {
                }
                else if (res.CatId >= 219 && res.CatId <= 229 || res.CatId >= 396 && res.CatId <= 404)
                {
                }
                else
                {
                    noCheckPreviewImgs = true;
                }
            }
            else if (Did == DidAPI.DidEnum.gMileDex)
            {
                if (res.CatId == 190)
                {

                }
                else if (res.CatId == 177)
                {

                }
                else
                {
                    noCheckPreviewImgs = true;
                }
            }
            //预览图
            if (!noCheckPreviewImgs)
            {
                // An empty preview list is a single finding; otherwise each entry is checked on
                // its own.
                if (res.PreviewImgs.Count == 0)
                {
                    JArray arr = new JArray() { new JObject { { "errType", "img" }, { "errType2", "msg" }, { "imgcount", 0 }, { "msg", "未上传预览图" } } };
                    JObject errInfo = new JObject { { "errType", "img" }, { "msg", "未上传预览图" }, { "datas", arr } };
                    re.ScoreList.Add(new ScoreInfo() { Title = "图片问题", ScoreJson = errInfo.ToString(), ScoreName = "未上传预览图", RuleId = 218 });
                }
                else
                {
                    JArray arr = new JArray();
                    JArray arr_img_limit_size = new JArray();
                    JArray arr_wz = new JArray();
                    for (int i = 0; i < res.PreviewImgs.Count; i++)
                    {
                        string url = res.PreviewImgs[i].Trim();
                        // A blank entry counts as a missing upload at its 1-based position and
                        // gets no further checks.
                        if (url.Length == 0)
                        {
                            arr.Add(new JObject { { "errType", "img" }, { "errType2", "msg" }, { "img_url", url }, { "msg", "第" + (i + 1).ToString() + "张预览图未传" } });
                            continue;
                        }
                        else
                        {
                            // Protocol-relative URLs get https only for miledex.cn and http
                            // everywhere else.
                            if (url.StartsWith("//"))
                            {
                                if (url.IndexOfEx("miledex.cn") >= 0)
                                {
                                    url = "https:" + url;
                                }
                                else
                                {
                                    url = "http:" + url;
                                }
                            }
                            // For one site, a preview value without an http scheme is taken as a
                            // path under its upload host.
                            if (Did == DidAPI.DidEnum.g87G && !url.StartsWith("http"))
                            {
                                url = "http://pic.soldavel.com/upload/" + url;
                            }
                            // Preview width is probed only for one site id, using the same limit
                            // as body images; a non-positive limit skips it.
                            if (Did == DidAPI.DidEnum.g3H3)
                            {
                                var img = url.LoadPic("", 10000);
                                if (img != null)
                                {
                                    if (img_limit_width > 0)
                                    {
                                        if (img.Width > img_limit_width)
                                        {
                                            arr_img_limit_size.Add(new JObject { { "errType", "img" }, { "errType2", "img_limit_size" }, { "img_url", url }, { "img_width", img.Width }, { "img_height", img.Height }, { "msg", "图片超宽" } });
                                        }
                                    }
                                    img.Dispose();
                                }
                            }
                            // Because the scheme and path rewrites above run first, a bare path
                            // rewritten onto the upload host is judged as an own-domain URL.
                            if (IsNoOurUrl(url))
                            {
                                arr_wz.Add(new JObject { { "errType", "wz_url" }, { "errType2", "uri" }, { "uri", url }, { "msg", "预览图使用外站图片" } });
                            }
                        }
                    }

                    // Preview findings reuse rule ids 228, 218 and 219 from the body image checks,
                    // with imgcount set to the preview list length.
                    if (arr_wz.Count > 0)
                    {
                        JObject errInfo = new JObject { { "errType", "img" }, { "msg", "预览图使用外站图片" }, { "imgcount", res.PreviewImgs.Count }, { "datas", arr_wz } };
                        re.ScoreList.Add(new ScoreInfo() { Title = "图片问题", ScoreJson = errInfo.ToString(), ScoreName = "预览图使用外站图片", RuleId = 228 });
                    }

                    if (arr.Count > 0)
                    {
                        JObject errInfo = new JObject { { "errType", "img" }, { "msg", "预览图未传" }, { "imgcount", res.PreviewImgs.Count }, { "datas", arr } };
                        re.ScoreList.Add(new ScoreInfo() { Title = "图片问题", ScoreJson = errInfo.ToString(), ScoreName = "预览图未传", RuleId = 218 });
                    }
                    if (arr_img_limit_size.Count > 0)
                    {
                        JObject errInfo = new JObject { { "errType", "img" }, { "msg", "图片超宽" }, { "imgcount", res.PreviewImgs.Count }, { "datas", arr_img_limit_size } };
                        re.ScoreList.Add(new ScoreInfo() { Title = "图片问题", ScoreJson = errInfo.ToString(), ScoreName = "预览图超宽", RuleId = 219 });
                    }
                }
            }
            //超链
            HtmlNodeCollection a_nodes = htmlDoc.DocumentNode.SelectNodes("//a");
            if (a_nodes != null && a_nodes.Count > 0)
            {
                JArray arr = new JArray();
                JArray arr2 = new JArray();
                string sitePattern = DidAPI.GetSiteUrl(Did).Replace("www", "*").Replace("http://", "").Replace("https://", "");
                for (int i = 0; i < a_nodes.Count; i++)
                {
                    // rel must equal "nofollow" or "external nofollow" exactly after trimming; any
                    // other spelling or word order counts as missing.
                    string rel = a_nodes[i].GetAttributeValue("rel", "").Trim();
                    string href = Static_Config.web.ConvertUrl(a_nodes[i].GetAttributeValue("href", ""), res.ResUrl);

                    if (href.IndexOfEx("/index.php?") >= 0)//放了后台地址
                    {
                        arr2.Add(new JObject { { "errType", "a" }, { "errType2", "uri" }, { "uri", href }, { "msg", "放了待审/后台地址" } });
                    }
                    // A link without that rel is reported when its resolved href does not match
                    // the site pattern; links carrying it are never reported under this rule,
                    // whatever their target.
                    if (rel != "nofollow" && rel != "external nofollow")
                    {
                        if (!href.IsMatchStr(sitePattern))
                        {
                            arr.Add(new JObject { { "errType", "a" }, { "errType2", "uri" }, { "uri", href }, { "msg", "外站未加nofollow" } });
                        }
                    }
                }
                if (arr.Count > 0)
                {
                    JObject errInfo = new JObject { { "errType", "a" }, { "msg", "超链错误" }, { "acount", a_nodes.Count }, { "datas", arr } };
                    re.ScoreList.Add(new ScoreInfo() { Title = "超链问题", ScoreJson = errInfo.ToString(), ScoreName = "外站未加nofollow", RuleId = 216 });
                }
                if (arr2.Count > 0)
                {
                    JObject errInfo = new JObject { { "errType", "a" }, { "msg", "放了待审/后台地址" }, { "acount", a_nodes.Count }, { "datas", arr2 } };
                    re.ScoreList.Add(new ScoreInfo() { Title = "超链问题", ScoreJson = errInfo.ToString(), ScoreName = "放了待审/后台地址", RuleId = 207 });
                }
            }
            //图片
            if (res.ResIconUrl.Length > 0)
            {
                // A non-empty icon URL must be on an own domain and load as an image of exactly
                // 120×120 pixels; an empty icon URL is reported as missing in the else branch.
                if (IsNoOurUrl(res.ResIconUrl))
                {
                    JArray arr = new JArray() { new JObject { { "errType", "icon" }, { "errType2", "uri" }, { "msg", "图标使用外站地址" }, { "uri", res.ResIconUrl } } };
                    JObject errInfo = new JObject { { "errType", "icon" }, { "msg", "图标使用外站地址" }, { "datas", arr } };
                    re.ScoreList.Add(new ScoreInfo() { Title = "图标错误", ScoreJson = errInfo.ToString(), ScoreName = "图标使用外站地址", RuleId = 228 });
                }
                else
                {
                    // If the first load fails, a HEAD request without redirects decides whether to
                    // retry: any status other than 404 leads to a two-second pause and one more
                    // load attempt.
                    Image img = res.ResIconUrl.LoadPic("", 10000);
                    if (img == null)
                    {
                        QuickWeb web = new QuickWeb();
                        web.AllowAutoRedirect = false;
                        var reHead = web.Head(res.ResIconUrl);
                        if (reHead.StatusCode != System.Net.HttpStatusCode.NotFound)
                        {
                            System.Threading.Thread.Sleep(2000);
                            img = res.ResIconUrl.LoadPic("", 10000);
                        }
                    }
                    if (img != null)
                    {
                        // For one site, two lists of category ids are exempt from the 120×120
                        // rule; ids are wrapped in commas on both sides so that e.g. 3 cannot
                        // match inside 30.
                        if (img.Width != 120 || img.Height != 120)
                        {
                            bool isok = true;
                            if (Did == DidAPI.DidEnum.g3H3)
                            {
                                if (",28,29,35,30,31,32,33,34,36,37,40,41,39,38,325,".IndexOfEx("," + res.CatId.ToString() + ",") >= 0)
                                {
                                    isok = false;
                                }
                                if (",42,43,44,45,46,47,".IndexOfEx("," + res.CatId.ToString() + ",") >= 0)
                                {
                                    isok = false;
                                }
                            }
                            if (isok)
                            {
                                JArray arr = new JArray() { new JObject { { "errType", "icon" }, { "errType2", "img_limit_size" }, { "img_width", img.Width }, { "img_height", img.Height }, { "msg", "图标大小错误" }, { "img_url", res.ResIconUrl } } };
                                JObject errInfo = new JObject { { "errType", "icon" }, { "msg", "图标大小错误" }, { "datas", arr } };
                                re.ScoreList.Add(new ScoreInfo() { Title = "地址错误", ScoreJson = errInfo.ToString(), ScoreName = "图标大小错误", RuleId = 217 });
                            }
                        }
                        img.Dispose();
                    }
                    else
                    {
                        // Still null after the optional retry, so the icon is reported as missing
                        // or wrong.
                        JArray arr = new JArray() { new JObject { { "errType", "icon" }, { "errType2", "uri" }, { "msg", "图标未传/传错" }, { "uri", res.ResIconUrl } } };
                        JObject errInfo = new JObject { { "errType", "icon" }, { "msg", "图标未传/传错" }, { "datas", arr } };
                        re.ScoreList.Add(new ScoreInfo() { Title = "图标错误", ScoreJson = errInfo.ToString(), ScoreName = "图标未传/传错", RuleId = 179 });
                    }
                }
            }
            else
            {
                JArray arr = new JArray() { new JObject { { "errType", "icon" }, { "errType2", "uri" }, { "msg", "图标未传/传错" }, { "uri", res.ResIconUrl } } };
                JObject errInfo = new JObject { { "errType", "icon" }, { "msg", "图标未传/传错" }, { "datas", arr } };
                re.ScoreList.Add(new ScoreInfo() { Title = "地址错误", ScoreJson = errInfo.ToString(), ScoreName = "图标未传/传错", RuleId = 179 });
            }
            // Length counts the visible characters of the decoded plain text of the whole body, so
            // tags and entities do not add to it; 300 or fewer is reported.
            string newContent = System.Web.HttpUtility.HtmlDecode(htmlDoc.DocumentNode.InnerText).Trim();
            int len = StrCount.GetLength(newContent).VisibleTotalCount;
            if (len <= 300)
            {
                JArray arr = new JArray() { new JObject { { "errType", "content" }, { "errType2", "msg" }, { "msg", "内容长度小于等于300字" }, { "len", len } } };
                JObject errInfo = new JObject { { "errType", "content" }, { "msg", "内容长度小于等于300字" }, { "datas", arr } };
                re.ScoreList.Add(new ScoreInfo() { Title = "内容错误", ScoreJson = errInfo.ToString(), ScoreName = "内容长度小于等于300字", RuleId = 222 });
            }
            // Collects leftover formatting from pasted pages; internal_add_ex_format reads htmlDoc
            // and appends to this array through the closure.
            JArray arr_format_err = new JArray();
            // Each call selects nodes by xpath and adds one entry per node found, except where the
            // p and tbody rules below accept a node; every other node kind found is reported
            // without further tests.
            void internal_add_ex_format(string nodename, string msg, string xpath)
            {
                HtmlNodeCollection div_nodes = htmlDoc.DocumentNode.SelectNodes(xpath);
                if (div_nodes != null && div_nodes.Count > 0)
                {
                    for (int i = 0; i < div_nodes.Count; i++)
                    {
                        if (nodename == "p")
                        {
                            // The trailing semicolon is trimmed first so "a:1;" splits into one
                            // declaration; a p with at most one declaration is accepted, as is any
                            // p whose parent is a td.
                            string[] arrStyle = div_nodes[i].GetAttributeValue("style", "").TrimEnd(';').Split(';');
                            if (arrStyle.Length > 1)
                            {
                                bool isErr = false;
                                if (div_nodes[i].ParentNode != null && div_nodes[i].ParentNode.Name == "td")
                                {
                                    continue;
                                }
                                for (int j = 0; j < arrStyle.Length; j++)
                                {
                                    string[] kv = arrStyle[j].Split(':');
                                    if (kv.Length >= 1)
                                    {
                                        // Declaration names are matched whole against the list by
                                        // wrapping them in semicolons; e.g.
                                        // "text-align:center;color:red" contains names outside the
                                        // list and is reported, while "PADDING-TOP:5px;MARGIN:0"
                                        // is accepted.
                                        if (";PADDING-BOTTOM;PADDING-TOP;PADDING-LEFT;PADDING-RIGHT;MARGIN;".IndexOfEx(";" + kv[0].Trim() + ";") < 0)
                                        {
                                            isErr = true;
                                        }
                                    }
                                    else
                                    {
                                        isErr = true;
                                    }
                                }
                                if (!isErr)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        if (nodename == "tbody"&& div_nodes[i].ParentNode != null && div_nodes[i].ParentNode.Name == "table")
                        {
                            //tbody可以嵌套在table里面
                            continue;
                        }
                        // nodetxt keeps only the opening tag, rebuilt from the text between the
                        // first < and >.
                        arr_format_err.Add(new JObject { { "errType", "format" }, { "errType2", "format" }, { "node", nodename }, { "nodetxt", "<" + div_nodes[i].OuterHtml.GetStr("<", ">") + ">" }, { "msg", msg } });
                    }
                }
            }
            // The p xpath already excludes empty styles and the exact value "text-align: center;",
            // and span nodes are only selected for font-family or text-indent styles.
            internal_add_ex_format("div", "源码包含div节点", "//div");
            internal_add_ex_format("h2", "源码包含h2节点", "//h2");
            internal_add_ex_format("body", "源码包含body节点", "//body");
            internal_add_ex_format("tbody", "源码包含tbody节点", "//tbody");
            internal_add_ex_format("html", "源码包含html节点", "//html");
            internal_add_ex_format("p", "源码p标签包含style属性", "//p[@style!='' and @style!='text-align: center;']");
            internal_add_ex_format("span", "源码span标签的style属性包含多余内容", "//span[contains(@style,'font-family') or contains(@style,'text-indent')]");

            // Up to three findings across all node kinds are tolerated; e.g. three stray div tags
            // add nothing, and a fourth finding of any kind adds the whole list.
            if (arr_format_err.Count > 3)
            {
                JObject errInfo = new JObject { { "errType", "format" }, { "msg", "外站格式未清除" }, { "datas", arr_format_err } };
                re.ScoreList.Add(new ScoreInfo() { Title = "内容错误", ScoreJson = errInfo.ToString(), ScoreName = "外站格式未清除", RuleId = 223 });
            }
            // These flags are -1 for miledex/fenlebex records, so those records never return
            // here.
            if (res.IsSubscribe == 1 || res.IsStopGm == 1)//订阅或预约跳过检查
            {
                return re;
            }
            // The download address is only checked when the caller asks for it; everything below
            // can make several network calls and one database query.
            if (!NoCheckDownUrl)
            {
                // Known download hosts are rewritten to alternative hosts before probing; each
                // replacement is a plain text substitution anywhere in the URL.
                string downurl = res.DownUrl.Replace("down1.pelnedex.com", "xzq.pelnedex.com");
                downurl = downurl.Replace("az1.pelnedex.com", "xzq.pelnedex.com");
                downurl = downurl.Replace("th1.zaldatix.com", "t1xzq.zaldatix.com").Replace("soft1.zaldatix.com", "s1xzq.zaldatix.com").Replace("ay1.zaldatix.com", "fday1.zaldatix.com").Replace("ay1.melvotor.com:3000", "fday1.zaldatix.com");
                downurl = downurl.Replace("down1.miledex.cn", "down1no.miledex.cn").Replace("az1.miledex.cn", "db.miledex.cn");
                // An address ending in the resource id is resolved with one HEAD request without
                // redirects, and that response's RedirectUrl replaces downurl.
                if (downurl.EndsWith(res.ResId))
                {
                    QuickWeb web2 = new QuickWeb();
                    web2.AllowAutoRedirect = false;
                    var head = web2.Head(downurl);
                    downurl = head.RedirectUrl;
                }

                // isHeZuo marks a partnered or automated download that the existence and size
                // checks below skip; it can only become true when CheckAutoUpUrl is false.
                string[] downurl_parts = downurl.Split('/');
                //检测是不是合作的，合作的链接就不再检查了
                bool isHeZuo = false;

                //不检查自动更新的情况
                if (CheckAutoUpUrl == false)
                {
                    //修改过的地址就跳过检查
                    if (downurl_parts.Length >= 5)
                    {
                        // e.g. an address ending in /123/45/6 has three integer tail segments and
                        // sets the flag; at least five slash-separated parts are needed.
                        string month = downurl_parts[downurl_parts.Length - 1];
                        string day = downurl_parts[downurl_parts.Length - 2];
                        string id = downurl_parts[downurl_parts.Length - 3];
                        if (month.IsInt() && day.IsInt() && id.IsInt())
                        {
                            isHeZuo = true;
                        }
                    }
                    if (!isHeZuo)
                    {
                        //合作表有数据的情况就跳过检查
                        HtCooper hc = new HtCooper();
                        // The cooperation list is queried first; only when it is empty are the
                        // backup addresses parsed, and a parse failure there is swallowed so the
                        // flag stays false.
                        var cooper = hc.CooperListByResId(Did, res.ResId.ToInt());
                        if (cooper.List.Count > 0)
                        {
                            isHeZuo = true;
                        }
                        else//多下载地址的情况
                        {
                            try
                            {
                                // DownAddress holds the raw JSON text of the download address
                                // list; any entry with hezuo above 0 sets the flag and ends the
                                // scan.
                                JArray arr_backup = JArray.Parse(res.DownAddress);
                                for (int j = 0; j < arr_backup.Count; j++)
                                {
                                    if (arr_backup[j].GetJsonValue("hezuo", 0) > 0)
                                    {
                                        isHeZuo = true;
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    //合作表没有数据的情况，要看自动更新表
                    if (!isHeZuo)
                    {
                        // Last source: an enabled autoupdate_task row for this site id and
                        // resource id; Free is called whether or not the connection opened.
                        ryCommonDb.IDbInterface db = Static_Config.MySQLDataProvider;

                        if (db.ConnDb(Static_Config.Process_MySQLCon) == 1)
                        {
                            using (var dt2 = db.ReadData("select * from autoupdate_task where Did=" + ((int)Did) + " and ResId=" + res.ResId.ToInt() + " and Enabled=1"))
                            {
                                if (dt2.HaveData())
                                {
                                    isHeZuo = true;
                                }
                            }
                        }
                        db.Free();
                    }
                }
                // Own-domain addresses get an uskey signature and a time parameter appended,
                // joined with & when a query string is already present and with ? otherwise.
                if (!IsNoOurUrl(downurl))
                {
                    if (downurl.IndexOfEx("?") > 0)
                    {
                        downurl += "&";
                    }
                    else
                    {
                        downurl += "?";
                    }

                    DateTime dt = DateTime.Now;
                    // key_time is the current time floored to a five-minute boundary; e.g.
                    // 10:37:42.500 loses 2 minutes, 42 seconds and 500 ms and becomes
                    // 10:35:00.000, so keys made within the same window match. The time parameter
                    // itself uses the unrounded current time.
                    var dt2 = dt.AddMinutes(-dt.Minute % 5);
                    dt2 = dt2.AddSeconds(-dt.Second);
                    dt2 = dt2.AddMilliseconds(-dt.Millisecond);
                    long key_time = dt2.ToInt64();
                    downurl += "uskey=" + MD5Sha1.GetMD5("YOUR_USKEY_SALT" + key_time.ToString()) + "&time=" + DateTime.Now.ToInt64().ToString();
                }
                //这个不能放在不是我们的域名里面
                if (!isHeZuo)
                {
                    // The test passes for a record created within the last 20 days or for any
                    // non-empty address.
                    if (res.CreateTime >= DateTime.Now.AddDays(-20).ToInt64()|| downurl.Length>0)
                    {
                        // App-store links are fetched with redirects and 10-second timeouts; only
                        // a 404 is reported, and the method returns afterwards either way, so no
                        // size check follows.
                        if (downurl.IndexOfEx(".apple.com") >= 0)
                        {
                            HttpHelper http = new HttpHelper();
                            HttpItem item = new HttpItem()
                            {
                                URL = downurl,//URL     必需项  
                                UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:18.0) Gecko/20100101 Firefox/18.0",
                                Allowautoredirect = true, Timeout = 10000, ReadWriteTimeout = 10000
                            };
                            var rt = http.GetHtml(item);
                            if (rt.StatusCode == HttpStatusCode.NotFound)
                            {
                                JArray arr = new JArray() { new JObject { { "errType", "down" }, { "errType2", "uri" }, { "msg", "苹果应用市场已删除该软件" }, { "uri", downurl } } };
                                JObject errInfo = new JObject { { "errType", "down" }, { "msg", "苹果应用市场已删除该软件" }, { "datas", arr } };
                                re.ScoreList.Add(new ScoreInfo() { Title = "地址错误", ScoreJson = errInfo.ToString(), ScoreName = "苹果应用市场已删除该软件", RuleId = 221 });
                            }
                            return re;
                        }
                        // Cloud-drive links are handled the same way: one GET, a finding only on
                        // 404, then return without the size check.
                        if (downurl.IndexOfEx(".123pan.com") >= 0 || downurl.IndexOfEx("://pan.baidu.com") >= 0 || downurl.IndexOfEx("/pan.quark.cn/") >= 0 || downurl.IndexOfEx("/www.123684.com/") >= 0)
                        {
                            var re_head = Static_Config.web.Get(downurl);
                            if (re_head.StatusCode == HttpStatusCode.NotFound)
                            {
                                JArray arr = new JArray() { new JObject { { "errType", "down" }, { "errType2", "uri" }, { "msg", "对方网盘已删除该软件" }, { "uri", downurl } } };
                                JObject errInfo = new JObject { { "errType", "down" }, { "msg", "对方网盘已删除该软件" }, { "datas", arr } };
                                re.ScoreList.Add(new ScoreInfo() { Title = "地址错误", ScoreJson = errInfo.ToString(), ScoreName = "对方网盘已删除该软件", RuleId = 221 });
                            }

                            return re;
                        }

                        long downsize = 0;

                        int nowTry = 0;
                        // fileSize is the page-stated size in KB, since FileSize holds bytes.
                        long fileSize = res.FileSize / 1024;

                        bool isUsetUrl = false;
                        // Probes the real size up to CheckUrlRetryCount times, one second apart,
                        // while the result is 0 or less; a count of 1 or less still makes exactly
                        // one attempt.
                        do
                        {
                            string finalUrl;
                            if (nowTry > 0)
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                            nowTry++;
                            // Own-domain addresses are probed with the site's base URL as the
                            // second argument and all others with a search engine homepage; below,
                            // a result of -1 is treated as file not found.
                            downsize = WebGet.GetFileSize(downurl, downurl.IndexOfEx(".soldavel.com") >= 0 || downurl.IndexOfEx(".pelnedex.com") >= 0 || downurl.IndexOfEx(".fenlebex.com") >= 0 ? homeUrl : "https://www.baidu.com", out finalUrl);
                            if (downsize == -1 && downurl.IndexOfEx("https") == 0)//404可能是不支持https才导致的,去掉判断
                            {
                                downsize = WebGet.GetFileSize(downurl.Replace("https://", "http://"), homeUrl, out finalUrl);
                            }
                            //如果返回外站地址，而且大小小于10M，则可以跳过
                            if (finalUrl.IndexOfEx("http") >= 0 && downsize < 10485760)
                            {
                                // e.g. an address whose final URL is a 5 MB file on another domain
                                // sets isUsetUrl and stops probing; at 10485760 bytes (10 MB) or
                                // more the size is still compared.
                                if (finalUrl.IndexOfEx(".soldavel.com") < 0 && finalUrl.IndexOfEx(".pelnedex.com") < 0 && finalUrl.IndexOfEx(".miledex.cn") < 0 && finalUrl.IndexOfEx(".fenlebex.com") < 0)
                                {
                                    isUsetUrl = true;//外站地址，不是己方域名，就可以跳过检查
                                    break;
                                }
                            }
                            if (nowTry >= CheckUrlRetryCount)
                            {
                                //不再遍历试了
                                break;
                            }
                        } while (downsize <= 0);
                        // With noCheckOutUrl set, a small file served from another domain ends the
                        // whole check here.
                        if (isUsetUrl && noCheckOutUrl)
                        {
                            return re;
                        }
                        if (downsize == -1)//找不是文件，错误
                        {
                            string fileurl = res.DownUrl;
                            string fileurl1 = fileurl;
                            int qp = fileurl.IndexOfEx("?");
                            if (qp > 0)
                            {
                                fileurl1 = fileurl.Substring(0, qp);
                            }
                            if (fileurl1.EndsWith(".apk", StringComparison.OrdinalIgnoreCase))
                            {
                                qp = fileurl1.LastIndexOf("/");
                                fileurl1 = fileurl1.Substring(qp + 1);
                            }
                            JArray arr = new JArray() { new JObject { { "errType", "down" }, { "errType2", "uri" }, { "text", fileurl1 }, { "msg", "下载地址错误,找不到文件" }, { "uri", res.DownUrl } } };
                            JObject errInfo = new JObject { { "errType", "down" }, { "msg", "下载地址错误,找不到文件" }, { "datas", arr } };
                            re.ScoreList.Add(new ScoreInfo() { Title = "地址错误", ScoreJson = errInfo.ToString(), ScoreName = "下载地址错误,找不到文件", RuleId = isHeZuo ? 0 : 221 });
                        }
                        else
                        {
                            try
                            {
                                // File names ending in _pan or _tt, with hyphens counted as
                                // underscores, and .torrent addresses are not size-checked; Path
                                // errors on unusual URLs are swallowed so the remaining checks
                                // still run.
                                string fileName = Path.GetFileNameWithoutExtension(downurl).Replace("-", "_");
                                if (fileName.EndsWith("_pan", StringComparison.OrdinalIgnoreCase))
                                {
                                    return re;
                                }
                                if (fileName.EndsWith("_tt", StringComparison.OrdinalIgnoreCase))
                                {
                                    return re;
                                }
                                if (Path.GetExtension(downurl).ToLower() == ".torrent")
                                {
                                    return re;
                                }
                            }
                            catch
                            {
                            }
                            // The same category list that is exempt from the icon size rule also
                            // skips the size comparison for that site.
                            if (Did == DidAPI.DidEnum.g3H3)
                            {
                                if (",28,29,35,30,31,32,33,34,36,37,40,41,39,38,325,".IndexOfEx("," + res.CatId.ToString() + ",") >= 0)
                                {
                                    return re;
                                }
                            }
                            //检测大小的合理性
                            long downsize_kb = downsize / 1024;
                            // Tolerance grows with the real size: up to 1024 KB difference always
                            // passes; at 1 GB or more under 200 MB passes; at 500 MB under 50 MB;
                            // at 20 MB or more under 10 MB; at 15000 KB under 5120 KB. E.g. a page
                            // size of 300 MB against a real 310 MB differs by 10240 KB, not under
                            // the 10240 KB limit, so it is reported.
                            long diff = Math.Abs(downsize_kb - fileSize);//文件相差1M的情况认为正常
                            if (diff > 1024)
                            {
                                if (downsize_kb >= 1024 * 1024 && diff < 1024 * 200)
                                {

                                }
                                else
                                {
                                    if (downsize_kb >= 1024 * 500 && diff < 1024 * 50)
                                    {

                                    }
                                    else if (downsize_kb >= 1024 * 100 && diff < 1024 * 10)
                                    {

                                    }
                                    else if (downsize_kb >= 1024 * 20 && diff < 1024 * 10)
                                    {

                                    }
                                    else if (downsize_kb >= 15000 && diff < 5120)
                                    {

                                    }
                                    else
                                    {
                                        // For one site, records older than a fixed CreateTime
                                        // cutoff whose real size is under 1 MB are skipped.
                                        if (Did == DidAPI.DidEnum.gPelneDex)
                                        {
                                            //2023年1月1日以前的大小异常的跳过，这时都是没有大小的文件
                                            if (res.CreateTime < 1672502400 && downsize_kb < 1024)
                                            {
                                                return re;
                                            }
                                        }
                                        // realsize is in bytes and htmlsize converts the page size
                                        // back to bytes; the HTML message additionally shows the
                                        // real size in KB.
                                        JArray arr = new JArray() { new JObject { { "errType", "down_size" }, { "errType2", "down_size" }, { "msg", "页面大小与实际大小相差太大" }, { "realsize", downsize }, { "htmlsize", fileSize * 1024 }, { "uri", downurl } } };
                                        JObject errInfo = new JObject { { "errType", "down_size" }, { "msg", "页面大小与实际大小相差太大" }, { "datas", arr } };
                                        // For one site id the message adds a link carrying the
                                        // resource id and the measured byte size so the size can
                                        // be corrected from it.
                                        string text = "<span style=\"color:#e53333;\">[" + HttpUtility.HtmlEncode(res_name) + "]</span>大小与实际大小相差太大。页面大小:" + (fileSize * 1024).GetFileSizeStr() + ";实际大小:" + downsize.GetFileSizeStr() + "(" + downsize_kb + "KB)" + edit_gm_html + (Did == DidAPI.DidEnum.fgTaoGo ? "&nbsp;&nbsp;&nbsp;<a target=\"_blank\" title=\"点击可直接修改大小\" href=\"http://fs/id=" + res.ResId + "/size=" + downsize + "/\">修改大小</a>" : "");
                                        re.ScoreList.Add(new ScoreInfo() { Title = "大小错误", MsgHtml = text, ScoreJson = errInfo.ToString(), ScoreName = "大小与实际大小相差太大", RuleId = isHeZuo ? 0 : 220 });
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return re;
        }
        /// <summary>
        /// Rebuilds, as HTML text, what comes before end_node: starting at start_node, or at the
        /// document's first child when it is null, it walks siblings, appends text nodes and
        /// childless elements as they are, and for elements with children appends a shallow clone
        /// whose inner HTML is the recursive result for its children. Comments and other node types
        /// are left out, and each sibling walk stops at end_node.
        /// </summary>
        static string get_node(HtmlNode start_node, HtmlNode end_node, ref HtmlAgilityPack.HtmlDocument htmlDoc)
        {
            string out_html = "";
            var node = start_node == null ? htmlDoc.DocumentNode.FirstChild : start_node;
            while (node != null)
            {
                if (node.NodeType == HtmlNodeType.Element)
                {
                    if (node == end_node)
                    {
                        break;
                    }
                    else
                    {
                        if (node.HasChildNodes)
                        {
                            // CloneNode(false) copies the tag and attributes without children, so
                            // setting InnerHtml on the copy leaves the original tree unchanged.
                            HtmlNode copy = node.CloneNode(false);
                            copy.InnerHtml = get_node(node.FirstChild, end_node, ref htmlDoc);
                            out_html += copy.OuterHtml;
                        }
                        else
                        {
                            out_html += node.OuterHtml;
                        }
                    }
                }
                else if (node.NodeType == HtmlNodeType.Text)
                {
                    out_html += node.OuterHtml;
                }
                node = node.NextSibling;
            }
            return out_html;
        }
        //取下面的一个有效节点
        internal static HtmlNode GetNextNode(HtmlNode node)
        {
            // Skips siblings that are not elements and whose trimmed inner HTML is empty, such as
            // whitespace text; returns the first element or the first non-blank text or other
            // node, or null when the siblings run out.
            HtmlNode node2 = node.NextSibling;
            while (node2 != null)
            {
                if (node2.NodeType != HtmlNodeType.Element)
                {
                    if (node2.InnerHtml.Trim().Length == 0)
                    {
                        node2 = node2.NextSibling;
                        continue;
                    }
                    else
                    {
                        //有文本
                        return node2;
                    }
                }
                else
                {
                    return node2;
                }
            }
            return null;
        }
        internal static HtmlNode GetPreNode(HtmlNode node)
        {
            // Mirror of GetNextNode that walks backwards through PreviousSibling with the same
            // skip rule.
            HtmlNode node2 = node.PreviousSibling;
            while (node2 != null)
            {
                if (node2.NodeType != HtmlNodeType.Element)
                {
                    if (node2.InnerHtml.Trim().Length == 0)
                    {
                        node2 = node2.PreviousSibling;
                        continue;
                    }
                    else
                    {
                        //有文本
                        return node2;
                    }
                }
                else
                {
                    return node2;
                }
            }
            return null;
        }
        /// <summary>
        /// 统计关键字密度
        /// </summary>
        /// <param name="text">原文</param>
        /// <param name="key">关健字</param>
        /// <param name="text_len">原字长度，为0时自动统计，因为这个速度很慢，所以尽量最外面先计算一次</param>
        /// <returns></returns>
        public double GetKeyDensity(string text, string key, int text_len = 0)
        {
            // Returns the share of the space-free text's visible characters taken up by
            // occurrences of key, between 0 and 1; an empty key, a key with no visible characters,
            // an empty text or a key that is not found gives 0.
            if (key.Length == 0)
            {
                return 0;
            }
            // Spaces are removed from both text and key before comparing, so the key "a b" matches
            // "ab" in the text.
            string conte = text.Replace(" ", "");
            string key2 = key.Replace(" ", "").GetVisibleString(true);

            if (key2.Length == 0)
            {
                return 0;
            }
            // A caller-supplied text_len is used as is; to match what this method computes itself,
            // it should be the visible count of the text with spaces removed.
            int conte_len = text_len;
            if (text_len == 0)
            {
                CountInfo ci = conte.GetCountInfo();
                conte_len = ci.VisibleTotalCount;
            }
            if (conte_len <= 0)
            {
                return 0;
            }
            else
            {
                if (conte.IndexOfEx(key2) < 0)
                {
                    return 0;
                }
                else
                {
                    // Density is the number of visible characters lost by deleting every
                    // occurrence; e.g. text "abcabcxyz" with key "abc" has 9 visible, 3 remain
                    // after deletion, so (9-3)/9 ≈ 0.667.
                    CountInfo ci = conte.Replace(key2, "", true).GetCountInfo();
                    int contite_less_len = conte_len - ci.VisibleTotalCount;
                    return (double)contite_less_len / (double)conte_len;
                }
            }
        }

        //获取游戏 new std
        public JallaNix.TypeInfos.ResResult GetRes(DidAPI.DidEnum did, string Search_text)
        {
            // Plain text search with an empty type list, which is SearchMode 1 (title, page title
            // and soft name together).
            return GetRes(did, Search_text, "");
        }

        //获取游戏，根据软件名
        public JallaNix.TypeInfos.ResResult GetResBySoftName(DidAPI.DidEnum did, string Search_text)
        {

            // SearchMode 2 sends only the softname field.
            return GetRes(did, Search_text, 2, "");
        }
        //获取游戏，根据软件名
        public JallaNix.TypeInfos.ResResult GetResBySoftName(int did, string Search_text)
        {
            // int site ids are mapped to the enum through DidAPI.GetDid before the shared search
            // path.
            return GetRes(DidAPI.GetDid(did), Search_text, 2, "");
        }
        public JallaNix.TypeInfos.ResResult GetRes(int did, string Search_text)
        {
            // Same as the enum text overload: SearchMode 1 title search.
            return GetRes(DidAPI.GetDid(did), Search_text, 1, "");
        }
        public JallaNix.TypeInfos.ResResult GetRes(int did, int id)
        {
            // SearchMode 0 looks a record up by its numeric id.
            return GetRes(DidAPI.GetDid(did), id.ToString(), 0, "");
        }
        public JallaNix.TypeInfos.ResResult GetRes(DidAPI.DidEnum did, string Search_text, string typelist)
        {
            return GetRes(did, Search_text, 1, typelist);
        }
        public JallaNix.TypeInfos.ResResult GetRes(DidAPI.DidEnum did, int id, string typelist)
        {
            return GetRes(did, id.ToString(), 0, typelist);
        }

        /// <summary>
        /// 跳到后台的资源页面
        /// </summary>
        /// <param name="did"></param>
        /// <param name="ResId"></param>
        public void GotoHtUrl(int did, int ResId)
        {
            // Hands a Goto.aspx address on the configured web server, carrying mode=res, the
            // resource id and the site id, to RyFiles.OpenUrl.
            RyFiles.OpenUrl(Static_Config.WebServerSite + "/Goto.aspx?mode=res&id=" + ResId + "&did=" + did);
        }


        /// <summary>
        /// 判断是不是网址，
        /// </summary>
        public int IsResUrl(string Url)
        {
            // Returns a numeric id taken from the last path segment before ".htm", or 0. The text
            // between the last slash and ".htm" is converted with ToInt; when ".htm" is not after
            // the last slash, or that slash is at position 0 or missing, the initial 0 is
            // returned.
            int htmlpos = Url.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
            int pos = Url.LastIndexOf(".htm", StringComparison.OrdinalIgnoreCase);
            int id = 0;
            if (pos > htmlpos && htmlpos > 0)
            {
                id = Url.Substring(htmlpos + 1, pos - htmlpos).ToInt();
                // The directory just before the file name decides: an empty directory, a missing
                // earlier slash or a name in the exclusion list gives 0, any other directory
                // returns the id; wrapping the name in slashes makes only whole entries match.
                int last2 = Url.LastIndexOf("/", htmlpos - 1, StringComparison.OrdinalIgnoreCase);
                if (last2 > 0)
                {
                    string urlpath = Url.Substring(last2 + 1, htmlpos - last2 - 1);
                    if (urlpath.Length > 0)
                    {
                        //排除的目录
                        if ("/zixun/gl/video/info/special/zhuanji/news/mrfz/yys/fahao/".IndexOfEx("/" + urlpath + "/") >= 0)
                        {
                            return 0;
                        }
                        else
                            return id;
                    }
                    else
                        return 0;
                }
                else
                    return 0;
            }
            else
                return id;
        }

        /// <summary>
        /// 判断是不含有下载链接
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        public int IsHaveContentLink(string Url, out string Title, out HttpStatusCode StatusCode)
        {
            // Results: 1 when the page's content region contains at least one link after tag
            // blocks are removed, 0 when it has none, -1 when no content region is found, and
            // -(status) - 10000 for any non-OK status, e.g. 404 gives -10404. StatusCode is always
            // set, Title only when the page loaded.
            Title = "";
            var req = Static_Config.web.Get(Url);
            StatusCode = req.StatusCode;
            if (req.StatusCode == HttpStatusCode.OK)
            {
                HtmlAgilityPack.HtmlDocument html = new HtmlAgilityPack.HtmlDocument();
                html.LoadHtml(req.Html);

                Title = html.GetAttr("//title").Trim();
                // The content region's xpath depends on which site the URL belongs to, with a
                // generic content/qbox selector as fallback; mobile hosts are tested before their
                // desktop domain because the desktop test would also match them.
                string xpath = "//div[contains(@class,'content')] | //div[@class='qbox']";
                if (Url.IndexOfEx("soldavel.com") >= 0)
                {
                    xpath = "//div[contains(@class,'jieshao')]";
                }
                else if (Url.IndexOfEx("m.miledex.cn") >= 0 || Url.IndexOfEx("m.fenlebex.com") >= 0)
                {
                    xpath = "//div[@id='details']";
                }
                else if (Url.IndexOfEx("miledex.cn") >= 0 || Url.IndexOfEx("fenlebex.com") >= 0)
                {
                    xpath = "//article[@id='showDownlad-content']";
                }
                else if (Url.IndexOfEx("pelnedex.com") >= 0)
                {
                    xpath = "//div[@class='txt'] | //div[@class='txt-m']";
                }

                var htm = html.DocumentNode.SelectNodes(xpath);
                if (htm != null && htm.Count > 0)
                {
                    HtmlAgilityPack.HtmlDocument html2 = new HtmlAgilityPack.HtmlDocument();
                    // Only the first matching region is used, reparsed on its own so that the
                    // removals below do not touch the page document.
                    html2.LoadHtml(htm[0].InnerHtml);
                    var node_nos = html2.DocumentNode.SelectNodes("//div[@class='tagsk'] | //p[@class='tag']");
                    // Tag blocks are removed before counting so that their links do not make the
                    // page count as having content links.
                    if (node_nos != null)
                    {
                        for (int i = node_nos.Count - 1; i >= 0; i--)
                        {
                            node_nos[i].Remove();
                        }
                    }
                    var node_tags = html2.DocumentNode.SelectNodes("//a");
                    if (node_tags != null && node_tags.Count > 0)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }

                }
                else
                {
                    //落地页们不统计
                    return -1;
                }
            }
            else
            {
                return -((int)req.StatusCode) - 10000;
            }
        }
        /// <summary>
        /// 根据ID获取游戏信息
        /// </summary>
        /// <param name="did"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.ResResult GetRes(DidAPI.DidEnum did, int id)
        {
            return GetRes(did, id.ToString(), 0, "");
        }

        /// <summary>
        /// 根据包名获取游戏
        /// </summary>
        /// <param name="did"></param>
        /// <param name="pkgName"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.ResResult GetResByPkgName(DidAPI.DidEnum did, string pkgName)
        {
            return GetRes(did, pkgName, 5, "");
        }

        /// <summary>
        /// 根据包名获取游戏
        /// </summary>
        /// <param name="did"></param>
        /// <param name="pkgName"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.ResResult GetResByPkgName(int did, string pkgName)
        {
            return GetRes(DidAPI.GetDid(did), pkgName, 5, "");
        }

        /// <summary>
        /// 根据页面标题获取游戏
        /// </summary>
        /// <param name="did"></param>
        /// <param name="stitle"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.ResResult GetResBySTitle(int did, string stitle)
        {
            return GetRes(DidAPI.GetDid(did), stitle, 8, "");
        }

        //获取游戏
        public JallaNix.TypeInfos.ResResult GetRes(DidAPI.DidEnum did, string Search_text, int SearchMode, string typelist)
        {
            string site = DidAPI.GetSiteApi(did);

            return GetPhpRes(site, Search_text, SearchMode, typelist);
        }


        //获取游戏 std
        public JallaNix.TypeInfos.ResResult GetPhpRes(string site, string Search_text)
        {
            return GetPhpRes(site, Search_text, 1, "");
        }


        /// <summary>
        /// 获取自动更新的任务
        /// </summary>
        /// <param name="did"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.ResResult GetAutoUpdateRes(DidAPI.DidEnum did)
        {
            string site = DidAPI.GetSiteApi(did);

            return GetPhpRes(site, "", 4);
        }

        //获取文章更新统计

        public JallaNix.TypeInfos.DoCountInfo GetDoCount(DidAPI.DidEnum did, string userId, DateTime dt_start, DateTime dt_end)
        {
            // Returns add and edit counts per content kind for one user and time range; an unknown
            // site gives SiteUnSupport without any request.
            JallaNix.TypeInfos.DoCountInfo re = new JallaNix.TypeInfos.DoCountInfo();
            string site = DidAPI.GetSiteApi(did);
            if (site.Length == 0)
            {
                re.ErrCode = JallaNix.Common.ErrorCode.SiteUnSupport;
                re.ErrMsg = "站点不支持。";
                return re;
            }

            // The range is sent as ToInt64 values; in the reply, data key "1" holds add counts and
            // "2" edit counts, and a missing kind reads as 0.
            string post = Static_Config.web.Post(site + "/index.php?m=content&c=api&a=getTableCount", "username=" + userId + "&starttime=" + dt_start.ToInt64() + "&endtime=" + dt_end.ToInt64()).Html;

            Json_KY jk = new Json_KY(post);
            if (jk.IsOK)
            {
                re.ErrCode = Common.ErrorCode.OK;
                Json Add = new Json(jk.GetData("1"));
                Json Edit = new Json(jk.GetData("2"));

                re.News_Add = Add.GetJsonValue("news", 0);
                re.News_Edit = Edit.GetJsonValue("news", 0);
                re.Res_Add = Add.GetJsonValue("download", 0);
                re.Res_Edit = Edit.GetJsonValue("download", 0);

                re.ZhuanJi_Add = Add.GetJsonValue("zhuanji", 0);
                re.ZhuanJi_Edit = Edit.GetJsonValue("zhuanji", 0);

                re.Special_News_Add = Add.GetJsonValue("special_news", 0);
                re.Special_News_Edit = Edit.GetJsonValue("special_news", 0);
            }
            else
            {
                // A non-OK reply that still parses as JSON carries its own message; anything else
                // is reported as not JSON.
                if (jk.IsJson)
                {
                    re.ErrCode = Common.ErrorCode.OtherError;
                    re.ErrMsg = jk.Msg;
                }
                else
                {
                    re.ErrCode = Common.ErrorCode.UnJson;
                    re.ErrMsg = "不是有效的json。";
                }
            }
            return re;
        }
        private string ToStr(JToken item)
        {
            // Turns a missing JSON field into an empty string, so callers reading absent keys get
            // "" instead of null.
            if (item == null)
            {
                return "";
            }
            else
            {
                return item.ToString();
            }
        }
        public JallaNix.TypeInfos.ResResult GetRes(string site, string postData)
        {
            // Posts postData to the getDownByTitleOrSoftName action and maps each data item to a
            // ResInfo. A non-OK reply sets UnGetUrl with a message taken from the response, and
            // any exception is caught into OtherError with its message, so the method does not
            // throw.
            JallaNix.TypeInfos.ResResult re = new JallaNix.TypeInfos.ResResult();
            if (site.Length > 0)
            {
                try
                {
                    string data = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=api&a=getDownByTitleOrSoftName", postData).Html;
                    Json_KY jk = new Json_KY(data);
                    if (jk.IsOK)
                    {
                        re.Msg = jk.Msg;
                        JArray arr = jk.GetDataList();
                        for (int i = 0; i < arr.Count; i++)
                        {
                            var item = arr[i];

                            string ResIconUrl;
                            // The icon field name depends on the site: softPic for four site
                            // families, thumb for the rest.
                            if (site.IndexOfEx("miledex") >= 0 || site.IndexOfEx("fenlebex") >= 0 || site.IndexOfEx("pelnedex") >= 0 || site.IndexOfEx("zaldatix") >= 0)
                            {
                                ResIconUrl = ToStr(item["softPic"]);
                            }
                            else
                            {
                                ResIconUrl = ToStr(item["thumb"]);
                            }
                            if (ResIconUrl == null)
                            {
                                ResIconUrl = "";
                            }
                            // Protocol-relative icons get https for two site families and http for
                            // the others; anything still not starting with http becomes empty,
                            // which CheckError then reports as a missing icon.
                            if (ResIconUrl.StartsWith("//", StringComparison.OrdinalIgnoreCase))
                            {
                                if (site.IndexOfEx("miledex") >= 0 || site.IndexOfEx("fenlebex") >= 0)
                                {
                                    ResIconUrl = "https:" + ResIconUrl;
                                }
                                else
                                {
                                    ResIconUrl = "http:" + ResIconUrl;
                                }
                            }
                            if (!ResIconUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                            {
                                ResIconUrl = "";
                            }
                            List<string> Imgs = new List<string>();
                            // PreviewImg is read only when it is a JSON array; each entry's url is
                            // kept in order, empty ones included, so CheckError can count them as
                            // missing uploads by position.
                            var previewArr = item["PreviewImg"] as JArray;
                            if (previewArr != null)
                            {
                                for (int k = 0; k < previewArr.Count; k++)
                                {
                                    string url_img = ryCommon.JsonExt.GetJsonValue(previewArr[k], "url", "");
                                    // Relative preview paths on soldavel are prefixed with its
                                    // upload folder. Protocol-relative ones get https.
                                    if (site.IndexOfEx("soldavel") >= 0 && !url_img.StartsWith("http"))
                                    {
                                        url_img = "https://pic.soldavel.com/upload/" + url_img;
                                    }
                                    if (url_img.StartsWith("//"))
                                    {
                                        url_img = "https:" + url_img;
                                    }
                                    Imgs.Add(url_img);
                                }
                            }

                            // -1 means the site does not send the field; otherwise a 1 anywhere in
                            // the field's text gives 1 and anything else 0. TrueCrack uses the
                            // same test for every site.
                            int iSubscribe = -1;
                            int iStopGM = -1;
                            int TrueCrack = ToStr(item["true_crack"]).IndexOfEx("1") >= 0 ? 1 : 0;
                            // miledex/fenlebex do not send these fields, so they stay -1.
                            if (site.IndexOfEx("miledex") < 0 && site.IndexOfEx("fenlebex") < 0)
                            {
                                iSubscribe = ToStr(item["is_subscribe"]).IndexOfEx("1") >= 0 ? 1 : 0;
                                iStopGM = ToStr(item["is_stop_gm"]).IndexOfEx("1") >= 0 ? 1 : 0;
                            }
                            var check_data = item["check_data"];
                            long checkTime = 0;
                            string checkScoreName = "";
                            string checkReason = "";
                            string checkqualityType = "";
                            // Review data is optional; without it the check fields keep 0 and
                            // empty strings.
                            if (check_data != null)
                            {
                                checkTime = ryCommon.VarExtension.ToInt64(check_data["updatetime"]);
                                checkScoreName = ToStr(check_data["final_score_name"]);
                                if (checkScoreName == null)
                                {
                                    checkScoreName = "";
                                }
                                checkReason = ToStr(check_data["reason"]);
                                checkqualityType = ToStr(check_data["quality_type_str"]);
                            }
                            var content_have_url = item["content_have_url"];
                            string ResVer = ToStr(item["ver_str"]);
                            string ver = ToStr(item["version"]);
                            // ver_str is prefixed to version when present, e.g. "v" and "2.0" give
                            // "v2.0".
                            if (ResVer != null && ResVer.Length > 0)
                            {
                                ver = ResVer + ver;
                            }
                            string iosUrl = "";
                            var backups = item["downaddress"] as JArray;
                            if (backups != null)
                            {
                                // iosUrl is the first non-empty itunes_url among the download
                                // address entries.
                                for (int j = 0; j < backups.Count; j++)
                                {
                                    iosUrl = ryCommon.JsonExt.GetJsonValue(backups[j], "itunes_url", "");
                                    if (iosUrl.Length > 0)
                                    {
                                        break;
                                    }
                                }
                            }
                            // FileSize is stored in bytes: GetKBSize returns KB, so "3M" becomes
                            // 3072 × 1024. ContentHaveUrl is -1 when the field is missing.
                            re.List.Add(new ResInfo()
                            {
                                ResId = ToStr(item["id"]),
                                ResName = ToStr(item["title"]),
                                ResVer = ver,
                                ResSTitle = ToStr(item["stitle"]),
                                Keywords = ToStr(item["keywords"]),
                                PackageName = ToStr(item["package"]),
                                SoftName = ToStr(item["softname"]),
                                ResIconUrl = ResIconUrl,
                                DownUrl = ConvertUrl(ToStr(item["downurl"])),
                                IosUrl = iosUrl,
                                DownAddress = ToStr(item["downaddress"]),
                                ResDesc = ToStr(item["description"]),
                                IsSubscribe = iSubscribe,
                                IsStopGm = iStopGM,
                                TrueCrack = TrueCrack,
                                ResUrl = ConvertUrl(ToStr(item["url"])),
                                CreateTime = ryCommon.VarExtension.ToInt64(item["inputtime"]),
                                UpdateTime = ryCommon.VarExtension.ToInt64(item["updatetime"]),
                                RealUpdateTime = ryCommon.VarExtension.ToInt64(item["real_updatetime"]),
                                CreateNickName = ToStr(item["create_realname"]),
                                UpdateNickName = ToStr(item["update_realname"]),
                                CreateUserId = ryCommon.VarExtension.ToInt(item["userid"]),
                                UpdateUserId = ryCommon.VarExtension.ToInt(item["updateid"]),
                                FileSize = GetKBSize(ToStr(item["filesize"])) * 1024,
                                CatName = ToStr(item["catname"]),
                                ParentCatId = ryCommon.VarExtension.ToInt(item["parent_catid"]),
                                ParentCatName = item["parent_catname"]?.ToString(),
                                ExpMemo = ToStr(item["ExpMemo"]),
                                CatId = ryCommon.VarExtension.ToInt(item["catid"]),
                                Status = ryCommon.VarExtension.ToInt(item["status"]),
                                CheckUpdatetime = checkTime,
                                CheckFinalScoreName = checkScoreName,
                                CheckReason = checkReason,
                                CheckQualityType = checkqualityType,
                                ContentHaveUrl = content_have_url == null ? -1 : ryCommon.VarExtension.ToInt(content_have_url),
                                Content = ToStr(item["content"]),
                                UpdateLogs = ToStr(item["update_content"]),
                                Beian = ToStr(item["beian"]),
                                CompanyName = ToStr(item["company"]),
                                PreviewImgs = Imgs
                            });
                        }
                    }
                    else
                    {
                        re.ErrCode = JallaNix.Common.ErrorCode.UnGetUrl;
                        // An HTML error page is reduced to its text between "Message : " and "Need
                        // Help?"; when those markers are absent, or the reply is not HTML, the raw
                        // reply becomes the message.
                        if (data.IndexOfEx("<div") >= 0)
                        {
                            HtmlAgilityPack.HtmlDocument hd = new HtmlAgilityPack.HtmlDocument();
                            hd.LoadHtml(data);
                            string errText = hd.DocumentNode.InnerText;
                            errText = errText.GetStr("Message : ", "Need Help?");
                            if (errText.Length > 0)
                            {
                                re.ErrMsg = errText;
                            }
                            else
                            {
                                re.ErrMsg = data;
                            }


                        }
                        else
                        {
                            re.ErrMsg = data;
                        }
                    }
                }
                catch (Exception ex)
                {
                    re.ErrCode = JallaNix.Common.ErrorCode.OtherError;
                    re.ErrMsg = ex.Message;
                }
            }
            else
            {
                re.ErrCode = JallaNix.Common.ErrorCode.SiteUnSupport;
            }
            return re;

        }

        public JallaNix.TypeInfos.ResResult GetPhpRes(string site, string Search_text, int SearchMode, string typelist = "", long starttime = 0, long endtime = 0)
        {
            // Builds the form body for the search action and hands it to GetRes(site, postData),
            // which performs the request and parsing; exceptions while building are caught into
            // OtherError.
            JallaNix.TypeInfos.ResResult re = new JallaNix.TypeInfos.ResResult();
            if (site.Length > 0)
            {
                try
                {
                    string postInfo = "";
                    // The search condition is added only for non-empty text, except mode 4 which
                    // needs none; empty text or an unknown mode sends no condition, so only range,
                    // deleted-records and size parameters go out.
                    if (Search_text.Length > 0 || SearchMode == 4)
                    {

                        if (SearchMode == 0)
                        {
                            // Mode 0 sends the text converted to an integer id through ToInt.
                            postInfo = "id=" + Search_text.ToInt();
                        }
                        else if (SearchMode == 1)//搜索标题
                        {
                            // Mode 1 sends the same UTF-8 encoded text as title, stitle and
                            // softname.
                            postInfo = "title=" + Static_Config.web.UrlEncode(Search_text, Encoding.UTF8) + "&stitle=" + Static_Config.web.UrlEncode(Search_text, Encoding.UTF8) + "&softname=" + Static_Config.web.UrlEncode(Search_text, Encoding.UTF8);
                        }
                        else if (SearchMode == 2)//搜索软件名
                        {
                            postInfo = "softname=" + Static_Config.web.UrlEncode(Search_text, Encoding.UTF8);
                        }
                        else if (SearchMode == 3)//搜索关键字
                        {
                            postInfo = "keys=" + Static_Config.web.UrlEncode(Search_text, Encoding.UTF8);
                        }
                        else if (SearchMode == 4)//搜索自动更新
                        {
                            postInfo = "is_auto_update=1";
                        }
                        else if (SearchMode == 5)//搜索包名
                        {
                            postInfo = "package=" + Static_Config.web.UrlEncode(Search_text, Encoding.UTF8);
                        }
                        else if (SearchMode == 6)//搜索md5
                        {
                            postInfo = "md5=" + Static_Config.web.UrlEncode(Search_text, Encoding.UTF8);
                        }
                        else if (SearchMode == 7)
                        {
                            postInfo = "contentlen=" + Static_Config.web.UrlEncode(Search_text, Encoding.UTF8);
                        }
                        else if (SearchMode == 8)//搜索页面标题
                        {
                            postInfo = "stitle=" + Static_Config.web.UrlEncode(Search_text, Encoding.UTF8);
                        }
                    }
                    // Both bounds must be above zero for a range to be sent, and UseRealTime only
                    // adds its flag here.
                    if (starttime > 0 && endtime > 0)
                    {
                        postInfo += (postInfo.Length > 0 ? "&" : "") + "starttime=" + starttime + "&endtime=" + endtime + (UseRealTime ? "&isrealtime=1" : "");
                    }
                    if (ShowContainsSoftDeleted)
                    {
                        postInfo += (postInfo.Length > 0 ? "&" : "") + "is_all_data=1";
                    }
                    // size is always appended before any typelist, e.g. mode 2 with "abc" and
                    // default settings gives "softname=abc&size=10000".
                    postInfo += (postInfo.Length > 0 ? "&" : "") + "size=" + MaxCount;

                    return GetRes(site.Trim('/'), postInfo + (typelist.Length == 0 ? "" : "&typelist=" + Static_Config.web.UrlEncode(typelist, Encoding.UTF8)));
                }
                catch (Exception ex)
                {
                    re.ErrCode = JallaNix.Common.ErrorCode.OtherError;
                    re.ErrMsg = ex.Message;
                }
            }
            else
            {
                re.ErrCode = JallaNix.Common.ErrorCode.SiteUnSupport;
                re.ErrMsg = "站点不支持";
            }
            return re;

        }
        public JallaNix.TypeInfos.ResResult GetDownHitsRes(DidAPI.DidEnum did, int pagesize, int downCount, string downtype)
        {
            string site = DidAPI.GetSiteApi(did);

            return GetDownHitsRes(site, pagesize, downCount, downtype);


        }

        //std
        public JallaNix.TypeInfos.ResResult GetDownHitsRes(string site, int pagesize, int downCount, string downtype)
        {
            JallaNix.TypeInfos.ResResult re = new JallaNix.TypeInfos.ResResult();
            if (site.Length > 0)
            {
                // Only Today, Week and Month are accepted, compared case-sensitively; anything
                // else returns an error before any request is made.
                if (downtype != "Today" && downtype != "Week" && downtype != "Month")
                {
                    re.ErrCode = JallaNix.Common.ErrorCode.OtherError;
                    re.ErrMsg = "下载量类型输入错误";
                    return re;
                }
                string data = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=api&a=downloadDownHitsList", "pagesize=" + pagesize + "&hits=" + downCount + "&type=" + downtype + "&sort=desc").Html;
                Json_KY jk = new Json_KY(data);
                // A reply that is not OK leaves the list empty without setting an error code.
                if (jk.IsOK)
                {
                    re.ErrMsg = jk.Msg;
                    JArray arr = jk.GetDataList();
                    for (int i = 0; i < arr.Count; i++)
                    {
                        var item = arr[i];

                        string ResIconUrl;
                        // Unlike GetRes, protocol-relative icons always get https here, and iosUrl
                        // comes from the fileurl of the first entry whose selectSys is itunes
                        // rather than from itunes_url.
                        if (site.IndexOfEx("miledex") >= 0 || site.IndexOfEx("fenlebex") >= 0 || site.IndexOfEx("pelnedex") >= 0)
                        {
                            ResIconUrl = item["softPic"]?.ToString() ?? "";
                        }
                        else
                        {
                            ResIconUrl = item["thumb"]?.ToString() ?? "";
                        }
                        if (ResIconUrl.StartsWith("//", StringComparison.OrdinalIgnoreCase))
                        {
                            ResIconUrl = "https:" + ResIconUrl;
                        }
                        if (!ResIconUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        {
                            ResIconUrl = "";
                        }

                        int iSubscribe = -1;
                        int iStopGM = -1;
                        if (site.IndexOfEx("miledex") < 0 && site.IndexOfEx("fenlebex") < 0)
                        {
                            // A missing field makes the left side null, and null >= 0 is false, so
                            // the flag becomes 0.
                            iSubscribe = item["is_subscribe"]?.ToString().IndexOfEx("1") >= 0 ? 1 : 0;
                            iStopGM = item["is_stop_gm"]?.ToString().IndexOfEx("1") >= 0 ? 1 : 0;
                        }
                        var check_data = item["check_data"];
                        long checkTime = 0;
                        string checkScoreName = "";
                        if (check_data != null)
                        {
                            checkTime = ryCommon.VarExtension.ToInt64(check_data["updatetime"]);
                            checkScoreName = check_data["final_score_name"]?.ToString();
                            if (checkScoreName == null)
                            {
                                checkScoreName = "";
                            }
                        }
                        string iosUrl = "";
                        var backups = item["downaddress"] as JArray;
                        if (backups != null)
                        {
                            for (int j = 0; j < backups.Count; j++)
                            {
                                if ((backups[j]).GetJsonValue("selectSys", "") == "itunes")
                                {
                                    iosUrl = (backups[j]).GetJsonValue("fileurl", "");
                                    if (iosUrl.Length > 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        var content_have_url = item["content_have_url"];
                        re.List.Add(new ResInfo()
                        {
                            ResId = item["id"]?.ToString(),
                            ResName = item["title"]?.ToString(),
                            ResVer = item["version"]?.ToString(),
                            ResSTitle = item["stitle"]?.ToString(),
                            PackageName = item["package"]?.ToString(),
                            SoftName = item["softname"]?.ToString(),
                            ResIconUrl = ResIconUrl,
                            DownUrl = ConvertUrl(item["downurl"]?.ToString()),
                            IosUrl = iosUrl,
                            DownAddress = item["downaddress"]?.ToString(),
                            ResDesc = item["description"]?.ToString(),
                            IsSubscribe = iSubscribe,
                            IsStopGm = iStopGM,
                            ResUrl = ConvertUrl(item["url"]?.ToString()),
                            CreateTime = ryCommon.VarExtension.ToInt64(item["inputtime"]),
                            UpdateTime = ryCommon.VarExtension.ToInt64(item["updatetime"]),
                            CreateNickName = item["create_realname"]?.ToString(),
                            UpdateNickName = item["update_realname"]?.ToString(),
                            FileSize = GetKBSize(item["filesize"]?.ToString()) * 1024,
                            CatName = item["catname"]?.ToString(),
                            ExpMemo = item["ExpMemo"]?.ToString(),
                            CatId = ryCommon.VarExtension.ToInt(item["catid"]),
                            ParentCatId = ryCommon.VarExtension.ToInt(item["parent_catid"]),
                            ParentCatName = item["parent_catname"]?.ToString(),
                            CheckUpdatetime = checkTime,
                            CheckFinalScoreName = checkScoreName,
                            ContentHaveUrl = content_have_url == null ? -1 : ryCommon.VarExtension.ToInt(content_have_url),
                        });
                    }
                }
            }
            else
            {
                re.ErrCode = JallaNix.Common.ErrorCode.SiteUnSupport;
            }
            return re;

        }
        private string ConvertUrl(string url)
        {
            // Only protocol-relative URLs change, always gaining https; any other text, relative
            // paths included, is returned unchanged.
            if (url.StartsWith("//", StringComparison.OrdinalIgnoreCase))
            {
                return "https:" + url;
            }
            return url;
        }

        /// <summary>
        /// getParentCatid
        /// </summary>
        /// <param name="CatId"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.CatResult GetParentCatid(int did, int CatId)
        {
            return GetParentCatid(DidAPI.GetDid(did), CatId);
        }
        /// <summary>
        /// getParentCatid
        /// </summary>
        /// <param name="CatId"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.CatResult GetParentCatid(DidAPI.DidEnum did_enum, int CatId)
        {
            JallaNix.TypeInfos.CatResult re = new JallaNix.TypeInfos.CatResult();
            // The site base is trimmed of slashes before the action path is joined; a non-OK reply
            // leaves the list empty with no error code set.
            string site = DidAPI.GetSiteApi(did_enum).Trim('/');
            if (site.Length > 0)
            {
                string postInfo = "catid=" + CatId;

                string data = Static_Config.web.Post(site + "/index.php?m=content&c=api&a=getParentCatid", postInfo).Html;

                Json_KY jk = new Json_KY(data);

                if (jk.IsOK)
                {
                    // The reply carries a single category in its data rather than a list, so at
                    // most one CatInfo is added.
                    re.List.Add(new CatInfo()
                    {
                        CatId = jk.GetData("catid", 0),
                        ParentId = jk.GetData("parentid", 0),
                        ArrChildId = jk.GetData("arrchildid", ""),
                        Url = ConvertUrl(jk.GetData("url", "")),
                        ChildCount = jk.GetData("child", 0),
                        CatName = jk.GetData("catname", "")
                    });
                }
            }
            else
            {
                re.ErrCode = JallaNix.Common.ErrorCode.SiteUnSupport;
            }
            return re;

        }

        //获取类目
        public JallaNix.TypeInfos.CatResult GetResCats(DidAPI.DidEnum did, int CatId)
        {
            string site = DidAPI.GetSiteApi(did);

            return GetPhpResCats(site, CatId, 2);
        }

        JallaNix.TypeInfos.CatResult GetPhpResCats(string site, int CatId, int _modelid)
        {
            JallaNix.TypeInfos.CatResult re = new JallaNix.TypeInfos.CatResult();
            if (site.Length > 0)
            {
                string postInfo = "catid=" + CatId;
                var html = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=api&a=getCategoryByCatid", postInfo);

                Json_KY jk = new Json_KY(html.Html);

                if (jk.IsOK)
                {
                    var arr = jk.GetDataList();
                    for (int i = 0; i < arr.Count; i++)
                    {
                        var item = arr[i];
                        // A negative _modelid keeps every category; otherwise only categories
                        // whose modelid equals it are kept. GetResCats passes 2 and GetAllCats
                        // passes -1.
                        if (_modelid >= 0)
                        {
                            int imodelid = ryCommon.VarExtension.ToInt(item["modelid"]);
                            if (imodelid != _modelid)
                            {
                                continue;
                            }
                        }
                        re.List.Add(new CatInfo()
                        {
                            CatId = ryCommon.VarExtension.ToInt(item["catid"]),
                            ParentId = ryCommon.VarExtension.ToInt(item["parentid"]),
                            ArrChildId = item["arrchildid"]?.ToString(),
                            Url = ConvertUrl(item["url"]?.ToString()),
                            ChildCount = ryCommon.VarExtension.ToInt(item["child"]),
                            CatName = item["catname"]?.ToString()
                        });
                    }
                    // On success ErrMsg holds the raw response text.
                    re.ErrMsg = html.Html;
                }
                else
                {
                    re.ErrCode = JallaNix.Common.ErrorCode.OtherError;
                    // The error message carries the HTTP status and description, followed by the
                    // body when there is one.
                    re.ErrMsg = html.Html.Length == 0 ? "服务器无返回=>[" + html.StatusCode + "]" + html.StatusDescription : "[" + html.StatusCode + "]" + html.StatusDescription + "=>" + html.Html;
                }
            }
            else
            {
                re.ErrCode = JallaNix.Common.ErrorCode.SiteUnSupport;
                re.ErrMsg = "站点不支持";
            }
            return re;


        }

        public JallaNix.TypeInfos.CatResult GetAllCats(DidAPI.DidEnum did, int CatId)
        {
            string site = DidAPI.GetSiteApi(did);

            return GetPhpResCats(site, CatId, -1);
        }

        //获取类目
        public JallaNix.TypeInfos.CatResult GetResCats(int did, int CatId)
        {
            // Uses the int overload of GetSiteApi directly rather than converting through GetDid.
            string site = DidAPI.GetSiteApi(did);

            return GetPhpResCats(site, CatId, 2);
        }

        /// <summary>
        /// 获取游戏远程链接信息
        /// </summary>
        /// <param name="did"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.RemoteUrlResResult GetRemoteUrlRes(DidAPI.DidEnum did, long starttime = 0, long endtime = 0)
        {
            string site = DidAPI.GetSiteApi(did);

            return GetRemoteUrlRes(site, starttime, endtime);
        }
        public JallaNix.TypeInfos.RemoteUrlResResult GetRemoteUrlRes(int did, long starttime = 0, long endtime = 0)
        {
            return GetRemoteUrlRes(DidAPI.GetDid(did), starttime, endtime);
        }
        /// <summary>
        /// 获取远程下载链接
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.RemoteUrlResResult GetRemoteUrlRes(string site, long starttime = 0, long endtime = 0)
        {
            JallaNix.TypeInfos.RemoteUrlResResult re = new JallaNix.TypeInfos.RemoteUrlResResult();
            if (site.Length > 0)
            {
                string postInfo = "";
                // No range is sent unless both bounds are above zero, in which case the posted
                // body is empty.
                if (starttime > 0 && endtime > 0)
                {
                    postInfo += (postInfo.Length > 0 ? "&" : "") + "starttime=" + starttime + "&endtime=" + endtime;
                }

                string data = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=api&a=getDownRemoteUrl", postInfo).Html;

                Json_KY jk = new Json_KY(data);

                if (jk.IsOK)
                {
                    JArray arr = jk.GetDataList();
                    for (int i = 0; i < arr.Count; i++)
                    {
                        var item = arr[i];
                        // Each entry's Url is normalised with ConvertUrl, while itunes_url is kept
                        // as given.
                        re.List.Add(new RemoteUrlResInfo()
                        {
                            ResId = item["id"]?.ToString(),
                            DownName = item["Name"]?.ToString(),
                            DownUrl = ConvertUrl(item["Url"]?.ToString()),
                            IosUrl = item["itunes_url"]?.ToString()
                        });
                    }
                }
            }
            else
            {
                re.ErrCode = JallaNix.Common.ErrorCode.SiteUnSupport;
            }
            return re;
        }

        /// <summary>
        /// 获取文件下载地址
        /// </summary>
        /// <param name="did"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.DownResult GetDownInfoByPath(DidAPI.DidEnum did, string url)
        {
            return GetDownInfoByPath(DidAPI.GetSiteApi(did), url);

        }
        /// <summary>
        /// 根据路径获取下载信息
        /// </summary>
        /// <param name="site"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public JallaNix.TypeInfos.DownResult GetDownInfoByPath(string site, string url)
        {
            JallaNix.TypeInfos.DownResult re = new JallaNix.TypeInfos.DownResult();
            if (site.Length > 0)
            {
                // The path is UTF-8 URL-encoded into a single url field.
                string postUrl = "url=" + Static_Config.web.UrlEncode(url, Encoding.UTF8);
                string data = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=api&a=getDownInfoByPath", postUrl).Html;
                Json_KY jk = new Json_KY(data);
                if (jk.IsOK)
                {
                    JArray arr = jk.GetDataList();
                    for (int i = 0; i < arr.Count; i++)
                    {
                        var item = arr[i];
                        // String fields go through GetStr, so missing ones become empty; counts
                        // and times are read with the ToInt and ToInt64 extensions directly on the
                        // tokens.
                        re.List.Add(new DownInfo()
                        {
                            Id = GetStr("id", item),
                            ResName = GetStr("title", item),
                            DownUrl = ConvertUrl(GetStr("url", item)),
                            ResUrl = ConvertUrl(GetStr("downurl", item)),
                            FullDownUrl = ConvertUrl(GetStr("downloadurl", item)),
                            CreateTime = item["inputtime"].ToInt64(),
                            UpdateTime = item["updatetime"].ToInt64(),
                            HitsTotal = item["HitsTotal"].ToInt(),
                            HitsWeek = item["HitsWeek"].ToInt(),
                        });
                    }
                }
            }
            else
            {
                re.ErrCode = JallaNix.Common.ErrorCode.SiteUnSupport;
            }
            return re;
        }

        /// <summary>
        /// 根据MD5获取下载信息,文件名需要第三方自己加上
        /// </summary>
        /// <param name="did"></param>
        /// <param name="SearchMode">0文件名1MD5</param>
        /// <returns></returns>
        public JallaNix.TypeInfos.DownFileResult GetDownByNameOrMd5(DidAPI.DidEnum did, int SearchMode, string FilenameOrMd5)
        {
            return GetDownByNameOrMd5(DidAPI.GetSiteApi(did), SearchMode, FilenameOrMd5);

        }
        public JallaNix.TypeInfos.DownFileResult GetAllDownByNameOrMd5(DidAPI.DidEnum did, int SearchMode, string FilenameOrMd5)
        {
            return GetDownByNameOrMd5(DidAPI.GetSiteApi(did), SearchMode, FilenameOrMd5, true);

        }
        /// <summary>
        /// 根据MD5获取下载信息,文件名需要第三方自己加上
        /// </summary>
        /// <param name="site"></param>
        /// <param name="SearchMode">0文件名1MD5</param>
        /// <returns></returns>
        public JallaNix.TypeInfos.DownFileResult GetDownByNameOrMd5(string site, int SearchMode, string FilenameOrMd5, bool GetAll = false)
        {
            JallaNix.TypeInfos.DownFileResult re = new JallaNix.TypeInfos.DownFileResult();
            if (site.Length > 0)
            {
                string postInfo = "";
                // Mode 1 sends md5 and mode 0 sends filename; any other mode sends no search
                // field.
                if (SearchMode == 1)
                {
                    postInfo = "md5=" + Static_Config.web.UrlEncode(FilenameOrMd5, Encoding.UTF8);
                }
                else if (SearchMode == 0)
                {
                    postInfo = "filename=" + Static_Config.web.UrlEncode(FilenameOrMd5, Encoding.UTF8);
                }
                // GetAll asks for every match; the reply is then read as a list, otherwise as a
                // single record taken from the data object.
                if (GetAll)
                {
                    postInfo += "&getall=1";
                }
                string data = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=api&a=getDownByNameOrMd5", postInfo).Html;

                Json_KY jk = new Json_KY(data);

                if (jk.IsOK)
                {
                    if (GetAll)
                    {
                        JArray arr = jk.GetDataList();
                        for (int i = 0; i < arr.Count; i++)
                        {
                            var item = arr[i];
                            // Id defaults to -1 when it cannot be read, in both the list and the
                            // single-record form.
                            re.List.Add(new DownFileInfo()
                            {
                                Id = GetStr("id", item).ToInt(-1),
                                Md5 = GetStr("md5", item),
                                FileName = GetStr("Url", item),
                                ResNameVer = GetStr("Name", item)
                            });
                        }
                    }
                    else
                    {
                        re.List.Add(new DownFileInfo()
                        {
                            Id = jk.GetData("id", -1),
                            Md5 = jk.GetData("md5", ""),
                            FileName = jk.GetData("Url", ""),
                            ResNameVer = jk.GetData("Name", "")
                        });
                    }
                }
            }
            else
            {
                re.ErrCode = JallaNix.Common.ErrorCode.SiteUnSupport;
            }
            return re;
        }

        /// <summary>
        /// 比如(50KB或3.45M或1.25G)
        /// </summary>
        /// <param name="sizeStr"></param>
        /// <returns>KB大小，-1找不到，-2格式错误</returns>
        private long GetKBSize(string sizeStr)
        {
            // Input is trimmed and lower-cased, so "3.45M" and " 3.45m " read the same. Examples:
            // "50KB" gives 50, "3.45M" gives 3.45 × 1024 = 3532.8 before ToInt64, "1.25G" gives
            // 1310720, and text with no unit is read as MB, so "2" gives 2048.
            string SizeStr = sizeStr.Trim().ToLower();
            string FileType = "mb";
            string Size = "";
            if (SizeStr.EndsWith("mb")) { FileType = "mb"; Size = "mb"; }
            else if (SizeStr.EndsWith("m")) { FileType = "mb"; Size = "m"; }
            else if (SizeStr.EndsWith("gb")) { FileType = "gb"; Size = "gb"; }
            else if (SizeStr.EndsWith("g")) { FileType = "gb"; Size = "g"; }
            else if (SizeStr.EndsWith("kb")) { FileType = "kb"; Size = "kb"; }
            else if (SizeStr.EndsWith("k")) { FileType = "kb"; Size = "k"; }

            if (FileType == "") return -1;//找不到
            try
            {
                double d_size = Convert.ToDouble(Size == "" ? SizeStr : SizeStr.Replace(Size, ""));

                switch (FileType)
                {
                    case "mb": d_size *= 1024; break;
                    case "gb": d_size = d_size * 1024 * 1024; break;
                }
                return d_size.ToInt64();

            }
            catch
            {
                return -2;
            }
        }
        /// <summary>
        /// Reads a field as text, giving "" for a missing key so that no null reaches the result
        /// records.
        /// </summary>
        private string GetStr(string id, JToken item)
        {
            return item[id]?.ToString() ?? "";
        }

    }
}
