/*
 * Starts the game once in this process, as the host does (its scene, Game.Start() and a few
 * frames), with an empty data folder of its own; tests of session and service classes run on the
 * services it leaves in Game.serv.
 */
using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    public static class TestGame
    {
        static bool _started;

        public static void Start() {
            if (_started) return;
            _started = true;
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            Program.BuildScene();
            Program.Frames(10);
        }

        /// <summary>Runs frames of the given length through the engine stand-in.</summary>
        public static void Frames(int n, float deltaTime) {
            for (int i = 0; i < n; i++) {
                EngineHost.RunFrame(deltaTime);
            }
        }
    }
}
