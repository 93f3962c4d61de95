/*
 * Runs a service unit's customer queues and its daily bookkeeping. Peeps join a bounded waiting
 * line with a timeout. Each Update first expires finished or invalidated entries from both queues,
 * then, while seats are free, releases at most one waiter per frame with timedout false. Every
 * callback gets a flag saying whether the entry timed out, and the pooled entry is freed right
 * after. Visits add revenue and customer counts to today's log, which feeds the profitability
 * figure. On hour changes the unit checks whether any support task it provides is overloaded and
 * toggles a notification.
 */
using System;
using System.Collections.Generic;
using Game.Session.Assets;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Util;
using MideTra.Math;
using MideTra.Utils;

namespace Game.Session.Entities.Components
{
	/// <summary>
	/// Interface that defines common queries for the service entities.
	/// </summary>
	public class ServiceComponent : BaseComponent
	{
		private ObjectPool<QEntry> _pool;
		private QWithTimeout _sitting;
		private QWithTimeout _waiting;
		private float _taskCheckOffset;
		private List<SupportTaskType> _mytasks;

		public ServiceComponent() { }

		public ServiceConfig config { get { return _baseConfig as ServiceConfig; } }

		public override void OnAfterEntityAdded(bool loaded)
		{
			base.OnAfterEntityAdded(loaded);

			_pool = new ObjectPool<QEntry>();
			_pool.Initialize();

			_sitting = new QWithTimeout(OnFinishedSitting);
			_waiting = new QWithTimeout(OnFinishedWaiting);

			var tasks = Game.ctx.sim.support.FindAllProvidedSupportTasksUnsafe(_entity.config);
			_mytasks = tasks == null ? null : new List<SupportTaskType>(tasks); //duplicate

			// This id-derived value is passed to the clock's hour-change check, giving each unit
			// its own offset for when DoUpdateServiceOverload runs.
			_taskCheckOffset = entity.components.ident.ConvertIdToHashFloat(777);
		}

		public override void OnBeforeEntityRemoved(bool shutdown)
		{
			_mytasks = null;

			// Abort invalidates every entry, so each pending peep's callback still fires, with
			// timedout false, and its entry is freed before the pool itself is released.
			_waiting.Abort();
			_sitting.Abort();
			_pool.Release();

			base.OnBeforeEntityRemoved(shutdown);
		}

		void Update()
		{
			_waiting.Update();
			_sitting.Update();
		
			// The seat count is read after expiry, so seats vacated this frame can already take a
			// waiter.
			if (_sitting.Count < config.seatcapacity && _waiting.Count > 0)
			{
				_waiting.RemoveNext(false);
			}

			if (_mytasks != null && Game.ctx.clock.DidHourChangeOnLastFrame(_taskCheckOffset))
			{
				DoUpdateServiceOverload();
			}
		}

		public bool AddToWaiting(Entity peep, float timeoutSimSeconds, Action<bool> callback)
		{
			// A line already at linecapacity rejects the peep without queuing anything; a capacity
			// of 0 refuses everyone.
			if (_waiting.Count >= config.linecapacity) { return false; }

			var end = Game.ctx.clock.elapsedSimSeconds + timeoutSimSeconds;
			var entry = _pool.Allocate();
			entry.SetTo(peep.id, end, callback);
			_waiting.Enqueue(entry);

			return true;
		}

		public void AddToSitting(Entity peep, Action<bool> callback)
		{
			// Seat time comes only from config: servicehours 2 ends the visit at now plus 2 ×
			// SIM_SECONDS_PER_CALENDAR_HOUR.
			float end = Game.ctx.clock.elapsedSimSeconds + config.servicehours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			var entry = _pool.Allocate();
			entry.SetTo(peep.id, end, callback);
			_sitting.Enqueue(entry);
		}

		void OnFinishedWaiting(QEntry entry, bool timedout)
		{
			entry.callback(timedout);
			_pool.Free(entry);
		}

		void OnFinishedSitting(QEntry entry, bool timedout)
		{
			entry.callback(timedout);
			_pool.Free(entry);
		}

		public void RotateIncomeLogs()
		{
			_entity.data.service.LogRotate();
		}

		public Money GetYesterdaysRevenuesBeforeRent()
		{
			return _entity.data.service.yesterday.revs;
		}

