/*
 * Static yes/no checks on input values: dotted IPv4 format, null or blank values, all-digit text
 * and a trailing comma. IsEndWithComma reuses IsNull for its blank test.
 */
using System;
using System.Text.RegularExpressions;

namespace CalraNor.Common
{
    public class DataValid
    {
        #region 检验IP地址是否有效
        private const float E = 1.0E-10f;
        public static bool IsIPAddr(string ip)
        {
            if (ip == null || ip.Equals(""))
            {
                return false;
            }
            Regex re = new Regex(@"^((?:(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d)))\.){3}(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d))))$");
            if (re.IsMatch(ip))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region 判断从数据库取出的对象是否为空
        /// <summary>
        /// Only null and strings count as empty. A string is empty if nothing remains after Trim,
        /// so "  " counts, while any non-string object, even a boxed zero, does not.
        /// </summary>
        public static bool IsNull(object obj)
        {
            //对象为空
            if (obj == null)
            {
                return true;
            }
            //字符串对象
            else if (obj is string)
            {
                var str = (string)obj;

                return string.IsNullOrEmpty(str.Trim());
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region 判断是否为整数
        public static bool IsInt(string value)
        {
            // Every character must satisfy Char.IsNumber, so "123" passes and "12a" or "-5" fail;
            // an empty string passes because the loop never runs.
            for (int i = 0; i < value.Length; i++)
            {
                if (!Char.IsNumber(value, i))
                    return false;
            }
            return true;
        }
        #endregion

        #region 判断字符串是否以”，“结尾
        public static bool IsEndWithComma(string str)
        {
            str = str?.Trim();
            if (IsNull(str))
            {
                return false;
            }
            else if(str.Length<2)
            {
                return false;
            }
            else if (str.Substring(str.Length - 1, 1).Equals(","))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
