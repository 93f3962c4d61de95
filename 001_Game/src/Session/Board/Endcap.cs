/*
 * Endcap pieces in numbered groups: side caps from 0, top caps from 10, L-shaped top caps from 20,
 * and a basement pylon at 30.
 */
using Game.Session.Assets;

namespace Game.Session.Board {
    /// Supported endcaps.
    public enum Endcap
    {
        None,
        Left,
        Right,
        Both,

        TopLeft = 10,
        TopRight,
        TopMiddle,
        TopBoth,

        LTopLeft = 20,
        LTopRight,
        LTopBoth,

        BasementPylon = 30
    }
}
