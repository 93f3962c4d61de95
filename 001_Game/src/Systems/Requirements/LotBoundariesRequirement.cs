/*
 * Placement rule that keeps a placed entity inside the scenario lot's boundaries.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements {
public class LotBoundariesRequirement : IRequirement, IPlacementRequirement {
    public LotBoundariesRequirement() {}

    public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
        // Templates one cell wide test only the root position; wider ones test each footprint
        // position against the same boundary check.
        return template.placement.size.x == 1 ? Game.ctx.scenario.board.lot.IsInsideBoundaries(root) : template.placement.EveryFootprintPosition(Game.ctx.board.grid, root, Game.ctx.scenario.board.lot.IsInsideBoundaries, true);
    }

    public RequirementExplanation Explain() {
        return global::Game.Services.Loc.Get("reqs.lotboundaries");
    }
}
}
