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

        /// <summary>The pointer over a cell's middle, in a session's starting view of the standard lot.</summary>
        public static void Mouse(float x, int floor) {
            Program.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", 982.5f + 45 * x, 337.5f + 135 * floor));
        }

        public static void Click(float x, int floor) {
            Mouse(x, floor);
            Program.Run("down");
            Program.Run("up");
        }

        /// <summary>Presses at the first column, moves along the others and lets go.</summary>
        public static void Drag(int floor, params float[] xs) {
            Mouse(xs[0], floor);
            Program.Run("down");
            for (int i = 0; i < xs.Length; i++) Mouse(xs[i] + (i == 0 ? 0.2f * System.Math.Sign(xs[1] - xs[0]) : 0), floor);
            Program.Run("up");
        }

        /// <summary>The enabled entities of a template.</summary>
        public static int Count(string template) {
            var set = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
            return set == null ? 0 : System.Linq.Enumerable.Count(set, e => e.enabled);
        }

        /// <summary>Runs frames of the given length through the engine stand-in.</summary>
        public static void Frames(int n, float deltaTime) {
            for (int i = 0; i < n; i++) {
                EngineHost.RunFrame(deltaTime);
            }
        }
    }
}
