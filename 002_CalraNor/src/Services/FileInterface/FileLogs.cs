/*
 * Writes an Info message to the log4net logger named after the log file. Output reaches a file
 * only if appenders are attached to that logger, for example by LogManage.CreateLogFile.
 */
using CalraNor.Common.Utils;
using log4net;

namespace CalraNor.Services.FileInterface
{
    /// <summary>
    /// 按文件名记录日志：写入log4net中同名的日志记录器，由程序为其添加文件输出
    /// </summary>
    public class FileLogs
    {
        public static void LogInfo(string logFileName, string message)
        {
            // A blank file name writes nothing.
            if (logFileName.IsNull())
            {
                return;
            }
            LogManager.GetLogger(logFileName).Info(message);
        }
    }
}
