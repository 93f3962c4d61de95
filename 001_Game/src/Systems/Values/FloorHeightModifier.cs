/*
 * Location modifier that adds the mapper's output for the position's floor, pos.y, to a value, and
 * leaves the value alone when the mapper is empty.
 */
using MideTra.Math;
using Game.Session.Board;
using Game.Session.Entities.Config;

namespace Game.Systems.Values {
public class FloorHeightModifier : FloatMapper, ILocationBasedModifier {

    public FloorHeightModifier() {}

    public float Apply(float baseValue, GridPos pos, EntityTemplate template) {
        if (!this.IsEmpty) {
            return baseValue + this.Eval(pos.y);
        } else {
            return baseValue;
        }
    }
}
}
