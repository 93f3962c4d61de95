/*
 * Defines daily schedules for the simulation. Each schedule has time blocks that map a daily
 * interval to task names, plus one-off tasks set at a time with a probability. ScheduleSettings
 * holds the schedules, per-task defaults and named action scripts, and finds each by name through
 * a cache. That cache is created from its list on the first lookup, with the type's static Matcher
 * as the key test. Each finder logs an error and returns null if its list is still null, leaving
 * the cache unbuilt so a later call can retry.
 */
using System;
using System.Collections.Generic;
using Game.AI;
using Game.Systems;
using Game.Util;

namespace Game.Services.Settings
{
    [System.Diagnostics.DebuggerDisplay("ScheduleBlock: {ToString()}")]
    public struct ScheduleBlock
    {
        public float from;
        public float to;
        public List<string> tasks;
        public override string ToString() {
            // Joins the task names for the debugger display; from 8, to 12 with tasks work and
            // lunch gives "[from 8 to 12 => work, lunch]".
            return "[from "+from+" to "+to+" => "+String.Join(", ", tasks.ToArray())+"]" ;
        }
    }
    
    [System.Diagnostics.DebuggerDisplay("ScheduleOneshot: {ToString()}")]
    public struct ScheduleOneshot
    {
        public float at;
        public float prob;
        public List<string> tasks;
        public override string ToString() {
            return "[@ "+at+" p="+prob+" => "+String.Join(", ", tasks.ToArray())+"]" ;
        }
    }
    
    public class ScheduleDefinition
    {
        public string name;
        public List<ScheduleBlock> blocks;
        public List<ScheduleOneshot> oneshots;
        public List<ScheduleOneshot> lifetime;
        
        /// <summary>
        /// Scans blocks in list order and returns the first whose daily interval holds time, so
        /// overlapping blocks resolve to the earlier one; returns null when no block covers the
        /// time.
        /// </summary>
        public ScheduleBlock? FindBlock(float time) {
            for(int i=0,len=blocks.Count;i<len;i++) {
                var b = blocks[i];
                if(time.InsideDailyInterval(b.from, b.to)) {
                    return b;
                }
            }
            return null;
        }
        
        // Find oneshot tasks in the given interval, and return boolean indicating whether we found any.
        // Results are not initalized to empty, if none found; caller should do that.
		public bool FindAllOneshots(float from, float to, List<ScheduleOneshot> results) {
			for(int i=0, len=oneshots.Count; i<len; i++) {
				var time = oneshots[i].at;
				if(time.InsideDailyInterval(from, to)) {
					results.Add(oneshots[i]);
				}
			}
			
			// The count covers the whole list, so entries the caller left in results also make
			// this return true.
			return results.Count > 0;
		}
        
        /// <summary>
        /// Exact string equality on name; this is the key test for the schedule cache.
        /// </summary>
        public static bool Matcher(String key, ScheduleDefinition def) {
            return key == def.name;
        }
    }
    
    public class TaskDefault
    {
        public string task;
        public TagList tags;
        
        /// <summary>
        /// Matches on the task field, since task defaults carry no separate name.
        /// </summary>
        public static bool Matcher(String key, TaskDefault def) {
            return key == def.task;
        }
    }

    public class ScriptDefinition
    {
        public string name;
        public List<GameAction> actions;

        public static bool Matcher(String key, ScriptDefinition def)
        {
            return key == def.name;
        }
    }

    public class ScheduleSettings
    {
        public List<string> alltasknames;
        public List<ScheduleDefinition> definitions;
        public List<TaskDefault> taskdefaults;
        public List<ScriptDefinition> scripts;

        /// <summary>
        /// Each of these three caches stays null until the first call to its finder.
        /// </summary>
        DictionaryCacheForList<String, ScheduleDefinition> _schedules;
        DictionaryCacheForList<String, TaskDefault> _defaults;
        DictionaryCacheForList<String, ScriptDefinition> _scripts; 
        
        public ScheduleDefinition FindSchedule(string name) {
            if(definitions == null) {
                Logger.Error("Prematurely queried schedule definitions: "+name);
                return null;
            }
            
            if(_schedules == null) {
                _schedules = new DictionaryCacheForList<string, ScheduleDefinition>(definitions, ScheduleDefinition.Matcher);
            }
            
            return _schedules.Get(name);
        }
        
		public TaskDefault FindTaskDefaults(string name) {
            if(taskdefaults == null) {
                Logger.Error("Prematurely queried task definitions: "+name);
                return null;
            }
            
            if(_defaults == null) {
                _defaults = new DictionaryCacheForList<string, TaskDefault>(taskdefaults, TaskDefault.Matcher);
            }
            
            return _defaults.Get(name);
        }

        public ScriptDefinition FindScriptDefinition(string name)
        {
            if (scripts == null)
            {
                Logger.Error("Prematurely queried script definitions: " + name);
                return null;
            }

            if (_scripts == null)
            {
                _scripts = new DictionaryCacheForList<string, ScriptDefinition>(scripts, ScriptDefinition.Matcher);
            }

            return _scripts.Get(name);
        }
    }
}
