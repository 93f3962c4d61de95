/*
 * Token kinds: Buzz and Favors, with Unused at zero.
 */
using Game.Systems;
using Game.Systems.Values;

namespace Game.Session.Sim {
    public enum TokenType
    {
        Unused, Buzz, Favors
    }
}
