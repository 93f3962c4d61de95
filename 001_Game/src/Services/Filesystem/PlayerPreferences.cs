/*
 * Loads, holds and writes two SION text files through two providers: general preferences and
 * gameplay progress. Initialize reads each file if it is present, and keeps a fresh default object
 * when the file is missing or fails to load. It then bumps the session counter and writes both
 * files back, so every start rewrites both. Saving and loading both pass through the game's
 * serializer and SION, and every file error is logged as a warning instead of thrown.
 */
using System;
using MideTra.SION;

namespace Game.Services.Filesystem
{
    /// <summary>
    /// Memory representation of the Preferences file. SaveLoadService should provide relevant functionality; generally,
    /// you shouldn't access this directly. The exception is when you want to modify this class to store new data
    /// in the preferences file.
    /// </summary>
    public class PlayerPreferences
    {
        public PreferencesFile prefs { get; private set; }
        public GameplayProgressFile progress { get; private set; }
        /// <summary>
        /// Both providers use the prefs subdirectory and differ only by base name, so the two files
        /// sit side by side.
        /// </summary>
        private DefaultPreferencesProvider _prefshandler;
        private DefaultPreferencesProvider _progresshandler;

        public void Initialize()
        {
            _prefshandler = new DefaultPreferencesProvider("prefs");
            _prefshandler.Initialize();
            
            _progresshandler = new DefaultPreferencesProvider("gameplay");
            _progresshandler.Initialize();

            // Prolly shouldn't blow the old preferences, at least, if we fail to open/access/parse.
            // We don't probably provide any sort of interface for them failing to parse, other than by ignoring the error.
            prefs = new PreferencesFile();
            // A missing file, an access error (Exists returns false) and a failed parse
            // (ForceReload returns null) all leave the default object in place.
            if (Exists(_prefshandler))
            {
                PreferencesFile p = ForceReload<PreferencesFile>(_prefshandler);
                if (p != null)
                    prefs = p;
            }

            progress = new GameplayProgressFile();
            if (Exists(_progresshandler))
            {
                GameplayProgressFile p = ForceReload<GameplayProgressFile>(_progresshandler);
                if (p != null)
                    progress = p;
            }
            
            // This runs after the load, so the counter counts starts across runs: a loaded value
            // of 4 becomes 5 and is written straight back below.
            prefs.stats.session++;
            SavePrefs();
            SaveProgress();
        }

        /// <summary>
        /// Sets prefs to null, so any later SavePrefs call logs a warning and returns false instead
        /// of writing.
        /// </summary>
        public void Release()
        {
            prefs = null;
            _prefshandler.Release();
            _prefshandler = null;
            progress = null;
            _progresshandler.Release();
            _progresshandler = null;
        }

        private bool Exists(DefaultPreferencesProvider handler)
        {
            bool exists;
            try
            {
                exists = handler.PrefsExists();
            }
            catch (Exception e)
            {
                Logger.Warning("Failed to access preferences: " + e);
                exists = false;
            }
            return exists;
        }

        public bool SavePrefs()
        {
            return Save(prefs, _prefshandler);
        }
        
        public bool SaveProgress()
        {
            return Save(progress, _progresshandler);
        }

        /// <summary>
        /// Returns true only when serializing, printing and writing all succeed; any exception
        /// becomes a warning and false, so callers never see a throw.
        /// </summary>
        private static bool Save<T>(T data, DefaultPreferencesProvider handler)
        {
            if (data == null)
            {
                Logger.Warning("Can't save missing preferences, was this called after shutdown?");
                return false;
            }

            bool success;
            try
            {
                object prefs = Game.serv.serializer.Serialize(data);
                string serialized = SION.Print(prefs);
                success = handler.SavePrefs(serialized);
            }
            catch (Exception e)
            {
                Logger.Warning("Failed to save preferences: " + e);
                success = false;
            }

            return success;
        }
        
        // Convenience method for forcing a reload from disk (l0l)
        private static T ForceReload<T>(DefaultPreferencesProvider handler) where T : class
        {
            // Gives null on any failure to read, parse or deserialize; the class constraint lets
            // null stand for failure, which Initialize checks for.
            T reloaded;
            try
            {
                string serialized = handler.LoadPrefs();
                object prefs = SION.Parse(serialized);
                reloaded = Game.serv.serializer.Deserialize<T>(prefs);
            }
            catch (Exception e)
            {
                Logger.Warning("Failed to load preferences: " + e);
                reloaded = null;
            }

            return reloaded;
        }

        // Intended for debug purposes only.
        public void DeletePrefs()
        {
            // prefs is cleared only after the file delete succeeds; if the delete throws, the
            // in-memory prefs stays.
            try
            {
                _prefshandler.DeletePrefs();
                prefs = null;
            }
            catch (Exception e)
            {
                Logger.Warning("Failed to delete preferences: " + e);
            }
        }
    }
}
