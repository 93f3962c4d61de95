/*
 * Runs the host (stubs/Player) as a player would: a separate process fed a command file, with its
 * own empty data folder (and, if given, its own application folder). Returns what it printed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Game.Tests
{
    public class HostRun
    {
        public string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        public string appDir, output, errors;
        public int exitCode;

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
