/*
 * Vertical and horizontal alignment choices: top, center or bottom, and left, center or right.
 */
using UnityEngine;

namespace Game.Util {
    public enum VLayout
    {
        TOP, CENTER, BOTTOM
    }

    public enum HLayout
    {
        LEFT, CENTER, RIGHT
    }
}
