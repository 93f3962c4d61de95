/*
 * Replaces a TextMesh Pro font's atlas and glyphs with prepared data from the game's fonts folder.
 * On first use, LoadFont reads the index. It then picks the stored point size closest to the
 * font's own, swaps the atlas image, overwrites matching glyphs and rewrites the font metrics.
 * Atlas bytes and glyph tables are kept in static dictionaries keyed by size, and atlas textures
 * are cached by font asset name.
 */
using TMPro;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PHRLoader
{
  public class PHRLoader
  {
    private static Dictionary<int, byte[]> texData = new Dictionary<int, byte[]>();
    private static Dictionary<int, Dictionary<int, TMP_Glyph>> chars = new Dictionary<int, Dictionary<int, TMP_Glyph>>();
    private static Dictionary<string, Texture2D> texCache = new Dictionary<string, Texture2D>();
    private static readonly string path = Application.dataPath + "/fonts/";
    private static bool finit = false;

    public static void LoadFont(TextMeshProUGUI tmp)
    {
      if (!finit)
      {
        Init();
      }
      TMP_FontAsset t = tmp.font;
      System.Console.WriteLine(t.fontInfo.Name);
      System.Console.WriteLine(t.atlas.name);
      System.Console.WriteLine(tmp.fontSize);
      System.Console.WriteLine(t.fontInfo.PointSize);
      var size = GetNearestSize((int)t.fontInfo.PointSize);
      // A font already seen reuses its cached texture, so each atlas image is decoded once per
      // font name. The first time, the font's own atlas texture is overwritten in place, and that
      // same object is cached.
      if (texCache.ContainsKey(t.name))
      {
        t.atlas = texCache[t.name];
      }
      else
      {
        t.atlas.LoadImage(texData[size]);
        texCache.Add(t.name, t.atlas);
      }
      // Glyphs from the chosen table replace any entry with the same code, while codes not in the
      // table are left unchanged.
      foreach (var i in chars[size].Keys)
      {
        t.characterDictionary.Remove(i);
        t.characterDictionary.Add(i, chars[size][i]);
      }
      t.fontInfo.CharacterCount = t.characterDictionary.Count;
      t.fontInfo.AtlasWidth = t.atlas.width;
      t.fontInfo.AtlasHeight = t.atlas.height;
      // Storing the chosen size lets a later call on the same font find that size exactly.
      t.fontInfo.PointSize = size;
    }

    private static void Init()
    {
      System.Console.WriteLine("Loading fonts");
      using (var stream = new StreamReader(path + "fonts.txt"))
      {
        string line;
        var binf = new BinaryFormatter();
        binf.Binder = new GlyphBinder();
        while ((line = stream.ReadLine()) != null)
        {
          // Each index line holds three tab-separated fields: point size, atlas image file and
          // serialized glyph table file. A repeated size makes Add throw.
          string[] all = line.Split('\t');
          var s = Int32.Parse(all[0]);
          texData.Add(s, File.ReadAllBytes(path + all[1]));
          Dictionary<int, TMP_Glyph> dict;
          using (var glyphStream = File.Open(path + all[2], FileMode.Open))
          {
            dict = binf.Deserialize(glyphStream) as Dictionary<int, TMP_Glyph>;
          }
          chars.Add(s, dict);
        }
      }
      finit = true;
    }

    private static int GetNearestSize(int s)
    {
      int diff = Int32.MaxValue;
      int ret = 0;
      // The closest key wins, and the first one enumerated wins a tie. For example, sizes 12, 24
      // and 36 with s = 20 give differences 8, 4 and 16, so the result is 24. With no sizes
      // loaded, it returns 0.
      foreach(int i in texData.Keys)
      {
        if(i == s)
        {
          return s;
        }
        int d = Math.Abs(i - s);
        if(d < diff)
        {
          diff = d;
          ret = i;
        }
      }
      return ret;
    }

    internal static object GetInstanceField(Type type, object instance, string fieldName)
    {
      BindingFlags bindFlags = BindingFlags.Instance |
      BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
      FieldInfo field = type.GetField(fieldName, bindFlags);
      return field.GetValue(instance);
    }

    private sealed class GlyphBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (type == null || !IsAllowed(type))
        {
          throw new SerializationException("Type not allowed: " + typeName);
        }
        return type;
      }

      /// <summary>
      /// Accepts primitives, strings and types from the TMPro or System.Collections.Generic
      /// namespaces, checking array element types and generic arguments recursively.
      /// </summary>
      private static bool IsAllowed(Type type)
      {
        if (type.IsArray)
        {
          return IsAllowed(type.GetElementType());
        }
        if (type.IsGenericType)
        {
          foreach (Type arg in type.GetGenericArguments())
          {
            if (!IsAllowed(arg))
            {
              return false;
            }
          }
          type = type.GetGenericTypeDefinition();
        }
        return type.IsPrimitive || type == typeof(string) ||
          type.Namespace == "TMPro" || type.Namespace == "System.Collections.Generic";
      }
    }
  }

}
