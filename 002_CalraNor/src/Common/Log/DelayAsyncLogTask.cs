/*
 * Queues log messages in a static blocking collection and hands them, one per ExecuteTask call, to
 * Logger.DoTriggerLogMessageEvent, which raises the logger's event. Producers call OfferLogMessage
 * from any thread, and the task started by Logger.Init drains the queue. Log event subscribers are
 * therefore called from whichever thread runs ExecuteTask, not from the thread that logged.
 */
using CalraNor.Common.Log.Eargs;
using CalraNor.Common.Threads;
using System;
using System.Collections.Concurrent;

namespace CalraNor.Common.Log
{
    public class DelayAsyncLogTask : ServiceTaskAdapter
    {
        /// <summary>
        /// Logger.ShutDown looks the running task up by this name, so it must match what
        /// GetTaskName returns.
        /// </summary>
        public const string TASK_NAME = "DelayAsyncLogTask";
        /// <summary>
        /// 任务名称
        /// </summary>
        private string taskName = TASK_NAME;
        /// <summary>
        /// 字符缓存区
        /// </summary>
        private static BlockingCollection<EargsLogMessage> LogMessageList = new BlockingCollection<EargsLogMessage>();
        /// <summary>
        /// 执行任务前的状态确认
        /// </summary>
        /// <returns></returns>
        public override int PreparedTask()
        {
            return 0;
        }
        /// <summary>
        /// 执行任务主体
        /// </summary>
        public override void ExecuteTask()
        {
            try
            {
                // Take blocks until a message has been queued, so a call made while the queue is
                // empty waits here.
                EargsLogMessage logMsg = TakeLogMessage();
                if(logMsg != null)
                {
                    Logger.Instance.DoTriggerLogMessageEvent(logMsg);
                }
                else
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                // An exception from a subscriber is written to the console and does not leave
                // ExecuteTask.
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// 执行任务结束后的清扫
        /// </summary>
        /// <returns></returns>
        public override int CleanTask()
        {
            return 0;
        }
        public override void TaskExecutedWatch(System.Diagnostics.Stopwatch watch)
        {
            
        }
        /// <summary>
        /// 获得任务名称
        /// </summary>
        /// <returns></returns>
        public override string GetTaskName()
        {
            return this.taskName;
        }
        public override void SetTaskName(string taskName)
        {
            
        }
        /// <summary>
        /// Null messages are dropped. Every other message goes into the one static collection,
        /// which all instances share.
        /// </summary>
        public static void OfferLogMessage(EargsLogMessage logMsg)
        {
            if (logMsg == null)
            {
                return;
            }
            LogMessageList.Add(logMsg);
        }
        /// <summary>
        /// 从任务队列取出日志事件
        /// </summary>
        /// <returns></returns>
        private static EargsLogMessage TakeLogMessage()
        {
            EargsLogMessage logMsg = null;
            logMsg = LogMessageList.Take();
            return logMsg;
        }

    }
}
