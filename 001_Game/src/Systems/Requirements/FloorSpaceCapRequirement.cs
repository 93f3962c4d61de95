/*
 * Placement rule that ignores the template and cell and passes only while the board's floor space
 * is under its cap; its explanation shows the current cap as a localized area.
 */
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements {
public class FloorSpaceCapRequirement : IRequirement, IPlacementRequirement {

    public FloorSpaceCapRequirement() {}

    public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
        return Game.ctx.board.space.IsFloorSpaceUnderCap;
    }

    public RequirementExplanation Explain() {
        return Loc.Get("ui.floorspacecap", "area", Loc.Area(Game.ctx.board.space.lotFloorSpaceCapCurrent));
    }
}
}
