/*
 * Mods from the workshop: the items the player is subscribed to, read from the folders the store
 * client installed them in (same layout as a local mod). Also creates workshop items and uploads a
 * local mod's folder to its item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MideTra.SION;
using Steamworks;

namespace Game.Services.Filesystem
{
    /// <summary>
    /// Workshop mod provider; Initialize must run before the lookups below, since each of them
    /// reads the folders it records.
    /// </summary>
    public class SteamModsProvider : IModsProvider
    {
        /// <summary>
        /// Maps each installed subscribed item to its install folder, keyed by the published id as
        /// decimal text, so the same text serves as ModID.id and as the definition's workshopid.
        /// </summary>
        private readonly Dictionary<ModID, string> _folders = new Dictionary<ModID, string>();
        /// <summary>
        /// Holding the pending call results in fields keeps their handlers alive until the store
        /// reports back; starting a new call of the same kind replaces the previous one.
        /// </summary>
        private CallResult<CreateItemResult_t> _created;
        private CallResult<SubmitItemUpdateResult_t> _submitted;

        public void Initialize()
        {
            _folders.Clear();
            // GetSubscribedItems returns how many ids it actually wrote, which may be fewer than
            // this first count, so the loop uses the returned number.
            uint count = SteamUGC.GetNumSubscribedItems();
            var items = new PublishedFileId_t[count];
            count = SteamUGC.GetSubscribedItems(items, count);
            for (int i = 0; i < count; i++) {
                ulong size;
                string folder;
                uint timestamp;
                // Items that are subscribed but not yet installed make this return false and are
                // skipped, so they never appear in GetModIds; 1024 is the folder buffer size.
                if (SteamUGC.GetItemInstallInfo(items[i], out size, out folder, 1024, out timestamp)) {
                    _folders[new ModID(items[i].m_PublishedFileId.ToString())] = folder;
                }
            }
        }

        public void Release()
        {
            _folders.Clear();
            _created = null;
            _submitted = null;
        }

        public List<ModID> GetModIds()
        {
            return new List<ModID>(_folders.Keys);
        }

        /// <summary>
        /// Runs synchronously: every folder is read before this returns, and the callback runs once
        /// per definition that parses.
        /// </summary>
        public void StartLoadingModDefinitions(Action<ModID, ModDefinition> callback)
        {
            foreach (var pair in _folders) {
                try {
                    string text = File.ReadAllText(Path.Combine(pair.Value, LocalFilesystemModsProvider.DEFINITION_FILE));
                    var def = Game.serv.serializer.Deserialize<ModDefinition>(SION.Parse(text));
                    // The id, the workshop origin and the workshopid come from the folder key,
                    // overriding whatever the file says.
                    def.modid = pair.Key;
                    def.local = false;
                    def.workshopid = pair.Key.id;
                    callback(pair.Key, def);
                } catch (Exception e) {
                    // A failing item is logged and skipped so that the other items still load.
                    Logger.Warning("Failed to read workshop mod " + pair.Key + ": " + e.Message);
                }
            }
        }

        public string MakeModPreviewPath(ModID modid)
        {
            // The dictionary indexer throws KeyNotFoundException for a mod that is not in
            // _folders.
            return Path.Combine(_folders[modid], "preview.png");
        }

        public string MakeModDataDirPath(ModID modid)
        {
            return Path.Combine(_folders[modid], "data");
        }

        /// <summary>Calls back with the new item, whether it failed, and a message for the player.</summary>
        public void CreateNewItem(Action<CreateItemResult_t, bool, string> callback)
        {
            SteamAPICall_t call = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
            _created = CallResult<CreateItemResult_t>.Create((result, iofailure) => {
                // Success needs both a completed call and an OK result; on success the message is
                // an empty string.
                bool failed = iofailure || result.m_eResult != EResult.k_EResultOK;
                callback(result, failed, failed ? Loc.Get("modsdialog.workshop.error", "x", result.m_eResult.ToString()) : string.Empty);
            });
            _created.Set(call);
        }

        /// <summary>Uploads the local mod's folder to its workshop item; calls back with failure and a message.</summary>
        public void UploadItem(ModDefinition def, Action<bool, string> callback)
        {
            var local = Game.serv.mods.localLoader.handler as LocalFilesystemModsProvider;
            // Title, description, content and preview all come from the local copy, so def must be
            // a local mod; ulong.Parse throws if workshopid is null or is not a decimal number.
            UGCUpdateHandle_t handle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), new PublishedFileId_t(ulong.Parse(def.workshopid)));
            SteamUGC.SetItemTitle(handle, def.name);
            SteamUGC.SetItemDescription(handle, def.description);
            SteamUGC.SetItemContent(handle, local.MakeModDirPath(def.modid));
            SteamUGC.SetItemPreview(handle, local.MakeModPreviewPath(def.modid));
            SteamAPICall_t call = SteamUGC.SubmitItemUpdate(handle, null);
            _submitted = CallResult<SubmitItemUpdateResult_t>.Create((result, iofailure) => {
                bool failed = iofailure || result.m_eResult != EResult.k_EResultOK;
                callback(failed, failed ? Loc.Get("modsdialog.workshop.error", "x", result.m_eResult.ToString()) : Loc.Get("modsdialog.workshop.done"));
            });
            _submitted.Set(call);
        }
    }
}
