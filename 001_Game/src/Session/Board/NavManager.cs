/*
 * Queues path searches and keeps the navigation range graph in step with the board. Initialize
 * takes the board's RangeTracker, creates pools for search tasks and search links, and subscribes
 * to floor changes and entity create and destroy events. Release removes those same subscriptions,
 * so it must follow Initialize. AddSearch takes a pooled NavTask and queues it, and Update runs up
 * to ten queued tasks per call. Floor edits add cells to or remove them from Nav ranges. Entities
 * with a path component add or remove connections between the range at their origin and the ranges
 * at their endpoints.
 */
using System;
using System.Collections.Generic;
using Logger = Game.Logger;

using MideTra.Utils;
using UnityEngine;
using Game.Services;
using Game.Session.Entities;
using Game.Systems.Events;

namespace Game.Session.Board
{
    public class NavManager : ISaveLoadObserver, SubManager<BoardManager>
    {
        private BoardManager _board;
        private RangeTracker _ranges;
        private ObjectPool<NavTask> _pool;
        private Queue<NavTask> _pending;

        /// <summary>
        /// Shared by every NavTask that runs through this manager: search links are allocated from
        /// it and freed back to it by NavTask.Reset, NavResult.Reset and the open-set overflow
        /// path.
        /// </summary>
        internal ObjectPool<SearchLink> linkpool;

        public RangeTracker ranges { get { return _ranges; } }


