/*
 * Trash kinds, with TOTAL counting them, and outcomes of moving trash into units: Ok, all units
 * full, or no units available.
 */
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using UnityEngine;

namespace Game.Session.Entities.Config {
    public enum TrashType {
        Trash, Recycling, TOTAL
    }

    public enum TrashTransferResult {
        Ok, AllUnitsFull, NoUnitsAvailable
    }
}
