/*
 * Navigation settings that map to NavigationComponent, with a default speed of 10 and a default
 * maximum path cost of 100.
 */
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config {
    public class NavigationConfig : BaseConfig {
        public float speed = 10f;
        public float maxpathcost = 100f;

        public NavigationConfig() {}
        public override System.Type GetComponentType()
        {
            return typeof(NavigationComponent);
        }
    }
}
