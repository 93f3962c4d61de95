/*
 * Seats the agent at the service entity named by targetid and waits for the service to call
 * OnFinished. Before registering, it places the agent on its claimed reservation anchor with the
 * matching animation, or plays a random fallback animation when no usable claim exists. A missing
 * target or service fails at once. After that, only a lost context, or a lost target once the
 * 10-second mark has passed, ends the action from OnUpdate.
 */
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using MideTra.AI;
using UnityEngine;
using MideTra.Math;

namespace Game.AI.Actions {
    public class ActionWaitSeated : GameAction {
        public static readonly int timeoutSimSeconds = 10;

        public List<PeepAnim> fallbackanims;

        private float _startTime;
        private float _endTime;

        public ActionWaitSeated() : base() { }

        public override GameAction Clone() {
            var clone = new ActionWaitSeated();
            clone.fallbackanims = this.fallbackanims;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            // find the lobby
            var target = Game.ctx.entityman.Find(context.targetid);
            if (target == null || target.components.service == null) {
                Stop(false);
                return;
            }

            PlayAnimation(target);

            target.components.service.AddToSitting(context.agent, OnFinished);

            _startTime = Game.ctx.clock.elapsedSimSeconds;
            _endTime = _startTime + timeoutSimSeconds;
        }

        private void OnFinished(bool timedout) {
            // The guard ignores a callback that arrives after the action has already stopped.
            if (IsActive) {
                Stop(timedout);
            }
        }

        internal override void OnUpdate() {
            base.OnUpdate();

            if (context == null) {
                Logger.Warning("Lost context!");
                Stop(false);
                return;
            }

            float time = Game.ctx.clock.elapsedSimSeconds;
            // After the deadline the action fails only when the target or its service is gone;
            // otherwise it keeps waiting for OnFinished.
            if (time >= _endTime) {
                var target = Game.ctx.entityman.Find(context.targetid);
                if (target == null || target.components.service == null) {
                    Stop(false);
                }
            }
        }

        private void PlayAnimation(Entity target) {
            bool used_reserved_anchor = TryUseClaimedAnchor(target);
            if(!used_reserved_anchor) { 
                var anim = context.agent.data.ident.rng.PickElement(fallbackanims);
                context.agent.components.peep.PlayAnimation(anim, true);
            }
        }

        /// <summary>
        /// Returns false when the target has no reservations, the agent holds no claim, or the
        /// target has no world position. Otherwise the agent is moved to the target's world
        /// position offset by the claim's dx and dy.
        /// </summary>
        private bool TryUseClaimedAnchor(Entity target) {
            var patron = context.agent;

            var reservations = target.components.reservations;
            if(reservations == null) {
                return false;
            }

            var claim = reservations.FindClaimedAnchorOrNull(patron);
            if(claim == null) {
                return false;
            }
            
            var grid_pos = target.components.placement.GetWorldPosition();
            if(grid_pos == null) {
                return false;
            }
            var world_pos = grid_pos.Value;
            world_pos.x += claim.Value.dx;
            world_pos.y += claim.Value.dy;
            patron.components.placement.MoveWorld(world_pos);

            // The move has already happened, so when the chosen animation is null the fallback
            // animation plays at the anchor position.
            string anim = patron.data.peep.gender == Gender.F ? claim.Value.animf : claim.Value.animm;
            if(anim == null) {
                return false;
            }
            patron.components.sprite.SetAnimation(anim);

            return true;
        }
    }
}
