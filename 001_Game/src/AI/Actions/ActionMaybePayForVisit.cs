/*
 * Has the agent pay for its visit to the target entity when that entity has a service component.
 * It stops with success either way.
 */
using Game.Components;
using Game.Session.Entities;
using Game.Session.Entities.Data;

namespace Game.AI.Actions
{
    public class ActionMaybePayForVisit : GameAction
    {
        public ActionMaybePayForVisit() {}

        public override GameAction Clone()
        {
            return new ActionMaybePayForVisit();
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            Entity e = Game.ctx.entityman.Find(this.context.targetid);
            if (e != null && e.components.service != null) {
                e.components.service.PayForVisit(this.context.agent);
            }

            Stop(true);
        }
    }
}
