/*
 * Board and lot bounds plus lot caps for a session, and a named, described board choice that can
 * be marked as the default.
 */
using System;
using Game.Session.Board;

namespace Game.Services.Settings
{
    [Serializable]
    public class LotCaps
    {
        public int floorspacemax;
        public int plazaupgradetiles;
    }

    public class BoardSettings
    {
        public BoardBoundaries board = new BoardBoundaries();
        public LotBoundaries lot = new LotBoundaries();
        public LotCaps caps = new LotCaps();
    }

    public class BoardDefinition
    {
        public string locname;
        public string locdesc;
        public BoardSettings def;
        public bool defaultChoice;
    }
}
