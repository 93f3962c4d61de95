/*
 * Configures which heatmap types an entity produces and desires, and maps it to HeatmapComponent.
 * Lookups by type go through lazily built lists indexed by the enum's integer value, so each
 * lookup is a direct index rather than a search.
 */
using System;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Services;
using Game.Session.Entities.Components;
using Game.Util;

namespace Game.Session.Entities.Config
{
    public class HeatmapConfigEntry  {
        public HeatmapType type;
        public float value;
    }
    public class HeatmapConfig : BaseConfig
    {
        public List<HeatmapConfigEntry> produces = new List<HeatmapConfigEntry>();
        public List<HeatmapConfigEntry> desires = new List<HeatmapConfigEntry>();
        public List<HeatmapType> special = new List<HeatmapType>();
        /// <summary>
        /// Each cache is built on its first lookup and never rebuilt, so later edits to produces or
        /// desires do not show up in lookups.
        /// </summary>
        private List<HeatmapConfigEntry> _prodcache;
        private List<HeatmapConfigEntry> _desirecache;

        public HeatmapConfig()
        {
        }
        public override System.Type GetComponentType()
        {
            return typeof(HeatmapComponent);
        }
        /// <summary>
        /// Returns null for a type that produces does not list.
        /// </summary>
        public HeatmapConfigEntry FindProductionByType(HeatmapType type)
        {
            if (_prodcache == null) {
                _prodcache = MakeCache(produces);
            }
            return _prodcache[(int)type];
        }

        public HeatmapConfigEntry FindDesireByType(HeatmapType type)
        {
            if (_desirecache == null) {
                _desirecache = MakeCache(desires);
            }
            return _desirecache[(int)type];
        }

        /// <summary>
        /// Makes a 13-slot list filled with null, then places each entry at its type's integer
        /// index. If one type appears twice, the later entry overwrites the earlier one. A type
        /// value of 13 or more throws when it is stored or looked up.
        /// </summary>
        private List<HeatmapConfigEntry> MakeCache(List<HeatmapConfigEntry> source)
        {
            var cache
                = ListUtil.MakeFilled<HeatmapConfigEntry>(13, null);
            foreach (var entry in source) {
                var i = (int)entry.type;
                cache[i] = entry;
            }
            return cache;
        }
    }
}
