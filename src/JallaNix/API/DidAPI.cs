/*
 * Maps site identifiers to numeric ids and back to names, permission bits and base addresses. Site
 * strings and ints are turned into DidEnum values, and those values pick fixed URLs or the
 * settable default API properties. Display names are read from the Division table through
 * GetDivisionInfo and kept in the static DidCache. Cache stores run inside the lock_ob write
 * scope, while cache reads take no lock.
 */
using System;
using System.Collections;
using System.Linq;
using ryCommon;
using ryCommonDb;
using rySafe;

namespace JallaNix.API
{
    public class DidAPI
    {
        /// <summary>
        /// Ids shared by every lookup in this class; two members below are aliases, so some numeric
        /// values carry two names.
        /// </summary>
        public enum DidEnum
        {
            /// <summary>
            /// Sentinel returned by GetDidBySite and GetDid when no match is found.
            /// </summary>
            gUnKnown = -1,
            g3H3 = 0,
            g87G = 1,
            gDownXia = 2,
            gRenShi = 3,
            gBanGong = 4,
            g87GSW = 5,
            gJiShu = 6,
            gDownBank = 7,
            gDownWn = 8,
            gAiDown = 9,
            /// <summary>
            /// 同gDownXia（HtRes中按域名pelnedex.com使用的名称）
            /// </summary>
            gPelneDex = gDownXia,
            /// <summary>
            /// 同gDownBank（HtRes中按域名miledex.cn/fenlebex.com使用的名称）
            /// </summary>
            gMileDex = gDownBank,
            /// <summary>
            /// HtRes中单独判断的站点，没有对应的网站地址
            /// </summary>
            fgTaoGo = 10
        }
        /// <summary>
        /// 缺省API Url地址
        /// </summary>
        public static string DefaultAPIUrl_g87G { get; set; } = "https://www.portal-two.example/";

        /// <summary>
        /// 缺省API Url地址
        /// </summary>
        public static string DefaultAPIUrl_g3H3 { get; set; } = "https://www.portal-one.example/";

        /// <summary>
        /// 缺省API Url地址
        /// </summary>
        public static string DefaultAPIUrl_gDownBank { get; set; } = "https://www.portal-three.example/";

        /// <summary>
        /// 缺省API Url地址
        /// </summary>
        public static string DefaultAPIUrl_gDownXia { get; set; } = "http://gsapi.portal-four.example/";


        /// <summary>
        /// Maps int did to its display name. Only non-empty names are stored, so an id with no
        /// Division row is queried again on every call.
        /// </summary>
        private static readonly Hashtable DidCache = new Hashtable();

        /// <summary>
        /// Guards the database lookup and store in GetDidName(int); readers check DidCache without
        /// taking it.
        /// </summary>
        private static readonly UsingLock<object> lock_ob = new UsingLock<object>();

        /// <summary>
        ///     根据网站名返回Did
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public static DidEnum GetDidBySite(string site)
        {
            // Exact, case-sensitive match on short and domain forms, e.g. "87g.com" gives g87G (1)
            // and "downxing" also gives gDownBank; anything else gives gUnKnown.
            switch (site)
            {
                case "87g":
                case "87g.com":
                    return DidEnum.g87G;
                case "3h3":
                case "3h3.com":
                    return DidEnum.g3H3;
                case "downxia":
                case "downxia.com":
                    return DidEnum.gDownXia;
                case "downbank":
                case "downbank.cn":
                case "downxing":
                case "downxing.com":
                    return DidEnum.gDownBank;
                case "87g_sw":
                    return DidEnum.g87GSW;
                case "jishu":
                    return DidEnum.gJiShu;
                case "downwn":
                    return DidEnum.gDownWn;
                case "aidown":
                    return DidEnum.gAiDown;
                default:
                    return DidEnum.gUnKnown;
            }
        }

        /// <summary>
        /// 获取所有有后台的did
        /// </summary>
        /// <returns></returns>
        public static int[] GetAll_HaveHt_Did(bool NoAI = true)
        {
            // With the default NoAI=true the result is {1, 2, 7}; passing false appends gDownWn
            // (8) and gAiDown (9).
            if (NoAI)
            {
                return new int[] { (int)(DidEnum.g87G), (int)(DidEnum.gDownXia), (int)(DidEnum.gDownBank) };
            }
            else
                return new int[] { (int)(DidEnum.g87G), (int)(DidEnum.gDownXia), (int)(DidEnum.gDownBank), (int)(DidEnum.gDownWn), (int)(DidEnum.gAiDown) };
        }

        /// <summary>
        /// 获取可以授权级别值，从设计上为2的n次方，取值范围：0-15
        /// </summary>
        /// <param name="did"></param>
        /// <returns></returns>
        public static int GetAndId(int did)
        {
            // Each known id gets a distinct single bit, so ORed values do not collide: g87G and
            // gDownBank give 2 | 8 = 10. Other ids, including g87GSW and gJiShu, return -1.
            switch (did)
            {
                case (int)DidEnum.g3H3:
                    return 1;
                case (int)DidEnum.g87G:
                    return 2;
                case (int)DidEnum.gDownXia:
                    return 4;
                case (int)DidEnum.gDownBank:
                    return 8;
                case (int)DidEnum.gDownWn:
                    return 16;
                case (int)DidEnum.gAiDown:
                    return 32;
                default:
                    return -1;
            }
        }

