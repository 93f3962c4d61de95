/*
 * Extension helpers for index-based lists: repeated adds, removing from the end, growing a list on
 * demand, mapping and filtering into caller-supplied lists, sums, averages and ordering. The loops
 * work by index instead of LINQ, so apart from the result lists they create, the helpers allocate
 * nothing beyond what the caller's delegates allocate. Several helpers build on each other:
 * MakeFilled uses the repeated Add, the AddWithAutofill pair uses GetWithAutofill, Average uses
 * Sum, and SwapRemove uses RemoveLastOrDefault.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Util
{
    public static class ListUtil
    {
        /// <summary>
        /// Add value to a list `count` times.
        /// </summary>
        public static void Add<T>(this IList<T> list, T value, int count)
        {
            // A count of zero or less adds nothing, because the loop condition fails at once.
            for (int i = 0; i < count; i++)
            {
                list.Add(value);
            }
        }

        /// <summary>
        /// Add value-from-factory to a list `count` times.
        /// </summary>
        public static void Add<T>(this IList<T> list, Func<T> factory, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // The factory is called once per slot, so each slot can get its own instance,
                // while the overload above stores the same value in every slot.
                list.Add(factory());
            }
        }

        /// <summary>
        /// Return the last value in the list, removing it from the list first. If the list is empty, return null;
        /// </summary>
        public static T RemoveLastOrNull<T>(this IList<T> list)
            where T : class
        {
            if (list.Count > 0)
            {
                // Reads the last element before removing it, so the value is still reachable when
                // it is returned.
                var result = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return the last value in the list, removing it from the list first. If the list is empty, return default(T);
        /// </summary>
        public static T RemoveLastOrDefault<T>(this IList<T> list)
            where T : struct
        {
            if (list.Count > 0)
            {
                var result = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                return result;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Create a list of count `count` filled with the value `value`.
        /// </summary>
        public static List<T> MakeFilled<T>(int count, T value)
        {
            // The capacity is set to count up front, so the fill below never makes the list
            // reallocate.
            var result = new List<T>(count);
            result.Add(value, count);
            return result;
        }

        /// <summary>
        /// Given an index, get the element at that index. However, if the index is longer than the length of the list, expand the list out with the value `defaultvalue` until it is that long.
        /// </summary>
        public static T GetWithAutofill<T>(this List<T> list, int index, T defaultvalue)
        {
            // Example: for a two-element list, index 4 and default 0, three zeros are added, Count
            // becomes 5 and the method returns 0. A negative index skips the loop, and the indexer
            // below then throws.
            while (index >= list.Count)
            {
                list.Add(defaultvalue);
            }
            return list[index];
        }

        /// <summary>
        /// Given an index, set the element at that index to the value `value`. However, if the index is longer than the length of the list, expand the list out with the value `defaultvalue` until it is that long.
        /// </summary>
        public static void SetWithAutofill<T>(this List<T> list, int index, T value, T defaultvalue)
        {
            while (index >= list.Count)
            {
                list.Add(defaultvalue);
            }
            // When the list has to grow, the slot at index is first filled with defaultvalue and
            // then overwritten here.
            list[index] = value;
        }

        /// <summary>
        /// Given an index, add the specified delta to the element at that value. However, if the index is longer than the length of the list, expand the list out with the value `defaultvalue` until it is that long.
        /// </summary>
        public static void AddWithAutofill(this List<int> list, int index, int delta, int defaultvalue=0)
        {
            // GetWithAutofill has already grown the list past index, so the write on the next line
            // is in range.
            int current = list.GetWithAutofill(index, defaultvalue);
            list[index] = current + delta;
        }

        /// <summary>
        /// Given an index, add the specified delta to the element at that value. However, if the index is longer than the length of the list, expand the list out with the value `defaultvalue` until it is that long.
        /// </summary>
        public static void AddWithAutofill(this List<float> list, int index, float delta, float defaultvalue=0)
        {
            float current = list.GetWithAutofill(index, defaultvalue);
            list[index] = current + delta;
        }

        /// <summary>
        /// Lets you use SELECT and WHERE without creating a new C# lambda every time.
        /// Use source.Select(elem => elem.ToString());
        /// instead of source.Select(ToString);
        /// </summary>
        public static List<T> SelectIntoNewList<S, T>(this List<S> source, Func<S, T> func)
        {
            // The result is sized to the source count and keeps the source order, one output per
            // input.
            var result = new List<T>(source.Count);
            for (int i = 0, n = source.Count; i < n; ++i)
            {
                result.Add(func(source[i]));
            }
            return result;
        }

        /// <summary>
        /// Get values from a list and save them in a different list.
        /// Lets you use SELECT and WHERE without creating a new C# lambda every time or allocating new lists every frame.
        /// Use source.Select(elem => elem.ToString(), dest);
        /// instead of source.Select(ToString);
        /// </summary>
        public static void SelectInto<S, T>(this List<S> source, Func<S, T> func, List<T> destination)
        {
            // Results are appended to the destination, which is never cleared, so a caller reusing
            // a list each frame must clear it first.
            for (int i = 0, n = source.Count; i < n; ++i)
            {
                destination.Add(func(source[i]));
            }
        }

        /// <summary>
        /// Get values from a list and save them in a different list.
        /// Lets you use SELECT and WHERE without creating a new C# lambda every time or allocating new lists every frame.
        /// Use source.WHERE(elem => (elem.value > 1), dest);
        /// instead of source.WHERE(ToString);
        /// </summary>
        public static void FilterInto<T>(this List<T> source, Predicate<T> pred, List<T> destination)
        {
            // Matches are appended in source order, and the destination is not cleared here.
            for (int i = 0, n = source.Count; i < n; ++i)
            {
                if (pred(source[i]))
                    destination.Add(source[i]);
            }
        }


        public static int SelectAndSum<T>(this List<T> source, Func<T, int> selector)
        {
            int result = 0;
            for (int i = 0, n = source.Count; i < n; ++i)
            {
                // In the default unchecked context, an int sum that exceeds int.MaxValue wraps
                // around.
                result += selector(source[i]);
            }
            return result;
        }

        /// <summary>
        /// Reverse the elements of a list in place.
        /// </summary>
        public static void ReverseInPlace<T>(this List<T> list)
        {
            // Example: with five elements this swaps positions 0 and 4, then 1 and 3, and stops
            // when l and r both reach 2. An empty or one-element list never enters the loop.
            for (int l = 0, r = list.Count - 1; l < r; l++, r--)
            {
                T tmp = list[l];
                list[l] = list[r];
                list[r] = tmp;
            }
        }

        /// <summary>
        /// Return whether the contents of two lists are all equal, element-by-element. 
        /// </summary>
        public static bool ElementsEqual<T>(this List<T> lhs, List<T> rhs) 
            where T : class, IEquatable<T>, IComparable<T>
        {
            // Lists of different lengths return false before any element is compared.
            if (lhs.Count != rhs.Count) { return false; }
            for (int i = 0; i < lhs.Count; ++i)
            {
                // The default comparer uses the type's IEquatable Equals and treats two nulls as
                // equal.
                if (!EqualityComparer<T>.Default.Equals(lhs[i], rhs[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Like list.Clear() but for a list of queues, also clears all the queues.
        /// </summary>
        public static void Clear<T>(IList<Queue<T>> list)
        {
            // A static method and not an extension, so it is called as ListUtil.Clear(list). Each
            // queue is emptied before the outer list drops its references to them.
            for (int i = 0, n = list.Count; i < n; ++i)
            {
                list[i].Clear();
            }
            list.Clear();
        }

        /// <summary>
        /// Remove an element from a list without shifting all the elements. 
        /// The removed element is replaced by the last element of the list.
        /// Returns the removed value (or default(T) if the list is empty).
        /// </summary>
        public static T SwapRemove<T>(this IList<T> list, int index)
            where T : struct
        {
            // Don't swap the element if it's already the last one in the list.
            if (index < list.Count - 1)
            {
                // Example: for [a, b, c, d] and index 1 the list becomes [a, d, c, b], and the
                // removal below returns b and leaves [a, d, c]. The order of the elements is not
                // kept, but nothing needs to shift.
                var tmp = list[index];
                list[index] = list[list.Count - 1];
                list[list.Count - 1] = tmp;
            }
            return list.RemoveLastOrDefault();
        }

        /// <summary>
        /// Sum a list of integers.
        /// </summary>
        public static int Sum(this List<int> list)
        {
            int sum = 0;
            for (int i = 0, n = list.Count; i < n; ++i)
            {
                sum += list[i];
            }
            return sum;
        }

        /// <summary>
        /// Get the maximum any element.
        /// </summary>
        public static float Max(this List<float> list, float onempty)
        {
            if (list.Count == 0) { return onempty; }
            // Starting at negative infinity lets the first element replace it. onempty is only
            // used when the list has no elements.
            float max = float.NegativeInfinity;
            for(int i =0, n=list.Count; i < n; ++i)
            {
                var v = list[i];
                if (max < v)
                {
                    max = v;
                }
            }
            return max;
        }


        /// <summary>
        /// Sum a list of floats.
        /// </summary>
        public static float Sum(this List<float> list)
        {
            float sum = 0;
            for (int i = 0, n = list.Count; i < n; ++i)
            {
                sum += list[i];
            }
            return sum;
        }

        /// <summary>
        /// Get the average of a list of floats.
        /// </summary>
        public static float? Average(this List<float> list)
        {
            if (list.Count == 0) { return null; }
            // Example: [1, 2, 3] sums to 6, divided by a count of 3 gives 2. The empty case
            // returns null above, so this division never divides by zero.
            return Sum(list) / list.Count;
        }

        /// <summary>
        /// Implements Insertion Sort algorithm
        /// </summary>
        /// <param name="list">The values to be sorted by an ascending order</param>
        public static void InsertionSort<T>(IList<T> list, Comparison<T> comparison)
        {
            // Elements before index i are always in sorted order. Each pass takes element i and
            // shifts larger elements one slot right until it finds its place.
            for (int i = 1, n = list.Count; i < n; i++)
            {
                T tmp = list[i];
                int j = i - 1;
                // The strict "> 0" stops at an equal element, so equal values keep their original
                // order. Example: sorting [3, 1, 2] shifts 3 right for 1, giving [1, 3, 2], then
                // shifts 3 right for 2, giving [1, 2, 3].
                for (; j >= 0 && comparison(list[j], tmp) > 0; j--)
                {
                    list[j + 1] = list[j];
                }

                // j stopped one slot left of the gap, or at -1 when tmp is the smallest so far, so
                // tmp goes in at j + 1.
                list[j + 1] = tmp;
            }
        }
    }
}
