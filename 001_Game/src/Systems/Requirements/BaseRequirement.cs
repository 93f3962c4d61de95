/*
 * Defines placement and unit rules: a game-state rule that answers every placement or unit check
 * through IsSatisfied with no caller, and a rule allowing placement only at or above a minimum
 * floor.
 */
using Game.Services;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements
{
	/// <summary>
	/// Generic requirement, that asks if the current game state satisfies it. This is a base class, so use specific requirement definitions when you define them
	/// and extend from this for any generic game state requirements.
	/// </summary>
	public abstract class BaseGameStateRequirement : IRequirement, IUnitRequirement, IGameStateRequirement, IPlacementRequirement
	{
		/// <summary>
		/// Value returned by SatisfactionOffsetOnFailure.
		/// </summary>
		public float sathit;
		public abstract bool IsSatisfied(Entity caller);
		
		public abstract RequirementExplanation Explain();


		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Template, cell and root are ignored and the caller is null, so IsSatisfied overrides
			// must accept null.
			return IsSatisfied(null);
		}

		public bool CanAddUnit(EntityTemplate template)
		{
			return IsSatisfied(null);
		}
		
		public float SatisfactionOffsetOnFailure()
		{
			return sathit;
		}
	}

	public class MinFloorRequirement : IRequirement, IPlacementRequirement
	{
		public int minfloor = 1;

		protected bool abovemin;

		public virtual bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// With minfloor 1, root.y 0 fails and 1 passes; the result is also kept in abovemin.
			abovemin = root.y >= minfloor;
			return abovemin;
		}

		public virtual RequirementExplanation Explain()
		{
			return Loc.Get("reqs.floor.min", new object[] { "num", minfloor });
		}
	}
}
