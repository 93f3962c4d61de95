/*
 * Adds an elevator check on top of the inherited minimum-floor placement rule: a spot passes only
 * when the base check passes and some unit on the root's floor has a path component of elevator
 * type.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;
using UnityEngine;

namespace Game.Systems.Requirements {
public class ElevatorRequirement : MinFloorRequirement {

    protected bool haselevator;

    public ElevatorRequirement() {
    }

    public override bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
        haselevator = false;
        // Require there be an elevator on that floor.
        Game.ctx.board.grid.ForEachGridCellWithFloor(root.y, (GridCell floorcell) => {
            if (floorcell.hasUnit) {
                var unit = Game.ctx.entityman.Find(floorcell.unitId);
                if (unit.components.path != null &&
                    unit.components.path.config.type == Session.Entities.Config.PathModType.Elevator) {
                    haselevator = true;
                }
            }
        });
        // The haselevator field is reset and filled by the scan above on each call, and the whole
        // floor is scanned even when the base check then fails.
        return base.CanPlace(template, cell, root) && haselevator;
    }

    public override RequirementExplanation Explain() {
        if (!abovemin) {
            return base.Explain();
        }
        return global::Game.Services.Loc.Get("reqs.floor.elevator");
    }
}
}
