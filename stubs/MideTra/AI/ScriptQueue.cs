// Replacement for the studio framework's AI script queue: runs scripts one after another, the
// head one each frame, and reports each script that stops.
using System.Collections.Generic;

namespace MideTra.AI {
    public class ScriptQueue {
        private readonly List<Script> _scripts = new List<Script>();

        public Script Head { get { return _scripts.Count > 0 ? _scripts[0] : null; } }

        public bool IsEmpty { get { return _scripts.Count == 0; } }

        /// Queues the script after those already waiting.
        public void Run(Script script) {
            script.Queue = this;
            _scripts.Add(script);
        }

        /// Ends the running script with the given outcome and drops the waiting ones.
        public void StopAllScripts(bool success, object context) {
            var head = Head;
            _scripts.Clear();
            if (head != null) {
                head.Finish(success, context);
            }
        }

        public void OnUpdate() {
            var head = Head;
            if (head == null) {
                return;
            }
            if (!head.IsStarted) {
                ScriptStarting(head);
            }
            head.Update();
        }

        internal void OnScriptFinished(Script script, bool success, object context) {
            _scripts.Remove(script);
            ScriptStopped(script, success, context);
        }

        protected virtual void ScriptStarting(Script script) { }

        protected virtual void ScriptStopped(Script script, bool success, object context) { }
    }
}
