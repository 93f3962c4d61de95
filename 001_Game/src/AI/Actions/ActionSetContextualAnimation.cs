/*
 * Plays an animation chosen from the agent's situation rather than a fixed name. For Workstation,
 * the only type, it uses the animation of the peep's workstation, and then the action finishes
 * with success.
 */
using System;
using Game.Session.Entities.Config;
using MideTra.AI;
using UnityEngine;

namespace Game.AI.Actions {
    public class ActionSetContextualAnimation : GameAction {
        public enum Type {
            Workstation = 0
        }

        public Type type;
        public bool forcerestart;

        public override GameAction Clone() {
            var clone = new ActionSetContextualAnimation();
            clone.type = this.type;
            clone.forcerestart = this.forcerestart;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();

            PeepAnim anim = FindAnimationName();
            context.agent.components.peep.PlayAnimation(anim, forcerestart);
            Stop(true);
        }

        /// <summary>
        /// Falls back to PeepDefault when the peep has no workstation, and also, after logging an
        /// error, for any type value the switch does not handle.
        /// </summary>
        private PeepAnim FindAnimationName() {
            switch (type) {
                case Type.Workstation:
                    var workstation = agent.components.peep.FindWorkstation();
                    if (workstation != null) {
                        return workstation.Value.anim;
                    }
                    return PeepAnim.PeepDefault;
            }

            Logger.Error("Unexpected contextual animation type: " + type);
            return PeepAnim.PeepDefault;
        }
    }
}
