/*
 * Base of the game's script actions: a framework action that reads its agent and target from the
 * script queue's context, and that script definitions clone for each run.
 */
using Game.Session.Entities;

namespace Game.AI {
    public abstract class GameAction : MideTra.AI.Action {
        /// The queue's context, kept from the start so that late callbacks still reach it.
        public GameActionContext context { get; private set; }

        public Entity agent { get { return context.agent; } }

        public GameScript gamescript { get { return Script as GameScript; } }

        public string taskname { get { return gamescript.task; } }

        public abstract GameAction Clone();

        protected override void OnActionStarted() {
            var queue = Script.Queue as GameScriptQueue;
            context = queue != null ? queue.context : null;
            OnStarted();
        }

        protected override void OnActionUpdated() {
            OnUpdate();
        }

        internal virtual void OnStarted() { }

        internal virtual void OnUpdate() { }
    }
}
