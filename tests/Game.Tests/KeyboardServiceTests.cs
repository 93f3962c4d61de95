/*
 * Layered keyboard input: handlers get keys by priority layer (in a layer, the one pushed last
 * first); a handler that never falls through keeps keys from the layers below, one that falls
 * through only if not processed skips keys already used above; bindings fire on the press, while
 * held or on the release, and named actions fire on their key.
 */
using System.Collections.Generic;
using Game.Services.Input;
using Game.UI.Popups;
using UnityEngine;
using Xunit;
using G = Game.Game;

namespace Game.Tests
{
    public class KeyboardServiceTests
    {
        /// <summary>
        /// Wraps a basic handler with the given priority, fallthrough and key bindings; the service
        /// reaches it through GetKeyHandler.
        /// </summary>
        class Owner : IKeyboardHandler
        {
            readonly KeyboardHandler _handler;
            public Owner(KeyboardHandler.Priority priority, KeyboardHandler.Fallthrough fallthrough, params KeyInput[] keys) {
                _handler = new BasicKeyboardHandler(priority, new List<KeyInput>(keys), fallthrough);
            }
            public KeyboardHandler GetKeyHandler() { return _handler; }
        }

        /// <summary>
        /// Sets the keys, runs one thirtieth of a second of engine time, then updates the given
        /// service; with null, only the game's own frame runs, and the game's own keyboard service
        /// handles the keys.
        /// </summary>
        static void Frame(KeyboardService service, bool down, params KeyCode[] keys) {
            foreach (var key in keys) EngineHost.SetKey(key, down);
            EngineHost.RunFrame(1f / 30);
            service?.Update();
        }

        [Fact]
        public void AModalHandlerKeepsEscapeFromTheMainMenu() {
            TestGame.Start();
            var dialogs = G.serv.dialogs;
            var popup = OkPopup.Show("keys");
            // The handler sits on the highest modal layer, never falls through and binds no key,
            // so Escape stops here and the popup stays on top.
            var modal = new Owner(KeyboardHandler.Priority.HighestModalDialog, KeyboardHandler.Fallthrough.Never);
            G.serv.keyboard.PushHandler(modal);
            Frame(null, true, KeyCode.Escape);
            Frame(null, false, KeyCode.Escape);
            Assert.Same(popup, dialogs.TopPopupUnsafe);

            G.serv.keyboard.RemoveHandler(modal);
            Frame(null, true, KeyCode.Escape);
            Frame(null, false, KeyCode.Escape);
            // Once the modal handler is removed, Escape reaches the main menu, which closes the
            // popup.
            Assert.False(popup.showing);
        }

        [Fact]
        public void KeysReachHandlersByLayerFallthroughAndPressType() {
            var keyboard = new KeyboardService();
            keyboard.Initialize();
            var log = new List<string>();
            KeyInput Key(KeyCode key, string name, KeyInput.PressType type = KeyInput.PressType.Pressed) =>
                new KeyInput(key, () => log.Add(name), type);

            keyboard.PushHandler(new Owner(KeyboardHandler.Priority.Lowest, KeyboardHandler.Fallthrough.Always,
                Key(KeyCode.A, "low-A-up", KeyInput.PressType.Released), Key(KeyCode.B, "low-B")));
            keyboard.PushHandler(new Owner(KeyboardHandler.Priority.Lowest, KeyboardHandler.Fallthrough.Always,
                Key(KeyCode.B, "low2-B")));
            keyboard.PushHandler(new Owner(KeyboardHandler.Priority.LowKeyboardShortcuts, KeyboardHandler.Fallthrough.OnlyIfNotProcessed,
                Key(KeyCode.A, "mid-A"), Key(KeyCode.B, "mid-B-held", KeyInput.PressType.Held),
                new KeyInput(KeyAction.HideUI, () => log.Add("hide-ui"))));
            keyboard.PushHandler(new Owner(KeyboardHandler.Priority.HighNonModalDialog, KeyboardHandler.Fallthrough.Always,
                Key(KeyCode.A, "high-A")));

            // On the press of A and B, the high layer takes A and falls through. The mid layer
            // skips A because it was already processed but fires its held B. In the lowest layer,
            // the handler pushed later fires first, and low-A-up waits for the release.
            Frame(keyboard, true, KeyCode.A, KeyCode.B);
            Assert.Equal(new[] { "high-A", "mid-B-held", "low2-B", "low-B" }, log);
            log.Clear();
            // With B still held, only the held binding fires again; pressed bindings don't repeat.
            Frame(keyboard, true);
            Assert.Equal(new[] { "mid-B-held" }, log);
            log.Clear();
            // Releasing the keys fires only the released binding.
            Frame(keyboard, false, KeyCode.A, KeyCode.B);
            Assert.Equal(new[] { "low-A-up" }, log);
            log.Clear();
            // The HideUI action fires once over F1's press and release.
            Frame(keyboard, true, KeyCode.F1);
            Frame(keyboard, false, KeyCode.F1);
            Assert.Equal(new[] { "hide-ui" }, log);
        }
    }
}
