/*
 * Tunes each heatmap type through one entry, and FindByType returns the first entry whose type
 * matches, or null. A new entry defaults to a disabled type, a self-multiplier of 1 and positive
 * set to true.
 */
using System.Collections.Generic;
using Game.Session.Board;
using Game.Systems.Values;

namespace Game.Services.Settings
{
    public class HeatmapSettingsEntry
    {
        public HeatmapType type = HeatmapType.DISABLED;
        public float addself;
        public float mulself = 1.0f;
        public float mulx;
        public float muly;
        public float addx;
        public float addy;
        public bool positive = true;
        public float floorbonus;
        public float floorbonusoffset;
        public int placementrefresh;
        /// <summary>
        /// Defaults to DISABLED, like type.
        /// </summary>
        public HeatmapType dailycopyto = HeatmapType.DISABLED;
        public HeatmapSettingsUpdateType update;
    }
    
    public class HeatmapSettings
    {
        public List<HeatmapSettingsEntry> entries = new List<HeatmapSettingsEntry>();
        
        public HeatmapSettingsEntry FindByType(HeatmapType type)
        {
            for (int i = 0, c = entries.Count; i < c; i++)
            {
                if (entries[i].type == type)
                    return entries[i];
            }
            return null;
        }
    }
}
