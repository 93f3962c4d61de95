/*
 * Replacement for the studio framework's element stack. Each element is told of its life on the
 * stack: OnPushed(stack) when added, OnActivated when it becomes the top, OnDeactivated when it
 * stops being the top (covered or removed), OnPopped when removed.
 */
using System.Collections.Generic;

namespace MideTra.Collections
{
    public interface ISmartStackElement
    {
        void OnPushed(object stack);
        void OnActivated();
        void OnDeactivated();
        void OnPopped();
    }

    public abstract class AbstractSmartStackElement : ISmartStackElement
    {
        /// <summary>The stack holding this element, null while it is on none.</summary>
        public object Stack { get; private set; }

        public virtual void OnPushed(object stack) { Stack = stack; }
        public virtual void OnActivated() { }
        public virtual void OnDeactivated() { }
        public virtual void OnPopped() { Stack = null; }
    }

    public class SmartStack<T> where T : class, ISmartStackElement
    {
        readonly List<T> _items = new List<T>();


        /// <summary>The top element, or null when empty.</summary>
        public T Peek() { return _items.Count > 0 ? _items[_items.Count - 1] : null; }


        public void Push(T element)
        {
            var below = Peek();
            _items.Add(element);
            element.OnPushed(this);
            if (below != null) below.OnDeactivated();
            element.OnActivated();
        }

        /// <summary>Removes and returns the top (null when empty); the one below becomes active.</summary>
        public T Pop()
        {
            var top = Peek();
            if (top == null) return null;
            top.OnDeactivated();
            _items.Remove(top);
            top.OnPopped();
            var below = Peek();
            if (below != null) below.OnActivated();
            return top;
        }

        /// <summary>Removes an element from anywhere in the stack.</summary>
        public bool Remove(T element)
        {
            if (element == null || !_items.Contains(element)) return false;
            if (element == Peek()) { Pop(); return true; }
            _items.Remove(element);
            element.OnPopped();
            return true;
        }

        /// <summary>Deactivates the top, then pops every element from the top down.</summary>
        public void Clear()
        {
            var top = Peek();
            if (top != null) top.OnDeactivated();
            while (_items.Count > 0) {
                var e = _items[_items.Count - 1];
                _items.RemoveAt(_items.Count - 1);
                e.OnPopped();
            }
        }
    }
}
