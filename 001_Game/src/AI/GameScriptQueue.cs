/*
 * The script queue of one agent, and the context its actions share: the agent, the current target
 * and the failure handler. The context is cleared, all but the agent, when each script starts.
 */
using Game.Session.Board;
using Game.Session.Entities;
using MideTra.AI;
using MideTra.Util;

namespace Game.AI {
    public class GameActionContext {
        public Entity agent;
        public int targetid;
        public GridPosF? targetpos;
        /// Name of the script to run when an action of the current script fails.
        public string onfail;
    }

    public class GameScriptQueue : ScriptQueue {
        public GameActionContext context { get; private set; }

        /// Called with the stopped script, its success, and the failed action (null on an abort).
        public Listeners<GameScript, bool, object> OnScriptStopped = new Listeners<GameScript, bool, object>();

        public void Initialize(Entity agent) {
            context = new GameActionContext { agent = agent };
        }

        public void Release() {
            StopAllScripts(false, null);
            OnScriptStopped.Clear();
        }

        protected override void ScriptStarting(Script script) {
            context.targetid = 0;
            context.targetpos = null;
            context.onfail = null;
        }

        protected override void ScriptStopped(Script script, bool success, object ctx) {
            OnScriptStopped.Invoke(script as GameScript, success, ctx);
        }
    }
}
