/*
 * Data for one tutorial: an id, name and description keys, a filename and a list of game actions.
 */
using System.Collections.Generic;
using Game.AI;

namespace Game.Services
{
    public class TutorialDefinition
    {
        public string id;

        public string locname;
        public string locdesc;

        public string filename;

        public List<GameAction> actions;
    }
}
