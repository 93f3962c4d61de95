/*
 * Reads files from the streaming assets folder by path without extension (the extension follows
 * the resource type). As with the engine's streaming-asset requests, the result arrives on a later
 * frame: the callback runs from a coroutine on the Game object, never inside the call.
 */
using System;
using System.Collections;
using System.IO;
using MideTra.SION;
using UnityEngine;

namespace Game.Util
{
    public static class SteamingAssetsUtil
    {
        public static string MakePath(string subpath, ResourceType type) {
            return Path.Combine(Application.streamingAssetsPath, subpath + GetExtension(type));
        }

        private static string GetExtension(ResourceType type) {
            switch (type) {
                case ResourceType.JSONFile: return ".json";
                case ResourceType.SIONFile: return ".sion";
                case ResourceType.TextZip: return ".zip";
                case ResourceType.PrologFile: return ".prolog";
                case ResourceType.PngFile: return ".png";
            }
            return string.Empty;
        }

        /// <summary>Throws at once when the file is missing; zipped text is unpacked first.</summary>
        public static void Load(string subpath, ResourceType type, Action<string> callback) {
            byte[] bytes = File.ReadAllBytes(MakePath(subpath, type));
            string text = (type == ResourceType.TextZip) ? ZipUtil.ReadZipContentsAsString(bytes) : ReadText(bytes);
            Game.instance.StartCoroutine(Deliver(text, callback));
        }

        public static void LoadTextFromZip(string subpath, Action<string> callback) {
            Load(subpath, ResourceType.TextZip, callback);
        }

        /// <summary>A file that is missing or doesn't parse to a table is logged and never delivered.</summary>
        public static void LoadAndParseSION(string subpath, Action<Hashtable> callback) {
            try {
                Load(subpath, ResourceType.SIONFile, text => {
                    Hashtable data = SION.Parse(text) as Hashtable;
                    if (data == null) {
                        Logger.Error("Streaming asset is not a SION table: " + subpath);
                        return;
                    }
                    callback(data);
                });
            } catch (Exception e) {
                Logger.Error("Failed to load streaming asset " + subpath + ": " + e.Message);
            }
        }

        private static string ReadText(byte[] bytes) {
            using (var reader = new StreamReader(new MemoryStream(bytes), true)) {
                return reader.ReadToEnd();
            }
        }

        private static IEnumerator Deliver(string text, Action<string> callback) {
            yield return null;
            callback(text);
        }
    }
}
