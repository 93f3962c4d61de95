using System;
using System.Collections.Generic;
using Game.Session.Entities;

namespace Game.Systems.Values {
[System.Serializable]
public class SmartValueConfig {
    /// <summary>
    /// The base value, before modification, for this situation.
    /// If not positive, factors can flip it around.
    /// Positive numbers make it become "bigger", negative numbers make it become "smaller".
    /// </summary>
    public float value;

    /// <summary>
    /// Collection of modifiers to apply to the value for this situation.
    /// </summary>
    public List<ISmartValueModifier> mods;

    /// <summary>
    /// Applies all mods against the value. This evaluates only mods that apply to a given entity.
    /// </summary>
    /// <param name="e">Entity, aka subject(s) of the change.</param>
    /// <param name="callback">Optional callback, will be invoked with the delta of each mod before it's applied.</param>
    public float Evaluate(Entity e, Action<ISmartValueModifier, float> callback = null) {
        // Modifiers chain in list order, so multiplying ones also scale any delta added before
        // them.
        float result = this.value;

        if (this.mods != null && !Game.serv.globals.settings.cheats.ignoremodifiers) {
            for (int i = 0, count = this.mods.Count; i < count; ++i) {
                ISmartValueModifier mod = this.mods[i];
                // The delta given to the callback is this modifier's own change, measured against
                // the running result and not against the base value.
                float result2 = mod.Apply(result, e);
                // The callback is not called at all when mods is null or the cheat is on.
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
        // Skips every modifier that is not also an IGameStateModifier, so entity-dependent terms
        // drop out while order among the rest is kept.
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
