/*
 * Keyboard handler of a dialog with a text field: while the field has focus it takes every key at
 * the highest layer and lets none through, so typing triggers no shortcut; otherwise it passes all
 * keys down.
 */
using System;
using System.Collections.Generic;

namespace Game.Services.Input
{
    public class CapturingKeyboardHandler : KeyboardHandler
    {
        private Func<bool> _capturing;
        private readonly List<KeyInput> _none = new List<KeyInput>();

        public CapturingKeyboardHandler(Func<bool> capturing)
        {
            _capturing = capturing;
        }

        public override Priority priority
        {
            get { return Priority.HighestModalDialog; }
        }

        public override Fallthrough fallthrough
        {
            get { return (_capturing != null && _capturing()) ? Fallthrough.Never : Fallthrough.Always; }
        }

        public override List<KeyInput> keyhandlers
        {
            get { return _none; }
        }

        /// <summary>Drops the focus test, and with it the dialog's controls.</summary>
        public override void Reset()
        {
            _capturing = null;
        }
    }
}
