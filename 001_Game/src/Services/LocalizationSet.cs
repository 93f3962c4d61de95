/*
 * Stores localized strings per language code in Hashtables and looks them up with fallback. Each
 * LocalizationSet falls back from the requested language to its default language.
 * LocalizationSetCollection pairs a builtin set with a mod-supplied set and searches the builtins
 * first, then the mods. When mod logging is on, it warns about keys found in neither.
 */
using Game.Util;
using System.Collections;
using System.Collections.Generic;

namespace Game.Services
{
    public class LocalizationSet
    {
        public readonly Dictionary<string, Hashtable>    strings;
        public readonly string                           defaultLang;

        public LocalizationSet(string defaultLang)
        {
            this.defaultLang        = defaultLang;
            this.strings            = new Dictionary<string, Hashtable>();
        }

        public void                                      SetLanguageData(Hashtable data, string lang)
        {
            // Replaces the language's whole table with the one given, kept by reference.
            strings[lang]           = data;
        }

        public void                                      AppendLanguageData(Hashtable data, string lang)
        {
            // Merges entry by entry into the existing table, creating it if absent; for a
            // duplicate key the incoming value wins.
            Hashtable current = strings.FindOrNull(lang);
            if (current == null)
            {
                current = new Hashtable();
                strings[lang] = current;
            }

            foreach (DictionaryEntry entry in data)
            {
                current[entry.Key] = entry.Value;
            }
        }

        public void                                      ClearLanguageData()
        {
            strings.Clear();
        }

        private bool                                     ContainsHelper(string key, string lang)
        {
            Hashtable map = strings.FindOrNull(lang);
            return map != null && map.ContainsKey(key);
        }

        public bool                                      Contains(string key, string lang)
        {
            // Checks the requested language, then the default one; when they are the same, the
            // default is not searched a second time.
            bool contains = ContainsHelper(key, lang);
            if (contains)
            {
                return true;
            }
            else if (lang == defaultLang)
            {
                return false;
            }

            return ContainsHelper(key, defaultLang);
        }

        private object                                   FindHelper(string key, string lang)
        {
            object value = null;
            Hashtable map = strings.FindOrNull(lang);
            if (map != null)
            {
                // The Hashtable indexer yields null for an absent key, so here an absent key and a
                // stored null look alike.
                value = map[key];
            }
            return value;
        }

        // Returns null if the key does not exist.
        public object                               Find(string key, string lang, ref bool missingInLang)
        {
            // missingInLang is only ever set to true, so callers must start it at false. It
            // becomes true whenever the requested language lacks the key, even when the default
            // language then supplies it.
            object value = FindHelper(key, lang);
            if (value != null)
            {
                return value;
            }
            else
            {
                missingInLang = true;
            }

            if (lang == defaultLang)
            {
                return null;
            }

            return FindHelper(key, defaultLang);
        }
    }

    public class LocalizationSetCollection
    {
        public readonly LocalizationSet      builtins;            // builtin localization data
        public readonly LocalizationSet      moddata;             // set by modded assets during Update

        public LocalizationSetCollection(string defaultLang)
        {
            builtins    = new LocalizationSet(defaultLang);
            moddata     = new LocalizationSet(defaultLang);
        }

        public void                          Clear()
        {
            moddata.ClearLanguageData();
            builtins.ClearLanguageData();
        }

        public bool                          Contains(string key, string lang)
        {
            return builtins.Contains(key, lang)
                || moddata.Contains(key, lang);
        }

        public object Find(string key, string lang)
        {
            bool missingInBuiltin   = false;
            bool missingInMod       = false;
            // A builtin string in either the requested or the default language beats a mod string
            // in the requested language, so mod text only fills keys the builtins lack entirely.
            object obj              = builtins.Find(key, lang, ref missingInBuiltin);

            if (obj == null)
            {
                obj = moddata.Find(key, lang, ref missingInMod);
                if (obj == null && Game.serv.log.ModdingLogEnabled)
                {
                    Logger.Warning("Missing localization key " + key);
                }
            }

            return obj;
        }
    }
}
