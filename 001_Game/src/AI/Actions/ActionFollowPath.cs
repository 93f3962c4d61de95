/*
 * Moves an agent along a queue of waypoints over sim time, one frame at a time. Each update spends
 * the frame's sim seconds on whole waypoints and then interpolates part of the way to the next, so
 * fast frames can pass several waypoints. Each move counts traffic into the day's heatmap and
 * picks a walk, stairs, escalator or delivery animation from the path type and direction. When the
 * last waypoint is reached the agent snaps onto it and the action stops with success. The queue is
 * owned and drained by this action, which is why Clone can't reproduce it.
 */
using System.Collections.Generic;
using Game.Components;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;

namespace Game.AI.Actions
{
    public class ActionFollowPath : GameAction
    {
        /// <summary>
        /// Added to a heatmap cell each time a move ends in a different grid cell from where it
        /// started.
        /// </summary>
        public const float TRAFFIC_INCREMENT = 0.01f;

        /// <summary>
        /// Per-agent speed offset, set in OnStarted, so agents on the same path don't move in
        /// lockstep.
        /// </summary>
        private float speedwobble = 0.0f;  

        private Queue<PathElement> _path;
        private PathModType _type;
        private bool _delivery;

        public ActionFollowPath(Queue<PathElement> path, PathModType type, bool delivery)
        {
            this._path = path;
            _type = type;
            _delivery = delivery;
        }

        public override GameAction Clone()
        {
            Logger.Error("Unexpectedly cloning action follow path - this action was not intended to be used this way");
            return new ActionFollowPath(null, PathModType.None, false);
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            // Takes the last two digits of the id and scales them to 0.0 to 9.9, e.g. id 1234
            // gives 34, so the wobble is 3.4.
            this.speedwobble = (this.context.agent.id % 100) / 10f;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            // A null path means the route was already finished, since TryFollowPath nulls it after
            // the last waypoint, and counts as success. A path that was empty from the start stops
            // as failed.
            if (this._path != null && this._path.Count > 0) {
                this.TryFollowPath();
            } else {
                bool didupdateposition = (this._path != null);
                Stop(didupdateposition);
                return;
            }
        }

        private void TryFollowPath()
        {
            if (_path == null)
                return;

            Session.Board.Grid grid = Game.ctx.board.grid;
            float simSecondsLeft = Game.ctx.clock.deltaTimeSim;

            // With no sim time passing, for example while paused, nothing moves and no traffic is
            // counted.
            if (simSecondsLeft == 0f)
                return;

            WorldPos startpos = this.agent.data.placement.worldpos;

            // The agent's configured speed plus wobble, scaled below by each waypoint's own speed
            // factor.
            float agentspd = agent.config.navigation.speed + speedwobble;

            // Consumes whole waypoints while the remaining time covers them. Example: distance 3
            // at speed 2 needs 1.5 seconds; with 2 seconds left the waypoint is dequeued and 0.5
            // carries over to the next one.
            while (_path.Count > 0) {
                PathElement element = _path.Peek();
                WorldPos nextpos = grid.GridPosFToWorldPos((GridPosF)element);
                float spd = agentspd * element.speed;
                
                float distToMove = startpos.DistanceTo(nextpos);
                float simSecondsNeeded = distToMove / spd;

                if (simSecondsLeft >= simSecondsNeeded) {
                    MarkTraffic(startpos, nextpos);
                    simSecondsLeft -= simSecondsNeeded;
                    startpos = nextpos;
                    _path.Dequeue();

                    if (_path.Count == 0) {
                        FinishNavigation(nextpos);
                    }
                } else {
                    // Not enough time to reach the waypoint: moves the matching fraction of the
                    // way there, e.g. 0.5 of 1.5 seconds is a third. The waypoint stays queued for
                    // the next frame.
                    float lerpFactor = simSecondsLeft / simSecondsNeeded;
                    WorldPos lerppos = WorldPos.Lerp(startpos, nextpos, lerpFactor);
                    MarkTraffic(startpos, lerppos);
                    UpdatePositionAndAnimation(startpos, lerppos);
                    break;
                }
            }

            // Nulling the queue makes the next OnUpdate stop with success.
            if (_path.Count == 0)
                _path = null;
        }

        private void UpdatePositionAndAnimation(WorldPos startpos, WorldPos finalpos)
        {
            agent.components.placement.MoveWorld(finalpos);
            PeepAnim anim = PeepAnim.PeepStandL;
            // Facing comes from horizontal movement only; purely vertical or zero movement picks
            // the left-facing variant.
            bool isRight = finalpos.x > startpos.x;

            switch (_type)
            {
                case PathModType.None:
                    anim = _delivery ? (isRight ? PeepAnim.PeepDeliverR : PeepAnim.PeepDeliverL)
                                     : (isRight ? PeepAnim.PeepWalkR : PeepAnim.PeepWalkL);
                    break;
                case PathModType.Stairs:
                    anim = _delivery ? (isRight ? PeepAnim.PeepDeliverStairsR : PeepAnim.PeepDeliverStairsL)
                                     : (isRight ? PeepAnim.PeepStairsR : PeepAnim.PeepStairsL);
                    break;
                case PathModType.Escalator:
                    anim = isRight ? PeepAnim.PeepEscalatorR : PeepAnim.PeepEscalatorL;
                    break;
                case PathModType.Elevator:
                case PathModType.Residential:
                    anim = PeepAnim.PeepDefault; // Shouldn't happen
                    break;
                default:
                    Logger.Warning("Unknown path type in navigation: " + _type);
                    break;
            }

            agent.components.peep.PlayAnimation(anim, false, true);
        }

        private void MarkTraffic(WorldPos start, WorldPos end)
        {
            GridPos startgpos = Game.ctx.board.grid.WorldPosToGridPos(start);
            GridPos endgpos = Game.ctx.board.grid.WorldPosToGridPos(end);

            // Only moves that cross into a new grid cell count, so an agent standing still or
            // inching within a cell adds no traffic.
            if (startgpos.x != endgpos.x || startgpos.y != endgpos.y) {
                Game.ctx.board.heatmaps.GetHeatmap(HeatmapType.trafficTodayHeatmap).IncrementValue(endgpos, TRAFFIC_INCREMENT);
            }
        }

        private void FinishNavigation(WorldPos endpos)
        {
            agent.components.placement.MoveWorld(endpos);
            Stop(true);
        }
    }
}
