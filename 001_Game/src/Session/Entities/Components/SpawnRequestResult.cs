/*
 * Outcomes of a spawn request: success, or failure from low capacity, a failed probability test,
 * or spawning already in progress.
 */
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using UnityEngine;

namespace Game.Session.Entities.Components {
    public enum SpawnRequestResult
    {
        Success, NotEnoughCapacity, FailedProbabilityTest, CurrentlySpawning
    }
}
