using System;


namespace CalraNor.Common.Log.Eargs
{
    /// <summary>
    /// 日志信息事件的实例
    /// </summary>
    public class EargsLogMessage : EventArgs
    {
        /// <summary>
        /// 日志信息类型
        /// </summary>
        private String key;
        /// <summary>
        /// 日志信息
        /// </summary>
        private String message;
        /// <summary>
        /// 创建日志信息事件
        /// </summary>
        /// <param name="_key">日志信息类型</param>
        /// <param name="_msg">日志信息</param>
        public EargsLogMessage(String _key,String _msg)
        {
            // When Logger builds this, the key is one of its level constants and the message
            // already carries the level prefix and timestamp.
            this.key = _key;
            this.message = _msg;
        }
        /// <summary>
        /// 返回日志信息类型
        /// </summary>
        public String Key
        {
            // The value is read-only; neither field changes after construction.
            get
            {
                return this.key;
            }
            
        }
        /// <summary>
        /// 返回日志信息
        /// </summary>
        public String Message
        {
            get
            {
                return this.message;
            }
        }
    }
}
