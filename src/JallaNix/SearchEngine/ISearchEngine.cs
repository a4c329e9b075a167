using System;
using System.ComponentModel;
using JallaNix.SearchEngine.Types;

namespace JallaNix.SearchEngine
{
    /// <summary>
    /// 搜索引擎
    /// </summary>
    public interface ISearchEngine
    {
        /// <summary>
        /// 搜索引擎的名称
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// ID
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// 重试次数
        /// </summary>
        int RetryTime { get; set; }

        /// <summary>
        /// 是否不重试
        /// </summary>
        bool NoRetry { get; set; }

        /// <summary>
        /// Cookie
        /// </summary>
        string Cookie { get; set; }

        /// <summary>
        /// 获取页数
        /// </summary>
        int GetPageCount { get; set; }

        /// <summary>
        /// 进度变化事件
        /// </summary>
        [Description("在进度变化时激发")]
        event Event.ProgressHandler OnProgress;

        /// <summary>
        /// 状态变化事件
        /// </summary>
        [Description("在状态变化时激发")]
        event Event.StateHandler OnStateChange;

        /// <summary>
        /// 日志变化
        /// </summary>
        [Description("在日志变化时激发")]
        event Event.StateHandler OnLogChange;

        /// <summary>
        /// 是否取消执行
        /// </summary>
        [Description("是否取消执行")]
        event Event.CancelHandler OnCancel;

        /// <summary>
        /// 通过URL获取数据
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        SearchResult Get(Uri Url);

        /// <summary>
        /// 通过HTML获取数据
        /// </summary>
        /// <param name="html"></param>
        /// <param name="referUrl"></param>
        /// <returns></returns>
        SearchResult GetHtml(string html, string referUrl = "");

        /// <summary>
        /// 获取单词
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="Word"></param>
        /// <returns></returns>
        SearchResult GetWord(int Page, string Word);
    }
}
