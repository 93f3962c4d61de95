/*
 * Satisfaction modifier that adds the change in favorited count, today minus the day before, times
 * multiplier.
 */
using Game.Session.Entities;

namespace Game.Systems.Values {
public class RegularsVelocityModifier : ISmartValueModifier, ISatisfactionModifier {

    public float multiplier = 1f;

    public RegularsVelocityModifier() {}

    public float Apply(float baseValue, Entity e) {
		float velocity = 0f;
        // Entities without a service config get velocity 0; 7 today and 4 the day before add 3
        // times multiplier.
        if (e.config.service != null) {
			int favoritedbytoday = e.data.service.today.favoritedby;
			int favoritedbybefore = e.data.service.daybefore.favoritedby;
			velocity = favoritedbytoday - favoritedbybefore;
		}
        return baseValue + velocity * this.multiplier;
    }

    public SatisfactionReason GetReason() {
        return SatisfactionReason.ReasonRegularsVel;
    }
}
}
