using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config {
    /// <summary>
    /// Prestige a unit gives, moving from start to end over its first days, and the penalties
    /// for losing its tenant.
    /// </summary>
    public class PrestigeConfig : BaseConfig {
        public float start;
        public float end;
        public float days;
        public float penaltymoveout;
        public float penaltyeviction;

        public override Type GetComponentType() {
            return typeof(PrestigeComponent);
        }
    }
}
