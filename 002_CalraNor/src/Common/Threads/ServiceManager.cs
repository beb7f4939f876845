/*
 * Holds one lazily created ServiceManager that owns a single ServiceExecutor, through which tasks
 * are started and looked up by name.
 */
using CalraNor.Common.Eargs;
using CalraNor.Common.Log;

namespace CalraNor.Common.Threads
{
    /// <summary>
    /// 线程上网线程服务管理
    /// </summary>
    public class ServiceManager
    {
        /**
         * 线程服务
         */
        private static ServiceManager instance;
        public static ServiceManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ServiceManager();
                }
                return instance;
            }
            
        }
        /// <summary>
        /// 线程服务执行器
        /// </summary>
        private ServiceExecutor serviceExecutor = new ServiceExecutor();
        /// <summary>
        /// 缺省构造
        /// </summary>
        private ServiceManager()
        {

        }
        public bool IsTaskRunning(string taskName)
        {
            bool running = false;
            // Example: a name the executor does not know gives null and so false. A task that is
            // found counts as running only while its IsRunning is true.
            IServiceTask task = this.CurrentExecutor.GetTaskByName(taskName);
            if (task != null && task.IsRunning)
            {
                running = true;
            }
            else
            {
                running = false;
            }
            return running;
        }
        public ServiceExecutor CurrentExecutor
        {
            get
            {
                // The same executor is returned on every call, so tasks started through it can be
                // found again by IsTaskRunning and Logger.ShutDown.
                return this.serviceExecutor;
            }
        }
        
    }
}
