/*
 * Kinds of heatmaps, and a record holding one heatmap's kind, its default value and its array of
 * values.
 */
using UnityEngine;

namespace Game.Session.Board {
    
    public enum HeatmapType {
        floorHeatmap, elevatorHeatmap, trafficHeatmap, trafficTodayHeatmap, satisfactionHeatmap, profitabilityHeatmap,
        uglinessHeatmap, prettinessHeatmap, aestheticsHeatmap, noiseHeatmap, smellHeatmap, grimeHeatmap,
        trashHeatmap,
        /// <summary>
        /// DISABLED comes after trashHeatmap, so the thirteen real heatmap kinds take 0 through 12
        /// and DISABLED is 13.
        /// </summary>
        DISABLED
    }

    public struct HeatmapData
    {
        public HeatmapType type;
        public float defaultValue;
        public float[] values;
    }
}
