/*
 * Fixed unit conversions and floor-count thresholds for building size classes.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using UnityEngine;

namespace Game.Session.Board {
    public static class BuildingConstants
    {
        /// <summary>
        /// A floor is 13 feet or 4 meters, so 10 floors give 130 feet or 40 meters; a tile is 9
        /// feet or 3 meters.
        /// </summary>
        public const int FEET_PER_FLOOR = 13;
        public const int METERS_PER_FLOOR = 4;
        public const int FEET_PER_TILE = 9;
        public const int M_PER_TILE = 3;

        /// <summary>
        /// Minimum floor counts for each class: midrise 4, highrise 12, skyscraper 40.
        /// </summary>
        public const int MIN_FLOORS_MIDRISE = 4;
        public const int MIN_FLOORS_HIGHRISE = 12;
        public const int MIN_FLOORS_SKYSCRAPER = 40;
    }
}
