/*
 * Describes a unit's configuration: localization keys, location-based build cost and rent values,
 * satisfaction values, needs, trash and wear settings, and maps it to UnitComponent. Static
 * helpers evaluate a template's location-based values at a grid position to get build cost and
 * market rent. Rent of 50 or more for a non-residence gets a deterministic offset seeded from the
 * unit name. Instance helpers choose localized display text, falling back between the name and
 * category keys.
 */
using System;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Services;
using Game.Systems;
using MideTra.Math;
using Game.Systems.Values;

namespace Game.Session.Entities.Config
{
	public class UnitConfig : BaseConfig
	{
		public string locpattern;
		public string locname;
		public string loccat;
		public string locdesc;
		public SmartValueLocationBasedConfig buildcost = new SmartValueLocationBasedConfig();
		public SmartValueLocationBasedConfig pays = new SmartValueLocationBasedConfig();
		public SmartValueConfig opx = new SmartValueConfig();
		public SmartValueConfig satisfaction = new SmartValueConfig();
		public TagList tags;
		public MoveOutConfig moveout;
		public EvictionConfig evict;
		public TagList favrestaurants;
		public List<ServiceRequestConfig> needservices;
		public List<UtilityValuePair> needutilities;
		public List<VisitorRequestConfig> visitors;
		public float trashhour;
		public List<CollectorConfig.Production> trashproduced;
		public bool grimeenabled;
		public float dailyagewear;
		public float dailytrafficwear;
		/// <summary>
		/// Grime at or above this value makes UnitData.isGrimeEnoughToRenovate true.
		/// </summary>
		public static readonly float GRIME_REPAIR_THRESHOLD = 0.3f;

		public override Type GetComponentType()
		{
			return typeof(UnitComponent);
		}

		/// <summary>
		/// A config without locname counts as abstract, even if it has a locpattern or loccat.
		/// </summary>
		public bool IsAbstract
		{
			get { return locname == null; }
		}

		/// <summary>
		/// Shared generator that is reseeded on every WobbleRentRate call, so no state carries over
		/// between calls.
		/// </summary>
		static private TinyMT s_rng = new TinyMT();

		public static Money GetRentMarketRate(GridPos pos, UnitInstanceData unitdata)
		{
			EntityTemplate template = unitdata.FindTemplate();
			return GetRentMarketRate(pos, template, unitdata.name);
		}

		public static Money GetRentMarketRate(GridPos pos, EntityTemplate template, string unitname)
		{
			float marketValue = template.unit.pays.Evaluate(pos, template, null);

			// wobble doesn't make sense for anything that doesn't really "pay" per peep
			bool shouldWobble = marketValue >= 50 && template.residence == null;
			return shouldWobble ? WobbleRentRate(marketValue, unitname) : (Money)marketValue;
		}

		private static Money WobbleRentRate(float baserate, string unitname)
		{
			// Seeding from the name's hash gives the same offset for the same hash; a null name
			// seeds zero.
			s_rng.Init((uint)(unitname == null ? 0 : unitname.GetHashCode()));
			float wobble = s_rng.Generate(-1f, 1f);

			// add a semi-random offset of up to two steps in either direction
			float absWobble = Math.Abs(wobble);
			// Example: base 250 with wobble -0.95 gives factor -2 and step 10, so 230; base 100
			// with wobble 0.6 gives factor 1 and step 5, so 105.
			int factor = absWobble > 0.9f ? 2 : (absWobble > 0.5f ? 1 : 0);
			if (wobble < 0)
				factor = -factor;

			float newrate = baserate + factor * (baserate > 200 ? 10 : 5);
			return (Money)newrate;
		}

		public static Money GetBuildCost(GridPos pos, EntityTemplate template)
		{
			return (Money)template.unit.buildcost.Evaluate(pos, template, null);
		}

		/// <summary>
		/// Prefers locname, then loccat; with neither it logs a warning and returns ???.
		/// </summary>
		public string GetLocalizedNameOrCategory()
		{
			if (locname != null)
				return Loc.Get(locname);
			else if (loccat != null)
				return Loc.Get(loccat);
			else
				Logger.Warning("Unit has neither loccat nor locname, it needs at least one: " + locdesc);
			return "???";
		}

		public string GetLocalizedCategoryOrName()
		{
			if (loccat != null)
				return Loc.Get(loccat);
			else if (locname != null)
				return Loc.Get(locname);
			else
				Logger.Warning("Unit has neither loccat nor locname, it needs at least one: " + locdesc);
			return "???";
		}

		/// <summary>
		/// A locpattern wins over locname and is expanded with the given generator; having both
		/// only logs a warning.
		/// </summary>
		public string GetRandomizedOrStandardLocName(IRandom rng)
		{
			if (locpattern != null && locname != null)
				Logger.Warning("Unit config should not have both a locname and a locpattern: " + locname);

			if (locpattern != null)
				return Game.serv.loc.GetPattern(locpattern, rng);
			else
				return Loc.Get(locname);
		}
	}
}
