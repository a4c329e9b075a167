/*
 * Defines the result types shared by every store adapter and the factory that picks an adapter by
 * id. TargetResResult carries the outcome flags of a search together with a list of TargetRes
 * records. TargetRes describes one app and can translate its mod description and update notes into
 * Chinese through the JallaNix translation service. GetTargetGet maps known store ids to concrete
 * ITargetGet classes. For any other id it calls GetTargets, which instantiates each ITargetGet
 * type in the assembly, and returns the one whose Id matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ryCommon;

namespace Interface.TargetGet
{
    /// <summary>
    /// 多平台搜索返回
    /// </summary>
    public class TargetResResult
    {
        /// <summary>
        /// 是否正常
        /// </summary>
        public bool IsOk { get; set; } = false;
        /// <summary>
        /// 是否连接网站正常
        /// </summary>
        public bool SiteOk { get; set; } = false;
        /// <summary>
        /// 是否没有数据且获取错误
        /// </summary>
        public bool GetError { get; set; } = false;
        /// <summary>
        /// 请求的URL
        /// </summary>
        public string CurUrl { get; set; } = "";
        /// <summary>
        /// 状态码
        /// </summary>
        public int Code { get; set; } = 200;
        /// <summary>
        /// 信息
        /// </summary>
        public string StateMsg { get; set; } = "";
        /// <summary>
        /// 网页源码
        /// </summary>
        public string Html { get; set; } = "";

        /// <summary>
        /// 资源列表
        /// </summary>
        public List<TargetRes> List { get; set; } = new List<TargetRes>();

        /// <summary>
        /// 获取指定的接口
        /// </summary>
        /// <param name="appstore"></param>
        /// <returns></returns>
        public static ITargetGet GetTargetGet(string appstore)
        {
            ITargetGet tp = null;
            // An empty id falls back to AppBaoNew. Ids not listed here are looked up by reflection,
            // and null is returned if none matches.
            if (appstore.Length == 0 || appstore == "appbao")
            {
                tp = new AppBaoNew();//应用宝
            }
            else if (appstore == "9u")
            {
                tp = new App9U();//九游
            }
            else if (appstore == "hz")
            {
                tp = new AppHezuo();
            }
            else if (appstore == "huawei")
            {
                tp = new AppHuawei();//华为
            }
            else if (appstore == "vivo")
            {
                tp = new AppVivo();//vivo
            }
            else if (appstore == "keys")
            {
                tp = new AppKeysAnaly();//流量词
            }
            else if (appstore == "apkcombo")
            {
                tp = new AppApkCombo();//APKCombo
            }
            else if (appstore == "apkpure")
            {
                tp = new AppApkPure();//APKPure
            }
            else if (appstore == "liteapks")
            {
                tp = new AppLiteapks();//Liteapks
            }
            else if (appstore == "getmodsapk")
            {
                tp = new AppGetmodsapk();//Getmodsapk
            }
            else if (appstore == "gamekillerapp")
            {
                tp = new AppGamekillerapp();//Gamekillerapp
            }
            else if (appstore == "androeed")
            {
                tp = new AppAndroeed();//Androeed
            }
            else if (appstore == "magicmodapk")
            {
                tp = new AppMagicmodapk();//Magicmodapk
            }
            else if (appstore == "7723")
            {
                tp = new App7723();//7723
            }
            else if (appstore == "3839app")
            {
                tp = new App3839app();//3839App
            }
            else if (appstore == "app5play")
            {
                tp = new App5play();//5Play.vip
            }
            else
            {
                // The fallback constructs a fresh instance of every adapter on each call, then
                // keeps only the first whose Id equals the requested id.
                var list = GetTargets();
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Id == appstore)
                    {
                        tp = list[i];
                        break;
                    }
                }
            }
            return tp;
        }

        /// <summary>
        /// 获取全部的接口
        /// </summary>
        /// <returns></returns>
        public static List<ITargetGet> GetTargets()
        {
            // Scans only the executing assembly for types that implement ITargetGet.
            var assembly = Assembly.GetExecutingAssembly();
            var types = assembly.GetTypes().Where(a => a.GetInterfaces().Contains(typeof(ITargetGet))).ToArray();
            List<ITargetGet> targets = new List<ITargetGet>();
            foreach (var type in types)
            {
                // Skips types whose name contains "_Old" after the first character; a name
                // starting with "_Old" gives index 0 and is still included.
                if (type.Name.IndexOfEx("_Old") > 0)
                    continue;
                // Each matching type must be concrete and have a public parameterless constructor,
                // or CreateInstance throws.
                ITargetGet target = (ITargetGet)Activator.CreateInstance(type);
                targets.Add(target);
            }

            return targets;
        }
    }

    /// <summary>
    /// 资源
    /// </summary>
    public class TargetRes
    {

        /// <summary>
        /// 翻译模组说明
        /// </summary>
        /// <returns></returns>
        public string GetModInfoChs()
        {
            if (ModInfo.Length == 0)
                return "";

            // Translation is tried only when the text has at most two Chinese characters by
            // HanziCount, or is detected as Japanese; otherwise "" is returned even for a
            // non-empty ModInfo.
            if (ModInfo.GetLength().HanziCount <= 2 || ModInfo.IsJapanese())
            {
                // Engines are tried in this order and the first non-empty result wins; if all of
                // them fail, the method returns "".
                string[] list = new string[] { "youdao2", "youdao", "baidu" };
                for (int i = 0; i < list.Length; i++)
                {
                    var ret = JallaNix.API.Trans.Instance.ToChs(list[i], ModInfo, out var err);
                    if (ret != null && ret.Length > 0)
                    {
                        // Both ASCII and full-width question marks are stripped from the
                        // translation.
                        return ret.Replace("?", "").Replace("？", "");
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// 翻译更新说明
        /// </summary>
        /// <returns></returns>
        public string GetNewFeatureChs()
        {
            // The translated text is returned even when err is set; an error also copies err into
            // StateMsg and appends a log entry.
            string text = JallaNix.API.Trans.Instance.AutoToChs(NewFeature, out string err);
            if (err.Length > 0)
            {
                StateMsg = err;
                try
                {
                    // When the startup path contains "D:", the log is written beside the
                    // executable; otherwise it goes to a fixed path. Any failure to write the log
                    // is swallowed, so the translation result is still returned.
                    if (System.Windows.Forms.Application.StartupPath.IndexOfEx("D:") >= 0)
                    {
                        ryCommon.RyFiles.AppendAllText(System.Windows.Forms.Application.StartupPath + "\\trans.log",
                            "时间:" + DateTime.Now.ToString() + "\r\n" +
                            "包名:" + pkgName + "\r\n" +
                            "待翻译:\r\n" + NewFeature + "\r\n" +
                            "错误:\r\n" + err + "\r\n");
                    }
                    else
                    {
                        ryCommon.RyFiles.AppendAllText("D:\\pelreNia\\wwwroot\\webapi\\Bin\\trans.log",
                            "时间:" + DateTime.Now.ToString() + "\r\n" +
                            "包名:" + pkgName + "\r\n" +
                            "待翻译:\r\n" + NewFeature + "\r\n" +
                            "错误:\r\n" + err + "\r\n");
                    }
                }
                catch
                {

                }
            }
            return text;
        }


        /// <summary>
        /// 是否正常
        /// </summary>
        public bool IsOk { get; set; } = false;
        /// <summary>
        /// 是否连接网站正常
        /// </summary>
        public bool SiteOk { get; set; } = false;
        /// <summary>
        /// 是否没有数据且获取错误
        /// </summary>
        public bool GetError { get; set; } = false;
        /// <summary>
        /// 信息
        /// </summary>
        public string StateMsg { get; set; } = "";
        /// <summary>
        /// 资源名
        /// </summary>
        public string ResName { get; set; } = "";
        /// <summary>
        /// 包名
        /// </summary>
        public string pkgName { get; set; } = "";
        /// <summary>
        /// 开发者
        /// </summary>
        public string authorName { get; set; } = "";
        /// <summary>
        /// 对应的网站标识
        /// </summary>
        public string appId { get; set; } = "";
        /// <summary>
        /// 资源版本
        /// </summary>
        public string ResVer { get; set; } = "";
        /// <summary>
        /// 资源修改时间
        /// </summary>
        public string ResUpdateTime { get; set; } = "";
        /// <summary>
        /// 目标网站资源地址
        /// </summary>
        public string TargetUrl { get; set; } = "";
        /// <summary>
        /// APK下载地址
        /// </summary>
        public string ApkDownUrl { get; set; } = "";
        /// <summary>
        /// APK是否为xapk
        /// </summary>
        public bool IsXApk { get; set; } = false;
        /// <summary>
        /// 多线程下载地址
        /// </summary>
        public Dictionary<int, string> ApkMultiDownUrl { get; set; } = new Dictionary<int, string>();
        /// <summary>
        /// 图标地址
        /// </summary>
        public string IconUrl { get; set; } = "";

        /// <summary>
        /// 新版本变化
        /// </summary>
        public string NewFeature { get; set; } = "";
        /// <summary>
        /// 修改描述
        /// </summary>
        public string ModInfo { get; set; } = "";
        /// <summary>
        /// 截图
        /// </summary>
        public List<string> PreviewImgs=new List<string>();
        /// <summary>
        /// 隐私协议
        /// </summary>
        public string PrivacyAgreement { get; set; } = "";
        /// <summary>
        /// 备案
        /// </summary>
        public string BeiAn { get; set; } = "";
        /// <summary>
        /// 年龄限制
        /// </summary>
        public int Age { get; set; } = -1;
        /// <summary>
        /// 更新时间
        /// </summary>
        public long ApkPublishTime { get; set; } = 0;
        /// <summary>
        /// 大小
        /// </summary>
        public long FileSize { get; set; } = 0;
    }
}
