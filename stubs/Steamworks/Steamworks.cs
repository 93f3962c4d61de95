/*
 * Plain stand-in for the store platform's API: no store client, no account and no network. It
 * answers as the store would for an unpaid user: the API starts, no downloadable content is owned,
 * achievements are kept for the run only and each one set is reported in the log, the overlay does
 * not open, and workshop uploads fail for want of a connection (their results are delivered at
 * once). Subscribed workshop items come from a local folder: each subfolder of $GAME_WORKSHOP_DIR
 * (default: "Workshop" beside the program) named by a number is an installed item with that id.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3 }

    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity = 0 }

    public struct AppId_t { public uint m_AppId; }

    public struct CSteamID { public ulong m_SteamID; }

    public struct SteamAPICall_t { public ulong m_SteamAPICall; }

    public struct UGCUpdateHandle_t { public ulong m_UGCUpdateHandle; }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    /// <summary>Calls back with the result of an asynchronous call and whether it failed to arrive.</summary>
    public class CallResult<T> where T : struct
    {
        Action<T, bool> _func;

        public static CallResult<T> Create(Action<T, bool> func)
        {
            return new CallResult<T> { _func = func };
        }

        /// <summary>Every call here fails for want of a connection; the result is delivered now.</summary>
        public void Set(SteamAPICall_t call)
        {
            object result = new T();
            var field = typeof(T).GetField("m_eResult");
            if (field != null) field.SetValue(result, EResult.k_EResultNoConnection);
            if (_func != null) _func((T)result, false);
        }
    }

    public static class SteamAPI
    {
        public static bool Init() { return true; }

        public static void Shutdown() { }
    }

    public static class SteamUser
    {
        /// <summary>No account: the empty id.</summary>
        public static CSteamID GetSteamID() { return new CSteamID(); }
    }

    public static class SteamUtils
    {
        /// <summary>No store app id is known: 0.</summary>
        public static AppId_t GetAppID() { return new AppId_t(); }
    }

    public static class SteamApps
    {
        /// <summary>The user owns no downloadable content.</summary>
        public static int GetDLCCount() { return 0; }

        public static bool BGetDLCDataByIndex(int index, out AppId_t appid, out bool available, out string name, int nameSize)
        {
            appid = new AppId_t();
            available = false;
            name = null;
            return false;
        }

        public static bool BIsDlcInstalled(AppId_t appid) { return false; }
    }

    public static class SteamUserStats
    {
        static readonly HashSet<string> _achieved = new HashSet<string>();

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = _achieved.Contains(name);
            return true;
        }

        /// <summary>Records the achievement for this run and reports it in the log.</summary>
        public static bool SetAchievement(string name)
        {
            if (_achieved.Add(name)) Console.Error.WriteLine("Store: achievement " + name + " set");
            return true;
        }

        public static bool StoreStats() { return true; }

        public static bool ResetAllStats(bool achievementsToo)
        {
            if (achievementsToo) _achieved.Clear();
            return true;
        }
    }

    public static class SteamFriends
    {
        /// <summary>There is no overlay: the page is only reported.</summary>
        public static void ActivateGameOverlayToWebPage(string url)
        {
            Console.Error.WriteLine("Store overlay unavailable; page not opened: " + url);
        }
    }

    public static class SteamUGC
    {
        static string Root {
            get {
                var dir = Environment.GetEnvironmentVariable("GAME_WORKSHOP_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "Workshop") : dir;
            }
        }

        static List<ulong> Items()
        {
            var ids = new List<ulong>();
            if (!Directory.Exists(Root)) return ids;
            foreach (var dir in Directory.GetDirectories(Root)) {
                ulong id;
                if (ulong.TryParse(Path.GetFileName(dir), out id)) ids.Add(id);
            }
            ids.Sort();
            return ids;
        }

        public static uint GetNumSubscribedItems()
        {
            return (uint)Items().Count;
        }

        /// <summary>Fills ids with up to maxEntries subscribed items; gives how many it wrote.</summary>
        public static uint GetSubscribedItems(PublishedFileId_t[] ids, uint maxEntries)
        {
            var items = Items();
            uint n = 0;
            for (; n < items.Count && n < maxEntries && n < ids.Length; n++) ids[n] = new PublishedFileId_t(items[(int)n]);
            return n;
        }

        /// <summary>The item's local folder, its size in bytes and last write time (Unix seconds).</summary>
        public static bool GetItemInstallInfo(PublishedFileId_t id, out ulong sizeOnDisk, out string folder, uint folderSize, out uint timeStamp)
        {
            folder = Path.Combine(Root, id.m_PublishedFileId.ToString());
            sizeOnDisk = 0;
            timeStamp = 0;
            if (!Directory.Exists(folder)) { folder = null; return false; }
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories)) sizeOnDisk += (ulong)new FileInfo(file).Length;
            timeStamp = (uint)new DateTimeOffset(Directory.GetLastWriteTimeUtc(folder)).ToUnixTimeSeconds();
            return true;
        }

        public static SteamAPICall_t CreateItem(AppId_t app, EWorkshopFileType type) { return new SteamAPICall_t(); }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t app, PublishedFileId_t id)
        {
            return new UGCUpdateHandle_t { m_UGCUpdateHandle = id.m_PublishedFileId };
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string title) { return true; }

        public static bool SetItemDescription(UGCUpdateHandle_t handle, string description) { return true; }

        public static bool SetItemContent(UGCUpdateHandle_t handle, string folder) { return true; }

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string file) { return true; }

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string changeNote) { return new SteamAPICall_t(); }
    }
}