		public float CalculateProfitabilityFraction()
		{
			float revs = (float)_entity.data.service.yesterday.revs;
			float rent = (float)_entity.components.unit.GetRentContractualActuallyPaid();

			// Without positive rent the ratio is undefined, so 0 is returned. With rent 100, revs
			// 150 gives 0.5, revs 300 gives 2 clamped to 1, and revs 0 gives -1.
			if (rent <= 0.0f) { return 0.0f; }

			return MathUtil.Clamp((revs - rent) / rent, -1.0f, 1.0f);
		}

		public Money PayForVisit(Entity peep)
		{
			// Without a revenue config the visit is free and the customer is not counted.
			if (config.servicerevs == null) { return 0; }

			var amt = config.servicerevs.Generate(peep.data.ident.rng, _entity);
			_entity.data.service.today.revs += amt;
			_entity.data.service.today.customers++;			
			
			return amt;
		}

		public void UpdateRegulars(int favdelta)
		{
			var data = entity.data.service;

			data.today.favoritedby += favdelta;
			// A negative favorite count is floored at zero and logged rather than kept.
			if (data.today.favoritedby < 0) {
				data.today.favoritedby = 0;
				Logger.Error("Number of peeps favoriting " + entity.GetUniqueName() + " went negative - resetting!");
			}

			if (entity.components.unit != null)
			{
				entity.components.unit.UpdateSatisfaction(false);
			} else
			{
				Logger.Error("Service missing unit component: " + entity.GetUniqueName());
			}
			
		}
		
		private class QEntry : IObjectPoolElement
		{
			public int eid;
			public float endseconds;
			public Action<bool> callback;

			public QEntry() { }

			public void Invalidate()
			{
				eid = 0;
			}

			/// <summary>
			/// eid 0 marks an entry as invalid; Invalidate and Reset both set it.
			/// </summary>
			public bool IsInvalidated { get { return eid == 0; } }

			public void SetTo(int eid, float end, Action<bool> callback)
			{
				this.eid = eid;
				this.endseconds = end;
				this.callback = callback;
			}

			public void Reset()
			{
				SetTo(0, 0, null);
			}
		}

		delegate void QCallback(QEntry entry, bool timedout);

		private class QWithTimeout : Queue<QEntry>
		{
			private QCallback _callback;

			public QWithTimeout(QCallback callback)
			{
				_callback = callback;
			}

			/** invalidates all entries and removes them from the queue */
			public void Abort()
			{
				foreach (var entry in this) { entry.Invalidate(); }
				Update();
			}

			public void Update()
			{
				var t = Game.ctx.clock.elapsedSimSeconds;
				while (Count > 0)
				{
					var e = Peek();
					// Expiry uses a strict comparison, so an entry lapses only once the clock
					// passes endseconds. The scan stops at the first live, unexpired entry, and
					// entries behind it are examined only after it leaves.
					var timedout = !e.IsInvalidated && e.endseconds < t;
					if (e.IsInvalidated || timedout)
					{
						RemoveNext(timedout);
					}
					else
					{
						break;
					}
				}
			}

			/** removes the front peep from the queue and calls the callback */
			public void RemoveNext(bool timedout)
			{
				var next = Dequeue();
				_callback(next, timedout);
			}
		}

		public static bool IsServiceOverloaded(Entity e, SupportTaskType type)
		{
			// A task counts as overloaded only when it is a real type, the unit is more than two
			// days old and already built, and the support system reports that need as timed out
			// with these fixed arguments.
			return type != SupportTaskType.None && e.data.unit.GetUnitAgeInDays() > 2 && !e.components.placement.NeedsToBeBuilt() && Game.ctx.sim.support.IsServiceNeededAndTimedOut(type, true, false, 3);
		}

		public void DoUpdateServiceOverload()
		{
			if (_mytasks == null || _mytasks.Count == 0 || _entity.components.notif == null) { return; }

			bool anyOverloaded = false;
			for (int i = 0, n = _mytasks.Count; i < n; i++)
			{
				var t = _mytasks[i];

				var isOverloaded = IsServiceOverloaded(_entity, t);
				anyOverloaded |= isOverloaded;
			}

			// The notification reflects the OR over all provided tasks, so one overloaded task is
			// enough to show it.
			_entity.components.notif.Toggle(NotifType.ServiceOverloaded, anyOverloaded);
		}
	}
}
