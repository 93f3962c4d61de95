/*
 * Passes when the board's floor tile count is at least atleast; Explain shows that threshold
 * formatted as an area in the localized text.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Board;

namespace Game.Systems.Requirements {
  public class FloorTilesRequirement : BaseGameStateRequirement
  {
    public int atleast;

    public FloorTilesRequirement() {
      //no op
    }

    public override bool IsSatisfied(Entity caller) {
      return Game.ctx.board.space.stats.floorTiles >= atleast;
    }

    public override RequirementExplanation Explain() {
			return Loc.Get("reqs.floortiles", "area", Loc.Area(atleast));
    }
  }
}
