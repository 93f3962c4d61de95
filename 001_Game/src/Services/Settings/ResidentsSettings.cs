/*
 * Holds resident configuration: archetypes keyed by name, each listing groups of people, and an
 * ordered list of wait lists. Wait lists are found in one of two ways. By name, the lookup goes
 * through a cache created from the list on first use, with WaitListDefinition.Matcher as the key
 * test. By tags, the list is scanned for the first entry whose tags overlap the entity's unit
 * tags. Both finders return null rather than throw when nothing matches or the input is unusable,
 * so callers must check the result.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Systems;
using Game.Util;
using Game.Systems.Values;
using MideTra.Math;

using UnityEngine;

namespace Game.Services.Settings
{
    public class TagSettings {
        public Dictionary<string, float> all = new Dictionary<string, float>();
    }
    
    public class ResidentsSettings
    {
        public Dictionary<String, ArchetypeDefinition> archetypes = new Dictionary<string, ArchetypeDefinition>();
        public List<WaitListDefinition> waitlists = new List<WaitListDefinition>();

        /// <summary>
        /// Stays null until the first FindWaitlistByName call creates it from waitlists;
        /// FindWaitlistByTags never uses it.
        /// </summary>
        private DictionaryCacheForList<String, WaitListDefinition> _waitlistcache;
        
        /***
         * Only use this if you're looking for a waitlist by name, not by tags
         */
        public WaitListDefinition FindWaitlistByName(string waitlistname) {
            // Guards against a lookup before the settings are filled in; the cache is not created
            // in this case, so a later call can still build it.
            if(waitlists == null) {
                Logger.Error("Prematurely queried resident settings: " + waitlistname);
                return null;
            }
            
            if(_waitlistcache == null) {
                _waitlistcache = new DictionaryCacheForList<string, WaitListDefinition>(waitlists, WaitListDefinition.Matcher);
            }
            
            return _waitlistcache.Get(waitlistname);
        }
        
        /***
         * Only use this if you're looking for a waitlist by tags, not by name. Returns null if you pass an entity with unit==null or
         * unit.tags==null or if no waitlist matches this entity's tags.
         */
        public WaitListDefinition FindWaitlistByTags(Entity entity) {
            if(entity.config.unit == null || entity.config.unit.tags == null) {
                Logger.Warning("Invalid entity passed to resident settings: " + entity.GetUniqueName());
                return null;
            }
            
            var tags = entity.config.unit.tags;
            // List order decides ties: if an entity's tags match several wait lists, the earliest
            // one wins.
            for(int i=0, len=waitlists.Count; i<len; i++) {
                var wl = waitlists[i];
                if(wl.tags.ContainsAtLeastOneOf(tags)) {
                    return wl;
                }
            }
            
            return null;
        }
    }

    public class ArchetypeDefinition
    {
        public List<PeopleDefinition> people;
        
        /// <summary>
        /// Returns true as soon as any person group is not adult; null or empty people gives false.
        /// </summary>
        public bool HasChildren() {
            if(people != null) {
                for(int i=0, len=people.Count; i<len; i++) {
                    if(!people[i].adult) return true;
                }
            }
            return false;
        }
    }
    
    public class PeopleDefinition
    {
        public Session.Entities.CachedTemplateGroups templategroups;
        public RandomRange count;
        public Gender gender = Gender.U;
        public bool adult = true;
    }
    
    public class WaitListDefinition
    {
        public string name;
        public string locdesc;
        public TagList tags;
        public GameStateModifierConfig hourlyprob;
        public GameStateModifierConfig maxwaiting;
        public List<string> archetypes;

        public WaitListDefinition(){}
        
        /// <summary>
        /// Exact, case-sensitive equality on name, used as the key test by the wait-list cache.
        /// </summary>
        public static bool Matcher(String defname, WaitListDefinition def) {
            return def.name == defname;
        }
    }
}
