// Replacement for the studio framework's AI action base: one step of a Script. A ScriptQueue
// starts it, updates it each frame while it is current, and moves on once it calls Stop.
namespace MideTra.AI {
    public abstract class Action {
        /// The script running this action; null before it starts and after it stops.
        public Script Script { get; private set; }

        /// True from the start until Stop, or until its script is dropped.
        public bool IsActive { get; private set; }

        internal void Start(Script script) {
            Script = script;
            IsActive = true;
            OnActionStarted();
        }

        internal void Update() {
            OnActionUpdated();
        }

        /// Ends the action; a failure ends its whole script. Does nothing once stopped.
        public void Stop(bool success) {
            if (!IsActive) {
                return;
            }
            var script = Script;
            Detach();
            script.OnActionStopped(this, success);
        }

        internal void Detach() {
            IsActive = false;
            Script = null;
        }

        protected virtual void OnActionStarted() { }

        protected virtual void OnActionUpdated() { }
    }
}
