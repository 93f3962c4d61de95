/*
 * Tracks the medals of the current scenario, each being a set of goals that must all be completed.
 * When a session starts fresh, every medal's goals are cloned into the goal tracker and its record
 * goes into the active list. Goal progress events queue the owning medal id. Each Update checks
 * that queue and moves medals whose goals are all done to the completed list, then announces them.
 * The active and completed records form the saved state, and after a load every active medal is
 * queued for a check. Event listeners are attached only when the scenario has medals.
 */
using UnityEngine;
using Assets.Code.Music;

using MideTra.Math;
using MideTra.Util;


using Game.Session.Sim;
using Game.Session.Board;
using Game.Session.Entities;
using Game.UI.Session.Scenarios;

using Game.Util;
using Game.Services;
using Game.Systems;
using Game.Systems.Events;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Game.UI.Popups;

namespace Game.Session.Quests
{

    /// <summary>
    /// Save serializes this object as a whole. RegisterMedalComplete removes an id from active
    /// before adding it to completed, and TryUnregister clears both.
    /// </summary>
    public class MedalData {
        public Dictionary<string, MedalActiveRecord> active = new Dictionary<string, MedalActiveRecord>();
        public Dictionary<string, MedalCompletedRecord> completed = new Dictionary<string, MedalCompletedRecord>();
    }

    public class MedalActiveRecord {
        public string vcid; //The id of this medal in the current scenario
        /// <summary>
        /// UnregisterGoals walks these ids to remove the goal clones from the tracker.
        /// </summary>
        public List<string> goalids = new List<string>(); // the id of the corresponding goals
        public MedalActiveRecord() { }
        public MedalActiveRecord(string id) {
            vcid = id;
        }
    }

    public class MedalCompletedRecord {
        public string vcid; // The medal ID in the current scenario
        public float finished; // The (elapsed sim time) this medal was finished in seconds
        public MedalCompletedRecord() { }
        public MedalCompletedRecord(MedalActiveRecord source, float finished) {
            vcid = source.vcid;
            this.finished = finished;
        }
    }

    public class MedalManager : BaseManager, ISaveLoadProvider, ISaveLoadObserver
    {
        public Listeners<MedalDefinition> onMedalAchievedInSession;


        // An "IsTracking" is a little bit of a misnomer, since a manager is systematized
        // earlier on, but it's used to identify if there are medals to track going 
        // forwards.
        public bool IsTracking { get; private set; } 

        public override List<Type> GetManagerDependencies() {
            var ret = new List<Type>();
            ret.Add(typeof(Session.Sim.SimManager));
            ret.Add(typeof(GoalTracker));
            return ret;
        }


