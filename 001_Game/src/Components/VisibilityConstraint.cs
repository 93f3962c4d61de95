/*
 * Constraints on an entity's visibility; TOTAL equals 2, the number of constraints.
 */
using Game.Session.Board;
using Game.Util;
using UnityEngine;

namespace Game.Components {
    public enum VisibilityConstraint
    {
        Navigation,
        GreenScreenMacheen,
        TOTAL
    }
}
