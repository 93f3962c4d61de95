/*
 * Finds a route for an agent to a target and turns it into a sequence of smaller actions. On start
 * the target is resolved from a position or an entity, and an asynchronous search is queued with
 * ProcessNavResult as its callback. The callback splits the returned path into runs of walking,
 * elevator, stairs or escalator, and residential links, each turned into its own actions. Those
 * actions are passed to the script with InterruptWithActions, and the outcome is recorded in
 * _done. OnUpdate polls _done and stops the action once the search has answered. PathElement is
 * the waypoint format that ActionFollowPath consumes.
 */
using System;
using System.Collections.Generic;
using Game.AI;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using MideTra.Math;
using UnityEngine;

namespace Game.AI.Actions
{
    /// <summary>
    /// A waypoint in fractional grid coordinates, plus a speed factor that ActionFollowPath
    /// multiplies by the agent's speed.
    /// </summary>
    public struct PathElement
    {
        public float x;
        public float y;
        public float speed;

        public bool IsReset {
            // True only for the all-zero default value.
            get { return x == 0 && y == 0 && speed == 0; }
        }

        /// <summary>
        /// The speed factor is dropped; only the position survives the conversion.
        /// </summary>
        public static explicit operator GridPosF(PathElement pos)
        {
            return new GridPosF(pos.x, pos.y);
        }
    }

    public class ActionNavigate : GameAction
    {
        enum Outcome
        {
            Pending,
            Success,
            Failure,
        }

        /// <summary>
        /// A too-much-walking thought is logged once, on the navigation where the count reaches
        /// exactly these numbers.
        /// </summary>
        const int MAX_STAIRS = 5;
        const int MAX_ESCALATORS = 7;
        const float TOO_MUCH_WALKING_VALENCE = -0.1f;

        /// <summary>
        /// Shared by all agents and reseeded on each elevator run, so the random offsets and pauses
        /// depend only on the agent and the action index.
        /// </summary>
        static IRandom s_rng = new Xorshift();

        /// <summary>
        /// Cell of the resolved target; null until TryFindTarget succeeds.
        /// </summary>
        GridCell _target;
        GridPosF _targetpos;
        /// <summary>
        /// Counted across all runs of one navigation; they are not copied by Clone.
        /// </summary>
        int _totalstairs;
        int _totalescalators;
        Outcome _done;
        public bool delivery;

        /// <summary>
        /// Only delivery is copied, so a clone starts with no target, no outcome and zero counters.
        /// </summary>
        public override GameAction Clone()
        {
            ActionNavigate c = new ActionNavigate();
            c.delivery = delivery;
            return c;
        }

        internal bool IsDone
        {
            get { return _done != Outcome.Pending; }
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            // Re-entering after the outcome is known stops at once with that outcome, without a
            // new search.
            if (IsDone)
            {
                Stop(_done == Outcome.Success);
                return;
            }

            TryFindTarget();
            if (this._target == null)
            {
                Stop(false);
                return;
            }

            // Already standing in the target cell counts as arrival, so no search is made.
            GridPos start = this.agent.data.placement.gridpos;
            if (start.Equals(this._target.pos))
            {
                Stop(true);
                return;
            }
            
            // The result arrives later through ProcessNavResult; until then _done stays Pending
            // and OnUpdate keeps waiting.
            Game.ctx.board.nav.AddSearch(start, _target.pos, this.context.agent.id, ProcessNavResult);
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            if (IsDone)
            {
                Stop(_done == Outcome.Success);
                return;
            }
        }

        /// <summary>
        /// An explicit target position takes precedence over a target entity. An entity's centre is
        /// its grid position plus half its size, e.g. position (10,4) and size (4,2) give (12,5). A
        /// target id of 0 means none. If nothing resolves or the cell lookup returns null, _target
        /// stays null and OnStarted fails.
        /// </summary>
        void TryFindTarget()
        {
            if (this._target != null)
                return;

            GridPosF? target = null;

            if (this.context.targetpos.HasValue) {
                target = this.context.targetpos.Value;
            } else if (this.context.targetid != 0) {
                Entity ent = Game.ctx.entityman.Find(this.context.targetid);
                if (ent != null)
                    target = ent.data.placement.gridpos.Add(ent.config.placement.size.Multiply(0.5f));
            }

            if (target.HasValue) {
                _targetpos = target.Value;
                this._target = Game.ctx.board.grid.FindGridCellOrNull((GridPos)_targetpos);
            }
        }

        void ProcessNavResult(NavResult result)
        {
            // A null result is treated like a failed search.
            if (result == null || result.status == NavResult.Status.FAILURE) {
                ShowFailure();
                _done = Outcome.Failure;
                return;
            }

            // Without a script there is nothing to interrupt, yet the outcome is still set to
            // success.
            if (this.Script != null)
            {
                Game.ctx.board.debug.ShowPath(result);
                List<MideTra.AI.Action> actions = MakeNavActions(result);
                (this.Script as GameScript).InterruptWithActions(actions);
            }

            _done = Outcome.Success;
        }

