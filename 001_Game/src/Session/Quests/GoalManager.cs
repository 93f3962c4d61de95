/*
 * Goal comparisons, and a goal's progress: its current count and whether it is completed.
 */
using Game.Session.Entities.Config;
using Game.Session.Entities;
using UnityEngine.Assertions;

namespace Game.Session.Quests {
    public enum GoalComparison
    {
        AtLeast, AtMost, LessThan, MoreThan
    }

    public struct GoalState
    {
        public int current;
        public bool completed;
    }
}
