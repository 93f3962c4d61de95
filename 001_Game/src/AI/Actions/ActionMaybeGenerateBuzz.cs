/*
 * Asks the entity named by the context's target id to maybe generate buzz from this agent, happy
 * or not, and then stops with success.
 */
using Game.Components;
using Game.Session.Entities;
using Game.Session.Entities.Data;

namespace Game.AI.Actions
{
    public class ActionMaybeGenerateBuzz : GameAction
    {
        public bool happy;

        public ActionMaybeGenerateBuzz() {}

        public override GameAction Clone()
        {
            ActionMaybeGenerateBuzz c = new ActionMaybeGenerateBuzz();
            c.happy = this.happy;
            return c;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            Entity e = Game.ctx.entityman.Find(this.context.targetid);
            // A missing target or one without a tokens component is skipped silently, and the
            // action still succeeds.
            if (e != null && e.components.tokens != null) {
                e.components.tokens.MaybeGenerateBuzz(this.context.agent, happy);
            }

            Stop(true);
        }
    }
}
