// Replacement for the studio framework's AI script: a list of actions run one at a time, in order.
// A failed action ends the script with failure; the script succeeds when its last action does.
using System.Collections.Generic;

namespace MideTra.AI {
    public class Script {
        public string Name { get; private set; }
        public ScriptQueue Queue { get; internal set; }
        public bool IsStarted { get; private set; }
        public bool IsFinished { get; private set; }

        // Actions still to run, front first; an interrupted action waits here, already active.
        private readonly List<Action> _todo;
        private Action _current;

        public Script(string name, List<Action> actions) {
            Name = name;
            _todo = actions != null ? new List<Action>(actions) : new List<Action>();
        }

        /// Runs the given actions before the rest of the script. When called by the current action,
        /// that action is suspended and gets updates again once they have all succeeded.
        public void InterruptWithActions(List<Action> actions) {
            if (IsFinished) {
                return;
            }
            if (_current != null) {
                _todo.Insert(0, _current);
                _current = null;
            }
            _todo.InsertRange(0, actions);
        }

        /// Updates the current action, then starts the next ones until one is left running.
        internal void Update() {
            IsStarted = true;
            if (_current != null) {
                _current.Update();
            }
            while (!IsFinished && _current == null) {
                if (_todo.Count == 0) {
                    Finish(true, null);
                    return;
                }
                var next = _todo[0];
                _todo.RemoveAt(0);
                _current = next;
                if (next.IsActive) {
                    return; // resumed after an interruption
                }
                next.Start(this);
            }
        }

        internal void OnActionStopped(Action action, bool success) {
            if (action == _current) {
                _current = null;
            } else {
                _todo.Remove(action);
            }
            if (!success) {
                Finish(false, action);
            }
        }

        /// Ends the script at once; its actions still running are dropped without a stop.
        internal void Finish(bool success, object context) {
            if (IsFinished) {
                return;
            }
            IsFinished = true;
            if (_current != null) {
                _current.Detach();
                _current = null;
            }
            foreach (var a in _todo) {
                if (a.IsActive) {
                    a.Detach();
                }
            }
            _todo.Clear();
            if (Queue != null) {
                Queue.OnScriptFinished(this, success, context);
            }
        }
    }
}
