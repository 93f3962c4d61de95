/*
 * Holds fixed string IDs for cursor, floor, office and trash entities and for floor animation
 * states; being const, their values are compiled into each caller.
 */
using UnityEngine;

namespace Game.Session.Entities
{
    public class EntityConstants
    {
        /// <summary>
        /// Entity ID for the items used to visualize a floor.
        /// </summary>
        public const string FLOOR_CURSOR = "floor-cursor";
        public const string FLOOR_TEMPLATE = "floor-base";
        /// <summary>
        /// Animation state names for floor items; each value must exactly match a state name.
        /// </summary>
        public const string FLOOR_ANIM_DEFAULT = "default";
        public const string FLOOR_ANIM_DELETE = "delete";
        public const string FLOOR_ANIM_ERROR = "error";

        /// <summary>
        /// Entity ID for the cursor used to draw a pipe on the floor.
        /// </summary>
        public const string PIPE_CURSOR = "pipe-cursor";

        /// <summary>
        /// Entity IDs for the sprites used to visualize offices.
        /// </summary>
        public const string MAINTENANCE_OFFICE = "support-maintenance";
        public const string MAINTENANCE_OFFICE_EXPANDED = "support-maintenance-expanded";

        public const string CONSTRUCTION_OFFICE = "support-construction";
        /// <summary>
        /// Its value ends in "-expanded", like the maintenance variant, even though the constant's
        /// name says upgraded.
        /// </summary>
        public const string CONSTRUCTION_OFFICE_UPGRADED = "support-construction-expanded";

        public const string TRASH_MOVEOUT = "trash-moveout";
    }
}
