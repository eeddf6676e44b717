/*
 * Provides a dictionary lookup extension that falls back to the value type's default when a key is
 * absent.
 */
using System.Collections.Generic;

namespace ElraNo.net.obteren.arrow.utils
{
    public static class CollectionUtils
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key)
        {
            TValue value;
            // A missing key yields default(TValue), such as null or 0, instead of throwing as the
            // indexer would.
            var returnValue = dic.TryGetValue(key, out value) ? value : default(TValue);
            return returnValue;
        }
    }
}
