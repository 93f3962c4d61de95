/*
 * Pointer input. Input modes (IInputHandler) form a stack whose top receives the touches, zooms
 * and cancels that the input sources report; a mode is told when it becomes or stops being the top.
 * Each frame the sources (the mouse) are polled, and the time of the last input is kept.
 */
using System.Collections.Generic;
using MideTra.Services;
using UnityEngine;

namespace Game.Services.Input
{
    public class InputService : IService, IUpdateService
    {
        private readonly List<IInputHandler> _stack = new List<IInputHandler>();
        private readonly List<InputSource> _sources = new List<InputSource>();
        private float _lastInputTime;

        public float dpi { get { return Screen.dpi; } }

        public float secondsSinceLastInput { get { return Time.realtimeSinceStartup - _lastInputTime; } }

        public void Initialize()
        {
            _sources.Add(new MouseInputSource());
            foreach (var source in _sources) {
                source.Initialize(this);
            }
            _lastInputTime = Time.realtimeSinceStartup;
        }

        public void Release()
        {
            Flush();
            foreach (var source in _sources) {
                source.Release();
            }
            _sources.Clear();
        }

        public void Update()
        {
            foreach (var source in _sources) {
                if (source.Update()) {
                    _lastInputTime = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>The active mode, or null when none is pushed.</summary>
        public IInputHandler Peek()
        {
            return _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
        }

        public void Push(IInputHandler handler)
        {
            var top = Peek();
            if (top != null) {
                top.OnHandlerDeactivated();
            }
            _stack.Add(handler);
            handler.OnHandlerActivated();
        }

        public IInputHandler Pop()
        {
            var top = Peek();
            if (top == null) {
                return null;
            }
            _stack.RemoveAt(_stack.Count - 1);
            top.OnHandlerDeactivated();
            var below = Peek();
            if (below != null) {
                below.OnHandlerActivated();
            }
            return top;
        }

        /// <summary>Swaps the active mode for the given one; the modes below stay inactive.</summary>
        public void Replace(IInputHandler handler)
        {
            var top = Peek();
            if (top != null) {
                _stack.RemoveAt(_stack.Count - 1);
                top.OnHandlerDeactivated();
            }
            _stack.Add(handler);
            handler.OnHandlerActivated();
        }

        /// <summary>Drops every mode, deactivating the active one.</summary>
        public void Flush()
        {
            var top = Peek();
            _stack.Clear();
            if (top != null) {
                top.OnHandlerDeactivated();
            }
        }

        public bool OnInput(Vector2 pos, InputPhase phase)
        {
            var top = Peek();
            return top != null && top.OnTouch(pos, phase);
        }

        public bool OnZoom(Vector2? pos, float zoom, bool tween)
        {
            var top = Peek();
            return top != null && top.OnZoom(pos, zoom, tween);
        }

        public bool OnCancel()
        {
            var top = Peek();
            return top != null && top.OnCancel();
        }
    }
}
