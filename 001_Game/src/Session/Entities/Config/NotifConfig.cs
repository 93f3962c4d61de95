/*
 * A config with no fields of its own. It only maps the template to NotifComponent.
 */
using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config {
    public class NotifConfig : BaseConfig {
        public NotifConfig() {}

        public override System.Type GetComponentType()
        {
            return typeof(NotifComponent);
        }
    }
}
