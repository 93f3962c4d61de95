/*
 * One key binding of a keyboard handler: a key, or a named action bound to a key, the callback to
 * run and whether it fires on the press, every frame while held, or on the release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Services.Input
{
    public class KeyInput
    {
        public enum PressType { Pressed, Held, Released }

        /// <summary>The keys that the named actions are bound to.</summary>
        public static readonly Dictionary<KeyAction, KeyCode> ACTIONKEYS = new Dictionary<KeyAction, KeyCode> {
            { KeyAction.HideUI, KeyCode.F1 },
            { KeyAction.ShowGround, KeyCode.Home },
            { KeyAction.Quicksave, KeyCode.F5 },
            { KeyAction.SpeedPauseToggle, KeyCode.Space },
            { KeyAction.SpeedStandard, KeyCode.Alpha1 },
            { KeyAction.SpeedFast, KeyCode.Alpha2 },
        };

        public readonly KeyCode key;
        public readonly Action callback;
        public readonly PressType type;

        public KeyInput(KeyCode key, Action callback, PressType type = PressType.Pressed)
        {
            this.key = key;
            this.callback = callback;
            this.type = type;
        }

        public KeyInput(KeyAction action, Action callback, PressType type = PressType.Pressed)
            : this(ACTIONKEYS.TryGetValue(action, out KeyCode key) ? key : KeyCode.None, callback, type)
        { }

        /// <summary>True on the frames this binding fires, as read from the engine's input.</summary>
        public bool IsTriggered()
        {
            if (key == KeyCode.None) {
                return false;
            }
            switch (type) {
                case PressType.Held: return UnityEngine.Input.GetKey(key);
                case PressType.Released: return UnityEngine.Input.GetKeyUp(key);
                default: return UnityEngine.Input.GetKeyDown(key);
            }
        }
    }
}
