/*
 * Keeps program-wide settings: constants and static fields for title, version, timer interval and
 * resource paths, plus per-instance values reached through a lazily created singleton.
 * ReadConfiguration fills PlatId from configuration, and MainControl registers itself as
 * AppMainWindow when constructed.
 */
using System;
using CalraNor.Common.Log;
using CalraNor.Common;

namespace CalraNor
{
    public class RenbeviaParams
    {
        #region Define 
        public static bool FALSE_DEFINE = false;

        /// <summary>
        /// SetMainWindows overwrites Title and Version when it is given non-empty values.
        /// </summary>
        public static string Title = "示 例 WCS 控 制 系 统";
        public static string Version = "V1.0.0";

        /// <summary>
        /// Milliseconds; the initial interval given to the server tick timer.
        /// </summary>
        public const double SYSTEM_TIMER_ELASPED_INTERVAL = 2000;

        /// <summary>
        /// The same Resources folder given both as a relative file path and as a site-of-origin
        /// pack URI.
        /// </summary>
        public const string imagePath = "./Resources/";
        public const string imagePathPack = "pack://SiteOfOrigin:,,,/Resources/";


        #endregion

        #region read from configuration
        public MainControl AppMainWindow { get; set; }

        public string HomePage = "";

        public string PlatId { get; set; }


        #endregion

        public void ReadConfiguration()
        {
            string exceptionMethodName = "RenbeviaParams.ReadConfguration";
            try
            {
                // On failure only a log entry is written, and PlatId keeps its previous value,
                // which is null if it was never set.
                PlatId = ConfigHelper.GetConfigString("PlatId");
            }
            catch (System.Exception ex)
            {
                Logger.LogError(exceptionMethodName, "【RenbeviaParams】： Read Configuration Failed : Exception : " + ex.Message);
            }
        }

        #region 单例
        private static RenbeviaParams instance;

        public static RenbeviaParams Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RenbeviaParams();
                }

                return instance;
            }
        }

        private RenbeviaParams()
        {

        }
        #endregion
    }
}
