/*
 * Settings for two currencies, favors and buzz, with buzz typed as GoldenAgeSettings. Golden-age
 * options are grouped into option lists; lookups by option id scan every list in order and return
 * the first match, or null. Both settings types round costs to a step of 5 below 500 and 10 from
 * 500 up, golden ages through SnapTo and favors through SnapUp.
 */
using System;
using System.Collections.Generic;
using Game.Systems.Grants;
using Game.Systems.Requirements;
using Game.Systems.Values; 
using Game.Util;

using UnityEngine;
using UnityEngine.UI;

namespace Game.Services.Settings
{
    public class PrestigeSettings
    {
        public MideTra.Math.StepFunctionMapper populationcontrib;

        public float penaltydecay;
    }

    public class GoldenAgeOptionList {
        public String locname;
        public int imageindex;
        public List<GoldenAgeOption> list;
    }

    public class GoldenAgeOption
    {
        public String id;
        public String locname;
        public String locdesc;

        public GameStateRequirements reqs;

        public GameStateModifierConfig costmultiplier;
    }
    
    public class GoldenAgeSettings
    {
        public GameStateModifierConfig firstcost;
        public GameStateModifierConfig costmultiplier;
        public GameStateModifierConfig lengthindays;
        
        public List<GoldenAgeOptionList> options;
        
        /// <summary>
        /// Nested scan over all option lists; an id that appears in two lists resolves to the first
        /// one.
        /// </summary>
        public GoldenAgeOption FindOptionById(string optid) {
            for(int i=0, len=options.Count; i<len; i++) {
                var listdef = options[i];
                for(int j=0, len2=listdef.list.Count; j<len2; j++) {
                    if(listdef.list[j].id == optid) {
                        return listdef.list[j];
                    }
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Same scan as FindOptionById, but returns the list that contains the option, for example
        /// to reach its locname or imageindex.
        /// </summary>
        public GoldenAgeOptionList FindOptionListByOptionId(string optid) {
            for(int i=0, len=options.Count; i<len; i++) {
                var listdef = options[i];
                for(int j=0, len2=listdef.list.Count; j<len2; j++) {
                    if(listdef.list[j].id == optid) {
                        return listdef;
                    }
                }
            }

            return null;
        }

        public int RoundCost(float cost)
        {
            // <500 = 5, >500 = 10
            int precision = cost < 500 ? 5 : 10;
            // The snapped float is cast to int, which drops any fraction that remains.
            return (int)cost.SnapTo(precision);
        }
    }
    
    public class FavorsSettings
    {
        public GameStateModifierConfig firstcost;
        public GameStateModifierConfig costmultiplier;
        
         public int RoundCost(float cost) {
            // <500 = 5, >500 = 10
            int precision = cost < 500 ? 5 : 10;
            // Same step choice as the golden-age cost, but snapped with SnapUp instead of SnapTo.
            return (int)cost.SnapUp(precision);
        }
    }
    
    public class CurrenciesSettings
    {
        public FavorsSettings favors;
        public GoldenAgeSettings buzz;
    }
}
