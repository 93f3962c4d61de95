/*
 * Holds per-unit runtime state: the instance's name and template id, satisfaction reasons and a
 * PController for satisfaction clamped to -1..1, rent, grime, pooled service requests, utilities
 * and trash deliveries. UnitInstanceData resolves its template through the entity manager and
 * builds names from UnitConfig, escaping double quotes. ServiceRequestData objects come from one
 * shared pool; Reset clears them and Set fills them.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Systems.Values;
using Game.Util;
using MideTra.Math;
using MideTra.Utils;

namespace Game.Session.Entities.Data
{
	public class UnitInstanceData
	{
		public string name;
		public string template;

		public override string ToString()
		{
			return "BUSINESS: " + name + " / " + template;
		}

		public EntityTemplate FindTemplate()
		{
			return Game.ctx.entityman.FindTemplate(template);
		}

		public void SetNameEscaped(string newname)
		{
			// Double quotes become two single quotes; newname must not be null.
			this.name = newname.Replace("\"", "''");
		}

		public void ForceRandomizeName(UnitConfig config, IRandom rng)
		{
			SetNameEscaped(config.GetRandomizedOrStandardLocName(rng));
		}

		public static UnitInstanceData MakeDebug(string name, string template)
		{
			var inst = new UnitInstanceData();
			inst.name = name;
			inst.template = template;
			return inst;
		}

		public static UnitInstanceData Make(EntityTemplate template, IRandom rng)
		{
			var inst = new UnitInstanceData();
			inst.template = template.template;
			inst.ForceRandomizeName(template.unit, rng);
			return inst;
		}
	}

	public class ServiceRequestData : IObjectPoolElement
	{
		public static readonly ObjectPool<ServiceRequestData> pool;

		public SupportTaskType type;
		public float lastcheck;
		public float start;
		public float timeout;
		public float killtime;
		public float failurepenalty;

		/// <summary>
		/// The static constructor creates and initializes the pool once, before the type is first
		/// used.
		/// </summary>
		static ServiceRequestData()
		{
			pool = new ObjectPool<ServiceRequestData>();
			pool.Initialize();
		}

		public void Reset()
		{
			type = SupportTaskType.None;
			lastcheck = 0;
			start = 0;
			timeout = 0;
			killtime = 0;
			failurepenalty = 0;
		}

		public void Set(SupportTaskType type, float start, float timeout, float killtime, float failurepenalty)
		{
			this.type = type;
			this.start = start;
			this.lastcheck = start;
			this.timeout = timeout;
			this.killtime = killtime;
			this.failurepenalty = failurepenalty;
		}
	}

	public class UnitData
	{
		public UnitInstanceData instance;
		public float moveintimestamp;
		public List<float> satreasons = new List<float>();
		public PController satvalue = new PController(-1, 1, 0.5f, 0.3f);
		public float rentmod = 1;
		public Money rent;
		public float grime;
		public List<ServiceRequestData> servicereqs = new List<ServiceRequestData>();

		public List<UtilityValuePair> utilities = new List<UtilityValuePair>();

		public void ClearSatReasons()
		{
			// Ensures one slot per SatisfactionReason below TOTAL. A shorter list is replaced by a
			// zero-filled one, and a longer list keeps its extra entries untouched.
			int required = (int)SatisfactionReason.TOTAL;

			if (satreasons.Count < required)
				satreasons = ListUtil.MakeFilled(required, 0f);

			for (int i = 0; i < required; i++)
				satreasons[i] = 0;
		}

		public float GetUnitAgeInDays() {
			// Returns fractional days of sim time since moveintimestamp.
			return (Game.ctx.clock.elapsedSimSeconds - moveintimestamp) / GameClock.SIM_SECONDS_PER_CALENDAR_DAY;
		}


		public bool isGrimeEnoughToRenovate 
		{
			get { return grime >= UnitConfig.GRIME_REPAIR_THRESHOLD; }
		}

		public List<TrashTransferResult> trashdelivery = new List<TrashTransferResult>();
	}

	public class WorkplaceData
	{
		public List<WorkerInstance> workers = new List<WorkerInstance>();
	}
}
