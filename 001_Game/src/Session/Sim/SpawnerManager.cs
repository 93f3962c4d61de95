using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Board;
using Game.Systems;
using Game.Systems.Events;
using Game.Util;
using MideTra.Math;
using UnityEngine;

namespace Game.Session.Sim {

    /// <summary>
    /// Marked serializable so a pending request can be stored with its owner's state.
    /// </summary>
    [Serializable]
    public struct VisitorSpawnRequest {
        public int targetid;
        public string template;

        public VisitorSpawnRequest(int targetid, string template) {
            this.targetid = targetid;
            this.template = template;
        }

        public override string ToString() {
            return template + " => " + targetid;
        }
    }
 
    /// <summary>Tracks visitor spawn history.</summary>
    public struct SpawningHistoryEntry : IEquatable<SpawningHistoryEntry> {
        /// <summary>Target entity ID</summary>
        public int t;
        /// <summary>Number of spawned visitors (actual + failed)</summary>
        public int s;
        /// <summary>Number of failed spawning visitors</summary>
        public int f;
        /// <summary>Number of actual spawned visitors</summary>
        public int succ { get { return s - f; } }

        /// <summary>Comparator for equality.</summary>
        public bool Equals(SpawningHistoryEntry other) {
            return this.t == other.t && this.s == other.s && this.f == other.f;
        }

        /// <summary>Equality type comparison.</summary>
        public override bool Equals(object obj) {
            return (obj != null) && (obj is SpawningHistoryEntry) && this.Equals((SpawningHistoryEntry)obj);
        }

        /// <summary>A hash code for the case where entity is used as a dictionary key.</summary>
        public override int GetHashCode() {
            // Operator precedence makes this t << (16 + s) << (8 + f), not a packed layout. For
            // example, with t = 1, s = 1 and f = 0, the hash is 1 << 17 << 8.
            return t << 16 + s << 8 + f;
        }
    }

    /// <summary>Tracks visitor spawn history stats.</summary>
    public struct SpawningHistoryStats : IEquatable<SpawningHistoryStats> {
        /// <summary>Number of spawned visitors</summary>
        public int spawned;
        /// <summary>Number of failed spawning visitors</summary>
        public int failed;

        /// <summary>Adds two stats objects together</summary>
        public static SpawningHistoryStats Add(SpawningHistoryStats left, SpawningHistoryStats right) {
            return new SpawningHistoryStats() { spawned = left.spawned + right.spawned, failed = left.failed + right.failed};
        }
        /// <summary>Comparator for equality.</summary>
        public bool Equals(SpawningHistoryStats other) {
            return this.spawned == other.spawned && this.failed == other.failed;
        }
        /// <summary>equality type comparison.</summary>
        public override bool Equals(object obj) {
            return (obj != null) && (obj is SpawningHistoryStats) && this.Equals((SpawningHistoryStats)obj);
        }

        /// <summary>A hash code for the case where the type is used as a dictionary key.</summary>
        public override int GetHashCode() {
            // Evaluated as spawned << (8 + failed), because addition binds tighter than shift.
            return this.spawned << 8 + this.failed;
        }
    }

    /// <summary>Stores all spawning history of all spawners.</summary>
    public class SpawningHistory {
        public List<SpawningHistoryEntry> yesterday = new List<SpawningHistoryEntry>();
        public List<SpawningHistoryEntry> today = new List<SpawningHistoryEntry>();

        /// <summary>Adds an entry to the current history.</summary>
        public void Add(int targetId, bool success) {
            // Each attempt is its own entry with s always 1, and f set to 1 only on failure, so
            // succ comes out as 1 or 0.
            today.Add(new SpawningHistoryEntry {
                t = targetId,
                s = 1,
                f = success ? 0 : 1
            });
        }

        /// <summary>Swaps history and resets for current day.</summary>
        public void SwapAndReset() {
            // The two lists are swapped and the old "yesterday" list is reused as the new "today",
            // so no new list is allocated each day.
            var t = this.yesterday;
            this.yesterday = this.today;
            this.today = t;
            this.today.Clear();
        }
    }

    /// <summary>Tracks data for the spawnermanager</summary>
    public class SpawnerManagerData {
        /// <summary>The default spawner entity id, used when there's no better option.</summary>
        public int defaultid = 0;
        /// <summary>List of spawners by entity id.</summary>
        public List<int> spawners = new List<int>();
        /// <summary>Tracks yesterday and today's visitor spawning history.</summary>
        public SpawningHistory history = new SpawningHistory();
    }

    /// <summary>Determines when and from where to spawn new visitors.</summary>
    public class SpawnerManager : ISaveLoadProvider, SubManager<SimManager> {

        /// <summary>Behavior config tag on all spawner clusters.</summary>
        private const string SPAWNER_ENTITY_TAG = "spawner";
        /// <summary>Default spawner tag.</summary>
        private const string SPAWNER_STARTER_TAG = "spawner-default";
        /// <summary>The underlying data</summary>
        private SpawnerManagerData _data;

