/*
 * Lot layout states: open, closed, under construction, broken or moving in; None is zero.
 */
using Game.Systems;
using Game.Systems.Events;
using UnityEngine;

namespace Game.Session.Assets {
    /// The available lot types
    public enum LayoutType
    {
        None,
        Open,
        Closed,
        Construction,
        Broken,
        Movein
    }
}