        void ShowFailure()
        {
            // Failure feedback is suppressed while any tutorial is running.
            if (Game.serv.tutorial.IsAnyRunning)
                return;

            if (this.agent.components.peep != null) {
                this.agent.components.peep.OnNavigationFail(this._target, this._targetpos);
            }
        }

        List<MideTra.AI.Action> MakeNavActions(NavResult nav)
        {
            List<MideTra.AI.Action> actions = new List<MideTra.AI.Action>();
            List<SearchLink> path = nav.path;

            // No increment here: each Produce method consumes a run of consecutive links of its
            // kind and returns the index of the first link it didn't take.
            for (int i = 0; i < path.Count;)
            {
                SearchLink link = path[i];

                PathModType type = GetLinkPath(link);

                switch (type)
                {
                    case PathModType.Elevator:
                        i = ProduceElevatorActions(path, i, actions);
                        break;

                    case PathModType.Stairs:
                    case PathModType.Escalator:
                        i = ProduceStairsOrEscalatorActions(path, i, actions);
                        break;

                    case PathModType.Residential:
                        i = ProduceResidentialActions(path, i, actions);
                        break;

                    default:
                        i = ProduceWalkActions(path, i, actions);
                        break;
                }
            }

            // The path ends at a cell; this last walk moves the agent on to the exact fractional
            // target position.
            if (path.Count > 0)
                ProduceFinalWalkAction(path[path.Count - 1], actions);

            return actions;
        }

        /// <summary>
        /// Queues the target cell of each walking link until a link of another type appears, all as
        /// one ActionFollowPath.
        /// </summary>
        int ProduceWalkActions(List<SearchLink> path, int next, List<MideTra.AI.Action> actions)
        {
            Queue<PathElement> todo = new Queue<PathElement>();
            PathElement pos = new PathElement();

            for (; next < path.Count; ++next)
            {
                SearchLink link = path[next];

                if (!IsWalkLink(link))
                    break;

                pos = MakePathElement(link, false);
                todo.Enqueue(pos);
            }

            actions.Add(new ActionFollowPath(todo, PathModType.None, delivery));
            return next;
        }

        /// <summary>
        /// Reuses the last link only to build the element, then overwrites position and speed with
        /// the exact target and the default link speed.
        /// </summary>
        void ProduceFinalWalkAction(SearchLink last, List<MideTra.AI.Action> actions)
        {
            PathElement pos = MakePathElement(last, false);
            pos.x = _targetpos.x;
            pos.y = _targetpos.y;
            pos.speed = SearchLink.DefaultSpeed;

            Queue<PathElement> todo = new Queue<PathElement>();
            todo.Enqueue(pos);
            actions.Add(new ActionFollowPath(todo, PathModType.None, delivery));
        }

        /// <summary>
        /// Uses the link's source or target cell, shifted half a cell right to its horizontal
        /// centre, with y left at the cell's row. Example: cell (7,3) gives (7.5,3). Speed comes
        /// from the link.
        /// </summary>
        static PathElement MakePathElement(SearchLink link, bool source)
        {
            GridPos gpos = source ? link.source : link.target;
            GridPosF pos = new GridPosF(gpos.x + 0.5f, gpos.y);
            float speed = link.GetSpeed();

            return new PathElement
            {
                x = pos.x,
                y = pos.y,
                speed = speed,
            };
        }

        static bool IsWalkLink(SearchLink link)
        {
            return GetLinkPath(link) == PathModType.None;
        }

        /// <summary>
        /// A link's type is the path type configured on the entity at the lower end of its
        /// connection. No connection, no entity there, or no path config means plain walking.
        /// </summary>
        static PathModType GetLinkPath(SearchLink link)
        {
            if (link.conn == null)
                return PathModType.None;

            Entity ent = Game.ctx.board.grid.FindEntityOrNull(link.conn.lower.pos);
            if (ent == null)
                return PathModType.None;

            PathConfig path = ent.config.path;
            return path != null ? path.type : PathModType.None;
        }

