/*
 * Gender codes, and a memory entry holding a prop name, a boolean value and an exp number.
 */
namespace Game.Session.Entities.Data {
    public enum Gender
    {
        M, F, U
    }

    public struct PeepMemoryEntry
    {
        public float exp;
        public string prop;
        public bool value;
    }
}