        public static string GetEngSiteByDid(DidEnum did)
        {
            // Returns the short form accepted by GetDidBySite; g87GSW, g3H3 aside, has no entry
            // here, so it and gUnKnown or fgTaoGo give "".
            switch (did)
            {
                case DidEnum.g87G:
                    return "87g";
                case DidEnum.g3H3:
                    return "3h3";
                case DidEnum.gDownXia:
                    return "downxia";
                case DidEnum.gDownBank:
                    return "downbank";
                case DidEnum.gDownWn:
                    return "downwn";
                case DidEnum.gJiShu:
                    return "jishu";
                case DidEnum.gAiDown:
                    return "aidown";
                default:
                    return "";
            }
        }

        public static DidEnum GetDid(int did)
        {
            // Alias members share values, so 2 or 7 pass; 10 returns fgTaoGo, while 11 or -5 fall
            // back to gUnKnown.
            if (!Enum.IsDefined(typeof(DidEnum), did))
                return DidEnum.gUnKnown;
            return (DidEnum)did;
        }

        /// <summary>
        ///     根据did的列表，获取did名字列表
        /// </summary>
        /// <param name="didlist"></param>
        /// <returns></returns>
        public static string GetDidListName(string didlist)
        {
            // Null or empty input returns "" before Split is reached.
            if (didlist == null || didlist.Length == 0)
                return "";
            string[] ids = didlist.Split(Static_Config.SplitStr);
            string result = "";
            foreach (string t in ids)
            {
                // Empty pieces from adjacent separators are skipped and add no comma.
                if (t.Length == 0)
                    continue;
                if (result.Length != 0)
                {
                    result += ",";
                }
                // Each piece may be a numeric id or a site key; a piece whose lookup yields ""
                // still adds its comma.
                result += GetDidName(t);
            }
            return result;
        }

        public static string GetDidName(int did)
        {
            // Unlocked fast path: a cached name is returned without touching the database.
            if (DidCache.ContainsKey(did))
                return DidCache[did].ToString();
            using (lock_ob.Write())
            {
                // Reads the Name column of the Division row whose dId equals this id, or "" when
                // there is none.
                var result = GetDivisionInfo(did.ToString(), "Name", "");
                // Failed lookups are not cached, so a missing row is retried on the next call.
                if (result.Length > 0)
                    DidCache[did] = result;
                return result;
            }
        }


        public static string GetDidName(string didstr)
        {
            // Numeric strings go straight to the int overload; other strings go through
            // GetDidBySite, so an unknown key ends up querying dId -1.
            if (didstr.IsInt())
                return GetDidName(didstr.ToInt(-1));
            return GetDidName(GetDidBySite(didstr));
        }


        public static string GetDidName(DidEnum did)
        {
            return GetDidName((int)did);
        }


        /// <summary>
        ///     发送指定的语句，并返回指定字段名的内容
        /// </summary>
        /// <param name="DivisionDId">部门Id</param>
        /// <param name="fieldName">字段名</param>
        /// <param name="defvalue">缺省值</param>
        /// <returns>返回结果集中第一条数据指定列的内容，无数据时返回缺省值</returns>
        public static string GetDivisionInfo(string DivisionDId, string fieldName, string defvalue)
        {
            // The column name is concatenated into the SQL text, so only letters, digits and
            // underscores are allowed; anything else returns defvalue without a query.
            if (string.IsNullOrEmpty(fieldName) || !fieldName.All(c => char.IsLetterOrDigit(c) || c == '_'))
                return defvalue;
            DataProvider data = new DataProvider();
            IDbInterface opdb = Static_Config.DataProvider;
            string Result = defvalue;
            // A query is attempted only when ConnDb returns 1; any other result leaves Result at
            // defvalue.
            if (opdb.ConnDb(Static_Config.Process_SQLCon) == 1)
            {
                RyQuickSQL rySQLw = new RyQuickSQL("Division");
                // The id is bound as a parameter rather than concatenated.
                rySQLw.AddParameter("@DivisionDId", DivisionDId.ToInt());
                var ds = opdb.ReadData("select " + fieldName + " from Division where dId=@DivisionDId", rySQLw);
                if (data.HaveData(ds))
                {
                    var dr = ds.Tables[0].Rows[0];
                    // Only the first column of the first row is used; further rows are ignored.
                    Result = dr[0].ToString();
                }
            }
            // Free is called whether or not the connection succeeded.
            opdb.Free();
            return Result;
        }

