using Game.Components;
using Game.Session.Entities;
using Game.Session.Board;

/*
 * In animationless parts of the game, characters need to be able to disappear,
 * to simulate mechanisms like elevators, revolving doors, and AC.
 */

namespace Game.AI.Actions
{
    public class ActionChangeVisibility : GameAction
    {
        public bool visible = true;

        public ActionChangeVisibility() {}

        public ActionChangeVisibility(bool visible)
        {
            this.visible = visible;
        }

        public override GameAction Clone()
        {
            ActionChangeVisibility c = new ActionChangeVisibility();
            c.visible = this.visible;
            return c;
        }

        /// <summary>
        /// Sets the navigation visibility constraint and stops at once, so the hide or show takes
        /// no time in the action sequence.
        /// </summary>
        internal override void OnStarted()
        {
            base.OnStarted();
            float vis = visible ? 1.0f : 0.0f;
            context.agent.components.sprite.vis.Set(context.agent, VisibilityConstraint.Navigation, vis);
            Stop(true);
        }
    }
}
