/*
 * The store platform connector: packs are the store's downloadable content, matched by name;
 * achievements are the store's, by each definition's store id. Inactive when the store client
 * can't be reached, and then nothing is owned or granted.
 */
using System;
using Game.Services.Settings;
using Steamworks;

namespace Game.Services.Platform
{
    /// <summary>
    /// Every query returns false or null while the store API is not initialized.
    /// </summary>
    public class PlatformSteam : PlatformConnector
    {
        private bool _active;

        public override bool isActive {
            get { return _active; }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Init fails when no store client is running, and that leaves the connector inactive.
            _active = SteamAPI.Init();
        }

        public override void Release()
        {
            // Shutdown is called only after a successful Init.
            if (_active) {
                SteamAPI.Shutdown();
            }
            _active = false;
            base.Release();
        }

        public override object GetUserPlatformID()
        {
            // The 64-bit account id is boxed.
            return _active ? (object)SteamUser.GetSteamID().m_SteamID : null;
        }

        public override bool IsPackInstalled(PackID id)
        {
            if (!_active) {
                return false;
            }
            // Pack names are compared with the downloadable content names, ignoring case; the
            // first name that matches decides, and 128 is the name buffer size.
            for (int i = 0, count = SteamApps.GetDLCCount(); i < count; i++) {
                AppId_t appid;
                bool available;
                string name;
                if (SteamApps.BGetDLCDataByIndex(i, out appid, out available, out name, 128)
                    && string.Equals(name, id.ToString(), StringComparison.OrdinalIgnoreCase)) {
                    return SteamApps.BIsDlcInstalled(appid);
                }
            }
            return false;
        }

        public override bool GetAchievement(AchievementDefinition def)
        {
            bool achieved;
            // A definition without a store id never counts as achieved.
            return _active && def.steam != null && SteamUserStats.GetAchievement(def.steam, out achieved) && achieved;
        }

        public override void SetAchievement(AchievementDefinition def)
        {
            if (_active && def.steam != null) {
                SteamUserStats.SetAchievement(def.steam);
                // StoreStats sends the change to the store right away.
                SteamUserStats.StoreStats();
            }
        }

        public override void DebugClearAllAchievements()
        {
            if (_active) {
                // Passing true clears the achievements as well as the stats.
                SteamUserStats.ResetAllStats(true);
                SteamUserStats.StoreStats();
            }
        }
    }
}
