/*
 * Debug switches that all default to off, with the grime multiplier defaulting to 1.0.
 */
namespace Game.Services.Settings
{
    public class CheatSettings
    {
        public bool allowplacementanywhere = false;
        public bool ignoreallrequirements = false;
        public bool ignoremodifiers = false;
        public bool forceinstantdestroy = false;
        public bool forceinstantbuild = false;
        public bool forcehappy = false;
        public bool debuganims = false;
        public bool alwaysplaysfx = false;
        public float grimemultiplier = 1.0f;
    }
}
