/*
 * Parses and evaluates filter conditions, each made of a rule prefix followed by one value or a
 * comma-separated list of values. GetTypes supplies the prefixes and their display labels for the
 * rule combo box. DoCheckValue turns a condition key into a position, and CheckValue picks the
 * rule by prefix, calling CheckValueByIndex when a position is given.
 */
using CalraNor.Common.Log;
using CalraNor.Common.Utils;
using CalraNor.Views.Common.Beans;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvraFen.Views.Panels.Network.Tools
{
    public class InterceptorTools
    {
        /// <summary>
        /// Prefixes stored at the start of each condition; the text after the prefix holds the
        /// value or values.
        /// </summary>
        public const string TypeEquals = "@=:";
        public const string TypeEqualsNo = "@!=:";
        public const string TypeInOnce = "@in:";
        public const string TypeOutOnce = "@out:";
        public const string TypeEqualsAll = "@all:";
        public const string TypeEqualsNoAll = "@!all:";

        public static Dictionary<string, ComboxItemBean> GetTypes()
        {
            var list = new Dictionary<string, ComboxItemBean>
            {
                { TypeEquals, new ComboxItemBean(TypeEquals,"拦截")},
                { TypeEqualsNo, new ComboxItemBean(TypeEqualsNo,"不拦截")},
                { TypeInOnce, new ComboxItemBean(TypeInOnce,"拦截列表")},
                { TypeOutOnce, new ComboxItemBean(TypeOutOnce,"不拦截列表")},
                { TypeEqualsAll,new ComboxItemBean(TypeEqualsAll,"多条件拦截")},
                { TypeEqualsNoAll,new ComboxItemBean(TypeEqualsNoAll,"多条件不拦截")}
            };
            return list;
        }

        /// <summary>
        /// Compares condition with one element at a 1-based position. In hex mode it is a
        /// space-separated token, for example "BB" at position 2 of "AA BB CC"; otherwise it is one
        /// character, for example "e" at position 2 of "hello". A message that is too short gives
        /// false.
        /// </summary>
        private static bool CheckValueByIndex(string condition, string info, int index, bool isHex)
        {
            if (isHex)
            {
                var items = info.Split(' ');
                if (items.Length < index) return false;
                var value = items[index - 1];
                return value.Equals(condition);
            }
            var chars = info.ToCharArray();
            if (chars.Length < index) return false;
            var c = chars[index - 1];
            return condition.Equals(c.ToString());
        }

        private static bool CheckValue(string condition, string info, int index, bool isHex)
        {
            try
            {
                // Position 0 means a substring check anywhere in info.
                var isContains = index == 0;
                if (condition.StartsWith(TypeEquals))
                {
                    var realValue = condition.Replace(TypeEquals, "");
                    return isContains ? info.Contains(realValue) : CheckValueByIndex(realValue, info, index, isHex);
                }
                if (condition.StartsWith(TypeEqualsNo))
                {
                    var realValue = condition.Replace(TypeEqualsNo, "");
                    return isContains ? !info.Contains(realValue) : !CheckValueByIndex(realValue, info, index, isHex);
                }
                if (condition.StartsWith(TypeInOnce))
                {
                    var realValues = condition.Replace(TypeInOnce, "").Split(',');
                    // Matches if any listed value matches; for example, "@in:AA,BB" on "xx BB" at
                    // position 0 is true.
                    return realValues.Any(realValue => isContains ? info.Contains(realValue) : CheckValueByIndex(realValue, info, index, isHex));
                }
                if (condition.StartsWith(TypeOutOnce))
                {
                    var realValues = condition.Replace(TypeOutOnce, "").Split(',');
                    // Matches only if no listed value matches.
                    return realValues.All(realValue => isContains ? !info.Contains(realValue) : !CheckValueByIndex(realValue, info, index, isHex));
                }
                if (condition.StartsWith(TypeEqualsAll))
                {
                    var realValues = condition.Replace(TypeEqualsAll, "").Split(',');
                    // Matches only if every listed value matches.
                    return realValues.All(realValue => isContains ? info.Contains(realValue) : CheckValueByIndex(realValue, info, index, isHex));
                }
                if (condition.StartsWith(TypeEqualsNoAll))
                {
                    var realValues = condition.Replace(TypeEqualsNoAll, "").Split(',');
                    // The negation of the all-match rule: it matches unless every value matches.
                    return !realValues.All(realValue => isContains ? info.Contains(realValue) : CheckValueByIndex(realValue, info, index, isHex));
                }
                // Text without a known prefix is matched as a plain value.
                return isContains ? info.Contains(condition) : CheckValueByIndex(condition, info, index, isHex);
            }
            catch (Exception)
            {
                // Any exception while checking is logged, and the condition counts as matched.
                Logger.LogError(nameof(CheckValue), "警告：添加过滤器失败:" + condition);
                return true;
            }
        }

        public static bool DoCheckValue(string index, string value, string info, bool isHex)
        {
            // An empty condition never matches.
            if (Util.IsNull(value)) return false;
            int useIndex;
            // An empty key gives position 0, key "3" gives 3, and "A:3" gives 3 from the part
            // after the colon.
            if (Util.IsNull(index)) useIndex = 0;
            else if (Util.IsNumber(index)) useIndex = int.Parse(index);
            else
            {
                var ruleIndex = index.Split(':');
                useIndex = int.Parse(ruleIndex[1]);
            }
            return CheckValue(value, info, useIndex, isHex);
        }
    }
}
