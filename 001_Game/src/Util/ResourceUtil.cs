/*
 * Loads text data shipped in the engine's Resources folder, parses it (SION or JSON) and hands it
 * to the game's serializer; also splits tab-separated text into lines of fields.
 */
using System;
using System.Collections;
using MideTra.SION;
using MideTra.Serializer;
using UnityEngine;

namespace Game.Util
{
    public static class ResourceUtil
    {
        /// <summary>The resource's text, or null when it does not exist.</summary>
        public static string LoadText(string name) {
            var asset = Resources.Load<TextAsset>(name);
            return asset == null ? null : asset.text;
        }

        /// <summary>Parses SION or JSON text into Hashtables, ArrayLists and values.</summary>
        public static object Parse(string text, ResourceType type) {
            if (text == null) {
                return null;
            }
            return (type == ResourceType.JSONFile) ? JSON.JsonDecode(text) : SION.Parse(text);
        }

        /// <summary>Null when the resource is missing or can't be parsed; the failure is logged.</summary>
        public static T LoadParseAndDeserialize<T>(string name, ResourceType type) where T : class {
            try {
                object data = Parse(LoadText(name), type);
                if (data == null) {
                    Logger.Warning("Missing or empty resource: " + name);
                    return null;
                }
                return Game.serv.serializer.Deserialize<T>(data);
            } catch (Exception e) {
                Logger.Warning("Failed to load resource " + name + ": " + e);
                return null;
            }
        }

        /// <summary>
        /// Calls fn with each line's number (from 0) and its tab-separated fields, the escapes \n
        /// and \r turned back into line breaks; blank lines are skipped. False when nothing was read.
        /// </summary>
        public static bool ParseTabSeparatedFile(string contents, Action<int, string[]> fn) {
            if (string.IsNullOrEmpty(contents)) {
                return false;
            }
            string[] lines = contents.Split('\n');
            for (int i = 0; i < lines.Length; i++) {
                string line = lines[i].TrimEnd('\r');
                if (line.Length == 0) {
                    continue;
                }
                string[] fields = line.Split('\t');
                for (int f = 0; f < fields.Length; f++) {
                    fields[f] = fields[f].Replace(@"\n", "\n").Replace(@"\r", "\r");
                }
                fn(i, fields);
            }
            return true;
        }
    }
}
