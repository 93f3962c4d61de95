/*
 * Replacement for the studio framework's listener lists: Invoke calls every added handler in the
 * order added (a handler added twice is called twice); handlers added or removed during an Invoke
 * take effect from the next one.
 */
using System;
using System.Collections.Generic;

namespace MideTra.Util
{
    public abstract class ListenersBase<D> where D : Delegate
    {
        protected readonly List<D> _handlers = new List<D>();

        public void Add(D handler) { _handlers.Add(handler); }

        public void Remove(D handler) { _handlers.Remove(handler); }

        public void Clear() { _handlers.Clear(); }

        protected D[] Snapshot() { return _handlers.ToArray(); }
    }

    public class Listeners : ListenersBase<Action>
    {
        public void Invoke() { foreach (var h in Snapshot()) h(); }
    }

    public class Listeners<T> : ListenersBase<Action<T>>
    {
        public void Invoke(T a) { foreach (var h in Snapshot()) h(a); }
    }

    public class Listeners<T1, T2> : ListenersBase<Action<T1, T2>>
    {
        public void Invoke(T1 a, T2 b) { foreach (var h in Snapshot()) h(a, b); }
    }

    public class Listeners<T1, T2, T3> : ListenersBase<Action<T1, T2, T3>>
    {
        public void Invoke(T1 a, T2 b, T3 c) { foreach (var h in Snapshot()) h(a, b, c); }
    }
}
