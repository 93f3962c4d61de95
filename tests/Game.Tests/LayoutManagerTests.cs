/*
 * Layouts: the pieces a layout shows come from the game's layout data by layout state (none for
 * a state or a name it lacks); a mod's template takes its enabled mod's layout of that name first
 * and the game's otherwise, while the game's templates keep the game's.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Entities.Config;
using Game.Services;
using Game.Services.Filesystem;
using Game.Session;
using Game.Session.Assets;
using Game.Session.Entities.Config;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class LayoutManagerTests
    {
        const string MOD = "layouts-test-mod";

        static string[] Pieces(LayoutManager layouts, string name, LayoutType type, string modid = null) =>
            layouts.GetLayoutPieces(name, type, new EntityTemplate { ident = new IdentityConfig { template = "t", modid = modid } })?.Select(e => e.img).ToArray();

        static string DataDir([CallerFilePath] string here = "") => Path.Combine(Path.GetDirectoryName(here), "Data", "Layouts");

        [Fact]
        public void PiecesComeByStateFromTheGameAndFromTheTemplatesMod() {
            TestGame.Start();
            string data = DataDir();
            // The mod is installed in the local mods folder and enabled, as the mods popup leaves it.
            var modid = new ModID(MOD);
            var local = (LocalFilesystemModsProvider)G.serv.mods.localLoader.handler;
            string moddir = local.MakeModDirPath(modid);
            Directory.CreateDirectory(Path.Combine(moddir, "data"));
            foreach (var file in new[] { "definition.sion", "data/settings.sion" }) {
                File.Copy(Path.Combine(data, "mods", MOD, file), Path.Combine(moddir, file), true);
            }
            G.serv.mods.localLoader.Initialize();
            G.serv.mods.SetModEnabled(modid, true);
            var saved = Environment.GetEnvironmentVariable("GAME_APP_DIR");
            Environment.SetEnvironmentVariable("GAME_APP_DIR", data);
            var layouts = new LayoutManager();
            try {
                layouts.Initialize(new SessionContext());

                Assert.Equal(new[] { "office-open-desk", "office-open-lamp" }, Pieces(layouts, "office", LayoutType.Open));
                Assert.Equal(new[] { "office-closed" }, Pieces(layouts, "office", LayoutType.Closed));
                Assert.Null(Pieces(layouts, "office", LayoutType.Broken));
                Assert.Null(Pieces(layouts, "missing", LayoutType.Open));

                Assert.Equal(new[] { "lobby-game" }, Pieces(layouts, "lobby", LayoutType.Open));
                Assert.Equal(new[] { "lobby-mod" }, Pieces(layouts, "lobby", LayoutType.Open, MOD));
                Assert.Equal(new[] { "office-closed" }, Pieces(layouts, "office", LayoutType.Closed, MOD));
            } finally {
                layouts.Release();
                Environment.SetEnvironmentVariable("GAME_APP_DIR", saved);
                G.serv.mods.SetModEnabled(modid, false);
                G.serv.mods.RemoveFromModsList(modid);
                Directory.Delete(moddir, true);
            }
        }
    }
}
