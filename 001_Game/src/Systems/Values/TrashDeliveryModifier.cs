/*
 * Satisfaction modifier that adds value when the entity's unit reports a failed result for the
 * configured trash type.
 */
using Game.Session.Entities;
using Game.Session.Entities.Config;

namespace Game.Systems.Values {
public class TrashDeliveryModifier : ISmartValueModifier, ISatisfactionModifier {
    public TrashType type;
    public float value;

    public TrashDeliveryModifier() {}

    public float Apply(float baseValue, Entity e) {
        float additional = e.components.unit.DidTrashResultFail(this.type) ? this.value : 0f;
        return baseValue + additional;
    }

    public SatisfactionReason GetReason() {
        switch (type) {
            case TrashType.Trash: return SatisfactionReason.ReasonTrashBin;
            case TrashType.Recycling: return SatisfactionReason.ReasonRecyclingBin;
            // Types other than Trash and Recycling report the trash-bin reason.
            default: return SatisfactionReason.ReasonTrashBin;
        }
    }
}
}
