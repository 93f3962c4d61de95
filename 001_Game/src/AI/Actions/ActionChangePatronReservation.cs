/*
 * Reservation change aimed at the entity named by the script context's targetid, never as a sleep
 * claim, with the claim length taken from that target's service hours.
 */
using Game.Session.Entities;

namespace Game.AI.Actions {
    public class ActionChangePatronReservation : ActionChangeReservation {
        protected override bool getSleep {
            get { return false; }
        }

        protected override float getHours {
            get {
                // Looks the target up again on each read; a missing target, or one without service
                // config, yields 0 hours.
                var target = FindTarget();
                return target != null && target.config.service != null
                    ? target.config.service.servicehours
                    : 0;
            }
        }

        public override GameAction Clone() {
            var clone = new ActionChangePatronReservation();
            clone.action = action;
            return clone;
        }

        protected override Entity FindTarget() {
            return Game.ctx.entityman.Find(context.targetid);
        }
    }
}
