/*
 * Configures a dock that either provides or consumes an amount, and maps it to DockComponent.
 */
using System;
using Game.Session.Entities.Components;
using Game.Session.Sim;

namespace Game.Session.Entities.Config {
    public class DockConfig : BaseConfig {
        /// <summary>
        /// This nested enum named Type hides System.Type inside the class, which is why
        /// GetComponentType spells out System.Type.
        /// </summary>
        public enum Type {
            Provides,
            Consumes,
        }

        public Type type;
        public int amount;

        public override System.Type GetComponentType()
        {
            return typeof(DockComponent);
        }

        /// <summary>
        /// These static helpers read e.config.dock directly, so the entity must have a dock config.
        /// </summary>
        public static int GetAmount(Entity e) { return e.config.dock.amount; }
        public static bool IsProvider(Entity e) { return e.config.dock.type == Type.Provides; }
        public static bool IsConsumer(Entity e) { return e.config.dock.type == Type.Consumes; }
    }
}
