/*
 * Replacement for the studio framework's random helpers on IRandom. Generate(min, max) for ints
 * is [min, max); for floats [min, max); ranges include both ends (see RandomRange).
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MideTra.Math
{
    public static class RandomExtensions
    {
        public static void Init(this IRandom rng, DateTime time)
        {
            long ticks = time.Ticks;
            rng.Init((uint)ticks ^ (uint)(ticks >> 32));
        }

        public static int Generate(this IRandom rng, int min, int max)
        {
            if (max <= min) return min;
            return (int)(min + rng.Generate() % (uint)((long)max - min));
        }

        public static float Generate(this IRandom rng, float min, float max)
        {
            return min + rng.GenerateFloat() * (max - min);
        }

        static float Unit(IRandom rng, RandomDistribution dist)
        {
            if (dist == RandomDistribution.Normal)
                return (rng.GenerateFloat() + rng.GenerateFloat() + rng.GenerateFloat()) / 3f;
            return rng.GenerateFloat();
        }

        public static int Generate(this IRandom rng, RandomRange range)
        {
            int step = System.Math.Max(1, (int)range.step);
            int sign = range.to >= range.from ? 1 : -1;
            int count = System.Math.Abs(range.to - range.from) / step + 1;
            int k = range.dist == RandomDistribution.Uniform
                ? rng.Generate(0, count)
                : System.Math.Min(count - 1, (int)(Unit(rng, range.dist) * count));
            return range.from + sign * k * step;
        }

        public static float Generate(this IRandom rng, RandomRangeF range)
        {
            float span = range.to - range.from;
            if (range.step == 0) return range.from + Unit(rng, range.dist) * span;
            int count = (int)System.Math.Floor(System.Math.Abs(span) / range.step) + 1;
            int k = System.Math.Min(count - 1, (int)(Unit(rng, range.dist) * count));
            return range.from + System.Math.Sign(span) * k * range.step;
        }

        /// <summary>A random element, or the default value for an empty list.</summary>
        public static T PickElement<T>(this IRandom rng, IList<T> list)
        {
            if (list == null || list.Count == 0) return default(T);
            return list[rng.Generate(0, list.Count)];
        }

        /// <summary>A random element of an untyped list, as T (default when empty or not a T).</summary>
        public static T PickElement<T>(this IRandom rng, ArrayList list)
        {
            if (list == null || list.Count == 0) return default(T);
            object item = list[rng.Generate(0, list.Count)];
            return item is T ? (T)item : default(T);
        }

        /// <summary>A random element, each chosen with the chance of its weight; normalized says the
        /// weights already add up to 1, otherwise their sum is used. Zero weights are never
        /// chosen; with no positive weight the result is the default value.</summary>
        public static T PickElement<T>(this IRandom rng, IList<T> list, IList<float> weights, bool normalized)
        {
            float total = 0f;
            if (normalized) total = 1f;
            else foreach (var w in weights) total += w;
            if (total <= 0f) return default(T);
            float r = rng.GenerateFloat() * total;
            int last = -1;
            for (int i = 0; i < list.Count && i < weights.Count; i++) {
                if (weights[i] <= 0f) continue;
                last = i;
                r -= weights[i];
                if (r < 0f) return list[i];
            }
            return last >= 0 ? list[last] : default(T);
        }

        /// <summary>Fisher-Yates shuffle in place.</summary>
        public static void Shuffle<T>(this IRandom rng, IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--) {
                int j = rng.Generate(0, i + 1);
                T tmp = list[i]; list[i] = list[j]; list[j] = tmp;
            }
        }
    }
}
