using System;

namespace CalraNor.Common.Eargs
{
    /// <summary>
    /// 心跳包事件的实例
    /// </summary>
    public class EargsTimeTick : EventArgs
    {
        /// <summary>
        /// 用于创建心跳事件
        /// </summary>
        public EargsTimeTick()
        {

        }
    }
}
