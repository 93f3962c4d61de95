/*
 * Plays the animation tied to the anchor the agent has claimed in its home. It falls back to the
 * configured default animation when there is no home, no reservations component, or no claim.
 */
using Game.Session.Entities.Config;
using MideTra.AI;
using UnityEngine;

namespace Game.AI.Actions {
    /// @copydoc
    /// MideTra::AI::ActionSetAnimation
    public class ActionSetSpecialHomeAnimation : GameAction {
        /// The name of the animation to play
        public PeepAnim defaultAnim;

        public override GameAction Clone() {
            var clone = new ActionSetSpecialHomeAnimation();
            clone.defaultAnim = this.defaultAnim;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();

            bool found = FindAnimation();
            if (!found) {
                context.agent.components.peep.PlayAnimation(defaultAnim);
            }
            Stop(true);
        }

        /// <summary>
        /// Returns true only after it has set a sprite animation. The anchor animation goes
        /// straight to the sprite component instead of through the peep's PlayAnimation.
        /// </summary>
        private bool FindAnimation() {
            var agent = context.agent;
            var peep = agent.data.peep;

            var home = Game.ctx.entityman.Find(peep.homeid);
            if (home == null || home.components.reservations == null) {
                return false;
            }

            var reserved = home.components.reservations.FindClaimedAnchorOrNull(agent);
            if (reserved == null) {
                return false;
            }

            // Any gender other than F gets the animm variant.
            string anim = peep.gender == Session.Entities.Data.Gender.F ? reserved.Value.animf : reserved.Value.animm;
            agent.components.sprite.SetAnimation(anim);
            return true;
        }
    }
}
