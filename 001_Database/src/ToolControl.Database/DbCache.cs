using System;
using System.Collections.Generic;

namespace ToolControl.Database
{
    /// <summary>
    /// Items read by key once and kept: the read runs the first time a key is asked for (a null key is read each time)
    /// </summary>
    public class DbCache<T, TKey>
    {
        private readonly Func<TKey, T> mGetter;
        private readonly Dictionary<TKey, T> mItems = new Dictionary<TKey, T>();

        public DbCache(Func<TKey, T> getter)
        {
            mGetter = getter;
        }

        public T Get(TKey key)
        {
            if (key == null)
            {
                return mGetter(key);
            }
            if (!mItems.TryGetValue(key, out var item))
            {
                item = mGetter(key);
                mItems[key] = item;
            }

            return item;
        }
    }
}
