using Assets.Code.Music;
using Game.AI;
using Game.Components;
using Game.Systems.Events;
using Game.Services;
using Game.Session;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.UI.Popups;
using Game.Util;
using MideTra.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Session.Entities.Components
{
	public class PlacementComponent : BaseComponent {

		private const float TUTORIAL_CONSTR_HOURS = 0.1f;
		private const string CONSTRUCTION_ANIMATION = "construction";

		public PlacementConfig config { get { return _baseConfig as PlacementConfig; } }

		public PlacementComponent() {
		}

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			
			//We need this after loading.  We loaded the saved position in the sprite anim system
			//So we need to call it so that it updates the positions accordingly.
			if(loaded) {
				_entity.components.sprite.MoveAnimation(_entity.data.placement.worldpos);
				if(NeedsToBeBuilt()) {
					RefreshBuiltVisuals();
				}
			}
		}

		/// <summary>
		/// Moves this entity to a new position on the grid
		/// </summary>
		public void MoveGrid(GridPos gridpos) {
			WorldPos worldpos = Game.ctx.board.grid.GridPosToWorldPos(gridpos);
			MoveHelper(gridpos, worldpos);
		}

		/// <summary>
		/// Moves this entity to a new position 
		/// </summary>
		public void MoveWorld(WorldPos worldpos) {
			GridPos gridpos = Game.ctx.board.grid.WorldPosToGridPos(worldpos);
			MoveHelper(gridpos, worldpos);
		}

		/// <summary>
		/// Both public moves come here with a matching grid and world position. An unchanged pair
		/// skips the footprint remove and insert and the sprite animation restart.
		/// </summary>
		void MoveHelper(GridPos gridpos, WorldPos worldpos) {
			PlacementData data = _entity.data.placement;
			bool samegrid = gridpos.x == data.gridpos.x && gridpos.y == data.gridpos.y;
			bool sameworld = worldpos.x == data.worldpos.x && worldpos.y == data.worldpos.y;
			bool same = samegrid && sameworld;

			if (same) {
				return;
			}

			RemoveAndInsert(true, true, gridpos, worldpos);
			// This reads data.worldpos after the insert, so with config.snap the sprite animates
			// to the snapped cell position, not to the worldpos passed in.
			_entity.components.sprite.MoveAnimation(data.worldpos);
		}

		/// <summary>
		/// Returns the position of this entity in world-space
		/// If the entity is inserted into the grid, then it returns the stored position
		/// if not then, it returns the current displayed position of the entity
		/// </summary>
		/// <param name="pos"> The world position </param>
		/// <returns> True if using the entities stored position, false if using the approximated animation position </returns>
		public bool GetWorldPosition(out WorldPos pos) {
			//If gridpos is on we use the world position stored in data
			if(entity.data.placement.inserted) {
				pos = entity.data.placement.worldpos;
				return true;
			}
			//Otherwise, we use the viewed position of the entity in case its moving
			pos = (WorldPos)entity.components.sprite.GetAnimationPosition();
			return false;
		}

		/// <summary>
		/// This is a nullable version of the other GetWorldPosition above, useful if you want to use it in a C# else-less if.
		/// Like so: if(placement.GetWorldPosition() != null) { ... }
		/// </summary>
		public WorldPos? GetWorldPosition() {
			WorldPos pos;
			if(GetWorldPosition(out pos)) {
				return pos;
			}
			return null;
		}

		/// <summary>
		/// Returns the position on the grid of this entity
		/// If the entity graphics are animated to another grid-position, this position is still computed
		/// </summary>
		public GridPos GetGridPosition() {
			return GetGridPosition(true).Value;
		}

		/// <summary>
		/// Works the same way as the version above, but returns a nullable instead of possibly igorning the return value.
		/// Useful if you want to do null checks and not immediately assign a value to anything.
		/// </summary>
		public GridPos? GetGridPosition(bool fallbackOnAnimationPosition) {
			if(entity.data.placement.inserted) {
				return entity.data.placement.gridpos;
			}
			if(fallbackOnAnimationPosition) {
				return Game.ctx.board.grid.WorldPosToGridPos((WorldPos)entity.components.sprite.GetAnimationPosition());
			}
			return null;
		}

		/// <summary>
		/// Returns the footprint centre in grid units. A 3x2 unit at grid (4,1) gives (5.5,1) when
		/// snapped to the floor and (5.5,2) otherwise.
		/// </summary>
		public bool GetFootprintCenter(out GridPosF pos, bool snaptofloor = true) {
			GridPos size = entity.config.placement.size;
			var normal = new GridPosF(size.x * 0.5f, size.y * (snaptofloor ? 0 : 0.5f));

			if (entity.data.placement.inserted) {
				pos = normal.Add(entity.data.placement.gridpos);
				return true;
			}

			GridPosF gridpos = Game.ctx.board.grid.WorldPosToGridPosFSnapping((WorldPos)entity.components.sprite.GetAnimationPosition());
			pos = normal.Add(gridpos);
			return false;
		}

		//Iterates through and executes a function for each cell this is inserted into
		//If validateInsideGrid is true then this function checks each grid position for validity before executing
		public void ForEachFootprintPosition(Grid.GridPosFn proc, bool validateInsideGrid = false) {
			// No animation fallback is used here, so a unit not inserted into the grid logs a
			// warning and visits no cells.
			GridPos? pos = GetGridPosition(false);
			if (pos == null) {
				Logger.Warning("Failed to iterate over footprint of " + entity.GetUniqueName());
				return;
			}
			
			config.ForEachFootprintPosition(Game.ctx.board.grid, pos.Value, proc, validateInsideGrid);
		}

		//INTENT:
		//Checks if entity is inside the grid (might not be, for instance, bigger than the grid)
		//If so, all the grid positions are valid
		public bool IsEntireFootprintInsideGrid(GridPos gridpos) {
			Grid grid = Game.ctx.board.grid;
			bool valid = true;
			_entity.config.placement.ForEachFootprintPosition(grid, gridpos, delegate (GridPos pos) {
				valid = valid && grid.IsGridPosValid(pos);
			});
			return valid;
		}

		public void Insert(GridPos gridpos) {
			RemoveAndInsert(false, true, gridpos, Game.ctx.board.grid.GridPosToWorldPos(gridpos));
		}
		public void Remove() {
			RemoveAndInsert(true, false, PlacementData.INVALID_GRID_POS, PlacementData.INVALID_POS_VECTOR);
		}
		/// <summary>
		/// Remove, insert, or both as a move. The invalidpos flags are read before the insert so
		/// that the peep map gets the old state for the previous position and the new state for the
		/// current one.
		/// </summary>
		private void RemoveAndInsert(bool remove, bool insert, GridPos gridpos, WorldPos worldpos) {
			Grid grid = Game.ctx.board.grid;
			PlacementData data = _entity.data.placement;
			// This is captured before data.worldpos is overwritten, because the peep map needs the
			// old position to take the entity out of its old cell.
			WorldPos prev = data.worldpos;
			bool invalidpos = data.invalidpos;

			if (remove && config.insertinmap && !_entity.data.placement.invalidpos) {
				data.inserted = false;
				grid.DoRemoveFromFootprint(data.gridpos, _entity);
			}

			if (insert) {
				// The positions are stored even when config.insertinmap is off or the position is
				// invalid; in that case only the grid footprint insert and the inserted flag are
				// skipped.
				data.gridpos = gridpos;
				data.worldpos = config.snap ? grid.GridPosToWorldPos(gridpos) : worldpos;

				if (config.insertinmap && !_entity.data.placement.invalidpos) {
					grid.DoInsertIntoFootprint(data.gridpos, _entity);
					data.inserted = true;
				}
			}

			// A null prevpos or currentpos tells MovePeep that there is no old or no new position.
			// This is how a pure insert or a pure remove reaches the peep map.
			if(config.usepeepmap) {
				GridPosF? prevpos = null;
				GridPosF? currentpos = null;

				if(remove && !invalidpos) {
					prevpos = grid.WorldPosToGridPosFSnapping(prev);
				}

				if(insert && !data.invalidpos) {
					currentpos = grid.WorldPosToGridPosFSnapping(data.worldpos);
				}

				Game.ctx.board.peeppos.MovePeep(entity, prevpos, currentpos);
			}
		}

		/// <summary>
		/// The instant path, or the force-instant cheat, marks the unit built and sends the finish
		/// event at once. Otherwise a construction support task is queued, and FinishBuilding runs
		/// later.
		/// </summary>
		public void StartBuilding(bool instant = true) {
			if (instant || Game.serv.globals.settings.cheats.forceinstantbuild) {
				_entity.data.placement.isbuilt = true;
				Game.ctx.events.Send(GameEventType.EntityConstructionFinish, _entity.id);

			} else {
				SupportTaskType type = _entity.components.floor != null ? SupportTaskType.TaskBuildWall : SupportTaskType.TaskBuild;
				float buildhours = _entity.config.placement.buildhours;

				// During the tutorial, cut building time down so it's a little more bearable.
				if (Game.serv.tutorial.IsAnyRunning)
					buildhours = Math.Min(buildhours, TUTORIAL_CONSTR_HOURS);

				Game.ctx.sim.support.AddNewTask(type, _entity.id, buildhours);
			}

			// The wallpaper is cleared at the start of construction, not at the end, so the
			// footprint shows no wallpaper while building.
			MaybeClearWallpaper();
			RefreshBuiltVisuals();
		}

		public bool NeedsToBeBuilt() {
			return config.buildsite && _entity.data.placement.isbuilt == false;
		}

		public bool NeedsBuiltInstantly() {
			return !NeedsToBeBuilt();
		}

		public void FinishBuilding() {
			// Floor entities are left out of this warning, so finishing an already built floor
			// runs again without logging.
			if(_entity.data.placement.isbuilt && _entity.config.floor == null) {
				Logger.Warning("Finishing already finished unit! LOC: " + _entity.data.placement.gridpos + " ENTITY " + _entity.GetUniqueName());
			}
			_entity.data.placement.isbuilt = true;
			RefreshBuiltVisuals();
			Game.ctx.events.Send(GameEventType.EntityConstructionFinish, _entity.id);
		}

		private void MaybeClearWallpaper() {
			if (_entity.components.floor != null)
				return;

			if (_entity.config.placement.allowswallpaperunder)
				return;

			WallpaperConfig nowallpaper = FloorUtil.FindWallpaperConfig(WallpaperConfig.NO_WALLPAPER_ID);
			ForEachFootprintPosition(delegate (GridPos pos) {
				Game.ctx.board.grid.SetWallpaper(pos, nowallpaper);
			});
		}

		private void RefreshBuiltVisuals() {
			// A floor is drawn through the grid wall update. Any other unit toggles its
			// Construction layout, which shows only while it is not built.
			if (_entity.components.floor != null) {
				GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(_entity);
				Game.ctx.board.grid.UpdateWall(cell, true);
			} else {
				bool show = !_entity.data.placement.isbuilt;
				_entity.components.sprite.ToggleLayout(LayoutType.Construction, show);
			}
		}

		/// <summary>
		/// Removal by a worker, or with the force-instant-destroy cheat, destroys the entity
		/// directly. A player removal goes through the blocking checks and the config.onremove
		/// handling.
		/// </summary>
		public void DeleteEntity(bool performedByWorker) {
			if (performedByWorker || Game.serv.globals.settings.cheats.forceinstantdestroy) {
				InstantRemove();
			} else {
				ManualRemove();
			}
		}

		private void InstantRemove() {
			Game.ctx.board.DestroyEntity(entity, true);
		}

		public bool ValidateRemoval() {
			switch (config.blockremove) {
				case BlockRemoveTest.Always:
					OkPopup.Show(Loc.Get(config.blockremoveloc), null);
					return false;

				// An elevator piece is blocked from removal when it has elevator neighbours both
				// above and below, or when it sits on row 0 with any elevator neighbour. This
				// stops a shaft from being split.
				case BlockRemoveTest.Elevator: {
					// GetGridPosition falls back to the animation position, so this check also
					// works while the unit is not inserted.
					GridPos top = GetGridPosition().Add(0, 1);
					GridPos bot = GetGridPosition().Add(0, -1);
					bool topneighbor = !EmptyOrNotElevator(top);
					bool botneighbor = !EmptyOrNotElevator(bot);
					bool generic = topneighbor && botneighbor;
					bool bottom = GetGridPosition().y == 0 && (topneighbor || botneighbor);
					if (generic || bottom) {
						OkPopup.Show(Loc.Get(config.blockremoveloc), null);
						return false;
					}
					break;
				}
				case BlockRemoveTest.Never:
					break;
				
				default:
					Logger.Warning("Unknown block remove value: " + config.blockremove);
					break;
			}

			return true;
		}

		private void ManualRemove() {
			bool valid = ValidateRemoval();
			if (!valid) {
				return;
			}
			
			switch (config.onremove) {
				case RemoveType.Delete:
					MoveOutAndReplaceWithTrash(false, MoveOutType.Deleted);
					break;
				case RemoveType.Rubble:
					MoveOutAndReplaceWithTrash(true, MoveOutType.Deleted);
					break;
				case RemoveType.Evict:
					if(entity.components.unit != null) {
						entity.components.unit.StartEviction();
					}
					break;
				default:
					Logger.Error("Unknown removal type: " + config.onremove);
					break;
			}
		}

		private bool EmptyOrNotElevator(GridPos pos) {
			Entity ent = Game.ctx.board.grid.FindEntityOrNull(pos);

			return ent == null || ent.components.path == null
				|| !(ent.components.path.config.type == PathModType.Elevator);
		}
		
		public enum MoveOutType {
			Deleted,
			Evicted,
			LeftUnhappy,
		}

		public void MoveOutAndReplaceWithTrash(bool addTrash, MoveOutType type) {
			// The position and config are read before DestroyEntity, because the trash footprint
			// is placed afterwards at the old cells.
			GridPos pos = entity.data.placement.gridpos;
			PlacementConfig config = entity.config.placement;
			
			VfxUtil.MaybeSpawnBuildFx(entity.config, pos);

			if(entity.components.prestige != null) {
				bool wasevicted = type == MoveOutType.Evicted;
				entity.components.prestige.ApplyMoveOutPenalty(wasevicted);
			}

			Game.serv.audio.PlayUISFX(FindSFX(type, _entity.config, _entity.data.ident.rng));

			Game.ctx.board.DestroyEntity(entity, true);
			
			bool leftunhappy = type == MoveOutType.LeftUnhappy;
			if (leftunhappy) {
				Game.ctx.sim.moveins.stats.MarkMoveOutTime();
			}

			if(addTrash) {
				// validateInsideGrid is true so that trash is only created on cells inside the
				// grid.
				config.ForEachFootprintPosition(Game.ctx.board.grid, pos, AddTrash, true);
			}
		}

		private UIEffectType FindSFX(MoveOutType type, EntityTemplate tmpl, global::MideTra.Math.IRandom rng) {
			switch (type) {
				case MoveOutType.Evicted:
				case MoveOutType.Deleted: {
					// Residences, offices and services count as big and use the major destroy
					// sounds. Everything else uses the minor ones.
					bool isbig = tmpl.residence != null || tmpl.office != null || tmpl.service != null;
					IList<UIEffectType> types = isbig ? UIEffects.DESTROY_MAJOR : UIEffects.DESTROY_MINOR;
					return rng.PickElement(types);
				}
				case MoveOutType.LeftUnhappy:
					return UIEffectType.MoveOut;
				default:
					return UIEffectType.MoveOut;
			}
		}

		private void AddTrash(GridPos pos) {
			Entity trash = Game.ctx.board.CreateEntity("trash-moveout", pos, true);
			Game.ctx.events.Send(GameEventType.TrashAdded, trash.id, pos);
		}
	}
}