        int ProduceElevatorActions(List<SearchLink> path, int next, List<MideTra.AI.Action> actions)
        {
            // Seeded from the agent's identity hashed with the current action count, so separate
            // elevator rides on one route get different values.
            s_rng.Init(context.agent.components.ident.ConvertIdToHashUInt((uint)actions.Count));

            int first = next;
            PathElement gridpos = new PathElement();
            PathElement eleveratorpos = new PathElement();
            SearchLink lastLink = null;

            // Random horizontal offset of up to half a cell, so waiting agents don't stack on one
            // spot.
            float variance = s_rng.Generate(0f, 0.5f);

            for (; next < path.Count; ++next)
            {
                SearchLink link = path[next];
                lastLink = link;
                PathModType linkpath = GetLinkPath(link);

                if (linkpath != PathModType.Elevator)
                    break;

                // The boarding spot is the source cell of the first elevator link, moved by the
                // offset.
                if (next == first) {
                    gridpos = MakePathElement(link, true);
                    gridpos.x += variance;
                }
            }
            
            // Here lastLink is the first non-elevator link, so its source cell is where the ride
            // ends. Both branches take the boarding element's speed.
            if (next < path.Count)
            {
                // The rest of the path doesn't go into an elevator, must be on another floor
                eleveratorpos = MakePathElement(lastLink, true);
                eleveratorpos.speed = gridpos.speed;
            }
            else
            {
                // The rest of the path goes in the elevator and out in another floor
                eleveratorpos = MakePathElement(lastLink, false);
                eleveratorpos.speed = gridpos.speed;
                eleveratorpos.x += variance;
            }

            Queue<PathElement> todo = new Queue<PathElement>();
            todo.Enqueue(gridpos);

            Queue<PathElement> todo2 = new Queue<PathElement>();
            todo2.Enqueue(eleveratorpos);

            // Walk to the boarding spot, wait for the elevator, vanish, travel hidden, wait again,
            // then reappear. The random pauses stagger agents sharing an elevator.
            actions.Add(new ActionFollowPath(todo, PathModType.None, delivery));
            actions.Add(new ActionSetAnimation() { name = PeepAnim.PeepShop });
            actions.Add(new ActionWaitForElevator(true));
            actions.Add(new ActionPause(s_rng.Generate(0f, 0.3f)));
            actions.Add(new ActionChangeVisibility(false));
            actions.Add(new ActionPause(1f));
            actions.Add(new ActionFollowPath(todo2, PathModType.Elevator, delivery));
            actions.Add(new ActionWaitForElevator(false));
            actions.Add(new ActionPause(s_rng.Generate(0f, 0.2f)));
            actions.Add(new ActionChangeVisibility(true));

            return next;
        }

        /// <summary>
        /// Takes a run of stairs and escalator links together as one move. The first link of the
        /// run decides whether it counts and animates as stairs or escalator. Counters rise once
        /// per run, and a thought is queued when one hits its limit. A broken-element check on that
        /// connection is queued before the move.
        /// </summary>
        int ProduceStairsOrEscalatorActions(List<SearchLink> path, int next, List<MideTra.AI.Action> actions)
        {
            Queue<PathElement> todo = new Queue<PathElement>();
            PathElement pos = new PathElement();
            SearchLink managementLink = null;

            for (; next < path.Count; ++next)
            {
                SearchLink link = path[next];
                if (managementLink == null)
                    managementLink = link;

                PathModType linkpath = GetLinkPath(link);

                if (linkpath != PathModType.Stairs && linkpath != PathModType.Escalator)
                    break;

                {
                    pos = MakePathElement(link, false);
                    todo.Enqueue(pos);
                }
            }

            // Falls back to 0 when the first link has no connection.
            int conn = managementLink == null || managementLink.conn == null ? 0 : managementLink.conn.eid;
            Entity ent = Game.ctx.entityman.Find(managementLink.conn.eid);
            bool isEscalator = ent.components.path.config.type == PathModType.Escalator;
            bool isStairs = ent.components.path.config.type == PathModType.Stairs;
            if (isEscalator)
            {
                _totalescalators++;
                if (_totalescalators == MAX_ESCALATORS)
                    actions.Add(new ActionLogThought() { thought = PeepThought.TooManyEscalators, valence = TOO_MUCH_WALKING_VALENCE });
            }
            else if (isStairs)
            {
                _totalstairs++;
                if (_totalstairs == MAX_STAIRS)
                    actions.Add(new ActionLogThought() { thought = PeepThought.TooManyStairs, valence = TOO_MUCH_WALKING_VALENCE });
            }
            actions.Add(new ActionCheckBrokenPathElement(conn));
            actions.Add(new ActionFollowPath(todo, isStairs ? PathModType.Stairs : PathModType.Escalator, delivery));

            return next;
        }

        /// <summary>
        /// Moves through a run of residential links while hidden: check the connection, hide, move,
        /// show.
        /// </summary>
        int ProduceResidentialActions(List<SearchLink> path, int next, List<MideTra.AI.Action> actions) {
            Queue<PathElement> todo = new Queue<PathElement>();
            PathElement pos = new PathElement();
            SearchLink managementLink = null;

            for (; next < path.Count; ++next)
            {
                SearchLink link = path[next];
                if (managementLink == null)
                    managementLink = link;

                PathModType linkpath = GetLinkPath(link);

                if (linkpath != PathModType.Residential)
                    break;

                {
                    pos = MakePathElement(link, false);
                    todo.Enqueue(pos);
                }
            }

            int conn = managementLink == null || managementLink.conn == null ? 0 : managementLink.conn.eid;
            Entity ent = Game.ctx.entityman.Find(managementLink.conn.eid);

            actions.Add(new ActionCheckBrokenPathElement(conn));
            actions.Add(new ActionChangeVisibility(false));
            actions.Add(new ActionFollowPath(todo, PathModType.Residential, delivery));
            actions.Add(new ActionChangeVisibility(true));

            return next;
        }
    }
}