        /// <summary>
        /// 获取did对应的网站Url地址
        /// </summary>
        /// <param name="did"></param>
        /// <param name="useLocal">是否强制使用local代理地址</param>
        /// <returns></returns>
        public static string GetSiteUrl(int did, bool useLocal)
        {
            // Undefined ints return "" here; a defined id with no URL branch, such as 10
            // (fgTaoGo), also returns "" from the switch default.
            if (!Enum.IsDefined(typeof(DidEnum), did))
                return "";
            return GetSiteUrl((DidEnum)did, useLocal);
        }

        /// <summary>
        /// 获取did对应的网站api地址
        /// </summary>
        /// <param name="did"></param>
        /// <param name="useLocal">是否强制使用local代理地址</param>
        /// <returns></returns>
        public static string GetSiteApi(int did, bool useLocal)
        {
            if (!Enum.IsDefined(typeof(DidEnum), did))
                return "";
            return GetSiteApi((DidEnum)did, useLocal);
        }


        /// <summary>
        /// 获取did对应的网站api地址
        /// </summary>
        /// <param name="did_enum">枚举类型的did</param>
        /// <param name="useLocal">是否强制使用local代理地址</param>
        /// <returns></returns>
        public static string GetSiteApi(DidEnum did_enum, bool useLocal)
        {
            // Without useLocal, the first four sites read the settable DefaultAPIUrl properties,
            // so changing those affects this method but not GetSiteUrl. g87GSW shares g87G's
            // addresses, and gJiShu ignores useLocal.
            switch (did_enum)
            {
                case DidEnum.g3H3:
                    return useLocal ? "http://www.portal-one-local.example/" : DefaultAPIUrl_g3H3;
                case DidEnum.g87G:
                case DidEnum.g87GSW:
                    return useLocal ? "http://www.portal-two-local.example/" : DefaultAPIUrl_g87G;
                case DidEnum.gDownBank:
                    return useLocal ? "http://www.portal-three-local.example/" : DefaultAPIUrl_gDownBank;
                case DidEnum.gDownXia:
                    return useLocal ? "http://www.portal-four-local.example/" : DefaultAPIUrl_gDownXia;
                case DidEnum.gDownWn:
                    return useLocal ? "http://www.portal-five.example/" : "http://portal-five.example/";
                case DidEnum.gAiDown:
                    return useLocal ? "http://portal-six.example/" : "http://portal-six.example/";
                case DidEnum.gJiShu:
                    return "http://app.portal-seven.example:1987/";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 获取did对应的网站Url地址
        /// </summary>
        /// <param name="did_enum">枚举类型的did</param>
        /// <param name="useLocal">是否强制使用local代理地址</param>
        /// <returns></returns>
        public static string GetSiteUrl(DidEnum did_enum, bool useLocal)
        {
            // Same branches as GetSiteApi, but every non-local address is a fixed literal instead
            // of a settable property.
            switch (did_enum)
            {
                case DidEnum.g3H3:
                    return useLocal ? "http://www.portal-one-local.example/" : "https://www.portal-one.example/";
                case DidEnum.g87G:
                case DidEnum.g87GSW:
                    return useLocal ? "http://www.portal-two-local.example/" : "https://www.portal-two.example/";
                case DidEnum.gDownBank:
                    return useLocal ? "http://www.portal-three-local.example/" : "https://www.portal-three.example/";
                case DidEnum.gDownXia:
                    return useLocal ? "http://www.portal-four-local.example/" : "https://www.portal-four.example/";
                case DidEnum.gDownWn:
                    return useLocal ? "http://www.portal-five.example/" : "http://portal-five.example/";
                case DidEnum.gAiDown:
                    return useLocal ? "http://portal-six.example" : "http://portal-six.example/";
                case DidEnum.gJiShu:
                    return "http://app.portal-seven.example:1987/";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Shorthand overloads that always pass useLocal=false.
        /// </summary>
        public static string GetSiteApi(DidEnum did_enum)
        {
            return GetSiteApi(did_enum, false);
        }

        public static string GetSiteApi(int did)
        {
            return GetSiteApi(did, false);
        }

        public static string GetSiteUrl(DidEnum did_enum)
        {
            return GetSiteUrl(did_enum, false);
        }

        public static string GetSiteUrl(int did)
        {
            return GetSiteUrl(did, false);
        }

        /// <summary>
        ///     获取http连接
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        public static string GetUrl(string Url)
        {
            // Only protocol-relative input starting with "//" is changed; any other string,
            // including one that already has a scheme, is returned as is.
            if (Url.IndexOfEx("//") == 0)
            {
                if (Url.IndexOfEx(".portal-one.example") >= 0 || Url.IndexOfEx(".portal-three.example") >= 0 || Url.IndexOfEx(".portal-two.example") >= 0)
                {
                    return "https:" + Url;
                }
                else if (Url.IndexOfEx(".portal-four.example") >= 0 || Url.IndexOfEx(".portal-seven.example") >= 0)
                {
                    return "https:" + Url;
                }
                else
                {
                    return "http:" + Url;
                }
            }
            else
                return Url;
        }

    }
}
