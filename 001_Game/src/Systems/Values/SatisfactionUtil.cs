/*
 * Builds localization keys of the form exp.<reason>.p or exp.<reason>.n from a modifier's reason
 * and sign. Reason names are lowercased once and cached by the enum's integer value; the cache and
 * the string builder are static and shared by all callers.
 */
using System.Collections.Generic;
using System.Text;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Util;

namespace Game.Systems.Values {
public static class SatisfactionUtil {
    private static Dictionary<int, string> _enumcache = new Dictionary<int, string>();
    private static StringBuilder tmp_sb = new StringBuilder();

    private static string EnumToString(SatisfactionReason reason) {
        // Key by int to avoid boxing the enum
        int cached_index = (int)reason;

        string output;
        if (_enumcache.TryGetValue(cached_index, out output)) {
            return output;
        }

        // Not cached, add it to the cache
        string computed = System.Enum.GetName(typeof(SatisfactionReason), reason).ToLowerInvariant();
        _enumcache[cached_index] = computed;
        return computed;
    }

    private static string GetExplanationStringKey(SatisfactionReason reason, bool positive) {
        // Look up
        tmp_sb.Append("exp.");
        tmp_sb.Append(EnumToString(reason));
        tmp_sb.Append(positive ? ".p" : ".n");
        // The builder must be empty on entry for the key to be right; for ReasonRent and a
        // negative modifier the key is exp.reasonrent.n.
        return tmp_sb.ToStringAndReset();
    }

    public static string GetExplanationStringKey(IMoveInExplanationProvider mod) {
        return GetExplanationStringKey(mod.GetReason(), mod.IsPositive());
    }
}
}
