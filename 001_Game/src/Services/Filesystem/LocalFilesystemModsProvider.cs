/*
 * Mods in the "mods" folder of the persistent data folder, one subfolder each, named by its mod
 * id: definition.sion, an optional preview.png, and a data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MideTra.SION;

namespace Game.Services.Filesystem
{
    /// <summary>
    /// A mod is identified by its folder's name, and that folder must sit directly under the mods
    /// subdirectory that the base class's Initialize creates.
    /// </summary>
    public class LocalFilesystemModsProvider : DefaultFilesystemProvider, IModsProvider
    {
        public const string DEFINITION_FILE = "definition.sion";

        public LocalFilesystemModsProvider() : base("mods")
        { }

        public List<ModID> GetModIds()
        {
            var result = new List<ModID>();
            // Before Initialize, after it fails, or after Release, the subdirectory is null and
            // the list comes back empty.
            if (_subdir != null) {
                foreach (var dir in _subdir.GetDirectories()) {
                    // Folders without a definition file are skipped, so an empty or half-copied
                    // folder is never listed as a mod.
                    if (File.Exists(Path.Combine(dir.FullName, DEFINITION_FILE))) {
                        result.Add(new ModID(dir.Name));
                    }
                }
            }
            return result;
        }

        public void StartLoadingModDefinitions(Action<ModID, ModDefinition> callback)
        {
            // Goes through the ids in directory-listing order and calls back once for each
            // definition that reads and parses.
            foreach (ModID modid in GetModIds()) {
                try {
                    string text = File.ReadAllText(Path.Combine(MakeModDirPath(modid), DEFINITION_FILE));
                    var def = Game.serv.serializer.Deserialize<ModDefinition>(SION.Parse(text));
                    // The id and local flag are set after deserializing, so they always match the
                    // folder the file came from.
                    def.modid = modid;
                    def.local = true;
                    callback(modid, def);
                } catch (Exception e) {
                    // A mod that fails to read or parse gets no callback, and the loop goes on to
                    // the rest.
                    Logger.Warning("Failed to read mod " + modid + ": " + e.Message);
                }
            }
        }

        public string MakeModDirPath(ModID modid)
        {
            // An empty suffix makes the path the mod folder itself, e.g. id mymod gives the
            // persistent data folder plus mods/mymod.
            return MakePath(modid.id, string.Empty);
        }

        public string MakeModPreviewPath(ModID modid)
        {
            return Path.Combine(MakeModDirPath(modid), "preview.png");
        }

        public string MakeModDataDirPath(ModID modid)
        {
            return Path.Combine(MakeModDirPath(modid), "data");
        }

        /// <summary>Writes the definition back to its folder.</summary>
        public void SaveModDefinition(ModDefinition def)
        {
            object data = Game.serv.serializer.Serialize(def, false);
            File.WriteAllText(Path.Combine(MakeModDirPath(def.modid), DEFINITION_FILE), SION.Print(data));
        }

        /// <summary>Deletes the mod's whole folder; false when that fails.</summary>
        public bool DeleteModPermanently(ModDefinition def)
        {
            try {
                // The recursive delete removes the definition, the preview and the data folder
                // together.
                Directory.Delete(MakeModDirPath(def.modid), true);
                return true;
            } catch (Exception e) {
                Logger.Warning("Failed to delete mod " + def.modid + ": " + e.Message);
                return false;
            }
        }
    }
}
