using System;

namespace CalraNor.Common
{
    /// <summary>
    ///  EventHandler 触发进行单例封装
    /// </summary>
    public class EventHandlerTrigger
    {
        /// <summary>
        ///  触发EventHandler
        /// </summary>
        /// <param name="handler">事件对应的实现类</param>
        /// <param name="source">触发EventHandler的对象</param>
        public static void TriggerEvent(EventHandler handler, object source)
        {
            // A null handler makes the call a no-op. Handlers run synchronously in order, and an
            // exception in one stops the rest and reaches the caller.
            if (handler != null)
            {
                handler(source, EventArgs.Empty);
            }
        }
 
        /// <summary>
        /// 触发EventHanlder
        /// </summary>
        /// <typeparam name="T">事件参数对象</typeparam>
        /// <param name="handler">EventHanlder事件处理</param>
        /// <param name="source">触发事件的对象</param>
        /// <param name="args">事件参数</param>
        public static void TriggerEvent<T>(EventHandler<T> handler, object source, T args)
            where T : EventArgs
        {
            // Same as above: no subscribers means a no-op, and a throwing handler stops the
            // remaining ones.
            if (handler != null)
            {
                handler(source, args);
            }
        }
    }
}
