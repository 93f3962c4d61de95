/*
 * Runs one fixed query through the Prolog service as a test hook, returning early when no session
 * context is set.
 */
using UnityEngine;


using Game.Systems;
using Game.Services;
using Game.Session.Sim;
using Game.Session.Board;
using Game.Session.Entities;

using Game.Session.Quests;



namespace Game {
    public class TestProlog {
        public static void RunTest() {
            if (Game.ctx == null) 
                return;

            Game.serv.prolog.Run("X:services_report.", true);
        }
    }
}
