/*
 * Array search helpers. ContainsValue and IndexOfStruct compare with the element's Equals, and
 * IndexOf, for reference types, also matches null elements. Each scans from index 0 and stops at
 * the first match.
 */
using System;

namespace Game.Util
{
    public static class ArrayUtil
    {

        /// <summary>
        /// Implements the "in" operator, checks if an array contains a specific element
        /// </summary>
        public static bool ContainsValue<T>(this T[] array, T candidate)
        {
            for (int i = 0, n = array.Length; i < n; i++)
            {
                T x = array[i];
                if (x.Equals(candidate)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Like IndexOf but for value types
        /// </summary>
        public static int IndexOfStruct<T>(this T[] array, T candidate) where T : struct
        {
            for (int i = 0, n = array.Length; i < n; i++)
            {
                var x = array[i];
                // Returns the first matching index. -1 means no element matched.
                if (x.Equals(candidate)) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Implements the "IndexOf" subroutine for a value array
        /// </summary>
        public static int IndexOf<T>(this T[] array, T candidate) where T : class
        {
            for (int i = 0, n = array.Length; i < n; i++)
            {
                var x = array[i];
                // A null candidate matches the first null element, and a null on only one side is
                // skipped so that Equals is never called on null.
                if (x == null && candidate == null) { return i; }
                else if (x == null || candidate == null) { continue; }
                else if (x.Equals(candidate)) { return i; }
            }
            return -1;
        }

    }

}
