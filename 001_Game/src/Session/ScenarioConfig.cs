/*
 * The settings one session starts from: tower name, startup and board settings, random seed, and
 * the scenario id (null outside scenarios). Saved with the game under "scenario".
 */
using Game.Services.Settings;

namespace Game.Session {
    public class ScenarioConfig {
        public string name;
        public StartupSettings startup;
        public BoardSettings board;
        public uint rngseed;
        public string scenarioid;
        public bool tutorial;

        public static ScenarioConfig MakeForNewGame(string name, StartupSettings startup, BoardSettings board, uint rngseed, string scenarioid = null) {
            return new ScenarioConfig {
                name = name,
                startup = startup,
                board = board,
                rngseed = rngseed,
                scenarioid = scenarioid,
            };
        }
    }
}
