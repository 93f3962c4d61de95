/*
 * Placement check for floor templates. Rows 0 and -1 always pass; a row above them needs a floor
 * directly below, and a row under -1 needs a floor directly above. Floors therefore grow outward
 * from ground level without gaps: y 3 checks y 2, and y -3 checks y -2.
 */
using Game.Session;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Board;
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements {
  public class FloorBaseRequirement : IRequirement, IPlacementRequirement {
    public FloorBaseRequirement() {
      //no op
    }

    public bool CanPlace(EntityTemplate template, GridCell cell, GridPos pos) {
      // A missing template or one without floor data is rejected and logged, since the row rules
      // only make sense for floors.
      if (template == null || template.floor == null) {
        Logger.Warning("Base floor requirement applied to unexpected template");
        return false;
      }
      if ( pos.y == 0 || pos.y == -1 ) { // fairings on parterre and just below are always allowed
        return true;
      } 
      if ( pos.y > 0 ) {
        return HasFloor(cell, -1);
      } 
      else if ( pos.y < -1 ) {
        return HasFloor(cell, 1);
      }
      return false;
    }

    public bool HasFloor(GridCell cell, int dy) {
      GridPos pos = cell.pos.Add(0, dy);
      // A neighbour outside the grid counts as having no floor, so placement at the grid edge
      // fails.
      if ( Game.ctx.board.grid.IsGridPosValid(pos) ) {
        GridCell that = Game.ctx.board.grid.FindGridCell(pos);
        return that.hasFloor;
      }
      return false;
    }

    public RequirementExplanation Explain() {
      return Loc.Get("ui.mohint.floor");
    }
  }
}
