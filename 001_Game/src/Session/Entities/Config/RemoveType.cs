/*
 * Ways to remove an entity: delete it, leave rubble, or evict.
 */
using Game.Session.Board;
using UnityEngine;

namespace Game.Session.Entities.Config {
    public enum RemoveType {
        Delete, Rubble, Evict
    }
}
