using System;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace ZenviTo.Comm
{
   /// <summary>
   /// Static wrapper over the process-wide MemoryCache.Default, so every caller in the process
   /// shares one key space; for example, the controller's "API" and "CncInfoList" entries live
   /// here.
   /// </summary>
   public static class CacheExt
    {
        ///<summary>Provides all cache operations such as Add, Insert etc. </summary>

        // Gets the instance of the core .Net 4 cache
        private static ObjectCache _Cache = MemoryCache.Default;

        // Holds the removal callback that each entry's own policy is given in CacheAdd
        private static CacheItemPolicy _policy = new CacheItemPolicy();

        // Removes the item by a call back if the value has expired
        static CacheExt()
        {            
            // MemoryCache.Default is always a MemoryCache, so the cast holds. Both limits are read
            // once at type initialisation, and setting these properties later does not change the
            // cache.
            CacheMemoryLimit = (_Cache as MemoryCache).CacheMemoryLimit;
            PhysicalMemoryLimit = (_Cache as MemoryCache).PhysicalMemoryLimit;
            _policy = new CacheItemPolicy();
            // Every entry stored through CacheAdd copies this callback, so each removal of such an
            // entry is logged, including CacheDel and replacement by Set.
            _policy.RemovedCallback = new CacheEntryRemovedCallback(OnExpire);
        }
        /// <summary>
        /// Gets or sets a value indicating the amount of memory, in bytes, that a specified MemoryCache instance can use.
        /// </summary>
        public static long CacheMemoryLimit { get;  set; }


        /// <summary>
        /// Gets the amount of physical memory, in megabytes, on the computer.
        /// </summary>
        public static long PhysicalMemoryLimit { get; set; }

        public static long CachCount()
        {
            return _Cache.GetCount();
        }

        ///<summary>Used to retrieve cache values</summary>
        /// <param name="strKey"> Key used to retrieve the cache value.</param>
        /// <returns>A cache item generic.</returns>
        public static T GetCache<T>(string strKey) where T : class
        {
            // A missing key and a value of another type both come back as null.
            var cacheItem = _Cache[strKey] as T;
            return cacheItem;            
        }

        public static List<T> GetCacheList<T>(string strKey) where T : class
        {
            List<T> ReturnList = new List<T>();
            // Cache keys are unique, so the list holds at most one element. A value that is not a
            // T adds a null element rather than being skipped. The scan walks the whole cache.
            foreach (KeyValuePair<string, object> dataField in _Cache)
            {
                if (dataField.Key == strKey)
                {                    
                    ReturnList.Add(dataField.Value as T);                    
                }
            }

            return ReturnList;
        }


        /// <summary>
        /// Inserts a cache entry into the cache.
        /// </summary>
        /// <param name="strKey">A unique identifier for cache entry</param>
        /// <param name="addObject">A cache information value</param>
        /// <param name="bolExper">請設定為True 如設定為False 會導致 物件無法依照時間回收導致記憶體用完 TOP1.8GB</param>
        public static void CacheAdd<T>(string strKey, T addObject,bool bolExper) where T : class
        {          
            // A fresh policy per call gives each entry its own expiry, computed at the time of
            // that call.
            CacheItemPolicy policy = new CacheItemPolicy() { RemovedCallback = _policy.RemovedCallback };
            // Expiry is absolute. An entry stored at 10:00 goes at 10:30, and storing the key
            // again restarts the 30 minutes. Without it, the entry stays until removed or trimmed
            // by the cache.
            if (bolExper)  policy.AbsoluteExpiration = System.DateTime.Now + TimeSpan.FromMinutes(30);
            // If the key holds a value that is not a T, this reads null and Add below keeps the
            // existing value, so addObject is not stored.
            T cacheItem = _Cache[strKey] as T;
            if (cacheItem != null)
            {
                _Cache.Set(strKey, addObject, policy);
            }
            if (cacheItem == null)
            {
                _Cache.Add(strKey, addObject, policy);
            }          
        }

        
        /// <summary>
        /// Delete the cache entry by a key.
        /// </summary>
        /// <param name="strKey">A unique identifier for cache entry</param>
        /// <returns></returns>
        public static void CacheDel<T>(string strKey) where T : class
        {
            // Only a value of type T is removed; a value of another type under the same key stays.
            T cacheItem = _Cache[strKey] as T;
            if (cacheItem != null)
            {
                _Cache.Remove(strKey);
            }
        }


        /// <summary>
        /// Check to see if an item in cache has expired. Used by a callback delegate.  
        /// </summary>
        /// <param name="cacheEntryRemovedArguments">Provide a reason (enum value) as to why an item was removed from cache.</param>
        public static void OnExpire(CacheEntryRemovedArguments cacheEntryRemovedArguments)
        {
            Console.WriteLine("Key [" + cacheEntryRemovedArguments.CacheItem.Key + "] Expired. Reason: " + cacheEntryRemovedArguments.RemovedReason + " " + DateTime.Now.ToString("HH:mm:ss"));
        }
    }
}
