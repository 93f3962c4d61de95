/*
 * Holds a base value and applies each game-state modifier to it in list order, each result feeding
 * the next; a null list or the ignoremodifiers cheat returns the base value.
 */
using System.Collections.Generic;

namespace Game.Systems.Values {
public class GameStateModifierConfig {
    public float value;
    public List<IGameStateModifier> mods;

    public float Evaluate() {
        float result = this.value;

        if (this.mods != null && !Game.serv.globals.settings.cheats.ignoremodifiers) {
            for (int i = 0, count = this.mods.Count; i < count; ++i) {
                IGameStateModifier mod = this.mods[i];
                result = mod.Apply(result);
            }
        }

        return result;
    }
}
}
