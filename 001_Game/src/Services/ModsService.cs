/*
 * Mods: the definitions found by the local folder provider and the workshop provider, which of them
 * the player enabled (kept in the preferences file), and each enabled mod's data, read from its data
 * folder: settings.sion (a ModSettings table: entities, layouts, text by language, move-ins) and
 * its atlas images (*.png). Enabled mods' text is handed to the localization service.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Services.Filesystem;
using Game.Session.Entities.Config;
using Game.Util;
using MideTra.Services;
using MideTra.SION;
using UnityEngine;

namespace Game.Services
{
    /// <summary>One source of mods and the definitions it has reported.</summary>
    public class ModsLoader
    {
        public IModsProvider handler { get; private set; }
        public readonly Dictionary<ModID, ModDefinition> definitions = new Dictionary<ModID, ModDefinition>();

        public ModsLoader(IModsProvider handler)
        {
            this.handler = handler;
        }

        public void Initialize()
        {
            handler.Initialize();
            handler.StartLoadingModDefinitions((modid, def) => definitions[modid] = def);
        }

        public void Release()
        {
            definitions.Clear();
            handler.Release();
        }
    }

    public class ModsService : IService
    {
        public const string SETTINGS_FILE = "settings";

        public ModsLoader localLoader { get; private set; }
        public ModsLoader workshopLoader { get; private set; }

        private readonly Dictionary<ModID, ModSettings> _settings = new Dictionary<ModID, ModSettings>();

        public bool IsModdingEnabled { get { return Game.settings.modsEnabled; } }

        private List<string> enabledIds { get { return Game.serv.saveload.player.prefs.mods; } }

        public void Initialize()
        {
            localLoader = new ModsLoader(new LocalFilesystemModsProvider());
            workshopLoader = new ModsLoader(new SteamModsProvider());
            if (IsModdingEnabled) {
                localLoader.Initialize();
                if (Game.serv.platform.handler.isActive) {
                    workshopLoader.Initialize();
                }
                Game.serv.loc.ReloadModLocFiles();
            }
        }

        public void Release()
        {
            _settings.Clear();
            localLoader.Release();
            workshopLoader.Release();
        }

        private ModsLoader FindLoader(ModID modid)
        {
            if (localLoader.definitions.ContainsKey(modid)) {
                return localLoader;
            }
            return workshopLoader.definitions.ContainsKey(modid) ? workshopLoader : null;
        }

        public List<ModDefinition> GetAllModDefinitions()
        {
            var result = new List<ModDefinition>(localLoader.definitions.Values);
            result.AddRange(workshopLoader.definitions.Values);
            return result;
        }

        public ModDefinition GetModDefinition(ModID modid)
        {
            ModsLoader loader = FindLoader(modid);
            return loader == null ? null : loader.definitions[modid];
        }

        public bool IsModEnabled(ModID modid)
        {
            return enabledIds.Contains(modid.id);
        }

        /// <summary>The enabled mods that are installed, in the order they were enabled.</summary>
        public List<ModID> GetEnabledMods()
        {
            var result = new List<ModID>();
            if (IsModdingEnabled) {
                foreach (string id in enabledIds) {
                    var modid = new ModID(id);
                    if (FindLoader(modid) != null) {
                        result.Add(modid);
                    }
                }
            }
            return result;
        }

        public int CountEnabledMods()
        {
            return GetEnabledMods().Count;
        }

        /// <summary>Saved at once; a session started later picks the change up.</summary>
        public void SetModEnabled(ModID modid, bool enabled)
        {
            enabledIds.Remove(modid.id);
            if (enabled) {
                enabledIds.Add(modid.id);
            }
            _settings.Remove(modid);
            Game.serv.saveload.player.SavePrefs();
            Game.serv.loc.ReloadModLocFiles();
            // As on the menu's showing: before the first session has loaded them there are no definitions.
            if (Game.serv.achievements.IsReady) {
                Game.serv.achievements.OnAfterModAction(GetAllModDefinitions().Count > 0, CountEnabledMods() > 0);
            }
        }

        /// <summary>Forgets an installed mod, e.g. after its files were deleted.</summary>
        public void RemoveFromModsList(ModID modid)
        {
            localLoader.definitions.Remove(modid);
            workshopLoader.definitions.Remove(modid);
            _settings.Remove(modid);
        }

        /// <summary>The mod's data, read once; null when it has none or it can't be read.</summary>
        public ModSettings FindModSettingsOrNull(ModID modid)
        {
            ModSettings settings;
            if (_settings.TryGetValue(modid, out settings)) {
                return settings;
            }
            ModsLoader loader = FindLoader(modid);
            if (loader != null) {
                string path = Path.Combine(loader.handler.MakeModDataDirPath(modid), SETTINGS_FILE + ".sion");
                try {
                    if (File.Exists(path)) {
                        settings = Game.serv.serializer.Deserialize<ModSettings>(SION.Parse(File.ReadAllText(path)));
                    }
                } catch (System.Exception e) {
                    Logger.Warning("Failed to read the data of mod " + modid + ": " + e.Message);
                }
            }
            _settings[modid] = settings;
            return settings;
        }

        /// <summary>
        /// The placeable units that enabled mods add to the running session (a new list each call);
        /// null when no session runs.
        /// </summary>
        public static List<EntityTemplate> GetDecoModsUnsafe()
        {
            if (Game.ctx == null || Game.ctx.entityman == null) {
                return null;
            }
            return Game.ctx.entityman.FindTemplatesWithConfig<UnitConfig>()
                .Where(template => template.ident.IsModTemplate && template.unit != null)
                .ToList();
        }

        public static bool AreAnyDecoModsLoaded()
        {
            var mods = GetDecoModsUnsafe();
            return mods != null && mods.Count > 0;
        }

        /// <summary>Every image in the mod's data folder, named by its file name without extension.</summary>
        public List<ModTexture> LoadAllAtlases(ModID modid)
        {
            var result = new List<ModTexture>();
            ModsLoader loader = FindLoader(modid);
            string dir = loader == null ? null : loader.handler.MakeModDataDirPath(modid);
            if (dir == null || !Directory.Exists(dir)) {
                return result;
            }
            foreach (string file in Directory.GetFiles(dir, "*.png")) {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                result.Add(new ModTexture { name = Path.GetFileNameWithoutExtension(file), texture = texture });
            }
            return result;
        }
    }
}
