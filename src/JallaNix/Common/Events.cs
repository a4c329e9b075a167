using JallaNix.TypeInfos;

namespace JallaNix.Common.Events
{
    /// <summary>
    /// 文本变化事件（如状态变化）
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="text">文本</param>
    public delegate void StringHandler(object sender, string text);

    /// <summary>
    /// 添加日志事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="log">日志</param>
    public delegate void LogHandler(object sender, LogInfo log);
}
