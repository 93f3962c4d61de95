/*
 * Defines achievements, with per-platform ids and a type, subtype and value, and looks them up by
 * id through a cache built on first use. A custom comparer compares AchievementType values
 * directly and hashes them by their integer value.
 */
using System.Collections.Generic;
using Game.Session.Board;
using Game.Systems;
using Game.Systems.Requirements;
using Game.Systems.Values;
using Game.Util;
using UnityEngine;

namespace Game.Services.Settings
{
    public class AchievementTypeEqualityComparer : IEqualityComparer<AchievementType>
    {
        public bool Equals(AchievementType x, AchievementType y)
        {
            return x == y;
        }

        public int GetHashCode(AchievementType obj)
        {
            // Equal enum values always produce equal hashes, because the hash is the underlying
            // integer.
            return (int)obj;
        }
    }
    
    public class AchievementDefinition
    {
        public enum Sub 
        { 
            None,
            DailyRevs, DailyProfit, DailyCash, DailyPop, 
            DailyPrestige, DailyVisitors, DailyOfficePop, DailyApartmentPop,
            DailyUtilPower, DailyUtilPhone, DailyUtilCable, DailyUtilWater, DailyUtilGas,
            DailyTrashOverflow, DailyServiceSuccess, 
            DailyUnitsOld, DailyUnitsHappy, DailyUnitsVeryHappy, DailyMoveoutAge, 
            DailyProfitableStores, DailyProfitableRestaurants,
            BoardStatsFloors, BoardStatsTiles,
            BuzzCampaign, BuzzTotalCampaigns,
            ConsultantUpgradeAny, ConsultantUpgrade,
            LoanRepaid,
            RenovateAny, RenovateAll,
            ModDownload, ModUse
        }
        
        public string id;
        public string steam;
        public string galaxy;
        public string google;
        public string ios;
        public AchievementType type = AchievementType.None;
        public Sub sub = Sub.None;
        public string subid;
        public int value;
        public List<string> templates;
        public TagList tags;

        /// <summary>
        /// This is the predicate handed to the id cache: it matches a definition whose id equals
        /// the given id.
        /// </summary>
        public static bool Matcher(string id, AchievementDefinition def)
        {
            return id == def.id;
        }
    }

    public class AchievementSettings
    {
        public List<AchievementDefinition> data;
        
        // cache
        private DictionaryCacheForList<string, AchievementDefinition> _acache;
        
        public AchievementDefinition FindById(string id)
        {
            // Before data is loaded the method logs, returns null and builds no cache, so a later
            // call after loading still works.
            if (data == null)
            {
                Logger.Error("Prematurely queried achievement settings: " + id);
                return null;
            }
            // The cache is built from the list as it is on the first successful query and kept;
            // assigning a new data list afterwards does not rebuild it.
            if (_acache == null)
            {
                _acache = new DictionaryCacheForList<string, AchievementDefinition>(data, AchievementDefinition.Matcher);
            }
            return _acache.Get(id);
        }
    }
}
