// Makes a fonts folder for the font mod (002_PHRLoader): two point sizes, 24 and 40, each with a
// small blank PNG atlas and a glyph table (Dictionary<int, TMP_Glyph> for A to Z, written with
// BinaryFormatter), and the index fonts.txt. Run: dotnet run stubs/Player/examples/makefonts.cs DIR
#:project ../../UnityEngine/UnityEngine.csproj
#:package System.Runtime.Serialization.Formatters@10.0.15
#:property EnableUnsafeBinaryFormatterSerialization=true
#:property PublishAot=false
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;

string dir = args[0];
Directory.CreateDirectory(dir);
var index = new List<string>();
foreach (int size in new[] { 24, 40 }) {
    File.WriteAllBytes(Path.Combine(dir, "atlas" + size + ".png"), new Texture2D(size * 8, size * 4).EncodeToPNG());
    var glyphs = new Dictionary<int, TMP_Glyph>();
    for (int c = 'A'; c <= 'Z'; c++) {
        glyphs[c] = new TMP_Glyph { id = c, x = (c - 'A') % 16 * size / 2f, y = (c - 'A') / 16 * size, width = size / 2f, height = size, xAdvance = size / 2f };
    }
    using (var file = File.Create(Path.Combine(dir, "glyphs" + size + ".bin"))) {
        new BinaryFormatter().Serialize(file, glyphs);
    }
    index.Add(size + "\tatlas" + size + ".png\tglyphs" + size + ".bin");
}
File.WriteAllLines(Path.Combine(dir, "fonts.txt"), index);
