/*
 * Unity entry behaviour that owns the global access points: instance, settings, serv and ctx.
 * Start first migrates settings files and then creates the settings and the service context. It
 * starts asynchronous service setup; when that finishes, the services-initialized screen and the
 * main menu are pushed. Each frame the services update, then the session context, which stays null
 * until a screen installs one through SetSessionContext. Stop tears the services down and quits.
 * GameSettings holds fixed build flags and turns the packed version number into text.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using Game.UI;
using Game.Services;
using Game.Services.Input;
using Game.Services.Screens;
using Game.Services.Filesystem;
using Game.Screens;
using Game.Session;
using Game.Session.Input;
using Game.Util;

namespace Game
{
    public class Game : MonoBehaviour
    {
        public static Game instance { get; private set; }

        /// <summary>
        /// Id 0 means no entity; ScheduleManager checks a peep's visitid against it.
        /// </summary>
        public const int INVALID_ID = 0;

        public static GameSettings settings;
        public static ServiceContext serv;
        public static SessionContext ctx;

        void Start() {
            // Runs before the service context is created, so any copied files are already in place
            // when the services initialize.
            RunSettingsMigration();

            instance = this;

            settings = new GameSettings();
            serv = new ServiceContext();

            Logger.Log("Initializing Project Highrise version " + settings.GetVersionAndBuildString());
            // Initialize finishes later and then calls OnInitialized, so no screen exists until
            // then.
            serv.Initialize(OnInitialized);
        }

        void OnInitialized() {
            Logger.Log("Services initialized.");

            serv.screens.Push(new GSServicesInitialized());
            // Pushed second, so the main menu sits above the services-initialized screen.
            serv.screens.Push(new GSMainMenu());
        }

        void Update() {
            if (serv != null) serv.Update();
            // Services update before the session each frame; ctx is null until a session screen
            // installs one.
            if (ctx != null) ctx.Update();
        }

        public void SetSessionContext(SessionContext ctx) {
            Game.ctx = ctx;
        }

        public void ReclaimMemoryAsync(bool waitForGC = false) {
            // Deferred by a frame through TimerUtil. It collects garbage, unloads unused Unity
            // assets and, when asked, then blocks until pending finalizers have run.
            TimerUtil.RunNextFrame(() => {
                System.GC.Collect();
                Resources.UnloadUnusedAssets();
                if (waitForGC) {
                    System.GC.WaitForPendingFinalizers();
                }
            });
        }

        //
        // DEBUG
        //

        public void DrawDebug() {
            if (ctx != null && ctx.board != null) {
                ctx.board.DrawDebug();
            }
        }

        //
        // SHUTDOWN
        //

        public void Stop() {
            // Screens are cleared while services still exist, then the services are released and
            // the statics nulled, so Update stops calling them.
            serv.screens.Clear();
            serv.Release();
            serv = null;
            settings = null;
            Application.Quit();
        }

        //
        // SETTINGS
        //

        private static void RunSettingsMigration() {
            if (Application.isMobilePlatform) {
                // Beta branch isn't for iOS.
                return;
            }

            try {
                // Don't migrate settings from Beta into Beta.
                if (Application.persistentDataPath.EndsWith("Beta")) {
                    return;
                }

                // Migration copies anything only when the data directory exists, has no
                // subdirectories, and a sibling named after it with " Beta" added exists. Any
                // exception is logged through Unity's Debug rather than Logger.
                if (!System.IO.Directory.Exists(Application.persistentDataPath)) {
                    // Nobody's played the game before; no settings migration needed.
                    return;
                }

                var dirPath = new System.IO.DirectoryInfo(Application.persistentDataPath);
                if (dirPath.GetDirectories().Length > 0) {
                    // Someone's already played new version before, no setting migration needed.
                    return;
                }

                var releaseDataPath = dirPath.FullName;
                var betaDataPath = releaseDataPath + " Beta";
                if (!System.IO.Directory.Exists(betaDataPath)) {
                    // We're not dealing with the beta branch, settings migration not needed.
                    return;
                }

                // Take all settings from the beta release.
                DirectoryCopy(betaDataPath, releaseDataPath);
            } catch (System.Exception e) {
                // Just log the exception even if settings migration failed.
                UnityEngine.Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Recursive copy: creates the target when absent, copies files at this level, then
        /// descends into each subdirectory. CopyTo with overwrite false throws when a target file
        /// exists, and that exception ends the whole copy in RunSettingsMigration's catch.
        /// </summary>
        private static void DirectoryCopy(string sourceDir, string targetDir) {

            var dir = new System.IO.DirectoryInfo(sourceDir);
            if (!dir.Exists) {
                return;
            }

            if (!System.IO.Directory.Exists(targetDir)) {
                System.IO.Directory.CreateDirectory(targetDir);
            }
            foreach (var file in dir.GetFiles()) {
                var targetFilePath = System.IO.Path.Combine(targetDir, file.Name);
                file.CopyTo(targetFilePath, false); // Don't overwrite anything.
            }

            foreach (var subDir in dir.GetDirectories()) {
                var newTargetDir = System.IO.Path.Combine(targetDir, subDir.Name);
                DirectoryCopy(subDir.FullName, newTargetDir);
            }
        }
    }

    public class GameSettings {
        /// <summary>
        /// Build type drives the flags below: cheats only in Private, the show-floor menu only in
        /// ShowFloor, and isRelease only in Release.
        /// </summary>
        public enum BuildType { Private=0, ShowFloor, Release };

        public const string MIDETRA_URL = "http://www.studio.example";
        public const string OBVONO_URL = "http://www.publisher.example";
        public const string RELEASE_NOTES = "https://static.example/release-notes.txt";
        public const string PRIVACY_POLICY = "http://www.studio.example/privacy-policy";
        public const string REMOTE_SETTINGS = "http://static.example/vst.txt";
        public const string GA_ID = "UA-00000000-0";

        public DateTime? expiration;
        public readonly uint version = 1000004;
        public readonly string build = "v20160914";
        private readonly BuildType _buildtype = BuildType.Release;

        public string GetVersionString() {
            // The version packs x.y.z as x*1000000 + y*1000 + z; for example 2003017 splits into z
            // = 17, y = 3, x = 2 and gives "2.3.17".
            uint z = this.version % 1000;
            uint y = (this.version / 1000) % 1000;
            uint x = this.version / 1000000;
            return String.Format("{0}.{1}.{2}", x, y, z);
        }

        public string GetVersionAndBuildString() {
            var versionstring = GetVersionString();
            return String.Format("{0}.{1}", versionstring, build);
        }

        public bool isMobile { get { return UnityEngine.Application.isMobilePlatform; } }
        public bool isDesktop { get { return !UnityEngine.Application.isMobilePlatform; } }
        public bool showFeedbackOption { get { return false; } }
        public bool cheatsEnabled { get { return this._buildtype == BuildType.Private; } }
        public bool modsEnabled { get { return this.isSteamBuild; } }
        public bool isShowFloorMainMenuEnabled { get { return (this._buildtype == BuildType.ShowFloor) && (!this.isExpired); } }
        public bool isRelease { get { return this._buildtype == BuildType.Release; } }
        /// <summary>
        /// Never expired when no expiration is set; otherwise expired once the local time is past
        /// it.
        /// </summary>
        public bool isExpired { get { return expiration.HasValue && DateTime.Compare(DateTime.Now, expiration.Value) > 0; } }
        public bool isEditor { get { return false; } }
        public bool isSteamBuild { get { return true; } }
        public bool isStandaloneBuild { get { return true; } }
    }
}
