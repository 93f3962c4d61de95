/*
 * Adds a thought with its valence to the agent's log, which also moves its happiness.
 */
using Game.Session.Entities;
using Game.Session.Entities.Data;

namespace Game.AI.Actions {
    public class ActionLogThought : GameAction {
        public PeepThought thought;
        public float valence;

        public override GameAction Clone() {
            return new ActionLogThought { thought = thought, valence = valence };
        }

        internal override void OnStarted() {
            base.OnStarted();
            AddThought(context.agent, thought, valence);
            Stop(true);
        }

        public static void AddThought(Entity agent, PeepThought thought, float valence) {
            agent.data.peep.AddThought(thought, valence);
        }
    }
}
