/*
 * List of placement checks that allows a cell only if every entry's CanPlace passes, stopping at
 * the first refusal; an empty list allows placement, and either of two cheat settings bypasses all
 * entries.
 */
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities.Config;
using System.Collections.Generic;

namespace Game.Systems.Requirements {
  public class PlacementRequirements : List<IPlacementRequirement> {
    public PlacementRequirements() {
      // nothing
    }

    public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
      CheatSettings cheats = Game.serv.globals.settings.cheats;
      if ( cheats.allowplacementanywhere || cheats.ignoreallrequirements ) {
        return true;
      }

      for ( int i = 0, ic = Count; i < ic; ++i ) {
        if ( !this[i].CanPlace(template, cell, root) ) {
          return false;
        }
      }
      return true;
    }
  }
}
