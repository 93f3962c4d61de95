/*
 * The player's game options, kept in the preferences file: music and effects volume, language and
 * clock format. Numbers are formatted by the conventions of the chosen language, in whole units.
 */
using System.Globalization;

namespace Game.Services.Filesystem
{
    public class GamePreferences
    {
        public enum TimeFormat { H12, H24 }

        public float music = 0.5f;
        public float sfx = 0.5f;
        /// <summary>Null until the player picks a language; the default language is used then.</summary>
        public string langid;
        public TimeFormat timeformat = TimeFormat.H12;

        public NumberFormatInfo GetCurrentNumberFormat()
        {
            NumberFormatInfo format;
            try {
                format = (NumberFormatInfo)CultureInfo.GetCultureInfo(langid ?? LocalizationService.defaultLang).NumberFormat.Clone();
            } catch (CultureNotFoundException) {
                format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            }
            format.NumberDecimalDigits = 0;
            return format;
        }
    }
}
