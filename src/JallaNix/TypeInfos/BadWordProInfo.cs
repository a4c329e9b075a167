/*
 * Data records for a match result: BadWordProInfo carries a word with its level, numeric range and
 * type, whether it matched, the count and matched text, and a list of MatchBadWordPro hits. Datas
 * holds nested BadWordProInfo records. MatchBadWordPro pairs a matched word with a position.
 */
using System;
using System.Collections.Generic;

namespace JallaNix.TypeInfos
{
    public class BadWordProInfo
    {
        public int Id { get; set; } = 0;
        public bool Match { get; set; } = false;
        public int MatchCount { get; set; } = 0;
        public string MatchText { get; set; } = "";
        public List<MatchBadWordPro> MatchList { get; set; } = new List<MatchBadWordPro>();
        public List<BadWordProInfo> Datas { get; set; } = new List<BadWordProInfo>();
        public string BadWord { get; set; } = "";
        public int Level { get; set; } = 0;
        public int Range { get; set; } = 0;
        public string WordType { get; set; } = "";
        public string Des { get; set; } = "";
    }
    public class MatchBadWordPro
    {
        public string Word { get; set; } = "";
        /// <summary>
        /// Starts at -1, which no string index can take, so an unset position is distinguishable
        /// from position 0.
        /// </summary>
        public int Pos { get; set; } = -1;
    }
}
