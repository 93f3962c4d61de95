/*
 * Runs one fixed query through the Prolog service as a test hook, returning early when no session
 * context is set.
 */
using UnityEngine;
using ModestTree.Signals;

using Gui;

using Game.Systems;
using Game.Services;
using Game.Session.Misc;
using Game.Session.Sim;
using Game.Session.Board;
using Game.Session.Actions;
using Game.Session.Sequence;
using Game.Session.Entities;

using Game.Session.Agents;
using Game.Session.Credentials;
using Game.Session.Quests;

using Game.Services.Prolog;


namespace Game {
    public class TestProlog {
        public static void RunTest() {
            if (Game.ctx == null) 
                return;

            Game.serv.prolog.Run("X:services_report.", true);
        }
    }
}
