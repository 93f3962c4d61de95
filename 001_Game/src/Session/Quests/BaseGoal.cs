/*
 * Base of the goals that quests and medals track. A goal counts one measure of the game state and
 * compares it with its target; a goal once reached stays completed. Subclasses attach to their
 * event source in OnAdded and report each count through RegisterProgress.
 */
using Game.Systems.Events;

namespace Game.Session.Quests {
    public abstract class BaseGoal {
        public string id;
        /// Description key; it gets the "current" and "target" values.
        public string locname;
        public GoalComparison comparison;
        public int target;
        public GoalState state;

        public abstract void OnAdded();

        public abstract void OnRemoved();

        /// A copy of this definition with a fresh state.
        public BaseGoal Clone() {
            var clone = (BaseGoal)MemberwiseClone();
            clone.state = new GoalState();
            return clone;
        }

        public bool IsReachedBy(int value) {
            switch (comparison) {
                case GoalComparison.AtMost: return value <= target;
                case GoalComparison.LessThan: return value < target;
                case GoalComparison.MoreThan: return value > target;
                default: return value >= target;
            }
        }

        /// From 0 to 1; a goal of the at-most kinds counts only as done or not.
        public float progress {
            get {
                if (state.completed) {
                    return 1f;
                }
                bool upward = comparison == GoalComparison.AtLeast || comparison == GoalComparison.MoreThan;
                return (upward && target > 0) ? UnityEngine.Mathf.Clamp01((float)state.current / target) : 0f;
            }
        }

        /// Records a new count. Outside the startup report, a change is announced by a GoalProgress
        /// event whose context is this goal's id.
        protected void RegisterProgress(int value, bool startup) {
            bool changed = value != state.current || (!state.completed && IsReachedBy(value));
            state.current = value;
            state.completed = state.completed || IsReachedBy(value);
            if (changed && !startup) {
                Game.ctx.events.Send(GameEventType.GoalProgress, 0, null, id);
            }
        }
    }
}
