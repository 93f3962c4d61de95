/*
 * Runs a path piece such as an elevator, stairs, escalator or residential link. It lists reachable
 * endpoints for the path system and rolls for breakage once per day at a fixed hour. While broken
 * it queues repair tasks, and it toggles open and closed. Open requests are stored by RequestOpen
 * and applied in Update. The broken and closed states live in path data and are mirrored on sprite
 * layouts and smoke vfx.
 */
using System;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.UI.Session;
using Game.Util;
using UnityEngine;

namespace Game.Session.Entities.Components
{
	public class PathComponent : BaseComponent
	{
		const string BROKEN_ANIMATION = "broken";

		public PathConfig config { get { return _baseConfig as PathConfig; } }

		float _breakageHour;
		float _nextUpdateTs;

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);

			// Scales the salted id hash by 24 to get an hour of day; for example, a hash of 0.5
			// gives hour 12. The salt keeps this value apart from other hashes of the same id.
			this._breakageHour = entity.components.ident.ConvertIdToHashFloat(salt: 123u) * 24.0f;

			this.UpdateBrokenVisuals();
			this.UpdateOpen(this._entity.data.path.open);
		}

		public void Update()
		{
			if (Game.ctx.clock.DidLastFrameCrossHourOfDay(this._breakageHour))
			{
				this.TryBreakStuff();
			}

			var state = _entity.data.path;
			bool flip = ((int)Game.ctx.clock.elapsedSimSeconds % 2) == 0;
			// A requested open is applied only on an even whole sim second, and an open path
			// closes on the next odd second. An open therefore lasts about one sim second unless
			// it is requested again.
			if (state.openrequested && !state.open && flip != false) {
				this.UpdateOpen(true);
			} else if (state.open && !flip) {
				this.UpdateOpen(false);
			}

			// _nextUpdateTs starts at zero, so the first broken frame checks at once. Later checks
			// are spaced by REPAIR_CHECK_FREQ_SECONDS, which is four sim hours.
			if (IsBroken && Game.ctx.clock.elapsedSimSeconds > _nextUpdateTs) {
				_nextUpdateTs = Game.ctx.clock.elapsedSimSeconds + REPAIR_CHECK_FREQ_SECONDS;
				TryAddRepairTask();
			}
		}

		readonly float REPAIR_TASK_HOURS = 1.0f;
		readonly float REPAIR_CHECK_FREQ_SECONDS = 4.0f * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;

		// --- path system

		public bool IsPathOrigin(GridPos pos) {
			return FindPathOrigin().Equals(pos);
		}

		public GridPos FindPathOrigin() {
			return _entity.data.placement.gridpos.Add(config.origin);
		}

		/// <summary>
		/// Calls proc(origin, dest) for each neighbour this type can link to. Elevators link one
		/// row up and one row down, stairs and escalators link three left and one up, and
		/// residential links one up. A destination is skipped when it is off the grid or rejected
		/// by IsValidTarget.
		/// </summary>
		public void ForEachPathEndpoint(GridPos origin, Action<GridPos, GridPos> proc) {
			switch (config.type) {
			case PathModType.Elevator:
				CallIfValidTarget(origin, new GridPos(0, 1), proc);
				CallIfValidTarget(origin, new GridPos(0, -1), proc);
				break;
			case PathModType.Stairs:
			case PathModType.Escalator:
				CallIfValidTarget(origin, new GridPos(-3, 1), proc);
				break;
			case PathModType.Residential:
				CallIfValidTarget(origin, new GridPos(0, 1), proc);
				break;
			default:
				Logger.Error("Invalid path type: " + config.type);
				break;
			}
		}

		void CallIfValidTarget(GridPos origin, GridPos offset, Action<GridPos, GridPos> proc) {
			GridPos dest = origin.Add(offset);
			if (Game.ctx.board.grid.IsGridPosValid(dest) && IsValidTarget(origin, dest)) {
				proc(origin, dest);
			}
		}

		bool IsValidTarget(GridPos source, GridPos target) {
			switch (config.type) {
			// An elevator links only to a cell whose unit is also an elevator with that exact cell
			// as its origin. For example, origin (4,2) links up to (4,3) only when the neighbour's
			// origin is (4,3).
			case PathModType.Elevator:
				GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(target);
				Entity next = cell == null ? null : Game.ctx.entityman.Find(cell.unitId);
				return next != null 
					&& next.components.path != null
					&& next.config.path.type == PathModType.Elevator
					&& next.components.path.IsPathOrigin(target);
			case PathModType.Stairs:
			case PathModType.Escalator:
				return true; // for now, anything is valid.
			case PathModType.Residential:
				return true;
			default:
				return false;
			}
		}

		public bool CanUseThisPath(Entity entity) {
			// Only home-only paths have a real test. Any other path logs a warning and allows
			// every entity.
			if (config.homeonly) {
				return CheckIfPeepHome(entity);
			}
			Logger.Warning("Missing path test for path " + _entity.GetUniqueName());
			return true;
		}

		bool CheckIfPeepHome(Entity peep) {
			if (peep == null || peep.data.peep == null) {
				return false;
			}
			int home = peep.data.peep.homeid;
			return home == _entity.id;
		}

		// --- breakage

		void TryBreakStuff() {
			if (Game.serv.tutorial.IsAnyRunning) {
				// super sad clown pls let's not break shit mid
				// tutorial. the operator doesn't know what's going on
				// and lets it continue to just break down.
				return;
			}
			if (_entity.components.placement.NeedsToBeBuilt()) {
				// only break stuff that's already built!
				return;
			}
			if (_entity.data.path.broken) {
				return;
			}
			// Rolls on the entity's own persistent generator and breaks when the sample is below
			// the configured breakage value. For example, a sample of 0.3 against a value of 0.05
			// does not break the path.
			float sample = _entity.data.ident.rng.GenerateFloat();
			float evaluated = config.breakage.Evaluate(_entity);
			bool result = sample < evaluated;
			if (result) {
				BreakOrFix(true);
			}
		}

		void BreakOrFix(bool broken) {
			_entity.data.path.broken = broken;
			this.UpdateBrokenVisuals();
			Game.ctx.events.Send(broken ? GameEventType.EntityBroken : GameEventType.EntityUnbroken, _entity.id);
			if (broken) {
				switch (config.type) {
				case PathModType.Elevator:
					OneTimeHintUtil.ShowHint("hints.broken.elevator", _entity);
					break;
				case PathModType.Escalator:
					OneTimeHintUtil.ShowHint("hints.broken.escalator", _entity);
					break;
				}
			}
		}

		void UpdateBrokenVisuals() {
			if (this.IsBroken) {
				this._entity.components.sprite.ActivateLayout(Assets.LayoutType.Broken);
			} else {
				this._entity.components.sprite.DeactivateLayout(Assets.LayoutType.Broken);
			}
			var vfx = _entity.components.vfx;
			if (vfx != null) {
				if (IsBroken && !vfx.IsShowing) {
					vfx.Show(VfxType.BrokenSmoke);
				}
				if (!IsBroken && vfx.IsShowing) {
					vfx.Hide();
				}
			}
		}

		public bool IsBroken {
			get {
				return _entity.data.path.broken;
			}
		}

		public bool IsUnderConstruction {
			get { return _entity.components.placement.NeedsToBeBuilt(); }
		}

		public void Unbreak() {
			BreakOrFix(false);
		}

		public void DebugBreak() {
			BreakOrFix(true);
		}

		void TryAddRepairTask()
		{
			// Skips adding a repair while one for this entity is already assigned or waiting, so
			// repeated checks do not queue duplicates.
			bool isAlreadyTasked = Game.ctx.sim.support.IsTargetTaskAssignedOrWaiting(SupportTaskType.TaskRepair, this._entity.id);

			if (!isAlreadyTasked)
			{

			Game.ctx.sim.support.AddNewTask(SupportTaskType.TaskRepair, this._entity.id, REPAIR_TASK_HOURS);

			}
		}

		// --- open/closed

		public void RequestOpen() {
			_entity.data.path.openrequested = true;
		}

		void UpdateOpen(bool open) {
			PathData data = _entity.data.path;
			// Clears the request here, so every applied change, whether open or close, consumes
			// any pending request.
			data.openrequested = false;
			data.open = open;
			if (open) {
				_entity.components.sprite.DeactivateLayout(Assets.LayoutType.Closed);
			} else {
				_entity.components.sprite.ActivateLayout(Assets.LayoutType.Closed);
			}
		}
	}
}
