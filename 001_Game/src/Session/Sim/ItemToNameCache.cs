using System;
using System.Collections.Generic;
using Game.Session.Entities;

namespace Game.Session.Sim {

    /// <summary>
    /// Memoizes _valfn results by the int key. Two items with the same key share the first value
    /// computed, and entries are never evicted.
    /// </summary>
    public class ItemToNameCache<E> {
           
        // the cached item values key'd by the hash that was generated from the item
        private Dictionary<int,string> _cache = new Dictionary<int, string>();

        // hash generator
        private Func<E,int> _keyfn;
        // value generator
        private Func<E,string> _valfn;


        public ItemToNameCache( Func<E,int> toKeyFn, Func<E,string> toValueFn ) {
            _keyfn = toKeyFn;
            _valfn = toValueFn;
        }

        /// <summary>
        /// A null value from _valfn is stored and then returned for that key without calling _valfn
        /// again.
        /// </summary>
        public string ToCachedString(E item) {
            int key = _keyfn( item );
            string value;
            if (_cache.TryGetValue(key, out value)) {
                return value;
            }
            value = _valfn( item );
            _cache[key] = value;
            return value;
        }
    }
}
