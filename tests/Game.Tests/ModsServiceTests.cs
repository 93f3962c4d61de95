/*
 * Mods: each mod folder with a definition is listed in the mods popup; enabling one is kept in the
 * preferences for the next start; deleting one removes its folder and entry. Only enabled mods
 * still installed count, in the order enabled; their text reaches the localization and their
 * images load as atlases; a mod whose data doesn't parse gives none and breaks nothing.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Services;
using UnityEngine;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class ModsServiceTests
    {
        const string MODS = "Canvas/Main Menu(Clone)/Other Panel/Buttons/Mods";
        const string PANEL = "Canvas/Mods Popup(Clone)/Panel";
        const string ENTRY = PANEL + "/Body/Container/Mods Popup Entry(Clone)";

        // The mods under Data/Mods beside this file.
        static void CopyMods(string to, string only = null, [CallerFilePath] string here = "") {
            foreach (var dir in Directory.GetDirectories(Path.Combine(Path.GetDirectoryName(here), "Data", "Mods"))) {
                if (only != null && Path.GetFileName(dir) != only) continue;
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) {
                    string target = Path.Combine(to, "mods", Path.GetFileName(dir), Path.GetRelativePath(dir, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
        }

        [Fact]
        public void AnEnabledModStaysEnabledAtTheNextStartAndDeletingItRemovesIt() {
            var run = new HostRun();
            CopyMods(run.dataDir, "tinymod");
            run.Run("frames 10", "click " + MODS, "frames 2", "click " + ENTRY + "/Toggle", "frames 2", "quit");
            run.Run("frames 10", "click " + MODS, "frames 2", "screen", "click " + ENTRY, "click " + PANEL + "/Delete Button",
                "click Canvas/Ok Cancel Popup(Clone)/Panel/Ok Button", "frames 2", "screen", "quit");
            var screens = run.output.Split("\nCanvas\n");
            Assert.Contains("Toggle [x]\n            Label \"Tiny Mod\"", screens[0]);
            Assert.DoesNotContain("Tiny Mod", screens[1]);
            Assert.Contains("No mods are installed.", screens[1]);
            Assert.False(Directory.Exists(Path.Combine(run.dataDir, "mods", "tinymod")));
        }

        [Fact]
        public void EnabledModsGiveTheirTextAndImagesAndUnreadableDataIsSkipped() {
            TestGame.Start();
            var mods = G.serv.mods;
            var enabled = G.serv.saveload.player.prefs.mods;
            CopyMods(Application.persistentDataPath);
            mods.Release();
            mods.Initialize();
            try {
                ModID tiny = new ModID("tinymod"), broken = new ModID("brokenmod");
                Assert.Equal(new[] { "Broken Mod", "Tiny Mod" }, mods.GetAllModDefinitions().Select(def => def.name).OrderBy(n => n));
                Assert.True(mods.GetModDefinition(tiny).IsLocalOnly);
                Assert.Empty(mods.GetEnabledMods());

                enabled.Add("gone");
                mods.SetModEnabled(broken, true);
                mods.SetModEnabled(tiny, true);
                Assert.Equal(new[] { broken, tiny }, mods.GetEnabledMods());
                Assert.Null(mods.FindModSettingsOrNull(broken));
                Assert.Equal("Tiny sign", Loc.Get("tinymod.sign"));
                var atlas = Assert.Single(mods.LoadAllAtlases(tiny));
                Assert.Equal(("sign", 8, 4), (atlas.name, atlas.texture.width, atlas.texture.height));

                mods.SetModEnabled(tiny, false);
                Assert.False(mods.IsModEnabled(tiny));
                Assert.NotEqual("Tiny sign", Loc.Get("tinymod.sign"));
            } finally {
                enabled.Clear();
                G.serv.saveload.player.SavePrefs();
                Directory.Delete(Path.Combine(Application.persistentDataPath, "mods"), true);
                mods.Release();
                mods.Initialize();
            }
        }
    }
}
