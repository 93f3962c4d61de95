using Game.Session.Entities.Config;
using MideTra.AI;

namespace Game.AI.Actions {
    /// @copydoc
    /// MideTra::AI::ActionSetAnimation
    public class ActionSetAnimation : GameAction {
        /// The name of the animation to play
        public PeepAnim name;
        /// Flag to determine if the animation should be restarted
        public bool forcerestart;

        /// <summary>
        /// Clone copies every serialized field, so a script template can be instanced per agent
        /// without sharing state.
        /// </summary>
        public override GameAction Clone() {
            var clone = new ActionSetAnimation();
            clone.name = this.name;
            clone.forcerestart = this.forcerestart;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();

            // Plays once and finishes at once; the animation keeps running after this action is
            // stopped.
            context.agent.components.peep.PlayAnimation(name, forcerestart);
            Stop(true);
        }
    }
}
