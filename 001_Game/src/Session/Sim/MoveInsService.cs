/*
 * Tracks the move-in advertising state for each string id, plus one shared record of when the last
 * move-out happened. MoveInsManagerState owns a dictionary of MoveInsEntryStatus entries, each
 * with a candidate list, an ad deadline and a phase. All timing reads the game clock's elapsed sim
 * seconds and converts with GameClock's hour and day constants.
 */
using System;
using System.Collections.Generic;
using Game.Util;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;
using Game.Services;
using Game.Session.Sim;
using Game.Session.Board;

namespace Game.Session.Sim
{
	public class MoveInOutStats 
	{
		public float lastMoveOutTime;

		public void MarkMoveOutTime()
		{
			lastMoveOutTime = Game.ctx.clock.elapsedSimSeconds;
		}
		
		public float GetDaysSinceLastMoveOut()
		{
			// Example: if the elapsed seconds since the mark equal one and a half days' worth,
			// this returns 1.5. If MarkMoveOutTime has never run, lastMoveOutTime is 0, so the
			// count starts from sim time zero.
			return (Game.ctx.clock.elapsedSimSeconds - lastMoveOutTime) / GameClock.SIM_SECONDS_PER_CALENDAR_DAY;
		}
	}
	
	public class MoveInsEntryStatus
	{
		public enum AdType
		{
			NotAdvertising,
			AdStarted,
			AdFinished,
		}
	
		public List<UnitInstanceData> candidates = new List<UnitInstanceData>();
		public float adtime;
		public AdType status;
		
		public void StartAdvertising(float waithours)
		{
			// Hours become sim seconds, and adtime holds an absolute deadline on the clock rather
			// than a duration.
			float wait = waithours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			adtime = Game.ctx.clock.elapsedSimSeconds + wait;
			status = AdType.AdStarted;
		}

		public bool IsNotAdvertising { get { return status == AdType.NotAdvertising; } }

		public bool IsAdvertising { get { return status == AdType.AdStarted; } }

		public bool IsFinishedAdvertising { get { return status == AdType.AdFinished; } }

		public float AdvertisingSecondsLeft()
		{
			// Clamped so the result never goes negative once the deadline has passed.
			return Math.Max(0f, adtime - Game.ctx.clock.elapsedSimSeconds);
		}
	}
	
	public class MoveInsManagerState 
	{
		public Dictionary<string,MoveInsEntryStatus> entries = new Dictionary<string, MoveInsEntryStatus>();
		
		public MoveInOutStats stats = new MoveInOutStats();
		
		public MoveInsEntryStatus FindOrMake(string id)
		{
			// Repeated calls with the same id return the same stored entry, so changes to it
			// persist. An unknown id gets a new entry added.
			var entry = DictionaryUtil.FindOrNull(entries, id);
			if (entry == null)
			{
				entry = new MoveInsEntryStatus();
				entries[id] = entry;
			}
			return entry;
		}
	}
}
