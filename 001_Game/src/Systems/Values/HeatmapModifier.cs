/*
 * Adds value times the highest reading of one heatmap under an entity's footprint. The entity
 * overload takes the entity's grid position and template and hands off to the location overload,
 * so both paths share one lookup. GetReason and IsPositive describe the modifier for move-in
 * explanations.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
namespace Game.Systems.Values {
public class HeatmapModifier :
    ISmartValueModifier,
    ILocationBasedModifier,
    ISatisfactionModifier,
    IMoveInExplanationProvider {

    public float value;
    public HeatmapType map = HeatmapType.DISABLED;

    public HeatmapModifier() {}

    public float Apply(float baseValue, Entity e) {
        var pos = e.components.placement.GetGridPosition();
        return Apply(baseValue, pos, e.config);
    }

    public float Apply(float baseValue, GridPos pos, EntityTemplate template) {
        Heatmap heatmap = Game.ctx.board.heatmaps.GetHeatmap(map);
        // A missing heatmap logs an error and leaves the value unchanged.
        if(heatmap == null){
            Logger.Error("Missing heatmap: " + map);
            return baseValue;
        }
        float max = heatmap.GetMaxValueUnderEntity(pos, template, 0f);
        // With value -2 and a highest reading of 0.5 under the footprint, the value drops by 1.
        return baseValue + value * max;
    }

    public SatisfactionReason GetReason() {
        switch(map) {
            case HeatmapType.trafficHeatmap: return SatisfactionReason.ReasonTrafficMap;
            case HeatmapType.floorHeatmap: return SatisfactionReason.ReasonFloorMap;
            case HeatmapType.elevatorHeatmap: return SatisfactionReason.ReasonElevatorMap;
            case HeatmapType.noiseHeatmap: return SatisfactionReason.ReasonNoiseMap;
            case HeatmapType.smellHeatmap: return SatisfactionReason.ReasonSmellMap;
            case HeatmapType.aestheticsHeatmap: return SatisfactionReason.ReasonAestheticsMap;
            default:
                // Maps without a reason, such as DISABLED, log a warning and report ReasonNone.
                Logger.Warning("Missing reason for modifier " + map);
                return SatisfactionReason.ReasonNone;
        }
    }

    public bool IsPositive() {
        // Only the sign of value decides this, and zero counts as positive.
        return value >= 0f;
    }
}
}
