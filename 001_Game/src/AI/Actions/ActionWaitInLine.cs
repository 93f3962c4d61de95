/*
 * Puts the agent into the waiting queue of the service entity named by targetid, then waits for
 * the service to report back through WaitFinishedCallback. A random animation from animations
 * starts before the target is checked. The action fails when there is no service target or the
 * queue refuses the agent.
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
    public class ActionWaitInLine : GameAction {
        public static readonly int timeoutSimSeconds = 10;

        public List<PeepAnim> animations;

        private float _startTime;
        private float _endTime;

        public ActionWaitInLine() : base() { }

        public override GameAction Clone() {
            var clone = new ActionWaitInLine();
            // The clone shares the same list instance rather than a copy.
            clone.animations = this.animations;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            // Start the anim
            var waitanim = context.agent.data.ident.rng.PickElement(animations);
            context.agent.components.peep.PlayAnimation(waitanim, true);

            // find the lobby
            var target = Game.ctx.entityman.Find(context.targetid);
            if (target == null || target.components.service == null) {
                Stop(false);
                return;
            }

            // The 10-sim-second timeout is handed to the service together with the callback.
            bool result = target.components.service.AddToWaiting(context.agent, timeoutSimSeconds, WaitFinishedCallback);
            if (!result) {
                Stop(false);
                return;
            }

            _startTime = Game.ctx.clock.elapsedSimSeconds;
            _endTime = _startTime + timeoutSimSeconds;
        }

        private void WaitFinishedCallback(bool timedout) {
            // The guard ignores a callback that arrives after the action has stopped; a timeout
            // ends in failure, anything else in success.
            if (IsActive) {
                Stop(!timedout);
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
            // Past the local deadline the action does not fail by itself. It fails only when the
            // target or its service has disappeared, and otherwise keeps waiting for the callback.
            if (time >= _endTime) {
                var target = Game.ctx.entityman.Find(context.targetid);
                if (target == null || target.components.service == null) {
                    Stop(false);
                }
            }
        }
    }
}
