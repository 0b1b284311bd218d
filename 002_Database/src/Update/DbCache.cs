/*
 * Memoises a database lookup per key: the first Get for a key calls the supplied function and
 * stores the result, and later calls return the stored value. Entries are never removed.
 */
using System;
using System.Collections.Generic;

namespace Database.Update
{
    public class DbCache<T_GET> : DbCache<T_GET, int>
    {
        public DbCache(Func<int, T_GET> getFromDb) : base(getFromDb)
        {
        }

        /// <summary>
        /// A null key returns default without calling the lookup.
        /// </summary>
        public T_GET Get(int? key)
        {
            return key.HasValue ? base.Get(key.Value) : default;
        }
    }

    public class DbCache<T_GET, T_PK>
    {
        private readonly Func<T_PK, T_GET> mGetFromDb;
        private readonly Dictionary<T_PK, T_GET> mCache = new Dictionary<T_PK, T_GET>();

        public DbCache(Func<T_PK, T_GET> getFromDb)
        {
            mGetFromDb = getFromDb;
        }

        /// <summary>
        /// The fetched result is stored even when it is null or default, so a missing row is looked
        /// up only once.
        /// </summary>
        public T_GET Get(T_PK key)
        {
            if (key == null) return default;

            if (!mCache.TryGetValue(key, out T_GET res))
            {
                res = mGetFromDb(key);
                mCache.Add(key, res);
            }

            return res;
        }
    }
}
