/*
 * Holds a fixed priority, key-binding list and pass-through rule, and returns them from the
 * overridden properties until Reset replaces them.
 */
using System.Collections.Generic;

namespace Game.Services.Input
{
    // A convenient KeyboardHandler.
    public class BasicKeyboardHandler : KeyboardHandler
    {
        private Priority           _priority;
        private List<KeyInput>     _handlers;
        private Fallthrough        _fallthrough;

        public BasicKeyboardHandler(Priority priority, List<KeyInput> handlers, Fallthrough fallthrough)
        {
            _priority = priority;
            // The caller's list is stored by reference, so later changes to it show through
            // keyhandlers.
            _handlers = handlers;
            _fallthrough = fallthrough;
        }

        public override Priority priority
        {
            get { return _priority; }
        }

        public override List<KeyInput> keyhandlers
        {
            get { return _handlers; }
        }

        public override Fallthrough fallthrough
        {
            get { return _fallthrough; }
        }

        /// <summary>
        /// Returns to the least demanding state: lowest priority, a fresh empty binding list and
        /// pass-through always.
        /// </summary>
        public override void Reset()
        {
            _priority = Priority.Lowest;
            _handlers = new List<KeyInput>();
            _fallthrough = Fallthrough.Always;
        }
    }
}
