/*
 * Stores a named true/false memory on the agent, stamped with the current sim time plus a number
 * of game hours, then finishes at once.
 */
using MideTra.AI;
using Game.Session.Entities.Data;
using Game.Session.Sim;

namespace Game.AI.Actions {
    public class ActionSetMemory : GameAction {
        public string name;
        public bool value;
        public float hours;

        public override GameAction Clone() {
            var clone = new ActionSetMemory();
            clone.name = this.name;
            clone.value = this.value;
            clone.hours = this.hours;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();

            // Hours are turned into sim seconds: hours 2 adds twice SIM_SECONDS_PER_CALENDAR_HOUR,
            // and hours 0 stamps the current time.
            float elapsed_seconds = hours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
            float timestamp = Game.ctx.clock.elapsedSimSeconds + elapsed_seconds;
            context.agent.data.peep.memory.AddMemory(timestamp, this.name, this.value);
            Stop(true);
        }
    }
}
