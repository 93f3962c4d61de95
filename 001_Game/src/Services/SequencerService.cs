/*
 * Runs queued actions one after another across frames, so long work (such as initializing every
 * session manager) is spread out: each frame runs queued actions, in order, until about
 * BUDGET_SECONDS have passed, always at least one. Also runs actions on the next frame and
 * coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using MideTra.Services;
using UnityEngine;

namespace Game.Services
{
    public class SequencerService : IService, IUpdateService
    {
        private const double BUDGET_SECONDS = 0.02;

        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<Action> _nextframe = new List<Action>();
        private readonly Stopwatch _watch = new Stopwatch();

        public void Initialize()
        {
        }

        public void Release()
        {
            _queue.Clear();
            _nextframe.Clear();
        }

        public void Add(Action action)
        {
            _queue.Enqueue(action);
        }

        public void CallNextFrame(Action action)
        {
            _nextframe.Add(action);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Game.instance.StartCoroutine(routine);
        }

        public void Update()
        {
            if (_nextframe.Count > 0) {
                var actions = _nextframe.ToArray();
                _nextframe.Clear();
                foreach (var action in actions) {
                    action();
                }
            }

            _watch.Restart();
            while (_queue.Count > 0) {
                _queue.Dequeue()();
                if (_watch.Elapsed.TotalSeconds >= BUDGET_SECONDS) {
                    break;
                }
            }
        }
    }
}
