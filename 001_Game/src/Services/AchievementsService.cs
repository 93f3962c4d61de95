/*
 * Grants platform achievements when game events meet the thresholds in the achievement settings
 * list. Session events load the definitions once, grouped by type, and read which ones the
 * platform already reports as granted. The same events set flags that suspend every check while a
 * tutorial runs or any mod is enabled. Each public hook takes the definitions of one type, skips
 * those already granted, and tests the event's data or the current simulation state against each
 * one. A match is recorded locally before the platform is told, so later checks skip it.
 */
using System;
using System.Collections.Generic;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Board;
using Game.Systems;
using Game.Session.Sim;
using Game.Util;
using System.Linq;

namespace Game.Services 
{
	public class AchievementsService : MideTra.Services.IService
	{
		/// <summary>
		/// Bits combine, and any bit set makes IsDisabled true.
		/// </summary>
		[Flags]
		private enum DisabledFlags
		{
			None = 0,
			DueToTutorial = 1 << 0,
			DueToMods = 1 << 1
		}

		/// <summary>
		/// Counts context-created and release-completed events; definitions are loaded only while
		/// it equals one.
		/// </summary>
		private int _refreshCount;
		/// <summary>
		/// Ids already granted, seeded from the platform and grown by Grant; ids are never removed
		/// while the service runs.
		/// </summary>
		private HashSet<string> _granted;
		private Dictionary<AchievementType,List<AchievementDefinition>> _achdefs;
		private DisabledFlags _disabled;

		public AchievementsService()
		{
		}

		public void Initialize()
		{
			_granted = new HashSet<string>();
			_achdefs = new Dictionary<AchievementType,List<AchievementDefinition>>(new AchievementTypeEqualityComparer());
			_refreshCount = 0;
			
			// Release removes this same handler, so the two calls must stay paired.
			Game.serv.screens.OnSessionEvent.Add(OnSessionChange);
		}

		public void Release()
		{
			Game.serv.screens.OnSessionEvent.Remove(OnSessionChange);
			DictionaryUtil.Clear(_achdefs);
			_granted = null;
		}

		/// <summary>
		/// False until the first definition load fills the dictionary.
		/// </summary>
		public bool IsReady { get { return _achdefs.Count > 0; } }
		public bool IsDisabled { get { return _disabled != DisabledFlags.None; } }

		private void OnSessionChange(Screens.GameScreenService.SessionEvent evt)
		{
			if (evt == Screens.GameScreenService.SessionEvent.ContextManagersInitStarting 
			 || evt == Screens.GameScreenService.SessionEvent.ContextManagersReleaseCompleted)
			{
				_refreshCount++;
				// Flags are rebuilt from scratch at each context event, so they reflect tutorial
				// and mod state at that moment only.
				_disabled = DisabledFlags.None;

				if (Game.serv.tutorial.IsAnyRunning)
					_disabled |= DisabledFlags.DueToTutorial;

				if (Game.serv.mods.CountEnabledMods() > 0)
					_disabled |= DisabledFlags.DueToMods;
			}

			// This test runs for every session event, not only the two counted above, so any event
			// arriving while the count is one reloads; once a second context event arrives,
			// loading never happens again.
			if (_refreshCount == 1)
			{
				CacheGrantedAchievements();
				// Clearing first keeps a repeated load from adding each definition twice.
				DictionaryUtil.Clear(_achdefs);

				List<AchievementDefinition> list = Game.serv.globals.settings.achievements.data;

				for (int i=0, icnt=list.Count; i<icnt; ++i)
				{
					AchievementDefinition def = list[i];
					// Files each definition under its type key.
					DictionaryUtil.Add(_achdefs, def.type, def);
				}
			}
		}

		private void CacheGrantedAchievements()
		{
			foreach (AchievementDefinition def in Game.serv.globals.settings.achievements.data)
			{
				if (Game.serv.platform.handler.GetAchievement(def))
					_granted.Add(def.id);
			}
		}

		/// <summary>
		/// Shared empty list returned for unknown types so callers' loops run zero times; nothing
		/// may add to it.
		/// </summary>
		private static readonly List<AchievementDefinition> MISSING = new List<AchievementDefinition>();

		private List<AchievementDefinition> GetAchievementDefinitions(AchievementType type)
		{
			List<AchievementDefinition> list;

			if (_achdefs.TryGetValue(type, out list))
				return list;

			Logger.Warning("Missing achievement definitions for " + type);

			return MISSING;
		}

