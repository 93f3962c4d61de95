/*
 * Contract for a source of mods: it is initialized and released, lists mod IDs, reports each
 * definition with its ID through a callback, and builds preview and data directory paths.
 */
using System;
using System.Collections.Generic;

namespace Game.Services.Filesystem {
    public interface IModsProvider
    {
        void Initialize();

        void Release();

        List<ModID> GetModIds();

        void StartLoadingModDefinitions(Action<ModID, ModDefinition> callback);

        string MakeModPreviewPath(ModID modid);

        string MakeModDataDirPath(ModID modid);
    }
}
