/*
 * Defines a workplace's worker count, worker templates and daily work hours, mapped to
 * WorkplaceComponent, along with the DailyInterval hour range used for such schedules.
 * DailyInterval keeps hours on a 24-hour clock, where from greater than to means the range wraps
 * past midnight.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities.Components;
using Game.Session.Sim;
using Game.Util;
using Game.Systems.Values;
using MideTra.Math;

namespace Game.Session.Entities.Config
{
	public struct DailyInterval
	{
		public float from;
		public float to;

		/// <summary>
		/// Example: 22 to 6 crosses midnight, while 6 to 22 does not.
		/// </summary>
		public bool crossesMidnight { get { return from > to; } }

		public DailyInterval Add(float delta)
		{
			return new DailyInterval {
				from = (from + delta) % 24,
				to = (to + delta) % 24,
			};
		}

		/// <summary>
		/// Both ends move by the same random shift in [-delta, delta] and are not wrapped, so
		/// Duration stays the same.
		/// </summary>
		public DailyInterval CloneWithWobble(MideTra.Math.IRandom rng, float delta)
		{
			float shift = rng.Generate(-delta, delta);
			return new DailyInterval {
				from = from + shift,
				to = to + shift,
			};
		}

		public bool InsideInterval(float time)
		{
			return MathUtil.InsideDailyInterval(time, from, to);
		}

		public static DailyInterval FromStartAndDuration(float start, float duration)
		{
			return new DailyInterval {
				from = start % 24,
				to = (start + duration) % 24,
			};
		}

		public float Duration()
		{
			float from = this.from;
			// Adds 24 to a wrapped end: 22 to 6 becomes 22 to 30, giving 8 hours.
			float to = this.to < this.from ? this.to + 24 : this.to;
			return to - from;
		}

		public float InterpolateTime(float p)
		{
			float tg = MathUtil.Interpolate(p, from, from + Duration());
			return MathUtil.Modulus(tg, 24);
		}
	}

	public class WorkplaceConfig : BaseConfig
	{
		public uint workers;
		public GameStateModifierConfig extraworkers;
		public List<string> workertemplates;
		public DailyInterval workhours;
		public bool autodespawn = true;

		public override Type GetComponentType()
		{
			return typeof(WorkplaceComponent);
		}

		/// <summary>
		/// Base workers plus the floored modifier value; a negative modifier lowers the count,
		/// but never below zero.
		/// </summary>
		public uint GetWorkerCount()
		{
			uint total = workers;
			if (extraworkers != null) {
				double extra = Math.Floor(extraworkers.Evaluate());
				// Example: 3 workers with a modifier of -4.5 floors to -5, and Max turns -2 into
				// 0.
				total = (uint)Math.Max(0.0, total + extra);
			}

			return total;
		}
	}
}
