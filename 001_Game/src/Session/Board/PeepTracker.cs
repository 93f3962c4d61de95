/*
 * Tracks peeps per floor and keeps counts by peep type. MovePeep is the entry point: it moves an
 * entity between floor sets when its rounded y changes. When a peep appears or disappears, it also
 * updates the per-type id sets and marks the support counts stale. On each clock tick, the total
 * is compared with the last value, and OnPeepCountChange listeners are notified only when it
 * changed. Support counts are rebuilt lazily from the entity manager's cached peeps. Destroy
 * events carrying eid 0 and a position reset floating peeps on that floor.
 */
using System.Collections.Generic;
using UnityEngine;

using Logger = Game.Logger;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Services;
using Game.Systems.Events;
using Game.Session.Sim;
using Grid = Game.Session.Board.Grid;
using Game.Util;
using MideTra.Util;


namespace Game.Session.Board
{
    public class PeepTracker : ISaveLoadObserver, SubManager<BoardManager>
    {
        /// <summary>
        /// Scratch queue shared by all instances. Floating peeps are collected here first so the
        /// floor set is not changed while it is being enumerated.
        /// </summary>
        private static Queue<Entity> s_flrtmp = new Queue<Entity>();

        private class FloorInfo : HashSet<Entity> { };

        /// <summary>
        /// Compares and hashes PeepType by its underlying int value.
        /// </summary>
        private class PeepTypeComparer : IEqualityComparer<PeepType>
        {
            public bool Equals(PeepType x, PeepType y) { return x == y; }
            public int GetHashCode(PeepType obj) { return (int)obj; }
        }

        /// <summary>
        /// The total last reported to listeners. It starts at 0, so a first nonzero total fires on
        /// the first tick.
        /// </summary>
        private int _lastPeepCount;
        /// <summary>
        /// One entry per grid floor, created in Initialize. Looking up a floor without an entry
        /// throws in MovePeep and FindPeepUnderCursor.
        /// </summary>
        private Dictionary<int /* floor */, FloorInfo> _floors;
        private Dictionary<PeepType, HashSet<int /* eid */>> _peepTypes;
        private Dictionary<SupportTaskType, int /* count */> _supportPeeps;
        /// <summary>
        /// Set when peeps are added or removed, and cleared when GetSupportPeepCounts rebuilds
        /// _supportPeeps.
        /// </summary>
        private bool _supportPeepsStale;
        private BoardManager _manager;
        public Listeners<int> OnPeepCountChange;


        public void Initialize(BoardManager manager)
        {
            _manager = manager;
            _floors = new Dictionary<int, FloorInfo>();
            _peepTypes = new Dictionary<PeepType, HashSet<int>>(new PeepTypeComparer());
            _supportPeeps = new Dictionary<SupportTaskType, int>(new SupportTaskTypeEqualityComparer());

            _manager.grid.ForEachFloor((int floor) =>
            {
                _floors.Add(floor, new FloorInfo());
            });

            OnPeepCountChange = new Listeners<int>();

            Game.ctx.clock.onClockTick.Add(OnTimeChange);
            Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDestroyed);
        }

        public void Release()
        {
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDestroyed);
            Game.ctx.clock.onClockTick.Remove(OnTimeChange);
            OnPeepCountChange = null;

