/*
 * Runs one repeating System.Timers.Timer and turns each Elapsed tick into an OnServerTimeTickEvent
 * raised through EventHandlerTrigger. The expected order is ReadConfiguration to load the TimeTick
 * interval, then Init to subscribe the internal handler, create the timer and start it, and
 * finally ShutDown to stop and dispose it. The timer sits in a static field, so every instance
 * shares it, and its ticks arrive on a thread-pool thread rather than on a UI thread.
 */
using CalraNor.Common;
using CalraNor.Common.Eargs;
using CalraNor.Common.Log;
using System;
using System.Timers;

namespace CalraNor.Bussiness
{
    public class ServerTimeTickManager
    {
        public const string TIME_TICK_KEY = "TimeTick";

        /// <summary>
        /// Null until CreateTimer runs and again after DisposeTimer, which lets a later Init build
        /// a fresh timer.
        /// </summary>
        private static Timer mainTimer = null;
        /// <summary>
        /// Milliseconds read from the TimeTick setting. It stays 0 if ReadConfiguration is skipped
        /// or fails, and StartTimer then raises it to 500.
        /// </summary>
        private int timeTickInterval;

        #region singleton
        private static ServerTimeTickManager instance;

        public static ServerTimeTickManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ServerTimeTickManager();
                }

                return instance;
            }
        }

        public ServerTimeTickManager()
        {
           
        }
        #endregion

        public event EventHandler<EargsTimeTick> OnServerTimeTickEvent;

        private void CreateTimer()
        {
            if (mainTimer == null)
            {
                mainTimer = new Timer();
                mainTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerElapsedEventHandler);
                // This starting interval is replaced by StartTimer before the timer is first
                // enabled.
                mainTimer.Interval = RenbeviaParams.SYSTEM_TIMER_ELASPED_INTERVAL;
                mainTimer.AutoReset = true;
                mainTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Values under 500 ms are raised to 500, so a configured 0 or 200 both give a 500 ms tick.
        /// </summary>
        private void StartTimer(int mills)
        {
            if (mills < 500)
            {
                mills = 500;//防止监控频率过多导致界面卡顿
            }

            // A timer that is already running keeps its interval, so a second call neither
            // restarts it nor changes the interval.
            if (mainTimer != null && mainTimer.Enabled == false)
            {
                mainTimer.Interval = mills;
                mainTimer.Start();
            }
        }

        public void StopTimer()
        {
            if (mainTimer != null)
            {
                mainTimer.Stop();
            }
        }

        public void DisposeTimer()
        {
            if (mainTimer != null)
            {
                mainTimer.Stop();
                mainTimer.Dispose();
                // Clearing the field after Dispose means StopTimer and StartTimer skip the
                // disposed timer.
                mainTimer = null;
            }
        }

        private void TimerElapsedEventHandler(object source, System.Timers.ElapsedEventArgs e)
        {
            DoTriggerTimeTickEvent(null);
        }

        private void DoTriggerTimeTickEvent(object dummyObj)
        {
            // With no subscribers, no event arguments are built. After Init the internal handler
            // is subscribed, so this check passes.
            if (OnServerTimeTickEvent != null)
            {
                EventHandlerTrigger.TriggerEvent<EargsTimeTick>(OnServerTimeTickEvent, this, new EargsTimeTick());
            }
        }

        public void Init()
        {
            OnServerTimeTickEvent += ServerTimeTickEventHandler;
            CreateTimer();
            StartTimer(this.timeTickInterval);
        }

        /// <summary>
        /// A missing or invalid setting is only logged, and the interval keeps its previous value.
        /// </summary>
        public void ReadConfiguration()
        {
            try
            {
                timeTickInterval = ConfigHelper.GetConfigInt(TIME_TICK_KEY);
            }
            catch (System.Exception ex)
            {
                Logger.LogError("SortInfoManager.ReadConfiguration", "【ServerInfo】：  SortInfoManager read configuration Failed : " + ex.Message);
            }
        }

        public void ShutDown()
        {
            CloseAllTimer();
        }

        private void ServerTimeTickEventHandler(object sender, EargsTimeTick args)
        {
            try
            {
                 
            }
            catch (System.Exception ex)
            {
                Logger.LogError("ServerTimeTickHandler", "【Bussiness】： " + ex.Message);
            }
        }

        private void CloseAllTimer()
        {
            StopTimer();
            DisposeTimer();
        }        
    }
}
