/*
 * A service task whose prepare, execute and clean steps do nothing. Its work is in
 * TaskExecutedWatch, which asks the current executor to print all task names and then blocks the
 * calling thread for 60 seconds.
 */
using System.Diagnostics;
using System.Threading;
using CalraNor.Common.Threads;

namespace CalraNor.Common
{
    public class RunningServicePrintTask : ServiceTaskAdapter
    {
        public const string TASK_NAME = "CurrentTaskPrinterTask";
        private string taskName = TASK_NAME;

        public override int PreparedTask()
        {
            return 0;
        }

        /// <summary>
        /// 执行任务
        /// </summary>
        public override void ExecuteTask()
        {
            return;
        }

        /// <summary>
        /// 清理任务
        /// </summary>
        public override int CleanTask()
        {
            return 0;
        }
        public override void TaskExecutedWatch(Stopwatch watch)
        {
            ServiceManager.Instance.CurrentExecutor.PrintAllTaskName();
            Thread.Sleep(60000);
        }
        public override string GetTaskName()
        {
            return this.taskName;
        }
        /// <summary>
        /// The argument is ignored, so GetTaskName always returns TASK_NAME.
        /// </summary>
        public override void SetTaskName(string taskName)
        {
            return;
        }
    }
}
