/*
 * Runs each task on its own background thread and keeps it in a table under its name. A name can
 * be reused once the task held under it has stopped. PreparedTask runs on the caller's thread
 * before the thread is created, and a failing task is never stored. The task-end event removes a
 * finished task, but only while the table still holds that same instance.
 */
using System.Collections.Generic;
using System.Threading;
using CalraNor.Common.Log;

namespace CalraNor.Common.Threads
{
    /// <summary>
    /// 按名称持有任务，并让每个任务在自己的后台线程中运行
    /// </summary>
    public class ServiceExecutor : IServiceExecutor
    {
        /// <summary>
        /// 任务列表： taskName, task
        /// </summary>
        private readonly Dictionary<string, IServiceTask> tasks = new Dictionary<string, IServiceTask>();

        /// <summary>
        /// 执行任务
        /// </summary>
        /// <returns>0成功；1同名任务正在运行；2任务准备失败</returns>
        public int Execute(IServiceTask task)
        {
            string taskName = task.GetTaskName();
            // The check, the preparation and the store happen under one lock, so two calls with
            // the same name cannot both pass the running check.
            lock (tasks)
            {
                IServiceTask held = GetTaskByName(taskName);
                // A task that is held but no longer running is replaced by the new one.
                if (held != null && held.IsRunning)
                {
                    return 1;
                }
                if (task.PreparedTask() != 0)
                {
                    return 2;
                }
                tasks[taskName] = task;
            }
            // The handler is attached before the thread starts, so the end event cannot fire
            // before anyone listens.
            task.TaskEndEvent += TaskEndEventHandler;
            // A background thread, so the program can exit while a task waits.
            Thread thread = new Thread(task.Run)
            {
                IsBackground = true,
                Name = taskName
            };
            thread.Start();
            return 0;
        }

        /// <summary>
        /// 获取任务，不存在时返回null
        /// </summary>
        public IServiceTask GetTaskByName(string taskName)
        {
            // Monitor locks are re-entrant, so Execute and the end handler can call this while
            // they already hold the lock.
            lock (tasks)
            {
                IServiceTask task;
                tasks.TryGetValue(taskName, out task);
                return task;
            }
        }

        /// <summary>
        /// 输出所有任务名称
        /// </summary>
        public void PrintAllTaskName()
        {
            List<string> names;
            lock (tasks)
            {
                // The names are copied under the lock and logged outside it, so logging does not
                // block Execute.
                names = new List<string>(tasks.Keys);
            }
            foreach (string name in names)
            {
                Logger.LogInfo("ServiceExecutor.PrintAllTaskName", "【Task】： " + name);
            }
        }

        /// <summary>
        /// 任务结束后从执行器中移除
        /// </summary>
        private void TaskEndEventHandler(object sender, ServiceTaskEndEventArgs args)
        {
            IServiceTask task = args.Task;
            lock (tasks)
            {
                string taskName = task.GetTaskName();
                // A newer task held under the same name is kept.
                if (GetTaskByName(taskName) == task)
                {
                    tasks.Remove(taskName);
                }
            }
        }
    }
}
