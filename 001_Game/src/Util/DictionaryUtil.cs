/*
 * Dictionary lookups that give a fallback instead of throwing, and helpers for dictionaries of
 * lists, sets, sub-dictionaries and counters.
 */
using System.Collections.Generic;

namespace Game.Util
{
    public static class DictionaryUtil
    {
        /// <summary>The value under key, or null (the type's default) when absent or key is null.</summary>
        public static V FindOrNull<K, V>(this IDictionary<K, V> dict, K key) {
            V value;
            return (key != null && dict.TryGetValue(key, out value)) ? value : default(V);
        }

        /// <summary>Two-level lookup: the value under key2 in the sub-dictionary under key1.</summary>
        public static V FindOrNull<K1, K2, V>(this IDictionary<K1, Dictionary<K2, V>> dict, K1 key1, K2 key2) {
            var sub = dict.FindOrNull(key1);
            return sub == null ? default(V) : sub.FindOrNull(key2);
        }

        public static V FindOrDefault<K, V>(this IDictionary<K, V> dict, K key, V defaultvalue) {
            V value;
            return (key != null && dict.TryGetValue(key, out value)) ? value : defaultvalue;
        }

        /// <summary>Like FindOrNull, but logs a warning with the message and key when absent.</summary>
        public static V FindOrWarn<K, V>(this IDictionary<K, V> dict, K key, string message) {
            V value;
            if (key != null && dict.TryGetValue(key, out value)) {
                return value;
            }
            Logger.Warning(message + ": " + key);
            return default(V);
        }

        public static Dictionary<K2, V> FindOrMakeSubDictionary<K1, K2, V>(this IDictionary<K1, Dictionary<K2, V>> dict, K1 key) {
            Dictionary<K2, V> sub;
            if (!dict.TryGetValue(key, out sub)) {
                sub = new Dictionary<K2, V>();
                dict[key] = sub;
            }
            return sub;
        }

        /// <summary>Adds delta to the count under key, starting from zero.</summary>
        public static void Increment<K>(this IDictionary<K, int> dict, K key, int delta) {
            int value;
            dict.TryGetValue(key, out value);
            dict[key] = value + delta;
        }

        /// <summary>Appends value to the list under key, making the list when absent.</summary>
        public static void Add<K, V>(this IDictionary<K, List<V>> dict, K key, V value) {
            List<V> list;
            if (!dict.TryGetValue(key, out list)) {
                list = new List<V>();
                dict[key] = list;
            }
            list.Add(value);
        }

        /// <summary>Adds value to the set under key, making the set when absent.</summary>
        public static void Add<K, V>(this IDictionary<K, HashSet<V>> dict, K key, V value) {
            HashSet<V> set;
            if (!dict.TryGetValue(key, out set)) {
                set = new HashSet<V>();
                dict[key] = set;
            }
            set.Add(value);
        }

        /// <summary>Removes value from the set under key; an emptied set is dropped.</summary>
        public static bool Remove<K, V>(this IDictionary<K, HashSet<V>> dict, K key, V value) {
            HashSet<V> set;
            if (!dict.TryGetValue(key, out set) || !set.Remove(value)) {
                return false;
            }
            if (set.Count == 0) {
                dict.Remove(key);
            }
            return true;
        }

        /// <summary>Empties the dictionary; a null one is left alone.</summary>
        public static void Clear<K, V>(IDictionary<K, V> dict) {
            if (dict != null) {
                dict.Clear();
            }
        }
    }
}
