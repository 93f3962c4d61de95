/*
 * Placement check that passes when the cell's row lies in any enabled band: parterre at y == 0,
 * above at y > 0, or below at y < 0; all three bands default to on.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Board;
using Game.Session.Entities.Config;
using System.Collections.Generic;

namespace Game.Systems.Requirements {
	public class FloorRequirement : IRequirement, IPlacementRequirement {
		public bool parterre = true;
		public bool aboveground = true;
		public bool belowground = true;

		/// <summary>
		/// Shared scratch list for Explain, which clears it after joining so it is empty between
		/// calls.
		/// </summary>
		private static List<string> s_reqs = new List<string>();

		public FloorRequirement() {
			// nothing
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
			return
				(parterre && cell.pos.y == 0)
				|| (aboveground && cell.pos.y > 0)
				|| (belowground && cell.pos.y < 0);
		}

		public RequirementExplanation Explain() {
			if ( aboveground ) {
				s_reqs.Add(Loc.Get("reqs.floor.above"));
			}
			if ( belowground ) {
				s_reqs.Add(Loc.Get("reqs.floor.below"));
			}
			if ( parterre ) {
				s_reqs.Add(Loc.Get("reqs.floor.parterre"));
			}
			// Parts are joined in the order above, below, parterre; with above and parterre
			// enabled this gives the above text, a comma, then the parterre text.
			string details = string.Join(", ", s_reqs.ToArray());
			s_reqs.Clear();

			return Loc.Get("reqs.floor", "details", details);
		}
	}
}
