/*
 * A config with no fields of its own. It only maps the template to ScriptComponent.
 */
using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config {
    public class ScriptConfig : BaseConfig {
        public ScriptConfig() {}

        public override System.Type GetComponentType()
        {
            return typeof(ScriptComponent);
        }
    }
}
