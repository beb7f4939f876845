/*
 * Starts the program's services when the application starts and stops them when it exits. log4net
 * is configured first, so that later steps can log. The Logger, the application parameters and the
 * server time tick then read their configuration and are initialised. A task that prints the
 * running services is handed to the shared executor. On exit the tick manager is shut down before
 * the logger, the reverse of the start order.
 */
using System.Windows;
using CalraNor;
using CalraNor.Bussiness;
using CalraNor.Common;
using CalraNor.Common.Log;
using CalraNor.Common.Threads;

namespace EvraFen
{
    /// <summary>
    /// 程序入口：启动时读取配置并启动日志、心跳和任务打印，退出时关闭
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            log4net.Config.XmlConfigurator.Configure();
            Logger.Instance.ReadConfiguration();
            Logger.Instance.Init();
            RenbeviaParams.Instance.ReadConfiguration();
            ServerTimeTickManager.Instance.ReadConfiguration();
            ServerTimeTickManager.Instance.Init();
            ServiceManager.Instance.CurrentExecutor.Execute(new RunningServicePrintTask());
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ServerTimeTickManager.Instance.ShutDown();
            Logger.Instance.ShutDown();
            base.OnExit(e);
        }
    }
}
