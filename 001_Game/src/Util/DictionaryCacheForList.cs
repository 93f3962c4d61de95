/*
 * Lookup by key in a list, with a matcher deciding which element a key names. Each key is searched
 * for once (first match in list order); the answer, a miss included, is remembered.
 */
using System;
using System.Collections.Generic;

namespace Game.Util
{
    public class DictionaryCacheForList<K, V>
    {
        private readonly List<V> _list;
        private readonly Func<K, V, bool> _matcher;
        private readonly Dictionary<K, V> _cache = new Dictionary<K, V>();

        public DictionaryCacheForList(List<V> list, Func<K, V, bool> matcher)
        {
            _list = list;
            _matcher = matcher;
        }

        /// <summary>The first element that matches key, or the default (null) when none does.</summary>
        public V Get(K key)
        {
            V value;
            if (key == null) {
                return default(V);
            }
            if (!_cache.TryGetValue(key, out value)) {
                value = _list.Find(item => _matcher(key, item));
                _cache[key] = value;
            }
            return value;
        }
    }
}
