/*
 * Replacement for the studio framework's object pools: Allocate hands out a released element when
 * there is one, else a new one; Free resets the element and keeps it for reuse.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MideTra.Utils
{
    public interface IObjectPoolElement
    {
        void Reset();
    }

    public class ObjectPool<T> where T : class, IObjectPoolElement, new()
    {
        readonly Stack<T> _free = new Stack<T>();

        public void Initialize() { _free.Clear(); }

        public void Release() { _free.Clear(); }

        public T Allocate() { return _free.Count > 0 ? _free.Pop() : new T(); }

        public void Free(T element)
        {
            element.Reset();
            _free.Push(element);
        }
    }

    /// <summary>A pool of objects made by a factory and reset by a callback on Free.</summary>
    public class ObjectPoolResettable<T> where T : class
    {
        readonly Stack<T> _free = new Stack<T>();
        Func<T> _factory;
        Action<T> _reset;

        public void Initialize(Func<T> factory, Action<T> reset)
        {
            _factory = factory;
            _reset = reset;
            _free.Clear();
        }

        public void Release() { _free.Clear(); }

        public T Allocate() { return _free.Count > 0 ? _free.Pop() : _factory(); }

        public void Free(T element)
        {
            if (_reset != null) _reset(element);
            _free.Push(element);
        }
    }

    public class StringBuilderPool
    {
        public static readonly StringBuilderPool Instance = new StringBuilderPool();

        readonly Stack<StringBuilder> _free = new Stack<StringBuilder>();

        public StringBuilder Allocate() { return _free.Count > 0 ? _free.Pop() : new StringBuilder(); }

        /// <summary>Returns the text and keeps the emptied builder for reuse.</summary>
        public string ProduceValueAndFree(StringBuilder sb)
        {
            string value = sb.ToString();
            sb.Length = 0;
            _free.Push(sb);
            return value;
        }
    }
}
