/*
 * Loads the game's global settings (SION text in the Resources folder) once, at start.
 */
using Game.Services.Settings;
using Game.Util;
using MideTra.Services;

namespace Game.Services
{
    /// <summary>
    /// Loaded once in Initialize.
    /// </summary>
    public class GlobalSettingsService : IService
    {
        public const string SETTINGS_RESOURCE = "Settings/GlobalSettings";

        public GlobalSettings settings { get; private set; }

        public void Initialize()
        {
            // A missing or unreadable resource gives null here, and defaults are used instead, so
            // settings is never null after Initialize.
            settings = ResourceUtil.LoadParseAndDeserialize<GlobalSettings>(SETTINGS_RESOURCE, ResourceType.SIONFile);
            if (settings == null) {
                Logger.Error("Failed to load global settings: " + SETTINGS_RESOURCE);
                settings = new GlobalSettings();
            }
        }

        public void Release()
        {
            // Until the next Initialize, readers see null.
            settings = null;
        }
    }
}