            _manager.grid.ForEachFloor((int floor) =>
            {
                _floors.Remove(floor);
            });
            DictionaryUtil.Clear(_peepTypes);
            _supportPeeps = null;
            _peepTypes = null;
            _floors = null;
            _manager = null;
        }

        private void OnAfterEntityDestroyed(GameEvent gev)
        {
            // A destroy event with eid 0 and a position is treated as a floor removal at that
            // position.
            if (gev.eid == 0 && gev.pos.HasValue)
            {
                ProcessFloorRemoval(gev.pos.Value);
            }
        }

        /// <summary>
        /// A null posbefore means the peep is being added, and a null posafter means it is being
        /// removed. Floors come from rounding y, so 2.4 maps to floor 2 and 2.6 to floor 3. Type
        /// counts change only on add or remove, never on a change of floor.
        /// </summary>
        public void MovePeep(Entity e, GridPosF? posbefore, GridPosF? posafter)
        {
            int floorbefore = posbefore.HasValue ? Mathf.RoundToInt(posbefore.Value.y) : 0;
            int floorafter = posafter == null ? 0 : Mathf.RoundToInt(posafter.Value.y);

            // Moving within the same floor changes no set.
            if (posbefore.HasValue && posafter.HasValue && floorbefore == floorafter)
            {
                return;
            }

            if (posbefore.HasValue)
            {
                _floors[floorbefore].Remove(e);
            }
            if (posafter.HasValue)
            {
                _floors[floorafter].Add(e);
            }

            var removed = posbefore.HasValue && !posafter.HasValue;
            var added = !posbefore.HasValue && posafter.HasValue;

            if (added || removed)
            {
                TrackPeep(e.id, e.components.peep.FindPeepType(), added, removed);
            }
        }

        /// <summary>
        /// Looks only at the floor nearest the cursor's y. Peeps more than two cell widths away are
        /// skipped, and of those whose sprite animation contains the point, the nearest wins.
        /// Returns null when none qualifies.
        /// </summary>
        public Entity FindPeepUnderCursor(GridPosF gridpos, WorldPos worldpos)
        {
            var maxcursordist = Grid.CELLSIZE.x * 2;

            int floor = Mathf.RoundToInt(gridpos.y);
            var floorinfo = _floors[floor];
            Entity closestpeep = null;
            float mindist = float.PositiveInfinity;

            foreach (var peep in floorinfo)
            {
                var floatpos = peep.data.placement.worldpos;
                var dist = floatpos.DistanceTo(worldpos);
                if (dist > maxcursordist) continue;

                bool cursoroverpeep = peep.components.sprite.IsPointInsideAnimation((Vector2)worldpos);
                if (cursoroverpeep && dist < mindist)
                {
                    mindist = dist;
                    closestpeep = peep;
                }
            }
            return closestpeep;
        }

        #region population counters

        /// <summary>
        /// Listeners are called only when the total differs from the last reported value.
        /// </summary>
        private void OnTimeChange(float before, float now)
        {
            int total = GetCountTotal();
            if (total != _lastPeepCount)
            {
                _lastPeepCount = total;
                OnPeepCountChange.Invoke(total);
            }
        }

        /// <summary>
        /// A peep of type NotYetComputed is never counted; any add or remove still marks the
        /// support counts stale.
        /// </summary>
        private void TrackPeep(int id, PeepType type, bool added, bool removed)
        {
            // track normal peep counts
            if (added && type != PeepType.NotYetComputed) _peepTypes.Add(type, id);
            // A peep of type NotYetComputed is never counted, but it still marks the support counts stale.
            if (removed && type != PeepType.NotYetComputed) _peepTypes.Remove(type, id);

            // track JIT support peep counts
            _supportPeepsStale |= added || removed;
        }

        public int GetCountByType(PeepType type)
        {
            var alltypes = _peepTypes.FindOrNull(type);
            return alltypes == null ? 0 : alltypes.Count;
        }

        /// <summary>
        /// The total is the sum of the id-set sizes over all types.
        /// </summary>
        public int GetCountTotal()
        {
            var keys = _peepTypes.GetEnumerator();
            int sum = 0;
            while (keys.MoveNext())
            {
                var all = keys.Current;
                sum += all.Value.Count;
            }
            return sum;
        }

        public int GetCountNonLocals()
        {
            return GetCountByType(PeepType.Visitor);
        }

        /// <summary>
        /// Locals are every counted peep except visitors: with 40 in total and 12 visitors, this
        /// gives 28.
        /// </summary>
        public int GetCountLocals()
        {
            return GetCountTotal() - GetCountNonLocals();
        }

        /// <summary>
        /// The first call after any add or remove rebuilds all counts; later calls read the cached
        /// dictionary. A task type with no peeps gives 0.
        /// </summary>
        public int GetSupportPeepCounts(SupportTaskType tasktype)
        {
            if (_supportPeepsStale)
            {
                _supportPeepsStale = false;
                UpdateSupportPeepCounts();
            }
            int val = 0;
            return _supportPeeps.TryGetValue(tasktype, out val) ? val : 0;
        }

        /// <summary>
        /// Each peep adds 1 for every entry in its task type list, so a peep with two task types
        /// counts toward both.
        /// </summary>
        private void UpdateSupportPeepCounts()
        {
            _supportPeeps.Clear();
            var allpeeps = Game.ctx.entityman.GetCachedPeepEntitiesUnsafe();
            foreach (Entity peep in allpeeps)
            {
                var tasktypes = peep.config.peep.tasktypes;
                if (tasktypes != null)
                {
                    for (int i = 0, iMax = tasktypes.Count; i < iMax; i++)
                    {
                        _supportPeeps.Increment(tasktypes[i], 1);
                    }
                }
            }
        }

        private void ProcessFloorRemoval(GridPos pos)
        {
            s_flrtmp.Clear();

            var floorinfo = _floors.FindOrNull(pos.y);
            // Floor 0 and floors with no entry are left alone.
            if (floorinfo == null || pos.y == 0) return;

            foreach (Entity peep in floorinfo)
            {
                if (peep.components.peep.IsFloating())
                {
                    s_flrtmp.Enqueue(peep);
                }
            }

            while (s_flrtmp.Count > 0)
            {
                var floater = s_flrtmp.Dequeue();
                floater.components.peep.ResetFloaterToTheGround();
            }
        }
        #endregion // population counters

        #region save-load

        public void OnBeforeSave()
        {
        }

        /// <summary>
        /// Every entity with a peep component is added to its floor as if it had just appeared. Its
        /// world y is then set to its grid row's world y, while the world x is kept.
        /// </summary>
        public void OnAfterLoad()
        {
            var grid = Game.ctx.board.grid;
            var allpeeps = Game.ctx.entityman.GetAllEntities();
            foreach (var peep in allpeeps)
            {
                if (peep.components.peep == null) continue;

                var pos = peep.data.placement.gridpos;
                MovePeep(peep, null, pos);

                var wpos = peep.data.placement.worldpos;
                var twpos = grid.GridPosToWorldPos(pos);
                wpos.y = twpos.y;
                peep.components.placement.MoveWorld(wpos);
            }
        }
        #endregion  // save-load
    } /* class PeepTracker */
} /* namespace Board */
