/*
 * Static helpers for batch save and load work. They walk an object's members that hold a given
 * type, gather each ISaveLoadProvider's Save table under the member's name, feed those tables back
 * by name on load, and pull a single key through the game serializer. The autosave helpers choose
 * which of three rotating autosave ids to write next: first a free slot, then the oldest written
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Services.Filesystem;
using MideTra.Serializer;

/*
 * This file provides a bunch of independent utilities for helping with save/load operations.
 * They're all independent - they just provide responses to different kinds of batch operations.
 * 
 * I'm still not totally sure this design is good, nor am I totally sure how well it's actually
 * going to work. It seems easier in my head, at least.
 */

namespace Game.Services
{
    public static class SaveLoadUtils
    {
        /// <summary>
        /// Members whose current value is null or not a T are skipped, so proc only ever sees
        /// non-null providers.
        /// </summary>
        public static void ForEachOfType<T>(object obj, Action<MemberInfo, T> proc) where T : class
        {
            List<MemberInfo> members = TypeUtils.GetMembersByType<T>(obj);
            foreach (MemberInfo member in members)
            {
                T provider = TypeUtils.GetValue(member, obj) as T;
                if (provider != null)
                    proc(member, provider);
            }
        }
        
        /// <summary>
        /// Keys are member names, so renaming a field leaves older saves' data under the old key,
        /// which LoadMembersByName will then ignore.
        /// </summary>
        public static Hashtable SaveMembersByName(object obj)
        {
            Hashtable results = new Hashtable();
            ForEachOfType<ISaveLoadProvider>(obj, ((member, provider) =>
            {
                Hashtable hash = provider.Save();
                results[member.Name] = hash;
            }));
            return results;
        }

        public static void LoadMembersByName(object obj, Hashtable data)
        {
            ForEachOfType<ISaveLoadProvider>(obj, (member, provider) =>
            {
                // A missing key or a non-Hashtable entry leaves that provider untouched rather
                // than loading it with empty data.
                if (data.ContainsKey(member.Name))
                {
                    Hashtable providerData = data[member.Name] as Hashtable;
                    if (providerData != null)
                        provider.Load(providerData);
                }
            });
        }

        public static void DeserializeSingleKey<T>(Hashtable data, string key, Action<T> proc)
        {
            if (data.ContainsKey(key))
            {
                object deserialized = Game.serv.serializer.Deserialize(data[key], typeof(T));
                // A null result fails the is-check, so proc is not called when the value
                // deserializes to null or to another type.
                if (deserialized is T)
                    proc((T) deserialized);
            }
        }

        #region Save/Load Autosave Utilities

        private static List<string> GetAutosaveFileNames()
        {
            // The ids come from a localized string, so slot names follow the current language;
            // with a base name of X the ids are X 1, X 2 and X 3.
            string baseName = Loc.Get("hud.autosave.filename");
            List<string> ids = new List<string>();
            ids.Add(baseName + " 1");
            ids.Add(baseName + " 2");
            ids.Add(baseName + " 3");
            return ids;
        }

        // If there's an available free slot, give it back.
        private static string FindFreeAutosaveIdOrNull(List<string> ids)
        {
            // Is there a free slot?
            foreach (string id in ids)
            {
                if (!Game.serv.saveload.GameExists(id))
                    return id;
            }

            return null;
        }

        // There's no free slot, find the oldest slot to replace.
        public static string FindNextAutosave()
        {
            List<string> ids = GetAutosaveFileNames();

            // Slots are tried in order 1, 2, 3, so a fresh install fills them in that order before
            // anything is overwritten.
            string id0 = FindFreeAutosaveIdOrNull(ids);
            if (id0 != null)
                return id0;
            
            // No free slot. Replace the oldest autosave.
            IEnumerable<string> oldestAutosavesEnumerable = Game.serv.saveload.GetSaveFiles()
                .OrderBy((fileInfo => fileInfo.LastWriteTime))
                .Select((fileInfo => System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name)))
                .Where((id => ids.Contains(id)));

            // FirstOrDefault yields null when no save file matches an autosave id.
            return oldestAutosavesEnumerable.FirstOrDefault();
        }

        #endregion
    }
}
