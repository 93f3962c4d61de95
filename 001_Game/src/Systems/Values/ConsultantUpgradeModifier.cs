/*
 * Scales and offsets a value while the consultant upgrade named by id is active, and otherwise
 * returns it unchanged; the entity and location overloads ignore their extra arguments.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;

namespace Game.Systems.Values {
public class ConsultantUpgradeModifier : IGameStateModifier, ISmartValueModifier, ILocationBasedModifier {
    public string id;
    public float delta;
    public float multiplier = 1f;

    public ConsultantUpgradeModifier() {}

    public float Apply(float baseValue) {
        bool active = Game.ctx.sim.consultants.IsUpgradeActive(this.id);
        if (active) {
            // The multiplier applies before the delta: base 10, multiplier 2 and delta 3 give 23.
            return baseValue * this.multiplier + this.delta;
        } else {
            return baseValue;
        }
    }

    public float Apply(float baseValue, Entity e) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue, GridPos pos, EntityTemplate template) {
        return Apply(baseValue);
    }
}
}