		public void OnAfterDailyMoneyUpdate()
		{
			if (IsDisabled)
				return;

			Money rev = Game.ctx.sim.player.history.yesterday.SumRevs();
			Money exp = Game.ctx.sim.player.history.yesterday.SumExps();
			// Profit is the plain sum of yesterday's revenue and expense totals.
			Money profit = rev + exp;

			int pop = Game.ctx.board.peeppos.GetCountLocals();
			Money cash = Game.ctx.sim.player.cash;
			float prestige = Game.ctx.sim.prestige.GetPrestigeCurrent();
			BusinessManager.DailyUnitStats ustats = Game.ctx.sim.biz.GetDailyUnitStats();
			InfraStats istats = Game.ctx.sim.infra.stats;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.Daily);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				AchievementDefinition def = list[i];
				if (WasGranted(def))
					continue;

				bool fire = false;

				// Each case compares current state against def.value with >=; subs not listed keep
				// fire false, so Daily definitions handled elsewhere pass through untouched.
				switch (def.sub)
				{
				case AchievementDefinition.Sub.DailyRevs:
					fire = (rev >= (Money)def.value);
					break;
				case AchievementDefinition.Sub.DailyProfit:
					fire = (profit >= (Money)def.value);
					break;
				case AchievementDefinition.Sub.DailyCash:
					fire = (cash >= (Money)def.value);
					break;
				case AchievementDefinition.Sub.DailyPop:
					fire = (pop >= def.value);
					break;
				case AchievementDefinition.Sub.DailyOfficePop:
					fire = (Game.ctx.board.peeppos.GetCountByType(PeepType.OfficeWorker) >= def.value);
					break;
				case AchievementDefinition.Sub.DailyApartmentPop:
					fire = (Game.ctx.board.peeppos.GetCountByType(PeepType.Resident) >= def.value);
					break;
				case AchievementDefinition.Sub.DailyPrestige:
					fire = (prestige >= def.value);
					break;
				case AchievementDefinition.Sub.DailyVisitors:
					fire = (Game.ctx.sim.spawners.CountSpawnedVisitors(true) >= def.value);
					break;
				case AchievementDefinition.Sub.DailyUtilPower:
					fire = (istats.GetClaimed(RangeType.UtilPower) >= def.value);
					break;
				case AchievementDefinition.Sub.DailyUtilPhone:
					fire = (istats.GetClaimed(RangeType.UtilPhone) >= def.value);
					break;
				case AchievementDefinition.Sub.DailyUtilCable:
					fire = (istats.GetClaimed(RangeType.UtilCable) >= def.value);
					break;
				case AchievementDefinition.Sub.DailyUtilWater:
					fire = (istats.GetClaimed(RangeType.UtilWater) >= def.value);
					break;
				case AchievementDefinition.Sub.DailyUtilGas:
					fire = (istats.GetClaimed(RangeType.UtilGas) >= def.value);
					break;
				case AchievementDefinition.Sub.DailyTrashOverflow:
					// Uses the definition's templates, not its value, as the condition.
					fire = CollectorComponent.DoesFullRoomExist(def.templates);
					break;
				case AchievementDefinition.Sub.DailyUnitsOld:
					fire = (ustats.oldestUnitAge >= def.value);
					break;
				case AchievementDefinition.Sub.DailyUnitsHappy:
					fire = (ustats.countHappy >= def.value);
					break;
				case AchievementDefinition.Sub.DailyUnitsVeryHappy:
					fire = (ustats.countVeryHappy >= def.value);
					break;
				case AchievementDefinition.Sub.DailyMoveoutAge:
					fire = (Game.ctx.sim.moveins.stats.GetDaysSinceLastMoveOut() >= def.value);
					break;
				case AchievementDefinition.Sub.DailyProfitableRestaurants:
					fire = (Game.ctx.sim.biz.GetProfitableServiceCount(ScoringType.Restaurant) >= def.value);
					break;
				case AchievementDefinition.Sub.DailyProfitableStores:
					fire = (Game.ctx.sim.biz.GetProfitableServiceCount(ScoringType.Retail) >= def.value);
					break;
				}

