/*
 * When started, removes this action's agent from the simulation's visitor list; the action makes
 * no Stop call of its own.
 */
using Game.Session;

namespace Game.AI.Actions
{
    public class ActionDie : GameAction
    {
        public ActionDie() {}

        public override GameAction Clone()
        {
            return new ActionDie();
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            Game.ctx.sim.peeps.RemoveVisitor(agent);
        }
    }
}
