/*
 * List of game state requirements that passes only when every entry passes, stopping at the first
 * failure; an empty list passes, and either of two cheat settings skips all checks.
 */
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using System.Collections.Generic;

namespace Game.Systems.Requirements {
  public class GameStateRequirements : List<IGameStateRequirement>
  {
    public GameStateRequirements() {
      //no op
    }

    public bool AllSatisfied(Entity caller = null) {
      CheatSettings cheats = Game.serv.globals.settings.cheats;
      if ( cheats.allowplacementanywhere || cheats.ignoreallrequirements ) {
        return true;
      }

      for ( int i = 0, ic = Count; i < ic; ++i ) {
        if ( !this[i].IsSatisfied(caller) ) {
          return false;
        }
      }
      return true;
    }
  }
}
