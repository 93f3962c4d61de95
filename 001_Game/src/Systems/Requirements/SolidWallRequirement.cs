/*
 * Placement check that passes only on a cell holding a wall entity whose floor data names a
 * wallpaper configured as solid. A cell without a wall, a wall without floor data and an unknown
 * wallpaper id all fail.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements {
	public class SolidWallRequirement : IRequirement, IPlacementRequirement {
		public SolidWallRequirement() {
			// nothing
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
			if ( !cell.hasWall ) {
				return false;
			}
			// The entity found by the cell's wall id is used without a null check, so a cell with
			// hasWall set must reference an existing entity.
			Entity wall = Game.ctx.entityman.Find(cell.wallId);
			if ( wall.data.floor == null ) { // marginal, but seems like we'd want this check anyway
				return false;
			}
			string wallpid = wall.data.floor.wallpaperid;
			WallpaperConfig wallp = FloorUtil.FindWallpaperConfig(wallpid);
			return wallp != null && wallp.solid;
		}

		public RequirementExplanation Explain() {
			return Loc.Get("reqs.emptywalls");
		}
	}
}