				if (fire)
					Grant(def);
			}
		}

		public void OnAfterDailyServiceUpdate()
		{
			if (IsDisabled)
				return;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.Daily);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				AchievementDefinition def = list[i];
				if (WasGranted(def))
					continue;

				bool fire = false;

				// Shares the Daily list with the money update but reacts only to the
				// service-success sub.
				switch (def.sub)
				{
				case AchievementDefinition.Sub.DailyServiceSuccess:
					fire = Game.ctx.sim.support.GetServiceCountExceptBuilding() >= def.value;
					break;
				}

				if (fire)
					Grant(def);
			}
		}

		public void OnAfterMoveInScoresUpdate(int eid)
		{
			if (IsDisabled)
				return;
			
			TowerScore score = Game.ctx.sim.biz.score;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.Ratings);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				AchievementDefinition def = list[i];

				if (WasGranted(def))
					continue;
				// subid names the rating to read and value is the minimum score.
				if (score.GetScore(def.subid) < def.value)
					continue;

				Grant(def);
			}

			// If eid resolves to nothing, the template and tag passes below skip every definition.
			Entity entity = Game.ctx.entityman.Find(eid);
			List<AchievementDefinition> cetlist = GetAchievementDefinitions(AchievementType.CountEachTemplate);
				
			for (int i=0, icnt=cetlist.Count; i<icnt; ++i)
			{
				AchievementDefinition def = cetlist[i];
				
				if (WasGranted(def))
					continue;
				if (entity == null)
					continue;
				if (!CountByTemplate(def, entity))
					continue;

				Grant(def);
			}

			// Tags come only from a unit config; entities without one skip the tag pass.
			TagList etags = (entity != null && entity.config != null && entity.config.unit != null) ? entity.config.unit.tags : null;
			List<AchievementDefinition> ctlist = GetAchievementDefinitions(AchievementType.CountTagged);

			for (int i=0, icnt=ctlist.Count; i<icnt; ++i)
			{
				AchievementDefinition def = ctlist[i];

				if (WasGranted(def))
					continue;
				if (etags == null)
					continue;
				if (!CountTagged(def, etags))
					continue;

				Grant(def);
			}
		}

		public void OnAfterFloorStatsChange()
		{
			if (IsDisabled)
				return;
			
			BuildingStats stats = Game.ctx.board.space.stats;
			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.BoardStats);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				bool fire = false;
				AchievementDefinition def = list[i];
				
				if (WasGranted(def))
					continue;
				
				switch (def.sub)
				{
				case AchievementDefinition.Sub.BoardStatsFloors:
					fire = (stats.maxFloor >= def.value);
					break;
				case AchievementDefinition.Sub.BoardStatsTiles:
					fire = (stats.floorTiles >= def.value);
					break;
				}
				
				if (fire)
					Grant(def);
			}
		}

		public void OnAfterGoldenAgeStarted(
			string optid, string categoryId, bool allRunInCategory, int allCategoriesTotal)
		{
			if (IsDisabled)
				return;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.Buzz);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				bool fire = false;
				AchievementDefinition def = list[i];

				if (WasGranted(def))
					continue;
				
				switch (def.sub)
				{
				case AchievementDefinition.Sub.BuzzTotalCampaigns:
					fire = (allCategoriesTotal >= def.value);
					break;
				case AchievementDefinition.Sub.BuzzCampaign:
					// Fires only when the started category matches and every campaign in it has
					// run.
					fire = (categoryId == def.subid) && allRunInCategory;
					break;
				}
				
				if (fire)
					Grant(def);
			}
		}

		public void OnAfterContractCompleted(string id)
		{
			if (IsDisabled)
				return;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.Contracts);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				AchievementDefinition def = list[i];

				if (WasGranted(def))
					continue;

				// Contract definitions match the completed contract by exact id.
				if (def.subid != id)
					continue;

				Grant(def);
			}
		}

		public void OnAfterGoldMedalAchieved(int medalCount)
		{
			if (IsDisabled)
				return;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.GoldMedals);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				AchievementDefinition def = list[i];

				if (WasGranted(def))
					continue;

				if (medalCount < def.value)
					continue;

				Grant(def);
			}
		}

		public void OnAfterSomeLoanRepaid()
		{
			if (IsDisabled)
				return;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.Loans);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				AchievementDefinition def = list[i];

				if (WasGranted(def))
					continue;

				// Any repayment grants every loan definition of the LoanRepaid sub.
				if (def.sub != AchievementDefinition.Sub.LoanRepaid)
					continue;

				Grant(def);
			}
		}

		public void OnAfterConsulantUpgrade(string id)
		{
			if (IsDisabled)
				return;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.Consultants);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				bool fire = false;
				AchievementDefinition def = list[i];

				if (WasGranted(def))
					continue;

				switch (def.sub)
				{
				case AchievementDefinition.Sub.ConsultantUpgradeAny:
					fire = true;
					break;

				case AchievementDefinition.Sub.ConsultantUpgrade:
					fire = (def.subid == id);
					break;
				}
	
				if (fire)
					Grant(def);
			}
		}

		public void OnAfterRenovateStarted(bool renovateAll)
		{
			if (IsDisabled)
				return;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.Renovate);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				bool fire = false;
				AchievementDefinition def = list[i];

				if (WasGranted(def))
					continue;

				switch (def.sub)
				{
				case AchievementDefinition.Sub.RenovateAny:
					fire = true;
					break;

				case AchievementDefinition.Sub.RenovateAll:
					fire = renovateAll;
					break;
				}

				if (fire)
					Grant(def);
			}
		}

		public void OnAfterModAction(bool hasany, bool enabledany)
		{
			// The mod bit is masked out so mod achievements can still be granted while mods are
			// enabled; a running tutorial still blocks them.
			bool fire, disabled = ((_disabled & ~(DisabledFlags.DueToMods)) != DisabledFlags.None);

			if (disabled)
				return;

			List<AchievementDefinition> list = GetAchievementDefinitions(AchievementType.Mods);

			for (int i=0, icnt=list.Count; i<icnt; ++i)
			{
				fire = false;
				AchievementDefinition def = list[i];

				if (WasGranted(def))
					continue;

				switch (def.sub)
				{
				case AchievementDefinition.Sub.ModDownload:
					fire = hasany;
					break;

				case AchievementDefinition.Sub.ModUse:
					fire = enabledany;
					break;
				}
				
				if (fire)
					Grant(def);
			}
		}

		public void OnAfterWallpaperStarted()
		{
			AwardSingleton(AchievementType.SpecialWallpaper);
		}

		public void OnAfterAdaSeenAll()
		{
			AwardSingleton(AchievementType.SpecialAda);
		}

		public void OnMainMenuShowing()
		{
			// The IsReady guard avoids AwardSingleton finding no definitions before the first load
			// and logging a warning.
			if (IsReady && !IsDisabled && Game.serv.tutorial.AreAllCompleted) 
			{
				AwardSingleton(AchievementType.SpecialTutorials);
			}
		}

		// singletons

		private void AwardSingleton(AchievementType type)
		{
			//if tutorials was run it's probably best not to award achievements
			if (IsDisabled)
				return;

			List<AchievementDefinition> defs = GetAchievementDefinitions(type);
			// GetAchievementDefinitions never returns null, so an unknown type gives a count of 0
			// and the warning; exactly one definition is required.
			int count = (defs == null) ? -1 : defs.Count;

			if (count == 1)
			{
				AchievementDefinition def = defs[0];

				if (!WasGranted(def))
					Grant(def);
			}
			else
				Logger.Warning("Unexpected number of achievements for type " + type + " got " + count);
		}

		private bool WasGranted(AchievementDefinition def)
		{
			return def == null ? false : _granted.Contains(def.id);
		}

		private void Grant(AchievementDefinition def)
		{
			// The id is stored before the platform call so the same pass and later events treat it
			// as granted.
			_granted.Add(def.id);
			Game.serv.platform.handler.SetAchievement(def);
		}

		/// <summary>
		/// Fires only when the new entity's template is listed and every listed template has at
		/// least value cached entities: with templates A and B and value 3, counts of 4 and 2 give
		/// false.
		/// </summary>
		private bool CountByTemplate(AchievementDefinition def, Session.Entities.Entity entity)
		{
			if (entity == null || entity.config == null || !def.templates.Contains(entity.config.template))
				return false;

			List<string> defTemplates = def.templates;

			for (int i=0, icnt=defTemplates.Count; i<icnt; ++i)
			{
				string template = defTemplates[i];
				var list = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
				
				if (list == null || list.Count < def.value)
					return false;
			}
			
			return true;
		}

		/// <summary>
		/// Requires the entity to carry at least one listed tag, then sums cached units per tag:
		/// tags x and y with 3 and 2 units reach a value of 5 and fire.
		/// </summary>
		private bool CountTagged(AchievementDefinition def, TagList etags)
		{
			if (etags == null || !etags.ContainsAtLeastOneOf(def.tags))
				return false;
			
			int count = 0;
			List<string> defTags = def.tags;

			for (int i=0, icnt=defTags.Count; i<icnt; ++i)
			{
				string tag = defTags[i];
				var entities = Game.ctx.entityman.GetCachedUnitsByTagUnsafe(tag);

				if (entities != null)
					count += entities.Count;
			}

			//different tags should at least in sum reach def.value, returning true even if
			// the same unit can have two or more of those tags
			return (count >= def.value);
		}
	}
}
