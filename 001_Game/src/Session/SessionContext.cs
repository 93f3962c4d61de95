/*
 * Owns one game session's managers and drives their lifecycle. Initialize creates an instance for
 * every BaseManager field and collects them into _all. StartInitializeManagers then queues work on
 * the service sequencer: one init step per manager, one load step per saved provider, the
 * after-load notices, and a final step that marks the context ready. Update forwards to the
 * managers only after that final step has run. Release tears the managers down in reverse order. A
 * save holds each member under its name plus a serialized scenario entry, which LoadConfig reads
 * back.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using Game.Services.Filesystem;
using Game.Services.Screens;
using Game.Systems.Events;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Quests;
using Game.Session.Sim;
using Game.AI;
using Game.UI.Session;
using Game.UI.Session.HUD;
using Game.UI.Popups;
using Game.Services;
using Game.Util;
using MideTra.Serializer;

namespace Game.Session {
    public class SessionContext {

        // Contextual first-pass details for the session
        public ScenarioConfig scenario;

        // And the subcontexts, which are actively managed as singletons
        public EventBus events;
        public GameClock clock;
        public MaterialManager materials;
        public LayoutManager layouts;
        public EntityManager entityman;
        public BoardManager board;
        public ScheduleManager schedule;
        public SimManager sim;
        public GoalTracker goal;
        public QuestManager quest;
        public MedalManager medals;
        public BackdropManager backdrop;
        public HUDManager hud;
        public StartupLevelGenerator levelgen;
        public KeyboardShortcutManager debug;
        public SfxManager sfx;

        /// <summary>
        /// Filled by Initialize in the order TypeUtils returns the fields; that order is used for
        /// init and Update, and reversed for Release.
        /// </summary>
        private List<BaseManager> _all;                 // aggregated collection for convenience
        /// <summary>
        /// Counts finished steps against the total given to the latest Reset so UpdateProgress can
        /// drive the loading popup.
        /// </summary>
        private SessionInitStatus _initStatus = new SessionInitStatus();
        /// <summary>
        /// Gates Update and autosave; only FinishedInitializingAndLoadingManagers sets it, and
        /// Initialize and Release clear it.
        /// </summary>
        private bool _initializationFinished;

        public SessionContext() {
        }

        /// <summary>
        /// Decides which start event is sent once initialization finishes.
        /// </summary>
        public bool loading { get; private set; }

        public void Initialize(ScenarioConfig scenario, bool fromsaved) {
            this.scenario = scenario;
            this.loading = fromsaved;
            _initializationFinished = false;
            _initStatus.Reset(false, 0);

            TypeUtils.MakeMemberInstances<BaseManager>(this);
            _all = TypeUtils.GetMemberInstances<BaseManager>(this);
        }

        /// <summary>
        /// Each step is a closure handed to the sequencer rather than run here, so the popup and
        /// screen notice come first. Steps are added in this order: progress reset, one init per
        /// manager, then, with a save, a reset to the provider count, one load per provider and the
        /// OnAfterLoad pass, and last the completion step. With a null savefile only the init and
        /// completion steps are queued.
        /// </summary>
        public void StartInitializeManagers(SaveFile savefile, Action onCompletion) {
            LoadingPopup.MakeAndShow();
            Game.serv.screens.OnSessionChange(GameScreenService.SessionEvent.ContextManagersInitStarting);

            Game.serv.sequencer.Add(() => {
                // Reset inside a queued step so the count starts when the queued init steps do;
                // with three managers the popup advances three times.
                _initStatus.Reset(false, _all.Count);
            });

            // First we have to go through and initialize each manager
            foreach (var mgr in _all) {
                SequenceManagerInit(mgr);
            }

            // Once that's all done, we load up the data into each of them
            if (savefile != null) {
                // Only members whose name is a key in the save data get a load step; other
                // managers keep the state their init gave them.
                var providers = GetSaveLoadProviders(savefile.data);
                Game.serv.sequencer.Add(() => {
                    _initStatus.Reset(true, providers.Count);
                });
                foreach (var pr in providers) {
                    SequenceDataLoad(pr.i1, pr.i2, savefile.data);
                }

                // Finally we send the post-notices
                Game.serv.sequencer.Add(() => {
                    SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, (member, provider) => {
                        provider.OnAfterLoad();
                    });
                });
            }

            // And finally, kick off the next step
            Game.serv.sequencer.Add(() => {
                // Queued last, so the ready flag that enables Update is set after the init and
                // load steps queued above.
                Game.ctx.FinishedInitializingAndLoadingManagers();
                onCompletion();
            });
        }

        /// <summary>
        /// Pairs each ISaveLoadProvider member with its current value; i1 is the member, whose name
        /// keys the save data, and i2 the provider.
        /// </summary>
        private List<Util.Tuple<MemberInfo, ISaveLoadProvider>> GetSaveLoadProviders(Hashtable data) {
            var providers = new List<Util.Tuple<MemberInfo, ISaveLoadProvider>>();
            foreach (var member in TypeUtils.GetMembersByType<ISaveLoadProvider>(this)) {
                if (data.ContainsKey(member.Name)) {
                    var provider = TypeUtils.GetValue(member, this) as ISaveLoadProvider;
                    providers.Add(Util.Tuple<MemberInfo, ISaveLoadProvider>.Make(member, provider));
                }
            }
            return providers;
        }

        private void SequenceManagerInit(BaseManager mgr) {
            Game.serv.sequencer.Add(() => {
                mgr.Initialize(this);
                UpdateProgress();
            });
        }

        private void SequenceDataLoad(MemberInfo member, ISaveLoadProvider provider, Hashtable data) {
            Game.serv.sequencer.Add(() => {
                // A saved value that is not a Hashtable reaches Load as null.
                var memdata = data[member.Name] as Hashtable;
                provider.Load(memdata);
                UpdateProgress();
            });
        }

        private void UpdateProgress() {
            _initStatus.Advance();
            if (LoadingPopup.instance != null) {
                LoadingPopup.instance.UpdateProgress(_initStatus.progress, _initStatus.GetStatus());
            }
        }

        public void FinishedInitializingAndLoadingManagers() {
            _initializationFinished = true;
            if (loading) {
                Game.ctx.events.SendImmediate(GameEventType.GameStartedFinishedLoading);
            } else {
                Game.ctx.events.SendImmediate(GameEventType.GameStartedWithoutLoading);
            }

            Game.serv.screens.OnSessionChange(GameScreenService.SessionEvent.ContextManagersInitCompleted);
            LoadingPopup.HideAndDestroy();
        }

        /// <summary>
        /// After this the BaseManager fields are cleared and the scenario dropped, so Initialize
        /// must run again before the context is reused.
        /// </summary>
        public void Release() {
            Game.serv.screens.OnSessionChange(GameScreenService.SessionEvent.ContextManagersReleaseStarting);

            // get this shutdown event out before we release the listeners
            board.ClearGameBoardOnShutdown();

            _initializationFinished = false;
            _initStatus.Reset(false, 0);

            // Go in the reverse order that the context was made
            _all.Reverse();
            _all.ForEach(mgr => { mgr.Release(); });
            _all.Clear();
            // With _all null, Update depends on the cleared ready flag to return early.
            _all = null;

            Game.serv.screens.OnSessionChange(GameScreenService.SessionEvent.ContextManagersReleaseCompleted);
            TypeUtils.RemoveMemberInstances<BaseManager>(this);
            scenario = null;

            if (LoadingPopup.showing) {
                // this happens when the session is being torn down due to a failed load
                LoadingPopup.HideAndDestroy();
            }
        }

        public bool Initialized {
            get { return _initializationFinished; }
        }

        public void Update() {
            // It is not safe to update during the middle of an async initialize sequence
            if (_initializationFinished == false) {
                return;
            }

            int count = _all.Count;
            for (int i = 0; i < count; i++) {
                _all[i].Update();
            }
        }

        /// <summary>
        /// Observers get OnBeforeSave before anything is written; members are then stored by name,
        /// plus the scenario under the fixed key "scenario".
        /// </summary>
        public SaveFile CreateSaveFile(string id) {
            SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, (member, provider) => {
                provider.OnBeforeSave();
            });

            var data = SaveLoadUtils.SaveMembersByName(this);
            data["scenario"] = Game.serv.serializer.Serialize(scenario);
            return new SaveFile(id, data);
        }

        /// <summary>
        /// Reads only the scenario entry written by CreateSaveFile, touching no manager.
        /// </summary>
        public ScenarioConfig LoadConfig(Hashtable data) {
            return Game.serv.serializer.Deserialize<ScenarioConfig>(data["scenario"]);
        }

        public bool CanAutosaveGame {
            get { return !Game.serv.tutorial.IsAnyRunning; }
        }

        public void AutosaveGame(bool quitting = false) {
            if (CanAutosaveGame == false) {
                Logger.Warning("Autosave not available during the tutorial");
                return;
            }

            // Falls back to the fixed id "autosave" so the save still happens.
            var id = SaveLoadUtils.FindNextAutosave();
            if (id == null) {
                Logger.Warning("Unable to find a valid autosave file name?!");
                id = "autosave";
            }

            // When quitting, the save is written at once; otherwise a ticker shows for 2 seconds
            // and the save runs 1 second later.
            if (quitting) {
                AutosaveHelper(id);
            } else {
                Game.ctx.hud.tickers.Add(new TickerEntryText(Loc.Get("ui.options.autosave.ticker", "filename", id), 2f));
                TimerUtil.RunAfterTime(() => {
                    AutosaveHelper(id);
                }, 1f);
            }
        }

        private void AutosaveHelper(string id) {
            // Checked at save time because the delayed call can fire after Release has cleared the
            // ready flag, in which case nothing is saved.
            if (Initialized) {
                var data = Game.ctx.CreateSaveFile(id);
                Game.serv.saveload.SaveGame(data, Game.serv.camera.TakeScreenshotForSavefile(400, 400));
            }
        }

        public void QuitGame() {
            // Pop until we get back to the main menu
            while (typeof(Screens.GSMainMenu) != Game.serv.screens.Peek().GetType()) {
                Game.serv.screens.Pop();
            }
        }

    }
}
