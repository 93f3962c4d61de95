/*
 * Configures a collector entity, which is either a Bin or a Destroyer, and maps it to
 * CollectorComponent. It holds the trash item, capacity, destroy time and worker hours.
 */
using System;
using Game.Session.Entities.Components;
using Game.Session.Quests;
using Game.Session.Sim;
using UnityEngine;

namespace Game.Session.Entities.Config {
    public class CollectorConfig : BaseConfig {
        public enum UnitType {
            Bin,
            Destroyer,
        };
        public UnitType type;
        public TrashType item;
        public int capacity;
        public float destroytime;
        /// <summary>
        /// Defaults to 0.1 hours when the config does not set it.
        /// </summary>
        public float npcworkhours = 0.1f;
        /// <summary>
        /// One possible output item. The probability defaults to 1.
        /// </summary>
        public class Production {
            public TrashType item;
            public int amount;
            public float probability = 1f;
        }

        public CollectorConfig() {}

        public bool isBin
        {
            get {
                return type == UnitType.Bin;
            }
        }

        public bool isDestroyer
        {
            get {
                return type == UnitType.Destroyer;
            }
        }

        public override Type GetComponentType()
        {
            return typeof(CollectorComponent);
        }
    }
}
