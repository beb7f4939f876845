/*
 * Reads appSettings values from the application configuration file. The typed readers parse the
 * string value and let any missing or malformed value fail with an exception.
 */
using System.Configuration;

namespace CalraNor.Common
{
    /// <summary>
    /// 读取程序配置文件appSettings中的配置项
    /// </summary>
    public class ConfigHelper
    {
        /// <summary>
        /// 读取字符串配置，不存在时返回null
        /// </summary>
        public static string GetConfigString(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// 读取布尔配置，不存在或格式错误时抛出异常
        /// </summary>
        public static bool GetConfigBool(string key)
        {
            // A missing key gives null, and bool.Parse then throws; "True" and "false" are
            // accepted in any letter case.
            return bool.Parse(GetConfigString(key));
        }

        /// <summary>
        /// 读取整数配置，不存在或格式错误时抛出异常
        /// </summary>
        public static int GetConfigInt(string key)
        {
            return int.Parse(GetConfigString(key));
        }
    }
}
