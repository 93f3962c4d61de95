/*
 * Helpers for game actions.
 */
using System.Collections.Generic;
using Action = MideTra.AI.Action;

namespace Game.AI {
    public static class GameActionUtil {
        /// Fresh copies of the given actions, so a shared definition is never run itself.
        public static List<Action> CloneActions(List<GameAction> actions) {
            var result = new List<Action>();
            if (actions != null) {
                foreach (var a in actions) {
                    result.Add(a.Clone());
                }
            }
            return result;
        }
    }
}
