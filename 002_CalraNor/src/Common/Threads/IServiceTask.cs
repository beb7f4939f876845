using System;

namespace CalraNor.Common.Threads
{
    /// <summary>
    /// 可由ServiceExecutor按名称管理并在后台线程执行的任务
    /// </summary>
    public interface IServiceTask
    {
        /// <summary>
        /// 任务是否正在运行
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// 请求结束任务，当前循环结束后执行清扫
        /// </summary>
        void CancelTask();

        /// <summary>
        /// 获得任务名称
        /// </summary>
        string GetTaskName();

        /// <summary>
        /// 执行任务之前的预先准备
        /// </summary>
        /// <returns>结果，0成功，其他失败</returns>
        int PreparedTask();

        /// <summary>
        /// 执行任务直到被取消，由执行器在自己的线程中调用
        /// </summary>
        void Run();

        /// <summary>
        /// 任务结束事件
        /// </summary>
        event EventHandler<ServiceTaskEndEventArgs> TaskEndEvent;
    }
}
