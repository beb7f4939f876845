/*
 * Formats log lines with the time, an optional method name and the thread id, writes them to
 * log4net when that is enabled, and queues them for DelayAsyncLogTask so OnLogMessageEvent
 * subscribers get them later. Each LogX method builds the line and writes it to log4net on the
 * caller's thread if useLog4Net is true. It then offers a keyed EargsLogMessage with a level
 * prefix to the task's queue. ReadConfiguration sets useLog4Net, and until it runs log4net is
 * skipped. Init starts the task that drains the queue and raises the event, and messages offered
 * before then wait in the queue.
 */
using System;
using System.Reflection;

using log4net;
using CalraNor.Common.Log.Eargs;
using CalraNor.Common.Utils;
using CalraNor.Common.Threads;

namespace CalraNor.Common.Log
{
    /// <summary>
    /// 日志记录器
    /// 原为保证系统执行效率，若日志记录失败不管
    /// 现调整为重新整理逻辑，使其日志系统完整并且不影响执行效率
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// 调试信息
        /// </summary>
        public const string INFO_KEY = "Info";
        /// <summary>
        /// 调式信息
        /// </summary>
        public const string DEBUG_KEY = "Debug";
        /// <summary>
        /// 警告信息
        /// </summary>
        public const string WARN_KEY = "Warn";
        /// <summary>
        /// 错误信息
        /// </summary>
        public const string ERROR_KEY = "Error";
        /// <summary>
        /// 异常信息
        /// </summary>
        public const string FATAL_KEY = "Fatal";
        /// <summary>
        /// 静态的启动log4net
        /// </summary>
        private static ILog logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 日志信息实例
        /// </summary>
        private static Logger instance = null;
        private static readonly object instanceLock = new object();
        /// <summary>
        /// 是否使用log4net系统
        /// </summary>
        private static bool useLog4Net = false;
        /// <summary>
        /// 获取日志实例
        /// </summary>
        public static Logger Instance
        {
            get
            {
                // Locked, so threads logging at startup all get the one instance.
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new Logger();
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// 缺省构造函数
        /// </summary>
        private Logger()
        {

        }
        /// <summary>
        /// 日志记录器初始化
        /// </summary>
        public void Init()
        {
            // An Execute result of 0 counts as success. Any other value makes Init call ShutDown,
            // which cancels the task only if one named DelayAsyncLogTask.TASK_NAME is found
            // running.
            int result = ServiceManager.Instance.CurrentExecutor.Execute(new DelayAsyncLogTask());
            if (result != 0)
            {
                ShutDown();
            }
        }
        /// <summary>
        /// 读取配置项
        /// </summary>
        public void ReadConfiguration()
        {
            try
            {
                // A failure reading the setting is only printed to the console, and useLog4Net
                // keeps its previous value, false by default.
                useLog4Net = ConfigHelper.GetConfigBool("UseLog4Net");
            }
            catch (Exception ex)
            {
                Console.WriteLine("初始化日志系统失败！【" + ex.Message + "】");
            }

        }
        /// <summary>
        /// 关闭异步线程
        /// </summary>
        public void ShutDown()
        {
            // Cancellation goes through the task found by name, so nothing happens when no task
            // with that name is registered or it is not running.
            if (ServiceManager.Instance.IsTaskRunning(DelayAsyncLogTask.TASK_NAME))
            {
                IServiceTask task = ServiceManager.Instance.CurrentExecutor.GetTaskByName(DelayAsyncLogTask.TASK_NAME);
                if (task != null)
                {
                    task.CancelTask();
                }
            }
        }
        /// <summary>
        /// Debug调试信息
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="message"></param>
        public static void LogDebug(string methodName, string message)
        {
            string logMsg = CreateLogMessage(methodName, message);
            if (useLog4Net)
            {
                logger.Debug(logMsg);
            }
            // The queued text carries a level prefix, but the log4net line above does not, since
            // log4net records the level itself.
            Instance.TriggerLogMessageEvent(DEBUG_KEY, "【Debug:】" + logMsg);
        }
        /// <summary>
        /// Info调试信息
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="message"></param>
        public static void LogInfo(string methodName, string message)
        {
            string logMsg = CreateLogMessage(methodName, message);
            if (useLog4Net)
            {
                logger.Info(logMsg);
            }
            Instance.TriggerLogMessageEvent(INFO_KEY, "【Info:】" + logMsg);
        }
        /// <summary>
        /// 警告信息
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="message"></param>
        public static void LogWarn(string methodName, string message)
        {
            string logMsg = CreateLogMessage(methodName, message);
            if (useLog4Net)
            {
                logger.Warn(logMsg);
            }
            Instance.TriggerLogMessageEvent(WARN_KEY, "【Warn:】" + logMsg);
        }
        /// <summary>
        /// 错误信息
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="message"></param>
        public static void LogError(string methodName, string message)
        {
            string logMsg = CreateLogMessage(methodName, message);
            if (useLog4Net)
            {
                logger.Error(logMsg);
            }
            Instance.TriggerLogMessageEvent(ERROR_KEY, "【Error:】" + logMsg);
        }
        /// <summary>
        /// 异常信息
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="message"></param>
        public static void LogFatal(string methodName, string message)
        {
            string logMsg = CreateLogMessage(methodName, message);
            if (useLog4Net)
            {
                logger.Fatal(logMsg);
            }
            Instance.TriggerLogMessageEvent(FATAL_KEY, "【Fatal:】" + logMsg);
        }

        /// <summary>
        /// 定义日志记录的事件
        /// </summary>
        public event EventHandler<EargsLogMessage> OnLogMessageEvent;
        /// <summary>
        /// 组织日志事件数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="message"></param>
        private void TriggerLogMessageEvent(string key, string message)
        {
            // The key is one of the level constants, so subscribers can filter by level without
            // parsing the text.
            EargsLogMessage args = new EargsLogMessage(key, message);
            DelayAsyncLogTask.OfferLogMessage(args);
        }
        /// <summary>
        /// 提供给DelayAsyncLogTask用于处理缓存中的日志信息
        /// </summary>
        /// <param name="args"></param>
        public void DoTriggerLogMessageEvent(EargsLogMessage args)
        {
            // Reads the event through Instance, the only Logger there can be since the constructor
            // is private. With no subscribers the dequeued message is dropped.
            if (Instance.OnLogMessageEvent != null)
            {
                EventHandlerTrigger.TriggerEvent(Instance.OnLogMessageEvent, Instance, args);
            }
        }
        /// <summary>
        /// 加强时间格式化
        /// </summary>
        /// <returns></returns>
        private static string CreateLogMessage(string methodName, string message)
        {
            String logMsg = "";
            try
            {
                int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                DateTime day = System.DateTime.Now;
                // Example: methodName "Save", message "done" and thread 7 give "[<now>]
                // done【方法:Save】【线程:7】", where <now> is DateTime.Now.ToString() in the current
                // culture. When DataValid.IsNull reports methodName as null, the method tag is
                // left out.
                if (DataValid.IsNull(methodName))
                {
                    logMsg = "[" + day.ToString() + "] " + message + "【线程:" + threadId.ToString() + "】";
                }
                else
                {
                    logMsg = "[" + day.ToString() + "] " + message + "【方法:" + methodName + "】" +
                        "【线程:" + threadId.ToString() + "】";
                }
            }
            catch (Exception ex)
            {
                // A failure while formatting still returns a non-empty line naming the exception,
                // so logging calls do not throw from here.
                logMsg = "生成日志信息捕获未知异常" + ex.Message;
            }
            return logMsg;
        }
        /// <summary>
        /// 判断是否使用log4net系统
        /// </summary>
        public static bool UseLog4Net
        {
            get
            {
                // Reflects the value last read by ReadConfiguration.
                return useLog4Net;
            }
        }
    }
}
