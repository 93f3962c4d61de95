using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Game.Session.Sim;
using Game.Services;
using Game.Util;
using MideTra.Math;

namespace Game.Session.Entities.Data
{
	public struct PeepLogEntry : IComparable<PeepLogEntry>
	{
		public PeepThought thought;
		public float timestamp;
		public float valence;

		/// <summary>
		/// Nonzero valences sort before zero; positive before negative; within the same sign the
		/// newest entry comes first. Equal timestamps never return 0.
		/// </summary>
		public int CompareTo(PeepLogEntry other)
		{
			if (Math.Sign(valence) == Math.Sign(other.valence))
			{
				return timestamp > other.timestamp ? -1 : 1;
			}
			else
			{
				if (Math.Sign(valence) == 0) return 1;
				if (Math.Sign(other.valence) == 0) return -1;	
				return -Math.Sign(valence);
			}
		}
	};

	/// <summary>
	/// Proportional controller: moves current toward goal by gain times the error, limited per step
	/// by maxvelocity and kept within min..max.
	/// </summary>
	public class PController
	{
		public float goal;
		public float current;
		public float previous;
		public float gain;
		public float maxvelocity;
		public float min;
		public float max;

		public PController ()
		{
			goal = current = previous = 0;
			maxvelocity = Single.MaxValue;
			gain = 1;
			min = 0;
			max = 1;
		}

		public PController(float min, float max, float gain, float maxvelocity) : this()
		{
			this.min = min;
			this.max = max;
			this.gain = gain;
			this.maxvelocity = maxvelocity;
		}

		public void SetGoalAndCurrent(float newgoal)
		{
			SetGoal(newgoal);
			// Jumps straight to the goal, so velocity reads zero afterwards.
			previous = current = goal;
		}

		public void SetGoal(float newgoal)
		{
			// Goal is clamped to min..max.
			goal = (newgoal > max) ? max : ((newgoal < min) ? min : newgoal);
		}

		public void Update()
		{
			float diff = (goal - current) * gain;
			diff = (diff > maxvelocity) ? maxvelocity : (diff < -maxvelocity ? -maxvelocity : diff);

			previous = current;
			current += diff;

			// also clamp current just in case gain is too high (we don't want to overshoot)
			current = (current > max) ? max : ((current < min) ? min : current);
		}

		public float velocity { get { return current - previous; } }
	};

	[DebuggerDisplay("PeepFavs: {ToDebugString()}")]
	public class PeepFavorites
	{
		/// <summary>
		/// Maps a task to a favourite entity id; id 0 means no favourite and is never stored.
		/// </summary>
		public Dictionary<string, int> ids = new Dictionary<string, int>();

		public int Get(string task)
		{
			int favorite;
			if (ids.TryGetValue(task, out favorite))
				return favorite;
			return 0;
		}

		/// <summary>
		/// Returns true if the map changed, or if a nonzero id was written even when it was
		/// unchanged.
		/// </summary>
		public bool Set(string task, int newid)
		{
			bool had = ids.ContainsKey(task);

			if (newid != 0)
			{
				ids[task] = newid;
				return true;
			}
			else if (had)
			{
				ids.Remove(task);
				return true;
			}

			return false;
		}

		public void Remove(string task)
		{
			Set(task, 0);
		}

		public void RemoveAll(List<string> tasks)
		{
			for (int i = 0, count = tasks.Count; i < count; i++)
			{
				Set(tasks[i], 0);
			}
		}

		public void CopyTasksInto(List<string> result)
		{
			result.AddRange(ids.Keys);
		}

		public void CopyTasksWithId(List<string> result, int id)
		{
			foreach(var kvp in ids)
			{
				if (kvp.Value == id)
					result.Add(kvp.Key);
			}
		}

		internal string ToDebugString()
		{
			return string.Join(" ", ids.Select(item => "" + item.Key + "=" + item.Value).ToArray());
		}
	}

	public class PeepMemory
	{
		public List<PeepMemoryEntry> data = new List<PeepMemoryEntry>();

