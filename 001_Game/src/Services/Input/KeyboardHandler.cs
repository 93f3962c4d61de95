/*
 * Abstract base for layered keyboard input. Each handler declares a priority layer, whether input
 * falls through to lower layers, its key bindings, and a Reset hook for session changes.
 */
using System.Collections.Generic;

namespace Game.Services.Input
{
    public abstract class KeyboardHandler
    {
        /// <summary>
        /// By name, 1 is the highest layer and 10 the lowest; the enum itself does not order
        /// anything, so the meaning comes from whatever code sorts by these values.
        /// </summary>
        public enum Priority
        {
            HighestModalDialog = 1,
            HighNonModalDialog = 5,
            LowKeyboardShortcuts = 9,
            Lowest = 10,
        };

        public enum Fallthrough
        {
            // Handle the input, but bubble it down to the next layers.
            Always,

            // Handle if if no one else handled, and then pass it down.
            OnlyIfNotProcessed,

            // This, and nothing down here can handle inputs. Totally modal. Oo oo oooooo.
            Never,
        };
        
        public abstract Priority priority { get; }
        public abstract Fallthrough fallthrough { get; }
        
        public abstract List<KeyInput> keyhandlers { get; }

        /// <summary>
        /// Called on session changes; may be used to sweep references to UI controls, iteratees, etc.
        /// </summary>
        public abstract void Reset();
    }

}
