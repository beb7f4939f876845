/*
 * Builds "date time" strings for queries and pads single time fields to two digits.
 * createQueryTimeStamp keeps the date part, turns slash separators into dashes and appends hour,
 * minute and second, using "00" for any missing part. The parts are appended exactly as given, so
 * doGetTimeForTwo can pad them beforehand.
 */
using System;
using System.Linq;

namespace CalraNor.Common.Utils
{
    /// <summary>
    /// 时间工具
    /// </summary>
    class TimeUtil
    {
        /// <summary>
        /// 日度拼接查询时间戳结构
        /// </summary>
        /// <param name="date"></param>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static string createQueryTimeStamp(string date, string hour, string minute, string second)
        {
            string yearMonthDay = "0000-00-00";
            string year = "0000";
            string month = "00";
            string day = "00";
            try
            {
                // Only the text before the first space is used, so any time inside date is
                // dropped. A null date throws and takes the fallback below.
                yearMonthDay = date.Split(' ')[0];
                if (yearMonthDay != null)
                {
                    if (yearMonthDay.Contains("/"))
                    {
                        // Example: "a/b/c" becomes "a-b-c". Parts after the third are ignored, and
                        // fewer than three throw and take the fallback. A date without "/" is kept
                        // as it is.
                        string[] yearMonthDay2 = yearMonthDay.Split('/');
                        year = yearMonthDay2[0];
                        month = yearMonthDay2[1];
                        day = yearMonthDay2[2];
                        yearMonthDay = year + "-" + month + "-" + day;
                    }
                }
                yearMonthDay = yearMonthDay + " ";
                // Example: hour "9", minute "" and second "5" append "9:00:5" after the space.
                // Values are not padded.
                if (hour != null && hour != "")
                {
                    yearMonthDay = yearMonthDay + hour;
                }
                else
                {
                    yearMonthDay = yearMonthDay + "00";
                }
                if (minute != null && minute != "")
                {
                    yearMonthDay = yearMonthDay + ":" + minute;
                }
                else
                {
                    yearMonthDay = yearMonthDay + ":00";
                }
                if (second != null && second != "")
                {
                    yearMonthDay = yearMonthDay + ":" + second;
                }
                else
                {
                    yearMonthDay = yearMonthDay + ":00";
                }
            }
            catch (Exception ex)
            {
                // Any failure returns a fixed timestamp string instead of throwing.
                yearMonthDay = "2015-11-11 00:00:00";
            }
            return yearMonthDay;
        }
        /// <summary>
        /// 判断个位数的url组合字段小于0，如小于0返回00
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string doGetTimeForTwo(string time)
        {
            string to = "00";
            try
            {
                // Example: "7" and "07" give "07" and "42" stays "42". Negative, three-digit or
                // non-numeric input gives "00".
                int t = int.Parse(time);
                // A value from 10 to 99 returns the input text itself, so " 42" keeps its space
                // and "+42" its sign, because int.Parse accepts surrounding whitespace and a
                // leading sign.
                if (t >= 0 && t < 10)
                {
                    to = "0" + t;
                }
                else if (t >= 10 && t < 100)
                {
                    to = time;
                }
                else
                {
                    to = "00";
                }
            }
            catch
            {
                // A null or unparsable input lands here and gives "00".
                to = "00";
            }
            return to;
        }
    }
}
