/*
 * Small numeric helpers: clamping, linear interpolation and its inverse, range conversion, a
 * modulus that never goes negative, snapping, and tests on the 24-hour daily clock.
 */
using System;

namespace Game.Util
{
    public static class MathUtil
    {
        public static float Clamp(float value, float min, float max) {
            return value < min ? min : (value > max ? max : value);
        }

        public static int Clamp(int value, int min, int max) {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>p = 0 gives a, p = 1 gives b.</summary>
        public static float Interpolate(float p, float a, float b) {
            return a + (b - a) * p;
        }

        /// <summary>The inverse of Interpolate: value a gives 0, value b gives 1.</summary>
        public static float Uninterpolate(float value, float a, float b) {
            return (b == a) ? 0f : (value - a) / (b - a);
        }

        public static float ConvertRange(float value, float frommin, float frommax, float tomin, float tomax) {
            return Interpolate(Uninterpolate(value, frommin, frommax), tomin, tomax);
        }

        public static bool IsEven(int value) {
            return (value % 2) == 0;
        }

        /// <summary>Result in [0, m) for positive m, also for negative values: -1 mod 24 is 23.</summary>
        public static int Modulus(int value, int m) {
            int r = value % m;
            return r < 0 ? r + m : r;
        }

        public static float Modulus(float value, float m) {
            float r = value % m;
            return r < 0 ? r + m : r;
        }

        /// <summary>Largest multiple of step not above value; a step of zero leaves value as is.</summary>
        public static float SnapDown(float value, float step) {
            return (step == 0) ? value : (float)Math.Floor(value / step) * step;
        }

        /// <summary>Nearest multiple of step (halves round to even); a step of zero leaves value as is.</summary>
        public static float SnapTo(this float value, float step) {
            return (step == 0) ? value : (float)Math.Round(value / step) * step;
        }

        /// <summary>Smallest multiple of step not below value; a step of zero leaves value as is.</summary>
        public static float SnapUp(this float value, float step) {
            return (step == 0) ? value : (float)Math.Ceiling(value / step) * step;
        }

        /// <summary>How many multiples of period lie in (from, to].</summary>
        public static int CountIntervals(float from, float to, float period) {
            return (int)(Math.Floor(to / period) - Math.Floor(from / period));
        }

        /// <summary>
        /// True when the hour of day lies in [from, to); an interval whose end is before its start
        /// runs over midnight, so 22 to 6 holds 23 and 2; one of a whole day or more (0 to 24)
        /// holds every hour.
        /// </summary>
        public static bool InsideDailyInterval(this float hour, float from, float to) {
            if (to - from >= 24f) {
                return true;
            }
            hour = Modulus(hour, 24f);
            from = Modulus(from, 24f);
            to = Modulus(to, 24f);
            return (from <= to) ? (hour >= from && hour < to) : (hour >= from || hour < to);
        }
    }
}