		/// <summary>
		/// The list is kept sorted by expiration descending, so the soonest-expiring entry is last.
		/// </summary>
		public void AddMemory(float expiration, string proposition, bool value)
		{
			data.Add(new PeepMemoryEntry { exp = expiration, prop = proposition, value = value });
			data.Sort(Comparer);
		}

		public bool HasMemory(string proposition, bool value)
		{
			for (int i = 0, count = data.Count; i < count; i++)
			{
				var item = data[i];
				if (item.prop == proposition)
				{
					if (data[i].value == value)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Pops from the end while entries have expired; relies on that descending order.
		/// </summary>
		public void ExpireMemory(float now, Action<PeepMemoryEntry> expirecallback = null)
		{
			while (data.Count > 0)
			{
				int last = data.Count - 1;
				float exp = data[last].exp;
				if (now < exp)
					break;

				if (expirecallback != null)
					expirecallback(data[last]);

				data.RemoveAt(last);
			}
		}

		public static int Comparer(PeepMemoryEntry a, PeepMemoryEntry b)
		{
			return a.exp < b.exp ? 1 : (a.exp > b.exp ? -1 : 0);
		}
	};


	public class PeepData
	{
		public const int LOGSIZE = 5;

		public PeepFavorites faves = new PeepFavorites();
		public PeepMemory memory = new PeepMemory();
		public string name;
		public int age;
		public byte[] palette = new byte[4];
		public Gender gender;
		/// <summary>
		/// Happiness runs from -1 to 1, moving at most 0.5 per update.
		/// </summary>
		public PController happiness = new PController(-1, 1, 0.5f, 0.5f);
		public List<PeepLogEntry> log = new List<PeepLogEntry>(LOGSIZE);
		public int workid; // is the id of the workplace this peep works at (entity id #), zero if no employer
		public int workstation = -1; // is the index of the workstation this peep works at (-1 means no workstation, ie. works as a free agent)
		public int homeid; // is the id of the "home" this peep has (entity id #), zero if no home
		public int visitid; // if this is a visitor, this is the exact unit they are visiting (entity id #), zero means no active visit
		public int spawnerid; // if this is a tourist, is the index of the peepspawner (zero if not a tourist)
		public float lastdec; // timestamp of the last time action decoherence was executed (internal variable for the base runtime)

		/// <summary>
		/// A shared static instance, reseeded on every use.
		/// </summary>
		static private IRandom _randommock = new NonRandomMock(); //WARNING: not reentrant

		public static Gender MakeRandomGender(IRandom rng)
		{
			var gr = rng.GenerateFloat();
			return (gr < 0.5) ? Gender.M : Gender.F;
		}

		public bool HasWorkHere { get { return workid != 0; } }

		public bool HasHomeHere { get { return homeid != 0; } }

		public bool HasWorkstationAssigned { get { return workstation >= 0; } }

		public void SetNameEscaped(string newname)
		{
			// This is a safeguard to prevent json strings going bonkers.
			this.name = newname.Replace("\"", "''");
		}

		public void AddThought(PeepThought thought, float valence)
		{
			// Keeps at most LOGSIZE entries by dropping the oldest first.
			if (log.Count >= LOGSIZE)
				log.RemoveAt(0);

			log.Add(new PeepLogEntry { thought = thought, valence = valence, timestamp = Game.ctx.clock.elapsedSimSeconds });

			// immediately adjust happiness target so the next mood query is accurate
			if (valence != 0)
			{
				float target = happiness.goal + valence;

				// Only moves the goal if the thought pushes it further from zero in its own
				// direction; the new value jumps in at once, clamped.
				if (target < 0 && target < happiness.goal || target > 0 && target > happiness.goal)
					happiness.SetGoalAndCurrent(happiness.goal + valence);
			}
		}

		public static string GetLastThought(Entity peep)
		{
			// Seeding from the peep id keeps the chosen wording stable for each peep.
			_randommock.Init((uint)peep.id);
			// Sorts a copy of the log, so entry 0 becomes the most recent positive thought and log
			// order still matches insertion.
			var sorted = new List<PeepLogEntry>(peep.data.peep.log);
			sorted.Sort();
			return sorted.Count > 0 ? Loc.PeepThought(sorted[0].thought, _randommock) : Loc.Get("peep.thought.noop", _randommock);
		}
	}
}