        public override void Initialize(SessionContext ctx) {
            base.Initialize(ctx);


            // Set once here. Release reads it so that it removes exactly the listeners added
            // below.
            IsTracking = Game.serv.scenarios.CurrentScenarioHasMedals();
            onMedalAchievedInSession = new Listeners<MedalDefinition>();

            if (IsTracking) {
                Game.ctx.events.AddListener(GameEventType.GoalProgress, OnGoalProgress);
                // Both start events route to OnSessionStart, so new and loaded games take the same
                // path.
                Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnSessionStart);
                Game.ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, OnSessionStart);
            }
        }

        public override void Release() {

            // Goal clones of medals still active are unregistered so they do not outlive this
            // manager.
            if (IsTracking) {
                foreach (var active in _data.active) {
                    UnregisterGoals(active.Value);
                }

                Game.ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, OnSessionStart);
                Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnSessionStart);
                Game.ctx.events.RemoveListener(GameEventType.GoalProgress, OnGoalProgress);
            }

            onMedalAchievedInSession = null;
            IsTracking = false;
            base.Release();
        }

        public MedalDefinition GetCurrentScenarioMedalDefinition(string medalid) {
            var serv = Game.serv.scenarios;
            return serv.GetMedalDefinition(serv.GetCurrentScenarioIdOrNull(), medalid);
        }

        public MedalDefinition GetCurrentScenarioMedalDefinition(int level) {
            var serv = Game.serv.scenarios;
            return serv.GetMedalDefinition(serv.GetCurrentScenarioIdOrNull(), level);
        }


        public bool IsMedalActiveInScenario(string medalid) {
            return _data.active.ContainsKey(medalid);
        }

        public bool IsMedalCompletedInScenario(string medalid) {
            return _data.completed.ContainsKey(medalid);
        }

        // Get the tracking record of this medal id, if it hasn't completed yet
        public MedalActiveRecord FindActiveUnsafe(string medalid) {
            // Returns null when the medal is not active, including after it has been completed.
            return DictionaryUtil.FindOrNull(_data.active, medalid);
        }

        public void StartTracking(MedalDefinition medal, bool forceRestart) {
            var id = medal.id;

            // We speed-run the scenario, or we restart a save in that part, then we'll
            // need to drop the status out from under it.
            //
            // The stats should resolve instantly, but still the record will be
            // removed.
            if (forceRestart) {
                // A forced restart drops both the active and the completed record and unregisters
                // existing clones. Without it, an id that is already active makes Dictionary.Add
                // throw.
                TryUnregister(id);
            }

            var record = new MedalActiveRecord(id);
            RegisterGoals(medal, record);
            _data.active.Add(id, record);

            // Queued so that the next Update checks the new record even before any goal progress
            // event arrives.
            if (!_tocheck.Contains(id))
                _tocheck.Add(id);
        }


        List<String> _tocheck = new List<string>();

        MedalData _data = new MedalData();

        // Registering that the player completed this medal's goal
        public void RegisterMedalComplete(string medalid) {

            // Requires a definition in the current scenario and an active record; otherwise it
            // logs and changes nothing.
            var medal_def = GetCurrentScenarioMedalDefinition(medalid);

            if (medal_def == null) {
                Logger.Error("Unknown medal: " + medalid);
                return;
            }

            MedalActiveRecord record = DictionaryUtil.FindOrNull(_data.active, medalid);

            if(record == null) {
                Logger.Warning("Completing medal that wasn't active: " + medalid);
                return;
            }


            // The record leaves active and its goal clones are released before the completed
            // record is added. completed.Add throws if the id was already completed.
            _data.active.Remove(medalid);
            UnregisterGoals(record);

            var completed = new MedalCompletedRecord(record, Game.ctx.clock.elapsedSimSeconds);

            _data.completed.Add(medalid, completed);

            // Notifies session listeners, then the scenario service, then achievements with the
            // count of completed level-2 medals, and last queues a popup for this medal's level.
            onMedalAchievedInSession.Invoke(medal_def);
            Game.serv.scenarios.SetGlobalMedalAchieved(medal_def);

            Game.serv.achievements.OnAfterGoldMedalAchieved(GetGoldMedalCount());
            
            Game.serv.dialogs.AddPopup(new MedalsPopup(medal_def.level));
        }
        
        private void OnFirstSessionStart(GameEvent gev) {
        }

        /// <summary>
        /// After any start it schedules ShowMedalUICoroutine on the sequencer.
        /// </summary>
        private void OnSessionStart(GameEvent gev) {

            var serv = Game.serv.scenarios;

            // If medals are active in play, and we're starting a new
            // game, then we want to start tracking all of them:
            if (serv.sessionType != ScenarioService.Type.ContinuedFromFile) {
                var all_medals = serv.GetCurrentScenarioMedalDefinitions();
                foreach (var medal in all_medals) {
                    StartTracking(medal, true);
                }
            }

            // After the game starts, we need to check back to see if the player should
            // be shown the panel or not.
            Game.serv.sequencer.StartCoroutine (ShowMedalUICoroutine());
        }



        


        /// <summary>
        /// Counts completed ids whose current-scenario definition has level 2; ids with no
        /// definition are skipped. For example, completed levels 0, 2 and 2 give 2.
        /// </summary>
        int GetGoldMedalCount()
            => _data
            .completed
            .Keys
            .Select((string mid) => {
                return FindMedalById(mid);
            })
            .Where((MedalDefinition def) => {
                return def != null && def.level == MedalDefinition.LEVEL_GOLD;
            })
            .Count();
        



        /// <summary>
        /// Waits half a second, then adds a MedalsPopup with -1 unless the top popup is already a
        /// MedalsPopup, such as one queued by a completion during the wait.
        /// </summary>
        System.Collections.IEnumerator ShowMedalUICoroutine() {
            yield return new WaitForSeconds(0.5f);

            if (!(Game.serv.dialogs.TopPopupUnsafe is MedalsPopup)) {
                Game.serv.dialogs.AddPopup(new MedalsPopup(-1));
            }

        }

        public override void Update() {
            base.Update();

            // RegisterMedalComplete changes _data, not _tocheck, so the cached count holds. A
            // queued duplicate is harmless because, once the medal is completed, FindActiveUnsafe
            // returns null for the repeat.
            for (int i = 0, l = _tocheck.Count; i < l; i++) {
                var vcid = _tocheck[i];
                var record = FindActiveUnsafe(vcid);
                if (record != null && AreAllGoalsCompleted(record)) {
                    RegisterMedalComplete(vcid);
                }
            }
            // Cleared so that unchanged medals are checked again only after new progress.
            _tocheck.Clear();
        }

        /// <summary>
        /// An unknown goal id counts as incomplete, while a record with no goal ids passes at once.
        /// </summary>
        public bool AreAllGoalsCompleted(MedalActiveRecord rec) {
            foreach (var gid in rec.goalids) {
                var goal = ctx.goal.FindGoalOrNull(gid);
                if (goal == null || !goal.state.completed)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Searches the current scenario's medal definitions and their goal ids, returning the
        /// first match or null.
        /// </summary>
        public MedalDefinition FindMedalForGoalId(string goalid) {
            var def = Game.serv.scenarios.GetCurrentScenarioDefinition();

            return def.medals
                .FirstOrDefault((medal) => 
                    medal.goals.Any((goal) => goal.id == goalid));
        }

        public MedalDefinition FindMedalById(string medalid) {
            var def = Game.serv.scenarios.GetCurrentScenarioDefinition();

            return def.medals
                .FirstOrDefault((medal) =>
                    medal.id == medalid);
        }



        /// <summary>
        /// Each definition goal is cloned and registered, and the clone id is kept so that
        /// UnregisterGoals can remove it later.
        /// </summary>
        void RegisterGoals(MedalDefinition def, MedalActiveRecord medalrec) {
            var gtrack = Game.ctx.goal;

            foreach (var goal in def.goals) {
                var clone = gtrack.CloneAndRegisterGoal(goal);
                medalrec.goalids.Add(clone.id);
            }
        }

        void UnregisterGoals(MedalActiveRecord medalrec) {
            foreach (var id in medalrec.goalids) {
                Game.ctx.goal.UnregisterClonedGoal(id);
            }
        }

        #region Handling Goal Changes

        /// <summary>
        /// Ids in neither dictionary are ignored, so a restart of a medal never tracked is fine.
        /// </summary>
        private void TryUnregister(string medalid) {

            if (_data.active.ContainsKey(medalid)) {
                UnregisterGoals(_data.active[medalid]);
                _data.active.Remove(medalid);
            }

            if (_data.completed.ContainsKey(medalid)) {
                _data.completed.Remove(medalid);
            }
        }

        /// <summary>
        /// gev.context is read as a goal id. Only its owning medal is queued, and only once, for
        /// the next Update.
        /// </summary>
        public void OnGoalProgress(GameEvent gev) {
            var def = FindMedalForGoalId(gev.context);

            if (def == null)
                return;
            if (!_tocheck.Contains(def.id))
                _tocheck.Add(def.id);
        }
        #endregion

        //NOTE: data is designed to be serialized automagically (through name attributes), so it's all public
        public Hashtable Save() {
            // Only _data is saved. The check queue is rebuilt in OnAfterLoad.
            var ret = new Hashtable();

            ret.Add("data", Game.serv.serializer.Serialize(_data, false));

            return ret;
        }

        public void Load(Hashtable data) {
            // The callback swaps in the loaded MedalData whole, replacing any records held before.
            SaveLoadUtils.DeserializeSingleKey(data, "data", (MedalData d) => _data = d);
        }

        public void OnBeforeSave() { }

        public void OnAfterLoad() {

            //Queue the active medals to verify, since they
            //won't otherwise have the active event get fired 
            //before this.
            foreach (var active in _data.active) { 
                // Added without a duplicate check, which Update tolerates.
                _tocheck.Add(active.Key);
            }
        }

    }
}
