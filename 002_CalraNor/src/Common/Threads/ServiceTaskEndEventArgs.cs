/*
 * Event data that carries the IServiceTask whose run has ended, for handlers of a task-end event.
 */
using System;

namespace CalraNor.Common.Threads
{
    /// <summary>
    /// 服务任务结束事件数据
    /// 自定义Event类
    /// </summary>
    public class ServiceTaskEndEventArgs : EventArgs
    {
        private IServiceTask task;
        /// <summary>
        /// 构造函数，传入结束的任务
        /// </summary>
        /// <param name="_task"></param>
        public ServiceTaskEndEventArgs(IServiceTask _task)
        {
            this.task = _task;
        }
        /// <summary>
        /// 返回的任务
        /// </summary>
        public IServiceTask Task
        {

            get
            {
                return this.task;
            }
            // The setter lets a handler replace the carried task, and later handlers that share
            // this instance see the new one.
            set
            {
                this.task = value;
            }
        }
    }
}
