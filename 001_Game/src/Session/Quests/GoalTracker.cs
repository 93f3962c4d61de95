/*
 * Holds the session's registered goals, by id: each is a clone of a quest or medal goal
 * definition, keeping its id. Registered goals listen to the game from OnAdded until OnRemoved;
 * they are saved with their state, and attach again after a load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Util;

namespace Game.Session.Quests {
    public class GoalTracker : BaseManager, ISaveLoadProvider, ISaveLoadObserver {
        private GoalData _data = new GoalData();

        public override List<Type> GetManagerDependencies() {
            return new List<Type> { typeof(EventBus), typeof(EntityManager), typeof(BoardManager), typeof(SimManager) };
        }

        public override void Release() {
            foreach (var goal in _data.goals.Values) {
                goal.OnRemoved();
            }
            _data.goals.Clear();
            base.Release();
        }

        /// Registers a fresh copy of the definition, in place of any goal with the same id.
        public BaseGoal CloneAndRegisterGoal(BaseGoal def) {
            var clone = def.Clone();
            UnregisterClonedGoal(clone.id);
            _data.goals[clone.id] = clone;
            clone.OnAdded();
            return clone;
        }

        public void UnregisterClonedGoal(string id) {
            var goal = FindGoalOrNull(id);
            if (goal != null) {
                goal.OnRemoved();
                _data.goals.Remove(id);
            }
        }

        public BaseGoal FindGoalOrNull(string id) {
            return id == null ? null : DictionaryUtil.FindOrNull(_data.goals, id);
        }

        /// Appends one line: the goal's description with its count, marked when completed.
        public void ProduceGoalDescription(string id, StringBuilder sb) {
            var goal = FindGoalOrNull(id);
            if (goal == null) {
                Logger.Warning("Unknown goal: " + id);
                return;
            }
            string text = Loc.Get(goal.locname, "current", goal.state.current, "target", goal.target);
            sb.AppendLine(goal.state.completed ? Loc.Get("ui.icon.check") + " " + text : text);
        }

        public Hashtable Save() {
            var ret = new Hashtable();
            ret["goals"] = _data.Save();
            return ret;
        }

        public void Load(Hashtable data) {
            var goals = data == null ? null : data["goals"] as Hashtable;
            if (goals != null) {
                _data.Populate(goals);
            }
        }

        public void OnBeforeSave() { }

        public void OnAfterLoad() {
            foreach (var goal in _data.goals.Values) {
                goal.OnAdded();
            }
        }
    }
}
