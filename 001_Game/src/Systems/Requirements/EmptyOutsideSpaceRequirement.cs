/*
 * Placement check that accepts a cell only when it has neither a floor nor a unit; in addition,
 * the root cell itself must sit on row y == 0, so an empty root at y 2 still fails.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements {
	public class EmptyOutsideSpaceRequirement : IRequirement, IPlacementRequirement {
		public EmptyOutsideSpaceRequirement() {
			// nothing
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
			GridPos pos = cell.pos;
			if ( root.Equals(pos) && pos.y != 0) {
				return false;
			}
			return !(cell.hasFloor || cell.hasUnit);
		}

		public RequirementExplanation Explain() {
			return Loc.Get("reqs.emptyspace");
		}
	}
}
