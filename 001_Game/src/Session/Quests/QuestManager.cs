/*
 * Runs the session's quests (contracts). Starting a quest pays its start cash, registers clones of
 * its goals with the goal tracker and shows its ticker; once all its goals are completed it pays
 * its end cash, performs its grants and moves to the completed list. A new game starts the starter
 * quests. The quests are the current scenario's, with the global ones it imports, or the global
 * ones outside a scenario.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.UI.Session.HUD;
using Game.Util;
using MideTra.Util;

namespace Game.Session.Quests {
    /// <summary>
    /// Keeps an active quest's goal ids. Goal clones keep their definition's id, so these are the
    /// definition's goal ids, and they are what OnGoalProgress matches against a GoalProgress
    /// event's context.
    /// </summary>
    public class QuestActiveRecord {
        public string id;
        public List<string> goalids = new List<string>(); // ids of the registered goal clones
        public QuestActiveRecord() { }
        public QuestActiveRecord(string id) {
            this.id = id;
        }
    }

    /// <summary>
    /// Made when a quest completes. It keeps only the quest id and the time, and drops the goal ids
    /// because those goals have been unregistered by then.
    /// </summary>
    public class QuestCompletedRecord {
        public string id;
        public float finished; // elapsed sim seconds at completion
        public QuestCompletedRecord() { }
        public QuestCompletedRecord(QuestActiveRecord source, float finished) {
            id = source.id;
            this.finished = finished;
        }
    }

    /// <summary>
    /// The quest state that is saved. Both maps are keyed by quest id, and an id is in at most one
    /// of them: StartQuest refuses ids found in either, and CompleteQuest removes the active entry
    /// before adding the completed one.
    /// </summary>
    public class QuestData {
        public Dictionary<string, QuestActiveRecord> active = new Dictionary<string, QuestActiveRecord>();
        public Dictionary<string, QuestCompletedRecord> completed = new Dictionary<string, QuestCompletedRecord>();
    }

    public class QuestManager : BaseManager, ISaveLoadProvider, ISaveLoadObserver {
        /// <summary>
        /// onQuestProgress fires for each goal change in an active quest. onQuestComplete fires
        /// only after the completed record is stored and the end cash and grants are done.
        /// </summary>
        public Listeners<QuestActiveRecord> onQuestProgress;
        public Listeners<QuestCompletedRecord> onQuestComplete;

        public QuestSettings settings { get; private set; }

        private QuestData _data = new QuestData();
        /// <summary>
        /// Quest ids waiting to be checked on the next Update. This list is not saved, so
        /// OnAfterLoad queues every active quest again.
        /// </summary>
        private List<string> _tocheck = new List<string>();

        public override List<Type> GetManagerDependencies() {
            return new List<Type> { typeof(SimManager), typeof(GoalTracker) };
        }

        public override void Initialize(SessionContext ctx) {
            base.Initialize(ctx);
            settings = MakeSettings();
            onQuestProgress = new Listeners<QuestActiveRecord>();
            onQuestComplete = new Listeners<QuestCompletedRecord>();
            // Release removes these two listeners in reverse order.
            Game.ctx.events.AddListener(GameEventType.GoalProgress, OnGoalProgress);
            Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnNewGameStarted);
        }

        public override void Release() {
            Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnNewGameStarted);
            Game.ctx.events.RemoveListener(GameEventType.GoalProgress, OnGoalProgress);
            onQuestProgress = null;
            onQuestComplete = null;
            settings = null;
            base.Release();
        }

        /// <summary>
        /// Three cases. With no scenario, the global settings are used. A scenario without imports
        /// is used as is. Otherwise a new object takes the scenario's maxactive and a copy of its
        /// items, then adds each imported global definition that exists. Example: items [a, b] with
        /// imports [g1, x], where x is unknown, give [a, b, g1] and a warning for x; the scenario's
        /// own list is left unchanged.
        /// </summary>
        private static QuestSettings MakeSettings() {
            var global = Game.serv.globals.settings.quests;
            var scenario = Game.serv.scenarios.GetCurrentScenarioQuestSettings();
            if (scenario == null) {
                return global;
            }
            if (scenario.globalimports == null || scenario.globalimports.Count == 0) {
                return scenario;
            }
            var merged = new QuestSettings();
            merged.maxactive = scenario.maxactive;
            merged.items = scenario.items != null ? new List<QuestDefinition>(scenario.items) : new List<QuestDefinition>();
            foreach (var id in scenario.globalimports) {
                var def = global.FindItem(id);
                if (def != null) {
                    merged.items.Add(def);
                } else {
                    Logger.Warning("Unknown imported quest: " + id);
                }
            }
            return merged;
        }

        /// <summary>
        /// Evaluated on every read, and the cast truncates: a value of 2.9 allows 2 active quests.
        /// </summary>
        public int activeQuestsMax { get { return (int)settings.maxactive.Evaluate(); } }

        /// <summary>
        /// StartQuest does not check this cap, so callers must check it before starting a quest.
        /// </summary>
        public bool isAtActiveQuestCap { get { return _data.active.Count >= activeQuestsMax; } }

        public bool IsQuestActive(string id) {
            return _data.active.ContainsKey(id);
        }

        public bool IsQuestCompleted(string id) {
            return _data.completed.ContainsKey(id);
        }

        public QuestActiveRecord FindActiveQuestUnsafe(string id) {
            return DictionaryUtil.FindOrNull(_data.active, id);
        }

        public bool IsQuestEntryVisible(QuestDefinition def) {
            return def.visreqs == null || def.visreqs.AllSatisfied();
        }

        public bool IsQuestEntryAvailable(QuestDefinition def) {
            return def.reqs == null || def.reqs.AllSatisfied();
        }

        /// The mean progress of the quest's goals, from 0 to 1.
        public float ProduceActiveQuestProgress(string id) {
            // Goals the tracker no longer has count as 0. Example: goal progress values 1 and 0.5
            // give 0.75. A quest with no goals returns 0 rather than dividing by zero.
            var record = FindActiveQuestUnsafe(id);
            if (record == null || record.goalids.Count == 0) {
                return 0f;
            }
            float sum = 0f;
            foreach (var gid in record.goalids) {
                var goal = ctx.goal.FindGoalOrNull(gid);
                sum += goal != null ? goal.progress : 0f;
            }
            return sum / record.goalids.Count;
        }

        public void StartQuest(string id) {
            var def = settings.FindItem(id);
            if (def == null) {
                Logger.Error("Unknown quest: " + id);
                return;
            }
            // A quest runs at most once per session: a completed quest cannot be started again.
            if (IsQuestActive(id) || IsQuestCompleted(id)) {
                Logger.Warning("Quest already started: " + id);
                return;
            }

            var record = new QuestActiveRecord(id);
            foreach (var goal in def.goals) {
                record.goalids.Add(ctx.goal.CloneAndRegisterGoal(goal).id);
            }
            // The record is added only after its goals are registered. Any GoalProgress sent while
            // they attach finds no active record holding those ids, and the check queued below
            // covers that case.
            _data.active.Add(id, record);

            if (def.startcash != 0) {
                ctx.sim.player.DoAdd(def.startcash, Reason.OtherOneTimeRevenue);
            }
            Game.ctx.hud.tickers.Add(new TickerEntryQuest(def));

            // Checked on the next update, in case its goals are already reached.
            QueueCheck(id);
        }

        /// <summary>
        /// The definition can be missing if the loaded quests no longer include this id. The quest
        /// still completes, but pays nothing and performs no grants. Its goals are unregistered
        /// first, so they stop listening before the payouts run.
        /// </summary>
        private void CompleteQuest(QuestActiveRecord record) {
            var def = settings.FindItem(record.id);
            _data.active.Remove(record.id);
            foreach (var gid in record.goalids) {
                ctx.goal.UnregisterClonedGoal(gid);
            }
            var completed = new QuestCompletedRecord(record, ctx.clock.elapsedSimSeconds);
            _data.completed.Add(record.id, completed);

            if (def != null) {
                if (def.endcash != 0) {
                    ctx.sim.player.DoAdd(def.endcash, Reason.OtherOneTimeRevenue);
                }
                if (def.endgrants != null) {
                    def.endgrants.Perform();
                }
            }
            onQuestComplete.Invoke(completed);
            Game.serv.achievements.OnAfterContractCompleted(record.id);
        }

        public override void Update() {
            base.Update();
            // Uses an index loop because Count is read again each pass. Ids queued by anything
            // CompleteQuest triggers are then checked in this same Update; a foreach would throw
            // on that change. Clear then empties the list.
            for (int i = 0; i < _tocheck.Count; i++) {
                var record = FindActiveQuestUnsafe(_tocheck[i]);
                if (record != null && AreAllGoalsCompleted(record)) {
                    CompleteQuest(record);
                }
            }
            _tocheck.Clear();
        }

        /// <summary>
        /// A goal missing from the tracker counts as not completed. A quest with no goals passes
        /// this check, so it completes on its first Update.
        /// </summary>
        private bool AreAllGoalsCompleted(QuestActiveRecord record) {
            foreach (var gid in record.goalids) {
                var goal = ctx.goal.FindGoalOrNull(gid);
                if (goal == null || !goal.state.completed) {
                    return false;
                }
            }
            return true;
        }

        private void QueueCheck(string id) {
            // Keeps each id once, so several goal events in one frame lead to a single check.
            if (!_tocheck.Contains(id)) {
                _tocheck.Add(id);
            }
        }

        /// gev.context is the goal id; the active quest that holds it is refreshed and checked.
        private void OnGoalProgress(GameEvent gev) {
            // Stops at the first active quest holding the goal id. Goals are registered by id, so
            // two quests sharing an id would share one tracker goal in any case.
            foreach (var record in _data.active.Values) {
                if (record.goalids.Contains(gev.context)) {
                    onQuestProgress.Invoke(record);
                    QueueCheck(record.id);
                    return;
                }
            }
        }

        /// <summary>
        /// Starts the starter quests in list order. StartQuest logs and skips any starter that is
        /// already active or completed.
        /// </summary>
        private void OnNewGameStarted(GameEvent gev) {
            if (settings.items == null) {
                return;
            }
            foreach (var def in settings.items) {
                if (def.starter) {
                    StartQuest(def.id);
                }
            }
        }

        public Hashtable Save() {
            var ret = new Hashtable();
            ret["data"] = Game.serv.serializer.Serialize(_data, false);
            return ret;
        }

        public void Load(Hashtable data) {
            // The loaded QuestData replaces the current object as a whole instead of being merged
            // into it.
            SaveLoadUtils.DeserializeSingleKey(data, "data", (QuestData d) => _data = d);
        }

        public void OnBeforeSave() { }

        /// <summary>
        /// Restores the HUD ticker for each active quest whose definition still exists. The goals
        /// attach again through GoalTracker.OnAfterLoad, and the queued check completes quests
        /// whose saved goals are already done.
        /// </summary>
        public void OnAfterLoad() {
            foreach (var record in _data.active.Values) {
                var def = settings.FindItem(record.id);
                if (def != null) {
                    Game.ctx.hud.tickers.Add(new TickerEntryQuest(def));
                }
                QueueCheck(record.id);
            }
        }
    }
}
