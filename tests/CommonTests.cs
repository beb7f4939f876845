/*
 * Tests for the process-wide logging, task executor, configuration, time-tick, hex, number, IP,
 * JSON and cache helpers. Most assertions run against shared singletons such as Logger.Instance,
 * ServiceManager.Instance and ServerTimeTickManager.Instance, so each test undoes its
 * subscriptions or shutdowns in finally. Asynchronous results are polled with Wait.Until rather
 * than awaited. Configuration values come from the test assembly's config file, which
 * ConfiguredTest selects before any test runs.
 */
using System;
using System.Diagnostics;
using System.Threading;
using CalraNor.Bussiness;
using CalraNor.Common;
using CalraNor.Common.Log;
using CalraNor.Common.Log.Eargs;
using CalraNor.Common.Threads;
using CalraNor.Common.Utils;
using CalraNor.Services.NetClient.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CommonTests : ConfiguredTest
    {
        /// <summary>
        /// Test task whose preparation result is chosen by the test. A nonzero Prepared makes the
        /// executor refuse it. The fixed name is the key for both the executor's lookup and its
        /// refusal of a second task with a running name.
        /// </summary>
        private class CountingTask : ServiceTaskAdapter
        {
            public int Prepared;
            /// <summary>
            /// Volatile because CleanTask sets it on the executor's thread while the test thread
            /// polls it.
            /// </summary>
            public volatile bool Cleaned;
            public override int PreparedTask() { return Prepared; }
            public override void ExecuteTask() { Thread.Sleep(10); }
            public override int CleanTask() { Cleaned = true; return 0; }
            public override string GetTaskName() { return "CountingTask"; }
        }

        [Fact]
        public void LogInfoReachesSubscriberThroughTheLogTask()
        {
            EargsLogMessage got = null;
            // Filters on the probe text because other tests' messages reach the same shared
            // logger. The handler runs on the log thread.
            EventHandler<EargsLogMessage> handler = (s, e) => { if (e.Message.Contains("probe-42")) got = e; };
            Logger.Instance.OnLogMessageEvent += handler;
            try
            {
                // Messages reach subscribers only while the log task runs. Starting it a second
                // time would cancel it, so it is started only once across tests.
                Wait.StartLogging();
                Logger.LogInfo("Test", "probe-42");
                Assert.True(Wait.Until(() => got != null));
                Assert.Equal(Logger.INFO_KEY, got.Key);
                // Confirms that delivery went through the delayed log task registered with the
                // service manager.
                Assert.True(ServiceManager.Instance.IsTaskRunning(DelayAsyncLogTask.TASK_NAME));
            }
            finally
            {
                Logger.Instance.OnLogMessageEvent -= handler;
            }
        }

        [Fact]
        public void ExecutorRefusesRunningNameAndFailedPreparationAndEndsCancelledTask()
        {
            ServiceExecutor executor = ServiceManager.Instance.CurrentExecutor;
            CountingTask failing = new CountingTask { Prepared = 1 };
            // A nonzero preparation result makes Execute return nonzero and leaves the task
            // unregistered.
            Assert.NotEqual(0, executor.Execute(failing));
            Assert.Null(executor.GetTaskByName("CountingTask"));

            CountingTask task = new CountingTask();
            Assert.Equal(0, executor.Execute(task));
            Assert.True(Wait.Until(() => ServiceManager.Instance.IsTaskRunning("CountingTask")));
            // A second task with the same name is refused while the first is still running.
            Assert.NotEqual(0, executor.Execute(new CountingTask()));

            task.CancelTask();
            // Cancelling ends the run, and the executor then calls CleanTask, so both conditions
            // are awaited together.
            Assert.True(Wait.Until(() => !ServiceManager.Instance.IsTaskRunning("CountingTask") && task.Cleaned));
            // Removal from the executor's registry can lag behind the end of the run, so it is
            // polled separately.
            Assert.True(Wait.Until(() => executor.GetTaskByName("CountingTask") == null));
        }

        [Fact]
        public void ConfigHelperReadsAppSettingsAndTimeTickRaisesEvent()
        {
            Assert.Equal("TestPlat", ConfigHelper.GetConfigString("PlatId"));
            // A missing key gives null for strings, but the bool reader throws on the same missing
            // key. BadInt throws because it cannot be parsed.
            Assert.Null(ConfigHelper.GetConfigString("Missing"));
            Assert.Equal(500, ConfigHelper.GetConfigInt("TimeTick"));
            Assert.False(ConfigHelper.GetConfigBool("UseLog4Net"));
            Assert.ThrowsAny<Exception>(() => ConfigHelper.GetConfigInt("BadInt"));
            Assert.ThrowsAny<Exception>(() => ConfigHelper.GetConfigBool("Missing"));

            int ticks = 0;
            // Interlocked because the event is raised on the manager's timer thread.
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += (s, e) => Interlocked.Increment(ref ticks);
            // The configuration is read before Init, with the TimeTick of 500 asserted above, so
            // the five-second wait allows several ticks.
            ServerTimeTickManager.Instance.ReadConfiguration();
            ServerTimeTickManager.Instance.Init();
            try
            {
                Assert.True(Wait.Until(() => ticks > 0, 5000));
            }
            finally
            {
                // Stops the timer so ticks do not keep firing into later tests.
                ServerTimeTickManager.Instance.ShutDown();
            }
        }

        [Fact]
        public void HexTextRoundTripsAndIsNumberRefusesNonDigits()
        {
            // Parsing accepts spaces between pairs and lowercase digits. Formatting always yields
            // uppercase pairs separated by single spaces.
            Assert.Equal(new byte[] { 0x01, 0x2C, 0xFF }, Util.StringToByteArray("01 2C ff"));
            Assert.Equal(new byte[] { 0x01, 0x2C, 0xFF }, Util.StringToByteArray("012CFF"));
            Assert.Equal("01 2C FF", Util.ByteArrayToString(new byte[] { 0x01, 0x2C, 0xFF }));
            Assert.ThrowsAny<FormatException>(() => Util.StringToByteArray("0G"));
            Assert.True("123".IsNumber());
            // An empty string is not a number.
            Assert.False("".IsNumber());
            Assert.False("1a".IsNumber());
        }

        [Fact]
        public void IsIPAddrAcceptsOnlyAWholeDottedAddress()
        {
            // Each of the four groups must be 0–255. Leading text or a fifth group fails, so the
            // whole string has to match.
            Assert.True(DataValid.IsIPAddr("192.168.1.255"));
            Assert.False(DataValid.IsIPAddr("256.1.1.1"));
            Assert.False(DataValid.IsIPAddr("ip 1.2.3.4"));
            Assert.False(DataValid.IsIPAddr("1.2.3.4.5"));
        }

        [Fact]
        public void JsonContentToolsReadElements()
        {
            JObject json = JObject.Parse("{\"name\":\"a\",\"list\":[1,2],\"obj\":{\"k\":1}}");
            JsonContentTools tools = JsonContentTools.Instance;
            Assert.Equal("a", tools.GetElement("name", json));
            // A missing key gives the text "none" rather than null. The array and object readers
            // return null for a missing key or for a value of another kind.
            Assert.Equal("none", tools.GetElement("missing", json));
            Assert.Equal(2, tools.GetArrayElement("list", json).Count);
            Assert.Null(tools.GetArrayElement("missing", json));
            Assert.Equal("1", tools.GetObjectElement("obj", json)["k"].ToString());
            Assert.Null(tools.GetObjectElement("name", json));
        }

        [Fact]
        public void DataCacheKeepsValues()
        {
            // Under Mono, HttpRuntime takes over the configuration system, so the cache runs in a domain of its own.
            AppDomain domain = AppDomain.CreateDomain("cache", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Runs the static method inside the new domain. Its result comes back as the boxed
                // int stored with SetData.
                domain.DoCallBack(SetThenGetCache);
                Assert.Equal(7, domain.GetData("cached"));
            }
            finally
            {
                // Unloaded in finally so the domain does not outlive a failed assertion.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Static, so the callback crosses into the other domain without an instance of the test
        /// class.
        /// </summary>
        private static void SetThenGetCache()
        {
            DataCache.SetCache("cache-key", 7);
            AppDomain.CurrentDomain.SetData("cached", DataCache.GetCache("cache-key"));
        }
    }
}
