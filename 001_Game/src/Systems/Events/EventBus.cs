/*
 * Queues pooled game events and hands them to per-type listener sets, either on the next Update or
 * at once. Initialize must run before any other call: it creates the pool and queue, plus one
 * empty listener set for every GameEventType value, so a type outside the enum is the only one
 * with no set. Send queues an event, while SendImmediate dispatches it on the spot; both return
 * the event to the pool after its listeners run. Release and OnBeforeSave drain the queue, but
 * Release empties the listener sets first, so pending events are freed without being delivered.
 */
using Game.Session;
using Game.Services;
using MideTra.Utils;
using System.Collections.Generic;
using Game.Util;
using System;
using Game.Session.Board;

namespace Game.Systems.Events {
	// A bus for events.
	public class EventBus : BaseManager, ISaveLoadObserver {
		private ObjectPool<GameEvent> _pool;
		private Queue<GameEvent> _queue;
		/// <summary>
		/// One set per event type, so adding the same delegate twice for a type keeps only one
		/// copy.
		/// </summary>
		private Dictionary<GameEventType, HashSet<Action<GameEvent>>> _listeners;

		public EventBus() {

		}

		public override List<System.Type> GetManagerDependencies() {
			return new List<System.Type>() { };
		}

		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);

			_pool = new ObjectPool<GameEvent>();
			_pool.Initialize();

			_queue = new Queue<GameEvent>();
			_listeners = new Dictionary<GameEventType, HashSet<Action<GameEvent>>>();
			foreach (GameEventType type in Enum.GetValues(typeof(GameEventType))) {
				_listeners[type] = new HashSet<Action<GameEvent>>();
			}
		}

		public override void Release() {
			foreach (HashSet<Action<GameEvent>> listeners in _listeners.Values) {
				listeners.Clear();
			}
			DispatchAll();

			_pool.Release();
			_listeners.Clear();

			_listeners = null;
			_queue = null;
			_pool = null;

			base.Release();
		}

		public override void Update() {
			base.Update();

			DispatchAll();
		}

		private void DispatchAll() {
			// The count is checked on every pass, so events that listeners Send during this drain
			// are also delivered before it returns.
			while (_queue.Count > 0) {
				DispatchAndFree(_queue.Dequeue());
			}
		}

		private void DispatchAndFree(GameEvent gev) {
			HashSet<Action<GameEvent>> listener = GetListener(gev.type);
			if (listener != null) {
				// Listeners run from a copy, so a listener may add or remove listeners without
				// changing the set while it is being enumerated.
				foreach (Action<GameEvent> caller in new List<Action<GameEvent>>(listener)) {
					caller(gev);
				}
			} else {
				Logger.Error("Invalid game event type: "+ gev.type);
			}
			// The event goes back to the pool once every listener has returned, so listeners must
			// not keep the GameEvent to read it later.
			_pool.Free(gev);
		}

		private HashSet<Action<GameEvent>> GetListener(GameEventType type) {
			return _listeners.FindOrNull(type);
		}

		public bool AddListener(GameEventType type, Action<GameEvent> listener) {
			HashSet<Action<GameEvent>> list = GetListener(type);
			// False for an unknown type or for a listener already registered for that type.
			return list != null && list.Add(listener);
		}

		public bool RemoveListener(GameEventType type, Action<GameEvent> listener) {
			HashSet<Action<GameEvent>> list = GetListener(type);
			return list != null && list.Remove(listener);
		}

		public void RemoveAllListeners(GameEventType type) {
			HashSet<Action<GameEvent>> list = GetListener(type);
			if (list != null) {
				list.Clear();
			}
		}

		public void Send(GameEventType type, int eid = 0, GridPos? pos = null, string ctx = null) {
			GameEvent gev = _pool.Allocate();
			gev.Set(type, eid, pos, ctx);
			_queue.Enqueue(gev);
		}

		public void SendImmediate(GameEventType type, int eid = 0, GridPos? pos = null, string ctx = null) {
			GameEvent gev = _pool.Allocate();
			gev.Set(type, eid, pos, ctx);
			DispatchAndFree(gev);
		}

		public void OnBeforeSave() {
			// Delivers any pending events before the save, so the queue is empty when state is
			// written.
			DispatchAll();
		}

		public void OnAfterLoad() {
			// no meaning
		}
	}
}
