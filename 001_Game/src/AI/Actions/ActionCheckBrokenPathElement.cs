/*
 * Checks whether the path element with id pathid is broken. If it is, the peep complains: its
 * script is interrupted with an unhappy animation, a logged thought that lowers valence by 0.1,
 * and a pause of 0.4 game hours. Peeps that ignore breakage, missing entities and entities without
 * a path component finish at once with success. The elevator wait action reuses the same complaint
 * sequence.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using MideTra.AI;
using MideTra.Math;
using UnityEngine;
using Game.Session.Sim;

namespace Game.AI.Actions {
    public class ActionCheckBrokenPathElement : GameAction {
        public int pathid;

        public const float COMPLAINT_VALENCE_CHANGE = -0.1f;
        public const float COMPLAINT_LENGTH_HOURS = 0.4f;

        public ActionCheckBrokenPathElement() : this(0) { }

        public ActionCheckBrokenPathElement(int pathid) {
            this.pathid = pathid;
        }

        /// <summary>
        /// Builds a new list on each call, so each interruption gets its own action instances, in
        /// play order.
        /// </summary>
        public static System.Collections.Generic.List<MideTra.AI.Action> MakeComplaintActions() {
            var actions = new System.Collections.Generic.List<MideTra.AI.Action>();

            actions.Add(new ActionSetAnimation { name = PeepAnim.PeepUnhappy });
            actions.Add(new ActionLogThought { thought = PeepThought.PathFailBroken, valence = COMPLAINT_VALENCE_CHANGE });
            actions.Add(new ActionPause { gamehours = COMPLAINT_LENGTH_HOURS });

            return actions;
        }

        public override GameAction Clone() {
            var clone = new ActionCheckBrokenPathElement();
            clone.pathid = pathid;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();

            var entity = Game.ctx.entityman.Find(pathid);
            var peep = this.agent.components.peep;
            var ignoreBroken = peep.DoesIgnoreBreakage();
            if (!ignoreBroken && entity != null && entity.components.path != null && entity.components.path.IsBroken) {
                ((GameScript)this.Script).InterruptWithActions(ActionCheckBrokenPathElement.MakeComplaintActions());
            } else {
                Stop(true);
            }
        }

        /// <summary>
        /// In the complaint branch OnStarted leaves the action running; it ends with success on its
        /// first update.
        /// </summary>
        internal override void OnUpdate() {
            base.OnUpdate();
            Stop(true);
        }
    }
}