        public void Initialize(BoardManager manager)
        {
            _board = manager;
            _ranges = manager.ranges;

            linkpool = new ObjectPool<SearchLink>();
            linkpool.Initialize();

            _pool = new ObjectPool<NavTask>();
            _pool.Initialize();

            _pending = new Queue<NavTask>();

            // Release removes each of these handlers, so every subscription added here needs a
            // matching removal there.
            _board.grid.onFloorChanged.Add(OnFloorChanged);
            Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnAfterEntityCreated);
            Game.ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityDestroyed);
            Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnStartedWithoutLoading);
        }

        public void Release()
        {
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnAfterEntityCreated);
            Game.ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityDestroyed);
            Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnStartedWithoutLoading);
            _board.grid.onFloorChanged.Remove(OnFloorChanged);

            // Queued tasks that never ran are reset so their links go back to linkpool before
            // linkpool itself is released below.
            foreach (NavTask navtask in _pending) navtask.Reset();
            _pending.Clear();
            _pending = null;

            _pool.Release();
            _pool = null;

            linkpool.Release();
            linkpool = null;

            _ranges = null;
            _board = null;
        }

        /// <summary>
        /// On a new game, floor 0 gets a Nav range reaching one column past each map edge, from
        /// mapleft - 1 to mapright + 1. With mapleft 0 and mapright 9, that is -1 to 10.
        /// </summary>
        private void OnStartedWithoutLoading(GameEvent gev)
        {
            // create a wider row at the glass ceiling
            _ranges.GetFloor(0).AddRange(RangeType.Nav, 0, _board.grid.mapleft - 1, _board.grid.mapright + 1);
        }

        public void Update()
        {
            // Capping the count at ten spreads queued searches over several updates instead of
            // running them all in one.
            RunNextPendingJobs(10);
        }

        /// <summary>
        /// The callback runs when the task is dequeued, not during this call. The NavResult it
        /// receives belongs to the pooled task, which goes back to the pool right after the
        /// callback returns and may be reused, so callers should copy what they need inside the
        /// callback.
        /// </summary>
        public void AddSearch(GridPos source, GridPos target, int agentid, Action<NavResult> callback)
        {
            var task = _pool.Allocate();
            task.Set(this, source, target, agentid, (NavResult result) =>
            {
                callback(result);
                _pool.Free(task);
            });
            _pending.Enqueue(task);
        }

        public void RunNextPendingJobs(int max)
        {
            // Tasks run in FIFO order. Because max is only decremented when a task is waiting, a
            // max of zero or less runs nothing.
            while (_pending.Count > 0 && max-- > 0)
            {
                var task = _pending.Dequeue();
                task.Run();
            }
        }

        private void OnFloorChanged(GridCell cell)
        {
            if (cell.hasFloor)
            {
                OnFloorAddedOrUpdated(cell);
            }
            else
            {
                OnFloorRemoved(cell);
            }
        }

        private void OnFloorAddedOrUpdated(GridCell cell)
        {
            // Adding or updating a floor only makes sure its position sits in some Nav range;
            // connections are handled by the entity events.
            _ranges.EnsureInARange(RangeType.Nav, cell.pos);
        }

        private void OnFloorRemoved(GridCell cell)
        {
            // don't remove the floor from the nav structure unless its below the floor above it (disconnect)
            if (!cell.hasFloor && cell.pos.y != 0)
            {
                // A cell outside every Nav range has nothing to remove, so it is ignored.
                var range = _ranges.FindRangeThatContains(RangeType.Nav, cell.pos);
                if (range != null)
                {
                    var abovecell = _board.grid.FindGridCellOrNull(cell.pos.Add(0, -1));
                    // The cell is kept when the cell at y - 1 has floor and this cell is a
                    // one-wide range that already has nodes. That shape is treated as a stair
                    // column still linking to the floor above.
                    bool stairsabove = abovecell != null && abovecell.hasFloor && range.width == 1 && range.nodes.Count > 0;
                    if (!stairsabove)
                    {
                        _ranges.RemoveFromARange(RangeType.Nav, cell.pos);
                    }
                }
            }
        }

        private void OnAfterEntityCreated(GameEvent gev)
        {
            var unit = Game.ctx.entityman.Find(gev.eid);
            OnAfterEntityCreatedHelper(unit);
        }

        /// <summary>
        /// For each endpoint of the entity's path, this links the range at the path origin to the
        /// range holding the endpoint. The entity id is stored on each connection so NavTask can
        /// look up its cost and filtering.
        /// </summary>
        private void OnAfterEntityCreatedHelper(Entity unit)
        {
            if (unit == null || unit.components.path == null) return;

            var eid = unit.id;
            var origin = unit.components.path.FindPathOrigin();
            var range = _ranges.FindRangeThatContains(RangeType.Nav, origin);
            if (range == null)
            {
                // Without a range at the origin, no connection is made for this entity.
                Logger.Error("Failed to add connector from a missing range, at " + origin);
                return;
            }

            unit.components.path.ForEachPathEndpoint(origin, (GridPos originpos, GridPos neighbor) =>
            {
                var neighborrange = _ranges.FindRangeThatContains(RangeType.Nav, neighbor);
                if (neighborrange == null)
                {
                    // An endpoint outside every range gets one created on the spot so the
                    // connection has a range to point at.
                    _ranges.EnsureInARange(RangeType.Nav, neighbor);
                    neighborrange = _ranges.FindRangeThatContains(RangeType.Nav, neighbor);
                }

                var conn = range.FindConnection(originpos, neighborrange);
                // A connection already joining this origin to that range is kept as is, so
                // repeated events do not create duplicates.
                if (conn != null) return;

                range.MakeConnection(originpos, neighborrange, neighbor, eid);
            });
        }

        private void OnBeforeEntityDestroyed(GameEvent gev)
        {
            var unit = Game.ctx.entityman.Find(gev.eid);
            OnBeforeEntityDestroyedHelper(unit);
        }
        
        private void OnBeforeEntityDestroyedHelper(Entity unit)
        {
            // Entities without a path component never added connections, so there is nothing to
            // undo.
            if (unit == null || unit.components.path == null) return;

            var origin = unit.components.path .FindPathOrigin();
            var range = _ranges.FindRangeThatContains(RangeType.Nav, origin);
            if (range == null)
            {
                Logger.Error("Failed to remove connection because missing range at " + origin);
                return;
            }
            var node = range.FindNodeAt(origin);
            // Without a node at the origin there are no connections to remove.
            if (node == null) return;

            // Remove all connections when this node would be leaf node.
            // Otherwise, just remove the endpoint attached at the current range.
            if (node.connectors != null && node.connectors.Count > 1)
            {
                unit.components.path.ForEachPathEndpoint(origin, (GridPos originpos, GridPos neighbor) =>
                {
                    var neighborrange = _ranges.FindRangeThatContains(RangeType.Nav, neighbor);
                    var conn = range.FindConnection(originpos, neighborrange);
                    if (conn != null)
                    {
                        range.RemoveConnection(conn);
                    }
                });
            } 
            else
            {
                // A node with one connector or none is dropped entirely, together with whatever
                // connections remain on it.
                _ranges.GetFloor(range).RemoveNodeAndAllItsConnections(node);
            }
        }

        /// <summary>
        /// The range graph is not written to saves here; both hooks are empty.
        /// </summary>
        public void OnBeforeSave()
        {
        }

        public void OnAfterLoad()
        {

        }
    } /* class NavManager */
} /* namespace Board */
