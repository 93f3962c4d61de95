/*
 * Holds the session's goals keyed by string id and converts them to and from a Hashtable for
 * saving through the serializer service.
 */
using System.Collections;
using System.Collections.Generic;

using Game.Systems;
using Game.Services;
using MideTra.Serializer;
using UnityEngine;

namespace Game.Session.Quests {
    public class GoalData {
        public GoalData() {
            goals = new Dictionary<string, BaseGoal>();
        }

        public Dictionary<string, BaseGoal> goals { get; private set; }


        /// <summary>
        /// Each goal is serialized on its own under its dictionary key, with the serializer flag
        /// set to true.
        /// </summary>
        public Hashtable Save() {
            var serv = Game.serv.serializer;
            Hashtable table = new Hashtable();
            foreach (var item in this.goals) {
                table[item.Key] = serv.Serialize(item.Value, true);
            }
            return table;
        }

        /// <summary>
        /// Merges into the existing dictionary rather than replacing it. Loaded keys overwrite
        /// matching goals and other goals stay. Entries with a non-string key, or data that does
        /// not deserialize to a BaseGoal, are skipped with a warning.
        /// </summary>
        public void Populate(Hashtable source) { 
            var serv = Game.serv.serializer;
            foreach (var key in source.Keys) {
                var cast_key = key as string;
                var cast_data = serv.Deserialize(source[key]) as BaseGoal;

                if (cast_key != null && cast_data != null)
                    this.goals[cast_key] = cast_data;
                else
                    Logger.Warning("Malformed serialized goal: " + key);
            }
        }
    }
}
