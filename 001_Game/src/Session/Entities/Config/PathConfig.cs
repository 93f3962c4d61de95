using System;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Systems.Values;

namespace Game.Session.Entities.Config {
    /// <summary>
    /// A path piece (stairs, escalator, elevator): its kind, the cell it links from relative to
    /// its root, its cost and speed for walkers, and its daily chance of breaking.
    /// </summary>
    public class PathConfig : BaseConfig {
        public enum Stacking {
            ElevatorFromGroundFloor,
            ElevatorFromAnyFloor
        }

        public PathModType type;
        public GridPos origin;
        public Stacking stacking;
        public bool homeonly;
        public bool usePathFiltering;
        public float vcost = 1f;
        public float vspeed = 1f;
        public SmartValueConfig breakage = new SmartValueConfig();

        public override Type GetComponentType() {
            return typeof(PathComponent);
        }
    }
}
