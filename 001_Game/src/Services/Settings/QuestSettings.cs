/*
 * Quest data: each QuestDefinition carries an id, name and description keys, cash at start and
 * end, end grants, visibility and start requirements, and goals. QuestSettings finds a quest by id
 * through a cache created from items on the first call, matching ids with QuestDefinition.Matcher.
 * If items is still null, it logs and returns null.
 */
using System;
using System.Collections.Generic;
using Game.Session.Quests;
using Game.Systems.Grants;
using Game.Systems.Values;
using Game.Systems.Requirements;
using Game.Util;

namespace Game.Services.Settings
{
    [System.Diagnostics.DebuggerDisplay("QuestDef: {id}")]
    public class QuestDefinition
    {
        public String id;
        public bool starter;
        
        public String locname;
        public String locdesc;
        
        public int startcash;
        public int endcash;
        public Grants endgrants;

        /// <summary>
        /// The requirement objects and the goal list start non-null, so a definition that omits
        /// them gets empty ones rather than null.
        /// </summary>
        public GameStateRequirements visreqs   = new GameStateRequirements();
        public GameStateRequirements reqs      = new GameStateRequirements();
        public List<BaseGoal>        goals     = new List<BaseGoal>();
        
        public QuestDefinition(){}

        public static bool Matcher(String id, QuestDefinition item) {
            return id==item.id;
        }
    }

    public class QuestSettings
    {
        private DictionaryCacheForList<String, QuestDefinition> _itemcache;
        
        public GameStateModifierConfig maxactive = new GameStateModifierConfig();
        public List<QuestDefinition>   items;
        public List<String>            globalimports;

        
        public QuestDefinition FindItem(String id) {
            if(items == null) {
                Logger.Error("Prematurely quering quests");
                return null;
            }
            
            if(_itemcache == null) {
                _itemcache = new DictionaryCacheForList<string, QuestDefinition>(items, QuestDefinition.Matcher);
            }
            
            return _itemcache.Get(id);
        }
    }
}
