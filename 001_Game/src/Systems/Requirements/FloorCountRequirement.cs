using Game.Session;
using Game.Services;
using Game.Session.Entities;

namespace Game.Systems.Requirements {
  /// <summary>
  /// Checks to see if there is a minimum or maximum number of floors.
  /// </summary>
  /// <remarks>
  /// A positive value for atleast means "at least this many above the
  /// root at y==0", and a negative value means "at least this many below the root at y==0".
  /// </remarks>
  public class FloorCountRequirement : BaseGameStateRequirement
  {
    /// <summary>
    /// Zero always counts as met, since the highest floor is compared with it.
    /// </summary>
    public int atleast;     // positive means above ground, negative means below. Magnitude is the count.

    public FloorCountRequirement() {
      //no op
    }

    public override bool IsSatisfied(Entity caller) {
      if ( atleast >= 0 ) {
        // Example: atleast 3 passes once maxFloor is 3 or more.
        return Game.ctx.board.space.stats.maxFloor >= atleast;
      }
      // Example: atleast -2 passes once minFloor is -2 or lower.
      return Game.ctx.board.space.stats.minFloor <= atleast;
    }

    public override RequirementExplanation Explain() {
      return atleast < 0 ?
				Loc.Get("reqs.floorcount.below", "total", (-atleast).ToString())
				: Loc.Get("reqs.floorcount.above", "floors", atleast.ToString());
    }
  }
}
