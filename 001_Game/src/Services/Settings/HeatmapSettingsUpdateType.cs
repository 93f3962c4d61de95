/*
 * Update modes for heatmap settings; Default is zero, so an unset value holds it.
 */
namespace Game.Services.Settings {
    public enum HeatmapSettingsUpdateType
    {
        Default, Special, None
    }
}
