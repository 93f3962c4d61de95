using System;
using System.Collections.Generic;
namespace Game.Systems {
    [System.Diagnostics.DebuggerDisplay("TagList: {ToDebugString()}")]
    public class TagList : List<string> {
        /// Returns true if the provided tags contain one of the OR tags.
        public bool ContainsAtLeastOneOf(TagList candidates) {
            for (int i = 0, count = candidates.Count; i < count; i += 1) {
                if (Contains(candidates[i])) {
                    return true;
                }
            }
            return false;
        }

        /// Returns true if this list contains all of the provided tags.
        public bool ContainsAllOf(TagList candidates) {
            for (int i = 0, count = candidates.Count; i < count; i += 1) {
                if (!Contains(candidates[i])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Used only by the DebuggerDisplay attribute above; joins the tags with spaces.
        /// </summary>
        internal string ToDebugString() => String.Join(" ", ToArray());
    }
}
