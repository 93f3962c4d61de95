/*
 * Adds value while a count of entities fails a comparison against count, and returns the value
 * unchanged once it passes. The count sums cached entities of the named template plus cached units
 * for each tag, so an entity matching the template and a tag, or several tags, counts more than
 * once. The type field picks the comparison, and GetReason maps the same choice to a satisfaction
 * reason.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;

namespace Game.Systems.Values {
public class EntityCountModifier : IGameStateModifier, ISmartValueModifier, ISatisfactionModifier {
    public enum Type {
        Exactly,
        LessThan,
        AtLeast,
    }

    public Type type;
    public int count;
    public string template;
    public TagList tags = new TagList();

    public float value;

    public EntityCountModifier() {}

    public float Apply(float baseValue, Entity entity) {
        return Apply(baseValue);
    }

    public float Apply(float baseValue) {
        // The value applies when the condition is not met: with AtLeast and count 3, two matching
        // entities add value and three leave the base.
        if (!IsSatisfied()) {
            return baseValue + this.value;
        } else {
            return baseValue;
        }
    }
    
    public SatisfactionReason GetReason() {
        switch(type) {
            case Type.AtLeast: return SatisfactionReason.ReasonEntityCountAtLeast;
            case Type.Exactly: return SatisfactionReason.ReasonEntityCountExactly;
            case Type.LessThan: return SatisfactionReason.ReasonEntityCountLessThan;
            default:
                // An unknown type logs an error and reports the less-than reason.
                Logger.Error("Unrecognized entity count modifier type");
                return SatisfactionReason.ReasonEntityCountLessThan;
        }
    }

    private bool IsSatisfied() {
        int currentCount = CountCurrent();

        switch (this.type) {
            case Type.Exactly:
                return currentCount == this.count;
            case Type.LessThan:
                return currentCount < this.count;
            case Type.AtLeast:
                return currentCount >= this.count;
            default:
                // An unknown type counts as unsatisfied, so the value gets applied.
                Logger.Error("Unknown comparison type: " + this.type);
                return false;
        }
    }

    private int CountCurrent() {
        int count = 0;

        if (this.template != null) {
            // A null cache result means no entities of that template and adds nothing.
            var hashSetInfo = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(this.template);
            if (hashSetInfo != null)
                count += hashSetInfo.Count;
        }

        // Go through all tags and count how many we have of each
        for (int i = 0; i < this.tags.Count; i++) {
            var cached = Game.ctx.entityman.GetCachedUnitsByTagUnsafe(this.tags[i]);
            if (cached != null)
                count += cached.Count;
        }

        return count;
    }
}
}
