using UnityEngine;

namespace Game.Session.Sim {
    /// The game clock's state.
    public struct GameClockState
    {
        /// Time in seconds.
        public float seconds;
    }
}
