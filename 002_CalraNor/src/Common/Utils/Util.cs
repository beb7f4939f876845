/*
 * String checks and conversions between bytes and spaced hexadecimal text. ByteArrayToString and
 * StringToByteArray are inverses: the upper-case, space-separated output of the first parses back
 * in the second.
 */
using System;
using System.Linq;
using System.Text;

namespace CalraNor.Common.Utils
{
    /// <summary>
    /// 字符串与字节的常用工具
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// 是否为null、空串或只有空白
        /// </summary>
        public static bool IsNull(this string value)
        {
            return DataValid.IsNull(value);
        }

        /// <summary>
        /// 是否为非空的纯数字
        /// </summary>
        public static bool IsNumber(this string value)
        {
            // Only ASCII digits pass: "123" is true; "", "-1", "1.5" and " 1" are false.
            return !string.IsNullOrEmpty(value) && value.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// 是否可以解析为时间
        /// </summary>
        public static bool IsDate(this string value)
        {
            DateTime date;
            // Parsing uses the current culture, so the same text can pass on one machine and fail
            // on another.
            return DateTime.TryParse(value, out date);
        }

        /// <summary>
        /// 字节转为以空格分隔的大写十六进制文本，如"01 2C FF"
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                // A space goes before every byte but the first: {1, 44, 255} gives "01 2C FF", and
                // an empty array gives "".
                if (builder.Length > 0)
                {
                    builder.Append(' ');
                }
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// 十六进制文本转为字节，空格可有可无；文本不是十六进制时抛出FormatException
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            // Only spaces are removed; tabs or line breaks stay in the text and make the length
            // check or Convert.ToByte fail. Null input throws here.
            string text = hex.Replace(" ", "");
            if (text.Length % 2 != 0)
            {
                throw new FormatException("Hex text has an odd number of digits : " + hex);
            }
            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each pair of digits becomes one byte: "012CFF" gives 0x01, 0x2C and 0xFF, which
                // are 1, 44 and 255. A non-hex pair throws FormatException.
                bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
