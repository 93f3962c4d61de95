/*
 * Turns localization keys into display strings through the static LocalizationService in instance,
 * which must be set before any call. The Get overloads forward to it, optionally with a random
 * source and replacement pairs, and GetPluralized first tries a count-suffixed key. The preset
 * helpers build keys from lower-cased enum names, or format numbers, percentages, clock times and
 * spans using the player's number and clock preferences. They then pass the results as named
 * replacements such as "x", "h" and "m".
 */
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Util;
using MideTra.Math;
using System;
using System.Globalization;
using System.Text;

namespace Game.Services {
    public class Loc {
        /// <summary>
        /// One shared buffer is reused by every GetPluralized call to build keys.
        /// </summary>
        private static readonly StringBuilder      _sb     = new StringBuilder();

        private static ItemToNameCache<PeepType>   _peepTypeCache;
        private static ItemToNameCache<PeepThought> _peepThoughtCache;
        private static ItemToNameCache<RangeType>  _taskTypeCache;

        /// <summary>
        /// Each cache is given an enum value's integer and its name in lower case, which the
        /// helpers below append to key prefixes such as "peeptype." or "ui.icon.".
        /// </summary>
        static Loc() {
            _peepTypeCache  = new ItemToNameCache<PeepType>(
                (type) => (int)type,
                (type) => Enum.GetName(typeof(PeepType), type).ToLowerInvariant()
            );
            _peepThoughtCache  = new ItemToNameCache<PeepThought>(
                (type) => (int)type,
                (type) => Enum.GetName(typeof(PeepThought), type).ToLowerInvariant()
            );
            _taskTypeCache = new ItemToNameCache<RangeType>(
                (type) => (int)type,
                (type) => Enum.GetName(typeof(RangeType), type).ToLowerInvariant()
            );
        }

        public static LocalizationService   instance            { get; internal set; }

        public static string Get(string key)
        {
            return instance.GetValue(key);
        }

        public static string Get(string key, IRandom rng)
        {
            return instance.GetValue(key, rng);
        }

        public static string Get(string key, params object[] replacements)
        {
            return instance.GetValue(key, replacements);
        }

        public static string Get(string key, IRandom rng, params object[] replacements)
        {
            return instance.GetValue(key, rng, replacements);
        }

        public static string GetPluralized(string key, int count, params object[] replacements)
        {
            // For key "ui.size.tiles" and count 3 the candidate is "ui.size.tiles.3". If the
            // service has no such key, the plain key is used, so a language only needs entries for
            // the counts whose wording differs.
            _sb.Append(key).Append(".").Append(count);
            string pkey = _sb.ToStringAndReset();
            string kkey = !instance.HasKey(pkey) ? key : pkey;
            return instance.GetValue(kkey, replacements);
        }


        // ======================
        // Presets for convenience
        //

        public static string         MoneyAda(Money amount)
        {
            string amountstr = FormatNumber((int)amount);
            return Get("ui.money.ada", "x", amountstr);
        }

        public static string         Money(Money amount)
        {
            string amountstr = FormatNumber((int)amount);
            return Get("ui.withicon.money", "x", amountstr);
        }

        public static string         Area(int tiles)
        {
            string count = FormatNumber(tiles);
            return GetPluralized("ui.size.tiles", tiles, "x", count);
        }

        public static string          Width(int tiles)
        {
            string count = FormatNumber(tiles);
            return GetPluralized("ui.size.tiles", tiles, "x", count);
        }

        public static string          Height(int floors)
        {
            string count = FormatNumber(floors);
            return GetPluralized("ui.size.floors", floors, "x", count);
        }

        public static string         Percentage(float fraction)
        {
            // Scales to a whole percent: 0.456 gives 45.6, which rounds to 46. Math.Round sends
            // exact halves to the even neighbour, so 0.125 gives 12.
            int percentage = (int)Math.Round(fraction * 100);
            return Get("ui.percentage", "x", percentage.ToString());
        }

        public static string         Peep(PeepType type, int count = 1)
        {
            string key = "peeptype." + _peepTypeCache.ToCachedString(type);
            // No replacements are passed, so the count only chooses between the suffixed and plain
            // key.
            return GetPluralized(key, count);
        }

        public static string         PeepThought(PeepThought thought, IRandom random)
        {
            string key = "peep.thought." + _peepThoughtCache.ToCachedString(thought);
            return Game.serv.loc.GetValue(key, random);
        }

        public static string         PeepThought(PeepThought thought)
        {
            string key = "peep.thought." + _peepThoughtCache.ToCachedString(thought);
            return Get(key);
        }

        public static string         UtilityName(RangeType type)
        {
            string key = "ui." + _taskTypeCache.ToCachedString(type);
            return Get(key);
        }

        public static string         UtilityIcon(RangeType type)
        {
            string key = "ui.icon." + _taskTypeCache.ToCachedString(type);
            return Get(key);
        }

        public static string         FormatNumber(int value)
        {
            NumberFormatInfo style = Game.serv.saveload.player.prefs.game.GetCurrentNumberFormat();
            // The "n" format adds group separators and takes its decimal digit count from the
            // player's chosen NumberFormatInfo.
            return value.ToString("n", style);
        }

        public static string         LanguageName(string id)
        {
            return Game.serv.loc.GetValue("lang." + id);
        }

        public static string         TimeFromHourOfDay(float hourofday)
        {
            // The fraction of an hour is truncated to whole minutes. For example, 13.5 gives 13
            // and 30, so mstr is "30", and 13.999 gives 59 and never rolls into the next hour.
            int fullhours   = (int)hourofday;
            int minutes     = (int)( (hourofday - fullhours) * 60 );
            string mstr     = minutes.ToString("00", CultureInfo.InvariantCulture);

            if (Game.serv.saveload.player.prefs.game.timeformat == Filesystem.GamePreferences.TimeFormat.H24)
            {
                string hstr     = fullhours.ToString(CultureInfo.InvariantCulture);
                return Get("ui.time.24", "h", hstr, "m", mstr);
            }
            else
            {
                // In 12-hour mode, hours 0 to 11 use the am key and 12 and above use the pm key
                // with 12 subtracted. A zero result becomes 12, so 0.25 passes h "12" with the am
                // key, and 12.0 passes h "12" with the pm key.
                bool am = fullhours < 12;
                string key = am ? "ui.time.am" : "ui.time.pm";

                int hours = am ? fullhours : (fullhours - 12);
                hours = hours == 0 ? 12 : hours;
                string hstr = hours.ToString(CultureInfo.InvariantCulture);

                return Get(key, "h", hstr, "m", mstr);
            }
        }

        public static string         TimeRange(float hfrom, float hto)
        {
            return Get("ui.timerange", "x", TimeFromHourOfDay(hfrom), "y", TimeFromHourOfDay(hto));
        }

        public static string         TimeSpanMinutes(float minutes)
        {
            // Splits a minute count into hours and zero-padded minutes, truncating fractions, so
            // 125 gives "2:05". Unlike the clock helpers, this bypasses the localization service
            // entirely.
            int hours   = (int)(minutes / 60f);
            int minute  = (int)(minutes - hours * 60f);

            return hours.ToString(CultureInfo.InvariantCulture) + ":" + minute.ToString("D2", CultureInfo.InvariantCulture);
        }

    }
}
