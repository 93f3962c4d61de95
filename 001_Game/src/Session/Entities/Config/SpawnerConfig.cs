using System;
using Game.Session.Entities.Components;
using Game.Systems.Values;

namespace Game.Session.Entities.Config {
    [Serializable]
    public class SpawnerConfig : BaseConfig {
        /// <summary>
        /// Spawn probability comes from spawnprob, adjusted by raindelta, and at most capacity
        /// spawns exist at once.
        /// </summary>
        public bool freebie;
        public float offsetx; // horizontal position in tiles within parent's frame of reference.
        public GameStateModifierConfig spawnprob = new GameStateModifierConfig(); // probability of spawning.
        public GameStateModifierConfig raindelta = new GameStateModifierConfig(); // rain affects the spawn probability
        /// <summary>
        /// Measured in in-game days, so 1 means a check each day.
        /// </summary>
        public float period = 1f; // in in-game days
        public GameStateModifierConfig capacity = new GameStateModifierConfig(); // how many can be in existence at any given time

        public SpawnerConfig() {}

        public override System.Type GetComponentType()
        {
            return typeof(SpawnerComponent);
        }
    }
}
