/*
 * A script of game actions run for one task, with its own runtime context (the point of interest).
 */
using System.Collections.Generic;
using Action = MideTra.AI.Action;

namespace Game.AI {
    public class GameScriptContext {
        /// Entity id of the point of interest; zero means none.
        public int poi;

        public bool IsPoiSet { get { return poi != 0; } }

        public static GameScriptContext Make(int poi) {
            return new GameScriptContext { poi = poi };
        }
    }

    public class GameScript : MideTra.AI.Script {
        public string task;
        public GameScriptContext ctx;

        public GameScript(List<Action> actions) : this(null, null, actions, GameScriptContext.Make(0)) { }

        public GameScript(string name, string task, List<Action> actions, GameScriptContext ctx) : base(name, actions) {
            this.task = task;
            this.ctx = ctx;
        }
    }
}
