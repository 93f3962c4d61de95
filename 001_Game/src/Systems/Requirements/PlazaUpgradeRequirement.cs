/*
 * Passes when the plaza's current tile count reaches the tile count its upgrade needs; both values
 * are read from the board space on each check, and Explain shows the needed count formatted as an
 * area.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;

namespace Game.Systems.Requirements {
  public class PlazaUpgradeRequirement : BaseGameStateRequirement {
    public PlazaUpgradeRequirement() {
      // nothing
    }

    public override bool IsSatisfied(Entity caller) {
      int have = Game.ctx.board.space.plazaCurrentTiles;
      int require = Game.ctx.board.space.plazaUpgradeTiles;
      return have >= require;
    }

    public override RequirementExplanation Explain() {
      int require = Game.ctx.board.space.plazaUpgradeTiles;
			return Loc.Get("reqs.plaza", "area", Loc.Area(require));
    }
  }
}
