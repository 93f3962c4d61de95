/*
 * Reservation change aimed at the agent's home: the target comes from the peep's homeid, and the
 * sleep flag and hour count are plain fields that each clone copies and that the base class uses
 * when it claims an anchor.
 */
using Game.Session.Entities;

namespace Game.AI.Actions {
    public class ActionChangeApartmentReservation : ActionChangeReservation {
        public bool sleep;
        public float gamehours;

        protected override bool getSleep {
            get { return sleep; }
        }

        protected override float getHours {
            get { return gamehours; }
        }

        public override GameAction Clone() {
            var clone = new ActionChangeApartmentReservation();
            clone.action = action;
            clone.sleep = sleep;
            clone.gamehours = gamehours;
            return clone;
        }

        protected override Entity FindTarget() {
            var peep = context.agent;
            return Game.ctx.entityman.Find(peep.data.peep.homeid);
        }
    }
}