        /// <summary>Initialize the thing.</summary>
        public void Initialize(SimManager manager) {
            _data = new SpawnerManagerData();
            Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, AfterEntityCreated);
            Game.ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, BeforeEntityDestroyed);
            Game.ctx.clock.onDayChange.Add(OnDayChange);
        }

        /// <summary>Releases the manager.</summary>
        public void Release() {
            Game.ctx.clock.onDayChange.Remove(OnDayChange);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, AfterEntityCreated);
            Game.ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, BeforeEntityDestroyed);
            _data = null;
        }

        /// <summary>Gets a pseudo random stream.</summary>
        private IRandom GetRng() {
            return Game.ctx.sim.player.GetRng("spawners");
        }

        /// <summary>Handler for change of day.</summary>
        private void OnDayChange() {
            _data.history.SwapAndReset();
        }

        /// <summary>Gets a default spawn point.</summary>
        public GridPos GetDefaultSpawnPoint() {
            Entity p = Game.ctx.entityman.Find(_data.defaultid);
            if (p != null) {
                return p.components.placement.GetGridPosition();
            }
            // Used when no default spawner exists or it has been removed: one cell in from the
            // map's left edge, at row 0.
            return new GridPos(Game.ctx.board.grid.mapleft + 1, 0);
        }

        /// <summary>Called when a regular visitor is spawned, allows us to track historical data.</summary>
        public void OnSpawnedVisitor(Entity visitor) {
            int targetId = visitor.data.peep.visitid;
            _data.history.Add(targetId, true);
        }

        /// <summary>Counts the number of spawned visitors today or yesterday.</summary>
        public int CountSpawnedVisitors(bool yesterday) {
            var l = yesterday ? _data.history.yesterday : _data.history.today;
            // An empty list sums to 0.
            return (from e in l select e.succ).Sum();
        }

        /// <summary>Builds and returns a collation of spawner yesterday performance.</summary>
        public Dictionary<Entity, SpawningHistoryStats> CollateSpawnHistory() {
            // Get all of yesterday's history as IGrouping.
            var grouping = _data.history.yesterday.GroupBy(entry => Game.ctx.entityman.Find(entry.t)).Where(group => group.Key != null);
            var dict = new Dictionary<Entity, SpawningHistoryStats>();
            foreach (var group in grouping) {
                int yes = group.Sum(entry => entry.s);
                int no = group.Sum(entry => entry.f);
                dict[group.Key] = new SpawningHistoryStats() { spawned = yes, failed = no };
            }
            return dict;
        }

        /// <summary>Builds and returns a collation of spawns by target type.</summary>
        public Dictionary<int, int> CollateSpawnByTarget() {
            // A target id of 0 is excluded.
            var grouping = _data.history.yesterday.GroupBy(entry => entry.t).Where(group => group.Key != 0);
            var dict = new Dictionary<int, int>();
            foreach (var group in grouping) {
                dict[group.Key] = group.Select(e => e.succ).Sum();
            }
            return dict;
        }

        /// <summary>Callback for entity after created.</summary>
        private void AfterEntityCreated(GameEvent gev) {
            Entity e = Game.ctx.entityman.Find(gev.eid);
            // Find is dereferenced without a null check, so the event's entity must still exist
            // when the event arrives.
            if (e.config.spawner != null) {
                TrackSpawner(e, true);
            }
        }

        /// <summary>Callback for entity before destroyed.</summary>
        private void BeforeEntityDestroyed(GameEvent gev) {
            Entity e = Game.ctx.entityman.Find(gev.eid);
            if (e.config.spawner != null) {
                TrackSpawner(e, false);
            }
        }

        /// <summary>Adds or removed a spawn position from the cache.</summary>
        private void TrackSpawner(Entity e, bool add) {
            int id = e.id;
            if (add) {
                // Only the first freebie spawner becomes the default; once the default is removed,
                // it is reset to 0 and the next freebie spawner added takes its place.
                if (e.config.spawner.freebie && _data.defaultid == 0) {
                    _data.defaultid = id;
                }
                // The Contains check keeps the list free of duplicate ids.
                if (!_data.spawners.Contains(id)) {
                    _data.spawners.Add(id);
                }
            } else {
                if (_data.spawners.Contains(id)) {
                    _data.spawners.Remove(id);
                }
                if (_data.defaultid == id) {
                    _data.defaultid = 0;
                }
            }
        }

        /// <summary>Requests that a visitor be spawned per the given request.</summary>
        public void RequestVisitor(VisitorSpawnRequest request) {
            // The list is shuffled in place with the "spawners" stream from the player, so load is
            // spread across spawners and the stored order changes on every request.
            GetRng().Shuffle(_data.spawners);
            bool hintFlag = false;
            for (int i = 0; i < _data.spawners.Count; i++) {
                Entity e = Game.ctx.entityman.Find(_data.spawners[i]);
                SpawnRequestResult success = e.components.spawner.TryAddSpawnRequest(request);
                if (success == SpawnRequestResult.Success) {
                    return;
                }
                // A failure is recorded only when at least one spawner lacked capacity. If there
                // are no spawners, or they fail for other reasons, the request is dropped without
                // any record.
                if (success == SpawnRequestResult.NotEnoughCapacity) {
                    hintFlag = true;
                }
            }

            if (hintFlag) {
                _data.history.Add(request.targetid, false);
                Game.ctx.hud.onetimehints.MaybeShowHintLoc("ui.toomanyvisitors.hint");
            }
        }

        /// <summary>Serialization entry point.</summary>
        public Hashtable Save() {
            Hashtable cd = new Hashtable();
            cd.Add("data", Game.serv.serializer.Serialize(_data, false));
            return cd;
        }

        /// <summary>Deserialization entry point.</summary>
        public void Load(Hashtable data) {
            if (data.ContainsKey("data")) {
                SaveLoadUtils.DeserializeSingleKey<SpawnerManagerData>(data, "data", (SpawnerManagerData result) => {
                    _data = result;
                });
            }
        }
    }
}
