/*
 * Checks text for banned words in three ways: by posting it to a site's PHP API, by matching it
 * against rules stored in MySQL, and by fetching a site's full banned-word list. HaveBadWordPro
 * does the MySQL matching and returns its result as JSON text. For each rule row it tries every
 * pattern line against the content, either as a wildcard regex or as a literal search, and drops
 * hits that fall inside a whitelisted phrase. Each pattern that gets a hit is also logged to the
 * database. HaveBadWordListPro calls HaveBadWordPro and maps the JSON back into typed objects. The
 * other methods build a site URL through DidAPI, post form data through Static_Config.web, and
 * read the reply.
 */
using JallaNix.Common;
using JallaNix.TypeInfos;
using ryCommon;
using ryCommonDb;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using DotNet4.Utilities;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace JallaNix.API
{
    /// <summary>
    /// 网站违禁词检测
    /// </summary>
    public class BadWord
	{
        /// <summary>
        /// 违禁词判断
        /// </summary>
        /// <param name="did"></param>
        /// <param name="word"></param>
        /// <returns></returns>
        public int IsBadWord(DidAPI.DidEnum did,string word)
        {
            // Turns the enum into a site base URL and hands the work to the string overload.
            return IsBadWord(DidAPI.GetSiteApi(did), word);
        }
        /// <summary>
        /// 违禁词判断
        /// </summary>
        /// <param name="did"></param>
        /// <param name="word"></param>
        /// <returns></returns>
        public int IsBadWord(int did, string word)
        {
            // Same as the enum overload, but looks up the site from a plain integer.
            return IsBadWord(DidAPI.GetSiteApi(did), word);
        }
        /// <summary>
        /// 违禁词判断
        /// </summary>
        /// <param name="site"></param>
        /// <param name="word"></param>
        /// <returns></returns>
        public int IsBadWord(string site, string word)
        {
            // The result keeps three states apart. It stays 0 when the HTTP status is not OK, so
            // the API could not answer. It is -1 when the body is "false" in any letter case, and
            // 1 for any other body, including an empty one.
            int ret = 0;
            string url = site.Trim(new char[] { '/' }) + "/index.php?m=content&c=api&a=isBadWord";
            // The word is UTF-8 URL-encoded so that non-ASCII text and reserved characters such as
            // '&' or '=' reach the server as one form field.
            string par = "word=" + Static_Config.web.UrlEncode(word, Encoding.UTF8);
            HttpResult res =  Static_Config.web.Post(url, par);
            if (res.StatusCode == HttpStatusCode.OK)
            {
                if (res.Html.ToLower() !="false")
                {
                    ret = 1;
                }
                else
                {
                    ret = -1;
                }
            }
            return ret;
        }
        /// <summary>
        /// 高级版敏感词检测
        /// </summary>
        /// <param name="did">
        /// 分有ID，编号(20100606)，如果要多编号需要 | 竖线
        /// </param>
        /// <param name="content">检测内容</param>
        /// <param name="range">1:名称、作者名称 2:描述或内容 4:网址</param>
        /// <param name="match_all">是否需要返回全部匹配的词汇（默认关闭，关闭时仅有一个匹配时会返回）</param>
        public static string HaveBadWordPro(int did, string content, int range,bool match_all=false)
        {
            // Collects the reply fields. The caller always gets this JSON text, whether or not the
            // database connection works.
            Json jr = new Json("");
            IDbInterface db = Static_Config.MySQLDataProvider;

            bool b_findbad = false;//是否找到匹配词

            //did=-1 代表是全部通配规则
            int cnt = 0;
            JArray datas = new JArray();//找到的结果

            // ConnDb returning 1 means the connection opened. Any other value leads to the code
            // -1000 reply, which carries the provider's last error text.
            if (db.ConnDb(Static_Config.Process_MySQLCon) == 1)
            {
                int _andid = DidAPI.GetAndId(did);
                string sql = "select * from dids_badwords where ";
                if (_andid >= 0)
                {
                    // Selects rules whose did mask contains every bit of _andid. In MySQL, '&'
                    // binds tighter than '=', so "did & 4=4" reads as "(did & 4) = 4".
                    sql += "((did & " + _andid + "=" + _andid + ") or did=-1)";
                }
                else
                {
                    // A negative id from GetAndId matches only the rows meant for every site.
                    sql += "(did=-1)";
                }
                // The requested range must be fully included in WordRange. For example, range 3
                // needs both bits 1 and 2 set, so a row with WordRange 1 is left out.
                sql+=" and Enabled=1 and (WordRange & " + range + "=" + range + ")";
                DataSet rs = db.ReadData(sql);
                if (rs.HaveData())
                {
                    for (int i = 0; i < rs.RowCount(); i++)
                    {
                        DataRow row = rs.GetRow(i);
                        int word_range = row["WordRange"].ToInt();
                        // Repeats the SQL range test on each row that comes back. Any row that
                        // does not include every requested range bit is skipped here as well.
                        if ((word_range & range) != range)
                        {
                            continue;
                        }
                        string word = row["word"].ToString();
                        // One row can hold many patterns, one per line. Removing '\r' first makes
                        // CRLF text split the same as LF text, and the empty lines this leaves are
                        // skipped just below.
                        string[] bad_words = word.Replace("\r", "").Split(new char[] { '\n' });
                        for (int j = 0; j < bad_words.Length; j++)
                        {
                            string bad_word = bad_words[j];
                            if (bad_word.Length == 0)
                                continue;
                            JArray match_ret = new JArray();
                            // Hit state is reset for every pattern, so MatchList and MatchText
                            // describe only this pattern.
                            b_findbad = false;
                            int pos = 0;
                            // Starts as "|" so that every stored text sits between pipes and the
                            // "|text|" membership test also works for the first entry. After hits
                            // "ab" and "cd" it reads "|ab|cd|".
                            string match_str = "|";

                            // A '*' anywhere switches the pattern to regex matching. Patterns
                            // without '*' go to the literal search below.
                            if (bad_word.IndexOfEx("*") >= 0)
                            {
                                // The character class picks out regex metacharacters. '*' becomes
                                // a lazy "(.*?)" group, '?' becomes ".?", and the rest are escaped
                                // to match literally. For example, "a*b.c" turns into
                                // "a(.*?)b\.c".
                                Regex regEx = new Regex(@"[.$^{\[(|)*+?\\]");
                                string news = regEx.Replace(bad_word, p => {
                                    switch (p.Value)
                                    {
                                        case "?":
                                            return ".?";
                                        case "*":
                                            return "(.*?)";
                                        default:
                                            return "\\" + p.Value;
                                    }
                                });
                                // The regex uses default options, so matching is case-sensitive.
                                // The lazy group takes the shortest span: "a(.*?)b" over "axxbyyb"
                                // matches "axxb", and NextMatch then carries on after it.
                                Regex regex = new Regex(news);
                                Match match1 = regex.Match(content);
                                if (match1.Success)
                                {

                                    while (match1.Success)
                                    {
                                        b_findbad = true;
                                        //WhiteList
                                        if (row["WhiteList"].ToString().Length > 0)
                                        {
                                            // A whitelist phrase excuses a hit only if it occurs
                                            // in the content, contains the hit text, and lines up
                                            // with the hit.
                                            string[] whites = row["WhiteList"].ToString().Replace("\r", "").Split(new char[] { '\n' });
                                            bool ifwhite = false;
                                            for (int wl = 0; wl < whites.Length; wl++)
                                            {
                                                if (whites[wl].Length == 0)
                                                    continue;
                                                if (content.IndexOfEx(whites[wl]) >= 0)
                                                {
                                                    // pos1 is where the hit text sits inside the phrase,
                                                    // so the phrase would start at match1.Index - pos1.
                                                    // With hit "ass" at index 5 of "my class" and phrase
                                                    // "class", pos1 is 2 and the phrase would start at
                                                    // 3.
                                                    int pos1 = whites[wl].IndexOfEx(match1.Value);
                                                    if (pos1 >= 0)
                                                    {
                                                        // Reads exactly the phrase's length from that start.
                                                        // gettxt returns "" when the start is negative or
                                                        // the text runs past the end of content, and then no
                                                        // whitelist match is possible.
                                                        string n_txt = gettxt(content, match1.Index - pos1, whites[wl].Length);
                                                        // The comparison ignores case, so a phrase "Class"
                                                        // still excuses a hit inside "class".
                                                        if (n_txt.ToLower() == whites[wl].ToLower())
                                                        {
                                                            ifwhite = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            // A whitelisted hit is not recorded. The search moves
                                            // on to the next regex match; hits kept before it stay.
                                            if (ifwhite)
                                            {
                                                b_findbad = false;
                                                match1 = match1.NextMatch();
                                                continue;
                                            }
                                        }
                                        // match_str keeps each distinct hit text once. match_ret,
                                        // by contrast, gets one entry per occurrence along with
                                        // its position.
                                        if (match_str.IndexOfEx("|" + match1.Value + "|") < 0)
                                        {
                                            match_str += match1.Value + "|";
                                        }
                                        JObject o = new JObject()
                                            {
                                                { "Word",match1.Value},
                                                { "Pos",match1.Index}
                                            };
                                        match_ret.Add(o);
                                        match1 = match1.NextMatch();
                                    }
                                }
                            }
                            else
                            {
                                // Searches for literal occurrences one after another. Because pos
                                // moves past each hit by the pattern length, overlapping
                                // occurrences are not reported: "aa" in "aaa" is found only at 0.
                                // Empty patterns were skipped earlier, so pos always moves forward
                                // and the loop ends.
                                while (true)
                                {
                                    pos = content.IndexOfEx(bad_word, pos);
                                    if (pos >= 0)
                                    {
                                        // When the row is flagged IsEngWord and the pattern passes
                                        // IsEngOrNum, a hit counts only at word edges. Both
                                        // neighbouring characters must fail IsEng.
                                        if ((row["IsEngWord"].ToInt() == 1) && (bad_word.IsEngOrNum()))
                                        {
                                            bool ifok = false;
                                            // A hit at index 0 has no character before it, so the
                                            // left edge is met.
                                            if (pos != 0)
                                            {
                                                string before = content.Substring(pos - 1, 1);
                                                if (before.IsEng() == false)
                                                    ifok = true;
                                            }
                                            else
                                            {
                                                ifok = true;
                                            }
                                            bool aftok = false;
                                            // A hit that reaches the end of content has no
                                            // character after it, so the right edge is met.
                                            if (pos + bad_word.Length >= content.Length)
                                            {
                                                aftok = true;
                                            }
                                            else
                                            {
                                                string after = content.Substring(pos + bad_word.Length, 1);
                                                if (after.IsEng() == false)
                                                    aftok = true;
                                            }
                                            // Both edges must pass. For "ass" inside "class", the
                                            // 'l' before the hit fails the left edge, so the hit
                                            // is dropped.
                                            if (ifok && aftok)
                                            {
                                                //说明检测到
                                                b_findbad = true;
                                                //WhiteList
                                                if (row["WhiteList"].ToString().Length > 0)
                                                {
                                                    string[] whites = row["WhiteList"].ToString().Replace("\r", "").Split(new char[] { '\n' });
                                                    bool ifwhite = false;
                                                    for (int wl = 0; wl < whites.Length; wl++)
                                                    {
                                                        if (whites[wl].Length == 0)
                                                            continue;
                                                        if (content.IndexOfEx(whites[wl]) >= 0)
                                                        {
                                                            // Same whitelist alignment as in the regex branch,
                                                            // but based on the literal pattern and the current
                                                            // pos.
                                                            int pos1 = whites[wl].IndexOfEx(bad_word);
                                                            if (pos1 >= 0)
                                                            {
                                                                string n_txt = gettxt(content, pos - pos1, whites[wl].Length);
                                                                if (n_txt.ToLower() == whites[wl].ToLower())
                                                                {
                                                                    ifwhite = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (ifwhite)
                                                    {
                                                        b_findbad = false;
                                                        // A whitelisted hit still moves pos forward, or the
                                                        // same occurrence would be found again forever.
                                                        pos = pos + bad_word.Length;
                                                        continue;
                                                    }
                                                }
                                                if (match_str.IndexOfEx("|" + bad_word + "|") < 0)
                                                {
                                                    match_str += bad_word + "|";
                                                }
                                                JObject o = new JObject()
                                            {
                                                { "Word",bad_word},
                                                { "Pos",pos}
                                            };
                                                match_ret.Add(o);
                                                pos = pos + bad_word.Length;
                                            }
                                            else
                                            {
                                                // An occurrence inside a longer word is skipped, but
                                                // pos still moves past it so the search goes on.
                                                pos = pos + bad_word.Length;
                                            }
                                        }
                                        else
                                        {
                                            //说明检测到
                                            b_findbad = true;
                                            //WhiteList
                                            if (row["WhiteList"].ToString().Length > 0)
                                            {
                                                string[] whites = row["WhiteList"].ToString().Replace("\r", "").Split(new char[] { '\n' });
                                                bool ifwhite = false;
                                                for (int wl = 0; wl < whites.Length; wl++)
                                                {
                                                    if (whites[wl].Length == 0)
                                                        continue;
                                                    if (content.IndexOfEx(whites[wl]) >= 0)
                                                    {
                                                        int pos1 = whites[wl].IndexOfEx(bad_word);
                                                        if (pos1 >= 0)
                                                        {
                                                            // gettxt guards the case where pos - pos1 falls
                                                            // before the start of content.
                                                            string n_txt = gettxt(content, pos - pos1, whites[wl].Length);
                                                            if (n_txt.ToLower() == whites[wl].ToLower())
                                                            {
                                                                ifwhite = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (ifwhite)
                                                {
                                                    b_findbad = false;
                                                    // pos moves forward before continue for the same
                                                    // reason as in the word-edge branch: otherwise
                                                    // indexOf would return the same hit again.
                                                    pos = pos + bad_word.Length;
                                                    continue;
                                                }
                                            }
                                            if (match_str.IndexOfEx("|" + bad_word + "|") < 0)
                                            {
                                                match_str += bad_word + "|";
                                            }
                                            JObject o = new JObject()
                                            {
                                                { "Word",bad_word},
                                                { "Pos",pos}
                                            };
                                            match_ret.Add(o);
                                            pos = pos + bad_word.Length;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            // Recomputed from the recorded hits, because whitelisting can leave
                            // b_findbad in either state. Only hits that were added count.
                            b_findbad = match_ret.Count > 0;
                            if (b_findbad==true)
                            {
                                cnt++;
                                JObject jo = new JObject();
                                jo.Add("id", row["id"].ToInt());
                                jo.Add("badword", bad_word);
                                // Turns the pipe list into a comma list: "|ab|cd|" becomes
                                // "ab,cd".
                                jo.Add("MatchText", match_str.Trim(new char[] { '|' }).Replace("|", ","));
                                jo.Add("level", row["level"].ToInt());
                                jo.Add("desc", row["Des"].ToString());
                                // WordType is stored with ';' separators. Only the ';' at its two
                                // ends are trimmed, so inner separators stay.
                                jo.Add("WordType", row["WordType"].ToString().Trim(new char[] { ';' }));
                                jo.Add("AddTime", row["AddTime"].ToInt64());
                                jo.Add("EditTime", row["EditTime"].ToInt64());
                                jo.Add("MatchList", match_ret);
                                datas.Add(jo);
                                //添加记录到数据库
                                RyQuickSQL sql1 = new RyQuickSQL("click_badword");
                                // Writes one log row per pattern that has hits, not one per
                                // occurrence. The row holds the pattern text, the rule id and the
                                // current time as a number.
                                sql1.AddField("word", bad_word);
                                sql1.AddField("FromWordId", row["id"].ToInt());
                                sql1.AddField("AddTime", DateTime.Now.ToInt64());
                                db.Insert(sql1);
                                // When match_all is false, the first pattern with a hit ends the
                                // loop over this row's patterns, and the check below then ends the
                                // row loop too. At most one entry reaches datas in that mode.
                                if (match_all==false)
                                {
                                    break;
                                }
                            }
                        }
                        if ((!match_all)&(b_findbad))
                        {
                            break;
                        }
                    }
                }
                // The code 1 reply sets Match and MatchCount from datas, so an empty datas gives
                // Match false.
                jr.Add("code", 1);
                jr.Add("msg", "获取成功。");
                jr.Add("Match", datas.Count > 0);
                jr.Add("MatchCount", datas.Count);
                // The first entry is also copied to the top level, so callers that expect a single
                // result can read it without walking datas.
                if (datas.Count >= 1)
                {
                    jr.Add("badword", datas[0].GetJsonValue("badword", ""));
                    jr.Add("MatchText", datas[0].GetJsonValue("MatchText", ""));
                    jr.Add("level", datas[0].GetJsonValue("level", 1));
                    jr.Add("desc", datas[0].GetJsonValue("desc", ""));
                    jr.Add("WordType", datas[0].GetJsonValue("WordType", ""));
                    jr.Add("AddTime", datas[0].GetJsonValue("AddTime", 0L));
                    jr.Add("EditTime", datas[0].GetJsonValue("EditTime", 0L));
                    // The default is a new empty array, so MatchList is always an array even if
                    // the entry lacks one.
                    jr.Add("MatchList", datas[0].GetJsonValue("MatchList", new JArray()));
                }
                jr.Add("datas", datas);
                jr.Add("time", DateTime.Now.ToString());
                // Disposes the data set only on the connected branch, because rs is assigned only
                // there.
                rs.Dispose();
            }
            else
            {
                jr.Add("code", -1000);
                jr.Add("msg", "内部数据库错误=>" + db.GetLastError());
                jr.Add("time", DateTime.Now.ToString());
            }

            // Free runs after either branch, so the provider is released whether or not the
            // connection opened.
            db.Free();

            return jr.Text;
        }

        /// <summary>
        /// Runs HaveBadWordPro and parses its JSON text back into objects. If the database fails,
        /// the reply lacks Match, MatchCount and datas, so the defaults false, 0 and an empty list
        /// are used.
        /// </summary>
        public static BadWordProInfo HaveBadWordListPro(int did, string content, int range, bool match_all = false)
        {
            BadWordProInfo ret = new BadWordProInfo();
            Json js = new Json(HaveBadWordPro(did, content, range, match_all));
            ret.Match = js.GetJsonValue("Match", false);
            ret.MatchCount = js.GetJsonValue("MatchCount", 0);
            JArray datas = js.GetJsonValue("datas", new JArray());
            // Both lists are built up across all entries. badword joins pattern texts with commas,
            // and matchtext holds "text(type)," pieces.
            string matchtext = "";
            string badword = "";
            for (int i = 0; i < datas.Count; i++)
            {
                BadWordProInfo m_v = new BadWordProInfo();
               
                JToken row = datas[i];
                m_v.BadWord = row.GetJsonValue("badword", "");
                // Result objects in datas are built without a "Match" key; each one is a hit.
                m_v.Match = row.GetJsonValue("Match", true);
                m_v.MatchText = row.GetJsonValue("MatchText", "");
                m_v.Level = row.GetJsonValue("level", 1);
                m_v.Des = row.GetJsonValue("desc", "");
                m_v.WordType = row.GetJsonValue("WordType", "");
              

                // The comma goes in only between items, so a single entry gives just its pattern
                // text.
                if (badword.Length > 0)
                {
                    badword += ",";
                }
                badword += m_v.BadWord;
                // Two entries, "ab" of type "x" and "cd" of type "y", give "ab(x),cd(y)," here,
                // and the trailing comma is trimmed at the end.
                matchtext += m_v.MatchText + "(" + m_v.WordType + "),";
                JArray match_list = row.GetJsonValue("MatchList", new JArray());
                for (int j = 0; j < match_list.Count; j++)
                {
                    JToken m_Row2 = match_list[j];
                    // Pos defaults to -1 when an entry has no position, so a missing value stands
                    // apart from a real index of 0.
                    m_v.MatchList.Add(new MatchBadWordPro() { Word = m_Row2.GetJsonValue("Word", ""), Pos = m_Row2.GetJsonValue("Pos", -1) });
                }
                ret.Datas.Add(m_v);
            }
            ret.BadWord = badword;
            ret.MatchText = matchtext.Trim(new char[] { ',' });
            return ret;
        }
        #region 获取屏蔽词清单
        /// <summary>
        /// 获取指定站点原有数据屏蔽词清单
        /// </summary>
        /// <param name="did"></param>
        /// <param name="Search_text"></param>
        /// <returns></returns>
        public BadWordResult GetBadWord(int did,string Search_text)
        {
            // Converts the number to the enum with DidAPI.GetDid and reuses the enum overload.
            return GetBadWord(DidAPI.GetDid(did), Search_text);
        }
        /// <summary>
        /// 获取指定站点原有数据屏蔽词清单
        /// </summary>
        /// <param name="did"></param>
        /// <param name="Search_text"></param>
        /// <returns></returns>
        public BadWordResult GetBadWord(DidAPI.DidEnum did, string Search_text)
        {
            string site = DidAPI.GetSiteApi(did);

            // An empty site string is handled inside GetPhpBadWordList.
            return GetPhpBadWordList(site, Search_text);
        }
        /// <summary>
        /// 获取主站屏蔽词清单
        /// </summary>
        /// <param name="site"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public BadWordResult GetPhpBadWordList(string site, string name)
        {
            BadWordResult res = new BadWordResult();
            // An empty site string returns an empty list with ErrCode set to SiteUnSupport and
            // makes no request.
            if (site.Length > 0)
            {
                string url = site.Trim(new char[] { '/' }) + "/index.php?m=content&c=api&a=getBadWordList";
                string par = "title=" + Static_Config.web.UrlEncode(name, Encoding.UTF8);
                string ret = Static_Config.web.Post(url, par).Html;
                Json_KY json = new Json_KY(ret);
                // When the reply does not parse as OK, the list stays empty and ErrCode keeps its
                // default.
                if (json.IsOK)
                {
                    JArray datas = json.GetDataList();
                   
                    // Whether the site string contains this host decides which type codes set the
                    // news and Zt flags below.
                    bool ifi18n = site.IndexOfEx("intl-site.example") >= 0;
                    string rang1 = ifi18n ? ",9," : ",2,";
                    string rang2 = ifi18n ? ",99," : ",12,";
                    for (int i = 0; i < datas.Count; i++)
                    {
                        JToken crow = datas[i];

                        // type is a comma-separated code list. Wrapping it in commas makes each
                        // test match a whole code only: "12,3" becomes ",12,3,", which contains
                        // ",12," but not ",2,".
                        string types = crow["type"].ToString();

                        // UseRes checks one code, or either of two other codes, depending on the
                        // same host test. Patrol is true only when patrol_black is 0.
                        res.List.Add(new BadWordInfo() 
                        { 
                            Id=crow["badid"].ToInt(), 
                            Name=crow["badword"].ToString(),
                            Level=crow["level"].ToInt(),
                            Des=crow["remark"].ToString(),
                            Range=crow["range"].ToString(),
                            Type=types,
                            UseRes=ifi18n ? ("," + types + ",").IndexOf(",17,") >= 0 || ("," + types + ",").IndexOf(",89,") >= 0 : ("," + types + ",").IndexOf(",1,") >= 0,
                            UseNews=("," + types + ",").IndexOf(rang1)>=0,
                            UseZt=("," + types + ",").IndexOf(rang2)>=0,
                            Patrol=crow["patrol_black"].ToInt()==0
                        });
                    }
                }
            }
            else
            {
                res.ErrCode = ErrorCode.SiteUnSupport;
            }
            return res;
        }
        #endregion

        #region 判断是否存在违禁词
        /// <summary>
        /// 判断是否存在违禁词
        /// </summary>
        /// <param name="Did"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public BadWordInfo HaveBadWord(DidAPI.DidEnum Did, string name)
        {
            // Casts the enum to its integer value and uses the integer overload.
            return HaveBadWord((int)Did, name);
        }
        /// <summary>
        /// 判断是否存在违禁词
        /// </summary>
        /// <param name="Did"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public BadWordInfo HaveBadWord(int Did, string name)
        {
            // Returned unchanged when the site is empty, the reply is not OK, or badwords comes
            // back empty. In those cases Name and Level keep their defaults.
            BadWordInfo ret = new BadWordInfo();
            string site = DidAPI.GetSiteApi(Did);
            if (site.Length > 0)
            {
                string url = site.Trim(new char[] { '/' }) + "/index.php?m=content&c=ajax&a=public_bad_word";
                // Sends the text as content, with range fixed to title and a fixed modelid. tp and
                // catid are left empty.
                string par = "isjson=1&range=title&tp=&content=" + Static_Config.web.UrlEncode(name, Encoding.UTF8) + "&modelid=2&catid=";
                string ret1 = Static_Config.web.Post(url, par).Html;
                Json_KY json = new Json_KY(ret1);
                if (json.IsOK)
                {
                    // A non-empty badwords value is treated as the hit. Its level comes from
                    // work_level, which defaults to 0.
                    string name1 = json.GetData("badwords", "");
                    if (name1.Length > 0)
                    {
                        ret.Name = name1;
                        ret.Level = json.GetData("work_level", 0);
                     
                    }
                }
            }
            return ret;
        }
        #endregion
        /// <summary>
        /// 使用安全属性获取一个子字符串，如果字符串长度不够则返回空字符串
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="Pos"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        internal static string gettxt(string txt,int Pos,int len)
        {
            // A negative start returns "" rather than throwing. This happens in the whitelist
            // checks when a phrase would start before the content begins.
            if (Pos < 0)
                return "";
            // Returns "" when Pos + len runs past the end. With txt "ss!", Pos 1 and len 5, 6 is
            // more than 3, so the result is "".
            if (txt.Length >= Pos + len)
            {
                return txt.Substring(Pos, len);
            }
            else
            {
                return "";
            }
        }
    }
}
