/*
 * Thin static wrappers over the process-wide HttpRuntime.Cache. A read returns the stored object,
 * or null for an absent key. A write uses Insert, so a second write under the same key replaces
 * the first entry.
 */
using System;
using System.Web;
using System.Web.Caching;

namespace CalraNor.Common
{
    public class DataCache
    {
        /// <summary>
        /// 获取数据缓存
        /// </summary>
        /// <param name="CacheKey">键</param>
        public static object GetCache(string CacheKey)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            return objCache[CacheKey];
        }

        /// <summary>
        /// 设置数据缓存
        /// </summary>
        public static void SetCache(string CacheKey, object objObject)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            objCache.Insert(CacheKey, objObject);
        }

        /// <summary>
        /// 设置数据缓存
        /// </summary>
        public static void SetCache(string CacheKey, object objObject, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            // ASP.NET rejects setting both expirations at once, so one of the two arguments must
            // be Cache.NoAbsoluteExpiration or Cache.NoSlidingExpiration.
            objCache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);
        }
    }
}
