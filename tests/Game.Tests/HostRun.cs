/*
 * Runs the host (stubs/Player) as a player would: a separate process fed a command file, with its
 * own empty data folder (and, if given, its own application folder). Returns what it printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Game.Tests
{
    public class HostRun
    {
        public string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        public string appDir, output, errors;
        public int exitCode;

        /// <summary>A new game on the standard lot from the menu, with a fixed seed; the commands,
        /// then a quit.</summary>
        public static HostRun NewGame(params string[] commands) => new HostRun().Run(new[] { "frames 10",
            "click Canvas/Main Menu(Clone)/Menu Panel/Buttons/Start", "click \"Canvas/New Game Popup(Clone)/Panel/Settings Button\"",
            "type \"Canvas/New Game Popup(Clone)/Panel/Advanced/RNG Panel/Name Text\" 1",
            "click Canvas/New Game Popup(Clone)/Panel/Panel/Ok Button", "frames 30" }.Concat(commands).Append("quit").ToArray());

        /// <summary>Takes the first candidate for the empty space under the pointer at x on the ground floor.</summary>
        public static string[] Tenant(string x) => new[] { "mouse " + x + " 337.5", "down", "up",
            "click \"Canvas/Ad Dialog(Clone)/Scroll View/Contents/Ad Entry(Clone)\"",
            "click \"Canvas/Move In Dialog(Clone)/Scroll View/Contents/Move In Entry(Clone)[1]\"", "key Escape" };

        public HostRun Run(params string[] commands) {
            Directory.CreateDirectory(Path.GetTempPath());
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, commands);
            var info = new ProcessStartInfo("dotnet") {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            info.ArgumentList.Add(file);
            info.Environment["GAME_DATA_DIR"] = dataDir;
            if (appDir != null) info.Environment["GAME_APP_DIR"] = appDir;
            using (var p = Process.Start(info)) {
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                errors = err.Result;
                exitCode = p.ExitCode;
            }
            File.Delete(file);
            return this;
        }
    }
}
