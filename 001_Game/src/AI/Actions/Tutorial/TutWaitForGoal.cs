using Game.Session.Quests;
using MideTra.AI;

namespace Game.AI.Actions.Tutorial {
    /// <summary>
    /// Waits for the player to reach a goal: a copy of it is tracked from the start of this step
    /// until it is completed.
    /// </summary>
    public class TutWaitForGoal : GameAction {
        public BaseGoal goal;

        private BaseGoal _tracked;

        public override GameAction Clone() {
            var clone = new TutWaitForGoal();
            clone.goal = this.goal;
            return clone;
        }

        internal override void OnStarted() {
            base.OnStarted();
            _tracked = Game.ctx.goal.CloneAndRegisterGoal(goal);
        }

        internal override void OnUpdate() {
            base.OnUpdate();
            if (_tracked.state.completed) {
                Game.ctx.goal.UnregisterClonedGoal(_tracked.id);
                Stop(true);
            }
        }
    }
}
