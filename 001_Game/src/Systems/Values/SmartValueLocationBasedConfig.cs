using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Entities.Config;

namespace Game.Systems.Values {
public class SmartValueLocationBasedConfig {
    /// <summary>
    /// The base value, before modification, for this situation.
    /// If not positive, factors can flip it around.
    /// Positive numbers make it become "bigger", negative numbers make it become "smaller".
    /// </summary>
    public float value;

    /// <summary>
    /// Collection of modifiers to apply to the value for this situation.
    /// </summary>
    public List<ILocationBasedModifier> mods;

    /// <summary>
    /// Applies all mods against the value. This evaluates all mods, using data from a given location.
    /// </summary>
    /// <param name="template">Template being evaluated.</param>
    public float Evaluate(GridPos pos, EntityTemplate template, System.Action<ILocationBasedModifier, float> callback = null) {
        // Each modifier sees the output of the one before it; a null list or the cheat returns
        // value.
        float result = this.value;

        if (this.mods != null && !Game.serv.globals.settings.cheats.ignoremodifiers) {
            for (int i = 0, count = this.mods.Count; i < count; ++i) {
                ILocationBasedModifier mod = this.mods[i];
                // The callback receives this modifier's own delta, for example 2 when the result
                // goes from 5 to 7.
                float result2 = mod.Apply(result, pos, template);
                if (callback != null) {
                    callback(mod, result2-result);
                }
                result = result2;
            }
        }

        return result;
    }

    /// <summary>
    /// Applies only game state mods against the value.
    /// </summary>
    public float EvaluateGameStateOnly()
    {
        // Only IGameStateModifier entries apply, so location terms such as heatmaps and floor
        // height are left out.
        float result = this.value;

        if (this.mods != null && !Game.serv.globals.settings.cheats.ignoremodifiers) {
            for (int i = 0, count = this.mods.Count; i < count; ++i) {
                IGameStateModifier mod = this.mods[i] as IGameStateModifier;
                if (mod != null) {
                    result = mod.Apply(result);
                }
            }
        }

        return result;
    }
}
}
