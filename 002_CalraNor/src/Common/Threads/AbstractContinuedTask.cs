using System;
using System.Diagnostics;
using CalraNor.Common.Log;

namespace CalraNor.Common.Threads
{
    /// <summary>
    /// 持续执行的任务：重复执行任务主体直到被取消，然后进行清扫
    /// </summary>
    public abstract class AbstractContinuedTask : IServiceTask
    {
        /// <summary>
        /// 是否正在运行
        /// </summary>
        private volatile bool isRunning = false;
        /// <summary>
        /// 是否已请求取消
        /// </summary>
        private volatile bool isCancelled = false;

        /// <summary>
        /// 任务结束事件
        /// </summary>
        public event EventHandler<ServiceTaskEndEventArgs> TaskEndEvent;

        /// <summary>
        /// 从开始运行到清扫结束为true
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return isRunning;
            }
        }

        /// <summary>
        /// 请求结束任务
        /// </summary>
        public void CancelTask()
        {
            isCancelled = true;
        }

        /// <summary>
        /// 重复执行任务主体并计时，直到CancelTask，然后清扫并触发结束事件
        /// </summary>
        public void Run()
        {
            isRunning = true;
            while (!isCancelled)
            {
                Stopwatch watch = Stopwatch.StartNew();
                try
                {
                    ExecuteTask();
                    watch.Stop();
                    TaskExecutedWatch(watch);
                }
                catch (Exception ex)
                {
                    // An exception ends only this pass; the task goes on until it is cancelled.
                    Logger.LogError("AbstractContinuedTask.Run", "【" + GetTaskName() + "】 Catch an exception : " + ex.Message);
                }
            }
            try
            {
                CleanTask();
            }
            catch (Exception ex)
            {
                Logger.LogError("AbstractContinuedTask.Run", "【" + GetTaskName() + "】 Clean task failed : " + ex.Message);
            }
            isRunning = false;
            EventHandlerTrigger.TriggerEvent(TaskEndEvent, this, new ServiceTaskEndEventArgs(this));
        }

        /// <summary>
        /// 执行任务之前的预先准备
        /// </summary>
        /// <returns>结果，0成功，其他失败</returns>
        public abstract int PreparedTask();
        /// <summary>
        /// 执行任务的主体
        /// </summary>
        public abstract void ExecuteTask();
        /// <summary>
        /// 当任务结束的时候进行的清扫任务
        /// </summary>
        public abstract int CleanTask();
        /// <summary>
        /// 监控每次循环的时间
        /// </summary>
        public abstract void TaskExecutedWatch(Stopwatch watch);
        /// <summary>
        /// 获得任务名称
        /// </summary>
        public abstract string GetTaskName();
        /// <summary>
        /// 设定任务名称
        /// </summary>
        public abstract void SetTaskName(string taskName);
    }
}
