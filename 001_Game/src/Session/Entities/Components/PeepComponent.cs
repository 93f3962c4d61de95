/*
 * Drives one simulated person each frame. Whenever no script is running, it builds new scripts
 * from the peep's schedule, trying lifetime entries first, then oneshots for the hours since the
 * last decision, then the current hour's block. Hourly it updates happiness and expires memories,
 * and daily it shrinks the happiness goal. It also keeps a per-task map of favorite units,
 * adjusting each unit's regulars count as favorites are added or dropped and pruning entries for
 * entities the player destroys. Lookups for workplace, home, workstation, anchors, animation names
 * and a cached peep type share the same peep data.
 */
using System;
using System.Collections.Generic;
using MideTra.AI;
using MideTra.Math;
using UnityEngine;
using Game.AI;
using Game.AI.Actions;
using Game.Components;
using Game.Entities.Config;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems;
using Game.Systems.Events;
using Game.UI.Session;

namespace Game.Session.Entities.Components
{
	public class PeepComponent : BaseComponent
	{
		public PeepConfig config => (_baseConfig as PeepConfig);
		public PeepData data => _entity.data.peep;

		/// <summary>
		/// Applied once per calendar day to the happiness goal, so a goal of 10 becomes 7.0 after
		/// one day and 4.9 after two.
		/// </summary>
		public readonly float DAILY_HAPPINESS_MULTIPLIER = 0.70f;

		public bool ShowDebug = false;
		public string DebugCurrentScript = string.Empty;
		private PeepType _type = PeepType.NotYetComputed;

		/// <summary>
		/// Static scratch lists shared by every peep to avoid per-call allocation; each method that
		/// fills one clears it again before returning.
		/// </summary>
		private static List<string> tmp_tasks = new List<string>();
		private static List<GameScript> tmp_scripts = new List<GameScript>();
		private static List<ScheduleOneshot> tmp_oneshots = new List<ScheduleOneshot>();
		/// <summary>
		/// Indexed first by (int)Gender and then by (int)PeepAnim, so entries must stay in the
		/// enum's order; an index past a list's end makes FindAnimation fall back to "default-m".
		/// </summary>
		public static readonly List<List<string>> PeepAnimMap = new List<List<string>> {
			new List<string> {
				"default-m", // default
				"stand-r-m", // state_toidle
				"stand-l-m", // state_idle
				"walk-r-m", // state_towalk
				"walk-l-m", // state_walk
				"eat-m", // state_eat
				"work-r-m", // state_towork
				"work-l-m", // state_work
				"work-f-m", // state_workfocused
				"unhappy-m", // state_unhappy
				"warning-m", // state_warning
				"dotask-m", // dotask
				"shop-m", // shop
				"work-b-m", // backtowork
				"stairs-r-m", // stairsup
				"stairs-l-m", // stairsdown
				"deliver-r-m", // delivertowork
				"deliver-l-m", // deliverback
				"deliver-stairs-r-m", // delivertoworkupstairs
				"deliver-stairs-l-m", // deliverbackdownstairs
				"escalator-r-m",
				"escalator-l-m",
				""
			},
			new List<string> {
				"default-f", // default
				"stand-r-f", // state_toidle
				"stand-l-f", // state_idle
				"walk-r-f", // state_towalk
				"walk-l-f", // state_walk
				"eat-f", // state_eat
				"work-r-f", // state_towork
				"work-l-f", // state_work
				"work-f-f", // state_workfocused
				"unhappy-f", // state_unhappy
				"warning-f", // state_warning
				"dotask-f", // dotask
				"shop-f", // shop
				"work-b-f", // backtowork
				"stairs-r-f", // stairsup
				"stairs-l-f", // stairsdown
				"deliver-r-f", // delivertowork
				"deliver-l-f", // deliverback
				"deliver-stairs-r-f", // delivertoworkupstairs
				"deliver-stairs-l-f", // deliverbackdownstairs
				"escalator-r-f",
				"escalator-l-f"
			}
		};
		/// <summary>
		/// Fallback task-type list, tried by FindServiceAnchor when none of the peep's own task
		/// types matches an anchor.
		/// </summary>
		private static readonly List<SupportTaskType> _notask = new List<SupportTaskType>() { SupportTaskType.None };

