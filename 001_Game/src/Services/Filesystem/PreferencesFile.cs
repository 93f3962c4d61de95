/*
 * Contents of the preferences file: game options, the session counter and the ids of the mods the
 * player has enabled.
 */
using System.Collections.Generic;

namespace Game.Services.Filesystem
{
    public class PreferencesFile
    {
        public class Stats
        {
            /// <summary>Counts game starts; PlayerPreferences raises it on every start.</summary>
            public int session;
        }

        public GamePreferences game = new GamePreferences();
        public Stats stats = new Stats();
        public List<string> mods = new List<string>();
    }
}
