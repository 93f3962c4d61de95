/*
 * The font mod (002_PHRLoader) on the game's text, through the host's fonts command: each text's
 * font takes the atlas and glyphs of the stored point size nearest its own, read once from the
 * fonts folder; a glyph table holding a type outside the allowed namespaces is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FontModTests
    {
        /// <summary>A host run whose application folder holds the game's data and a fonts folder
        /// with the given sizes, each an atlas of twice its size by its size and a table.</summary>
        static HostRun WithFonts(params (int size, object table)[] fonts) {
            var run = new HostRun { appDir = Path.Combine(Path.GetTempPath(), "game-app-" + Guid.NewGuid().ToString("N")) };
            string dir = Path.Combine(run.appDir, "fonts");
            Directory.CreateDirectory(dir);
            foreach (var sub in new[] { "Resources", "StreamingAssets" }) {
                Directory.CreateSymbolicLink(Path.Combine(run.appDir, sub), Path.Combine(AppContext.BaseDirectory, "Data", sub));
            }
            var index = new List<string>();
            foreach (var (size, table) in fonts) {
                File.WriteAllBytes(Path.Combine(dir, size + ".png"), new Texture2D(size * 2, size).EncodeToPNG());
                using (var file = File.Create(Path.Combine(dir, size + ".bin"))) new BinaryFormatter().Serialize(file, table);
                index.Add(size + "\t" + size + ".png\t" + size + ".bin");
            }
            File.WriteAllLines(Path.Combine(dir, "fonts.txt"), index);
            return run;
        }

        static Dictionary<int, TMP_Glyph> Glyphs(int count) {
            var glyphs = new Dictionary<int, TMP_Glyph>();
            for (int c = 'A'; c < 'A' + count; c++) glyphs[c] = new TMP_Glyph { id = c, width = count, xAdvance = count };
            return glyphs;
        }

        [Fact]
        public void EachTextTakesTheNearestSizesAtlasAndGlyphsReadOnce() {
            // The menu's texts are 36 points: 40 is nearer than 24, which is listed first.
            var run = WithFonts((24, Glyphs(1)), (40, Glyphs(2))).Run("frames 10", "fonts", "fonts", "quit");
            Assert.Contains("Version: Default SDF 40 pt, atlas 80x40, 2 glyphs", run.output);
            Assert.DoesNotContain("24 pt", run.output);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.output, "Loading fonts"));
            Assert.DoesNotContain("Exception", run.errors);
        }

        [Fact]
        public void AGlyphTableWithATypeOutsideTheAllowedNamespacesIsRefused() {
            var run = WithFonts((36, new Version(1, 0))).Run("frames 10", "fonts", "quit");
            Assert.Contains("Type not allowed: System.Version", run.errors);
            Assert.DoesNotContain(" pt, atlas", run.output);
        }
    }
}
