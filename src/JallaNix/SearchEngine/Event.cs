using System;

namespace JallaNix.SearchEngine
{
    /// <summary>
    /// 事件
    /// </summary>
    public static class Event
    {
        /// <summary>
        /// 状态变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="state"></param>
        public delegate void StateHandler(Object sender, string state);

        /// <summary>
        /// 进度变化事件
        /// </summary>
        /// <param name="sender"></param>
        public delegate void ProgressHandler(Object sender,int i,int Count);

        /// <summary>
        /// 是否取消事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="Cancel"></param>
        public delegate void CancelHandler(Object sender,out bool Cancel);

    }
}
