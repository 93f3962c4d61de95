using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config {
    public class IdentityConfig : BaseConfig {
        public string template; // immutable template name.
        /// <summary>
        /// A null modid marks a template as built in rather than coming from a mod.
        /// </summary>
        public string parent; // immutable parent template name. Set to null if the template has no parent.
        public bool transient; // transient templates cannot serialize/deserialize.
        public string modid;

        public IdentityConfig() {}

        public override System.Type GetComponentType()
        {
            return typeof(IdentityComponent);
        }

        public bool IsModTemplate { get { return modid != null; } }
    }
}
