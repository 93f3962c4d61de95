/*
 * Mods: each mod folder with a definition, local or from the workshop, is listed in the mods popup
 * (one whose definition doesn't parse is not); enabling one is kept in the preferences for the
 * next start, where a new session offers its entity to place from the ribbon; deleting one removes
 * its folder and entry. Only enabled mods still installed count, in the order enabled; their text
 * reaches the localization and their images load as atlases and materials; a mod whose data
 * doesn't parse gives none and breaks nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Services;
using Game.Session;
using Game.Session.Assets;
using Game.Session.Entities.Config;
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
        const string RIBBON = "Canvas/Ribbon(Clone)/Main Panel/Ribbon Button Group(Clone)/menu.mods";
        const string PLACE = "Canvas/Place Mod Popup(Clone)/Panel/Scroll View/Contents/Place Mod Popup Entry(Clone)";

        /// <summary>
        /// CallerFilePath is filled in at compile time with this source file's path, so Data
        /// resolves beside the test source rather than the build output.
        /// </summary>
        static string DataDir([CallerFilePath] string here = "") => Path.Combine(Path.GetDirectoryName(here), "Data");

        // The mods under Data/Mods beside this file.
        static void CopyMods(string to, string only = null) {
            // Copies each mod folder to to/mods/<folder name>, keeping each file's path relative
            // to its folder; when only is given, every other folder is skipped by an exact name
            // match.
            foreach (var dir in Directory.GetDirectories(Path.Combine(DataDir(), "Mods"))) {
                if (only != null && Path.GetFileName(dir) != only) continue;
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) {
                    string target = Path.Combine(to, "mods", Path.GetFileName(dir), Path.GetRelativePath(dir, file));
                    // File.Copy does not create directories, so each file's parent folder is made
                    // first; existing files are overwritten.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
        }

        [Fact]
        public void AnEnabledModStaysEnabledOffersItsSignInANewSessionAndDeletingItRemovesIt() {
            // One run object is used for all three starts, so the data folder, with its mods and
            // preferences, carries from one start to the next.
            var run = new HostRun();
            CopyMods(run.dataDir, "tinymod");
            // The first click on the entry selects the mod, and the click on its Toggle enables
            // it.
            run.Run("frames 10", "click " + MODS, "frames 2", "click " + ENTRY, "click " + ENTRY + "/Toggle", "frames 2", "screen", "quit");
            Assert.Contains("Name \"Tiny Mod\"\n      Description \"A sign and its text.\"\n      Status \"<sprite=127> Installed on this computer only\"", run.output);
            // A new game; the sign goes on the free cell x 2 of the ground floor, at the reset view.
            run.Run("frames 10", "click Canvas/Main Menu(Clone)/Menu Panel/Buttons/Start", "click Canvas/New Game Popup(Clone)/Panel/Panel/Ok Button",
                "frames 30", "key Space", "click " + RIBBON, "frames 2", "screen", "click " + PLACE, "mouse 1072 337", "down", "up", "frames 2", "screen", "quit");
            var session = run.output.Split("\nCanvas\n");
            Assert.Contains("Text \"Tiny sign\\nIt glows.\"", session[0]);
            Assert.Contains("MoneyText [button] \"499,900\"", session[1]);
            // The placed sign shows up as an entity named tinymod-sign with a numeric suffix and a
            // child "sign" one level deeper.
            Assert.Matches("\ntinymod-sign#\\d+\n  sign\n", session[1]);
            Assert.DoesNotContain("Exception", run.errors);
            run.Run("frames 10", "click " + MODS, "frames 2", "screen", "click " + ENTRY, "click " + PANEL + "/Delete Button",
                "click Canvas/Ok Cancel Popup(Clone)/Panel/Ok Button", "frames 2", "screen", "quit");
            var screens = run.output.Split("\nCanvas\n");
            // The toggle is still checked at the third start, so enabling was kept in the
            // preferences.
            Assert.Contains("Toggle [x]\n            Label \"Tiny Mod\"", screens[0]);
            Assert.DoesNotContain("Tiny Mod", screens[1]);
            Assert.Contains("No mods are installed.", screens[1]);
            Assert.False(Directory.Exists(Path.Combine(run.dataDir, "mods", "tinymod")));
        }

        [Fact]
        public void EnabledModsGiveTheirTextAndImagesAndUnreadableDataIsSkipped() {
            // This runs in the in-process game, so the mods are copied into its own data folder
            // and the service is released and initialized again to pick them up.
            TestGame.Start();
            var mods = G.serv.mods;
            var enabled = G.serv.saveload.player.prefs.mods;
            CopyMods(Application.persistentDataPath);
            // Points the workshop lookup at Data/Workshop beside this file; the finally block
            // clears the variable again.
            Environment.SetEnvironmentVariable("GAME_WORKSHOP_DIR", Path.Combine(DataDir(), "Workshop"));
            mods.Release();
            mods.Initialize();
            var materials = new MaterialManager();
            try {
                ModID tiny = new ModID("tinymod"), broken = new ModID("brokenmod");
                // Names are sorted so the check doesn't depend on listing order; Broken Mod is
                // listed because only its data, not its definition, fails to parse.
                Assert.Equal(new[] { "Broken Mod", "Tiny Mod", "Workshop Mod" }, mods.GetAllModDefinitions().Select(def => def.name).OrderBy(n => n));
                Assert.True(mods.GetModDefinition(tiny).IsLocalOnly);
                Assert.Equal("1234567", mods.GetModDefinition(new ModID("1234567")).workshopid);
                Assert.Empty(mods.GetEnabledMods());

                // "gone" goes straight into the preference list without being installed, so
                // GetEnabledMods leaves it out; the rest keep the order they were enabled in,
                // broken then tiny.
                enabled.Add("gone");
                mods.SetModEnabled(broken, true);
                mods.SetModEnabled(tiny, true);
                Assert.Equal(new[] { broken, tiny }, mods.GetEnabledMods());
                Assert.Null(mods.FindModSettingsOrNull(broken));
                Assert.Equal("Tiny sign", Loc.Get("tinymod.sign"));
                var atlas = Assert.Single(mods.LoadAllAtlases(tiny));
                // The atlas is named after its image, and the image is 8 by 4 pixels.
                Assert.Equal(("sign", 8, 4), (atlas.name, atlas.texture.width, atlas.texture.height));
                // The material manager is initialized only after the mod is enabled, and its
                // sprite and material for the template's modid are backed by that same 8 by 4
                // image.
                materials.Initialize(new SessionContext());
                var sign = new EntityTemplate { ident = new IdentityConfig { template = "tinymod-sign", modid = tiny.id } };
                Assert.Equal(8, materials.GetSprite(MaterialName.Mod, sign, "sign").frame.w);
                Assert.Equal(4, materials.GetMaterial(MaterialName.Mod, sign, "sign").mainTexture.height);

                mods.SetModEnabled(tiny, false);
                Assert.False(mods.IsModEnabled(tiny));
                // Once the mod is disabled, the key no longer resolves to its text.
                Assert.NotEqual("Tiny sign", Loc.Get("tinymod.sign"));
            } finally {
                // Cleanup clears the enabled list and saves it, deletes the copied mods and
                // reinitializes the service, so later tests in the same process start without
                // mods.
                materials.Release();
                Environment.SetEnvironmentVariable("GAME_WORKSHOP_DIR", null);
                enabled.Clear();
                G.serv.saveload.player.SavePrefs();
                Directory.Delete(Path.Combine(Application.persistentDataPath, "mods"), true);
                mods.Release();
                mods.Initialize();
            }
        }
    }
}
