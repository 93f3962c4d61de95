/*
 * Choices for when a block-removal test applies: Always, Elevator or Never.
 */
using Game.Session.Board;
using Game.Session.Assets;
using UnityEngine;

namespace Game.Session.Entities.Config {
    public enum BlockRemoveTest
    {
        Always,
        Elevator,
        Never
    }
}
