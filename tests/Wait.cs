using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CalraNor.Common.Log;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Points the Mono test host at Tests.dll.config before any test reads configuration.</summary>
    public abstract class ConfiguredTest
    {
        static ConfiguredTest()
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(ConfiguredTest).Assembly.Location + ".config");
        }
    }

    /// <summary>Bounded waits, free ports and the log task shared by the tests.</summary>
    internal static class Wait
    {
        private static bool logStarted;

        /// <summary>Starts the log task once: Logger.Init again would find it running and cancel it.</summary>
        public static void StartLogging()
        {
            if (logStarted) return;
            Logger.Instance.Init();
            logStarted = true;
        }

        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
