/*
 * Layered keyboard input. Each frame the key bindings of the pushed handlers fire in order: higher
 * priority layers first (1 is highest) and, within a layer, the handler pushed last first. A
 * handler that never falls through stops the keys from reaching the layers below; one that falls
 * through only if not processed skips keys a handler above already used.
 */
using System.Collections.Generic;
using MideTra.Services;
using UnityEngine;

namespace Game.Services.Input
{
    public class KeyboardService : IService, IUpdateService
    {
        private readonly List<IKeyboardHandler> _handlers = new List<IKeyboardHandler>();
        private readonly HashSet<KeyCode> _processed = new HashSet<KeyCode>();

        public void Initialize()
        {
            _handlers.Clear();
        }

        public void Release()
        {
            _handlers.Clear();
        }

        public void PushHandler(IKeyboardHandler handler)
        {
            if (handler != null && !_handlers.Contains(handler)) {
                _handlers.Add(handler);
            }
        }

        public void RemoveHandler(IKeyboardHandler handler)
        {
            _handlers.Remove(handler);
        }

        public void Update()
        {
            // Handlers may push or remove handlers from their callbacks, so a copy is walked.
            var ordered = new List<IKeyboardHandler>(_handlers);
            ordered.Reverse();
            ordered = SortByPriority(ordered);
            _processed.Clear();

            foreach (var owner in ordered) {
                KeyboardHandler handler = owner.GetKeyHandler();
                if (handler == null) {
                    continue;
                }
                var fallthrough = handler.fallthrough;
                var bindings = handler.keyhandlers;
                if (bindings != null) {
                    foreach (var input in bindings.ToArray()) {
                        if (!input.IsTriggered()) {
                            continue;
                        }
                        if (fallthrough == KeyboardHandler.Fallthrough.OnlyIfNotProcessed && _processed.Contains(input.key)) {
                            continue;
                        }
                        _processed.Add(input.key);
                        if (input.callback != null) {
                            input.callback();
                        }
                    }
                }
                if (fallthrough == KeyboardHandler.Fallthrough.Never) {
                    break;
                }
            }
        }

        /// <summary>Stable sort, so handlers of one layer keep the order given.</summary>
        private static List<IKeyboardHandler> SortByPriority(List<IKeyboardHandler> handlers)
        {
            var result = new List<IKeyboardHandler>(handlers.Count);
            for (int p = 0; p <= (int)KeyboardHandler.Priority.Lowest; p++) {
                foreach (var h in handlers) {
                    KeyboardHandler kh = h.GetKeyHandler();
                    int prio = (kh == null) ? (int)KeyboardHandler.Priority.Lowest : (int)kh.priority;
                    if (prio == p) {
                        result.Add(h);
                    }
                }
            }
            return result;
        }
    }
}
