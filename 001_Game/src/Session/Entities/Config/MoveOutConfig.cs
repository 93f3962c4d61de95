/*
 * Move-out settings held as two smart values: a threshold and a daily probability.
 */
using Game.Session.Board;
using Game.Systems.Values;
using UnityEngine;

namespace Game.Session.Entities.Config {
    public struct MoveOutConfig
    {
        public SmartValueConfig threshold;
        public SmartValueConfig dailyprob;
    }
}