		public override void OnAfterCreated(Entity entity, BaseConfig config)
		{
			base.OnAfterCreated(entity, config);
			// Favorites can point at any unit, so player deletions are watched here; the listener
			// is removed again in OnBeforeDestroyed.
			Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnEntityDeleted);
		}

		public override void OnAfterEntityAdded(bool loaded)
		{
			base.OnAfterEntityAdded(loaded);
			// A peep loaded from a save keeps its stored lastdec, so its next schedule window
			// continues from where it left off; new peeps start their window now.
			if (!loaded)
				ResetLastDecisionTime();
			RefreshSpritePalette();
		}

		public override void OnBeforeEntityRemoved(bool shutdown)
		{
			// The task names are copied first because RemoveCurrentFavorite deletes from faves,
			// which would disturb iterating it directly; each removal also decrements the unit's
			// regulars count.
			if (!shutdown) {
				data.faves.CopyTasksInto(tmp_tasks);
				for (int i = 0, n = tmp_tasks.Count; i < n; ++i)
					RemoveCurrentFavorite(tmp_tasks[i]);
				tmp_tasks.Clear();
			}

			base.OnBeforeEntityRemoved(shutdown);
		}

		public override void OnBeforeDestroyed()
		{
			Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnEntityDeleted);
			base.OnBeforeDestroyed();
		}

		public void OnNavigationFail(GridCell target, GridPosF targetpos)
		{
			// With no target cell the given position is used; otherwise the flyout sits at the
			// cell position offset by 0.5 and 0.3.
			var wtargetpos = (target == null) ? targetpos : ((GridPosF)target.pos).Add(0.5f, 0.3f);
			// The failure message appears only when there is no target cell, the cell has a floor,
			// or the editor is running; the floater reset below runs in every case.
			if (target == null || target.hasFloor || Game.settings.isEditor) {
				Game.ctx.hud.flyouts.MakeSimpleTextFlyout(wtargetpos, Loc.Get("ui.pathfail"), Color.white, 3f, 10f);
				OneTimeHintUtil.ShowHint("hints.peep.pathing", wtargetpos);
			}
			if (IsFloating())
				ResetFloaterToTheGround();
		}

		public bool IsFloating()
		{
			// If the peep has no grid cell, any nonzero height counts as floating; with a cell, it
			// must be above level 0 and lack a floor.
			var gcell = Game.ctx.board.grid.FindGridCellOrNull(_entity);
			if (gcell == null)
				return _entity.data.placement.gridpos.y != 0;
			return gcell.pos.y != 0 && !gcell.hasFloor;
		}

		public void ResetFloaterToTheGround()
		{
			var pos = _entity.data.placement.gridpos;
			pos.y = 0;
			_entity.components.placement.MoveGrid(pos);
			// Aborting the running script means the next Update finds no script and picks a fresh
			// decision from the new ground position.
			_entity.components.script.Abort(false);
		}

		public int FindCurrentFavoriteForTask(string task)
		{
			return entity.data.peep.faves.Get(task);
		}

		public void TryAddAsFavoriteIfAppropriate(string task, Entity entity)
		{
			int oldeid = data.faves.Get(task);
			// Re-adding the current favorite returns early so the unit's regulars count is not
			// raised twice.
			if (oldeid == entity.id)
				return;

			bool viable = IsAPossibleFavoriteForThisPeep(entity, task);
			if (viable) {
				// The previous favorite's regulars count drops by one before the new unit's rises
				// by one, keeping counts balanced.
				RemoveCurrentFavorite(task);
				data.faves.Set(task, entity.id);
				if (entity.components.service != null)
					entity.components.service.UpdateRegulars(1);
			}
		}

		public void TryRemoveSpecificFavorite(string task, int expected)
		{
			int oldeid = data.faves.Get(task);
			// Clears only when the stored id still equals the expected one, so a stale request
			// cannot remove a newer favorite; 0 means no favorite.
			if (oldeid != 0 && oldeid == expected)
				RemoveCurrentFavorite(task);
		}

		public void RemoveCurrentFavorite(string task)
		{
			int oldeid = data.faves.Get(task);
			if (oldeid != 0) {
				var old = Game.ctx.entityman.Find(oldeid);
				// The map entry is removed even when the old unit is gone or has no service
				// component; only the count update is skipped.
				if (old != null && old.components.service != null)
					old.components.service.UpdateRegulars(-1);
				data.faves.Remove(task);
			}
		}

		private void OnEntityDeleted(GameEvent gev)
		{
			int eid = gev.eid;
			// Entries are dropped without touching regulars counts, because the referenced entity
			// has just been destroyed.
			if (eid == 0)
				return;
			data.faves.CopyTasksWithId(tmp_tasks, eid);
			data.faves.RemoveAll(tmp_tasks);
			tmp_tasks.Clear();
		}

		/// <summary>
		/// A unit qualifies when its tags share at least one tag with the favrestaurants of the
		/// peep's workplace or, failing that, its home; with neither, nothing qualifies.
		/// </summary>
		private bool IsAPossibleFavoriteForThisPeep(Entity unit, string task)
		{
			if (unit == null || unit.config.unit == null)
				return false;

			var tags = unit.config.unit.tags;
			if (tags == null)
				return false;

			var work = FindWorkplace();
			var home = FindApartment();
			if (work == null && home == null)
				return false;

			bool ok = false;
			if (!ok) {
				work = FindWorkplace();
				if (work != null) {
					var favs = work.config.unit.favrestaurants;
					ok = (favs != null && favs.ContainsAtLeastOneOf(tags));
				}
			}
			if (!ok) {
				home = FindApartment();
				if (home != null) {
					var favs = home.config.unit.favrestaurants;
					ok = (favs != null && favs.ContainsAtLeastOneOf(tags));
				}
			}

			return ok;
		}

		public void RandomizeColorPalette()
		{
			var colors = _entity.config.sprite.colors;
			if (colors == null) {
				Logger.Warning("Entity missing color palette: " + _entity.GetUniqueName());
				return;
			}

			// The entity's own rng is used, so the palette follows that rng's state rather than a
			// global one.
			var rng = _entity.data.ident.rng;
			data.palette[0] = (byte)rng.Generate(colors.r);
			// t runs from 0.5 to 1 with the first channel: palette[0] of 255 gives t = 1.0, while
			// 0 gives t = 0.5, halving a rolled green value of 200 to 100.
			float t = 0.5f + (data.palette[0]/255f) * 0.5f;
			data.palette[1] = (byte)System.Math.Floor(rng.Generate(colors.g) * t);
			data.palette[2] = (byte)rng.Generate(colors.b);
			// The fourth slot stores gender as 255 for male and 0 for anything else.
			data.palette[3] = (entity.data.peep.gender != Gender.M) ? (byte)0 : (byte)255;

			RefreshSpritePalette();
		}

		private void RefreshSpritePalette()
		{
			entity.components.sprite.SetColorPaletteIndices(data.palette);
		}

		public void Update()
		{
			if (_entity == null || !_entity.initialized)
				return;

			// New decisions are made only while idle, so a queued script always finishes or is
			// aborted before the schedule is read again.
			if (!_entity.components.script.IsScriptRunning) {
				PickFromSchedule();
				DebugPrintState();
			}

			if (Game.ctx.clock.DidHourChangeOnLastFrame()) {
				DoHourlyUpdate();
				DoHourlyMemoryExpiration();
			}
			if (Game.ctx.clock.DidDayChangeOnLastFrame())
				DoDailyUpdate();
		}

		private void DoHourlyUpdate()
		{
			_entity.data.peep.happiness.Update();
		}

		private void DoDailyUpdate()
		{
			_entity.data.peep.happiness.SetGoal(_entity.data.peep.happiness.goal * DAILY_HAPPINESS_MULTIPLIER);
		}

		private void PickFromSchedule()
		{
			// A missing schedule name or an unknown schedule only logs a warning; def stays null
			// and MakeDecision falls back to a 24-hour pause.
			ScheduleDefinition def = (config.schedule == null) ? null : ScheduleManager.settings.FindSchedule(config.schedule);
			if (config.schedule == null)
				Logger.Warning("Missing schedule for: " + _entity.GetUniqueName());
			else if (def == null)
				Logger.Warning("Missing schedule named " + config.schedule + " for peep " + _entity.GetUniqueName());

			// lastdec is in sim seconds; dividing by seconds per hour and wrapping with % 24 turns
			// 30 elapsed hours into hour 6.0.
			float lasthour = (_entity.data.peep.lastdec / GameClock.SIM_SECONDS_PER_CALENDAR_HOUR) % 24f;
			MakeDecision(def, lasthour);

			ResetLastDecisionTime();
		}

		private void ResetLastDecisionTime()
		{
			// Expected to be in game seconds! and updated whenever a decision is made
			_entity.data.peep.lastdec = Game.ctx.clock.elapsedSimSeconds;
		}

		/// <summary>
		/// The three sources short-circuit in order: once one returns true, the later ones are not
		/// tried.
		/// </summary>
		private void MakeDecision(ScheduleDefinition def, float lasthour)
		{
			tmp_scripts.Clear();

			bool ok = false;
			if (def != null)
				ok = (MakeLifetimeScript(def, tmp_scripts) || MakeOneshotDecision(def, lasthour, tmp_scripts) || MakeBlockDecision(def, lasthour, tmp_scripts));

			// A true result can still leave the list empty, so both are checked; the fallback
			// pauses half an hour with a schedule and a full day without one.
			if (!ok || tmp_scripts.Count == 0) {
				tmp_scripts.Clear();
				if (def != null) {
					Logger.Warning($"Failed to create any script for {_entity.GetUniqueName()} def {def.name} between {lasthour} to {Game.ctx.clock.currentHourOfDayF}");
					tmp_scripts.Add(new GameScript(new List<MideTra.AI.Action>() {
						new ActionPause(){
							gamehours = 0.5f
						}
					}));
				}
				else {
					tmp_scripts.Add(new GameScript(new List<MideTra.AI.Action>() {
						new ActionPause(){
							gamehours = 24f
						}
					}));
				}
			}

			for (int i = 0, n = tmp_scripts.Count; i < n; ++i)
				_entity.components.script.AddScript(tmp_scripts[i]);
			tmp_scripts.Clear();
		}

		private bool MakeLifetimeScript(ScheduleDefinition def, List<GameScript> scripts)
		{
			var lifetime = def.lifetime;
			if (lifetime == null)
				return false;
			// Lifetime entries are rolled against their probabilities on every decision, not only
			// once.
			return FilterOneShots(lifetime, scripts, "LIFETIME");
		}

		private bool MakeOneshotDecision(ScheduleDefinition def, float lasthour, List<GameScript> scripts)
		{
			float thishour = Game.ctx.clock.currentHourOfDayF;
			tmp_oneshots.Clear();
			// Collects the oneshots for the window from the last decision hour to the current
			// hour; a false result skips filtering entirely.
			bool ok = def.FindAllOneshots(lasthour, thishour, tmp_oneshots);
			if (!ok)
				return false;
			bool usedone = FilterOneShots(tmp_oneshots, scripts, "ONESHOT");
			tmp_oneshots.Clear();

			return usedone;
		}

		private bool FilterOneShots(List<ScheduleOneshot> sources, List<GameScript> destination, string debugname)
		{
			int count = 0;
			var rng = _entity.data.ident.rng;
			foreach (var o in sources)
			{
				// Each entry is rolled on its own: a prob of 0.25 fires when the float drawn is
				// below 0.25. Returns true once any entry fires, even if no scripts were created.
				if (rng.GenerateFloat() < o.prob) {
					Game.ctx.schedule.CreateScriptsInto(_entity, o.tasks, destination);
					count++;
				}
			}
			return count > 0;
		}

		private bool MakeBlockDecision(ScheduleDefinition def, float lasthour, List<GameScript> scripts)
		{
			float thishour = Game.ctx.clock.currentHourOfDayF;
			// The block for the current hour is the last resort; not finding one is logged as an
			// error rather than a warning.
			var roll = def.FindBlock(thishour);
			if (roll == null) {
				Logger.Error("Can't find a default action block at time " + thishour + " for " + _entity.GetUniqueName());
				return false;
			}

			Game.ctx.schedule.CreateScriptsInto(_entity, roll.Value.tasks, scripts);
			return true;
		}

		private void DoHourlyMemoryExpiration()
		{
			// Runs hourly, passing the total elapsed sim seconds as the current time.
			_entity.data.peep.memory.ExpireMemory(Game.ctx.clock.elapsedSimSeconds, null);
		}

		private void DebugPrintState()
		{
			if (!ShowDebug)
				return;

			// Shows the name of the script at the head of the queue, or "(none)" when idle.
			if (entity.components.script.IsScriptRunning)
				DebugCurrentScript = entity.components.script.queue.Head.Name;
			else
				DebugCurrentScript = "(none)";
		}

		public static string FindAnimation(Gender gender, PeepAnim anim)
		{
			string defaultanim = "default-m";

			// An unspecified gender uses the male animation set, and any out-of-range index
			// returns "default-m" whatever the gender.
			var g = (gender == Gender.U) ? Gender.M : gender;
			int gi = (int)g;
			if (gi >= PeepAnimMap.Count) {
				Logger.Warning("Missing animations for gender: " + g);
				return defaultanim;
			}
			var amap = PeepAnimMap[gi];

			int ni = (int)anim;
			if (ni >= amap.Count) {
				Logger.Warning("Invalid animation name: " + anim);
				return defaultanim;
			}

			return amap[ni];
		}

		public void PlayAnimation(PeepAnim anim, bool forcerestart=false, bool randomizeFrameOnRestart=false)
		{
			var aname = FindAnimation(data.gender, anim);
			bool didrestart = _entity.components.sprite.SetAnimation(aname, forcerestart);
			// The frame is randomized only when SetAnimation reports an actual restart, so an
			// animation already playing keeps its frame.
			if (didrestart) {
				if (randomizeFrameOnRestart)
					_entity.components.sprite.RandomizeFrame(_entity.data.ident.rng);
			}
		}

		public Entity FindWorkplace()
		{
			if (!data.HasWorkHere)
				return null;
			return Game.ctx.entityman.Find(data.workid);
		}

		public bool CanPerformDeliveries()
		{
			Entity workplace = FindWorkplace();
			// A peep with no workplace, or a workplace with no unit component, may always deliver;
			// otherwise the workplace must be enabled with every utility need met.
			if (workplace == null || workplace.components.unit == null)
				return true;
			return workplace.enabled && workplace.components.unit.AreAllUtilityNeedsSatisfied();
		}

		public Entity FindApartment()
		{
			if (!data.HasHomeHere)
				return null;
			return Game.ctx.entityman.Find(data.homeid);
		}

		public AnchorWorkstationDef? FindWorkstation()
		{
			Entity workplace = FindWorkplace();
			if (workplace == null || workplace.config.workplace == null)
				return null;
			int wsi = data.workstation;
			// The workstation index must be non-negative and below both the workplace's worker
			// count and the active layout's workstation count.
			if (wsi >= workplace.data.workplace.workers.Count || wsi < 0)
				return null;
			var layout = LayoutUtils.FindUnitActiveLayout(workplace);
			if (layout == null || layout.workstations == null)
				return null;
			if (wsi >= layout.workstations.Count)
				return null;
			return layout.workstations[wsi];
		}

		public Entity FindSpawner()
		{
			return Game.ctx.entityman.Find(data.spawnerid);
		}

		public GridPosF? FindSpawnerPos()
		{
			var spawner = FindSpawner();
			if (spawner == null)
				return null;
			return spawner.components.spawner.GetSpawnPoint();
		}

		private WorldPos? FindServiceAnchor(Entity target, List<SupportTaskType> tasktypes)
		{
			var layout = LayoutUtils.FindUnitActiveLayout(target);
			if (layout == null || layout.serviceanchors == null || layout.serviceanchors.Count == 0)
				return null;

			// Task types are tried in list order, and within each one anchors are scanned in
			// layout order, so the earliest task type with any matching anchor wins.
			for (int ti = 0, tn = tasktypes.Count; ti < tn; ++ti) {
				var tt = tasktypes[ti];
				for (int i = 0, n = layout.serviceanchors.Count; i < n; ++i) {
					var serv = layout.serviceanchors[i];
					if (serv.tasktype == tt)
						return serv.GetPos(_entity.data.ident.rng);
				}
			}

			return null;
		}

		public WorldPos? FindServiceAnchor(Entity unit)
		{
			var pos = FindServiceAnchor(unit, _entity.config.peep.tasktypes);
			if (pos == null)
				pos = FindServiceAnchor(unit, _notask);
			return pos;
		}

		public WorldPos? FindVisitorAnchor(Entity unit, IRandom rng)
		{
			var layout = LayoutUtils.FindUnitActiveLayout(unit);
			if (layout == null || layout.visitoranchors == null || layout.visitoranchors.Count == 0)
				return null;
			var vanch = rng.PickElement(layout.visitoranchors);
			return vanch.GetPos(rng);
		}

		public WorldPos? FindHomeAnchor(Entity home, bool sleep)
		{
			if (home.components.reservations == null)
				return null;
			
			// Only an anchor this peep has claimed in the home's reservations is returned; its
			// position is taken without an rng.
			var claim = home.components.reservations.FindClaimedAnchorOrNull(_entity);
			if (claim != null) {
				var anch = claim.Value;
				return anch.GetPos(null);
			}

			return null;
		}

		public bool IsUnclaimedTaskAvailable()
		{
			var tasks = config.tasktypes;
			return tasks != null && Game.ctx.sim.support.IsAnyTaskWaiting(tasks);
		}

		public bool HasTask()
		{
			var tasks = config.tasktypes;
			// A peep whose config lists no task types always reports no task, even if one is
			// assigned to its id.
			return tasks != null && Game.ctx.sim.support.HasAssignedTask(entity.id);
		}

		public SupportTask GetTaskUnsafe()
		{
			return Game.ctx.sim.support.GetAssignedTaskUnsafe(entity.id);
		}

		public bool DoesIgnoreBreakage()
		{
			var peeptype = FindPeepType();
			switch (peeptype) {
				case PeepType.Builder:
				case PeepType.Repair:
					return true;
			}
			return false;
		}

		public PeepType FindPeepType()
		{
			// The result is cached; when DetermineType returns NotYetComputed for a peep with no
			// ids, the type is computed again on the next call.
			if (_type == PeepType.NotYetComputed) {
				_type = DetermineType();
			}
			return _type;
		}

		private PeepType DetermineType()
		{
			// Visitor takes precedence over resident, and resident over any workplace-based type;
			// workplaces are then checked by template name, office config and restaurant service
			// in that order.
			if (data.visitid == 0 && data.homeid == 0 && data.workid == 0) {
				Logger.Error("Unknown type for npc " + _entity.GetUniqueName());
				return PeepType.NotYetComputed;
			}
			if (data.visitid != 0)
				return PeepType.Visitor;
			if (data.homeid != 0)
				return PeepType.Resident;

			var work = Game.ctx.entityman.Find(data.workid);
			if (work == null) {
				Logger.Warning("Unexpected missing workplace workid " + data.workid + " for npc " + _entity.GetUniqueName());
				return PeepType.OtherWorker;
			}
			switch (work.config.template) {
				case "support-construction":
				case "support-construction-expanded":
					return PeepType.Builder;
				case "support-maintenance":
				case "support-maintenance-expanded":
					return PeepType.Repair;
			}
			if (work.config.office != null)
				return PeepType.OfficeWorker;
			if (work.config.service != null && work.config.service.servicetype == ScoringType.Restaurant)
				return PeepType.ServiceWorker;
			return PeepType.OtherWorker;
		}
	}
}
