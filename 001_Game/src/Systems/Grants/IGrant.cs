/*
 * A grant is something that can be carried out and described in readable text.
 */
using Game.Systems.Values;

namespace Game.Systems.Grants {

    public interface IGrant 
    {
        /// Performs the grant's effect.
        void Perform();

        /// Obtain a human readable description of the grant.
        string Describe();
    }
}
