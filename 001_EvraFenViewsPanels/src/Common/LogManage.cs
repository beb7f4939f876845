/*
 * Turns file logging on and off per name by attaching a log4net FileAppender to the logger of the
 * same name. It keeps a table of the appenders it created, so that each name gets one appender and
 * cancelling can detach and close that same appender. Anything FileLogs writes under a name
 * reaches Logs/name.log only while that name is active here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalraNor.Common.Utils;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace EvraFen.Common
{
    /// <summary>
    /// 接收日志文件管理：为log4net中与文件同名的日志记录器添加或移除文件输出，
    /// CalraNor的FileLogs向该记录器写入
    /// </summary>
    public class LogManage
    {
        #region singleton
        /// <summary>
        /// Created on first access to Instance and kept for the program's lifetime.
        /// </summary>
        private static LogManage instance;

        public static LogManage Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LogManage();
                }

                return instance;
            }
        }

        private LogManage()
        {
        }
        #endregion

        /// <summary>
        /// 已创建的日志文件： name, appender
        /// </summary>
        private readonly Dictionary<string, FileAppender> appenders = new Dictionary<string, FileAppender>();

        /// <summary>
        /// 开始把name的日志写入程序目录下的Logs/name.log
        /// </summary>
        public void CreateLogFile(string name)
        {
            // Blank names are ignored, as are names already active, so a second call does not add
            // a second appender that would write every line twice.
            if (name.IsNull() || appenders.ContainsKey(name))
            {
                return;
            }
            // For example, the name "recv" writes to Logs/recv.log under the program directory,
            // appending across runs, one message per line with no timestamp or level.
            FileAppender appender = new FileAppender
            {
                Name = name,
                File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", name + ".log"),
                AppendToFile = true,
                Layout = new PatternLayout("%message%newline")
            };
            // log4net appenders take effect only after ActivateOptions, which applies the settings
            // above.
            appender.ActivateOptions();
            Logger logger = (Logger)LogManager.GetLogger(name).Logger;
            // Turning additivity off keeps these messages out of the appenders of the parent and
            // root loggers.
            logger.Additivity = false;
            logger.AddAppender(appender);
            // An unconfigured hierarchy logs nothing, so attaching an appender configures it.
            logger.Hierarchy.Configured = true;
            // Recorded so that CancelLogFile can find this exact appender again.
            appenders.Add(name, appender);
        }

        /// <summary>
        /// 停止写入并关闭文件
        /// </summary>
        public void CancelLogFile(string name)
        {
            FileAppender appender;
            if (name.IsNull() || !appenders.TryGetValue(name, out appender))
            {
                return;
            }
            Logger logger = (Logger)LogManager.GetLogger(name).Logger;
            // The appender is detached before it is closed, so no message is written to a closed
            // appender.
            logger.RemoveAppender(appender);
            appender.Close();
            appenders.Remove(name);
        }
    }
}
