/*
 * Contents of the gameplay progress file: medals earned, one-time hints already seen and
 * tutorials completed, each kept by id (presence means done).
 */
using System.Collections.Generic;

namespace Game.Services.Filesystem
{
    public class GameplayProgressFile
    {
        public Dictionary<string, bool> medals = new Dictionary<string, bool>();
        public Dictionary<string, bool> onetimehints = new Dictionary<string, bool>();
        public Dictionary<string, bool> tutorials = new Dictionary<string, bool>();
    }
}
