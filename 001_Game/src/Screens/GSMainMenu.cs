/*
 * Main menu screen. Each activation shows the menu dialog, plus the show-floor dialog on
 * show-floor builds that have not expired. It also requests a memory reclaim and installs a
 * lowest-priority keyboard handler for Escape and Q. Its input mode routes cancel to closing the
 * top popup. Deactivation undoes these steps in reverse order: input modes, keyboard handler, then
 * dialogs.
 */
using System;
using System.Collections.Generic;

using Game.UI;
using Game.UI.MainMenu;
using Game.Util;

using Game.Services.Input;

namespace Game.Screens {

    public class GSMainMenu : GSBase, IKeyboardHandler
    {
        BasicKeyboardHandler _keyhandler;
        public MainMenuDialog dialog;
        public ShowFloorMainMenuDialog showmenu;

        public GSMainMenu() : base() {
        }

        public KeyboardHandler GetKeyHandler() {
            return _keyhandler;
        }

        public override void OnActivated() {
            base.OnActivated();

            dialog = new MainMenuDialog();
            dialog.Show();

            if (Game.settings.isShowFloorMainMenuEnabled) {
                showmenu = new ShowFloorMainMenuDialog();
                showmenu.Show();
            }

            // Asks for garbage collection and asset unloading whenever the menu becomes active,
            // waiting for finalizers.
            Game.instance.ReclaimMemoryAsync(waitForGC: true);

            List<KeyInput> inputs = new List<KeyInput>() {
                new KeyInput(UnityEngine.KeyCode.Escape, DoRemoveTopPopup, KeyInput.PressType.Pressed),
                new KeyInput(UnityEngine.KeyCode.Q, DoQuitShowFloorMode, KeyInput.PressType.Pressed),
            };
            // Lowest priority, so any other handler gets keys first; Never stops keys from falling
            // through past the menu.
            _keyhandler = new BasicKeyboardHandler(KeyboardHandler.Priority.Lowest, inputs, KeyboardHandler.Fallthrough.Never);
            Game.serv.keyboard.PushHandler(this);

            Game.serv.input.Replace(new GSMainMenuInputMode(DoRemoveTopPopup));
        }

        public override void OnDeactivated() {
            // Pops every menu input mode stacked on top, not just one, and stops at the first mode
            // of another type.
            while (Game.serv.input.Peek() is GSMainMenuInputMode) {
                Game.serv.input.Pop();
            }
            Game.serv.keyboard.RemoveHandler(this);
            _keyhandler.Reset();
            _keyhandler = null;

            if (showmenu != null) {
                showmenu.Hide();
                showmenu = null;
            }

            dialog.Hide();
            dialog = null;
            base.OnDeactivated();
        }

        private void DoRemoveTopPopup() {
            // Escape does nothing when no popup is open.
            if (Game.serv.dialogs.TopPopupUnsafe != null) {
                Game.serv.dialogs.RemoveTopPopup();
            }
        }

        private void DoQuitShowFloorMode() {
            // Q only acts when the show-floor dialog exists.
            if (showmenu != null) {
                showmenu.OnCancel();
            }
        }

        #pragma warning disable 0414  // This suppresses the unused field warning

        /// <summary>
        /// Input mode that ignores touch, zoom and pan and turns cancel into the callback given at
        /// construction.
        /// </summary>
        private class GSMainMenuInputMode : IInputHandler {
            System.Action _callback;

            public GSMainMenuInputMode(System.Action callback) {
                _callback = callback;
            }
            public void OnHandlerActivated() { }

            /// <summary>
            /// Dropping the callback makes OnCancel return false once the mode is no longer active.
            /// </summary>
            public void OnHandlerDeactivated() { _callback = null; }

            public bool OnTouch(UnityEngine.Vector2 pos, InputPhase phase) { return false; }

            public bool OnZoom(UnityEngine.Vector2? pos, float zoom, bool tween) { return false; }

            public bool OnPan(UnityEngine.Vector2 delta, bool tween) { return false; }

            public bool OnCancel() {
                if (_callback != null) {
                    _callback();
                    return true;
                }
                return false;
            }
        }

        #pragma warning restore 0414
    }
}
