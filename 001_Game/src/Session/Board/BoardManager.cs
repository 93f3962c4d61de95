using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Systems.Events;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Game.Session.Board {
	/// <summary>
	/// Owns the grid and its trackers, the current selection, entity creation and removal, and
	/// board save and load.
	/// </summary>
	public class BoardManager : BaseManager, ISaveLoadProvider, ISaveLoadObserver {

		/* Membership */
		public Grid grid;
		public SpaceTracker space;
		public RangeTracker ranges;
		public Heatmaps heatmaps;
		public GridDebugger debug;
		public NavManager nav;
		public PeepTracker peeppos;

		// The amount of space around the map proper that backdrops should draw.
		public static readonly GridPos BACKDROP_MARGIN = new GridPos(20, 7);

		// The amount of playable space to add around the map borders when calculating the viewport area
		public static readonly GridPos VIEWPORT_MARGIN = new GridPos(10, 5); 

		public Entity selected { get; private set; }

		/* Lifecycle */
		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);
			grid = SubInit(this, new Grid());
			space = SubInit(this, new SpaceTracker());
			ranges = SubInit(this, new RangeTracker());
			heatmaps = SubInit(this, new Heatmaps());
			debug = SubInit(this, new GridDebugger());
			nav = SubInit(this, new NavManager());
			peeppos = SubInit(this, new PeepTracker());
		}

		public override void Release() {
			peeppos = SubRelease(this, peeppos);
			nav = SubRelease(this, nav);
			debug = SubRelease(this, debug);
			heatmaps = SubRelease(this, heatmaps);
			ranges = SubRelease(this, ranges);
			space = SubRelease(this, space);
			grid = SubRelease(this, grid);
			base.Release();
		}

		public override void Update() {
			base.Update();

			// Update this after the grid has been updated so we can listen to callbacks
			space.Update();

			// Update this after the space tracker has processed updates as it checks for valid paths and handles pathing errors
			nav.Update();

			debug.Update ();
		}

		public override List<System.Type> GetManagerDependencies() {
			var deps = new List<System.Type>();
			deps.Add(typeof(GameClock));
			return deps;
		}

		/// <summary>
		/// At most one entity is selected. The previous one always gets OnDeselected before the new
		/// one gets OnSelected, and passing null only deselects.
		/// </summary>
		public void DoSelect(Entity e) {
			if (selected != null) {
				DoDeselect(selected);
			}

			selected = e;

			if (selected != null) {
				selected.components.selection.OnSelected(this);
			}
		}

		/// <summary>
		/// Has no effect unless e is the current selection.
		/// </summary>
		public void DoDeselect(Entity e) {
			if (e == selected && selected != null) {
				selected.components.selection.OnDeselected(this);
				selected = null;
			}
		}

		public void DoDeselectAll() {
			DoSelect(null);
		}

		public Entity CreateEntity(EntityTemplate template, GridPos gridpos, bool enabled, Action<Entity> preprocessor = null) {
			return CreateEntity(template, Game.ctx.board.grid.GridPosToWorldPos(gridpos), enabled, preprocessor);
		}

		public Entity CreateEntity(EntityTemplate template, GridPosF gridpos, bool enabled, Action<Entity> preprocessor = null) {
			return CreateEntity(template, Game.ctx.board.grid.GridPosFToWorldPos(gridpos), enabled, preprocessor);
		}

		public Entity CreateEntity(EntityTemplate template, WorldPos worldpos, bool enabled, Action<Entity> preprocessor = null) {
			// The preprocessor runs after creation but before placement and enabling, so it can
			// change the entity before it enters the board.
			var e = Game.ctx.entityman.CreateByTemplate(template, 0);

			if(preprocessor != null)
				preprocessor(e);

			return InsertEntityIntoGameBoard(e, worldpos, enabled);
		}

		public Entity CreateEntity(string templatename, GridPos gridpos, bool enabled, Action<Entity> preprocessor = null) {
			return CreateEntity(templatename, Game.ctx.board.grid.GridPosToWorldPos(gridpos), enabled, preprocessor);
		}

		public Entity CreateEntity(string templatename, WorldPos worldpos, bool enabled, Action<Entity> preprocessor = null) {
			var e = Game.ctx.entityman.CreateByName(templatename, 0);

			if(preprocessor != null)
				preprocessor(e);

			return InsertEntityIntoGameBoard(e, worldpos, enabled);
		}

		private Entity InsertEntityIntoGameBoard(Entity entity, WorldPos worldpos, bool enabled) {
			// every entity component that cares about creation already exists and got an OnAdded() call
			// so we can now notify them of placement
			entity.components.placement.MoveWorld(worldpos);

			// Let the system draw or hide the entity
			entity.enabled = enabled;

			return entity;
		}

		public void DestroyEntity(Entity entity, bool playerInitiated) {
			// Calling this again on an entity already destroyed, with config null, only logs a
			// warning.
			if(entity == null || entity.config == null) {
				Logger.Warning("Tried to destroy an entity that is " + (entity != null ? "destroyed" : "null"));
				return;
			}

			// These values are copied now because the entity is gone by the time the after-destroy
			// event is sent.
			string savedTemplateName = entity.config.template;
			int savedEntityId = entity.id;
			GridPos savedGridPos = entity.data.placement.gridpos;	// should be the same as gridpos at entity.placement.gridpos, but better to be safe

			// the entity must still exist during the before message, there may still be a few context queries.
			if(playerInitiated)
				Game.ctx.events.SendImmediate(GameEventType.EntityBeforeDestroyedByPlayer, savedEntityId, savedGridPos);

			// disable it in anticipation we will actually destroy it
			entity.enabled = false;
            // Placement is removed before the entity manager destroys the entity, so grid cells
            // stop referring to it first.
            entity.components.placement.Remove();
			
			// this will immediately start destroying entities (inflight messages should all complete by now)
			Game.ctx.entityman.DestroyEntity(entity, !playerInitiated);

			// entity is gone, we are left with nothing but a promise of what was
			if(playerInitiated)
				Game.ctx.events.Send(GameEventType.EntityAfterDestroyedByPlayer, savedEntityId, savedGridPos, savedTemplateName);
		}

		public void ClearGameBoardOnShutdown() {
	        EntityManager entityman = Game.ctx.entityman;
			// Walls have their cell id cleared here, while unit cells are left to the placement
			// removal inside DestroyEntity.
			grid.ForEachGridCell((cell) => {
				if (cell.hasUnit) {
					var unit = entityman.Find(cell.unitId);
					DestroyEntity(unit, false);
				}
				if (cell.hasWall) {
					var wall = entityman.Find(cell.wallId);
					DestroyEntity(wall, false);
					cell.ClearWallId();
				}
			});
		}

		public static Rect GenerateViewportBounds() {
			Grid grid = Game.ctx.board.grid;
			GridPos margin = VIEWPORT_MARGIN;

			// Map bounds in world units, grown by the margin on every side. For example, a margin
			// of (10, 5) adds 20 cells to the width and 10 cells to the height.
			return new Rect ((grid.mapleft - margin.x) * Grid.CELLSIZE.x, (grid.mapbottom - margin.y) * Grid.CELLSIZE.y, (grid.mapwidth + margin.x*2) * Grid.CELLSIZE.x, (grid.mapheight + margin.y*2) * Grid.CELLSIZE.y);
		}

		public static Rect GenerateBackdropBounds() {
			Grid grid = Game.ctx.board.grid;
			GridPos margin = BACKDROP_MARGIN;

			return new Rect ((grid.mapleft - margin.x) * Grid.CELLSIZE.x, (grid.mapbottom - margin.y) * Grid.CELLSIZE.y, (grid.mapwidth + margin.x*2) * Grid.CELLSIZE.x, (grid.mapheight + margin.y*2) * Grid.CELLSIZE.y);
		}

		internal void DrawDebug() {
			if(debug != null)
				debug.OnPostRender();
		}

		public void OnBeforeSave() {
			SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, (member, observer) => {
				observer.OnBeforeSave();
			});
		}

		public void OnAfterLoad() {
			SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, (member, observer) => {
				observer.OnAfterLoad();
			});
		}

		public Hashtable Save() {
			return SaveLoadUtils.SaveMembersByName(this);
		}

		public void Load(Hashtable data) {
			SaveLoadUtils.LoadMembersByName(this, data);
		}
	}
}
