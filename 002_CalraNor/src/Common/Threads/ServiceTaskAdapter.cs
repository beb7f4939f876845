using System.Diagnostics;


namespace CalraNor.Common.Threads
{
    /// <summary>
    /// 任务适配器，方便自定义任务进行继承
    /// </summary>
    public class ServiceTaskAdapter : AbstractContinuedTask
    {
        /// <summary>
        /// 执行任务之前的预先准备
        /// </summary>
        /// <returns>结果，0成功，其他失败</returns>
        public override int PreparedTask()
        {
            // Returning 0 reports success; subclasses override only the steps they need.
            return 0;
        }
        /// <summary>
        /// 执行任务的主体
        /// </summary>
        public override void ExecuteTask()
        {
            
        }
        /// <summary>
        /// 当任务结束的时候进行的清扫任务
        /// </summary>
        /// <returns></returns>
        public override int CleanTask()
        {
            return 0;
        }
        /// <summary>
        /// 监控每次循环的时间，时间过长可推断业务阻塞
        /// </summary>
        /// <param name="watch"></param>
        public override void TaskExecutedWatch(Stopwatch watch)
        {

        }
        /// <summary>
        /// 获得任务名称
        /// </summary>
        /// <returns></returns>
        public override string GetTaskName()
        {
            // This returns this class's private field, so a subclass that declares its own name
            // field must also override GetTaskName, as DelayAsyncLogTask does.
            return this.taskName;
        }
        /// <summary>
        /// 设定任务名称
        /// </summary>
        /// <param name="taskName">任务名称（用于标识任务）</param>
        public override void SetTaskName(string taskName)
        {
            
        }
        /// <summary>
        /// 任务名称
        /// </summary>
        private string taskName = "ServiceTaskAdapter";
    }
}
