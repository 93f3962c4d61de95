/*
 * Runs each entity modifier in list order, each result feeding the next, unless the
 * ignoremodifiers cheat is on, which returns the value unchanged.
 */
using System.Collections.Generic;
using Game.Session.Entities;

namespace Game.Systems.Values {
public class SmartValueList : List<ISmartValueModifier> {
    public SmartValueList() {}

    public float Apply(float value, Entity e) {
        if (!Game.serv.globals.settings.cheats.ignoremodifiers) {
            for (int i = 0, count = this.Count; i < count; ++i) {
                ISmartValueModifier mod = this[i];
                value = mod.Apply(value, e);
            }
        }

        return value;
    }
}
}
